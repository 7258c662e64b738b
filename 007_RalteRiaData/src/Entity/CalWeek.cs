/*
 * CalWeek has no members, so an instance carries no values.
 */
namespace RalteRia.Data.Entity
{
    public class CalWeek
    {
    }
}
