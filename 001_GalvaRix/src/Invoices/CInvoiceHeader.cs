/*
 * Declares private fields for an invoice header: item and invoice keys, the created, value and
 * payment times, the register, clerk and waiter, the diner count, the invoice type, client
 * details, exchange rate, VAT and pre-VAT amounts, iHPIndex, currency and total.
 */
using EldeTro;
using System;

namespace GalvaRix.Invoices
{
    public class CInvoiceHeader
    {
        private Int16 iItemId;
        private Int16 iResItemId;
        private Int32 iInvoiceInternalKey;
        private System.DateTime dtCreated;
        private System.DateTime dtValue;
        private System.DateTime dtPayment;
        private Int16 iCashRegistrNo;
        private Int16 iClerkId;
        private string sClerkName;
        private Int16 iDiners;
        private string sWaiterName;

        private Int16 iInvoiceType;
        private Int32 iClientId;
        private string sClientName;
        private string sClientTel1;
        private string sClientAddress;
        private string sClientID;
        private decimal cExchangeRate;
        private decimal cVatPrice;
        private decimal cPriceBeforeVat;
        private Int16 iHPIndex;
        private Int16 iCurrency;
        private decimal cTotal;
    }
}
