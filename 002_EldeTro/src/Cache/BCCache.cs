/*
 * Provides the base types for a cache that keeps a locker object per item id. BCCache_Table holds
 * a table-wide CCache_Locker and uses it to add per-item lockers to a dictionary on demand,
 * checking under a read lock and then re-checking under a write lock. BCCache gathers the table
 * fields and applies Clear and bTrustCache to every table in lstCacheTables.
 */
using System;
using System.Collections.Generic;

namespace EldeTro.Cache
{
    public abstract class BCCache_Table
    {
        protected bool _bTrustCache = true;
        #region Methods
        /// <summary>
        /// Table-wide reader/writer lock that LockerAdd holds while it looks up or adds entries in
        /// the per-item locker dictionary.
        /// </summary>
        protected CCache_Locker _TblLocker = new CCache_Locker() ;
        // guards replacing a top-level item dictionary with an extended copy (CCache_Locker.AddItemKey)
        protected readonly object _ItemKeySync = new object();

        public bool bTrustCache
        {
            get { return _bTrustCache; }
            set { _bTrustCache = value; }
        }

        /// <summary>
        /// Each table supplies its own clearing of the data cached for one item id.
        /// </summary>
        public abstract void Clear( short iItemId );

        /// <summary>
        /// Makes sure tbl has a locker for iItemId; tbl is passed by ref because AddItemKey can
        /// replace it with an extended copy.
        /// </summary>
        protected void LockerAdd(short iItemId, ref Dictionary<short,CCache_Locker> tbl)
        {
            Exception Save = null;
            {
                bool bItemIdExist = false;
                _TblLocker.Enter_Read("LockerAdd");
                try
                {
                    if (tbl.ContainsKey(iItemId) == true) bItemIdExist = true; 
                }
                catch  { }
                // An exception thrown by the lookup above is swallowed, so bItemIdExist stays
                // false and the write path tries the lookup again.
                _TblLocker.Exit_Read();
                if (bItemIdExist) return;
                // Between Exit_Read and here another thread may add the same id, which is why the
                // key is checked again under the write lock.
                _TblLocker.Enter_Write();
                try
                {
                    if (tbl.ContainsKey(iItemId) == false)   // double check since the Lock.
                    {
                        // published as an extended copy: the lockers are read without _TblLocker
                        CCache_Locker.AddItemKey(_ItemKeySync, ref tbl, iItemId, new CCache_Locker());
                    }
                }
                catch (Exception e)
                {
                    // The exception is kept instead of rethrown at once, so that Exit_Write still
                    // runs and the write lock is not left held.
                    Save = e;
                }
                _TblLocker.Exit_Write();
                // The exception is raised only after the write lock has been released.
                if (Save != null) throw Save;
            }
        }

        #endregion
    }

    public abstract class BCCache
    {
        #region Fields
        public List<BCCache_Table> lstCacheTables;
        public BCCache_Clients Clients;
        public BCCache_Orders Orders;
        public BCCache_Activities Activities;
        public BCCache_ResLines ResLines;
        public BCCache_Adds Adds;
        public BCCache_ServiceWorkers ServiceWorkers;
        public BCCache_ActivitiesTypes ActivitiesTypes;
        public BCCache_ActvTreatTypes ActvTreatTypes;
        public BCCache_Users Users;
        public BCCache_ItemExtrasPriceList ItemExtrasPriceList;
        public BCCache_Items Items;
        public BCCache_ItemBranches ItemBranches;
        public BCCache_SubItems SubItems;
        public BCCache_tblSIRoomsNames tblSIRoomsNames;
        public BCCache_WorkersScheduler WorkersScheduler;
        public BCCache_tblJoins tblJoins;
        public BCCache_AddsMnged AddsMnged;
        public BCCache_Dictionary Dictionary;
        public BCCache_Params Params;
        public BCCache_ResLinesLines ResLinesLines;
        public BCCache_Agents Agents;
        public BCCache_ExtrasDepartments ExtrasDepartments;
        public BCCache_ActivitiesJoinExtras ActivitiesJoinExtras;
        public BCCache_PackageHeader PackageHeader;
        public BCache_PackageLines PackageLines;
        public BCCache_RoomReceptionInfo RoomReceptionInfo;
        public BCache_CleanTypes CleanTypes;
        public BCache_ItemOverBooking ItemOverBooking;
        public BCache_PriceLevels PriceLevels;
        public BCache_ResNightPrice ResNightPrice;
        public BCache_MealsPlan MealsPlan;
        public BCache_ItemPrice ItemPrice;
        public BCache_AddsMealsTiming AddsMealsTiming;
        public BCache_RoomsCleanTime RoomsCleanTime;
        public BCache_CleaningsLines CleaningsLines;
        public BCache_CouponTypes CouponTypes;
        public BCache_Session Session;
        public BCache_tblStatus tblStatus;
        public BCache_Currencies Currencies;
        public BCache_tblRemarks tblRemarks;


        #endregion  //- Fields
        #region Methods

        /// <summary>
        /// Only tables that were added to lstCacheTables are cleared; a typed field that is missing
        /// from the list is skipped.
        /// </summary>
        public void Clear(short iItemId)
        {
            foreach (var lstCacheTable in lstCacheTables)
            {
                lstCacheTable.Clear(iItemId);
            }
        }

        /// <summary>
        /// Write-only; the value is copied to every table in lstCacheTables, and there is no
        /// combined value to read back.
        /// </summary>
        public bool bTrustCache
        {
            set
            {
                foreach (var lstCacheTable in lstCacheTables)
                {
                     lstCacheTable.bTrustCache = value;
                }
            }
        }

        #endregion  //- Methods

    }

}
