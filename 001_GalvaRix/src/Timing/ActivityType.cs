/*
 * Describes one kind of activity item: its description, quantity, department, type byte and sort
 * position.
 */
using System;

namespace GalvaRix.Timing
{
    public class ActivityType
    {
        public short ItemId { get; set; }
        public short ActivityId { get; set; }
        public string Desc { get; set; }
        public short Qty { get; set; }
        public short DeptId { get; set; }
        public byte Type { get; set; }
        public short Sort { get; set; }
    }
}
