/*
 * Supplies the overrides that BCCache_ActvTreatTypes declares: creating a blank entry, loading
 * rows, filling an entry from a row, and copying entries. The key here is a long. Both loads call
 * BCDBInterface.dsActvTreatTypes, and the first load of an item uses the whole-item variant.
 */
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;

using EldeTro;
using EldeTro.Cache;

namespace GalvaRix.Cache
{
    public class CCache_ActvTreatTypes : BCCache_ActvTreatTypes
    {
        BCDBInterface _DBInterface;

        public CCache_ActvTreatTypes(BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
        }
        
        /// <summary>
        /// Blank entry for a key with no row; only the item and the treat id are set.
        /// </summary>
        public override bxActvTreatTypes NewLine(short iItemId, long PK)
        {
            var tmp = new xActvTreatTypes();
            tmp.iItemId = iItemId;
            tmp.iTreatId = PK;
            return tmp;
        }
        protected override DataSet _ds(short iItemId)
        {
            // The whole-item load passes 0 as the key to the same query the keyed overload uses.
            return _DBInterface.dsActvTreatTypes(iItemId, 0);
        }
        protected override DataSet _ds(short iItemId, long iPK)
        {
            return _DBInterface.dsActvTreatTypes(iItemId, iPK);
        }

        protected override DataSet _dsFirstTime(short iItemId)
        {
            return _ds(iItemId);
        }

        [SuppressMessage("Microsoft.Usage", "CA2200:RethrowToPreserveStackDetails", Justification = "<Pending>")]
        
        protected override void Clean(ref bxActvTreatTypes L, DataRow dr)
        {
            // Delegates the column mapping to L.Fill, updating the entry in place.
            L.Fill(dr);
        }


        /// <summary>
        /// Callers get new xActvTreatTypes objects rather than the cached instances.
        /// </summary>
        protected override bxActvTreatTypes Copy(bxActvTreatTypes ToCopy)
        {
            return new xActvTreatTypes(ToCopy);
        }
        protected override List<bxActvTreatTypes> Copy(List<bxActvTreatTypes> lstToCopy)
        {
            List<bxActvTreatTypes> lstRet = new List<bxActvTreatTypes>();
            foreach (bxActvTreatTypes item in lstToCopy)
            {
                lstRet.Add(new xActvTreatTypes(item));
            }
            return lstRet;
        }
    }}
