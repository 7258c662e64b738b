/*
 * Holds one cached extra price for an item, with a nullable price and weekend difference, a debit
 * type and a description.
 */
namespace RalteRia.Data.Cache
{
    public class EzCachePackageExtraPrice
    {
        public short ItemId { get; set; }

        public decimal? Price { get; set; }

        public decimal? WeekendDiff { get; set; }
        public byte DebitType { get; set; }

        public string Desc { get; set; }

        public short ExtraId { get; set; }
    }
}
