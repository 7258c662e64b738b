/*
 * Caches remark records per item, keyed by a short reference type and an int reference id. Only
 * the two-key load reaches the database, casting the short key to etblTextRefType_t for
 * dstblRemarks. Each other load overload and the first-time load return null. Clean fills the
 * record through its own Fill, NewLine seeds an empty record with both keys, and both Copy
 * overloads build new xtblRemarks objects.
 */
using EldeTro.Cache;
using System.Data;

namespace GalvaRix.Cache
{
    public class Cache_tblRemarks : BCache_tblRemarks
    {
        private EldeTro.BCDBInterface _DBInterface;

        public Cache_tblRemarks(EldeTro.BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
        }
        /// <summary>
        /// PK becomes iRefType and PK2 becomes iRefId, the same order the two-key load passes them
        /// in.
        /// </summary>
        public override bxtblRemarks NewLine(short iItemId, short PK, int PK2)
        {
            bxtblRemarks newLine = new xtblRemarks();
            newLine.iItemId = iItemId;
            newLine.iRefType = PK;
            newLine.iRefId = PK2;
            return newLine;
        }

        protected override void Clean(ref bxtblRemarks L, DataRow dr)
        {
            L.Fill(dr);
        }

        protected override bxtblRemarks Copy(bxtblRemarks ToCopy)
        {
            return new xtblRemarks(ToCopy);
        }

        protected override System.Collections.Generic.List<bxtblRemarks> Copy(System.Collections.Generic.List<bxtblRemarks> lstToCopy)
        {
            System.Collections.Generic.List<bxtblRemarks> ret = new System.Collections.Generic.List<bxtblRemarks>();
            foreach (bxtblRemarks cur in lstToCopy)
                ret.Add(new xtblRemarks(cur));
            return ret;
        }

        protected override System.Data.DataSet _ds(short iItemId)
        {
            return null;
        }

        protected override DataSet _ds(short iItemId, int PK2)
        {
            return null;
        }

        protected override DataSet _ds(short iItemId, short PK)
        {
            return null;
        }

        protected override DataSet _ds(short iItemId, short PK, int PK2)
        {
            // A cast from short to an enum does no range check, so any short value reaches
            // dstblRemarks unchanged.
            return _DBInterface.dstblRemarks(iItemId, (EldeTro.etblTextRefType_t)PK, PK2);
        }

        protected override DataSet _dsFirstTime(short iItemId)
        {
            return null;
        }
    }
}
