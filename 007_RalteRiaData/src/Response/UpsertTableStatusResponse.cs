/*
 * Returns a byte status id after upserting a table status.
 */
namespace RalteRia.Data.Response
{
    public class UpsertTableStatusResponse: BaseResponse
    {
        public byte StatusId { get; set; }
    }
}
