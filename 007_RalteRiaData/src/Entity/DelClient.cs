/*
 * DelClient is an empty class with no data of its own.
 */
namespace RalteRia.Data.Entity
{
    public class DelClient
    {
    }
}
