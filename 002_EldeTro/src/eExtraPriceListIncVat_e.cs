/*
 * VAT inclusion for extra prices. ByContext is 0, so it is the default when the value is unset.
 */
namespace EldeTro
{
    public enum eExtraPriceListIncVat_e
    {
        ByContext = 0,
        IncVat = 1,
        NotIncVat = 2
    }
}
