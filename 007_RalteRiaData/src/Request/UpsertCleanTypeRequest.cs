/*
 * Wraps a CleanType entity with a flag for checking whether values changed.
 */
using RalteRia.Data.Entity;

namespace RalteRia.Data.Request
{
    public class UpsertCleanTypeRequest : BaseRequest
    {
        public CleanType CleanType { get; set; }
        public bool CheckValueChanged { get; set; }
    }
}
