/*
 * Holds one room: its id, name, a byte sort order, and whether it is clean and occupied.
 */
using System.Xml.Serialization;
using System.Xml.Schema;

namespace RalteRia.Data.Entity
{
    public class Room
    {
        public short RoomId { get; set; }
        public string Name { get; set; }
        public byte Sort { get; set; }
        public bool Clean { get; set; }
        public bool Occupied { get; set; }
    }
}
