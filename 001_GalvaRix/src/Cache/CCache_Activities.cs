/*
 * Keeps an in-memory cache of activity entries per item and lets callers read them by add-line id
 * and index, by add-line id, or by a date range, loading from the database interface only what is
 * missing or marked not clean. Entries live in two per-item structures that share the same entry
 * objects: a tree keyed by add-line id then index, and a day index listing the entries that touch
 * each day. Each read takes the item's read lock to test the cache and copy results, then takes
 * the write lock only to apply fetched rows through the Clean overloads. MarkDirty flips entries
 * and their day pointers to not clean so that the next Get refetches them. When _bTrustCache is
 * false, reads clear the item and always go to the database, and MarkDirty returns true without
 * doing anything.
 */
using EldeTro;
using EldeTro.Cache;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace GalvaRix.Cache
{
    /// <summary>
    /// Every public entry point returns copies, and every reader catches its own failures and
    /// returns null instead of throwing.
    /// </summary>
    public class CCache_Activities : BCCache_Activities
    {
        /// <summary>
        /// Source of every DataSet loaded here; each query result is applied under the item's write
        /// lock.
        /// </summary>
        protected BCDBInterface _DBInterface;
        /// <summary>
        /// Per item: add-line id maps to a node whose bClean covers the whole add-line and whose
        /// lst maps iIndex to a CCache_xActivities entry with its own bClean.
        /// </summary>
        private Dictionary<short, Dictionary<int, CCache_Node<short, bxActivities>>> _Data = new Dictionary<short, Dictionary<int, CCache_Node<short, bxActivities>>>(); // iItemId -> (iLineAdd) --> (iIndex, Dates)
        /// <summary>
        /// Per item: each calendar day maps to an index whose bClean means the whole day was
        /// loaded, and whose LinePoiters reference the same entry objects held in _Data, so a dirty
        /// flag set through one map is seen through the other.
        /// </summary>
        private Dictionary<short, Dictionary<DateTime, CCache_Index<bxActivities>>> _Ix_dtDate = new Dictionary<short, Dictionary<DateTime, CCache_Index<bxActivities>>>();// iItemId -> DateTime --> pointers
        /// <summary>
        /// One locker per item, created on demand by LockerAdd before any access.
        /// </summary>
        private Dictionary<short, CCache_Locker> _Locker = new Dictionary<short, CCache_Locker>(); // item locker, 1 per item

        public CCache_Activities(BCDBInterface a_DBInterface) : base()
        {
            _DBInterface = a_DBInterface;
        }

        public override void Clear(short iItemId)
        {
            Exception eTmp = null;
            LockerAdd(iItemId, ref _Locker);
            // Clears the item's contents but keeps its keys in both maps; an exception is held
            // until the write lock is released, then rethrown.
            _Locker[iItemId].Enter_Write(); try
            {// Write
                if (_Data.ContainsKey(iItemId)) { _Data[iItemId].Clear(); }
                if (_Ix_dtDate.ContainsKey(iItemId)) { _Ix_dtDate[iItemId].Clear(); }
            }
            catch (Exception e) { eTmp = e; }
            _Locker[iItemId].Exit_Write();
            if (eTmp != null) { throw eTmp; }
        }

        /// <summary>
        /// Returns a copy of one entry, from cache if it is present and clean, otherwise after
        /// loading that single row from the database.
        /// </summary>
        public override bxActivities Get(short iItemId, int iAddsLineId, short iIndex)
        {
            bool bIsOk = true;
            bool bGo2DB = false;
            bxActivities ret = null;
            LockerAdd(iItemId, ref _Locker);

            if (_bTrustCache)
            {
                _Locker[iItemId].Enter_Read("Activities1"); //Read
                try
                {
                    if (_Data.ContainsKey(iItemId))
                    {
                        // The flag is set only when the add-line, the index and a clean entry all
                        // exist; on that hit the entry is copied and returned straight away.
                        if (_Data[iItemId].ContainsKey(iAddsLineId) && _Data[iItemId][iAddsLineId].lst.ContainsKey(iIndex) && ((CCache_xActivities)_Data[iItemId][iAddsLineId].lst[iIndex]).bClean)
                        {
                            bGo2DB = true;
                        }
                        if (bGo2DB) // Data exists
                        {
                            ret = Copy(_Data[iItemId][iAddsLineId].lst[iIndex]);
                        }
                    }
                }
                catch { bIsOk = false; }
                _Locker[iItemId].Exit_Read();
                if (ret != null) { return ret; }
            }
            else { Clear(iItemId); }

            // Reached when there was no clean hit or trust is off; a failure during the cached
            // read sets bIsOk false, which skips the fetch and ends in null.
            if (bIsOk && !bGo2DB)
            {
                DataSet ds = _DBInterface.dsActivities(iItemId, iAddsLineId, iIndex);
                _Locker[iItemId].Enter_Write();
                try
                {
                    // Loads at most the first row; with no row an entry is still created, so the
                    // lookup below does not miss.
                    Clean(iItemId, iAddsLineId, iIndex, ds);
                }
                catch { bIsOk = false; }
                _Locker[iItemId].Exit_Write();
            }

            if (bIsOk)
            {
                _Locker[iItemId].Enter_Read("Activities2"); //Read
                try
                {
                    // Copies under a fresh read lock because the write lock above was released;
                    // any lookup failure turns into a null result.
                    ret = Copy(_Data[iItemId][iAddsLineId].lst[iIndex]);
                }
                catch { bIsOk = false; }
                _Locker[iItemId].Exit_Read();
            }

            if (!bIsOk) { return null; }
            return ret;
        }

        /// <summary>
        /// Returns copies of all entries under one add-line, using the cache only when the add-line
        /// node and every entry in it are clean.
        /// </summary>
        public override List<bxActivities> Get(short iItemId, int iAddsLineId)
        {
            bool bIsOk = true;
            bool bGo2DB = false;
            List<bxActivities> ret = null;
            // Add-line id 0 returns an empty list without touching the lock, cache or database.
            if (iAddsLineId == 0) { return new List<bxActivities>(); }
            LockerAdd(iItemId, ref _Locker);

            if (_bTrustCache)
            {
                _Locker[iItemId].Enter_Read("Activities3"); //Read
                try
                {
                    // A clean node with even one dirty entry still sends the whole add-line to the
                    // database, since the loop clears the flag on any dirty entry.
                    if (_Data.ContainsKey(iItemId) && _Data[iItemId].ContainsKey(iAddsLineId) && _Data[iItemId][iAddsLineId].bClean)
                    { // Check for all clean
                        bGo2DB = true;
                        foreach (KeyValuePair<short, bxActivities> kvp in _Data[iItemId][iAddsLineId].lst)
                        {
                            if (!((CCache_xActivities)kvp.Value).bClean) { bGo2DB = false; } // at least one is not clean						
                        }
                    }

                    if (bGo2DB) // Data exists
                    {
                        ret = Copy(_Data[iItemId][iAddsLineId].lst.Values.ToList());
                    }
                }
                catch { bIsOk = false; }
                _Locker[iItemId].Exit_Read();
                if (ret != null) { return ret; }
            }
            else { Clear(iItemId); }

            if (bIsOk && !bGo2DB)
            {
                DataSet ds = _DBInterface.dsActivities_ByAddsLine(iItemId, iAddsLineId);
                _Locker[iItemId].Enter_Write();
                try
                {
                    // Refreshes every returned row and then marks the node clean; an empty result
                    // creates an index-0 entry.
                    Clean(iItemId, iAddsLineId, ds);
                }
                catch { bIsOk = false; }
                _Locker[iItemId].Exit_Write();
            }

            if (bIsOk)
            {
                _Locker[iItemId].Enter_Read("Activities4"); //Read
                try
                {
                    ret = Copy(_Data[iItemId][iAddsLineId].lst.Values.ToList());
                }
                catch { bIsOk = false; }
                _Locker[iItemId].Exit_Read();
            }

            if (!bIsOk) { return null; }
            return ret;
        }

        public override List<bxActivities> Get(short iItemId, DateTime dtDate) { return Get(iItemId, dtDate, dtDate); }
        /// <summary>
        /// Returns copies of every entry whose dates cover any day in the range, refetching only
        /// whole days that are missing or not clean, or single add-lines that are dirty on
        /// otherwise clean days.
        /// </summary>
        public override List<bxActivities> Get(short iItemId, DateTime dtStart, DateTime dtEnd)
        {
            bool bIsOk = true;

            Dictionary<DateTime, bool> dtGo2DB = new Dictionary<DateTime, bool>(); // Dates to fetch
            Dictionary<DateTime, List<int>> dtGo2DB_Specific = new Dictionary<DateTime, List<int>>(); // dates and specific ids to fetch
            // Both bounds are truncated to midnight because the day index is keyed by date only
            // and the loops step one day at a time.
            dtStart = dtStart.Date;
            dtEnd = dtEnd.Date;
            List<bxActivities> ret = null;
            LockerAdd(iItemId, ref _Locker);

            // get from cache all good or lines to re-clean
            if (_bTrustCache)
            {
                _Locker[iItemId].Enter_Read("Activities5"); //Read
                try
                {
                    // With no day index for the item, every day in the range is queued for a full
                    // fetch.
                    if (_Ix_dtDate.ContainsKey(iItemId))
                    {
                        for (DateTime dt = dtStart; dt <= dtEnd; dt = dt.AddDays(1))
                        {
                            if (_Ix_dtDate[iItemId].ContainsKey(dt))
                            {
                                // A day that is not clean is fetched whole; on a clean day only
                                // dirty entries whose own dates still cover that day are queued by
                                // add-line id, each id once per day.
                                if (!_Ix_dtDate[iItemId][dt].bClean) { dtGo2DB.Add(dt, true); }
                                else
                                {
                                    foreach (bxActivities L in _Ix_dtDate[iItemId][dt].LinePoiters)
                                    {
                                        if (!((CCache_xActivities)L).bClean && CMisc.InRange_RoundDates(dt, L.dtStart, L.dtEnd))
                                        {
                                            if (!dtGo2DB_Specific.ContainsKey(dt)) { dtGo2DB_Specific.Add(dt, new List<int>()); }
                                            if (!dtGo2DB_Specific[dt].Contains(L.iAddsLineId)) { dtGo2DB_Specific[dt].Add(L.iAddsLineId); }
                                        }
                                    }
                                }
                            }
                            else { dtGo2DB.Add(dt, true); }
                        }
                        // Nothing to fetch, so the answer is built straight from the day index
                        // while the read lock is still held.
                        if (dtGo2DB.Count == 0 && dtGo2DB_Specific.Count == 0) { ret = _RetVal(iItemId, dtStart, dtEnd); }
                    }
                    else
                    {
                        for (DateTime dt = dtStart; dt <= dtEnd; dt = dt.AddDays(1))
                        {
                            dtGo2DB.Add(dt, true);
                        }
                    }
                }
                catch { bIsOk = false; }
                _Locker[iItemId].Exit_Read();
                if (ret != null) { return ret; }
            }
            else { Clear(iItemId); }

            // Cleanup heavy lines:
            int iCountLines = 0;
            // A day with more than 5 dirty add-lines is moved to the whole-day list and its
            // specific list is emptied; the empty list stays in the dictionary.
            foreach (KeyValuePair<DateTime, List<int>> kvp in dtGo2DB_Specific) // Check if Specific become too long
            {
                if (kvp.Value != null && kvp.Value.Count > 5) // Give up on specific check, goto full scan
                {
                    if (!dtGo2DB.ContainsKey(kvp.Key)) { dtGo2DB.Add(kvp.Key, true); } // Mark to go to DB
                    dtGo2DB_Specific[kvp.Key].Clear(); // Clear data
                }
            }
            // Sums the remaining specific add-lines; a null list would set the count to 100, which
            // forces the whole-range query below.
            foreach (KeyValuePair<DateTime, List<int>> kvp in dtGo2DB_Specific)
            {
                try { iCountLines += kvp.Value.Count; }
                catch { iCountLines = 100; }
            }
            // Go to DB
            if (!_bTrustCache || (bIsOk && (dtGo2DB.Count >= 5 || iCountLines > 5)))
            {
                // One range query replaces all piecemeal fetches when trust is off, or when at
                // least 5 whole days or more than 5 specific add-lines are pending. Example: 6
                // days, 1 missing day and 2 dirty lines give 1 day and a count of 2, so the
                // per-day and per-line path is taken instead.
                DataSet ds = _DBInterface.dsActivities(iItemId, dtStart, dtEnd);
                _Locker[iItemId].Enter_Write();
                try
                {
                    Clean(iItemId, dtStart, dtEnd, ds);
                }
                catch { bIsOk = false; }
                _Locker[iItemId].Exit_Write();
            }
            else if (bIsOk)
            { // cleanup needed

                // fetch complete Dates
                if (dtGo2DB.Count > 0 || dtGo2DB_Specific.Count > 0)
                {
                    // Queries for whole days run before the write lock is taken, and the results
                    // are applied together afterwards.
                    Dictionary<DateTime, DataSet> dsByDate = null; // All Dataset dictionaries MUST remain null by default
                    foreach (DateTime dt in dtGo2DB.Keys)
                    {
                        if (dsByDate == null) { dsByDate = new Dictionary<DateTime, DataSet>(); }
                        dsByDate.Add(dt, _DBInterface.dsActivities(iItemId, dt));
                    }
                    if (dsByDate != null)
                    {
                        _Locker[iItemId].Enter_Write();
                        try
                        {
                            foreach (KeyValuePair<DateTime, DataSet> kvp in dsByDate) { Clean(iItemId, kvp.Key, kvp.Value); }
                        }
                        catch { bIsOk = false; }
                        _Locker[iItemId].Exit_Write();
                    }

                    // Each add-line id is fetched once even if it is dirty on several days, and it
                    // is applied through the add-line overload, which also marks the add-line node
                    // clean.
                    Dictionary<int, DataSet> dsByAddsLineId = null;
                    foreach (KeyValuePair<DateTime, List<int>> kvp in dtGo2DB_Specific)
                    {
                        if (kvp.Value != null)
                        {
                            foreach (int iAddsLineId in kvp.Value)
                            {
                                if (dsByAddsLineId == null) { dsByAddsLineId = new Dictionary<int, DataSet>(); }
                                if (!dsByAddsLineId.ContainsKey(iAddsLineId)) { dsByAddsLineId.Add(iAddsLineId, _DBInterface.dsActivities(iItemId, iAddsLineId)); }
                            }
                        }
                    }
                    if (dsByAddsLineId != null)
                    {
                        _Locker[iItemId].Enter_Write();
                        try
                        {
                            foreach (KeyValuePair<int, DataSet> kvp in dsByAddsLineId) { Clean(iItemId, kvp.Key, kvp.Value); }
                        }
                        catch { bIsOk = false; }
                        _Locker[iItemId].Exit_Write();
                    }
                }
            }

            // The final result is rebuilt from the day index; a day still missing from it throws
            // inside the try, and the caller gets null.
            if (bIsOk)
            {
                _Locker[iItemId].Enter_Read("Activities6"); //Read
                try
                {
                    ret = _RetVal(iItemId, dtStart, dtEnd);
                }
                catch { bIsOk = false; }
                _Locker[iItemId].Exit_Read();
            }

            if (!bIsOk) { return null; }
            return ret;
        }

        /// <summary>
        /// Precondition: every day from dtStart to dtEnd exists in the item's day index, otherwise
        /// the lookup throws.
        /// </summary>
        private List<bxActivities> _RetVal(short iItemId, DateTime dtStart, DateTime dtEnd)
        {
            // Key is "iAddsLineId~iIndex", so an entry spanning several days is returned once, the
            // copy from its first day in the range.
            Dictionary<string, bxActivities> ret = new Dictionary<string, bxActivities>(); // we use dict, as items might appear more than once on multiple dates
            DateTime dt = dtStart;
            while (dt <= dtEnd)
            {
                // The date filter is needed because pointers stay on a day after an entry's dates
                // move (only Clear removes them), so a stale pointer is skipped when its entry no
                // longer covers that day.
                foreach (bxActivities L in Copy(_Ix_dtDate[iItemId][dt].LinePoiters.Where(item => CMisc.InRange_RoundDates(dt, item.dtStart, item.dtEnd)).ToList()))
                {
                    string sKey = string.Format("{0}~{1}", L.iAddsLineId, L.iIndex);
                    if (!ret.ContainsKey(sKey)) { ret.Add(sKey, L); }
                }
                dt = dt.AddDays(1);
            }
            return ret.Values.ToList();
        }

        //Mark Dirty

        public override bool MarkDirty(DataTable tbl)
        {
            // Rows need iItemId, iAddsLineId, iIndex, dtStart and dtEnd columns; any conversion
            // failure returns false rather than throwing.
            if (!_bTrustCache) { return true; }

            bool b = true;
            try
            {
                tbl.DefaultView.Sort = "iItemId";
                short iItemId;
                // Groups the rows by item so each item's lock is taken once for all of its rows.
                Dictionary<short, List<Tuple<int, short, DateTime, DateTime>>> dt = new Dictionary<short, List<Tuple<int, short, DateTime, DateTime>>>();
                foreach (DataRow r in tbl.Rows)
                {
                    iItemId = Convert.ToInt16(r["iItemId"]);
                    if (!dt.ContainsKey(iItemId)) { dt.Add(iItemId, new List<Tuple<int, short, DateTime, DateTime>>()); }
                    dt[iItemId].Add(new Tuple<int, short, DateTime, DateTime>(Convert.ToInt32(r["iAddsLineId"]), Convert.ToInt16(r["iIndex"]), Convert.ToDateTime(r["dtStart"]), Convert.ToDateTime(r["dtEnd"])));
                }
                foreach (short s in dt.Keys)
                {
                    // After the first item that returns false, the remaining items are not
                    // processed.
                    if (b) { b = MarkDirty(s, dt[s]); }
                }
            }
            catch (Exception) { b = false; }

            return b;
        }

        /// <summary>
        /// Applies the list only if the item already has data; an unknown item returns true with no
        /// change.
        /// </summary>
        public override bool MarkDirty(short iItemId, List<Tuple<int, short, DateTime, DateTime>> lst)
        {
            if (!_bTrustCache) { return true; }
            bool bIsOk = true;
            bool bItemExists = false;
            Exception eTmp = null;
            LockerAdd(iItemId, ref _Locker);
            // The existence check and the marking use separate read and write sections; errors in
            // either are rethrown after the lock is released.
            _Locker[iItemId].Enter_Read("Activities.MarkDirty1"); // read
            try { if (_Data.ContainsKey(iItemId)) { bItemExists = true; } }
            catch (Exception e) { eTmp = e; }
            _Locker[iItemId].Exit_Read();
            if (eTmp != null) { throw eTmp; }

            if (bItemExists)
            {
                _Locker[iItemId].Enter_Write();
                try
                {
                    foreach (Tuple<int, short, DateTime, DateTime> item in lst)
                    {
                        // Stops marking after the first false result.
                        if (bIsOk) { bIsOk = _MarkDirty(iItemId, item.Item1, item.Item2, item.Item3, item.Item4); }
                    }
                }
                catch (Exception e) { bIsOk = false; eTmp = e; }
                _Locker[iItemId].Exit_Write();
                if (eTmp != null) { throw eTmp; }
            }
            return bIsOk;
        }

        /// <summary>
        /// Marks every cached entry of one add-line dirty, one entry at a time, each through its
        /// own lock cycle.
        /// </summary>
        public override bool MarkDirty(short iItemId, int iAddsLineId)
        {
            bool bRet = true;
            if (!_bTrustCache) { return bRet; }
            // Add-line id 0 is treated as nothing to mark.
            if (iAddsLineId == 0) { return true; }
            Exception eTmp = null;
            List<bxActivities> lst = null;
            LockerAdd(iItemId, ref _Locker);
            _Locker[iItemId].Enter_Read("Activities.MarkDirty3"); // read
            try
            {
                if (_Data.ContainsKey(iItemId) && _Data[iItemId].ContainsKey(iAddsLineId))
                {
                    // The entries are copied under the read lock, so the marking below runs after
                    // that lock is released.
                    lst = Copy(_Data[iItemId][iAddsLineId].lst.Values.ToList());
                }
            }
            catch (Exception e) { eTmp = e; }
            _Locker[iItemId].Exit_Read();
            if (eTmp != null) { throw eTmp; }

            if (lst != null)
            {
                foreach (bxActivities L in lst)
                {
                    // Uses the item id stored on each copied entry, and stops at the first false.
                    if (bRet) { bRet = MarkDirty(L.iItemId, L.iAddsLineId, L.iIndex); }
                }
            }
            return bRet;
        }

        public override bool MarkDirty(short iItemId, int iAddsLineId, short iIndex)
        {
            // 2001-01-01 is the value _MarkDirty checks for to mean no dates were given: the entry
            // keeps its dates and no day pointers are touched.
            DateTime dt = Convert.ToDateTime("2001-01-01");
            return MarkDirty(iItemId, iAddsLineId, iIndex, dt, dt);
        }

        /// <summary>
        /// Wraps one entry as a single-item list so it goes through the same locked path as the
        /// bulk overload.
        /// </summary>
        public override bool MarkDirty(short iItemId, int iAddsLineId, short iIndex, DateTime dtStart, DateTime dtEnd)
        {
            if (!_bTrustCache) { return true; }
            List<Tuple<int, short, DateTime, DateTime>> lst = new List<Tuple<int, short, DateTime, DateTime>>();
            lst.Add(new Tuple<int, short, DateTime, DateTime>(iAddsLineId, iIndex, dtStart, dtEnd));
            return MarkDirty(iItemId, lst);
        }


        /// <summary>
        /// Caller holds the item's write lock and has checked that the item exists in _Data.
        /// </summary>
        private bool _MarkDirty(short iItemId, int iAddsLineId, short iIndex, DateTime dtStart, DateTime dtEnd)
        {
            #region checks
            bool bRet = true;
            dtStart = dtStart.Date;
            dtEnd = dtEnd.Date;
            // Detects the no-dates marker sent by the three-argument overload; only the start date
            // is compared.
            bool bDefaultDates = (dtStart == Convert.ToDateTime("2001-01-01"));
            #endregion

            try
            {
                CCache_xActivities L = null;

                // With the add-line present, an existing entry is flagged dirty and a missing
                // index gets a new dirty entry dated from the arguments.
                if (_Data[iItemId].ContainsKey(iAddsLineId))
                {
                    if (_Data[iItemId][iAddsLineId].lst.ContainsKey(iIndex))
                    {
                        L = (CCache_xActivities)_Data[iItemId][iAddsLineId].lst[iIndex];
                        L.bClean = false;
                        // A start date before 2000-01-01 is taken from the entry's own start, so
                        // callers can change only the end date.
                        if (dtStart < Convert.ToDateTime("2000-01-01")) { dtStart = L.dtStart.Date; }
                        // Explicit dates overwrite the entry's range, which the range Get then
                        // uses to decide which days it covers.
                        if (!bDefaultDates)
                        {
                            L.dtStart = dtStart;
                            L.dtEnd = dtEnd;
                        }
                    }
                    else
                    {
                        L = new CCache_xActivities();
                        L.iAddsLineId = iAddsLineId;
                        L.iIndex = iIndex;
                        L.bClean = false;
                        L.dtStart = dtStart;
                        L.dtEnd = dtEnd;
                        _Data[iItemId][iAddsLineId].lst.Add(iIndex, L);
                    }
                }

                // With the marker dates this loop runs once for 2001-01-01, and the bDefaultDates
                // test keeps it from doing anything.
                for (DateTime dt = dtStart; dt <= dtEnd; dt = dt.AddDays(1))
                {
                    // Only clean days get a dirty pointer; a missing or not-clean day will be
                    // fetched whole by the range Get anyway.
                    if (!bDefaultDates && _Ix_dtDate[iItemId].ContainsKey(dt) && _Ix_dtDate[iItemId][dt].bClean)
                    {
                        // L is null only when the add-line node did not exist, so the node and its
                        // entry are created here; if no clean day is in range, nothing is created.
                        if (L == null)
                        {
                            L = new CCache_xActivities();
                            L.iAddsLineId = iAddsLineId;
                            L.iIndex = iIndex;
                            L.bClean = false;
                            L.dtStart = dtStart;
                            L.dtEnd = dtEnd;
                            _Data[iItemId].Add(iAddsLineId, new CCache_Node<short, bxActivities>());
                            _Data[iItemId][iAddsLineId].lst.Add(iIndex, L);
                        }
                        // Replacing an existing pointer for the same add-line and index keeps a
                        // day from listing one entry twice.
                        int iFindByIndex = _iIndex_On_Date_Index(iItemId, iAddsLineId, iIndex, dt); // Search for existant LinePoiter
                        if (iFindByIndex > -1) { _Ix_dtDate[iItemId][dt].LinePoiters[iFindByIndex] = L; } // Update
                        else { _Ix_dtDate[iItemId][dt].LinePoiters.Add(L); } // Add new
                    }
                }
            }
            catch (Exception e) { throw e; }
            return bRet;
        }

        /// <summary>
        /// Linear search of one day's pointers; returns the first match's position or -1. The day
        /// must exist in the item's index.
        /// </summary>
        private int _iIndex_On_Date_Index(short iItemId, int iAddsLineId, short iIndex, DateTime dtDate)
        {
            int iRet = -1;
            for (int i = 0; iRet == -1 && i < _Ix_dtDate[iItemId][dtDate].LinePoiters.Count; i++)
            {
                bxActivities L = _Ix_dtDate[iItemId][dtDate].LinePoiters[i];
                if (L.iAddsLineId == iAddsLineId && L.iIndex == iIndex) { iRet = i; }
            }
            return iRet;
        }

        /// <summary>
        /// Same search as _iIndex_On_Date_Index but returns only whether a match exists.
        /// </summary>
        private bool _bIsExistsOn_Date_Index(short iItemId, int iAddsLineId, short iIndex, DateTime dtDate)
        {
            bool bRet = false;
            for (int i = 0; !bRet && i < _Ix_dtDate[iItemId][dtDate].LinePoiters.Count; i++)
            {
                bxActivities L = _Ix_dtDate[iItemId][dtDate].LinePoiters[i];
                if (L.iAddsLineId == iAddsLineId && L.iIndex == iIndex) { bRet = true; }
            }
            return bRet;
        }

        #region Clean
        /// <summary>
        /// Loads a single entry from the first row of the result; any further rows are ignored.
        /// </summary>
        private void Clean(short iItemId, int iAddsLineId, short iIndex, DataSet ds)
        {
            try
            {
                if (ds.Tables[0].Rows.Count == 0)
                {
                    _Clean(iItemId, iAddsLineId, iIndex, null);
                }
                else
                {
                    DataRow r = ds.Tables[0].Rows[0];
                    _Clean(iItemId, iAddsLineId, iIndex, r);
                }
            }
            catch (Exception e) { throw e; }
        }

        /// <summary>
        /// Applies every row returned for one day; the day must be marked clean even if it has no
        /// rows.
        /// </summary>
        private void Clean(short iItemId, DateTime dtDate, DataSet ds)
        {
            try
            {
                _AddItem(iItemId);
                // The day's index is created before the rows so that an empty result still leaves
                // a day that can be marked clean.
                if (!_Ix_dtDate[iItemId].ContainsKey(dtDate)) { _Ix_dtDate[iItemId].Add(dtDate, new CCache_Index<bxActivities>()); }
                foreach (DataRow r in ds.Tables[0].Rows)
                {
                    _Clean(iItemId, Convert.ToInt32(r["iAddsLineId"]), Convert.ToInt16(r["iIndex"]), r);
                }
                // Set last, so if a row throws the day stays not clean and is fetched again next
                // time.
                _Ix_dtDate[iItemId][dtDate].bClean = true;
            }
            catch (Exception e) { throw e; }
        }

        /// <summary>
        /// Applies one query result for the whole range and marks each day in it clean.
        /// </summary>
        private void Clean(short iItemId, DateTime dtStart, DateTime dtEnd, DataSet ds)
        {
            try
            {
                _AddItem(iItemId);
                // Every day is created first so days with no rows still exist for _RetVal and can
                // be marked clean.
                for (DateTime dt = dtStart; dt <= dtEnd; dt = dt.AddDays(1))
                {
                    if (!_Ix_dtDate[iItemId].ContainsKey(dt)) { _Ix_dtDate[iItemId].Add(dt, new CCache_Index<bxActivities>()); }
                }
                foreach (DataRow r in ds.Tables[0].Rows)
                {
                    _Clean(iItemId, Convert.ToInt32(r["iAddsLineId"]), Convert.ToInt16(r["iIndex"]), r);
                }
                // The clean flags are set only after all rows are applied without error.
                for (DateTime dt = dtStart; dt <= dtEnd; dt = dt.AddDays(1))
                {
                    _Ix_dtDate[iItemId][dt].bClean = true;
                }
            }
            catch (Exception e) { throw e; }
        }

        /// <summary>
        /// Refreshes all rows of one add-line, then marks its node clean.
        /// </summary>
        private void Clean(short iItemId, int iAddsLineId, DataSet ds)
        {
            try
            {
                // An empty result still creates an index-0 entry through _Clean, so the node
                // exists when it is marked clean below.
                if (ds.Tables[0].Rows.Count == 0) { _Clean(iItemId, iAddsLineId, 0, null); }
                foreach (DataRow r in ds.Tables[0].Rows)
                {
                    _Clean(iItemId, iAddsLineId, Convert.ToInt16(r["iIndex"]), r);
                }
                // Reached only after the node was created by _Clean above, for an empty or
                // non-empty result.
                _Data[iItemId][iAddsLineId].bClean = true;
            }
            catch (Exception e) { throw e; }
        }

        /// <summary>
        /// Creates or reuses the entry for this key, fills it from the row, and links it into every
        /// day its dates cover; the caller holds the write lock.
        /// </summary>
        private void _Clean(short iItemId, int iAddsLineId, short iIndex, DataRow dr)
        {
            try
            {
                CCache_xActivities L = null;
                _AddItem(iItemId);
                if (!_Data[iItemId].ContainsKey(iAddsLineId)) { _Data[iItemId].Add(iAddsLineId, new CCache_Node<short, bxActivities>()); }
                // A new entry starts with status 0 and today's date as both start and end until
                // Fill sets them.
                if (_Data[iItemId][iAddsLineId].lst.ContainsKey(iIndex)) { L = (CCache_xActivities)_Data[iItemId][iAddsLineId].lst[iIndex]; }
                else { L = new CCache_xActivities(); L.iItemId = iItemId; L.iAddsLineId = iAddsLineId; L.iIndex = iIndex; L.iStatus = 0; L.dtStart = L.dtEnd = DateTime.Today; _Data[iItemId][iAddsLineId].lst.Add(iIndex, L); }
                // Marks the entry clean before filling, so the same object seen through the day
                // index is clean too.
                Clean(ref L, dr);

                #region Index
                _AddItem(iItemId);
                // The day range comes from the entry's dates after filling, so a row ending before
                // it starts adds no day pointers.
                DateTime dtStart = L.dtStart.Date;
                DateTime dtEnd = L.dtEnd.Date;
                // Missing days are created here but left not clean, so a range read still fetches
                // them in full later.
                for (DateTime dt = dtStart; dt <= dtEnd; dt = dt.AddDays(1))
                {
                    if (!_Ix_dtDate[iItemId].ContainsKey(dt)) { _Ix_dtDate[iItemId].Add(dt, new CCache_Index<bxActivities>()); }
                    int iFindByIndex = _iIndex_On_Date_Index(iItemId, iAddsLineId, iIndex, dt); // Search for existant LinePoiter
                    if (iFindByIndex > -1) { _Ix_dtDate[iItemId][dt].LinePoiters[iFindByIndex] = L; } // Update
                    else { _Ix_dtDate[iItemId][dt].LinePoiters.Add(L); } // Add new
                }
                #endregion
            }
            catch (Exception e) { throw e; }
        }

        /// <summary>
        /// Adds the item to the top-level dictionaries by publishing new copies, so readers of other items never see a dictionary being modified.
        /// </summary>
        private void _AddItem(short iItemId)
        {
            // The two maps are checked separately, so an item present in only one of them gets the
            // missing one added.
            if (!_Data.ContainsKey(iItemId)) CCache_Locker.AddItemKey(_ItemKeySync, ref _Data, iItemId, new Dictionary<int, CCache_Node<short, bxActivities>>());
            if (!_Ix_dtDate.ContainsKey(iItemId)) CCache_Locker.AddItemKey(_ItemKeySync, ref _Ix_dtDate, iItemId, new Dictionary<DateTime, CCache_Index<bxActivities>>());
        }

        private void Clean(ref CCache_xActivities L, DataRow dr)
        {
            L.bClean = true;
            L.Fill(dr);
        }

        /// <summary>
        /// Returns a new xActivities built from the cached entry instead of the cached instance
        /// itself.
        /// </summary>
        private bxActivities Copy(bxActivities ToCopy)
        {
            try
            {
                return new xActivities(ToCopy);
            }
            catch (Exception e) { throw e; }
        }

        /// <summary>
        /// Builds a new list of new xActivities objects, one per input, in the same order.
        /// </summary>
        private List<bxActivities> Copy(List<bxActivities> lstToCopy)
        {
            try
            {
                List<bxActivities> ret = new List<bxActivities>();
                foreach (bxActivities L in lstToCopy) { ret.Add(new xActivities(L)); }
                return ret;
            }
            catch (Exception e) { throw e; }
        }
        #endregion

        /// <summary>
        /// Builds a text listing of the item's data tree and then its day index, showing the clean
        /// flags at each level.
        /// </summary>
        public override string Dump(short iItemId)
        {
            string ret = "";
            ret += "\nData:\n";
            if (_Data.ContainsKey(iItemId))
            {
                foreach (KeyValuePair<int, CCache_Node<short, bxActivities>> kvpL in _Data[iItemId])
                {
                    int iAddsLineId = kvpL.Key;
                    bool bClean = kvpL.Value.bClean;
                    ret += string.Format("\n-iAddsLineId: {0}, bClean: {1}", iAddsLineId, bClean);
                    foreach (KeyValuePair<short, bxActivities> kvpD in kvpL.Value.lst)
                    {
                        short iIndex = kvpD.Key;
                        bxActivities L = kvpD.Value;
                        ret += string.Format("\n---- {0},{1}, bClean: {2}", iIndex, L.Dump(), ((CCache_xActivities)kvpD.Value).bClean);
                    }
                }
            }
            ret += "\nDate Index:\n";
            if (_Ix_dtDate.ContainsKey(iItemId))
            {
                // Each day is printed as yyyy-MM-dd HH:mm with its clean flag, followed by one
                // line per pointer.
                foreach (KeyValuePair<DateTime, CCache_Index<bxActivities>> kvp in _Ix_dtDate[iItemId])
                {
                    ret += string.Format("\n- Date: {0}, bClean: {1}", kvp.Key.ToString("yyyy-MM-dd HH:mm"), kvp.Value.bClean);
                    foreach (bxActivities v in kvp.Value.LinePoiters)
                    {
                        ret += string.Format("\n---- {0}", v.Dump());
                    }
                }
            }
            return ret;
        }

    }
}
