/*
 * Declares ExchangeBetweenRooms as a class with no members at all.
 */
namespace RalteRia.Data.Entity
{
    public class ExchangeBetweenRooms
    {
    }
}
