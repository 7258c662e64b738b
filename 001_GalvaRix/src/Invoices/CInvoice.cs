/*
 * Pairs an invoice with a business header that callers set through a public field.
 */
using EldeTro;

namespace GalvaRix.Invoices {
    public class CInvoice {
        public BCInvoiceBusinessHeader BusinessHeader;

        public CInvoice() { }
    }
}
