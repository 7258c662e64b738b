/*
 * Occupancy totals for one item and sub-item: room identity fields plus the same counters
 * CSIOccResInfo has, with arrMonthResInfo and aWeekDaysResInfo holding CSIOccResInfo breakdowns.
 */
using System.Collections.Generic;

namespace EldeTro
{
    public struct CSIOccInfo
    {
        public short iItemId;
        public int iSubItemId;
        public short iQty;
        public string sName;
        public short iStandardPersons;
        public bool bExcStat;
        public bool bDeletedRoom;
        public short iOcc;
        public int iOccPersons;
        public short iOOO;
        public short iOTH_OU;
        public short iReservations;
        public short iCancellations;
        /// <summary>
        /// This is a struct, so a copy still shares this dictionary and both arrays with the
        /// original, because those are reference types.
        /// </summary>
        public Dictionary<string, int> lstDistinctOrderId;
        public CSIOccResInfo[] arrMonthResInfo;
        public CSIOccResInfo[] aWeekDaysResInfo;
    }
}
