/*
 * Caches one status entry, pairing a table name and status id with short and long descriptions
 * plus an item id. Fill loads it from a DataRow, or the copy constructor copies another instance.
 */
using System.Data;
using System;

namespace EldeTro.Cache
{
    public abstract class bxtblStatus
    {

        #region "Variables"

        public short iItemId;
        public string sTblName;
        public short iStatusId;
        public string sDesc;
        public string sLongDesc;
        #endregion

        #region "Functions"

        public abstract void Fill(DataRow dr);

        #endregion
    }

    public class xtblStatus : bxtblStatus
    {
        public xtblStatus()
        { }

        public xtblStatus(bxtblStatus ToCopy)
        {
            this.iItemId = ToCopy.iItemId;
            this.iStatusId = ToCopy.iStatusId;
            this.sDesc = ToCopy.sDesc;
            this.sLongDesc = ToCopy.sLongDesc;
            this.sTblName = ToCopy.sTblName;
        }

        /// <summary>
        /// A null row is ignored. iItemId must be non-null, since DBNull there throws
        /// InvalidCastException before the other fields change, and any exception is rethrown.
        /// </summary>
        public override void Fill(DataRow dr)
        {
            try
            {
                if (dr != null)
                {
                    iItemId = Convert.ToInt16(dr["iItemId"]);
                    iStatusId = (dr.IsNull("iStatusId") == true) ? Convert.ToInt16(0) : Convert.ToInt16(dr["iStatusId"]);
                    sDesc = (dr.IsNull("sDesc") == true) ? "" : Convert.ToString(dr["sDesc"]);
                    sLongDesc = (dr.IsNull("sLongDesc") == true) ? "" : Convert.ToString(dr["sLongDesc"]);
                    // Each string field becomes empty on DBNull, so after a successful Fill of a
                    // non-null row none of the three is null.
                    sTblName = (dr.IsNull("sTblName") == true) ? "" : Convert.ToString(dr["sTblName"]);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
