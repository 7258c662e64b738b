/*
 * Declares CalMonth as a class without fields or methods.
 */
namespace RalteRia.Data.Entity
{
    public class CalMonth
    {
    }
}
