/*
 * Defines one extra: its adult and child prices, default quantity, debit and extra types,
 * sub-department, duration, and the ids of linked activities. Timing and bTiming are two separate
 * booleans, as are bActivity and Activities, and nothing in this class keeps them in step.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace RalteRia.Data.Entity
{
    public class ItemExtra
    {
        public short ExtraId { get; set; }
        public string Desc { get; set; }
        public bool Active { get; set; }
        public byte DefaultQty { get; set; }
        public decimal Price { get; set; }
        public decimal ChildPrice { get; set; }
        public byte DebitType { get; set; }
        public bool Timing { get; set; }
        public short SubDeptId { get; set; }
        public byte ExtraType { get; set; }
        public short Duration { get; set; }
        public List<short> Activities { get; set; }
        public bool bActivity { get; set; }
        public bool bTiming { get; set; }
    }
}
