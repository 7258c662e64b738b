/*
 * Holds one item entry that is compared only by ItemId. Sets and dictionaries therefore treat two
 * entries with the same ItemId as duplicates, whatever their hotel, dates or timestamp; null or
 * other types are never equal.
 */
using System;

namespace RalteRia.Data.Common
{
    public class EzBcomItem
    {
        public override bool Equals(Object Obj)
        {
            var Other = Obj as EzBcomItem;
            if (Other == null) return false;
            return Other.ItemId == this.ItemId;
        }

        public override int GetHashCode()
        {
            return ItemId.GetHashCode();
        }

        public short ItemId { get; set; }

        public string Hotel { get; set; }

        public DateTime? From { get; set; }

        public DateTime Timestamp { get; set; }
    }
}
