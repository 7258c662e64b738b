/*
 * Holds one journal record of the export and renders it as a fixed-width line. COne fills one line
 * per client, income or tender entry. Dup copies a line into a fresh one for installment
 * splitting, and ToString(int) lays out the record with the invoice index that WriteToFile
 * assigns. Amounts print with two decimals and no group commas. Quantity, VAT, foreign amount and
 * currency code are written only for Income lines and are blank otherwise.
 */
using System;

namespace GalvaRix.HashExport
{
    class COne_MoveInLine : BCBookKeepingExport_MoveInLine
    {
        public eOneLineType_t eLineType;

        public int iInvoiceId;
        public int iLineIndex;

        public string sRef1; //  מספר חשבונית
        public string sRef2; // מספר הזמנה
        public DateTime dtCreated;
        public DateTime dtValue;
        public DateTime dtPayment;
        public string sAcc;
        public string sVatCode = "";
        public string sAccOposit;

        public short iCurrency;
        public decimal cAmount;
        public decimal cVat;
        public decimal cExchangeRate;
        public short iCurrencyForiegn;
        public decimal cAmountForiegn;

        public string sYaadTamhiri = "";

        public eDeditCredit_t eDeditCredit;
        public string sRemark;
        public string sDetails;

        public short iQty;

        /// <summary>
        /// Keeps the export parameters, which ToString reads for the Hebrew-reversal setting.
        /// </summary>
        public COne_MoveInLine(CBookKeepingExportParams a_Params)
        {
            _Params = a_Params;
        }

        /// <summary>
        /// Copies each declared field of Source. _Params is not copied and stays the one given to
        /// this line's constructor.
        /// </summary>
        public void Dup(COne_MoveInLine Source)
        {
            this.eLineType = Source.eLineType;
            this.iInvoiceId = Source.iInvoiceId;
            this.iLineIndex = Source.iLineIndex;
            this.sRef1 = Source.sRef1;
            this.sRef2 = Source.sRef2;
            this.dtCreated = Source.dtCreated;
            this.dtValue = Source.dtValue;
            this.dtPayment = Source.dtPayment;
            this.sAcc = Source.sAcc;
            this.sAccOposit = Source.sAccOposit;
            this.iCurrency = Source.iCurrency;
            this.cAmount = Source.cAmount;
            this.cVat = Source.cVat;
            this.cExchangeRate = Source.cExchangeRate;
            this.iCurrencyForiegn = Source.iCurrencyForiegn;
            this.cAmountForiegn = Source.cAmountForiegn;
            this.eDeditCredit = Source.eDeditCredit;
            this.sRemark = Source.sRemark;
            this.sDetails = Source.sDetails;
            this.iQty = Source.iQty;
            this.sVatCode = Source.sVatCode;
            this.sYaadTamhiri = Source.sYaadTamhiri;
        }

        /// <summary>
        /// The record with invoice index 0, as FileLines lists it.
        /// </summary>
        public override string ToString() { return ToString(0); }

        /// <summary>
        /// Concatenates the fields in order, with dates as eight-digit year, month, day. Rendering
        /// rounds cVat and cAmountForiegn to 2 places and stores them back in the fields, so
        /// calling it changes the line.
        /// </summary>
        public string ToString(int iInvIndex)
        {
            int iLen;
            string sLn = "";
            iLen = 3; sLn += EldeTro.CStr.Format("212", iLen, " ");
            iLen = 2; string sTransCode = "1"; sLn += EldeTro.CStr.Format(sTransCode, iLen, " ", true);
            iLen = 4; sLn += EldeTro.CStr.Format(iInvIndex.ToString(), iLen, " ", true);
            iLen = 1;
            // A one-character marker, written only for Income lines; other lines get a blank.
            if (eLineType == eOneLineType_t.Income)
            {
                sLn += EldeTro.CStr.Format(@"ע", iLen, " ");
            }
            else
            {
                sLn += EldeTro.CStr.Format(@" ", iLen, " ");
            }


            iLen = 8; sLn += EldeTro.CStr.Format(dtCreated.ToString("yyyyMMdd"), iLen, " ");
            iLen = 8; sLn += EldeTro.CStr.Format(dtPayment.ToString("yyyyMMdd"), iLen, " ");
            iLen = 8; sLn += EldeTro.CStr.Format(dtValue.ToString("yyyyMMdd"), iLen, " ");

            iLen = 9; sLn += EldeTro.CStr.Format(iInvoiceId.ToString(), iLen, " ", true);
            iLen = 9; sLn += EldeTro.CStr.Format("", iLen, " ");
            iLen = 9; sLn += EldeTro.CStr.Format(sAcc, iLen, " ");
            iLen = 9; sLn += EldeTro.CStr.Format("", iLen, " ");

            iLen = 1;sLn += EldeTro.CStr.Format("", iLen, " ");


            iLen = 9; sLn += EldeTro.CStr.Format("", iLen, " ");
            iLen = 9; sLn += EldeTro.CStr.Format("", iLen, " ");
            iLen = 9; sLn += EldeTro.CStr.Format((_Params.bReverseHeb ? EldeTro.CStr.ReverseHeb("") : ""), iLen, " ", true);
            iLen = 9; sLn += EldeTro.CStr.Format("", iLen, " ");

            if (eLineType == eOneLineType_t.Income)
            {
                // The whole-number quantity is shown with two decimals, so 3 gives 3.00.
                iLen = 12; decimal qty = Convert.ToDecimal(iQty); sLn += EldeTro.CStr.Format(Math.Round(qty, 2).ToString("N2").Replace(",", ""), iLen, " ", true);
            }
            else
            {
                iLen = 12; sLn += EldeTro.CStr.Format("", iLen, " ");
            }



            // Rounded to 2 places with the current culture's group separators removed, so 1234.567
            // gives 1234.57 under comma grouping.
            iLen = 12; sLn += EldeTro.CStr.Format((Math.Round(cAmount, 2)).ToString("N2").Replace(",", ""), iLen, " ", true);

            if (eLineType == eOneLineType_t.Income)
            {
                iLen = 12; cVat = Math.Round(cVat, 2); sLn += EldeTro.CStr.Format(cVat.ToString("N2").Replace(",", ""), iLen, " ", true);
            }
            else
            {
                iLen = 12; sLn += EldeTro.CStr.Format("", iLen, " ");
            }

            if (iCurrency >0 && eLineType == eOneLineType_t.Income)
            {
                iLen = 12; cAmountForiegn = Math.Round(cAmountForiegn, 2); sLn += EldeTro.CStr.Format((cAmountForiegn).ToString("N2").Replace(",", ""), iLen, " ", true);
            }
            else
            {
                iLen = 12; sLn += EldeTro.CStr.Format("", iLen, " ");
            }

            iLen = 2;

            // The currency code appears only for Income lines with a positive currency: ILS maps
            // to 1, USD to 2 and any other currency to 90.
            if (iCurrency >0 && eLineType == eOneLineType_t.Income)
            {
                sTransCode = "";

                switch (iCurrency)
                {
                    case (short)RalteRia.Data.Types.eCurrency_t.ILS: sTransCode = "1"; break;
                    case (short)RalteRia.Data.Types.eCurrency_t.USD: sTransCode = "2"; break;
                    default: sTransCode += "90"; break;
                }

                sLn += EldeTro.CStr.Format(sTransCode, iLen, " ", true);
            }
            else
            {
                sLn += EldeTro.CStr.Format("", iLen, " ");
            }

            // Details are written reversed for Hebrew when bReverseHeb is set.
            iLen = 20; sLn += EldeTro.CStr.Format(_Params.bReverseHeb ? EldeTro.CStr.ReverseHeb(sDetails) : sDetails, iLen,  " ", true);
            iLen = 20; sLn += EldeTro.CStr.Format((_Params.bReverseHeb ? EldeTro.CStr.ReverseHeb("") : ""), iLen, " ", true);

            iLen = 2; sLn += EldeTro.CStr.Format("", iLen, " ");

            return sLn;
        }


    }
}
