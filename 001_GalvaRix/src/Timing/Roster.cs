/*
 * Records one worker number with a start and an end time.
 */
using System;

namespace GalvaRix.Timing
{
    public class Roster
    {
        public int Worker { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
    }
}
