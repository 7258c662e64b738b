using System.Collections.Generic;

namespace RalteRia.Data.Request
{
    /// <summary>
    /// Emails an invoice link; the recipient list and the client lookup fields travel together.
    /// </summary>
    public class SendInvoiceRequest: BaseRequest
    {
        /// <summary>
        /// Multiple recipients can be sent but the first one is the main one for the current reservation but ClientId + ItemClientsId can target only the main
        /// </summary>
        public List<string> Recipients { get; set; }

        /// <summary>
        /// Link to be sent
        /// </summary>
        public string Link { get; set; }

        /// <summary>
        /// 1=Reservation (Used in Front End), 2=Final (Used in BackEnd only)
        /// </summary>
        public byte InvoiceType { get; set; }

        /// <summary>
        /// Reservation's relative/friend Id (Mostly is you)
        /// </summary>
        public int ClientId { get; set; }

        /// <summary>
        /// Where to look for Email in Record of ClientId
        /// </summary>
        public short ItemClientsId { get; set; }
    }
}
