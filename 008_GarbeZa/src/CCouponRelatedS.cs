/*
 * Two enumerations, one of coupon kinds and one of attribution sources; None is 99 rather than
 * zero, so a zero-initialised coupon type reads as Paying.
 */
namespace GarbeZa
{
    public enum eCouponType_t
    {
        None = 99,
        Paying = 0,
        Offsetting = 1,
    }

    public enum eAttribution_t
    {
        NotSet = 0,
        Reservation = 1,
        Manual = 2,
        CouponCompany = 3,
        CashRegister = 4,
        PropetyMng = 5,
        PreSaleCoupons = 6,
        Restaurant = 7,
        PaymentToPropertyOwner = 8,
        InvPay_for_ServiceInvoice = 9,
        InvPay_for_Delivery = 10,
    }

}
