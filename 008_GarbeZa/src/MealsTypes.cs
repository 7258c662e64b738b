/*
 * Builds the ordered list of meal column headers for one item and finds a meal's column in that
 * list. Fill rebuilds lstMealsHeader: first fixed Breakfast, Lunch and Dinner headers in an order
 * set by the report type, then extra headers read from ItemExtrasPriceList. GetMealTypeIndex reads
 * that same list, so Fill must run first. CDinningRoomRpt_DateNode pairs a report date with a list
 * of values.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Collections;
using EZMisc;


namespace GarbeZa
{
    // General Class for Meals Header
    public class CMealsTypes
    {
        /// <summary>
        /// The position of each header here is the column index that GetMealTypeIndex returns.
        /// </summary>
        public ArrayList lstMealsHeader;   // List of CMealHeader entities
         

        public void Fill(short iItemId, EZdb.CMdb mdb, eLang_t eLang, System.DateTime dtDate, eRpt_t eRpt)
        {
            // Starts a fresh list so that repeated calls do not add to the headers from an earlier
            // call.
            lstMealsHeader = new ArrayList();
            
            try
            {
                // Keeps one connection open across the several queries; the finally block turns
                // this off again.
                mdb.bKeepConnOpen = true;
            
                CMealHeader header;

               // Take What meals inlcuded in this timetable
                string sQ = "select sum(case when bBreakFastInclude = 1 then 1 else 0 end) as iBreakFastInclude, sum(case when bLunchInclude = 1 then 1 else 0 end) as iLunchInclude, sum(case when bDinnerInclude = 1 then 1 else 0 end) as iDinnerInclude from PriceLevels where (bBreakFastInclude = 1 or bLunchInclude = 1 or bDinnerInclude = 1) and iItemId = @iItemId";
                sQ = sQ.Replace("@iItemId", iItemId.ToString());

                DataSet dsPL = mdb.ds(sQ);

                try
                {
                    // Crosstab reports order the columns Breakfast, Lunch, Dinner. Other reports
                    // use Lunch, Dinner, then Breakfast labelled for the next day, so Lunch is 0,
                    // Dinner is 1 and Breakfast is 2.
                    if (eRpt == eRpt_t.CROSSTABULATION)
                    {
                        header = new CMealHeader();
                        header.iExtraType = (int)SQe.ItemExtraType.BreakFast;
                        header.iExtraId = 0;
                        header.sDesc = mdb.Translate("Breakfast", eLang);
                        lstMealsHeader.Add(header);

                        header = new CMealHeader();
                        header.iExtraType = (int)SQe.ItemExtraType.Lunch;
                        header.iExtraId = 0;
                        header.sDesc = mdb.Translate("Lunch", eLang);
                        lstMealsHeader.Add(header);

                        header = new CMealHeader();
                        header.iExtraType = (int)SQe.ItemExtraType.Dinner;
                        header.iExtraId = 0;
                        header.sDesc = mdb.Translate("Dinner", eLang);
                        lstMealsHeader.Add(header);
                    }
                    else
                    {
                        header = new CMealHeader();
                        header.iExtraType = (int)SQe.ItemExtraType.Lunch;
                        header.iExtraId = 0;
                        header.sDesc = mdb.Translate("Lunch", eLang);
                        lstMealsHeader.Add(header);

                        header = new CMealHeader();
                        header.iExtraType = (int)SQe.ItemExtraType.Dinner;
                        header.iExtraId = 0;
                        header.sDesc = mdb.Translate("Dinner", eLang);
                        lstMealsHeader.Add(header);

                        header = new CMealHeader();
                        header.iExtraType = (int)SQe.ItemExtraType.BreakFast;
                        header.iExtraId = 0;
                        header.sDesc = mdb.Translate("Breakfast", eLang) + " " + mdb.Translate("For tommorow", eLang);
                        lstMealsHeader.Add(header);
                    }
                }
                catch
                {
                }

                // Only extra types above 0 and below 5 are read, ordered by iSort and then
                // iExtraId.
                sQ = "SELECT iExtraType, iExtraId, sDesc from ItemExtrasPriceList where iItemId = @iItemId and iExtraType > 0 and iExtraType < 5 Order By iSort, iExtraId";
                sQ = sQ.Replace("@iItemId", iItemId.ToString());
                DataSet dsIE = mdb.ds(sQ);
                for (int i = 0; i < dsIE.Tables[0].Rows.Count; i++)
                {
                    Int16 iExtraType = System.Convert.ToInt16(dsIE.Tables[0].Rows[i]["iExtraType"]);
                    Int16 iExtraId = System.Convert.ToInt16(dsIE.Tables[0].Rows[i]["iExtraId"]);
                    string sDesc = dsIE.Tables[0].Rows[i]["sDesc"].ToString();
                    // Breakfast extras get the same next-day suffix as the fixed Breakfast header.
                    if (iExtraType == (int)SQe.ItemExtraType.BreakFast) sDesc += " " + mdb.Translate("For tommorow", eLang);

                    // Check if exist on list
                    bool bFound = false;
                    // Types up to Dinner are skipped when a header of that type already exists.
                    // Larger types never search the list, so each such row adds its own header,
                    // keyed by iExtraId.
                    if (iExtraType <= (int)SQe.ItemExtraType.Dinner)
                    {
                        for (int k = 0; !bFound && k < lstMealsHeader.Count; k++)
                            bFound = iExtraType == ((CMealHeader)(lstMealsHeader[k])).iExtraType;
                    }

                    if (!bFound)
                    {
                        header = new CMealHeader();
                        header.iExtraType = iExtraType;
                        header.iExtraId = iExtraId;
                        header.sDesc = sDesc;
                        lstMealsHeader.Add(header);
                    }
                }
            }
            catch
            {
            }
            finally
            {
                // Runs after success or failure. The catch blocks swallow errors, so a failed
                // query can leave the list partly filled or empty.
                mdb.bKeepConnOpen = false;

            }
        }
        // Get the Index in ArrayList of provide Meal
        public int GetMealTypeIndex(Int16 iExtraType, Int16 iExtraId)
        {
            // Initial value
            int iIndex = -1;
            bool bFound = false;

            // Standard meals match on type alone, and the id is ignored; Special meals must match
            // both type and id. For example, in a non-crosstab report Dinner with any id gives 1.
            // A type above Dinner that is not Special never matches.
            for (int i = 0; !bFound && i < lstMealsHeader.Count; i++)
            {
                // Set before the test, so that when a match ends the loop it holds the matching
                // position.
                iIndex = i;
                CMealHeader header = (CMealHeader)(lstMealsHeader[i]);
                    
                // Check exact match
                bFound = (iExtraType <= (int)SQe.ItemExtraType.Dinner && header.iExtraType == iExtraType);
                // Check Special Meal
                if (!bFound)
                    bFound = (iExtraType == (int)SQe.ItemExtraType.Special && header.iExtraType == iExtraType && header.iExtraId == iExtraId);

            }
            // Without this check, a miss would return the last index scanned instead of -1.
            if (!bFound) return -1;
            return iIndex;
        }
    }

    // Special Dinning Room Report Class
    public class CDinningRoomRpt_DateNode
    {
        /// <summary>
        /// Pairs one report date with its values; nothing here fixes the element type of lstValues.
        /// </summary>
        public DateTime dtDate;
        public ArrayList lstValues;
    }

 
}
