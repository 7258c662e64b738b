/*
 * Vacancy request for one hotel from a start date string over a duration with a single treat type,
 * also carrying the cart and on-screen extras.
 */
using System.Collections.Generic;

namespace RalteRia.Data.Request
{
    public class GendersVacancy_Request: BaseRequest
    {
        public int iHotelId { get; set; }
        public string dtStart { get; set; }
        public int iDuration { get; set; }
        public int iTreatType { get; set; }

        public RalteRia.Data.Types.bxCart Cart { get; set; }
        public List<RalteRia.Data.Types.CCart_Extra_Activities> OnScreen_Extras { get; set; }
    }
}
