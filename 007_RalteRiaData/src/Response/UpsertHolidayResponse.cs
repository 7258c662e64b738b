/*
 * Returns the holiday line id after an upsert.
 */
namespace RalteRia.Data.Response
{
    public class UpsertHolidayResponse: BaseResponse
    {
        public int LineId { get; set; }
    }
}
