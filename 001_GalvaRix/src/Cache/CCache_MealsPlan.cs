/*
 * Caches meal-plan records per item, keyed by a reservation line id and an index. Only the (item,
 * int) load overload reaches the database, through dsMealsPlan; the other load overloads and the
 * first-time load return null. Clean maps a DataRow into a record, NewLine builds an empty record
 * for a key, and both Copy overloads return new xMealsPlan objects.
 */
using EldeTro.Cache;
using EldeTro;
using System.Collections.Generic;
using System.Data;
using System;

namespace GalvaRix.Cache
{
    public class CCache_MealsPlan : BCache_MealsPlan
    {
        private BCDBInterface _DBInterface;

        public CCache_MealsPlan(BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
        }

        /// <summary>
        /// Leaves L untouched when dr is null. Every column except iItemId falls back to 0, or to
        /// false for bActive, when it is DBNull. iItemId has no such check, so a DBNull there makes
        /// Convert throw, and the catch rethrows the exception.
        /// </summary>
        protected override void Clean(ref bxMealsPlan L, DataRow dr)
        {
            try
            {
                if (dr != null)
                {
                    L.iItemId = Convert.ToInt16(dr["iItemId"]);
                    L.bActive = (!dr.IsNull("bActive") && Convert.ToBoolean(dr["bActive"]));
                    // Example: a row with iIndex NULL and iMeals 3 gives iIndex 0 and iMeals 3.
                    L.iIndex = dr.IsNull("iIndex") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iIndex"]);
                    L.iReservationsLineId = dr.IsNull("iReservationsLineId") ? Convert.ToInt32(0) : Convert.ToInt32(dr["iReservationsLineId"]);
                    L.iMeals = dr.IsNull("iMeals") ? Convert.ToInt32(0) : Convert.ToInt32(dr["iMeals"]);

                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        protected override bxMealsPlan Copy(bxMealsPlan ToCopy)
        {
            return new xMealsPlan(ToCopy);
        }

        /// <summary>
        /// Builds a new xMealsPlan from each entry, so both the returned list and its elements are
        /// new objects; an empty input gives an empty list.
        /// </summary>
        protected override List<bxMealsPlan> Copy(List<bxMealsPlan> lstToCopy)
        {
            List<bxMealsPlan> ret = new List<bxMealsPlan>();
            foreach (bxMealsPlan cur in lstToCopy)
                ret.Add(new xMealsPlan(cur));
            return ret;
        }

        protected override System.Data.DataSet _ds(short iItemId)
        {
            return null;
        }

        protected override DataSet _ds(short iItemId, short PK2)
        {
            return null;
        }

        protected override DataSet _ds(short iItemId, int PK)
        {
            return _DBInterface.dsMealsPlan(iItemId, PK);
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
        /// PK fills iReservationsLineId and PK2 fills iIndex; all other fields keep their defaults.
        /// </summary>
        public override bxMealsPlan NewLine(short iItemId, int PK, short PK2)
        {
            bxMealsPlan newLine = new xMealsPlan();
            newLine.iItemId = iItemId;
            newLine.iReservationsLineId = PK;
            newLine.iIndex = PK2;
            return newLine;
        }

        public List<bxMealsPlan> Get(short iItemId)
        {
            return null;
        }


    }
}
