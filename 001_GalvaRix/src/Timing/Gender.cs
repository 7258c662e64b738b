/*
 * Pairs a byte type code with an enabled flag.
 */
using System;
using EldeTro;

namespace GalvaRix.Timing
{
    public class Gender
    {
        public byte Type { get; set; }
        public bool Enable { get; set; }
    }
}
