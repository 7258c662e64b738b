/*
 * Checks whether a cart of timed activity lines can all be served together: IsWorkerVacancy gives
 * a worker to each line that needs one, and IsRoomsVacancy gives a room to each line, so that no
 * worker or room serves two lines whose times overlap. Each public method loads per-date data the
 * first time a line's start date appears, then runs a recursive backtracking search over the lines
 * in list order. The search writes each chosen id onto its line. When the later lines cannot be
 * placed, it retries the current line with its next untried candidate.
 */
using System;
using EldeTro;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EldeTro.Cache;
using RalteRia.Data.Response;
using RalteRia.Data.Cache;

namespace GalvaRix.VacancyEngine
{
    /// <summary>
    /// Holds one item's database access and per-day and per-item caches; an instance can be reused
    /// across calls, and each date is loaded at most once.
    /// </summary>
    public class CTryBlockActv
    {
        BCDBInterface _DBInterface;
        short _iItemId;

        Dictionary<int, bxActivitiesTypes> __ActivitiesTypes;
        Dictionary<short, bxServiceWorkers> __Workers;

        /// <summary>
        /// Per-date caches keyed by the calendar date of a line's start; entries are only ever
        /// added, so data stays as first loaded for the instance's lifetime.
        /// </summary>
        Dictionary<DateTime, List<EldeTro.Cache.bxWorkersScheduler>> _DayWorkersScheduler = new Dictionary<DateTime, List<EldeTro.Cache.bxWorkersScheduler>>();
        Dictionary<DateTime, CActvVacancyEngine> _DayActvVacancyEngine = new Dictionary<DateTime, CActvVacancyEngine>();
        Dictionary<DateTime, List<EldeTro.Cache.bxActivities>> _Day_Activities = new Dictionary<DateTime, List<EldeTro.Cache.bxActivities>>();

        public CTryBlockActv(BCDBInterface DBInterface, short iItemId)
        {
            _DBInterface = DBInterface;
            _iItemId = iItemId;
        }

        /// <summary>
        /// Returns true when every cart line needing a worker can get one, also counting the day's
        /// stored activities that have no worker yet, which must be staffed from the same pool.
        /// </summary>
        public bool IsWorkerVacancy(List<wsRes_ActivityLine> a_CartActivities)
        {
            // Copies the list so appending stored activities leaves the caller's list unchanged;
            // the line objects are shared, so worker ids chosen by the search land on the caller's
            // lines.
            List<wsRes_ActivityLine> CartActivities = new List<wsRes_ActivityLine>(a_CartActivities);
            List<DateTime> lstTypes = new List<DateTime>();
            foreach (wsRes_ActivityLine A in CartActivities)
            {
                // Each date gets its own engine, first queried for the whole day up to the next
                // midnight; _IsWorkerVacancy later asks the same engine about each slot.
                if (!_DayActvVacancyEngine.ContainsKey(A.dtStart.Date))
                {
                    _DayActvVacancyEngine.Add(A.dtStart.Date, null);
                    _DayActvVacancyEngine[A.dtStart.Date] = new CActvVacancyEngine(_DBInterface);
                    _DayActvVacancyEngine[A.dtStart.Date].Get_FreeWorkers(_iItemId, 0, A.dtStart.Date, A.dtStart.Date.AddDays(1), 0);
                }
                if (!_DayWorkersScheduler.ContainsKey(A.dtStart.Date))
                {
                    _DayWorkersScheduler.Add(A.dtStart.Date, _DBInterface.WorkersScheduler(_iItemId, A.dtStart.Date));
                }
                // Only stored activities with iWorkerId 0 are kept; ones that already have a
                // worker are not added to the search.
                if (!_Day_Activities.ContainsKey(A.dtStart.Date))
                    _Day_Activities.Add(A.dtStart.Date, _DBInterface.Activities(_iItemId, A.dtStart.Date).Where(t => t.iWorkerId == 0).ToList());
                if (!lstTypes.Contains(A.dtStart.Date))
                    lstTypes.Add(A.dtStart.Date);
            }

            // This walks only the cached days that appear in this cart.
            foreach (KeyValuePair<DateTime, List<bxActivities>> day in _Day_Activities.Where(d => lstTypes.Contains(d.Key)))
            {
                foreach (bxActivities Activity in day.Value)
                {
                    // Each unassigned stored activity becomes an extra search line, so cart lines
                    // must leave a matching worker free for it.
                    wsRes_ActivityLine tmp = new wsRes_ActivityLine();
                    tmp.iActivityId = Activity.iActivityId;
                    tmp.dtStart = Activity.dtStart;
                    tmp.dtEnd = Activity.dtEnd;
                    tmp.iExtraId = 0;
                    tmp.iGender = (byte)Activity.iGender;
                    tmp.iTreatId = Activity.iTreatId;
                    CartActivities.Add(tmp);
                }
            }
            return _IsWorkerVacancy(CartActivities,0);
        }
        /// <summary>
        /// Picks a worker for line iCurrIndex, recurses on the next line, and on failure retries
        /// with the next untried worker; true only when this line and every later one are placed.
        /// </summary>
        bool _IsWorkerVacancy(List<wsRes_ActivityLine> CartActivities, int iCurrIndex)
        {
            if (CartActivities == null || CartActivities.Count == 0)
            {
                return true;
            }
            wsRes_ActivityLine CurrActivity = CartActivities[iCurrIndex];
            long iTreatId = CurrActivity.iTreatId;
            DateTime dtStart = CurrActivity.dtStart;
            DateTime dtEnd = CurrActivity.dtEnd;
            short iGender = CurrActivity.iGender;

            // The worker type comes from the activity type's bit flags; if both bits are set, the
            // later Guide check wins, and with neither bit eType stays 0 and no worker is needed.
            eWorkerType_t eType = 0;
            if ((_ActivitiesTypes[CurrActivity.iActivityId].iType & (int)eActivityType_t.Attendant) > 0)
            {
                eType = eWorkerType_t.Attendant;
            }
            if ((_ActivitiesTypes[CurrActivity.iActivityId].iType & (int)eActivityType_t.Guide) > 0)
            {
                eType = eWorkerType_t.ActivitiesInstructor;
            }

            bool bFound = false;
            short iWorkerId = 0;
            // Workers rejected for this line because later lines failed after choosing them; local
            // to this call, so the list starts empty whenever the line is reached anew.
            List<short> TriedWorkers = new List<short>();
            bool bTryAgain = true;
            while (bFound == false && bTryAgain == true)
            {
                if (eType == 0)
                {
                    bFound = true;
                    iWorkerId = 0;
                }
                else
                {
                    // Attendant lines pass their activity id to Get_FreeWorkers, while instructor
                    // lines pass 0.
                    List<EldeTro.Cache.bxServiceWorkers> W = _DayActvVacancyEngine[dtStart.Date].Get_FreeWorkers(_iItemId, eType, eType == eWorkerType_t.Attendant ? CurrActivity.iActivityId : (short)0, dtStart, dtEnd, 0);

                    foreach (bxServiceWorkers worker in W)
                    {
                        if (bFound == false)
                        {
                            // Takes the first matching worker in the returned order. Gender 0
                            // accepts anyone, otherwise genders must be equal; treat mask 0
                            // accepts anyone, otherwise the line's mask must share a bit with the
                            // worker's iTreats (mask 6 matches a worker with 4 but not one with
                            // 1).
                            if (iGender == 0 || (iGender > 0 && iGender == _Workers[worker.iWorkerId].iGender))
                            {
                                if (iTreatId == 0 || (iTreatId > 0 && (iTreatId & _Workers[worker.iWorkerId].iTreats) > 0))
                                {
                                    // Rejects a worker already placed on an earlier line whose
                                    // time overlaps this one.
                                    if (!_IsWorkerAlreadySelected(CartActivities, iCurrIndex, worker.iWorkerId, dtStart, dtEnd))
                                    {
                                        if (!TriedWorkers.Contains(worker.iWorkerId))
                                        {
                                            bFound = true;
                                            iWorkerId = worker.iWorkerId;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // If no candidate was found, the loop ends with false and the caller tries its own
                // next worker.
                bTryAgain = bFound;
                CartActivities[iCurrIndex].iWorkerId = iWorkerId;
                if (bFound && CartActivities.Count > iCurrIndex + 1)
                {
                    bFound = _IsWorkerVacancy(CartActivities, iCurrIndex + 1);
                    if (bFound == false)
                    {
                        if (iWorkerId > 0)
                        {
                            TriedWorkers.Add(iWorkerId);
                            iWorkerId = 0;
                        }
                        else
                        {
                            // A line that needs no worker has no alternative, so failure of the
                            // later lines is final.
                            bTryAgain = false;
                        }
                    }
                }
            }

            return bFound;
        }
        /// <summary>
        /// Only lines before iCurrIndex are checked, because later lines are not yet assigned in
        /// this pass.
        /// </summary>
        bool _IsWorkerAlreadySelected(List<wsRes_ActivityLine> CartActivities, int iCurrIndex, short iWorkerId, DateTime dtStart, DateTime dtEnd)
        {
            for (int i = 0; i < iCurrIndex; i++)
            {
                wsRes_ActivityLine CurrActivity = CartActivities[i];
                if (CurrActivity.iWorkerId == iWorkerId)
                {
                    if (Misc.IsTimeOverlap(dtStart, dtEnd, CurrActivity.dtStart, CurrActivity.dtEnd))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Uses the same backtracking, but assigns activity ids (rooms) from Get_BY_Extra, works on
        /// the caller's list directly and adds no stored activities.
        /// </summary>
        public bool IsRoomsVacancy(List<wsRes_ActivityLine> CartActivities)
        {
            List<DateTime> lstTypes = new List<DateTime>();
            foreach (wsRes_ActivityLine A in CartActivities)
            {
                if (!_DayActvVacancyEngine.ContainsKey(A.dtStart.Date))
                {
                    _DayActvVacancyEngine.Add(A.dtStart.Date, null);
                    _DayActvVacancyEngine[A.dtStart.Date] = new CActvVacancyEngine(_DBInterface);
                    _DayActvVacancyEngine[A.dtStart.Date].Get_FreeWorkers(_iItemId, 0, A.dtStart.Date, A.dtStart.Date.AddDays(1), 0);
                }
            }

            return _IsRoomVacancy(CartActivities, 0);
        }
        /// <summary>
        /// TriedWorkers holds activity ids here; each failed id is excluded when this line is
        /// retried.
        /// </summary>
        bool _IsRoomVacancy(List<wsRes_ActivityLine> CartActivities, int iCurrIndex)
        {
            if (CartActivities == null || CartActivities.Count == 0)
            {
                return true;
            }
            wsRes_ActivityLine CurrActivity = CartActivities[iCurrIndex];
            long iTreatId = CurrActivity.iTreatId;
            DateTime dtStart = CurrActivity.dtStart;
            DateTime dtEnd = CurrActivity.dtEnd;
            short iQty = CurrActivity.iQty;
            short iExtraId = CurrActivity.iExtraId;

            bool bFound = false;
            short iActivityId = 0;
            List<short> TriedWorkers = new List<short>();
            bool bTryAgain = true;
            while (bFound == false && bTryAgain == true)
            {
                foreach (KeyVacancyPair P in _DayActvVacancyEngine[dtStart.Date].Get_BY_Extra(_iItemId, iExtraId, dtStart, dtEnd, 0))
                {
                    // A candidate must have iVacancy at least the line's iQty (vacancy 3 serves
                    // qty 2 but not qty 4), and it must not be held by an overlapping earlier
                    // line.
                    if (bFound == false && P.iVacancy >= iQty && !_IsRoomAlreadySelected(CartActivities, iCurrIndex, (short)P.iPK, dtStart, dtEnd))
                    {
                        if (!TriedWorkers.Contains((short)P.iPK))
                        {
                            bFound = true;
                            iActivityId = (short)P.iPK;
                        }
                    }
                }

                bTryAgain = bFound;
                // Overwrites the line's iActivityId, writing 0 when nothing fits.
                CartActivities[iCurrIndex].iActivityId = iActivityId;
                if (bFound && CartActivities.Count > iCurrIndex + 1)
                {
                    bFound = _IsRoomVacancy(CartActivities, iCurrIndex + 1);
                    if (bFound == false)
                    {
                        if (iActivityId > 0)
                        {
                            TriedWorkers.Add(iActivityId);
                            iActivityId = 0;
                        }
                    }
                }
            }

            return bFound;
        }
        bool _IsRoomAlreadySelected(List<wsRes_ActivityLine> CartActivities, int iCurrIndex, short iActivityId, DateTime dtStart, DateTime dtEnd)
        {
            for (int i = 0; i < iCurrIndex; i++)
            {
                wsRes_ActivityLine CurrActivity = CartActivities[i];
                if (CurrActivity.iActivityId == iActivityId)
                {
                    if (Misc.IsTimeOverlap(dtStart, dtEnd, CurrActivity.dtStart, CurrActivity.dtEnd))
                        return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Loaded from the database on first read and reused afterwards.
        /// </summary>
        Dictionary<int, bxActivitiesTypes> _ActivitiesTypes
        {
            get
            {
                if (__ActivitiesTypes == null)
                {
                    __ActivitiesTypes = _DBInterface.ActivitiesTypes(_iItemId);
                }
                return __ActivitiesTypes;
            }
        }
        /// <summary>
        /// Service workers keyed by worker id, loaded on first read; the gender and treat checks
        /// look workers up here.
        /// </summary>
        Dictionary<short, bxServiceWorkers> _Workers
        {
            get
            {
                if (__Workers == null)
                {
                    __Workers = _DBInterface.ServiceWorkers(_iItemId);
                }
                return __Workers;
            }
        }
    }
}
