/*
 * Defines the activity-type record cached per iItemId and the abstract cache base that stores
 * these records under a short key. bxActivitiesTypes holds the public fields and an abstract Fill.
 * xActivitiesTypes implements Fill from a DataRow and offers a field-by-field copy constructor for
 * handing out independent copies.
 */
using System;
using System.Data;
using System.Linq;

namespace EldeTro.Cache
{
    public abstract class BCCache_ActivitiesTypes : BCCache_KeyValueTbl<short, bxActivitiesTypes>
    {
    }
    #region Base
    public abstract class bxActivitiesTypes
    {
        public short iItemId;
        public short iActivityId;
        public string sDesc;
        public bool bActive;
        public short iType;
        public short iQty;
        public short iSort;
        public short iDeptId;
        public short iDefaultCleanId;
        public int iFlag;
        public abstract void Fill(System.Data.DataRow dr); // Fill from row in tables.
    }
    #endregion

    #region xImplement
    public class xActivitiesTypes : bxActivitiesTypes
    {
        #region Constructors
        public xActivitiesTypes()
        { }
        /// <summary>
        /// Copies all ten fields; sDesc shares the same string instance, which is harmless because
        /// strings are immutable.
        /// </summary>
        public xActivitiesTypes(bxActivitiesTypes ToCopy)
        {
            bActive = ToCopy.bActive;
            iActivityId = ToCopy.iActivityId;
            iDefaultCleanId = ToCopy.iDefaultCleanId;
            iDeptId = ToCopy.iDeptId;
            iItemId = ToCopy.iItemId;
            iQty = ToCopy.iQty;
            iSort = ToCopy.iSort;
            iType = ToCopy.iType;
            sDesc = ToCopy.sDesc;
            iFlag = ToCopy.iFlag;
        }
        #endregion

        public override void Fill(DataRow dr)
        {
            try
            {
                // A null row leaves every field as it was, so a fresh instance keeps its type
                // defaults.
                if (dr != null)
                {
                    // A null bActive counts as active, while null numeric columns become 0 and a
                    // null sDesc becomes an empty string.
                    bActive = dr.IsNull("bActive") ? true : Convert.ToBoolean(dr["bActive"]);
                    // iItemId has no null check: DBNull makes Convert.ToInt16 throw
                    // InvalidCastException, and a value outside -32768..32767, such as 40000,
                    // throws OverflowException; either exception leaves Fill.
                    iItemId = Convert.ToInt16(dr["iItemId"]);
                    iActivityId = dr.IsNull("iActivityId") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iActivityId"]);
                    iDefaultCleanId = dr.IsNull("iDefaultCleanId") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iDefaultCleanId"]);
                    iDeptId = dr.IsNull("iDeptId") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iDeptId"]);
                    iQty = dr.IsNull("iQty") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iQty"]);
                    iSort = dr.IsNull("iSort") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iSort"]);
                    iType = dr.IsNull("iType") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iType"]);
                    sDesc = dr.IsNull("sDesc") ? "" : dr["sDesc"].ToString();
                    // iFlag is stored as int and converted through Int32.
                    iFlag = dr.IsNull("iFlag") ? Convert.ToInt32(0) : Convert.ToInt32(dr["iFlag"]);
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
