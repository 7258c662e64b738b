namespace EZMisc
{
    /// <summary>Per-board flag: the board must rebuild its page when it is shown again.</summary>
    public class CMyPage
    {
        public bool bNeedRefreshDisply;
    }
    public class CMyPages
    {
        public CMyPage CalendarRooms = new CMyPage();
        public CMyPage ActivityBoard = new CMyPage();
        public CMyPage ActvAirPortBoard = new CMyPage();
        public CMyPage AttractionsBoard = new CMyPage();
        public CMyPage DayUseBoard = new CMyPage();
        public CMyPage Reservations = new CMyPage();
    }
}
