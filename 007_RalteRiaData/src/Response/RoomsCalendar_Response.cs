/*
 * Response that carries an array of rooms calendar days, alongside Ok and Message.
 */
using RalteRia.Data.Types;

namespace RalteRia.Data.Response
{
    public class RoomsCalendar_Response : BaseResponse
    {
        public wsCalendarDay[] Results { get; set; }
    }

}
