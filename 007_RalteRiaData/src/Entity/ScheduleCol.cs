/*
 * Holds one schedule cell: the hour and minute, the date, the item and line ids, and the start and
 * end times as text.
 */
using System.Xml.Serialization;
using System.Xml.Schema;

namespace RalteRia.Data.Entity
{
    public class ScheduleCol
    {
        public int Hour { get; set; }
        public int Minute { get; set; }
        public string Date { get; set; }
        public short ItemId { get; set; }
        public int LineId { get; set; }
        public string Start { get; set; }
        public string End { get; set; }
    }
}
