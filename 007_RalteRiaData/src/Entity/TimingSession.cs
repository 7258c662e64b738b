/*
 * Holds a timing session's extra department and id, ResMode, language and quantity.
 */
namespace RalteRia.Data.Entity
{
    public class TimingSession
    {
        public short ExtraDept { get; set; }
        public short ExtraId { get; set; }
        public short ResMode { get; set; }
        public short Lang { get; set; }
        public short Qty { get; set; }
    }
}
