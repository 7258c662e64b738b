/*
 * Builds a per-day board plan for one item and derives a meal count grid from it. Click creates a
 * CMealsPlan, lets User.MealsPlan supply or reject a stored plan, and then resizes the returned
 * plan or rebuilds it from night prices or the date range. It shows the result through User.Select
 * and saves it with User.Update when Select returns true. Meals lazily fills the meal-type table
 * and aDays, counting one adult per meal per day from each plan line's explicit bits, its board
 * bits or its special board. ThePlan must be set before Meals or MealsCodes is read, because both
 * read it on first access.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using types = RalteRia.Data.Types;

using EldeTro;

namespace GalvaRix.RoomsBoard
{
    public class MealsPlan
    {
        /// <summary>
        /// These are lazily filled caches. Meals, and with it aDays, is built only once, so
        /// changing ThePlan after the first Meals access leaves the grid as it was.
        /// </summary>
        private CMealsTypes _Meals;
        private CMealsCodes _MealsCodes;
        private CMealsPlan _ThePlan;
        private CSpecialBoards _SpecialBoards;

        public IMealsPlan User { get; set; }
        public BCDBInterface Data { get; set; }

        public void Click()
        {
            DateTime dtStart =User.Start;
            short iLength;

            TimeSpan ts = User.Checkout - dtStart;
            // Counts nights, and the plan holds iLength + 1 lines, the extra one for the checkout
            // day. Example: start day 1, checkout day 4 gives 3 nights and 4 lines.
            iLength = (short)ts.Days;

            ThePlan = new CMealsPlan(Data);
            ThePlan.dtStart = dtStart;
            ThePlan.iItemId = User.ItemId;
            var mp = User.MealsPlan(this.ThePlan);
            ThePlan = mp.Item1;

            // A status of 0 keeps the returned plan and fits it to the stay length. Any other
            // status discards its lines and builds a fresh plan.
            if (mp.Item2 == 0)
            {
                // Example: a 6-line plan for a 3-night stay loses its last 2 lines. A 2-line plan
                // gains lines with index 2 and 3. Either change is written back through SetValue.
                if (iLength + 1 < ThePlan.lst.Count)
                {
                    while (iLength + 1 < ThePlan.lst.Count)
                    {
                        ThePlan.lst.RemoveAt(ThePlan.lst.Count - 1);
                    }
                    User.SetValue(ThePlan.ToString());
                }
                else if (iLength + 1 > ThePlan.lst.Count)
                {
                    while (iLength + 1 > ThePlan.lst.Count)
                    {
                        CMealPlanLine l = new CMealPlanLine();
                        l.iIndex = Convert.ToInt16(ThePlan.lst.Count);
                        l.eBoardBase = User.Board;
                        // A value of -1 marks a line with no explicit meal selection, so Meals
                        // derives its meals from eBoardBase instead.
                        l.iMeals = l.iPrevMeals = -1;
                        ThePlan.lst.Add(l);
                    }
                    User.SetValue(ThePlan.ToString());
                }

                // Lines whose board was left to the price level take the user's board.
                for (int i = 0; i < ThePlan.lst.Count; i++)
                {
                    CMealPlanLine l = (CMealPlanLine)ThePlan.lst[i];
                    if (l.eBoardBase == eBoardBase_t.NotSet_ByPriceLevel)
                    {
                        l.eBoardBase = User.Board;
                    }
                }
            }
            else
            {
                ThePlan.iItemId = User.ItemId;
                ThePlan.iReservationsLineId = User.ReservationsLineId;
                ThePlan.lst = new ArrayList();
                // Night prices give one line per night, falling back to the user's board where the
                // price leaves it unset. A final RoomOnly line for the checkout day is then added.
                if (User.NightsPrice != null)
                {
                    for (int i = 0; User.NightsPrice != null && User.NightsPrice.lst != null && i < User.NightsPrice.lst.Count; i++)
                    {
                        CResNightPrice rnp = (CResNightPrice)User.NightsPrice.lst[i];
                        CMealPlanLine l = new CMealPlanLine();
                        l.iIndex = Convert.ToInt16(i);
                        l.eBoardBase = rnp.eBoardBase == eBoardBase_t.NotSet_ByPriceLevel ? User.Board : rnp.eBoardBase;
                        l.iMeals = l.iPrevMeals = -1;
                        ThePlan.lst.Add(l);
                    }
                    CMealPlanLine l2 = new CMealPlanLine();
                    l2.iIndex = Convert.ToInt16(User.NightsPrice.lst.Count);
                    l2.eBoardBase = eBoardBase_t.RoomOnly;
                    l2.iMeals = l2.iPrevMeals = -1;
                    ThePlan.lst.Add(l2);
                }
                else
                {
                    for (DateTime dt = dtStart; dt <= User.Checkout; dt = dt.AddDays(1))
                    {
                        CMealPlanLine l = new CMealPlanLine();
                        TimeSpan ts1 = dt - dtStart;
                        l.iIndex = (short)(ts1.Days);
                        eBoardBase_t eOption = User.RoomBoard(User.Board);

                        l.eBoardBase = dt == User.Checkout ? eBoardBase_t.RoomOnly : eOption;
                        l.iMeals = l.iPrevMeals = -1;
                        ThePlan.lst.Add(l);
                    }
                }
            }

            // Select receives this object, so it can read Meals and aDays. Only a true result
            // saves the plan.
            if (User.Select(this))
            {
                User.Update(ThePlan);
            }
        }

        public CMealsTypes Meals
        {
            get
            {
                if (_Meals == null)
                {
                    _Meals = new CMealsTypes();
                    _Meals.Fill(User.ItemId, Data, User.Lang, EldeTro.dt.Now(), eRpt_t.Kitchen);
                    // One grid row is made per plan line, with one CRoomMeal per meal header, so
                    // the index from GetMealTypeIndex addresses the matching header column.
                    aDays = Array.CreateInstance(typeof(CDinningRoomRpt2_Line), ThePlan.lst.Count);

                    for (int j = 0; j < ThePlan.lst.Count; j++)
                    {
                        CDinningRoomRpt2_Line day = new CDinningRoomRpt2_Line();
                        day.aaMeals = new List<CRoomMeal>();
                        for (int i = 0; i < _Meals.lstMealsHeader.Count; i++)
                        {
                            day.aaMeals.Add(new CRoomMeal());
                        }
                        aDays.SetValue(day, j);
                    }

                    int k;
                    CDinningRoomRpt2_Line o;
                    CMealPlanLine l;
                    for (int i = 0; i < ThePlan.lst.Count; i++)
                    {
                        o = (CDinningRoomRpt2_Line)aDays.GetValue(i);
                        l = (CMealPlanLine)ThePlan.lst[i];
                        // Explicit selections are read as bits: bit 2 counts meal type 1, bit 4
                        // type 2 and bit 8 type 3, all on the same day.
                        if (l.iMeals > -1)
                        {
                            if ((l.iMeals & 2) > 0)
                            {
                                o = (CDinningRoomRpt2_Line)aDays.GetValue(i);
                                k = _Meals.GetMealTypeIndex(1, 0);
                                o.aaMeals[k].iAdults += 1;
                            }
                            if ((l.iMeals & 4) > 0)
                            {
                                o = (CDinningRoomRpt2_Line)aDays.GetValue(i);
                                k = _Meals.GetMealTypeIndex(2, 0);
                                o.aaMeals[k].iAdults += 1;
                            }
                            if ((l.iMeals & 8) > 0)
                            {
                                o = (CDinningRoomRpt2_Line)aDays.GetValue(i);
                                k = _Meals.GetMealTypeIndex(3, 0);
                                o.aaMeals[k].iAdults += 1;
                            }
                            for (int j = 0; j < MealsCodes.lstExtraId.Count; j++)
                            {
                                int iExtraId = Convert.ToInt32(MealsCodes.lstExtraId[j]);
                                int iCode = Convert.ToInt32(MealsCodes.lstCodesId[j]);
                                // Each extra code tests bit 2^iCode and counts meal type (4,
                                // iExtraId). Example: code 5 tests bit 32.
                                if ((l.iMeals & Convert.ToInt32(Math.Pow(2, iCode))) > 0)
                                {
                                    o = (CDinningRoomRpt2_Line)aDays.GetValue(i);
                                    k = _Meals.GetMealTypeIndex(Convert.ToInt16(4), Convert.ToInt16(iExtraId));
                                    o.aaMeals[k].iAdults += 1;
                                }
                            }
                        }
                        else if((int)l.eBoardBase < 20)
                        {
                            if(((int)l.eBoardBase & 2) > 0 && i+1 < this.aDays.Length)
                            {
                                o = (CDinningRoomRpt2_Line)aDays.GetValue(i + 1);
                                k = _Meals.GetMealTypeIndex(1, 0);
                                o.aaMeals[k].iAdults += 1;
                            }
                            if (((int)l.eBoardBase & 4) > 0 && i+1 < this.aDays.Length)
                            {
                                o = (CDinningRoomRpt2_Line)aDays.GetValue(i + 1);
                                k = _Meals.GetMealTypeIndex(2, 0);
                                o.aaMeals[k].iAdults += 1;
                            }
                            if (((int)l.eBoardBase & 8) > 0)
                            {
                                o = (CDinningRoomRpt2_Line)aDays.GetValue(i);
                                k = _Meals.GetMealTypeIndex(3, 0);
                                o.aaMeals[k].iAdults += 1;
                            }
                        }
                        else
                        {
                            // Higher board values are looked up as special boards. Any exception
                            // is swallowed, so that line keeps only what was counted before the
                            // failure.
                            try
                            {
                                CSpecialBoard special = this.SpecialBoards.GetBoard((Int16)l.eBoardBase);
                                if(special != null && special.aMeals.Count > 0)
                                {
                                    for(Int16 j = 0; j < special.aMeals.Count; j++)
                                    {
                                        var mpm = special.aMeals[j];
                                        var itr = (CMealParams)mpm;
                                        
                                        try
                                        {
                                            // Meals flagged Tomorrow go to the next row and are
                                            // skipped on the last line; all other meals go to the
                                            // current row.
                                            if(itr.iMealFlag == Convert.ToInt16(BCSpecialBoards.eMealFlag_t.Tomorrow))
                                            {
                                                if (i + 1 >= this.aDays.Length)
                                                    continue;
                                                o = (CDinningRoomRpt2_Line)aDays.GetValue(i + 1);
                                            }
                                            else
                                                o = (CDinningRoomRpt2_Line)aDays.GetValue(i);
                                        }
                                        catch
                                        {
                                            o = (CDinningRoomRpt2_Line)aDays.GetValue(i + 1);
                                        }
                                        k = _Meals.GetMealTypeIndex(itr.iExtraType, itr.iExtraId);
                                        o.aaMeals[k].iAdults += 1;
                                    }
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                }
                return _Meals;
            }

        }

        /// <summary>
        /// Holds one CDinningRoomRpt2_Line per plan line. Reading Meals fills it first, so read it
        /// only after Meals.
        /// </summary>
        public Array aDays { get; set; }

        public CMealsCodes MealsCodes
        {
            get
            {
                if (_MealsCodes == null)
                {
                    _MealsCodes = new CMealsCodes(Data);
                    // Filled for ThePlan's item, so ThePlan must be assigned before the first
                    // access.
                    _MealsCodes.Fill(ThePlan.iItemId);
                }
                return _MealsCodes;
            }
        }

        public CMealsPlan ThePlan
        {
            get { return _ThePlan; }
            set
            {
                _ThePlan = value;
            }
        }

        private CSpecialBoards SpecialBoards
        {
            get
            {
                if (_SpecialBoards == null)
                {
                    // Keyed by User.ItemId, not by ThePlan.iItemId, and built once on first use.
                    _SpecialBoards = new CSpecialBoards(User.ItemId, Data);
                }
                return _SpecialBoards;
            }
        }

    }
}
