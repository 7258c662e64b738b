/*
 * Booking engine requests about extras: info for one extra, a filtered search, minimum quantity
 * against a cart, a month's calendar, hourly vacancy, treatment types, durations, and a price for
 * a given duration, price category and start. Each names the hotel by iHotelId and also carries a
 * language, an extra id, or both.
 */
using System.Collections.Generic;

namespace RalteRia.Data.Request
{
    public class EngineExtra_Info_Request: BaseRequest
    {
        public int iHotelId { get; set; }
        public short iLang { get; set; }
        public int iExtraId { get; set; }
    }
    public class SearchExtras_Request: BaseRequest
    {
        public int iHotelId { get; set; }
        public short iLang { get; set; }
        public int ieEngineExtras_DisplayType { get; set; }
        /// <summary>
        /// lstFilterDepts, lstFilterExtraIds and bIsKiosk are public fields, not properties, so a
        /// serializer or binder that reads only properties will skip them.
        /// </summary>
        public List<int> lstFilterDepts;
        public List<int> lstFilterExtraIds;

        public bool bIsKiosk;

    }

    public class MinQty_Request: BaseRequest
    {
        public int iHotelId { get; set; }
        public int iExtraId { get; set; }
        public Types.bxCart Cart { get; set; }
    }

    public class ExtraCalendar_Request: BaseRequest
    {
        public int iHotelId { get; set; }
        public int iExtraId { get; set; }
        public int iYear { get; set; }
        public int iMonth { get; set; }
    }

    public class VacancyPerHour_Request: BaseRequest
    {
        public int iHotelId { get; set; }
        public int iExtraId { get; set; }
        public string dt { get; set; }
        public int iExtraQty { get; set; }
        public int iExtraDuration { get; set; }
        public Types.bxCart Cart { get; set; }
        public List<Types.CCart_Extra_Activities> OnScreen_Extras { get; set; }
    }

    public class TreatTypes_Request: BaseRequest
    {
        public int iHotelId { get; set; }
        public short iLang { get; set; }
        public int iExtraId { get; set; }
    }

    public class ExtraDuration_Request: BaseRequest
    {
        public int iHotelId { get; set; }
        public short iLang { get; set; }
        public int iExtraId { get; set; }
    }

    public class ExtraDurationPrice_Request: BaseRequest
    {
        public int iHotelId { get; set; }
        public short iLang { get; set; }
        public int iExtraId { get; set; }
        public int iDuration { get; set; }
        public int iPriceCategoryId { get; set; }
        /// <summary>
        /// Unlike dt in VacancyPerHour_Request and the other string dates here, dtStart is a typed
        /// DateTime.
        /// </summary>
        public System.DateTime dtStart { get; set; }
    }
}
