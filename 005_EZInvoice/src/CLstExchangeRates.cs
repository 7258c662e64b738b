using System.Collections.Generic;

namespace EZInvoice
{
    /// <summary>
    /// The exchange rates frmInvoice works with: slots 0 to 3 are currencies 0 to 3, slot 4 the
    /// country's additional currency (InvoiceEngine fills them through InvoiceUser.SetExchangeRate).
    /// </summary>
    public class CLstExchangeRates
    {
        private short[] _aCurrency = new short[] { 0, 1, 2, 3, 0 };
        private decimal[] _aRate = new decimal[] { 1, 1, 1, 1, 1 };

        public int Count { get { return _aRate.Length; } }

        public List<decimal> lstRates { get { return new List<decimal>(_aRate); } }

        public void SetExchangeRate(int iIndex, short iCurrency, decimal cRate)
        {
            _aCurrency[iIndex] = iCurrency;
            _aRate[iIndex] = cRate;
        }

        /// <summary>The rate of the currency; 1 when it has no slot or no rate.</summary>
        public decimal GetExchangeRate(int iCurrency)
        {
            for (int i = 0; i < _aCurrency.Length; i++)
                if (_aCurrency[i] == iCurrency && _aRate[i] > 0)
                    return _aRate[i];
            return 1;
        }
    }
}
