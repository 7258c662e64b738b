/*
 * Holds a digit cipher and the data shapes of a dining-room meal report. EzEncryptor moves each
 * decimal digit forward through a fixed seed by a salt-derived shift and reverses it; its soft
 * pair keeps the output digit-only. CMealsTypes builds the ordered list of meal columns from the
 * database, and GetMealTypeIndex finds a meal's column in that list, so Fill must run first.
 * Report lines hold per-meal counts in CRoomMeal, optionally split by seat, and
 * CRptDinningRoom_SingleMeal_Seat sums those counts for one seat. CSpecialBoards loads board
 * definitions through an item parameter and turns them into key/text list items.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using EldeTro;
using RalteRia.Data;

namespace GalvaRix
{
    /// <summary>
    /// Each method handles one character at a time, so output length equals input length. A
    /// negative salt makes every method return an empty string, and ToSalt first shrinks the salt
    /// below the seed length.
    /// </summary>
    public class EzEncryptor
    {
        /// <summary>
        /// 
        /// תוכנה שמצפינה 
        /// כל תו לפי פתח מסוים
        /// 
        /// </summary>
        public string EncryptDigits(string Text, int Salt)
        {
            if (Salt < 0)
            {
                return string.Empty;
            }

            string sSeed = "8QC6RFXH7J2LM5WPBESTUVOGYZ1K34NDIA90";
            // Salt 100 becomes 100 / 36 = 2 here, so different salts can give the same shift.
            Salt = ToSalt(Salt, sSeed.Length);
            string sReturn = string.Empty;

            for (int i = 0; i < Text.Length; i++)
            {
                int iTmp = Convert.ToInt16(Text[i].ToString());

                // Stepping one place at a time with the wrap below equals adding Salt modulo the
                // seed length, so the index never passes 35.
                for (int j = 0; j < Salt; j++)
                {
                    iTmp++;
                    if (iTmp >= sSeed.Length)
                    {
                        iTmp = 0;
                    }
                }
                sReturn += sSeed[iTmp].ToString();
            }

            return sReturn;
        }

        /// <summary>
        /// Reverses EncryptDigits for the same Salt: for each character it counts how many steps
        /// forward from sSeed[Salt] the character sits, and that count is the digit.
        /// </summary>
        public string DecryptDigits(string Code, int Salt)
        {
            if (Salt < 0)
            {
                return string.Empty;
            }

            string sSeed = "8QC6RFXH7J2LM5WPBESTUVOGYZ1K34NDIA90";
            Salt = ToSalt(Salt, sSeed.Length);
            string sReturn = string.Empty;
            int iSalt;

            for (int i = 0; i < Code.Length; i++)
            {
                string sCode = Code[i].ToString();
                iSalt = Salt;

                int j = 0;
                // Scans at most ten positions, because encryption only lands on digits 0 to 9 past
                // the salt. A character not found within them empties the whole result, not just
                // that digit. With Salt 3, sSeed[5] is found after two steps and gives 2.
                while (true)
                {
                    if (j > 9)
                    {
                        return string.Empty;
                    }
                    // The wrap comes before indexing because iSalt++ can reach the seed length
                    // when the salt is near its end.
                    if (iSalt >= sSeed.Length)
                    {
                        iSalt = 0;
                    }
                    string sSeedTmp = sSeed[iSalt].ToString();
                    if (sCode == sSeedTmp)
                    {
                        break;
                    }

                    iSalt++;
                    j++;
                }

                sReturn += j.ToString();
            }

            return sReturn;
        }

        /// <summary>
        /// Same shift as EncryptDigits over a ten-character seed, so the output is digits only: d
        /// becomes sSeed[(d + Salt) mod 10], and with Salt 7 the digit 5 maps to sSeed[2].
        /// </summary>
        public string SoftlyEncryptDigits(string Text, int Salt)
        {
            if (Salt < 0)
            {
                return string.Empty;
            }
            string sSeed = "8672513490";

            Salt = ToSalt(Salt, sSeed.Length);
            string sReturn = string.Empty;

            for (int i = 0; i < Text.Length; i++)
            {
                int iTmp = Convert.ToInt16(Text[i].ToString());

                for (int j = 0; j < Salt; j++)
                {
                    iTmp++;
                    if (iTmp >= sSeed.Length)
                    {
                        iTmp = 0;
                    }
                }
                sReturn += sSeed[iTmp].ToString();
            }

            return sReturn;
        }
        /// <summary>
        /// Inverse of SoftlyEncryptDigits. The ten-step scan covers the whole seed, so it returns
        /// empty only for a character that is not in the seed.
        /// </summary>
        public string SoftlyDecryptDigits(string Code, int Salt)
        {
            if (Salt < 0)
            {
                return string.Empty;
            }
            string sSeed = "8672513490";

            Salt = ToSalt(Salt, sSeed.Length);
            string sReturn = string.Empty;
            int iSalt;

            for (int i = 0; i < Code.Length; i++)
            {
                string sCode = Code[i].ToString();
                iSalt = Salt;

                int j = 0;
                while (true)
                {
                    if (j > 9)
                    {
                        return string.Empty;
                    }
                    if (iSalt >= sSeed.Length)
                    {
                        iSalt = 0;
                    }
                    string sSeedTmp = sSeed[iSalt].ToString();
                    if (sCode == sSeedTmp)
                    {
                        break;
                    }

                    iSalt++;
                    j++;
                }

                sReturn += j.ToString();
            }

            return sReturn;
        }

        /// <summary>
        /// Brings the salt below Length by repeated integer division, not by remainder. With Length
        /// 10, 25 gives 2, and 100 gives 10 and then 1. Values already below Length, including 0,
        /// come back unchanged.
        /// </summary>
        private int ToSalt(int Salt, int Length)
        {
            while (Salt >= Length)
            {
                Salt = Salt / Length;
            }

            return Salt;
        }
    }
    public  class CRoomMealLines
    {
        public int iAdults;
        public int iChilds;

        public int iReservationsLineId;
        public int iAddsLineId;

        public Int16 iExtraId;
    }

    /// <summary>
    /// Diner counts for one meal of a report line. The _IncludeInPrice counts sit beside the
    /// totals, and Seats, keyed by seat id, replaces the totals when
    /// CRptDinningRoom_SingleMeal_Seat.Total sums one seat.
    /// </summary>
    public class CRoomMeal
    {
        public RalteRia.Data.Types.eExtraType_t eExtraType;
        public short iAdults;
        public short iChilds;
        public short iInfants;

        public short iAdults_IncludeInPrice;
        public short iChilds_IncludeInPrice;
        public short iInfants_IncludeInPrice;

        /// <summary>
        /// Untyped list; the CDinningRoomRpt2_Line copy constructor gives a copy a new empty list
        /// rather than these entries.
        /// </summary>
        public ArrayList lstLines;
        public string sRemark = "";

        /// <summary>
        /// Each meal starts with its own empty dictionary, but the CDinningRoomRpt2_Line copy
        /// constructor points the copy at this same dictionary. Seat changes made through a copy
        /// therefore show in the source too.
        /// </summary>
        public Dictionary<short, CRoomMealSeat> Seats = new Dictionary<short, CRoomMealSeat>();
    }

    public class CRoomMealSeat
    {
        public short iAdults;
        public short iChilds;
        public short iInfants;
    }

    public class CKitchenRemark
    {
        public DateTime dtDate;
        public int iOrderId;
        public int iClientId;
        public string sFullName;
        public string sRemark;

        public CKitchenRemark()
        {
        }

        public CKitchenRemark(DateTime a_dtDate, int a_iOrderId, int a_iClientId, string a_sFullName, string a_sRemark)
        {
            dtDate = a_dtDate;
            iOrderId = a_iOrderId;
            iClientId = a_iClientId;
            sFullName = a_sFullName;
            sRemark = a_sRemark;
        }
    }

    public class CMealHeader
    {
        public Int16 iExtraType;
        public Int16 iExtraId;
        public string sDesc;

        public int iTotalAdults;
        public int iTotalChilds;
    }

    public class CMealsTypes
    {
        public List<CMealHeader> lstMealsHeader;

        /// <summary>
        /// Rebuilds lstMealsHeader from scratch: first the three default meal columns, in an order
        /// that depends on eRpt, then the meals that are not included in the price. Every failure
        /// is swallowed, so after an exception the list keeps whatever columns were added before
        /// it, possibly none.
        /// </summary>
        public void Fill(Int16 iItemId, BCDBInterface _DBInterface, eLang_t eLang, DateTime dtDate, eRpt_t eRpt)
        {
            lstMealsHeader = new List<CMealHeader>();

            eLang_t eLangTmp = eLang;

            try
            {
                CMealHeader oMealHeader;

                DataSet dsTmp = _DBInterface.dsMeals_InPrice(iItemId);
                try
                {
                    // For TodayTommorow the order is breakfast, lunch, dinner. For any other
                    // report it is lunch, dinner, then breakfast labelled as being for the next
                    // day, so the column index of a type depends on eRpt.
                    if (eRpt == eRpt_t.TodayTommorow)
                    {
                        oMealHeader = new CMealHeader();
                        oMealHeader.iExtraType = 1;
                        oMealHeader.iExtraId = 0;
                        oMealHeader.sDesc = _DBInterface.Translate("Breakfast", eLangTmp);
                        lstMealsHeader.Add(oMealHeader);

                        oMealHeader = new CMealHeader();
                        oMealHeader.iExtraType = 2;
                        oMealHeader.iExtraId = 0;
                        oMealHeader.sDesc = _DBInterface.Translate("Lunch", eLangTmp);
                        lstMealsHeader.Add(oMealHeader);

                        oMealHeader = new CMealHeader();
                        oMealHeader.iExtraType = 3;
                        oMealHeader.iExtraId = 0;
                        oMealHeader.sDesc = _DBInterface.Translate("Dinner", eLangTmp);
                        lstMealsHeader.Add(oMealHeader);
                    }
                    else
                    {
                        oMealHeader = new CMealHeader();
                        oMealHeader.iExtraType = 2;
                        oMealHeader.iExtraId = 0;
                        oMealHeader.sDesc = _DBInterface.Translate("Lunch", eLangTmp);
                        lstMealsHeader.Add(oMealHeader);

                        oMealHeader = new CMealHeader();
                        oMealHeader.iExtraType = 3;
                        oMealHeader.iExtraId = 0;
                        oMealHeader.sDesc = _DBInterface.Translate("Dinner", eLangTmp);
                        lstMealsHeader.Add(oMealHeader);

                        oMealHeader = new CMealHeader();
                        oMealHeader.iExtraType = 1;
                        oMealHeader.iExtraId = 0;
                        oMealHeader.sDesc = _DBInterface.Translate("Breakfast", eLangTmp) + " " + _DBInterface.Translate("For tommorow", eLangTmp);
                        lstMealsHeader.Add(oMealHeader);
                    }
                }
                catch { }

                // A row of type 3 or below is added only if no column of that type exists yet, so
                // it normally folds into a default column. Higher types are always appended, even
                // when the same type and id repeat.
                dsTmp = _DBInterface.dsMeals_NotInPrice(iItemId);
                for (int i = 0; i < dsTmp.Tables[0].Rows.Count; i++)
                {
                    Int16 iExtraType = Convert.ToInt16(dsTmp.Tables[0].Rows[i]["iExtraType"]);
                    Int16 iExtraId = Convert.ToInt16(dsTmp.Tables[0].Rows[i]["iExtraId"]);
                    string sDesc = dsTmp.Tables[0].Rows[i]["sDesc"].ToString();

                    // Breakfast from this table also gets the next-day suffix, matching the
                    // default breakfast label outside TodayTommorow.
                    if (iExtraType == 1)
                    {
                        sDesc = sDesc + " " + _DBInterface.Translate("For tommorow", eLangTmp);
                    }

                    bool bFindInList = false;

                    if (iExtraType <= 3) // רק ארוחות בוקר צהריים וערב שהם ברירת המחדל יבדוק אם לא הוכנסו 
                    {
                        for (int j = 0; !bFindInList && j < lstMealsHeader.Count; j++)
                        {
                            bFindInList = iExtraType == lstMealsHeader[j].iExtraType;
                        }
                    }

                    if (!bFindInList)
                    {
                        oMealHeader = new CMealHeader();
                        oMealHeader.iExtraType = iExtraType;
                        oMealHeader.iExtraId = iExtraId;
                        oMealHeader.sDesc = sDesc;
                        lstMealsHeader.Add(oMealHeader);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Returns the position of the column for a meal, or -1. Types 3 and below match on type
        /// alone, type 4 matches on both type and id, and any other type never matches. Outside
        /// TodayTommorow, (2, any id) gives 0 and (1, any id) gives 2. Throws if Fill has not run,
        /// since the list is then null.
        /// </summary>
        public int GetMealTypeIndex(short iExtraType, short iExtraId)
        {
            int iReturn = -1;

            bool bFind = false;
            for (int i = 0; !bFind && i < lstMealsHeader.Count; i++)
            {
                // iReturn is set before the test, so when the loop stops on a match it still holds
                // that index.
                iReturn = i;

                CMealHeader oMealHeader = lstMealsHeader[i];
                bFind = iExtraType <= 3 && oMealHeader.iExtraType == iExtraType;
                if (!bFind) // מנוי
                {
                    bFind = iExtraType == 4 && oMealHeader.iExtraType == iExtraType && oMealHeader.iExtraId == iExtraId;
                }
            }

            if (!bFind)
            {
                return -1;
            }
            else
            {
                return iReturn;
            }
        }
    }

    public class CDinningRoomRpt_DateNode
    {
        public DateTime dtDate;
        public List<CDinningRoomRpt2_Line> lstValues;
    }

    public class CDinningRoomRpt2_Line
    {
        /// <summary>
        /// True as soon as any meal has an adult or a child; infants alone do not count. Needs
        /// aaMeals to be set.
        /// </summary>
        public bool bHasPersons
        {
            get
            {
                bool bHasPersons = false;

                for (int i = 0; !bHasPersons && i < aaMeals.Count; i++)
                {
                    bHasPersons = aaMeals[i].iAdults > 0 || aaMeals[i].iChilds > 0;
                }

                return bHasPersons;
            }
        }


        public int iOrderId;

        public int iSubItemId;
        public Int16 iSalesSegment;

        public Int16 iRoomId;
        public Int16 iResLineId;

        public string sClientName = "";
        public string sSubItemName = "";
        public string sRoomName = "";
        public string sORemark = "";
        public string sOPrivateRemark = "";
        /// <summary>
        /// One entry per meal. CRptDinningRoom_SingleMeal_Seat.Total adds these by index, so equal
        /// positions must mean the same meal across lines.
        /// </summary>
        public List<CRoomMeal> aaMeals;

        public short iBlockSort;
        public Int16 iSort;

        public CDinningRoomRpt2_Line()
        {

        }

        /// <summary>
        /// Copies nothing when ToCopy.aaMeals is null, so every field keeps its default. Otherwise
        /// each meal gets a new CRoomMeal holding the counts and remark. Seats is shared with the
        /// source, and lstLines becomes a new empty list.
        /// </summary>
        public CDinningRoomRpt2_Line(CDinningRoomRpt2_Line ToCopy)
        {
            if (ToCopy.aaMeals != null)
            {
                aaMeals = new List<CRoomMeal>();
                foreach (CRoomMeal aaMeal in ToCopy.aaMeals)
                {
                    CRoomMeal oTmp = new CRoomMeal();
                    oTmp.iAdults = aaMeal.iAdults;
                    oTmp.iAdults_IncludeInPrice = aaMeal.iAdults_IncludeInPrice;
                    oTmp.iChilds = aaMeal.iChilds;
                    oTmp.iChilds_IncludeInPrice = aaMeal.iChilds_IncludeInPrice;
                    oTmp.iInfants = aaMeal.iInfants;
                    oTmp.iInfants_IncludeInPrice = aaMeal.iInfants_IncludeInPrice;
                    if (aaMeal.lstLines != null)
                    {
                        oTmp.lstLines = new ArrayList();
                    }
                    oTmp.Seats = aaMeal.Seats;
                    oTmp.sRemark = aaMeal.sRemark;

                    aaMeals.Add(oTmp);
                }
                iBlockSort = ToCopy.iBlockSort;
                iOrderId = ToCopy.iOrderId;
                iResLineId = ToCopy.iResLineId;
                iRoomId = ToCopy.iRoomId;
                iSalesSegment = ToCopy.iSalesSegment;
                iSort = ToCopy.iSort;
                iSubItemId = ToCopy.iSubItemId;
                sClientName = ToCopy.sClientName;
                sOPrivateRemark = ToCopy.sOPrivateRemark;
                sORemark = ToCopy.sORemark;
                sRoomName = ToCopy.sRoomName;
                sSubItemName = ToCopy.sSubItemName;
            }
        }
    }

    public class CRptDinningRoom_SingleMeal
    {
        /// <summary>
        /// Maps a date, then a seat id, to the seat that holds that date's report lines.
        /// </summary>
        public Dictionary<DateTime, Dictionary<Int16, CRptDinningRoom_SingleMeal_Seat>> lstDates = new Dictionary<DateTime, Dictionary<short, CRptDinningRoom_SingleMeal_Seat>>();
    }

    public class CRptDinningRoom_SingleMeal_Seat
    {
        public Int16 iSeatId;
        public string sTime = "";
        public List<CDinningRoomRpt2_Line> Lines = new List<CDinningRoomRpt2_Line>();
        /// <summary>
        /// Sums each meal's counts over Lines by meal index. Where a line's meal has a Seats entry
        /// for iSeatId, that seat's counts replace the meal's totals. Example: line A has 4 adults,
        /// 1 of them at seat 5, and line B has 2 adults and no seat entries; for iSeatId 5 the sum
        /// is 1 + 2 = 3. Returns null when Lines is empty.
        /// </summary>
        public List<CRoomMeal> Total
        {
            get
            {
                List<CRoomMeal> lstReturn = null;
                foreach (CDinningRoomRpt2_Line Line in Lines)
                {

                    if (lstReturn == null)
                    {
                        // The result is sized from the first line. Every later line must have no
                        // more meals than that, or the index below is out of range.
                        lstReturn = new List<CRoomMeal>();
                        foreach (CRoomMeal aaMeal in Line.aaMeals)
                        {
                            lstReturn.Add(new CRoomMeal());
                        }
                    }

                    for (int i = 0; i < Line.aaMeals.Count; i++)
                    {
                        var iAdults = Line.aaMeals[i].iAdults;
                        var iChilds = Line.aaMeals[i].iChilds;
                        var iInfants = Line.aaMeals[i].iInfants;
                        // Check if exists
                        try
                        {
                            // Any error while reading Seats, such as a null dictionary, is
                            // ignored, and the meal's own totals are kept.
                            foreach (KeyValuePair<Int16, CRoomMealSeat> oSeat in Line.aaMeals[i].Seats)
                            {
                                if (oSeat.Key == iSeatId)
                                {
                                    iAdults = oSeat.Value.iAdults;
                                    iChilds = oSeat.Value.iChilds;
                                    iInfants = oSeat.Value.iInfants;
                                }
                            }
                        }
                        catch
                        { }
                        // Compound addition on short is unchecked by default, so very large sums
                        // wrap rather than throw.
                        lstReturn[i].iAdults += iAdults;
                        lstReturn[i].iChilds += iChilds;
                        lstReturn[i].iInfants += iInfants;
                    }
                }
                return lstReturn;
            }
        }
    }

    public class CSpecialBoards : BCSpecialBoards
    {
        /// <summary>
        /// Reads the "SpecialBoards" item parameter and hands it to the inherited FromString, after
        /// replacing null with an empty string.
        /// </summary>
        public CSpecialBoards(Int16 a_iItemId, BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
            _iItemId = a_iItemId;

            string sSpecialBoards = _DBInterface.GetParamLong(_iItemId, "SpecialBoards");
            if (sSpecialBoards == null)
            {
                sSpecialBoards = "";
            }

            FromString(sSpecialBoards);
        }

        /// <summary>
        /// Includes inactive boards.
        /// </summary>
        public ArrayList GetBoardsListForDdl(eBoardDesc_t eDesc)
        {
            bool bActiveOnly = false;
            return GetBoardsListForDdl(eDesc, bActiveOnly);
        }
        /// <summary>
        /// Builds one item per board in dictionary enumeration order, keyed by board id. eDesc
        /// picks the text, and any value other than Concatenated or LongDesc falls back to the
        /// short description. A board with id 3, short text HB and description Half board yields
        /// key "3" and, for Concatenated, text "HB - Half board".
        /// </summary>
        public ArrayList GetBoardsListForDdl(eBoardDesc_t eDesc, bool bActiveOnly)
        {
            ArrayList arrSpecialBoards = new ArrayList();

            foreach (KeyValuePair<Int16, CSpecialBoard> oBoardItem in _dicSpecialBoard)
            {
                CSpecialBoard oBoard = oBoardItem.Value;

                if (!bActiveOnly || oBoard.bActive)
                {
                    CListItem li = new CListItem();

                    li.sKey = oBoard.iBoardId.ToString();

                    if (eDesc == eBoardDesc_t.Concatenated)
                    {
                        li.sText = oBoard.sBoardShortDesc + " - " + oBoard.sBoardDesc;
                    }
                    else if (eDesc == eBoardDesc_t.LongDesc)
                    {
                        li.sText = oBoard.sBoardDesc;
                    }
                    else // eBoardDesc_t.ShortDesc
                    {
                        li.sText = oBoard.sBoardShortDesc;
                    }

                    arrSpecialBoards.Add(li);
                }
            }

            return arrSpecialBoards;
        }
    }
}
