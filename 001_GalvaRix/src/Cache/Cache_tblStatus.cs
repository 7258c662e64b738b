/*
 * Caches status records per item, keyed by a table name and a short status id. Two load overloads
 * reach the database: one by table name alone, and one by name and id with the id widened to int
 * for dstblStatus. The item-only, id-only and first-time loads return null. Clean delegates to the
 * record's Fill, NewLine sets sTblName and iStatusId from the keys, and both Copy overloads build
 * new xtblStatus objects.
 */
using EldeTro.Cache;
using System.Data;

namespace GalvaRix.Cache
{
    public class Cache_tblStatus : BCache_tblStatus
    {
        private EldeTro.BCDBInterface _DBInterface;

        public Cache_tblStatus(EldeTro.BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
        }
        public override bxtblStatus NewLine(short iItemId, string PK, short PK2)
        {
            bxtblStatus newLine = new xtblStatus();
            newLine.iItemId = iItemId;
            newLine.sTblName = PK;
            newLine.iStatusId = PK2;
            return newLine;
        }

        protected override void Clean(ref bxtblStatus L, DataRow dr)
        {
            L.Fill(dr);
        }

        protected override bxtblStatus Copy(bxtblStatus ToCopy)
        {
            return new xtblStatus(ToCopy);
        }

        protected override System.Collections.Generic.List<bxtblStatus> Copy(System.Collections.Generic.List<bxtblStatus> lstToCopy)
        {
            System.Collections.Generic.List<bxtblStatus> ret = new System.Collections.Generic.List<bxtblStatus>();
            foreach (bxtblStatus cur in lstToCopy)
                ret.Add(new xtblStatus(cur));
            return ret;
        }

        protected override System.Data.DataSet _ds(short iItemId)
        {
            return null;
        }

        protected override DataSet _ds(short iItemId, short PK2)
        {
            return null;
        }

        /// <summary>
        /// Called with the table name only; the overload below also passes the status id.
        /// </summary>
        protected override DataSet _ds(short iItemId, string PK)
        {
            return _DBInterface.dstblStatus(iItemId, PK);
        }

        protected override DataSet _ds(short iItemId, string PK, short PK2)
        {
            // Widening short to int loses nothing, so status id 7 is passed as 7.
            return _DBInterface.dstblStatus(iItemId, PK, (int)PK2);
        }

        protected override DataSet _dsFirstTime(short iItemId)
        {
            return null;
        }
    }
}
