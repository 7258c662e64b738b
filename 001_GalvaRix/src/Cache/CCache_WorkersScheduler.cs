/*
 * Caches worker-schedule lines per item id, keeping each line by line id in _Data and a pointer to
 * the same object in the bucket for its start date in _Ix_dtDate, with one reader-writer locker
 * per item. Get returns new objects built from a date's bucket when the bucket and all its lines
 * are clean; otherwise it reads the database outside the lock and stores the rows through Clean
 * under the write lock. MarkDirty flags a line so that the next Get for its date reloads it.
 * Locked sections hold any exception aside until the lock is released.
 */
using EldeTro.Cache;
using System;
using System.Collections.Generic;
using System.Data;
namespace GalvaRix.Cache
{
    public class CCache_WorkersScheduler : BCCache_WorkersScheduler
    {
        protected EldeTro.BCDBInterface _DBInterface;
        private Dictionary<short, Dictionary<int, bxWorkersScheduler>> _Data = new Dictionary<short, Dictionary<int, bxWorkersScheduler>>();
        /// <summary>
        /// Per item, maps a date at midnight to a bucket that points at the same objects stored in
        /// _Data, so a change to a line shows through both.
        /// </summary>
        private Dictionary<short, Dictionary<DateTime, CCache_Index<bxWorkersScheduler>>> _Ix_dtDate = new Dictionary<short, Dictionary<DateTime, CCache_Index<bxWorkersScheduler>>>();
        private Dictionary<short, CCache_Locker> _Locker = new Dictionary<short, CCache_Locker>();

        /// <summary>
        /// Adds the item's entries to the outer dictionaries by publishing new copies, so readers
        /// holding only their own item's lock never see a dictionary being changed.
        /// </summary>
        private void EnsureItem(short iItemId)
        {
            if (!_Data.ContainsKey(iItemId)) CCache_Locker.AddItemKey(_ItemKeySync, ref _Data, iItemId, new Dictionary<int, bxWorkersScheduler>());
            if (!_Ix_dtDate.ContainsKey(iItemId)) CCache_Locker.AddItemKey(_ItemKeySync, ref _Ix_dtDate, iItemId, new Dictionary<DateTime, CCache_Index<bxWorkersScheduler>>());
        }

        public CCache_WorkersScheduler(EldeTro.BCDBInterface a_DBInterface) { _DBInterface = a_DBInterface; }

        /// <summary>
        /// Empties the item's lines and date buckets but keeps the item's keys in the outer
        /// dictionaries. Any exception is held until the write lock is released, then rethrown.
        /// </summary>
        public override void Clear(short iItemId)
        {
            Exception exp = null;
            LockerAdd(iItemId, ref _Locker);
            _Locker[iItemId].Enter_Write();
            try
            {
                if (_Data.ContainsKey(iItemId)) { _Data[iItemId].Clear(); }
                if (_Ix_dtDate.ContainsKey(iItemId)) { _Ix_dtDate[iItemId].Clear(); }
            }
            catch (Exception ex) { exp = ex; }
            _Locker[iItemId].Exit_Write();
            if (exp != null) { throw exp; }
        }

        public override List<bxWorkersScheduler> Get(short iItemId, DateTime dtDate)
        {
            bool bSuccess = true;
            bool bIsComplited = false;
            List<bxWorkersScheduler> lstReturns = null;
            // Buckets are keyed by date at midnight, so the time of day is dropped before any
            // lookup.
            dtDate = Convert.ToDateTime(dtDate.Date);
            Dictionary<int, DataSet> dircompletWorkersScheduler = null;
            // Without _bTrustCache the cache check is skipped, so every call reloads the whole
            // date from the database.
            LockerAdd(iItemId, ref _Locker);
            //Check if is comlited, i.a. is in the cache
            if (_bTrustCache)
                {
                _Locker[iItemId].Enter_Read("WorkersScheduler.1");
                try
                {
                    if (_Ix_dtDate.ContainsKey(iItemId) && _Ix_dtDate[iItemId].ContainsKey(dtDate))
                    {
                        // A bucket counts only after a full-date load has marked it clean; a
                        // missing or unclean bucket leaves dircompletWorkersScheduler null, which
                        // forces a full-date reload below.
                        if (_Ix_dtDate[iItemId][dtDate].bClean)
                        {
                            bIsComplited = true;
                            foreach (bxWorkersScheduler xWorkersScheduler in _Ix_dtDate[iItemId][dtDate].LinePoiters)
                            {
                                // Each dirty line's id is collected, so that only those lines need
                                // reloading.
                                if (!((CCache_xWorkersScheduler)xWorkersScheduler).bClean)
                                {
                                    bIsComplited = false;

                                    if (dircompletWorkersScheduler == null)
                                        dircompletWorkersScheduler = new Dictionary<int, DataSet>();

                                    dircompletWorkersScheduler.Add(xWorkersScheduler.iLineId, null);
                                }
                            }
                        }

                        if (bIsComplited)
                        {
                            lstReturns = Copy(_Ix_dtDate[iItemId][dtDate].LinePoiters);
                        }
                    }
                }
                catch { bSuccess = false; }
                _Locker[iItemId].Exit_Read();
                // Returning here skips the database; an exception in the read section sets
                // bSuccess false, so Get returns null.
                if (lstReturns != null) { return lstReturns; }
            }

            //if is not complited in the cache, read all the entities from the DB ito the cache
            if (bSuccess && !bIsComplited)
            {
                // Fewer than 10 dirty lines are reloaded one by one by line id, while 10 or more,
                // or an unclean bucket, reload every row of the date. The database reads run
                // before the write lock is taken, so readers are not blocked during them.
                if (dircompletWorkersScheduler != null && dircompletWorkersScheduler.Count < 10)
                {
                    // Iterates over a copy, so the loop never enumerates the dictionary whose
                    // values it assigns.
                    foreach (KeyValuePair<int, DataSet> de in new Dictionary<int, DataSet>(dircompletWorkersScheduler))
                    {
                        dircompletWorkersScheduler[de.Key] = _DBInterface.dsWorkersScheduler(iItemId, de.Key);
                    }

                    _Locker[iItemId].Enter_Write();
                    try
                    {
                        foreach (KeyValuePair<int, DataSet> de in dircompletWorkersScheduler)
                        {
                            // Each line is refreshed from its first row; a line whose start date
                            // changed moves to its new bucket and drops out of this date's result.
                            Clean(iItemId, de.Key, de.Value);
                        }
                    }
                    catch { bSuccess = false; }
                    _Locker[iItemId].Exit_Write();
                }
                else
                {
                    DataSet ds = _DBInterface.dsWorkersScheduler(iItemId, dtDate);

                    //pass the input DataSet to the caching
                    _Locker[iItemId].Enter_Write();
                    try
                    {
                        Clean(iItemId, dtDate, ds);
                    }
                    catch { bSuccess = false; }
                    _Locker[iItemId].Exit_Write();
                }
            }

            if (bSuccess)
            {
                //get the desired data from the cache
                _Locker[iItemId].Enter_Read("WorkersScheduler.2");
                try
                {
                    // Any exception here, such as a missing bucket, makes Get return null.
                    lstReturns = Copy(_Ix_dtDate[iItemId][dtDate].LinePoiters);
                }
                catch { bSuccess = false; }
                _Locker[iItemId].Exit_Read();
            }

            if (!bSuccess) { return null; }

            return lstReturns;
        }

        /// <summary>
        /// Does nothing unless _bTrustCache is set, and nothing when the item was never loaded. The
        /// read section only gathers facts: whether the line is cached, the date of its cached
        /// start and, for an uncached line, whether that date's bucket is clean.
        /// </summary>
        public override void MarkDirty(short iItemId, int iLineId, DateTime dtDate)
        {
            if (!_bTrustCache) { return; }
            bool bExists = false;
            DateTime dtPrevStart = dtDate = Convert.ToDateTime(dtDate.Date);
            bool bDateIsCleaned = false;
            bool bNoData = false;
            Exception exp = null;
            LockerAdd(iItemId, ref _Locker);
            _Locker[iItemId].Enter_Read("WorkersScheduler.MarkDirty.1");
            try
            {
                if (!_Data.ContainsKey(iItemId)) { bNoData = true; }
                else
                {
                    if (_Data[iItemId].ContainsKey(iLineId))
                    {
                        CCache_xWorkersScheduler L = (CCache_xWorkersScheduler)_Data[iItemId][iLineId];
                        bExists = true;
                        dtPrevStart = Convert.ToDateTime(L.dtStart.Date);
                    }

                    if (!bExists && _Ix_dtDate[iItemId].ContainsKey(dtDate))
                    {
                        bDateIsCleaned = _Ix_dtDate[iItemId][dtDate].bClean;
                    }
                }
            }
            catch (Exception ex) { exp = ex; }
            _Locker[iItemId].Exit_Read();
            if (exp != null) { throw exp; }
            if (bNoData) { return; }

            //If the line exists
            if (bExists)
            {
                // A dirty cached line makes the next Get for its bucket's date reload it by line
                // id.
                _Locker[iItemId].Enter_Write();

                try { ((CCache_xWorkersScheduler)_Data[iItemId][iLineId]).bClean = false; }
                catch (Exception ex) { exp = ex; }
                _Locker[iItemId].Exit_Write();
                if (exp != null) { throw exp; }
            }

            //if the line had changed its dtDate value
            if (bExists && dtPrevStart.Date != dtDate.Date)
            {
                // When the line is marked for another date than its cached start, its pointer
                // moves to that date's bucket, so a Get for that date sees the dirty line and
                // reloads it.
                _Locker[iItemId].Enter_Write();
                try
                {
                    CCache_xWorkersScheduler L = (CCache_xWorkersScheduler)_Data[iItemId][iLineId];
                    Upd_Ix_dtDate(L, dtPrevStart, dtDate);
                }
                catch (Exception ex) { exp = ex; }
                _Locker[iItemId].Exit_Write();
                if (exp != null) { throw exp; }
            }

            // A line unknown to the cache but dated into a clean bucket gets a dirty placeholder
            // there, so the next Get for that date reloads it instead of returning the bucket as
            // complete. An unclean or missing bucket needs nothing, since Get reloads the whole
            // date anyway.
            if (!bExists & bDateIsCleaned)
            {
                _Locker[iItemId].Enter_Write();
                try
                {
                    CCache_xWorkersScheduler L = new CCache_xWorkersScheduler();
                    L.iLineId = iLineId;
                    //mark the line as dirty
                    L.bClean = false;
                    //fill the line default values
                    L.dtStart = L.dtEnd = dtDate;
                    _Data[iItemId].Add(iLineId, L);
                    _Ix_dtDate[iItemId][dtDate].LinePoiters.Add(L);
                }
                catch (Exception ex) { exp = ex; }
                _Locker[iItemId].Exit_Write();
                if (exp != null) { throw exp; }
            }
        }

        /// <summary>
        /// Uses only the table's first row; an empty table passes a null row on to _Clean, which
        /// hands it to Fill.
        /// </summary>
        private void Clean(short iItemId, int iLineId, DataSet ds)
        {
            try
            {
                if (ds.Tables[0].Rows.Count == 0) { _Clean(iItemId, iLineId, null); }
                else
                {
                    DataRow dr = ds.Tables[0].Rows[0];
                    _Clean(iItemId, iLineId, dr);
                }
            }
            catch (Exception ex) { throw ex; }
        }

        /// <summary>
        /// Get calls this under the item's write lock. The date's bucket is created before the rows
        /// are read, so a date with no rows still ends up as a clean, empty bucket that later Gets
        /// return without the database. A row whose start falls on another date goes to that date's
        /// bucket, not this one.
        /// </summary>
        public void Clean(short iItemId, DateTime dtDate, DataSet ds)
        {
            try
            {
                //Ensure that necessary structures are exists
                EnsureItem(iItemId);
                if (!_Ix_dtDate[iItemId].ContainsKey(dtDate)) { _Ix_dtDate[iItemId].Add(dtDate, new CCache_Index<bxWorkersScheduler>()); }

                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    int iLineId = Convert.ToInt32(dr["iLineId"]);
                    _Clean(iItemId, iLineId, dr);
                }

                //mark the dtDate index as clean
                if (_Ix_dtDate.ContainsKey(iItemId) && _Ix_dtDate[iItemId].ContainsKey(dtDate)) { _Ix_dtDate[iItemId][dtDate].bClean = true; }
            }
            catch (Exception ex) { throw ex; }
        }

        /// <summary>
        /// Clean or Insert a specific line from a given dataset
        /// </summary>
        /// <param name="iItemId">The Item Id</param>
        /// <param name="iLineId">The Line Id</param>
        /// <param name="dr">The specific line DataRow of the DataTable for the cleaning</param>
        private void _Clean(short iItemId, int iLineId, DataRow dr)
        {
            try
            {
                CCache_xWorkersScheduler L = null;
                DateTime dtDate;
                DateTime dtPrevStart = Convert.ToDateTime("2001-01-01");
                bool bExists = false;

                //Ensure that necessary structures are exists
                EnsureItem(iItemId);

                //Check if the line already exists
                if (_Data[iItemId].ContainsKey(iLineId))
                {
                    // An existing entry keeps its identity, so the pointer already in its bucket
                    // stays valid; its old start date is kept to detect a move.
                    L = (CCache_xWorkersScheduler)_Data[iItemId][iLineId];
                    dtPrevStart = Convert.ToDateTime(L.dtStart.Date);
                    bExists = true;
                }
                else
                {
                    // A new entry starts inactive and dated today until Fill applies the row.
                    L = new CCache_xWorkersScheduler();
                    L.iItemId = iItemId;
                    L.iLineId = iLineId;
                    L.bActive = false;
                    L.dtStart = L.dtEnd = DateTime.Today;
                    _Data[iItemId].Add(iLineId, L);
                }

                Clean(ref L, dr);
                dtDate = Convert.ToDateTime(L.dtStart.Date);

                //do it here because the previos IF
                EnsureItem(iItemId);
                if (!_Ix_dtDate[iItemId].ContainsKey(dtDate)) { _Ix_dtDate[iItemId].Add(dtDate, new CCache_Index<bxWorkersScheduler>()); }

                //if the line is reloaded, and the dtDate is changed, remove the line pointer from the old ix_dtDate bucket, and add it to the new one
                if (bExists && dtPrevStart != dtDate)
                {
                    Upd_Ix_dtDate(L, dtPrevStart, dtDate);
                }
                else if(!bExists)
                {
                    // A new entry is appended to its bucket; an existing one whose date did not
                    // change is already there.
                    _Ix_dtDate[iItemId][dtDate].LinePoiters.Add(L);
                }
            }
            catch (Exception ex) { throw ex; }
        }

        /// <summary>
        /// After Fill applies the row, the entry is marked clean, so Get no longer counts it as
        /// needing a reload.
        /// </summary>
        private void Clean(ref CCache_xWorkersScheduler L, DataRow dr)
        {
            L.Fill(dr);
            //mark the line as not dirty
            L.bClean = true;
        }

        private bxWorkersScheduler Copy(bxWorkersScheduler ToCopy)
        {
            return new xWorkersScheduler(ToCopy);
        }

        /// <summary>
        /// Builds a new list of new xWorkersScheduler objects from the cached ones, so changes to
        /// the returned list do not alter the bucket.
        /// </summary>
        private List<bxWorkersScheduler> Copy(List<bxWorkersScheduler> lstToCopy)
        {
            List<bxWorkersScheduler> lstReturns = new List<bxWorkersScheduler>();
            foreach (bxWorkersScheduler L in lstToCopy)
            {
                lstReturns.Add(new xWorkersScheduler(L));
            }
            return lstReturns;
        }

        /// <summary>
        /// Removes the first pointer with the same line id from the old date's bucket, if that
        /// bucket exists. It then adds the line to the new date's bucket, creating the bucket when
        /// missing and skipping the add when the line is already there.
        /// </summary>
        private void Upd_Ix_dtDate(CCache_xWorkersScheduler L, DateTime dtPrev, DateTime dtDate)
        {
            try
            {
                int ixTemp = -1;
                //if the prev date had the line index
                if (_Ix_dtDate[L.iItemId].ContainsKey(dtPrev))
                {
                    //remove the line pointer from the old ix_dtDate bucket
                    for (int ix = 0; ix < _Ix_dtDate[L.iItemId][dtPrev].LinePoiters.Count && ixTemp == -1; ix++)
                    {
                        if (((CCache_xWorkersScheduler)_Ix_dtDate[L.iItemId][dtPrev].LinePoiters[ix]).iLineId == L.iLineId) { ixTemp = ix; }
                    }
                    if (ixTemp > -1) { _Ix_dtDate[L.iItemId][dtPrev].LinePoiters.RemoveAt(ixTemp); }
                }

                //Ensure that necessary structures are exists
                if (!_Ix_dtDate[L.iItemId].ContainsKey(dtDate)) { _Ix_dtDate[L.iItemId].Add(dtDate, new CCache_Index<bxWorkersScheduler>()); }

                //add it to the new one
                if (!_Ix_dtDate[L.iItemId][dtDate].LinePoiters.Contains(L)) { _Ix_dtDate[L.iItemId][dtDate].LinePoiters.Add(L); }
            }
            catch (Exception ex) { throw ex; }
        }
    }
}
