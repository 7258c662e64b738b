/*
 * Occupancy counters for one breakdown bucket, with dtHeadOfMonth and arrDayilyResInfo for a
 * per-day split into CSIOccDailyResInfo entries.
 */
using System;
using System.Collections.Generic;

namespace EldeTro
{
    public struct CSIOccResInfo
    {
        public short iOcc;
        public int iOccPersons;
        public short iOOO;
        public short iOTH_OU;
        public int iNightsInRange;
        public short iReservations;
        public short iCancellations;
        public Dictionary<string, int> lstDistinctOrderId;
        public string sDesc;
        public DateTime dtHeadOfMonth;
        public CSIOccDailyResInfo[] arrDayilyResInfo;
    }
}
