/*
 * Holds the seating settings for one item and one meal type, which is Lunch with a start time of
 * "12:00" by default. It also works out the clock time at which each seat starts.
 */
using RalteRia.Data.Types;
using System;

namespace RalteRia.Data.Entity
{
    public class CResturante_Seat_Settings
    {
        public short iItemId;
        public int iMaxQty;
        public int iPlusMinus;
        public int iSeats;
        public int iDuration;
        public eExtraType_t eExtraType = eExtraType_t.Lunch;
        public string sStartTime = "12:00";

        public CResturante_Seat_Settings() { }
        public CResturante_Seat_Settings(eExtraType_t a_eExtraType)
        {
            eExtraType = a_eExtraType;
        }

        /// <summary>
        /// Seat 0 returns an empty string. Seat n starts (n-1)*iDuration minutes after sStartTime,
        /// so with "12:00", iDuration 90 and seat 3 the result is "15:00". Only the hour and minute
        /// are returned, so a time that runs past midnight wraps around.
        /// </summary>
        public string GetSeatStartTime(int iSeat)
        {
            if (iSeat == 0)
            {
                return "";
            }
            var oStartTime = Convert.ToDateTime("2001-01-01 " + sStartTime);
            oStartTime = oStartTime.AddMinutes(iDuration * (iSeat - 1));

            return oStartTime.ToString("HH:mm");
        }

    }
}
