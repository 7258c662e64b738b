/*
 * Request types for a channel hotel search: credentials, a start date split into year, month and
 * day, the night count, and guest counts by age band.
 */
using RalteRia.Data.Types;

namespace RalteRia.Data.Request
{
    public class wsDate
    {
        public int Year;
        public int Month;
        public int Day;
    }

    public class wsAuthentication
    {
        public string sUsrName;
        public string sPwd;
    }

    /// <summary>
    /// Channel search for one hotel, a start date and a night count.
    /// </summary>
    public class wsSearchHorels_Request
    {
        public wsAuthentication Authentication;
        public short Id_AgencyChannel;
        public short Id_Hotel;
        public bool bDailyPrice;
        /// <summary>
        /// Date_Start is a class, so it is null until set. Its parts are plain ints with no range
        /// check, so Month 13 is accepted here.
        /// </summary>
        public wsDate Date_Start;
        public int iNights;
        public eCurrency_t eCurrency;
        public eBoardBase_t eBoardBase;
        public eResultOption_t eBoardBaseOption;
        public eResultOption_t eRoomTypeCodeOption;
        public short iAdults;
        public short iChilds;
        public short iInfants;
    }
}
