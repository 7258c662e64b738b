using System;
using System.Data.SqlClient;
using RalteRia.Data;

namespace EldeTro
{
    /// <summary>
    /// Room assignment information
    /// </summary>
    public class CRoomingListLine
    {
        public short iItemId;
        public int iReservationsLineId;
        public int iSubItemId;
        public short iResLineId;
        /// <summary>
        /// Defaults to status 1 for new lines.
        /// </summary>
        public short iLineStatus = 1;
        public short iRoomId;
        public bool bCoupon;
        public bool bBlock;
        public eNoVat_t eNoVat;
        public string sClientName = "";
        public short iAdults;
        public short iChilds;
        public short iInfants;
        public bool bStaff;
        public decimal cPrice;
        /// <summary>
        /// Kept separate from cPrice, which is stored in its own field.
        /// </summary>
        public decimal cUnitPrice = 0;
        public decimal cDiscount;
        public string sRemark = "";
        public string sOperationRemark = "";
        public bool bResNeedUpdate;
        public bool bRoomingListNeedUpdate;
        public string sSubItemName;
        public string sRoomName;
        public string sSeats = "";
        public string sCheckInTime = "";
        public string sCheckOutTime = "";
        public DateTime dtStart;
        public DateTime dtEnd;
        public short iRoomStatus;
        public int iClientId;
        public eBoardBase_t eBoardBase;
        public bool bNightPrice;
        public bool bPaid;
        public string sNightPrice = "";

        /// <summary>
        /// Insert or update current row into Database
        /// </summary>
        /// <param name="Data">Database interface</param>
        /// <param name="iOrderId">OrderId for this room</param>
        /// <param name="_eLineType">Order line type</param>
        /// <param name="LicenseType">License type</param>
        /// <param name="CurrentUserId">User who operate this function</param>
        /// <param name="User">Extra information of user</param>
        /// <returns>True/False</returns>
        public bool InsUpd(BCDBInterface Data, int iOrderId, eOrderLineType_t _eLineType, int LicenseType, int CurrentUserId, IRoomingListLine User)
        {
            // The whole decision about whether to insert or update belongs to the data interface.
            // This object is passed in as-is, and the argument order here differs from this
            // method's own parameter order.
            return Data.InsUpdRoomingListLine(this, LicenseType, _eLineType, iOrderId, CurrentUserId, User);
        }
    }    
   
}
