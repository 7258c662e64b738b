/*
 * Holds one worker's profile: id, name, mail and phone, color, barcode, gender, type and its
 * display text, and availability, stock and active flags. It also holds a long Treats value and a
 * TreatIndx list of shorts.
 */
using System.Collections.Generic;

namespace RalteRia.Data.Entity
{
    public class Worker
    {
        public short WorkerId { get; set; }
        public string Name { get; set; }
        public long Treats { get; set; }
        public bool Enabled { get; set; }
        public string Desc { get; set; }
        public int Type { get; set; }
        public bool Unavailable { get; set; }
        public byte Gender { get; set; }
        public bool OutOfStock { get; set; }
        public bool Active { get; set; }
        public string Mail { get; set; }
        public string Tel1 { get; set; }
        public string Color { get; set; }
        public string Barcode { get; set; }
        public short ItemId { get; set; }
        public string DisplayType { get; set; }
        public List<short> TreatIndx { get; set; }
    }
}
