/*
 * Groups the seats listed under one extra, which is identified by its short Extra id.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace RalteRia.Data.Entity
{
        public class ExtraSeat
        {
            public short Extra { get; set; }
            public List<Seat> Seats { get; set; }
    }
}
