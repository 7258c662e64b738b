/*
 * Records the meals chosen for one day of a reservation line, keeps the previous value so a change
 * can be detected, and round-trips through a "^"-separated string of seven fields.
 */
using System;
using RalteRia.Data.Types;


namespace EldeTro
{
    public class CMealPlanLine
    {
        public short iItemId;
        public int iReservationsLineId;
        public short iIndex;//iDayNo
        /// <summary>
        /// -1 until a meal value is assigned.
        /// </summary>
        public int iMeals = -1;
        public bool bActive = true;
        public eBoardBase_t eBoardBase;
        public int iPrevMeals;
        /// <summary>
        /// True whenever iMeals differs from iPrevMeals, including a fresh line where -1 meets the
        /// default 0.
        /// </summary>
        public bool bChangeLevel => this.iMeals != this.iPrevMeals;


        public override string ToString()
        {
            // bActive is written as 1 or 0 and the board base as its integer value; FromString
            // reads the fields back in this order.
            return (iItemId.ToString() + "^" +
                      iReservationsLineId.ToString() + "^" +
                      iIndex.ToString() + "^" +
                      (bActive ? "1" : "0") + "^" +
                      iMeals.ToString() + "^" +
                      ((int)eBoardBase).ToString() + "^" +
                      iPrevMeals.ToString());
        }

        public void FromString(string sLine)
        {
            int i = 0;
            // All seven fields must be present; a missing one throws here and is not caught.
            string[] sPar = sLine.Split(Convert.ToChar("^"));
            iItemId = Convert.ToInt16(sPar[i++]);
            iReservationsLineId = Convert.ToInt32(sPar[i++]);
            iIndex = Convert.ToInt16(sPar[i++]);
            bActive = (Convert.ToInt32(sPar[i++]) == 1);
            iMeals = Convert.ToInt32(sPar[i++]);
            eBoardBase = (eBoardBase_t)Convert.ToInt32(sPar[i++]);
            iPrevMeals = Convert.ToInt32(sPar[i++]);
        }

    }
}
