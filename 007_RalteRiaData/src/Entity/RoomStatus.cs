/*
 * Holds a room status code and its description, together with an item id and token.
 */
using System.Xml.Serialization;
using System.Xml.Schema;

namespace RalteRia.Data.Entity
{
    public class RoomStatus
    {
        public short Status { get; set; }
        public string Desc { get; set; }
        public short ItemId { get; set; }
        public string Token { get; set; }
    }
}
