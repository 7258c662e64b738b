/*
 * Plain data holder for one reservation line: ids, statuses, room, guest counts, stay and update
 * dates, check-in and check-out times, prices and a coupon flag. The times default to empty
 * strings, and all other fields take their type defaults.
 */
using System;

namespace GarbeZa {
    public class CtblReservations_Line {
        public short iItemId;
        public int iOrderId;
        public int iClientId;
        public short iStatus;
        public short iLineStatus;
        public short iRoomId;
        public short iRoomStatus;
        public short iAdults;
        public short iChilds;
        public short iInfants;
        public int iLineId;
        public DateTime dtStart;
        public DateTime dtEnd;
        public DateTime dtUpdate;
        public String sCheckInTime = "";
        public String sCheckOutTime = "";
        public Decimal cPrice;
        public Decimal cUnitPrice;
        public Decimal cDiscount;
        public bool bCoupon;
    }
}
