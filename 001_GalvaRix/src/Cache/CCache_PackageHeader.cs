/*
 * Connects the package-header cache base to the database interface given at construction. Loads
 * call dsPackageHeader with an item id and a short key, rows are mapped by each line's Fill, and
 * copies come from the xPackageHeader copy constructor. The first-time load here returns null
 * instead of querying.
 */
using EldeTro;
using EldeTro.Cache;
using System;
using System.Collections.Generic;
using System.Data;

namespace GalvaRix.Cache
{
    public class CCache_PackageHeader : BCCache_PackageHeader
    {
        private BCDBInterface _DBInterface;
        public CCache_PackageHeader(BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
        }

        public override bxPackageHeader NewLine(short iItemId, short iPK)
        {
            bxPackageHeader B = new xPackageHeader();
            B.iItemId = iItemId;
            // The key is cast to byte, so in an unchecked context 256 becomes 0 and 300 becomes
            // 44.
            B.iPackageId = (byte)iPK;
            return B;
        }

        protected override DataSet _ds(short iItemId)
        {
            // Passing 0 as the key is the same call as the keyed overload with PK 0.
            return _DBInterface.dsPackageHeader(iItemId, 0);
        }

        protected override DataSet _ds(short iItemId, short PK)
        {
            return _DBInterface.dsPackageHeader(iItemId, PK);
        }

        protected override DataSet _dsFirstTime(short iItemId)
        {
            return null;
        }

        protected override void Clean(ref bxPackageHeader L, DataRow dr)
        {
            try
            {
                L.Fill(dr);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        protected override bxPackageHeader Copy(bxPackageHeader ToCopy)
        {
            return new xPackageHeader(ToCopy);
        }

        protected override List<bxPackageHeader> Copy(List<bxPackageHeader> lstToCopy)
        {
            List<bxPackageHeader> L = new List<bxPackageHeader>();
            foreach (bxPackageHeader ddL in lstToCopy)
            {
                L.Add(new xPackageHeader(ddL));
            }
            return L;
        }
    }

}
