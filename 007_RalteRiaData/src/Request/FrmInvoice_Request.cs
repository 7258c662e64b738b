/*
 * Wraps one CFrmInvoiceRequest entity inside a BaseRequest subtype.
 */
using RalteRia.Data.Entity;

namespace RalteRia.Data.Request
{
    public class FrmInvoice_Request: BaseRequest
    {
        public CFrmInvoiceRequest Request { get; set; }
    }
}
