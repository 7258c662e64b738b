using System;
using System.Collections;

namespace MidaLia
{
    /// <summary>
    /// One day row of the workers scheduler board (CWorkersSchedulerBoard): a worker's day, cut
    /// into CWorkerSchudelerBoardCell time slots in lstCells.
    /// </summary>
    public class CWorkerSchudelerBoardLine
    {
        public short iItemId;
        public int iWorkerId;
        public DateTime dtDate;
        public bool bIsEven;
        public ArrayList lstCells;
    }

    /// <summary>
    /// One time slot of a worker's day; a slot holding a booking carries its line (iLineId) and
    /// times, a free slot has no line.
    /// </summary>
    public class CWorkerSchudelerBoardCell
    {
        public DateTime dtDate;
        public int iHour;
        public int iMinutes;
        public short iItemId;
        public int iLineId;
        public DateTime dtStart;
        public DateTime dtEnd;
        public int iColspan = 1;
        public bool bSkipThisCellOnXmlCreate = false;

        public bool bIsEmpty
        {
            get { return iLineId == 0; }
        }
    }
}
