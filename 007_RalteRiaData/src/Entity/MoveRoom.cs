/*
 * Holds the request data for moving a reservation line: the item and reservation item ids, token,
 * user and line id. It also holds the new sub-item id, new room, and new check-in and check-out
 * strings, plus whether to save history.
 */
using System.Xml.Serialization;
using System.Xml.Schema;

namespace RalteRia.Data.Entity
{
        public class MoveRoom
        {
            public short ItemId { get; set; }
		    public string Token { get; set; }
		    public short ResItemId { get; set; }
		    public int UserId { get; set; }
		    public int LineId { get; set; }
		    public int SubItemId_New { get; set; }
		    public short RoomId_New { get; set; }
		    public string CheckIn_New  { get; set; }
		    public string CheckOut_New  { get; set; }
		    public bool SaveHistory  { get; set; }
    }
}
