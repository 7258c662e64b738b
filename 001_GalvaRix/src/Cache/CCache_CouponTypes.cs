/*
 * Connects the coupon-types cache base to the database interface given at construction. Both
 * loaders and the first-time load call dsCouponTypes_2 with an item id and a short key, rows are
 * mapped by each line's Fill, and copies come from the xCouponTypes copy constructor.
 */
using EldeTro;
using EldeTro.Cache;
using System.Collections.Generic;
using System.Data;

namespace GalvaRix.Cache
{
    public class CCache_CouponTypes : BCache_CouponTypes
    {
        private BCDBInterface _DBInterface;
        public CCache_CouponTypes(BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
        }
        public override bxCouponTypes NewLine(short iItemId, int iPK)
        {
            bxCouponTypes B = new xCouponTypes();
            B.iItemId = iItemId;
            B.iCouponId = iPK;
            return B;
        }

        protected override DataSet _ds(short iItemId)
        {
            // Passing 0 as the key gives the same call as the keyed overload with PK 0.
            return _DBInterface.dsCouponTypes_2(iItemId, 0);
        }

        protected override DataSet _ds(short iItemId, int PK)
        {
            // The int key is narrowed to short, so in an unchecked context keys above 32767 wrap,
            // and 70000 arrives as 4464.
            return _DBInterface.dsCouponTypes_2(iItemId, (short)PK);
        }

        protected override DataSet _dsFirstTime(short iItemId)
        {
            return _ds(iItemId);
        }

        protected override void Clean(ref bxCouponTypes L, DataRow dr)
        {
            L.Fill(dr);
        }

        protected override bxCouponTypes Copy(bxCouponTypes ToCopy)
        {
            return new xCouponTypes(ToCopy);
        }

        protected override List<bxCouponTypes> Copy(List<bxCouponTypes> lstToCopy)
        {
            List<bxCouponTypes> L = new List<bxCouponTypes>();
            foreach (bxCouponTypes ddL in lstToCopy)
            {
                L.Add(new xCouponTypes(ddL));
            }
            return L;
        }
    }

}
