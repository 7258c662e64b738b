/*
 * Caches join records per item id and join type in memory, and answers lookups by full key, by
 * left id, by right id or by whole join type. Each record is stored once in _Data under its (join
 * type, left id, right id) tuple, and _Ix_LeftId and _Ix_RightId hold references to those same
 * objects, so a flag set through one path is seen through all three. Containers and records each
 * carry a bClean flag. A lookup answers from memory only when what it relies on is clean;
 * otherwise it queries _DBInterface outside any lock, refreshes the structures under the item's
 * write lock, then copies the result under a read lock. MarkDirty is how writers invalidate
 * entries so the next lookup reloads them, and callers receive new xtblJoins objects, never the
 * cached instances.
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
    /// Each method takes only the lock of the item id it works on, and all flags are read and
    /// written under that lock.
    /// </summary>
    public class CCache_tblJoins : BCCache_tblJoins
    {
        // Private Variables  
        private BCDBInterface _DBInterface;

        // CTors
        public CCache_tblJoins(BCDBInterface a_DBInterface) { _DBInterface = a_DBInterface; }

        // Overrides
        public override void MarkDirty(short iItemId, eJoinType_t eJoinType, int iLeftId, int iRightId)
        {
            // With an untrusted cache every lookup goes to the database, so there is nothing to
            // invalidate.
            if (!_bTrustCache) return;

            bool bExists = false;
            bool bDoRead = false;
            bool bDoUpdate = false;
            Exception Ex = null;
            // LockerAdd precedes the first _Locker[iItemId] access in every public method of this
            // class.
            LockerAdd(iItemId, ref _Locker);

            Tuple<eJoinType_t, int, int> key = new Tuple<eJoinType_t, int, int>(eJoinType, iLeftId, iRightId);
            // The decision is made under a read lock and acted on under a separate write lock;
            // exceptions are captured so the lock is released before they are rethrown.
            _Locker[iItemId].Enter_Read("tblJoins.MarkDirty.1");
            try
            {
                // With nothing cached for the item, no lookup can be served from memory, so there
                // is nothing to mark and the method returns.
                if (!_Data.ContainsKey(iItemId) && !_Ix_LeftId.ContainsKey(iItemId) && !_Ix_RightId.ContainsKey(iItemId)) bDoRead = true;
                else
                {
                    if (_Data.ContainsKey(iItemId) && _Data[iItemId].ContainsKey(eJoinType) && _Data[iItemId][eJoinType].lst.ContainsKey(key))
                        bExists = true;

                    // A key missing from a clean container would let a lookup trust that container
                    // and miss the new link. The placeholder added below is dirty, so the
                    // every-record-clean check fails and forces a reload. Example: the bucket for
                    // left id 7 is clean with (7,3) and (7,4); marking (7,9) adds a dirty record,
                    // and Get(item, type, 7) then queries the database.
                    if (!bExists)
                        if ((_Data.ContainsKey(iItemId) && _Data[iItemId].ContainsKey(eJoinType) && _Data[iItemId][eJoinType].bClean)
                            || (_Ix_LeftId.ContainsKey(iItemId) && _Ix_LeftId[iItemId].ContainsKey(eJoinType) && _Ix_LeftId[iItemId][eJoinType].ContainsKey(iLeftId) && _Ix_LeftId[iItemId][eJoinType][iLeftId].bClean)
                            || (_Ix_RightId.ContainsKey(iItemId) && _Ix_RightId[iItemId].ContainsKey(eJoinType) && _Ix_RightId[iItemId][eJoinType].ContainsKey(iRightId) && _Ix_RightId[iItemId][eJoinType][iRightId].bClean))
                            bDoUpdate = true;
                }
            }
            catch (Exception ex) { Ex = ex; }
            _Locker[iItemId].Exit_Read();
            if (Ex != null) throw Ex;
            if (bDoRead) return;

            // The existing record is set dirty and inactive in place; because the indexes point to
            // the same object, all three lookup paths see the change.
            if (bExists)
            {
                _Locker[iItemId].Enter_Write();
                try
                {
                    CCache_xtblJoins temp = (CCache_xtblJoins)_Data[iItemId][eJoinType].lst[key];
                    temp.bClean = false;
                    temp.bActive = false;
                }
                catch (Exception ex) { Ex = ex; }
                _Locker[iItemId].Exit_Write();
                if (Ex != null) throw Ex;
            }
            else if (bDoUpdate)
            {
                _Locker[iItemId].Enter_Write();
                try
                {
                    // The placeholder is inactive and dirty, so the result filters skip it until a
                    // reload fills it from a row.
                    CCache_xtblJoins update = new CCache_xtblJoins();

                    update.iItemId = iItemId;
                    update.iJoinType = Convert.ToInt16(eJoinType);
                    update.iLeftId = iLeftId;
                    update.iRightId = iRightId;
                    update.bActive = false;
                    update.bClean = false;

                    // AddToStruct indexes _Data[iItemId] directly, so the item entry has to exist
                    // first.
                    if (!_Data.ContainsKey(iItemId)) CCache_Locker.AddItemKey(_ItemKeySync, ref _Data, iItemId, new Dictionary<eJoinType_t, CCache_Node<Tuple<eJoinType_t, int, int>, bxtblJoins>>());
                    AddToStruct(iItemId, eJoinType, iLeftId, iRightId, update);
                }
                catch (Exception ex) { Ex = ex; }
                _Locker[iItemId].Exit_Write();
                if (Ex != null) throw Ex;
            }
        }
        /// <summary>
        /// Links a record into _Data and both indexes, creating any missing level on the way. Each
        /// add is guarded, so calling it again with the same object adds nothing, and an entry
        /// already stored under the key is kept, not replaced.
        /// </summary>
        private void AddToStruct(short iItemId, eJoinType_t eJoinType, int iLeftId, int iRightId, CCache_xtblJoins L)
        {
            try
            {
                Tuple<eJoinType_t, int, int> key = new Tuple<eJoinType_t, int, int>(eJoinType, iLeftId, iRightId);

                // Requires _Data[iItemId] to exist; every caller creates it beforehand.
                if (!_Data[iItemId].ContainsKey(eJoinType))
                    _Data[iItemId].Add(eJoinType, new CCache_Node<Tuple<eJoinType_t, int, int>, bxtblJoins>());
                if (!_Data[iItemId][eJoinType].lst.ContainsKey(key))
                    _Data[iItemId][eJoinType].lst.Add(key, L);

                if (!_Ix_LeftId.ContainsKey(iItemId))
                    CCache_Locker.AddItemKey(_ItemKeySync, ref _Ix_LeftId, iItemId, new Dictionary<eJoinType_t, Dictionary<int, CCache_Index<bxtblJoins>>>());
                if (!_Ix_LeftId[iItemId].ContainsKey(eJoinType))
                    _Ix_LeftId[iItemId].Add(eJoinType, new Dictionary<int, CCache_Index<bxtblJoins>>());
                if (!_Ix_LeftId[iItemId][eJoinType].ContainsKey(iLeftId))
                    _Ix_LeftId[iItemId][eJoinType].Add(iLeftId, new CCache_Index<bxtblJoins>());
                if (!_Ix_LeftId[iItemId][eJoinType][iLeftId].LinePoiters.Contains(L))
                    _Ix_LeftId[iItemId][eJoinType][iLeftId].LinePoiters.Add(L);

                if (!_Ix_RightId.ContainsKey(iItemId))
                    CCache_Locker.AddItemKey(_ItemKeySync, ref _Ix_RightId, iItemId, new Dictionary<eJoinType_t, Dictionary<int, CCache_Index<bxtblJoins>>>());
                if (!_Ix_RightId[iItemId].ContainsKey(eJoinType))
                    _Ix_RightId[iItemId].Add(eJoinType, new Dictionary<int, CCache_Index<bxtblJoins>>());
                if (!_Ix_RightId[iItemId][eJoinType].ContainsKey(iRightId))
                    _Ix_RightId[iItemId][eJoinType].Add(iRightId, new CCache_Index<bxtblJoins>());
                if (!_Ix_RightId[iItemId][eJoinType][iRightId].LinePoiters.Contains(L))
                    _Ix_RightId[iItemId][eJoinType][iRightId].LinePoiters.Add(L);
            }
            catch (Exception ex) { throw ex; }
        }
        /// <summary>
        /// Empties the join-type levels for one item under its write lock. The item keys and the
        /// lock stay, so later lookups find no containers and go to the database.
        /// </summary>
        public override void Clear(short iItemId)
        {
            Exception Ex = null;
            LockerAdd(iItemId, ref _Locker);

            _Locker[iItemId].Enter_Write();
            try
            {
                if (_Data.ContainsKey(iItemId)) _Data[iItemId].Clear();
                if (_Ix_LeftId.ContainsKey(iItemId)) _Ix_LeftId[iItemId].Clear();
                if (_Ix_RightId.ContainsKey(iItemId)) _Ix_RightId[iItemId].Clear();
            }
            catch (Exception ex) { Ex = ex; }
            _Locker[iItemId].Exit_Write();
            if (Ex != null) throw Ex;
        }

        /// <summary>
        /// Returns a copy of the record for the full key, or null if any step throws.
        /// </summary>
        public override bxtblJoins Get(short iItemId, eJoinType_t eJoinType, int iLeftId, int iRightId)
        {
            bool bSuccess = true;
            bool bValid = false;
            bxtblJoins RetVal = null;
            Tuple<eJoinType_t, int, int> key = new Tuple<eJoinType_t, int, int>(eJoinType, iLeftId, iRightId);
            LockerAdd(iItemId, ref _Locker);

            if (_bTrustCache)
            {
                _Locker[iItemId].Enter_Read("tblJoins.1");
                try
                {
                    // For a full-key lookup only the record's own flag counts; the container flags
                    // are not consulted.
                    if (_Data.ContainsKey(iItemId) && _Data[iItemId].ContainsKey(eJoinType) && _Data[iItemId][eJoinType].lst.ContainsKey(key) && ((CCache_xtblJoins)_Data[iItemId][eJoinType].lst[key]).bClean)
                    {
                        bValid = true;
                        RetVal = (bxtblJoins)Copy(_Data[iItemId][eJoinType].lst[key]);
                    }
                }
                catch { bSuccess = false; }
                _Locker[iItemId].Exit_Read();

                // If the cached read threw, bSuccess is false, the database is skipped too and the
                // method returns null.
                if (bSuccess && RetVal != null) return RetVal;
            }

            if (bSuccess && !bValid)
            {
                // The query runs before Enter_Write, so the write lock is held only while the
                // structures are refreshed.
                DataSet ds = _DBInterface.dsTblJoin_ByLeftId_n_RightId(iItemId, eJoinType, iLeftId, iRightId);
                _Locker[iItemId].Enter_Write();
                try { Clean(iItemId, eJoinType, iLeftId, iRightId, ds); }
                catch { bSuccess = false; }
                _Locker[iItemId].Exit_Write();
            }

            if (bSuccess)
            {
                _Locker[iItemId].Enter_Read("tblJoins.2");
                // No bActive filter applies here. When the database returns no row for a new key,
                // _Clean leaves a clean inactive record, so the caller gets a copy with bActive
                // false, not null.
                try { RetVal = Copy(_Data[iItemId][eJoinType].lst[key]); }
                catch { bSuccess = false; }
                _Locker[iItemId].Exit_Read();
            }

            if (!bSuccess) return null;
            else return RetVal;
        }
        /// <summary>
        /// Returns copies of the active links for one left id.
        /// </summary>
        public override List<bxtblJoins> Get(short iItemId, eJoinType_t eJoinType, int iLeftId)
        {
            bool bSuccess = true;
            bool bValid = false;
            List<bxtblJoins> RetVal = null;
            LockerAdd(iItemId, ref _Locker);

            if (_bTrustCache)
            {
                _Locker[iItemId].Enter_Read("tblJoins.3");
                try
                {
                    if (_Ix_LeftId.ContainsKey(iItemId) && _Ix_LeftId[iItemId].ContainsKey(eJoinType) && _Ix_LeftId[iItemId][eJoinType].ContainsKey(iLeftId))
                    {
                        // Either this bucket was loaded by a left-id reload or the whole join type
                        // was loaded by a full reload. In both cases every record in the bucket
                        // must still be clean, which is what MarkDirty breaks.
                        if (_Ix_LeftId[iItemId][eJoinType][iLeftId].bClean || _Data[iItemId][eJoinType].bClean)
                        {
                            bValid = true;
                            foreach (bxtblJoins L in _Ix_LeftId[iItemId][eJoinType][iLeftId].LinePoiters)
                                if (!((CCache_xtblJoins)L).bClean)
                                {
                                    bValid = false;
                                    break;
                                }
                        }
                        if (bValid) RetVal = _RetVal(iItemId, eJoinType, iLeftId);
                    }
                }
                catch { bSuccess = false; }
                _Locker[iItemId].Exit_Read();

                // RetVal is set only when validation passed and nothing threw.
                if (RetVal != null) return RetVal;
            }

            if (bSuccess && !bValid)
            {
                DataSet ds = _DBInterface.dsTblJoin_ByLeftId(iItemId, eJoinType, iLeftId);
                _Locker[iItemId].Enter_Write();
                // Clean marks the bucket's old records absent before the returned rows set them
                // again, so links missing from the database drop out of the result.
                try { Clean(iItemId, eJoinType, iLeftId, ds); }
                catch { bSuccess = false; }
                _Locker[iItemId].Exit_Write();
            }

            if (bSuccess)
            {
                _Locker[iItemId].Enter_Read("tblJoins.4");
                try { RetVal = _RetVal(iItemId, eJoinType, iLeftId); }
                catch { bSuccess = false; }
                _Locker[iItemId].Exit_Read();
            }

            if (!bSuccess) return null;
            else return RetVal;
        }

        /// <summary>
        /// Mirrors the left-id lookup, keyed by right id through _Ix_RightId, Clean_ByRightId and
        /// _RetVal_ByRightId.
        /// </summary>
        public override List<bxtblJoins> Get_ByRightId(short iItemId, eJoinType_t eJoinType, int iRightId)
        {
            bool bSuccess = true;
            bool bValid = false;
            List<bxtblJoins> RetVal = null;
            LockerAdd(iItemId, ref _Locker);

            if (_bTrustCache)
            {
                _Locker[iItemId].Enter_Read("tblJoins.3");
                try
                {
                    if (_Ix_RightId.ContainsKey(iItemId) && _Ix_RightId[iItemId].ContainsKey(eJoinType) && _Ix_RightId[iItemId][eJoinType].ContainsKey(iRightId))
                    {
                        if (_Ix_RightId[iItemId][eJoinType][iRightId].bClean || _Data[iItemId][eJoinType].bClean)
                        {
                            bValid = true;
                            foreach (bxtblJoins L in _Ix_RightId[iItemId][eJoinType][iRightId].LinePoiters)
                                if (!((CCache_xtblJoins)L).bClean)
                                {
                                    bValid = false;
                                    break;
                                }
                        }
                        if (bValid) RetVal = _RetVal_ByRightId(iItemId, eJoinType, iRightId);
                    }
                }
                catch { bSuccess = false; }
                _Locker[iItemId].Exit_Read();

                if (RetVal != null) return RetVal;
            }

            if (bSuccess && !bValid)
            {
                DataSet ds = _DBInterface.dsTblJoin_ByRightId(iItemId, eJoinType, iRightId);
                _Locker[iItemId].Enter_Write();
                try { Clean_ByRightId(iItemId, eJoinType, iRightId, ds); }
                catch { bSuccess = false; }
                _Locker[iItemId].Exit_Write();
            }

            if (bSuccess)
            {
                _Locker[iItemId].Enter_Read("tblJoins.4");
                try { RetVal = _RetVal_ByRightId(iItemId, eJoinType, iRightId); }
                catch { bSuccess = false; }
                _Locker[iItemId].Exit_Read();
            }

            if (!bSuccess) return null;
            else return RetVal;
        }
        /// <summary>
        /// Keeps records that are active, clean and have a right id above zero. Example: a bucket
        /// with (7,0) and (7,5), both active and clean, yields only (7,5). It reads the index
        /// without locking, so callers must hold the item's lock.
        /// </summary>
        public List<bxtblJoins> _RetVal(short iItemId, eJoinType_t eJoinType, int iLeftId)
        { return Copy((_Ix_LeftId[iItemId][eJoinType][iLeftId].LinePoiters.Where((item) => item.bActive && ((CCache_xtblJoins)item).bClean && item.iRightId > 0)).ToList()); }
        /// <summary>
        /// Same filter keyed by right id, requiring a left id above zero.
        /// </summary>
        public List<bxtblJoins> _RetVal_ByRightId(short iItemId, eJoinType_t eJoinType, int iRightId)
        { return Copy((_Ix_RightId[iItemId][eJoinType][iRightId].LinePoiters.Where((item) => item.bActive && ((CCache_xtblJoins)item).bClean && item.iLeftId > 0)).ToList()); }

        /// <summary>
        /// Returns copies of all active links of one join type for the item.
        /// </summary>
        public override List<bxtblJoins> Get(short iItemId, eJoinType_t eJoinType)
        {
            bool bSuccess = true;
            bool bValid = false;
            List<bxtblJoins> RetVal = null;
            LockerAdd(iItemId, ref _Locker);

            if (_bTrustCache)
            {
                _Locker[iItemId].Enter_Read("tblJoins.5");
                try
                {
                    if (_Data.ContainsKey(iItemId) && _Data[iItemId].ContainsKey(eJoinType))
                    {
                        // Only a full reload by join type sets this node flag; the left-id and
                        // right-id reloads leave it unchanged.
                        if (_Data[iItemId][eJoinType].bClean)
                        {
                            bValid = true;
                            foreach (bxtblJoins L in _Data[iItemId][eJoinType].lst.Values)
                                if (!((CCache_xtblJoins)L).bClean)
                                {
                                    bValid = false;
                                    break;
                                }

                        }
                        if (bValid) RetVal = _RetVal(iItemId, eJoinType);
                    }
                }
                catch { bSuccess = false; }
                _Locker[iItemId].Exit_Read();
            }

            if (bSuccess && RetVal != null) return RetVal;
            if (bSuccess && !bValid)
            {
                DataSet ds = _DBInterface.dsTblJoin(iItemId, eJoinType);
                _Locker[iItemId].Enter_Write();
                try { Clean(iItemId, eJoinType, ds); }
                catch { bSuccess = false; }
                _Locker[iItemId].Exit_Write();
            }

            if (bSuccess)
            {
                _Locker[iItemId].Enter_Read("tblJoins.6");
                try { RetVal = _RetVal(iItemId, eJoinType); }
                catch { bSuccess = false; }
                _Locker[iItemId].Exit_Read();
            }

            if (!bSuccess) return null;
            else return RetVal;
        }
        /// <summary>
        /// Unlike the index variants it does not test bClean per record. The caller reaches it only
        /// after finding every record clean or after Clean(item, type) has set them all clean.
        /// </summary>
        private List<bxtblJoins> _RetVal(short iItemId, eJoinType_t eJoinType)
        { return Copy((_Data[iItemId][eJoinType].lst.Values.ToList().Where((item) => item.bActive && item.iRightId > 0)).ToList()); }

        // Privates
        private void Clean(short iItemId, eJoinType_t eJoinType, int iLeftId, int iRightId, DataSet ds)
        {
            // With no rows the record is only marked clean; with rows, only the first row is used.
            try
            {
                if (ds.Tables[0].Rows.Count == 0) _Clean(iItemId, eJoinType, iLeftId, iRightId, null);
                else
                {
                    DataRow dr = ds.Tables[0].Rows[0];
                    _Clean(iItemId, eJoinType, iLeftId, iRightId, dr);
                }
            }
            catch (Exception ex) { throw ex; }
        }
        /// <summary>
        /// Keeps links that a reload no longer returns as clean inactive records; the rows it
        /// returns set their flags again.
        /// </summary>
        private static void MarkAbsent(IEnumerable<bxtblJoins> lst)
        {
            // The casts require every entry to be a CCache_xtblJoins, as every record this class
            // creates is.
            foreach (bxtblJoins O in lst)
            {
                ((CCache_xtblJoins)O).bActive = false;
                ((CCache_xtblJoins)O).bClean = true;
            }
        }
        private void Clean(short iItemId, eJoinType_t eJoinType, int iLeftId, DataSet ds)
        {
            try
            {
                // Links for this left id that the query no longer returns are absent, so they are
                // kept as clean inactive records; returned rows set their flags again below.
                if (_Ix_LeftId.ContainsKey(iItemId) && _Ix_LeftId[iItemId].ContainsKey(eJoinType) && _Ix_LeftId[iItemId][eJoinType].ContainsKey(iLeftId))
                    MarkAbsent(_Ix_LeftId[iItemId][eJoinType][iLeftId].LinePoiters);

                // Each key combines the requested left id with the row's right id.
                foreach (DataRow dr in ds.Tables[0].Rows)
                    _Clean(iItemId, eJoinType, iLeftId, Convert.ToInt32(dr["iRightId"]), dr);

                // The bucket is created even when the query returns no rows, so its clean flag
                // records that the left id has no links and the next lookup does not query again.
                if (!_Ix_LeftId.ContainsKey(iItemId)) CCache_Locker.AddItemKey(_ItemKeySync, ref _Ix_LeftId, iItemId, new Dictionary<eJoinType_t, Dictionary<int, CCache_Index<bxtblJoins>>>());
                if (!_Ix_LeftId[iItemId].ContainsKey(eJoinType)) _Ix_LeftId[iItemId].Add(eJoinType, new Dictionary<int, CCache_Index<bxtblJoins>>());
                if (!_Ix_LeftId[iItemId][eJoinType].ContainsKey(iLeftId)) _Ix_LeftId[iItemId][eJoinType].Add(iLeftId, new CCache_Index<bxtblJoins>());

                _Ix_LeftId[iItemId][eJoinType][iLeftId].bClean = true;
            }
            catch (Exception ex) { throw ex; }
        }
        private void Clean_ByRightId(short iItemId, eJoinType_t eJoinType, int iRightId, DataSet ds)
        {
            try
            {
                // Same absent-marking as the left-id reload, over the right-id bucket.
                if (_Ix_RightId.ContainsKey(iItemId) && _Ix_RightId[iItemId].ContainsKey(eJoinType) && _Ix_RightId[iItemId][eJoinType].ContainsKey(iRightId))
                    MarkAbsent(_Ix_RightId[iItemId][eJoinType][iRightId].LinePoiters);

                foreach (DataRow dr in ds.Tables[0].Rows)
                    _Clean(iItemId, eJoinType, Convert.ToInt32(dr["iLeftId"]), iRightId, dr);

                // As in the left-id reload, an empty result still leaves a clean bucket.
                if (!_Ix_RightId.ContainsKey(iItemId)) CCache_Locker.AddItemKey(_ItemKeySync, ref _Ix_RightId, iItemId, new Dictionary<eJoinType_t, Dictionary<int, CCache_Index<bxtblJoins>>>());
                if (!_Ix_RightId[iItemId].ContainsKey(eJoinType)) _Ix_RightId[iItemId].Add(eJoinType, new Dictionary<int, CCache_Index<bxtblJoins>>());
                if (!_Ix_RightId[iItemId][eJoinType].ContainsKey(iRightId)) _Ix_RightId[iItemId][eJoinType].Add(iRightId, new CCache_Index<bxtblJoins>());

                _Ix_RightId[iItemId][eJoinType][iRightId].bClean = true;
            }
            catch (Exception ex) { throw ex; }
        }
        /// <summary>
        /// Full reload for a join type. Existing records are first marked absent, the returned rows
        /// set theirs again, and the node flag is set so lookups by join type, left id or right id
        /// can trust it.
        /// </summary>
        private void Clean(short iItemId, eJoinType_t eJoinType, DataSet ds)
        {
            try
            {
                if (!_Data.ContainsKey(iItemId)) CCache_Locker.AddItemKey(_ItemKeySync, ref _Data, iItemId, new Dictionary<eJoinType_t, CCache_Node<Tuple<eJoinType_t, int, int>, bxtblJoins>>());
                if (_Data[iItemId].ContainsKey(eJoinType))
                    MarkAbsent(_Data[iItemId][eJoinType].lst.Values);
                foreach (DataRow dr in ds.Tables[0].Rows)
                    _Clean(iItemId, eJoinType, Convert.ToInt32(dr["iLeftId"]), Convert.ToInt32(dr["iRightId"]), dr);

                // Needed for a join type with no rows, so the clean flag has a node to live on.
                if (!_Data[iItemId].ContainsKey(eJoinType)) _Data[iItemId].Add(eJoinType, new CCache_Node<Tuple<eJoinType_t, int, int>, bxtblJoins>());
                _Data[iItemId][eJoinType].bClean = true;
            }
            catch (Exception ex) { throw ex; }
        }

        /// <summary>
        /// Finds or creates the record for one key, fills it from dr and links it into both
        /// indexes.
        /// </summary>
        private void _Clean(short iItemId, eJoinType_t eJoinType, int iLeftId, int iRightId, DataRow dr)
        {
            try
            {
                Tuple<eJoinType_t, int, int> key = new Tuple<eJoinType_t, int, int>(eJoinType, iLeftId, iRightId);
                CCache_xtblJoins L = null;

                if (!_Data.ContainsKey(iItemId)) CCache_Locker.AddItemKey(_ItemKeySync, ref _Data, iItemId, new Dictionary<eJoinType_t, CCache_Node<Tuple<eJoinType_t, int, int>, bxtblJoins>>());
                if (!_Data[iItemId].ContainsKey(eJoinType)) _Data[iItemId].Add(eJoinType, new CCache_Node<Tuple<eJoinType_t, int, int>, bxtblJoins>());
                // The existing object is reused so the index lists that reference it stay valid.
                if (_Data[iItemId][eJoinType].lst.ContainsKey(key)) L = (CCache_xtblJoins)_Data[iItemId][eJoinType].lst[key];
                else
                {
                    // A new record starts inactive and dirty; Clean(ref L, dr) below sets bClean
                    // and, when dr is given, the fields.
                    L = new CCache_xtblJoins();
                    L.iItemId = iItemId;
                    L.iJoinType = Convert.ToInt16(eJoinType);
                    L.iLeftId = iLeftId;
                    L.iRightId = iRightId;
                    L.bActive = false;
                    L.bClean = false;
                    _Data[iItemId][eJoinType].lst.Add(key, L);
                }

                Clean(ref L, dr);
                // The record is already in _Data at this point, so only the index links are added.
                AddToStruct(iItemId, eJoinType, iLeftId, iRightId, L);
            }
            catch (Exception ex) { throw ex; }
        }
        private void Clean(ref CCache_xtblJoins L, DataRow dr)
        {
            try
            {
                // bClean is set even for a null row, which is how an empty result is recorded for
                // a full key.
                L.bClean = true;
                if (dr != null)
                {
                    // The row overwrites the record's id fields; the dictionary key it is stored
                    // under is not changed.
                    L.iItemId       = Convert.ToInt16(dr["iItemId"]       );
                    L.iJoinType     = Convert.ToInt16 (dr["iJoinType"]    );
                    L.iLeftId       = Convert.ToInt32 (dr["iLeftId"]      );
                    L.iRightId      = Convert.ToInt32 (dr["iRightId"]     );
                    // A null bActive column counts as active, and a null sText becomes an empty
                    // string.
                    L.bActive       = (dr.IsNull("bActive") ? true : Convert.ToBoolean  (dr["bActive"]));
                    L.sText         = (dr.IsNull("sText"   ) ? ""  : dr["sText"].ToString()     );
                }
            }
            catch (Exception ex) { throw ex; }
        }
        /// <summary>
        /// Callers receive a new xtblJoins built from the cached record instead of the cached
        /// object itself.
        /// </summary>
        private bxtblJoins Copy(bxtblJoins ToCopy)
        { return new xtblJoins(ToCopy); }
        /// <summary>
        /// Builds a new list of new objects, so changing the returned list leaves the cache
        /// untouched.
        /// </summary>
        private List<bxtblJoins> Copy(List<bxtblJoins> lstToCopy)
        {
            List<bxtblJoins> RetVal = new List<bxtblJoins>();
            foreach (bxtblJoins L in lstToCopy)
                RetVal.Add(new xtblJoins(L));
            return RetVal;
        }
    }
}
