/*
 * Holds transfer details for a Payment: a date and a reference, both stored as text.
 */
using System.Xml.Serialization;
using System.Xml.Schema;

namespace RalteRia.Data.Entity
{
        public class Transfer
        {
            public string Date { get; set; }
            public string Ref { get; set; }
    }
}
