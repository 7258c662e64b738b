using System;

namespace RalteRia.Data.Request
{
    /// <summary>
    /// Has no base class, so it carries only the range to invalidate.
    /// </summary>
    public class EzCacheRequest
    {
        public EzCacheRange Range { get; set; }
    }

    public class EzCacheRange
    {
        /// <summary>
        /// 0050 = Hotels,
        /// 0051 = Rates Hotel,
        /// 0052 = Employees
        /// </summary>
        public short ItemId { get; set; }

        /// <summary>
        /// Invalidate Only One Item of the Item
        /// </summary>
        public  int SubItemId { get; set; }

        /// <summary>
        /// From and To are non-nullable, so an unset range arrives as DateTime.MinValue.
        /// </summary>
        public DateTime From { get; set; }
        public DateTime To { get; set; }

        public int AgencyChannel { get; set; }
    }
}
