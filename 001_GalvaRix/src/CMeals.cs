/*
 * Holds meal head-counts and meal-code mappings for an item, and adds dining forecast figures into
 * totals. ST_MealPersons splits each meal's adults, children and infants into extras and
 * included-in-price counts, and derives totals from them. CMealsCodes loads pairs of extra ids and
 * meal codes for an item from the database interface into two parallel lists. It inserts join
 * lines for extras that have no code and answers lookups in either direction. CRptDiningForcast
 * groups CRptDining_Segment objects, each holding per-date lists of CRptDining_Meal counts, and
 * both levels sum those counts. CMealTimingLine saves a timing line through the same database
 * interface.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Data;
using EldeTro;

namespace GalvaRix
{
    public class ST_MealPersons
    {
        //  ------------------------------------------------------------
        /// <summary>
        /// Defines whether the meal is a breakfast, lunch or dinner.
        /// </summary>
        //  ------------------------------------------------------------
        public int iMealType;

        /// <summary>
        /// The number of Adults for whom the meal should be prepared.
        /// </summary>
        //  ------------------------------------------------------------
        public int iAdults_Extras;

        /// <summary>
        /// The number of Childs for whom the meal should be prepared.
        /// </summary>
        //  ------------------------------------------------------------
        public int iChilds_Extras;

        /// <summary>
        /// The number of Infants for whom the meal should be prepared.
        /// </summary>
        //  ------------------------------------------------------------
        public int iInfants_Extras;

        /// <summary>
        /// The number of Adults for whom the meal should be prepared.
        /// </summary>
        //  ------------------------------------------------------------
        public int iAdults_IncludeInPrice;

        /// <summary>
        /// The number of Childs for whom the meal should be prepared.
        /// </summary>
        //  ------------------------------------------------------------
        public int iChilds_IncludeInPrice;

        /// <summary>
        /// The number of Infants for whom the meal should be prepared.
        /// </summary>
        //  ------------------------------------------------------------
        public int iInfants_IncludeInPrice;












        /// <summary>
        /// Each of these totals adds the extras count to the included-in-price count, e.g. 2 extra
        /// adults and 1 included adult give iAdults 3.
        /// </summary>
        public int iAdults
        {
            get { return this.iAdults_Extras + this.iAdults_IncludeInPrice; }
        }

        public int iChilds
        {
            get { return this.iChilds_Extras + this.iChilds_IncludeInPrice; }
        }

        public int iInfants
        {
            get { return this.iInfants_Extras + this.iInfants_IncludeInPrice; }
        }

        /// <summary>
        /// The number of Persons for whom the meal should be prepared.
        /// </summary>
        //  ------------------------------------------------------------
        public int iPersons
        {
            // Infants are left out of this sum: 2 adults, 1 child and 1 infant give iPersons 3.
            get { return this.iAdults + this.iChilds; }
        }


        /// <summary>
        /// Gives the same adults-plus-children sum as iPersons, but counts only extras; the next
        /// property does the same for included-in-price counts.
        /// </summary>
        public int iPersons_Extras
        {
            get { return this.iAdults_Extras + this.iChilds_Extras; }
        }


        public int iPersons_IncludeInPrice
        {
            get { return this.iAdults_IncludeInPrice + this.iChilds_IncludeInPrice; }
        }



        /// <summary>
        /// Key is the seat number.
        /// </summary>
        //  ------------------------------------------------------------
        public Dictionary<short, CRoomMealSeat> Seats = new Dictionary<short, CRoomMealSeat>();
    }

    public class CMealsCodes
    {
        private EldeTro.BCDBInterface _DBInterface;
        /// <summary>
        /// These two lists are parallel: entry k of lstExtraId pairs with entry k of lstCodesId, so
        /// Fill creates, clears and appends them together.
        /// </summary>
        public System.Collections.ArrayList lstExtraId;
        public System.Collections.ArrayList lstCodesId;
        /// <summary>
        /// This counter persists across Fill calls and is never reset, so over the instance's
        /// lifetime Fill re-runs itself at most once.
        /// </summary>
        private int _iFillTryCount;

        public CMealsCodes(BCDBInterface a_DBInterface)
        {
            this._DBInterface = a_DBInterface;
        }

        public void Fill(Int16 iItemId)
        {
            DataSet ds;
            int iExtraId;
            int i;
            int iFirstCode = 0;
            int iLastCode = 0;
            bool bNewCodesAdded = false;

            // The first call creates the lists and later calls empty them, so a reload replaces
            // the pairs instead of appending duplicates.
            if (this.lstExtraId == null)
            {
                this.lstExtraId = new System.Collections.ArrayList();
                this.lstCodesId = new System.Collections.ArrayList();
            }
            else
            {
                this.lstExtraId.Clear();
                this.lstCodesId.Clear();
            }

            ds = this._DBInterface.dsMealsCode(iItemId);
            for (int z = 0; z < ds.Tables[0].Rows.Count; z++)
            {
                DataRow oRow = ds.Tables[0].Rows[z];
                iExtraId = Convert.ToInt32(oRow["iExtraId"]);
                i = Convert.ToInt32(oRow["iMealCode"]);

                // The first row's code is the base from which new codes are numbered.
                if (z == 0) iFirstCode = i;

                // iLastCode stays 0, so any row whose meal code is 0 takes this branch: it gets a
                // new MealTypeMealCode join line and is not added to the lists.
                if (iLastCode == 0 && i == 0)
                {
                    CtblJoinLine oLine = new CtblJoinLine(this._DBInterface);
                    oLine.bActive = true;
                    oLine.eJoinType = eJoinType_t.MealTypeMealCode;
                    oLine.iItemId = iItemId;
                    oLine.iLeftId = iExtraId;
                    // Numbering starts after 3 when the first row has no code, and each new code
                    // is one above the previous one. A first-row code of 0 gives 4, then 5 for the
                    // next uncoded row; a first-row code of 7 gives 8, then 9.
                    if (iFirstCode == 0)
                        iFirstCode = 3;
                    iFirstCode += 1;
                    oLine.iRightId = iFirstCode;
                    oLine.InsUpd();
                    bNewCodesAdded = true;
                }
                else
                {
                    this.lstExtraId.Add(iExtraId);
                    this.lstCodesId.Add(i);
                }
            }

            // Reloads so the newly inserted codes appear in the lists. Because of the
            // pre-increment, only the first call that adds codes recurses: 0 becomes 1 and passes,
            // while 1 becomes 2 and stops.
            if (bNewCodesAdded && ++this._iFillTryCount < 2)
            {
                this.Fill(iItemId);
            }
        }

        /// <summary>
        /// Returns the meal code paired with the first matching extra id, or 0 if there is none.
        /// iItemId is used only when the lists have not been loaded yet.
        /// </summary>
        public int iMealCode(Int16 iItemId, int iExtraId)
        {
            if (this.lstExtraId == null)
                this.Fill(iItemId);
            int i = this.lstExtraId.IndexOf(iExtraId);
            if (i > -1)
                return Convert.ToInt32(this.lstCodesId[i]);
            return 0;
        }

        /// <summary>
        /// Does the reverse lookup: returns the first extra id paired with the code, or 0 if there
        /// is none. Convert.ToInt16 throws OverflowException for a stored id outside the Int16
        /// range.
        /// </summary>
        public Int16 iExtraId(Int16 iItemId, int iMealCode)
        {
            if (this.lstExtraId == null)
                this.Fill(iItemId);
            int i = this.lstCodesId.IndexOf(iMealCode);
            if (i > -1)
                return Convert.ToInt16(this.lstExtraId[i]);
            return 0;
        }
    }

    public class CRptDining_Meal
    {
        public int iAdults;
        public int iChilds;
        public int iInfants;

        public Dictionary<int, CRoomMealSeat> Seats = new Dictionary<int, CRoomMealSeat>();
    }

    public class CRptDining_Segment
    {
        public int iSalesSegment;

        public Dictionary<DateTime, List<CRptDining_Meal>> Meals = new Dictionary<DateTime, List<CRptDining_Meal>>();

        /// <summary>
        /// Returns one summed meal for each position in the first date's list, adding that position
        /// across every date; two dates with 3 meals each give 3 totals. First throws on an empty
        /// Meals, and indexing throws on a date whose list is shorter than the first.
        /// </summary>
        public List<CRptDining_Meal> Totals
        {
            get
            {
                DateTime oFirstDate = Convert.ToDateTime("2001-01-01");
                oFirstDate = this.Meals.First().Key;
                List<CRptDining_Meal> lst = new List<CRptDining_Meal>();
                for (int m = 0; m < this.Meals[oFirstDate].Count; m++)
                {
                    CRptDining_Meal oMeal = new CRptDining_Meal();
                    lst.Add(oMeal);
                    foreach (List<CRptDining_Meal> lstMeals in this.Meals.Values)
                    {
                        oMeal.iAdults += lstMeals[m].iAdults;
                        oMeal.iChilds += lstMeals[m].iChilds;
                        oMeal.iInfants += lstMeals[m].iInfants;
                    }
                }
                return lst;
            }
        }
    }

    public class CRptDiningForcast
    {
        public Dictionary<int, CRptDining_Segment> Lines = new Dictionary<int, CRptDining_Segment>();

        /// <summary>
        /// Gives one entry per segment, in dictionary enumeration order, summing every meal of
        /// every date in it. A segment with 2 dates of 3 meals each collapses into one total of all
        /// 6.
        /// </summary>
        public List<CRptDining_Meal> Totals
        {
            get
            {
                List<CRptDining_Meal> lst = new List<CRptDining_Meal>();
                foreach (CRptDining_Segment oLine in this.Lines.Values)
                {
                    CRptDining_Meal oMeal = new CRptDining_Meal();
                    lst.Add(oMeal);
                    foreach (KeyValuePair<DateTime, List<CRptDining_Meal>> keyValue in oLine.Meals)
                    {
                        foreach (CRptDining_Meal oMealToSum in keyValue.Value)
                        {
                            oMeal.iAdults += oMealToSum.iAdults;
                            oMeal.iChilds += oMealToSum.iChilds;
                            oMeal.iInfants += oMealToSum.iInfants;
                        }
                    }
                }
                return lst;
            }
        }
    }

    public class CMealTimingLine : BCMealTimingLine
    {
        /// <summary>
        /// Hands the save to the database interface, passing this line and its position on the
        /// list, and returns that call's result.
        /// </summary>
        public bool InsUpd(BCDBInterface _DBInterface, int iIndexOnList)
        {
            return _DBInterface.InsUpdAddsMealsTiming(this, iIndexOnList);
        }
    }
}
