/*
 * Holds the fields of one journal move line and writes them out in one of three forms: a
 * fixed-width record (ToString), a comma-separated record (To_CSV_String), or a short
 * comma-separated record used only for item ids 1002 and 6969 (To_MoveInX_CSV_String). The caller
 * fills the public fields and then calls a render method. The export parameters given to the
 * constructor choose the layout. bHashDos narrows several widths and drops the trailing
 * value-date, reference and quantity columns. bReverseHeb passes Hebrew text through ReverseHeb,
 * and bArdani picks the Latin euro code. ToString and To_CSV_String both raise dtValue3 to
 * 2001-01-01 when it is earlier, so rendering writes back to that field.
 */
using System;

namespace GalvaRix.HashExport
{
    public class CHash_MoveInLine : BCBookKeepingExport_MoveInLine
    {
        public bool bStorno;
        public string sMoveType;
        public int iInvoiceType = -1;
        public string sRef1;
        public string sRef2;
        public DateTime dtRef1;
        public DateTime dtValue;
        public string sDetails = "";
        public string sAccDebit1 = "";
        public string sAccDebit2 = "";
        public string sAccCredit1 = "";
        public string sAccCredit2 = "";
        /// <summary>
        /// Currency code chosen by the render methods: 0 and 1 both print "$", 2 prints a euro
        /// code, 3 prints a fixed Hebrew code, and any other value is looked up in
        /// _Params.CurrencyList. Code 0 also forces the four foreign-currency amounts to zero in
        /// the output.
        /// </summary>
        public short iCurrency;
        public decimal cAccDebit1;
        public decimal cAccDebit2;
        public decimal cAccCredit1;
        public decimal cAccCredit2;

        /// <summary>
        /// Foreign-currency amounts are written only when iCurrency is not 0; with currency 0 the
        /// output holds zeros whatever these fields contain.
        /// </summary>
        public decimal cAccDebit1_Forign;
        public decimal cAccDebit2_Forign;
        public decimal cAccCredit1_Forign;
        public decimal cAccCredit2_Forign;

        /// <summary>
        /// Parsed as an Int32 by every render method that uses it; empty or non-numeric text
        /// becomes 0.
        /// </summary>
        public string sRef3 = "";
        /// <summary>
        /// Defaults to 1, so a line with no quantity set still writes 1 in the quantity column.
        /// </summary>
        public decimal dQty = 1;
        /// <summary>
        /// Any date before 2001-01-01, including the default DateTime, is overwritten with
        /// 2001-01-01 by ToString and To_CSV_String (full layout only).
        /// </summary>
        public DateTime dtValue3;

        public int iSalesSegment;
        public int iEventSegment;
        public string sAccSalesSegment = "";
        public string sAccEventSegment = "";
        public string sProfitCenter = "";

        //CONSTRUSCTOR
        public CHash_MoveInLine(CBookKeepingExportParams a_Params) { _Params = a_Params; }

        /// <summary>
        /// Builds the fixed-width record by passing each value to EldeTro.CStr.Format with the
        /// width and fill character noted in each column comment. Where two widths are given,
        /// bHashDos selects the first.
        /// </summary>
        public override string ToString()
        {
            int iLen = 0;
            string sRet = "";
         
            //Threee Letters Move Type * 3
            sRet += EldeTro.CStr.Format(_Params.bReverseHeb == true ? EldeTro.CStr.ReverseHeb(sMoveType) : sMoveType,3, " ");
            //Ref.1 - Invoice number * 5/9 (Right to left)
            iLen = _Params.bHashDos == true ? 5 : 9;
            // sRef1 goes through Convert.ToInt32 with no catch here, so non-numeric text throws
            // out of ToString; a null string converts to 0. The number is filled with "0" to width
            // 5 (bHashDos) or 9.
            sRet += EldeTro.CStr.Format(System.Convert.ToInt32(sRef1), iLen, "0");
           
            //Ref.2 * 5 (Left to Right)
            bool bLeft = true;
            // Unlike the other calls, Ref.2 passes bLeft = true, which gives the left-to-right
            // column the comment above describes.
            sRet += EldeTro.CStr.Format(sRef2, 5, " ", bLeft);
            //Document creation date * 8
            sRet += EldeTro.CStr.FormatDate_DDMMYY(dtRef1);
            //Move value date * 8
            sRet += EldeTro.CStr.FormatDate_DDMMYY(dtValue);
            //Forign Currency kind * 2/4
            iLen =  _Params.bHashDos == true ? 2 : 4;
            switch (iCurrency)
            {
                case 0: sRet += EldeTro.CStr.Format("$", iLen, " "); break;
                case 1: sRet += EldeTro.CStr.Format("$", iLen, " "); break;
                // The euro code is Latin "EUR" when either bHashDos or bArdani is set and the
                // Hebrew word otherwise. Either form is reversed when bReverseHeb is set.
                case 2: sRet += EldeTro.CStr.Format(_Params.bReverseHeb == true ? EldeTro.CStr.ReverseHeb(_Params.bHashDos == true || _Params.bArdani == true ? "EUR" : "אירו") : (_Params.bHashDos == true || _Params.bArdani == true ? "EUR" : "אירו"), iLen, " "); break;
                case 3: sRet += EldeTro.CStr.Format(_Params.bReverseHeb == true ? EldeTro.CStr.ReverseHeb("לש") : "לש", iLen, " "); break;
                default:
                    {
                    // foreign currency
                    string sCurrencyShortDesc = "";
                    // Any exception during the lookup, such as a code missing from the list,
                    // leaves the description empty, so the column is written as fill characters
                    // only.
                    try { sCurrencyShortDesc = _Params.CurrencyList[iCurrency].sShortDesc; } catch { }
                    sRet += EldeTro.CStr.Format(_Params.bReverseHeb == true ? EldeTro.CStr.ReverseHeb(sCurrencyShortDesc) : sCurrencyShortDesc, iLen, " ");
                    break;
                    }
            }
            //Details * 22/50
            iLen = _Params.bHashDos == true ? 22 : 50;
            sRet += EldeTro.CStr.Format(sDetails, iLen, " ");

            //Primary debit account number * 8
            sRet += EldeTro.CStr.Format(sAccDebit1, 8, " ");

            //Secondary debit account number * 8
            sRet += EldeTro.CStr.Format(sAccDebit2, 8, " ");

            //Primary credit account number * 8
            sRet += EldeTro.CStr.Format(sAccCredit1, 8, " ");

            //Secondary credit account number * 8
            sRet += EldeTro.CStr.Format(sAccCredit2, 8, " ");

            //First debit amount * 9
            sRet += EldeTro.CStr.Format(cAccDebit1, 9, 2);

            //Second debit amount * 9
            sRet += EldeTro.CStr.Format(cAccDebit2, 9, 2);

            //First credit amount * 9
            sRet += EldeTro.CStr.Format(cAccCredit1, 9, 2);

            //Second credit amount * 9
            sRet += EldeTro.CStr.Format(cAccCredit2, 9, 2);

            // Currency 1 also prints "$", but it reaches this branch and writes the stored foreign
            // amounts, while currency 0 writes four zero amounts.
            if (iCurrency != 0)
            {
                //First debit amount in foreign currency * 9
                sRet += EldeTro.CStr.Format(cAccDebit1_Forign,9,2);

                //Second debit amount in foreign currency * 9
                sRet += EldeTro.CStr.Format(cAccDebit2_Forign,9,2);

                //First credit amount in foreign currency * 9
                sRet += EldeTro.CStr.Format(cAccCredit1_Forign,9,2);

                //Second credit amount in foreign currency * 9
                sRet += EldeTro.CStr.Format(cAccCredit2_Forign,9,2);
            }
            else
            {
                //First debit amount in foreign currency * 9
                sRet += EldeTro.CStr.Format(0,9,2);

                //Second debit amount in foreign currency * 9
                sRet += EldeTro.CStr.Format(0, 9, 2);

                //First credit amount in foreign currency * 9
                sRet += EldeTro.CStr.Format(0, 9, 2);

                //Second credit amount in foreign currency * 9
                sRet += EldeTro.CStr.Format(0, 9, 2);
            }


            // HASH DOS doesn't have extra columns
            if (_Params.bHashDos == false)
            {
                //Movement-line value date *8
                if (dtValue3 < Convert.ToDateTime("2001-01-01"))
                    dtValue3 = Convert.ToDateTime("2001-01-01");

                // The date is written after the clamp above, so a line with no dtValue3 set still
                // gets 2001-01-01 in this column.
                sRet += EldeTro.CStr.FormatDate_DDMMYY(dtValue3);

                // another reference number *8
                int iRef3 = 0;
                // For example, sRef3 "123" gives 123, while "" (the default), "12A" or a value
                // beyond Int32 range gives 0 because the exception is swallowed.
                try { iRef3 = Convert.ToInt32(sRef3); } catch { }

                sRet += EldeTro.CStr.Format(iRef3, 8, "0");

                //Quantity * 9/3
                sRet += EldeTro.CStr.Format(Convert.ToDecimal(dQty), 9, 3);
            }


            // The bHashDos layout ends after the eight amount columns. The other layout adds the
            // line date, Ref.3 and quantity.
            return sRet;
        }



        /// <summary>
        /// An amount is written with the invariant culture, so a culture which writes a decimal
        /// comma cannot add an extra column.
        /// </summary>
        private static string Amount(decimal cValue)
        {
            // For example, 1234.50m becomes "1234.50". There is no thousands separator, and the
            // decimal point is used in every culture.
            return cValue.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The default overload writes the full four-account layout.
        /// </summary>
        public string To_CSV_String()
        {
            bool bReduceToAccToOne = false;
            return To_CSV_String(bReduceToAccToOne);
        }
        /// <summary>
        /// Writes each column followed by a comma, the last one included, so every record ends with
        /// a comma. Dates use ToShortDateString and so follow the current culture. Amounts go
        /// through Amount, but the zero placeholders use (0).ToString(). bReduceToAccToOne replaces
        /// the four account and eight amount columns with two accounts and four summed amounts.
        /// </summary>
        public string To_CSV_String(bool bReduceToAccToOne)
        {
            string sRet = "";

            // Move type is written at full length here, with no width limit as in ToString.
            sRet += _Params.bReverseHeb == true ? EldeTro.CStr.ReverseHeb(sMoveType) : sMoveType;
            sRet += ",";

            sRet += sRef1;
            sRet += ",";
            sRet += sRef2;
            sRet += ",";

            sRet += dtRef1.ToShortDateString();
            sRet += ",";
            sRet += dtValue.ToShortDateString();
            sRet += ",";

            switch (iCurrency)
            {
                case 0: sRet += "$"; break;
                case 1: sRet += "$"; break;
                case 2: sRet += _Params.bReverseHeb == true ? EldeTro.CStr.ReverseHeb(_Params.bHashDos == true || _Params.bArdani==true ?"EUR": "אירו") : (_Params.bHashDos == true || _Params.bArdani == true ? "EUR" : "אירו"); break;
                case 3:  sRet += _Params.bReverseHeb == true ? EldeTro.CStr.ReverseHeb("לש") : "לש"; break;
                default:
                    {
                    // foreign currency
                    string sCurrencyShortDesc = "";
                    try { sCurrencyShortDesc = _Params.CurrencyList[iCurrency].sShortDesc; } catch { }
                    sRet +=  _Params.bReverseHeb == true ? EldeTro.CStr.ReverseHeb(sCurrencyShortDesc) :sCurrencyShortDesc;
                    break;
                    }

            }
            sRet += ",";

            // Reversal runs before the replace, and any comma in the details becomes a period so
            // free text cannot split the record into extra columns.
            sRet += (_Params.bReverseHeb == true ? EldeTro.CStr.ReverseHeb(sDetails) : sDetails).Replace(",", ".");
            sRet += ",";

            // In the full form the columns are the four accounts, the four local amounts, then the
            // four foreign amounts (or four zeros).
            if (!bReduceToAccToOne)
            {

                sRet += sAccDebit1;
                sRet += ",";
                sRet += sAccDebit2;
                sRet += ",";
                sRet += sAccCredit1;
                sRet += ",";
                sRet += sAccCredit2;
                sRet += ",";

                sRet += Amount(cAccDebit1);
                sRet += ",";
                sRet += Amount(cAccDebit2);
                sRet += ",";
                sRet += Amount(cAccCredit1);
                sRet += ",";
                sRet += Amount(cAccCredit2);
                sRet += ",";

                // Same rule as the fixed-width form: currency 0 writes zeros in place of the
                // stored foreign amounts.
                if (iCurrency != 0)
                {
                    sRet += Amount(cAccDebit1_Forign);
                    sRet += ",";
                    sRet += Amount(cAccDebit2_Forign);
                    sRet += ",";
                    sRet += Amount(cAccCredit1_Forign);
                    sRet += ",";
                    sRet += Amount(cAccCredit2_Forign);
                    sRet += ",";
                }
                else
                {
                    sRet += (0).ToString();
                    sRet += ",";
                    sRet += (0).ToString();
                    sRet += ",";
                    sRet += (0).ToString();
                    sRet += ",";
                    sRet += (0).ToString();
                    sRet += ",";
                }
            }
            else
            {
                sRet += sAccDebit1;
                sRet += ",";
                sRet += sAccCredit1;
                sRet += ",";
                // Only the primary debit and credit accounts are kept, and each carries the sum of
                // both amounts on its side. For example, cAccDebit1 100 and cAccDebit2 17 give a
                // debit amount of 117.
                sRet += Amount((cAccDebit1 + cAccDebit2));
                sRet += ",";
                sRet += Amount((cAccCredit1 + cAccCredit2));
                sRet += ",";

                if (iCurrency != 0)
                {
                    // In the reduced form the foreign debit adds both debit amounts, and the
                    // foreign credit adds both credit amounts.
                    sRet += Amount((cAccDebit1_Forign + cAccDebit2_Forign));
                    sRet += ",";
                    sRet += Amount((cAccCredit1_Forign + cAccCredit2_Forign));
                    sRet += ",";
                }
                else
                {
                    sRet += (0).ToString();
                    sRet += ",";
                    sRet += (0).ToString();
                    sRet += ",";
                }

            }


            // HASH DOS doesn't have extra columns
            if (_Params.bHashDos == false)
            {
                // Same clamp as in ToString, so calling either method leaves dtValue3 at
                // 2001-01-01 or later.
                if (dtValue3 < Convert.ToDateTime("2001-01-01"))
                    dtValue3 = Convert.ToDateTime("2001-01-01");

                sRet += dtValue3.ToShortDateString();
                sRet += ",";
                int iRef3 = 0;
                // Non-numeric or empty sRef3 is written as 0.
                try { iRef3 = Convert.ToInt32(sRef3); } catch { }
                sRet += iRef3.ToString();
                sRet += ",";
                sRet += Amount(Convert.ToDecimal(dQty));
                sRet += ",";
            }


            return sRet;
        }

    /// <summary>
    /// Returns an empty string for any item id other than 1002 or 6969. For those ids it writes
    /// quantity, Ref.1, value date, creation date, primary debit account and amount, primary credit
    /// account and amount, seven empty columns, profit center and Ref.3. Secondary accounts,
    /// foreign amounts and the bHashDos and bReverseHeb settings play no part here.
    /// </summary>
    public string To_MoveInX_CSV_String(Int16 iItemId)
            {
                string sRet = "";

                if (iItemId == 1002 || iItemId == 6969)
                {
                    sRet += Amount(Convert.ToDecimal(dQty));
                    sRet += ",";
                    sRet += sRef1;
                    sRet += ",";


                    // Value date comes before the document date here, the reverse of the order in
                    // To_CSV_String.
                    sRet += dtValue.ToShortDateString();
                    sRet += ",";

                    sRet += dtRef1.ToShortDateString();
                    sRet += ",";

                    sRet += sAccDebit1;
                    sRet += ",";

                    sRet += Amount(cAccDebit1);
                    sRet += ",";

                    sRet += sAccCredit1;
                    sRet += ",";

                    sRet += Amount(cAccCredit1);
                    sRet += ",";

                    // Together with the comma after the credit amount, these seven commas leave
                    // seven empty columns before the profit center.
                    sRet += ",";
                    sRet += ",";
                    sRet += ",";
                    sRet += ",";
                    sRet += ",";
                    sRet += ",";
                    sRet += ",";
                    sRet += sProfitCenter;
                    sRet += ",";
                    int iRef3 = 0;
                    try { iRef3 = Convert.ToInt32(sRef3); } catch { }
                    // Ref.3 is the last column and has no comma after it, unlike the records from
                    // To_CSV_String.
                    sRet += iRef3.ToString(); 
                }
                return sRet;
            }

        }
    }
