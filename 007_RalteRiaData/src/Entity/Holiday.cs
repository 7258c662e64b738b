/*
 * Declares Holiday as an empty class without fields or methods.
 */
namespace RalteRia.Data.Entity
{
    public class Holiday
    {
    }
}
