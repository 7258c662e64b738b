/*
 * Supplies the package-line hooks that a base cache class calls to load, fill and copy lines. Rows
 * come from dsPackageLines: the whole-item loader passes 0 as the package id, and the by-key
 * loader passes PK cast to short. The overloads taking PK2, and the first-time loader, return
 * null. Copies wrap each line in a new xPackageLines. Unlike the orders cache, Clean only fills
 * and sets no flag.
 */
namespace GalvaRix.Cache
{
    using EldeTro;
    using EldeTro.Cache;
    using System.Collections.Generic;
    using System.Data;

    public class CCache_PackageLines : BCache_PackageLines
    {
        private BCDBInterface _DBInterface;

        public CCache_PackageLines(BCDBInterface a_DBInterface)
        {
            this._DBInterface = a_DBInterface;
        }

        protected override void Clean(ref bxPackageLines L, DataRow dr)
        {
            L.Fill(dr);
        }

        protected override bxPackageLines Copy(bxPackageLines ToCopy)
        {
            return new xPackageLines(ToCopy);
        }

        protected override List<bxPackageLines> Copy(List<bxPackageLines> lstToCopy)
        {
            List<bxPackageLines> list = new List<bxPackageLines>();
            foreach (bxPackageLines item in lstToCopy)
            {
                list.Add(new xPackageLines(item));
            }
            return list;
        }

        protected override DataSet _ds(short iItemId)
        {
            return this._DBInterface.dsPackageLines(iItemId, (short) 0);
        }

        protected override DataSet _ds(short iItemId, short PK2)
        {
            return null;
        }

        protected override DataSet _ds(short iItemId, int PK)
        {
            return this._DBInterface.dsPackageLines(iItemId, (short) PK);
        }

        protected override DataSet _ds(short iItemId, int PK, short PK2)
        {
            return null;
        }

        protected override DataSet _dsFirstTime(short iItemId)
        {
            return null;
        }

        /// <summary>
        /// Builds an unfilled line from its key parts without reading any row. PK is cast to short
        /// for iPackageId, and PK2 becomes iIndex.
        /// </summary>
        public override bxPackageLines NewLine(short iItemId, int PK, short PK2)
        {
            bxPackageLines line = new xPackageLines();
            line.iItemId = iItemId;
            line.iPackageId = (short) PK;
            line.iIndex = PK2;
            return line;
        }
    }
}
