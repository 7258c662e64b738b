/*
 * Holds one cached sub-item row for an item: quantity, branch, and nullable limits for persons,
 * adults, children and infants. It also carries bed and dorm flags, a sort order, a text and a
 * board-bases value.
 */
namespace RalteRia.Data.Cache
{
    public class EzCacheRoomType
    {
        public short ItemId { get; set; }

        public short ItemBranchId { get; set; }

        public int SubItemId { get; set; }

        public short Qty { get; set; }

        public bool? MngByBed { get; set; }

        public byte? MaxPersons { get; set; }

        public bool? Dorm { get; set; }

        public byte? MaxAdults { get; set; }

        public byte? MaxChilds { get; set; }

        public byte? MaxInfants { get; set; }

        public byte? Sort { get; set; }

        public string sText_0 { get; set; }

        public int iBoarsBases { get; set; }
    }
}
