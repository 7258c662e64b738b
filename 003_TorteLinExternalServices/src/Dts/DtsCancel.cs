/*
 * Defines the payload shapes for cancelling an earlier coupon operation. The request carries the
 * terminal identity together with the confirmation number and organization id of the operation
 * being cancelled. The result returns those same fields with an outcome and the customer.
 */
using System.Net.Http;

namespace TorteLin.External.Services.Dts
{
    public class DtsCancelRequest
    {
        public CancelRequest Request { get; set; }
        public string DtsConfirmationNumber { get; set; }
        public string ConfirmationOrganizationId { get; set; }
    }

    public class CancelRequest
    {
        //  "Request": {
        //  "ForeignTerminal": "x", // our id globaly 
        //  "TerminalNumber": "x", // our id inside company
        //},

        public string ForeignTerminal { get; set; }
        public string TerminalNumber { get; set; }
    }

    /// <summary>
    /// Result and Customer are the same types used by the balance and benefit replies, so result
    /// codes are read the same way.
    /// </summary>
    public class DtsCancelResult
    {
        public Result Result { get; set; }
        public Customer Customer { get; set; }
        public string DtsConfirmationNumber { get; set; }
        public string ConfirmationOrganizationId { get; set; }

    }

}
