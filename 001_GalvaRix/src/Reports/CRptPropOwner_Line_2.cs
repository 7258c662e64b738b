/*
 * A plain data holder for one line of a property-owner report. It keeps public fields for ids,
 * dates, amounts and flags, plus read-only string properties that format those values for display.
 * Dates are shown as day/month/year. Money shows a shekel sign in front when iCurrency is 0, gets
 * a symbol from GetCurrencySymbol appended after the number when iCurrency is positive, and gets
 * no symbol when iCurrency is negative.
 */
using System;

namespace GalvaRix.Reports
{
    public class CRptPropOwner_Line_2
    {
        public eRptPropOwnerLineType_t eRptPropOwnerLineType;
        public string sPropOwnerName = "";
        public Int16 iItemId;
        public Int16 iStatus;
        public Int16 iRoomsGroup;
        public int iOrderId;
        public int iSubItemId;

        public string sDesc = "";

        public Int16 iRoomId;
        public string sRoomName = "";

        public int iPropOwnerId;

        public Int16 iAgentId;

        public int iAgentClientId;

        public int iClientId;

        public bool bMonthly;
        public Int16 iMonthIndex;

        public Int16 iExtraId;

        public int iAddsLineId;

        public int iReservationLineId;

        public DateTime dtStart;

        public DateTime dtEnd;

        public DateTime dtStart_ForRpt;

        public DateTime dtEnd_ForRpt;

        public string sRemark = "";

        public bool bPaid;

        public Int16 iCurrency;

        public decimal cPrice_0;
        public decimal cPrice_1;

        public decimal cAgent_0;
        public decimal cAgent_1;

        public decimal cLocalAmount;
        public decimal cPaid_ByClient;
        public bool bPaidByClient;
        public decimal cPropertyOwnerPercent;
        public decimal cLineTarrif;
        public decimal cManagementFee;
        public bool bLineTarrifPercent;
        public decimal cPropertyOwnerFixed;

        public decimal cPropertyOwner;
        public decimal cPropertyOwner_1;
        public decimal cPaid;

        public string sRptPropOwnerLineType;

        public string sdtStart_ForRpt
        {
            get
            {
                // In .NET custom formats "/" is the current culture's date separator, so the
                // output separator follows the culture rather than always being a slash.
                return this.dtStart_ForRpt.ToString("dd/MM/yyyy");
            }
        }

        public string sdtEnd_ForRpt
        {
            get
            {
                return this.dtEnd_ForRpt.ToString("dd/MM/yyyy");
            }
        }

        /// <summary>
        /// Two decimals with group separators; for example iCurrency 1 and cPrice_1 1234.5 give
        /// "1,234.50$" under a culture that groups with commas.
        /// </summary>
        public string fcPrice_1
        {
            get
            {
                string sRes = "";
                if (this.iCurrency == 0)
                {
                    sRes = "₪";
                }
                sRes += this.cPrice_1.ToString("N2");
                if (this.iCurrency > 0)
                {
                    sRes += GetCurrencySymbol(this.iCurrency);
                }
                return sRes;
            }
        }

        public string fcAgent_1
        {
            get
            {
                string sRes = "";
                if (this.iCurrency == 0)
                {
                    sRes = "₪";
                }
                sRes += this.cAgent_1.ToString("N2");
                if (this.iCurrency > 0)
                {
                    sRes += GetCurrencySymbol(this.iCurrency);
                }
                return sRes;
            }
        }

        /// <summary>
        /// Net of the agent share, formatted like fcPrice_1; for example 1000 minus 150 with
        /// iCurrency 2 gives "850.00€".
        /// </summary>
        public string fcPrice_1_Minus_cAgent
        {
            get
            {
                string sRes = "";
                if (this.iCurrency == 0)
                {
                    sRes = "₪";
                }
                sRes += (this.cPrice_1 - this.cAgent_1).ToString("N2");
                if (this.iCurrency > 0)
                {
                    sRes += GetCurrencySymbol(this.iCurrency);
                }
                return sRes;
            }
        }

        /// <summary>
        /// Rounds to whole units with N0 and adds no currency symbol, unlike the _1 variant below.
        /// </summary>
        public string fcPropertyOwner_0
        {
            get
            {
                return this.cPropertyOwner.ToString("N0");
            }
        }

        /// <summary>
        /// Same symbol rules as fcPrice_1 but rounded to whole units, so 1234.5 shows as "1,235" in
        /// front of or behind the symbol.
        /// </summary>
        public string fcPropertyOwner_1
        {
            get
            {
                string sRes = "";
                if (this.iCurrency == 0)
                {
                    sRes = "₪";
                }
                sRes += this.cPropertyOwner_1.ToString("N0");
                if (this.iCurrency > 0)
                {
                    sRes += GetCurrencySymbol(this.iCurrency);
                }
                return sRes;
            }
        }

        public string fcPropertyOwnerPercent
        {
            get
            {
                string sRes = "";
                // -1 is treated as a marker and shown as "~"; every other value, other negatives
                // included, is shown with two decimals and no percent sign.
                if (this.cPropertyOwnerPercent == new decimal(-1))
                {
                    sRes = "~";
                }
                else
                {
                    sRes = this.cPropertyOwnerPercent.ToString("N2");
                }
                return sRes;
            }
        }

        /// <summary>
        /// Codes 0 to 3 map to fixed symbols, and any other code comes back as its own digits. For
        /// example, code 7 with a price of 5 yields "5.007" in the callers above.
        /// </summary>
        private string GetCurrencySymbol(Int16 iCurrency)
        {
            switch (iCurrency)
            {
                case 0:
                    return "₪";
                case 1:
                    return "$";
                case 2:
                    return "€";
                case 3:
                    return "£";
                default:
                    return iCurrency.ToString();
            }
        }
    }
}
