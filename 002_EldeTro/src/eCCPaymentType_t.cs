/*
 * Card payment kinds starting at 1. eCC_PaymentType_t has the same names starting at 0.
 */
namespace EldeTro
{
    public enum eCCPaymentType_t
    {
        Regular = 1,
        Payments = 2,
        Credit = 3
    }
}
