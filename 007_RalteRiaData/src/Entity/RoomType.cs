/*
 * Holds one room type: the sub-item id, name, quantity, hide flag and sort byte, and the maximum
 * adults, children and infants. It also holds the default adults for the reservation form, its
 * rooms, and the vacancy, occupancy and free counts.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace RalteRia.Data.Entity
{
    public class RoomType
    {
        public int SubItemId { get; set; }
        public string Name { get; set; }
        public short Qty { get; set; }
        public bool Hide { get; set; }
        public byte Sort { get; set; }
        public byte MaxAdults { get; set; }
        public byte MaxChildren { get; set; }
        public byte MaxInfants { get; set; }
        public byte ResFormDefaultAdults { get; set; }
        public List<Room> Rooms { get; set; }
        public short Vacancy { get; set; }
        public short Occupancy { get; set; }
        public short Free { get; set; }
    }
}
