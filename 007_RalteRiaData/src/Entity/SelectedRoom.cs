/*
 * Holds a selected room: the sub-item and room ids, check-in and check-out strings, and a
 * quantity.
 */
using System.Xml.Serialization;
using System.Xml.Schema;

namespace RalteRia.Data.Entity
{
    public class SelectedRoom
    {
        public int SubItemId { get; set; }
        public int RoomId { get; set; }
        public string CheckIn { get; set; }
        public string CheckOut { get; set; }
        public int Qty { get; set; }
    }
}
