using RalteRia.Data.Types;

namespace RalteRia.Data.Request
{
    /// <summary>
    /// Invoices report filter: by client, else by order, else by dates (yyyy-MM-dd), business
    /// index, invoice type and VAT mode.
    /// </summary>
    public class RptInvoices_Request
    {
        public short iItemId;
        public short iResItemId;
        public string dtStart;
        public string dtEnd;
        public int iClientId;
        public int iOrderId;
        public short iHPIndex;
        public bool bFilterby_InvoiceType;
        public short iInvoiceType;
        public eRptInvoicesVat_t eRptInvoicesVat;
    }
}
