/*
 * Both inherits InvoiceLinkRequest and nests another instance of it, adding a clerk id.
 */
namespace RalteRia.Data.Request
{
    public class InternalInvoiceLinkRequest : InvoiceLinkRequest
    {
        public InvoiceLinkRequest Request { get; set; }
        public int ClerkId { get; set; }
    }
}
