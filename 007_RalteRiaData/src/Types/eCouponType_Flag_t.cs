/*
 * Defines coupon flags as powers of two from 1 to 256, plus None at 0, so values combine with |
 * and test with &. For example, Weekend | Extra is 36.
 */
namespace RalteRia.Data.Types
{
    public enum eCouponType_Flag_t
    {
        None = 0,
        MultiplyQty = 1,
        DiscountCoupon = 2,
        Weekend = 4,
        MidWeek = 8,
        Lina = 16,
        Extra = 32,
        Quantitative = 64,
        OrderConfirmationHideValue = 128,
        asBuy = 256
    }
}
