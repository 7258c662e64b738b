/*
 * Describes a worker, with the treatments they can perform held as bits in Treats.
 */
using System;

namespace GalvaRix.Timing
{
    public class Worker
    {
        public short WorkerId { get; set; }
        public string Name { get; set; }
        public long Treats { get; set; }

        /// <summary>
        /// True if any bit is shared: Treats 6 with Treatment 4 gives true, and with Treatment 1
        /// gives false.
        /// </summary>
        public bool Qualify(long Treatment)
        {
            return (Treats & Treatment) > 0;
        }

        public bool Enabled { get; set; }
        public string Desc { get; set; }
        public short Type { get; set; }
        public bool Unavailable { get; set; }
        public byte Gender { get; set; }
        public bool OutOfStock { get; set; }
    }
}
