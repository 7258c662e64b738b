/*
 * Holds one item's overbooking status for a date and saves it through Data.InsUpdItemOverBooking,
 * passing the enum as a short. Data must be assigned before InsUpd is called.
 */
using System;

namespace EldeTro
{
    public class CItemOverBookingBase
    {
        public short iItemId;
        public DateTime dtDate;
        public eOverBooking_t eOverBooking;

        public BCDBInterface Data { get; set; }

        public short iStatus {
            get
            {
                return Convert.ToInt16(this.eOverBooking);
            }
        }
        public bool InsUpd()
        {
            return Data.InsUpdItemOverBooking(this.iItemId, this.dtDate, this.iStatus);
        }

    }
}
