/*
 * Caches items from the database as CCache_xItems entries in _Data, keyed by item id, and keeps
 * each item's other rows in its Sons dictionary. Get serves a copy of a clean entry under that
 * id's read lock. Otherwise it loads the rows, fills the entry and its sons under the write lock
 * through Clean and _Clean, and reads a copy back. MarkDirty clears bClean and Sons on the item,
 * its given parent and its cached real parent, so the next Get reloads them. Per-id CCache_Locker
 * objects guard the entries, while lock(_Data) guards changes to the shared dictionary itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EldeTro;
using EldeTro.Cache;
using System.Data;


namespace GalvaRix.Cache
{
   /// <summary>
   /// This cached item type adds bClean, which Get checks to decide whether an entry may be served
   /// without reloading.
   /// </summary>
   public  class CCache_xItems : xItemx
    {
        /// <summary>
        /// Becomes true only after Fill succeeds for this entry, and goes back to false when
        /// MarkDirty resets the entry.
        /// </summary>
        public bool bClean = false;

        public override void Fill(DataRowView dr)
        {
            base.Fill(dr);
        }
    }//class CCache_xItems 
    public class CCache_Items : BCCache_Items
    {
        BCDBInterface _DBInterface;
        /// <summary>
        /// _Clean is the only code shown that adds entries here, and it always adds CCache_xItems,
        /// which the casts in Get and MarkDirty rely on.
        /// </summary>
        private Dictionary<short, bxItemx> _Data = new Dictionary<short, bxItemx>();
        /// <summary>
        /// Holds one locker per item id; each one is obtained through base.LockerAdd before it is
        /// indexed.
        /// </summary>
        private Dictionary<short, CCache_Locker> _Locker = new Dictionary<short, CCache_Locker>();

   
        public CCache_Items(BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
        }
        /// <summary>
        /// Removes only this id's entry. lock(_Data) is still taken because the locker guards a
        /// single id, while Remove changes the dictionary that all ids share.
        /// </summary>
        public override void Clear(short iItemId)
        {
            Exception _Exc = null;
            base.LockerAdd(iItemId, ref _Locker);
            _Locker[iItemId].Enter_Write();
            try
            {
                lock (_Data)
                {
                    if (_Data.ContainsKey(iItemId))
                        _Data.Remove(iItemId);
                }
            }
            catch (Exception err)
            {
                _Exc = err;
            }
            // The write lock is released before any stored exception is rethrown.
            _Locker[iItemId].Exit_Write();
            if (_Exc != null)
                throw _Exc;
        }

        //.................................................................................
        public override void MarkDirty(short iItemId, short iParentItemId)
        {
            // ---------------------------------
            if (!_bTrustCache)
                return;
            // ---------------------------------
            if (iParentItemId == 0)
                iParentItemId = iItemId;

            // Marks up to three entries dirty: the item, iParentItemId (the item itself when 0)
            // and the iRealParentItemId read from the item's own cached entry. Candidates are
            // gathered under read locks, keeping only cached entries whose bClean is true, and
            // each one is then reset under its write lock. Example: MarkDirty(5, 3), where entry 5
            // has iRealParentItemId 1, checks 5, 3 and 1. MarkDirty(5, 0) checks only 5.
            short iParentParentId = 0;
            Exception _Exc = null;

            short     iItemIdNow;

            List<short> lstItemToMark = new List<short>();
            
            base.LockerAdd(iItemId, ref _Locker);
            _Locker[iItemId].Enter_Read("Items.MarkDirty1");
            try
            {
                iItemIdNow = iItemId;
                if (_Data.ContainsKey(iItemIdNow) && ((CCache_xItems)(_Data[iItemIdNow])).bClean)
                    if (!lstItemToMark.Contains(iItemIdNow))
                        lstItemToMark.Add(iItemIdNow);

                // The grandparent id comes from the item's own entry, not the parent's, and stays
                // 0 when the item is not cached.
                if (_Data.ContainsKey(iItemId))
                    iParentParentId = _Data[iItemId].iRealParentItemId;        
            }
            catch (Exception err)
            {
                _Exc = err;
            }
            _Locker[iItemId].Exit_Read();
            if (_Exc != null)
                throw _Exc;
            //---------------------
            if ((iParentItemId > 0)
                && (iParentItemId != iItemId))
            {
                iItemIdNow = iParentItemId;
                base.LockerAdd(iItemIdNow, ref _Locker);
                _Locker[iItemIdNow].Enter_Read("Items.MarkDirty.1.2");
                try
                {
                    if (_Data.ContainsKey(iItemIdNow) && ((CCache_xItems)(_Data[iItemIdNow])).bClean)
                        if (!lstItemToMark.Contains(iItemIdNow))
                            lstItemToMark.Add(iItemIdNow);
                }
                catch (Exception err)
                {
                    _Exc = err;
                }
                _Locker[iItemIdNow].Exit_Read();
                if (_Exc != null)
                    throw _Exc;
            }

            // This step also requires the parent to differ from the item, so it never runs when
            // iParentItemId was passed as 0.
            if (iParentParentId > 0 && iParentParentId != iParentItemId && iParentItemId != iItemId)
            {
                iItemIdNow = iParentParentId;
                base.LockerAdd(iItemIdNow, ref _Locker);
                _Locker[iItemIdNow].Enter_Read("Items.MarkDirty.1.2");
                try
                {
                    if (_Data.ContainsKey(iItemIdNow) && ((CCache_xItems)(_Data[iItemIdNow])).bClean)
                        if (!lstItemToMark.Contains(iItemIdNow))
                            lstItemToMark.Add(iItemIdNow);
                }
                catch (Exception err)
                {
                    _Exc = err;
                }
                _Locker[iItemIdNow].Exit_Read();
                if (_Exc != null)
                    throw _Exc;
            }
            //----------------------------
            if (lstItemToMark.Count == 0)
                return;
            //----------------------------
            foreach(short i in lstItemToMark)
            {
                // LockerAdd was called above for every id in the list, so this lookup finds a
                // locker.
                _Locker[i].Enter_Write();
                try
                {
                    CCache_xItems _son = (CCache_xItems)_Data[i];
                    // Clearing bClean makes the next Get reload the item. Nulling Sons lets that
                    // reload build the son list anew instead of updating the old sons in place.
                    _son.bClean = false;
                    _son.Sons = null;
                }
                catch (Exception err)
                {
                    _Exc = err;
                }
                _Locker[i].Exit_Write();
                if (_Exc != null)
                    throw _Exc;
            }
            

        }
        //.................................................................................
        public override bxItemx Get(short iItemId)
        {
            // Returns a copy of the cached item, never the cached instance, or null when any step
            // fails. When the cache is trusted, a clean entry is returned at once; otherwise the
            // rows are loaded and applied, then the entry is copied under a new read lock.
            bool bIsOk = true;
            bool bFound = false;
            bxItemx L=null;

            base.LockerAdd(iItemId, ref _Locker);
            if (_bTrustCache)
            {
                _Locker[iItemId].Enter_Read("Items.1");
                try
                {
                    if (_Data.ContainsKey(iItemId))
                    {
                        bFound = ((CCache_xItems)(_Data[iItemId])).bClean;
                        if (bFound)
                            L = Copy(_Data[iItemId]);
                    }
                }
                catch
                {
                    bIsOk = false;
                }
                _Locker[iItemId].Exit_Read();
                if (L != null)
                    return L;
            }
            // Go to DB
            if (bIsOk && !bFound)
            {
                // With caching off, bFound stays false, so every call reloads the rows from the
                // database.
                DataView dv = _DBInterface.dsItems(iItemId).Tables[0].DefaultView;
                // Sorting by iParentItemId sets the order in which Clean applies the rows.
                dv.Sort = "iParentItemId";

                _Locker[iItemId].Enter_Write();
                try
                {
                    Clean(iItemId, dv);
                }
                catch
                {
                    bIsOk = false;
                }
                _Locker[iItemId].Exit_Write();
            }
            //get
            if (bIsOk)
            {
                _Locker[iItemId].Enter_Read("Items.2");
                try
                {
                    // _Clean always creates the entry, so after a successful load this key exists
                    // even when no rows came back.
                    L = Copy(_Data[iItemId]);
                }
                catch
                {
                    bIsOk = false;
                }
                _Locker[iItemId].Exit_Read();
            }

            if (!bIsOk)
                return null;
            return L;
        }

        /// <summary>
        /// Applies the view row by row. A row whose iItemId equals the requested id fills the item
        /// itself, and any other row fills one of its sons.
        /// </summary>
        private void Clean(short iItemId, DataView dv)
        {
            try
            {
                // With no rows, the item's own entry is still created and filled from a null row.
                if (dv.Count == 0)
                { this._Clean(iItemId, iItemId, null); }
                else
                {
                    for (int i = 0 ; i < dv.Count ; i++)
                        this._Clean(iItemId, Convert.ToInt16(dv[i]["iItemId"]), dv[i]);
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }
        /// <summary>
        /// Creates the item's entry if it is missing, then fills either that entry or the son keyed
        /// by iSonItemId, creating Sons and the son as needed. Only a row for the item itself sets
        /// the item's bClean. If the rows hold only sons, the entry stays unclean and the next Get
        /// loads again.
        /// </summary>
        private void _Clean(short iItemId,short iSonItemId, DataRowView dr)
        {
            try
            {
                bxItemx L;
                CCache_xItems L2 = null;

                // Adding to the dictionary is done under lock(_Data) as well as the caller's
                // per-id write lock, because the dictionary is shared across ids.
                lock (_Data)
                {
                    if (!_Data.ContainsKey(iItemId))
                    {
                        L2 = new CCache_xItems();
                        L2.iItemId = iItemId;
                        _Data.Add(iItemId, L2);
                    }

                    L = _Data[iItemId];
                }
                if (iSonItemId == iItemId)
                {
                    L2 = (CCache_xItems)L;
                    this.Clean(ref L2, dr);  
                }
                else
                {
                    if (L.Sons == null)
                        L.Sons = new Dictionary<short, bxItemx>();
                    // An existing son is refilled in place, so repeated loads update sons rather
                    // than duplicate them.
                    if (!L.Sons.ContainsKey(iSonItemId))
                    {
                        L2 = new CCache_xItems();
                        L2.iItemId = iSonItemId;

                        L.Sons.Add(L2.iItemId, L2);
                    }
                    L2 = (CCache_xItems)L.Sons[iSonItemId];
                    this.Clean(ref L2, dr);
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        // ......................................
        public override List<bxItemx> GetSons(short iItemId)
        {
             // The sons come from the copy that Get returned; an empty list is returned when it
             // has none.
             bxItemx L = this.Get(iItemId);
            if (L.Sons == null)
                return new List<bxItemx>();
            return L.Sons.Values.ToList();
        }
        // ......................................
        public override List<bxItemx> GetMe_n_Sons(short iItemId)
        {
            try
            {
                // Returns the item followed by its sons. If anything throws, including a null
                // result from Get, the exception is swallowed and null is returned.
                List<bxItemx> lstReturn = new List<bxItemx>();
                List<bxItemx> lstSons = null;

                bxItemx L = this.Get(iItemId);
                if (L.Sons != null)
                    lstSons = L.Sons.Values.ToList();

              

                lstReturn.Add( L);
                if (L.Sons != null)
                {
                    foreach (bxItemx L2 in lstSons)
                    {
                        lstReturn.Add(L2);
                    }
                }

                return lstReturn;
            }
            catch
            {
            }
            return null;
        }

        //...............................................
        #region Copy
        protected void Clean(ref CCache_xItems L, DataRowView dr)
        {
            // bClean is set only after Fill returns, so a row that fails to fill leaves the entry
            // unclean, and the exception goes back to the caller.
            try
            {
                L.Fill(dr);
                L.bClean = true;
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }
        /// <summary>
        /// The copy is a plain xItemx rather than a CCache_xItems, so callers never see the bClean
        /// flag.
        /// </summary>
        protected bxItemx Copy(bxItemx ToCopy)
        { return new xItemx(ToCopy); }
        protected List<bxItemx> Copy(List<bxItemx> lstToCopy)
        {
            List<bxItemx> lstReturn = new List<bxItemx>();
            foreach (bxItemx L in lstToCopy)
                lstReturn.Add((bxItemx)new xItemx(L));

            return lstReturn;
        }
        #endregion Copy

    }//class CCache_Items
}
