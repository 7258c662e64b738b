/*
 * Keeps display info per currency code; an unknown code reads back as an entry holding only that
 * code and exchange rate 1. Each setter reads the entry, changes one field and stores it back.
 */
using System.Collections.Generic;
using EldeTro;

namespace EZMisc
{
    /// <summary>Currency display info by currency code.</summary>
    public class CCurrencyInfoList
    {
        private readonly Dictionary<short, ST_CurrencyInfo> _Info = new Dictionary<short, ST_CurrencyInfo>();

        public ST_CurrencyInfo GetCurrencyInfo(int iCurrency)
        {
            ST_CurrencyInfo ci;
            if (!_Info.TryGetValue((short)iCurrency, out ci))
            {
                ci.iCurrency = (short)iCurrency;
                ci.cExchangeRate = 1;
            }
            return ci;
        }
        public void SetCurrencySymbol(int iCurrency, string sSymbol)
        {
            ST_CurrencyInfo ci = GetCurrencyInfo(iCurrency);
            ci.sCurrencySymbol = sSymbol;
            // Storing the entry adds the code when it was not yet in the dictionary.
            _Info[(short)iCurrency] = ci;
        }
        public void SetShortDesc(int iCurrency, string sShortDesc)
        {
            ST_CurrencyInfo ci = GetCurrencyInfo(iCurrency);
            ci.sShortDesc = sShortDesc;
            _Info[(short)iCurrency] = ci;
        }
    }
}
