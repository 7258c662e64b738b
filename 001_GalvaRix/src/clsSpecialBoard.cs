/*
 * Holds one special board and its meals, and converts it to and from a delimited string. Two input
 * forms are read. One is a '#' form, id#desc#shortDesc#active#mealCount#meals. The other is an
 * older '~' form, id~desc~shortDesc~meal~meal..., which has no active flag. Each meal is
 * extraId^extraType^mealFlag, and meals are joined by '~'. Writing always produces the '#' form.
 */
using System;
using System.Collections;

namespace GalvaRix
{

	//iMealFlag:
	//flag:
	//tomorrow = 1
	//today = 0


	public class CMealParams
	{
		public short iExtraType;
		public short iExtraId;
		public short iMealFlag; 

		public CMealParams()
		{

		}
	}
	/// <summary>
	/// Summary description for Special Boards.
	/// </summary>
	public class CSpecialBoard
	{
	
		
		public short iBoardId=0;
		public string sBoardDesc;
		public string sBoardShortDesc;

		/// <summary>
		/// aMeals holds CMealParams items, and readers cast each element back to that type.
		/// </summary>
		public ArrayList aMeals = new ArrayList();
        public bool bActive = true;

        /// <summary>
        /// Chooses the form by whether the string contains '#'. Header fields are parsed without a
        /// catch, so a short or non-numeric header throws to the caller. Each meal is parsed in its
        /// own try, so a malformed meal is skipped. Meals are appended to aMeals without clearing
        /// it.
        /// </summary>
        public void FromString(string sValue)
        {
            if (sValue.Contains("#"))
            {
                string[] asValue = sValue.Split(Convert.ToChar("#"));
                int iPos = 0;

                iBoardId = Convert.ToInt16(asValue[iPos++].ToString());
                sBoardDesc = asValue[iPos++].ToString();
                sBoardShortDesc = asValue[iPos++].ToString();
                // bActive is true only when the field equals bool's text "True"; any other text
                // reads as false.
                bActive = asValue[iPos++].ToString() == true.ToString();
                // Only the first iMealCount '~' pieces are read. If the count is larger than the
                // pieces present, the missing ones are skipped through the catch.
                int iMealCount = Convert.ToInt16(asValue[iPos++].ToString());
                string[] asMeals = asValue[iPos++].Split(Convert.ToChar("~"));
                for (int i = 0; i < iMealCount; i++)
                {
                    try
                    {
                        string[] as2 = asMeals[i].Split('^');

                        CMealParams Item = new CMealParams();

                        Item.iExtraId = Convert.ToInt16(as2[0]);
                        Item.iExtraType = Convert.ToInt16(as2[1]);
                        Item.iMealFlag = Convert.ToInt16(as2[2]);

                        aMeals.Add(Item);
                    }
                    catch { }
                }
            }
            else
            {
                // The older form has no active field, so bActive keeps its initial true, and every
                // piece after the third is a meal.
                string[] asValue = sValue.Split(Convert.ToChar("~"));

                iBoardId = Convert.ToInt16(asValue[0].ToString());
                sBoardDesc = asValue[1].ToString();
                sBoardShortDesc = asValue[2].ToString();


                for (int i = 0; i < asValue.Length - 3; i++)
                {
                    try
                    {
                        string[] as2 = asValue[i + 3].Split('^');

                        CMealParams Item = new CMealParams();

                        Item.iExtraId = Convert.ToInt16(as2[0]);
                        Item.iExtraType = Convert.ToInt16(as2[1]);
                        Item.iMealFlag = Convert.ToInt16(as2[2]);

                        aMeals.Add(Item);
                    }
                    catch { }
                }
            }
        }
        //iMealFlag:
        //flag:
        //tomorrow = 1
        //today = 0
	
        public override string ToString()
        {
            // The '~' string built first is overwritten below, so only the '#' form is returned. A
            // description containing '#' or '@' would not read back as one field.
            string sBuild = iBoardId.ToString() + "~"
                + sBoardDesc + "~"
                + sBoardShortDesc;

            for (int i = 0; aMeals != null && i < aMeals.Count; i++)
            {
                
                CMealParams cMealsParams = (CMealParams)aMeals[i];
                sBuild += "~" + cMealsParams.iExtraId.ToString() + "^" + cMealsParams.iExtraType.ToString() + "^" + cMealsParams.iMealFlag.ToString();
            }

            sBuild = iBoardId.ToString() + "#"
                       + sBoardDesc + "#"
                       + sBoardShortDesc + "#"
                       + bActive.ToString();
            // iCountj ends equal to aMeals.Count, or 0 when aMeals is null, and is written as the
            // meal count that FromString relies on.
            int iCountj = 0;
            for (int j = 0; aMeals != null && j < aMeals.Count; j++)
            {
                iCountj++;
            }
            sBuild += "#" + iCountj.ToString() + "#";

            for (int i = 0; aMeals != null && i < aMeals.Count; i++)
            {

                
                CMealParams cMealsParams = (CMealParams)aMeals[i];
                sBuild += (i > 0 ? "~" : "") + cMealsParams.iExtraId.ToString() + "^" + cMealsParams.iExtraType.ToString() + "^" + cMealsParams.iMealFlag.ToString();
            }

            return sBuild;
        }

	}


}
