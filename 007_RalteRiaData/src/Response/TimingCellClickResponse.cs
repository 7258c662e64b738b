/*
 * Timing cell click answer, not derived from BaseResponse: order timings plus a disable-update
 * flag.
 */
namespace RalteRia.Data.Response
{
    public class TimingCellClickResponse
    {
        public OrderTimingsResponse Timings { get; set; }
        public bool DisableUpdate { get; set; }
    }
}
