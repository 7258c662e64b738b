/*
 * Caches, per item id, the activity-to-extra join rows loaded from the database, along with two
 * lookup indexes keyed by activity id and by extra id. Each read first calls CleanItem, which
 * reloads the item's rows through the DB interface whenever the cache is not trusted or the item's
 * clean flag is false. That reload rebuilds the row list and both indexes under the item's write
 * lock. Reads then take the read lock and return a new list built from the matching index entry.
 * Clear and MarkDirty reset an item so that the next read reloads it.
 */
using System;
using System.Collections.Generic;
using System.Data;                                                                                                                              
using EldeTro.Cache;
using EldeTro;

namespace GalvaRix.Cache
{
   //------
	public class CCache_ActivitiesJoinExtras : BCCache_ActivitiesJoinExtras
	{
		/// <summary>
		/// Database access used by CleanItem to fetch an item's rows on each reload.
		/// </summary>
		BCDBInterface _DBInterface;

      //------
      public CCache_ActivitiesJoinExtras(BCDBInterface a_DBInterface)
      {
	   	_DBInterface = a_DBInterface;
      }

      //------
      public override void Clear(short iItemId)
      {
			// Any exception is held here so the write lock is always released before it is
			// rethrown; this pattern repeats in every locked section below.
			Exception ex = null;

			LockerAdd(iItemId, ref _Locker);
         _Locker[iItemId].Enter_Write();
			try
			{
		      if (_Data.ContainsKey(iItemId))
		      {
                _Data[iItemId].Clear();
		      }
		      if (_Ix_ActivityId.ContainsKey(iItemId))
		      {
		           _Ix_ActivityId[iItemId].Clear();
		      }
		      if (_Ix_ExtraId.ContainsKey(iItemId))
		      {
		           _Ix_ExtraId[iItemId].Clear();
		      }
		      if (_IsClean.ContainsKey(iItemId))
		      {
		           // Clearing the flag makes the next Get_ call reload the item from the database
		           // instead of returning the emptied indexes.
		           _IsClean[iItemId] = false;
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

      //------
      public override List<bxActivitiesJoinExtras> Get_ByActivityId(short iItemId, short iActivityId)
      {
			Exception ex = null;
			List<bxActivitiesJoinExtras>  lst = null;

			// Makes sure the item's lock, containers and rows exist before the read lock is taken;
			// it also creates the lock that this method then uses.
			CleanItem(iItemId);
			_Locker[iItemId].Enter_Read("ActivitiesJoinExtras.1");
			try
			{
		      if (_Ix_ActivityId[iItemId].ContainsKey(iActivityId))
		      {
                 // The returned list is newly built and each element is constructed from the
                 // cached one, so callers get a separate list rather than the index's own.
                 lst = Copy(_Ix_ActivityId[iItemId][iActivityId].LinePoiters);
		      }
			}
			catch (Exception e)
			{
				ex = e;
			}
			_Locker[iItemId].Exit_Read();
			if (ex != null)
			{
				throw ex;
			}
			
         // An activity id with no rows gives an empty list, never null.
         if (lst != null)
         {
				return lst;
         }
			else
			{
			   return new List<bxActivitiesJoinExtras>();
			}
      }

      //------
      public override List<bxActivitiesJoinExtras> Get_ByExtraId(short iItemId, short iExtraId)
      {
			Exception ex = null;
			List<bxActivitiesJoinExtras>  lst = null;

			CleanItem(iItemId);
			_Locker[iItemId].Enter_Read("ActivitiesJoinExtras.2");
			try
			{
		      if (_Ix_ExtraId[iItemId].ContainsKey(iExtraId))
		      {
                 lst = Copy(_Ix_ExtraId[iItemId][iExtraId].LinePoiters);
		      }
			}
			catch (Exception e)
			{
				ex = e;
			}
			_Locker[iItemId].Exit_Read();
			if (ex != null)
			{
				throw ex;
			}
			
         if (lst != null)
         {
				return lst;
         }
			else
			{
			   return new List<bxActivitiesJoinExtras>();
			}
      }

      //------
      private void CleanItem(short iItemId)
      {
			Exception ex = null;
		
			Boolean bClean = true;
			// Stays false when the cache is not trusted, so every call then reloads from the
			// database.
			Boolean bIsClean = false;
			LockerAdd(iItemId, ref _Locker);
			if (_bTrustCache)
			{
				_Locker[iItemId].Enter_Read("ActivitiesJoinExtras.3");
				try
				{
					if (_IsClean.ContainsKey(iItemId))
					{
						bIsClean = _IsClean[iItemId];
					}
				}
				catch (Exception e)
				{
					ex = e;
                    // A failed flag check skips the reload, and the stored exception is rethrown
                    // below.
                    bClean = false;
				}
				_Locker[iItemId].Exit_Read();
			}
			if (bClean && !bIsClean)
			{
				// The query runs before the write lock is taken, so the lock is held only while
				// the containers are rebuilt.
				DataSet ds = _DBInterface.dsActivitiesJoinExtras(iItemId, 0);
				_Locker[iItemId].Enter_Write();
				try
				{
					Clean(iItemId, ds);
				}
				catch (Exception e)
				{
					ex = e;
					bClean = false;
				}
				_Locker[iItemId].Exit_Write();
			}
			if (ex != null)
			{
				throw ex;
			}
      }
      //------
      private void Clean(short iItemId, DataSet ds)
      {
         try
         {
            if (_Data.ContainsKey(iItemId))
            {
               _Data[iItemId].Clear();
               // Stays false until every row has been indexed, so if a row throws, the next read
               // reloads again.
               _IsClean[iItemId] = false;
               _Ix_ActivityId[iItemId].Clear();
               _Ix_ExtraId[iItemId].Clear();
            }
            else
            {
               // A first load for this item registers empty containers in all four maps through
               // the shared key lock.
               CCache_Locker.AddItemKey(_ItemKeySync, ref _Data, iItemId, new List<bxActivitiesJoinExtras>());
               CCache_Locker.AddItemKey(_ItemKeySync, ref _IsClean, iItemId, false);
               CCache_Locker.AddItemKey(_ItemKeySync, ref _Ix_ActivityId, iItemId, new Dictionary<Int16, CCache_Index<bxActivitiesJoinExtras>>());
               CCache_Locker.AddItemKey(_ItemKeySync, ref _Ix_ExtraId, iItemId, new Dictionary<Int16, CCache_Index<bxActivitiesJoinExtras>>());
            }
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
               _Clean(iItemId, dr);
            }
            _IsClean[iItemId] = true;
         }
         catch (Exception e)
         {
            throw e;
         }
      }
      //------
      private void _Clean(short iItemId, DataRow dr)
      {
         try
         {
            bxActivitiesJoinExtras tmp = null;
            tmp = new xActivitiesJoinExtras();
            Clean(ref tmp, dr);
            _Data[iItemId].Add(tmp);

            //  ActivityId
            if (!_Ix_ActivityId[iItemId].ContainsKey(tmp.iActivityId))
            {
               // Example: rows (activity 3, extra 7) and (3, 9) put both rows under activity key
               // 3, and one row each under extra keys 7 and 9.
               _Ix_ActivityId[iItemId].Add(tmp.iActivityId, new CCache_Index<bxActivitiesJoinExtras>());
            }
            // Both indexes and _Data hold the same row object, which is why reads return copies
            // instead of these lists.
            _Ix_ActivityId[iItemId][tmp.iActivityId].LinePoiters.Add(tmp);

            //  ExtraId
            if (!_Ix_ExtraId[iItemId].ContainsKey(tmp.iExtraId))
            {
               _Ix_ExtraId[iItemId].Add(tmp.iExtraId, new CCache_Index<bxActivitiesJoinExtras>());
            }
            _Ix_ExtraId[iItemId][tmp.iExtraId].LinePoiters.Add(tmp);
         }
         catch (Exception e1)
         {
            throw e1;
         }
      }
      //------
      private void Clean(ref bxActivitiesJoinExtras L, DataRow dr)
      {
        L.Fill(dr);
      }
      //------
      private bxActivitiesJoinExtras Copy(bxActivitiesJoinExtras ToCopy)
      {
         return new xActivitiesJoinExtras(ToCopy);
      }
		//------
		private List<bxActivitiesJoinExtras> Copy(List<bxActivitiesJoinExtras> lstToCopy)
		{
			List<bxActivitiesJoinExtras> lstReturn = new List<bxActivitiesJoinExtras>();
			foreach (var L in lstToCopy)
			{
				lstReturn.Add(new xActivitiesJoinExtras(L));
			}
			return lstReturn;
		}

      //
      //  when trusting the cache, a clean entry is marked dirty; always returns true
      //
		public override bool MarkDirty(short iItemId)
		{
			// do nothing if not trusting the cache.
			if (!_bTrustCache)
			{
				return true;
			}

			Exception ex = null;
			Boolean bContainsKey = false;
			Boolean bIsClean = true;
			LockerAdd(iItemId, ref _Locker);
			_Locker[iItemId].Enter_Read("ActivitiesJoinExtras.MarkDirty.1");
			try
			{
            if (_Data.ContainsKey(iItemId))
            {
               bContainsKey = true;
               bIsClean = _IsClean[iItemId];
            }
			}
			catch (Exception e)
			{
				ex = e;
			}
			_Locker[iItemId].Exit_Read();
			if (ex != null)
			{
				throw ex;
			}
			// Only an item that is loaded and currently flagged clean needs the write lock, so
			// MarkDirty on an unknown or already dirty item changes nothing.
			if (bContainsKey && bIsClean)
			{
				_Locker[iItemId].Enter_Write();
				try
				{
               _IsClean[iItemId] = false;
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
			return true;
		}
	} // class CCache_ActivitiesJoinExtras
} // end of namespace EZBrain.Cache 
