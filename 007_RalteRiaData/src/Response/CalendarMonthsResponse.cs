/*
 * Response that lists calendar months, alongside the base success flag and message.
 */
using System.Collections.Generic;
using RalteRia.Data.Entity;

namespace RalteRia.Data.Response
{
    public class CalendarMonthsResponse : BaseResponse
    {
        public List<CalMonth> Months { get; set; }
    }
}
