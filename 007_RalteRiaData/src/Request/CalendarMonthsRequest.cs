/*
 * Adds no members; it carries only the inherited Jwt and ItemId.
 */
namespace RalteRia.Data.Request
{
    public class CalendarMonthsRequest : BaseRequest
    {
    }

}
