/*
 * Caches rows per item id under two keys, loading them through the abstract DataSet queries. Each
 * (PK, PK2) pair has one node, and two maps share it: _Data groups nodes by PK and then PK2, and
 * _Indx groups the same node objects by PK2 and then PK. With _bTrustCache set, every getter first
 * reads the cache under the item's read lock. On a miss it queries outside any lock, merges the
 * rows under the write lock through Clean and _Clean, and copies the result out under a read lock.
 * Freshness is tracked per node, per PK or PK2 group loaded whole, and per whole item in
 * _ItemIsClean. MarkDirty clears or inserts node flags, and Clear empties an item.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace EldeTro.Cache
{
    /// <summary>
    /// CachedTabel is thread-safe offline-cached container.
    /// </summary>
    public abstract class BCache_KeyKey2ValueTbls<TKey, TKey2, T> : BCCache_Table
    {

        /// <summary>
        /// לAdd, Update, deleteפעולת שאותה ביקשת ב ItemId
        /// </summary>
        protected Dictionary<short, Dictionary<TKey, CCache_Node<TKey2, BCDataNode2Keys<T, TKey, TKey2>>>> _Data = new Dictionary<short, Dictionary<TKey, CCache_Node<TKey2, BCDataNode2Keys<T, TKey, TKey2>>>>();
        /// <summary>
        /// Set true only by the whole-item Clean, after every row of _ds(item) is merged, and set
        /// false by Clear. Get(item) trusts the whole item only while it is true, and MarkDirty
        /// reads it to decide whether an uncached pair needs a placeholder node.
        /// </summary>
        protected Dictionary<short, bool> _ItemIsClean = new Dictionary<short, bool>();
        /// <summary>
        /// One reader/writer locker per item id, added by LockerAdd. Every public method calls
        /// LockerAdd before indexing this map, and each read or write of one item's maps goes
        /// through that item's locker.
        /// </summary>
        protected Dictionary<short, CCache_Locker> _Locker = new Dictionary<short, CCache_Locker>();
        /// <summary>
        /// Reverse index of _Data. For an item, PK2 leads to a group whose lst maps each PK to the
        /// same node object stored at _Data[item][PK].lst[PK2], so a change to a node's bClean is
        /// seen from both sides. _Clean and MarkDirty add to both maps together, RemoveDirty
        /// removes from both, and Clear empties both.
        /// </summary>
        protected Dictionary<short, Dictionary<TKey2, CCache_Node<TKey, BCDataNode2Keys<T, TKey, TKey2>>>> _Indx = new Dictionary<short, Dictionary<TKey2, CCache_Node<TKey, BCDataNode2Keys<T, TKey, TKey2>>>>();
        /// <summary>
        /// Query for one PK. Its rows must carry the TKey2 in column 2, which Clean(item, PK, ds)
        /// casts per row. Get(item, PK) treats a null result as a failed load.
        /// </summary>
        protected abstract DataSet _ds(short iItemId, TKey PK);
        /// <summary>
        /// Query for one PK2. Its rows must carry the TKey in column 1. Get_ByPk2 treats a null
        /// result as a failed load.
        /// </summary>
        protected abstract DataSet _ds(short iItemId, TKey2 PK2);
        /// <summary>
        /// Query for one exact pair. It serves the single-value Get and the reload of dirty pairs
        /// in Get_ByPk2, where a null result cancels the merge.
        /// </summary>
        protected abstract DataSet _ds(short iItemId, TKey PK, TKey2 PK2);
        /// <summary>
        /// Query for a whole item. Every row must hold the TKey in column 1 and the TKey2 in column
        /// 2.
        /// </summary>
        protected abstract DataSet _ds(short iItemId);
        /// <summary>
        /// Bulk query run by Get(item, PK) only when the item has no PK groups yet. Its rows use
        /// the same column layout as _ds(item).
        /// </summary>
        protected abstract DataSet _dsFirstTime(short iItemId);

        /// <summary>
        /// Every value leaving the cache passes through one of these two overloads, so callers get
        /// whatever Copy returns rather than the value held in the node.
        /// </summary>
        protected abstract T Copy(T ToCopy);
        protected abstract List<T> Copy(List<T> lstToCopy);

        /// <summary>
        /// Creates the value for a pair that is not cached yet. _Clean then fills it from a row,
        /// while MarkDirty stores it unfilled as a placeholder.
        /// </summary>
        public abstract T NewLine(short iItemId, TKey PK, TKey2 PK2);

        /// <summary>
        /// Get DataRow and prepare DataValue before save in cash
        /// </summary>
        protected abstract void Clean(ref T L, System.Data.DataRow dr);


        /// <summary>
        /// Empties both maps and resets the whole-item flag for one item under its write lock,
        /// leaving the locker in place. An exception is held and rethrown only after Exit_Write, so
        /// the lock is not left held.
        /// </summary>
        public override void Clear(short iItemId)
        {
            Exception exApplicationException = null;
            LockerAdd(iItemId, ref _Locker);

            _Locker[iItemId].Enter_Write();
            try
            {
                if (_Data.ContainsKey(iItemId))
                {
                    _Data[iItemId].Clear();
                }


                if (_ItemIsClean.ContainsKey(iItemId))
                {
                    _ItemIsClean[iItemId] = false;
                }

                if (_Indx.ContainsKey(iItemId))
                {
                    _Indx[iItemId].Clear();
                }

            }
            catch (Exception ex)
            {
                exApplicationException = ex;
            }
            _Locker[iItemId].Exit_Write();
            if (exApplicationException != null)
            {
                throw exApplicationException;
            }


        }

        /// <summary>
        /// Returns a copy of the value for one (PK, PK2). With a trusted cache, a hit needs only
        /// the node to be marked clean. Otherwise the pair is queried outside any lock, merged
        /// under the write lock, and then read back under a read lock. Errors are logged rather
        /// than thrown.
        /// </summary>
        public T Get(short iItemId, TKey PK, TKey2 PK2)
        {
            bool bCache = false;
            bool bSuccess = true;
            T V;
            V = default(T);
            // Must run before _Locker[iItemId] is indexed, which every path below does even when
            // the cache is not trusted.
            LockerAdd(iItemId, ref _Locker);

            // When _bTrustCache is false the cache is not read here, and the call goes straight to
            // the database.
            if (_bTrustCache)
            {
                _Locker[iItemId].Enter_Read("KeyKey2ValueTbl1");
                try
                {
                    // All three levels are checked before indexing, so a missing item, PK group or
                    // pair counts as a miss instead of throwing.
                    if (_Data.ContainsKey(iItemId) && _Data[iItemId].ContainsKey(PK) && _Data[iItemId][PK].lst.ContainsKey(PK2))
                    {
                        bCache = _Data[iItemId][PK].lst[PK2].bClean;
                    }

                    if (bCache)
                    {
                        // The clean check and the copy happen under one read lock, so MarkDirty,
                        // which needs the write lock, cannot change the node between them.
                        V = Copy(_Data[iItemId][PK].lst[PK2].Value);
                    }

                }
                catch (Exception ex)
                {
                    bSuccess = false;
                    CLogger.LogErr("KeyKey2ValueTbl.1", ex);
                }
                _Locker[iItemId].Exit_Read();
                if (bSuccess && bCache)
                {
                    return V;
                }

            }

            //טעינה
            if (!bCache)
            {
                // The query runs before the write lock is taken, so readers of the item are not
                // blocked during the database call. If another caller merges the same pair
                // meanwhile, _Clean finds the node and updates it in place.
                DataSet ds = _ds(iItemId, PK, PK2);

                _Locker[iItemId].Enter_Write();
                try
                {


                    // An empty result still reaches _Clean, with a null row, so the pair gets a
                    // node marked clean, and the derived Clean(ref T, DataRow) must accept a null
                    // row.
                    Clean(iItemId, PK, PK2, ds);

                }
                catch (Exception ex)
                {
                    bSuccess = false;
                    CLogger.LogErr("KeyKey2ValueTbl.2", ex);
                }
                _Locker[iItemId].Exit_Write();

            }

            //return value from new loading
            _Locker[iItemId].Enter_Read("KeyKey2ValueTbl2");
            try
            {
                // If the merge failed, the node may be missing and this lookup throws; the error
                // is logged and default(T) is returned.
                V = Copy(_Data[iItemId][PK].lst[PK2].Value);
            }
            catch (Exception ex)
            {
                bSuccess = false;
                CLogger.LogErr("KeyKey2ValueTbl.3", ex);
            }

            _Locker[iItemId].Exit_Read();

            // Any logged error, whether in the cache read, the merge or the read-back, ends in
            // default(T), which looks the same as a stored default value.
            if (!bSuccess)
            {
                return default(T);
            }

            return V;

        }


        /// <summary>
        /// Returns copies of every value under one PK. A cache hit needs the PK group marked clean
        /// and each node in it clean. On a miss, a call for an item with no groups first bulk-loads
        /// through _dsFirstTime. Then PK is queried with _ds(item, PK) and merged by Clean, which
        /// drops nodes the query no longer returned, and the group is marked clean. Returns null on
        /// failure.
        /// </summary>
        public List<T> Get(short iItemId, TKey PK)
        {
            bool bCache = false;
            bool bSuccess = true;
            List<T> lst = null;
            Dictionary<TKey2, DataSet> dicDs = new Dictionary<TKey2, DataSet>();
            bool bFirstTime = false;

            LockerAdd(iItemId, ref _Locker);

            if (_bTrustCache)
            {
                _Locker[iItemId].Enter_Read("KeyKey2ValueTbl3");
                try
                {
                    // True when the item has no map or no PK groups yet; only then is _dsFirstTime
                    // queried below.
                    bFirstTime = (!_Data.ContainsKey(iItemId)) || (_Data[iItemId].Count == 0);


                    if (_Data.ContainsKey(iItemId) && _Data[iItemId].ContainsKey(PK) && _Data[iItemId][PK].bClean)
                    {
                        bCache = true;
                        foreach (KeyValuePair<TKey2, BCDataNode2Keys<T, TKey, TKey2>> oNode2Keys in _Data[iItemId][PK].lst)
                        {
                            if (!oNode2Keys.Value.bClean)
                            {
                                // A dirty node demotes the whole PK group, so later calls skip
                                // this scan and go straight to reloading until the group is marked
                                // clean again.
                                _Data[iItemId][PK].bClean = false;
                                bCache = false;
                            }
                        }
                    }
                    if (bCache)
                    {
                        List<T> tmpList = new List<T>();
                        // The foreach casts each stored node to DataNode2Keys, which is the type
                        // _Clean and MarkDirty store.
                        foreach (DataNode2Keys<T, TKey, TKey2> oNode2Keys in _Data[iItemId][PK].lst.Values)
                        {
                            tmpList.Add(oNode2Keys.Value);
                        }
                        lst = Copy(tmpList);
                    }

                }
                catch (Exception ex)
                {
                    bSuccess = false;
                    CLogger.LogErr("KeyKey2ValueTbl.11", ex);
                }
                _Locker[iItemId].Exit_Read();
                if (bSuccess && bCache)
                {
                    return lst;
                }

            }

            //טעינה
            if (!bCache)
            {

                DataSet ds = null;

                if (bFirstTime)
                {
                    // Runs outside the lock. A null result skips the bulk step, and the PK query
                    // below still runs.
                    ds = _dsFirstTime(iItemId);
                }

                if (ds != null)
                {
                    _Locker[iItemId].Enter_Write();
                    try
                    {
                        // Checked again under the write lock because the read lock was released
                        // before the query. If another caller filled the item in between, the bulk
                        // rows are not merged.
                        bFirstTime = (!_Data.ContainsKey(iItemId)) || (_Data[iItemId].Count == 0);

                        if (bFirstTime)
                        {
                            foreach (DataRow dr in ds.Tables[0].Rows)
                            {
                                dr[1].ToString();
                                TKey key = (TKey)dr[1];
                                // Column 1 of each row gives the PK and column 2 the PK2, both
                                // cast to the key types.
                                _Clean(iItemId, (TKey)dr[1], (TKey2)dr[2], dr);

                                // Each PK seen in the bulk rows has its group marked clean, so
                                // later Get(item, PK) calls for that PK are served from cache.
                                _Data[iItemId][key].bClean = true;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        bSuccess = false;
                        CLogger.LogErr("KeyValueTbl.12.0", ex);
                    }
                    _Locker[iItemId].Exit_Write();
                }




                if (dicDs.Count == 0)
                {
                    //load from db
                    ds = _ds(iItemId, PK);

                    // A null DataSet ends the call with null without touching the cache.
                    if (ds == null)
                    {
                        bSuccess = false;
                    }

                    if (bSuccess)
                    {

                        _Locker[iItemId].Enter_Write();
                        try
                        {
                            // The group is marked clean only after Clean succeeds, so a merge that
                            // throws leaves the group to be reloaded on the next call. Example: PK
                            // 5 holds PK2 1 and 2, node 2 is dirty, and the query returns only PK2
                            // 1; node 1 is refreshed, node 2 is dropped, and PK 5 is marked clean.
                            Clean(iItemId, PK, ds);

                            _Data[iItemId][PK].bClean = true;
                        }
                        catch (Exception ex)
                        {
                            bSuccess = false;
                            CLogger.LogErr("KeyKey2ValueTbl.12", ex);
                        }
                        _Locker[iItemId].Exit_Write();
                    }
                }
                else
                {
                    //add clean Keys to dicDs
                    foreach (KeyValuePair<TKey2, DataSet> kv in new Dictionary<TKey2, DataSet>(dicDs))
                    {
                        ds = _ds(iItemId, PK, kv.Key);

                        if (ds == null)
                        {
                            bSuccess = false;
                        }

                        dicDs[kv.Key] = ds;
                    }

                    if (bSuccess)
                    {

                        //load to cash
                        _Locker[iItemId].Enter_Write();
                        try
                        {
                            foreach (KeyValuePair<TKey2, DataSet> kv in dicDs)
                            {
                                foreach (DataRow dr in kv.Value.Tables[0].Rows)
                                {

                                    _Clean(iItemId, PK, kv.Key, dr);

                                }

                            }
                        }
                        catch (Exception ex)
                        {
                            bSuccess = false;
                            CLogger.LogErr("KeyKey2ValueTbl.23", ex);
                        }
                        _Locker[iItemId].Exit_Write();

                    }
                }

            }
            //return value
            if (bSuccess)
            {
                // The group is read again under a read lock, because the write lock was released
                // after the merge.
                _Locker[iItemId].Enter_Read("");

                try
                {
                    List<T> tmpList = new List<T>();
                    foreach (DataNode2Keys<T, TKey, TKey2> oNode2Keys in _Data[iItemId][PK].lst.Values)
                    {
                        tmpList.Add(oNode2Keys.Value);
                    }
                    lst = Copy(tmpList);
                }
                catch (Exception ex)
                {
                    bSuccess = false;
                    CLogger.LogErr("KeyKey2ValueTbl.13", ex);
                }

                _Locker[iItemId].Exit_Read();
            }

            // Null means a failed query or a logged error. A PK with no rows instead gives the
            // Copy of an empty list, because Clean leaves an empty group that is marked clean.
            if (!bSuccess)
            {
                return null;
            }

            return lst;

        }

        /// <summary>
        /// Returns copies of every value sharing one PK2, read through the reverse index. A hit
        /// needs the PK2 group clean and all its nodes clean. Dirty nodes are collected by PK so
        /// only those pairs are reloaded. If the group is missing or not clean, the whole PK2 is
        /// queried instead. Returns null on failure.
        /// </summary>
        public List<T> Get_ByPk2(short iItemId, TKey2 PK2)
        {
            bool bCache = false;
            bool bSuccess = true;
            List<T> lst = null;
            Dictionary<TKey, DataSet> dicDs = new Dictionary<TKey, DataSet>();

            LockerAdd(iItemId, ref _Locker);

            if (_bTrustCache)
            {
                _Locker[iItemId].Enter_Read("KeyKey2ValueTbl3");
                try
                {
                    // The group flag is set only after a full PK2 load, so only then are the nodes
                    // under it taken as the complete set.
                    if (_Indx.ContainsKey(iItemId) && _Indx[iItemId].ContainsKey(PK2) && _Indx[iItemId][PK2].bClean)
                    {
                        bCache = true;
                        foreach (KeyValuePair<TKey, BCDataNode2Keys<T, TKey, TKey2>> oNode2Keys in _Indx[iItemId][PK2].lst)
                        {
                            if (!oNode2Keys.Value.bClean)
                            {
                                bCache = false;
                                // Reached only inside a clean group, so a non-empty dicDs means a
                                // partial reload. Example: group PK2 = 7 holds PK 1 and PK 2 with
                                // node 2 dirty, giving dicDs {2: null}; only _ds(item, 2, 7) is
                                // queried.
                                dicDs.Add(oNode2Keys.Key, null);

                            }
                        }
                    }
                    if (bCache)
                    {
                        List<T> tmpList = new List<T>();
                        foreach (DataNode2Keys<T, TKey, TKey2> oNode2Keys in _Indx[iItemId][PK2].lst.Values)
                        {
                            tmpList.Add(oNode2Keys.Value);
                        }
                        lst = Copy(tmpList);
                    }

                }
                catch (Exception ex)
                {
                    bSuccess = false;
                    CLogger.LogErr("KeyKey2ValueTbl.121", ex);
                }
                _Locker[iItemId].Exit_Read();
                if (bSuccess && bCache)
                {
                    return lst;
                }

            }

            //טעינה
            if (!bCache)
            {


                // An empty dicDs means the group is missing or not clean, or the cache is not
                // trusted, so the whole PK2 is loaded.
                if (dicDs.Count == 0)
                {
                    //load from db
                    DataSet ds = _ds(iItemId, PK2);

                    if (ds == null)
                    {
                        bSuccess = false;
                    }

                    if (bSuccess)
                    {

                        _Locker[iItemId].Enter_Write();
                        try
                        {
                            // Clean takes each row's PK from column 1. With no rows it still
                            // creates an empty group, which is then marked clean, so an empty
                            // result is served from cache next time.
                            Clean(iItemId, PK2, ds);
                            _Indx[iItemId][PK2].bClean = true;
                        }
                        catch (Exception ex)
                        {
                            bSuccess = false;
                            CLogger.LogErr("KeyKey2ValueTbl.12", ex);
                        }
                        _Locker[iItemId].Exit_Write();
                    }
                }
                else
                {
                    //add clean Keys to dicDs
                    foreach (KeyValuePair<TKey, DataSet> kv in new Dictionary<TKey, DataSet>(dicDs))
                    {
                        // Each dirty pair is queried outside the lock, over a copy of dicDs so the
                        // assignments into dicDs do not disturb the enumeration. A null result for
                        // any pair cancels the whole merge, and the call returns null.
                        DataSet ds = _ds(iItemId, kv.Key, PK2);

                        if (ds == null)
                        {
                            bSuccess = false;
                        }

                        dicDs[kv.Key] = ds;
                    }

                    if (bSuccess)
                    {

                        //load to cash
                        _Locker[iItemId].Enter_Write();
                        try
                        {
                            foreach (KeyValuePair<TKey, DataSet> kv in dicDs)
                            {
                                // A pair whose query returns no rows gets no call to _Clean and
                                // keeps its flag as it was.
                                foreach (DataRow dr in kv.Value.Tables[0].Rows)
                                {

                                    _Clean(iItemId, kv.Key, PK2, dr);
                                }

                            }
                        }
                        catch (Exception ex)
                        {
                            bSuccess = false;
                            CLogger.LogErr("KeyKey2ValueTbl.23", ex);
                        }
                        _Locker[iItemId].Exit_Write();

                    }
                }

            }
            //return value
            if (bSuccess)
            {
                _Locker[iItemId].Enter_Read("");

                try
                {
                    List<T> tmpList = new List<T>();
                    // The same node objects are reached through the PK2 group as through _Data, so
                    // values refreshed in this merge are the ones copied out here.
                    foreach (DataNode2Keys<T, TKey, TKey2> oNode2Keys in _Indx[iItemId][PK2].lst.Values)
                    {
                        tmpList.Add(oNode2Keys.Value);
                    }
                    lst = Copy(tmpList);
                }
                catch (Exception ex)
                {
                    bSuccess = false;
                    CLogger.LogErr("KeyKey2ValueTbl.113", ex);
                }
                _Locker[iItemId].Exit_Read();

            }

            if (!bSuccess)
            {
                return null;
            }

            return lst;

        }

        /// <summary>
        /// Whole-item read. A hit needs _ItemIsClean set and each PK group clean. Groups that are
        /// not clean are collected so only those PKs are reloaded through _ds(item, PK). Otherwise
        /// the whole item is queried with _ds(item) and merged by Clean(item, ds), which sets
        /// _ItemIsClean. The list itself is produced by _RetVal under a read lock.
        /// </summary>
        public List<T> Get(short iItemId)
        {
            bool bCache = false;
            bool bSuccess = true;
            List<T> lst = null;
            Dictionary<TKey, DataSet> dicDs = new Dictionary<TKey, DataSet>();

            LockerAdd(iItemId, ref _Locker);

            if (_bTrustCache)
            {
                _Locker[iItemId].Enter_Read("KeyKey2ValueTbl5");
                try
                {
                    // Both entries must exist before the flag is read, since either can be absent
                    // for an item that has never been loaded whole.
                    if (_ItemIsClean.ContainsKey(iItemId) && _Data.ContainsKey(iItemId))
                    {

                        if (_ItemIsClean[iItemId])
                        {
                            bCache = true;
                            foreach (KeyValuePair<TKey, CCache_Node<TKey2, BCDataNode2Keys<T, TKey, TKey2>>> kv in _Data[iItemId])
                            {
                                if (!kv.Value.bClean)
                                {
                                    bCache = false;
                                    // Example: PK groups 1 and 2 with only group 2 not clean give
                                    // dicDs {2: null}, and below only _ds(item, 2) is queried.
                                    dicDs.Add(kv.Key, null);

                                }
                            }

                        }
                        if (bCache)
                        {

                            lst = _RetVal(iItemId);

                        }
                    }

                }
                catch (Exception ex)
                {
                    bSuccess = false;
                    CLogger.LogErr("KeyKey2ValueTbl.21", ex);
                }
                _Locker[iItemId].Exit_Read();
                if (bSuccess && lst != null)
                {
                    return lst;
                }

            }

            //טעינה
            if (!bCache)
            {

                if (dicDs.Count == 0)
                {
                    //load from db
                    DataSet ds = _ds(iItemId);
                    // Errors from the merge are logged and make the call return null.
                    _Locker[iItemId].Enter_Write();
                    try
                    {
                        Clean(iItemId, ds);
                    }
                    catch (Exception ex)
                    {
                        bSuccess = false;
                        CLogger.LogErr("KeyKey2ValueTbl.22", ex);
                    }
                    _Locker[iItemId].Exit_Write();
                }
                else
                {
                    //add clean Keys to dicDs
                    foreach (KeyValuePair<TKey, DataSet> kv in new Dictionary<TKey, DataSet>(dicDs))
                    {
                        // Each stale PK is queried on its own, outside the lock, over a copy of
                        // dicDs so assigning into it does not disturb the loop.
                        dicDs[kv.Key] = _ds(iItemId, kv.Key);
                    }

                    //load to cash
                    _Locker[iItemId].Enter_Write();
                    try
                    {
                        foreach (KeyValuePair<TKey, DataSet> kv in dicDs)
                        {
                            // Clean(item, PK, ds) refreshes that PK's nodes and drops the ones
                            // that stayed dirty.
                            Clean(iItemId, kv.Key, kv.Value);
                        }
                    }
                    catch (Exception ex)
                    {
                        bSuccess = false;
                        CLogger.LogErr("KeyKey2ValueTbl.23", ex);
                    }
                    _Locker[iItemId].Exit_Write();
                }

            }
            //return value
            _Locker[iItemId].Enter_Read("KeyKey2ValueTbl6");
            try
            {

                lst = _RetVal(iItemId);

            }
            catch (Exception ex)
            {
                bSuccess = false;
                CLogger.LogErr("KeyKey2ValueTbl.24", ex);
            }

            _Locker[iItemId].Exit_Read();

            if (!bSuccess)
            {
                return null;
            }

            return lst;

        }

        private List<T> _RetVal(short iItemId)
        {
            return null;
        }

        /// <summary>
        /// Merges one PK's query result. Each row is keyed by PK and by its column 2 as TKey2, and
        /// then RemoveDirty drops every node under PK that the rows did not refresh. Get(item, PK)
        /// and Get(item) call it under the write lock.
        /// </summary>
        protected void Clean(short iItemId, TKey PK, System.Data.DataSet ds)
        {
            try
            {
                // No rows still creates an empty node for PK, with no item under it. This keeps an
                // empty result from triggering a new query on every call.
                if (ds.Tables[0].Rows.Count == 0)
                {
                    if (!_Data.ContainsKey(iItemId))
                    {
                        // The item's map is created first so the PK group can be added even when
                        // no row ever reached _Clean.
                        CCache_Locker.AddItemKey(_ItemKeySync, ref _Data, iItemId, new Dictionary<TKey, CCache_Node<TKey2, BCDataNode2Keys<T, TKey, TKey2>>>());
                    }
                    if (!_Data[iItemId].ContainsKey(PK))
                    {
                        _Data[iItemId].Add(PK, new CCache_Node<TKey2, BCDataNode2Keys<T, TKey, TKey2>>());
                    }
                }
                else
                {
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        // (TKey2)dr[2] unboxes the column value, so for value-type keys column 2
                        // must hold exactly a TKey2. A mismatch throws, is rethrown here, and is
                        // logged by the calling getter.
                        _Clean(iItemId, PK, (TKey2)dr[2], dr);
                    }
                }
                // Runs after the merge, so nodes refreshed by this result are already clean. With
                // no rows, every node under PK that was not clean is dropped.
                RemoveDirty(iItemId, PK);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Deletes every node under PK whose bClean is false, from both _Data and the matching
        /// _Indx group, keeping the two maps in step. Example: PK 5 holds PK2 1 and 2, node 2 was
        /// marked dirty, and the reload refreshed only node 1; node 2 is removed from
        /// _Data[item][5] and from _Indx[item][2].
        /// </summary>
        private void RemoveDirty(short iItemId, TKey PK)
        {
            // Keys are gathered first and removed in a second loop, so lst is not changed while it
            // is being enumerated.
            List<TKey2> lstDirty = new List<TKey2>();
            foreach (KeyValuePair<TKey2, BCDataNode2Keys<T, TKey, TKey2>> kv in _Data[iItemId][PK].lst)
            {
                if (!kv.Value.bClean)
                {
                    lstDirty.Add(kv.Key);
                }
            }
            foreach (TKey2 PK2 in lstDirty)
            {
                // The same node is also unlinked from the reverse index, so Get_ByPk2 no longer
                // returns it.
                _Data[iItemId][PK].lst.Remove(PK2);
                if (_Indx.ContainsKey(iItemId) && _Indx[iItemId].ContainsKey(PK2))
                {
                    _Indx[iItemId][PK2].lst.Remove(PK);
                }
            }
        }

        /// <summary>
        /// Merges one pair's result. With no rows, _Clean still runs with a null row, so the pair
        /// ends up with a node marked clean.
        /// </summary>
        protected void Clean(short iItemId, TKey PK, TKey2 PK2, System.Data.DataSet ds)
        {
            try
            {
                if (ds.Tables[0].Rows.Count == 0)
                {
                    _Clean(iItemId, PK, PK2, null);
                }
                else
                {
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        _Clean(iItemId, PK, PK2, dr);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Merges one PK2's result, taking each row's PK from column 1.
        /// </summary>
        protected void Clean(short iItemId, TKey2 PK2, System.Data.DataSet ds)
        {
            try
            {
                if (ds.Tables[0].Rows.Count == 0)
                {
                    // With no rows the reverse index gains an empty node for PK2, with no item
                    // under it.
                    if (!_Indx.ContainsKey(iItemId))
                    {
                        CCache_Locker.AddItemKey(_ItemKeySync, ref _Indx, iItemId, new Dictionary<TKey2, CCache_Node<TKey, BCDataNode2Keys<T, TKey, TKey2>>>());
                    }
                    if (!_Indx[iItemId].ContainsKey(PK2))
                    {
                        _Indx[iItemId].Add(PK2, new CCache_Node<TKey, BCDataNode2Keys<T, TKey, TKey2>>());
                    }
                }
                else
                {
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        _Clean(iItemId, (TKey)dr[1], PK2, dr);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Merges a whole-item result, reading both keys from columns 1 and 2 of each row. The
        /// item's flag is created as false if it is missing, and set true only after every row is
        /// merged. An exception part-way through is rethrown and leaves the flag unchanged.
        /// </summary>
        protected void Clean(short iItemId, System.Data.DataSet ds)
        {
            try
            {
                if (!_ItemIsClean.ContainsKey(iItemId))
                {
                    CCache_Locker.AddItemKey(_ItemKeySync, ref _ItemIsClean, iItemId, false);
                }

                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    dr[1].ToString();
                    TKey key = (TKey)dr[1];
                    _Clean(iItemId, (TKey)dr[1], (TKey2)dr[2], dr);
                }
                _ItemIsClean[iItemId] = true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Upserts one pair and returns its value. An existing node is reused; otherwise NewLine
        /// makes the value and one new node is added to both _Data[item][PK] and _Indx[item][PK2],
        /// creating either group if absent. The derived Clean(ref T, DataRow) then fills the value
        /// from the row, and only after that is the node marked clean, so a row that fails leaves
        /// the node's flag unset. Callers hold the item's write lock.
        /// </summary>
        protected T _Clean(short iItemId, TKey PK, TKey2 PK2, System.Data.DataRow dr)
        {

            try
            {

                T e;
                e = default(T);
                DataNode2Keys<T, TKey, TKey2> Node2Keys = null;
                bool bExist = false;

                if (!_Data.ContainsKey(iItemId))
                {
                    // Both per-item maps are created up front so the indexing below cannot miss
                    // the item.
                    CCache_Locker.AddItemKey(_ItemKeySync, ref _Data, iItemId, new Dictionary<TKey, CCache_Node<TKey2, BCDataNode2Keys<T, TKey, TKey2>>>());
                }
                if (!_Indx.ContainsKey(iItemId))
                {
                    CCache_Locker.AddItemKey(_ItemKeySync, ref _Indx, iItemId, new Dictionary<TKey2, CCache_Node<TKey, BCDataNode2Keys<T, TKey, TKey2>>>());
                }

                // Existence is checked in _Data only, because nodes are added to and removed from
                // both maps together.
                if (_Data[iItemId].ContainsKey(PK) && _Data[iItemId][PK].lst.ContainsKey(PK2))
                {
                    Node2Keys = (DataNode2Keys<T, TKey, TKey2>)_Data[iItemId][PK].lst[PK2];
                    e = Node2Keys.Value;
                    bExist = true;
                }

                if (!bExist)
                {
                    // The new value and its node are built first; the PK and PK2 groups are then
                    // added only where they do not exist yet.
                    e = NewLine(iItemId, PK, PK2);
                    Node2Keys = new DataNode2Keys<T, TKey, TKey2>(e, PK, PK2);

                    if (!_Data[iItemId].ContainsKey(PK))
                    {
                        _Data[iItemId].Add(PK, new CCache_Node<TKey2, BCDataNode2Keys<T, TKey, TKey2>>());


                    }

                    if (!_Indx[iItemId].ContainsKey(PK2))
                    {
                        _Indx[iItemId].Add(PK2, new CCache_Node<TKey, BCDataNode2Keys<T, TKey, TKey2>>());
                    }



                    //הצטרפות לניהול-1
                    _Data[iItemId][PK].lst.Add(PK2, Node2Keys);
                    //הצטרפות לניהול-2
                    _Indx[iItemId][PK2].lst.Add(PK, Node2Keys);




                }

                // Runs on an existing value too, so a reload overwrites a cached value in place.
                // dr is null when a pair query returned no rows.
                Clean(ref e, dr);
                Node2Keys.bClean = true;
                return e;

            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Flags one pair as stale so the next getter reloads it. A cached node just has bClean
        /// cleared. A pair that is not cached yet gets a placeholder node from NewLine, which
        /// _Clean has neither filled nor marked clean. This happens only if the item, its PK group
        /// or its PK2 group is flagged as loaded whole; otherwise each getter reloads that pair
        /// anyway. Does nothing when the cache is not trusted.
        /// </summary>
        public void MarkDirty(short iItemId, TKey PK, TKey2 PK2)
        {
            if (!_bTrustCache)
            {
                return;
            }

            bool exist = false;
            bool clean = false;
            bool PkClean = false;
            bool Pk2Clean = false;

            Exception exApplicationException = null;
            LockerAdd(iItemId, ref _Locker);

            // All four flags are read under one read lock, and that lock is released before any
            // write lock is taken.
            _Locker[iItemId].Enter_Read("KeyKey2ValueTbl6");
            try
            {
                if (_Data.ContainsKey(iItemId) && _Data[iItemId].ContainsKey(PK) && _Data[iItemId][PK].lst.ContainsKey(PK2))
                {
                    exist = true;
                }

                if (_ItemIsClean.ContainsKey(iItemId) && _ItemIsClean[iItemId])
                {
                    clean = true;
                }

                // PkClean and Pk2Clean are the group flags, which are set only by a full load of
                // that PK or PK2.
                if (_Data.ContainsKey(iItemId) && _Data[iItemId].ContainsKey(PK))
                {
                    PkClean = _Data[iItemId][PK].bClean;
                }

                if (_Indx.ContainsKey(iItemId) && _Indx[iItemId].ContainsKey(PK2))
                {
                    Pk2Clean = _Indx[iItemId][PK2].bClean;
                }



            }
            catch (Exception ex)
            {
                exApplicationException = ex;
            }

            _Locker[iItemId].Exit_Read();

            if (exApplicationException != null)
            {
                throw exApplicationException;
            }

            if (exist)
            {
                _Locker[iItemId].Enter_Write();
                try
                {
                    // Only the node flag changes, and its groups stay flagged clean. Because
                    // getters check every node inside a clean group, they still reload this pair.
                    _Data[iItemId][PK].lst[PK2].bClean = false;
                }
                catch (Exception ex)
                {
                    exApplicationException = ex;
                }
                _Locker[iItemId].Exit_Write();

                if (exApplicationException != null)
                {
                    throw exApplicationException;
                }

            }

            // Example: PK 4 is clean and holds only PK2 1, and MarkDirty(item, 4, 9) runs. exist
            // is false and PkClean is true, so a node for (4, 9) is built from NewLine and added
            // to _Data[item][4] and _Indx[item][9] without _Clean running on it.
            if ((!exist) && ((clean) | (PkClean) | (Pk2Clean)))
            {
                _Locker[iItemId].Enter_Write();
                try
                {
                    T value = NewLine(iItemId, PK, PK2);
                    DataNode2Keys<T, TKey, TKey2> Node2Keys = new DataNode2Keys<T, TKey, TKey2>(value, PK, PK2);

                    if (!_Data[iItemId].ContainsKey(PK))
                    {
                        _Data[iItemId].Add(PK, new CCache_Node<TKey2, BCDataNode2Keys<T, TKey, TKey2>>());
                    }

                    if (!_Indx[iItemId].ContainsKey(PK2))
                    {
                        _Indx[iItemId].Add(PK2, new CCache_Node<TKey, BCDataNode2Keys<T, TKey, TKey2>>());
                    }

                    //הצטרפות לניהול-1
                    _Data[iItemId][PK].lst.Add(PK2, Node2Keys);
                    //הצטרפות לניהול-2
                    _Indx[iItemId][PK2].lst.Add(PK, Node2Keys);
                }
                catch (Exception ex)
                {
                    exApplicationException = ex;
                }
                _Locker[iItemId].Exit_Write();

                if (exApplicationException != null)
                {
                    throw exApplicationException;
                }


            }


        }



    }
}
