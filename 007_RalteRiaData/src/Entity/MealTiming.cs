/*
 * Holds the party for one meal seating: adults, children, the seat number as a byte, and the date
 * as text.
 */
using System.Xml.Serialization;
using System.Xml.Schema;

namespace RalteRia.Data.Entity
{
    public class MealTiming
    {
        public short Adults { get; set; }
        public short Children { get; set; }
        public byte Seat { get; set; }
        public string Date { get; set; }
    }
}
