/*
 * Plain record for one tender entry on an invoice, with amount, currency and exchange rate.
 */
using System;

namespace RalteRia.Data.Types
{
    public class CInvoiceTender
    {
        /// <summary>
        /// Same name and type as the key on the header and line classes.
        /// </summary>
        public Int32 iInvoiceInternalKey;
        public Int16 iItemId;
        public Int32 iLineId;
        public Int16 iTenderId;
        public decimal cAmount;
        public string sDetails;
        public Int16 iCurrency;
        public decimal cExchangeRate;
    }
}
