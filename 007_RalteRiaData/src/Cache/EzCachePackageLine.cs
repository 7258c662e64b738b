/*
 * Holds one cached package line for an item and package, with non-nullable price and weekend
 * price, a debit type and an extra.
 */
namespace RalteRia.Data.Cache
{
    public class EzCachePackageLine
    {
        public short iItemId { get; set; }

        public int iDebitType { get; set; }

        public decimal cPrice { get; set; }

        public decimal cWeekendPrice { get; set; }

        public int PackageId { get; set; }

        public short ExtraId { get; set; }

        public string Desc { get; set; }
    }
}
