/*
 * Caches one package line. The base declares item, package, index, extra, quantity, price and
 * active fields, and xPackageLines loads them from a DataRow with zero or false defaults for
 * nulls, or copies another instance.
 */
using System;
using System.Data;

namespace EldeTro.Cache
{
    public abstract class bxPackageLines
    {

        #region "Variables"

        public short iItemId;
        public short iPackageId;
        public short iIndex;
        public short iExtraId;
        public short iQty;
        public decimal cPrice;
        public bool bActive;
        #endregion

        #region "Functions"

        public abstract void Fill(DataRow dr);

        #endregion
    }
    
    public class xPackageLines : bxPackageLines
    {
        public xPackageLines()
        { }
        
        /// <summary>
        /// All seven fields are value types, so the new object does not follow later changes to
        /// ToCopy.
        /// </summary>
        public xPackageLines(bxPackageLines ToCopy)
        {
            this.bActive = ToCopy.bActive;
            this.cPrice = ToCopy.cPrice;
            this.iExtraId = ToCopy.iExtraId;
            this.iIndex = ToCopy.iIndex;
            this.iItemId = ToCopy.iItemId;
            this.iPackageId = ToCopy.iPackageId;
            this.iQty = ToCopy.iQty;
        }
        

        /// <summary>
        /// A null row is skipped. iItemId is read first and without a DBNull guard, so a null item
        /// id throws before any other field changes.
        /// </summary>
        public override void Fill(DataRow dr)
        {
            try
            {
                if (dr != null)
                {
                    iItemId = Convert.ToInt16(dr["iItemId"]);
                    // Here a null bActive means inactive, unlike the price and meal-plan rows,
                    // where it defaults to true.
                    bActive = (dr.IsNull("bActive") == false) ? Convert.ToBoolean(dr["bActive"]) : false;
                    cPrice = (dr.IsNull("cPrice") == true) ? Convert.ToDecimal(0) : Convert.ToDecimal(dr["cPrice"]);
                    iExtraId = (dr.IsNull("iExtraId") == true) ? Convert.ToInt16(0) : Convert.ToInt16(dr["iExtraId"]);
                    iPackageId = (dr.IsNull("iPackageId") == true) ? Convert.ToInt16(0) : Convert.ToInt16(dr["iPackageId"]);
                    iIndex = (dr.IsNull("iIndex") == true) ? Convert.ToInt16(0) : Convert.ToInt16(dr["iIndex"]);
                    iQty = (dr.IsNull("iQty") == true) ? Convert.ToInt16(0) : Convert.ToInt16(dr["iQty"]);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
