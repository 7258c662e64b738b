/*
 * Holds one seat slot: the start time as text, the maximum quantity, the occupied count and an
 * index.
 */
using System;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace RalteRia.Data.Entity
{
        public class Seat
        {
            public string Start { get; set; }
            public int MaxQty { get; set; }
            public int Occ { get; set; }
            public int Index { get; set; }
    }
}
