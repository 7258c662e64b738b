/*
 * Keeps a grid of lanes (columns) by time slots (rows), with 0 for a free cell and 1 for a taken
 * one. The constructor sizes the grid from the start hour, end hour and slot minutes. Each
 * Get_and_Set_MatrixRightIndex call claims cells for one booking and returns its lane, so later
 * calls work around earlier ones.
 */
using System;

namespace MidaLia
{
    public class CActvMatrix
    {
        private Array _Matrix;
        private Int32 _iWidth, _iHeight;
        private TimeSpan _tsStart, _tsEnd;
        private int _iActvInterval;

        public CActvMatrix(Int32 iStart, Int32 iEnd, Int32 a_iWidth, Int32 a_iActvInterval)
        {
            _iWidth = a_iWidth;
            _iActvInterval = a_iActvInterval;
            _tsStart = TimeSpan.Parse(iStart.ToString() + ":00");

            // An end hour of 24 is stored as midnight, so the row count is taken from 24 itself:
            // start 8 with 15-minute slots gives (24 - 8) * 4 = 64 rows.
            if (iEnd == 24)
            {
                _tsEnd = TimeSpan.Parse("00:00");
                _iHeight = (24 - _tsStart.Hours) * (60 / _iActvInterval);
            }
            else
            {
                _tsEnd = TimeSpan.Parse(iEnd.ToString() + ":00");
                _iHeight = (Int32)(_tsEnd.Hours - _tsStart.Hours) * (60 / _iActvInterval);
            }

            _Matrix = Array.CreateInstance(typeof(int), _iWidth, _iHeight);
            for (int X = 0; X < _iWidth; X++)
            {
                for (int Y = 0; Y < _iHeight; Y++) { _Matrix.SetValue(0, X, Y); }
            }
        }

        /// <summary>
        /// Returns the lane index, or -1 if nothing fits; on success the claimed cells stay at 1.
        /// </summary>
        public int Get_and_Set_MatrixRightIndex(DateTime dtStart, DateTime dtEnd, int iExtrasInInterval, int iHeight)
        {
            // Columns one booking takes: width 6 with 3 extras per interval gives 2.
            int iRoomInSameTime = _iWidth / iExtrasInInterval;

            int iStart = GetIndexByHour(dtStart);
            int iEnd = GetIndexByHour(dtEnd);

            int ColumnStarted = 0;
            int ColumnEnd = 0;

            bool bFound = false;
            int iCounter = 0;
            for (int X = 0; X < _iWidth; X++)
            {
                if (!bFound)
                {
                    ColumnStarted = X;
                }

                // iCounter keeps growing across consecutive free columns; a taken cell drops that
                // column and restarts the count.
                for (int Y = iStart; Y < iEnd; Y++)
                {
                    // Found free slot
                    if ((int)_Matrix.GetValue(X, Y) == 0)
                    {
                        bFound = true;
                        iCounter++;
                    }
                    else
                    {
                        bFound = false;
                        Y = iEnd;
                        iCounter = 0;
                    }
                }

                if (iCounter == iRoomInSameTime * iHeight)
                {
                    X = _iWidth;
                }
            }

            ColumnEnd = ColumnStarted + iRoomInSameTime;
            // If no run of free columns wide enough was found, or it would spill past the grid,
            // nothing is taken and -1 (no lane) is returned.
            if (ColumnEnd > _iWidth || iCounter != iRoomInSameTime * iHeight)
            {
                return -1;
            }

            // Marks the found columns over the booking's rows so later calls skip them.
            for (int X = ColumnStarted; X < ColumnEnd; X++)
            {
                for (int Y = iStart; Y < iEnd; Y++)
                {
                    _Matrix.SetValue(1, X, Y);
                }
            }

            // Lane from the first column: column 4 with 2 columns per booking is lane 2.
            if (ColumnStarted != 0)
            {
                return ColumnStarted / iRoomInSameTime;
            }

            return 0;
        }

        private int GetIndexByHour(DateTime tsTime)
        {
            int iIndex;
            if (tsTime.Hour == 0)
            {
                // Hour 0 counts as 1440 minutes, so a midnight end lands just past the last row:
                // start 8 with 15-minute slots gives (1440 - 480) / 15 = 64.
                iIndex = Convert.ToInt32((1440 + tsTime.Minute) - _tsStart.TotalMinutes) / _iActvInterval;
            }
            else
            {
                iIndex = Convert.ToInt32((tsTime.Hour * 60 + tsTime.Minute) - _tsStart.TotalMinutes) / _iActvInterval;
            }

            return iIndex;
        }
    }


}
