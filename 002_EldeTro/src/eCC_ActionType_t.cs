/*
 * Card transaction action kinds numbered 0 to 8. Credit is 8 here but 3 or 2 in the two
 * payment-type enums.
 */
namespace EldeTro
{
    public enum eCC_ActionType_t
    {
        Regular = 0,
        Athorized = 1,
        AthorizationOnly = 2,
        CardCheck = 3,
        CardCheck2_Auth = 4,
        CardFill = 5,
        ctOnePayment_CreditCard = 6,
        ctOnePayment_Isracredit = 7,
        Credit = 8
    }
}
