/*
 * Builds the full set of table caches over one database interface. The constructor creates a fresh
 * lstCacheTables and then handles each of its 40 caches the same way: it constructs the concrete
 * class with the shared _DBInterface, stores it in its named property and appends it to the list.
 * Every cache can therefore be reached by name or by walking the list in registration order. The
 * session cache is one of them, although it loads nothing from the database and holds only what is
 * set into it.
 */
using GalvaRix.Cache;
using EldeTro;
using EldeTro.Cache;

namespace GalvaRix.Cache
{
    public class CCache : BCCache
    {
        /// <summary>
        /// Used only to hand the same interface instance to every table cache below.
        /// </summary>
        BCDBInterface _DBInterface;

        public CCache(BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;

            // Created before the first Add and assigned outright, so after construction the list
            // holds exactly the caches registered here and nothing from earlier.
            lstCacheTables = new System.Collections.Generic.List<BCCache_Table>();


            // Each block repeats one pattern: construct, keep in the named property, append. A
            // cache that is constructed but not appended is still reachable by name but is absent
            // from anything that iterates lstCacheTables.
            Activities = new CCache_Activities(_DBInterface);
            lstCacheTables.Add(Activities);

            ActivitiesTypes = new CCache_ActivitiesTypes(_DBInterface);
            lstCacheTables.Add(ActivitiesTypes);

            ActvTreatTypes = new CCache_ActvTreatTypes(_DBInterface);
            lstCacheTables.Add(ActvTreatTypes);

            Adds = new CCache_Adds(_DBInterface);
            lstCacheTables.Add(Adds);

            AddsMnged = new CCache_AddsMnged(_DBInterface);
            lstCacheTables.Add(AddsMnged);

            Clients = new CCache_Clients(_DBInterface);
            lstCacheTables.Add(Clients);

            Dictionary = new CCache_Dictionary(_DBInterface);
            lstCacheTables.Add(Dictionary);

            Items = new CCache_Items(_DBInterface);
            lstCacheTables.Add(Items);

            ItemBranches = new CCache_ItemBranches(_DBInterface);
            lstCacheTables.Add(ItemBranches);

            ItemExtrasPriceList = new CCache_ItemExtrasPriceList(_DBInterface);
            lstCacheTables.Add(ItemExtrasPriceList);

            Orders = new CCache_Orders(_DBInterface);
            lstCacheTables.Add(Orders);

            Params = new CCache_Params(_DBInterface);
            lstCacheTables.Add(Params);

            ResLines = new CCache_ResLines(_DBInterface);
            lstCacheTables.Add(ResLines);

            ServiceWorkers = new CCache_ServiceWorkers(_DBInterface);
            lstCacheTables.Add(ServiceWorkers);

            SubItems = new CCache_SubItems(_DBInterface);
            lstCacheTables.Add(SubItems);

            tblJoins = new CCache_tblJoins(_DBInterface);
            lstCacheTables.Add(tblJoins);

            tblSIRoomsNames = new CCache_tblSIRoomsNames(_DBInterface);
            lstCacheTables.Add(tblSIRoomsNames);

            Users = new CCache_Users(_DBInterface);
            lstCacheTables.Add(Users);

            WorkersScheduler = new CCache_WorkersScheduler(_DBInterface);
            lstCacheTables.Add(WorkersScheduler);

            // List position follows this registration order rather than name order, so an
            // iteration over the list meets ResLinesLines after WorkersScheduler and before
            // Agents.
            ResLinesLines = new CCache_ResLinesLines(_DBInterface);
            lstCacheTables.Add(ResLinesLines);

            Agents = new CCache_Agents(_DBInterface);
            lstCacheTables.Add(Agents);

            ExtrasDepartments = new CCache_ExtrasDepartments(_DBInterface);
            lstCacheTables.Add(ExtrasDepartments);

            ActivitiesJoinExtras = new CCache_ActivitiesJoinExtras(_DBInterface);
            lstCacheTables.Add(ActivitiesJoinExtras);

            PackageHeader = new CCache_PackageHeader(_DBInterface);
            lstCacheTables.Add(PackageHeader);

            PackageLines = new CCache_PackageLines(_DBInterface);
            lstCacheTables.Add(PackageLines);

            RoomReceptionInfo = new CCache_RoomReceptionInfo(_DBInterface);
            lstCacheTables.Add(RoomReceptionInfo);

            CleanTypes = new CCache_CleanTypes(_DBInterface);
            lstCacheTables.Add(CleanTypes);

            ItemOverBooking = new CCache_ItemOverBooking(_DBInterface);
            lstCacheTables.Add(ItemOverBooking);

            PriceLevels = new CCache_PriceLevels(_DBInterface);
            lstCacheTables.Add(PriceLevels);

            ResNightPrice = new CCache_ResNightPrice(_DBInterface);
            lstCacheTables.Add(ResNightPrice);

            MealsPlan = new CCache_MealsPlan(_DBInterface);
            lstCacheTables.Add(MealsPlan);

            ItemPrice = new CCache_ItemPrice(_DBInterface);
            lstCacheTables.Add(ItemPrice);

            AddsMealsTiming = new Cache_AddsMealsTiming(_DBInterface);
            lstCacheTables.Add(AddsMealsTiming);

            RoomsCleanTime = new CCache_RoomsCleanTime(_DBInterface);
            lstCacheTables.Add(RoomsCleanTime);

            CleaningsLines = new CCache_CleaningLines(_DBInterface);
            lstCacheTables.Add(CleaningsLines);

            CouponTypes = new CCache_CouponTypes(_DBInterface);
            lstCacheTables.Add(CouponTypes);

            // CCash_Session answers its load overloads with null, so its entries exist only after
            // its Set; it is still listed like the database-backed caches.
            Session = new CCash_Session(_DBInterface);
            lstCacheTables.Add(Session);

            tblStatus = new Cache_tblStatus(_DBInterface);
            lstCacheTables.Add(tblStatus);

            Currencies = new CCache_Currencies(_DBInterface);
            lstCacheTables.Add(Currencies);

            tblRemarks = new Cache_tblRemarks(_DBInterface);
            lstCacheTables.Add(tblRemarks);

        }
    }
}
