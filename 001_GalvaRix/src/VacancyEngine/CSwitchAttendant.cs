/*
 * Moves every status-1 activity of one worker on a given date to a second worker of the same item.
 * Switch first checks that the second worker is free for each activity, using the workers
 * scheduler when both workers have active scheduler rows and ignoring it otherwise. It then checks
 * treatment compatibility, widens the second worker's schedule when the scheduler-aware check did
 * not pass, and finally rewrites the activities. Each stage runs only while bRes is still true.
 * iRes keeps the code of the failure that stopped the chain, and it stays OK when nothing was
 * done.
 */
using EldeTro;
using EldeTro.Cache;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalvaRix.VacancyEngine
{
    public class CSwitchAttendant
    {
        private BCDBInterface _DBInterface;

        public CSwitchAttendant(BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
        }

        public eVacancyEngine_RetVal_t Switch(short iItemId, short iWorkerId_1, short iWorkerId_2, DateTime dtDate)
        {
            int iActvWorkerId = 0;
            CActvVacancyEngine oVac;

            bool bRes = true;
            eVacancyEngine_RetVal_t iRes = eVacancyEngine_RetVal_t.OK;
            bool bIsIgnoreWorkers = false;

            // A worker id of zero or below makes the call a no-op that returns OK. A date with no
            // matching activities for worker 1 does the same.
            if (iWorkerId_2 > 0)
            {
                oVac = new CActvVacancyEngine(_DBInterface);

                List<bxActivities> lstActvties = (from A in _DBInterface.Activities(iItemId, dtDate) where A.iStatus == 1 && A.iWorkerId == iWorkerId_1 select A).ToList();
                if (lstActvties.Count > 0)
                {
                    List<bxWorkersScheduler> lstBase = _DBInterface.WorkersScheduler(iItemId, dtDate);
                    // Only active scheduler rows count. They give each worker's scheduled spans
                    // for the date and are reused below when the schedules are merged.
                    List<bxWorkersScheduler> lstWorker1 = (from t in lstBase where t.iWorkerId == iWorkerId_1 && t.bActive select t).ToList();
                    List<bxWorkersScheduler> lstWorker2 = (from t in lstBase where t.iWorkerId == iWorkerId_2 && t.bActive select t).ToList();

                    // The scheduler-aware check runs only when both workers have active rows.
                    // iActvWorkerId is always 0 here.
                    if (lstWorker1.Count > 0 && lstWorker2.Count > 0)
                        foreach (bxActivities Obj in lstActvties)
                        {
                            if (bRes)
                            {
                                bRes = oVac.Get_Worker(iItemId, iWorkerId_2, iActvWorkerId, Obj.dtStart, Obj.dtEnd, 0).iVacancy > 0;
                                if (!bRes)
                                    iRes = eVacancyEngine_RetVal_t.WORKER_NOT_FREE;
                            }

                            // This flag is set on every pass, so after the loop it is true only if
                            // worker 2 was free for all activities. It stays false when the check
                            // is skipped, which sends control into the fallback check and the
                            // schedule merge below.
                            bIsIgnoreWorkers = bRes;
                        }

                    // If the schedule-aware check failed or did not run, vacancy is checked again ignoring the
                    // workers scheduler, so worker 2 may take activities outside scheduled hours.
                    if (!bIsIgnoreWorkers)
                    {
                        // This check decides the result, so the first check's WORKER_NOT_FREE
                        // is cleared.
                        bRes = true;
                        iRes = eVacancyEngine_RetVal_t.OK;
                        foreach (bxActivities Obj in lstActvties)
                        {
                            if (bRes)
                            {
                                bRes = oVac.Get_Worker_Ignore_WorkersScheduler(iItemId, iWorkerId_2, iActvWorkerId, Obj.dtStart, Obj.dtEnd, 0).iVacancy > 0;
                                if (!bRes)
                                    iRes = eVacancyEngine_RetVal_t.WORKER_NOT_FREE;
                            }
                        }
                    }

                    // Treatments are bit masks: an activity with iTreatId 2 fits a worker whose
                    // iTreats is 3 (2 & 3 = 2) but not one whose iTreats is 4. The check is
                    // skipped once bRes is false, so an earlier WORKER_NOT_FREE is kept.
                    bxServiceWorkers bxSrvcWorker = _DBInterface.ServiceWorkers(iItemId, iWorkerId_2);
                    foreach (bxActivities Obj in lstActvties)
                    {
                        if (bRes)
                        {
                            bRes = (bxSrvcWorker.iTreats & Obj.iTreatId) > 0;
                            if (!bRes)
                                iRes = eVacancyEngine_RetVal_t.TREAT_WORKER_NOT_COMPITABLE;
                        }
                    }

                    if (bRes)
                    {
                        // This branch is reached only when the scheduler-aware check failed or was
                        // skipped. If worker 1 has no active rows, nothing in the scheduler
                        // changes.
                        if (!bIsIgnoreWorkers)
                        {
                            DateTime dtStart;
                            DateTime dtEnd;

                            DateTime dtStart1 = System.Convert.ToDateTime("2001-01-01");
                            DateTime dtEnd1 = System.Convert.ToDateTime("2001-01-01");

                            DateTime dtStart2 = System.Convert.ToDateTime("2001-01-01");
                            DateTime dtEnd2 = System.Convert.ToDateTime("2001-01-01");

                            if (lstWorker1.Count > 0)
                            {
                                // Worker 1's span runs from its earliest start to its latest end
                                // across all its active rows.
                                dtStart = lstWorker1.First().dtStart;
                                dtEnd = lstWorker1.First().dtEnd;

                                foreach (bxWorkersScheduler Obj in lstWorker1)
                                {
                                    if (Obj.dtStart < dtStart)
                                        dtStart = Obj.dtStart;

                                    if (Obj.dtEnd > dtEnd)
                                        dtEnd = Obj.dtEnd;
                                }

                                // With no rows for worker 2, the target span is worker 1's span,
                                // while dtStart1 and dtEnd1 keep their initial values. The
                                // comparison below therefore sees a difference unless worker 1's
                                // span happens to equal them.
                                if (lstWorker2.Count == 0)
                                {
                                    dtStart2 = dtStart;
                                    dtEnd2 = dtEnd;
                                }
                                else
                                {
                                    dtStart1 = lstWorker2.First().dtStart;
                                    dtEnd1 = lstWorker2.First().dtEnd;

                                    dtStart2 = dtStart1;
                                    dtEnd2 = dtEnd1;

                                    foreach (bxWorkersScheduler Obj in lstWorker2)
                                    {
                                        if (Obj.dtStart < dtStart1)
                                            dtStart1 = Obj.dtStart;

                                        if (Obj.dtEnd > dtEnd1)
                                            dtEnd1 = Obj.dtEnd;
                                    }

                                    // The target span is the union of both workers' spans. For
                                    // example, worker 1 at 08:00-16:00 and worker 2 at 10:00-18:00
                                    // give 08:00-18:00.
                                    dtStart2 = dtStart < dtStart1 ? dtStart : dtStart1;
                                    dtEnd2 = dtEnd > dtEnd1 ? dtEnd : dtEnd1;
                                }

                                // Nothing is written when the union equals worker 2's own span,
                                // for example when worker 2 at 09:00-17:00 already covers worker
                                // 1's 10:00-15:00. Otherwise each of worker 2's rows is rewritten
                                // as inactive under its own line id, and one active row for the
                                // whole union is added.
                                if (dtStart2 != dtStart1 || dtEnd2 != dtEnd1)
                                {
                                    foreach (bxWorkersScheduler Obj in lstWorker2)
                                    {
                                        CWorkerSchudelerLine itm = new CWorkerSchudelerLine(_DBInterface);
                                        itm.iItemId = Obj.iItemId;
                                        itm.iWorkerId = Obj.iWorkerId;
                                        itm.dtStart = Obj.dtStart;
                                        itm.bActive = false;
                                        itm.dtEnd = Obj.dtEnd;
                                        itm.iLineId = Obj.iLineId;
                                        bRes = itm.InsUpd() > 0;
                                    }

                                    // This row gets line id 0, unlike the rewrites above, which
                                    // reuse each row's iLineId.
                                    CWorkerSchudelerLine sCurrItem = new CWorkerSchudelerLine(_DBInterface);
                                    sCurrItem.iItemId = iItemId;
                                    sCurrItem.iWorkerId = iWorkerId_2;
                                    sCurrItem.dtStart = dtStart2;
                                    sCurrItem.bActive = true;
                                    sCurrItem.dtEnd = dtEnd2;
                                    sCurrItem.iLineId = 0;
                                    bRes = sCurrItem.InsUpd() > 0;

                                    if (bRes)
                                    {
                                        // Worker 1's rows are deactivated only when worker 2 had
                                        // none, so worker 1's whole schedule passes to worker 2.
                                        // When worker 2 already had rows, worker 1's rows stay
                                        // active.
                                        if (lstWorker2.Count == 0)
                                        {
                                            foreach (bxWorkersScheduler Obj in lstWorker1)
                                            {
                                                CWorkerSchudelerLine itm = new CWorkerSchudelerLine(_DBInterface);
                                                itm.iItemId = Obj.iItemId;
                                                itm.iWorkerId = Obj.iWorkerId;
                                                itm.dtStart = Obj.dtStart;
                                                itm.bActive = false;
                                                itm.dtEnd = Obj.dtEnd;
                                                itm.iLineId = Obj.iLineId;
                                                bRes = itm.InsUpd() > 0;
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        if (bRes)
                        {
                            ClstActivities Grp = new ClstActivities(_DBInterface);

                            // Each activity is rewritten with worker 2; the loop continues after a
                            // failure, which is kept in iRes.
                            foreach (bxActivities Obj in lstActvties)
                            {
                                // Only the worker id changes; every other field is written back as
                                // it was read.
                                Obj.iWorkerId = iWorkerId_2;

                                bRes = _DBInterface.InsUpdActivity(iItemId, Obj.iAddsLineId, Obj.iIndex, Obj.iActivityItemId, Obj.iActivityId, Obj.dtStart, Obj.dtEnd, Obj.iQty, Obj.iTreatId,
                                                                                            Obj.iWorkerId, Obj.sRemark, Obj.sGuestName, (byte)Obj.iGender) > 0;
                                if (!bRes)
                                    iRes = eVacancyEngine_RetVal_t.OTHER;
                            }
                        }
                    }
                }
            }

            return iRes;
        }
    }
}
