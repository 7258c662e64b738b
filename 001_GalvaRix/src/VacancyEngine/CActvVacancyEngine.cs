/*
 * Computes free capacity for activities, individual workers and worker genders over a time range.
 * It works from activity lines, worker records and worker shifts loaded through the database
 * interface. Every public query first calls Fill, which reloads the data sets only when the item,
 * the extra or the covering range changes. Fill also rebuilds the in-memory occupancy matrices
 * when any filter differs: ignored adds line, worker type, guide activity or ignore index. Each
 * matrix maps a key (activity, worker or gender) to a chain of CVacancyNode time points, and
 * _GetOcc reads the peak count over a range from that chain. All queries share and overwrite this
 * one cached state per instance, so each answer reflects the filters of the most recent fill.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EldeTro;
using EldeTro.Cache;

namespace GalvaRix.VacancyEngine
{
    public class CActvVacancyEngine : BCActvVacancyEngine
    {
        /// <summary>
        /// Source of parameters, activity types, workers, shifts and activity lines; set only by
        /// the constructor.
        /// </summary>
        BCDBInterface _DBInterface;
        /// <summary>
        /// Activity types keyed by activity id, loaded once per instance for the first item filled
        /// and kept after that.
        /// </summary>
        private Dictionary<Int32, bxActivitiesTypes> _ActivitiesTypes;
        /// <summary>
        /// Per-worker occupancy chains keyed by worker id, cleared and rebuilt on each matrix fill.
        /// </summary>
        private Dictionary<int, CVacancyNode> _WorkersMatrix = new Dictionary<int, CVacancyNode>();
        /// <summary>
        /// Workers keyed by id, loaded once per instance; indexing it with an unknown id throws,
        /// which fails the enclosing fill or check.
        /// </summary>
        private Dictionary<Int16, bxServiceWorkers> _Workers;
        /// <summary>
        /// Activity-to-extra links for the current extra; emptied when the data sets are loaded for
        /// extra 0.
        /// </summary>
        private List<bxActivitiesJoinExtras> _ActivitiesJoinExtras;
        /// <summary>
        /// Shifts for the calendar day of the last load's start; used by the shift check in
        /// _Get_Worker and by the scheduled-by-gender matrix.
        /// </summary>
        private List<bxWorkersScheduler> _WorkersScheduler;
        /// <summary>
        /// Null until the first data-set load reads the item parameter; fixed for the instance
        /// after that.
        /// </summary>
        private Boolean? _bUseWorkersScheduler = null;
        /// <summary>
        /// Booked count per gender key, built from activity lines.
        /// </summary>
        private Dictionary<int, CVacancyNode> _GenderMatrix = new Dictionary<int, CVacancyNode>();
        /// <summary>
        /// Scheduled attendant count per gender key, built from active shifts.
        /// </summary>
        private Dictionary<int, CVacancyNode> _WorkersSchedulerGenderMatrix = new Dictionary<int, CVacancyNode>();
        /// <summary>
        /// Activity lines for the last loaded range; only the first table is read.
        /// </summary>
        private DataSet _dsActivityLines;
        /// <summary>
        /// Key of the last data-set load. Fill skips reloading while the same item and extra are
        /// asked for a range inside _dtLastFill_Start.._dtLastFill_End.
        /// </summary>
        Int16 _iLastFill_ItemId;
        Int16 _iLastFill_ExtraId;
        DateTime _dtLastFill_Start;
        DateTime _dtLastFill_End;

        /// <summary>
        /// Filters used for the last matrix build; a change in any of them forces Fill_Matrixes
        /// even when the data sets are reused.
        /// </summary>
        Int32 _iLast_AddsLineId_ToIgnore;
        eWorkerType_t _eLast_WorkerType;
        short _iLast_GuideActivityId;
        short _iLast_Ignore_Index;

        #region Properties
        private List<int> __Genders;
        /// <summary>
        /// Gender keys 0, 1 and 2, built on first use. Every per-gender loop and the range checks
        /// in GetGender and GetWorkersSchedulerGender go by this list.
        /// </summary>
        private List<int> _Genders
        {
            get {
                if(__Genders != null)
                {
                    return __Genders;
                }
                __Genders = new List<int>();
                __Genders.Add(0);
                __Genders.Add(1);
                __Genders.Add(2);
                return __Genders; }
        }
        #endregion

        #region Break Actv
        /// <summary>
        /// -1 marks the parameter as not yet read.
        /// </summary>
        private Int32 __iBreak_Actv = -1;
        private Boolean _bEngine;
        /// <summary>
        /// Write-only switch. While it is false, which is the default, both break lengths are 0 and
        /// no parameter is read.
        /// </summary>
        public Boolean bEngine
        {
            set { _bEngine = value; }
        }

        /// <summary>
        /// Reads iEngineBreak_Actvs once, for the item of the last fill at that moment, and keeps
        /// that value for the instance even if later fills use another item. A failed read or
        /// conversion yields 0.
        /// </summary>
        private Int32 _iBreak_Actv
        {
            get {
                if (_bEngine)
                {
                    if (__iBreak_Actv == -1)
                    {
                        try
                        {
                            __iBreak_Actv = Convert.ToInt32(_DBInterface.GetParam(_iLastFill_ItemId, "iEngineBreak_Actvs"));
                        }
                        catch { __iBreak_Actv = 0; }
                    }
                    return __iBreak_Actv;
                }
                else
                {
                    return 0;
                }
            }
        }
        /// <summary>
        /// Minutes added after each activity line's end in the activity matrix. Item 14112 with
        /// extra 2 gets a fixed 30 regardless of the parameter.
        /// </summary>
        private Int32 iBreak_Actv(Int32 iExtraId)
        {
            if (_bEngine)
            {
                if(_iLastFill_ItemId == 14112 && iExtraId == 2)
                {
                    return 30;
                }
                return _iBreak_Actv;
            }
            return 0;
        }
        #endregion

        #region Break Attendents
        private Int32 __iBreak_Attendents = -1;

        /// <summary>
        /// Same caching as _iBreak_Actv but for iEngineBreak_Attendents; this length extends rows
        /// in the worker and gender matrices.
        /// </summary>
        private Int32 _iBreak_Attendents
        {
            get
            {
                if (_bEngine)
                {
                    if (__iBreak_Attendents == -1)
                    {
                        try
                        {
                            __iBreak_Attendents = Convert.ToInt32(_DBInterface.GetParam(_iLastFill_ItemId, "iEngineBreak_Attendents"));
                        }
                        catch { __iBreak_Attendents = 0; }
                    }
                    return __iBreak_Attendents;
                }
                else
                {
                    return 0;
                }
            }
        }
        /// <summary>
        /// Ignores the extra id and returns the cached attendant break.
        /// </summary>
        private Int32 iBreak_Attendents(Int32 iExtraId)
        {
            return _iBreak_Attendents;
        }
        #endregion
        /// <summary>
        /// _Matrix comes from the base class and holds the per-activity occupancy chains that the
        /// 7-argument Get reads.
        /// </summary>
        public CActvVacancyEngine(BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
            this._Matrix = new Dictionary<int, CVacancyNode>();
        }

        #region Overrides from BCVacancyEngine
        /// <summary>
        /// With extra 0, every active activity type with a positive quantity is reported.
        /// </summary>
        public override List<KeyVacancyPair> Get(short iItemId, DateTime dtStart, DateTime dtCheckOut, int iAddsLineId_ToIgnore)
        {
            short iExtraId = 0;
            return Get_BY_Extra(iItemId, iExtraId, dtStart, dtCheckOut, iAddsLineId_ToIgnore);
        }

        /// <summary>
        /// Returns one pair per qualifying activity type. With an extra, only types linked to it
        /// through an active join row qualify; with extra 0, all types do. Types with iQty 0 or not
        /// active are left out.
        /// </summary>
        public List<KeyVacancyPair> Get_BY_Extra(short iItemId, short iExtraId, DateTime dtStart, DateTime dtCheckOut, int iAddsLineId_ToIgnore)
        {
            short iIgnore_Index = -1;
            var RetVal = new List<KeyVacancyPair>();

            // Filling first loads _ActivitiesTypes and the join list that the loop below reads.
            Fill(iItemId, eWorkerType_t.All, iExtraId, dtStart, dtCheckOut, iAddsLineId_ToIgnore);
            foreach (var item in _ActivitiesTypes.Values)
            {
                if (iExtraId == 0 || (iExtraId > 0 && IsActivityJoinExtra(iExtraId, item.iActivityId)))
                {
                    if (item.iQty > 0 && item.bActive)
                    {
                        // Each inner call runs Fill again with the same arguments, which finds the
                        // cache current and rebuilds nothing.
                        var LocalRetVal = Get(iItemId, iExtraId, (int)item.iActivityId, dtStart, dtCheckOut, iAddsLineId_ToIgnore, iIgnore_Index);
                        RetVal.Add(LocalRetVal);
                    }
                }
            }
            return RetVal;
        }


        public override KeyVacancyPair Get(short iItemId, int iActivityId, DateTime dtStart, DateTime dtCheckOut, int iAddsLineId_ToIgnore)
        {
            short iExtraId = 0;
            short iIgnore_Index = -1;
            return Get(iItemId, iExtraId, iActivityId, dtStart, dtCheckOut, iAddsLineId_ToIgnore, iIgnore_Index);
        }

        public KeyVacancyPair Get(short iItemId, int iActivityId, DateTime dtStart, DateTime dtCheckOut, int iAddsLineId_ToIgnore, short iIgnore_Index)
        {
            short iExtraId = 0;
            return Get(iItemId, iExtraId, iActivityId, dtStart, dtCheckOut, iAddsLineId_ToIgnore, iIgnore_Index);
        }


        /// <summary>
        /// Free quantity is the type's iQty minus the peak booked count in the range, floored at 0.
        /// For example, iQty 5 with a peak of 3 gives 2, and a peak of 6 gives 0. An unknown
        /// activity id returns a pair with default fields.
        /// </summary>
        KeyVacancyPair Get(short iItemId, short iExtraId, int iActivityId, DateTime dtStart, DateTime dtCheckOut, int iAddsLineId_ToIgnore, short iIgnore_Index)
        {
            KeyVacancyPair RetVal = new KeyVacancyPair();
            Fill(iItemId, eWorkerType_t.All, iExtraId, dtStart, dtCheckOut, iAddsLineId_ToIgnore);

            if (_ActivitiesTypes.ContainsKey(iActivityId))
            {
                int iOcc = 0;
                int iQty = _ActivitiesTypes[iActivityId].iQty;
                if (_Matrix.ContainsKey(iActivityId))
                {
                    // An activity with no booked rows has no chain, so its occupancy stays 0 and
                    // the full quantity is free.
                    iOcc = _GetOcc(_Matrix[iActivityId], dtStart, dtCheckOut);
                }
                RetVal.iPK = iActivityId;
                RetVal.iVacancy = (iQty > iOcc ? iQty - iOcc : 0);
            }
            return RetVal;
        }

        public List<KeyVacancyPair> Get_Workers(short iItemId, eWorkerType_t eWorkerType, DateTime dtStart, DateTime dtCheckOut, int iAddsLineId_ToIgnore)
        {
            short iGuideActivityId = 0;
            return Get_Workers(iItemId, eWorkerType, iGuideActivityId, dtStart, dtCheckOut, iAddsLineId_ToIgnore);
        }

        /// <summary>
        /// Reports every active worker matching the type filter; All matches every type. Each
        /// worker is checked with activity 0, so a booked guide counts as free only when none of
        /// their active rows has exactly this start and end.
        /// </summary>
        public List<KeyVacancyPair> Get_Workers(short iItemId, eWorkerType_t eWorkerType, short iGuideActivityId, DateTime dtStart, DateTime dtCheckOut, int iAddsLineId_ToIgnore)
        {
            List<KeyVacancyPair> RetVal = new List<KeyVacancyPair>();
            short iExtraId = 0;
            // Passing the guide activity here leaves that activity's rows out of the worker
            // chains, but the per-worker calls below refill with guide activity 0 and so rebuild
            // the matrices.
            Fill(iItemId, eWorkerType, iGuideActivityId, iExtraId, dtStart, dtCheckOut, iAddsLineId_ToIgnore);

            foreach (var worker in _Workers.Values)
            {
                if (eWorkerType == eWorkerType_t.All || eWorkerType == (eWorkerType_t)worker.iWorkerType)
                {
                    if (worker.bActive)
                    {
                        int iGuideActivity = 0;
                        KeyVacancyPair LocalRetVal = Get_Worker(iItemId, worker.iWorkerId, iGuideActivity, dtStart, dtCheckOut, iAddsLineId_ToIgnore);
                        RetVal.Add(LocalRetVal);
                    }
                }
            }
            return RetVal;
        }

        /// <summary>
        /// Filters Get_Workers down to workers with a vacancy above 0 and returns their cached
        /// records.
        /// </summary>
        public List<bxServiceWorkers> Get_FreeWorkers(short iItemId, eWorkerType_t eWorkerType, DateTime dtStart, DateTime dtCheckOut, int iAddsLineId_ToIgnore)
        {
            short iGuideActivityId = 0;
            return Get_FreeWorkers(iItemId, eWorkerType, iGuideActivityId, dtStart, dtCheckOut, iAddsLineId_ToIgnore);
        }

        public List<bxServiceWorkers> Get_FreeWorkers(short iItemId, eWorkerType_t eWorkerType, short iGuideActivityId, DateTime dtStart, DateTime dtCheckOut, int iAddsLineId_ToIgnore)
        {
            List<bxServiceWorkers> RetVal = new List<bxServiceWorkers>();

            var Workers = Get_Workers(iItemId, eWorkerType, iGuideActivityId, dtStart, dtCheckOut, iAddsLineId_ToIgnore);
            foreach (var LocalRetVal in Workers)
            {
                if (LocalRetVal.iVacancy > 0)
                {
                    // The key check guards the cast-back lookup into the cached worker table.
                    if (_Workers.ContainsKey((short)LocalRetVal.iPK))
                    {
                        RetVal.Add(_Workers[(short)LocalRetVal.iPK]);
                    }
                }
            }
            return RetVal;
        }

        public KeyVacancyPair Get_Worker(short iItemId, short iWorkerId, int iActivityId, DateTime dtStart, DateTime dtCheckOut, int iAddsLineId_ToIgnore)
        {
            bool bIgnore_WorkersScheduler = false;
            return _Get_Worker(iItemId, iWorkerId, iActivityId, dtStart, dtCheckOut, iAddsLineId_ToIgnore, bIgnore_WorkersScheduler);
        }

        public KeyVacancyPair Get_Worker(short iItemId, short iWorkerId, int iActivityId, DateTime dtStart, DateTime dtCheckOut, int iAddsLineId_ToIgnore, bool bIgnore_WorkersScheduler)
        {
            return _Get_Worker(iItemId, iWorkerId, iActivityId, dtStart, dtCheckOut, iAddsLineId_ToIgnore, bIgnore_WorkersScheduler);
        }

        /// <summary>
        /// Skips the shift check in _Get_Worker; CheckVacancy passes the same flag for logistic
        /// activities.
        /// </summary>
        public KeyVacancyPair Get_Worker_Ignore_WorkersScheduler(short iItemId, short iWorkerId, int iActivityId, DateTime dtStart, DateTime dtCheckOut, int iAddsLineId_ToIgnore)
        {
            bool bIgnore_WorkersScheduler = true;
            return _Get_Worker(iItemId, iWorkerId, iActivityId, dtStart, dtCheckOut, iAddsLineId_ToIgnore, bIgnore_WorkersScheduler);
        }

        /// <summary>
        /// Fills with the worker type of the previous fill, so the worker-type filter stays as it
        /// was and cached matrices are reused when the other inputs match. Non-guides have capacity
        /// 1, so they are free only with no overlapping booking. Guides get 100 or 0, and
        /// attendants and guides may then be zeroed by the shift check.
        /// </summary>
        public KeyVacancyPair _Get_Worker(short iItemId, short iWorkerId, int iActivityId, DateTime dtStart, DateTime dtCheckOut, int iAddsLineId_ToIgnore, bool bIgnore_WorkersScheduler)
        {
            KeyVacancyPair RetVal = new KeyVacancyPair();
            short iExtraId = 0;
            Fill(iItemId, _eLast_WorkerType, iExtraId, dtStart, dtCheckOut, iAddsLineId_ToIgnore);

            int iOcc = 0;
            int iMaxOcc = 1;
            // A worker with no bookings in the loaded lines has no chain and stays at occupancy 0.
            if (_WorkersMatrix.ContainsKey((int)iWorkerId))
            {
                iOcc = _GetOcc(_WorkersMatrix[(int)iWorkerId], dtStart, dtCheckOut);
            }
            RetVal.iPK = iWorkerId;
            if (_Workers[iWorkerId].iWorkerType == (int)eWorkerType_t.Guide)
            {
                // An occupied guide is free only for the activity of the first active row with
                // exactly this worker, start and end. For example, a guide booked 10:00–11:00 on
                // activity 7 gets 100 for activity 7 and 0 for activity 8. With only overlapping,
                // non-matching rows, iActvId stays 0, so only a query for activity 0 passes.
                if (iOcc > 0)
                {
                    int iActvId = 0;
                    foreach (DataRow dr in _dsActivityLines.Tables[0].Rows)
                    {
                        if (iActvId == 0 && Convert.ToInt16(dr["iStatus"]) == (int)eDbRowStatus_t.Active && Convert.ToInt32(dr["iWorkerId"]) == iWorkerId && Convert.ToDateTime(dr["dtStart"]) == dtStart && Convert.ToDateTime(dr["dtEnd"]) == dtCheckOut)
                        {
                            iActvId = Convert.ToInt32(dr["iActivityId"]);
                        }
                    }

                    RetVal.iVacancy = (iActivityId == iActvId) ? 100 : 0;
                }
                else
                {
                    RetVal.iVacancy = 100;
                }
            }
            else
            {
                RetVal.iVacancy = (iMaxOcc > iOcc) ? iMaxOcc - iOcc : 0;
            }

            if (!bIgnore_WorkersScheduler)
            {
                if (_Workers[iWorkerId].iWorkerType == (int)eWorkerType_t.Attendant || _Workers[iWorkerId].iWorkerType == (int)eWorkerType_t.Guide)
                {
                    // _bUseWorkersScheduler.Value needs a data-set load to have run at least once
                    // for this instance.
                    if (_bUseWorkersScheduler.Value && RetVal.iVacancy > 0)
                    {
                        // The range must be covered by the worker's active shifts, taken in list
                        // order. A shift spanning it all passes at once. Otherwise, a shift
                        // holding the current start moves the start to that shift's end, or a
                        // shift holding the current end moves the end to its start. The range
                        // passes once start meets or passes end. Example: 09:00–12:00 with shifts
                        // 08:00–10:00 and 10:00–13:00 moves the start to 10:00, then 13:00, and
                        // passes.
                        Boolean bWasOK = false;

                        DateTime dts = dtStart;
                        DateTime dte = dtCheckOut;

                        var list = _WorkersScheduler.Where(t => t.iWorkerId == iWorkerId).ToList();
                        foreach (var item in list)
                        {
                            if (item.bActive && !bWasOK)
                            {
                                if (item.dtStart <= dtStart && dtCheckOut <= item.dtEnd)
                                {
                                    bWasOK = true;
                                }
                                else if (item.dtStart <= dts && dts <= item.dtEnd)
                                {
                                    dts = item.dtEnd;
                                }
                                else if (item.dtStart <= dte && dte <= item.dtEnd)
                                {
                                    dte = item.dtStart;
                                }
                                // A shift lying strictly inside the remaining range trims nothing,
                                // so the check can fail even when such shifts exist.
                                if (dte <= dts)
                                {
                                    bWasOK = true;
                                }
                            }

                        }

                        // With no active shifts for the worker, bWasOK stays false and the worker
                        // is reported as not free.
                        if (!bWasOK)
                        {
                            RetVal.iVacancy = 0;
                        }
                    }
                }
            }

            return RetVal;
        }

        #region CheckVacancy Extensions
        /// <summary>
        /// Returns OK, NO_ROOM, WORKER_NOT_FREE or TREAT_WORKER_NOT_COMPITABLE, in that order of
        /// checks, stopping at the first failure. Any exception, such as an unknown worker id,
        /// yields OTHER.
        /// </summary>
        public eVacancyEngine_RetVal_t CheckVacancy(short iItemId, CActivityLine ActivityLine, Int32 iIgnore_AddsLineId, short iIgnore_Index)
        {
            eVacancyEngine_RetVal_t RetVal = eVacancyEngine_RetVal_t.OK;

            try
            {
                #region Check Vacancy
                // A new engine answers the checks from its own freshly loaded data and leaves this
                // instance's cached matrices as they were. iIgnore_AddsLineId drops every row of
                // that adds line from its counts.
                var engine = new CActvVacancyEngine(_DBInterface);
                // The activity check runs only for a positive activity id and fails when fewer
                // units are free than the line's quantity.
                if (ActivityLine.iActivityId > 0 && engine.Get(ActivityLine.iItemId, (int)ActivityLine.iActivityId, ActivityLine.dtStart, ActivityLine.dtEnd, iIgnore_AddsLineId).iVacancy < ActivityLine.iQty)
                {
                    RetVal = eVacancyEngine_RetVal_t.NO_ROOM;
                }

                if (RetVal == eVacancyEngine_RetVal_t.OK && ActivityLine.iWorkerId > 0)
                {
                    Boolean bIgnore_WorkersScheduler = false;
                    try
                    {
                        // Activity types are read through this instance and loaded here for
                        // iItemId if no fill has happened yet. Any failure here is swallowed,
                        // leaving the shift check on.
                        if(_ActivitiesTypes == null)
                            _ActivitiesTypes = _DBInterface.ActivitiesTypes(iItemId);
                        if(_ActivitiesTypes[ActivityLine.iActivityId].iType == (Int32)eActivityType_t._Logistic_)
                        {
                            bIgnore_WorkersScheduler = true;
                        }
                    }catch { }
                    var vacancy = engine.Get_Worker(ActivityLine.iItemId, ActivityLine.iWorkerId, ActivityLine.iActivityId, ActivityLine.dtStart, ActivityLine.dtEnd, iIgnore_AddsLineId, bIgnore_WorkersScheduler);
                    // A worker with no free slot, including a guide booked on a different activity
                    // at the same times, fails here.
                    if (vacancy == null || vacancy.iVacancy < 1)
                    {
                        RetVal = eVacancyEngine_RetVal_t.WORKER_NOT_FREE;
                    }
                }

                // Treatment compatibility is a bitmask test that applies only to attendants. For
                // example, iTreats 6 with iTreatId 4 gives 4 and passes, while iTreatId 1 gives 0
                // and fails.
                if (RetVal == eVacancyEngine_RetVal_t.OK && ActivityLine.iWorkerId > 0 && ActivityLine.iTreatId > 0)
                {
                    // GetWorker reads the worker table the engine loaded during the Get_Worker
                    // call above.
                    var Worker = engine.GetWorker(ActivityLine.iWorkerId);
                    if (Worker.iWorkerType == (int)eWorkerType_t.Attendant && (Worker.iTreats & ActivityLine.iTreatId) <= 0)
                    {
                        RetVal = eVacancyEngine_RetVal_t.TREAT_WORKER_NOT_COMPITABLE;
                    }
                }
                #endregion

            }
            catch
            {
                RetVal = eVacancyEngine_RetVal_t.OTHER;
            }
            return RetVal;
        }
        #endregion

        #region GetFreeWorkers_ByHour
        /// <summary>
        /// For each slot of IminutesInterval minutes from dtStart, sums over the genders the
        /// scheduled attendant count minus the booked count, then floors at 0. The sum is taken
        /// before flooring, so a deficit in one gender offsets a surplus in another. Scheduled 3
        /// and booked 1 for gender 1, with scheduled 1 and booked 2 for gender 2, gives 1.
        /// IminutesInterval must be positive for the loop to advance.
        /// </summary>
        public List<DateVacancyPair> GetFreeWorkers_ByHour(short iItemId, eWorkerType_t eWorkerType, DateTime dtStart, DateTime dtCheckOut, Int32 IminutesInterval)
        {
            Int32 iAddsLineId_ToIgnore = 0;
            List<DateVacancyPair> RetVal = new List<DateVacancyPair>();
            Dictionary<DateTime, int> tmpRetVal = new Dictionary<DateTime, Int32>();

            short iExtraId = 0;
            Fill(iItemId, eWorkerType, iExtraId, dtStart, dtCheckOut, iAddsLineId_ToIgnore);

            // When the range is not a whole number of intervals, the last slot ends past
            // dtCheckOut. Its calls then reach beyond the loaded range and make Fill load the data
            // sets again.
            for (DateTime dt = dtStart; dt < dtCheckOut; dt = dt.AddMinutes(IminutesInterval))
            {
                if (!tmpRetVal.ContainsKey(dt))
                {
                    tmpRetVal.Add(dt, 0);
                }

                Int32 iInterval_wrkers = 0;
                foreach (var iGender in _Genders)
                {
                    var gender = GetGender(iItemId, eWorkerType, iGender, dt, dt.AddMinutes(IminutesInterval), iAddsLineId_ToIgnore);
                    var workersSchedulers = GetWorkersSchedulerGender(iItemId, eWorkerType, iGender, dt, dt.AddMinutes(IminutesInterval), iAddsLineId_ToIgnore);
                    // Both counts are peaks within the slot, not totals, so a worker booked twice
                    // in one slot without overlap still counts once.
                    iInterval_wrkers += (workersSchedulers.iVacancy - gender.iVacancy);
                }

                tmpRetVal[dt] = (iInterval_wrkers > 0 ? iInterval_wrkers : 0);
            }
            foreach (var item in tmpRetVal)
            {
                RetVal.Add(new DateVacancyPair(item.Key, item.Value));
            }
            return RetVal;
        }

        /// <summary>
        /// Sums the peak booked count of each gender per slot, floored at 0, giving booked workers
        /// per interval; unlike GetFreeWorkers_ByHour it ignores shifts.
        /// </summary>
        public List<DateVacancyPair> GetOccWorkers_ByHour(short iItemId, eWorkerType_t eWorkerType, short iGuideActivityId, DateTime dtStart, DateTime dtCheckOut, Int32 IminutesInterval)
        {
            Int32 iAddsLineId_ToIgnore = 0;
            List<DateVacancyPair> RetVal = new List<DateVacancyPair>();
            Dictionary<DateTime, int> tmpRetVal = new Dictionary<DateTime, Int32>();

            short iExtraId = 0;
            Fill(iItemId, eWorkerType, iGuideActivityId, iExtraId, dtStart, dtCheckOut, iAddsLineId_ToIgnore);

            for (DateTime dt = dtStart; dt < dtCheckOut; dt = dt.AddMinutes(IminutesInterval))
            {
                if (!tmpRetVal.ContainsKey(dt))
                {
                    tmpRetVal.Add(dt, 0);
                }

                Int32 iInterval_wrkers = 0;
                foreach (var iGender in _Genders)
                {
                    // GetGender refills with guide activity 0, so a non-zero iGuideActivityId
                    // causes the matrices to be rebuilt without that filter.
                    var gender = GetGender(iItemId, eWorkerType, iGender, dt, dt.AddMinutes(IminutesInterval), iAddsLineId_ToIgnore);
                    iInterval_wrkers += gender.iVacancy;
                }

                tmpRetVal[dt] = (iInterval_wrkers > 0 ? iInterval_wrkers : 0);
            }

            foreach (var item in tmpRetVal)
            {
                RetVal.Add(new DateVacancyPair(item.Key, item.Value));
            }
            return RetVal;
        }

        #endregion

        #region Genders
        /// <summary>
        /// One pair per gender key 0, 1 and 2, in that order.
        /// </summary>
        public List<KeyVacancyPair> GetGenders(short iItemId, eWorkerType_t eWorkerType, DateTime dtStart, DateTime dtCheckOut, int iAddsLineId_ToIgnore)
        {
            List<KeyVacancyPair> RetVal = new List<KeyVacancyPair>();
            short iExtraId = 0;
            Fill(iItemId, eWorkerType, iExtraId, dtStart, dtCheckOut, iAddsLineId_ToIgnore);

            foreach (var item in _Genders)
            {
                var LocalRetVal = GetGender(iItemId, eWorkerType, item, dtStart, dtCheckOut, iAddsLineId_ToIgnore);
                RetVal.Add(LocalRetVal);
            }
            return RetVal;
        }

        /// <summary>
        /// Here iVacancy carries the peak booked count for the gender, not free capacity. A gender
        /// outside 0..2 returns a pair with default fields.
        /// </summary>
        public KeyVacancyPair GetGender(short iItemId, eWorkerType_t eWorkerType, int iGender, DateTime dtStart, DateTime dtCheckOut, int iAddsLineId_ToIgnore)
        {
            KeyVacancyPair RetVal = new KeyVacancyPair();
            short iExtraId = 0;
            Fill(iItemId, eWorkerType, iExtraId, dtStart, dtCheckOut, iAddsLineId_ToIgnore);

            if (_Genders.Contains(iGender))
            {
                int iOcc = 0;
                if (_GenderMatrix.ContainsKey(iGender))
                {
                    iOcc = _GetOcc(_GenderMatrix[iGender], dtStart, dtCheckOut);
                }
                RetVal.iPK = iGender;
                RetVal.iVacancy = iOcc;
            }
            return RetVal;
        }

        public List<KeyVacancyPair> GetWorkersSchedulerGenders(short iItemId, eWorkerType_t eWorkerType, DateTime dtStart, DateTime dtCheckOut, int iAddsLineId_ToIgnore)
        {
            List<KeyVacancyPair> RetVal = new List<KeyVacancyPair>();
            short iExtraId = 0;
            Fill(iItemId, eWorkerType, iExtraId, dtStart, dtCheckOut, iAddsLineId_ToIgnore);
            foreach (var item in _Genders)
            {
                var LocalRetVal = GetWorkersSchedulerGender(iItemId, eWorkerType, item, dtStart, dtCheckOut, iAddsLineId_ToIgnore);
                RetVal.Add(LocalRetVal);
            }
            return RetVal;
        }

        /// <summary>
        /// Like GetGender, but counts the peak number of overlapping scheduled attendant shifts for
        /// the gender.
        /// </summary>
        public KeyVacancyPair GetWorkersSchedulerGender(short iItemId, eWorkerType_t eWorkerType, int iGender, DateTime dtStart, DateTime dtCheckOut, int iAddsLineId_ToIgnore)
        {
            KeyVacancyPair RetVal = new KeyVacancyPair();
            short iExtraId = 0;
            Fill(iItemId, eWorkerType, iExtraId, dtStart, dtCheckOut, iAddsLineId_ToIgnore);
            if (_Genders.Contains(iGender))
            {
                int iOcc = 0;
                if (_WorkersSchedulerGenderMatrix.ContainsKey(iGender))
                {
                    iOcc = _GetOcc(_WorkersSchedulerGenderMatrix[iGender], dtStart, dtCheckOut);
                }
                RetVal.iPK = iGender;
                RetVal.iVacancy = iOcc;
            }
            return RetVal;
        }
        #endregion

        /// <summary>
        /// Returns null for ids of 0 or below and for workers not loaded. It reads the table from
        /// the last data-set load and does not fill itself.
        /// </summary>
        public bxServiceWorkers GetWorker(short iWorkerId)
        {
            if (iWorkerId > 0 && _Workers.ContainsKey(iWorkerId))
            {
                return _Workers[iWorkerId];
            }
            return null;
        }
        #endregion

        #region Tools
        /// <summary>
        /// Get the occupance of a range. By Vaccity Matrix.
        /// </summary>
        /// <param name="Curr">The root node of a Vacancy Matrix.</param>
        /// <param name="dtStart">Start of range</param>
        /// <param name="dtCheckOut">End of range</param>
        private Int32 _GetOcc(CVacancyNode Curr, DateTime dtStart, DateTime dtCheckOut)
        {
            // An empty or reversed range counts as 0.
            if (dtStart >= dtCheckOut)
            {
                return 0;
            }

            // The walk below stops only at a node whose dt equals dtStart, so it relies on these
            // calls having put such a node in the chain.
            MakeSureDateTimeExists(Curr, dtStart);
            MakeSureDateTimeExists(Curr, dtCheckOut);

            Int32 iOcc = 0;
            // Get at months dtStart;
            while (Curr.dt != dtStart)
            {
                Curr = Curr.Next;
            }
            // Takes the highest count among nodes from dtStart up to, but not including,
            // dtCheckOut, giving peak concurrent load rather than a sum. For example, nodes
            // 10:00=1, 10:30=2 and 11:00=0 over 10:00–11:00 give 2.
            while (dtCheckOut > Curr.dt)
            {
                Int32 iTmpOcc = (Int32)Curr.iRooms;
                iOcc = Math.Max(iOcc, iTmpOcc);
                Curr = Curr.Next;
            }

            return iOcc;
        }
        #endregion

        #region Fill



        /// <summary>
        /// Positionally, this passes 0 as the guide activity and -1 as the ignore index to the full
        /// overload.
        /// </summary>
        private bool Fill(short iItemId, eWorkerType_t eWorkerType, short iExtraId, DateTime a_dtStart, DateTime a_dtCheckOut, int iAddsLineId_ToIgnore)
        {
            short iGuideActivityId = -1;
            short iIgnore_Index = 0;
            return Fill(iItemId, eWorkerType, iIgnore_Index, iExtraId, a_dtStart, a_dtCheckOut, iAddsLineId_ToIgnore, iGuideActivityId);
        }

        /// <summary>
        /// Same as the full overload with ignore index -1.
        /// </summary>
        private bool Fill(short iItemId, eWorkerType_t eWorkerType, short iGuideActivityId, short iExtraId, DateTime a_dtStart, DateTime a_dtCheckOut, int iAddsLineId_ToIgnore)
        {
            short iIgnore_Index = -1;
            return Fill(iItemId, eWorkerType, iGuideActivityId, iExtraId, a_dtStart, a_dtCheckOut, iAddsLineId_ToIgnore, iIgnore_Index);
        }

        /// <summary>
        /// Uses a two-level cache. The data sets are reloaded only when the item or extra changes
        /// or the range reaches outside the last loaded one. The matrices are rebuilt when data
        /// were reloaded or any filter differs from the last build. Filter fields are recorded only
        /// after a successful build. Any exception makes the result false without rethrowing.
        /// </summary>
        private bool Fill(short iItemId, eWorkerType_t eWorkerType, short iGuideActivityId, short iExtraId, DateTime a_dtStart, DateTime a_dtCheckOut, int iAddsLineId_ToIgnore, short iIgnore_Index)
        {
            bool bRetVal = true;
            try
            {
                bool bFill = true;
                bool bFill_Matrixes = true;
                #region Dh meta apo to Set/Get an exoyme mporesei na epistrepsoume tipota.
                // Example: after loading item 5 for 08:00–18:00, a call for item 5 and the same
                // extra at 09:00–10:00 reuses the data, while 07:00–10:00 reloads it.
                if (iItemId == _iLastFill_ItemId && iExtraId == _iLastFill_ExtraId && !(_dtLastFill_Start > a_dtStart || a_dtCheckOut > _dtLastFill_End))
                {
                    bFill = false;
                }
                bFill_Matrixes = bFill || iAddsLineId_ToIgnore != _iLast_AddsLineId_ToIgnore || eWorkerType != _eLast_WorkerType || iGuideActivityId != _iLast_GuideActivityId || iIgnore_Index != _iLast_Ignore_Index;
                #endregion
                if (bFill || bFill_Matrixes)
                {
                    short iChangeLevel = 0;
                    if (bFill)
                    {
                        bRetVal = FillDataSets(iItemId, iExtraId, a_dtStart, a_dtCheckOut, out iChangeLevel);
                    }

                    if (bRetVal && bFill_Matrixes)
                    {
                        bRetVal = Fill_Matrixes(iItemId, eWorkerType, iGuideActivityId, iExtraId, a_dtStart, a_dtCheckOut, iAddsLineId_ToIgnore, iIgnore_Index);
                        if (bRetVal)
                        {
                            _iLast_AddsLineId_ToIgnore = iAddsLineId_ToIgnore;
                            _eLast_WorkerType = eWorkerType;
                            _iLast_GuideActivityId = iGuideActivityId;
                            _iLast_Ignore_Index = iIgnore_Index;
                        }
                    }
                }
            }
            catch (Exception)
            {
                bRetVal = false;
            }
            return bRetVal;
        }

        /// <summary>
        /// Adds one booking for the worker over the range; a new worker key gets a chain whose
        /// first node is at dtStart. Both endpoints are ensured before the count is raised over the
        /// range, and any failure or exception returns false.
        /// </summary>
        private bool InsTo_WorkersMatrix(int iWorkerId, DateTime dtStart, DateTime dtCheckOut)
        {
            bool bRetVal = true;
            try
            {
                if (_WorkersMatrix.ContainsKey(iWorkerId) == false)
                {
                    _WorkersMatrix.Add(iWorkerId, null);
                }

                CVacancyNode Curr = _WorkersMatrix[iWorkerId];
                if (Curr == null)
                {
                    Curr = new CVacancyNode(dtStart);
                    _WorkersMatrix[iWorkerId] = Curr;
                }

                bRetVal = MakeSureDateTimeExists(Curr, dtStart);
                if (bRetVal)
                {
                    bRetVal = MakeSureDateTimeExists(Curr, dtCheckOut);
                }

                if (bRetVal)
                {
                    bRetVal = RaiseVacancyByOne_Range(_WorkersMatrix[iWorkerId], 1, dtStart, dtCheckOut);
                }
                return bRetVal;
            }
            catch
            {
                bRetVal = false;
            }

            return bRetVal;
        }


        /// <summary>
        /// Same steps as InsTo_WorkersMatrix, keyed by gender in _GenderMatrix.
        /// </summary>
        private bool InsTo_GenderMatrix(int iGenderId, DateTime dtStart, DateTime dtCheckOut)
        {
            bool bRetVal = true;
            try
            {
                if (_GenderMatrix.ContainsKey(iGenderId) == false)
                {
                    _GenderMatrix.Add(iGenderId, null);
                }

                CVacancyNode Curr = _GenderMatrix[iGenderId];
                if (Curr == null)
                {
                    Curr = new CVacancyNode(dtStart);
                    _GenderMatrix[iGenderId] = Curr;
                }

                bRetVal = MakeSureDateTimeExists(Curr, dtStart);
                if (bRetVal)
                {
                    bRetVal = MakeSureDateTimeExists(Curr, dtCheckOut);
                }

                if (bRetVal)
                {
                    bRetVal = RaiseVacancyByOne_Range(_GenderMatrix[iGenderId], 1, dtStart, dtCheckOut);
                }
                return bRetVal;
            }
            catch
            {
                bRetVal = false;
            }

            return bRetVal;
        }

        /// <summary>
        /// Same steps as InsTo_WorkersMatrix, keyed by gender in _WorkersSchedulerGenderMatrix and
        /// fed from shifts.
        /// </summary>
        private bool InsTo_WorkersSchedulerGenderMatrix(int iGenderId, DateTime dtStart, DateTime dtCheckOut)
        {
            bool bRetVal = true;
            try
            {
                if (_WorkersSchedulerGenderMatrix.ContainsKey(iGenderId) == false)
                {
                    _WorkersSchedulerGenderMatrix.Add(iGenderId, null);
                }

                CVacancyNode Curr = _WorkersSchedulerGenderMatrix[iGenderId];
                if (Curr == null)
                {
                    Curr = new CVacancyNode(dtStart);
                    _WorkersSchedulerGenderMatrix[iGenderId] = Curr;
                }

                bRetVal = MakeSureDateTimeExists(Curr, dtStart);
                if (bRetVal)
                {
                    bRetVal = MakeSureDateTimeExists(Curr, dtCheckOut);
                }

                if (bRetVal)
                {
                    bRetVal = RaiseVacancyByOne_Range(_WorkersSchedulerGenderMatrix[iGenderId], 1, dtStart, dtCheckOut);
                }
                return bRetVal;
            }
            catch
            {
                bRetVal = false;
            }

            return bRetVal;
        }

        /// <summary>
        /// True only for an active join row (bStatus) linking this extra and activity; a linear
        /// scan of the list loaded for the current extra.
        /// </summary>
        private Boolean IsActivityJoinExtra(short iExtraId, short iActivityId)
        {
            foreach (var item in _ActivitiesJoinExtras)
            {
                if (item.bStatus && item.iExtraId == iExtraId && item.iActivityId == iActivityId)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reloads the per-range data and records the load's key. Activity types and workers load
        /// only while still null, so they stay those of the first item for this instance. The shift
        /// list reloads when the start changes and covers only a_dtStart's date. Activity lines
        /// reload on every call that passes the early return.
        /// </summary>
        private bool FillDataSets(short iItemId, short iExtraId, DateTime a_dtStart, DateTime a_dtCheckOut, out Int16 iChangeLevel)
        {
            bool bRetVal = true;
            try
            {
                #region Check for no fires
                if (iItemId == _iLastFill_ItemId && iExtraId == _iLastFill_ExtraId &&
                    a_dtStart == _dtLastFill_Start && a_dtCheckOut == _dtLastFill_End)
                {
                    iChangeLevel = 0;
                    return bRetVal;
                }
                #endregion
                iChangeLevel = 1;

                // With extra 0, the join list is emptied rather than loaded; Get_BY_Extra does not
                // consult it in that case.
                if (iExtraId > 0)
                {
                    _ActivitiesJoinExtras = _DBInterface.ActivitiesJoinExtras(iItemId, iExtraId);
                }
                else
                {
                    if (_ActivitiesJoinExtras == null)
                    {
                        _ActivitiesJoinExtras = new List<bxActivitiesJoinExtras>();
                    }
                    _ActivitiesJoinExtras.Clear();
                }

                if (!_bUseWorkersScheduler.HasValue)
                {
                    // The shift check is turned on only when the parameter text equals True, the
                    // value of true.ToString().
                    _bUseWorkersScheduler = (_DBInterface.GetParam(iItemId, "bUseWorkersScheduler") == true.ToString());
                }
                if (_ActivitiesTypes == null)
                {
                    _ActivitiesTypes = _DBInterface.ActivitiesTypes( iItemId);
                }
                if (_Workers == null)
                {
                    _Workers = new Dictionary<short, bxServiceWorkers>();
                    // Workers are inserted in order of iTreats.
                    var listOfWorkers = _DBInterface.ServiceWorkers(iItemId).Values.ToList().OrderBy(w => w.iTreats).ToList();
                    foreach (var worker in listOfWorkers)
                    {
                        _Workers.Add(worker.iWorkerId, worker);
                    }
                }

                if (_WorkersScheduler == null || _dtLastFill_Start != a_dtStart)
                {
                    _WorkersScheduler = _DBInterface.WorkersScheduler(iItemId, a_dtStart.Date);
                }

                _dsActivityLines = _DBInterface.dsActivities(iItemId, a_dtStart, a_dtCheckOut);

                // The key is recorded only after every load above succeeded.
                _iLastFill_ItemId = iItemId;
                _iLastFill_ExtraId = iExtraId;
                _dtLastFill_Start = a_dtStart;
                _dtLastFill_End = a_dtCheckOut;
            }
            catch
            {
                bRetVal = false;
                iChangeLevel = 1;
            }
            return bRetVal;
        }

        /// <summary>
        /// Creates the metrixes nessesery for a CActvVacancyEngine to work.
        /// </summary>
        private bool Fill_Matrixes(short iItemId, eWorkerType_t eWorkerType, short iGuideActivityId, short iExtraId, DateTime a_dtStart, DateTime a_dtCheckOut, int iAddsLineId_ToIgnore, short iIgnore_Index)
        {
            bool bRetVal = true;
            try
            {
                #region  Clear Metrixes.
                // All matrices are cleared first, so each build reflects only the current rows and
                // filters.
                _Matrix.Clear();
                try
                {
                    if (_WorkersMatrix != null)
                    {
                        _WorkersMatrix.Clear();
                    }

                    if (_GenderMatrix != null)
                    {
                        _GenderMatrix.Clear();
                    }
                    if (_WorkersSchedulerGenderMatrix != null)
                    {
                        _WorkersSchedulerGenderMatrix.Clear();
                    }
                }
                catch { }
                #endregion

                // Each accepted active row counts once in the activity matrix, extended by the
                // activity break. Depending on the filters, it also counts in its worker's chain
                // and in a gender chain, both extended by the attendant break.
                foreach (DataRow dr in _dsActivityLines.Tables[0].Rows)
                {
                    bool bFill = true;
                    // Either branch drops every row of the ignored adds line, whatever its iIndex;
                    // an ignore id of 0 or below drops nothing.
                    if (iIgnore_Index >= 0 && iIgnore_Index == Convert.ToInt16(dr["iIndex"]) && iAddsLineId_ToIgnore > 0 && iAddsLineId_ToIgnore == Convert.ToInt32(dr["iAddsLineId"]))
                    {
                        bFill = false;
                    }
                    else
                    if (iAddsLineId_ToIgnore > 0 && iAddsLineId_ToIgnore == Convert.ToInt32(dr["iAddsLineId"]))
                    {
                        bFill = false;
                    }
                    if (bFill && Convert.ToInt16(dr["iStatus"]) == (int)eDbRowStatus_t.Active)
                    {
                        // For the MtxB2C database, a row also needs its adds line, and its
                        // reservation line when one is set, to be active and not canceled.
                        if (_DBInterface.eWhichDB() == eWhichDB_t.MtxB2C)
                        {
                            var iAddsLineId = Convert.ToInt32(dr["iAddsLineId"]);
                            var addsLine = _DBInterface.Adds(iItemId, iAddsLineId);
                            bFill = addsLine.iStatus == (Int32)eDbRowStatus_t.Active && addsLine.iLineStatus == (Int32)RalteRia.Data.eResLineStatus.Line_Not_Canceled;
                            if (bFill && addsLine.iReservationLineId > 0)
                            {
                                var reservLine = _DBInterface.ResLine(iItemId, addsLine.iReservationLineId);
                                bFill = reservLine.iStatus == (Int32)eDbRowStatus_t.Active && reservLine.iLineStatus == (Int32)RalteRia.Data.eResLineStatus.Line_Not_Canceled;
                            }
                        }
                        if (bFill)
                        {
                            DateTime dtRowStart = Convert.ToDateTime(dr["dtStart"]);
                            DateTime dtRowEnd = Convert.ToDateTime(dr["dtEnd"]);
                            int iRowRooms = 1;
                            // Every row counts as one unit of its activity, whatever its quantity.
                            bRetVal = InsToMatrix(Convert.ToInt32(dr["iActivityId"]), iRowRooms, dtRowStart, dtRowEnd.AddMinutes(iBreak_Actv(iExtraId)));

                            bxServiceWorkers worker = null;
                            List<string> lstDuplicates = null;
                            // A worker id not present in _Workers throws here and fails the whole
                            // build.
                            if (Convert.ToInt32(dr["iWorkerId"]) > 0)
                            {
                                worker = _Workers[Convert.ToInt16(dr["iWorkerId"])];
                            }

                            if (bRetVal && worker != null)
                            {
                                if (eWorkerType == eWorkerType_t.All || worker.iWorkerType == (Int32)eWorkerType)
                                {
                                    // For guides, each worker and activity pair is counted once.
                                    // lstDuplicates is created fresh for every row, so it never
                                    // holds more than the current row's key.
                                    if (eWorkerType == eWorkerType_t.Guide)
                                    {
                                        if (lstDuplicates == null)
                                        {
                                            lstDuplicates = new List<string>();
                                        }
                                        // Rows of the guide activity being asked about are left
                                        // out of the worker and gender chains but are still
                                        // counted in the activity matrix.
                                        if (iGuideActivityId > 0 && iGuideActivityId == Convert.ToInt32(dr["iActivityId"]))
                                        {
                                            bFill = false;
                                        }
                                        else
                                        {
                                            string sDuplicate = string.Format("{0}~{1}", worker.iWorkerId, Convert.ToInt32(dr["iActivityId"]));
                                            if (!lstDuplicates.Contains(sDuplicate))
                                            {
                                                bRetVal = InsTo_WorkersMatrix(Convert.ToInt32(dr["iWorkerId"]), dtRowStart, dtRowEnd.AddMinutes(iBreak_Attendents(iExtraId)));

                                                lstDuplicates.Add(sDuplicate);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        bRetVal = InsTo_WorkersMatrix(Convert.ToInt32(dr["iWorkerId"]), dtRowStart, dtRowEnd.AddMinutes(iBreak_Attendents(iExtraId)));
                                    }
                                }
                            }

                            if (bRetVal && bFill)
                            {
                                var actvType = _ActivitiesTypes[Convert.ToInt32(dr["iActivityId"])];
                                // The gender chain takes a row when no type filter applies, or
                                // when the activity type has the bit for the filtered worker type.
                                if (eWorkerType == eWorkerType_t.All || (eWorkerType == eWorkerType_t.Attendant && (actvType.iType & (Int32)eActivityType_t.Attendant) > 0) || (eWorkerType == eWorkerType_t.Guide) && (actvType.iType & (Int32)eActivityType_t.Guide) > 0)
                                {
                                    // Gender 0 is used unless an attendant activity supplies one,
                                    // either from an attendant worker's record or from the row's
                                    // iGender when no worker is set. An attendant activity booked
                                    // to a non-attendant worker stays at 0, and a read failure is
                                    // swallowed, also keeping 0.
                                    int iGenderId = 0;

                                    if ((actvType.iType & (Int32)eActivityType_t.Attendant) > 0)
                                    {
                                        #region Matara Barige
                                        try
                                        {
                                            if (Convert.ToInt32(dr["iWorkerId"]) > 0)
                                            {
                                                if (_Workers[Convert.ToInt16(dr["iWorkerId"])].iWorkerType == (Int32)eWorkerType_t.Attendant)
                                                {
                                                    iGenderId = _Workers[Convert.ToInt16(dr["iWorkerId"])].iGender;
                                                }
                                            }
                                            else
                                            {
                                                iGenderId = Convert.ToInt32(dr["iGender"]);
                                            }
                                        }
                                        catch { }
                                        #endregion
                                    }
                                    else if ((actvType.iType & (Int32)eActivityType_t.Guide) > 0 && iGuideActivityId > 0 && iGuideActivityId == Convert.ToInt32(dr["iActivityId"]))
                                    {
                                        bFill = false;
                                    }
                                    if (bFill)
                                    {
                                        // The gender chain uses the attendant break for every
                                        // activity type, guides included.
                                        bRetVal = InsTo_GenderMatrix(iGenderId, dtRowStart, dtRowEnd.AddMinutes(iBreak_Attendents(iExtraId)));
                                    }
                                }
                            }
                        }
                    }
                }

                #region Workers Scheduler
                // Only attendants' active shifts fill the scheduled-by-gender matrix. An active
                // shift whose worker is not in _Workers throws and fails the fill.
                foreach (var item in _WorkersScheduler)
                {
                    int iGenderId = 0;

                    if (item.bActive && _Workers[item.iWorkerId].iWorkerType == (Int32)eWorkerType_t.Attendant)
                    {
                        iGenderId = _Workers[item.iWorkerId].iGender;
                        bRetVal = InsTo_WorkersSchedulerGenderMatrix(iGenderId, item.dtStart, item.dtEnd);
                    }
                }
                #endregion
            }
            catch
            {
                bRetVal = false;
            }
            return bRetVal;
        }
        #endregion
    }
}
