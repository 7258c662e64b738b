/*
 * Holds one item's cached board settings: the base board, weekday and weekend add-on values for
 * RO, BB, HB and FB in a _0 set and a _1 set, restriction plans and a district. The four bool
 * properties decide whether each board is offered, using only BaseBoard and that board's _0
 * weekday add-on.
 */
namespace RalteRia.Data.Cache
{
    public class EzCacheItemBoard
    {
        public short ItemId { get; set; }

        public int? AgentChannels { get; set; }

        public byte? BaseBoard { get; set; }

        public int? BoardsWeekEndDays { get; set; }

        public int? ExtWeekEndDays { get; set; }

        public short? Add_RO_0 { get; set; }

        public short? Add_BB_0 { get; set; }

        public short? Add_HB_0 { get; set; }

        public short? Add_FB_0 { get; set; }

        public short? Add_RO_WE_0 { get; set; }

        public short? Add_BB_WE_0 { get; set; }

        public short? Add_HB_WE_0 { get; set; }

        public short? Add_FB_WE_0 { get; set; }

        public byte? RestrictionPlan_RO { get; set; }

        public byte? RestrictionPlan_BB { get; set; }

        public byte? RestrictionPlan_HB { get; set; }

        public byte? RestrictionPlan_FB { get; set; }

        public short? Add_RO_1 { get; set; }

        public short? Add_BB_1 { get; set; }

        public short? Add_HB_1 { get; set; }

        public short? Add_FB_1 { get; set; }

        public short? Add_RO_WE_1 { get; set; }

        public short? Add_BB_WE_1 { get; set; }

        public short? Add_HB_WE_1 { get; set; }

        public short? Add_FB_WE_1 { get; set; }

        public byte DistrictId { get; set; }

        /// <summary>
        /// A board is offered when BaseBoard holds its code (1 for RO, 2 for BB, 3 for HB, 4 for
        /// FB) or when its _0 add-on is not exactly 0. A null add-on counts as offered, because the
        /// lifted comparison null == 0 is false. Example: BaseBoard 2 with Add_RO_0 null gives
        /// true, and Add_RO_0 set to 0 gives false.
        /// </summary>
        public bool bRO {
            get {
                if ((int?)this.BaseBoard == 1) { return true; }
                if ((int?)this.Add_RO_0 == 0) { return false; }
                return true;
            }
        }

        /// <summary>
        /// Same rule as bRO with code 2 and Add_BB_0. BaseBoard 3 with Add_BB_0 0 gives false,
        /// while BaseBoard 2 gives true whatever Add_BB_0 holds.
        /// </summary>
        public bool bBB {
            get {
                if ((int?)this.BaseBoard == 2) { return true; }
                if ((int?)this.Add_BB_0 == 0) { return false; }
                return true;
            }
        }

        /// <summary>
        /// Same rule with code 3 and Add_HB_0. The _WE_ and _1 add-ons play no part in this
        /// decision.
        /// </summary>
        public bool bHB {
            get {
                if ((int?)this.BaseBoard == 3) { return true; }
                if ((int?)this.Add_HB_0 == 0) { return false; }
                return true;
            }
        }

        /// <summary>
        /// Same rule with code 4 and Add_FB_0. For example, BaseBoard null with Add_FB_0 5 gives
        /// true.
        /// </summary>
        public bool bFB {
            get {
                if ((int?)this.BaseBoard == 4) { return true; }
                if ((int?)this.Add_FB_0 == 0) { return false; }
                return true;
            }
        }
    }
}
