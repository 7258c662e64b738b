/*
 * Bundles a list of activities with a ShowTherapist byte value.
 */
using System.Collections.Generic;
using GalvaRix.Timing;

namespace GalvaRix.Timing
{
    public class SpaTimings
    {
        public List<Activity> Timings { get; set; }
        public byte ShowTherapist { get; set; }
    }
}
