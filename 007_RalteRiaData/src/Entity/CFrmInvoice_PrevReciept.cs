namespace RalteRia.Data.Entity
{
    /// <summary>
    /// A receipt already issued on the order and not yet joined to an invoice.
    /// </summary>
    public class CFrmInvoice_PrevReciept
    {
        public int iInvoiceId;
        public int iInvoiceInternalKey;
        public decimal cAmount;
    }
}
