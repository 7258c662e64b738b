/*
 * Defines the cached activity-treatment record and the abstract cache base that stores these
 * records under a long key. xActvTreatTypes loads the six fields from a DataRow and can copy
 * another instance field by field.
 */
using System;
using System.Data;
using System.Linq;

namespace EldeTro.Cache
{
    public abstract class BCCache_ActvTreatTypes : BCCache_KeyValueTbl<long, bxActvTreatTypes>
    {
    }

    #region Base
    public abstract class bxActvTreatTypes
    {
        public short iItemId;
        public long iTreatId;
        public short iDeptId;
        public string sDesc;
        public bool bActive;
        public string sColor;
        public abstract void Fill(System.Data.DataRow dr); // Fill from row in tables.
    }
    #endregion

    #region xImplement
    public class xActvTreatTypes : bxActvTreatTypes
    {
        #region Constructors
        public xActvTreatTypes()
        { }
        /// <summary>
        /// Copies all six fields of the source.
        /// </summary>
        public xActvTreatTypes(bxActvTreatTypes ToCopy)
        {
            bActive = ToCopy.bActive;
            iDeptId = ToCopy.iDeptId;
            iItemId = ToCopy.iItemId;
            iTreatId = ToCopy.iTreatId;
            sColor = ToCopy.sColor;
            sDesc = ToCopy.sDesc;
        }
        #endregion

        public override void Fill(DataRow dr)
        {
            try
            {
                if (dr != null)
                {
                    // Null bActive means active; the other nullable columns fall back to 0 or an
                    // empty string.
                    bActive = dr.IsNull("bActive") ? true : Convert.ToBoolean(dr["bActive"]);
                    iDeptId = dr.IsNull("iDeptId") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iDeptId"]);
                    // iItemId is required: DBNull or a value outside the short range makes the
                    // conversion throw, and the exception reaches the caller.
                    iItemId = Convert.ToInt16(dr["iItemId"]);
                    // iTreatId is read as Int64, so values beyond the int range are kept.
                    iTreatId = dr.IsNull("iTreatId") ? 0 : Convert.ToInt64(dr["iTreatId"]);
                    sDesc = dr.IsNull("sDesc") ? "" : dr["sDesc"].ToString();
                    sColor = dr.IsNull("sColor") ? "" : dr["sColor"].ToString();
                }
            }
            catch (Exception ce)
            {
                throw ce;
            }
        }
    }
    #endregion
}
