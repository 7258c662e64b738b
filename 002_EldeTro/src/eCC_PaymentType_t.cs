/*
 * Zero-based counterpart of eCCPaymentType_t: each shared name has a value one lower here.
 */
namespace EldeTro
{
    public enum eCC_PaymentType_t
    {
        Regular = 0,
        Payments = 1,
        Credit = 2
    }
}
