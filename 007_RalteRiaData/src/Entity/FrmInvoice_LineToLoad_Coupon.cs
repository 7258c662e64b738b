/*
 * A plain field holder for one coupon line. Its two strings start empty rather than null, and
 * every numeric field starts at zero until set.
 */
namespace RalteRia.Data.Entity
{
    /// <summary>
    /// A coupon line to load into an invoice.
    /// </summary>
    public class FrmInvoice_LineToLoad_Coupon
    {
        public short iItemId;
        public short iCouponItemId;
        public int iTblLineId;
        public short iTblIndex;
        public int iInvoiceInternalKey;
        public int iBaseDocId;
        public short iBaseDocType;
        public int iSubItemId;
        public short iRoomId;
        public string sCouponNumber = "";
        public decimal cValue;
        public short iCouponType;
        public int iQty;
        public short iCouponId;
        public string sDesc = "";
    }
}
