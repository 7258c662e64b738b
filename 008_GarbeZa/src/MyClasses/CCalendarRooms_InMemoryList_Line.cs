/*
 * Holds one room reservation line for an in-memory calendar list as public fields, with two
 * helpers that count days from the stay's start and end dates.
 */
using System;
using System.Windows.Forms;

using EldeTro;
using RalteRia.Data;


namespace GarbeZa.MyClasses
{
    public class CCalendarRooms_InMemoryList_Line
    {
        public short iItemId;
        public short iParentItemId;
        public int iReservationsLineId;
        public eOrderLineType_t eLineType;
        public bool bDayUse;
        public short iStatus;
        public short iLineStatus;
        public int iSubItemId;
        public short iRoomsGroup;
        public short iItemBranchId;
        public short i_RoomId;
        public bool bRoomBlock;
        public bool bInternetRes;
        public short iAgentId;
        public DateTime dt_Start;
        public DateTime dt_End;
        public int iOrderId;
        public short iResMode;
        public short iResLineId;
        public short iRoomStatus;
        public short iAdults;
        public short iChilds;
        public short iInfants;
        public bool bPaid;
        public bool bCoupon;
        public bool bRoomCoupon;
        public short iPackageId;
        public bool bCouponRecieved;
        public short iOTH_HU;
        public int iClientId;
        public String sClientName;
        public String sLineRemark;
        public String sOperationRemark;
        /// <summary>
        /// Initialised to empty strings, while the earlier string fields and aiBoardBase stay null
        /// until assigned.
        /// </summary>
        public String sCheckInTime = "";
        public String sCheckOutTime = "";
        public int iFlag;
        public short iBoardBase;
        public short[] aiBoardBase;

        public String sMainenanceDesc = "";
        public String R_sRemark = "";
        public String O_sRemark = "";
        public String C_sRemark = "";
        public String sRemark = "";

        /// <summary>
        /// Whole days between the two dates plus one: 1 to 3 January gives 2 + 1 = 3. Days drops
        /// leftover hours, so 1 January 14:00 to 3 January 10:00 gives 1 + 1 = 2.
        /// </summary>
        public int iNights
        {
            get { return (dt_End - dt_Start).Days + 1; }//einschließlich beides
        }

        /// <summary>
        /// One-based day index within the stay: dt_Start itself gives 1. Dates before the start
        /// give zero or less, since nothing checks the range.
        /// </summary>
        public int iNight(DateTime dtDate)
        {
            return (dtDate - dt_Start).Days + 1; 
        }


    }
}
