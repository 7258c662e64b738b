/*
 * Coupon type with a single member, Adds = 1, so the default value 0 has no name.
 */
namespace EldeTro
{
    public enum eCouponType_t2
    {
        Adds = 1
    }
}
