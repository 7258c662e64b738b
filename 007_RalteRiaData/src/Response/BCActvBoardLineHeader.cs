using System.Collections.Generic;

namespace RalteRia.Data.Response
{
    /// <summary>
    /// One activity row group on the board, sent as public fields rather than properties.
    /// </summary>
    public class BCActvBoardLineHeader
    {
        public short iItemId;           // Case  iItemId=1
        public short iActivityItemId;
        public short iActivityId;
        public string sDesc;
        public short iQty;          // Quantity held for this activity
        public bool bIsEven;    // Used for colors
        public List<CActvBoardLine> lstLines; // Lines for activity
        public int iSubItemId;
        public short iRoomId;
        public int iRowDisplay;
    }

    /// <summary>
    /// Adds values computed from the fields. Note that iRowDisplay here hides the base field
    /// iRowDisplay.
    /// </summary>
    public class CActvBoardLineHeader : BCActvBoardLineHeader
    {
        /// <summary>
        /// True only when iSubItemId is positive.
        /// </summary>
        public bool bInRoomActivity => iSubItemId > 0;
        /// <summary>
        /// Example: activity item 3, activity 7, sub item 0 and room 12 give "3;7;0;12".
        /// </summary>
        public string sKey => iActivityItemId + ";" + iActivityId + ";" + iSubItemId + ";" + iRoomId;

        // Get indicaing how many lines to display
        // this is the lines or le lines if thy are empty then no need to display them
        public int iRowDisplay
        {
            // Returns iQty when there are no lines or when iQty is 3 or less.
            get
            {
                if(lstLines == null 
                    || iQty <= 3)
                    return iQty;

                // The first two lines are always shown. The scan starts at index 2 and stops just
                // after the first empty line, so that empty line is counted.
                bool bStop = false;
                int i = 2;
                while(i < lstLines.Count && !bStop)
                    bStop = lstLines[i++].bEmpty;

                // Example: with 6 lines where line 3 is the first empty one, this returns 4. If no
                // line from index 2 on is empty, it returns lstLines.Count.
                return i;
            }
        }

        /// <summary>
        /// Calculat eh sum for eahc cell
        /// </summary>
        public List<int> lstTotal
        {
            // Sums iQty per column across all lines. A null lstLines throws here, and an empty
            // list returns an empty total.
            get
            {
                List<int> lstTotal = new List<int>();

                // Check if no records was retrived
                if(lstLines.Count > 0)
                {
                    // Init all cell to 0              
                    CActvBoardLine l1 = lstLines[0];
                    // The column count comes from the first line, so a later line with more cells
                    // would index past the end of the list.
                    for(int i = 0; i < l1.lstActvBoardCells.Count; i++)
                        lstTotal.Add(0);

                    // Accumolate
                    for(int i = 0; i < lstLines.Count; i++)
                    {
                        // i for lines
                        CActvBoardLine l = lstLines[i];

                        // j for cells
                        for(int j = 0; j < l.lstActvBoardCells.Count; j++)
                        {
                            // Cells with iActivityId 0 are placeholders for no record and are
                            // skipped.
                            BCActvBoardCell c = l.lstActvBoardCells[j];
                            // First cell in header hold the activityId
                            if(c.iActivityId != 0)  // 0 means no record found
                                lstTotal[j] += c.iQty;
                        }
                    }

                }

                return lstTotal;
            }
        }
    }

    /// <summary>
    /// One row of cells. bEmpty starts true and is cleared when any cell holds data.
    /// </summary>
    public class CActvBoardLine
    {
        public short iQtyLine;
        public bool bEmpty = true;      // Ods every time the cell is empty. NOTE: Will be set to false if atleast one is fount
                                        // This is for building html, easy to query this var than going through the sub cells.
        public List<BCActvBoardCell> lstActvBoardCells;
    }

    /// <summary>
    /// One board cell. Dates are held as strings and exposed as DateTime by CActvBoardCell.
    /// </summary>
    public class BCActvBoardCell
    {
        public bool bSkipThisCellOnXmlCreate; // Used on 100 to remove redundent lines
        public int iHour;
        public int iMinutes;
        public short iItemId;
        public int iOrderId;
        public int iAddsLineId;
        public int iReservationLineId;
        public short iIndex;
        public short iActivityItemId;
        public short iActivityId;
        public long iTreatId;
        public int iWorkerId;
        public short iExtraId;
        public short iQty;
        public short iAddsQty;
        /// <summary>
        /// The setter writes the format yyyy-MM-dd HH:mm.
        /// </summary>
        public string sdtStart;             // ORDS does not know format 
        public string sdtEnd;          // for DateTime! so we send as string
        public string sdtOrderStart;
        public string sdtOrderEnd;
        public string sdtBoard;         // Today datetime
        public int iClientId;
        public string sClientName;
        public int iOrderFlag;
        public bool bVIP;
        public short iActivityType;    // On - Off - Free
        public string sExtraDesc;
        public string sTreatDesc;
        public string sTreatColor = "";
        public string sWorkerName;
        public string sWorkerColor;
        public string sRemark = "";
        public bool bCoupon;
        public bool bCouponRecieved;
        public short iColspan = 1;
        public bool bPaid;
        public short iRoomStatus;
        public bool bHasQuptation;
        public short iAgentId;
        public bool bNotInUse;
        public string sAddsRemark = "";
        public string sQuotationOrderIds = "";
        public string sActivityDesc = "";
    }

    /// <summary>
    /// DateTime wrappers over the string fields. Reading any of them mutates the backing string.
    /// </summary>
    public class CActvBoardCell : BCActvBoardCell
    {
        public System.DateTime dtStart
        {
            get
            {
                // An empty value is replaced with 2001-01-01 and written back, so reading the
                // property changes the stored string.
                if(string.IsNullOrEmpty(sdtStart))
                    sdtStart = "2001-01-01";

                // Convert.ToDateTime uses the current culture to parse the string.
                return System.Convert.ToDateTime(sdtStart);
            }
            set
            {
                sdtStart = value.ToString("yyyy-MM-dd HH:mm");
            }
        }

        public System.DateTime dtEnd
        {
            get
            {
                if(string.IsNullOrEmpty(sdtEnd))
                    sdtEnd = "2001-01-01";

                return System.Convert.ToDateTime(sdtEnd);
            }
            set
            {
                sdtEnd = value.ToString("yyyy-MM-dd HH:mm");
            }
        }

        public System.DateTime dtOrderStart
        {
            get
            {
                if(string.IsNullOrEmpty(sdtOrderStart))
                    sdtOrderStart = "2001-01-01";

                return System.Convert.ToDateTime(sdtOrderStart);
            }
            set
            {
                sdtOrderStart = value.ToString("yyyy-MM-dd HH:mm");
            }
        }

        public System.DateTime dtOrderEnd
        {
            get
            {
                if(string.IsNullOrEmpty(sdtOrderEnd))
                    sdtOrderEnd = "2001-01-01";

                return System.Convert.ToDateTime(sdtOrderEnd);
            }
            set
            {
                sdtOrderEnd = value.ToString("yyyy-MM-dd HH:mm");
            }
        }

        public System.DateTime dtBoard
        {
            get
            {
                if(string.IsNullOrEmpty(sdtBoard))
                    sdtBoard = "2001-01-01";

                return System.Convert.ToDateTime(sdtBoard);
            }
            set
            {
                sdtBoard = value.ToString("yyyy-MM-dd HH:mm");
            }
        }
    }
}
