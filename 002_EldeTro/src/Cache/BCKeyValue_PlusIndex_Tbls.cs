/*
 * Keeps, for each item id, a second index from calendar day to the cached nodes listed for that
 * day, on top of the key-to-node store held in _Data. Get serves a day's values from that index
 * when the cache is trusted and both the day's entry and each node in it are flagged clean.
 * Otherwise it loads rows through the derived class's _ds, rebuilds the day with Clean and _Clean,
 * and reads the list again. _Clean creates or refreshes one node per row and moves it from the
 * list of its previously recorded day to the new day's list. The MarkDirty overloads and Clear
 * reset flags or empty the index so a later Get reloads; public methods work under the item's
 * entry in _Locker, and Clean and _Clean take no lock because Get calls them while holding the
 * write lock.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace EldeTro.Cache
{
    public abstract class BCKeyValue_PlusIndex_Tbls<TKey, T> : BCCache_KeyValueTbl<TKey, T>
    {
        /// <summary>
        /// Per item id, maps a day to an index object whose LinePoiters list holds the nodes
        /// recorded for that day and whose bClean flag is set after a full rebuild and cleared by
        /// MarkDirty. Get passes dtDate.Date, so the keys it creates carry no time of day.
        /// </summary>
        protected Dictionary<Int16, Dictionary<DateTime, CCache_Index<BCDataNode<T, TKey>>>> _Ix_dtDate = new Dictionary<Int16, Dictionary<DateTime, CCache_Index<BCDataNode<T, TKey>>>>();

        /// <summary>
        /// Supplies the rows for one item and day. Get calls it before taking the write lock, and
        /// Clean reads only Tables[0], taking each row's key from column index 1.
        /// </summary>
        abstract protected DataSet _ds(Int16 iItemId, DateTime dtDate);

        /// <summary>
        /// Empties the day index of one item after base.Clear has run; the item's inner dictionary
        /// stays, and only its day entries go. Any exception is held in ex and rethrown only after
        /// Exit_Write, so the write lock is released first.
        /// </summary>
        public void Clear(Int16 iItemId)
        {
            base.Clear(iItemId);
            Exception ex=null;
            // The lines below index _Locker[iItemId] directly, so they rely on LockerAdd having
            // made an entry for the item.
            LockerAdd(iItemId, ref _Locker);
            _Locker[iItemId].Enter_Write();
            try
            {
                if (_Ix_dtDate.ContainsKey(iItemId))
                {
                    _Ix_dtDate[iItemId].Clear();
                }
            }
            catch (Exception ex1)
            {
                ex = ex1;
            }
            _Locker[iItemId].Exit_Write();
            if (ex != null)
                throw ex;
        }

        /// <summary>
        /// Returns copies of the values listed for one item on one day, or null when the cached
        /// read or the reload fails. Example: with _bTrustCache true and the day's entry and all of
        /// its nodes clean, the list comes from the index under the read lock and _ds is not
        /// called. If one node was marked dirty, bTestOccuranceOnce ends false and the day is
        /// reloaded.
        /// </summary>
        public List<T> Get(Int16 iItemId, DateTime dtDate)
        {
            // bTestOccuranceOnce ends true only when the cached list can be served as it is.
            // bTestOccurance turns false on any failure, and a false value makes the result null.
            bool bTestOccuranceOnce = false;
            bool bTestOccurance = true;
            // Drops the time of day so the key matches the ones stored in _Ix_dtDate: a value at
            // 14:30 becomes 00:00 of the same day.
            dtDate = dtDate.Date;
            List<T> ret = null;
            LockerAdd(iItemId, ref _Locker);
            // With an untrusted cache this block is skipped, bTestOccuranceOnce stays false, and
            // every call reloads through _ds.
            if (_bTrustCache)
            {
                _Locker[iItemId].Enter_Read("");
                try
                {
                    if (_Ix_dtDate.ContainsKey(iItemId) && _Ix_dtDate[iItemId].ContainsKey(dtDate))
                    {
                        // A clean day entry is not enough. MarkDirty can flag a node while leaving
                        // this day's entry untouched, so each listed node is checked as well.
                        bTestOccuranceOnce = _Ix_dtDate[iItemId][dtDate].bClean;
                        if (bTestOccuranceOnce)
                        {
                            bool bAllClean = true;
                            foreach (BCDataNode<T, TKey> node in _Ix_dtDate[iItemId][dtDate].LinePoiters)
                            {
                                if (!node.bClean)
                                {
                                    bAllClean = false;
                                    break;
                                }
                            }
                            if (!bAllClean)
                            {
                                bTestOccuranceOnce = false;
                            }
                        }
                        if (bTestOccuranceOnce)
                        {
                            List<T> tmp = new List<T>();
                            foreach (BCDataNode<T, TKey> node in _Ix_dtDate[iItemId][dtDate].LinePoiters)
                            {
                                tmp.Add(node.Value);
                            }
                            ret = Copy(tmp);
                        }
                    }
                }
                catch
                {
                    // If this happens after bTestOccuranceOnce became true, the reload below is
                    // skipped as well and Get returns null.
                    bTestOccurance = false;
                }
                // Exit_Read comes after the catch, so it runs whether or not the read threw.
                _Locker[iItemId].Exit_Read();
                if (bTestOccurance && ret != null)
                {
                    return ret;
                }
            }

            if (!bTestOccuranceOnce)
            {
                // Rows are fetched before the write lock is taken, so the lock is held only while
                // Clean rebuilds the index. An exception from _ds itself is not caught here and
                // leaves Get.
                DataSet ds = _ds(iItemId, dtDate);
                _Locker[iItemId].Enter_Write();
                try
                {
                    Clean(iItemId, dtDate, ds);
                }
                catch (Exception ex)
                {
                    bTestOccurance = false;
                    // A failed rebuild is logged and becomes a null result instead of an
                    // exception.
                    CLogger.LogErr("KeyValueTbl.2", ex);
                }
                _Locker[iItemId].Exit_Write();
            }
            // Reads the rebuilt list under a new read lock and copies it through Copy, the same
            // way the cached path does.
            if (bTestOccurance)
            {
                _Locker[iItemId].Enter_Read("");
                try
                {
                    List<T> tmp = new List<T>();
                    foreach (BCDataNode<T, TKey> node in _Ix_dtDate[iItemId][dtDate].LinePoiters)
                    {
                        tmp.Add(node.Value);
                    }
                    ret = Copy(tmp);
                }
                catch
                {
                    bTestOccurance = false;
                }
                _Locker[iItemId].Exit_Read();
            }
            if (!bTestOccurance)
            {
                return null;
            }
            return ret;
        }
        /// <summary>
        /// Rebuilds one day's list for an item from ds, creating the item's _ItemIsClean, _Data and
        /// _Ix_dtDate entries through CCache_Locker.AddItemKey when they are missing. The list is
        /// emptied first, then each row adds its node again through _Clean. bClean is set only
        /// after the last row, so a row that throws leaves the flag as it was. With zero rows, the
        /// day ends with an empty list flagged clean.
        /// </summary>
        protected void Clean(Int16 iItemId, DateTime dtDate, DataSet ds)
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
                if (!_Ix_dtDate.ContainsKey(iItemId))
                {
                    CCache_Locker.AddItemKey(_ItemKeySync, ref _Ix_dtDate, iItemId, new Dictionary<DateTime, CCache_Index<BCDataNode<T, TKey>>>());
                }
                if (!_Ix_dtDate[iItemId].ContainsKey(dtDate))
                {
                    _Ix_dtDate[iItemId].Add(dtDate, new CCache_Index<BCDataNode<T, TKey>>());
                }
                _Ix_dtDate[iItemId][dtDate].LinePoiters.Clear();
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    dr[1].ToString();
                    // The key is unboxed from column index 1 as TKey, so the column's stored type
                    // must be exactly TKey. An Int32 column with an Int16 TKey, or a DBNull key,
                    // throws InvalidCastException.
                    TKey PK = (TKey)(dr[1]);
                    _Clean(iItemId, (TKey)(dr[1]), dtDate, dr);
                }
                _Ix_dtDate[iItemId][dtDate].bClean = true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Creates or refreshes the node for PK from one row, places it in the list for dtDate's
        /// day, and returns the line that Clean(ref Line, dr) filled. Every node stored in _Data
        /// for the item must be a DataNode_Ix, or the cast below throws InvalidCastException.
        /// </summary>
        protected T _Clean(Int16 iItemId, TKey PK, DateTime dtDate, DataRow dr)
        {
            try
            {

                T Line;
                DataNode_Ix<T, TKey> TPK;
                DateTime dtPrevDate = Convert.ToDateTime("2001-01-01");
                if (!_Data.ContainsKey(iItemId))
                {
                    CCache_Locker.AddItemKey(_ItemKeySync, ref _Data, iItemId, new Dictionary<TKey, BCDataNode<T, TKey>>());
                }
                if (!_Data[iItemId].ContainsKey(PK))
                {
                    // A key seen for the first time gets a line from NewLine, wrapped together
                    // with its key and dtDate.
                    T NewLine = this.NewLine(iItemId, PK);
                    _Data[iItemId].Add(PK, new DataNode_Ix<T, TKey>(NewLine, PK, dtDate));
                }
                TPK = (DataNode_Ix<T, TKey>)_Data[iItemId][PK];
                dtPrevDate = TPK.dtDate;
                Line = TPK.Value;

                Clean(ref Line, dr);
                // The round trip through ToShortDateString keeps only the day, so a value at 14:30
                // becomes 00:00 and matches Get's keys.
                dtDate = Convert.ToDateTime(dtDate.ToShortDateString());
                if (!_Ix_dtDate.ContainsKey(iItemId))
                {
                    CCache_Locker.AddItemKey(_ItemKeySync, ref _Ix_dtDate, iItemId, new Dictionary<DateTime, CCache_Index<BCDataNode<T, TKey>>>());
                }

                if (!_Ix_dtDate[iItemId].ContainsKey(dtDate))
                {
                    _Ix_dtDate[iItemId].Add(dtDate, new CCache_Index<BCDataNode<T, TKey>>());
                }

                // When a row moves the key to another day, its node is first taken out of the old
                // day's list, so that day no longer lists it.
                if (dtPrevDate != dtDate) { Remove_Prev_Index(iItemId, TPK, dtPrevDate, dtDate); }
                TPK.dtDate = dtDate;

                // Skips the add when a node with the same key, compared as Int32, is already
                // listed. Clean empties the list first, so this only collapses repeated rows for
                // one key within ds.
                if (!_bIsExistsOn_Date_Index(iItemId, PK, dtDate))
                {
                    _Ix_dtDate[iItemId][dtDate].LinePoiters.Add(TPK);
                }

                // Clears the node's dirty state, which Get checks node by node.
                _Data[iItemId][PK].bClean = true;
                return Line;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Removes the first node in the item's dtPrev list whose key, converted with
        /// Convert.ToInt32, equals L's key. Nothing happens when the item, that day or a match is
        /// absent. Keys must convert to Int32: 7 held as Int16 matches 7 as Int32, and a key
        /// outside the Int32 range throws OverflowException.
        /// </summary>
        private void Remove_Prev_Index(Int16 iItemId, DataNode_Ix<T, TKey> L, DateTime dtPrev, DateTime dtDate)
        {
            try
            {
                if (_Ix_dtDate.ContainsKey(iItemId))
                {
                    int i = -1;
                    if (_Ix_dtDate[iItemId].ContainsKey(dtPrev))
                    {
                        for (int r = 0; r < _Ix_dtDate[iItemId][dtPrev].LinePoiters.Count && i == -1; r++)
                        {
                            if (Convert.ToInt32(((DataNode_Ix<T, TKey>)_Ix_dtDate[iItemId][dtPrev].LinePoiters[r]).Key) == Convert.ToInt32(L.Key))
                            {
                                i = r;
                            }
                        }
                        if (i > -1)
                        {
                            _Ix_dtDate[iItemId][dtPrev].LinePoiters.RemoveAt(i);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Scans the day's list, comparing keys as Int32 and stopping at the first match. The item
        /// and day entries must already exist or the indexer throws KeyNotFoundException; _Clean
        /// creates both before calling. Loading n rows into one day therefore costs about n²/2
        /// comparisons.
        /// </summary>
        private bool _bIsExistsOn_Date_Index(Int16 iItemId, TKey PK, DateTime dtDate)
        {
            bool bRet = false;
            for (int i = 0; bRet == false && i < _Ix_dtDate[iItemId][dtDate].LinePoiters.Count; i++)
            {
                if (Convert.ToInt32(_Ix_dtDate[iItemId][dtDate].LinePoiters[i].Key) == Convert.ToInt32(PK))
                {
                    bRet = true;
                }
            }
            return bRet;
        }


        /// <summary>
        /// Always throws a plain Exception; marking a key dirty goes through the overload with a
        /// date or the item-wide one.
        /// </summary>
        public void MarkDirty(Int16 iItemId, TKey PK)
        {
            throw new Exception();
        }

        /// <summary>
        /// Flags the node for PK and the entry for dtDate as dirty, so the next Get for that day
        /// reloads. Does nothing when the cache is untrusted or neither exists. dtDate is used as
        /// given, while the index keys carry no time of day, so a value with a time matches no day
        /// entry.
        /// </summary>
        public void MarkDirty(Int16 iItemId, TKey PK, DateTime dtDate)
        {
            if (!_bTrustCache)
                return;
            bool bExistsIn_Data = false;
            bool bExistsIn_Ix_dtDate = false;
            Exception ex = null;
            LockerAdd(iItemId, ref _Locker);
            _Locker[iItemId].Enter_Read("KeyValueTbl.MarkDirty1");
            try
            {
                if (_Data.ContainsKey(iItemId) && _Data[iItemId].ContainsKey(PK))
                    bExistsIn_Data = true;
                if (_Ix_dtDate.ContainsKey(iItemId) && _Ix_dtDate[iItemId].ContainsKey(dtDate))
                    bExistsIn_Ix_dtDate = true;

            }
            catch (Exception ex1)
            {
                ex = ex1;
            }
            _Locker[iItemId].Exit_Read();
            if (ex != null)
                throw ex;

            // Existence is checked under the read lock, and the write lock is taken only when
            // something needs flagging. The day entry is looked up again under the write lock.
            if (bExistsIn_Data || bExistsIn_Ix_dtDate)
            {
                _Locker[iItemId].Enter_Write();
                try
                {
                    if (bExistsIn_Data)
                        _Data[iItemId][PK].bClean = false;
                    if (_Ix_dtDate.ContainsKey(iItemId) && _Ix_dtDate[iItemId].ContainsKey(dtDate))
                        _Ix_dtDate[iItemId][dtDate].bClean = false;

                }
                catch (Exception ex1)
                {
                    ex = ex1;
                }
                _Locker[iItemId].Exit_Write();
                if (ex != null)
                    throw ex;

            }
        }
        /// <summary>
        /// Marks the whole item dirty: _ItemIsClean, every node in _Data and every day entry. It
        /// proceeds only when _Data holds the item, and day entries are flagged only if _Ix_dtDate
        /// also has it.
        /// </summary>
        public void MarkDirty(Int16 iItemId)
        {
            if (!_bTrustCache)
                return;
            bool bExists = false;
            Exception ex = null;
            LockerAdd(iItemId, ref _Locker);
            _Locker[iItemId].Enter_Read("KeyValueTbl.MarkDirty2");
            try
            {
                if (_Data.ContainsKey(iItemId))
                    bExists = true;

            }
            catch (Exception ex1)
            {
                ex = ex1;
            }
            _Locker[iItemId].Exit_Read();
            if (ex != null)
                throw ex;

            if (bExists)
            {
                _Locker[iItemId].Enter_Write();
                try
                {
                    _ItemIsClean[iItemId] = false;
                    foreach (TKey PK in _Data[iItemId].Keys.ToList())
                    {
                        _Data[iItemId][PK].bClean = false;
                    }
                    if (_Ix_dtDate.ContainsKey(iItemId))
                    {
                        foreach (CCache_Index<BCDataNode<T, TKey>> ix_dt in _Ix_dtDate[iItemId].Values)
                        {
                            ix_dt.bClean = false;
                        }
                    }

                }
                catch (Exception ex1)
                {
                    ex = ex1;
                }
                _Locker[iItemId].Exit_Write();
                if (ex != null)
                    throw ex;
            }
        }
    }
}
