/*
 * Holds one extra within a package: its index, extra id, quantity, an optional price and an active
 * flag, plus the sub-items it covers. Because Price is nullable, null is different from 0.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace RalteRia.Data.Entity
{
        public class PackageExtra
        {
            public short Index { get; set; }
            public short ExtraId { get; set; }
            public short Qty { get; set; }
            public decimal? Price { get; set; }
            public bool Active { get; set; }
            public List<PacakgeRoom> Rooms { get; set; }
    }
}
