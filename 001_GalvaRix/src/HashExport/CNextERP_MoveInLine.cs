/*
 * Holds one income or payment move for the CNextERP export. FillLines fills it and ToString
 * renders it as one line of fixed-width fields separated by "|". Dup copies a move so that
 * installment moves can be cloned from a first one.
 */
using System;

namespace GalvaRix.HashExport
{
    class CNextERP_MoveInLine : BCBookKeepingExport_MoveInLine
    {
        public EldeTro.eLineType_t eLineType;
        public int iInvoiceId;
        public short iInvoiceType;
        public short iInvoiceTypeCode;
        public string sBankCode;
        public string sBranchCode;
        public string sBankAcc = "";
        public string sChekNo = "";
        public string sHashClientId = "";
        public string sAcc;
        public DateTime dtValue;
        public decimal cAmount;
        public Int16 iTotalPayments;
        public decimal cInvTotal;
        public System.DateTime dtCreated;
        public string sID;
        public string sClientName;
        public int iLineCount;
        public decimal cVat ;
        public short iQty;


        public CNextERP_MoveInLine(CBookKeepingExportParams a_Params) { _Params = a_Params; }

        /// <summary>
        /// Copies every field except iLineCount and cVat; the installment loop sets the line number
        /// after each copy.
        /// </summary>
        public void Dup(CNextERP_MoveInLine Source)
        {
            this.eLineType = Source.eLineType;
            this.iInvoiceId = Source.iInvoiceId;
            this.iInvoiceType = Source.iInvoiceType;
            this.iInvoiceTypeCode = Source.iInvoiceTypeCode;
            this.sBankCode = Source.sBankCode;
            this.sBranchCode = Source.sBranchCode;
            this.sBankAcc = Source.sBankAcc;
            this.sChekNo = Source.sChekNo;
            this.sAcc = Source.sAcc;
            this.dtCreated = Source.dtCreated;
            this.dtValue = Source.dtValue;
            this.cAmount = Source.cAmount;
            this.iTotalPayments = Source.iTotalPayments;
            this.cInvTotal = Source.cInvTotal;
            this.sID = Source.sID;
            this.sClientName = Source.sClientName;
            this.sHashClientId = Source.sHashClientId;
            iQty  = Source.iQty;
        }

        /// <summary>
        /// Columns in order: bank code (2), branch (3), an empty column, bank account (8), check
        /// number (8), value date, seven spaces, payment count (6), amount (10), invoice total
        /// (11), ten blanks, account (2), creation date, ID (9), client name (10), client account
        /// (10), line number (5), invoice id (6) and type code (2).
        /// </summary>
        public override string ToString()
        {
            string sRet = "";

            int iLen = 2;
            sRet += EldeTro.CStr.Format(sBankCode, iLen, " ", true);
            sRet += EldeTro.CStr.Format("|", 1, " ");
            iLen = 3;
            sRet += EldeTro.CStr.Format(sBranchCode, iLen, " ", true);
            sRet += EldeTro.CStr.Format("|", 1, " ");
            sRet += EldeTro.CStr.Format("|", 1, " ");
            iLen = 8; sRet += EldeTro.CStr.Format(sBankAcc, iLen, " ", true);
            sRet += EldeTro.CStr.Format("|", 1, " ");
            iLen = 8; sRet += EldeTro.CStr.Format(sChekNo, iLen, " ", true);
            sRet += EldeTro.CStr.Format("|", 1, " ");
            // In a .NET custom format "/" is the current culture's date separator, so the date's
            // written form depends on the culture.
            iLen = 8; sRet += EldeTro.CStr.Format(dtValue.ToString("dd/MM/yy"), iLen, " ");
            sRet += EldeTro.CStr.Format("|", 1, " ");
            sRet += EldeTro.CStr.Format(" ", 7, " ");
            sRet += EldeTro.CStr.Format("|", 1, " ");
            // A count of 0, as on later installments, leaves the column blank.
            iLen = 6; sRet += EldeTro.CStr.Format(iTotalPayments > 0 ? iTotalPayments.ToString() : "", iLen, " ", true);
            sRet += EldeTro.CStr.Format("|", 1, " ");

            // The amount is rounded to two places, and commas are removed from the N2 text. For
            // example, 1234.5 gives "1,234.50" in a culture that groups with commas, and that
            // becomes "1234.50".
            iLen = 10; sRet += EldeTro.CStr.Format(Math.Round(cAmount, 2).ToString("N2").Replace(",", ""), iLen, " ", true);
            sRet += EldeTro.CStr.Format("|", 1, " ");
            // A zero invoice total is written as a blank column rather than "0.00".
            iLen = 11; sRet += EldeTro.CStr.Format(cInvTotal == 0 ? "" : Math.Round(cInvTotal, 2).ToString("N2").Replace(",", ""), iLen, " ", true);
            sRet += EldeTro.CStr.Format("|", 1, " ");
            sRet += EldeTro.CStr.Format("", 10, " ");
            sRet += EldeTro.CStr.Format("|", 1, " ");
            iLen = 2; sRet += EldeTro.CStr.Format(sAcc, iLen, " ", true);
            sRet += EldeTro.CStr.Format("|", 1, " ");
            iLen = 8; sRet += EldeTro.CStr.Format(dtCreated.ToString("dd/MM/yy"), iLen, " ");
            sRet += EldeTro.CStr.Format("|", 1, " ");
            iLen = 9; sRet += EldeTro.CStr.Format(sID, iLen, " ", true);
            sRet += EldeTro.CStr.Format("|", 1, " ");
            iLen = 10; sRet += EldeTro.CStr.Format(sClientName, iLen, " ", true);
            sRet += EldeTro.CStr.Format("|", 1, " ");
            // The client account is filled with "0" rather than spaces.
            iLen = 10; sRet += EldeTro.CStr.Format(sHashClientId, iLen, "0", true);
            sRet += EldeTro.CStr.Format("|", 1, " ");
            // The line number is filled with zeros to five digits; for example, 3 gives "00003".
            iLen = 5; sRet += EldeTro.CStr.Format(iLineCount, iLen, "0");
            sRet += EldeTro.CStr.Format("|", 1, " ");
            iLen = 6;
            // Only the last six digits of the invoice id are kept; for example, 12345678 becomes
            // "345678".
            sRet += EldeTro.CStr.Format(iInvoiceId.ToString().Length > 6? iInvoiceId.ToString().Substring(iInvoiceId.ToString().Length-6):iInvoiceId.ToString(), iLen, " ", true);
            sRet += EldeTro.CStr.Format("|", 1, " ");
            iLen = 2; sRet += EldeTro.CStr.Format(iInvoiceTypeCode, iLen, " ");
            return sRet;
        }


    }


}
