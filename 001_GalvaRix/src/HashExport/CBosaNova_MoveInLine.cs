/*
 * Holds one line of a bookkeeping export and turns it into a fixed-width text record. The export
 * fills the public fields, and `ToString` writes them in a fixed order, padding each one to its
 * own width. The `_Params` object given to the constructor decides whether the Hebrew text fields
 * are reversed. `Dup` lets a caller copy a filled line and then change only the fields that
 * differ.
 */
using System;

namespace GalvaRix.HashExport
{
    /// <summary>
    /// One move of the BosaNova LRec256.txt file: a fixed-width record of 256 characters for an
    /// income, VAT, client or tender line of a document. Tender lines also carry the cheque, card or
    /// transfer details.
    /// </summary>
    public class CBosaNova_MoveInLine : BCBookKeepingExport_MoveInLine
    {
        /// <summary>
        /// The first two fields of the record, each padded with spaces to 4 characters.
        /// </summary>
        public string sUsr = "";
        public string sFactory = "";
        /// <summary>
        /// Carried on the line and copied by Dup, but `ToString` does not write it.
        /// </summary>
        public int iInvoiceId;
        public short iInvoiceType;
        public int iLineIndex;
        public string sRef1 = "";
        public string sRef2 = "";
        public DateTime dtCreated;
        public DateTime dtValue;
        public string sAcc = "";
        public string sAccOposit = "";
        public eDeditCredit_t eDeditCredit;
        /// <summary>
        /// Like iInvoiceId, copied by Dup but not written; the record's currency field is
        /// iCurrencyForiegn.
        /// </summary>
        public short iCurrency;
        public decimal cAmount;
        public short iCurrencyForiegn;
        public decimal cAmountForiegn;
        /// <summary>
        /// Defaults to 1 and is written only when iCurrencyForiegn is non-zero.
        /// </summary>
        public decimal cExchangeRate = 1.0M;
        public decimal cVat;
        public string sVatCode = "";
        public string sYaadTamhiri = "";
        public short iQty;
        public short iTenderId;
        public string sCheckNo = "";
        public string sCheckBank = "";
        public string sCheckBranch = "";
        public string sCheckAcc = "";
        public short iCCType;
        public string sBankTrans = "";
        public string sRemark = "";
        public string sDetails = "";

        /// <summary>
        /// ToString reads `_Params.bReverseHeb`, so a null a_Params makes ToString throw.
        /// </summary>
        public CBosaNova_MoveInLine(CBookKeepingExportParams a_Params) { _Params = a_Params; }

        /// <summary>
        /// Copies every field of Source into this line.
        /// </summary>
        public void Dup(CBosaNova_MoveInLine Source)
        {
            // `_Params` is not copied, so the target keeps the export parameters it was built
            // with.
            this.sUsr = Source.sUsr; this.sFactory = Source.sFactory;
            this.iInvoiceId = Source.iInvoiceId; this.iInvoiceType = Source.iInvoiceType; this.iLineIndex = Source.iLineIndex;
            this.sRef1 = Source.sRef1; this.sRef2 = Source.sRef2;
            this.dtCreated = Source.dtCreated; this.dtValue = Source.dtValue;
            this.sAcc = Source.sAcc; this.sAccOposit = Source.sAccOposit; this.eDeditCredit = Source.eDeditCredit;
            this.iCurrency = Source.iCurrency; this.cAmount = Source.cAmount;
            this.iCurrencyForiegn = Source.iCurrencyForiegn; this.cAmountForiegn = Source.cAmountForiegn; this.cExchangeRate = Source.cExchangeRate;
            this.cVat = Source.cVat; this.sVatCode = Source.sVatCode; this.sYaadTamhiri = Source.sYaadTamhiri; this.iQty = Source.iQty;
            this.iTenderId = Source.iTenderId; this.sCheckNo = Source.sCheckNo; this.sCheckBank = Source.sCheckBank;
            this.sCheckBranch = Source.sCheckBranch; this.sCheckAcc = Source.sCheckAcc; this.iCCType = Source.iCCType; this.sBankTrans = Source.sBankTrans;
            this.sRemark = Source.sRemark; this.sDetails = Source.sDetails;
        }

        public override string ToString()
        {
            // Each step appends the next field in record order, so moving or resizing a step
            // shifts every field after it.
            string sRet = "";
            sRet += EldeTro.CStr.Format(sUsr, 4, " ");
            sRet += EldeTro.CStr.Format(sFactory, 4, " ");
            // Numbers are padded on the left with "0" (iInvoiceType 7 gives "07"); text fields are
            // padded with spaces.
            sRet += EldeTro.CStr.Format(iInvoiceType, 2, "0");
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
            sRet += EldeTro.CStr.Format(cVat, 10);
            sRet += EldeTro.CStr.Format(sVatCode, 4, " ");
            sRet += EldeTro.CStr.Format(sYaadTamhiri, 6, " ");
            sRet += EldeTro.CStr.Format(iQty, 6, "0");
            sRet += EldeTro.CStr.Format(iTenderId, 2, "0");
            sRet += EldeTro.CStr.Format(sCheckNo, 10, " ");
            sRet += EldeTro.CStr.Format(sCheckBank, 3, " ");
            sRet += EldeTro.CStr.Format(sCheckBranch, 4, " ");
            sRet += EldeTro.CStr.Format(sCheckAcc, 10, " ");
            sRet += EldeTro.CStr.Format(iCCType, 2, "0");
            sRet += EldeTro.CStr.Format(sBankTrans, 10, " ");
            // The remark is reversed before it is padded to 30, so the width applies to the
            // reversed text.
            sRet += EldeTro.CStr.Format(_Params.bReverseHeb ? EldeTro.CStr.ReverseHeb(sRemark) : sRemark, 30, " ");
            // The details field is the last one and is 48 characters wide.
            sRet += EldeTro.CStr.Format(_Params.bReverseHeb ? EldeTro.CStr.ReverseHeb(sDetails) : sDetails, 48, " ");
            return sRet;
        }
    }
}
