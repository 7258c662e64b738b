/*
 * Source a record is attributed to, numbered from NotSet (0) to Agent (18). The values are
 * explicit and contiguous, so NotSet is also the default of an unset field.
 */
namespace EldeTro
{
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
        ExternalRestaurant = 11,
        OpenCredit = 12,
        MonthlyPayment = 13,
        Presale = 14,
        MonthlyPaymentRecipientTransfer = 15,
        Tour = 16,
        ColesDebtBalance = 17,
        Agent = 18
    }
}
