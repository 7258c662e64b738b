/*
 * Holds one cached package row for an item: the package id, the valid board bases and the
 * description. It also carries a nullable Virtual flag, nullable line, extra and
 * weekend-difference prices, and the extra's debit type and id.
 */
namespace RalteRia.Data.Cache
{
    public class EzCachePackage
    {
        public short iItemId { get; set; }

        public int iPackageId { get; set; }

        public int iValidBoardBases { get; set; }

        public string sPackageDesc { get; set; }

        public bool? Virtual { get; set; }

        public decimal? LinePrice { get; set; }

        public decimal? ExtraPrice { get; set; }

        public decimal? WeekendDiff { get; set; }

        public byte DebitType { get; set; }

        public short ExtraId { get; set; }
    }
}
