/*
 * Supplies the loads and copies for a cache of add-on meal timing entries, keyed by item id,
 * add-on line id and date. The three keyed loads go to the BCDBInterface passed to the
 * constructor, while the item-only and first-time loads return null. Row mapping is left to the
 * entry's own Fill method.
 */
using System;
using System.Collections.Generic;
using System.Data;
using EldeTro;
using EldeTro.Cache;

namespace GalvaRix.Cache
{
    public class Cache_AddsMealsTiming : BCache_AddsMealsTiming
    {

        BCDBInterface _DBInterface;

        public Cache_AddsMealsTiming(BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
        }

        #region Overriddes
        /// <summary>
        /// PK becomes the add-on line id and PK2 the date of the new entry.
        /// </summary>
        public override bxAddsMealsTiming NewLine(Int16 iItemId, Int32 PK, DateTime PK2)
        {
            bxAddsMealsTiming ret = new xAddsMealsTiming();
            ret.iItemId = iItemId;
            ret.iAddsLineId = PK;
            ret.dtDate = PK2;
            return ret;
        }

        protected override void Clean(ref bxAddsMealsTiming L, DataRow dr)
        {
            L.Fill(dr);
        }

        protected override bxAddsMealsTiming Copy(bxAddsMealsTiming ToCopy)
        {
            return new xAddsMealsTiming(ToCopy);
        }

        protected override List<bxAddsMealsTiming> Copy(List<bxAddsMealsTiming> lstToCopy)
        {
            var ret = new List<bxAddsMealsTiming>();
            foreach (var x in lstToCopy)
                ret.Add(new xAddsMealsTiming(x));
            return ret;
        }

        protected override DataSet _ds(Int16 iItemId)
        {
            return null;
        }

        protected override DataSet _ds(Int16 iItemId, DateTime dtDate)
        {
            // One date is passed as both bounds of the range query, so only that day's rows for
            // the item are requested.
            return _DBInterface.dsAddsMealsTiming(iItemId, dtDate, dtDate);
        }

        protected override DataSet _ds(Int16 iItemId, Int32 PK)
        {
            return _DBInterface.dsAddsMealsTiming(iItemId, PK);
        }

        /// <summary>
        /// Narrows the query to one add-on line on one date, the full composite key.
        /// </summary>
        protected override DataSet _ds(Int16 iItemId, Int32 PK, DateTime PK2)
        {
            return _DBInterface.dsAddsMealsTiming(iItemId,PK,PK2);
        }

        protected override DataSet _dsFirstTime(Int16 iItemId)
        {
            return null;
        }
        #endregion
    }
}
