/*
 * Returns the activity id after upserting an activity type.
 */
namespace RalteRia.Data.Response
{
    public class UpsertActivityTypeResponse: BaseResponse
    {
        public short ActivityId { get; set; }
    }
}
