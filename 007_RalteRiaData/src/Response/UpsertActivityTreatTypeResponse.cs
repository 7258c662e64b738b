/*
 * Returns the treat id after upserting an activity treat type.
 */
namespace RalteRia.Data.Response
{
    public class UpsertActivityTreatTypeResponse: BaseResponse
    {
        public int TreatId { get; set; }
    }
}
