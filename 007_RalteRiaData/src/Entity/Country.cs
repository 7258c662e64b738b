/*
 * Declares Country as an empty class with nothing to store.
 */
namespace RalteRia.Data.Entity
{
    public class Country
    {
    }
}
