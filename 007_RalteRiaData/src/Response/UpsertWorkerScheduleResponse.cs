/*
 * Upsert worker schedule result; adds nothing to BaseResponse.
 */
namespace RalteRia.Data.Response
{
    public class UpsertWorkerScheduleResponse: BaseResponse
    {
    }
}
