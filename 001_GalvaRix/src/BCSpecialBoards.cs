/*
 * Loads the special boards of one item from the long parameter "SpecialBoards", an '@'-separated
 * list that CSpecialBoard.FromString parses board by board into a dictionary keyed by board id. It
 * can also join boards back into the same form and look one up by id, returning null when absent.
 */
using System;
using System.Collections.Generic;
using EldeTro;

namespace GalvaRix
{
    public class BCSpecialBoards
    {
        public enum eMealFlag_t { Today = 0, Tomorrow = 1 };

        protected BCDBInterface _DBInterface;
        protected short _iItemId;

        public Dictionary<short, CSpecialBoard> _dicSpecialBoard = new Dictionary<short, CSpecialBoard>();

        public BCSpecialBoards() { }

        public BCSpecialBoards(BCDBInterface a_DBInterface, short a_iItemId)
        {
            _DBInterface = a_DBInterface;
            _iItemId = a_iItemId;
            string s = _DBInterface.GetParamLong(_iItemId, "SpecialBoards");
            // A missing parameter is read as empty. That gives one empty piece, which fails to
            // parse and is dropped, leaving no boards.
            if (s == null) s = "";

            this.FromString(s);

        }
        
        /// <summary>
        /// Adds to whatever the dictionary already holds, without clearing it. A piece that fails
        /// to parse, or whose board id is already present (Dictionary.Add throws), is skipped, so
        /// the first board with a given id is kept.
        /// </summary>
        public void FromString(string sValue)
        {

            string[] asBoards = sValue.Split(Convert.ToChar("@"));

            for (int i = 0; i < asBoards.Length; i++)
            {
                try
                {
                    CSpecialBoard Item = new CSpecialBoard();

                    Item.FromString(asBoards[i]);

                    _dicSpecialBoard.Add(Item.iBoardId, Item);
                }
                catch{}
            }
        }


        /// <summary>
        /// Joins the given dictionary's boards with '@', the separator FromString splits on.
        /// Returns an empty string if any board fails to serialize.
        /// </summary>
        public string ToString(Dictionary<short, CSpecialBoard> _dicSpecialBoards)
        {
            string s = "";

            try
            {
                foreach (KeyValuePair<short, CSpecialBoard> bi in _dicSpecialBoards)
                {
                    CSpecialBoard ci = bi.Value;

                    if (s.Length > 0)
                        s += "@";

                    s += ci.ToString();
                }
            }
            catch
            {
                return "";
            }

            return s;

        }
        public CSpecialBoard GetBoard(short iBoardId)
        {
            if (_dicSpecialBoard.ContainsKey(iBoardId))
            {
                return _dicSpecialBoard[iBoardId];
            }

            return null;


        }
    }
}
