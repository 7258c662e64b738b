namespace GarbeZa
{
    /// <summary>A named room of a sub item (tblSIRoomsNames), as CMisc lists a sub item's free rooms.</summary>
    public class CSIRoomLight
    {
        public short iRoomId;
        public string sRoomName = "";
    }
}
