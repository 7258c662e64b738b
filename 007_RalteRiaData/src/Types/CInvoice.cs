/*
 * Groups an invoice header with arrays of its lines and its tenders.
 */
namespace RalteRia.Data.Types
{
    public class CInvoice
    {
        public CInvoiceHeader Header = new CInvoiceHeader();
        /// <summary>
        /// Both arrays start null, not empty, so readers must check for null before looping.
        /// </summary>
        public CInvoiceLines[] lstLines = null;
        public CInvoiceTender[] lstTender = null;
    }
}
