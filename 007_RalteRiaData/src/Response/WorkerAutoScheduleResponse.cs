/*
 * Worker auto-schedule result; adds nothing to BaseResponse.
 */
namespace RalteRia.Data.Response
{
    public class WorkerAutoScheduleResponse: BaseResponse
   {
    }
}
