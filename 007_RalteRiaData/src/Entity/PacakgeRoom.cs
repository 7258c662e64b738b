/*
 * Marks whether one sub-item id is active within a package extra.
 */
using System.Xml.Serialization;
using System.Xml.Schema;

namespace RalteRia.Data.Entity
{
        public class PacakgeRoom
        {
            public int SubItemId { get; set; }
		    public bool Active { get; set; }
    }
}
