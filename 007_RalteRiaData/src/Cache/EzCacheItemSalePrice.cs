/*
 * Holds one cached sale for an item's sub item, running from dtStart to dtEnd, with nullable iX,
 * iYType and cY values. It also carries midweek-only and active flags, a board-bases value, a sale
 * id and an integer flag.
 */
using System;

namespace RalteRia.Data.Cache
{
    public class EzCacheItemSalePrice
    {
        public short ItemId { get; set; }

        public int SubItemId { get; set; }

        public DateTime dtStart { get; set; }

        public DateTime dtEnd { get; set; }

        public string sDesc { get; set; }

        public byte? iX { get; set; }

        public byte? iYType { get; set; }

        public decimal? cY { get; set; }

        public bool bMidweekOnly { get; set; }

        public bool bActive { get; set; }

        public short iBoardBases { get; set; }

        public int iSaleId { get; set; }

        public int iFlag { get; set; }
    }
}
