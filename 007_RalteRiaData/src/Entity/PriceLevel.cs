/*
 * Holds one price level: a byte level number, a description and an active flag.
 */
using System.Xml.Serialization;
using System.Xml.Schema;

namespace RalteRia.Data.Entity
{
        public class PriceLevel
        {
            public byte Level { get; set; }
            public string Desc { get; set; }
            public bool Active { get; set; }
    }
}
