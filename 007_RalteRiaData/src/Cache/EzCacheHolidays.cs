/*
 * Holds one cached date range for an item, where End and the Holiday flag may be absent.
 */
using System;

namespace RalteRia.Data.Cache
{
    public class EzCacheHolidays
    {
        public short ItemId { get; set; }

        public DateTime Start { get; set; }

        public DateTime? End { get; set; }

        public bool? Holiday { get; set; }
    }
}
