/*
 * Holds one grid row: a header, its TimingCol cells and a separate count.
 */
using System.Collections.Generic;

namespace RalteRia.Data.Entity
{
    public class TimingRow
    {
        public string Header { get; set; }
        public List<TimingCol> Cols { get; set; }
        public short Count { get; set; }
    }
}
