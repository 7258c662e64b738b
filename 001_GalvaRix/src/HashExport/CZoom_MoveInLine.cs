using System;

namespace GalvaRix.HashExport
{
    /// <summary>
    /// One journal move of the Zoom LOADFNC file: a fixed-width record, one per income, VAT, client
    /// or tender line of a document. Amounts are in local currency; a foreign line also carries
    /// its original currency, amount and rate.
    /// </summary>
    public class CZoom_MoveInLine : BCBookKeepingExport_MoveInLine
    {
        public string sMoveType = "";
        public int iInvoiceId;
        public int iLineIndex;
        public string sRef1 = "";
        public string sRef2 = "";
        public DateTime dtCreated;
        public DateTime dtValue;
        public string sAcc = "";
        public string sAccOposit = "";
        public eDeditCredit_t eDeditCredit;
        public short iCurrency;
        public decimal cAmount;
        public short iCurrencyForiegn;
        public decimal cAmountForiegn;
        public decimal cExchangeRate = 1.0M;
        public short iQty;
        public string sProfitCenter = "";
        public string sRemark = "";
        public string sDetails = "";

        public CZoom_MoveInLine(CBookKeepingExportParams a_Params) { _Params = a_Params; }

        public override string ToString()
        {
            string sRet = "";
            sRet += EldeTro.CStr.Format(_Params.bReverseHeb ? EldeTro.CStr.ReverseHeb(sMoveType) : sMoveType, 3, " ");
            sRet += EldeTro.CStr.Format(iLineIndex, 4, "0");
            sRet += EldeTro.CStr.Format(sRef1, 9, " ", true);
            sRet += EldeTro.CStr.Format(sRef2, 9, " ", true);
            sRet += EldeTro.CStr.FormatDate_DDMMYY(dtCreated);
            sRet += EldeTro.CStr.FormatDate_DDMMYY(dtValue);
            sRet += EldeTro.CStr.Format(sAcc, 15, " ");
            sRet += EldeTro.CStr.Format(sAccOposit, 15, " ");
            // D for a debit move, C for a credit move.
            sRet += eDeditCredit == eDeditCredit_t.Debit ? "D" : "C";
            sRet += EldeTro.CStr.Format(cAmount, 12);
            // Amounts carry a sign and two implied decimals, the rate four. A local-currency move leaves
            // the foreign fields at zero.
            sRet += EldeTro.CStr.Format(iCurrencyForiegn, 2, "0");
            sRet += EldeTro.CStr.Format(iCurrencyForiegn != 0 ? cAmountForiegn : 0, 12);
            sRet += EldeTro.CStr.Format(iCurrencyForiegn != 0 ? cExchangeRate * 100 : 0, 10);
            sRet += EldeTro.CStr.Format(iQty, 6, "0");
            sRet += EldeTro.CStr.Format(sProfitCenter, 10, " ");
            sRet += EldeTro.CStr.Format(_Params.bReverseHeb ? EldeTro.CStr.ReverseHeb(sRemark) : sRemark, 30, " ");
            sRet += EldeTro.CStr.Format(_Params.bReverseHeb ? EldeTro.CStr.ReverseHeb(sDetails) : sDetails, 50, " ");
            return sRet;
        }
    }
}
