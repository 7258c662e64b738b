/*
 * Declares CleanType with no members and no stored data.
 */
namespace RalteRia.Data.Entity
{
    public class CleanType
    {
    }
}
