/*
 * Holds one named parameter, with both the name and the value stored as text.
 */
using System.Xml.Serialization;
using System.Xml.Schema;

namespace RalteRia.Data.Entity
{
    public class ItemParam
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
