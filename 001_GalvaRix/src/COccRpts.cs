/*
 * Computes occupancy statistics for one item and branch over a date range, per sub item and as a
 * total, and renders them as a DataTable or XML strings. Fill runs FillSubItems, which clears
 * state and seeds m_htSIRes with the listed sub items plus a total entry, then fetches reservation
 * rows. InsertDeletedRooms then adds entries for sub ids seen only in reservations, and
 * FillResLines tallies each entry per month slot or over the whole range. Most tallies go into
 * both the sub item entry and the total entry, and ranges of ten days or fewer also fill GBDay.
 * The getters only read this state, so Fill must run first, and the month-based getters need
 * Fill(true).
 */
using EldeTro;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Xml;

namespace GalvaRix
{
    /// <summary>
    /// Holds one report's range, its per sub item results and the shared total between a call to
    /// Fill and the getters that render them. A new Fill rebuilds everything, so the same instance
    /// can be refilled after its range fields are set by a constructor.
    /// </summary>
    public class COccRpts
    {
        #region Inner Variables
        private string m_sName;
        private short _iItemId;
        private short _iItemBranchId;
        /// <summary>
        /// Start of the reporting range; the code counts days from here up to but not including
        /// _dtRptEnd.
        /// </summary>
        private DateTime _dtRptStart;
        /// <summary>
        /// Exclusive end of the range: day loops stop before it, and reservation ends on or after
        /// it are clipped to the day before.
        /// </summary>
        private DateTime _dtRptEnd;
        private bool _bHeadOffice;
        /// <summary>
        /// Count of sub items whose bExcStat flag was set, incremented by FillSubItems and reset by
        /// ClearData.
        /// </summary>
        private int m_iExcStat;
        /// <summary>
        /// Count of entries added for sub items, listed and deleted-room alike, excluding the total
        /// entry.
        /// </summary>
        private int m_iSubItems;
        /// <summary>
        /// Sub item id to CSIOccInfo map; the total over all counted sub items lives in the same
        /// table under _TotalSiKey.
        /// </summary>
        private Hashtable m_htSIRes;
        /// <summary>
        /// Key and iSubItemId of the total entry. A sub item row carrying this id would make
        /// Hashtable.Add throw, and Fill would then return false.
        /// </summary>
        private const int _TotalSiKey = -99;
        private BCDBInterface _DBInterface;
        private eLang_t m_eLang;
        /// <summary>
        /// Per-day buckets keyed by date, built only by Fill_GBDay for ranges of ten days or fewer;
        /// it stays null otherwise, which OccByDay reads as an empty result.
        /// </summary>
        private Dictionary<DateTime, CSIOccResInfo> GBDay;
        #endregion


        #region Constructors and Destructor
        /// <summary>
        /// Item and branch 0 with both dates set to today, which gives a range of zero days.
        /// </summary>
        public COccRpts(BCDBInterface DBInterface, eLang_t eLang, string sReportName)
            : this(DBInterface, eLang, sReportName, 0, 0, DateTime.Today, DateTime.Today)
        { }

        /// <summary>
        /// Start and end are both today, so _iTotalDays is 0 until the range is filled some other
        /// way.
        /// </summary>
        public COccRpts(BCDBInterface DBInterface, eLang_t eLang, string sReportName, short iItemId, short iItemBranchId)
            : this(DBInterface, eLang, sReportName, iItemId, iItemBranchId, DateTime.Today, DateTime.Today)
        { }

        /// <summary>
        /// The end defaults to today; a start later than today makes the main constructor push the
        /// end to the last day of December of the start's year.
        /// </summary>
        public COccRpts(BCDBInterface DBInterface, eLang_t eLang, string sReportName, short iItemId, short iItemBranchId, DateTime dtReportStartDate)
            : this(DBInterface, eLang, sReportName, iItemId, iItemBranchId, dtReportStartDate, DateTime.Today)
        { }

        /// <summary>
        /// Covers one calendar month: the end is the first day of the next month and is exclusive.
        /// For month 12, AddMonths rolls the end over into January of the following year.
        /// </summary>
        public COccRpts(BCDBInterface DBInterface, eLang_t eLang, string sReportName, short iItemId, short iItemBranchId, int iYear, int iMonth)
        {
            _DBInterface = DBInterface;
            m_eLang = eLang;

            Name = sReportName;
            _iItemId = iItemId;
            _iItemBranchId = iItemBranchId;
            _dtRptStart = new DateTime(iYear, iMonth, 1);
            _dtRptEnd = _dtRptStart.AddMonths(1);
            _bHeadOffice = false;
            // The hashtable must exist before ClearData, which calls Clear on it.
            m_htSIRes = new Hashtable();

            // Leaves GBDay null and the counters at zero, so nothing can be read before Fill.
            ClearData();
        }

        public COccRpts(BCDBInterface DBInterface, eLang_t eLang, string sReportName, short iItemId, short iItemBranchId, DateTime dtReportStartDate, DateTime dtReportEndDate)
        {
            // A start after the end replaces the end with the last day of December in the start's
            // year, rather than swapping the two dates.
            if (dtReportStartDate > dtReportEndDate)
            {
                dtReportEndDate = new DateTime(dtReportStartDate.Year, 12, DateTime.DaysInMonth(dtReportStartDate.Year, 12));
            }
            _DBInterface = DBInterface;
            m_eLang = eLang;

            Name = sReportName;
            _iItemId = iItemId;
            _iItemBranchId = iItemBranchId;
            _dtRptStart = dtReportStartDate;
            _dtRptEnd = dtReportEndDate;
            _bHeadOffice = false;
            m_htSIRes = new Hashtable();

            ClearData();
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Drops all entries, including the total, and the day buckets. FillSubItems calls this
        /// first, so each Fill starts from an empty table.
        /// </summary>
        public void ClearData()
        {
            m_htSIRes.Clear();
            GBDay = null;
            m_iExcStat = 0;
            m_iSubItems = 0;
        }
        #endregion

        #region Public Properties
        public string Name
        {
            get { return m_sName; }
            set { m_sName = value; }
        }

        public bool HeadOffice
        {
            get { return _bHeadOffice; }
            set { _bHeadOffice = value; }
        }

        /// <summary>
        /// Whole days between start and exclusive end; TimeSpan.Days drops any partial day. The
        /// month constructor gives 30 for a 30-day month.
        /// </summary>
        protected int _iTotalDays
        {
            get
            {
                return (_dtRptEnd - _dtRptStart).Days;
            }
        }
        
        /// <summary>
        /// Totals over all sub items
        /// </summary>
        public CSIOccInfo TotalInfo
        {
            // Reads the entry FillSubItems stores under _TotalSiKey; before any Fill the table has
            // no such key.
            get { return (CSIOccInfo)m_htSIRes[_TotalSiKey]; }
        }

        /// <summary>
        /// Copies every value in the table, the total entry and deleted-room entries included.
        /// Hashtable enumeration order is unspecified, so the iSort order used in FillSubItems is
        /// not kept here.
        /// </summary>
        public List<CSIOccInfo> lstSIOccInfo
        {
            get
            {
                List<CSIOccInfo> arrRes = new List<CSIOccInfo>();

                foreach (DictionaryEntry de in m_htSIRes)
                {
                    CSIOccInfo info = (CSIOccInfo)de.Value;
                    arrRes.Add(info);
                }

                return arrRes;
            }
        }

        public eLang_t Language
        {
            get { return m_eLang; }
            set { m_eLang = value; }
        }

        /// <summary>
        /// Steps back one day from the exclusive end so that an end on the first day of the next
        /// month does not count as an extra month. For a single full month the result is 0; callers
        /// add 1 to get the number of month slots.
        /// </summary>
        public int GetMonthDifference()
        {
            return GetMonthDifference(_dtRptStart, _dtRptEnd.AddDays(-1));
        }
        /// <summary>
        /// Compares only year and month and ignores the days; Math.Abs makes the order of the
        /// arguments irrelevant. From November of one year to February of the next: 12 × 1 + 2 − 11
        /// = 3.
        /// </summary>
        public static int GetMonthDifference(DateTime startDate, DateTime endDate)
        {
            return Math.Abs(12 * (endDate.Year - startDate.Year) + endDate.Month - startDate.Month);
        }

        /// <summary>
        /// Daily occupancy percent: 100 × iOcc divided by the total entry's iQty minus that day's
        /// iOOO and iOTH_OU. With a total iQty of 20, a day with iOcc 5, iOOO 2 and iOTH_OU 0 gives
        /// 500 / 18 ≈ 27.78. The result is empty when GBDay was not built.
        /// </summary>
        public Dictionary<DateTime, double> OccByDay
        {
            get
            {
                Dictionary<DateTime, double> occByDay = new Dictionary<DateTime, double>();

                if (GBDay != null)
                {
                    int totalQty = 0;                                               
                        // The total iQty is the sum of iQty over listed, non-excluded sub items
                        // only, matching the entries that Fill_GBDay counts.
                        totalQty = ((CSIOccInfo)m_htSIRes[_TotalSiKey]).iQty;

                    double occ;
                    foreach (KeyValuePair<DateTime, CSIOccResInfo> kvp in GBDay)
                    {
                        try
                        {
                           occ = Convert.ToDouble(100 * kvp.Value.iOcc) / Convert.ToDouble(totalQty - kvp.Value.iOOO - kvp.Value.iOTH_OU);
                        }
                        catch
                        {
                            occ = 0;
                        }
                        occByDay.Add(kvp.Key, occ);
                    }
                }
                return occByDay;
            }
        }
        #endregion

        #region Public Subs

        /// <summary>
        /// Seeds m_htSIRes from the sub item table and then appends the total entry. Every entry
        /// gets seven weekday slots, and month slots only when grouping by month.
        /// </summary>
        private void FillSubItems(bool bGroupByMonth)
        {
            ClearData();

            CSIOccInfo info;

            // Sorts by iSort, then iSubItemId, and keeps only rows with iQty above zero. A
            // zero-quantity sub item therefore gets no entry here, and if it has reservations
            // InsertDeletedRooms later adds it as a deleted room.
            DataView dvSI = _DBInterface.dsSubItems(_iItemId, _iItemBranchId, 0).Tables[0].DefaultView;
            dvSI.Sort = "iSort, iSubItemId";
            dvSI.RowFilter = "iQty > 0";
            int totalQty = 0;

            // Number of month slots; for example, a range spanning parts of three calendar months
            // gives 2 + 1 = 3.
            int months = GetMonthDifference() + 1;

            for (int i = 0; i < dvSI.Count; i++)
            {
                info = new CSIOccInfo();
                info.iItemId = _iItemId;
                info.iSubItemId = Convert.ToInt32(dvSI[i]["iSubItemId"]);
                info.sName = dvSI[i]["sName"].ToString();
                bool bDorm = false;
                // A missing column or a value Convert.ToBoolean rejects leaves bDorm false.
                try
                {
                    bDorm = Convert.ToBoolean(dvSI[i]["bDorm"]);
                }
                catch { }
                // A dorm sub item counts one standard person, so its persons percentage compares
                // beds sold against single capacity.
                if (bDorm)
                    info.iStandardPersons = 1;
                else
                {
                    try
                    {
                        // Falls back to 2 standard persons when the value is missing or will not
                        // convert to short.
                        info.iStandardPersons = Convert.ToInt16(dvSI[i]["iStandardPersons"]);
                    }
                    catch
                    {
                        info.iStandardPersons = 2;
                    }
                }
                // No fallback here: a value that will not convert throws out of FillSubItems, and
                // Fill then returns false.
                info.iQty = Convert.ToInt16(dvSI[i]["iQty"]);
                try
                {
                    info.bExcStat = Convert.ToBoolean(dvSI[i]["bExcStat"]);
                }
                catch
                {
                    info.bExcStat = false;
                }
                
                info.bDeletedRoom = false;

                // Excluded sub items keep their entry but add nothing to the total capacity;
                // FillResLines skips them.
                if (info.bExcStat)
                    m_iExcStat++;
                else
                    totalQty += info.iQty;

                m_iSubItems++;

                if (bGroupByMonth)
                    info.arrMonthResInfo = new CSIOccResInfo[months];
                // Indexed by DayOfWeek as an int, 0 through 6. Only the total entry's slots are
                // ever incremented.
                info.aWeekDaysResInfo = new CSIOccResInfo[7];
                // Hashtable.Add throws on a repeated sub item id, which ends Fill with false.
                m_htSIRes.Add(info.iSubItemId, info);

            }

            // The total entry carries the summed quantity and zero standard persons. Callers read
            // only its counts and month slots, never its persons ratio.
            info = new CSIOccInfo();
            info.iItemId = _iItemId;
            info.iSubItemId = _TotalSiKey;
            info.sName = "Total";//Total
            info.iStandardPersons = 0;
            info.iQty = Convert.ToInt16(totalQty);
            info.bExcStat = false;
            info.bDeletedRoom = false;
            if (bGroupByMonth)
                info.arrMonthResInfo = new CSIOccResInfo[months];
            info.aWeekDaysResInfo = new CSIOccResInfo[7];
            m_htSIRes.Add(info.iSubItemId, info);
        }

        /// <summary>
        /// The order of steps matters. FillSubItems clears and seeds the table, and
        /// InsertDeletedRooms must add the missing ids before FillResLines takes its snapshot of
        /// the keys. Any exception from these steps makes the method return false, with whatever
        /// was tallied up to that point left in place.
        /// </summary>
        public bool Fill(bool bGroupByMonth)
        {
            bool bRes = true;
            try
            {
                FillSubItems(bGroupByMonth);
                // Reservation rows for the item, branch and range. The first table of this DataSet
                // feeds every later step.
                DataSet dsRes = _DBInterface.dsReservations_2(_iItemId, _iItemBranchId, _dtRptStart, _dtRptEnd);

                InsertDeletedRooms(dsRes, bGroupByMonth);
                FillResLines(dsRes, bGroupByMonth);
            }
            catch (Exception ex)
            {
                bRes = false;
            }
            return bRes;

        }

        /// <summary>
        /// Fills with month grouping and turns the total entry's month slots into a table; returns
        /// null when Fill reports failure.
        /// </summary>
        public DataTable dtbl_FillReservationsByMonth()
        {
            bool bByMonth = true;
            if (!Fill(bByMonth))
                return null;
            else
                return GetDataTableByMonth();
        }
        #endregion

        /// <summary>
        /// Counts occupied rows per calendar day across the whole reservation table, with no month
        /// slots involved. FillResLines calls it only for ranges of ten days or fewer.
        /// </summary>
        private bool Fill_GBDay(DataTable tbl)
        {
            bool bRes = true;
            try
            {
                const short ostOccupied = 1;
                // The day buckets are created once per Fill, as ClearData drops them.
                if (GBDay == null)
                {
                    GBDay = new Dictionary<DateTime, CSIOccResInfo>();
                    // One bucket per day from the start up to but excluding the end, each worth
                    // one night.
                    for (DateTime day = _dtRptStart; day < _dtRptEnd; day = day.AddDays(1))
                    {
                        CSIOccResInfo dailyInfo = new CSIOccResInfo();
                        dailyInfo.iNightsInRange = 1;
                        GBDay.Add(day, dailyInfo);
                    }
                }


                foreach (DataRow dr in tbl.Rows)
                {
                    // Only rows whose iStatus equals ostOccupied count here; cancellations play no
                    // part in the daily buckets.
                    if (Convert.ToInt32(dr["iStatus"]) == ostOccupied)
                    {
                        int iSubItemId = Convert.ToInt32(dr["iSubItemId"]);
                        int iOrderId = Convert.ToInt32(dr["iOrderId"]);
                        // Rows whose sub item has no entry in m_htSIRes, such as ids of zero or
                        // below, are skipped. InsertDeletedRooms adds entries for ids above zero.
                        if (!m_htSIRes.ContainsKey(iSubItemId))
                            continue;
                        CSIOccInfo SubItem = (CSIOccInfo)m_htSIRes[iSubItemId];
                        // Excluded and deleted-room entries are left out, so the daily counts
                        // match the capacity that OccByDay takes from the total entry's iQty.
                        if (!SubItem.bExcStat && !SubItem.bDeletedRoom)
                        {
                            DateTime dtStart = Convert.ToDateTime(dr["dtStart"]);
                            DateTime dtEnd = Convert.ToDateTime(dr["dtEnd"]);
                            // Clips the stay to the range, keeping the last day inclusive: an end
                            // on or after the exclusive range end becomes the range's final day.
                            if (dtStart < _dtRptStart)
                                dtStart = _dtRptStart;
                            if (dtEnd >= _dtRptEnd)
                            {
                                dtEnd = _dtRptEnd.AddDays(-1);
                            }
                            const int ouHouseUse = 2;
                            // A value that will not convert throws into the outer catch, which
                            // ends the loop; buckets filled by earlier rows remain.
                            short iOTH_HU = Convert.ToInt16(dr["iOTH_HU"]);
                            int iBeds;
                            try
                            {
                                // Missing or unconvertible beds default to 2 and quantity to 1,
                                // the same defaults FillResLines_2 uses.
                                iBeds = Convert.ToInt32(dr["iBeds"]);
                            }
                            catch
                            {
                                iBeds = 2;
                            }
                            int qty;
                            try
                            {
                                qty = Convert.ToInt32(dr["iQty"]);
                            }
                            catch
                            {
                                qty = 1;
                            }

                            // Each night of the clipped stay counts once. A house-use row adds one
                            // to iOTH_OU whatever its quantity, and a negative order id adds one
                            // to iOOO. Any other row adds qty to iOcc and iBeds to iOccPersons; a
                            // row with qty 2 and 3 beds adds 2 and 3 on every day it covers.
                            for (DateTime dayInRange = dtStart; dayInRange <= dtEnd; dayInRange = dayInRange.AddDays(1))
                            {
                                CSIOccResInfo dailyInfo = GBDay[dayInRange];
                                if (iOTH_HU == ouHouseUse)
                                {
                                    dailyInfo.iOTH_OU++;
                                }
                                else if (iOrderId < 0)
                                {
                                    dailyInfo.iOOO++;
                                }
                                else
                                {
                                    dailyInfo.iOcc += (short)qty;
                                    dailyInfo.iOccPersons = (short)(dailyInfo.iOccPersons + iBeds);
                                }
                                // Stores the updated counters back under the day key, where
                                // OccByDay later reads them.
                                GBDay[dayInRange] = dailyInfo;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return bRes;

        }

        /// <summary>
        /// Tallies one sub item's rows for a single slot from a_dtStart up to, but not including,
        /// a_dtEnd. An iIndex of 0 or more selects a month slot; -1 means the whole range, with no
        /// month arrays touched. Every count goes to both the sub item and the total entry. Any
        /// exception stops the row loop and returns false.
        /// </summary>
        private bool FillResLines_2(ref DataTable table, ref CSIOccInfo SubItem, DateTime a_dtStart, DateTime a_dtEnd, short iIndex)
        {
            bool bRes = true;

            // Excluded sub items contribute nothing and report success.
            if (SubItem.bExcStat)
            {
                return bRes;
            }
            bool bIsDeletedRoom = SubItem.bDeletedRoom;

            const short ostOccupied = 1;

            DateTime dtStart;
            DateTime dtEnd;
            int iOrderId = 0;
            int iBeds;
            int qty;
            short iDayIdx;
            short iNights;
            short iOTH_HU;
            // The total entry is read once here and written back into the table when the method
            // ends.
            CSIOccInfo totalInfo = (CSIOccInfo)m_htSIRes[_TotalSiKey];
            string strSelect = "";

            // Sets up the month slot. Its iNightsInRange is the slot length in days, and its daily
            // array gets one element per night, numbered from the slot's first day of the month. A
            // slot from the 15th of a 31-day month up to the 1st of the next has 17 nights,
            // numbered 15 through 31.
            if (iIndex >= 0)
            {
                ref var monthInfo = ref SubItem.arrMonthResInfo[iIndex];
                monthInfo.iNightsInRange = Convert.ToInt32((a_dtEnd - a_dtStart).Days);
                SubItem.arrMonthResInfo[iIndex].sDesc = a_dtStart.ToString("MM/yy");
                SubItem.arrMonthResInfo[iIndex].dtHeadOfMonth = a_dtStart;

                SubItem.arrMonthResInfo[iIndex].arrDayilyResInfo = new CSIOccDailyResInfo[SubItem.arrMonthResInfo[iIndex].iNightsInRange];
                for (int i = 0; i < SubItem.arrMonthResInfo[iIndex].arrDayilyResInfo.Length; i++)
                {
                    SubItem.arrMonthResInfo[iIndex].arrDayilyResInfo[i].iDayOfMonth = Convert.ToInt16(a_dtStart.Day + i);
                }

                // Listed sub items add slot nights × iQty to the total capacity. A deleted room
                // instead adds only the nights it was booked, further down.
                if (!bIsDeletedRoom)
                    totalInfo.arrMonthResInfo[iIndex].iNightsInRange += SubItem.arrMonthResInfo[iIndex].iNightsInRange * SubItem.iQty;

                // The first sub item to reach a slot labels the total's slot; later ones leave it
                // as it is.
                if (totalInfo.arrMonthResInfo[iIndex].sDesc == null)
                {
                    totalInfo.arrMonthResInfo[iIndex].sDesc = a_dtStart.ToString("MM/yy");
                    totalInfo.arrMonthResInfo[iIndex].dtHeadOfMonth = a_dtStart;
                }
            }
            // In whole-range mode every row of the sub item is taken, since the rows were already
            // fetched for the report range.
            if (iIndex == -1)
            {
                strSelect = string.Format("iSubItemId = {0}", SubItem.iSubItemId);
            }
            else
            {
                // DataTable expression that keeps rows overlapping the slot's first to last day,
                // both inclusive. The dates are formatted as yyyy-MM-dd text and compared with the
                // dtStart and dtEnd columns. The four alternatives cover the slot's first or last
                // day falling inside the stay, or the stay starting or ending inside the slot.
                strSelect = string.Format(@"iSubItemId = {0} AND (
                                ('{1}' >= dtStart and  '{1}' <= dtEnd) or
                                ('{2}' >= dtStart and '{2}' <= dtEnd) or
                                (dtStart >= '{1}' and dtStart <= '{2}') or
                                (dtEnd >= '{1}' and dtStart <= '{2}'))", SubItem.iSubItemId, a_dtStart.ToString("yyyy-MM-dd"), a_dtEnd.AddDays(-1).ToString("yyyy-MM-dd"));
            }

            try
            {
                foreach (DataRow dr in table.Select(strSelect))
                {
                    iOrderId = Convert.ToInt32(dr["iOrderId"]);

                    // A row that is not occupied is counted as a cancellation, only when its order
                    // id is positive and its start falls inside the slot. A cancelled stay is
                    // therefore counted in the slot where it begins, not in every slot it
                    // overlaps.
                    if (Convert.ToInt16(dr["iStatus"]) != ostOccupied)//CANC
                    {
                        if (iOrderId > 0)
                        {
                            dtStart = Convert.ToDateTime(dr["dtStart"]);
                            if (dtStart >= a_dtStart && dtStart < a_dtEnd)
                            {
                                // The item~order key, marked as a cancellation, makes an order with
                                // several rows count once per sub item, once in the total, and once
                                // per month slot.
                                string keyhashOrdId = SubItem.iItemId.ToString() + "~" + iOrderId.ToString() + "~C";
                                if (SubItem.lstDistinctOrderId == null)
                                    SubItem.lstDistinctOrderId = new Dictionary<string, int>();
                                if (totalInfo.lstDistinctOrderId == null)
                                    totalInfo.lstDistinctOrderId = new Dictionary<string, int>();

                                if (!SubItem.lstDistinctOrderId.ContainsKey(keyhashOrdId))
                                {
                                    SubItem.lstDistinctOrderId.Add(keyhashOrdId, iOrderId);
                                    SubItem.iCancellations++;
                                }
                                if (!totalInfo.lstDistinctOrderId.ContainsKey(keyhashOrdId))
                                {
                                    totalInfo.lstDistinctOrderId.Add(keyhashOrdId, iOrderId);
                                    totalInfo.iCancellations++;
                                }
                                if (iIndex >= 0)
                                {
                                    if (SubItem.arrMonthResInfo[iIndex].lstDistinctOrderId == null)
                                        SubItem.arrMonthResInfo[iIndex].lstDistinctOrderId = new Dictionary<string, int>();
                                    if (totalInfo.arrMonthResInfo[iIndex].lstDistinctOrderId == null)
                                        totalInfo.arrMonthResInfo[iIndex].lstDistinctOrderId = new Dictionary<string, int>();

                                    if (!SubItem.arrMonthResInfo[iIndex].lstDistinctOrderId.ContainsKey(keyhashOrdId))
                                    {
                                        SubItem.arrMonthResInfo[iIndex].lstDistinctOrderId.Add(keyhashOrdId, iOrderId);
                                        SubItem.arrMonthResInfo[iIndex].iCancellations++;
                                    }
                                    if (!totalInfo.arrMonthResInfo[iIndex].lstDistinctOrderId.ContainsKey(keyhashOrdId))
                                    {
                                        totalInfo.arrMonthResInfo[iIndex].lstDistinctOrderId.Add(keyhashOrdId, iOrderId);
                                        totalInfo.arrMonthResInfo[iIndex].iCancellations++;
                                    }
                                }
                            }
                        }
                    }
                    else //ost - Occupied
                    {
                        // Occupied rows are clipped to the slot the same way Fill_GBDay clips to
                        // the range, so a stay crossing a month boundary splits its nights between
                        // the two slots.
                        dtStart = Convert.ToDateTime(dr["dtStart"]);
                        dtEnd = Convert.ToDateTime(dr["dtEnd"]);

                        if (dtStart < a_dtStart)
                            dtStart = a_dtStart;

                        if (dtEnd >= a_dtEnd)
                        {
                            dtEnd = a_dtEnd.AddDays(-1);
                        }

                        // Offset of the first counted night into the slot's daily array. It is
                        // valid because the slot never spans two calendar months: a slot starting
                        // on the 15th and a stay starting on the 18th give index 3.
                        iDayIdx = Convert.ToInt16(dtStart.Day - a_dtStart.Day);

                        const int ouHouseUse = 2;
                        // Compared with ouHouseUse below; a value that will not convert ends the
                        // row loop through the catch.
                        iOTH_HU = Convert.ToInt16(dr["iOTH_HU"]);

                        try
                        {
                            iBeds = Convert.ToInt32(dr["iBeds"]);
                        }
                        catch
                        {
                            iBeds = 2;
                        }

                        try
                        {
                            qty = Convert.ToInt32(dr["iQty"]);
                        }
                        catch
                        {
                            qty = 1;
                        }

                        // Counts nights with both ends inclusive: a clipped stay from the 18th to
                        // the 20th is 3 nights. Convert.ToInt16 overflowing on large products also
                        // lands in the catch.
                        iNights = Convert.ToInt16((dtEnd - dtStart).Days + 1);
                        // For a deleted room, only the nights it was actually booked join the
                        // total slot capacity.
                        if (bIsDeletedRoom && iIndex >= 0)
                            totalInfo.arrMonthResInfo[iIndex].iNightsInRange += iNights;

                        // Rows with a negative order id or house use become iOOO or iOTH_OU nights
                        // × qty and are not counted as occupancy or reservations; a row meeting
                        // both tests is counted in both.
                        if (iOrderId < 0 || iOTH_HU == ouHouseUse)
                        {
                            if (iOrderId < 0)
                            {
                                SubItem.iOOO += Convert.ToInt16(iNights * qty);
                                totalInfo.iOOO += Convert.ToInt16(iNights * qty);
                                //for day
                                if (iIndex >= 0)
                                {
                                    SubItem.arrMonthResInfo[iIndex].iOOO += Convert.ToInt16(iNights * qty);
                                    for (int i = 0; i < iNights; i++)
                                    {
                                        // Adds the quantity to each night's daily counter,
                                        // starting at iDayIdx.
                                        SubItem.arrMonthResInfo[iIndex].arrDayilyResInfo[iDayIdx + i].iOOO += Convert.ToInt16(qty);
                                    }
                                    totalInfo.arrMonthResInfo[iIndex].iOOO += Convert.ToInt16(iNights * qty);
                                }
                            }
                            if (iOTH_HU == ouHouseUse)
                            {
                                SubItem.iOTH_OU += Convert.ToInt16(iNights * qty);
                                totalInfo.iOTH_OU += Convert.ToInt16(iNights * qty);
                                //for day
                                if (iIndex >= 0)
                                {
                                    SubItem.arrMonthResInfo[iIndex].iOTH_OU += Convert.ToInt16(iNights * qty);
                                    for (int i = 0; i < iNights; i++)
                                    {
                                        SubItem.arrMonthResInfo[iIndex].arrDayilyResInfo[iDayIdx + i].iOTH_OU += Convert.ToInt16(qty);
                                    }
                                    totalInfo.arrMonthResInfo[iIndex].iOTH_OU += Convert.ToInt16(iNights * qty);
                                }
                            }
                        }
                        else
                        {
                            // Same item~order key as for cancellations but without the ~C mark, so
                            // an order's rows count as one reservation per sub item, one in the
                            // total and one per month slot. Nights are still summed for every row.
                            string keyhashOrdId = SubItem.iItemId.ToString() + "~" + iOrderId.ToString();
                            if (SubItem.lstDistinctOrderId == null)
                                SubItem.lstDistinctOrderId = new Dictionary<string, int>();
                            if (totalInfo.lstDistinctOrderId == null)
                                totalInfo.lstDistinctOrderId = new Dictionary<string, int>();

                            if (!SubItem.lstDistinctOrderId.ContainsKey(keyhashOrdId))
                            {
                                SubItem.lstDistinctOrderId.Add(keyhashOrdId, iOrderId);
                                SubItem.iReservations++;
                            }
                            if (!totalInfo.lstDistinctOrderId.ContainsKey(keyhashOrdId))
                            {
                                totalInfo.lstDistinctOrderId.Add(keyhashOrdId, iOrderId);
                                totalInfo.iReservations++;
                            }


                            // Occupancy adds nights × qty and persons add nights × beds. Three
                            // nights with qty 2 and 4 beds add 6 to iOcc and 12 to iOccPersons.
                            SubItem.iOcc += Convert.ToInt16(iNights * qty);
                            SubItem.iOccPersons += (iNights * iBeds);

                            totalInfo.iOcc += Convert.ToInt16(iNights * qty);
                            totalInfo.iOccPersons += (iNights * iBeds);

                            if (iIndex >= 0)
                            {
                                if (SubItem.arrMonthResInfo[iIndex].lstDistinctOrderId == null)
                                    SubItem.arrMonthResInfo[iIndex].lstDistinctOrderId = new Dictionary<string, int>();
                                if (!SubItem.arrMonthResInfo[iIndex].lstDistinctOrderId.ContainsKey(keyhashOrdId))
                                {
                                    SubItem.arrMonthResInfo[iIndex].lstDistinctOrderId.Add(keyhashOrdId, iOrderId);
                                    SubItem.arrMonthResInfo[iIndex].iReservations++;
                                }
                                SubItem.arrMonthResInfo[iIndex].iOcc += Convert.ToInt16(iNights * qty);
                                SubItem.arrMonthResInfo[iIndex].iOccPersons += (iNights * iBeds);

                                totalInfo.arrMonthResInfo[iIndex].iOcc += Convert.ToInt16(iNights * qty);
                                totalInfo.arrMonthResInfo[iIndex].iOccPersons += (iNights * iBeds);
                                if (totalInfo.arrMonthResInfo[iIndex].lstDistinctOrderId == null)
                                    totalInfo.arrMonthResInfo[iIndex].lstDistinctOrderId = new Dictionary<string, int>();
                                if (!totalInfo.arrMonthResInfo[iIndex].lstDistinctOrderId.ContainsKey(keyhashOrdId))
                                {
                                    totalInfo.arrMonthResInfo[iIndex].lstDistinctOrderId.Add(keyhashOrdId, iOrderId);
                                    totalInfo.arrMonthResInfo[iIndex].iReservations++;
                                }

                                // Each night's daily element receives the beds and quantity of the
                                // row.
                                for (int i = 0; i < iNights; i++)
                                {
                                    SubItem.arrMonthResInfo[iIndex].arrDayilyResInfo[iDayIdx + i].iBedsOcc += iBeds;
                                    SubItem.arrMonthResInfo[iIndex].arrDayilyResInfo[iDayIdx + i].iOcc += Convert.ToInt16(qty);
                                }
                            }
                            // Weekday tallies go only to the total entry, one step per clipped
                            // night. Because slots clip stays, every night lands in exactly one
                            // slot and is counted once.
                            for (DateTime day = dtStart; day <= dtEnd; day = day.AddDays(1))
                            {
                                int iDayOfWeek = Convert.ToInt32(day.DayOfWeek);

                                totalInfo.aWeekDaysResInfo[iDayOfWeek].iOccPersons += iBeds;
                                totalInfo.aWeekDaysResInfo[iDayOfWeek].iOcc += Convert.ToInt16(qty);

                            }

                        }
                    }
                }//foreach
            }
            catch (Exception ex)
            {
                bRes = false;
            }
            // Puts the total entry back so the next sub item, and the getters, see the accumulated
            // counts.
            m_htSIRes[_TotalSiKey] = totalInfo;
            return bRes;
        }

        /// <summary>
        /// Calls FillResLines_2 for every listed, non-excluded entry, per month slot or once for
        /// the whole range, then fills the day buckets for short ranges.
        /// </summary>
        private void FillResLines(DataSet ds, bool bByMonth)
        {
            bool bRes = true;
            DateTime dtStart;
            DateTime dtEnd;
            DataTable Table = ds.Tables[0];
            // A snapshot of the keys, because the loop assigns into m_htSIRes, and changing a
            // Hashtable while enumerating its keys directly throws.
            ArrayList arrSubItems = new ArrayList(m_htSIRes.Keys);

            int iSubItemId = 0;

            int months = GetMonthDifference() + 1;

            for (int idx = 0; bRes && idx < arrSubItems.Count; idx++)
            {
                iSubItemId = (int)arrSubItems[idx];

                if (iSubItemId != _TotalSiKey)
                {
                    CSIOccInfo info = (CSIOccInfo)m_htSIRes[iSubItemId];
                    if (!info.bExcStat)
                    {
                        // The first slot runs from the report start to the first day of the next
                        // month, capped at the report end. From the 15th of a 30-day month to the
                        // 10th two months later gives three slots: the 15th to the 1st, a full
                        // month, then the 1st to the 10th.
                        dtStart = _dtRptStart;
                        dtEnd = new DateTime(dtStart.Year, dtStart.Month, DateTime.DaysInMonth(dtStart.Year, dtStart.Month)).AddDays(1);
                        if (dtEnd > _dtRptEnd)
                            dtEnd = _dtRptEnd;

                        if (bByMonth)
                        {
                            // In month mode the return value of each slot is ignored, so only a
                            // failure in whole-range mode stops the outer loop.
                            for (short iIndex = 0; iIndex < months; iIndex++)
                            {
                                FillResLines_2(ref Table, ref info, dtStart, dtEnd, iIndex);
                                dtStart = dtEnd;
                                // Slots after the first are whole calendar months, with the last
                                // one cut at the exclusive report end.
                                dtEnd = dtStart.AddMonths(1);
                                if (dtEnd > _dtRptEnd)
                                    dtEnd = _dtRptEnd;
                            }
                        }
                        else
                        {
                            bRes = FillResLines_2(ref Table, ref info, _dtRptStart, _dtRptEnd, -1);
                        }
                        // Stores the updated entry back under its id, alongside the total entry
                        // that FillResLines_2 wrote.
                        m_htSIRes[info.iSubItemId] = info;
                    }
                }
            }

            // Ranges longer than ten days get no day buckets, and OccByDay then returns an empty
            // dictionary.
            if (_iTotalDays <= 10)
            {
                Fill_GBDay(Table);
            }

            if (!bRes)
                ds = null;
        }

        /// <summary>
        /// Adds an entry for each positive sub item id found in the reservations but missing from
        /// the table, such as a sub item filtered out for having iQty 0. These entries get quantity
        /// 1, 2 standard persons and a translated name.
        /// </summary>
        private void InsertDeletedRooms(DataSet ds, bool bByMonth)
        {
            // ToTable with distinct set to true yields each iSubItemId once.
            DataView distinctSiId = ds.Tables[0].DefaultView.ToTable(true, "iSubItemId").DefaultView;

            foreach (DataRow dr in distinctSiId.Table.Rows)
            {
                if (Convert.ToInt32(dr["iSubItemId"]) > 0)//Not Out of Order
                {
                    if (!m_htSIRes.ContainsKey(Convert.ToInt32(dr["iSubItemId"])))//not exists
                    {
                        CSIOccInfo info = new CSIOccInfo();
                        info.iItemId = _iItemId;
                        info.iSubItemId = Convert.ToInt32(dr["iSubItemId"]);
                        info.bDeletedRoom = true;
                        info.bExcStat = true;
                        info.iStandardPersons = 2;
                        info.iQty = 1;
                        // bExcStat ends up false, so FillResLines_2 tallies these entries instead
                        // of skipping them.
                        info.bExcStat = false;
                        info.sName = _DBInterface.Translate("DeletedRoom", m_eLang);

                        // Only month slots are created; weekday slots are never needed for these
                        // entries because weekday counts go solely to the total.
                        if (bByMonth)
                            info.arrMonthResInfo = new CSIOccResInfo[GetMonthDifference() + 1];

                        m_htSIRes.Add(info.iSubItemId, info);
                        // Counted as sub items but not added to the total iQty, so their capacity
                        // enters the totals only through booked nights.
                        m_iSubItems++;
                    }
                }
            }
        }

        #region Xml getters

        /// <summary>
        /// One row per month slot of the total entry, read after Fill(true).
        /// </summary>
        private DataTable GetDataTableByMonth()
        {
            DataTable dataTable = new DataTable("dtblOccMonth");

            dataTable.Columns.Add("dtStartDate", typeof(DateTime));
            dataTable.Columns.Add("iOcc", typeof(short));
            dataTable.Columns.Add("iOccPersons", typeof(int));
            dataTable.Columns.Add("iOOO", typeof(short));
            dataTable.Columns.Add("iOTH_OU", typeof(short));
            dataTable.Columns.Add("iNightsInRange", typeof(int));
            dataTable.Columns.Add("sMonthName", typeof(string));
            dataTable.Columns.Add("iReservations", typeof(short));
            dataTable.Columns.Add("iCancellations", typeof(short));

            CSIOccInfo info = (CSIOccInfo)m_htSIRes[_TotalSiKey];
            for (int i = 0; i < info.arrMonthResInfo.Length; i++)
            {
                // Slots whose dtHeadOfMonth was never set, because no counted sub item reached
                // them, are compared against a fixed early cutoff and skipped.
                if (Convert.ToDateTime(info.arrMonthResInfo[i].dtHeadOfMonth) > Convert.ToDateTime("2001-01-01"))
                {
                    DataRow resMonthInfo = dataTable.NewRow();
                    resMonthInfo["dtStartDate"] = info.arrMonthResInfo[i].dtHeadOfMonth;
                    resMonthInfo["iOcc"] = info.arrMonthResInfo[i].iOcc;
                    resMonthInfo["iOccPersons"] = info.arrMonthResInfo[i].iOccPersons;
                    resMonthInfo["iOOO"] = info.arrMonthResInfo[i].iOOO;
                    resMonthInfo["iOTH_OU"] = info.arrMonthResInfo[i].iOTH_OU;
                    // Written as available nights: slot capacity minus iOOO and iOTH_OU. A
                    // 30-night slot for 10 rooms with 12 iOOO and 3 iOTH_OU gives 300 − 15 = 285.
                    resMonthInfo["iNightsInRange"] = info.arrMonthResInfo[i].iNightsInRange - (info.arrMonthResInfo[i].iOOO + info.arrMonthResInfo[i].iOTH_OU);
                    resMonthInfo["sMonthName"] = info.arrMonthResInfo[i].sDesc;
                    resMonthInfo["iReservations"] = info.arrMonthResInfo[i].iReservations;
                    resMonthInfo["iCancellations"] = info.arrMonthResInfo[i].iCancellations;
                    dataTable.Rows.Add(resMonthInfo);
                }
            }
            return dataTable;
        }

        /// <summary>
        /// Writes one SubItem element per listed or deleted-room entry with its counts and
        /// percentages, optionally with per-month detail, followed by a range total.
        /// </summary>
        public string GetXml_ByRoomType(bool bGroupByMonth)
        {
            #region Build XML document
            StringBuilder sb = new StringBuilder();
            XmlWriter writer = XmlWriter.Create(sb);
            int iTotalDays = _iTotalDays;
            // A zero-day range is treated as one day, so the available-night divisors do not start
            // from zero.
            if (iTotalDays == 0)
            {
                iTotalDays = 1;
            }

            int iMonthsInRange = GetMonthDifference() + 1;
            int totalOcc = 0;
            int totalOccPersons = 0;
            double totalAvailNights = 0;
            double totalAvailNightsBeds = 0;
            int totalAvailNightsInt = 0;

            writer.WriteStartDocument();
            writer.WriteStartElement("NewDataSet");
            writer.WriteElementString("sRptName", m_sName);
            if (bGroupByMonth)
            {
                // Month names come from stepping the report start by whole months, matching the
                // MM/yy labels of the slots.
                DateTime dtRange = _dtRptStart;
                writer.WriteStartElement("Range");
                writer.WriteElementString("Start", _dtRptStart.ToString());
                writer.WriteElementString("End", _dtRptEnd.ToString());
                //write months
                writer.WriteStartElement("Months");
                for (int i = 0; i < iMonthsInRange; i++)
                {
                    writer.WriteStartElement("Month");
                    writer.WriteElementString("Name", dtRange.ToString("MM/yy"));
                    dtRange = dtRange.AddMonths(1);
                    writer.WriteEndElement();//month
                }
                writer.WriteEndElement();//months
                writer.WriteEndElement();//range
            }

            writer.WriteStartElement("SubItems");

            // Hashtable order decides the order of the SubItem elements.
            foreach (DictionaryEntry de in m_htSIRes)
            {
                CSIOccInfo info = (CSIOccInfo)de.Value;
                if (info.iSubItemId != _TotalSiKey && !info.bExcStat)
                {
                    // Available nights are days × iQty minus iOOO and iOTH_OU nights. For 31 days
                    // and iQty 4 with 6 such nights that is 118, so an iOcc of 59 gives 50.00.
                    double dAvailNights = iTotalDays * info.iQty;
                    dAvailNights -= (info.iOOO + info.iOTH_OU);

                    //% Occ
                    double dOccPercent = info.iOcc / dAvailNights;

                    dOccPercent = Math.Round(dOccPercent * 100, 2, MidpointRounding.AwayFromZero);


                    // Bed capacity is available nights × standard persons: 118 × 2 = 236, so an
                    // iOccPersons of 118 is also 50.00.
                    double dOccPersonsPercent = info.iOccPersons / (dAvailNights * info.iStandardPersons);

                    dOccPersonsPercent = Math.Round(dOccPersonsPercent * 100, 2, MidpointRounding.AwayFromZero);

                    // Sums across the sub items written here, for the SubItemTotal element.
                    totalOcc += info.iOcc;
                    totalOccPersons += info.iOccPersons;
                    totalAvailNights += dAvailNights;
                    totalAvailNightsBeds += (dAvailNights * info.iStandardPersons);
                    totalAvailNightsInt += Convert.ToInt32(dAvailNights);

                    writer.WriteStartElement("SubItem");
                    writer.WriteElementString("SubItemId", info.iSubItemId.ToString());
                    writer.WriteElementString("Name", info.sName);

                    writer.WriteElementString("Qty", info.iQty.ToString());
                    writer.WriteElementString("StandardPersons", info.iStandardPersons.ToString());
                    writer.WriteElementString("Occ", info.iOcc.ToString("N0"));
                    writer.WriteElementString("OccPersons", info.iOccPersons.ToString("N0"));
                    writer.WriteElementString("OOO", info.iOOO.ToString());
                    writer.WriteElementString("iOTH_OU", info.iOTH_OU.ToString());
                    writer.WriteElementString("OccPercent", dOccPercent.ToString());
                    writer.WriteElementString("OccPresonsPercent", dOccPersonsPercent.ToString());
                    writer.WriteElementString("iNightsInRange", Convert.ToInt32(dAvailNights).ToString("N0"));

                    if (bGroupByMonth)
                    {
                        writer.WriteStartElement("Months");
                        for (int i = 0; i < iMonthsInRange; i++)
                        {
                            writer.WriteStartElement("Month");
                            writer.WriteElementString("Name", info.arrMonthResInfo[i].sDesc);
                            writer.WriteElementString("iOcc", info.arrMonthResInfo[i].iOcc.ToString("N0"));
                            writer.WriteElementString("iOccPersons", info.arrMonthResInfo[i].iOccPersons.ToString("N0"));
                            writer.WriteElementString("iOOO", info.arrMonthResInfo[i].iOOO.ToString());
                            writer.WriteElementString("iOTH_OU", info.arrMonthResInfo[i].iOTH_OU.ToString());
                            writer.WriteElementString("iNightsInMonth", info.arrMonthResInfo[i].iNightsInRange.ToString("N0"));
                            writer.WriteElementString("iCancellations", info.arrMonthResInfo[i].iCancellations.ToString("N0"));

                            //% Occ by month
                            double dMonthAvailNights = info.arrMonthResInfo[i].iNightsInRange * info.iQty;
                            dMonthAvailNights -= (info.arrMonthResInfo[i].iOOO + info.arrMonthResInfo[i].iOTH_OU);
                            writer.WriteElementString("dSINightsInMonth", dMonthAvailNights.ToString("N0"));
                            double dMonthOccPercent = info.arrMonthResInfo[i].iOcc / dMonthAvailNights;
                            dMonthOccPercent = Math.Round(dMonthOccPercent * 100, 2, MidpointRounding.AwayFromZero);
                            double dMonthOccPersonsPercent = info.arrMonthResInfo[i].iOccPersons / (dMonthAvailNights * info.iStandardPersons);
                            dMonthOccPersonsPercent = Math.Round(dMonthOccPersonsPercent * 100, 2, MidpointRounding.AwayFromZero);

                            writer.WriteElementString("OccPercent", dMonthOccPercent.ToString());
                            writer.WriteElementString("OccPresonsPercent", dMonthOccPersonsPercent.ToString());
                            writer.WriteEndElement();//month                    
                        }
                        writer.WriteEndElement();//months
                    }
                    writer.WriteEndElement();//subitem    
                }
            }

            writer.WriteEndElement();//subitems

            // Without grouping, the total percentages are recomputed from the sums gathered above
            // rather than read from the total entry.
            if (!bGroupByMonth)
            {
                writer.WriteStartElement("SubItemTotal");
                writer.WriteElementString("Occ", totalOcc.ToString("N0"));
                writer.WriteElementString("OccPercent", Math.Round((totalOcc / totalAvailNights * 100), 2, MidpointRounding.AwayFromZero).ToString());
                writer.WriteElementString("OccPersons", totalOccPersons.ToString("N0"));
                writer.WriteElementString("OccPresonsPercent", Math.Round((totalOccPersons / totalAvailNightsBeds * 100), 2, MidpointRounding.AwayFromZero).ToString());
                writer.WriteElementString("iNightsInRange", totalAvailNightsInt.ToString("N0"));
                writer.WriteEndElement();//subitemtotal
            }
            else
            {
                // With grouping, one percentage per month slot comes from the total entry, then a
                // final Month element holds the whole range.
                CSIOccInfo info = (CSIOccInfo)m_htSIRes[_TotalSiKey];
                writer.WriteStartElement("TotalMonths");
                double totalOccPercent = 0;
                double totalNightsInRange = 0;
                for (int i = 0; i < iMonthsInRange; i++)
                {
                    // The total's slot iNightsInRange already holds capacity (nights × iQty
                    // summed, plus deleted rooms' booked nights), so it is not multiplied again.
                    double monthNightsInRange = info.arrMonthResInfo[i].iNightsInRange - (info.arrMonthResInfo[i].iOOO + info.arrMonthResInfo[i].iOTH_OU);
                    totalNightsInRange += monthNightsInRange;
                    double dMonthOccPercent = info.arrMonthResInfo[i].iOcc / monthNightsInRange;
                    dMonthOccPercent = Math.Round(dMonthOccPercent * 100, 2, MidpointRounding.AwayFromZero);
                    writer.WriteStartElement("Month");
                    writer.WriteElementString("OccPercent", dMonthOccPercent.ToString());
                    writer.WriteEndElement();//month   
                }
                writer.WriteStartElement("Month");
                // The range percent is the total iOcc over the sum of the monthly available
                // nights.
                totalOccPercent = info.iOcc / totalNightsInRange;
                totalOccPercent = Math.Round(totalOccPercent * 100, 2, MidpointRounding.AwayFromZero);
                writer.WriteElementString("OccPercent", totalOccPercent.ToString());
                writer.WriteEndElement();//month
                writer.WriteEndElement();//totalmonths
            }

            writer.WriteEndElement();//newdataset
            writer.WriteEndDocument();
            writer.Flush();
            writer.Close();
            #endregion
            return sb.ToString();
        }

        /// <summary>
        /// XML per month slot of the total entry, followed by one total element for the range. Fill
        /// must have run with grouping by month.
        /// </summary>
        public string GetXml_ByMonth()
        {
            #region Build XML document
            StringBuilder sb = new StringBuilder();
            XmlWriter writer = XmlWriter.Create(sb);
            int iTotalDays = _iTotalDays;
            int iMonthsInRange = GetMonthDifference() + 1;

            writer.WriteStartDocument();
            writer.WriteStartElement("NewDataSet");
            writer.WriteElementString("sRptName", m_sName);

            CSIOccInfo info = (CSIOccInfo)m_htSIRes[_TotalSiKey];

            int totalDays = 0;

            // Walks every month slot of the total entry; the slots exist only after Fill(true).
            foreach (CSIOccResInfo infoMonth in info.arrMonthResInfo)
            {
                writer.WriteStartElement("Month");
                writer.WriteElementString("sDesc", infoMonth.sDesc);
                writer.WriteElementString("iReservations", infoMonth.iReservations.ToString("N0"));
                writer.WriteElementString("iCancellations", infoMonth.iCancellations.ToString("N0"));

                // Available nights for the slot: capacity minus iOOO and iOTH_OU. 300 − 12 − 3
                // gives 285.
                int days = infoMonth.iNightsInRange - infoMonth.iOOO - infoMonth.iOTH_OU;

                totalDays += days;

                writer.WriteElementString("iNightsInRange", days.ToString("N0"));
                writer.WriteElementString("iOcc", infoMonth.iOcc.ToString("N0"));
                double dAux, dOccPercent;
                dAux = Convert.ToDouble(days);
                dOccPercent = infoMonth.iOcc / dAux;
                dOccPercent = Math.Round(dOccPercent * 100, 2, MidpointRounding.AwayFromZero);
                writer.WriteElementString("dOccPercent", dOccPercent.ToString());
                writer.WriteElementString("iOccBeds", infoMonth.iOccPersons.ToString());
                writer.WriteEndElement();//month        
            }
            //total

            {
                // The total row reuses the summed available nights from the loop, so its percent
                // matches the monthly figures.
                CSIOccInfo infoTotal = info;
                writer.WriteStartElement("Total");
                writer.WriteElementString("sDesc", _DBInterface.Translate("total", m_eLang));
                writer.WriteElementString("iReservations", infoTotal.iReservations.ToString("N0"));
                writer.WriteElementString("iCancellations", infoTotal.iCancellations.ToString("N0"));

                int totalDaysInRange = totalDays;

                writer.WriteElementString("iNightsInRange", totalDaysInRange.ToString("N0"));
                writer.WriteElementString("iOcc", infoTotal.iOcc.ToString("N0"));

                double dTotalAux, dTotalOccPercent;
                dTotalAux = Convert.ToDouble(totalDaysInRange);
                dTotalOccPercent = infoTotal.iOcc / dTotalAux;
                dTotalOccPercent = Math.Round(dTotalOccPercent * 100, 2, MidpointRounding.AwayFromZero);
                writer.WriteElementString("dOccPercent", dTotalOccPercent.ToString());
                writer.WriteElementString("iOccBeds", infoTotal.iOccPersons.ToString());
                writer.WriteEndElement();//total
            }

            writer.WriteEndElement();//newdataset
            writer.WriteEndDocument();
            writer.Flush();
            writer.Close();
            #endregion
            return sb.ToString();
        }

        /// <summary>
        /// Get flash daily report
        /// </summary>
        public string GetXmlDaily(int iYear, int iMonth)
        {
            #region Build XML document
            StringBuilder sb = new StringBuilder();
            XmlWriter writer = XmlWriter.Create(sb);
            int iTotalDays = _iTotalDays;

            // Per day: column 0 holds occupied units, column 1 the units available.
            short[,] iAux = new short[iTotalDays, 2];
           
            writer.WriteStartDocument();
            writer.WriteStartElement("NewDataSet");
            writer.WriteElementString("sRptName", m_sName);

            DateTime dtRange = _dtRptStart;
            writer.WriteStartElement("Range");
            writer.WriteElementString("Start", _dtRptStart.ToString());
            writer.WriteElementString("End", _dtRptEnd.ToString());
            writer.WriteElementString("Month", string.Format("{0}/{1}", iYear, iMonth));
            writer.WriteEndElement();
            short iSIOcc;
            short iSIQty;
            double dSIOccPercent;

            foreach (DictionaryEntry de in m_htSIRes)
            {
                CSIOccInfo info = (CSIOccInfo)de.Value;
                // Entries whose first slot does not have one daily element per day of the range
                // are left out of the daily sums.
                if (info.iSubItemId != _TotalSiKey && !info.bExcStat && info.arrMonthResInfo[0].arrDayilyResInfo.Length == iTotalDays)
                {
                    for (int i = 0; i < iTotalDays; i++)
                    {
                        // A deleted room adds one unit of capacity every day whether booked or
                        // not; listed entries add their iQty.
                        if (info.bDeletedRoom)
                        {
                            iAux[i, 0] += info.arrMonthResInfo[0].arrDayilyResInfo[i].iOcc;
                            iAux[i, 1]++;
                        }
                        else
                        {
                            //Occ
                            iAux[i, 0] += info.arrMonthResInfo[0].arrDayilyResInfo[i].iOcc;
                            //qty
                            iAux[i, 1] += info.iQty;
                        }
                        // Subtracts the day's iOOO and iOTH_OU and floors the result at zero. iQty
                        // 3 with one iOOO night leaves 2.
                        iAux[i, 1] -= Convert.ToInt16(info.arrMonthResInfo[0].arrDayilyResInfo[i].iOOO + info.arrMonthResInfo[0].arrDayilyResInfo[i].iOTH_OU);
                        if (iAux[i, 1] < 0)
                            iAux[i, 1] = 0;
                    }
                }
            }

            //process outputs
            dSIOccPercent = 0;

            for (int i = 0; i < iTotalDays; i++)
            {
                iSIOcc = iAux[i, 0];
                iSIQty = iAux[i, 1];

                writer.WriteStartElement("Day");
                writer.WriteElementString("Date", _dtRptStart.AddDays(i).ToShortDateString());
                writer.WriteElementString("DayInMonth", _dtRptStart.AddDays(i).Day.ToString());

                writer.WriteElementString("SIOcc", iSIOcc.ToString());
                writer.WriteElementString("SIQty", iSIQty.ToString());

                // The casts force floating-point division of occupied by available units for the
                // percent.
                dSIOccPercent = (double)iSIOcc / (double)iSIQty;
                dSIOccPercent = Math.Round(dSIOccPercent * 100, 2, MidpointRounding.AwayFromZero);
                writer.WriteElementString("SIOccPrcnt", dSIOccPercent.ToString());

                writer.WriteEndElement();//day     
            }

            //total
            CSIOccInfo infoTotal = (CSIOccInfo)m_htSIRes[_TotalSiKey];
            double dTotalOccPercent;
            writer.WriteStartElement("Total");
            writer.WriteElementString("Occ", infoTotal.arrMonthResInfo[0].iOcc.ToString());

            // Total capacity for the slot less iOOO and iOTH_OU nights, from the total entry's
            // first month slot.
            int iTotalDaysInRange = infoTotal.arrMonthResInfo[0].iNightsInRange - (infoTotal.arrMonthResInfo[0].iOOO + infoTotal.arrMonthResInfo[0].iOTH_OU);
            writer.WriteElementString("Qty", iTotalDaysInRange.ToString());

            dTotalOccPercent = (double)infoTotal.arrMonthResInfo[0].iOcc / (double)iTotalDaysInRange;
            dTotalOccPercent = Math.Round(dTotalOccPercent * 100, 2, MidpointRounding.AwayFromZero);
            writer.WriteElementString("OccPrcnt", dTotalOccPercent.ToString());
            writer.WriteEndElement();//total        


            writer.WriteEndElement();//newdataset
            writer.WriteEndDocument();
            writer.Flush();
            writer.Close();
            #endregion
            return sb.ToString();
        }
        /// <summary>
        /// Get week days report
        /// </summary>
        public string GetXml_WeekDays()
        {
            #region Build XML document
            StringBuilder sb = new StringBuilder();
            XmlWriter writer = XmlWriter.Create(sb);
            int iTotalDays = _iTotalDays;

            short[,] iAux = new short[iTotalDays, 2];

            writer.WriteStartDocument();
            writer.WriteStartElement("NewDataSet");
            writer.WriteElementString("sRptName", m_sName);

            int iTotalNights = 0;
            int iTotalBeds = 0;

            CSIOccInfo info = (CSIOccInfo)m_htSIRes[_TotalSiKey];


            // Slot i is the DayOfWeek value stored in FillResLines_2, starting with Sunday at 0.
            for (int i = 0; i < 7; i++)
            {
                CSIOccResInfo infoTotal;
                infoTotal = info.aWeekDaysResInfo[i];
                iTotalNights += infoTotal.iOcc;
                iTotalBeds += infoTotal.iOccPersons;
            }

            writer.WriteElementString("iTotalNights", iTotalNights.ToString());
            writer.WriteElementString("iTotalBeds", iTotalBeds.ToString());

            for (int i = 0; i < 7; i++)
            {
                CSIOccResInfo infoTotal;
                infoTotal = info.aWeekDaysResInfo[i];

                writer.WriteStartElement("Day");
                // Label keys run DayName_1 to DayName_7, one above the slot index.
                writer.WriteElementString("sDay", _DBInterface.Translate("DayName_" + (i + 1).ToString(), m_eLang));
                writer.WriteElementString("iRooms", infoTotal.iOcc.ToString());
                writer.WriteElementString("iBeds", infoTotal.iOccPersons.ToString());
                writer.WriteEndElement();//day     
            }

            writer.WriteEndElement();//newdataset
            writer.WriteEndDocument();
            writer.Flush();
            writer.Close();
            #endregion
            return sb.ToString();
        }
        #endregion

    }
}
