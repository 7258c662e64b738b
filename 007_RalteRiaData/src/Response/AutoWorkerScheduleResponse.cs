/*
 * Response with no fields beyond BaseResponse's Ok and Message, for the auto worker schedule call.
 */
namespace RalteRia.Data.Response
{
    public class AutoWorkerScheduleResponse : BaseResponse
    {
    }
}
