/*
 * Plain data holders for a dated forecast line: room, guest, check-in/out and site counts, a
 * remark, order-id lists, and per-key meal and department sub-lines.
 */
using System;
using System.Collections.Generic;

namespace MidaLia.MyClasses
{
    class CRptForcastLine
    {
        public DateTime dtDate;
        /// <summary>
        /// Every Int32 counter starts at zero, so callers can accumulate with += without
        /// initializing.
        /// </summary>
        public Int32 iQtyRooms;
        public Int32 iQtyOccRooms;
        public Int32 iQtyDayUse;
        public Int32 iAdults;
        public Int32 iChilds;
        public Int32 iInfants;
        public Int32 iGuestAdults;
        public Int32 iGuestChilds;
        public Int32 iRoomGuest_CheckIn;
        public Int32 iRoomGuest_CheckOut;
        public Int32 iGuest_CheckIn;
        public Int32 iGuest_CheckOut;
        public Int32 iCheckIn;
        public Int32 iCheckOut;
        public Int32 iStay;
        public Int32 iRoom_InSite;
        public Int32 iRoom_OffSite;
        public Int32 iRoom_Expected;
        public Int32 iOther_InSite;
        public Int32 iOther_OffSite;
        public Int32 iOther_Expected;
        // หมายเหตุ
        public string sRemark = "";
        /// <summary>
        /// A plain List, so no duplicate ids are rejected here despite the name.
        /// </summary>
        public List<Int32> lstDistinctOrderIds_Groups = new List<Int32>();
        public List<Int32> lstDistinctOrderIds_Privates = new List<Int32>();
        /// <summary>
        /// The collections start empty, so callers can add entries without a null check.
        /// </summary>
        public Dictionary<Int32, CRptForcastMealLine> lstMeals = new Dictionary<Int32, CRptForcastMealLine>();
        public Dictionary<Int32, CRptForcastDeptLine> lstDepts = new Dictionary<Int32, CRptForcastDeptLine>();
    }

    class CRptForcastMealLine
    {
        public Int32 iMealType;
        public Int32 iAdults;
        public Int32 iChilds;
    }

    class CRptForcastDeptLine
    {
        public Int32 iDeptId;
        public Int32 iQty;
    }
}
