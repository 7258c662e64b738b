/*
 * Defines the in-memory form of an activity line and abstract cache contracts that hold such lines
 * per item. xActivities fills its fields from a DataRow or copies them from another instance. It
 * also converts itself to a string and back through CStringFactory and CStringReader, pushing and
 * popping the same eighteen fields in the same order. The abstract caches declare lookups by item
 * plus adds line, index or dates, and MarkDirty overloads taking the same kinds of keys. The
 * join-extras cache also holds per-item dictionaries for data, locks, clean flags and two
 * secondary indexes.
 */
using RalteRia.Data;
using RalteRia.Data.Types;
using System;
using System.Collections.Generic;
using System.Data;

namespace EldeTro.Cache

{

    /// <summary>
    /// Each concrete class must implement reading a row, a one-line dump, and a string form that
    /// round-trips through ToString and FromString.
    /// </summary>
    public abstract class bxActivities
    {
        public short iItemId;
        public short iActivityId;
        public int iAddsLineId;
        public short iIndex;
        public short iStatus;
        public short iQty;
        public DateTime dtStart;
        public DateTime dtEnd;
        public short iActivityItemId;
        public long iTreatId;
        public short iWorkerId;
        public short iRoomStatus; // dirty
        public string sRemark;
        public bool bOrderStatus; // dirty - True = Curtailment, False
        public bool bRoomStatus; // dirty
        public bool bAddsStatus; // dirty
        public string sGuestName;
        public short iGender;

        public abstract void Fill(DataRow dr);
        public abstract string Dump();

        public abstract override string ToString();
        public abstract void FromString(string sValue);
    }

    public class xActivities : bxActivities
    {
        public xActivities()
        {
        }

        /// <summary>
        /// Copies all eighteen fields one by one. A field added to bxActivities must also be added
        /// here, in ToString and in FromString to survive copying and the string round trip.
        /// </summary>
        public xActivities(bxActivities ToCopy)
        {
            bAddsStatus = ToCopy.bAddsStatus;
            bOrderStatus = ToCopy.bOrderStatus;
            bRoomStatus = ToCopy.bRoomStatus;
            dtEnd = ToCopy.dtEnd;
            dtStart = ToCopy.dtStart;
            iActivityId = ToCopy.iActivityId;
            iActivityItemId = ToCopy.iActivityItemId;
            iAddsLineId = ToCopy.iAddsLineId;
            iIndex = ToCopy.iIndex;
            iItemId = ToCopy.iItemId;
            iQty = ToCopy.iQty;
            iRoomStatus = ToCopy.iRoomStatus;
            iStatus = ToCopy.iStatus;
            iTreatId = ToCopy.iTreatId;
            iWorkerId = ToCopy.iWorkerId;
            sGuestName = ToCopy.sGuestName;
            sRemark = ToCopy.sRemark;
            iGender = ToCopy.iGender;
        }

        /// <summary>
        /// DBNull integer and text columns become 0 or "". dtStart and dtEnd are converted without
        /// a null check, so a null date throws and is rethrown to the caller. The three bool status
        /// fields are not read from the row and keep their previous values. A null row leaves the
        /// object unchanged.
        /// </summary>
        public override void Fill(DataRow dr)
        {
            try
            {
                if (dr != null)
                {
                    dtEnd = Convert.ToDateTime(dr["dtEnd"]);
                    dtStart = Convert.ToDateTime(dr["dtStart"]);
                    iActivityId = dr.IsNull("iActivityId") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iActivityId"]);
                    iActivityItemId = dr.IsNull("iActivityItemId") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iActivityItemId"]);
                    iAddsLineId = dr.IsNull("iAddsLineId") ? Convert.ToInt32(0) : Convert.ToInt32(dr["iAddsLineId"]);
                    iIndex = dr.IsNull("iIndex") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iIndex"]);
                    iItemId = dr.IsNull("iItemId") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iItemId"]);
                    iQty = dr.IsNull("iQty") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iQty"]);
                    iRoomStatus = dr.IsNull("iRoomStatus") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iRoomStatus"]);
                    iStatus = dr.IsNull("iStatus") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iStatus"]);
                    iTreatId = dr.IsNull("iTreatId") ? Convert.ToInt64(0) : Convert.ToInt64(dr["iTreatId"]);
                    iWorkerId = dr.IsNull("iWorkerId") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iWorkerId"]);
                    sGuestName = dr.IsNull("sGuestName") ? "" : dr["sGuestName"].ToString();
                    sRemark = dr.IsNull("sRemark") ? "" : dr["sRemark"].ToString();
                    // iGender has its own try, so a failure on that column leaves iGender
                    // unchanged without aborting the fill. One such failure is the row lacking the
                    // column, which makes IsNull throw.
                    try
                    {
                        iGender = dr.IsNull("iGender") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iGender"]);
                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
        }

        /// <summary>
        /// Diagnostic text with eight of the fields. Both dates are cut to the minute.
        /// </summary>
        public override string Dump()
        {
            return string.Format("iAddsLineId: {0}, iIndex: {1}, iStatus: {2}, iActivityId: {3}, dtStart: {4}, dtEnd: {5}, iTreatId: {6}, iWorkerId: {7}",
                iAddsLineId, iIndex, iStatus, iActivityId,
                dtStart.ToString("yyyy-MM-dd HH:mm"), dtEnd.ToString("yyyy-MM-dd HH:mm"), iTreatId, iWorkerId);
        }

        /// <summary>
        /// FromString pops the fields in exactly this order and with matching types. Reordering or
        /// inserting a field here without the same change there shifts every later value.
        /// </summary>
        public override string ToString()
        {
            var Factory = new CStringFactory();
            Factory.Push(iItemId);
            Factory.Push(iActivityId);
            Factory.Push(iAddsLineId);
            Factory.Push(iIndex);
            Factory.Push(iStatus);
            Factory.Push(iQty);
            Factory.Push(dtStart);
            Factory.Push(dtEnd);
            Factory.Push(iActivityItemId);
            Factory.Push(iTreatId);
            Factory.Push(iWorkerId);
            Factory.Push(iRoomStatus);
            Factory.Push(sRemark);
            Factory.Push(bOrderStatus);
            Factory.Push(bRoomStatus);
            Factory.Push(bAddsStatus);
            Factory.Push(sGuestName);
            Factory.Push(iGender);
            return Factory.GetString();
        }

        /// <summary>
        /// Null or empty input leaves the object unchanged. Failures while popping are swallowed,
        /// so fields read before the failure hold new values and the rest keep their old ones.
        /// </summary>
        public override void FromString(string sValue)
        {
            if (string.IsNullOrEmpty(sValue))
                return;
            if (sValue.Length > 0)
            {
                try
                {
                    var T = new CStringReader(sValue);
                    iItemId = T.Pop_Short();
                    iActivityId = T.Pop_Short();
                    iAddsLineId = T.Pop_Int();
                    iIndex = T.Pop_Short();
                    iStatus = T.Pop_Short();
                    iQty = T.Pop_Short();
                    dtStart = T.Pop_dt();
                    dtEnd = T.Pop_dt();
                    iActivityItemId = T.Pop_Short();
                    iTreatId = T.Pop_Int64();
                    iWorkerId = T.Pop_Short();
                    iRoomStatus = T.Pop_Short();
                    sRemark = T.Pop_Str();
                    bOrderStatus = T.Pop_Bool();
                    bRoomStatus = T.Pop_Bool();
                    bAddsStatus = T.Pop_Bool();
                    sGuestName = T.Pop_Str();
                    iGender = T.Pop_Short();
                }
                catch
                {
                }
            }
        }
    }

    /// <summary>
    /// Adds nothing to xActivities.
    /// </summary>
    public class CActivitiesLine : xActivities
    {
    }

    /// <summary>
    /// Lookups return the lines of one adds line, a single line by adds line and index, or the
    /// lines for a date or between two dates. MarkDirty also accepts a list of tuples whose types
    /// match the adds line, index, start and end parameters of the five-argument overload, or a
    /// DataTable.
    /// </summary>
    public abstract class BCCache_Activities : BCCache_Table
    {
        public abstract List<bxActivities> Get(short iItemId, int iAddsLineId);

        public abstract bxActivities Get(short iItemId, int iAddsLineId, short iIndex);

        public abstract List<bxActivities> Get(short iItemId, DateTime dtDate);

        public abstract List<bxActivities> Get(short iItemId, DateTime dtStart, DateTime dtEnd);

        public abstract bool MarkDirty(short iItemId, int iAddsLineId);

        public abstract bool MarkDirty(short iItemId, int iAddsLineId, short iIndex);

        public abstract bool MarkDirty(short iItemId, int iAddsLineId, short iIndex, DateTime dtStart, DateTime dtEnd);

        public abstract bool MarkDirty(short iItemId, List<Tuple<int, short, DateTime, DateTime>> lst);

        public abstract bool MarkDirty(DataTable tbl);

        public abstract string Dump(short iItemId);
    }

    /// <summary>
    /// Worker schedule contract: the schedule lines of an item for a date, and MarkDirty for one
    /// line on one date.
    /// </summary>
    public abstract class BCCache_WorkersScheduler : BCCache_Table
    {
        public abstract List<bxWorkersScheduler> Get(short iItemId, DateTime dtDate);

        public abstract void MarkDirty(short iItemId, int iLineId, DateTime dtDate);
    }

    public abstract class BCCache_ActivitiesJoinExtras : BCCache_Table
    {
        #region Fields
        /// <summary>
        /// The item's activity-extra join lines, keyed by item id.
        /// </summary>
        protected Dictionary<short, List<bxActivitiesJoinExtras>> _Data = new Dictionary<short, List<bxActivitiesJoinExtras>>();
        protected Dictionary<short, CCache_Locker> _Locker = new Dictionary<short, CCache_Locker>();  // key is item_id, value is locker

        /// <summary>
        /// Per item id, the item's clean flag.
        /// </summary>
        protected Dictionary<short, bool> _IsClean = new Dictionary<short, bool>();
        /// <summary>
        /// Per item id, a dictionary from extra id to a CCache_Index of lines. Each CCache_Index
        /// carries its own clean flag.
        /// </summary>
        protected Dictionary<short, Dictionary<short, CCache_Index<bxActivitiesJoinExtras>>> _Ix_ExtraId = new Dictionary<short, Dictionary<short, CCache_Index<bxActivitiesJoinExtras>>>();
        /// <summary>
        /// Same shape as the extra-id index, keyed by activity id instead.
        /// </summary>
        protected Dictionary<short, Dictionary<short, CCache_Index<bxActivitiesJoinExtras>>> _Ix_ActivityId = new Dictionary<short, Dictionary<short, CCache_Index<bxActivitiesJoinExtras>>>();
        #endregion  //- Fields

        #region Methods

        public abstract List<bxActivitiesJoinExtras> Get_ByExtraId(short iItemId, short iExtraId);

        public abstract List<bxActivitiesJoinExtras> Get_ByActivityId(short iItemId, short iActivityId);

        public abstract bool MarkDirty(short iItemId);

        #endregion
    }
}
