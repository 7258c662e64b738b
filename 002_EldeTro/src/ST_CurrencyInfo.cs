/*
 * One currency's code, exchange rate, symbol and short description.
 */
namespace EldeTro
{
    public struct ST_CurrencyInfo
    {
        public short iCurrency;
        public decimal cExchangeRate;
        public string sCurrencySymbol;
        public string sShortDesc;
    }
}
