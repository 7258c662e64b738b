/*
 * Holds sessions per item under string keys, with Set and Get guarded by a per-item reader/writer
 * lock from LockerAdd. Set first drops that item's entries whose dtClean is more than an hour old.
 * It then registers the item in _ItemIsClean and _Data if absent, stamps the value and stores it
 * marked clean. Get returns a copy of a clean entry, or null otherwise.
 */
using EldeTro;
using EldeTro.Cache;
using System;

namespace GalvaRix.Cache
{
    public class CCash_Session : BCache_Session
    {
        private BCDBInterface _DBInterface;

        public CCash_Session(BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
        }

        // Sessions live only in memory: there is no table to load them from, so the loads return
        // nothing and a missing key is a new empty session.
        protected override System.Data.DataSet _ds(short iItemId) { return null; }
        protected override System.Data.DataSet _ds(short iItemId, string PK) { return null; }
        protected override System.Data.DataSet _dsFirstTime(short iItemId) { return null; }
        protected override void Clean(ref bxSession L, System.Data.DataRow dr) { }
        public override bxSession NewLine(short iItemId, string PK) { return new xSession { iItemId = iItemId }; }
        protected override System.Collections.Generic.List<bxSession> Copy(System.Collections.Generic.List<bxSession> lstToCopy)
        {
            // ConvertAll applies the single-record Copy below to each element.
            return lstToCopy.ConvertAll(Copy);
        }

        protected override bxSession Copy(bxSession ToCopy)
        {
            // The returned record is built through the record's own NewMe and Copy rather than a
            // fixed concrete type.
            bxSession L = ToCopy.NewMe();
            L.Copy(ToCopy);
            return L;
        }

        public void Set(short iItemId, string PK, bxSession Value)
        {
            // The write lock covers the purge, the key registration and the store as one step.
            LockerAdd(iItemId, ref _Locker);
            _Locker[iItemId].Enter_Write();
            try
            {
                // The purge runs only for the item being set; stale sessions of other items stay
                // until a Set on that item.
                RemOldValues(iItemId);

                if (!_ItemIsClean.ContainsKey(iItemId))
                    CCache_Locker.AddItemKey(_ItemKeySync, ref _ItemIsClean, iItemId, false);

                if (!_Data.ContainsKey(iItemId))
                    CCache_Locker.AddItemKey(_ItemKeySync, ref _Data, iItemId, new System.Collections.Generic.Dictionary<string, BCDataNode<bxSession, string>>());

                // The stamp is taken on each Set, so the one-hour window counts from the last Set
                // of the key. Example: a session set at 10:00 is removed by the first Set on the
                // same item after 11:00.
                Value.dtClean = DateTime.Now;
                if (_Data[iItemId].ContainsKey(PK))
                    _Data[iItemId][PK].Value = Value;
                else
                    _Data[iItemId].Add(PK, new DataNode<bxSession, string>(Value, PK));

                // Get returns only nodes with bClean set, so this flag is what makes the stored
                // session visible.
                _Data[iItemId][PK].bClean = true;
                _ItemIsClean[iItemId] = true;
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed, and the write lock is still released below.
                CLogger.LogErr("KeyValueTbl.13.0", e);
            }
            _Locker[iItemId].Exit_Write();
        }

        private void RemOldValues(short iItemId)
        {
            // Keys are collected first and removed after the loop instead of during the
            // enumeration; the list is allocated only when something is stale.
            System.Collections.Generic.List<string> lstToRemove = null;

            if (_Data.ContainsKey(iItemId))
                foreach (System.Collections.Generic.KeyValuePair<string, BCDataNode<bxSession, string>> kpCur in _Data[iItemId])
                    if (kpCur.Value.Value.dtClean < DateTime.Now.AddHours(-1))
                    {
                        if (lstToRemove == null)
                            lstToRemove = new System.Collections.Generic.List<string>();
                        lstToRemove.Add(kpCur.Key);
                    }

            if (lstToRemove != null)
                foreach (string kToRemove in lstToRemove)
                    _Data[iItemId].Remove(kToRemove);
        }

        /// <summary>
        /// Null covers three cases: no entry, an entry not marked clean, and an exception during
        /// the read, which is logged.
        /// </summary>
        public bxSession Get(short iItemId, string PK)
        {
            bool bExists = false;
            bool success = true;
            bxSession ret = null;

            LockerAdd(iItemId, ref _Locker);
            _Locker[iItemId].Enter_Read("KeyValueTbl13");
            try
            {
                if (_Data.ContainsKey(iItemId) && _Data[iItemId].ContainsKey(PK) && _Data[iItemId][PK].bClean)
                {
                    bExists = true;
                    ret = Copy(_Data[iItemId][PK].Value);
                }
            }
            catch (Exception e)
            {
                success = false;
                CLogger.LogErr("KeyValueTbl.13", e);
            }
            _Locker[iItemId].Exit_Read();
            if (success && bExists)
                return ret;
            else return null;
        }


    }
}
