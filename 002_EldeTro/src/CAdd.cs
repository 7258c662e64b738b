/*
 * Holds one extra charge line on a reservation: description, quantities and unit prices split into
 * adult and child, discount, payment state, coupon data, package membership, meal timings,
 * activity lines and monthly payments. The constructor sets working defaults (quantity 1, line
 * status 1, zero amounts, an empty meal list, no activities). The read-only flags work out the
 * line's kind from these fields.
 */
using System;
using System.Collections.Generic;
using RalteRia.Data.Types;

namespace EldeTro
{
    public class CAdd
    {
        public short iItemId;
        public short iExtraId;
        public string sDesc;
        public string sRealizeCode;
        public decimal cPrice;
        public decimal cMidaliaCommission;
        public short iQty;//total qty (or qty Adult)
        public short iQty_Adult;
        public short iQty_Child;


        public decimal cUnitPrice;
        public decimal cUnitPrice_Adult;
        public decimal cUnitPrice_Child;

        public decimal cDiscount;


        public bool bPaid;
        public decimal cPaid;

        public int iLineId;
        public short iChangeLevel;
        public int iLineStatus;
        public short iResLineId;

        public short iCurrency;
        public string sRemark = "";
        public DateTime dtValue;
        public eDebitType_t eDebitType;
        public string sdtTime = "";
        public eExtraType_t eExtraType;//single/ double, 
        public eDebitType_t eAddsDebitType;//debit type Source From DB,
        public List<BCMealTimingLine> lstMealsTiming;

        public bool bCoupon;
        public short iCouponItemId;
        public short iCouponId;
        public string sCouponNo;

        public BClstActivities lstActivities;

        public int iReservationLineId;

        //-------package------
        public short iPackageId;
        public bool bIsPackageHeader;
        /// <summary>
        /// A line with a package id above zero counts as a package member only when it is not the
        /// package header itself.
        /// </summary>
        public bool bIsPackageLine { get { return iPackageId > 0 && !bIsPackageHeader; } }
        public int iPackageParentLineId;

        public bool bBonPrinted;

        public int iSubItemId;
        public short iRoomId;
        public List<CResMonthlyPaymentLine> lstMonthlyPayments;

        public bool bTuristNoVat;
        public short iPriceCategory;

        public int iClientId;
        public short iChildIndex; //for subItem extra 
        public CAdd()
        {
            this.sDesc = "";
            this.cPrice = this.cUnitPrice = this.cDiscount = Convert.ToDecimal(0);
            this.iQty = 1;
            this.bPaid = false;
            this.iLineId = 0;
            this.iChangeLevel = 0;
            this.iLineStatus = 1;
            this.iResLineId = 0;
            this.iReservationLineId = 0;
            this.lstMealsTiming = new List<BCMealTimingLine>();
            this.iCouponId = 0;
            this.sCouponNo = "";
            // With no activity list, bIsActivity stays false.
            this.lstActivities = null;
            this.dtValue = dt.Now();
        }

        /// <summary>
        /// True only when the list exists, holds at least one line, and that first line has a
        /// nonzero activity id; later lines are not checked.
        /// </summary>
        public bool bIsActivity { get { return this.lstActivities != null && this.lstActivities.lst.Count > 0 && this.lstActivities.lst[0].iActivityId != 0; } }
        /// <summary>
        /// Lunch, Breakfast, Dinner and also None all count as meals.
        /// </summary>
        public bool bIsMeal { get { return eExtraType == eExtraType_t.Lunch | eExtraType == eExtraType_t.Breakfast | eExtraType == eExtraType_t.Dinner | eExtraType == eExtraType_t.None; } }
        /// <summary>
        /// sdtTime must not be null; it starts as "", so the flag stays false until time text is
        /// set.
        /// </summary>
        public bool bTiming { get { return this.sdtTime.Length > 0; } }
    }
}
