/*
 * Plain data holders whose only behaviour is one computed key; callers set and read their public
 * fields directly.
 */
using System;
using System.Collections.Generic;


namespace GarbeZa
{
    #region "Nexo"

    public class Payload
    {
        public string appId;
        public string HotelAndRoomId;
        public string status;
        public string datetime;
    }

    #endregion

    #region "Coupons in Reservation"

    /// <summary>
    /// Describes one coupon attached to a reservation.
    /// </summary>
    public class CST_CouponInfo
    {
        public Int16 iCouponItemId = 0;
        public Int32 iCouponId = 0;
        public Decimal cCouponValue = 0;
        public string sCouponDesc;
        public bool bMyCoupon = false;
        public Int32 iCouponCompanyId = 0;

        /// <summary>
        /// Joins item id and coupon id with a ~, so item 3 and coupon 120 give "3~120"; the pair
        /// together identifies the coupon.
        /// </summary>
        public string sKey
        {
            get
            {
                return (iCouponItemId.ToString() + "~" + iCouponId.ToString());
            }
        }
    }

    #endregion

    #region "Addition History Structure"

    /// <summary>
    /// One line of an addition's history; iPrevLineId and iReservationLineId stay 0 unless they are
    /// assigned.
    /// </summary>
    public class ST_AddsHistoryLine
    {
        public Int16 iItemId;
        public Int32 iLineId;
        public Int32 iPrevLineId = 0;
        public Int32 iOrderId;
        public Int16 iExtraId;
        public Int16 iLineStatus;
        public DateTime dtValue;
        public DateTime dtCreated;
        public DateTime dtUpdate;
        public Int16 iCreatedBy;
        public Int16 iUpdateBy;
        public Decimal cAdds;
        public Int16 iQty;
        public Int32 iReservationLineId = 0;

        


    }

    /// <summary>
    /// FirstLine is null until it is assigned, while OtherLines starts as an empty list, so lines
    /// can be appended without a null check.
    /// </summary>
    public class ST_AddsHistory
    {
        public ST_AddsHistoryLine FirstLine;
        public List<ST_AddsHistoryLine> OtherLines = new List<ST_AddsHistoryLine>();
    }
    #endregion
}
