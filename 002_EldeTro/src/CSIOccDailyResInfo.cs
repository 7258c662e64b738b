/*
 * Occupancy counters for one day, held in CSIOccResInfo.arrDayilyResInfo and keyed by iDayOfMonth.
 */
namespace EldeTro
{
    public struct CSIOccDailyResInfo
    {
        public short iDayOfMonth;
        public short iOcc;
        public int iBedsOcc;
        public short iOOO;
        public short iOTH_OU;
    }
}
