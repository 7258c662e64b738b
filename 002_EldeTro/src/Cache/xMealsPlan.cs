/*
 * Caches a meal-plan record (item, reservation line, index, meal count, active flag), filling it
 * from a DataRow or copying another instance field by field.
 */
using System.Data;
using System;

namespace EldeTro.Cache
{
    public abstract class bxMealsPlan
    {

        #region "Variables"

        public int iItemId;
        public int iReservationsLineId;
        public short iIndex;
        public int iMeals;
        public bool bActive;
        #endregion

        #region "Functions"

        public abstract void Fill(DataRow dr);

        #endregion
    }

    public class xMealsPlan : bxMealsPlan
    {
        public xMealsPlan()
        { }

        public xMealsPlan(bxMealsPlan ToCopy)
        {
            this.bActive = ToCopy.bActive;
            this.iIndex = ToCopy.iIndex;
            this.iItemId = ToCopy.iItemId;
            this.iMeals = ToCopy.iMeals;
            this.iReservationsLineId = ToCopy.iReservationsLineId;
        }

        public override void Fill(DataRow dr)
        {
            try
            {
                if (dr != null)
                {
                    // A null bActive defaults to true, so rows without the flag are treated as
                    // active.
                    bActive = (dr.IsNull("bActive") == false) ? Convert.ToBoolean(dr["bActive"]) : true;
                    iIndex = (dr.IsNull("iIndex") == true) ? Convert.ToInt16(0) : Convert.ToInt16(dr["iIndex"]);
                    // iItemId is an int field read through Convert.ToInt16. A value above 32767
                    // throws OverflowException and DBNull throws InvalidCastException; either is
                    // rethrown and aborts the fill.
                    iItemId = Convert.ToInt16(dr["iItemId"]);
                    iMeals = (dr.IsNull("iMeals") == true) ? Convert.ToInt32(0) : Convert.ToInt32(dr["iMeals"]);
                    iReservationsLineId = (dr.IsNull("iReservationsLineId") == true) ? Convert.ToInt32(0) : Convert.ToInt32(dr["iReservationsLineId"]);

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
