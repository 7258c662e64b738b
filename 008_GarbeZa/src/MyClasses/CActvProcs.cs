/*
 * Finds which service workers are free for an activity over a time span, and books a worker for
 * it. GetdsVacancyResources lists the matching workers with a vacancy flag, then clears the flag
 * for any worker that a stored query returns at some time slot. bIsResourceFree reads that flag
 * for one worker. BlockResource writes an activity line through CActivityLine, attaching a web
 * service only when online. BlockResource_and_InsertLocal uses BlockResource when offline; online
 * it calls the web service and copies the returned rows into a local table.
 */
using EldeTro;
using System;
using System.Data;

namespace GarbeZa.MyClasses
{
    public static class CActvProcs
    {
        #region Methods

        /// <summary>
        /// Same search with no worker filter: passing 0 drops the worker condition from both
        /// queries, so every matching worker is listed.
        /// </summary>
        public static DataSet GetdsVacancyResources(EZdb.CMdb _mdb, Int16 iItemId, int iAddsLineId, Int16 iIndex, Int32 iActivityId,
            DateTime dtStart, DateTime dtEnd, Int32 iActvInterval)
        {
            return GetdsVacancyResources(_mdb, iItemId, iAddsLineId, iIndex, iActivityId, dtStart,dtEnd,iActvInterval, 0);
        }

        public static DataSet GetdsVacancyResources(EZdb.CMdb _mdb, Int16 iItemId, int iAddsLineId, Int16 iIndex, Int32 iActivityId,
            DateTime dtStart, DateTime dtEnd, Int32 iActvInterval, Int16 iWorkerId)
        {
            DataSet dsResources = null;

            // Every listed worker starts with iVacancy 1. Only active rows of worker type 9 whose
            // iTreats equals the activity id qualify.
            string sQry = "select iItemId, iWorkerId, sName, 1 as iVacancy from ServiceWorkers where iItemId = @iItemId and bActive = 1 and iWorkerType = 9 and iTreats = @iTreatId";
            sQry = sQry.Replace("@iItemId", iItemId.ToString());
            sQry = sQry.Replace("@iTreatId", iActivityId.ToString());
            if (iWorkerId > 0)
            {
                sQry = sQry + " and iWorkerId = " + iWorkerId.ToString();
            }
            dsResources = _mdb.ds(sQry);

            // The stored ActivityMgr text holds several queries separated by '~'. The seventh
            // (index 6) is used here, and each row it returns for a slot marks that worker as not
            // free.
            sQry = _mdb.SQLQuery("ActivityMgr");
            sQry = sQry.Split(Convert.ToChar("~"))[6];
            sQry = sQry.Replace("@bHeadOffice", "0");
            sQry = sQry.Replace("@iItemId", iItemId.ToString());
            sQry = sQry.Replace("@iAddsLineId", iAddsLineId.ToString());
            sQry = sQry.Replace("@iIndex", "-1");
            // The worker filter is appended before iWorkerId is reused as a loop variable below,
            // so that later reassignment does not change the query.
            if (iWorkerId > 0)
            {
                sQry = sQry + " and ACT.iWorkerId = " + iWorkerId.ToString();
            }
            // One query runs per slot: dtStart, dtStart + interval, and so on while dt is before
            // dtEnd. For example, 10:00 to 11:00 with an interval of 30 checks 10:00 and 10:30 but
            // not 11:00. iActvInterval must be positive for dt to advance.
            for (DateTime dt = dtStart; dt < dtEnd; dt = dt.AddMinutes(iActvInterval))
            {
                DataSet dsResourcesNotFree;
                // Each slot works on a copy, so the @dtDate placeholder stays in sQry for the next
                // slot.
                string sQry1 = sQry;
                sQry1 = sQry1.Replace("@dtDate", dt.ToString("yyyy-MM-dd HH:mm"));

                dsResourcesNotFree = _mdb.ds(sQry1);
                for (int i = 0; i < dsResourcesNotFree.Tables[0].Rows.Count; i++)
                {
                    iWorkerId = Convert.ToInt16(dsResourcesNotFree.Tables[0].Rows[i]["iWorkerId"]);
                    bool bFound = false;
                    // Matching stops at the first hit. A busy worker who is not in the candidate
                    // list is ignored, and a flag set to 0 stays 0 for later slots.
                    for (int j = 0; !bFound && j < dsResources.Tables[0].Rows.Count; j++)
                    {
                        if (iWorkerId == Convert.ToInt16(dsResources.Tables[0].Rows[j]["iWorkerId"]))
                        {
                            dsResources.Tables[0].Rows[j]["iVacancy"] = 0;
                            bFound = true;
                        }
                    }
                }
            }
            return dsResources;
        }
        /// <summary>
        /// Returns true only when the first row of the worker-filtered result has iVacancy 1. If no
        /// row comes back, the row access throws inside the try and the result stays false.
        /// </summary>
        public static bool bIsResourceFree(EZdb.CMdb _mdb, Int16 iItemId, int iAddsLineId, Int16 iIndex, Int32 iActivityId,
            DateTime dtStart, DateTime dtEnd, Int32 iActvInterval, Int16 iWorkerId)
        {
            bool bRetVal = false;
            DataSet ds = GetdsVacancyResources(_mdb, iItemId, iAddsLineId, iIndex, iActivityId, dtStart, dtEnd, iActvInterval, iWorkerId);
            try
            {
                bRetVal = Convert.ToInt32(ds.Tables[0].Rows[0]["iVacancy"]) == 1;
            }
            catch
            {
            }
            return bRetVal;
        }
        public static bool BlockResource(EZMisc.CInfoToken _Token, EZdb.CMdb _mdb, Int16 iItemId, Int32 iActivityId, Int16 iResourceId,
            DateTime dtStart, DateTime dtEnd, int iAddsLineId, Int16 iIndex)
        {
            // When offline the service stays null, and CDBInterface gets only the local database.
            EZdb.CWebService _Service = null;
            if (_Token.eAppMode == AppMode.OnLine)
            {
                _Service = new EZdb.CWebService(_Token);
            }

            BCActivityLine _cActivtyLine = new GalvaRix.CActivityLine(new EZdb.CDBInterface(_mdb, _Service));
            // Convert.ToInt16 throws OverflowException for activity ids above 32767.
            _cActivtyLine.iActivityId = Convert.ToInt16(iActivityId);
            _cActivtyLine.iActivityItemId = iItemId;
            _cActivtyLine.iAddsLineId = iAddsLineId;
            _cActivtyLine.iIndex = iIndex;
            _cActivtyLine.iItemId = iItemId;
            _cActivtyLine.iQty = 1;
            _cActivtyLine.iReservationsLineId = 0;
            _cActivtyLine.iWorkerId = iResourceId;
            _cActivtyLine.dtStart = dtStart;
            _cActivtyLine.dtEnd = dtEnd;
            // Success means a positive result from InsUpdActivity.
            return _cActivtyLine.InsUpdActivity(iAddsLineId) > 0;
        }

        public static bool BlockResource_and_InsertLocal(EZMisc.CInfoToken _Token, EZdb.CMdb _mdb, Int16 iItemId,
             Int32 iActivityId, Int16 iResourceId, DateTime dtStart, DateTime dtEnd, int iAddsLineId, Int16 iIndex)
        {
            bool bRetVal = false;
            // Offline, the booking goes through BlockResource. Online, it goes to the web service,
            // and the returned rows are copied into the local Activities table.
            if (_Token.eAppMode == AppMode.OffLine)
            {
                bRetVal = BlockResource(_Token, _mdb, iItemId, iActivityId, iResourceId, dtStart, dtEnd, iAddsLineId, iIndex);
            }
            else
            {
                Int16 iCreatedBy = iItemId;
                Int16 bActive = 1;
                Int64 iConfirmationId = 0;
                Int16 iWorkerId = iResourceId;
                string sNote = "";
                Int16 bBlock;
                // bBlock is 0 for a zero-length span or when there is no activity (bActive is
                // fixed at 1 here); otherwise it is 1.
                if (dtStart == dtEnd || bActive == 0 || iActivityId == 0)
                {
                    bBlock = 0;
                }
                else
                {
                    bBlock = 1;
                }

                EZdb.CWebService _Service = new EZdb.CWebService(_Token);
                DataSet ds = _Service.dsInsUpdActivity(iItemId, iAddsLineId, iIndex, iCreatedBy, Convert.ToInt16(iActivityId), dtStart, dtEnd, bActive, bBlock, iConfirmationId, iWorkerId, sNote);
                // A null result from the web service counts as failure, and nothing is written
                // locally.
                if (ds == null)
                {
                    bRetVal = false;
                }
                else
                {
                    bRetVal = EZdb.CDoRepl.InsUpdLocalTbl(_Token, "Activities", ds.Tables[0]);
                }
            }
            return bRetVal;
        }
        #endregion //Methods
    }

}
