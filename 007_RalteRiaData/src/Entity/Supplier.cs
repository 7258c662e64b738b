/*
 * Holds one supplier: its numeric id, name and active flag.
 */
using System.Xml.Serialization;
using System.Xml.Schema;

namespace RalteRia.Data.Entity
{
    public class Supplier
    {
        public int SupplierId { get; set; }
        public string Name { get; set; }
        public bool Active { get; set; }
    }
}
