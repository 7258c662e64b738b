using System;

namespace EZdb
{
    /// <summary>A cleaning type (CleanTypes row), or a day's cleaning of a room on the rooms board.</summary>
    public class CClean
    {
        public short iCleanId;
        public string sDesc = "";
        public string sShortDesc = "";
        public bool bCheckIn;
        public bool bCheckOut;
        public bool bDaily;
        public bool bAutoClean;
        public double dTime;
    }
    /// <summary>A cleaning type timed for one room (RoomsCleanTime).</summary>
    public class CClean_Room : CClean
    {
        public short iRoomId;
    }
}
