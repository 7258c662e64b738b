/*
 * Supplies the overrides that BCCache_ServiceWorkers declares: a blank worker entry, loads through
 * BCDBInterface.dsServiceWorkers, a fill from a row via Fill, and copying. The keyed load treats a
 * key of 0 specially, while the whole-item load queries the database with 0 directly.
 */
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;

using EldeTro;
using EldeTro.Cache;

namespace GalvaRix.Cache
{
    public class CCache_ServiceWorkers : BCCache_ServiceWorkers
    {
        BCDBInterface _DBInterface;

        public CCache_ServiceWorkers(BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
        }

        /// <summary>
        /// Blank entry for a key with no row; only the item and the worker id are set.
        /// </summary>
        public override bxServiceWorkers NewLine(short iItemId, short iPK)
        {
            var tmp = new xServiceWorkers();
            tmp.iItemId = iItemId;
            tmp.iWorkerId = iPK;
            return tmp;
        }
        /// <summary>
        /// A key of 0 never reaches the database: it yields a DataSet with one empty table, so the
        /// caller sees no rows. Any other key loads that worker.
        /// </summary>
        protected override  DataSet _ds(short iItemId, short iPK)
        {
            DataSet ds = null;
            if (iPK == 0)
            {
                ds = new DataSet();
                ds.Tables.Add(new DataTable());
            }
            else
            {
                ds = _DBInterface.dsServiceWorkers(iItemId, iPK);
            }

            return ds;
        }



        /// <summary>
        /// Calls dsServiceWorkers with 0 directly, so it does not go through the keyed overload's
        /// shortcut for 0.
        /// </summary>
        protected override DataSet _ds(short iItemId)
        {
            return _DBInterface.dsServiceWorkers(iItemId, 0);
        }

        protected override DataSet _dsFirstTime(short iItemId)
        {
            return _ds(iItemId);
        }


        [SuppressMessage("Microsoft.Usage", "CA2200:RethrowToPreserveStackDetails", Justification = "<Pending>")]
        protected override void Clean(ref bxServiceWorkers L, DataRow dr)
        {
            // Column mapping is in L.Fill, applied to the entry in place.
            L.Fill(dr);
        }


        /// <summary>
        /// Callers get new xServiceWorkers objects rather than the cached instances; lists are
        /// copied element by element.
        /// </summary>
        protected override bxServiceWorkers Copy(bxServiceWorkers ToCopy)
        {
            return new xServiceWorkers(ToCopy);
        }
        protected override List<bxServiceWorkers> Copy(List<bxServiceWorkers> lstToCopy)
        {
            List<bxServiceWorkers> lstRet = new List<bxServiceWorkers>();
            foreach (bxServiceWorkers item in lstToCopy)
            {
                lstRet.Add(new xServiceWorkers(item));
            }
            return lstRet;
        }

    }
}
