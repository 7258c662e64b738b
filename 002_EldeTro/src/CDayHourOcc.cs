using System;

namespace EldeTro
{
    /// <summary>
    /// Occupancy summary for one room type on one day: full-day counts plus hour-based use on the
    /// last day.
    /// </summary>
    public class CDayHourOcc
    {
        /// <summary>
        /// Occupied hours full days (not include last day/time unit)
        /// </summary>
        public int iFullDayCount;

        /// <summary>
        /// Maximum amount of ocuupancy in a specific hour (not include last day/time unit)
        /// </summary>
        public int iMaxOnHours;

        /// <summary>
        /// Result array of 48 cells, each cell contains the amount of occupancy on the last day (only in these last hours)
        /// </summary>
        public Array aHours;

        public CDayHourOcc()
        {
            // 48 cells, per the summary below it.
            aHours = Array.CreateInstance(typeof(int), 48);
            Clear();
        }

        public void Clear()
        {
            // Resets everything to zero but keeps the same 48-cell array.
            iFullDayCount = 0;
            iMaxOnHours = 0;
            for (int i = 0; i < this.aHours.Length; i++)
            {
                aHours.SetValue(0, i);
            }
        }
    }
}
