/*
 * Declares no members beyond what it inherits from BaseRequest.
 */
namespace RalteRia.Data.Request
{
    public class ItemHolidaysRequest : BaseRequest
    {
    }
}
