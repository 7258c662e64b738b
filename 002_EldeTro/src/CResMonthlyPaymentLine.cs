/*
 * Plain data holder for one monthly payment of a reservation: its index, amount, the part paid by
 * the client, invoice key and date.
 */
using System;

namespace EldeTro
{
    public class CResMonthlyPaymentLine
    {
        public int iPaymentIndex;
        public decimal cAmount;
        public decimal cPaid_ByClient;
        public int iInvoiceInternalKey;
        public DateTime dtDate;
    }
}
