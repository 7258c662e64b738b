/*
 * Caches one price-level record with its description, meal-inclusion flags, board-base value,
 * virtual flag and a parameter string. xPriceLevels.Fill loads it from a DataRow, or the copy
 * constructor clones another instance. Every flag defaults to false and every string to empty when
 * its column is null.
 */
using System.Data;
using System;

namespace EldeTro.Cache
{
    public abstract class bxPriceLevels
    {
        #region "Variables"

        public short iItemId;
        public short iPriceLevel;
        public string sDesc;
        public bool bBreakFastInclude;
        public bool bLunchInclude;
        public bool bDinnerInclude;
        public bool bActive;
        public short iBoardBases;
        public bool bVirtual;
        /// <summary>
        /// sParams is kept as the raw column text; nothing here parses it.
        /// </summary>
        public string sParams;
        #endregion

        #region "Functions"

        public abstract void Fill(DataRow dr);

        #endregion
    }

    public class xPriceLevels : bxPriceLevels
    {
        public xPriceLevels()
        { }

        public xPriceLevels(bxPriceLevels ToCopy)
        {
            this.bActive = ToCopy.bActive;
            this.bBreakFastInclude = ToCopy.bBreakFastInclude;
            this.bDinnerInclude = ToCopy.bDinnerInclude;
            this.bLunchInclude = ToCopy.bLunchInclude;
            this.bVirtual = ToCopy.bVirtual;
            this.iBoardBases = ToCopy.iBoardBases;
            this.iItemId = ToCopy.iItemId;
            this.iPriceLevel = ToCopy.iPriceLevel;
            this.sDesc = ToCopy.sDesc;
            this.sParams = ToCopy.sParams;
        }

        /// <summary>
        /// Only a null row is tolerated. Any missing column or failed conversion is rethrown, and
        /// fields assigned before the failure keep their new values.
        /// </summary>
        public override void Fill(DataRow dr)
        {
            try
            {
                if (dr != null)
                {
                    // iItemId is required: DBNull makes Convert.ToInt16 throw
                    // InvalidCastException, ahead of every other assignment.
                    iItemId = Convert.ToInt16(dr["iItemId"]);
                    bBreakFastInclude = (dr.IsNull("bBreakFastInclude") == false) ? Convert.ToBoolean(dr["bBreakFastInclude"]) : false;
                    bDinnerInclude = (dr.IsNull("bDinnerInclude") == false) ? Convert.ToBoolean(dr["bDinnerInclude"]) : false;
                    bLunchInclude = (dr.IsNull("bLunchInclude") == false) ? Convert.ToBoolean(dr["bLunchInclude"]) : false;
                    bVirtual = (dr.IsNull("bVirtual") == false) ? Convert.ToBoolean(dr["bVirtual"]) : false;
                    bActive = (dr.IsNull("bActive") == false) ? Convert.ToBoolean(dr["bActive"]) : false;
                    iBoardBases = (dr.IsNull("iBoardBases") == true) ? Convert.ToInt16(0) : Convert.ToInt16(dr["iBoardBases"]);
                    iPriceLevel = (dr.IsNull("iPriceLevel") == true) ? Convert.ToInt16(0) : Convert.ToInt16(dr["iPriceLevel"]);
                    // Null text becomes an empty string, so after a successful Fill of a non-null
                    // row sDesc and sParams are never null.
                    sDesc = (dr.IsNull("sDesc") == true) ? "" : Convert.ToString(dr["sDesc"]);
                    sParams = (dr.IsNull("sParams") == true) ? "" : Convert.ToString(dr["sParams"]);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
