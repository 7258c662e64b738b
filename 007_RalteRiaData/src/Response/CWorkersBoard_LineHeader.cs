/*
 * One worker's row: identity, colour and status flags, plus the board cells booked to that worker.
 */
using System.Collections.Generic;

namespace RalteRia.Data.Response
{
    // Used for spa board
    public class CWorkersBoard_LineHeader
    {
        public short iItemId;
        public int iWorkerId;
        public string sName;
        public string sColor = "";
        /// <summary>
        /// The cells use the same BCActvBoardCell shape as the activities board.
        /// </summary>
        public List<BCActvBoardCell> lstCells;
        public bool bIsEven;
        public short iGender;
        public bool bInUseToday;
        public bool bActive;
    }
}
