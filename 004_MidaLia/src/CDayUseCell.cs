using System;

namespace MidaLia {
    // will contain details about reservation lines (day use)
    // if the cell contains a reservation line, iReservationLineId will be filled with id,
    // otherwise, will contain 0. Also, bIsEmpty will return true
    class CDayUseCell {
        public bool bSkipThisCellOnXmlCreate;
        public int iHour;
        public int iMinutes;
        /// <summary>
        /// Starts at 1 so a cell always spans itself; a booking covering three time slots sets 3.
        /// </summary>
        public short iColspan = 1; // how many cells to merge with (cell itself included)
        public short iItemId;
        public int iOrderId;
        public int iReservationLineId;
        public short iRealRoomId;
        public short iRoomStatus;
        public short iResLineId;
        public DateTime dtStart;
        public DateTime dtEnd;
        public DateTime dtRealStart;
        public DateTime dtRealEnd;
        public int iClientId;
        public string sClientName;
        public bool bCoupon;
        public bool bCouponRecieved;
        public bool bPaid;
        public bool bDayUse;
        public bool bOverBooking;

        /// <summary>
        /// Empty depends only on iReservationLineId being 0; the other fields may still hold values
        /// from a partly filled cell.
        /// </summary>
        public bool bIsEmpty {
            get { return iReservationLineId == 0; }
        }
    }
}
