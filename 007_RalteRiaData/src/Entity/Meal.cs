/*
 * Holds one meal slot, which records only whether it is checked.
 */
using System.Xml.Serialization;
using System.Xml.Schema;

namespace RalteRia.Data.Entity
{
    public class Meal
    {
        public bool Checked { get; set; }
    }
}
