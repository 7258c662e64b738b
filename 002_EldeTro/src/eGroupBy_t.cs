/*
 * Report grouping from None 0 to WeekDays 5, where RoomType_Month combines two groupings.
 */
namespace EldeTro
{
    public enum eGroupBy_t
    {
        None = 0,
        RoomType = 1,
        Room = 2,
        Month = 3,
        RoomType_Month = 4,
        WeekDays = 5
    }
}
