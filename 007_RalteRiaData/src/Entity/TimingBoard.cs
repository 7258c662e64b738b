/*
 * Holds a timing board for one date: the date, day, month and year as separate strings, a short
 * language code and its rows.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace RalteRia.Data.Entity
{
    public class TimingBoard
    {
        public string Date { get; set; }
        public string Day { get; set; }
        public string Month { get; set; }
        public string Year { get; set; }
        public short Lang { get; set; }
        public List<TimingRow> Rows { get; set; }

    }

}
