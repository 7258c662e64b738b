/*
 * Holds one report line of an order's room and extra amounts and derives totals and commissions
 * from them. Each fc-prefixed property formats a decimal with the N2 pattern, so it follows the
 * current culture's group and decimal separators. Commission rates are whole percents and are
 * divided by 100.
 */
using System;

namespace RalteRia.Data.Common
{
    public class CEngineRptLine
    {
        public short iItemId { get; set; }
        public int iOrderId { get; set; }
        public decimal cRooms { get; set; }
        public string fcRooms => cRooms.ToString("N2");
        public decimal cExtras { get; set; }
        public string fcExtras => cExtras.ToString("N2");
        public decimal cMidaliaCommissionRooms { get; set; }
        public decimal cMidaliaCommissionExtras { get; set; }
        public decimal cRooms_NotPaid { get; set; }
        public decimal cExtrass_NotPaid { get; set; }
        /// <summary>
        /// Formats the unpaid extras (cExtrass_NotPaid), not cExtras.
        /// </summary>
        public string fcEngineExtrass => cExtrass_NotPaid.ToString("N2");
        public decimal cCommissionPrePaid { get; set; }
        public decimal cTotal => this.cRooms + this.cExtras;
        public string fcTotal => this.cTotal.ToString("N2");
        /// <summary>
        /// Commission on unpaid amounts. Example: rooms 1000 at 10 and extras 200 at 5 give 100 +
        /// 10 = 110.
        /// </summary>
        public decimal cCommissionNeedPay => this.cRooms_NotPaid * this.cMidaliaCommissionRooms / 100 + this.cExtrass_NotPaid * this.cMidaliaCommissionExtras / 100;
        public System.DateTime dtLastCommissionPaid { get; set; }
        public decimal cRooms_AutoCharges { get; set; }
        public decimal cExtras_AutoCharges { get; set; }
        /// <summary>
        /// Same formula as cCommissionNeedPay, applied to the auto-charged amounts.
        /// </summary>
        public decimal cAutoCharges => this.cRooms_AutoCharges * this.cMidaliaCommissionRooms / 100 + this.cExtras_AutoCharges * this.cMidaliaCommissionExtras / 100;
        /// <summary>
        /// Shows the recorded prepaid commission when it is above zero. Otherwise it shows the
        /// computed unpaid commission, so a prepaid value of zero or below falls back.
        /// </summary>
        public string fcCommission => (this.bIsPrePaid ? cCommissionPrePaid : cCommissionNeedPay).ToString("N2");
        public bool bIsPrePaid=>this.cCommissionPrePaid > 0;
    }
}
