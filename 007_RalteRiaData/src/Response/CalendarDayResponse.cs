/*
 * Day-calendar response: a list of weeks plus a CalList, alongside Ok and Message.
 */
using System.Collections.Generic;
using RalteRia.Data.Entity;

namespace RalteRia.Data.Response
{
    public class CalendarDayResponse : BaseResponse
    {
        public List<CalWeek> Weeks { get; set; }

        public CalList CalList { get; set; }
    }
}
