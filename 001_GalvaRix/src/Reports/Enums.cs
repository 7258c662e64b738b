/*
 * Holds the enums and one struct used by reports: line types for property-owner reports, fixed
 * fields, which date field an agents report goes by, a debits-report source, and per-room data.
 */
using EldeTro;
using RalteRia.Data;

namespace GalvaRix.Reports
{
    /// <summary>
    /// Values are explicit and not contiguous, so 4 matches no member; keep these numbers when
    /// adding members.
    /// </summary>
    public enum eRptPropOwnerLineType_t
    {
        Lina = 1,
        Extra = 2,
        Internal = 3,
        Expense = 5,
        Maint = 6,
        MngFee = 7
    }

    public enum eFixedField_t
    {
        PropOwner_Amount,
        Lina_amount

    }
    public enum eRptAgents_ByWhat_t
    {
        By_dtStart, By_dtCheckOut, By_dtCreated
    }

    /// <summary>
    /// A plain value type with public fields, so each copy is independent and unset fields stay
    /// zero or null.
    /// </summary>
    public struct ST_RoomInfo
    {
        public short iItemId;
        public short iRoomId;
        public int iSubItemId;
        public string sRoomName;
        public string sSIName;

        public int iPropertyOwnerId;
        public decimal cPropertyOwnerPercent;
        public decimal cManagementFee;
        public short iRoomGroup;
    }

    public enum eRptOrdersDebits_Source_t
    {
        None,
        Board,
        RptOrdersDebits
    }
}
