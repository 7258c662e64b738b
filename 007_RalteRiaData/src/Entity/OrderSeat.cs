/*
 * Links an extra id to a seat number, which is stored as a byte.
 */
using System.Xml.Serialization;
using System.Xml.Schema;

namespace RalteRia.Data.Entity
{
    public class OrderSeat
    {
        public short Extra { get; set; }
        public byte Seat { get; set; }
    }
}
