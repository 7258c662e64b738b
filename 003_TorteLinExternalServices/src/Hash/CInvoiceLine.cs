using System;
using System.Data;

namespace TorteLin.External.Services.Hash
{
    /// <summary>
    /// One item line of an exported invoice. Fill takes the line amount after the line's own
    /// discount, applies the document discount, turns it into local currency and splits it into
    /// net and VAT by the line's VAT rate.
    /// </summary>
    public class CInvoiceLine
    {
        public int iItemInternalKey;
        public short iRefType;
        public short iCurrency;
        public decimal cExchangeRate = 1;
        public short iQty;
        public decimal cVatPercent;
        public decimal cAmount_NoVat;
        public decimal cVat;

        public void Fill(DataRowView dr, bool bPriceWithNoVat, short iInvoiceType, decimal cDocDiscountPercent)
        {
            iItemInternalKey = Convert.ToInt32(CInvoiceHeader.Value(dr, "iItemInternalKey", 0));
            iRefType = Convert.ToInt16(CInvoiceHeader.Value(dr, "iRefType", 0));
            iCurrency = Convert.ToInt16(CInvoiceHeader.Value(dr, "iCurrency", 0));
            cExchangeRate = Convert.ToDecimal(CInvoiceHeader.Value(dr, "cExchangeRate", 1));
            iQty = Convert.ToInt16(CInvoiceHeader.Value(dr, "iQty", 1));
            cVatPercent = Convert.ToDecimal(CInvoiceHeader.Value(dr, "cVat", 0));

            decimal cAmount = Convert.ToDecimal(dr["cLineAmount"]);
            if (cAmount > 0 && cDocDiscountPercent > 0)
            {
                cAmount -= cAmount * cDocDiscountPercent / 100;
            }
            if (iCurrency > 0)
            {
                cAmount *= cExchangeRate;
            }
            if (iInvoiceType == (short)EldeTro.eInvoiceType_t.InvoiceCredit)
            {
                cAmount = -cAmount;
            }

            // A price without VAT gets the VAT added on top; otherwise the VAT is taken out of it.
            // At 17%, a price of 100 without VAT and a price of 117 with VAT both give 100 net and 17 VAT.
            if (bPriceWithNoVat)
            {
                cAmount_NoVat = Math.Round(cAmount, 2);
                cVat = Math.Round(cAmount * cVatPercent / 100, 2);
            }
            else
            {
                cAmount_NoVat = Math.Round(cAmount / (1 + cVatPercent / 100), 2);
                cVat = Math.Round(cAmount, 2) - cAmount_NoVat;
            }
        }
    }
}
