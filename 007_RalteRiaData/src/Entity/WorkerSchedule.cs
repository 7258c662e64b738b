/*
 * Holds one schedule line for a worker, with start and end as strings and an active flag.
 */
namespace RalteRia.Data.Entity
{
    public class WorkerSchedule
    {
        public int LineId { get; set; }
        public int WorkerId { get; set; }
        public bool Active { get; set; }
        public string Start { get; set; }
        public string End { get; set; }
    }
}
