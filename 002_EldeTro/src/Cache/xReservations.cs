/*
 * Concrete reservation-line record for the cache: Fill loads it from a DataRow, and the copy
 * constructor duplicates it field by field. Nullable columns fall back to false, 0, an empty
 * string or a fixed sentinel date. iLineId, iItemId, iOrderId and iLineType must be present and
 * convertible.
 */
using System;
using System.Data;

namespace EldeTro.Cache
{
    public class xReservations : bxReservations
    {
        #region Constructors
        public xReservations()
        { }
        /// <summary>
        /// Copies every field, including bForceOffLine, bOnLine, dtRepl, dtUpdate and iCreatedBy,
        /// which Fill never reads; those keep their prior values after Fill and pass between
        /// instances only here.
        /// </summary>
        public xReservations(bxReservations ToCopy)
        {
            bBlock = ToCopy.bBlock;
            bCoupon = ToCopy.bCoupon;
            bForceOffLine = ToCopy.bForceOffLine;
            bOnLine = ToCopy.bOnLine;
            bPaid = ToCopy.bPaid;
            cDiscount = ToCopy.cDiscount;
            cMidaliaCommission = ToCopy.cMidaliaCommission;
            cPrice = ToCopy.cPrice;
            cUnitPrice = ToCopy.cUnitPrice;
            dtCreated = ToCopy.dtCreated;
            dtEnd = ToCopy.dtEnd;
            dtRepl = ToCopy.dtRepl;
            dtStart = ToCopy.dtStart;
            dtUpdate = ToCopy.dtUpdate;
            iAdults = ToCopy.iAdults;
            iBoardBase = ToCopy.iBoardBase;
            iChilds = ToCopy.iChilds;
            iClientId = ToCopy.iClientId;
            iCreatedBy = ToCopy.iCreatedBy;
            iFlag = ToCopy.iFlag;
            iInfants = ToCopy.iInfants;
            iItemId = ToCopy.iItemId;
            iLineId = ToCopy.iLineId;
            iLineStatus = ToCopy.iLineStatus;
            iLineType = ToCopy.iLineType;
            iOrderId = ToCopy.iOrderId;
            iPackageId = ToCopy.iPackageId;
            iResLineId = ToCopy.iResLineId;
            iRoomId = ToCopy.iRoomId;
            iRoomStatus = ToCopy.iRoomStatus;
            iStatus = ToCopy.iStatus;
            iSubItemId = ToCopy.iSubItemId;
            iUpdateBy = ToCopy.iUpdateBy;
            sCheckInTime = ToCopy.sCheckInTime;
            sCheckOutTime = ToCopy.sCheckOutTime;
            sOperationRemark = ToCopy.sOperationRemark;
            sRemark = ToCopy.sRemark;
            sSeats = ToCopy.sSeats;
        }
        #endregion

        public override void Fill(DataRow dr)
        {
            try
            {
                // A null row leaves all fields unchanged.
                if (dr != null)
                {
                    // Flags default to false here, unlike the bActive columns of the other cached
                    // records, which default to true.
                    bBlock = dr.IsNull("bBlock") ? false : Convert.ToBoolean(dr["bBlock"]);
                    bCoupon = dr.IsNull("bCoupon") ? false : Convert.ToBoolean(dr["bCoupon"]);
                    bPaid = dr.IsNull("bPaid") ? false : Convert.ToBoolean(dr["bPaid"]);
                    // Money columns are decimal, so a null becomes 0m.
                    cDiscount = dr.IsNull("cDiscount") ? 0m : Convert.ToDecimal(dr["cDiscount"]);
                    cMidaliaCommission = dr.IsNull("cMidaliaCommission") ? 0m : Convert.ToDecimal(dr["cMidaliaCommission"]);
                    cPrice = dr.IsNull("cPrice") ? 0m : Convert.ToDecimal(dr["cPrice"]);
                    cUnitPrice = dr.IsNull("cUnitPrice") ? 0m : Convert.ToDecimal(dr["cUnitPrice"]);
                    // Null dates become the same sentinel parsed from a fixed literal rather than
                    // DateTime.MinValue; code that tests for a missing date must compare with that
                    // value.
                    dtCreated = dr.IsNull("dtCreated") ? Convert.ToDateTime("2001-01-01") : Convert.ToDateTime(dr["dtCreated"]);
                    dtEnd = dr.IsNull("dtEnd") ? Convert.ToDateTime("2001-01-01") : Convert.ToDateTime(dr["dtEnd"]);
                    dtStart = dr.IsNull("dtStart") ? Convert.ToDateTime("2001-01-01") : Convert.ToDateTime(dr["dtStart"]);
                    iAdults = dr.IsNull("iAdults") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iAdults"]);
                    iBoardBase = dr.IsNull("iBoardBase") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iBoardBase"]);
                    iChilds = dr.IsNull("iChilds") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iChilds"]);
                    iClientId = dr.IsNull("iClientId") ? 0 : Convert.ToInt32(dr["iClientId"]);
                    iFlag = dr.IsNull("iFlag") ? 0 : Convert.ToInt32(dr["iFlag"]);
                    iInfants = dr.IsNull("iInfants") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iInfants"]);
                    // No null check: DBNull makes the conversion throw InvalidCastException, and
                    // the same holds for iItemId, iOrderId and iLineType below; the exception
                    // leaves Fill with the earlier fields already assigned.
                    iLineId = Convert.ToInt32(dr["iLineId"]);
                    iLineStatus = dr.IsNull("iLineStatus") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iLineStatus"]);
                    // Short columns throw OverflowException on values outside -32768..32767, for
                    // example 40000.
                    iPackageId = dr.IsNull("iPackageId") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iPackageId"]);
                    iItemId = Convert.ToInt16(dr["iItemId"]);
                    iOrderId = Convert.ToInt32(dr["iOrderId"]);
                    iLineType = Convert.ToInt16(dr["iLineType"]);
                    iResLineId = dr.IsNull("iResLineId") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iResLineId"]);
                    iRoomId = dr.IsNull("iRoomId") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iRoomId"]);
                    iRoomStatus = dr.IsNull("iRoomStatus") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iRoomStatus"]);
                    iStatus = dr.IsNull("iStatus") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iStatus"]);
                    iSubItemId = dr.IsNull("iSubItemId") ? 0 : Convert.ToInt32(dr["iSubItemId"]);
                    iUpdateBy = dr.IsNull("iUpdateBy") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iUpdateBy"]);
                    // Check-in and check-out times are kept as text, not parsed.
                    sCheckInTime = dr.IsNull("sCheckInTime") ? "" : dr["sCheckInTime"].ToString();
                    sCheckOutTime = dr.IsNull("sCheckOutTime") ? "" : dr["sCheckOutTime"].ToString();
                    sOperationRemark = dr.IsNull("sOperationRemark") ? "" : dr["sOperationRemark"].ToString();
                    sRemark = dr.IsNull("sRemark") ? "" : dr["sRemark"].ToString();
                    // sSeats is optional: a table without that column, or a failing read, leaves
                    // sSeats at its prior value instead of failing the row.
                    try
                    {
                        sSeats = dr.IsNull("sSeats") ? "" : dr["sSeats"].ToString();
                    }
                    catch { }
                }
            }
            catch (Exception ce)
            {
                // Any other conversion error propagates to the caller.
                throw ce;
            }
        }
    }
}
