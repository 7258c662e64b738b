/*
 * Declares two small record structs and enums holding integer codes for GUI, status and refresh
 * choices in the classes under MyClasses.
 */
namespace GarbeZa.MyClasses
{
    public struct ST_SIRoom_Info
    {
        public short iItemId;
        public short iRoomId;
        public int iSubItemId;
        public string sDesc;
        public int iRoomsGroup;
    }

    /// <summary>
    /// aOcc is typed as System.Array, so its element type and rank are not fixed here and readers
    /// must cast it. In a default instance it is null.
    /// </summary>
    public struct ST_SI_Info_aOcc
    {
        public short iQty;
        public bool bDorm;
        public System.Array aOcc;
    }

    public enum eGuiExtraType_t
    {
        None = 0,
        RoomExtra = 1,
        ResExtra = 2,
        GroupExtra = 3,
    }

    public enum eHtmlElementType_t
    {
        Generic = 0,
        ddl = 1,
        ChkBox = 2,
        ClrBtn = 3,
    }

    public enum ePoolResourceStatus_t
    {
        NotSet = 0,
        Free = 1,
        InUse = 2,
    }

    public enum eRefresh_t
    {
        ALL = 0,
        NOTHING = 1,
        PRICE = 2,
        QTY = 3,
        PRICE_VAT = 4,
    }

    public enum eStatus_e
    {
        OK = 0,
        NOT_OK = 1,
    }

    public enum eTrackSaparator_e
    {
        Caret = 0,
        Equal = 1,
        Other = 2,
    }
}
