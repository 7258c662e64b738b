/*
 * Links a left id to a right id and attaches a text label.
 */
using System.Xml.Serialization;
using System.Xml.Schema;

namespace RalteRia.Data.Entity
{
    public class TableJoin
    {
        public int LeftId { get; set; }
        public int RightId { get; set; }
        public string Text { get; set; }
    }
}
