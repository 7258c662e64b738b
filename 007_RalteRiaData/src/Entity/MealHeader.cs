/*
 * Holds the header for a meal: its code, description, and the totals of adults and children.
 */
using System.Xml.Serialization;
using System.Xml.Schema;

namespace RalteRia.Data.Entity
{
    public class MealHeader
    {
        public int Code { get; set; }
        public string Desc { get; set; }
        public int TotalAdults { get; set; }
        public int TotalChilds { get; set; }
    }
}
