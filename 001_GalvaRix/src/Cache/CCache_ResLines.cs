/*
 * Caches reservation lines per item in three structures held by the base class: records by line id
 * in _Data, a day index in _Ix_dtDate and a (line type, order id) index in _Ix_OrderId, each
 * carrying bClean flags. The three Get overloads first try the cache under the item's read lock.
 * They then fetch missing or dirty data through _DBInterface with no lock held, apply it through
 * the Clean family under the write lock, and return copies under a read lock, or null if any step
 * throws. When a trusted cache has no day indexed for the item, a default window is loaded first.
 * The MarkDirty overloads only change flags or day membership, so the next Get refetches.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EldeTro;
using EldeTro.Cache;
using Newtonsoft.Json.Linq;

namespace GalvaRix.Cache
{

    /// <summary>
    /// Each Get, Clear and MarkDirty path calls LockerAdd before touching _Locker[iItemId]. Lock
    /// pairs are written without finally blocks, so every guarded try either swallows its error
    /// into a flag or stores it and rethrows once the lock is released.
    /// </summary>
    public class CCache_ResLines : BCCache_ResLines
    {
        /// <summary>
        /// Source of the DataSets that the Clean methods apply; its queries are issued while no
        /// item lock is held.
        /// </summary>
        private BCDBInterface _DBInterface;

        public CCache_ResLines(BCDBInterface a_DBInterface) { this._DBInterface = a_DBInterface; }

        /// <summary>
        /// Empties the item's records and both indexes but keeps the per-item dictionaries, so the
        /// next trusted Get sees an empty day index and reloads the default window.
        /// </summary>
        public override void Clear(short iItemId)
        {
            Exception T_Err = null;
            base.LockerAdd(iItemId, ref this._Locker);
            _Locker[iItemId].Enter_Write();
            try
            {
                if (_Data.ContainsKey(iItemId)) _Data[iItemId].Clear();
                if (_Ix_dtDate.ContainsKey(iItemId)) _Ix_dtDate[iItemId].Clear();
                if (_Ix_OrderId.ContainsKey(iItemId)) _Ix_OrderId[iItemId].Clear();
            
            }
            catch (Exception ex) { T_Err = ex; } _Locker[iItemId].Exit_Write();
            // The exception was held in T_Err so that Exit_Write runs before it is rethrown.
            if (T_Err != null) throw T_Err;
        }
        
        /// <summary>
        /// Returns a copy of one line. A cached record is used only when the cache is trusted and
        /// the record is flagged clean; otherwise the line is refetched with dsResLine, applied,
        /// and read back from _Data. Any caught error gives null.
        /// </summary>
        public override bxReservations Get(short iItemId, int iLineId)
        {
            // DefaultLogic turns false on any caught error and forces the null result;
            // doAllDBLogic becomes true only on a clean cache hit, which skips the database step.
            bool DefaultLogic = true, doAllDBLogic = false;
            bxReservations RetVal = null;
            bool _bEmpty = false;
            base.LockerAdd(iItemId, ref this._Locker);
            if (this._bTrustCache)
            {
                _Locker[iItemId].Enter_Read("Reservations.1");
                try
                {
                    // True when no day is indexed for the item. It stays false when the cache is
                    // not trusted, so the default window is only loaded for a trusted cache.
                    _bEmpty = (!_Ix_dtDate.ContainsKey(iItemId) || _Ix_dtDate[iItemId].Keys.Count == 0);
                    if (_Data.ContainsKey(iItemId) && _Data[iItemId].ContainsKey(iLineId) && ((CCache_xReservations)_Data[iItemId][iLineId]).bClean)
                    {
                        doAllDBLogic = true;
                        RetVal = Copy(_Data[iItemId][iLineId]);
                    }
                }
                catch { DefaultLogic = false; }
                _Locker[iItemId].Exit_Read();
                if (RetVal != null) return RetVal;
            }
            // Reached on a cache miss, or whenever the cache is not trusted.
            if (DefaultLogic && !doAllDBLogic)
            {
                DataSet ds;
                // Default window: from the first day of the current month up to the end date from
                // CMisc.dtEnd_Cache_FirstTime.
                DateTime dtStart = CMisc.StartOfMonth(DateTime.Today), dtEnd = CMisc.dtEnd_Cache_FirstTime();
                if (_bEmpty)
                {
                    // The query runs before the write lock is taken, so emptiness is checked again
                    // under the lock and the rows are applied only if no other caller filled the
                    // index in between.
                    ds = _DBInterface.dsResLines(iItemId, dtStart, dtEnd);
                    _Locker[iItemId].Enter_Write();
                    try
                    {
                        _bEmpty = (!_Ix_dtDate.ContainsKey(iItemId) || _Ix_dtDate[iItemId].Keys.Count == 0);
                        if (_bEmpty) Clean(iItemId, dtStart, dtEnd, ds);
                    }
                    catch { DefaultLogic = false; }
                    _Locker[iItemId].Exit_Write();
                }
                // The single line is refetched and applied even right after the window load, which
                // leaves its record refreshed and flagged clean.
                ds = _DBInterface.dsResLine(iItemId, iLineId);
                _Locker[iItemId].Enter_Write();
                try { Clean(iItemId, iLineId, ds); }
                catch { DefaultLogic = false; }
                _Locker[iItemId].Exit_Write();
            }
            if (DefaultLogic)
            {
                _Locker[iItemId].Enter_Read("Reservations.2");
                // Indexing _Data directly means a line that was not stored throws here and becomes
                // a null result.
                try { RetVal = Copy(_Data[iItemId][iLineId]); }
                catch { DefaultLogic = false; }
                _Locker[iItemId].Exit_Read();
            }
            if (!DefaultLogic) return null;
            return RetVal;
        }
        
        /// <summary>
        /// Returns copies of the lines filed under the (line type, order id) key. The cache answers
        /// only when the order entry is clean and every line in it is clean; otherwise the order's
        /// rows are refetched and the key's list is rebuilt by Clean.
        /// </summary>
        public override List<bxReservations> Get(short iItemId, int iOrderId, short iLineType)
        {
            bool DefaultLogic = true, doAllDBLogic = false;
            List<bxReservations> RetVal = null;
            bool _bEmpty = false;
            base.LockerAdd(iItemId, ref this._Locker);
            if (this._bTrustCache)
            {
                _Locker[iItemId].Enter_Read("Reservations.3");
                try
                {
                    _bEmpty = (!_Ix_dtDate.ContainsKey(iItemId) || _Ix_dtDate[iItemId].Keys.Count == 0);
                    if ((_Ix_OrderId.ContainsKey(iItemId)) && 
                        (_Ix_OrderId[iItemId].ContainsKey(OrderKey(iLineType, iOrderId))) && 
                        (_Ix_OrderId[iItemId][OrderKey(iLineType, iOrderId)].bClean))
                    {
                        doAllDBLogic = true;
                        // A single dirty line is enough to refetch the whole order.
                        foreach (bxReservations L in _Ix_OrderId[iItemId][OrderKey(iLineType, iOrderId)].LinePoiters)
                        { 
                            if (!((CCache_xReservations) L).bClean) doAllDBLogic = false;
                        }
                        if (doAllDBLogic)
                        {
                            RetVal = Copy(_Ix_OrderId[iItemId][OrderKey(iLineType, iOrderId)].LinePoiters);
                        }
                    }
                }
                catch { DefaultLogic = false; }
                _Locker[iItemId].Exit_Read();
                // A clean hit returns here; a failed read falls through to the null result because
                // DefaultLogic is false.
                if (DefaultLogic && RetVal != null) return RetVal;
            }
            if (DefaultLogic && !doAllDBLogic)
            {
                DataSet ds;
                DateTime dtStart = CMisc.StartOfMonth(DateTime.Today), dtEnd = CMisc.dtEnd_Cache_FirstTime();
                if (_bEmpty)
                {
                    ds = _DBInterface.dsResLines(iItemId, dtStart, dtEnd);
                    _Locker[iItemId].Enter_Write();
                    try
                    {
                        _bEmpty = (!_Ix_dtDate.ContainsKey(iItemId) || _Ix_dtDate[iItemId].Keys.Count == 0);
                        if (_bEmpty) Clean(iItemId, dtStart, dtEnd, ds);
                    }
                    catch { DefaultLogic = false; }
                    _Locker[iItemId].Exit_Write();
                }
                ds = _DBInterface.dsResLines(iItemId, iOrderId, iLineType);
                _Locker[iItemId].Enter_Write();
                try { Clean(iItemId, iOrderId, iLineType, ds); }
                catch { DefaultLogic = false; }
                _Locker[iItemId].Exit_Write();
            }
            if (DefaultLogic)
            {
                _Locker[iItemId].Enter_Read("Reservations.4");
                // After Clean the key always exists, so an order with no active rows yields an
                // empty list rather than null.
                try { RetVal = Copy(_Ix_OrderId[iItemId][OrderKey(iLineType, iOrderId)].LinePoiters); }
                catch { DefaultLogic = false; }
                _Locker[iItemId].Exit_Read();
            }
            if (!DefaultLogic) return null;
            return RetVal;
        }
        
        /// <summary>
        /// Returns copies of the lines with iStatus and iLineStatus both 1 that sit on any day from
        /// dtStart to dtEnd, each line once. While reading under the lock it picks how much to
        /// refresh: a few dirty lines one by one, a trimmed block of days, or nothing when all days
        /// and lines are clean.
        /// </summary>
        public override List<bxReservations> Get(short iItemId, DateTime dtStart, DateTime dtEnd)
        {
            bool DefaultLogic = true, bGoDB = true;
            // Times are dropped so the dates match the day index keys; a reversed range collapses
            // to the start day alone.
            dtStart = dtStart.Date; dtEnd = dtEnd.Date;

            if (dtStart > dtEnd) dtEnd = dtStart;
            DateTime dtCacheClean_Start = dtStart;
            DateTime dtCacheClean_End = dtEnd;
            List<bxReservations> RetVal = null, LL = null;
            bool _CacheChunk_Partially = false, _bEmpty = false;
            base.LockerAdd(iItemId, ref this._Locker);
            if (this._bTrustCache)
            {
                _Locker[iItemId].Enter_Read("Reservations.5");
                try
                {
                    _bEmpty = (!_Ix_dtDate.ContainsKey(iItemId) || _Ix_dtDate[iItemId].Keys.Count == 0);
                    /*** This while searches for which days are not set  in the cache ***/
                    if (_Ix_dtDate.ContainsKey(iItemId))
                    {
                        // First pass: while every day in the range is indexed and clean, LL
                        // gathers the dirty lines found on them; a missing or unflagged day ends
                        // the scan and discards LL.
                        bool bLoopDefaultLogic = true;
                        for (DateTime dt = dtStart; bLoopDefaultLogic && dt <= dtEnd; dt = dt.AddDays(+1))
                        {
                            if (_Ix_dtDate[iItemId].ContainsKey(dt) && _Ix_dtDate[iItemId][dt].bClean)
                            {
                                foreach (bxReservations L in _Ix_dtDate[iItemId][dt].LinePoiters.Values)
                                {
                                    if (!((CCache_xReservations)L).bClean)
                                    {
                                        if (LL == null) LL = new List<bxReservations>();
                                        if (!LL.Contains(L)) LL.Add(L);
                                    }
                                }
                                // Stops early once eleven dirty lines are gathered, which rules
                                // out the partial refresh.
                                if (LL != null && LL.Count > 10) break;
                            }
                            else
                            {
                                bLoopDefaultLogic = false;
                                LL = null;
                            }
                        }
                        // Partial refresh is chosen only for one to nine dirty lines on fully
                        // clean days. Example: days 1 to 3 clean with two dirty lines on day 2
                        // gives two single-line queries; ten dirty lines, or an unclean day, falls
                        // through to day trimming.
                        _CacheChunk_Partially = (LL != null && LL.Count < 10);
                        /*** CacheChunk_Partially will monitor the maximum of cache chunks to be refreshed ***/
                        if (!_CacheChunk_Partially)
                        {
                            // Front trim: dtCacheClean_Start moves past each leading day that is
                            // clean and holds only clean lines, stopping at the first day that is
                            // not.
                            for (DateTime dt = dtStart; bGoDB && dt <= dtEnd; dt = dt.AddDays(+1))
                            {
                                bGoDB = true;
                                if (_Ix_dtDate[iItemId].ContainsKey(dt) && _Ix_dtDate[iItemId][dt].bClean)
                                {
                                    foreach (bxReservations L in _Ix_dtDate[iItemId][dt].LinePoiters.Values)
                                    {
                                        if (!((CCache_xReservations)L).bClean)
                                        {
                                            bGoDB = false;
                                            break;
                                        }
                                    }
                                    if (bGoDB) dtCacheClean_Start = dtCacheClean_Start.AddDays(+1);
                                }
                                else bGoDB = false;
                            }
                            bGoDB = true;
                            // Back trim in the same way, never crossing the new start. Example for
                            // days 1 to 5 with only day 3 missing: the front pass stops at 3, the
                            // back pass lowers the end from 5 to 3, so only day 3 is refreshed.
                            // With every day clean the start ends one past dtEnd and no query is
                            // made.
                            for (DateTime dt = dtEnd; bGoDB && (dt >= dtStart && dt > dtCacheClean_Start); dt = dt.AddDays(-1))
                            {
                                if (_Ix_dtDate[iItemId].ContainsKey(dt) && _Ix_dtDate[iItemId][dt].bClean)
                                {
                                    foreach (bxReservations L in _Ix_dtDate[iItemId][dt].LinePoiters.Values)
                                    {
                                        if (!((CCache_xReservations)L).bClean)
                                        {
                                            bGoDB = false;
                                            break;
                                        }
                                    }
                                    if (bGoDB) dtCacheClean_End = dtCacheClean_End.AddDays(-1);
                                }
                                else bGoDB = false;
                            }
                        }
                    }
                }
                catch { DefaultLogic = false; }
                _Locker[iItemId].Exit_Read();
            }
            // Without a trusted cache no trimming ran, so the whole requested range is refreshed
            // below.
            if (DefaultLogic)
            {
                DataSet ds;
                DateTime dtStart_DBDelivery = CMisc.StartOfMonth(DateTime.Today), dtEnd_DBDelivery = CMisc.dtEnd_Cache_FirstTime();
                if (_bEmpty)
                {
                    ds = _DBInterface.dsResLines(iItemId, dtStart_DBDelivery, dtEnd_DBDelivery);
                    _Locker[iItemId].Enter_Write();
                    try
                    {
                        _bEmpty = (!_Ix_dtDate.ContainsKey(iItemId) || _Ix_dtDate[iItemId].Keys.Count == 0);
                        if (_bEmpty) Clean(iItemId, dtStart_DBDelivery, dtEnd_DBDelivery, ds);
                    }
                    catch { DefaultLogic = false; }
                    _Locker[iItemId].Exit_Write();
                }
                if (_CacheChunk_Partially)
                {
                    List<DataSet> LdsL = new List<DataSet>();
                    // The per-line queries run before the write lock; LdsL keeps results in the
                    // same order as LL so the loop below pairs them by index.
                    foreach (bxReservations L in LL)
                    {
                        ds = _DBInterface.dsResLine(iItemId, L.iLineId);
                        LdsL.Add(ds);
                    }
                    _Locker[iItemId].Enter_Write();
                    try { for (int x = 0; x < LL.Count; x++) Clean(iItemId, LL[x].iLineId, LdsL[x]); }
                    catch { DefaultLogic = false; }
                    _Locker[iItemId].Exit_Write();
                }
                else if (dtCacheClean_Start <= dtCacheClean_End)
                {
                    // The query covers the whole requested range; every returned record is
                    // refreshed, but day entries are added and flagged clean only inside the
                    // trimmed range.
                    ds = _DBInterface.dsResLines(iItemId, dtStart, dtEnd);
                    _Locker[iItemId].Enter_Write();
                    try { Clean(iItemId, dtCacheClean_Start, dtCacheClean_End, ds); }
                    catch { DefaultLogic = false; }
                    _Locker[iItemId].Exit_Write();
                }
            }
            if (DefaultLogic)
            {
                _Locker[iItemId].Enter_Read("Reservations.6");
                try
                {
                    Dictionary<int, bxReservations> LtoRet = new Dictionary<int, bxReservations>();
                    // Every day in the range must have an index entry here; a missing one throws
                    // and the method returns null.
                    for (DateTime dt = dtStart; dt <= dtEnd; dt = dt.AddDays(+1))
                    {
                        foreach (bxReservations L in _Ix_dtDate[iItemId][dt].LinePoiters.Values)
                        {
                            if (!LtoRet.ContainsKey(L.iLineId)) LtoRet.Add(L.iLineId, L);
                        }
                    }
                    // Lines are kept once by line id across days, then filtered to status 1 and
                    // copied.
                    RetVal = LtoRet.Values.Where(V => V.iStatus == 1 && V.iLineStatus == 1).Select(V => Copy(V)).ToList<bxReservations>();
                }
                catch { DefaultLogic = false; }
                _Locker[iItemId].Exit_Read();
            }
            if (!DefaultLogic) return null;
            return RetVal;
        }
        
        /// <summary>
        /// Flags the order entry and every line filed under it dirty, so the next order Get
        /// refetches them. Does nothing when the cache is not trusted or the key is unknown.
        /// </summary>
        public override void MarkDirty(short iItemId, int iOrderId, short iLineType)
        {
            if (!this._bTrustCache) return;
            bool bAlreadyExist = false;
            Exception T_Err = null;
            base.LockerAdd(iItemId, ref this._Locker);
            // Existence is checked under the read lock and the flags are written under a separate
            // write lock taken afterwards.
            _Locker[iItemId].Enter_Read("Reservations.MarkDirty.1");
            try
            {
                bAlreadyExist = _Ix_OrderId.ContainsKey(iItemId) && _Ix_OrderId[iItemId].ContainsKey(OrderKey(iLineType, iOrderId));
            }
            catch (Exception ex) { T_Err = ex; } _Locker[iItemId].Exit_Read();
            if (T_Err != null) throw T_Err;
            if (bAlreadyExist)
            {
                _Locker[iItemId].Enter_Write();
                try 
                {
                    _Ix_OrderId[iItemId][OrderKey(iLineType, iOrderId)].bClean = false;
                    foreach (bxReservations L in _Ix_OrderId[iItemId][OrderKey(iLineType, iOrderId)].LinePoiters)
                    {
                        ((CCache_xReservations)L).bClean = false;
                    }
                }
                catch (Exception ex) { T_Err = ex; } _Locker[iItemId].Exit_Write();
                if (T_Err != null) throw T_Err;
            }
        }
        
        /// <summary>
        /// Flags one cached record dirty. Day and order entries point at the same record, so range
        /// and order Gets also see it dirty and refresh it.
        /// </summary>
        public override void MarkDirty(short iItemId, int iLineId)
        {
            if (!this._bTrustCache) return;
            bool bAlreadyExist = false;
            Exception T_Err = null;
            base.LockerAdd(iItemId, ref this._Locker);
            _Locker[iItemId].Enter_Read("Reservations.MarkDirty.2");
            try
            {
                if (_Data.ContainsKey(iItemId) && _Data[iItemId].ContainsKey(iLineId))
                {
                    CCache_xReservations Reservation = (CCache_xReservations) _Data[iItemId][iLineId];
                    bAlreadyExist = true;
                }
            }
            catch (Exception ex) { T_Err = ex; } _Locker[iItemId].Exit_Read();
            if (T_Err != null) throw T_Err;
            if (bAlreadyExist)
            {
                _Locker[iItemId].Enter_Write();
                try
                {
                    ((CCache_xReservations)_Data[iItemId][iLineId]).bClean = false;
                }
                catch (Exception ex) { T_Err = ex; } _Locker[iItemId].Exit_Write();
                if (T_Err != null) throw T_Err;
            }
        }
        
        /// <summary>
        /// Records a change to a line and its new date span. A cached line is flagged dirty, its
        /// iLineStatus set to 0 and its day membership moved from the old span to the new one. An
        /// unknown line whose span touches a clean day gets a dirty placeholder record so range
        /// Gets notice and fetch it.
        /// </summary>
        public override void MarkDirty(short iItemId, int iLineId, short iLineStatus, DateTime dtStart, DateTime dtEnd)
        {
            if (!this._bTrustCache) return;
            bool bMarkDirty = false, bMarkClean = false;
            // dtStart and dtEnd are truncated to dates inside the initializers, and the old span
            // starts equal to the new one; it is replaced below when the line is cached.
            DateTime dtOld_Start = Convert.ToDateTime((dtStart = dtStart.Date)), dtOld_End = Convert.ToDateTime((dtEnd = dtEnd.Date));
            bool bNoCache = false;
            Exception T_Err = null;
            base.LockerAdd(iItemId, ref this._Locker);
            _Locker[iItemId].Enter_Read("Reservations.MarkDirty.2");
            try
            {
                // With no record store for the item nothing has been cached, so the method returns
                // without marking.
                if (!_Data.ContainsKey(iItemId)) bNoCache = true;
                else
                {
                    if (_Data[iItemId].ContainsKey(iLineId))
                    {
                        bxReservations L = (CCache_xReservations)_Data[iItemId][iLineId];
                        bMarkDirty = true;
                        dtOld_Start = Convert.ToDateTime(L.dtStart.Date);
                        dtOld_End = Convert.ToDateTime(L.dtEnd.Date);
                    }
                    if (!bMarkDirty)
                    {
                        // A reversed span counts as the start day alone, as _Clean does for lines
                        // without an end date.
                        if (dtEnd < dtStart)
                        {
                            if (_Ix_dtDate[iItemId].ContainsKey(dtStart) && _Ix_dtDate[iItemId][dtStart].bClean)
                            {
                                bMarkClean = true;
                            }
                        }
                        else
                            for (DateTime dt = dtStart; !bMarkClean && dt <= dtEnd; dt = dt.AddDays(+1))
                            {
                                if (_Ix_dtDate[iItemId].ContainsKey(dt) && _Ix_dtDate[iItemId][dt].bClean)
                                {
                                    bMarkClean = true;
                                }
                            }
                    }
                }
            }
            catch (Exception ex) { T_Err = ex; } _Locker[iItemId].Exit_Read();
            if (T_Err != null) throw T_Err;
            if (bNoCache) return;
            if (bMarkDirty)
            {
                _Locker[iItemId].Enter_Write();
                try
                {
                    CCache_xReservations Reservation = (CCache_xReservations)_Data[iItemId][iLineId];
                    Reservation.bClean = false;
                    // Setting iLineStatus to 0 makes the range Get filter skip this record until
                    // it is refetched.
                    Reservation.iLineStatus = 0;
                    // A start on or before the sentinel date used across this class leaves the
                    // record's day membership to the status step below.
                    if (dtStart > (Convert.ToDateTime("2001-01-01")))
                    {
                        if (dtOld_Start != dtStart || dtOld_End != dtEnd)
                        {
                            // Example: old span 3 to 5, new span 4 to 7: the record leaves day 3,
                            // and with iLineStatus 1 it joins days 6 and 7 if they are indexed and
                            // clean.
                            for (DateTime dt = dtOld_Start; dt <= dtOld_End; dt = dt.AddDays(+1))
                            {
                                if (!(dtStart <= dt && dt <= dtEnd))
                                {
                                    if (_Ix_dtDate[iItemId].ContainsKey(dt) && _Ix_dtDate[iItemId][dt].LinePoiters.ContainsKey(Reservation.iLineId))
                                    {
                                        _Ix_dtDate[iItemId][dt].LinePoiters.Remove(Reservation.iLineId);
                                    }
                                }
                            }
                            if (iLineStatus == 1)
                            {
                                for (DateTime dt = dtStart; dt <= dtEnd; dt = dt.AddDays(+1))
                                {

                                    if (_Ix_dtDate[iItemId].ContainsKey(dt) && _Ix_dtDate[iItemId][dt].bClean &&
                                        !_Ix_dtDate[iItemId][dt].LinePoiters.ContainsKey(Reservation.iLineId))
                                    {
                                        _Ix_dtDate[iItemId][dt].LinePoiters.Add(Reservation.iLineId, Reservation);
                                    }
                                }
                            }
                        }
                    }
                    // Status 0 removes the record from every day of its old span, whatever span
                    // was passed.
                    if (iLineStatus == 0)
                    {
                        for (DateTime dt = dtOld_Start; dt <= dtOld_End; dt = dt.AddDays(+1))
                        {
                            if (_Ix_dtDate[iItemId].ContainsKey(dt) && _Ix_dtDate[iItemId][dt].LinePoiters.ContainsKey(Reservation.iLineId))
                            {
                                _Ix_dtDate[iItemId][dt].LinePoiters.Remove(Reservation.iLineId);
                            }
                        }
                    }
                }
                catch (Exception ex) { T_Err = ex; } _Locker[iItemId].Exit_Write();
                if (T_Err != null) throw T_Err;
            }
            // Placeholder path: the line is not cached but at least one day of its span is indexed
            // and clean.
            if (!bMarkDirty & bMarkClean)
            {
                _Locker[iItemId].Enter_Write();
                try
                {
                    // The placeholder holds only its id and span and is dirty, so the partial
                    // refresh in the range Get fetches its row.
                    CCache_xReservations Reservation = new CCache_xReservations();
                    Reservation.dtStart = dtStart;
                    Reservation.dtEnd = dtEnd;
                    Reservation.iLineId = iLineId;
                    Reservation.bClean = false;
                    if (!_Data[iItemId].ContainsKey(iLineId)) _Data[iItemId].Add(iLineId, Reservation);
                    if (dtEnd < dtStart)
                    {
                        if (_Ix_dtDate[iItemId].ContainsKey(dtStart) && _Ix_dtDate[iItemId][dtStart].bClean)
                        {
                            _Ix_dtDate[iItemId][dtStart].LinePoiters.Add(Reservation.iLineId, Reservation);
                        }
                    }
                    else
                        for (DateTime dt = dtStart; dt <= dtEnd; dt = dt.AddDays(+1))
                        {
                            if (_Ix_dtDate[iItemId].ContainsKey(dt) && _Ix_dtDate[iItemId][dt].bClean)
                            {
                                _Ix_dtDate[iItemId][dt].LinePoiters.Add(Reservation.iLineId, Reservation);
                            }
                        }
                }
                catch (Exception ex) { T_Err = ex; } _Locker[iItemId].Exit_Write();
                if (T_Err != null) throw T_Err;
            }
        }        

        
#region Private
        
#region Clean
        
        /// <summary>
        /// Applies the first row of a single-line query. An empty result still passes through
        /// _Clean with a null row handed to the record's Fill.
        /// </summary>
        private void Clean(short iItemId, int iLineId, DataSet ds)
        {
            try
            {
                if (ds.Tables[0].Rows.Count == 0) _Clean(iItemId, iLineId, null);
                else
                {
                    DataRow dr = ds.Tables[0].Rows[0];
                    _Clean(iItemId, iLineId, dr);
                }
            }
            catch (Exception ex) { throw ex; }
        }
        
        /// <summary>
        /// Rebuilds the list under one order key. The list is cleared, each row with iLineStatus 1
        /// goes through _Clean, which files the record under the key read from its own filled
        /// fields, and the key is then flagged clean. Rows with any other status drop out of the
        /// list.
        /// </summary>
        private void Clean(short iItemId, int iOrderId, short iLineType, DataSet ds)
        {
            try
            {
                // Per-item dictionaries are created through CCache_Locker.AddItemKey with
                // _ItemKeySync rather than by a direct Add.
                if (!_Ix_OrderId.ContainsKey(iItemId)) CCache_Locker.AddItemKey(_ItemKeySync, ref _Ix_OrderId, iItemId, new 
                    Dictionary<Tuple<short, int>, EldeTro.Cache.CCache_Index<bxReservations>>());
                if (_Ix_OrderId[iItemId].ContainsKey(OrderKey(iLineType, iOrderId))) _Ix_OrderId[iItemId][OrderKey(iLineType, iOrderId)].LinePoiters.Clear();
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    if (Convert.ToInt32(dr["iLineStatus"]) == 1)
                    {
                        int iLineId = Convert.ToInt32(dr["iLineId"]);
                        _Clean(iItemId, iLineId, dr);
                    }
                }
                if (!_Ix_OrderId[iItemId].ContainsKey(OrderKey(iLineType, iOrderId))) _Ix_OrderId[iItemId].Add(OrderKey(iLineType, iOrderId), 
                    new EldeTro.Cache.CCache_Index<bxReservations>());
                _Ix_OrderId[iItemId][OrderKey(iLineType, iOrderId)].bClean = true;
            }
            catch (Exception ex) { throw ex; }
        }

        /// <summary>
        /// Applies a range query. Each row with iLineStatus 1 is stored and indexed on its days
        /// inside dtStart to dtEnd; other rows are not applied. Then each day of the range gets an
        /// entry flagged clean, including days without rows, so later range Gets treat them as
        /// cached.
        /// </summary>
        public override void Clean(short iItemId, DateTime dtStart, DateTime dtEnd, DataSet ds)
        {
            try
            {
                if (!_Data.ContainsKey(iItemId)) CCache_Locker.AddItemKey(_ItemKeySync, ref _Data, iItemId, new Dictionary<int, bxReservations>());
                if (!_Ix_dtDate.ContainsKey(iItemId)) CCache_Locker.AddItemKey(_ItemKeySync, ref _Ix_dtDate, iItemId, new Dictionary<DateTime, EldeTro.Cache.CCache_dicIndex<int, bxReservations>>());
                if (_Ix_dtDate.ContainsKey(iItemId))
                {
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        if (Convert.ToInt32(dr["iLineStatus"]) == 1)
                        {
                            int iLineId = Convert.ToInt32(dr["iLineId"]);
                            _Clean(iItemId, iLineId, dr, dtStart, dtEnd);
                        }
                    }
                    // Flagging happens after the rows are indexed, so a clean day already holds
                    // its records.
                    for (DateTime dt = dtStart; dt <= dtEnd; dt = dt.AddDays(+1))
                    {
                        if (!_Ix_dtDate[iItemId].ContainsKey(dt)) _Ix_dtDate[iItemId].Add(dt, new CCache_dicIndex<int, bxReservations>());
                        _Ix_dtDate[iItemId][dt].bClean = true;
                    }
                }
            }
            catch (Exception ex) { throw ex; }
        }
        
        /// <summary>
        /// Passes the sentinel as the clean range; _Clean swaps it for the record's own span, so
        /// the record is indexed on all its days.
        /// </summary>
        private void _Clean(short iItemId, int iLineId, DataRow dr)
        {
            DateTime dtCleanRange_Start = Convert.ToDateTime("2001-01-01"), dtCleanRange_End = Convert.ToDateTime("2001-01-01");
            _Clean(iItemId, iLineId, dr, dtCleanRange_Start, dtCleanRange_End);
        }
        
        /// <summary>
        /// Stores or updates one record from a row and keeps both indexes in step. After Fill the
        /// new span, with the end raised to the start when earlier, is compared with the previous
        /// one and Upd_Ix_dtDate moves the record between days. It is then added to each day where
        /// its span overlaps the clean range, and to the list for its own order key.
        /// </summary>
        private void _Clean(short iItemId, int iLineId, DataRow dr, DateTime dtCleanRange_Start, DateTime dtCleanRange_End)
        {
            try {
                CCache_xReservations L = null; DateTime dtStart_New, dtEnd_New, dt, dtStart_Prev = Convert.ToDateTime("2001-01-01"), dtEnd_Prev = Convert.ToDateTime("2001-01-01");
                if (!_Data.ContainsKey(iItemId)) CCache_Locker.AddItemKey(_ItemKeySync, ref _Data, iItemId, new Dictionary<int, bxReservations>());
                if (_Data[iItemId].ContainsKey(iLineId))
                {
                    L = (CCache_xReservations)_Data[iItemId][iLineId];
                    dtStart_Prev = Convert.ToDateTime(L.dtStart.Date);
                    dtEnd_Prev = Convert.ToDateTime(L.dtEnd.Date);
                }
                else
                {
                    // A new record leaves dtStart_Prev at the sentinel, which Upd_Ix_dtDate reads
                    // as a first insert with nothing to remove.
                    L = new CCache_xReservations(); 
                    L.iItemId = iItemId; L.iLineId = iLineId; L.iStatus = 0; L.dtStart = L.dtEnd = DateTime.Today;
                    _Data[iItemId].Add(iLineId, L);
                }
                Clean(ref L, dr);

                dtStart_New = Convert.ToDateTime(L.dtStart.Date); dtEnd_New = Convert.ToDateTime(L.dtEnd.Date);
                if (dtEnd_New < dtStart_New) dtEnd_New = dtStart_New; // Treat reservations which have no end date
                // A sentinel start means the caller gave no range, so the record's own span
                // becomes the clean range.
                if (dtCleanRange_Start == Convert.ToDateTime("2001-01-01")) { dtCleanRange_Start = dtStart_New; dtCleanRange_End = dtEnd_New; }
                if (!_Ix_dtDate.ContainsKey(iItemId)) CCache_Locker.AddItemKey(_ItemKeySync, ref _Ix_dtDate, iItemId, new Dictionary<DateTime, CCache_dicIndex<int, bxReservations>>());
                if (dtStart_New != dtStart_Prev || dtEnd_New != dtEnd_Prev)
                    Upd_Ix_dtDate(L, dtStart_Prev, dtStart_New, dtEnd_Prev, dtEnd_New, dtCleanRange_Start, dtCleanRange_End);
                // Example: span 4 to 9 with clean range 1 to 6 indexes the record on days 4 to 6;
                // this loop also covers a record whose span did not change.
                for (dt = (dtStart_New < dtCleanRange_Start ? dtCleanRange_Start : dtStart_New); dt <= (dtEnd_New > dtCleanRange_End ? dtCleanRange_End : dtEnd_New); dt = dt.AddDays(+1))
                {
                    if (!_Ix_dtDate[L.iItemId].ContainsKey(dt)) _Ix_dtDate[L.iItemId].Add(dt, new CCache_dicIndex<int, bxReservations>());
                    if (!_Ix_dtDate[L.iItemId][dt].LinePoiters.ContainsKey(L.iLineId)) _Ix_dtDate[L.iItemId][dt].LinePoiters.Add(L.iLineId, L);
                }
                if (!_Ix_OrderId.ContainsKey(iItemId)) CCache_Locker.AddItemKey(_ItemKeySync, ref _Ix_OrderId, iItemId, new 
                    Dictionary<Tuple<short, int>, EldeTro.Cache.CCache_Index<bxReservations>>());
                if (!_Ix_OrderId[iItemId].ContainsKey(OrderKey(L.iLineType, L.iOrderId))) 
                    _Ix_OrderId[iItemId].Add(OrderKey(L.iLineType, L.iOrderId), new EldeTro.Cache.CCache_Index<bxReservations>());
                // The Contains check keeps the same record from being listed twice under its key.
                if (!_Ix_OrderId[iItemId][OrderKey(L.iLineType, L.iOrderId)].LinePoiters.Contains(L)) 
                    _Ix_OrderId[iItemId][OrderKey(L.iLineType, L.iOrderId)].LinePoiters.Add(L);
            }
            catch (Exception ex) { throw ex; }
        }

        /// <summary>
        /// Sets bClean before copying the row's values into the record through Fill.
        /// </summary>
        private void Clean(ref CCache_xReservations L, DataRow dr)
        {
            L.bClean = true;
            L.Fill(dr);
        }
        
        /// <summary>
        /// Moves a record between day entries when its span changes. It first leaves each previous
        /// day outside the new span, then joins each day of the new span that lies inside the clean
        /// range and outside the previous span; overlapping days are left as they are.
        /// </summary>
        private void Upd_Ix_dtDate(CCache_xReservations L, DateTime dtPrevStart, DateTime dtStart, DateTime dtPrevEnd, DateTime dtEnd, DateTime dtCleanRange_Start, DateTime dtCleanRange_End)
        {
            try
            {
                // A previous start on or before the sentinel marks a newly created record, so the
                // removal loop is skipped and the add loop, finding no day inside the sentinel
                // span, adds each overlapping day.
                bool bFirstTime = dtPrevStart <= Convert.ToDateTime("2001-01-01");
                DateTime dtLoop = default(DateTime);
                for (dtLoop = dtPrevStart; !bFirstTime && dtLoop <= dtPrevEnd; dtLoop = dtLoop.AddDays(+1))
                {
                    if (!(dtStart <= dtLoop && dtLoop <= dtEnd))
                    {
                        if (_Ix_dtDate[L.iItemId].ContainsKey(dtLoop) && _Ix_dtDate[L.iItemId][dtLoop].LinePoiters.ContainsKey(L.iLineId))
                        {
                            _Ix_dtDate[L.iItemId][dtLoop].LinePoiters.Remove(L.iLineId);
                        }
                    }
                }
                // The bounds clip the new span to the clean range. Example: new span 4 to 7, clean
                // range 1 to 6 and previous span 3 to 5 add only day 6.
                for (dtLoop = (dtStart < dtCleanRange_Start ? dtCleanRange_Start : dtStart); dtLoop <= (dtEnd > dtCleanRange_End ? dtCleanRange_End : dtEnd); dtLoop = dtLoop.AddDays(+1))
                {
                    if (!(dtPrevStart <= dtLoop && dtLoop <= dtPrevEnd))
                    {
                        if (!_Ix_dtDate[L.iItemId].ContainsKey(dtLoop)) _Ix_dtDate[L.iItemId].Add(dtLoop, new CCache_dicIndex<int, bxReservations>());
                        if (!_Ix_dtDate[L.iItemId][dtLoop].LinePoiters.ContainsKey(L.iLineId)) _Ix_dtDate[L.iItemId][dtLoop].LinePoiters.Add(L.iLineId, L);
                    }
                }
            }
            catch (Exception ex) { throw ex; }
        }

        /// <summary>
        /// Tuple compares by its items, so two keys built from the same line type and order id
        /// match in the order index dictionaries.
        /// </summary>
        public Tuple<short, int> OrderKey(short iLineType, int iOrderId)
        {
            return new Tuple<short, int>(iLineType, iOrderId);
        }
#endregion

        /// <summary>
        /// Each result is a new xReservations built from the cached record, so callers never
        /// receive the object held in the indexes.
        /// </summary>
        private bxReservations Copy(bxReservations ToCopy)
        {
            return (bxReservations)new xReservations(ToCopy);
        }
        /// <summary>
        /// List form of Copy; the order of the input list is kept.
        /// </summary>
        private List<bxReservations> Copy(List<bxReservations> lstToCopy)
        {
            List<bxReservations> lstRetVal = new List<bxReservations>();
            foreach (bxReservations O in lstToCopy) 
                lstRetVal.Add((bxReservations)new xReservations(O));
            return lstRetVal;
        }
        
#endregion Private
        
    }

}
