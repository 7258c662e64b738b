/*
 * Result of changing a timing field: a conflict flag, conflicting byte codes, refreshed order
 * timings and the end time.
 */
using System.Collections.Generic;

namespace RalteRia.Data.Response
{
    public class TimingFieldChangeResponse
    {
        public bool Conflict { get; set; }
        public System.Collections.Generic.List<byte> Conflicts { get; set; }
        public OrderTimingsResponse Timings { get; set; }
        public Entity.Duration EndTime { get; set; }
    }
}
