/*
 * Holds and renders the closing record. It contains record type 999, a company code, invoice and
 * invoice-line counts zero-padded to 9 digits, debit and credit totals with two decimals and no
 * group commas in 12-character fields, and 153 blanks. The field widths add up to 200 characters.
 */
using System;

namespace GalvaRix.HashExport
{
    public class COne_FooterLine
    {
        public string sFileLinesType = "999";
        public string sCompanyCode = "01";

        public int iTotal_Invoices = 0;
        public int iTotal_InvoiceLines = 0;
        public decimal cTotal_Debits = 0;
        public decimal cTotal_Credits = 0;


        public override string ToString()
        {
            string s = "";
            int iLen;

            iLen = 3; s += EldeTro.CStr.Format(sFileLinesType, iLen, " ");
            iLen = 2; s += EldeTro.CStr.Format(sCompanyCode, iLen, " ");
            iLen = 9; s += EldeTro.CStr.Format(iTotal_Invoices, iLen, "0");

            iLen = 9; s += EldeTro.CStr.Format(iTotal_InvoiceLines, iLen, "0");
            iLen = 12; s += EldeTro.CStr.Format(cTotal_Debits.ToString("N2").Replace(",", ""), iLen, " ", true);
            iLen = 12; s += EldeTro.CStr.Format(cTotal_Credits.ToString("N2").Replace(",", ""), iLen, " ", true);


            iLen = 153; s += EldeTro.CStr.Format("", iLen, " ");

            return s;

        }
    }
}
