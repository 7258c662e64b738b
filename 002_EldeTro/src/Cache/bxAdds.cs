/*
 * Declares the abstract record for one charge line, with price, quantity, coupon, package and
 * audit fields, and leaves reading a DataRow to subclasses.
 */
using System;
using System.Data;
using RalteRia.Data;
using RalteRia.Data.Types;

namespace EldeTro.Cache

{
    public abstract class bxAdds
    {
        public short iItemId;
        public short iStatus;
        public int iLineId;
        public int iOrderId;
        public short iResLineId;
        public string sAdds;
        public decimal cAdds;
        public bool bPaid;
        public short iLineStatus;
        public short iQty;
        public decimal cUnitPrice;
        public decimal cDiscount;
        public decimal cMidaliaCommission;
        public short iQty_Adult;
        public short iQty_Child;
        public decimal cUnitPrice_Adult;
        public decimal cUnitPrice_Child;
        public short iDebitType;
        public short iExtraId;
        public short iCurrency;
        public DateTime dtValue;
        public short iLineType;
        public string sRemark;
        public DateTime dtCreated;
        public short iCreatedBy;
        public DateTime dtUpdate;
        public short iUpdateBy;
        public bool bCoupon;
        public short iCouponId;
        public string sCouponNo;
        public bool bCouponRecieved;
        public short iCouponRecievedBy;
        DateTime dtCouponRecieved;
        public int iReservationLineId;
        public int iCouponInvoiceId;
        public bool bIsPackageHeader = false; // only for packages charges.  saving on entering saveing Package Header or Package lines to Adds
        public short iPackageId;
        /// <summary>
        /// These two fields start at 0 and false. The rest take their type defaults until a
        /// subclass's Fill sets them.
        /// </summary>
        public int iPackageParentLineId = 0;
        public short iCouponItemId;
        bool bBonPrinted;
        public int iSubItemId;
        public short iRoomId;
        public int iPrevLineId;
        public short iPriceCategory;
        public int iClientId;
        public int iChildIndex;  // to mark lines of lookup reservations that generate a new line by the generic SP function ins_new_charges_line

        /// <summary>
        /// Subclasses map the row's columns onto these fields.
        /// </summary>
        public abstract void Fill(DataRow dr);
    }
   
}
