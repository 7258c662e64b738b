/*
 * Caches order headers per item id in memory, loads them through the database interface and hands
 * callers new objects built from the cached ones. Each item has two maps. One is keyed by line
 * type and order id. The other is a day index, whose buckets carry a clean flag and point to the
 * orders starting that day. The Get overloads check clean flags under a read lock; if the item has
 * no day buckets, they first seed the window from the start of the current month to
 * CMisc.dtEnd_Cache_FirstTime, then reload anything not clean under a write lock. MarkDirty clears
 * clean flags so the next Get goes back to the database, and Clear empties an item's maps so the
 * next Get seeds again.
 */
namespace GalvaRix.Cache
{
    using EldeTro;
    using EldeTro.Cache;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;

    public class CCache_Orders : BCCache_Orders
    {
        /// <summary>
        /// Every database read in this class goes through this interface, always outside the item's
        /// lock.
        /// </summary>
        private BCDBInterface _DBInterface;

        public CCache_Orders(BCDBInterface a_DBInterface)
        {
            this._DBInterface = a_DBInterface;
        }

        /// <summary>
        /// Empties the item's order map and day index but keeps the map objects. Afterwards the day
        /// index has zero keys, so the next Get treats the item as empty and seeds it again. Any
        /// exception is held until the write lock is released, then rethrown.
        /// </summary>
        public override void Clear(short iItemId)
        {
            Exception error = null;
            // Runs before the item's lock is indexed, as in every Get and in MarkDirty.
            base.LockerAdd(iItemId, ref this._Locker);
            this._Locker[iItemId].Enter_Write();
            try
            {
                if (this._Data.ContainsKey(iItemId))
                {
                    this._Data[iItemId].Clear();
                }
                if (this._Ix_dtDate.ContainsKey(iItemId))
                {
                    this._Ix_dtDate[iItemId].Clear();
                }
            }
            catch (Exception ex)
            {
                error = ex;
            }
            this._Locker[iItemId].Exit_Write();
            if (error != null)
            {
                throw error;
            }
        }

        /// <summary>
        /// Returns a new object built from one cached order, or null if any step throws. With a
        /// trusted cache, a clean entry is returned from the read phase. Otherwise the item is
        /// seeded if it has no day buckets, the order is reloaded by key, and the result is read
        /// under a second read lock. With trust off, bClean and bEmpty stay false, so every call
        /// skips the seed and reloads the order from the database.
        /// </summary>
        public override bxOrders Get(short iItemId, int iOrderId, short iLineType)
        {
            bool bOk = true;
            bool bClean = false;
            bxOrders result = null;
            bool bEmpty = false;
            base.LockerAdd(iItemId, ref this._Locker);
            if (this._bTrustCache)
            {
                this._Locker[iItemId].Enter_Read("Orders.1");
                try
                {
                    // An item with no day index and an item whose index has no days both count as
                    // empty; this decides whether the seed window is loaded below.
                    bEmpty = !this._Ix_dtDate.ContainsKey(iItemId) || (this._Ix_dtDate[iItemId].Keys.Count == 0);
                    if (this._Data.ContainsKey(iItemId))
                    {
                        if (this._Data[iItemId].ContainsKey(this.OrderKey(iLineType, iOrderId)))
                        {
                            // Only the entry's own flag counts here; the state of its day bucket
                            // does not matter for a single-order lookup.
                            bClean = ((CCache_xOrders) this._Data[iItemId][this.OrderKey(iLineType, iOrderId)]).bClean;
                        }
                        if (bClean)
                        {
                            result = this._RetVal(iItemId, iOrderId, iLineType);
                        }
                    }
                }
                catch
                {
                    // A failed read phase skips the reload, and the method returns null.
                    bOk = false;
                }
                this._Locker[iItemId].Exit_Read();
                if (result != null)
                {
                    return result;
                }
            }
            if (bOk && !bClean)
            {
                DataSet ds;
                DateTime dtFirst = CMisc.StartOfMonth(DateTime.Today);
                DateTime dtLast = CMisc.dtEnd_Cache_FirstTime();
                if (bEmpty)
                {
                    // The query runs before the write lock is taken, so readers are not blocked
                    // during it. Emptiness is checked again under the lock, so when two callers
                    // race, only the first seeds the item and the second leaves its DataSet
                    // unused.
                    ds = this._DBInterface.dsResHeader(iItemId, dtFirst, dtLast);
                    this._Locker[iItemId].Enter_Write();
                    try
                    {
                        bEmpty = !this._Ix_dtDate.ContainsKey(iItemId) || (this._Ix_dtDate[iItemId].Keys.Count == 0);
                        if (bEmpty)
                        {
                            this.Clean(iItemId, dtFirst, dtLast, ds);
                        }
                    }
                    catch
                    {
                        bOk = false;
                    }
                    this._Locker[iItemId].Exit_Write();
                }
                // The order is reloaded by key even right after the seed ran.
                ds = this._DBInterface.dsResHeader(iItemId, iOrderId, iLineType);
                this._Locker[iItemId].Enter_Write();
                try
                {
                    this.Clean(iItemId, iOrderId, iLineType, ds);
                }
                catch
                {
                    bOk = false;
                }
                this._Locker[iItemId].Exit_Write();
            }
            if (bOk)
            {
                this._Locker[iItemId].Enter_Read("Orders.2");
                try
                {
                    // A missing order key throws here and becomes a null result.
                    result = this._RetVal(iItemId, iOrderId, iLineType);
                }
                catch
                {
                    bOk = false;
                }
                this._Locker[iItemId].Exit_Read();
            }
            return (!bOk ? null : result);
        }

        /// <summary>
        /// Looks the order up without checks; a missing item or key throws KeyNotFoundException,
        /// which both callers catch.
        /// </summary>
        private bxOrders _RetVal(short iItemId, int iOrderId, short iLineType)
        {
            return this.Copy(this._Data[iItemId][this.OrderKey(iLineType, iOrderId)]);
        }

        /// <summary>
        /// Works out which inner stretch of the range is not clean, reloads from the database if
        /// needed, and marks only that stretch clean. A range counts as clean only when every day
        /// from dtStart to dtEnd has a clean bucket whose orders are all clean.
        /// </summary>
        public override List<bxOrders> Get(short iItemId, DateTime dtStart, DateTime dtEnd)
        {
            bool bOk = true;
            bool bClean = false;
            // dtFrom and dtTo start as the whole range. The two scans below narrow them to the
            // stretch that gets marked clean after reloading.
            DateTime dtFrom = dtStart.Date;
            DateTime dtTo = dtEnd.Date;
            List<bxOrders> list = null;
            bool bEmpty = false;
            base.LockerAdd(iItemId, ref this._Locker);
            if (this._bTrustCache)
            {
                this._Locker[iItemId].Enter_Read("Orders.3");
                try
                {
                    bEmpty = !this._Ix_dtDate.ContainsKey(iItemId) || (this._Ix_dtDate[iItemId].Keys.Count == 0);
                    // Without a day index for the item, bClean stays false and the whole range is
                    // reloaded.
                    if (this._Ix_dtDate.ContainsKey(iItemId))
                    {
                        bClean = true;
                        DateTime dtDay = dtStart;
                        // Walks forward from dtStart while days stay clean, leaving dtFrom at the
                        // last clean day of the leading run. Example: days 1 to 5, with 1 and 2
                        // clean, 3 dirty, and 4 and 5 clean, give dtFrom = 2.
                        while (bClean && (dtDay <= dtEnd))
                        {
                            if ((!this._Ix_dtDate[iItemId].ContainsKey(dtDay) || !this._Ix_dtDate[iItemId][dtDay].bClean))
                            {
                                bClean = false;
                            }
                            if (bClean)
                            {
                                foreach (bxOrders order in this._Ix_dtDate[iItemId][dtDay].LinePoiters.Values)
                                {
                                    if (bClean)
                                    {
                                        bClean = ((CCache_xOrders) order).bClean;
                                    }
                                }
                                if (bClean)
                                {
                                    dtFrom = dtDay;
                                }
                            }
                            dtDay = dtDay.AddDays(1.0);
                        }
                        // The forward result is discarded: bClean after both loops comes from the
                        // backward scan alone. That scan still meets the dirty day found above,
                        // because it runs down to dtFrom. If every day is clean, dtFrom ends at
                        // dtEnd and the backward scan checks just that day, leaving bClean true.
                        bClean = true;
                        DateTime dtBack = dtEnd;
                        // Walks back from dtEnd while days stay clean, leaving dtTo at the first
                        // clean day of the trailing run. In the example above, dtTo becomes 4, so
                        // the reload marks days 2 through 4 clean.
                        while (bClean && (dtBack >= dtFrom))
                        {
                            if ((!this._Ix_dtDate[iItemId].ContainsKey(dtBack) || !this._Ix_dtDate[iItemId][dtBack].bClean))
                            {
                                bClean = false;
                            }
                            if (bClean)
                            {
                                foreach (bxOrders order in this._Ix_dtDate[iItemId][dtBack].LinePoiters.Values)
                                {
                                    if (bClean)
                                    {
                                        bClean = ((CCache_xOrders) order).bClean;
                                    }
                                }
                                if (bClean)
                                {
                                    dtTo = dtBack;
                                }
                            }
                            dtBack = dtBack.AddDays(-1.0);
                        }
                    }
                }
                catch
                {
                    bOk = false;
                }
                this._Locker[iItemId].Exit_Read();
            }
            if (bOk && !bClean)
            {
                DataSet ds = null;
                DateTime dtFirst = CMisc.StartOfMonth(DateTime.Today);
                DateTime dtLast = CMisc.dtEnd_Cache_FirstTime();
                // Same double-checked seeding as in the single-order Get.
                if (bEmpty)
                {
                    ds = this._DBInterface.dsResHeader(iItemId, dtFirst, dtLast);
                    this._Locker[iItemId].Enter_Write();
                    try
                    {
                        bEmpty = !this._Ix_dtDate.ContainsKey(iItemId) || (this._Ix_dtDate[iItemId].Keys.Count == 0);
                        if (bEmpty)
                        {
                            this.Clean(iItemId, dtFirst, dtLast, ds);
                        }
                    }
                    catch
                    {
                        bOk = false;
                    }
                    this._Locker[iItemId].Exit_Write();
                }
                // The range query is skipped only when the seed just ran for this call and its
                // window covers dtStart to dtEnd; otherwise the rows for dtStart to dtEnd are
                // queried.
                if (!((bEmpty && (dtFirst <= dtStart)) && (dtEnd <= dtLast)))
                {
                    // A one-day range uses the single-date query.
                    if (dtStart == dtEnd)
                    {
                        ds = this._DBInterface.dsResHeader(iItemId, dtStart);
                    }
                    else
                    {
                        ds = this._DBInterface.dsResHeader(iItemId, dtStart, dtEnd);
                    }
                    this._Locker[iItemId].Enter_Write();
                    try
                    {
                        // Every returned row is upserted, but only dtFrom through dtTo are marked
                        // clean; days outside that stretch keep the flags the scans saw.
                        this.Clean(iItemId, dtFrom, dtTo, ds);
                    }
                    catch
                    {
                        bOk = false;
                    }
                    this._Locker[iItemId].Exit_Write();
                }
            }
            if (bOk)
            {
                this._Locker[iItemId].Enter_Read("Orders.4");
                try
                {
                    list = null;
                }
                catch
                {
                    bOk = false;
                }
                this._Locker[iItemId].Exit_Read();
            }
            return (!bOk ? null : list);
        }

        /// <summary>
        /// Returns new objects for the orders whose start falls on the given day, or null when a
        /// step throws. The day is served from cache only when its bucket is clean and every order
        /// in it is clean, so a single dirty order, or a dirty placeholder from MarkDirty, forces a
        /// reload.
        /// </summary>
        public override List<bxOrders> Get(short iItemId, DateTime dtValue)
        {
            bool bOk = true;
            bool bClean = false;
            // Buckets are keyed by midnight dates, so the time part is dropped before any lookup.
            dtValue = Convert.ToDateTime(dtValue.Date);
            List<bxOrders> list = null;
            bool bEmpty = false;
            base.LockerAdd(iItemId, ref this._Locker);
            if (this._bTrustCache)
            {
                this._Locker[iItemId].Enter_Read("Orders.5");
                try
                {
                    bEmpty = !this._Ix_dtDate.ContainsKey(iItemId) || (this._Ix_dtDate[iItemId].Keys.Count == 0);
                    if ((this._Ix_dtDate.ContainsKey(iItemId) && this._Ix_dtDate[iItemId].ContainsKey(dtValue)))
                    {
                        if (!this._Ix_dtDate[iItemId][dtValue].bClean)
                        {
                            bClean = false;
                        }
                        else
                        {
                            bClean = true;
                            foreach (bxOrders order in this._Ix_dtDate[iItemId][dtValue].LinePoiters.Values)
                            {
                                if (!((CCache_xOrders) order).bClean)
                                {
                                    bClean = false;
                                }
                            }
                        }
                        if (bClean)
                        {
                            list = this.Copy(this._Ix_dtDate[iItemId][dtValue].LinePoiters.Values.ToList<bxOrders>());
                        }
                    }
                }
                catch
                {
                    bOk = false;
                }
                this._Locker[iItemId].Exit_Read();
                // A clean day always yields a list here, possibly empty, so only that case returns
                // early.
                if (list != null)
                {
                    return list;
                }
            }
            if (bOk && !bClean)
            {
                DataSet ds;
                DateTime dtFirst = CMisc.StartOfMonth(DateTime.Today);
                DateTime dtLast = CMisc.dtEnd_Cache_FirstTime();
                if (bEmpty)
                {
                    ds = this._DBInterface.dsResHeader(iItemId, dtFirst, dtLast);
                    this._Locker[iItemId].Enter_Write();
                    try
                    {
                        bEmpty = !this._Ix_dtDate.ContainsKey(iItemId) || (this._Ix_dtDate[iItemId].Keys.Count == 0);
                        if (bEmpty)
                        {
                            this.Clean(iItemId, dtFirst, dtLast, ds);
                        }
                    }
                    catch
                    {
                        bOk = false;
                    }
                    this._Locker[iItemId].Exit_Write();
                }
                // Skips the day query when the seed just ran and its window covers dtValue.
                if (!((bEmpty && (dtFirst <= dtValue)) && (dtValue <= dtLast)))
                {
                    ds = this._DBInterface.dsResHeader(iItemId, dtValue);
                    this._Locker[iItemId].Enter_Write();
                    try
                    {
                        // The day is marked clean even when the query returned no rows, so an
                        // empty day is cached as clean.
                        this.Clean(iItemId, dtValue, dtValue, ds);
                    }
                    catch
                    {
                        bOk = false;
                    }
                    this._Locker[iItemId].Exit_Write();
                }
            }
            if (bOk)
            {
                this._Locker[iItemId].Enter_Read("Orders.6");
                try
                {
                    // The bucket exists at this point, because either the seed or the day reload
                    // created it; the list may be empty.
                    list = this.Copy(this._Ix_dtDate[iItemId][dtValue].LinePoiters.Values.ToList<bxOrders>());
                }
                catch
                {
                    bOk = false;
                }
                this._Locker[iItemId].Exit_Read();
            }
            return (!bOk ? null : list);
        }

        /// <summary>
        /// Flags an order so the next Get reloads it, and keeps the day index in line with the day
        /// the caller passes. Does nothing when the cache is not trusted or the item has no order
        /// map. State is read under a read lock; each change then runs under its own write lock,
        /// with any exception held until the lock is released and then rethrown.
        /// </summary>
        public override void MarkDirty(short iItemId, int iOrderId, short iLineType, DateTime dtValue)
        {
            if (this._bTrustCache)
            {
                bool bFound = false;
                DateTime dtPrev;
                bool bDayClean = false;
                bool bNoItem = false;
                Exception error = null;
                // dtPrev stays equal to dtValue unless a cached order supplies its own start day.
                dtValue = dtPrev = dtValue.Date;
                base.LockerAdd(iItemId, ref this._Locker);
                this._Locker[iItemId].Enter_Read("Orders.MarkDirty.1");
                try
                {
                    if (!this._Data.ContainsKey(iItemId))
                    {
                        bNoItem = true;
                    }
                    else
                    {
                        if (this._Data[iItemId].ContainsKey(this.OrderKey(iLineType, iOrderId)))
                        {
                            CCache_xOrders order = (CCache_xOrders) this._Data[iItemId][this.OrderKey(iLineType, iOrderId)];
                            bFound = true;
                            dtPrev = Convert.ToDateTime(order.dtStart.Date);
                        }
                        // For an order not in the cache, the day's clean flag decides whether a
                        // placeholder is needed; a missing bucket leaves bDayClean false.
                        if ((!bFound && this._Ix_dtDate.ContainsKey(iItemId)) && this._Ix_dtDate[iItemId].ContainsKey(dtValue))
                        {
                            bDayClean = this._Ix_dtDate[iItemId][dtValue].bClean;
                        }
                    }
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                this._Locker[iItemId].Exit_Read();
                if (error != null)
                {
                    throw error;
                }
                if (!bNoItem)
                {
                    if (bFound)
                    {
                        this._Locker[iItemId].Enter_Write();
                        try
                        {
                            CCache_xOrders order = (CCache_xOrders) this._Data[iItemId][this.OrderKey(iLineType, iOrderId)];
                            order.bClean = false;
                            order.iStatus = 0;
                        }
                        catch (Exception ex)
                        {
                            error = ex;
                        }
                        this._Locker[iItemId].Exit_Write();
                        if (error != null)
                        {
                            throw error;
                        }
                    }
                    // Only a day later than the marker date moves the entry, so the three-argument
                    // overload never re-indexes. Example: an order cached on day 3 and marked
                    // dirty for day 5 moves from bucket 3 to bucket 5, so a Get for day 5 finds
                    // the dirty entry and reloads.
                    if ((bFound && ((dtValue > Convert.ToDateTime("2001-01-01")) && (dtPrev.Date != dtValue.Date))))
                    {
                        this._Locker[iItemId].Enter_Write();
                        try
                        {
                            CCache_xOrders order = (CCache_xOrders) this._Data[iItemId][this.OrderKey(iLineType, iOrderId)];
                            this.Upd_Ix_dtDate(order, dtPrev, dtValue);
                        }
                        catch (Exception ex)
                        {
                            error = ex;
                        }
                        this._Locker[iItemId].Exit_Write();
                        if (error != null)
                        {
                            throw error;
                        }
                    }
                    else if (!bFound & bDayClean)
                    {
                        // An unknown order on a clean day gets a dirty placeholder in both maps,
                        // so that day is no longer served from cache. A day that is not clean is
                        // reloaded anyway and needs no placeholder.
                        this._Locker[iItemId].Enter_Write();
                        try
                        {
                            // Checked again because the day's flag may have changed between
                            // releasing the read lock and taking the write lock.
                            if (this._Ix_dtDate[iItemId][dtValue].bClean)
                            {
                                CCache_xOrders newOrder = new CCache_xOrders();
                                newOrder.dtStart = dtValue;
                                newOrder.iItemId = iItemId;
                                newOrder.iOrderId = iOrderId;
                                newOrder.iLineType = iLineType;
                                newOrder.bClean = false;
                                // The placeholder holds only its keys and start day. The next
                                // reload reaches it in _Clean as an existing entry and fills it
                                // from the row.
                                this._Data[iItemId].Add(this.OrderKey(newOrder.iLineType, newOrder.iOrderId), newOrder);
                                this._Ix_dtDate[iItemId][dtValue].LinePoiters.Add(this.OrderKey(newOrder.iLineType, newOrder.iOrderId), newOrder);
                            }
                        }
                        catch (Exception ex)
                        {
                            error = ex;
                        }
                        this._Locker[iItemId].Exit_Write();
                        if (error != null)
                        {
                            throw error;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Upserts one order from the first row of ds and ignores any further rows. An empty table
        /// still runs _Clean for the key, with a null row.
        /// </summary>
        private void Clean(short iItemId, int iOrderId, short iLineType, DataSet ds)
        {
            try
            {
                if (ds.Tables[0].Rows.Count == 0)
                {
                    this._Clean(iItemId, iOrderId, iLineType, null);
                }
                else
                {
                    DataRow dr = ds.Tables[0].Rows[0];
                    this._Clean(iItemId, iOrderId, iLineType, dr);
                }
            }
            catch (Exception exception)
            {
                throw exception;
            }
        }

        /// <summary>
        /// Upserts every row of the first table, then gives each day from dtStart to dtEnd a bucket
        /// marked clean, including days with no orders, so those days are later served from cache
        /// as empty. A row starting outside the range is indexed under its own day, but that day is
        /// not marked clean here. Every caller holds the item's write lock.
        /// </summary>
        private void Clean(short iItemId, DateTime dtStart, DateTime dtEnd, DataSet ds)
        {
            try
            {
                if (!this._Data.ContainsKey(iItemId))
                {
                    CCache_Locker.AddItemKey(_ItemKeySync, ref this._Data, iItemId, new Dictionary<COrderKeyLight, bxOrders>());
                }
                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    // Each row must carry iLineType and iOrderId columns to build its key.
                    short iLineType = Convert.ToInt16(row["iLineType"]);
                    int iOrderId = Convert.ToInt32(row["iOrderId"]);
                    this._Clean(iItemId, iOrderId, iLineType, row);
                }
                if (!this._Ix_dtDate.ContainsKey(iItemId))
                {
                    CCache_Locker.AddItemKey(_ItemKeySync, ref this._Ix_dtDate, iItemId, new Dictionary<DateTime, CCache_dicIndex<COrderKeyLight, bxOrders>>());
                }
                for (DateTime dtDay = dtStart; dtDay <= dtEnd; dtDay = dtDay.AddDays(1.0))
                {
                    if (!this._Ix_dtDate[iItemId].ContainsKey(dtDay))
                    {
                        this._Ix_dtDate[iItemId].Add(dtDay, new CCache_dicIndex<COrderKeyLight, bxOrders>());
                    }
                    this._Ix_dtDate[iItemId][dtDay].bClean = true;
                }
            }
            catch (Exception exception)
            {
                throw exception;
            }
        }

        /// <summary>
        /// Creates or updates one order and places it under its start day. A new entry starts out
        /// dated with the no-date marker 2001-01-01, as Fill dates a row without a start. This only
        /// matters when Fill leaves dtStart unchanged, for example with a null row, which then stays
        /// out of the days that are looked up.
        /// </summary>
        private void _Clean(short iItemId, int iOrderId, short iLineType, DataRow dr)
        {
            try
            {
                CCache_xOrders xOrders = null;
                DateTime dtNew;
                DateTime dtPrev = Convert.ToDateTime("2001-01-01");
                bool bExists = false;
                if (!this._Data.ContainsKey(iItemId))
                {
                    CCache_Locker.AddItemKey(_ItemKeySync, ref this._Data, iItemId, new Dictionary<COrderKeyLight, bxOrders>());
                }
                if (this._Data[iItemId].ContainsKey(this.OrderKey(iLineType, iOrderId)))
                {
                    xOrders = (CCache_xOrders)this._Data[iItemId][this.OrderKey(iLineType, iOrderId)];
                    dtPrev = Convert.ToDateTime(xOrders.dtStart.Date);
                    bExists = true;
                }
                else
                {
                    xOrders = new CCache_xOrders();
                    xOrders.iItemId = iItemId;
                    xOrders.iOrderId = iOrderId;
                    xOrders.iLineType = iLineType;
                    xOrders.iStatus = 0;
                    xOrders.dtStart = Convert.ToDateTime("2001-01-01");
                    this._Data[iItemId].Add(this.OrderKey(iLineType, iOrderId), xOrders);
                }
                this.Clean(ref xOrders, dr);
                // The bucket is chosen from the start day Fill leaves on the entry, not from the
                // caller's range.
                dtNew = Convert.ToDateTime(xOrders.dtStart.Date);
                if (!this._Ix_dtDate.ContainsKey(iItemId))
                {
                    CCache_Locker.AddItemKey(_ItemKeySync, ref this._Ix_dtDate, iItemId, new Dictionary<DateTime, CCache_dicIndex<COrderKeyLight, bxOrders>>());
                }
                if (!this._Ix_dtDate[iItemId].ContainsKey(dtNew))
                {
                    this._Ix_dtDate[iItemId].Add(dtNew, new CCache_dicIndex<COrderKeyLight, bxOrders>());
                }
                // An existing order whose day changed is moved between buckets. An existing order
                // on the same day is taken to be in that bucket already, and a new order is added
                // to its bucket if absent.
                if ((bExists && (dtPrev != dtNew)))
                {
                    this.Upd_Ix_dtDate(xOrders, dtPrev, dtNew);
                }
                else if ((!bExists && !this._Ix_dtDate[iItemId][dtNew].LinePoiters.ContainsKey(this.OrderKey(xOrders.iLineType, xOrders.iOrderId))))
                {
                    this._Ix_dtDate[iItemId][dtNew].LinePoiters.Add(this.OrderKey(xOrders.iLineType, xOrders.iOrderId), xOrders);
                }
            }
            catch (Exception exception)
            {
                throw exception;
            }
        }

        /// <summary>
        /// Marks the entry clean and fills it from the row; _Clean then reads the entry's day back
        /// from dtStart.
        /// </summary>
        private void Clean(ref CCache_xOrders L, DataRow dr)
        {
            L.bClean = true;
            L.Fill(dr);
        }

        /// <summary>
        /// Moves an order's pointer from bucket dtPrev to bucket dtDate, creating the target bucket
        /// if needed. A missing source bucket or an entry already in the target is tolerated. It
        /// indexes by the order's own iItemId, and the target bucket's clean flag is left
        /// unchanged.
        /// </summary>
        private void Upd_Ix_dtDate(CCache_xOrders L, DateTime dtPrev, DateTime dtDate)
        {
            try
            {
                if ((this._Ix_dtDate[L.iItemId].ContainsKey(dtPrev) && this._Ix_dtDate[L.iItemId][dtPrev].LinePoiters.ContainsKey(this.OrderKey(L.iLineType, L.iOrderId))))
                {
                    this._Ix_dtDate[L.iItemId][dtPrev].LinePoiters.Remove(this.OrderKey(L.iLineType, L.iOrderId));
                }
                if (!this._Ix_dtDate[L.iItemId].ContainsKey(dtDate))
                {
                    this._Ix_dtDate[L.iItemId].Add(dtDate, new CCache_dicIndex<COrderKeyLight, bxOrders>());
                }
                if (!this._Ix_dtDate[L.iItemId][dtDate].LinePoiters.ContainsKey(this.OrderKey(L.iLineType, L.iOrderId)))
                {
                    this._Ix_dtDate[L.iItemId][dtDate].LinePoiters.Add(this.OrderKey(L.iLineType, L.iOrderId), L);
                }
            }
            catch (Exception exception)
            {
                throw exception;
            }
        }

        /// <summary>
        /// The order map and the day buckets both use this key. Each lookup builds a fresh key, so
        /// it matches stored entries only through the key type's equality.
        /// </summary>
        public COrderKeyLight OrderKey(short iLineType, int iOrderId)
        {
            return new COrderKeyLight(iOrderId, (eOrderLineType_t) iLineType);
        }

        /// <summary>
        /// Wraps the cached entry in a new xOrders, so callers never receive the cached object
        /// itself.
        /// </summary>
        private bxOrders Copy(bxOrders ToCopy)
        {
            return new xOrders(ToCopy);
        }

        /// <summary>
        /// Builds a new list with one new xOrders per input item, in the same order; an empty input
        /// gives an empty list.
        /// </summary>
        private List<bxOrders> Copy(List<bxOrders> lstToCopy)
        {
            List<bxOrders> list = new List<bxOrders>();
            foreach (bxOrders item in lstToCopy)
            {
                list.Add(new xOrders(item));
            }
            return list;
        }

        /// <summary>
        /// Passes the marker date as the day. A cached order is therefore only flagged dirty and
        /// never moved, and an unknown order gets a placeholder only if a clean bucket exists for
        /// the marker day.
        /// </summary>
        public override void MarkDirty(short iItemId, int iOrderId, short iLineType)
        {
            this.MarkDirty(iItemId, iOrderId, iLineType, Convert.ToDateTime("2001-01-01"));
        }
    }
}
