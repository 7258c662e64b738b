/*
 * Holds a receipt's active flag and amount.
 */
using System.Xml.Serialization;
using System.Xml.Schema;

namespace RalteRia.Data.Entity
{
        public class Reciept
        {
            public bool Active { get; set; }
            public decimal Amount { get; set; }
    }
}
