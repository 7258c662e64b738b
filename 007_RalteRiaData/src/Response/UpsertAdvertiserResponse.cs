/*
 * Returns the advertiser id after upserting an advertiser.
 */
namespace RalteRia.Data.Response
{
    public class UpsertAdvertiserResponse: BaseResponse
    {
        public short AdvertiserId { get; set; }
    }
}
