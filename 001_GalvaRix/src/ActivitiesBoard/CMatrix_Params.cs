/*
 * Holds the day and settings that define the time board, and converts between times and cell
 * indexes.
 */
using System;

namespace GalvaRix.ActivitiesBoard
{
    public class CMatrix_Params
    {
        public int iActivityInterval = 15;  //length of each time-board cell
        public int iDuration = 60;          //for the new activity (or the current activity... in edit mode)

        public int iWorkingHoursStart;

        public int iWorkingHoursEnd;

        public DateTime dtDate;

        public DateTime dtWorkingHoursStart { get { return dtDate.AddHours(iWorkingHoursStart); } }
        public DateTime dtWorkingHoursEnd { get { return dtDate.AddHours(iWorkingHoursEnd); } }

        public int iX_Break_After_X_Treats;

        public int iAddsLineId;

        public long iTreatId;

        public DateTime dtTimeStart;

        /// <summary>
        /// Counts whole minutes from the working-hours start, ignoring seconds, and divides by the
        /// interval: with a start at 8, the time 9:40 gives 100 / 15 = cell 6. A zero interval
        /// makes the division throw, which is caught and yields -1.
        /// </summary>
        public int CellIndex(DateTime dt)
        {
            TimeSpan ts = dt - dtWorkingHoursStart;
            int iTotalMinutes = ts.Days * 24 * 60 + ts.Hours * 60 + ts.Minutes;
            int iCellIndex = -1;
            try
            {
                iCellIndex = iTotalMinutes / iActivityInterval;
            }
            catch { }
            if (iCellIndex < 0) { return -1; }
            return iCellIndex;
        }

        /// <summary>
        /// Inverse of CellIndex: cell 6 with 15-minute cells and a start at 8 gives 9:30.
        /// </summary>
        public DateTime CellDate(int iIndex)
        {
            return dtWorkingHoursStart.AddMinutes(iIndex*iActivityInterval);
        }
    }
}
