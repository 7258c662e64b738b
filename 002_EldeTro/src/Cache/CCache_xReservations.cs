using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace EldeTro.Cache
{
    /// <summary>
    /// Pairs an order header with one of its reservation lines.
    /// </summary>
    public class bxResHeaderLines
    {
        public bxOrders Header;
        public bxReservations Line;
    }

    public abstract class BCCache_ResLines : BCCache_Table
    {
        // Holds the core reservations lines; key= iLineId
        protected Dictionary<short, Dictionary<int, bxReservations>> _Data = new Dictionary<short, Dictionary<int, bxReservations>>();
        // Helper index by iOrderId 
        protected Dictionary<short, Dictionary<Tuple<short, int>, CCache_Index<bxReservations>>> _Ix_OrderId = new Dictionary<short, Dictionary<Tuple<short, int>, CCache_Index<bxReservations>>>();
        // Helper idex by Line's dtStart date; Key= iLineId
        protected Dictionary<short, Dictionary<DateTime, CCache_dicIndex<int, bxReservations>>> _Ix_dtDate = new Dictionary<short, Dictionary<DateTime, CCache_dicIndex<int, bxReservations>>>();
        /// <summary>
        /// One locker for each iItemId, kept apart from the data dictionaries.
        /// </summary>
        protected Dictionary<short, CCache_Locker> _Locker = new Dictionary<short, CCache_Locker>();
        // Access methods
        public abstract bxReservations Get(short iItemId, int iLineId);
        /// <summary>
        /// Every line of one order and line type; the lookup goes through _Ix_OrderId, keyed by
        /// (iLineType, iOrderId).
        /// </summary>
        public abstract List<bxReservations> Get(short iItemId, int iOrderId, short iLineType);
        /// <summary>
        /// Lines whose dates fall in the range. The Clean note below says this call loads the range
        /// into the cache.
        /// </summary>
        public abstract List<bxReservations> Get(short iItemId, DateTime dtStart, DateTime dtEnd);
        // If you are going to update database by delete all lines in a specific date range,
        //   First call Get(,,,) with your range which will cause loading the specified range,
        //   Then call this to remove the cached records which in that range and set the "IsDirty=True"
        //   Example of clean service rooms sets
        public abstract void Clean(short iItemId, DateTime dtStart, DateTime dtEnd, DataSet ds);
        // Mark a specific Line
        public abstract void MarkDirty(short iItemId, int iLineId);
        // Mark the date range and the Line's Status
        public abstract void MarkDirty(short iItemId, int iLineId, short iLineStatus, DateTime dtStart, DateTime dtEnd);
        // Mark the Order (just headers not lines)
        public abstract void MarkDirty(short iItemId, int iOrderId, short iLineType);
    }

    /// <summary>
    /// Reservation line. iLineId is unique within iItemId, and iOrderId with iLineType links it to
    /// its header in bxOrders.
    /// </summary>
    public abstract class bxReservations
    {
        public short iItemId;
        public int iLineId;
        public int iOrderId;
        public int iSubItemId;
        public DateTime dtStart;
        public DateTime dtEnd;
        public decimal cPrice;
        public bool bOnLine;
        public short iStatus;
        public short iAdults;
        public short iChilds;
        public short iInfants;
        public bool bCoupon;
        public bool bPaid;
        public short iLineStatus;
        public decimal cMidaliaCommission;
        public short iResLineId;
        public int iClientId;
        public String sRemark;
        public decimal cUnitPrice;
        public decimal cDiscount;
        public short iRoomId;
        public short iLineType;
        public short iRoomStatus;

        public DateTime dtRepl;
        public DateTime dtUpdate;
        public short iUpdateBy;
        public DateTime dtCreated;
        public short iCreatedBy;
        public string sCheckInTime;
        public string sCheckOutTime;
        public short iPackageId;
        public bool bBlock;
        public short iBoardBase;
        public bool bForceOffLine;
        public string sOperationRemark;
        public int iFlag;

        public String sSeats;

        public abstract void Fill(DataRow dr);
    }
}
