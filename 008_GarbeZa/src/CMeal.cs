using EldeTro;
namespace GarbeZa
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using EZdb;
    using EZMisc;
    using CalvoNix;

    /// <summary>
    /// Room Meal detailed informatino - per Line in Reservations
    /// </summary>
    public class CRoomMealLines 
    {
        /// <summary>
        /// Guest counts and the reservation line, adds line and extra they belong to, held as one
        /// row of a room's meal detail.
        /// </summary>
        public int iAdults;
        public int iChilds;
        public int iReservationsLineId;
        public int iAddsLineId;
        public short iExtraId;
    
        public CRoomMealLines()
        {
        }
    }
    
    public class CRoomMeal
    {
        /// <summary>
        /// Counts start at zero; each has an _IncludeInPrice counterpart below.
        /// </summary>
        public short    iAdults = 0;
        public short    iChilds = 0;
        public short    iInfants = 0;
        public string   sRemark = "";
        public short    iAdults_IncludeInPrice = 0;
        public short    iChilds_IncludeInPrice = 0;
        public short    iInfants_IncludeInPrice = 0;
        
        /// <summary>
        /// Stays null until filled.
        /// </summary>
        public ArrayList         lstLines = null;  
    }

    public class CMealParams
    {
        public short    iExtraType;
        public short    iExtraId;
        /// <summary>
        /// Flag which indicates if spec meal can be added to tomorrow Meals, both or no.
        /// eMealFlag_t values
        /// </summary>
        public short    iMealFlag;
    }

    /// <summary>
    /// Information of Specific, or special board. This has specific features which a standard board doesn't have. 
    /// Specific features:
    /// 1. Can have regular meals (M1-M10) which not a part from the board itself 
    /// (the board itself may contain M1 and M2, but M3 is specific too).
    /// 2. Has some specific fields like ShortDesc etc. 
    /// </summary>
    public class CSpecialBoard
    {
        public ArrayList    aMeals = new ArrayList();
        public short        iBoardId;
        public string       sBoardDesc;
        public string       sBoardShortDesc;
        /// <summary>
        /// Parses "id~long desc~short desc" followed by any number of "extraId^extraType^flag" meal
        /// segments; for example "5~Half Board~HB~12^2^1" gives board 5 with one meal of extra id
        /// 12, type 2 and flag 1 (Tomorrow). Meals are appended to aMeals and not cleared first.
        /// </summary>
        public void FromString(string sValue)
        {
            string[] a = sValue.Split(Convert.ToChar("~"));
            // Fewer than three '~' fields, or a non-numeric id, throws here, outside the per-meal
            // try, so the exception reaches the caller.
            iBoardId = Convert.ToInt16(a[0].ToString());
            sBoardDesc = a[1].ToString();
            sBoardShortDesc = a[2].ToString();
            for (int i = 0; i < (a.Length-3); i++)            
            {
                // A meal segment with a missing or non-numeric part is skipped silently, and the
                // remaining segments are still read.
                try
                {
                    string[] b = a[i + 3].Split('^');
                    CMealParams oMealParams = new CMealParams();
                    oMealParams.iExtraId = Convert.ToInt16(b[0]);
                    oMealParams.iExtraType = Convert.ToInt16(b[1]);
                    oMealParams.iMealFlag = Convert.ToInt16(b[2]);
                    aMeals.Add(oMealParams);
                }
                catch 
                { 
                }
            }
        }
        /// <summary>
        /// Writes the same layout FromString reads, with the meal parts in the same extraId, type,
        /// flag order, so a board round-trips through the two methods.
        /// </summary>
        public override string ToString()
        {
            string sRetVal = iBoardId.ToString() + "~" + sBoardDesc + "~" + sBoardShortDesc;
            for (int i = 0; aMeals != null && i < aMeals.Count; i++)
            {
                CMealParams oMealParams = (CMealParams)aMeals[i];
                sRetVal += "~" +   oMealParams.iExtraId.ToString() + "^" + 
                                                oMealParams.iExtraType.ToString() + "^" +
                                                oMealParams.iMealFlag.ToString();
            }
            return sRetVal;
        }
    }
    public class CSpecialBoards
    {
        public enum eBoardDesc_t
        {
            LongDesc = 1,
            ShortDesc = 2,
            Concatenated = 3,
        }
        public enum eMealFlag_t
        {
            Tomorrow = 1, 
            Today = 0, 
        }

        EZdb.CMdb _mdb;
        EZMisc.CInfoToken _Token;
        /// <summary>
        /// Keyed by board id, so each id appears at most once.
        /// </summary>
        public Dictionary<short, CSpecialBoard>    _dicSpecialBoard = new Dictionary<short, CSpecialBoard>();

        public CSpecialBoards(CInfoToken a_Token, CMdb a_mdb)
        {
            _Token = a_Token;
            _mdb = a_mdb;
            // Loads the stored text for this token's item; a missing value is treated as empty,
            // which yields no boards.
            string sSpecialBoards = _mdb.GetParamLong(_Token.iItemId, "SpecialBoards");
            if (sSpecialBoards == null)
                sSpecialBoards = "";
            FromString(sSpecialBoards);
        }
        /// <summary>
        /// Boards are separated by '@'. An empty input still gives one empty segment, whose id
        /// fails to parse and is skipped. Results are added to the existing dictionary, not a fresh
        /// one.
        /// </summary>
        public void FromString(string sValue)
        {
            string[] a = sValue.Split(Convert.ToChar("@"));
            for (int i = 0; i < a.Length; i++)
            {
                try
                {
                    CSpecialBoard oSpecialBoard = new CSpecialBoard();
                    oSpecialBoard.FromString(a[i]);
                    // A repeated board id makes Add throw, which is caught, so the first board
                    // with that id is kept and later ones are dropped.
                    _dicSpecialBoard.Add(oSpecialBoard.iBoardId, oSpecialBoard);
                }
                catch 
                { 
                }
            }
        }
        /// <summary>
        /// Serializes the dictionary passed in rather than this instance's own, joining boards with
        /// '@' in the form FromString reads. Any exception yields an empty string instead of a
        /// partial result.
        /// </summary>
        public string ToString(Dictionary<short, CSpecialBoard> _dicSpecialBoards)
        {
            string sRetVal = "";
            try
            {
                foreach (KeyValuePair<short, CSpecialBoard> oBoardData in _dicSpecialBoards)
                {
                    CSpecialBoard oSpecialBoard = oBoardData.Value;
                    if (sRetVal.Length > 0)
                        sRetVal += "@";
                    sRetVal += oSpecialBoard.ToString();
                }
            }
            catch
            {
                return "";
            }
            return sRetVal;
        }
        public CSpecialBoard GetBoard(short iBoardId)
        {
            // Returns null rather than throwing when the id is unknown.
            if (_dicSpecialBoard.ContainsKey(iBoardId))
                return _dicSpecialBoard[iBoardId];
            return null;
        }
        /// <summary>
        /// Return Boards data in ArrayList (made to be more convenient to use from external modules (scripts), 
        /// than Dictionary)
        /// </summary>
        public ArrayList GetBoardsListForDdl(eBoardDesc_t eDesc)
        {
            ArrayList aRetVal = new ArrayList();
            foreach (KeyValuePair<short, CSpecialBoard> oBoardData in _dicSpecialBoard)
            {
                CSpecialBoard oSpecialBoard = oBoardData.Value;

                CListItem oItem = new CListItem();
                oItem.sKey = oSpecialBoard.iBoardId.ToString();
                if (eDesc == eBoardDesc_t.Concatenated)
                    oItem.sText = oSpecialBoard.sBoardShortDesc + " - " + oSpecialBoard.sBoardDesc ;
                else if (eDesc == eBoardDesc_t.LongDesc)
                    oItem.sText = oSpecialBoard.sBoardDesc ;
                else
                    oItem.sText = oSpecialBoard.sBoardShortDesc; 

                aRetVal.Add(oItem);
            }
            return aRetVal;
        }

        /// <summary>
        /// Add Boards data to Gtml select control specified by ID 
        /// </summary>
        /// <param name="sId">Html Ctrl ID</param>
        public void AddOptionToDdl(WebBrowser webBrowser1, string sId)
        {
            // Defaults to the long description.
            AddOptionToDdl(webBrowser1, sId, eBoardDesc_t.LongDesc);
        }

        /// <summary>
        /// Add Boards data to Gtml select control specified by ID 
        /// </summary>
        /// <param name="sId">Html Ctrl ID</param>
        public void AddOptionToDdl(WebBrowser webBrowser1, string sId, eBoardDesc_t eDesc)
        {
            try
            {
                ArrayList aBoardsList = GetBoardsListForDdl(eDesc);
                // If no element has this id, oDdl is null and the first access throws. The catch
                // below swallows this and any script failure, and options already added stay in
                // the list.
                HtmlElement oDdl = webBrowser1.Document.GetElementById(sId);
                for (int i = 0; i < aBoardsList.Count; i++)
                {
                    CListItem oItem = (CListItem)aBoardsList[i];
                    // Calls the page's own AddOption script function once per board, passing the
                    // control id, the display text and the board id as key.
                    webBrowser1.Document.InvokeScript("AddOption", new string[] { oDdl.Id, oItem.sText, oItem.sKey });
                }
            }
            catch (Exception)            
            {
            }
        }
    }

    public class CMealHeader
    {
        public short iExtraType;
        public short iExtraId;
        public string sDesc;

        /// <summary>
        /// Totals start at zero.
        /// </summary>
        public int iTotalAdults = 0;
        public int iTotalChilds = 0;
    }
}
