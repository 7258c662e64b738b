namespace EldeTro
{
    /// <summary>
    /// Weekend day bits: bit n of CItem.iWeekendDays is 2^value. Values follow System.DayOfWeek
    /// (Sunday = 0); Sun_Ext is the Sunday that closes the weekend.
    /// </summary>
    public enum eDayOfWeek_t
    {
        Sun = 0,
        Fri = 5,
        Sat = 6,
        Sun_Ext = 7
    }
}
