/*
 * Uses implicit values, so Coupons is 0 and the default, while None comes last as 2.
 */
namespace RalteRia.Data.Types
{
    public enum eFormCouponTypes_t
    {
        Coupons,
        Vouchers,
        None

    }
}
