/*
 * Holds the values of one property-owner report line as public fields, with no methods or checks
 * of its own. The string fields start as empty strings, so reading their Length or joining them
 * works before anything is assigned. Every other field keeps its type's default until a caller
 * sets it.
 */
using System;

namespace MidaLia.MyClasses
{
    class CRptPropOwner_Line_2
    {
        public GalvaRix.Reports.eRptPropOwnerLineType_t eRptPropOwnerLineType;
        public short iItemId;
        public short iStatus;
        public short iRoomsGroup;
        public int iOrderId;
        public int iSubItemId;
        public short iRoomId;
        /// <summary>
        /// Starts as "" rather than null, like the other string fields below.
        /// </summary>
        public string sPropOwnerName = "";
        public int iPropOwnerId;
        public short iAgentId;
        public int iAgentClientId;
        public int iClientId;
        public string sRoomName = "";
        public string sDesc = "";
        public bool bMonthly;
        public short iMonthIndex;
        public short iExtraId;
        public int iAddsLineId;
        public int iReservationLineId;
        /// <summary>
        /// Two date pairs are kept side by side: dtStart/dtEnd and the _ForRpt pair. Each is set on
        /// its own.
        /// </summary>
        public DateTime dtStart;
        public DateTime dtEnd;
        public DateTime dtStart_ForRpt;
        public DateTime dtEnd_ForRpt;
        public bool bPaid;
        public short iCurrency;
        public decimal cPrice_0;
        public decimal cPrice_1;
        public decimal cAgent_0;
        public decimal cAgent_1;
        public decimal cLocalAmount;
        public decimal cPropertyOwnerPercent;
        public decimal cPaid_ByClient;
        public decimal cLineTarrif;
        public decimal cManagementFee;
        public bool bLineTarrifPercent;
        public string sRemark = "";
        public bool bPaidByClient;
        public decimal cPropertyOwnerFixed;
        public decimal cPropertyOwner;
        public decimal cPropertyOwner_1;
        public decimal cPaid;
    }
}
