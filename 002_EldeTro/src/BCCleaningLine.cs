/*
 * Plain data holder for one cleaning task on an order and room, with its timing settings, date,
 * status and change level.
 */
using System;

namespace EldeTro
{
    public class BCCleaningLine
    {
        public short iItemId;
        public int iCleaningId;
        public int iOrderId;
        public short iRoomId;
        public short iCleanId;
        public int iTimingType;
        public int iTimingTypeValue;
        public DateTime dtDate;
        public short iLineStatus;
        public short iChangeLevel;
        public int iRefLineId;
    }
}
