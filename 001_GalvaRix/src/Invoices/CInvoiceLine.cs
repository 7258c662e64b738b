/*
 * Declares private fields for an invoice line's discount percent, price and currency.
 */
using System;

namespace GalvaRix.Invoices
{
    public class CInvoiceLine
    {
        private decimal cDiscountPercent;
        private decimal cLinePrice;
        private Int16 iCurrency;
    }
}
