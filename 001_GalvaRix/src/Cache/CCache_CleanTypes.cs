/*
 * Connects the clean-types cache base to the database interface given at construction. All dataset
 * loads, including the first-time load, call it with an item id and a key. Each row is mapped into
 * a line, with defaults for null columns, and copies come from the xCleanTypes copy constructor.
 */
using EldeTro;
using EldeTro.Cache;
using System;
using System.Collections.Generic;
using System.Data;

namespace GalvaRix.Cache
{
    public class CCache_CleanTypes : BCache_CleanTypes
    {
        private BCDBInterface _DBInterface;
        public CCache_CleanTypes(BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
        }

        public override bxCleanTypes NewLine(short iItemId, short iPK)
        {
            // Only the item id and key are set, and every other field keeps its xCleanTypes
            // default. The key is cast to byte, so in an unchecked context 300 becomes 44 and -1
            // becomes 255.
            bxCleanTypes B = new xCleanTypes();
            B.iItemId = iItemId;
            B.iCleanId = (byte)iPK;
            return B;
        }

        protected override DataSet _ds(short iItemId)
        {
            // Passing 0 as the key makes this the same call as the keyed overload with PK 0.
            return _DBInterface.dsCleanTypes(iItemId, 0);
        }

        protected override DataSet _ds(short iItemId, short PK)
        {
            return _DBInterface.dsCleanTypes(iItemId, PK);
        }

        protected override DataSet _dsFirstTime(short iItemId)
        {
            return _ds(iItemId);
        }

        protected override void Clean(ref bxCleanTypes L, DataRow dr)
        {
            try
            {
                if (dr != null)
                {
                    // iItemId has no null check, so a DBNull there makes Convert.ToInt16 throw.
                    // Every other null column falls back to false, 0 or an empty string, so a null
                    // iFrequency gives 0.
                    L.iItemId = Convert.ToInt16(dr["iItemId"]);
                    L.bCheckIn = dr.IsNull("bCheckIn") ? false : Convert.ToBoolean(dr["bCheckIn"]);
                    L.bCheckOut = dr.IsNull("bCheckOut") ? false : Convert.ToBoolean(dr["bCheckOut"]);
                    L.bDaily = dr.IsNull("bDaily") ? false : Convert.ToBoolean(dr["bDaily"]);
                    L.iCleanId = dr.IsNull("iCleanId") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iCleanId"]);
                    L.iFrequency = dr.IsNull("iFrequency") ? 0 : Convert.ToInt32(dr["iFrequency"]);
                    L.sDesc = dr.IsNull("sDesc") ? "" : dr["sDesc"].ToString();
                    L.sShortDesc = dr.IsNull("sShortDesc") ? "" : dr["sShortDesc"].ToString();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        protected override bxCleanTypes Copy(bxCleanTypes ToCopy)
        {
            return new xCleanTypes(ToCopy);
        }

        protected override List<bxCleanTypes> Copy(List<bxCleanTypes> lstToCopy)
        {
            List<bxCleanTypes> L = new List<bxCleanTypes>();
            foreach (bxCleanTypes ddL in lstToCopy)
            {
                L.Add(new xCleanTypes(ddL));
            }
            return L;
        }
    }

}
