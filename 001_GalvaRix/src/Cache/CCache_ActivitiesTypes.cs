/*
 * Supplies the overrides that BCCache_ActivitiesTypes declares: creating a blank entry, loading
 * rows, filling an entry from a row, and copying entries. Loads go through
 * BCDBInterface.dsActivitiesTypes, either for a whole item or for one key, and the first load of
 * an item uses the whole-item query.
 */
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;

using EldeTro;
using EldeTro.Cache;

namespace GalvaRix.Cache
{
    public class CCache_ActivitiesTypes : BCCache_ActivitiesTypes
    {
        BCDBInterface _DBInterface;

        public CCache_ActivitiesTypes(BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
        }
        
        /// <summary>
        /// Blank entry for a key with no row; only the item and the activity id are set.
        /// </summary>
        public override bxActivitiesTypes NewLine(short iItemId, short iPK)
        {
            var tmp = new xActivitiesTypes();
            tmp.iItemId = iItemId;
            tmp.iActivityId = iPK;
            return tmp;
        }
        protected override DataSet _ds(short iItemId)
        {
            return _DBInterface.dsActivitiesTypes(iItemId);
        }
        protected override DataSet _ds(short iItemId, short iPK)
        {
            return _DBInterface.dsActivitiesTypes(iItemId, iPK);
        }

        protected override DataSet _dsFirstTime(short iItemId)
        {
            return _ds(iItemId);
        }

        [SuppressMessage("Microsoft.Usage", "CA2200:RethrowToPreserveStackDetails", Justification = "<Pending>")]
        
        protected override void Clean(ref bxActivitiesTypes L, DataRow dr)
        {
            // The column mapping is done by L.Fill, and the entry is updated in place.
            L.Fill(dr);
        }


        /// <summary>
        /// Returns new xActivitiesTypes objects built from the given ones, so callers never get the
        /// cached instance.
        /// </summary>
        protected override bxActivitiesTypes Copy(bxActivitiesTypes ToCopy)
        {
            return new xActivitiesTypes(ToCopy);
        }
        protected override List<bxActivitiesTypes> Copy(List<bxActivitiesTypes> lstToCopy)
        {
            List<bxActivitiesTypes> lstRet = new List<bxActivitiesTypes>();
            foreach (bxActivitiesTypes item in lstToCopy)
            {
                lstRet.Add(new xActivitiesTypes(item));
            }
            return lstRet;
        }
    }}
