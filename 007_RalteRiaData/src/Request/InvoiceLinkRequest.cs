/*
 * Asks for an invoice link by internal invoice key and language.
 */
namespace RalteRia.Data.Request
{
    public class InvoiceLinkRequest : BaseRequest
    {
        public int InvoiceInternalKey { get; set; }
        public short Lang { get; set; }
    }
}
