/*
 * External coupon issuer codes, contiguous from 10 to 17, with no member at 0.
 */
namespace EldeTro
{
    public enum eExternalCouponCompanies
    {
        DTS = 10,
        ICMEGA = 11,
        MULTIPASS = 12,
        Leumi = 13,
        Visa = 14,
        Ilan = 15,
        newIsrael = 16,
        MidaLia = 17
    }
}
