/*
 * Caches a remark text linked by iRefType and iRefId, together with its item id. Fill loads it
 * from a DataRow, or the copy constructor copies another instance, sharing the immutable sRemark
 * string.
 */
using System.Data;
using System;

namespace EldeTro.Cache
{
    public abstract class bxtblRemarks
    {

        #region "Variables"

        public short iItemId;
        public short iRefType;
        public int iRefId;
        public string sRemark;
        #endregion

        #region "Functions"

        public abstract void Fill(DataRow dr);

        #endregion
    }

    public class xtblRemarks : bxtblRemarks
    {
        public xtblRemarks()
        { }

        public xtblRemarks(bxtblRemarks ToCopy)
        {
            this.iItemId = ToCopy.iItemId;
            this.iRefType = ToCopy.iRefType;
            this.iRefId = ToCopy.iRefId;
            this.sRemark = ToCopy.sRemark;
        }

        /// <summary>
        /// A null row is ignored. A DBNull iItemId throws InvalidCastException, while the other
        /// three fields fall back to 0 or an empty string.
        /// </summary>
        public override void Fill(DataRow dr)
        {
            try
            {
                if (dr != null)
                {
                    iItemId = Convert.ToInt16(dr["iItemId"]);
                    iRefType = (dr.IsNull("iRefType") == true) ? Convert.ToInt16(0) : Convert.ToInt16(dr["iRefType"]);
                    iRefId = (dr.IsNull("iRefId") == true) ? Convert.ToInt32(0) : Convert.ToInt32(dr["iRefId"]);
                    sRemark = (dr.IsNull("sRemark") == true) ? "" : Convert.ToString(dr["sRemark"]);
                }
            }
            catch (Exception ex)
            {
                throw ex;

            }
        }
    }
}
