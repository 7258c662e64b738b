/*
 * Holds the request data for merging a room line: the item and reservation item ids, token, user,
 * line type and line id.
 */
using System.Xml.Serialization;
using System.Xml.Schema;

namespace RalteRia.Data.Entity
{
    public class MergeRoom
    {
        public short ItemId { get; set; }
        public string Token { get; set; }
        public short ResItemId { get; set; }
        public int UserId { get; set; }
        public short LineType { get; set; }
        public int LineId { get; set; }
        
    }
}
