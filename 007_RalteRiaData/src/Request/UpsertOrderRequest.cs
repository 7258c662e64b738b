using System.Collections.Generic;
using RalteRia.Data.Entity;
using RalteRia.Data.Types;

namespace RalteRia.Data.Request
{
    /// <summary>
    /// An order to save. ApprovedErrors holds the warning codes the user has already accepted, so a
    /// save sent again passes the checks that raised them.
    /// </summary>
    public class UpsertOrderRequest: BaseRequest
    {
        public short Lang { get; set; }
        public ePermissionLevel Permission { get; set; }
        public Order Order { get; set; }
        public List<int> ApprovedErrors { get; set; }

        public bool Approved(int Error)
        {
            return ApprovedErrors != null && ApprovedErrors.Contains(Error);
        }
    }
}
