using System;
using System.Data;

namespace TorteLin.External.Services.Hash
{
    /// <summary>
    /// One payment of an exported invoice. cAmount is stored in local currency and already signed
    /// (negative for refunds); sDetails holds the ";"-separated card or cheque details.
    /// </summary>
    public class CTenderLine
    {
        public short iTenderId;
        public short iCurrency;
        public decimal cAmount;
        public decimal cExchangeRate = 1;
        public string sDetails = "";

        public void Fill(DataRowView dr)
        {
            iTenderId = Convert.ToInt16(dr["iTenderId"]);
            iCurrency = Convert.ToInt16(CInvoiceHeader.Value(dr, "iCurrency", 0));
            cAmount = Convert.ToDecimal(dr["cLineAmount"]);
            cExchangeRate = Convert.ToDecimal(CInvoiceHeader.Value(dr, "cExchangeRate", 1));
            sDetails = CInvoiceHeader.Value(dr, "sDetails", "").ToString();
        }
    }
}
