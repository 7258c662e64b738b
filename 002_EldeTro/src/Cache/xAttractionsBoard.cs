/*
 * Holds a flat row of board data for one line: order and line ids, timing, start and end dates,
 * quantities, room status, activity, department, client and agent fields. xAttractionsBoard adds a
 * constructor that copies all 24 fields of another instance, giving an independent object.
 */
using System;

namespace EldeTro.Cache
{
    public abstract class bxAttractionsBoard
    {
        public short iItemId;
        public int iOrderId;
        public short iLineType;
        /// <summary>
        /// New rows start with line status 1, and sTiming and sProfitCntrList start as empty text
        /// rather than null.
        /// </summary>
        public short iLineStatus = 1;
        public int iAddsLineId;
        public int iReservationLineId;
        public string sTiming = "";
        public short iIndex;
        public string sProfitCntrList = "";
        public bool bPaid;
        public DateTime dtStart;
        public DateTime dtEnd;
        public bool bParentdtValue;
        public short iAddsQty;
        public short iQty;
        public short iRoomStatus;
        public short iExtraId;
        public short iActivityItemId;
        public short iActivityId;
        public short iDeptId;
        public short iSubDeptId;
        public int iClientId;
        public short iAgentId;
        public int iO_Flag;
    }

    public class xAttractionsBoard : bxAttractionsBoard
    {
        public xAttractionsBoard() { }

        /// <summary>
        /// Field-for-field copy of every base field; strings are immutable, so the copy is
        /// unaffected by later changes to the source.
        /// </summary>
        public xAttractionsBoard(bxAttractionsBoard ToCopy)
        {

            this.bPaid = ToCopy.bPaid;
            this.bParentdtValue = ToCopy.bParentdtValue;
            this.dtEnd = ToCopy.dtEnd;
            this.dtStart = ToCopy.dtStart;
            this.iActivityId = ToCopy.iActivityId;
            this.iActivityItemId = ToCopy.iActivityItemId;
            this.iAddsLineId = ToCopy.iAddsLineId;
            this.iReservationLineId = ToCopy.iReservationLineId;
            this.iAddsQty = ToCopy.iAddsQty;
            this.iAgentId = ToCopy.iAgentId;
            this.iClientId = ToCopy.iClientId;
            this.iDeptId = ToCopy.iDeptId;
            this.iExtraId = ToCopy.iExtraId;
            this.iIndex = ToCopy.iIndex;
            this.iItemId = ToCopy.iItemId;
            this.iLineStatus = ToCopy.iLineStatus;
            this.iLineType = ToCopy.iLineType;
            this.iOrderId = ToCopy.iOrderId;
            this.iO_Flag = ToCopy.iO_Flag;
            this.iQty = ToCopy.iQty;
            this.iRoomStatus = ToCopy.iRoomStatus;
            this.iSubDeptId = ToCopy.iSubDeptId;
            this.sProfitCntrList = ToCopy.sProfitCntrList;
            this.sTiming = ToCopy.sTiming;
        }
    }
}
