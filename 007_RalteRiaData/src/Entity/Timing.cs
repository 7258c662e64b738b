/*
 * Holds one scheduled timing: its grid position, date and time texts, activity, guest, gender,
 * quantity and remark, plus the assigned Worker and Treat objects. ToString joins twelve of these
 * values into one comma-separated line.
 */
namespace RalteRia.Data.Entity
{
    public class Timing
    {
        public bool Today { get; set; }
        public bool OpenArgs { get; set; }
        public bool Mine { get; set; }
        public long Link { get; set; }
        public int AltCol { get; set; }
        public short Col { get; set; }
        public int AltRow { get; set; }
        public short Row { get; set; }
        public string Desc { get; set; }
        public string DurationAsString { get; set; }
        public string EndTimeAsString { get; set; }
        public byte GenderId { get; set; }
        public string StartTimeAsString { get; set; }
        public string DateAsString { get; set; }
        public short Qty { get; set; }
        public string Remark { get; set; }
        public string End { get; set; }
        public string Start { get; set; }
        public int Interval { get; set; }
        public short ActivityId { get; set; }
        public int AddsLineId { get; set; }
        public string Guest { get; set; }
        public Worker Worker { get; set; }
        public Treat Treat { get; set; }
        public string ShortDateString { get; set; }
        public string Gender { get; set; }
        public short ActivityItemId { get; set; }
        public short Index { get; set; }
        public int AddsRowId { get; set; }

        /// <summary>
        /// Order is GenderId, Qty, Remark, End, Start, ActivityId, AddsLineId, Guest, worker id,
        /// treat id, ActivityItemId, Index. A null Worker or Treat writes 0, and a null text writes
        /// nothing between its commas. Example: no worker or treat with Qty 2 gives "…,2,…,0,0,…".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10},{11}",
                                  GenderId,
                                  Qty,
                                  Remark,
                                  End,
                                  Start,
                                  ActivityId,
                                  AddsLineId,
                                  Guest,
                                  Worker != null ? Worker.WorkerId : 0,
                                  Treat == null ? 0 : Treat.TreatId,
                                  ActivityItemId, Index);
        }
    }
}
