/*
 * Builds a map from company id to coupon id out of the active coupon joins of ItemId. Data and
 * ItemId must be set before Get, and each call to Get replaces CompanyCoupon.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalteRia.Data.Entity;
using EldeTro;

namespace GalvaRix.Coupon
{
    public class CouponCompanies
    {
        public BCDBInterface Data { get; set; }

        public Int16 ItemId { get; set; }

        public Dictionary<int, int> CompanyCoupon { get; set; }

        public void Get()
        {
            var joins = Data.TblJoins(ItemId, eJoinType_t.Coupon_Coupon).Where(T => T.bActive).OrderBy(T => T.iRightId).ToList();

            CompanyCoupon = new Dictionary<int, int>();

            foreach (var join in joins)
            {
                var iCouponId = join.iLeftId;
                var iCompanyId = join.iRightId;

                // The indexer throws for a missing key, so only the first join for each company is
                // stored, taken in the stable iRightId order.
                try
                {
                    var iExistingCouponId = CompanyCoupon[iCompanyId];
                }
                catch
                {
                    CompanyCoupon[iCompanyId] = iCouponId;
                }
            }
        }
    }
}
