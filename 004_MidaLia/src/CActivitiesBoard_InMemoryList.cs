/*
 * Keeps an in-memory list of activity-board lines, each keyed by item id, adds line id and index,
 * and turns it into DataViews for display. Fill merges rows changed since the last fill into the
 * list, using two SQL templates cut from the "ActivityMgr" query text, and skips work unless the
 * replication time parameter has moved. FillByCash instead clears the list and rebuilds it from
 * the token's cache for a date range. dv filters the list into a fresh table by item, department
 * and time window, and dvNotScheduled caches a separate unscheduled DataSet per date and
 * department. Both fills use GetLine, so a line already in the list is updated in place rather
 * than added twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using GalvaRix;
using EldeTro;
using EZdb;
using EZMisc;
using GarbeZa;
using EldeTro.Cache;
using System.Data;

using static EZdb.CMdb;

namespace MidaLia
{
    /// <summary>
    /// Holds activity lines for one token and database in memory, along with the timestamps that
    /// decide when each data set must be reloaded.
    /// </summary>
    public class CActivitiesBoard_InMemoryList
    {
        #region Allocation/Dispose
        #region Member Fields
        /// <summary>
        /// Supplies the item ids, head-office flags, the login item and the cache that every fill
        /// and lookup reads.
        /// </summary>
        EZMisc.CInfoToken _Token;
        /// <summary>
        /// Every query, scalar and parameter read in this class goes through this connection
        /// object.
        /// </summary>
        EZdb.CMdb _mdb;
        /// <summary>
        /// The 2001-01-01 sentinel means the list was never filled. Fill checks it to switch to its
        /// first-time query variant, and later fills use this time as the lower edge of the
        /// changed-rows window.
        /// </summary>
        private DateTime _dtLastFill = Convert.ToDateTime("2001-01-01");

        /// <summary>
        /// Holds the time of the last unforced successful Fill. The replication parameter is
        /// compared against it to decide whether Fill needs to do any work.
        /// </summary>
        private DateTime _dtLastRepl = Convert.ToDateTime("2001-01-01");

        /// <summary>
        /// Holds the last unscheduled result. dvNotScheduled returns it unchanged while its cache
        /// key still matches.
        /// </summary>
        private DataSet _ds_NonScheduled;

        /// <summary>
        /// Holds the lines that Fill and FillByCash build and dv reads. Fill only updates or
        /// appends lines, and FillByCash clears the list before rebuilding it.
        /// </summary>
        List<CActivitiesBoard_InMemoryList_Line> lst = new List<CActivitiesBoard_InMemoryList_Line>();

        /// <summary>
        /// Caches the '~'-split pieces of the query text, so the text is fetched and split only
        /// once. An empty string means the templates are not loaded yet.
        /// </summary>
        private string _sSQL_RoomExtras = "";
        private string _sSQL_ResExtras = "";

        /// <summary>
        /// Caches the unscheduled template the same way. It is loaded lazily on the first reload in
        /// dvNotScheduled.
        /// </summary>
        private string _sSQL_NonScheduled = "";

        #endregion Member Fields

        #region Constructor

        /// <summary>
        /// Only stores the token and database object; no data is loaded until a fill method is
        /// called.
        /// </summary>
        public CActivitiesBoard_InMemoryList(CInfoToken a_Token, CMdb a_mdb)
        {
            _Token = a_Token;
            _mdb = a_mdb;
        }
        #endregion Constructor

        #endregion

        #region Properties
        #endregion

        #region Public Methods

        /// <summary>
        /// These fields are the cache key for dvNotScheduled: the replication time, the date and
        /// the department of the last reload. The date and department start at their defaults,
        /// DateTime.MinValue and 0.
        /// </summary>
        private DateTime _dtLastFill_NonScheduled = Convert.ToDateTime("2001-01-01");
        private DateTime _dtLastRepl_NonScheduled = Convert.ToDateTime("2001-01-01");
        private DateTime _dtLastDate_NonScheduled;
        private short _iLastDeptId_NonScheduled;

        /// <summary>
        /// Runs an incremental fill that is skipped unless replication has advanced.
        /// </summary>
        public bool Fill()
        {
            bool bForceLoad = false;
            return Fill(bForceLoad);
        }
        /// <summary>
        /// Merges new and changed activity rows into the list. The room-extras rows are read first,
        /// then the reservation-extras rows, and after that order paid flags are refreshed. It
        /// returns false if either main query fails or any later step throws, and true when the
        /// fill is skipped or succeeds.
        /// </summary>
        public bool Fill(bool bForceLoad)
        {
            bool blnRet = true;
            string sSQL, sSQLRoomExtras, sSQLResExtras;
            DateTime dtNow = DateTime.Now;
            // This sentinel stays in place if the parameter read throws. Then _dtLastRepl, which
            // is also the sentinel before the first success, only lets the first fill through, and
            // later unforced calls are skipped.
            DateTime dtReplAll = Convert.ToDateTime("2001-01-01");
            try
            {
                dtReplAll = _mdb.GetdtParam(_Token.iLoginItemId, "dtLastReplLocalTime");
            }
            catch
            {

            }

            // A fill runs when replication time plus 10 seconds is later than the last fill time.
            // For example, with _dtLastRepl at 12:00:00, a replication time of 11:59:55 gives
            // 12:00:05, so the fill runs, while 11:59:45 gives 11:59:55 and the call returns true
            // at once.
            if (!bForceLoad && !(dtReplAll.AddSeconds(10) > _dtLastRepl))
            {
                return true;
            }

            bool bFirstTime = false;
            bool bMidaLiaItemHasSubItems = true;
            // Outside head office, the room pass needs the item's SubItems quantities to sum above
            // zero. Head office always runs both passes.
            if(_Token.bHeadOffice == false)
            {
                bMidaLiaItemHasSubItems = _mdb.ExecuteIntScalar("select sum(iQty) from SubItems where iItemId = " + _Token.iItemId.ToString()) > 0;
            }
            try
            {
                // Pieces 20 and 21 of the '~'-separated query text are the room and reservation
                // templates. They are split out once and reused on every later fill.
                if (_sSQL_RoomExtras == "")
                {
                    sSQL = _mdb.SQLQuery("ActivityMgr");
                    string[] sa = sSQL.Split(Convert.ToChar("~"));
                    _sSQL_RoomExtras = sa[20];
                    _sSQL_ResExtras = sa[21];
                }
                sSQL = _sSQL_RoomExtras;
                sSQL = sSQL.Replace("@bHeadOffice", _Token.bHeadOfficeStation ? "1" : "0");
                sSQL = sSQL.Replace("@iItemId", _Token.iItemId.ToString());
                // The window starts one minute before the last fill and is cut to whole minutes. A
                // last fill at 10:30:45 puts 10:29 into the query, so rows changed near the
                // previous read are read again and merged by key.
                sSQL = sSQL.Replace("@dtRepl", _dtLastFill.AddMinutes(-1).ToString("yyyy-MM-dd HH:mm"));
                sSQLRoomExtras = sSQL;

                sSQL = _sSQL_ResExtras;
                sSQL = sSQL.Replace("@bHeadOffice", _Token.bHeadOfficeStation ? "1" : "0");
                sSQL = sSQL.Replace("@iItemId", _Token.iItemId.ToString());
                sSQL = sSQL.Replace("@dtRepl", _dtLastFill.AddMinutes(-1).ToString("yyyy-MM-dd HH:mm"));
                sSQLResExtras = sSQL;

                // On the first fill, extra filters go into the commented placeholders, and the
                // commented first-time sections of the reservation query are opened. Paid is then
                // computed in SQL, so later passes do not need a lookup for each order.
                if (_dtLastFill == Convert.ToDateTime("2001-01-01"))
                {
                    bFirstTime = true;
                    // The inserted text still contains '@dtToday'. It must be added before the
                    // replacements below, or the placeholder would stay in the SQL.
                    sSQLRoomExtras = sSQLRoomExtras.Replace("/*@dtToday_1*/", " and ACT.dtEnd >= '@dtToday' and A.iLineStatus = 1  and A.iLineType = 0 and ACT.iStatus > 0");

                    sSQLResExtras = sSQLResExtras.Replace("/*@dtToday_2*/", " and ACT.dtEnd >= '@dtToday' and A.iLineStatus = 1  and A.iLineType = 0 and ACT.iStatus > 0 ");
                    sSQLResExtras = sSQLResExtras.Replace("/*bFirstTime", "");
                    sSQLResExtras = sSQLResExtras.Replace("bFirstTime*/", "");
                    sSQLResExtras = sSQLResExtras.Replace("0 as bPaid", "case when O.cPrice = 0 or O.bPaid = 1 then 1 else 0 end as bPaid");
                    // @dtToday becomes the first day of the current month. Any day in a month
                    // gives that month's day 1, so the first load also covers activities that
                    // ended earlier in the month.
                    DateTime _dtToday = Convert.ToDateTime(DateTime.Now.Year.ToString() + "-" + DateTime.Now.Month.ToString() + "-01");
                    sSQLRoomExtras = sSQLRoomExtras.Replace("@dtToday", _dtToday.ToString("yyyy-MM-dd"));
                    sSQLResExtras = sSQLResExtras.Replace("@dtToday", _dtToday.ToString("yyyy-MM-dd"));
                }

                DataView dvRoom, dvRes;
                dvRoom = null;
                dvRes = null;
                // A failed query leaves its view null, so its pass adds nothing. The fill then
                // returns false and keeps the timestamps, so the same window is read again.
                try
                {
                    // When the item has no sub-items, the room view stays null and pass 0 adds
                    // nothing.
                    dvRoom = bMidaLiaItemHasSubItems ? _mdb.ds(sSQLRoomExtras).Tables[0].DefaultView : null;
                }
                catch
                {
                    blnRet = false;
                }
                try
                {
                    dvRes = _mdb.ds(sSQLResExtras).Tables[0].DefaultView;
                }
                catch
                {
                    blnRet = false;
                }

                short iNewItemId, iNewIndex;
                int iNewAddsLineId;
                CActivitiesBoard_InMemoryList_Line line = null;
                // Pass 0 reads room rows and pass 1 reads reservation rows. Both map into the same
                // line fields, so a line found by both passes keeps the values from pass 1.
                for (int p = 0; p < 2; p++)
                {
                    DataView dv = p == 0 ? dvRoom : dvRes;
                    for (int x = 0; dv != null && x < dv.Count; x++)
                    {
                        DataRowView dr = dv[x];

                        iNewItemId = Convert.ToInt16(dr["iItemId"]);
                        iNewAddsLineId = Convert.ToInt32(dr["iAddsLineId"]);
                        iNewIndex = Convert.ToInt16(dr["iIndex"]);
                        // The key is the triple of item id, adds line id and index. A matching
                        // line is overwritten field by field, and a new key is appended to the
                        // list.
                        line = GetLine(iNewItemId, iNewAddsLineId, iNewIndex);
                        if (line == null)
                        {
                            line = new CActivitiesBoard_InMemoryList_Line();
                            line.iItemId = iNewItemId;
                            line.iAddsLineId = iNewAddsLineId;
                            line.iIndex = iNewIndex;

                            lst.Add(line);
                        }
                        line.bCoupon = Convert.ToBoolean(dr["bCoupon"]);
                        line.bCouponRecieved = Convert.ToBoolean(dr["bCouponRecieved"]);
                        // On incremental reservation rows, paid is read from Orders. The order
                        // counts as paid when its price is zero, bPaid is set, or iOTH_HU equals
                        // 1. If the lookup fails, the line keeps its earlier bPaid value.
                        if (p == 1 && !bFirstTime)
                        {
                            try
                            {
                                sSQL = "select bPaid, iOTH_HU, cPrice from Orders where iItemId = " + iNewItemId.ToString() + " and iOrderId = " + Convert.ToInt32(dr["iOrderId"]).ToString()
                                    + " and iLineType = 0";
                                DataSet ds = _mdb.ds(sSQL);
                                line.bPaid = (Convert.ToDecimal(ds.Tables[0].Rows[0][2]) == decimal.Zero)
                                    || Convert.ToBoolean(ds.Tables[0].Rows[0][0])
                                    || Convert.ToInt32(ds.Tables[0].Rows[0][1]) == 1;
                            }
                            catch
                            {
                            }
                        }
                        else
                            line.bPaid = Convert.ToBoolean(dr["bPaid"]);
                        line.dtEnd = Convert.ToDateTime(dr["dtEnd"]);
                        line.dtOrderEnd = Convert.ToDateTime(dr["dtOrderEnd"]);
                        line.dtOrderStart = Convert.ToDateTime(dr["dtOrderStart"]);
                        line.dtStart = Convert.ToDateTime(dr["dtStart"]);
                        line.iACT_Status = Convert.ToInt16(dr["iACT_Status"]);
                        line.iAdds_LineStatus = Convert.ToInt16(dr["iAdds_LineStatus"]);
                        line.iAdds_Status = Convert.ToInt16(dr["iAdds_Status"]);
                        line.iActivityId = Convert.ToInt16(dr["iActivityId"]);
                        line.iActivityItemId = Convert.ToInt16(dr["iActivityItemId"]);
                        line.iActivityType = Convert.ToInt16(dr["iActivityType"]);
                        line.iAddsQty = Convert.ToInt16(dr["iAddsQty"]);
                        line.iClientId = Convert.ToInt32(dr["iClientId"]);
                        line.iExtraId = Convert.ToInt16(dr["iExtraId"]);
                        // A missing or unconvertible iDeptId falls back to 5.
                        try
                        {
                            line.iDeptId = Convert.ToInt16(dr["iDeptId"]);
                        }
                        catch { line.iDeptId = 5; }//Services
                        line.iHourDiff = Convert.ToInt16(dr["iHourDiff"]);
                        line.iLineType = Convert.ToInt16(dr["iLineType"]);
                        line.iOrderId = Convert.ToInt32(dr["iOrderId"]);
                        line.iQty = Convert.ToInt16(dr["iQty"]);
                        line.iReservationLineId = Convert.ToInt32(dr["iReservationLineId"]);
                        line.iRoomId = Convert.ToInt16(dr["iRoomId"]);
                        line.iRoomStatus = Convert.ToInt16(dr["iRoomStatus"]);
                        line.iSort = Convert.ToInt16(dr["iSort"]);
                        line.iSubItemId = Convert.ToInt32(dr["iSubItemId"]);
                        line.iTreatId = Convert.ToInt64(dr["iTreatId"]);
                        line.iWorkerId = Convert.ToInt16(dr["iWorkerId"]);
                        line.sActivityDesc = dr["sActivityDesc"].ToString();
                        line.sClientName = dr["sClientName"].ToString();
                        // These fallbacks let templates without iOrderFlag or sTreatColor columns
                        // still load: the missing value becomes 0 or an empty string.
                        try
                        {
                            line.iOrderFlag = Convert.ToInt32(dr["iOrderFlag"]);
                        }
                        catch { line.iOrderFlag = 0; }
                        line.bVIP = false;
                        line.sExtraDesc = dr["sExtraDesc"].ToString();
                        line.sRemark = dr["sRemark"].ToString();
                        line.sAddsRemark = dr["sAddsRemark"].ToString();
                        line.sTreatDesc = dr["sTreatDesc"].ToString();
                        try
                        {
                            line.sTreatColor = dr["sTreatColor"].ToString();
                        }
                        catch { line.sTreatColor = ""; }
                        line.sWorkerColor = dr["sWorkerColor"].ToString();
                        line.sWorkerName = dr["sWorkerName"].ToString();
                    }
                }
                // After an incremental fill, orders with iResMode 7 that replicated since the last
                // fill update bPaid on every line with the same item and order. This uses the same
                // zero-price, bPaid or iOTH_HU rule as pass 1. An exception here sends control to
                // the outer catch, so Fill returns false.
                if (!bFirstTime)
                {
                    // This filter uses _dtLastFill without the one-minute margin that the main
                    // templates get.
                    sSQL = "select iItemId, iOrderId, bPaid, cPrice, iOTH_HU from Orders where iResMode = 7 and dtRepl >= '"
                        + _dtLastFill.ToString("yyyy-MM-dd HH:mm") + "'";
                    int iNewOrderId;
                    bool bNewPaid;
                    DataSet ds = _mdb.ds(sSQL);
                    for (int x = 0; ds != null && x < ds.Tables[0].Rows.Count; x++)
                    {
                        iNewItemId = Convert.ToInt16(ds.Tables[0].Rows[x]["iItemId"]);
                        iNewOrderId = Convert.ToInt32(ds.Tables[0].Rows[x]["iOrderId"]);
                        bNewPaid = Convert.ToBoolean(ds.Tables[0].Rows[x]["bPaid"]);
                        try
                        {
                            if (Convert.ToDecimal(ds.Tables[0].Rows[x]["cPrice"]) == 0)
                            {
                                bNewPaid = true;
                            }
                            if (bNewPaid == false)
                            {
                                bNewPaid = Convert.ToInt32(ds.Tables[0].Rows[x]["iOTH_HU"]) == 1;
                            }
                        }
                        catch { }
                        for (int y = 0; y < lst.Count; y++)
                        {
                            line = lst[y];
                            if (line.iItemId == iNewItemId && line.iOrderId == iNewOrderId)
                            {
                                line.bPaid = bNewPaid;
                            }
                        }
                    }
                }
                // Timestamps move only on success, so after a failed fill the next call reads the
                // same window again. A forced fill advances _dtLastFill but leaves _dtLastRepl
                // alone, so the replication check is not reset by a forced load.
                if (blnRet)
                {
                    if (!bForceLoad)
                    {
                        _dtLastRepl = dtNow;
                    }
                    _dtLastFill = dtNow;
                }
            }
            catch (Exception)
            {
                blnRet = false;
            }
            return blnRet;

        }
        /// <summary>
        /// Rebuilds the whole list from the token's cache for the range dtStart to dtEnd instead of
        /// from SQL. It returns false if any cache lookup or step fails, but keeps whatever lines
        /// were built before the failure.
        /// </summary>
        public bool FillByCash(DateTime dtStart, DateTime dtEnd)
        {
            bool bStatus = true;
            DateTime dtNow = DateTime.Now;

            bxAdds adds = null;
            bxOrders orders = null;
            bxReservations res = null;

            bool bMidaLiaItemHasSubItems = true;
            if (_Token.bHeadOffice == false)
            {
                bMidaLiaItemHasSubItems = _mdb.ExecuteIntScalar("select sum(iQty) from SubItems where iItemId = " + _Token.iItemId.ToString()) > 0;
            }
            try
            {
                // Warms the caches before the loop. Head office does this for every item in
                // lstItems, and other stations only for their own item. A single-day range uses
                // the one-date calls, while a longer range loads orders for the span and adds one
                // day at a time, including dtEnd.
                if (_Token.bHeadOffice)
                {
                    foreach (CItem item in _Token.lstItems)
                    {
                        if (dtStart == dtEnd)
                        {
                            _Token.Cache.Orders.Get(item.iItemId, dtStart);
                            _Token.Cache.Adds.Get(item.iItemId, dtStart);
                        }
                        else
                        {
                            _Token.Cache.Orders.Get(item.iItemId, dtStart, dtEnd);
                            for (DateTime d = dtStart; d <= dtEnd; d = d.AddDays(1))
                                _Token.Cache.Adds.Get(item.iItemId, d);
                        }
                        _Token.Cache.ActvTreatTypes.Get(item.iItemId);
                        _Token.Cache.ServiceWorkers.Get(item.iItemId);
                    }
                }
                else
                {
                    if (dtStart == dtEnd)
                    {
                        _Token.Cache.Orders.Get(_Token.iItemId, dtStart);
                        _Token.Cache.Adds.Get(_Token.iItemId, dtStart);
                    }
                    else
                    {
                        _Token.Cache.Orders.Get(_Token.iItemId, dtStart, dtEnd);
                        for (DateTime d = dtStart; d <= dtEnd; d = d.AddDays(1))
                            _Token.Cache.Adds.Get(_Token.iItemId, d);
                    }
                    _Token.Cache.ActvTreatTypes.Get(_Token.iItemId);
                    _Token.Cache.ServiceWorkers.Get(_Token.iItemId);
                }
                    

                List<bxActivities> actvCache = null;
                // For head office, the activities of all items are joined into one list. The first
                // item's list is used as it is and the others are appended to it.
                if (_Token.bHeadOffice)
                {
                    foreach (CItem item in _Token.lstItems)
                    {
                        if (actvCache == null)
                            actvCache = _Token.Cache.Activities.Get(item.iItemId, dtStart, dtEnd);
                        else
                        {
                            foreach (bxActivities actv in _Token.Cache.Activities.Get(item.iItemId, dtStart, dtEnd))
                                actvCache.Add(actv);
                        }
                    }
                }
                else
                    actvCache = _Token.Cache.Activities.Get(_Token.iItemId, dtStart, dtEnd);
                // Only activities with status 1 go on to the rebuild below.
                actvCache = actvCache.Where(item => item.iStatus == 1).ToList();

                short iNewItemId, iNewIndex;
                int iNewAddsLineId;
                CActivitiesBoard_InMemoryList_Line line = null;
                // Unlike Fill, this method drops every existing line, so the list afterwards holds
                // only what this range produces.
                lst.Clear();
                foreach (bxActivities actv in actvCache)
                {
                    // Each cache lookup that throws marks the result as failed and leaves its
                    // variable null.
                    try
                    {
                        adds = null;
                        adds = _Token.Cache.Adds.Get(actv.iItemId, actv.iAddsLineId);
                    }
                    catch
                    {
                        adds = null;
                        bStatus = false;
                    }
                    try
                    {
                        orders = null;
                        orders = _Token.Cache.Orders.Get(adds.iItemId, adds.iOrderId, adds.iLineType);
                    }
                    catch
                    {
                        orders = null;
                        bStatus = false;
                    }
                    try
                    {
                        res = null;
                        if (adds.iReservationLineId > 0)
                        {
                            res = _Token.Cache.ResLines.Get(adds.iItemId, adds.iReservationLineId);
                        }
                    }
                    catch
                    {
                        res = null;
                        bStatus = false;
                    }
                    // A line is kept only when the activity, the adds line and the order all have
                    // non-zero status, and the reservation line is either absent or also non-zero.
                    if (actv.iStatus != 0 && adds.iLineStatus != 0 && orders.iStatus != 0 && (res == null || res.iLineStatus != 0))
                    {
                        iNewItemId = actv.iItemId;
                        iNewAddsLineId = actv.iAddsLineId;
                        iNewIndex = actv.iIndex;
                        line = GetLine(iNewItemId, iNewAddsLineId, iNewIndex);
                        if (line == null)
                        {
                            line = new CActivitiesBoard_InMemoryList_Line();
                            line.iItemId = iNewItemId;
                            line.iAddsLineId = iNewAddsLineId;
                            line.iIndex = iNewIndex;

                            lst.Add(line);
                        }
                        var cache_adds = adds;
                        // A package line that is not the package header takes its coupon data from
                        // its package parent line.
                        if(adds.iPackageId > 0 && adds.bIsPackageHeader == false)
                        {
                            cache_adds = _Token.Cache.Adds.Get(adds.iItemId, adds.iPackageParentLineId);
                        }

                        // A line counts as paid when the order is paid or has a zero price, and
                        // also has no coupon or has its coupon received. For example, a zero-price
                        // order with an unreceived coupon gives false.
                        line.bPaid = (orders.bPaid || orders.cPrice == decimal.Zero) && (cache_adds.bCoupon == false || (cache_adds.bCoupon == true && cache_adds.bCouponRecieved == true));
                        line.bCoupon = cache_adds.bCoupon;
                        line.bCouponRecieved = cache_adds.bCouponRecieved;
                        line.dtEnd = actv.dtEnd;
                        // The order end is the order start plus iNights days. For example, a start
                        // on the 3rd with 2 nights gives the 5th.
                        line.dtOrderEnd = orders.dtStart.AddDays(orders.iNights);
                        line.dtOrderStart = orders.dtStart;
                        line.dtStart = actv.dtStart;
                        line.iACT_Status = actv.iStatus;
                        line.iAdds_LineStatus = adds.iLineStatus;
                        // Without a reservation line, iAdds_Status defaults to 1.
                        line.iAdds_Status = res == null ? Convert.ToInt16(1) : res.iStatus;
                        line.iActivityId = actv.iActivityId;
                        // An activity item id of 0 means the activity belongs to the line's own
                        // item.
                        line.iActivityItemId = actv.iActivityItemId == 0 ? actv.iItemId : actv.iActivityItemId;
                        bxActivitiesTypes activtyInfo = null;
                        try
                        {
                            activtyInfo = _Token.Cache.ActivitiesTypes.Get(line.iActivityItemId, line.iActivityId);
                        }
                        catch{
                            activtyInfo = null;
                            bStatus = false;
                        }
                        line.iActivityType = activtyInfo.iType;
                        line.iAddsQty = adds.iQty;
                        // The client comes from the reservation line when there is one with a
                        // non-zero client. Otherwise it comes from the order.
                        line.iClientId = res == null || res.iClientId == 0 ? orders.iClientId : res.iClientId;
                        line.iExtraId = adds.iExtraId;
                        try
                        {
                            line.iDeptId = activtyInfo.iDeptId;
                        }
                        catch { line.iDeptId = 5; } //Services
                        // This is the whole hours of the duration, as the query's datediff(hh)
                        // gives in Fill. For example, 2h gives 2.
                        line.iHourDiff = Convert.ToInt16(Math.Floor((actv.dtEnd - actv.dtStart).TotalHours));
                        line.iLineType = orders.iLineType;
                        line.iOrderId = orders.iOrderId;
                        line.iQty = actv.iQty;
                        line.iReservationLineId = res == null ? adds.iReservationLineId : res.iLineId;
                        // Room and sub-item ids are filled only for activity id -1 with a
                        // reservation line present. Every other case gets 0.
                        line.iRoomId = Convert.ToInt16(actv.iActivityId == -1 ? res == null ? 0 : res.iRoomId : 0);
                        line.iRoomStatus = actv.iRoomStatus;
                        line.iSort = activtyInfo.iSort;
                        // An iSort of 0 becomes 999, so in an ascending sort those lines come
                        // after lines whose order is set below 999.
                        if (line.iSort == 0)
                            line.iSort = 999;
                        line.iSubItemId = actv.iActivityId == -1 ? res == null ? 0 : res.iSubItemId : 0;
                        line.iTreatId = actv.iTreatId;
                        line.iWorkerId = actv.iWorkerId;
                        line.sActivityDesc = activtyInfo.sDesc;
                        // The client name stays empty here. iAgentId further down is set only by
                        // this method, not by Fill.
                        line.sClientName = "";
                        line.iOrderFlag = orders.iFlag;
                        line.bVIP = false;
                        bxItemExtrasPriceList extrasPriceListInfo = null;
                        extrasPriceListInfo = _Token.Cache.ItemExtrasPriceList.Get(line.iItemId, line.iExtraId);

                        line.sExtraDesc = extrasPriceListInfo.sDesc;
                        line.sRemark = actv.sRemark;
                        line.sAddsRemark = adds.sRemark;
                        line.iAgentId = orders == null ? (short)0 : orders.iAgentId;
                        // Treatment text and colour are looked up only for a positive treatment
                        // id.
                        if (actv.iTreatId > 0)
                        {
                            bxActvTreatTypes treatTypeInfo = null;
                            try
                            {
                                treatTypeInfo = _Token.Cache.ActvTreatTypes.Get(actv.iActivityItemId, actv.iTreatId);
                            }
                            catch
                            {
                                treatTypeInfo = null;
                                bStatus = false;
                            }
                            line.sTreatDesc = treatTypeInfo.sDesc;
                            try
                            {
                                line.sTreatColor = treatTypeInfo.sColor;
                            }
                            catch { line.sTreatColor = ""; }
                        }
                        // Worker data is looked up under the parent item of the line's item. Any
                        // failure here is ignored and does not change the returned status.
                        bxServiceWorkers workerInfo = null;
                        try
                        {
                            if (actv.iWorkerId > 0)
                            {
                                workerInfo = _Token.Cache.ServiceWorkers.Get(_Token.GetItem(line.iItemId).iParentItemId, actv.iWorkerId);
                                line.sWorkerName = String.IsNullOrEmpty(workerInfo.sName) ? "" : workerInfo.sName;
                                line.sWorkerColor = String.IsNullOrEmpty(workerInfo.sColor) ? "" : workerInfo.sColor;
                            }                                
                        }
                        catch { }
                    }
                }
            }
            catch (Exception)
            {
                bStatus = false;
            }
            return bStatus;
        }
        /// <summary>
        /// Linear search that returns the first line matching all three key parts, or null when
        /// none does. Each fill calls it once per row, so a fill costs rows times list length.
        /// </summary>
        public CActivitiesBoard_InMemoryList_Line GetLine(short iItemId, int iAddsLineId, short iIndex)
        {
            CActivitiesBoard_InMemoryList_Line oRet = null;
            CActivitiesBoard_InMemoryList_Line line;
            bool blnFind = false;
            for (int i = 0; !blnFind && i < lst.Count; i++)
            {
                line = lst[i];
                if (!blnFind && line.iItemId == iItemId && line.iAddsLineId == iAddsLineId && line.iIndex == iIndex)
                {
                    oRet = line;
                    blnFind = true;
                }
            }
            return oRet;
        }       
        /// <summary>
        /// Copies the lines that pass every filter into a new DataTable and returns its default
        /// view. A line must have bStatus set and adds-line and activity status both equal to 1. It
        /// must match iItemId unless bHeadOffice is true. It must pass the department test and lie
        /// fully inside dtStart to dtEnd. For example, with a window from 08:00 to 20:00, an
        /// activity from 19:00 to 21:00 is left out.
        /// </summary>
        public DataView dv(bool bHeadOffice, short iItemId, DateTime dtStart, DateTime dtEnd, short iDeptId, short iWorkerId)
        {
            CActivitiesBoard_InMemoryList_Line line;
            DataTable olst = new DataTable();
            olst.Columns.Add("", typeof(System.DateTime));

            olst.Columns.Add("iItemId", typeof(Int16));
            olst.Columns.Add("iOrderId", typeof(int));
            olst.Columns.Add("iLineType", typeof(Int16));
            olst.Columns.Add("iAddsLineId", typeof(int));
            olst.Columns.Add("iReservationLineId", typeof(int));
            olst.Columns.Add("iIndex", typeof(Int16));
            olst.Columns.Add("iExtraId", typeof(Int16));
            olst.Columns.Add("iDeptId", typeof(Int16));
            olst.Columns.Add("iAddsQty", typeof(Int16));
            olst.Columns.Add("dtOrderStart", typeof(DateTime));
            olst.Columns.Add("dtOrderEnd", typeof(DateTime));
            olst.Columns.Add("iActivityItemId", typeof(Int16));
            olst.Columns.Add("iActivityId", typeof(Int16));
            olst.Columns.Add("iTreatId", typeof(Int64));
            olst.Columns.Add("iWorkerId", typeof(Int16));
            olst.Columns.Add("sActivityDesc", typeof(string));
            olst.Columns.Add("iSort", typeof(Int16));
            olst.Columns.Add("iActivityType", typeof(Int16));
            olst.Columns.Add("dtStart", typeof(DateTime));
            olst.Columns.Add("dtEnd", typeof(DateTime));
            olst.Columns.Add("iQty", typeof(Int16));
            olst.Columns.Add("iClientId", typeof(int));
            olst.Columns.Add("sClientName", typeof(string));
            olst.Columns.Add("iOrderFlag", typeof(int));
            olst.Columns.Add("bVIP", typeof(bool));
            olst.Columns.Add("iHourDiff", typeof(Int16));
            olst.Columns.Add("bCoupon", typeof(bool));
            olst.Columns.Add("bCouponRecieved", typeof(bool));
            olst.Columns.Add("bPaid", typeof(bool));
            olst.Columns.Add("iRoomStatus", typeof(Int16));
            olst.Columns.Add("sRemark", typeof(string));
            olst.Columns.Add("sAddsRemark", typeof(string));
            olst.Columns.Add("bStatus", typeof(bool));
            olst.Columns.Add("sExtraDesc", typeof(string));
            olst.Columns.Add("sWorkerName", typeof(string));
            olst.Columns.Add("sWorkerColor", typeof(string));
            olst.Columns.Add("iSubItemId", typeof(int));
            olst.Columns.Add("iRoomId", typeof(Int16));
            olst.Columns.Add("sTreatDesc", typeof(string));
            olst.Columns.Add("sTreatColor", typeof(string));
            
            DataRow row;
            try
            {
                for (int x = 0; x < lst.Count; x++)
                {
                    line = lst[x];
                    if (line.bStatus && line.iAdds_LineStatus == 1 && line.iACT_Status == 1)
                    {
                        if (bHeadOffice || line.iItemId == iItemId)
                        {
                            // A negative iDeptId accepts every department, a positive one must
                            // match exactly, and 0 matches no line.
                            if (iDeptId < 0 || (iDeptId > 0 && line.iDeptId == iDeptId))
                            {
                                if (line.dtStart >= dtStart && line.dtEnd <= dtEnd)
                                {
                                    row = olst.NewRow();
                                    row["iItemId"] = line.iItemId;
                                    row["iOrderId"] = line.iOrderId;
                                    row["iLineType"] = line.iLineType;
                                    row["iAddsLineId"] = line.iAddsLineId;
                                    row["iReservationLineId"] = line.iReservationLineId;
                                    row["iIndex"] = line.iIndex;
                                    row["iExtraId"] = line.iExtraId;
                                    row["iDeptId"] = line.iDeptId;
                                    row["iAddsQty"] = line.iAddsQty;
                                    row["dtOrderStart"] = line.dtOrderStart;
                                    row["dtOrderEnd"] = line.dtOrderEnd;
                                    row["iActivityItemId"] = line.iActivityItemId;
                                    row["iActivityId"] = line.iActivityId;
                                    row["iTreatId"] = line.iTreatId;
                                    row["iWorkerId"] = line.iWorkerId;
                                    row["sActivityDesc"] = line.sActivityDesc;
                                    row["iSort"] = line.iSort;
                                    row["iActivityType"] = line.iActivityType;
                                    row["dtStart"] = line.dtStart;
                                    row["dtEnd"] = line.dtEnd;
                                    row["iQty"] = line.iQty;
                                    row["iClientId"] = line.iClientId;
                                    row["sClientName"] = line.sClientName;
                                    row["iOrderFlag"] = line.iOrderFlag;
                                    row["bVIP"] = line.bVIP ? 1 : 0;
                                    row["iHourDiff"] = line.iHourDiff;
                                    row["bCoupon"] = line.bCoupon;
                                    row["bCouponRecieved"] = line.bCouponRecieved;
                                    row["bPaid"] = line.bPaid;
                                    row["iRoomStatus"] = line.iRoomStatus;
                                    row["sRemark"] = line.sRemark;
                                    row["sAddsRemark"] = line.sAddsRemark;
                                    row["bStatus"] = line.bStatus;
                                    row["sExtraDesc"] = line.sExtraDesc;
                                    row["sWorkerName"] = line.sWorkerName;
                                    row["sWorkerColor"] = line.sWorkerColor;
                                    row["iSubItemId"] = line.iSubItemId;
                                    row["iRoomId"] = line.iRoomId;
                                    row["sTreatDesc"] = line.sTreatDesc;
                                    row["sTreatColor"] = line.sTreatColor;
                                    olst.Rows.Add(row);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception err)
            {
                // An exception is logged, and the rows added before it are still returned.
                CLogger.LogErr("CActivitiesBoard_InMemList.dv", err);
            }
            return olst.DefaultView;
        }

        /// <summary>
        /// This returns the unscheduled set, reloaded when replication has moved past the last
        /// reload or the date or department differs. Until the first successful reload, it can return null.
        /// </summary>
        public DataSet dvNotScheduled(bool bHeadOffice, short iItemId, DateTime dtDate, short iDeptId)
        {
            // Unlike Fill, this reads the "dtLastRepl" parameter. If that read throws, the date
            // stays at the sentinel, so only a change of date or department forces a reload.
            string sSQL;
            DateTime dtNow = DateTime.Now;
            DateTime dtReplAll = Convert.ToDateTime("2001-01-01");
            try
            {
                dtReplAll = _mdb.GetdtParam(_Token.iLoginItemId, "dtLastRepl");
            }
            catch
            {

            }

            // The cached set is returned only when replication has not moved past the last reload
            // and both the date and the department are the same as last time.
            if (!(dtReplAll > _dtLastRepl_NonScheduled) && dtDate == _dtLastDate_NonScheduled && iDeptId == _iLastDeptId_NonScheduled)
            {
                return _ds_NonScheduled;
            }
            if (_sSQL_NonScheduled == "")
            {
                sSQL = _mdb.SQLQuery("ActivityMgr");
                // Piece 2 of the '~'-separated query text is the unscheduled template. It is
                // loaded once and kept.
                sSQL = sSQL.Split(Convert.ToChar("~"))[2];
                _sSQL_NonScheduled = sSQL;
            }
            sSQL = _sSQL_NonScheduled;
            sSQL = sSQL.Replace("@bHeadOffice", _Token.bHeadOffice ? "1" : "0");
            sSQL = sSQL.Replace("@iItemId", _Token.iItemId.ToString());
            // @dtNow is one day before EldeTro.dt.Now(), while @dtStart and @dtEnd cover dtDate up
            // to the next day.
            sSQL = sSQL.Replace("@dtNow", EldeTro.dt.Now().AddDays(-1).ToString("yyyy-MM-dd"));
            sSQL = sSQL.Replace("@dtStart", dtDate.ToString("yyyy-MM-dd"));
            sSQL = sSQL.Replace("@dtEnd", dtDate.AddDays(1).ToString("yyyy-MM-dd"));
            sSQL = sSQL.Replace("@iDeptId", iDeptId.ToString());
            sSQL = sSQL.Replace("@iWalkInCustomer", 0.ToString());

            // The field is replaced before names are filled in. If a client lookup throws, the new
            // set is already stored, but the cache key is not updated, so the next call reloads.
            _ds_NonScheduled = _mdb.ds(sSQL);
            for(int i = 0; i < _ds_NonScheduled.Tables[0].Rows.Count; i++)
            {
                DataRow row = _ds_NonScheduled.Tables[0].Rows[i];
                // Rows without a client name get their name, first phone and VIP flag from the
                // client cache, which is keyed by the token's parent item.
                if(row["sClientName"].ToString() == "")
                {
                    int iNewClientId = Convert.ToInt32(row["iClientId"]);
                    bxClientLight clientInfo = _Token.Cache.Clients.Get(_Token.iParentItemId, iNewClientId);
                    row["sClientName"] = clientInfo.sFullName;
                    row["sTels"] = clientInfo.sTel1;
                    row["bVIP"] = clientInfo.bVIP;
                }
            }
            // The key is saved only after the set loads and the client names are filled in.
            _dtLastFill_NonScheduled = _dtLastRepl_NonScheduled = dtNow;
            _dtLastDate_NonScheduled = dtDate;
            _iLastDeptId_NonScheduled = iDeptId;
            return _ds_NonScheduled;
        }
        #endregion

        #region Private Methods
        #endregion
    }
}
