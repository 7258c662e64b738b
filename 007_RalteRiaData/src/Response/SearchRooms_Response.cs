/*
 * Room-search result: room types with their boards in Results, and per-room vacancy in
 * AvailableRooms.
 */
using System.Collections.Generic;

namespace RalteRia.Data.Response
{
    public class SearchRooms_Response : BaseResponse
    {
        public List<CRoomInfo> Results { get; set; }
        public List<CRoomVacancyInfo> AvailableRooms { get; set; }
    }
}
