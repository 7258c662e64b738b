/*
 * Response to an activities-board drop: the base Ok and Message, plus an AbdEcho.
 */
using RalteRia.Data.Request;

namespace RalteRia.Data.Response
{
    public class ActivitiesBoardDropResponse : BaseResponse
    {
        public AbdEcho Echo { get; set; }
    }
}
