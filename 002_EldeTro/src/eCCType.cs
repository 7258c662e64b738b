/*
 * Card issuer codes where None is 0 and UnknownCardType is 7, placed among the named issuers.
 */
namespace EldeTro
{
    public enum eCCType
    {
        None = 0,
        IsraCard = 1,
        VisaCal = 2,
        Dyners = 3,
        AmericanExpress = 4,
        JCB = 5,
        LeumiCard = 6,
        UnknownCardType = 7,
        Star = 8,
        Cal = 9
    }
}
