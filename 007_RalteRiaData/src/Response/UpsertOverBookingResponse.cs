/*
 * Upsert overbooking result; adds nothing to BaseResponse.
 */
namespace RalteRia.Data.Response
{
    public class UpsertOverBookingResponse: BaseResponse
    {
    }
}
