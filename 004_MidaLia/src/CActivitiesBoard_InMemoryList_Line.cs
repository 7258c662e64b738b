using System;

namespace MidaLia
{
    /// <summary>
    /// Activity Line.
    /// </summary>
    public class CActivitiesBoard_InMemoryList_Line
    {
        /*Item*/	public Int16 iItemId;
        /*Item_Order*/	public Int32 iOrderId;
        /*Item_Order*/	public DateTime dtOrderStart = Convert.ToDateTime("2001-01-01");
        /*Item_Order*/	public DateTime dtOrderEnd = Convert.ToDateTime("2001-01-01");
        /*Item_Order*/	public Int16 iLineType;
        /*Item_Order*/	public Int32 iAddsLineId;
        /*Item_Order*/	public Int32 iReservationLineId;
        /*Item_Order*/	public Int16 iIndex;
        /*Item_Order*/	public Int16 iExtraId;
        /*Item_Order*/	public Int16 iDeptId;
        /*Item_Order*/	public Int16 iAddsQty;
        /*Items_Activity*/	public Int16 iActivityItemId;
        /*Items_Activity*/	public Int16 iActivityId;
        /*Items_Activity*/	public DateTime dtStart = Convert.ToDateTime("2001-01-01");
        /*Items_Activity*/	public DateTime dtEnd = Convert.ToDateTime("2001-01-01");
        /*Items_Activity*/	public Int64 iTreatId;
        /*Items_Activity*/	public Int16 iWorkerId;

        /*Activity*/	public string sActivityDesc;
        /*Activity*/	public Int16 iSort;
        /*Activity*/	public Int16 iActivityType;
        /*Activity*/	public Int16 iQty;
        /*Client*/	public Int32 iClientId;
        /*Client*/	public string sClientName = "";
        /*Order*/	public Int32 iOrderFlag;
        /*Order*/	public bool bVIP;
        /*Order*/	public Int16 iHourDiff ;
        /*Order*/	public string sRemark = "";
        /*Order*/	public bool bCoupon;
        /*Order*/	public bool bCouponRecieved;
        /*Order*/	public bool bPaid;
        /*Order*/	public Int16 iRoomStatus;
        /*Order*/	public Int16 iAgentId;
        /*Order_Adds*/	public string sAddsRemark = "";
        /*Order_Adds*/	public Int16 iAdds_Status = 1;
        /*Order_Adds*/	public Int16 iAdds_LineStatus = 1;
        /*Item_Activity*/	public Int16 iACT_Status = 1;
        /*Extras*/             public string sExtraDesc;
        /*Workers*/	public string sWorkerName;
        /*Workers*/	public string sWorkerColor;
        /*Treatment*/	public string sTreatDesc = "";
        /*Treatment*/	public string sTreatColor = "";
        /*Order_Adds*/	public Int32 iSubItemId;
        /*Order_Adds*/	public Int16 iRoomId;

        /// <summary>
        /// True if order active, false if cancelled/removed.
        /// </summary>
        public bool bStatus
        {
            // The line counts as active only when the order, the order line and the activity
            // status are all 1. Any other value on any of them means cancelled or removed.
            get
            {
                return ((iAdds_Status == 1) && (iAdds_LineStatus == 1) && (iACT_Status == 1));
            }
        }

    }
}
