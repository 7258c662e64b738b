/*
 * Holds a message body tied to one line id.
 */
using System.Xml.Serialization;
using System.Xml.Schema;

namespace RalteRia.Data.Entity
{
    public class Msg
    {
        public int LineId { get; set; }
        public string Body { get; set; }
    }
}
