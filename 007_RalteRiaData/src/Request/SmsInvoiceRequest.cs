/*
 * SMS request holding a phone string, an invoice internal key and two short item ids.
 */
using RalteRia.Data.Entity;

namespace RalteRia.Data.Request
{
    public class SmsInvoiceRequest : BaseRequest
    {
        public string Tel { get; set; }
        public short ClientsItemId { get; set; }
        public short ParentItemId { get; set; }
        public int InvoiceInternalKey { get; set; }
    }
}
