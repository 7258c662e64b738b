/*
 * SMS request holding a phone string with order id, reservation line id, line type and two short
 * item ids.
 */
namespace RalteRia.Data.Request
{
    public class SmsOrderRequest : BaseRequest
    {
        public string Tel { get; set; }
        public short ItemClientsId { get; set; }
        public short ParentItemId { get; set; }
        public int OrderId { get; set; }
        public short LineType { get; set; }
        public int ReservationLineId { get; set; }
    }
}
