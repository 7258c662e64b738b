using System.Collections.Generic;

namespace RalteRia.Data.Entity
{
    /// <summary>
    /// What the invoice form asks to load. Session_ish carries the loading options between rounds,
    /// and HandShakeAnswers the clerk's answers to the questions of the previous round.
    /// </summary>
    public class CFrmInvoiceRequest
    {
        public int iLoadingType;
        public short iLang;
        public short iInvoiceType;
        public short iResItemId;
        public int iOrderId;
        public int iClientId;
        public int iReservationsLineId;
        public int iValue;
        public string sMachineName;
        public string Session_ish;
        public List<int> lst;
        public List<int> lstReservationLines = new List<int>();
        public List<FrmInvoice_LineToLoad_Order> lstOrderd;
        public List<FrmInvoice_LineToLoad_PropertyOwner> LinesToLoad_PropMngMonthly;
        public FrmInvoice_LineToLoad_Coupon LineToLoad_PreSaleCoupon;
        public List<FrmInvoice_LineToLoad_Coupon> LinesToLoad_Coupon;
        public List<CHandShakeAnswerLine> HandShakeAnswers;
    }
}
