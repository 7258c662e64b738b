/*
 * Declares private fields for one tender: its id, currency, two prices and a details string.
 */
using System;
namespace GalvaRix.Invoices
{
    public class CCinvoiceTender
    {
        private Int16 iTenderId;
        private Int16 iCurrency;
        private decimal cTenderPrice;
        private decimal cTenderForignPrice;
        private string sDetails;
    }
}
