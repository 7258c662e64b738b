/*
 * Holds a package definition: the package and extra ids, the active, dynamic and virtual flags,
 * and the extras it contains.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace RalteRia.Data.Entity
{
    public class Package
    {
        public short PackageId { get; set; }
        public short ExtraId { get; set; }
        public bool Active { get; set; }
        public List<PackageExtra> Extras { get; set; }
        public bool Dynamic { get; set; }
        public bool Virtual { get; set; }
    }
}
