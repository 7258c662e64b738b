/*
 * Holds cash payment details for a Payment, which here is only a description.
 */
using System.Xml.Serialization;
using System.Xml.Schema;

namespace RalteRia.Data.Entity
{
        public class Cash
        {
            public string Desc { get; set; }
    }
}
