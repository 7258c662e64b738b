/*
 * Enumerations for day-use time choices, plus the data node for one day-use price entry. Each
 * entry is a base price that covers a number of minutes, then a fixed charge for each further
 * interval, which is how CalcSIFullPrice_DayUse applies them.
 */
namespace GarbeZa
{
    public enum eDayUseTimeType_t
    {
        NotSet = 0,
        Standard = 1,
        Special = 2
    }

    public enum eDayUseTimeStandardType_t
    {
        NotSet = 0,
        TwelveHours = 1,
        TwentyFourHours = 2,
    }

    public enum eDayUseTimeTwelveHourOptions_t
    {
        None = 0,
        MorningShift = 1,
        AfternoonShift = 2,
        NightShift = 3,
    }

    public enum eDayUseTimeStandardInOrOut_t
    {
        NotSet = 0,
        Morning = 1,
        Afternoon = 2,
        Night = 3,
    }

    public class CDayUsePriceListNode
    {
        public int iSubItemId = 0;
        public decimal cPrice = 0;
        public int iMinutesInPrice = 0;
        public decimal cPriceEachInterval = 0;
        public int iMinutesExtraInterval = 0;

    }
}
