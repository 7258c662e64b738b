/*
 * Holds one schedule row for a worker on a date, with an Even flag and its list of cells.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace RalteRia.Data.Entity
{
    public class ScheduleRow
    {
        public short ItemId { get; set; }
        public short WorkerId { get; set; }
        public string Date { get; set; }
        public bool Even { get; set; }
        public List<ScheduleCol> Cols { get; set; }
    }
}
