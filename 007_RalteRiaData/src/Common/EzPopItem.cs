/*
 * Holds one stack entry for an item, with a refresh flag, two counters and an EzStackItemType
 * kind.
 */
using RalteRia.Data.Types;

namespace RalteRia.Data.Common
{
    public class EzPopItem
    {
        public short ItemId { get; set; }

        public bool Refresh { get; set; }

        public int Counter { get; set; }

        public int RefreshCounter { get; set; }

        public EzStackItemType Type { get; set; }
    }
}
