/*
 * Two-level cache: for each iItemId it keeps a dictionary of records by TKey, each wrapped in a
 * node with a bClean flag, and loads missing or dirty entries from DataSets supplied by the
 * subclass. Both Get overloads first try the cache under a per-item read lock. They then query the
 * database outside any lock, fill nodes under the write lock, and return copies made by Copy, so
 * callers never hold cached instances. MarkDirty flags keys or whole items for refetch. Get logs
 * failures and returns default or null, while Clear and MarkDirty rethrow.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace EldeTro.Cache
{
    public abstract class BCCache_KeyValueTbl<TKey, T> : BCCache_Table
    {
        /// <summary>
        /// Per iItemId, the record nodes by key; a node's bClean is set when it is filled and
        /// cleared by MarkDirty.
        /// </summary>
        protected Dictionary<short, Dictionary<TKey, BCDataNode<T, TKey>>> _Data = new Dictionary<short, Dictionary<TKey, BCDataNode<T, TKey>>>();
        /// <summary>
        /// Per iItemId, true once a full load through Clean(iItemId, DataSet) has finished, until
        /// MarkDirty(iItemId) or Clear resets it; Get(iItemId) serves from cache only while it is
        /// true.
        /// </summary>
        protected Dictionary<short, bool> _ItemIsClean = new Dictionary<short, bool>();
        /// <summary>
        /// One reader/writer lock per iItemId, created on demand by LockerAdd before any access.
        /// </summary>
        protected Dictionary<short, CCache_Locker> _Locker = new Dictionary<short, CCache_Locker>();
        /// <summary>
        /// Per iItemId: whether a default-key row was seen; absent until this property has loaded.
        /// </summary>
        System.Collections.Concurrent.ConcurrentDictionary<short, bool> _ZeroKeyExistsByItem = new System.Collections.Concurrent.ConcurrentDictionary<short, bool>();
        /// <summary>
        /// A single flag shared by all items, not per iItemId. It is null until Get(iItemId, PK)
        /// first runs with a trusted cache, then true whenever the last item checked had no cached
        /// rows.
        /// </summary>
        bool? _bFirstTime = null;

        #region Implement
        /// <summary>
        /// Subclass hooks: the three _ds overloads return DataSets for one key, a full item load
        /// and a first-time item load. Copy clones records handed to callers, and NewLine makes an
        /// empty record for a key. Clean(ref, row) fills a record and receives null when no single
        /// row was found.
        /// </summary>
        protected abstract DataSet _ds(short iItemId, TKey PK);
        protected abstract DataSet _ds(short iItemId);
        protected abstract DataSet _dsFirstTime(short iItemId);
        protected abstract T Copy(T ToCopy);
        protected abstract List<T> Copy(List<T> lstToCopy);
        public abstract T NewLine(short iItemId, TKey PK);
        protected abstract void Clean(ref T L, System.Data.DataRow dr);
        #endregion

        /// <summary>
        /// Clears one item under its write lock; any error is held until the lock is released and
        /// then rethrown. The item's keys in _Data and _ItemIsClean stay, so the next Get(iItemId)
        /// sees a not-clean item and reloads it fully.
        /// </summary>
        public override void Clear(short iItemId)
        {
            Exception ex = null;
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
            }
            catch (Exception e)
            {
                ex = e;
            }
            _Locker[iItemId].Exit_Write();
            if (ex != null)
            {
                throw ex;
            }
        }
        #region SyncWithDB
        /// <summary>
        /// Only int and short keys can count as zero; long, DateTime and string keys always give
        /// false.
        /// </summary>
        private bool IsZeroKey(TKey PK)
        {
            if (typeof(TKey) == typeof(int) || typeof(TKey) == typeof(short))
            {
                if (Convert.ToInt32(PK) == 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns a copy of the record for PK, or default(T) when any step failed; errors are
        /// logged, not thrown. A key with no single matching row still gets a record, built by
        /// NewLine and Clean with a null row, so later calls find it cached.
        /// </summary>
        public T Get(short iItemId, TKey PK)
        {
            bool bCache = false;
            bool bStable = true;
            T L = default(T);
            // Once a full load of this property has run and no zero-key row was seen, key 0 gets a
            // fresh NewLine without touching the lock or the database.
            bool bItemZeroKey;
            // The flag is false only after Get(iItemId) reloaded the item without a default-key
            // row; the first-time path below can only set it to true.
            if (_bFirstTime != null && IsZeroKey(PK) && _ZeroKeyExistsByItem.TryGetValue(iItemId, out bItemZeroKey) && !bItemZeroKey)
            {
                return NewLine(iItemId, PK);
            }

            LockerAdd(iItemId, ref _Locker);
            
            // With _bTrustCache false, the read path is skipped, _bFirstTime keeps its previous
            // value, and every call goes to the loading steps below.
            if (_bTrustCache)
            {
                _Locker[iItemId].Enter_Read("KeyValueTbl1");
                try
                {
                    _bFirstTime = !_Data.ContainsKey(iItemId) || _Data[iItemId].Count <= 0;
                    if (_Data.ContainsKey(iItemId) && _Data[iItemId].ContainsKey(PK) && _Data[iItemId][PK].bClean)
                    {
                        bCache = true;
                        L = Copy(_Data[iItemId][PK].Value);
                    }
                }
                catch (Exception e)
                {
                    bStable = false;
                    CLogger.LogErr("KeyValueTbl.11", e);
                }
                _Locker[iItemId].Exit_Read();
                if (bStable && bCache)
                {
                    return L;
                }
            }

            if (!bCache)
            {
                bool bHasPK = false;
                DataSet ds = null;
                // For an item with no cached rows, _dsFirstTime loads it in bulk instead of one
                // key; a null DataSet falls back to the single-key query.
                if (_bFirstTime == true)
                {
                    ds = _dsFirstTime(iItemId);
                }
                if (ds != null)
                {
                    _Locker[iItemId].Enter_Write();
                    try
                    {
                        // Rechecked under the write lock because another thread may have filled
                        // the item since the read lock was released; only the first filler runs
                        // the bulk Clean.
                        _bFirstTime = !_Data.ContainsKey(iItemId) || _Data[iItemId].Count <= 0;
                        if (_bFirstTime == true)
                        {
                            Clean(iItemId, ds);
                        }

                        // If the bulk load did not include PK, the single-key query below still
                        // runs.
                        bHasPK = _Data[iItemId].ContainsKey(PK);
                        // For value-type keys, this records that a default-key row, for example
                        // key 0, exists; it never resets the flag to false.
                        if(default(TKey) != null && _Data[iItemId].ContainsKey(default(TKey)))
                        {
                            _ZeroKeyExistsByItem[iItemId] = true;
                        }
                    }
                    catch (Exception e)
                    {
                        bStable = false;
                        CLogger.LogErr("KeyValueTbl.12.0", e);
                    }
                    _Locker[iItemId].Exit_Write();
                }

                if (!bHasPK || ds == null)
                {
                    // The DataSet is fetched outside the lock. Clean then stores the one matching
                    // row or, for zero or several rows, a record filled from a null row.
                    ds = _ds(iItemId, PK);
                    _Locker[iItemId].Enter_Write();
                    try
                    {
                        Clean(iItemId, PK, ds);
                    }
                    catch (Exception e)
                    {
                        bStable = false;
                        CLogger.LogErr("KeyValueTbl.12", e);
                    }
                    _Locker[iItemId].Exit_Write();
                }
            }

            _Locker[iItemId].Enter_Read("KeyValueTbl2");
            try
            {
                // If an earlier step failed before PK was stored, this lookup throws, is logged,
                // and the method returns default(T).
                L = Copy(_Data[iItemId][PK].Value);
            }
            catch (Exception e)
            {
                bStable = false;
                CLogger.LogErr("KeyValueTbl.13", e);
            }
            _Locker[iItemId].Exit_Read();
            if (!bStable)
            {
                return default(T);
            }
            else
            {
                return L;
            }
        }
        /// <summary>
        /// Returns copies of all records of an item, or null if any step failed. Example: if an
        /// item is fully loaded with keys 1, 2 and 3, MarkDirty(iItemId, 2) leads to one
        /// _ds(iItemId, 2) query. MarkDirty(iItemId) or Clear leads to a reload with _ds(iItemId).
        /// </summary>
        public List<T> Get(short iItemId)
        {
            bool bStable = true;
            bool bCache = false;
            List<T> lst = null;

            Dictionary<TKey, DataSet> dictMissingKeys = new Dictionary<TKey, DataSet>();

            LockerAdd(iItemId, ref _Locker);
            if (_bTrustCache)
            {
                _Locker[iItemId].Enter_Read("KeyValueTbl3");
                try
                {
                    // Only a fully loaded item is served from cache. Every node is still scanned,
                    // and any dirty key is queued for refetch, which cancels the cached answer.
                    if (_ItemIsClean.ContainsKey(iItemId) && _Data.ContainsKey(iItemId) && _ItemIsClean[iItemId])
                    {
                        bCache = true;
                        foreach (var x in _Data[iItemId])
                        {
                            if (!_Data[iItemId][x.Key].bClean)
                            {
                                bCache = false;
                                dictMissingKeys.Add(x.Key, null);
                            }
                        }
                    }

                    if (bCache)
                    {
                        List<T> lstT = new List<T>();
                        foreach (var x in _Data[iItemId].Values)
                        {
                            lstT.Add(x.Value);
                        }
                        lst = Copy(lstT);
                    }
                }
                catch (Exception e)
                {
                    bStable = false;
                    CLogger.LogErr("KeyValueTbl.1", e);
                }
                _Locker[iItemId].Exit_Read();
                if (bStable && bCache)
                {
                    return lst;
                }
            }

            if (!bCache)
            {
                // No dirty keys means the item is not fully loaded or the cache is not trusted, so
                // the whole item is queried; rows missing from the result keep their existing
                // cached nodes.
                if (dictMissingKeys.Count == 0)
                {
                    DataSet dsFromServer_Full = _ds(iItemId);
                    _Locker[iItemId].Enter_Write();
                    try
                    {
                        Clean(iItemId, dsFromServer_Full);
                        // Under the full reload this property's zero-key flag is overwritten by
                        // its result.
                        _ZeroKeyExistsByItem[iItemId] = default(TKey) != null && _Data[iItemId].ContainsKey(default(TKey));
                    }
                    catch (Exception e)
                    {
                        bStable = false;
                        CLogger.LogErr("KeyValueTbl.2", e);
                    }
                    _Locker[iItemId].Exit_Write();
                }
                else
                {
                    // Iterates a copy because the values of dictMissingKeys are replaced inside
                    // the loop; each dirty key costs one query, made outside the lock.
                    foreach (var x in new Dictionary<TKey, DataSet>(dictMissingKeys))
                    {
                        dictMissingKeys[x.Key] = _ds(iItemId, x.Key);
                    }
                    _Locker[iItemId].Enter_Write();
                    try
                    {
                        // A failure stops at the failing key; keys before it are already
                        // refreshed.
                        foreach (var x in dictMissingKeys)
                            Clean(iItemId, x.Key, x.Value);
                    }
                    catch (Exception e)
                    {
                        bStable = false;
                        CLogger.LogErr("KeyValueTbl.3", e);
                    }
                    _Locker[iItemId].Exit_Write();
                }
            }

            _Locker[iItemId].Enter_Read("");
            try
            {
                List<T> lstT = new List<T>();
                foreach (var x in _Data[iItemId].Values)
                {
                    lstT.Add(x.Value);
                }
                lst = Copy(lstT);
            }
            catch (Exception e)
            {
                bStable = false;
                CLogger.LogErr("KeyValueTbl.5", e);
            }
            _Locker[iItemId].Exit_Read();

            if (!bStable)
            {
                return null;
            }
            else
            {
                return lst;
            }
        }



        /// <summary>
        /// The caller must hold the write lock. Creates the item's containers on first use through
        /// CCache_Locker.AddItemKey with _ItemKeySync, then stores the single row of ds; zero or
        /// several rows fill the record from a null row.
        /// </summary>
        protected T Clean(short iItemId, TKey PK, DataSet ds)
        {
            try
            {
                if (!_ItemIsClean.ContainsKey(iItemId))
                {
                    CCache_Locker.AddItemKey(_ItemKeySync, ref _ItemIsClean, iItemId, false);
                }
                if (!_Data.ContainsKey(iItemId))
                {
                    CCache_Locker.AddItemKey(_ItemKeySync, ref _Data, iItemId, new Dictionary<TKey, BCDataNode<T, TKey>>());
                }

                if (ds.Tables[0].Rows.Count == 1)
                {
                    DataRow dr = ds.Tables[0].Rows[0];
                    return _Clean(iItemId, PK, dr);
                }
                return _Clean(iItemId, PK, null);
            }
            catch (Exception ce)
            {
                throw ce;
            }
        }
        /// <summary>
        /// The caller must hold the write lock. Fills or updates one node per row, taking the key
        /// from the second column, and marks the item fully loaded only after every row succeeded.
        /// </summary>
        protected void Clean(short iItemId, DataSet ds)
        {
            try
            {
                if (!_ItemIsClean.ContainsKey(iItemId))
                {
                    CCache_Locker.AddItemKey(_ItemKeySync, ref _ItemIsClean, iItemId, false);
                }
                if (!_Data.ContainsKey(iItemId))
                {
                    CCache_Locker.AddItemKey(_ItemKeySync, ref _Data, iItemId, new Dictionary<TKey, BCDataNode<T, TKey>>());
                }

                foreach (System.Data.DataRow dr in ds.Tables[0].Rows)
                {
                    string sPK = dr[1].ToString();
                    // Unboxing cast: dr[1] must hold exactly TKey, so an Int32 column for a short
                    // key throws InvalidCastException.
                    TKey PK = (TKey)dr[1];
                    _Clean(iItemId, (TKey)dr[1], dr);
                }
                _ItemIsClean[iItemId] = true;
            }
            catch (Exception ce)
            {
                throw ce;
            }
        }
        /// <summary>
        /// Reuses an existing node's record and refills it in place, or adds a NewLine record under
        /// PK; either way the node is then marked clean.
        /// </summary>
        protected T _Clean(short iItemId, TKey PK, System.Data.DataRow dr) // The caller need to take care of the lock
        {
            try
            {
                if (!_Data.ContainsKey(iItemId))
                {
                    CCache_Locker.AddItemKey(_ItemKeySync, ref _Data, iItemId, new Dictionary<TKey, BCDataNode<T, TKey>>());
                }
                T L;
                if (_Data[iItemId].ContainsKey(PK))
                {
                    L = _Data[iItemId][PK].Value;
                }
                else
                {
                    L = NewLine(iItemId, PK);
                    _Data[iItemId].Add(PK, new DataNode<T, TKey>(L, PK));
                }
                this.Clean(ref L, dr);
                _Data[iItemId][PK].bClean = true;
                return L;
            }
            catch (Exception ce)
            {
                throw ce;
            }
        }
        #endregion

        #region Cache
        /// <summary>
        /// Does nothing when the cache is not trusted. A cached PK is flagged for refetch; for a
        /// fully loaded item that lacks PK, a NewLine placeholder is added under PK.
        /// </summary>
        public void MarkDirty(short iItemId, TKey PK)
        {
            if (!_bTrustCache)
            {
                return;
            }
            bool bFound = false;
            bool bClean = false;

            Exception eMarkDirty = null;
            LockerAdd(iItemId, ref _Locker);
            _Locker[iItemId].Enter_Read("KeyValueTbl.MarkDirty1");
            try
            {
                if (_Data.ContainsKey(iItemId) && _Data[iItemId].ContainsKey(PK))
                {
                    bFound = true;
                }
                if (_ItemIsClean.ContainsKey(iItemId) && _ItemIsClean[iItemId])
                {
                    bClean = true;
                }
            }
            catch (Exception e)
            {
                eMarkDirty = e;
            }
            _Locker[iItemId].Exit_Read();

            if (eMarkDirty != null)
            {
                throw eMarkDirty;
            }

            if (bFound)
            {
                _Locker[iItemId].Enter_Write();
                try
                {
                    _Data[iItemId][PK].bClean = false;
                }
                catch (Exception e)
                {
                    eMarkDirty = e;
                }
                _Locker[iItemId].Exit_Write();
                if (eMarkDirty != null)
                {
                    throw eMarkDirty;
                }
            }

            if (!bFound && bClean)
            {
                _Locker[iItemId].Enter_Write();
                try
                {
                    // Rechecked under the write lock because Clear or MarkDirty may have run since
                    // the read lock was released; if another thread added PK meanwhile, Add throws
                    // and the exception is rethrown.
                    if (_ItemIsClean.ContainsKey(iItemId) && _ItemIsClean[iItemId])
                    {
                        T L = NewLine(iItemId, PK);
                        _Data[iItemId].Add(PK, new DataNode<T, TKey>(L, PK));
                    }
                }
                catch (Exception e)
                {
                    eMarkDirty = e;
                }
                _Locker[iItemId].Exit_Write();
                if (eMarkDirty != null)
                {
                    throw eMarkDirty;
                }
            }
        }
        /// <summary>
        /// Flags the item and each node dirty, so the next Get(iItemId) does a full reload and
        /// Get(iItemId, PK) refetches its key; an item with no cache entry is left alone.
        /// </summary>
        public void MarkDirty(short iItemId)
        {
            if (!_bTrustCache)
            {
                return;
            }
            bool bFound = false;

            Exception eMarkDirty = null;
            LockerAdd(iItemId, ref _Locker);
            _Locker[iItemId].Enter_Read("KeyValueTbl.MarkDirty2");
            try
            {
                if (_Data.ContainsKey(iItemId))
                {
                    bFound = true;
                }
            }
            catch (Exception e)
            {
                eMarkDirty = e;
            }
            _Locker[iItemId].Exit_Read();

            if (eMarkDirty != null)
            {
                throw eMarkDirty;
            }

            if (bFound)
            {
                _Locker[iItemId].Enter_Write();
                try
                {
                    _ItemIsClean[iItemId] = false;
                    // Walks a snapshot of the keys.
                    foreach (TKey PK in _Data[iItemId].Keys.ToList())
                    {
                        _Data[iItemId][PK].bClean = false;
                    }
                }
                catch (Exception e)
                {
                    eMarkDirty = e;
                }
                _Locker[iItemId].Exit_Write();
                if (eMarkDirty != null)
                {
                    throw eMarkDirty;
                }
            }
        }
        #endregion

    }
}
