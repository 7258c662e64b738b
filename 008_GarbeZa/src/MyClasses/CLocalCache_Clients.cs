/*
 * Caches light client records per item and overrides Get of BCLocalCache_Clients. Get refreshes an
 * item's data at most once a minute by merging the rows dsClientLight returns from the last
 * refresh time, and it loads a missing client on its own. A client with no database row is cached
 * as a placeholder named ???. Records are updated in place, so objects returned earlier see later
 * refreshes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using EZdb;
using EZMisc;

namespace GarbeZa.MyClasses
{
    public class CLocalCache_Clients : EZMisc.BCLocalCache_Clients
    {
        private EZdb.CMdb _mdb;
        private EZMisc.CInfoToken _Token;
        /// <summary>
        /// Maps item id to client id to record; the shown code never removes entries.
        /// </summary>
        private Dictionary<short, Dictionary<int, EldeTro.Cache.bxClientLight>> _Data = new Dictionary<short, Dictionary<int, EldeTro.Cache.bxClientLight>>();
        /// <summary>
        /// Holds the start time of the last successful refresh for each item.
        /// </summary>
        private Dictionary<short, System.DateTime> _dtLastRefresh = new Dictionary<short, System.DateTime>();

        public CLocalCache_Clients(EZMisc.CInfoToken Token, EZdb.CMdb mdb)
        {
            _Token = Token;
            _mdb = mdb;
        }

        /// <summary>
        /// Refreshes when the item has never been refreshed or its last refresh is more than a
        /// minute old. If loading the client fails, it stays absent and the final lookup throws
        /// KeyNotFoundException.
        /// </summary>
        public override EldeTro.Cache.bxClientLight Get(short iItemId, int iClientId)
        {
            if (!_dtLastRefresh.ContainsKey(iItemId) || _dtLastRefresh[iItemId].AddMinutes(1).CompareTo(DateTime.Now) < 0)
            {
                RefreshData(iItemId);
            }

            if (!_Data.ContainsKey(iItemId) || !_Data[iItemId].ContainsKey(iClientId))
            {
                Clean(iItemId, iClientId);
            }
            return _Data[iItemId][iClientId];
        }

        /// <summary>
        /// Loads one client only when it is absent. If no row is found, a ??? placeholder is cached
        /// so repeated lookups don't query again.
        /// </summary>
        private bool Clean(short iItemId, int iClientId)
        {
            bool Sts = true;
            try
            {
                if (!_Data.ContainsKey(iItemId))
                {
                    _Data.Add(iItemId, new Dictionary<int, EldeTro.Cache.bxClientLight>());
                }

                if (!_Data[iItemId].ContainsKey(iClientId))
                {
                    DataSet ds = _mdb.dsClientLight(iItemId, iClientId);
                    if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                    {
                        _Clean(iItemId, iClientId, ds.Tables[0].Rows[0]);
                    }
                    else
                    {
                        EldeTro.Cache.bxClientLight Temp = new EldeTro.Cache.xClientLight();
                        Temp.iItemId = iItemId;
                        Temp.iClientId = iClientId;
                        Temp.sFullName = "???";
                        _Data[iItemId].Add(iClientId, Temp);
                    }
                }
            }
            catch
            {
                Sts = false;
            }
            return Sts;
        }

        /// <summary>
        /// Creates the entry when needed and then fills it from the row, so an existing record
        /// object is overwritten field by field rather than replaced.
        /// </summary>
        private bool _Clean(short iItemId, int iClientId, DataRow dr)
        {
            bool Sts = true;
            try
            {
                if (!_Data.ContainsKey(iItemId))
                {
                    _Data.Add(iItemId, new Dictionary<int, EldeTro.Cache.bxClientLight>());
                }

                EldeTro.Cache.bxClientLight Temp;
                if (!_Data[iItemId].ContainsKey(iClientId))
                {
                    Temp = new EldeTro.Cache.xClientLight();
                    Temp.iItemId = iItemId;
                    Temp.iClientId = iClientId;

                    _Data[iItemId].Add(iClientId, Temp);
                }
                Temp = _Data[iItemId][iClientId];
                Temp.Fill(dr);
            }
            catch
            {
                Sts = false;
            }
            return Sts;
        }

        /// <summary>
        /// Refresh 3 days
        /// </summary>
        private bool RefreshData(short iItemId)
        {
            bool bSts = true;
            DateTime dtRefreshIn = DateTime.Now;
            try
            {
                // Keeps one connection open for the batch of queries; the finally block turns this
                // off again even on failure.
                _mdb.bKeepConnOpen = true;

                if (!_Data.ContainsKey(iItemId))
                {
                    _Data.Add(iItemId, new Dictionary<int, EldeTro.Cache.bxClientLight>());
                }

                if (!_dtLastRefresh.ContainsKey(iItemId))
                {
                    _dtLastRefresh.Add(iItemId, Convert.ToDateTime("2001-01-01"));
                }
                int iClientId;
                DateTime dtStart = _dtLastRefresh[iItemId];
                DateTime dtLastTime = dtStart;

                // On a first refresh, or one more than three days stale, changes are read from
                // three days back. Every client named in reservation headers from the first of
                // this month to two months later is also preloaded, stored under the item's
                // parent.
                if (dtLastTime < DateTime.Today.AddDays(-3))
                {
                    dtStart = DateTime.Today.AddDays(-3);

                    EZdb.CDBInterface oDBInterface = new EZdb.CDBInterface(_mdb);
                    DateTime dtFromRes = Convert.ToDateTime(string.Format("{0}-{1}-01", DateTime.Today.Year, DateTime.Today.Month));
                    DataSet dsStatus = ((EldeTro.BCDBInterface)oDBInterface).dsResHeader(iItemId, dtFromRes, dtFromRes.AddMonths(2));
                    foreach (DataRow dr in dsStatus.Tables[0].Rows)
                    {
                        iClientId = Convert.ToInt32(dr["iClientId"]);
                        Clean(_Token.GetItem(iItemId).iParentItemId, iClientId);
                    }
                }

                // Merges each row dsClientLight returns for dtStart. After a refresh a minute ago,
                // dtStart is that refresh's start time.
                DataSet ds = _mdb.dsClientLight(iItemId, dtStart);
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    iClientId = Convert.ToInt32(dr["iClientId"]);
                    _Clean(iItemId, iClientId, dr);
                }
            }
            catch
            {
                bSts = false;
            }
            finally
            {
                _mdb.bKeepConnOpen = false;
            }

            // The stored timestamp is the moment this refresh began, so rows changed during the
            // queries are caught next time. After a failure the old timestamp stays, and the next
            // Get retries.
            if (bSts)
            {
                _dtLastRefresh[iItemId] = dtRefreshIn;
            }

            return bSts;
        }
    }
}
