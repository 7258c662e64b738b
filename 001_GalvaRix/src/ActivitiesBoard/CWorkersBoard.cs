/*
 * Builds a daily grid of time cells per worker for one item, or for every son item of a head
 * office, and writes each active activity into its worker's row. Get sets the parameters and _Fill
 * runs the steps in order: DB fetches, widening hours and shrinking the interval to fit the
 * activities, one row per active worker or activity worker, scheduler marks when enabled, then
 * activity placement. Rows, cells, the activity list and the adjusted parameters stay in fields
 * across calls on one instance. GetHeader labels columns from the same bounds and interval, and
 * Warnings returns messages collected while filling.
 */
using RalteRia.Data.Response;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using RalteRia.Data.Cache;
using EldeTro;
using EldeTro.Cache;

namespace GalvaRix.ActivitiesBoard
{
    public class CWorkersBoard
    {

        private BCDBInterface _DBInterface;
        /// <summary>
        /// Holds the request (item, date, language) together with the working hours and interval
        /// that Check_WorkingHours_n_ActivityInterval adjusts; nothing in this class restores them,
        /// so over the life of an instance the interval only shrinks and the hour range only
        /// widens.
        /// </summary>
        private ActivitiesBoard_Params _Params;

        /// <summary>
        /// Rows keyed by worker id; GetCells and the scheduler step index into it directly, so
        /// every worker that owns an activity must have an entry.
        /// </summary>
        private Dictionary<int, CWorkersBoard_LineHeader> _lstBoardWorkers;
        /// <summary>
        /// Backing store for _ActivitiesTypes.
        /// </summary>
        private Dictionary<int, bxActivitiesTypes> __ActivitiesTypes;
        /// <summary>
        /// Messages from one _Fill run; cleared at its start.
        /// </summary>
        private List<string> _Warnings;



        /// <summary>
        /// The params object is created once here and shared by every later call on this instance.
        /// </summary>
        public CWorkersBoard(BCDBInterface DBInterface, eLang_t eLang)
        {
            _DBInterface = DBInterface;
            _Params = new ActivitiesBoard_Params(_DBInterface);
            _Params.eLang = eLang;
        }

        /// <summary>
        /// Returns only rows flagged in use today: with the scheduler off every row is, with it on
        /// only workers with a schedule span or a placed activity. Returns null when any fill step
        /// failed; the dictionary is new, but its row objects are the ones the instance keeps.
        /// </summary>
        public Dictionary<int, CWorkersBoard_LineHeader> Get(short iItemId, DateTime dtDate)
        {
            _Params.iItemId = iItemId;
            _Params.dtDate = dtDate;
            // Period is fixed to daily and the department filter cleared on every call.
            _Params.ePeriod = ePeriod_t.Daily;
            _Params.iDeptId = 0;

            if (!_Fill())
            {
                return null;
            }
            return _lstBoardWorkers.Where(t => t.Value.bInUseToday).ToDictionary(t => t.Key, t => t.Value);
        }

        /// <summary>
        /// Runs the build steps in order and returns false if any reports failure or throws; a
        /// failing scheduler step also skips activity placement.
        /// </summary>
        private bool _Fill()
        {
            bool bRet = true;

            try
            {
                // The list is reused, so messages from the previous run are dropped here.
                if (_Warnings == null)
                {
                    _Warnings = new List<string>();
                } else
                {
                    _Warnings.Clear();
                }

              
                // Return values of these calls are not used here.
                Refresh_Cache();
                // Must run before rows are created, since each row lays out its cells with the
                // interval and bounds this step may change.
                Check_WorkingHours_n_ActivityInterval();


                // The result is kept, but the worker loop below runs regardless of it.
                bRet = _FillDataStruct_Empty(_Params.bUseWorkersScheduler);

                // Adds a row for each activity worker missing from the active type-1 list, so the
                // lookup in GetCells finds every activity's worker. Stripes continue from the
                // current row count.
                foreach (bxActivities A in _lstActivities)
                {
                    if (A.iWorkerId > 0 && !_lstBoardWorkers.ContainsKey(A.iWorkerId) ) {
                        var W = _DBInterface.ServiceWorkers(A.iItemId, A.iWorkerId);

                        CWorkersBoard_LineHeader E = New_CWorkersBoard_LineHeader(W, _Params.bUseWorkersScheduler,  _lstBoardWorkers.Count % 2 == 0);
                        _lstBoardWorkers.Add(E.iWorkerId, E);
                    }
                }

                // Scheduler marks run only when the rows were built; on failure the DB interface's
                // message 78 is added and placement is skipped.
                if (bRet && _Params.bUseWorkersScheduler)
                {
                    bRet = _FillDataStruct_WorkersScheduler();

                    if (!bRet)
                    {
                        _Warnings.Add(_DBInterface.Msg(78, _Params.eLang));
                    }
                }

                if (bRet)
                {
                    bRet = _FillDataStruct_SchedActv();
                }

            }
            catch (Exception ex)
            {
                // Any exception, including those from Refresh_Cache and the interval check, which
                // do not catch their own, becomes false.
                bRet = false;
            }
            return bRet;
        }

        /// <summary>
        /// Rebuilds the row dictionary from the item's workers that are active and of type 1,
        /// ordered by item id then name, so bIsEven alternates in display order. A duplicate worker
        /// id makes Add throw and the method returns false, keeping the rows added so far.
        /// </summary>
        private bool _FillDataStruct_Empty(bool bUseWorkersScheduler)
        {
            bool bRet = true;


            try
            {

                if (_lstBoardWorkers == null)
                {
                    _lstBoardWorkers = new Dictionary<int, CWorkersBoard_LineHeader>();
                }
                else
                {
                    _lstBoardWorkers.Clear();
                }


                var oItem = _DBInterface.Item(_Params.iItemId);


                var lstTemp = _DBInterface.ServiceWorkers(_Params.iItemId).Values.Where(t => t.bActive && t.iWorkerType == 1).OrderBy(t => t.iItemId).ThenBy(t => t.sName).ToList();

                for (int X = 0; X < lstTemp.Count; X++)
                {
                    var W = lstTemp[X];
                    CWorkersBoard_LineHeader E = New_CWorkersBoard_LineHeader(W, bUseWorkersScheduler, X % 2 == 0);
                    _lstBoardWorkers.Add(E.iWorkerId, E);
                }

            }
            catch(Exception ex)
            {
                bRet = false;
            }

            return bRet;
        }

        /// <summary>
        /// Creates a row with one cell per interval from _dtMin_Start up to but not including
        /// _dtMax_End. Example: 08:00 to 10:00 at 30 minutes gives cells 08:00, 08:30, 09:00,
        /// 09:30. With the scheduler on, every cell starts as not in use and bInUseToday is left
        /// unset here, for the scheduler step or activity placement to set.
        /// </summary>
        private CWorkersBoard_LineHeader New_CWorkersBoard_LineHeader(bxServiceWorkers W, bool bUseWorkersScheduler, bool bIsEven)
        {
            CWorkersBoard_LineHeader ret = new CWorkersBoard_LineHeader();
            ret.lstCells = new List<BCActvBoardCell>();

            ret.iItemId = W.iItemId;
            ret.iWorkerId = W.iWorkerId;
            ret.sName = W.sName;
            ret.sColor = W.sColor;
            ret.bIsEven = bIsEven;
            ret.iGender = W.iGender;
            ret.bActive = W.bActive;

            if (!bUseWorkersScheduler)
            {
                ret.bInUseToday = true;
            }

            DateTime dtTemp = _dtMin_Start;
            // Both bounds are recomputed from the activity list on each test; iActvInterval must
            // be positive for the loop to end.
            while (dtTemp < _dtMax_End)
            {
                BCActvBoardCell c = new BCActvBoardCell();
                ret.lstCells.Add(c);

                c.iHour = dtTemp.Hour;
                c.iMinutes = dtTemp.Minute;

                if (_Params.bUseWorkersScheduler)
                {
                    c.bNotInUse = true;
                }

                dtTemp = dtTemp.AddMinutes(_Params.iActvInterval);
            }

            return ret;
        }

        /// <summary>
        /// Opens cells for each active schedule span of the date. A span starts at its own start
        /// when that is after midnight of dtDate, otherwise at the working start hour, and ends at
        /// the earlier of its end and working start plus iDayDuration hours.
        /// </summary>
        private bool _FillDataStruct_WorkersScheduler()
        {
            bool bRet = true;
            int iAddToEnd = 0;
            DateTime dtStart;
            DateTime dtEnd;

            // With one day, the D loop runs once per span.
            short iMaxDays = 1;
            try
            {

                var lstSchedule = _DBInterface.WorkersScheduler(_Params.iItemId, _Params.dtDate).ToList().Where(item => item.bActive).ToList();

                for (int X = 0; X < lstSchedule.Count; X++)
                {
                    var Node = lstSchedule[X];
                    Int16 iItemId = Node.iItemId;
                    int iWorkerId = Node.iWorkerId;

                    dtStart = Node.dtStart;
                    dtEnd = Node.dtEnd;


                    for(int D = 0; D < iMaxDays; D++)
                    {
                        int iEnd = _Params.iWorkingHoursStart + _Params.iDayDuration;
                        for (DateTime dtTemp= _Params.dtDate < dtStart ? dtStart :  _Params.dtDate.AddHours(_Params.iWorkingHoursStart) ; dtTemp < (dtEnd < _Params.dtDate.AddHours(iEnd) ? dtEnd : _Params.dtDate.AddHours(iEnd)); dtTemp = dtTemp.AddMinutes(_Params.iActvInterval))
                        {

                            // Entries with no worker, or whose worker has no active row, are
                            // ignored.
                            if (iWorkerId > 0)
                            {
                                if (_lstBoardWorkers.ContainsKey(iWorkerId) && _lstBoardWorkers[iWorkerId].bActive)
                                {
                                    CWorkersBoard_LineHeader Node2 = _lstBoardWorkers[iWorkerId];
                                    Node2.bInUseToday = true;
                                    // The offset is measured from the working start hour. Example:
                                    // start 8, interval 30, slot 09:30 gives 1:30 and index (60 +
                                    // 30) / 30 = 3. Negative offsets are skipped; an index past
                                    // the row's cells throws and the method returns false.
                                    TimeSpan ts = dtTemp - _Params.dtDate.AddHours(_Params.iWorkingHoursStart);
                                    if (ts.Hours >= 0 && ts.Minutes >= 0)
                                    {
                                        int iIndex = (ts.Hours * 60 + ts.Minutes) / _Params.iActvInterval;
                                        Node2.lstCells[iIndex].bNotInUse = false;
                                    }
                                }
                                else
                                {
                                    //out of schedual for this worker
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                bRet = false;
            }

            return bRet;
        }


        /// <summary>
        /// Calls the DB interface for reservation headers, extras, treatment types and workers of
        /// the item, or of each son item for a head office, over dtStart to dtEnd. On a single day
        /// each is fetched once; over a range a head office fetches headers for days before dtEnd
        /// and extras through dtEnd, while a single item fetches both through dtEnd inclusive.
        /// </summary>
        private void Refresh_Cache()
        {
            DateTime dtFirstDay = _Params.dtStart;
            DateTime dtSecondDay = _Params.dtEnd;
            DateTime dtNow = DateTime.Now;

            if (_Params.bHeadOffice)
            {
                foreach (var X in _Params.Item.Sons.Values)
                {
                    if (dtFirstDay == dtSecondDay)
                    {
                        _DBInterface.ResHeader(X.iItemId, dtFirstDay);
                        _DBInterface.Adds(X.iItemId, dtFirstDay);
                    }
                    else
                    {
                        for (DateTime TmpDate = dtFirstDay; TmpDate < dtSecondDay; TmpDate = TmpDate.AddDays(1))
                        {
                            _DBInterface.ResHeader(X.iItemId, TmpDate);
                        }

                        for (DateTime TmpDate = dtFirstDay; TmpDate <= dtSecondDay; TmpDate = TmpDate.AddDays(1))
                        {
                            _DBInterface.Adds(X.iItemId, TmpDate);
                        }
                    }

                    _DBInterface.ActvTreatTypes(X.iItemId);
                    _DBInterface.ServiceWorkers(X.iItemId);
                }

            }
            else
            {
                if (dtFirstDay == dtSecondDay)
                {
                    _DBInterface.ResHeader(_Params.iItemId, dtFirstDay);
                    _DBInterface.Adds(_Params.iItemId, dtFirstDay);
                }
                else
                {
                    for (DateTime TmpDate = dtFirstDay; TmpDate <= dtSecondDay; TmpDate = TmpDate.AddDays(1))
                    {
                        _DBInterface.ResHeader(_Params.iItemId, TmpDate);
                        _DBInterface.Adds(_Params.iItemId, TmpDate);
                    }

                }

                _DBInterface.ActvTreatTypes(_Params.iItemId);
                _DBInterface.ServiceWorkers(_Params.iItemId);
            }

        }

        /// <summary>
        /// Collects activities of the item or all son items over dtStart to dtEnd, then fits the
        /// parameters to those with status 1 and a worker: the interval drops to the shortest
        /// positive minute part of a duration, the working start hour moves to the earliest start,
        /// and _iWorkingHoursEnd moves to the latest end hour.
        /// </summary>
        private void Check_WorkingHours_n_ActivityInterval()
        {
            DateTime dtFirstDay = _Params.dtStart;
            DateTime dtSecondDay = _Params.dtEnd;
            DateTime dtNow = DateTime.Now;

            List<bxActivities> lstTemp = null;

                if (_Params.bHeadOffice)
                {
                    foreach (var X in _Params.Item.Sons.Values)
                    {
                        if (lstTemp == null)
                        {
                            lstTemp = _DBInterface.Activities(X.iItemId, dtFirstDay, dtSecondDay);
                        }
                        else
                        {
                            foreach (var A in _DBInterface.Activities(X.iItemId, dtFirstDay, dtSecondDay))
                            {
                                lstTemp.Add(A);
                            }
                        }
                    }
                }
                else
                {
                    lstTemp = _DBInterface.Activities(_Params.iItemId, dtFirstDay, dtSecondDay);
                }

                //employee start working hours
                DateTime dtMin = _Params.dtDate.AddHours(_Params.iWorkingHoursStart);
                // Bounds begin at the configured working day and can only widen.
                DateTime dtMax = _Params.dtDate.AddHours(_Params.iWorkingHoursEnd);

                int iNewInterval = _Params.iActvInterval;
                foreach (var A in lstTemp)
                {
                    if (A.iStatus == 1 && A.iWorkerId > 0)
                    {
                        int iTemp = 0;

                        try
                        {
                            // Only the Minutes component is used: 45 minutes gives 45, 1:30 gives
                            // 30, and a whole hour gives 0, which the check below ignores.
                            iTemp = Convert.ToInt16((A.dtEnd - A.dtStart).Minutes);
                        } catch
                        {

                        }
                        // Example: interval 30 and an activity from 10:00 to 10:15 lower it to 15.
                        if (iTemp > 0 && iTemp < iNewInterval)
                        {
                            iNewInterval = iTemp;
                        }

                        if (A.dtStart < dtMin)
                        {
                            dtMin = A.dtStart;
                        }

                        if (A.dtEnd > dtMax)
                        {
                            dtMax = A.dtEnd;
                        }
                    }
                }

                if (iNewInterval < _Params.iActvInterval)
                {
                    _Params.iActvInterval = iNewInterval;
                }

                // Compared by hour only: an activity from 07:30 with working start 8 sets the
                // start to 7.
                if (dtMin.Hour < _Params.iWorkingHoursStart)
                {
                    _Params.iWorkingHoursStart = dtMin.Hour;
                }

                
                // An activity ending 18:30 raises the end hour to 18, not 19.
                if (dtMax.Hour > _Params._iWorkingHoursEnd)
                {
                    _Params._iWorkingHoursEnd = dtMax.Hour;
                }


        }

        /// <summary>
        /// Activity list cached per dtStart date and item id, held in the two fields below; it is
        /// reloaded when either changes.
        /// </summary>
        private List<bxActivities> __lstActivities;
        private DateTime __dtLast_lstActivities;  //optimize server loading
        private int __iLastItem_lstActivities;
        /// <summary>
        /// Loads activities from dtStart to dtDate for the item, or appends every son's for a head
        /// office. Each read filters to status 1 with a worker and stores the result back, so
        /// repeated reads give the same list.
        /// </summary>
        private List<bxActivities> _lstActivities
        {
            get
            {

                //Note! using __lstActivities is very useful for speed tunning
                // It also caused me to miss some activities when not comparing with desired __dtLast_lstActivities 
                if (__lstActivities == null || __dtLast_lstActivities != _Params.dtStart.Date || __iLastItem_lstActivities != _Params.iItemId)
                {
                    if (_Params.bHeadOffice)
                    {
                        var X = _DBInterface.Item(_Params.iItemId).Sons;
                        __lstActivities = null;
                        foreach (var T in _Params.Item.Sons.Values)
                        {
                            if (__lstActivities == null)
                            {
                                __lstActivities = _DBInterface.Activities(T.iItemId, _Params.dtStart, _Params.dtDate);
                            }
                            else
                            {
                                foreach (var A in _DBInterface.Activities(T.iItemId, _Params.dtStart, _Params.dtDate))
                                {
                                    __lstActivities.Add(A);
                                }
                            }
                        }
                    }
                    else
                    {
                        __lstActivities = _DBInterface.Activities(_Params.iItemId, _Params.dtStart, _Params.dtDate);
                    }

                    __dtLast_lstActivities = _Params.dtStart.Date;
                    __iLastItem_lstActivities = _Params.iItemId;
                }

                __lstActivities = __lstActivities.Where(item => item.iStatus == 1 && item.iWorkerId > 0).ToList();
                return __lstActivities;
            }
        }

        /// <summary>
        /// Earliest of dtStart and any activity start; reading _lstActivities may trigger a load.
        /// </summary>
        private DateTime _dtMin_Start
        {
            get
            {
                DateTime dtMin = _Params.dtStart;

                //----------- now you will get the earliest date
                foreach (var A in _lstActivities)
                {
                    if (A.dtStart < dtMin)
                    {
                        dtMin = A.dtStart;
                    }
                }

                return dtMin;
            }
        }


        /// <summary>
        /// Latest of dtEnd and any activity end. When an activity extends it, the value is rounded
        /// up to a whole hour, so 18:20 becomes 19:00; an unchanged dtEnd is not rounded.
        /// </summary>
        private DateTime _dtMax_End
        {
            get
            {
                DateTime dtMax = _Params.dtEnd;

                //----------- now you will get the latest date
                foreach (var A in _lstActivities)
                {
                    if (A.dtEnd > dtMax)
                    {
                        dtMax = A.dtEnd;

                        while (dtMax.Minute != 0)
                        {
                            dtMax = dtMax.AddMinutes(1);
                        }
                    }
                }

                return dtMax;
            }
        }
    

        /// <summary>
        /// Places each status-1 activity into its worker's row in list order, so the first activity
        /// to claim a cell keeps it and later overlapping ones raise an overbooking warning. Each
        /// lookup has its own catch that records false.
        /// </summary>
        private bool _FillDataStruct_SchedActv()
        {
            bool bRet = true;

            try
            {
                DateTime dtMin = _dtMin_Start;
                DateTime dtMax = _dtMax_End;
                DateTime DtNow = DateTime.Now;

                var lstServices = _Params.bHeadOffice ? 0 : _DBInterface.SubItems(_Params.iItemId).Values.Where(t => t.iQty > 0).ToList().Count;


                int iMsSqlActivities = 0;

                bxAdds _bxAdds = null;
                bxOrders _bxRes = null;
                bxReservations _bxReservationLine = null;


                //-----------A change in morning (the whole line needs to be changed
                var lstActivities = _lstActivities.Where(item => item.iStatus == 1 && item.iWorkerId > 0).ToList();
                foreach (var A in lstActivities)
                {
                    // On MSSQL the extras line, reservation header and, when linked, reservation
                    // line are fetched, and the activity is skipped if any of them has status 0.
                    if (_DBInterface.eWhichDB() == eWhichDB_t.MSSQL)
                    {
                        iMsSqlActivities++;

                        //EXTRAS
                        try
                        {
                            _bxAdds = null;
                            _bxAdds = _DBInterface.Adds(A.iItemId, A.iAddsLineId);
                        }
                        catch
                        {
                            _bxAdds = null;
                            bRet = false; ;
                        }
                        //HEADER
                        try
                        {
                            _bxRes = null;
                            _bxRes = _DBInterface.ResHeader(_bxAdds.iItemId, _bxAdds.iOrderId, _bxAdds.iLineType);
                        }
                        catch
                        {
                            _bxRes = null;
                            bRet = false;
                        }
                        //RESERVATION
                        try
                        {
                            _bxReservationLine = null;
                            if (_bxAdds.iReservationLineId > 0)
                            {
                                _bxReservationLine = _DBInterface.ResLine(_bxAdds.iItemId, _bxAdds.iReservationLineId);
                            }
                        }
                        catch
                        {
                            _bxReservationLine = null;
                            bRet = false;
                        }


                        if (A.iStatus == 0 || _bxAdds.iLineStatus == 0 || _bxRes.iStatus == 0 || ( _bxReservationLine != null && _bxReservationLine.iLineStatus == 0) )
                        {
                            continue;
                        }
                    }
                    else
                    {
                        // Other databases check only the activity status before fetching the
                        // extras line and header.
                        if (A.iStatus == 0 )
                        {
                            continue;
                        }

                        try
                        {
                            _bxAdds = _DBInterface.Adds(A.iItemId, A.iAddsLineId);
                            _bxRes = _DBInterface.ResHeader(_bxAdds.iItemId, _bxAdds.iOrderId, _bxAdds.iLineType);
                        }
                        catch
                        {
                            _bxAdds = null;
                            _bxRes = null;
                            bRet = false;
                        }
                    }


                    _ = A.iItemId;
                    _ = A.iAddsLineId;
                    _ = A.iIndex;

                    // Returns the row cells covering the activity's span, rounded to cell
                    // positions.
                    var lstCells = GetCells(A.iItemId, A.iWorkerId, A.dtStart, A.dtEnd);

                    if (lstCells != null)
                    {

                        _lstBoardWorkers[A.iWorkerId].bInUseToday = true;

                        // A covered cell that already holds an extras line id means another
                        // activity claimed it first.
                        bool bHasOverBooking = false;
                        foreach (var C in lstCells)
                        {
                            if (C.iAddsLineId > 0)
                            {
                                bHasOverBooking = true;
                            }
                        }


                        BCActvBoardCell AC = lstCells[0];
                        // Details go into the first cell only when it is free; that cell spans all
                        // covered cells through iColspan.
                        if (AC.iAddsLineId == 0)
                        {
                            AC.iItemId = A.iItemId;
                            AC.iAddsLineId = A.iAddsLineId;
                            AC.iIndex = A.iIndex;
                            AC.iColspan = (Int16)lstCells.Count;

                            var _bxParent = _bxAdds;
                            // A package member that is not the header takes its coupon data from
                            // its parent line.
                            if (_bxAdds.iPackageId > 0 && _bxAdds.bIsPackageHeader == false)
                            {
                                _bxParent = _DBInterface.Adds(_bxAdds.iItemId, _bxAdds.iPackageParentLineId);
                            }

                            // Example: a reservation priced 0 counts as paid, unless the parent is
                            // a coupon not yet received.
                            AC.bPaid = (_bxRes.bPaid || _bxRes.cPrice == 0) && (!_bxParent.bCoupon || (_bxParent.bCoupon && _bxParent.bCouponRecieved));
                            AC.bCoupon = _bxParent.bCoupon;
                            AC.bCouponRecieved = _bxParent.bCouponRecieved;

                            AC.sdtEnd = A.dtEnd.ToString("yyyy-MM-dd HH:mm");
                            AC.sdtStart = A.dtStart.ToString("yyyy-MM-dd HH:mm");
                            AC.iActivityId = A.iActivityId;
                            AC.iActivityItemId = A.iActivityItemId == 0 ? A.iItemId : A.iActivityItemId;
                            // Activity id -1 maps to type 7; any other id must exist in
                            // _ActivitiesTypes, or the lookup throws and the whole pass returns
                            // false.
                            AC.iActivityType = AC.iActivityId == -1 ? (short)7 : _ActivitiesTypes[AC.iActivityId].iType;
                            AC.iAddsQty = _bxAdds.iQty;
                            // The reservation line's client is used when present and non-zero,
                            // otherwise the header's client.
                            AC.iClientId = _bxReservationLine == null || _bxReservationLine.iClientId == 0 ? _bxRes.iClientId : _bxReservationLine.iClientId;
                            AC.iExtraId = _bxAdds.iExtraId;
                            AC.iOrderId = _bxRes.iOrderId;
                            AC.iQty = A.iQty;
                            AC.iRoomStatus = A.iRoomStatus;
                            AC.iTreatId = A.iTreatId;
                            AC.iWorkerId = A.iWorkerId;

                            bxClientLight _bxClient = null;
                            if (AC.iClientId > 0)
                            {
                                _bxClient = _DBInterface.ClientLight(_Params.Item.iParentItemId, AC.iClientId);
                            }
                            // Coupon rows get a # before the client name.
                            AC.sClientName = (AC.bCoupon ? "#" : "") + (AC.iClientId > 0 ? _bxClient.sFullName : "" );

                            AC.sRemark = A.sRemark;
                            AC.sAddsRemark = _bxAdds.sRemark;
                            AC.iAgentId = _bxRes == null ? (short)0 : _bxRes.iAgentId;

                            if (A.iTreatId > 0 )
                            {
                                bxActvTreatTypes _bxActvTreatTypes = null;
                                try
                                {
                                    _bxActvTreatTypes = _DBInterface.ActvTreatTypes(A.iActivityItemId == 0 ? A.iItemId : A.iActivityItemId, A.iTreatId);
                                } catch
                                {
                                    _bxActvTreatTypes = null;
                                    bRet = false;
                                }
                                AC.sTreatDesc = _bxActvTreatTypes == null ? "" : _bxActvTreatTypes.sDesc;
                                
                                // Colour falls back to empty when no treatment type was found.
                                try
                                {
                                    AC.sTreatColor = _bxActvTreatTypes.sColor;
                                } catch
                                {
                                    AC.sTreatColor = "";
                                }
                            }
                        }

                        // Remaining free cells are tied to the same extras line and hidden from
                        // XML output with colspan 0; cells owned by another activity keep their
                        // owner.
                        for (int X = 1; X < lstCells.Count; X++)
                        {
                            var C = lstCells[X];
                            if (C.iAddsLineId == 0)
                            {
                                C.iAddsLineId = A.iAddsLineId;

                                C.iColspan = 0;
                                C.bSkipThisCellOnXmlCreate = true;
                            }
                        }

                        if (bHasOverBooking)
                        {
                            // When the first cell was already taken, these times are those stored
                            // by the activity that owns it. An empty start falls back to a fixed
                            // date, so the conversion does not throw.
                            string sWarr = string.Format("Overbooking! ReservationNo: {0}, {1}-{2}", _bxRes.iOrderId, Convert.ToDateTime(
                                string.IsNullOrEmpty(AC.sdtStart) ? "2001-01-01" : AC.sdtStart).ToString("HH:mm"), 
                                Convert.ToDateTime(
                                string.IsNullOrEmpty(AC.sdtStart) ? "2001-01-01" : AC.sdtEnd).ToString("HH:mm")
               
                                );

                            _Warnings.Add(sWarr);
                        }

                    }
                }


            } catch (Exception ex)
            {
                bRet = false;
            }


            return bRet;
        }

        /// <summary>
        /// Converts the activity's start and end into cell positions counted from dtStart, rounding
        /// each to the nearest cell (midpoints to even), and returns the cells from first up to but
        /// not including last. Example: dtStart 08:00, interval 15, activity 09:10 to 09:50 gives
        /// 70/15 = 4.67 -&gt; 5 and 110/15 = 7.33 -&gt; 7, so cells 5 and 6. A worker with no row,
        /// or an index past the row, throws.
        /// </summary>
        private List<BCActvBoardCell> GetCells(short iItemId, int iWorkerId, DateTime dtStart, DateTime dtEnd)
        {
            TimeSpan TmpTimeSpan = dtStart - _Params.dtStart;
            int iIndexPos = (TmpTimeSpan.Hours * 60 + TmpTimeSpan.Minutes) / _Params.iActvInterval;


            int iFirstCellIndex = Convert.ToInt32((dtStart - _Params.dtStart).TotalMinutes / _Params.iActvInterval);
            int iLastCellIndex = Convert.ToInt32((dtEnd - _Params.dtStart).TotalMinutes / _Params.iActvInterval);

            var bWorkerExists = _lstBoardWorkers.ContainsKey(iWorkerId);
            

            CWorkersBoard_LineHeader LN = _lstBoardWorkers[iWorkerId];

            List<BCActvBoardCell> lstRet = new List<BCActvBoardCell>();
            for (int I = iFirstCellIndex; I < iLastCellIndex; I++)
            {
                lstRet.Add(LN.lstCells[I]);
            }

            return lstRet;
        }

        /// <summary>
        /// Never returns null; before any fill it returns a new empty list.
        /// </summary>
        public List<string> Warnings
        {
            get {
                if (_Warnings != null)
                {
                    return _Warnings;
                }


                return new List<string>();
            }
        }

        /// <summary>
        /// Builds one header per clock hour between _dtMin_Start and _dtMax_End, with a minute
        /// label per cell, using the interval left by the last Get; call it after Get so the
        /// columns match the row cells. Example: 08:00 to 10:00 at 30 minutes gives 08:00 with 00,
        /// 30 and 09:00 with 00, 30.
        /// </summary>
        public List<BCActvBoard_Header> GetHeader(Int16 iItemId, DateTime dtDate, ePeriod_t ePeriod)
        {
            _Params.dtDate = dtDate;
            List<BCActvBoard_Header> ret = new List<BCActvBoard_Header>();

            int iTempHour = -1;

            var sHeader = new BCActvBoard_Header();

            _Params.iItemId = iItemId;

            DateTime dtTemp = _dtMin_Start;
            while (dtTemp < _dtMax_End)
            {
                if (iTempHour != dtTemp.Hour)
                {
                    sHeader = new BCActvBoard_Header();
                    sHeader.sdtDate = dtTemp.ToString("yyy-MM-dd HH:mm");
                    sHeader.sDate = dtTemp.ToString("dd/MM/yyyy");
                    sHeader.sHour = dtTemp.ToString("HH:00");
                    sHeader.wd = "";

                    iTempHour = dtTemp.Hour;

                    sHeader.iIntervalsInHour = 1;
                    // Intervals other than 10, 15 and 30 leave the count at 1.
                    switch(_Params.iActvInterval)
                    {
                        case 10:
                            sHeader.iIntervalsInHour = 6;
                            break;

                        case 15:
                            sHeader.iIntervalsInHour = 4;
                            break;

                        case 30:
                            sHeader.iIntervalsInHour = 2;
                            break;
                    }

                    ret.Add(sHeader);
                }

                if (sHeader.Minutes == null)
                {
                    sHeader.Minutes = new List<string>();
                }
                sHeader.Minutes.Add(dtTemp.ToString("mm"));

                dtTemp = dtTemp.AddMinutes(_Params.iActvInterval);
            }

            return ret;
        }

        /// <summary>
        /// Loaded once for the item id current at first use and kept for the life of the instance.
        /// </summary>
        private Dictionary<int, bxActivitiesTypes> _ActivitiesTypes
        {
            get
            {
                if (__ActivitiesTypes == null)
                {
                    __ActivitiesTypes = _DBInterface.ActivitiesTypes(_Params.iItemId);
                }

                return __ActivitiesTypes;
            }
        }
    }
}
