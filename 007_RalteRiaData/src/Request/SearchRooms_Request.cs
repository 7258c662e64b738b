/*
 * Room availability search: hotel, sub-items, check-in and check-out as strings, one CPax per
 * requested room, agent, currency, current cart and language.
 */
using System.Collections.Generic;

namespace RalteRia.Data.Request
{
    public class SearchRooms_Request: BaseRequest
    {
        public int iHotelId { get; set; }
        public List<int> SubItemIds { get; set; }
        public string dtStart { get; set; }
        public string dtCheckOut { get; set; }
        public List<CPax> lstUsrRequestRooms { get; set; }
        public short iAgentId { get; set; }
        public short iCurrency { get; set; }
        public Types.bxCart Cart { get; set; }
        public short iLang { get; set; }

    }
}
