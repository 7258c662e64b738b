/*
 * Carries a list of InsUpdTiming entities to delete, alongside an order id, a parent item id, a
 * permission and a language.
 */
using RalteRia.Data.Entity;
using System.Collections.Generic;

namespace RalteRia.Data.Request
{
    public class DeleteTimingRequest : BaseRequest
    {
        public short Permission { get; set; }
        public short Lang { get; set; }
        public List<InsUpdTiming> Timings { get; set; }
        public int OrderId { get; set; }
        public short ParentItemId { get; set; }
    }
}
