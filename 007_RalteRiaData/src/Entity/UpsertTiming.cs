/*
 * Groups a list of InsUpdTiming entries under one item, token, ResItemId and AddsLineId.
 */
using System.Collections.Generic;

namespace RalteRia.Data.Entity
{
    public class UpsertTiming
    {
        public short ItemId { get; set; }
        public string Token { get; set; }
        public short ResItemId { get; set; }
        public int AddsLineId { get; set; }
        public List<InsUpdTiming> Timings { get; set; }
    }
}
