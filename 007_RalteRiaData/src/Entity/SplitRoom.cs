/*
 * Holds the request data for splitting a reservation line. It carries the item and reservation
 * item ids, token, user and line type. It also carries the order, sub-item, reservation-line and
 * res-line ids, the start date, room and number of nights, and a Split string.
 */
using System.Xml.Serialization;
using System.Xml.Schema;

namespace RalteRia.Data.Entity
{
        public class SplitRoom
        {
            public short ItemId { get; set; }
		    public string Token { get; set; }
		    public short ResItemId { get; set; }
		    public int ReservationsLineId { get; set; }
		    public int UserId { get; set; }
		    public short LineType { get; set; }
		    public int OrderId { get; set; }
		    public int SubItemId { get; set; }
		    public short ResLineId { get; set; }
		    public string Start { get; set; }
		    public short RoomId { get; set; }
		    public short Nights { get; set; }
		    public string Split { get; set; }
    }
}
