/*
 * Caches one day's worker shift intervals and answers whether a worker is on shift at a given
 * moment. Fill runs the fifth '~'-separated part of the "WorkerSchedulerBoard" query for the
 * item's parent, covering the given day to the next day, and groups the rows by worker. Calling
 * Fill again with the same date does not reload. IsAvail then checks the cached intervals.
 */
using System;
using System.Collections.Generic;
using System.Data;
using EZdb;
using RalteRia.Data.Types;

namespace GarbeZa.Forms
{
    public class CWorkersScheduler
    {
        /// <summary>
        /// Starting ten years back means the first Fill for any date other than that one loads
        /// data.
        /// </summary>
        DateTime _dtDate = DateTime.Today.AddYears(-10);
        Dictionary<int, List<Tuple<DateTime, DateTime>>> _lstWorkersScheduler = new Dictionary<int, List<Tuple<DateTime, DateTime>>>(); 

        public void Fill( EZdb.CMdb _mdb, EldeTro.CItem Item, DateTime a_dtDate)
        {
            if (a_dtDate != _dtDate)
            {
                _lstWorkersScheduler.Clear();

                string sq = _mdb.SQLQuery("WorkerSchedulerBoard");
                sq = sq.Split('~')[4];

                sq = sq.Replace("@iItemId", Item.iParentItemId.ToString());
                sq = sq.Replace("@iWorkerId", "0");
                sq = sq.Replace("@dtStart", a_dtDate.ToString("yyyy-MM-dd"));
                sq = sq.Replace("@dtEnd", a_dtDate.AddDays(1).ToString("yyyy-MM-dd"));

                Int16 iWorkerId;
                DateTime dtStart, dtEnd;
                DataSet ds = _mdb.ds(sq);
                for (int iWorkerIndex = 0; iWorkerIndex < ds.Tables[0].Rows.Count; iWorkerIndex++)
                {
                    DataRow dr = ds.Tables[0].Rows[iWorkerIndex];
                    // Each row overwrites the caller's Item.iItemId, so after the loop it holds
                    // the last row's item id.
                    Item.iItemId = Convert.ToInt16(dr["iItemId"]);

                    iWorkerId = Convert.ToInt16(dr["iWorkerId"]);
                    dtStart = Convert.ToDateTime(dr["dtStart"]);
                    dtEnd = Convert.ToDateTime(dr["dtEnd"]);

                    if (!_lstWorkersScheduler.ContainsKey(iWorkerId))
                    {
                        _lstWorkersScheduler.Add(iWorkerId, new List<Tuple<DateTime, DateTime>>());
                    }
                    _lstWorkersScheduler[iWorkerId].Add(new Tuple<DateTime, DateTime>(dtStart, dtEnd));
                }


                // The date is recorded only after loading completes.
                _dtDate = a_dtDate;
            }

        }

        /// <summary>
        /// Returns true when dtDate falls inside any interval for the worker, where each interval
        /// includes its start but not its end. An unknown worker gives false. For example, with a
        /// shift from 08:00 to 12:00, 11:59 gives true and 12:00 gives false.
        /// </summary>
        public bool IsAvail(int iWorkerId, DateTime dtDate)
        {
            bool bRes = false;

            if (_lstWorkersScheduler.ContainsKey(iWorkerId))
            {
                foreach(var dd in _lstWorkersScheduler[iWorkerId]) {
                    if (!bRes)
                    {
                        bRes = dtDate >= dd.Item1 && dtDate < dd.Item2;
                    }
                }
            }

            return bRes;
        }
    }
}
