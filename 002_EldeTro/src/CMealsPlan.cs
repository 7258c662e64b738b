/*
 * Holds the meal-plan lines of one reservation line, saves them one at a time through the database
 * interface, and converts them to and from a single "~"-joined string.
 */
using System;
using System.Collections;

namespace EldeTro
{
    public class CMealsPlan
    {
        private BCDBInterface _DBInterface;

        public BCDBInterface DBInterface
        {
            // Replaces the interface that InsUpd saves through.
            set { _DBInterface = value; }
        }

        public ArrayList lst;
        public Int16 iItemId;
        public Int32 iReservationsLineId;
        public DateTime dtStart;
        
        public CMealsPlan(BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
            lst = new ArrayList();
        }

        /// <summary>
        /// Stamps each line with this plan's item id and reservation-line id before saving it.
        /// Lines with a negative iMeals are skipped, the loop stops at the first save that returns
        /// 0 or less, and an empty list returns true.
        /// </summary>
        public bool InsUpd()
        {
            bool bRv = true;

            for (int i = 0; bRv && i < lst.Count; i++)
            {
                CMealPlanLine mpl = (CMealPlanLine)lst[i];
                if (mpl.iMeals >= 0)
                {
                    mpl.iItemId = iItemId;
                    mpl.iReservationsLineId = iReservationsLineId;
                    bRv = _DBInterface.InsUpdMealsPlan(iItemId, mpl) > 0;
                }
            }


            return bRv;
        }

        public override string ToString()
        {
            string sRv = "";
            
            for (int i = 0; i < lst.Count;i++)
            {
                CMealPlanLine mpl = (CMealPlanLine)lst[i];
                // The "~" separator goes before every line except the first, which matches the
                // split in FromString.
                if (i > 0) sRv += "~";

                sRv += mpl.ToString();

            }   

            return sRv;
        }

        /// <summary>
        /// Replaces lst with a new list, so references to the old one are not updated. An empty
        /// string produces an empty list.
        /// </summary>
        public void FromString(string s)
        {
            string []sA = s.Split(Convert.ToChar("~"));
            
            lst = new ArrayList();
            if (s.Length == 0) return;
            for (int i = 0; i < sA.Length; i++)
            {
                CMealPlanLine mpl = new CMealPlanLine();
                mpl.FromString(sA[i]);
                lst.Add(mpl);
            }
        }
    }
}
