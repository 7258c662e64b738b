/*
 * An empty class, separate from the generic collection of the same name.
 */
namespace RalteRia.Data.Entity
{
    public class Dictionary
    {
    }
}
