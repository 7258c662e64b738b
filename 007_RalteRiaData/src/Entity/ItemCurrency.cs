/*
 * Holds one currency entry: its numeric id, description and symbol text.
 */
using System.Xml.Serialization;
using System.Xml.Schema;

namespace RalteRia.Data.Entity
{
    public class ItemCurrency
    {
        public short CurrId { get; set; }
        public string Desc { get; set; }
        public string Symb { get; set; }
    }
}
