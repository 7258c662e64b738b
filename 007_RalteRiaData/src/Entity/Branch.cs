/*
 * Declares Branch as an empty class with no data of its own.
 */
namespace RalteRia.Data.Entity
{
    public class Branch
    {
    }
}
