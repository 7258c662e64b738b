/*
 * Sets None to 99 rather than 0, so default(eCouponType_t) is Paying, not None.
 */
namespace RalteRia.Data.Types
{
    public enum eCouponType_t
    {
        None=99,
        Paying = 0,
        Offsetting = 1,
        OffsettingPercentage = 2,
    }
}
