/*
 * Cancellation of one order: language, parent and client item ids, line type, order id, a
 * confirmation flag, a save-history flag and a remark.
 */
namespace RalteRia.Data.Request
{
    public class CancelReservationRequest: BaseRequest
    {
        public short Lang { get; set; }

        public short ParentItemId { get; set; }

        public short ClientsItemId { get; set; }

        public byte LineType { get; set; }

        public int OrderId { get; set; }

        public bool YesIAmSure { get; set; }

        public bool SaveHistoryChecked { get; set; }

        public string Remark { get; set; }
    }
}
