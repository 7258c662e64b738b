/*
 * Keeps, per item, an in-memory set of add-on lines whose extras are timed or join activities,
 * loaded one month at a time and indexed both by day and by order key. Get loads a month from the
 * database on its first request, reloads any lines flagged dirty, then returns copies of the lines
 * whose own and parent status are both 1 for the asked days. The MarkDirty methods take order,
 * reservation-line and add-on changes. They patch parent fields in place, move lines between day
 * buckets, or flag lines dirty so that the next Get reloads them. Each item's structures are read
 * and changed under that item's reader/writer lock from _Locker.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EldeTro;
using EldeTro.Cache;

namespace GalvaRix.Cache
{
    public class CCache_AddsMnged : BCCache_AddsMnged
    {
        BCDBInterface _DBInterface;

        public CCache_AddsMnged(BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
        }

        /// <summary>
        /// The single-day range ends at dtValue plus one day, which is held here in dtStart. Every
        /// scan treats that end as exclusive.
        /// </summary>
        public override List<bxAddsMnged> Get(Int16 iItemId, DateTime dtValue) {
            DateTime dtStart = dtValue.AddDays(1);
            return _Get(iItemId, dtValue, dtStart);
        }

        /// <summary>
        /// Covers a whole calendar month, from its first day up to but not including the first day
        /// of the next month. An invalid year or month makes the DateTime constructor throw before
        /// any lock is taken.
        /// </summary>
        public override List<bxAddsMnged> Get(Int16 iItemId, int iYear, int iMonth)
        {
            DateTime dtStart = new DateTime(iYear, iMonth, 1);
            DateTime dtEnd = dtStart.AddMonths(1);
            return _Get(iItemId, dtStart, dtEnd);
        }

        /// <summary>
        /// Returns the lines for [dtStart, dtEnd), or null on any failure. It runs up to three
        /// locked phases: a read check that can answer at once, a write phase that either loads the
        /// month or refreshes dirty lines, and a final read that builds the answer. Only the month
        /// of dtStart is checked or loaded, and both Get overloads keep the range inside that
        /// month.
        /// </summary>
        public List<bxAddsMnged> _Get(Int16 iItemId, DateTime dtStart, DateTime dtEnd) {
            var bOk = true;
            // b ends up true when the month of dtStart has never been loaded for this item.
            bool b = false;
            // Stays true while no dirty line has been seen in the range.
            var bToContinue = true;

            List<bxAddsMnged> lstRetVal = null;
            // Keys are the ids of dirty lines. Their values are filled in later with each line's
            // fresh rows from dsAdds.
            Dictionary<int, DataSet> dsDealingIds = new Dictionary<int, DataSet>();
            
            // Makes sure the item has an entry in _Locker before it is indexed below.
            LockerAdd(iItemId, ref _Locker);

            _Locker[iItemId].Enter_Read("AddsMnged.1");
            try
            {
                // The month key is the first of dtStart's month, made by formatting the day as 01
                // and parsing it back. For example, the 17th of a month maps to the 1st.
                b = !_FirstTime.ContainsKey(iItemId) || !_FirstTime[iItemId].ContainsKey(Convert.ToDateTime(dtStart.ToString("yyyy-MM-01")));

                if (!b)
                {
                    // Collects the dirty lines of every day in the range. They are all reloaded
                    // before the result is built.
                    for (DateTime dtCurDate = dtStart; dtCurDate < dtEnd; dtCurDate = dtCurDate.AddDays(1))
                    {
                        // A day with no bucket has no cached lines and is skipped.
                        if (_Ix_dtValue[iItemId].ContainsKey(dtCurDate))
                        {
                            foreach (bxAddsMnged L in _Ix_dtValue[iItemId][dtCurDate].LinePoiters)
                            {
                                if (!L.bClean)
                                {
                                    bToContinue = false;
                                    dsDealingIds.Add(L.iLineId, null);
                                }
                            }
                        }
                    }
                    // With nothing dirty, the answer is built under this same read lock and
                    // returned straight away, skipping both write phases.
                    if (bToContinue)
                    {
                        lstRetVal = _RetVal(iItemId, dtStart, dtEnd);
                    }
                }
            }
            catch
            {
                // Every error is swallowed here, so Exit_Read below always runs. bOk false then
                // skips the later phases and the call returns null.
                bOk = false;
            }
            _Locker[iItemId].Exit_Read();
            // A null here also covers _RetVal failing. When nothing was dirty, the flow then goes
            // on and tries again in phase 3.
            if (lstRetVal != null) {
                return lstRetVal;
            }

            if (bOk && b)
            {
                //1 --> fill first 
                DateTime dtMonth = new DateTime(dtStart.Year, dtStart.Month, 1);
                // The whole month is fetched whatever the range, and no lock is held during the
                // two queries.
                DataSet dsResExtras = _DBInterface.dsAttractionsBoard_ResExtras(iItemId, dtMonth, dtMonth.AddMonths(1));
                DataSet dsRoomExtras = _DBInterface.dsAttractionsBoard_RoomExtras(iItemId, dtMonth, dtMonth.AddMonths(1));
                
                _Locker[iItemId].Enter_Write();
                try {
                    // If FillFirstTime fails, the month is not recorded as loaded, so the next Get
                    // tries the load again.
                    bOk = FillFirstTime(iItemId, dtMonth, dsResExtras, dsRoomExtras);
                } catch
                {
                    bOk = false;
                }
                _Locker[iItemId].Exit_Write();
            } else if(bOk && !bToContinue)
            {
                // The loop writes values into dsDealingIds, so it walks a copy to avoid changing
                // the dictionary it enumerates.
                Dictionary<int, DataSet> dsDealingIds_dupa = new Dictionary<int, DataSet>(dsDealingIds);
                foreach (KeyValuePair<int, DataSet> kv in dsDealingIds_dupa)
                {
                    // Each dirty line's rows are read with no lock held.
                    dsDealingIds[kv.Key] = _DBInterface.dsAdds(iItemId, kv.Key);
                }

                //2 --> fill dirty
                _Locker[iItemId].Enter_Write();
                try
                {
                    foreach (KeyValuePair<int, DataSet> kv in dsDealingIds)
                    {
                        // Clean may touch lines other than kv.Key, because every non-header row
                        // the query returned is applied.
                        Clean(iItemId, kv.Key, kv.Value);
                    }

                }
                catch
                {
                    bOk = false;
                }
                _Locker[iItemId].Exit_Write();
            }
            if (bOk)
            {
                //3 --> create way out
                _Locker[iItemId].Enter_Read("AddsMnged.2");
                try
                {
                    // The answer is built under a fresh read lock, so changes made by other
                    // threads after the write phase are included.
                    lstRetVal = _RetVal(iItemId, dtStart, dtEnd);
                }
                catch
                {
                    bOk = false;
                }
                _Locker[iItemId].Exit_Read();
            }
            // bOk false from any phase gives null, never a partial list.
            if (!bOk)
            {
                return null;
            }
            return lstRetVal;
        }
            
        /// <summary>
        /// Walks the range one day at a time, looking up each key in the day index, and keeps the
        /// lines whose iLineStatus and iParentStatus are both 1. Any error, such as the item
        /// missing from _Ix_dtValue, yields null.
        /// </summary>
        private List<bxAddsMnged> _RetVal(Int16 iItemId, DateTime dtStart, DateTime dtEnd) {
            try
            {
                List<bxAddsMnged> lstRetVal = new List<bxAddsMnged>();
                for (DateTime dtCurDate = dtStart; dtCurDate < dtEnd; dtCurDate = dtCurDate.AddDays(1))
                {
                    if (_Ix_dtValue[iItemId].ContainsKey(dtCurDate))
                    {
                        foreach (bxAddsMnged L in _Ix_dtValue[iItemId][dtCurDate].LinePoiters.Where(item => 
                        (item.iLineStatus == 1) &&
                        (item.iParentStatus == 1)).ToList())
                        {
                            // Each match goes through Copy, so the list holds new objects built
                            // from the cached lines rather than the cached lines themselves.
                            lstRetVal.Add(Copy(L));
                        }
                    }
                }
                return lstRetVal;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Applies the rows that dsAdds returned for one dirty line. Package header rows are
        /// skipped. Each other row goes to _Clean under its own iLineId, which need not equal
        /// iLineId.
        /// </summary>
        private void Clean(Int16 iItemId, int iLineId, DataSet ds) {
            try
            {
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    if (!Convert.ToBoolean(dr["bIsPackageHeader"])) {
                        _Clean(iItemId, Convert.ToInt32(dr["iLineId"]), dr);
                    }
                }
                // The requested line is marked clean even when no row refreshed it, for example
                // when every row was a header or the table was empty. This stops it from making
                // Get reload it again.
                if (_Data[iItemId].ContainsKey(iLineId))
                {
                    _Data[iItemId][iLineId].bClean = true;
                }
            }
            catch (Exception ex)
            {
                // Rethrown to _Get, whose catch turns the failure into a null result.
                throw ex;
            }
        }

        /// <summary>
        /// Merges one dsAdds row into the cache. Rows whose extra is neither timed nor a join
        /// activity are dropped. A known line is updated in place; an unknown one is created,
        /// filled and then placed into both indexes.
        /// </summary>
        private void _Clean(Int16 iItemId, int iLineId, DataRow dr)
        {
            try
            {
                bxAddsMnged L = null;
                DateTime dt;
                bool bFind = false;

                int iExtraId = Convert.ToInt32(dr["iExtraId"]);
                // This price-list lookup runs while _Get holds the item's write lock.
                bxItemExtrasPriceList ext = this._DBInterface.ItemExtrasPriceList(
                    iItemId: iItemId, iExtraId: iExtraId);

                if (!ext.bTiming && !ext.bIsJoinActivity)
                    return;

                if (!_Data.ContainsKey(iItemId))
                {
                    CCache_Locker.AddItemKey(_ItemKeySync, ref _Data, iItemId, new Dictionary<int, bxAddsMnged>());
                }
                if (_Data[iItemId].ContainsKey(iLineId))
                {
                    L = _Data[iItemId][iLineId];
                    bFind = true;
                }
                else
                {
                    // Defaults for a line the cache has not seen. When the row's date year is at
                    // or below the threshold checked in Clean, the line keeps the dtValue set here
                    // and is indexed under today.
                    L = new xAddsMnged();
                    L.iItemId = iItemId;
                    L.iLineId = iLineId;
                    L.iOrderId = 0;
                    L.iLineStatus = 0;
                    L.dtValue = DateTime.Today;
                    _Data[iItemId].Add(iLineId, L);
                }

                Clean(false, ref L, dr, ext.bTiming, ext.bIsJoinActivity);
                
                // The day key drops the time of day by printing the short date and parsing it
                // back. A line at 14:30 therefore lands in the bucket for that day's midnight.
                dt = Convert.ToDateTime(L.dtValue.ToShortDateString());

                if (!_Ix_dtValue.ContainsKey(iItemId)) {
                    CCache_Locker.AddItemKey(_ItemKeySync, ref _Ix_dtValue, iItemId, new Dictionary<DateTime, CCache_Index<bxAddsMnged>>());
                }
                if (!_Ix_dtValue[iItemId].ContainsKey(dt)) {
                    _Ix_dtValue[iItemId].Add(dt, new CCache_Index<bxAddsMnged>());
                }
                if (!_Ix_Order.ContainsKey(iItemId))
                {
                    CCache_Locker.AddItemKey(_ItemKeySync, ref _Ix_Order, iItemId, new Dictionary<Tuple<Int16, int>, CCache_Index<bxAddsMnged>>());                    
                }
                if (!_Ix_Order[iItemId].ContainsKey(OrderKey(L.iLineType, L.iOrderId))) {
                    _Ix_Order[iItemId].Add(OrderKey(L.iLineType, L.iOrderId), new CCache_Index<bxAddsMnged>());
                }
                // A line found in _Data is taken to be indexed already, so only new lines are
                // added to the index lists.
                if (!bFind)
                {
                    _Ix_dtValue[iItemId][dt].LinePoiters.Add(L);
                    _Ix_Order[iItemId][OrderKey(L.iLineType, L.iOrderId)].LinePoiters.Add(L);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Copies a row's columns onto L. Rows from the month queries (bIsFirstTime) carry dtValue,
        /// A_dtValue, iAddsLineId and the parent's client, paid, flag, agent and room columns. Rows
        /// from dsAdds carry dtValue and iLineId, and their parent fields are re-read from the
        /// database only when iParentClientId is -1.
        /// </summary>
        private void Clean(bool bIsFirstTime, ref bxAddsMnged L, DataRow dr, bool bTiming, bool bActivity) {
            // This is set before anything else, so L counts as clean even when dr is null.
            L.bClean = true;
            try
            {
                if (dr != null)
                {
                    L.bTiming = bTiming;
                    L.bActivity = bActivity;
                    if (bIsFirstTime)
                    {
                        L.dtValue = Convert.ToDateTime(dr["dtValue"]);
                        // The line follows its parent's date when A_dtValue equals the constant
                        // date in the code.
                        L.bParentdtValue = Convert.ToDateTime(dr["A_dtValue"]) == Convert.ToDateTime("2000-01-01");
                        L.iLineId = Convert.ToInt32(dr["iAddsLineId"]);
                    } else
                    {
                        // For dsAdds rows, a dtValue year at or below this threshold means the
                        // line follows its parent, and the date already cached is kept.
                        L.bParentdtValue = Convert.ToDateTime(dr["dtValue"]).Year <= 2000;
                        L.dtValue = L.bParentdtValue ? L.dtValue : Convert.ToDateTime(dr["dtValue"]);
                        L.iLineId = Convert.ToInt32(dr["iLineId"]);
                    }
                    L.iExtraId = Convert.ToInt16(dr["iExtraId"]);
                    L.iItemId = Convert.ToInt16(dr["iItemId"]);
                    L.iLineStatus = Convert.ToInt16(dr["iLineStatus"]);
                    L.iLineType = Convert.ToInt16(dr["iLineType"]);
                    L.iOrderId = Convert.ToInt32(dr["iOrderId"]);
                    L.iQty = Convert.ToInt16(dr["iQty"]);
                    L.iReservationLineId = Convert.ToInt32(dr["iReservationLineId"]);
                    // sTiming is kept only for timed extras. A null column or a non-timed extra
                    // gives an empty string.
                    L.sTiming = dr.IsNull("sAdds") ? "" : (bTiming ? dr["sAdds"].ToString(): "");
                    L.bCoupon = dr.IsNull("bCoupon") ? false : Convert.ToBoolean(dr["bCoupon"]);
                    L.iResLineId = Convert.ToInt16(dr["iResLineId"]);
                    L.bIsPackageHeader = dr.IsNull("bIsPackageHeader") ? false : Convert.ToBoolean(dr["bIsPackageHeader"]);
                    L.iPackageId = Convert.ToInt16(dr["iPackageId"]);

                    if (bIsFirstTime)
                    {
                        L.iParentClientId = Convert.ToInt32(dr["iClientId"]);
                        L.bPaid = Convert.ToBoolean(dr["bPaid"]);
                        L.O_iFlag = Convert.ToInt32(dr["iFlag"]);
                        L.iAgentId = Convert.ToInt16(dr["iAgentId"]);
                        // Every month-query row gets parent status 1. Room status is read from the
                        // row only for lines without a reservation line.
                        L.iParentStatus = 1;
                        if (L.iReservationLineId == 0)
                        {
                            L.iParentRoomStatus = Convert.ToInt16(dr["iRoomStatus"]);
                        }
                    } else if(L.iParentClientId == -1)
                    {
                        // This branch is reached after a MarkDirty call, or a new MarkDirty_Adds
                        // line, has set iParentClientId to -1. The parent is then read from the
                        // order header, and also from the reservation line when iReservationLineId
                        // is positive.
                        bxOrders O = _DBInterface.ResHeader(L.iItemId, L.iOrderId, L.iLineType);
                        bxReservations R = null;
                        if (L.iReservationLineId > 0)
                        {
                            R = _DBInterface.ResLine(L.iItemId, L.iReservationLineId);
                        }

                        L.iParentClientId = O.iClientId;
                        L.bPaid = O.bPaid;
                        L.O_iFlag = O.iFlag;
                        L.iParentStatus = O.iStatus;
                        // A reservation line with status 0 hides the add-on even when the order
                        // itself is active.
                        if (R != null && R.iLineStatus == 0)
                        {
                            L.iParentStatus = 0;
                        }
                        // Room status comes from the reservation line when one was read, otherwise
                        // from the order header.
                        L.iParentRoomStatus = R == null ? O.iRoomStatus : R.iRoomStatus;
                        L.iAgentId = O.iAgentId;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Pushes an order's changes to every cached add-on line of that order. Arguments of -1
        /// mean unchanged: iClientId -1 keeps the client, iFlag -1 keeps paid, flag and agent
        /// together, and iRoomStatus -1 keeps the room status. For example, iFlag -1 with bPaid
        /// true leaves L.bPaid as it was.
        /// </summary>
        public override void MarkDirty_Orders(short iItemId, int iOrderId, short iLineType, DateTime dtValue, Int16 iStatus, Int32 iClientId, bool bPaid, short iRoomStatus, int iFlag, short iAgentId)
        {
            Exception ex1 = null;
            bool bFind = false;

            LockerAdd(iItemId, ref _Locker);

            _Locker[iItemId].Enter_Read("AddsMnged.MarkDirty_Orders.1");
            try
            {
                // The read phase only learns whether the order has any lines; the loop body breaks
                // on the first one.
                if (_Ix_Order.ContainsKey(iItemId) && _Ix_Order[iItemId].ContainsKey(OrderKey(iLineType, iOrderId)))
                {
                    foreach (bxAddsMnged L in _Ix_Order[iItemId][OrderKey(iLineType, iOrderId)].LinePoiters)
                    {
                        bFind = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                ex1 = ex;
            }
            // Errors are held in ex1 so that the lock is released before they are rethrown.
            _Locker[iItemId].Exit_Read();
            if (ex1 != null)
            {
                throw ex1;
            }
            if (bFind)
            {
                // The write phase looks the order's lines up again under the write lock.
                _Locker[iItemId].Enter_Write();
                try
                {
                    foreach (bxAddsMnged L in _Ix_Order[iItemId][OrderKey(iLineType, iOrderId)].LinePoiters)
                    {
                        // A new order date moves a line only when all of these hold: the date's
                        // year is above 2001, the line follows its parent's date, it belongs to no
                        // reservation line, and the day differs.
                        if (dtValue.Year > 2001 && L.bParentdtValue && L.iReservationLineId == 0 && L.dtValue.Date != dtValue.Date)
                        {
                            // The line leaves its old day bucket before its date changes, because
                            // that bucket is found by the old date. It then joins the bucket of
                            // the new date, which is created if absent.
                            if (_Ix_dtValue[iItemId][L.dtValue].LinePoiters.Contains(L))
                            {
                                _Ix_dtValue[iItemId][L.dtValue].LinePoiters.Remove(L);
                            }
                            L.dtValue = dtValue;
                            if (!_Ix_dtValue[iItemId].ContainsKey(L.dtValue))
                            {
                                _Ix_dtValue[iItemId].Add(L.dtValue, new CCache_Index<bxAddsMnged>());
                            }
                            if (!_Ix_dtValue[iItemId][L.dtValue].LinePoiters.Contains(L))
                            {
                                _Ix_dtValue[iItemId][L.dtValue].LinePoiters.Add(L);
                            }
                        }
                        // Only a zero status is pushed to the lines. With any other status, a line
                        // that a cancelled parent hid is marked dirty with its parent unknown, so
                        // the next Get reloads it and reads its order and reservation line again.
                        if (iStatus == 0)
                        {
                            L.iParentStatus = 0;
                        }
                        // For example, iClientId 57 replaces the parent client, while iClientId -1
                        // keeps the one already stored.
                        L.iParentClientId = iClientId > -1 ? iClientId : L.iParentClientId;
                        L.bPaid = iFlag > -1 ? bPaid : L.bPaid;
                        L.O_iFlag = iFlag > -1 ? iFlag : L.O_iFlag;
                        L.iAgentId = iFlag > -1 ? iAgentId : L.iAgentId;
                        // A zero status was applied just above, so this branch fires only for a
                        // positive status on a line whose parent status was already 0.
                        if (iStatus > 0 && L.iParentStatus == 0)
                        {
                            L.bClean = false;
                            L.iParentClientId = -1;
                        }
                        // Lines that belong to a reservation line keep the room status that
                        // MarkDirty_ResLines writes.
                        if (L.iReservationLineId == 0 && iRoomStatus > -1)
                        {
                            L.iParentRoomStatus = iRoomStatus;
                        }
                    }
                }
                catch (Exception ex)
                {
                    ex1 = ex;
                }
                _Locker[iItemId].Exit_Write();
                if (ex1 != null)
                {
                    throw ex1;
                }
            }
        }

        /// <summary>
        /// Applies a reservation line's change to the add-on lines of its order. Here iLineId is
        /// compared with each line's iReservationLineId. The write phase runs only if some line of
        /// the order matches.
        /// </summary>
        public override void MarkDirty_ResLines(short iItemId, int iLineId, int iOrderId, short iLineType, DateTime dtValue, Int16 iLineStatus, int iClientId, short iRoomStatus)
        {
            Exception ex1 = null;
            bool bFind = false;

            LockerAdd(iItemId, ref _Locker);

            _Locker[iItemId].Enter_Read("AddsMnged.MarkDirty_ResLines.1");
            try
            {
                if (_Ix_Order.ContainsKey(iItemId) && _Ix_Order[iItemId].ContainsKey(OrderKey(iLineType, iOrderId)))
                {
                    foreach (bxAddsMnged L in _Ix_Order[iItemId][OrderKey(iLineType, iOrderId)].LinePoiters)
                    {
                        if (L.iReservationLineId == iLineId)
                        {
                            bFind = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ex1 = ex;
            }
            _Locker[iItemId].Exit_Read();
            if (ex1 != null)
            {
                throw ex1;
            }
            if (bFind)
            {
                _Locker[iItemId].Enter_Write();
                try
                {

                    foreach (bxAddsMnged L in _Ix_Order[iItemId][OrderKey(iLineType, iOrderId)].LinePoiters)
                    {
                        // Only lines of this reservation line that follow their parent's date are
                        // moved, and only for a date whose year is above 2000 and whose day
                        // differs.
                        if (dtValue.Year > 2000 && L.bParentdtValue && L.iReservationLineId == iLineId && L.dtValue.Date != dtValue.Date)
                        {
                            if (_Ix_dtValue[iItemId][L.dtValue].LinePoiters.Contains(L))
                            {
                                _Ix_dtValue[iItemId][L.dtValue].LinePoiters.Remove(L);
                            }
                            L.dtValue = dtValue;
                            if (!_Ix_dtValue[iItemId].ContainsKey(L.dtValue))
                            {
                                _Ix_dtValue[iItemId].Add(L.dtValue, new CCache_Index<bxAddsMnged>());
                            }
                            if (!_Ix_dtValue[iItemId][L.dtValue].LinePoiters.Contains(L))
                            {
                                _Ix_dtValue[iItemId][L.dtValue].LinePoiters.Add(L);
                            }
                        }
                        // As in MarkDirty_Orders, a line hidden by a cancelled parent is reloaded
                        // on the next Get when the status is not zero.
                        if (iLineStatus == 0)
                        {
                            L.iParentStatus = 0;
                        }
                        else if (L.iParentStatus == 0)
                        {
                            L.bClean = false;
                            L.iParentClientId = -1;
                        }
                        L.iParentRoomStatus = iRoomStatus;
                    }
                }
                catch (Exception ex)
                {
                    ex1 = ex;
                }
                _Locker[iItemId].Exit_Write();
                if (ex1 != null)
                {
                    throw ex1;
                }
            }
        }
        
        /// <summary>
        /// Reacts to one add-on line changing. It ignores items never loaded, extras that are
        /// neither timed nor join activities, and orders that are missing or have status 0. A known
        /// line is flagged dirty and moved to its new day if needed. An unknown active line whose
        /// month is loaded is added as a dirty placeholder. Either way, the next Get reloads the
        /// line from the database.
        /// </summary>
        public override void MarkDirty_Adds(Int16 iItemId, int iLineId, int iOrderId, Int16 iLineType, Int16 iLineStatus, int iReservationLineId, Int16 iExtraId, DateTime dtValue)
        {
            bool bFind = false;
            bool bIsFirstTime = false;
            bool bIsRelavent = false;
            bool bValueDateChanged = false;
            bool bDefDateTime = false;
            
            bxAddsMnged L;
            Exception ex1 = null;
            // s collects a trail of the steps taken. It is written to CLogger.LogErr only when a
            // locked phase fails.
            string s = string.Format("\n iLineId: {0}, iOrderId: {1}, iLineType: {2}, iLineStatus: {3}, iExtraId: {4}, dtValue: {5}",
                iLineId, iOrderId, iLineType, iLineStatus, iExtraId, dtValue);

            LockerAdd(iItemId, ref _Locker);

            _Locker[iItemId].Enter_Read("AddsMnged.MarkDirty_Adds.1");
            try
            {
                //1 --> check first time
                if (!_FirstTime.ContainsKey(iItemId))
                {
                    bIsFirstTime = true;
                }
            } catch(Exception ex) {
                ex1 = ex;
            }
            _Locker[iItemId].Exit_Read();

            if (ex1 != null)
            {
                throw ex1;
            }
            // Nothing is cached for the item yet, so its first Get will read this line from the
            // database anyway.
            if (bIsFirstTime)
            {
                return;
            }
            bxItemExtrasPriceList ext;
            try
            {
                // These database lookups run with no lock held, and any failure here ends the call
                // silently.
                ext = _DBInterface.ItemExtrasPriceList(iItemId: iItemId, iExtraId: iExtraId);
                if (!ext.bTiming && !ext.bIsJoinActivity)
                    return;
            }
            catch
            {
                return;
            }

            bxOrders O = null;
            try
            {
                O = _DBInterface.ResHeader(iItemId, iOrderId, iLineType);
            }
            catch
            {
            }
            // A missing order header, or one with status 0, leaves the cache untouched.
            if (O == null || O.iStatus == 0) {
                return;
            }

            // The constant date marks a line that takes its date from its parent. That is the
            // order's start day, or the reservation line's start day when iReservationLineId is
            // positive.
            if (dtValue == Convert.ToDateTime("2000-01-01"))
            {
                bDefDateTime = true;
                dtValue = O.dtStart.Date;
                if (iReservationLineId > 0) {
                    bxReservations R = null;
                    try {
                        R = _DBInterface.ResLine(iItemId, iReservationLineId);
                    }
                    catch
                    {

                    }
                    // A reservation line that cannot be read, or that has a status of 0, ends the
                    // call with no change.
                    if (R == null || R.iLineStatus == 0 || R.iStatus == 0)
                    {
                        return;
                    }
                    dtValue = R.dtStart.Date;
                }
            }

            // The item's state is read again, because other threads may have changed it while no
            // lock was held.
            _Locker[iItemId].Enter_Read("AddsMnged.MarkDirty_Adds.2");
            try
            {
                //1 --> check first time
                if (!_FirstTime.ContainsKey(iItemId))
                {
                    bIsFirstTime = true;
                }
                else
                {
                    //2 --> check if need change / or add / or isrelavent
                    bFind = _Data.ContainsKey(iItemId) && _Data[iItemId].ContainsKey(iLineId);
                    s += "\n bFind:" + bFind.ToString();
                    if (bFind)
                    {
                        // The comparison uses the full DateTime, so a differing time of day also
                        // counts as a change.
                        bValueDateChanged = _Data[iItemId][iLineId].dtValue != dtValue;
                    }
                    else if (!bFind && iLineStatus == 1)
                    {
                        s += "\n" + "!bFind && iLineStatus == 1";
                        // An unknown line matters only if its month is already loaded; otherwise
                        // that month's first load will read it.
                        bIsRelavent = (_FirstTime.ContainsKey(iItemId) &&
                            (_FirstTime[iItemId].ContainsKey(Convert.ToDateTime(dtValue.ToString("yyyy-MM-01")))));
                        s += "\n bIsRelavent: " + bIsRelavent.ToString();

                        // Bit 3 of the order flag, value 8, blocks adding the line. For example,
                        // iFlag 12 gives 12 & 8 = 8 and the line is skipped, while iFlag 4 gives 0
                        // and the line is added.
                        if (bIsRelavent && ((O.iFlag & Convert.ToInt32(Math.Pow(2, 3))) > 0))
                        {
                            bIsRelavent = false;
                        }
                        s += "\n bIsRelavent2: " + bIsRelavent.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                CLogger.LogErr("MarkDirty_Adds.0 " + s);
                ex1 = ex;
            }
            _Locker[iItemId].Exit_Read();
            if (ex1 != null)
            {
                throw ex1;
            }

            if (bIsFirstTime)
            {
                return;
            }

            if (bFind)
            {
                s += "\n bFind.";
                _Locker[iItemId].Enter_Write();
                try
                {
                    //1 --> mark dirty
                    L = _Data[iItemId][iLineId];
                    // The line is flagged dirty and its status zeroed. _Get reloads dirty lines in
                    // its range before it builds a result, and the row's iLineStatus then replaces
                    // this zero.
                    L.bClean = false;
                    L.iLineStatus = 0;

                    if (bValueDateChanged)
                    {
                        s = s + "\n bdtValue_Changed L.dtValue:" + L.dtValue.ToShortDateString() + " dtValue:" + dtValue.ToShortTimeString();
                        // This comparison holds only when the line's date really differs.
                        if (L.dtValue != dtValue)
                        {
                            if (_Ix_dtValue[iItemId].ContainsKey(L.dtValue))
                            {
                                if (_Ix_dtValue[iItemId][L.dtValue].LinePoiters.Contains(L))
                                {
                                    _Ix_dtValue[iItemId][L.dtValue].LinePoiters.Remove(L);
                                }
                                s += "\n I";
                            }
                            // bParentdtValue now records whether the new date came from the parent
                            // through the constant date.
                            L.bParentdtValue = bDefDateTime;
                            L.dtValue = dtValue;

                            if (!_Ix_dtValue[iItemId].ContainsKey(L.dtValue))
                            {
                                _Ix_dtValue[iItemId].Add(L.dtValue, new CCache_Index<bxAddsMnged>());
                            }
                            if (!_Ix_dtValue[iItemId][L.dtValue].LinePoiters.Contains(L))
                            {
                                _Ix_dtValue[iItemId][L.dtValue].LinePoiters.Add(L);
                            }
                            s += "\n II";
                        }
                    }
                }
                catch (Exception ex)
                {
                    CLogger.LogErr("MarkDirty_Adds1. " + s);
                    ex1 = ex;
                }
                _Locker[iItemId].Exit_Write();
                if (ex1 != null)
                {
                    throw ex1;
                }
                return;
            }

            if (bIsRelavent)
            {
                s += "\n bIsRelavent.";
                _Locker[iItemId].Enter_Write();
                try
                {
                    //2 --> should add also
                    //a --> create new line
                    L = new xAddsMnged();
                    // The placeholder has parent client -1 and bClean false, so the next Get
                    // reloads its row and re-reads its order and reservation line. Its bTiming and
                    // bActivity values hold only until that row overwrites them.
                    L.iItemId = iItemId;
                    L.iLineId = iLineId;
                    L.iOrderId = iOrderId;
                    L.iLineType = iLineType;
                    L.iLineStatus = 0;
                    L.dtValue = dtValue;
                    L.bTiming = true;
                    L.bActivity = true;
                    L.iParentClientId = -1;
                    L.bClean = false;
                    
                    // b --> add to index
                    _Data[iItemId].Add(L.iLineId, L);
                    s += "\n _Data[iItemId].Add(L.iLineId, L);";
                    // The item's order and day indexes are taken to exist, because FillFirstTime
                    // creates them when the month loads.
                    if (!_Ix_Order[iItemId].ContainsKey(OrderKey(iLineType, iOrderId)))
                    {
                        _Ix_Order[iItemId].Add(OrderKey(iLineType, iOrderId), new CCache_Index<bxAddsMnged>());
                    }
                    _Ix_Order[iItemId][OrderKey(iLineType, iOrderId)].LinePoiters.Add(L);
                    s += "\n IV";
                    if (!_Ix_dtValue[iItemId].ContainsKey(dtValue))
                    {
                        _Ix_dtValue[iItemId].Add(dtValue, new CCache_Index<bxAddsMnged>());
                    }
                    _Ix_dtValue[iItemId][dtValue].LinePoiters.Add(L);
                    s += "\n V";

                }
                catch (Exception ex)
                {
                    CLogger.LogErr("MarkDirty_Adds2. " + s);
                    ex1 = ex;
                }
                _Locker[iItemId].Exit_Write();
                if (ex1 != null)
                {
                    throw ex1;
                }
            }
        }

        /// <summary>
        /// Builds the key for _Ix_Order. Tuple compares by its items, so two separate calls with
        /// the same line type and order id find the same bucket.
        /// </summary>
        public Tuple<Int16, int> OrderKey(Int16 iLineType, int iOrderId)
        {
            Tuple<Int16, int> t = new Tuple<short, int>(iLineType, iOrderId);
            return t;
        }

        /// <summary>
        /// Loads one month's add-on lines for an item from the room-extras and reservation-extras
        /// sets into _Data and both indexes, then records the month in _FirstTime. It returns false
        /// on any error and leaves the month unrecorded, so the next Get retries. Lines added
        /// before the error stay cached.
        /// </summary>
        private bool FillFirstTime(Int16 iItemId, DateTime dtStart, DataSet dsResExtras, DataSet dsRoomExtras)
        {
            dtStart = Convert.ToDateTime(dtStart.ToString("yyyy-MM-01"));
            bool bOk = true;
            DataSet ds;
            DataRow dr;
            bxAddsMnged L;
            // Caches price-list lookups for this load under an item~extra key, so repeated extras
            // cost one database call. For example, ten rows with extra 5 of item 3 share the key
            // 3~5.
            Dictionary<string, bxItemExtrasPriceList>
                extrasPrices = new Dictionary<string, bxItemExtrasPriceList>();

            try
            {
                if (!_Data.ContainsKey(iItemId))
                {
                    CCache_Locker.AddItemKey(_ItemKeySync, ref _Data, iItemId, new Dictionary<int, bxAddsMnged>());
                }
                if (!_FirstTime.ContainsKey(iItemId))
                {
                    CCache_Locker.AddItemKey(_ItemKeySync, ref _FirstTime, iItemId, new Dictionary<DateTime, bool>());
                }
                if (!_Ix_dtValue.ContainsKey(iItemId))
                {
                    CCache_Locker.AddItemKey(_ItemKeySync, ref _Ix_dtValue, iItemId, new Dictionary<DateTime, CCache_Index<bxAddsMnged>>());                    
                }
                if (!_Ix_Order.ContainsKey(iItemId))
                {
                    CCache_Locker.AddItemKey(_ItemKeySync, ref _Ix_Order, iItemId, new Dictionary<Tuple<short, int>, CCache_Index<bxAddsMnged>>());
                }

                // Room extras are applied first and reservation extras second. When both sets hold
                // the same iAddsLineId, the reservation-extras row's values remain.
                for (int i = 0; i < 2; i++)
                {
                    ds = (i == 0 ? dsRoomExtras : dsResExtras);
                    // A null data set is skipped by the loop condition.
                    for (int iRow = 0;ds != null && iRow < ds.Tables[0].Rows.Count ; iRow++)
                    {
                        dr = ds.Tables[0].Rows[iRow];
                        iItemId = Convert.ToInt16(dr["iItemId"]);
                        Int16 iExtraId = Convert.ToInt16(dr["iExtraId"]);
                        string sTempKey = string.Format("{0}~{1}", iItemId, iExtraId);
                        if (!extrasPrices.ContainsKey(sTempKey))
                        {
                            extrasPrices.Add(sTempKey,
                                _DBInterface.ItemExtrasPriceList(iItemId: iItemId, iExtraId: iExtraId));
                        }
                        bxItemExtrasPriceList ext = extrasPrices[sTempKey];

                        if (ext.bTiming || ext.bIsJoinActivity)
                        {
                            int iLineId = Convert.ToInt32(dr["iAddsLineId"]);

                            bool bNew = false;
                            // Lines are keyed by iAddsLineId. An existing line is refilled in
                            // place and is not re-indexed.
                            if (!_Data[iItemId].ContainsKey(iLineId))
                            {
                                _Data[iItemId].Add(iLineId, new xAddsMnged());
                                bNew = true;
                            }

                            L = _Data[iItemId][iLineId];
                            Clean(true, ref L, dr, ext.bTiming, ext.bIsJoinActivity);

                            if (bNew) {
                                if (!_Ix_dtValue[iItemId].ContainsKey(L.dtValue))
                                {
                                    _Ix_dtValue[iItemId].Add(L.dtValue, new CCache_Index<bxAddsMnged>());
                                }
                                if (!_Ix_Order[iItemId].ContainsKey(OrderKey(L.iLineType, L.iOrderId)))
                                {
                                    _Ix_Order[iItemId].Add(OrderKey(L.iLineType, L.iOrderId), new CCache_Index<bxAddsMnged>());
                                }

                                _Ix_dtValue[iItemId][L.dtValue].LinePoiters.Add(L);
                                _Ix_Order[iItemId][OrderKey(L.iLineType, L.iOrderId)].LinePoiters.Add(L);
                            }
                        }
                    }
                }

                // Records the month, which another load may already have recorded.
                _FirstTime[iItemId][dtStart] = true;
            }
            catch (Exception)
            {
                bOk = false;
            }

            return bOk;
        }

        /// <summary>
        /// Empties the item's lines, both indexes and its loaded-months record under the write
        /// lock. The outer keys stay, and with no month recorded, the next Get reloads from the
        /// database.
        /// </summary>
        public override void Clear(Int16 iItemId)
        {
            Exception ex1 = null;
            LockerAdd(iItemId, ref _Locker);

            _Locker[iItemId].Enter_Write();
            try
            {
                if (_Data.ContainsKey(iItemId))
                {
                    _Data[iItemId].Clear();
                }
                if (_Ix_dtValue.ContainsKey(iItemId))
                {
                    _Ix_dtValue[iItemId].Clear();
                }
                if (_Ix_Order.ContainsKey(iItemId))
                {
                    _Ix_Order[iItemId].Clear();
                }
                if (_FirstTime.ContainsKey(iItemId))
                {
                    _FirstTime[iItemId].Clear();
                }
            }
            catch (Exception ex)
            {
                ex1 = ex;
            }
            _Locker[iItemId].Exit_Write();
            if (ex1 != null)
            {
                throw ex1;
            }
        }

        #region old - Copy 
        /// <summary>
        /// _RetVal uses this so that callers get new xAddsMnged objects built from the cached
        /// lines.
        /// </summary>
        private bxAddsMnged Copy(bxAddsMnged ToCopy)
        {
            return new xAddsMnged(ToCopy);
        }

        private List<bxAddsMnged> Copy(List<bxAddsMnged> lstToCopy)
        {
            List<bxAddsMnged> lstRetVal = new List<bxAddsMnged>();

            foreach (bxAddsMnged L in lstToCopy)
            {
                lstRetVal.Add(new xAddsMnged(L));
            }

            return lstRetVal;
        }
        #endregion
    }
}
