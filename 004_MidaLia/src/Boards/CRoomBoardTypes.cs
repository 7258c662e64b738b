using System;

using EldeTro;

namespace MidaLia
{
    /// <summary>
    /// One row of the room board (CRoomCalendar): the room of EldeTro with what the board shows
    /// about it, and one cell per board day in aDayInfo (index 0 = the board's first day).
    /// </summary>
    public class CRoom : EldeTro.CRoom
    {
        public Int16 iItemId;
        public Int16 iItemsSort;
        public Int16 iSort;
        public int iRoomsGroup;
        public string sSubItemName = "";
        public string sSIColor = "";
        public bool bHide;
        public bool bExcStat;
        public bool bDorm;
        public int iCategories;
        public string sToolTip = "";
        public Int16 iCleanId;
        public string sCleanColor = "";
        public string sCleanDesc = "";
        public bool bReception;
        public bool bOOO;
        public bool bClientInRoom;
        public Int16 iSonRoomId;
        public string sSonRoomName = "";
        public Int16 iParentRoomId;
        public string sParentRoomName = "";

        /// <summary>
        /// CRoom_DayInfo per board day.
        /// </summary>
        public Array aDayInfo;
        /// <summary>
        /// GalvaRix.CRoomMeal per meal header (FillMeals).
        /// </summary>
        public Array aaMeals;
        /// <summary>
        /// CClean per board day (FillCleanings).
        /// </summary>
        public Array aCCleanings;

        public CRoom(int iDaysCount)
        {
            aDayInfo = Array.CreateInstance(typeof(CRoom_DayInfo), iDaysCount);
            for (int i = 0; i < iDaysCount; i++)
                aDayInfo.SetValue(new CRoom_DayInfo(), i);
        }
    }

    /// <summary>
    /// A room row of the daily board, with the manual cleaning ordered for the day.
    /// </summary>
    public class CRoom_WithManualCleanings : CRoom
    {
        public Int16 iManualCleaningId;
        public bool bManualCleaning;
        public string sManualCleaningDesc = "";
        public string sManualCleaningShortDesc = "";
        public decimal dManualCleanTime;

        public CRoom_WithManualCleanings(int iDaysCount) : base(iDaysCount)
        {
        }
    }

    /// <summary>
    /// One cell of the room board. bVacancy is true when the cell is taken (by a stay or a
    /// block); MoreData is the line's details for that night.
    /// </summary>
    public class CRoom_DayInfo
    {
        public bool bVacancy;
        public int iOrderId;
        public Int16 iResLineId;
        public bool bPaid;
        public DateTime dtStart;
        public DateTime dtEnd;
        public string sClientName = "";
        public CRoomInfo MoreData = new CRoomInfo();
        /// <summary>A waiting-list line of the order is on the room that day.</summary>
        public bool WaitList;
        /// <summary>A quotation line of the order is on the room that day.</summary>
        public bool Quotation;
        /// <summary>The status of a day use in the room that day; null when there is none.</summary>
        public short? RoomStatus;
    }

    /// <summary>
    /// A reservation line (or a block, iOrderId &lt; 0) as the board reads it from the
    /// "RoomsBoard" query; Fill reuses one instance and FillLine keeps a copy per night (Dup).
    /// </summary>
    public class CRoomInfo
    {
        public int iSubItemId;
        public Int16 iRoomId;
        public DateTime dtStart;
        public DateTime dtEnd;
        public int iOrderId;
        public Int16 iResLineId;
        public bool bPaid;
        public bool bRoomBlock;
        public bool bInternetRes;
        public Int16 iAgentId;
        public int iFlag;
        public Int16 iBoardBase;
        public Int16[] aiDailyBoardBase;
        public string sClientName = "";
        public Int16 iAdults;
        public Int16 iChilds;
        public Int16 iInfants;
        public Int16 iRoomStatus;
        public bool bCoupon;
        public bool bCouponRecieved;
        public int iReservationsLineId;
        public Int16 iNight;
        public Int16 iNights;
        public string sCheckInTime = "";
        public string sCheckOutTime = "";
        public Int16 iPackageId;
        public Int16 iResMode;
        public Int16 iOTH_HU;
        public string sOperationRemark = "";
        public string sRemark = "";

        /// <summary>
        /// The night's board base includes breakfast (the BB bit of the combined board bases).
        /// </summary>
        public bool bBreakfast
        {
            get { return iBoardBase < (Int16)eBoardBase_t.SpecialBoard && (iBoardBase & (Int16)eBoardBase_t.BB) > 0; }
        }

        public void Clear()
        {
            iSubItemId = 0; iRoomId = 0; dtStart = DateTime.MinValue; dtEnd = DateTime.MinValue;
            iOrderId = 0; iResLineId = 0; bPaid = false; bRoomBlock = false; bInternetRes = false;
            iAgentId = 0; iFlag = 0; iBoardBase = 0; aiDailyBoardBase = null; sClientName = "";
            iAdults = 0; iChilds = 0; iInfants = 0; iRoomStatus = 0; bCoupon = false; bCouponRecieved = false;
            iReservationsLineId = 0; iNight = 0; iNights = 0; sCheckInTime = ""; sCheckOutTime = "";
            iPackageId = 0; iResMode = 0; iOTH_HU = 0; sOperationRemark = ""; sRemark = "";
        }

        /// <summary>
        /// A copy for night iNightIndex of the line (0 = its first night): the night's own board
        /// base is taken from aiDailyBoardBase when the line has one for that night.
        /// </summary>
        public CRoomInfo Dup(int iNightIndex)
        {
            CRoomInfo o = (CRoomInfo)MemberwiseClone();
            if (aiDailyBoardBase != null && iNightIndex >= 0 && iNightIndex < aiDailyBoardBase.Length)
                o.iBoardBase = aiDailyBoardBase[iNightIndex];
            return o;
        }
    }
}
