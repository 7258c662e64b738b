/*
 * Adds a hotel id and an extra id to BaseRequest.
 */
namespace RalteRia.Data.Request
{
    public class DynamicInventory_Request: BaseRequest
    {
        public int iHotelId { get; set; }
        public int iExtraId { get; set; }
    }
}
