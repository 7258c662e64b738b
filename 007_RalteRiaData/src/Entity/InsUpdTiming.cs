/*
 * Carries one timing to insert or update: the item, token and reservation line, and the activity
 * with its index. It also holds start and end as strings, quantity, status, treat, worker, guest,
 * gender, remark and extra. UpsertTiming groups these entries in its Timings list.
 */
namespace RalteRia.Data.Entity
{
    public class InsUpdTiming
    {
        public short ItemId { get; set; }
        public string Token { get; set; }
        public short ResItemId { get; set; }
        public int AddsLineId { get; set; }
        public short Index { get; set; }
        public short ActivityItemId { get; set; }
        public short Activity { get; set; }
        public string Start { get; set; }
        public string End { get; set; }
        public short Qty { get; set; }
        public short Status { get; set; }
        public long Treat { get; set; }
        public short Worker { get; set; }
        public string Remark { get; set; }
        public string Guest { get; set; }
        public byte Gender { get; set; }
        public short ExtraId { get; set; }
    }
}
