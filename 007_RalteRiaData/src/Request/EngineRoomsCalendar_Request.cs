/*
 * Booking engine room requests: a month's calendar for chosen sub-items, general engine info with
 * a sub-item filter and a show-case flag, and room details filtered by room types.
 */
using System.Collections.Generic;
namespace RalteRia.Data.Request
{
    public class RoomsCalendar_Request: BaseRequest
    {
        public int iHotelId { get; set; }
        public List<int> SubItemIds { get; set; }
        public short iLang { get; set; }
        public int iMonth { get; set; }
        public int iYear { get; set; }
    }

    public class EngineInfo_Request: BaseRequest
    {
        public int iHotelId { get; set; }

        public short iLang { get; set; }

        public int iFilterSubItemId { get; set; }
        public bool bShowCase { get; set; }
    }

    public class RoomsInfo_Request: BaseRequest
    {
        public int iHotelId { get; set; }
        public short iLang { get; set; }
        public List<int> FilterRoomTypes { get; set; }
    }

}
