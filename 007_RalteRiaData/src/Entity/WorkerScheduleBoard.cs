/*
 * Holds a schedule board: start and end text, a numeric interval and a list of ScheduleRow
 * entries.
 */
using System.Collections.Generic;

namespace RalteRia.Data.Entity
{
    public class WorkerScheduleBoard
    {
        public string Start { get; set; }
        public string End { get; set; }
        public int Interval { get; set; }
        public List<ScheduleRow> Rows { get; set; }
    }
}
