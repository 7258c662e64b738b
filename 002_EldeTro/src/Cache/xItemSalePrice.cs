using System;

namespace EldeTro.Cache
{
    /// <summary>
    /// A sale (ItemSalePrice row) of an item's room type between dtStart and dtEnd; iX, iYType and
    /// cY are the deal terms.
    /// </summary>
    public class xItemSalePrice
    {
        public short iItemId;
        public int iSaleId;
        public int iSubItemId;
        public DateTime dtStart;
        public DateTime dtEnd;
        public string sDesc;
        public short iX;
        public short iYType;
        public decimal cY;
        public bool bMidweekOnly;
        public bool bActive;
        public short iBoardBase;
        public int iFlag;
    }
}
