/*
 * Keeps an in-memory cache of extras price list entries per item id, loaded through the database
 * object passed to the constructor. Get refreshes an item when it has never been loaded or was
 * last refreshed over a minute ago, fetching rows since the last refresh and filling them into
 * cached objects through _Clean. If the requested extra is still absent, Clean queries that single
 * pair or stores a placeholder. The refresh time only advances when a refresh succeeds.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EZdb;
using EZMisc;
using EldeTro;
using EldeTro.Cache;

namespace GarbeZa.MyClasses
{
    public class CLocalCache_ItemExtrasPriceList : BCLocalCache_ItemExtrasPriceList
    {
        EZdb.CMdb _mdb;

        /// <summary>
        /// Outer key is item id, inner key is extra id; entries are refilled in place rather than
        /// replaced.
        /// </summary>
        Dictionary<short, Dictionary<int, bxItemExtrasPriceList>> _Data = new Dictionary<short, Dictionary<int, bxItemExtrasPriceList>>();
        /// <summary>
        /// Start time of the last successful refresh per item; a missing key means the item was
        /// never refreshed.
        /// </summary>
        Dictionary<short, DateTime> _dtLastRefresh = new Dictionary<short, DateTime>();

        public CLocalCache_ItemExtrasPriceList(EZdb.CMdb mdb) : base()
        {
            _mdb = mdb;
        }

        public override bxItemExtrasPriceList Get(short iItemId, int iExtraId)
        {
            // Example: refreshed at 10:00:00, a call at 10:00:45 uses the cache, while one at
            // 10:01:05 refreshes again.
            if (!_dtLastRefresh.ContainsKey(iItemId)
                || _dtLastRefresh[iItemId].AddMinutes(1) < DateTime.Now)
            {
                RefreshData(iItemId);
            }

            if (!_Data.ContainsKey(iItemId) || !_Data[iItemId].ContainsKey(iExtraId))
            {
                Clean(iItemId, iExtraId);
            }

            // If Clean caught an exception before adding the entry, this lookup throws
            // KeyNotFoundException.
            return _Data[iItemId][iExtraId];
        }

        /// <summary>
        /// Returns false when any exception is caught, leaving the pair possibly uncached.
        /// </summary>
        bool Clean(short iItemId, int iExtraId)
        {
            bool bSuccess = true;

            try
            {
                if (!_Data.ContainsKey(iItemId))
                {
                    _Data.Add(iItemId, new Dictionary<int, bxItemExtrasPriceList>());
                }

                if (!_Data[iItemId].ContainsKey(iExtraId))
                {
                    DataSet data = _mdb.dsItemExtrasPriceList(iItemId, iExtraId);
                    if (data.Tables.Count > 0 && data.Tables[0].Rows.Count > 0)
                    {
                        _Clean(iItemId, iExtraId, data.Tables[0].Rows[0]);
                    }
                    else
                    {
                        // nothing found, add empty dummy for this item and extra
                        bxItemExtrasPriceList item = new xItemExtrasPriceList();
                        // The placeholder stays cached, so later Gets skip the single-pair query;
                        // a later refresh row for this extra fills it in place.
                        item.iItemId = iItemId;
                        item.iExtraId = iExtraId;
                        item.sDesc = "???";

                        _Data[iItemId].Add(iExtraId, item);
                    }
                }
            }
            catch (Exception ex)
            {
                bSuccess = false;
            }

            return bSuccess;
        }

        /// <summary>
        /// Existing objects are updated in place, so references already handed out see the new
        /// values.
        /// </summary>
        bool _Clean(short iItemId, int iExtraId, DataRow dr)
        {
            bool bSuccess = true;

            try
            {
                if (!_Data.ContainsKey(iItemId))
                {
                    _Data.Add(iItemId, new Dictionary<int, bxItemExtrasPriceList>());
                }

                bxItemExtrasPriceList item;

                if (!_Data[iItemId].ContainsKey(iExtraId))
                {
                    item = new xItemExtrasPriceList();
                    item.iItemId = iItemId;
                    item.iExtraId = iExtraId;

                    _Data[iItemId].Add(iExtraId, item);
                }

                item = _Data[iItemId][iExtraId];

                item.Fill(dr);
            }
            catch (Exception ex)
            {
                bSuccess = false;
            }

            return bSuccess;
        }

        bool RefreshData(short iItemId)
        {
            bool bSuccess = true;
            // Taken before the query so rows changed while it runs fall inside the next refresh's
            // cutoff.
            DateTime dtStart = DateTime.Now;

            try
            {
                // stop connection from closing
                _mdb.bKeepConnOpen = true;

                if (!_Data.ContainsKey(iItemId))
                {
                    _Data.Add(iItemId, new Dictionary<int, bxItemExtrasPriceList>());
                }

                if (!_dtLastRefresh.ContainsKey(iItemId))
                {
                    // An early starting date so the first refresh passes the oldest cutoff to the
                    // query.
                    _dtLastRefresh.Add(iItemId, Convert.ToDateTime("2001-01-01"));
                }

                int iExtraId;
                DateTime dtLastRefresh = _dtLastRefresh[iItemId];

                DataSet ds = _mdb.dsItemExtrasPriceList(iItemId, dtLastRefresh);
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    iExtraId = Convert.ToInt32(dr["iExtraId"]);
                    _Clean(iItemId, iExtraId, dr);
                }
            }
            catch (Exception ex)
            {
                bSuccess = false;
            }
            finally
            {
                // Reset even after a failure so the connection may close again.
                _mdb.bKeepConnOpen = false;
            }

            // On failure the old time stays, so the next Get retries with the same cutoff.
            if (bSuccess)
            {
                _dtLastRefresh[iItemId] = dtStart;
            }

            return bSuccess;
        }
    }

}
