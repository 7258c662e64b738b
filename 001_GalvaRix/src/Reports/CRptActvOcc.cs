/*
 * Measures how fully each activity type was booked over a date range, and splits the booked
 * minutes by worker, weekday and hour. The three public Get methods set the item and share one
 * Fill, which rebuilds all four dictionaries. Fill remembers the item and dates of its last
 * successful run, so several views of the same range read the database once. Each type's capacity
 * is its quantity times the working-day length times the number of days, and actual minutes come
 * from active activities. Working hours and slot length are read lazily from item parameters and
 * reset when the item changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EldeTro.Cache;
using EldeTro;

namespace GalvaRix.Reports
{
    public class CRptActvOcc
    {
        //*****************************************
        //
        private EldeTro.BCDBInterface _DBInterface;
        private short _iItemId;
        private bxItemx _Item;
        private Dictionary<short, bxServiceWorkers> __dicServiceWorkers;

        /// <summary>
        /// Keyed by activity id. Fill seeds one line per known activity type, so types with no
        /// bookings still appear with 0 %.
        /// </summary>
        Dictionary<int, CRptActvOcc_Line> _lstLines = new Dictionary<int, CRptActvOcc_Line>();
        /// <summary>
        /// Breakdowns of booked minutes, keyed by worker id, DayOfWeek number (0 = Sunday) and hour
        /// of day 0–23.
        /// </summary>
        Dictionary<int, CKeyDescValue> _lstByTherapist = new Dictionary<int, CKeyDescValue>();
        Dictionary<int, CKeyDescValue> _lstByWeekDays = new Dictionary<int, CKeyDescValue>();
        Dictionary<int, CKeyDescValue> _lstByHour = new Dictionary<int, CKeyDescValue>();

        /// <summary>
        /// Item and dates of the last Fill that finished without any exception; _bLast_Valid gates
        /// reuse of the dictionaries.
        /// </summary>
        private short _iLast_ItemId;
        private bool _bLast_Valid;
        /// <summary>
        /// Item whose parameters and lookup tables are loaded. It is tracked apart from the
        /// last-run fields, so a failed run for the same item keeps those tables.
        /// </summary>
        private short _iLoaded_ItemId;
        private DateTime _dtLast_Start;
        private DateTime _dtLast_End;

        private bxItemx Item { get { if (_Item == null) { _Item = _DBInterface.Item(this._iItemId); } return _Item; } }

        //
        //*****************************************
        public CRptActvOcc(EldeTro.BCDBInterface DBInterface)
        {
            this._DBInterface = DBInterface;
        }
        public List<CRptActvOcc_Line> Get_By_Activity(short iItemId, DateTime dtStart, DateTime dtEnd)
        {
            // Set before Fill because Item and the parameter getters read _iItemId when they
            // reload.
            this._iItemId = iItemId;
            List<CRptActvOcc_Line> lst = null;
            if (Fill(iItemId, dtStart, dtEnd))
            {
                // Highest occupancy first, with ties ordered by description.
                lst = this._lstLines.Values.ToList().OrderByDescending(t => t.cOccPercent).ThenBy(t => t.sActivityDesc).ToList();
            }
            return lst;
        }
        public List<CKeyDescValue> Get_By_WeekDays(short iItemId, DateTime dtStart, DateTime dtEnd)
        {
            this._iItemId = iItemId;
            List<CKeyDescValue> lst = null;
            if (Fill(iItemId, dtStart, dtEnd))
            {
                // Ordered by DayOfWeek number, so Sunday comes first. Days with no activity are
                // absent rather than zero.
                lst = this._lstByWeekDays.Values.ToList().OrderBy(t => t.iPK).ToList();
            }
            return lst;
        }
        public List<CKeyDescValue> Get_By_Hour(short iItemId, DateTime dtStart, DateTime dtEnd)
        {
            this._iItemId = iItemId;
            List<CKeyDescValue> lst = null;
            if (Fill(iItemId, dtStart, dtEnd))
            {
                // Ordered by hour. Only hours in which some slot fell inside working hours appear.
                lst = this._lstByHour.Values.ToList().OrderBy(t => t.iPK).ToList();
            }
            return lst;
        }
        //----------------------------------------
        //----------------------------------------
        //----------------------------------------
        private bool Fill(short iItemId, DateTime dtStart, DateTime dtEnd)
        {
            bool bRet = true;
            // Same item and exactly the same start and end as the last successful run, so the
            // dictionaries already hold the answer.
            if (_bLast_Valid && _iLast_ItemId == iItemId && _dtLast_Start == dtStart && _dtLast_End == dtEnd) { return true; }
            // Cleared before any work, so a failure below leaves nothing to reuse.
            _bLast_Valid = false;
            // Zero and -1 are the values the lazy getters test, so these resets force the day
            // length, slot length and working hours to be read again for the new item.
            if (_iLoaded_ItemId != iItemId)
            {
                _Item = null;
                __dicServiceWorkers = null;
                __dicActivitiesTypes = null;
                __iDay_Minutes = 0;
                __iActivityInterval = 0;
                __iWorkingHoursStart = -1;
                __iWorkingHoursEnd = -1;
                _iLoaded_ItemId = iItemId;
            }
            try
            {
                _lstLines.Clear();
                _lstByTherapist.Clear();
                _lstByWeekDays.Clear();
                _lstByHour.Clear();
                //
                List<bxActivities> lst = _DBInterface.Activities(iItemId, dtStart, dtEnd);
                //
                foreach(bxActivitiesTypes cT in _dicActivitiesTypes.Values)
                {
                    CRptActvOcc_Line cLn = new CRptActvOcc_Line();
                    cLn.iActivityId = cT.iActivityId;
                    cLn.sActivityDesc = cT.sDesc;
                    cLn.iQty = cT.iQty;
                    // Example: quantity 3, working hours 8 to 20 (720 minutes), and a range from
                    // the 1st to the 7th, where (8th − 1st).Days is 7, give 3 × 720 × 7 = 15120
                    // minutes.
                    cLn.i100Percent_Minutes = cT.iQty * _iDay_Minutes * (dtEnd.AddDays(1) - dtStart).Days;
                    cLn.iActual_Minutes = 0;
                    this._lstLines.Add(cLn.iActivityId, cLn);
                }
                // Adds is called for each day of the range with the result discarded, only for its
                // effect on the interface.
                for (DateTime dt = dtStart; dt <= dtEnd; dt = dt.AddDays(1))
                {
                    // preload
                    this._DBInterface.Adds(iItemId, dt);
                }
                //
                foreach (bxActivities cA in lst)
                {
                    // Each activity has its own try. A failure marks the run as failed while the
                    // rest are still counted, yet the caller then gets null and nothing is cached.
                    try
                    {
                        short iStatus = cA.iStatus;
                        // Only active rows count. On the local database, an active activity is
                        // still dropped when its addition or reservation line is deleted.
                        if (iStatus == (short)eDbRowStatus_t.Active)
                        {
                            if (_DBInterface.eWhichDB() == EldeTro.eWhichDB_t.LocalDB)
                            {
                                bxAdds cAdd = _DBInterface.Adds(cA.iItemId, cA.iAddsLineId);
                                bxOrders cOrder = _DBInterface.ResHeader(cAdd.iItemId, cAdd.iOrderId, cAdd.iLineType);

                                bxReservations cReservation = cAdd.iReservationLineId > 0
                                    ? _DBInterface.ResLine(iItemId, cAdd.iReservationLineId)
                                    : null;
                                if (cAdd.iLineStatus == (short)eDbRowStatus_t.Deleted || cAdd.iStatus == (short)eDbRowStatus_t.Deleted)
                                {
                                    iStatus = (short)eDbRowStatus_t.Deleted;
                                }
                                if (cReservation != null && cReservation.iLineStatus == (short)eDbRowStatus_t.Deleted)
                                {
                                    iStatus = (short)eDbRowStatus_t.Deleted;
                                }
                            }
                            //
                            if (iStatus == (short)eDbRowStatus_t.Active){
                                // Ids absent from the seeded lines get a line here. -1 takes the
                                // translated guest-room text, and any other unknown id is labelled
                                // with its number; both get quantity 1.
                                if (!_lstLines.ContainsKey(cA.iActivityId))
                                {
                                    CRptActvOcc_Line cLn2 = new CRptActvOcc_Line();
                                    cLn2.iActivityId = cA.iActivityId;
                                    if (cA.iActivityId == -1)
                                    {
                                        cLn2.sActivityDesc = _DBInterface.Translate("GuestRoom", eLang_t.Esh);
                                        cLn2.iQty = 1;
                                    }
                                    else
                                    {
                                        try
                                        {
                                            cLn2.sActivityDesc = _dicActivitiesTypes[cA.iActivityId].sDesc;
                                            cLn2.iQty = _dicActivitiesTypes[cA.iActivityId].iQty;
                                        }catch
                                        {
                                            cLn2.sActivityDesc = cLn2.iActivityId.ToString();
                                            cLn2.iQty = 1;
                                        }
                                    }
                                    cLn2.i100Percent_Minutes = cLn2.iQty * _iDay_Minutes * (dtEnd.AddDays(1) - dtStart).Days;
                                    cLn2.iActual_Minutes = 0;
                                    this._lstLines.Add(cLn2.iActivityId, cLn2);
                                }
                                CRptActvOcc_Line cLn = _lstLines[cA.iActivityId];
                                int iAMin = 0;
                                // Activities crossing midnight are counted slot by slot, and each
                                // slot adds quantity × interval only inside the report range and
                                // working hours. Example: with interval 60 and hours 8–20, 19:00
                                // to 09:00 next day counts the 19:00 and 08:00 slots, 120 minutes
                                // at quantity 1.
                                if (cA.dtStart.Date != cA.dtEnd.Date)
                                {
                                    for (DateTime dt = cA.dtStart; dt < cA.dtEnd; dt = dt.AddMinutes(_iActivityInterval))
                                    {
                                        if (dtStart <= dt && dt < dtEnd.AddDays(1) && _iWorkingHoursStart <= dt.Hour && dt.Hour < _iWorkingHoursEnd)
                                        {
                                            iAMin += cA.iQty * _iActivityInterval;
                                        }
                                    }
                                }
                                else
                                {
                                    // Same-day activities count their full length without clipping
                                    // to working hours: 10:00–11:30 at quantity 2 gives 2 × 90 =
                                    // 180.
                                    iAMin = cA.iQty * ((cA.dtEnd - cA.dtStart).Hours * 60 + (cA.dtEnd - cA.dtStart).Minutes);
                                }
                                cLn.iActual_Minutes += iAMin;
                                // Recomputed after each addition. Zero capacity yields 0 instead
                                // of dividing by zero; 3780 of 15120 minutes gives 25.
                                cLn.cOccPercent = (cLn.i100Percent_Minutes == 0 ? 0 : 100 * (Convert.ToDecimal(cLn.iActual_Minutes) / Convert.ToDecimal(cLn.i100Percent_Minutes)));
                                //
                                if (_lstByTherapist.ContainsKey(cA.iWorkerId))
                                {
                                    // Worker totals reuse iAMin, so they follow the same clipping
                                    // as the activity line.
                                    _lstByTherapist[cA.iWorkerId].iValue += iAMin;
                                }
                                else
                                {
                                    CKeyDescValue cK = new CKeyDescValue();
                                    cK.iPK = cA.iWorkerId;
                                    // A worker missing from the parent item's table keeps a null
                                    // label, but its minutes are still summed.
                                    if (_dicServiceWorkers.ContainsKey(cA.iWorkerId))
                                    {
                                        cK.sPKDesc = _dicServiceWorkers[cA.iWorkerId].sName;
                                    }
                                    cK.iValue = iAMin;
                                    _lstByTherapist.Add(cA.iWorkerId, cK);
                                }
                                // Weekday totals use the unclipped duration. It is added once for
                                // each calendar date from the start date to the end date
                                // inclusive, and labelled with the DayOfWeek name.
                                for (DateTime dt = cA.dtStart.Date; dt <= cA.dtEnd.Date; dt = dt.AddDays(1))
                                {
                                    int iWD = (int)dt.DayOfWeek;
                                    if (!_lstByWeekDays.ContainsKey(iWD))
                                    {
                                        CKeyDescValue cK = new CKeyDescValue();
                                        cK.iPK = iWD;
                                        cK.sPKDesc = dt.DayOfWeek.ToString();
                                        _lstByWeekDays.Add(iWD, cK);
                                    }
                                    CKeyDescValue cK2 = _lstByWeekDays[iWD];
                                    iAMin = cA.iQty * ((cA.dtEnd - cA.dtStart).Hours * 60 + (cA.dtEnd - cA.dtStart).Minutes);
                                    cK2.iValue += iAMin;
                                }
                                // Hour totals credit each slot inside working hours to the hour it
                                // starts in, without checking the report range. Example: interval
                                // 30 and 09:00–10:30 at quantity 1 add 60 to 09:00 and 30 to
                                // 10:00.
                                for (DateTime dt = cA.dtStart; dt < cA.dtEnd; dt = dt.AddMinutes(_iActivityInterval))
                                {
                                    if (_iWorkingHoursStart <= dt.Hour && dt.Hour < _iWorkingHoursEnd)
                                    {
                                        int iH = dt.Hour;
                                        if (!_lstByHour.ContainsKey(iH))
                                        {
                                            CKeyDescValue cK = new CKeyDescValue();
                                            cK.iPK = iH;
                                            cK.sPKDesc = dt.ToString("HH:00");
                                            _lstByHour.Add(iH, cK);
                                        }
                                        CKeyDescValue cK2 = _lstByHour[iH];
                                        cK2.iValue += cA.iQty * _iActivityInterval;
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        bRet = false;
                    }
                }
                // Only a run with no failures is remembered for reuse.
                if (bRet)
                {
                    _iLast_ItemId = iItemId;
                    _bLast_Valid = true;
                    _dtLast_Start = dtStart;
                    _dtLast_End = dtEnd;
                }
            }
            catch (Exception)
            {
                // Failures outside the per-activity loop, such as in the activity query or the
                // type table, also return false and leave nothing to reuse.
                bRet = false;
            }
            return bRet;
        }

        /// <summary>
        /// Loaded once per item from the parent item's workers; Fill's item-change reset sets it
        /// back to null.
        /// </summary>
        private Dictionary<short, bxServiceWorkers> _dicServiceWorkers
        {
            get
            {
                if (__dicServiceWorkers == null) { __dicServiceWorkers = _DBInterface.ServiceWorkers(Item.iParentItemId); }
                return __dicServiceWorkers;
            }
        }

        private Dictionary<int, bxActivitiesTypes> __dicActivitiesTypes;
        private Dictionary<int, bxActivitiesTypes> _dicActivitiesTypes
        {
            get
            {
                if (__dicActivitiesTypes == null) { __dicActivitiesTypes = _DBInterface.ActivitiesTypes(Item.iParentItemId); }
                return __dicActivitiesTypes;
            }
        }
        //
        //
        private int __iDay_Minutes;
        /// <summary>
        /// Working-day length in minutes from the start and end hours; 8 and 20 give 720. It is
        /// cached while non-zero, so a computed 0 is recomputed on each read.
        /// </summary>
        private int _iDay_Minutes
        {
            get
            {
                if (__iDay_Minutes == 0)
                {
                    DateTime dt1 = Convert.ToDateTime("2000-01-01").AddHours(_iWorkingHoursStart);
                    DateTime dt2 = Convert.ToDateTime("2000-01-01").AddHours(_iWorkingHoursEnd);
                    __iDay_Minutes = (dt2 - dt1).Hours * 60 + (dt2 - dt1).Minutes;
                }
                return __iDay_Minutes;
            }
        }

        private int __iActivityInterval;
        /// <summary>
        /// Minutes per slot, from the item parameter iActvInterval. A missing, unparsable or zero
        /// value falls back to 60, and Fill uses it as the step of its slot loops.
        /// </summary>
        private int _iActivityInterval
        {
            get
            {
                if (__iActivityInterval == 0)
                {
                    try { __iActivityInterval = Convert.ToInt32(_DBInterface.Params(_iItemId, "iActvInterval").sValue); } catch { }
                    if (__iActivityInterval == 0)
                    {
                        __iActivityInterval = 60;
                    }
                }
                return __iActivityInterval;
            }
        }
        private int __iWorkingHoursStart = -1;
        /// <summary>
        /// Starting hour from iWorkingHoursStart, with -1 meaning not yet read; a failed read or a
        /// stored 0 gives 8.
        /// </summary>
        private int _iWorkingHoursStart
        {
            get
            {
                if (__iWorkingHoursStart == -1)
                {
                    try { __iWorkingHoursStart = Convert.ToInt32(_DBInterface.Params(_iItemId, "iWorkingHoursStart").sValue); } catch { __iWorkingHoursStart = 8; }
                    if (__iWorkingHoursStart == 0)
                    {
                        __iWorkingHoursStart = 8;
                    }
                }
                return __iWorkingHoursStart;
            }
        }
        private int __iWorkingHoursEnd = -1;
        /// <summary>
        /// Ending hour from iWorkingHoursEnd, defaulting to 20 on a failed read or 0. Slot checks
        /// treat it as exclusive, so 20 admits slots starting up to 19:59.
        /// </summary>
        private int _iWorkingHoursEnd
        {
            get
            {
                if (__iWorkingHoursEnd == -1)
                {
                    try { __iWorkingHoursEnd = Convert.ToInt32(_DBInterface.Params(_iItemId, "iWorkingHoursEnd").sValue); } catch { __iWorkingHoursEnd = 20; }
                    if (__iWorkingHoursEnd == 0)
                    {
                        __iWorkingHoursEnd = 20;
                    }
                }
                return __iWorkingHoursEnd;
            }
        }
    }
    //-----------------------------
    //-----------------------------
    //-----------------------------
    public class CRptActvOcc_Line
    {
        public short iActivityId;
        public int iQty;
        public string sActivityDesc;
        /// <summary>
        /// Capacity minutes for the whole range.
        /// </summary>
        public int i100Percent_Minutes;
        public int iActual_Minutes;
        /// <summary>
        /// Actual over capacity as a percentage. It is not capped, so it can pass 100.
        /// </summary>
        public decimal cOccPercent;
    }
    /// <summary>
    /// Key, label and minute total used for the worker, weekday and hour breakdowns.
    /// </summary>
    public class CKeyDescValue
    {
        public int iPK;
        public string sPKDesc;
        public int iValue;
    }
}
