/*
 * Describes one cell of the timing grid: its row, column and spans, style type, clickable, working
 * and filled flags, and the worker and treat it shows. It also holds the guest, end and time
 * texts, a header, a language and an orientation flag.
 */
namespace RalteRia.Data.Entity
{
    public class TimingCol
    {
        public bool OnTheHour { get; set; }
        public byte StyleType { get; set; }
        public bool Clickable { get; set; }
        public bool Working { get; set; }
        public short Type { get; set; }
        public string WorkerName { get; set; }
        public int WorkerId { get; set; }
        public string Desc { get; set; }
        public string TreatDesc { get; set; }
        public long TreatId { get; set; }
        public string Guest { get; set; }
        public string End { get; set; }
        public bool Filled { get; set; }
        public short Col { get; set; }
        public short Row { get; set; }
        public short RowSpan { get; set; }
        public short ColSpan { get; set; }
        public string Header { get; set; }
        public short Lang { get; set; }
        public bool Horizental { get; set; }
        public string Time { get; set; }
    }
}
