/*
 * Same grouping as CInvoice, with the header replaced by CInvoiceHeader2.
 */
namespace RalteRia.Data.Types
{
    public class CInvoice2
    {
        public CInvoiceHeader2 Header = new CInvoiceHeader2();
        /// <summary>
        /// Line and tender arrays start null and have the same element types as in CInvoice.
        /// </summary>
        public CInvoiceLines[] lstLines = null;
        public CInvoiceTender[] lstTender = null;
    }
}
