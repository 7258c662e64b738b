/*
 * Mail request naming an order and a reservation line, a link, a list of recipient strings and a
 * short client-item id.
 */
using System.Collections.Generic;

namespace RalteRia.Data.Request
{
    public class SendMailRequest: BaseRequest
    {
        public int OrderId { get; set; }

        public string Link { get; set; }

        public List<string> Recipients { get; set; }

        public int ReservationLineId { get; set; }

        public short ItemClientsId { get; set; }
    }
}
