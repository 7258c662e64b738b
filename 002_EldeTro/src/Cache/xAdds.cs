/*
 * Maps one add-on row of a data table onto a bxAdds object and declares the abstract cache over
 * such objects. xAdds adds a constructor that copies fields from another bxAdds and a Fill
 * override that reads named columns from a DataRow. BCCache_Adds declares lookups of add-on lines
 * by item and line id, by item, order and line type, or by item and value date, plus MarkDirty
 * calls that take the same item, line, order and type values.
 */
using System;
using System.Data;

namespace EldeTro.Cache
{
    public class xAdds : bxAdds
    {
        public xAdds()
        {

        }

        /// <summary>
        /// Assigns the fields one by one, so later changes to the source's value fields do not
        /// reach the copy.
        /// </summary>
        public xAdds(bxAdds ToCopy)
        {
            this.bCoupon = ToCopy.bCoupon;
            this.bCouponRecieved = ToCopy.bCouponRecieved;
            this.bPaid = ToCopy.bPaid;
            this.cAdds = ToCopy.cAdds;
            this.cDiscount = ToCopy.cDiscount;
            this.cMidaliaCommission = ToCopy.cMidaliaCommission;
            this.cUnitPrice = ToCopy.cUnitPrice;
            this.cUnitPrice_Adult = ToCopy.cUnitPrice_Adult;
            this.cUnitPrice_Child = ToCopy.cUnitPrice_Child;
            this.dtCreated = ToCopy.dtCreated;
            this.dtUpdate = ToCopy.dtUpdate;
            this.dtValue = ToCopy.dtValue;
            this.iCouponId = ToCopy.iCouponId;
            this.iCouponInvoiceId = ToCopy.iCouponInvoiceId;
            this.bIsPackageHeader = ToCopy.bIsPackageHeader;
            this.iCouponItemId = ToCopy.iCouponItemId;
            this.iCouponRecievedBy = ToCopy.iCouponRecievedBy;
            this.iCreatedBy = ToCopy.iCreatedBy;
            this.iCurrency = ToCopy.iCurrency;
            this.iDebitType = ToCopy.iDebitType;
            this.iExtraId = ToCopy.iExtraId;
            this.iItemId = ToCopy.iItemId;
            this.iLineId = ToCopy.iLineId;
            this.iLineStatus = ToCopy.iLineStatus;
            this.iLineType = ToCopy.iLineType;
            this.iOrderId = ToCopy.iOrderId;
            this.iPackageId = ToCopy.iPackageId;
            this.iPackageParentLineId = ToCopy.iPackageParentLineId;
            this.iPrevLineId = ToCopy.iPrevLineId;
            this.iPriceCategory = ToCopy.iPriceCategory;
            this.iStatus = ToCopy.iStatus;
            this.iQty = ToCopy.iQty;
            this.iQty_Adult = ToCopy.iQty_Adult;
            this.iQty_Child = ToCopy.iQty_Child;
            this.iReservationLineId = ToCopy.iReservationLineId;
            this.iResLineId = ToCopy.iResLineId;
            this.iRoomId = ToCopy.iRoomId;
            this.iSubItemId = ToCopy.iSubItemId;
            this.iUpdateBy = ToCopy.iUpdateBy;
            this.sAdds = ToCopy.sAdds;
            this.sCouponNo = ToCopy.sCouponNo;
            this.sRemark = ToCopy.sRemark;
            this.iClientId = ToCopy.iClientId;
            this.iChildIndex = ToCopy.iChildIndex;
        }

        /// <summary>
        /// A null row leaves the object unchanged. Most columns are required: Convert throws on
        /// DBNull, and an Int16 column outside -32768..32767, for example iQty = 40000, throws
        /// OverflowException; the outer catch rethrows either, and fields assigned before the
        /// failing column keep their new values.
        /// </summary>
        public override void Fill(DataRow dr)
        {
            try
            {
                if (dr != null)
                {
                    this.bCoupon = Convert.ToBoolean(dr["bCoupon"]);
                    this.bCouponRecieved = Convert.ToBoolean(dr["bCouponRecieved"]);
                    this.bPaid = Convert.ToBoolean(dr["bPaid"]);
                    this.cAdds = Convert.ToDecimal(dr["cAdds"]);
                    this.cDiscount = Convert.ToDecimal(dr["cDiscount"]);
                    this.cMidaliaCommission = Convert.ToDecimal(dr["cMidaliaCommission"]);
                    this.cUnitPrice = Convert.ToDecimal(dr["cUnitPrice"]);
                    this.cUnitPrice_Adult = Convert.ToDecimal(dr["cUnitPrice_Adult"]);
                    this.cUnitPrice_Child = Convert.ToDecimal(dr["cUnitPrice_Child"]);
                    this.dtCreated = Convert.ToDateTime(dr["dtCreated"]);
                    this.dtUpdate = Convert.ToDateTime(dr["dtUpdate"]);
                    this.dtValue = Convert.ToDateTime(dr["dtValue"]);
                    this.iCouponId = Convert.ToInt16(dr["iCouponId"]);
                    this.iCouponInvoiceId = Convert.ToInt32(dr["iCouponInvoiceId"]);
                    // A null bIsPackageHeader reads as false instead of throwing.
                    this.bIsPackageHeader = !dr.IsNull("bIsPackageHeader") && Convert.ToBoolean(dr["bIsPackageHeader"]);
                    this.iCouponItemId = Convert.ToInt16(dr["iCouponItemId"]);
                    this.iCouponRecievedBy = Convert.ToInt16(dr["iCouponRecievedBy"]);
                    this.iCreatedBy = Convert.ToInt16(dr["iCreatedBy"]);
                    this.iCurrency = Convert.ToInt16(dr["iCurrency"]);
                    this.iDebitType = Convert.ToInt16(dr["iDebitType"]);
                    this.iExtraId = Convert.ToInt16(dr["iExtraId"]);
                    this.iItemId = Convert.ToInt16(dr["iItemId"]);
                    this.iLineId = Convert.ToInt32(dr["iLineId"]);
                    this.iLineStatus = Convert.ToInt16(dr["iLineStatus"]);
                    this.iLineType = Convert.ToInt16(dr["iLineType"]);
                    this.iOrderId = Convert.ToInt32(dr["iOrderId"]);
                    this.iPackageId = Convert.ToInt16(dr["iPackageId"]);
                    this.iPackageParentLineId = Convert.ToInt32(dr["iPackageParentLineId"]);
                    this.iPrevLineId = Convert.ToInt32(dr["iPrevLineId"]);
                    this.iPriceCategory = Convert.ToInt16(dr["iPriceCategory"]);
                    this.iQty = Convert.ToInt16(dr["iQty"]);
                    this.iQty_Adult = Convert.ToInt16(dr["iQty_Adult"]);
                    this.iQty_Child = Convert.ToInt16(dr["iQty_Child"]);
                    this.iReservationLineId = Convert.ToInt32(dr["iReservationLineId"]);
                    this.iResLineId = Convert.ToInt16(dr["iResLineId"]);
                    this.iRoomId = Convert.ToInt16(dr["iRoomId"]);
                    this.iSubItemId = Convert.ToInt32(dr["iSubItemId"]);
                    this.iUpdateBy = Convert.ToInt16(dr["iUpdateBy"]);
                    // DBNull.ToString() returns an empty string, so null text columns become empty
                    // rather than throwing.
                    this.sAdds = dr["sAdds"].ToString();
                    this.sCouponNo = dr["sCouponNo"].ToString();
                    this.sRemark = dr["sRemark"].ToString();
                    // iStatus is optional: a null value becomes 1, and any failure, such as a
                    // missing column making IsNull throw, is swallowed so iStatus keeps its
                    // previous value.
                    try
                    {
                        this.iStatus = dr.IsNull("iStatus") ? Convert.ToInt16(1) : Convert.ToInt16(dr["iStatus"]);
                    }
                    catch
                    {
                    }
                    // iClientId and iChildIndex share one try, so if iClientId fails iChildIndex
                    // is not read either; a null becomes 0 for both.
                    try
                    {
                        this.iClientId = dr.IsNull("iClientId") ? Convert.ToInt32(0) : Convert.ToInt32(dr["iClientId"]);
                        this.iChildIndex = dr.IsNull("iChildIndex") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iChildIndex"]);
                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                // Rethrows any failure from the required columns to the caller.
                throw ex;
            }
        }
    }
    /// <summary>
    /// Cache contract for add-on lines; every overload takes iItemId first, and the MarkDirty
    /// overloads receive the line id, order and line type, with or without the value date.
    /// </summary>
    public abstract class BCCache_Adds : BCCache_Table
    {
        public abstract bxAdds Get(short iItemId, int iAddsLineId);
        public abstract System.Collections.Generic.List<bxAdds> Get(short iItemId, int iOrderId, short iLineType);
        public abstract System.Collections.Generic.List<bxAdds> Get(short iItemId, System.DateTime dtValue);
        public abstract void MarkDirty(short iItemId, int iLineId, int iOrderId, short iLineType, System.DateTime dtValue);
        public abstract void MarkDirty(short iItemId, int iLineId, int iOrderId, short iLineType);
        public abstract void MarkDirtk_ByOrderId(short iItemId, int iOrderId, short iLineType);
    }
}
