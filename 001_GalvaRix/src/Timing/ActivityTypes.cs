/*
 * Collects the activity types available for an item and extra into a dictionary keyed by activity
 * id, plus one guest-room entry when the sub-item's flag allows it, and also offers them as a
 * sorted list. Both views are built on first read and cached, so Data, ItemId, ExtraId, SubItemId,
 * GuestRoom and Qty must be set beforehand.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Linq;
using EldeTro;
using EldeTro.Cache;

namespace GalvaRix.Timing
{
    public class ActivityTypes
    {
        private Dictionary<short, ActivityType> _Types;
        private List<ActivityType> _Values;

        public short ItemId { get; set; }
        public short ExtraDept { get; set; }
        public short ExtraId { get; set; }
        public int SubItemId { get; set; }
        public string GuestRoom { get; set; }
        public short Qty { get; set; }
        public BCDBInterface Data { get; set; }

        public Dictionary<short, ActivityType> Types
        {
            get
            {
                if (_Types == null)
                {
                    List<bxActivitiesJoinExtras> ActivitiesJoinExtras = this.Data.ActivitiesJoinExtras(this.ItemId, this.ExtraId);
                    _Types = new Dictionary<short, ActivityType>();

                    // Only joins with bStatus set whose type is active are kept; a repeated
                    // activity id overwrites the earlier entry.
                    foreach (bxActivitiesJoinExtras Activity in ActivitiesJoinExtras)
                        if (Activity.bStatus)
                        {
                            bxActivitiesTypes ActivityType = this.Data.ActivitiesType(this.ItemId, Activity.iActivityId);

                            if (ActivityType.bActive)
                            {
                                ActivityType T = new ActivityType { ActivityId = Activity.iActivityId, DeptId = ActivityType.iDeptId, Desc = ActivityType.sDesc, ItemId = this.ItemId, Qty = ActivityType.iQty, Type = (byte)ActivityType.iType, Sort = ActivityType.iSort };
                                _Types[T.ActivityId] = T;
                            }
                        }

                    if (this.SubItemId > 0)
                    {
                        RalteRia.Data.Cache.bxSubItems SubItem = this.Data.SubItems(this.ItemId)[this.SubItemId];

                        // Bit value 2 of iFlag adds an extra entry with id -1, described by
                        // GuestRoom and sized by Qty; its Sort of 1000 puts it after every type
                        // with a lower Sort in Values.
                        if ((SubItem.iFlag & 2) > 0)
                        {
                            ActivityType T = new ActivityType { ActivityId = -1, DeptId = 5, Desc = this.GuestRoom, ItemId = 0, Qty = this.Qty, Type = 7, Sort = 1000 };
                            _Types[T.ActivityId] = T;
                        }
                    }
                }
                return _Types;
            }
        }

        public List<ActivityType> Values
        {
            get
            {
                if (_Values == null)
                    _Values = this.Types.Values.OrderBy(AT => AT.Sort).ThenBy(AT => AT.Desc).ToList();

                return _Values;
            }
        }
    }
}
