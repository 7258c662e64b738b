/*
 * Enumerates business types. NotSet is first, so it is the zero default.
 */
namespace GalvaRix.Invoices
{
    public enum eBussinessType_t
    {
        NotSet,
        HP,
        PrivateCompany,
        LTD,
        Association,
        Non_Profit_Organisation,
        Authorized_Biz,
        exempt_dealer
    }
}
