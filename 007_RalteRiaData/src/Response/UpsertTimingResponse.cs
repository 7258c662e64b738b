/*
 * Upsert timing result; adds nothing to BaseResponse.
 */
namespace RalteRia.Data.Response
{
    public class UpsertTimingResponse : BaseResponse
    {
    }
}
