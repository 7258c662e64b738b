/*
 * Holds a room's id, sub-item id, name and flags; new instances start with bVacancy true.
 */
using System;

namespace EldeTro
{
    public class CRoom
    {
        public short iRoomId;
        public Int32 iSubItemId;
        public string sRoomName;
        public bool bClean;
        public bool bVacancy = true;
        public short iBlockSort;
    }
}
