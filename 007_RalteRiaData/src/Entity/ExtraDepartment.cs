/*
 * ExtraDepartment is empty, with no fields, properties or methods.
 */
namespace RalteRia.Data.Entity
{
    public class ExtraDepartment
    {
    }
}
