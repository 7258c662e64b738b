/*
 * Declares ActivityType with no members, so instances hold no data.
 */
namespace RalteRia.Data.Entity
{
    public class ActivityType
    {
    }
}
