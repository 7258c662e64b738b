/*
 * Holds one coupon type row in memory. bxCouponTypes declares the fields and a Fill contract, and
 * xCouponTypes implements a field-by-field copy constructor and a Fill that reads a DataRow by
 * column name. Fill turns each null column into a fixed default: zero, false, an empty string or a
 * fixed fallback date. Only sBenefitId copes with a row that lacks its column.
 */
using System;
using System.Data;

namespace EldeTro.Cache
{
    public abstract class bxCouponTypes
    {
        public short iItemId;
        public int iCouponId;
        public string sDesc;
        public decimal cCouponValue;
        public bool bMyCoupon;
        public bool bActive;
        public int iCouponCompanyId;
        public short iCouponType;
        public int iFlag;
        public string sCouponCode;
        public DateTime dtStart;
        public DateTime dtEnd;
        public string sBenefitId;
        public abstract void Fill(DataRow dr);
    }

    public class xCouponTypes : bxCouponTypes
    {
        public xCouponTypes()
        {
        }
        /// <summary>
        /// Copies every declared field from ToCopy into a separate object, and the string fields
        /// refer to the same immutable strings.
        /// </summary>
        public xCouponTypes(bxCouponTypes ToCopy)
        {
            this.iItemId = ToCopy.iItemId;
            this.bActive = ToCopy.bActive;
            this.bMyCoupon = ToCopy.bMyCoupon;
            this.cCouponValue = ToCopy.cCouponValue;
            this.dtEnd = ToCopy.dtEnd;
            this.dtStart = ToCopy.dtStart;
            this.iCouponCompanyId = ToCopy.iCouponCompanyId;
            this.iCouponId = ToCopy.iCouponId;
            this.iCouponType = ToCopy.iCouponType;
            this.iFlag = ToCopy.iFlag;
            this.sCouponCode = ToCopy.sCouponCode;
            this.sDesc = ToCopy.sDesc;
            this.sBenefitId = ToCopy.sBenefitId;
        }

        public override void Fill(DataRow dr)
        {
            try
            {
                if (dr != null)
                {
                    // A null dr skips the whole block and leaves the instance as it was. Every
                    // column except sBenefitId must exist in dr.Table, because IsNull on an
                    // unknown name throws ArgumentException, which the outer catch passes on. A
                    // value outside Int16 range, such as 40000, makes Convert.ToInt16 throw
                    // OverflowException.
                    this.iItemId = dr.IsNull("iItemId") == true ? Convert.ToInt16(0) : Convert.ToInt16(dr["iItemId"]);
                    this.bActive = dr.IsNull("bActive") == true ? Convert.ToBoolean(0) : Convert.ToBoolean(dr["bActive"]);
                    this.bMyCoupon = dr.IsNull("bMyCoupon") == true ? Convert.ToBoolean(0) : Convert.ToBoolean(dr["bMyCoupon"]);
                    this.cCouponValue = dr.IsNull("cCouponValue") == true ? Convert.ToDecimal(0) : Convert.ToDecimal(dr["cCouponValue"]);
                    this.dtStart = dr.IsNull("dtStart") == true ? Convert.ToDateTime("2001-01-01") : Convert.ToDateTime(dr["dtStart"]);
                    this.dtEnd = dr.IsNull("dtEnd") == true ? Convert.ToDateTime("2001-01-01") : Convert.ToDateTime(dr["dtEnd"]);
                    this.iCouponCompanyId = dr.IsNull("iCouponCompanyId") == true ? Convert.ToInt32(0) : Convert.ToInt32(dr["iCouponCompanyId"]);
                    this.iCouponId = dr.IsNull("iCouponId") == true ? Convert.ToInt32(0) : Convert.ToInt32(dr["iCouponId"]);
                    this.iCouponType = dr.IsNull("iCouponType") == true ? Convert.ToInt16(0) : Convert.ToInt16(dr["iCouponType"]);
                    this.iFlag = dr.IsNull("iFlag") == true ? Convert.ToInt32(0) : Convert.ToInt32(dr["iFlag"]);
                    this.sCouponCode = dr.IsNull("sCouponCode") == true ? "" : Convert.ToString(dr["sCouponCode"]);
                    this.sDesc = dr.IsNull("sDesc") == true ? "" : Convert.ToString(dr["sDesc"]);
                    // When a row has no sBenefitId column, IsNull throws here and this catch lets
                    // the load finish. sBenefitId then keeps its earlier value, which is null on a
                    // fresh instance, not the empty string a null column gives.
                    try
                    {
                        this.sBenefitId = dr.IsNull("sBenefitId") == true ? "" : Convert.ToString(dr["sBenefitId"]);
                    }
                    catch (Exception ex)
                    {
                        // not exist column
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
