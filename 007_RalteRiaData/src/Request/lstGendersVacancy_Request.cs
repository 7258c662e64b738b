/*
 * Vacancy request like GendersVacancy_Request but with two treat types instead of one. Both
 * classes derive only from BaseRequest, so neither can stand in for the other.
 */
using System.Collections.Generic;

namespace RalteRia.Data.Request
{
    public class lstGendersVacancy_Request: BaseRequest
    {
        public int iHotelId { get; set; }
        public string dtStart { get; set; }
        public int iDuration { get; set; }

        public int iTreatType_1 { get; set; }
        public int iTreatType_2 { get; set; }

        public RalteRia.Data.Types.bxCart Cart { get; set; }
        public List<RalteRia.Data.Types.CCart_Extra_Activities> OnScreen_Extras { get; set; }
    }
}
