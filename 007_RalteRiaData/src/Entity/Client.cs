/*
 * Client is an empty class here, with no fields or properties.
 */
namespace RalteRia.Data.Entity
{
    public class Client
    {
    }
}
