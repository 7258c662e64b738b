/*
 * Builds a grid of rooms by days over a date window and turns it into XML text for a room board.
 * Init fixes the window and loads one CRoom per room row into _lstRooms. Fill then reads
 * reservation lines, and FillLine marks their day cells, either on the given room or on the first
 * row of the sub-item that is free for the whole span. FillMeals and FillCleanings add meal counts
 * and per-day cleanings to the same rooms. The XML methods read this shared state, so call Init,
 * then Fill, then the fills the mode needs, then GetXml.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Xml;

using System.Windows.Forms;

using EldeTro;
using EZMisc;
using EZdb;
using CalvoNix;
using GalvaRix.Reception;
using GarbeZa.MyClasses;

namespace MidaLia
{
    /// <summary>
    /// Summary description for CRoomCalendar.
    /// </summary>
    public class CRoomCalendar
    {
        /// <summary>
        /// Session context read throughout the class. The item id, head-office flag and type,
        /// language, app mode, licence type, cache repository and translation dictionary all come
        /// from it, so a calendar serves one item, or all items for head office, in one language.
        /// </summary>
        private CInfoToken _Token;
        /// <summary>
        /// Database helper used for every query, parameter read and write, stored query text
        /// (SQLQuery) and message text. Init and Fill set its bKeepConnOpen to true for their whole
        /// run and back to false in finally, so the flag is reset even when loading throws part
        /// way.
        /// </summary>
        private CMdb _mdb;

        /// <summary>
        /// First day of the window, with no time of day. Day cell i of every room stands for
        /// _dtStart.AddDays(i), and every index worked out in GetCellInfo, FillLine, FillCleanings
        /// and GetXml is a whole-day distance from this date. Only Set_dtStart_dtEnd_iDaysCount
        /// sets it.
        /// </summary>
        private DateTime _dtStart;
        /// <summary>
        /// Last day of the window, inclusive: loops walk from _dtStart while dt &lt;= _dtEnd. In
        /// Daily mode it is the date passed to Init and _dtStart is the day before, which is why
        /// Daily output, meal queries and kitchen queries all use _dtEnd as the chosen day.
        /// </summary>
        private DateTime _dtEnd;
        /// <summary>
        /// Length given to each new CRoom, which is the number of days in the window plus one. A
        /// weekly window of 7 days gives 8. GetXml walks indexes below GetUpperBound(0), so the
        /// extra last slot is never written out.
        /// </summary>
        private int _iDaysCount;

        /// <summary>
        /// All loaded rooms, keyed by RoomKey(iItemId, iRoomId); a later room with the same item
        /// and room id replaces the earlier one under that key. Many methods walk it by position
        /// with ElementAt(i), which enumerates from the start on each call, so a room's position is
        /// its place in the enumeration.
        /// </summary>
        public Dictionary<GalvaRix.RoomKey, CRoom> _lstRooms;
        /// <summary>
        /// Reset to zero at the start of Init and subtracted, along with negative-order cells, from
        /// the room count when GetXml works out iDayQty for each day of the Totals section.
        /// </summary>
        private int _NumberOfExcStatRooms;
        /// <summary>
        /// Mode chosen at construction. It selects what GetXml writes: the cleaning-type list in
        /// Cleaning, notices in Days, meal counts in DpAns and cleaning time totals in
        /// CleaningByTime. It also makes Fill place parking lines in DpAns and changes the weekly
        /// window in CleaningByTime.
        /// </summary>
        private eRoomCalMode_t _eRoomCalMode;
        /// <summary>
        /// Period of the current window, stored by Set_dtStart_dtEnd_iDaysCount rather than by a
        /// constructor. Fill reads it to enable the Weekly or Daily blocks of the board query and
        /// to choose sRemark with iNight (Daily) or sLineRemark (others); GetXml_Header reads it
        /// instead of its own parameter.
        /// </summary>
        private ePeriod_t _ePeriod;

        #region Filter

        /// <summary>
        /// When true, Init builds the window around the vacancy filter dates instead of the passed
        /// date, FillLine hides each room whose line overlaps the filter range, and GetXml writes
        /// bFilterOn as 1. Set this flag and both filter dates before calling Init.
        /// </summary>
        private bool _bFilterByVacancyDates = false;
        /// <summary>
        /// האם סינון החדרים הפנויים לפי תאריכים
        /// </summary>
        public bool bFilterRoomsByVacancyDates { get { return _bFilterByVacancyDates; } set { _bFilterByVacancyDates = value; } }

        /// <summary>
        /// Start of the vacancy filter range. It is read by Set_dtStart_dtEnd_iDaysCount and by the
        /// overlap test in FillLine, and only while bFilterRoomsByVacancyDates is true.
        /// </summary>
        private DateTime _dtFilterVacancyStart;
        public DateTime dtFilterVacancyStart { get { return _dtFilterVacancyStart; } set { _dtFilterVacancyStart = value; } }

        /// <summary>
        /// End of the vacancy filter range, counted as inclusive in the overlap test of FillLine;
        /// together with the start it decides the window size when the filter is on.
        /// </summary>
        private DateTime _dtFilterVacancyEnd;
        public DateTime dtFilterVacancyEnd { get { return _dtFilterVacancyEnd; } set { _dtFilterVacancyEnd = value; } }

        /// <summary>
        /// Category bit mask for GetXml. Zero shows every room; otherwise a room stays visible only
        /// if its iCategories holds all of the mask's bits. With mask 5, a room with categories 7
        /// passes (7 &amp; 5 = 5) and one with 6 is hidden (6 &amp; 5 = 4).
        /// </summary>
        private int _iFilterCategories = 0;
        public int iFilterCategories { get { return _iFilterCategories; } set { _iFilterCategories = value; } }
        #endregion

        /// <summary>
        /// Returns _iDaysCount, which is one more than the number of days the window covers.
        /// </summary>
        public int Days { get { return _iDaysCount; } }
        public DateTime dtStart { get { return _dtStart; } }
        public DateTime dtEnd { get { return _dtEnd; } }
        /// <summary>
        /// Weekend mask built by the constructors: bit i is set when parameter bWeekend_i is true,
        /// for i from 1 to 7. GetXml_Header maps Sunday to 1 through Saturday to 7, so bWeekend_6
        /// and bWeekend_7 give 64 + 128 = 192, and a Friday then tests 64 &amp; 192 &gt; 0.
        /// </summary>
        private int _iFlag_WeekEndDays = 0;
        /// <summary>
        /// Sub-item list handed to CCalendarRooms_InMemoryList when Fill first creates it. Only the
        /// first constructor sets it, so it stays null after the second constructor.
        /// </summary>
        private CSubItemList _lstSubItems;
        /// <summary>
        /// Visible room count added up in Init: for each sub-item that is neither hidden nor
        /// excluded from statistics, one for a dorm sub-item and iQty for any other.
        /// </summary>
        private int _NumberOfRooms = 0;

        public int NumberOfRooms { get { return _NumberOfRooms; } }
        /// <summary>
        /// Days that could not be placed for lines in Fill's second pass, even one day at a time.
        /// It stays null until the first such day, and the same date can be added more than once,
        /// once per failing line.
        /// </summary>
        private ArrayList _lstOverBookingDates = null;
        public ArrayList lstOverBookingDates { get { return _lstOverBookingDates; } }
        /// <summary>
        /// With _iLastCollisionOrderId2, the last pair of clashing orders FillLine reported. A
        /// clash message is shown only when the pair differs from this one, so a line that collides
        /// with the same order on five days gives one message, not five. Fill resets both to zero.
        /// </summary>
        private int _iLastCollisionOrderId1 = 0;
        private int _iLastCollisionOrderId2 = 0;
        /// <summary>
        /// Text of the NoticesLst query with remarks removed. It is loaded on the first GetNotices
        /// call and reused by every later call on this calendar.
        /// </summary>
        private string sSQLNotices = "";
        private string sSQLCleaning = "";
        private string _sXmlCleaningList = "";
        /// <summary>
        /// Board filter. A sub-item or branch id above zero narrows the sub-items in Init and the
        /// lines in Fill. In GetXml a rooms group above zero hides rooms of other groups, and
        /// either a sub-item or a rooms group forces iShowResWithNoLinaLine to 2.
        /// </summary>
        public CRoomsBoardFilter _Filter = new CRoomsBoardFilter();
        /// <summary>
        /// Read once from parameter bPropertyManagement. When true, GetXml_Header writes the flag
        /// as 1 and lists the item's rooms groups.
        /// </summary>
        private bool _bPropertyManagement = false;

        /// <summary>
        /// Source of reservation lines used by Fill in place of SQL when the window starts at or
        /// after its dtStartAt, the app is online and bit 1 of the licence type is set. It is
        /// created on the first Fill and kept for later calls.
        /// </summary>
        public CCalendarRooms_InMemoryList _InMemoryList;
        /// <summary>
        /// Sorted cache behind RoomList, built on first read and then kept as it is; rooms added to
        /// _lstRooms afterwards do not appear in it.
        /// </summary>
        private List<CRoom> _RoomsList;

        /// <summary>
        /// Takes the token and database from a_Settings and keeps a_lstSubItems for the in-memory
        /// reservation list. No rooms are loaded here; Init must run before the calendar holds
        /// anything.
        /// </summary>
        public CRoomCalendar(CSettings a_Settings, eRoomCalMode_t a_eRoomCalMode, CSubItemList a_lstSubItems)
        {
            _Token = a_Settings.Token;
            _mdb = a_Settings.mdb;
            _lstRooms = new Dictionary<GalvaRix.RoomKey, CRoom>();
            _eRoomCalMode = a_eRoomCalMode;
            _lstSubItems = a_lstSubItems;

            // Parameters come back as text and are compared with true.ToString(), which is "True",
            // so only that exact text turns a flag on; "true" or "1" leave it off.
            _bPropertyManagement = _mdb.GetParam(_Token.iItemId, "bPropertyManagement") == true.ToString();
            // For i from 1 to 7 this adds 2^i for each weekend day, so bit 0 is never used;
            // weekend days 6 and 7 give 64 + 128 = 192.
            for (int i = 1; i < 8; i++)
            {
                if (_mdb.GetParam(_Token.iItemId, "bWeekend_" + i.ToString()) == true.ToString())
                {
                    _iFlag_WeekEndDays += Convert.ToInt32(Math.Pow(2, i));
                }
            }
        }

        /// <summary>
        /// Same set-up as the other constructor but with no sub-item list, so Fill later passes
        /// null to CCalendarRooms_InMemoryList.
        /// </summary>
        public CRoomCalendar(CInfoToken a_Token, CMdb a_mdb, eRoomCalMode_t a_eRoomCalMode)
        {
            _Token = a_Token;
            _mdb = a_mdb;
            _lstRooms = new Dictionary<GalvaRix.RoomKey, CRoom>();
            _eRoomCalMode = a_eRoomCalMode;

            _bPropertyManagement = _mdb.GetParam(_Token.iItemId, "bPropertyManagement") == true.ToString();
            for (int i = 1; i < 8; i++)
            {
                if (_mdb.GetParam(_Token.iItemId, "bWeekend_" + i.ToString()) == true.ToString())
                {
                    _iFlag_WeekEndDays += Convert.ToInt32(Math.Pow(2, i));
                }
            }
        }

        /// <summary>
        /// Returns the day cell of one room for a date, or null when no loaded room has that
        /// sub-item and room id. The index is the whole-day distance from _dtStart: a date three
        /// days in gives aDayInfo[3], and any time of day is dropped by .Days. A date before
        /// _dtStart or past the array makes GetValue throw.
        /// </summary>
        public CRoom_DayInfo GetCellInfo(int iSubItemId, Int16 iRoomId, DateTime dt)
        {
            int iDayNo;
            CRoom RetVal;

            RetVal = GetRoom(iSubItemId, iRoomId);

            if (RetVal != null)
            {
                iDayNo = (dt - _dtStart).Days;
                return (CRoom_DayInfo)RetVal.aDayInfo.GetValue(iDayNo);
            }
            else
                return null;
        }

        /// <summary>
        /// Linear search for the first room with both ids, returning null when none matches. Each
        /// ElementAt call walks the dictionary from its start, so a search costs more the further
        /// down the room sits.
        /// </summary>
        private CRoom GetRoom(int iSubItemId, Int16 iRoomId)
        {
            CRoom oRetCRoom = null;

            for (int i = 0; i < _lstRooms.Count; i++)
            {
                oRetCRoom = _lstRooms.ElementAt(i).Value;
                if (oRetCRoom.iSubItemId == iSubItemId && oRetCRoom.iRoomId == iRoomId)
                    return oRetCRoom;
            }
            oRetCRoom = null;
            return oRetCRoom;
        }

        /// <summary>
        /// Position in _lstRooms of the first room of the sub-item, or -1. A room id of 0 takes any
        /// room of the sub-item, a positive id needs an exact match, and a negative id never
        /// matches. FillLine and GetRoom pass 0 to find where a sub-item's rows begin.
        /// </summary>
        private int GetRoomIndex(int iSubItemId, Int16 iRoomId)
        {
            CRoom oRetCRoom = null;

            for (int i = 0; i < _lstRooms.Count; i++)
            {
                oRetCRoom = _lstRooms.ElementAt(i).Value;
                if (oRetCRoom.iSubItemId == iSubItemId)
                {
                    if ((iRoomId > 0 && oRetCRoom.iRoomId == iRoomId) || iRoomId == 0)
                    {
                        return i;
                    }
                }
            }

            return -1; // לא נמצא
        }

        /// <summary>
        /// Finds the room that holds a reservation line. A positive room id is looked up directly.
        /// For room id 0 in Daily mode it scans rows from the sub-item's first position for a day
        /// cell holding the same order and line ids; any other period with room id 0 gives null.
        /// FillMeals and FillCleanings use it to tie their rows to rooms that FillLine filled.
        /// </summary>
        private CRoom GetRoom(ePeriod_t ePeriod, int iSubItemId, Int16 iRoomId, int iOrderId, Int16 iResLineId)
        {
            CRoom oRetCRoom = null;
            int iIndex;
            bool bFind = false;

            if (iRoomId > 0)
                return GetRoom(iSubItemId, iRoomId);
            else if (ePeriod == ePeriod_t.Daily)
            {
                // If the sub-item has no rows, iIndex is -1 and null is returned.
                iIndex = GetRoomIndex(iSubItemId, 0);
                if (iIndex < 0)
                    return null;
                oRetCRoom = _lstRooms.ElementAt(iIndex).Value;
                // The scan stops at the end of the list; when no row holds the line, null is
                // returned.
                for (int i = iIndex; !bFind && i < _lstRooms.Count; i++)
                {
                    oRetCRoom = _lstRooms.ElementAt(i).Value;

                    // Every day cell of the row is checked, so a line placed on any day of the
                    // window is found; the first row with a matching cell wins and stops both
                    // loops.
                    for (int j = 0; !bFind && j < oRetCRoom.aDayInfo.Length; j++)
                    {
                        CRoom_DayInfo dayInfo = (CRoom_DayInfo)oRetCRoom.aDayInfo.GetValue(j);
                        bFind = (oRetCRoom.iSubItemId == iSubItemId && dayInfo.iOrderId == iOrderId && dayInfo.iResLineId == iResLineId);
                    }
                }
                if (!bFind)
                    oRetCRoom = null;
            }
            else
                oRetCRoom = null;


            return oRetCRoom;
        }

        /// <summary>
        /// Window of the period's default length: passes iDays as 0.
        /// </summary>
        public void Init(DateTime dtDate, ePeriod_t ePeriod, eRoomCalMode_t eRoomCalMode)
        {
            Init(dtDate, ePeriod, eRoomCalMode, 0);
        }

        /// <summary>
        /// Sets the date window, then loads the rooms. Each sub-item row matching the filter gets
        /// one CRoom per row of the fourth '~' part of the RoomsBoard query, with its status,
        /// cleaning colour and, in Daily mode, manual cleaning data. Dorm sub-items with fewer rows
        /// than their size get extra numbered rooms, and parent and son rooms are linked at the
        /// end. An exception is logged and ends loading, keeping the rooms added so far.
        /// </summary>
        public void Init(DateTime dtDate, ePeriod_t ePeriod, eRoomCalMode_t eRoomCalMode, int iDays)
        {
            Int16 iItemId = _Token.iItemId;
            Int16 iItemsSort = 0;
            int iSubItemId;
            int iQty;
            string sRoomName;
            string sColor = "";
            bool bHide;
            bool bExcStat;
            string sSQL;
            string[] asSQL;
            DataSet ds, dsMyRooms;
            DataRow dr;
            bool bSIR_Table_Exists;
            ArrayList aRoomIds = new ArrayList();
            bool bDorm;
            _NumberOfExcStatRooms = 0;

            Dictionary<GalvaRix.RoomKey, CRoomStatus> RoomsStatus;
            try
            {
                _mdb.bKeepConnOpen = true;

                // iDays only changes the weekly CleaningByTime window; zero keeps each period's
                // default length.
                if (iDays == 0)
                    Set_dtStart_dtEnd_iDaysCount(dtDate, ePeriod);
                else
                {
                    Set_dtStart_dtEnd_iDaysCount(dtDate, ePeriod, iDays);
                }

                // Today's room status for every room, keyed by RoomKey(sub-item id, room id); the
                // lookups below build the key from that same pair, not from the item id used for
                // _lstRooms.
                RoomsStatus = new GalvaRix.Reception.CRoomStatusView(new CDBInterface(_mdb, (CWebService)null, _Token.Cache)).GetData(_Token.iItemId, DateTime.Today);
                
                // bSIR_Table_Exists is true when at least one dorm sub-item matches the filters;
                // only then are dorm sizes worked out from reservations below.
                sSQL = "select count(iSubItemId) from SubItems where bDorm = 1";
                if (_Filter.iSubItemId > 0)
                    sSQL += " and iSubItemId = " + _Filter.iSubItemId.ToString();
                if (_Filter.iItemBranchId > 0)
                    sSQL += " and iItemBranchId = " + _Filter.iItemBranchId.ToString();
                bSIR_Table_Exists = Convert.ToInt32(_mdb.ExecuteScaler(sSQL)) > 0;

                // Two forms of the sub-item query. A single item reads its own sub-items with
                // iItemsSort 0; head office joins Items, sorts items with no iSort as 999 and
                // prefixes each name with the item id, so item 7 with "Suite" becomes "7 - Suite".
                // Null flags and colours read as 0 and empty text.
                if (!_Token.bHeadOffice)
                    sSQL = "SELECT 0 as iItemsSort, SI.iItemId, SI.iSubItemId, SI.iQty, SI.sName, SI.bDorm, case when SI.bExcStat is null then 0 else SI.bExcStat end as bExcStat, case when SI.bHide is null then 0 else SI.bHide end as bHide, case when SI.sColor is null then '' else SI.sColor end as sColor FROM SubItems as SI ";
                else
                    sSQL = "SELECT case when I.iSort is null then 999 else I.iSort end as iItemsSort, SI.iItemId, SI.iSubItemId, SI.iQty, convert(nvarchar(10), I.iItemId) + ' - ' + SI.sName as sName, SI.bDorm, case when SI.bExcStat is null then 0 else SI.bExcStat end as bExcStat, case when SI.bHide is null then 0 else SI.bHide end as bHide, case when SI.sColor is null then '' else SI.sColor end as sColor FROM SubItems as SI inner join Items as I on SI.iItemId = I.iItemId ";
                // For head office there is no WHERE clause: the filters below, which start with
                // "and", then extend the join's ON condition.
                if (!_Token.bHeadOffice)
                    sSQL += " WHERE SI.iItemId = @iItemId";

                if (_Filter.iSubItemId > 0)
                    sSQL += " and SI.iSubItemId = " + _Filter.iSubItemId.ToString();
                if (_Filter.iItemBranchId > 0)
                    sSQL += " and SI.iItemBranchId = " + _Filter.iItemBranchId.ToString();

                // Sub-items are read by iSort then id, and that is the order in which their rooms
                // are added to _lstRooms.
                sSQL += " ORDER BY SI.iSort, SI.iSubItemId";

                sSQL = sSQL.Replace("@iItemId", _Token.iItemId.ToString());

                ds = _mdb.ds(sSQL);

                sSQL = _mdb.SQLQuery("RoomsBoard");
                // The RoomsBoard text holds several queries separated by '~': part 3 loads rooms
                // here, part 0 feeds both passes of Fill and part 4 feeds XmlParkingRooms.
                asSQL = sSQL.Split(Convert.ToChar("~"));

                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    dr = ds.Tables[0].Rows[i];
                    iItemId = Convert.ToInt16(dr["iItemId"]);
                    iItemsSort = Convert.ToInt16(dr["iItemsSort"]);
                    iSubItemId = Convert.ToInt32(dr["iSubItemId"]);
                    iQty = Convert.ToInt32(dr["iQty"]);
                    sRoomName = dr["sName"].ToString();
                    sColor = dr["sColor"].ToString();
                    bHide = Convert.ToBoolean(dr["bHide"]);
                    bExcStat = (Convert.ToBoolean(dr["bExcStat"]) == true);
                    bDorm = Convert.ToBoolean(dr["bDorm"]);

                    // Rooms that are hidden or excluded from statistics stay out of NumberOfRooms;
                    // a dorm sub-item counts once whatever its size.
                    if (!bHide && !bExcStat)
                        _NumberOfRooms += bDorm ? 1 : iQty;

                    // A dorm's size is the highest count of active reservation lines on any day of
                    // the window, with a minimum of 1. Daily counts of 2, 4 and 3 make iQty 4; no
                    // lines at all make it 1. One count query runs per day of the window for each
                    // dorm sub-item.
                    if (bSIR_Table_Exists && bDorm)
                    {
                        int iIndex = 0;
                        for (DateTime dt = _dtStart; dt <= _dtEnd; dt = dt.AddDays(1))
                        {
                            sSQL = "select count(iLineId) from Reservations where iStatus = 1 and iLineType = 0 and iLineStatus = 1 and iSubItemId = " + iSubItemId.ToString() + " and '@dtDate' between dtStart and dtEnd";
                            sSQL = sSQL.Replace("@dtDate", dt.ToString("yyyy-MM-dd"));
                            int iRes = Convert.ToInt32(_mdb.ExecuteScaler(sSQL));
                            if (iRes > iIndex)
                                iIndex = iRes;
                        }
                        if (iIndex == 0)
                            iIndex++;
                        iQty = iIndex;
                    }

                    // Room rows of this sub-item from query part 3; each row taken below becomes
                    // one CRoom.
                    sSQL = asSQL[3];
                    sSQL = sSQL.Replace("@iSubItemId", iSubItemId.ToString());
                    // Both placeholders use the current time from EldeTro.dt, not the board
                    // dates.
                    sSQL = sSQL.Replace("@dtNow", EldeTro.dt.Now().ToString("yyyy-MM-dd HH:mm:ss"));
                    sSQL = sSQL.Replace("@dtToday", EldeTro.dt.Now().ToString("yyyy-MM-dd"));
                    dsMyRooms = _mdb.ds(sSQL);

                    // An ordinary sub-item takes every row; a dorm takes at most iQty rows, its
                    // size from above.
                    for (int j = 0; j < dsMyRooms.Tables[0].Rows.Count && (!bDorm || (bDorm && j < iQty)); j++) //bDorm = Dorms Module
                    {
                        CRoom oRoom;
                        // Daily rooms are built as CRoom_WithManualCleanings, which the cast in
                        // the manual cleaning step below depends on; every room gets _iDaysCount
                        // day cells.
                        if (ePeriod == ePeriod_t.Daily)
                            oRoom = new CRoom_WithManualCleanings(_iDaysCount);
                        else
                            oRoom = new CRoom(_iDaysCount);

                        oRoom.bDorm = bDorm;
                        oRoom.iItemId = iItemId;
                        oRoom.iItemsSort = iItemsSort;
                        oRoom.iSubItemId = iSubItemId;
                        oRoom.iRoomsGroup = Convert.ToInt32(dsMyRooms.Tables[0].Rows[j]["iRoomsGroup"]);
                        oRoom.sSubItemName = sRoomName;
                        oRoom.sSIColor = sColor;
                        oRoom.bHide = bHide;
                        oRoom.bExcStat = bExcStat;
                        oRoom.iRoomId = Convert.ToInt16(dsMyRooms.Tables[0].Rows[j]["iRoomId"]);

                        // Rows of a dorm sub-item are all named "1"; its padded rooms below are
                        // numbered from the row count upward.
                        oRoom.sRoomName = bDorm ? "1" : dsMyRooms.Tables[0].Rows[j]["sRoomName"].ToString();
                        oRoom.iCategories = Convert.ToInt32(dsMyRooms.Tables[0].Rows[j]["iCategories"]);
                        oRoom.sToolTip = dsMyRooms.Tables[0].Rows[j]["sCategories"].ToString();
                        oRoom.iSort = Convert.ToInt16(dsMyRooms.Tables[0].Rows[j]["iSort"]);

                        // A room missing from today's status makes the dictionary indexer throw
                        // KeyNotFoundException; it is swallowed and the room keeps its default
                        // clean, cleaning id and reception values.
                        try
                        {
                            oRoom.bClean = RoomsStatus[new GalvaRix.RoomKey(oRoom.iSubItemId, oRoom.iRoomId)].bClean;
                            oRoom.iCleanId = RoomsStatus[new GalvaRix.RoomKey(oRoom.iSubItemId, oRoom.iRoomId)].iCleanId;
                            oRoom.bReception = RoomsStatus[new GalvaRix.RoomKey(oRoom.iSubItemId, oRoom.iRoomId)].bReception;
                        }
                        catch
                        { }

                        // With a cleaning id, the short and long descriptions come from the item's
                        // cached cleaning list; a missing item or cleaning leaves them unset.
                        // GetXml sends the short text as sCleanColor.
                        if (oRoom.iCleanId > 0)
                        {
                            try
                            {
                                oRoom.sCleanColor = ((CItemCashRepo)_Token.CashRipo[oRoom.iItemId]).lstCleanings[oRoom.iCleanId].sShortDesc;
                            }
                            catch
                            {
                            }
                            try
                            {
                                oRoom.sCleanDesc = ((CItemCashRepo)_Token.CashRipo[oRoom.iItemId]).lstCleanings[oRoom.iCleanId].sDesc;
                            }
                            catch
                            {
                            }
                        }
                        oRoom.bOOO = Convert.ToBoolean(dsMyRooms.Tables[0].Rows[j]["bOOO"]);
                        oRoom.bClientInRoom = Convert.ToBoolean(dsMyRooms.Tables[0].Rows[j]["bClientInRoom"]);
                        oRoom.iSonRoomId = Convert.ToInt16(dsMyRooms.Tables[0].Rows[j]["iSonRoomId"]);

                        // In Daily mode the room's active manual cleaning for the passed date is
                        // read, from the date itself up to but not including the next day. The
                        // date is dtDate, the value passed to Init, not the window start.
                        if (ePeriod == ePeriod_t.Daily)
                        {
                            // check if there is a manual cleaning
                            CRoom_WithManualCleanings oManualRoom = (CRoom_WithManualCleanings)oRoom;

                            sSQL = "SELECT CL.iCleaningId";
                            sSQL += " FROM Orders as O inner join CleaningsManual as CL on O.iItemId = CL.iItemId and O.iOrderId = CL.iOrderId";
                            sSQL += " WHERE O.iStatus = 1 and O.iLineType = 0 and CL.dtDate >= '@dtStart' and CL.dtDate < '@dtEnd' and CL.bActive = 1";
                            sSQL += " and O.iItemId = @iItemId and CL.iRoomId = @iRoomId";
                            sSQL = sSQL.Replace("@iItemId", _Token.iItemId.ToString());
                            sSQL = sSQL.Replace("@iRoomId", oRoom.iRoomId.ToString());
                            sSQL = sSQL.Replace("@dtStart", dtDate.ToString("yyyy-MM-dd"));
                            sSQL = sSQL.Replace("@dtEnd", dtDate.AddDays(1).ToString("yyyy-MM-dd"));

                            var sManualCleaningId = _mdb.ExecuteScaler(sSQL);
                            // A null result means no manual cleaning row and gives id 0.
                            oManualRoom.iManualCleaningId = (sManualCleaningId == null ? Convert.ToInt16(0) : Convert.ToInt16(sManualCleaningId));
                            oManualRoom.bManualCleaning = oManualRoom.iManualCleaningId >= 0;

                            // Only a positive id fetches its texts, so id 0 keeps the descriptions
                            // and time unset.
                            if (oManualRoom.iManualCleaningId > 0)
                            {
                                // Description and short description come back as one text joined
                                // by ';'. With no row the fallback ";" splits into two empty
                                // strings, so s[1] always exists.
                                sSQL = "select sDesc + ';' + sShortDesc from CleanTypes where iItemId = " + _Token.iItemId.ToString() + " and iCleanId = " + oManualRoom.iManualCleaningId.ToString();
                                sSQL = _mdb.ExecuteScaler(sSQL) ?? ";";
                                string[] s = sSQL.Split(Convert.ToChar(";"));
                                oManualRoom.sManualCleaningDesc = s[0];
                                oManualRoom.sManualCleaningShortDesc = s[1];

                                // In Cleaning mode the time for this cleaning type on this room is
                                // also read; a missing or non-numeric value gives 0.
                                if (eRoomCalMode == eRoomCalMode_t.Cleaning && oManualRoom.iManualCleaningId > 0)
                                {
                                    sSQL = "select dTime from RoomsCleanTime where iItemId = " + _Token.iItemId.ToString() + " and iCleanId = " + oManualRoom.iManualCleaningId.ToString() + " and iRoomId = " + oRoom.iRoomId.ToString();
                                    decimal dManualCleanTime;
                                    try
                                    {
                                        dManualCleanTime = Convert.ToDecimal(_mdb.ExecuteScaler(sSQL));
                                    }
                                    catch
                                    {
                                        dManualCleanTime = 0;
                                    }
                                    oManualRoom.dManualCleanTime = dManualCleanTime;
                                }
                            }
                        }
                        // The key uses the item id, not the sub-item id, so a room id repeated
                        // within one item keeps only the last room loaded. aRoomIds records real
                        // rows in the same order, for linking son rooms below.
                        _lstRooms[new GalvaRix.RoomKey(oRoom.iItemId, oRoom.iRoomId)] = oRoom;
                        aRoomIds.Add(oRoom.iRoomId);

                        // Loaded lazily for the padded dorm rooms of this row only.
                        DataSet dsRoomNames = null;
                        DataSet dsSIQtyDorms = null;
                        // Pads a dorm up to iQty rooms when it has fewer rows. With 2 rows and
                        // iQty 5, rooms are made for iQtyDorm 2, 3 and 4, named "3", "4" and "5".
                        // The loop sits inside the row loop, so it runs once per row, and later
                        // runs replace earlier rooms under the same key.
                        for (int iQtyDorm = dsMyRooms.Tables[0].Rows.Count; bDorm && iQtyDorm < iQty; iQtyDorm++)
                        {
                            CRoom oDormRoom;
                            if (ePeriod == ePeriod_t.Daily)
                                oDormRoom = new CRoom_WithManualCleanings(_iDaysCount);
                            else
                                oDormRoom = new CRoom(_iDaysCount);

                            oDormRoom.bDorm = bDorm;
                            oDormRoom.iItemId = iItemId;
                            oDormRoom.iSubItemId = iSubItemId;
                            oDormRoom.sSubItemName = sRoomName;
                            oDormRoom.bHide = bHide;
                            oDormRoom.bExcStat = bExcStat;

                            if (dsRoomNames == null)
                            {
                                // Both queries run once per row, on its first padded room, guarded
                                // by dsRoomNames still being null.
                                sSQL = string.Format("select iSubItemId, iQty from SubItems where iItemId = {0} and bDorm = 1 order by iSubItemId", iItemId);
                                dsSIQtyDorms = _mdb.ds(sSQL);

                                sSQL = string.Format("select iRoomId from tblSIRoomsNames where iItemId = {0} and iSubItemId = {1} order by iRoomId", iItemId, iSubItemId);
                                dsRoomNames = _mdb.ds(sSQL);
                            }

                            try
                            {
                                int iPreDormsGroup = 0;
                                int iPreDormsQty = 0;

                                // Counts the dorm sub-items listed before this one and adds up
                                // their sizes, then builds the id as count × sum + 999 + iQtyDorm.
                                // With two earlier dorms of size 4 and 6 and iQtyDorm 3, that is 2
                                // × 10 + 999 + 3 = 1022; the first dorm gets 999 + iQtyDorm. A
                                // result beyond Int16 makes Convert throw and the id becomes 0.
                                foreach (DataRow drSI in dsSIQtyDorms.Tables[0].Rows)
                                {
                                    if (Convert.ToInt32(drSI["iSubItemId"]) == iSubItemId)
                                        break;
                                    iPreDormsGroup++;
                                    iPreDormsQty += Convert.ToInt32(drSI["iQty"]);
                                }

                                oDormRoom.iRoomId = Convert.ToInt16(iPreDormsGroup * iPreDormsQty + 999 + iQtyDorm);
                            }
                            catch
                            {
                                oDormRoom.iRoomId = 0;
                            }

                            // Padded rooms are named from 1 upward by position, so iQtyDorm 2
                            // shows as "3".
                            oDormRoom.sRoomName = (iQtyDorm + 1).ToString();
                            _lstRooms[new GalvaRix.RoomKey(oDormRoom.iItemId, oDormRoom.iRoomId)] = oDormRoom;
                        }
                    }
                }
                
                // Build SonRoomName
                for(int i=0; i < _lstRooms.Count;i++)
                {
                    // Links parents and sons: a room with iSonRoomId gets the son's name, and the
                    // son gets the parent's id and name. The index found in aRoomIds is used as a
                    // position in _lstRooms; a son id not in aRoomIds is skipped.
                    CRoom r = _lstRooms.ElementAt(i).Value;
                    if (r.iSonRoomId > 0)
                    {
                        int iIndex = aRoomIds.IndexOf(r.iSonRoomId);
                        if(iIndex >= 0)
                        {
                            r.sSonRoomName = _lstRooms.ElementAt(iIndex).Value.sRoomName;
                            _lstRooms.ElementAt(iIndex).Value.iParentRoomId = r.iRoomId;
                            _lstRooms.ElementAt(iIndex).Value.sParentRoomName = r.sRoomName;
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                // Any failure is logged and loading stops; rooms added so far stay in _lstRooms
                // and the connection flag is still reset in finally.
                CLogger.LogErr("CRoomCalendar.Init", exp);
            }
            finally
            {
                _mdb.bKeepConnOpen = false;
            }
        }

        /// <summary>
        /// Places reservation lines into the day cells of the rooms loaded by Init. The first pass
        /// takes lines with a room id and writes them on that room; the second takes lines without
        /// one, which FillLine puts on the first row of the sub-item free for the whole span. A
        /// second-pass line that does not fit whole is retried day by day, and days still left go
        /// to lstOverBookingDates. DpAns mode then adds parking lines. Errors are logged and end
        /// the fill.
        /// </summary>
        public void Fill(DateTime dtDate)
        {
            string sSQL;
            StringBuilder SB = new StringBuilder();
            DataView dsRecord;
            DataRowView dr;
            int iSubItemId, iOrderId;

            Int16 iBoardBase = 0;
            Int16 iRoomId;
            Int16 iResLineId;

            DateTime dtLineStart, dtLineEnd;
            bool bPaid, bRoomBlock, bInternetRes;
            Int16 iAgentId;
            Int16 iOTH_HU;
            int iFlag = 0;
            CRoomInfo RoomInfo = new CRoomInfo();
            bool bSIR_Table_Exists = false;
            // Clash reporting starts fresh on each fill, so a clash already reported last time is
            // reported again.
            _iLastCollisionOrderId1 = _iLastCollisionOrderId2 = 0;

            try
            {
                _mdb.bKeepConnOpen = true;

                // When tblSIRoomsNames has no rows for the item, or for the filtered sub-item,
                // every line below is read with room id 0 and placed by searching the sub-item's
                // rows.
                sSQL = "SELECT COUNT(iRoomId) FROM tblSIRoomsNames";
                if (!_Token.bHeadOffice)
                    sSQL += " WHERE iItemId = " + _Token.iItemId.ToString();
                if (!_Token.bHeadOffice && _Filter.iSubItemId > 0)
                    sSQL += " and iSubItemId = " + _Filter.iSubItemId.ToString();
                else if (_Token.bHeadOffice && _Filter.iSubItemId > 0)
                    sSQL += " WHERE iSubItemId = " + _Filter.iSubItemId.ToString();

                bSIR_Table_Exists = Convert.ToInt32(_mdb.ExecuteScaler(sSQL)) > 0;

                if (this._InMemoryList == null)
                    this._InMemoryList = new CCalendarRooms_InMemoryList(this._Token, this._mdb, _lstSubItems);

                // The in-memory list serves both passes only when the window starts at or after
                // its dtStartAt, the app is online and licence bit 1 is set; otherwise part 0 of
                // the RoomsBoard query is used. The same test is repeated before the second pass.
                if (this._dtStart >= this._InMemoryList.dtStartAt 
                    && _Token.eAppMode == AppMode.OnLine
                    && (this._Token.Item.iLicenseType & 1) > 0)
                {
                    this._InMemoryList.Fill();
                    dsRecord = this._InMemoryList.dv(_Token.bHeadOffice, _Token.iItemId, _dtStart, _dtEnd, dtDate, _Filter, false);
                }
                else
                {
                    sSQL = _mdb.SQLQuery("RoomsBoard");
                    sSQL = sSQL.Split(Convert.ToChar("~"))[0];
                    if (_ePeriod == ePeriod_t.Weekly)
                    {
                        sSQL = sSQL.Replace("/*Weekly", "");
                        sSQL = sSQL.Replace("Weekly*/", "");
                    }
                    else if (_ePeriod == ePeriod_t.Daily)
                    {
                        sSQL = sSQL.Replace("/*Daily", "");
                        sSQL = sSQL.Replace("Daily*/", "");
                    }

                    // This pass enables the fragment marked RoomId_bt_0, meaning lines with a room
                    // id greater than 0. sSQL keeps its other markers for the second pass, which
                    // enables RoomId_eq_0.
                    SB.Append(_mdb.RemoveRemarks(sSQL.Replace("/*RoomId_bt_0", "").Replace("RoomId_bt_0*/", "")));
                    // Placeholders are replaced as plain text; a filter id of 0 is inserted as 0
                    // and left to the query text to handle.
                    SB.Replace("@bHeadOffice", _Token.bHeadOffice ? "1" : "0");
                    SB.Replace("@iItemId", _Token.iItemId.ToString());
                    SB.Replace("@iSubItemId", _Filter.iSubItemId.ToString());
                    SB.Replace("@iItemBranchId", _Filter.iItemBranchId.ToString());

                    SB.Replace("@dtStart", _dtStart.ToString("yyyy-MM-dd"));
                    SB.Replace("@dtEnd", _dtEnd.ToString("yyyy-MM-dd"));
                    dsRecord = _mdb.ds(SB.ToString()).Tables[0].DefaultView;
                }

                // Each row is mapped onto the one shared RoomInfo, cleared first, and FillLine
                // stores it into the cells. Columns i_RoomId, dt_Start and dt_End hold the line's
                // room and dates.
                for (int j = 0; j < dsRecord.Count; j++)
                {
                    dr = dsRecord[j];
                    RoomInfo.Clear();

                    iSubItemId = Convert.ToInt32(dr["iSubItemId"]);
                    RoomInfo.iSubItemId = iSubItemId;

                    // Without rows in tblSIRoomsNames the room column is not read at all and the
                    // line goes to the sub-item search.
                    if (bSIR_Table_Exists)
                        iRoomId = Convert.ToInt16(dr["i_RoomId"]);
                    else
                        iRoomId = 0;
                    RoomInfo.iRoomId = iRoomId;

                    dtLineStart = Convert.ToDateTime(dr["dt_Start"]);
                    RoomInfo.dtStart = dtLineStart;

                    dtLineEnd = Convert.ToDateTime(dr["dt_End"]);
                    RoomInfo.dtEnd = dtLineEnd;

                    iOrderId = Convert.ToInt32(dr["iOrderId"]);

                    RoomInfo.iOrderId = iOrderId;
                    // A missing or null iResLineId makes Convert throw and the id falls back to 0;
                    // iBoardBase below is handled the same way.
                    try
                    {
                        iResLineId = Convert.ToInt16(dr["iResLineId"]);
                    }
                    catch
                    {
                        iResLineId = 0;
                    }
                    RoomInfo.iResLineId = iResLineId;

                    // Flag columns are true only when they equal 1; any other number reads as
                    // false.
                    bPaid = Convert.ToInt32(dr["bPaid"]) == 1 ? true : false;
                    RoomInfo.bPaid = bPaid;

                    bRoomBlock = Convert.ToInt32(dr["bRoomBlock"]) == 1 ? true : false;
                    RoomInfo.bRoomBlock = bRoomBlock;

                    bInternetRes = Convert.ToInt32(dr["bInternetRes"]) == 1 ? true : false;
                    RoomInfo.bInternetRes = bInternetRes;

                    iAgentId = Convert.ToInt16(dr["iAgentId"]);
                    RoomInfo.iAgentId = iAgentId;

                    iFlag = Convert.ToInt32(dr["iFlag"]);
                    RoomInfo.iFlag = iFlag;


                    try
                    {
                        iBoardBase = Convert.ToInt16(dr["iBoardBase"]);
                    }
                    catch
                    {
                        iBoardBase = 0;
                    }
                    RoomInfo.iBoardBase = iBoardBase;

                    // asDailyBoardBase is a comma list of Int16 values, so "2,2,3" gives [2, 2,
                    // 3]. A bad token stops parsing after the array exists, so "2,x,3" leaves [2,
                    // 0, 0]; an empty value leaves aiDailyBoardBase untouched here.
                    try
                    {
                        if (dr["asDailyBoardBase"].ToString().Length > 0)
                        {
                            string[] s = dr["asDailyBoardBase"].ToString().Split(Convert.ToChar(","));
                            RoomInfo.aiDailyBoardBase = (Int16[])Array.CreateInstance(typeof(Int16), s.Length);
                            for (int i = 0; i < s.Length; i++)
                                RoomInfo.aiDailyBoardBase.SetValue(Convert.ToInt16(s[i]), i);
                        }
                    }
                    catch
                    {
                    }



                    string clientName;
                    // A negative order id takes its text from sMainenanceDesc and iOTH_HU 0; any
                    // other id reads the client name and iOTH_HU.
                    if (iOrderId < 0)
                    {
                        iOTH_HU = 0;
                        clientName = dr["sMainenanceDesc"].ToString();
                    }
                    else
                    {
                        iOTH_HU = Convert.ToInt16(dr["iOTH_HU"]);
                        // Existing "&amp;" is turned back into "&" so the final XML escape does
                        // not double it.
                        clientName = dr["sClientName"].ToString().Replace("&amp;", "&");
                    }
                    RoomInfo.sClientName = clientName;


                    RoomInfo.iAdults = Convert.ToInt16(dr["iAdults"]);
                    RoomInfo.iChilds = Convert.ToInt16(dr["iChilds"]);
                    RoomInfo.iInfants = Convert.ToInt16(dr["iInfants"]);
                    RoomInfo.iRoomStatus = Convert.ToInt16(dr["iRoomStatus"]);
                    RoomInfo.bCoupon = Convert.ToBoolean(dr["bCoupon"]);
                    RoomInfo.bCouponRecieved = Convert.ToBoolean(dr["bCouponRecieved"]);
                    RoomInfo.iReservationsLineId = Convert.ToInt32(dr["iReservationsLineId"]);
                    RoomInfo.iNights = Convert.ToInt16(dr["iNights"]);
                    RoomInfo.sCheckInTime = dr["sCheckInTime"].ToString();
                    RoomInfo.sCheckOutTime = dr["sCheckOutTime"].ToString();
                    RoomInfo.iPackageId = Convert.ToInt16(dr["iPackageId"]);
                    RoomInfo.iResMode = Convert.ToInt16(dr["iResMode"]);
                    RoomInfo.iOTH_HU = iOTH_HU;
                    RoomInfo.sOperationRemark = dr["sOperationRemark"].ToString();
                    

                    // Daily rows carry sRemark, read with a fallback to empty, and iNight; other
                    // periods take sLineRemark.
                    if (_ePeriod == ePeriod_t.Daily)
                    {
                        string s = "";
                        try
                        {
                            s = dr["sRemark"].ToString();
                        }
                        catch
                        {
                        }
                        RoomInfo.sRemark = s;
                        RoomInfo.iNight = Convert.ToInt16(dr["iNight"]);
                    }
                    else
                        RoomInfo.sRemark = dr["sLineRemark"].ToString();

                    // The first-pass result is not checked; a clash on a taken cell is reported
                    // inside FillLine instead.
                    FillLine(RoomInfo.dtStart, RoomInfo.dtEnd, RoomInfo);
                }

                // Second pass: lines with no room id, read from the same source as the first pass.
                if (this._dtStart >= this._InMemoryList.dtStartAt 
                    && _Token.eAppMode == AppMode.OnLine
                    && (this._Token.Item.iLicenseType & 1) > 0)
                {

                    dsRecord = this._InMemoryList.dv(_Token.bHeadOffice, _Token.iItemId, _dtStart, _dtEnd, dtDate, _Filter, true);
                }
                else
                {
                    SB = new StringBuilder();
                    // Uses the sSQL text kept from the first pass, whose period blocks are already
                    // enabled, and enables the RoomId_eq_0 block before filling the same
                    // placeholders.
                    SB.Append(sSQL.Replace("/*RoomId_eq_0", "").Replace("RoomId_eq_0*/", ""));
                    SB.Replace("@bHeadOffice", _Token.bHeadOffice ? "1" : "0");
                    SB.Replace("@iItemId", _Token.iItemId.ToString());
                    SB.Replace("@iSubItemId", _Filter.iSubItemId.ToString());
                    SB.Replace("@iItemBranchId", _Filter.iItemBranchId.ToString());

                    SB.Replace("@dtStart", _dtStart.ToString("yyyy-MM-dd"));
                    SB.Replace("@dtEnd", _dtEnd.ToString("yyyy-MM-dd"));

                    dsRecord = _mdb.ds(SB.ToString()).Tables[0].DefaultView;
                }

                for (int j = 0; j < dsRecord.Count; j++)
                {
                    dr = dsRecord[j];
                    RoomInfo.Clear();

                    iSubItemId = Convert.ToInt32(dr["iSubItemId"]);
                    RoomInfo.iSubItemId = iSubItemId;

                    if (bSIR_Table_Exists)
                        iRoomId = Convert.ToInt16(dr["i_RoomId"]);
                    else
                        iRoomId = 0;
                    RoomInfo.iRoomId = iRoomId;

                    dtLineStart = Convert.ToDateTime(dr["dt_Start"]);
                    RoomInfo.dtStart = dtLineStart;

                    dtLineEnd = Convert.ToDateTime(dr["dt_End"]);
                    RoomInfo.dtEnd = dtLineEnd;

                    iOrderId = Convert.ToInt32(dr["iOrderId"]);
                    RoomInfo.iOrderId = iOrderId;
                    try
                    {
                        iResLineId = Convert.ToInt16(dr["iResLineId"]);
                    }
                    catch
                    {
                        iResLineId = 0;
                    }
                    RoomInfo.iResLineId = iResLineId;

                    bPaid = Convert.ToInt32(dr["bPaid"]) == 1 ? true : false;
                    RoomInfo.bPaid = bPaid;

                    bRoomBlock = Convert.ToInt32(dr["bRoomBlock"]) == 1 ? true : false;
                    RoomInfo.bRoomBlock = bRoomBlock;

                    bInternetRes = Convert.ToInt32(dr["bInternetRes"]) == 1 ? true : false;
                    RoomInfo.bInternetRes = bInternetRes;

                    // Unlike the first pass, a missing agent id here falls back to 0 instead of
                    // throwing.
                    try
                    {
                        iAgentId = Convert.ToInt16(dr["iAgentId"]);
                    }
                    catch
                    {
                        iAgentId = 0;
                    }
                    RoomInfo.iAgentId = iAgentId;

                    iFlag = Convert.ToInt32(dr["iFlag"]);
                    RoomInfo.iFlag = iFlag;


                    try
                    {
                        iBoardBase = Convert.ToInt16(dr["iBoardBase"]);
                    }
                    catch
                    {
                        iBoardBase = 0;
                    }
                    RoomInfo.iBoardBase = iBoardBase;

                    try
                    {
                        if (dr["asDailyBoardBase"].ToString().Length > 0)
                        {
                            string[] s = dr["asDailyBoardBase"].ToString().Split(Convert.ToChar(","));
                            RoomInfo.aiDailyBoardBase = (Int16[])Array.CreateInstance(typeof(Int16), s.Length);
                            for (int i = 0; i < s.Length; i++)
                                RoomInfo.aiDailyBoardBase.SetValue(Convert.ToInt16(s[i]), i);
                        }
                    }
                    catch
                    {
                    }



                    string clientName;
                    if (iOrderId < 0)
                    {
                        iOTH_HU = 0;
                        clientName = dr["sMainenanceDesc"].ToString();
                    }
                    else
                    {
                        iOTH_HU = Convert.ToInt16(dr["iOTH_HU"]);
                        clientName = dr["sClientName"].ToString();
                    }
                    // Both name sources are unescaped here; the final replace in GetXml escapes
                    // every '&' again.
                    RoomInfo.sClientName = clientName.Replace("&amp;", "&");


                    RoomInfo.iAdults = Convert.ToInt16(dr["iAdults"]);
                    RoomInfo.iChilds = Convert.ToInt16(dr["iChilds"]);
                    RoomInfo.iInfants = Convert.ToInt16(dr["iInfants"]);
                    RoomInfo.iRoomStatus = Convert.ToInt16(dr["iRoomStatus"]);
                    RoomInfo.bCoupon = Convert.ToBoolean(dr["bCoupon"]);
                    RoomInfo.bCouponRecieved = Convert.ToBoolean(dr["bCouponRecieved"]);
                    RoomInfo.iReservationsLineId = Convert.ToInt32(dr["iReservationsLineId"]);
                    RoomInfo.iNights = Convert.ToInt16(dr["iNights"]);
                    RoomInfo.sCheckInTime = dr["sCheckInTime"].ToString();
                    RoomInfo.sCheckOutTime = dr["sCheckOutTime"].ToString();
                    RoomInfo.iPackageId = Convert.ToInt16(dr["iPackageId"]);
                    RoomInfo.iResMode = Convert.ToInt16(dr["iResMode"]);
                    RoomInfo.iOTH_HU = iOTH_HU;
                    RoomInfo.sOperationRemark = dr["sOperationRemark"].ToString();


                    if (_ePeriod == ePeriod_t.Daily)
                    {
                        string s = "";
                        try
                        {
                            s = dr["sRemark"].ToString();
                        }
                        catch
                        {
                        }
                        RoomInfo.sRemark = s;
                        RoomInfo.iNight = Convert.ToInt16(dr["iNight"]);
                    }
                    else
                        RoomInfo.sRemark = dr["sLineRemark"].ToString();

                    try
                    {
                        // A line that fits on no single row for its whole span is tried one day at
                        // a time, so its days can land on different rows. Each day that still fits
                        // nowhere is added to _lstOverBookingDates.
                        if (!FillLine(RoomInfo.dtStart, RoomInfo.dtEnd, RoomInfo))
                        {
                            bool bHasProblem = false;

                            // Walks every day of the line, inclusive of its end: a line over S to
                            // S+2 calls FillLine for S, S+1 and S+2 alone.
                            for (DateTime dt = dtLineStart; dt < dtLineEnd.AddDays(1); dt = dt.AddDays(1))
                            {
                                if (!FillLine(dt, dt, RoomInfo))
                                {
                                    bHasProblem = true;
                                    if (_lstOverBookingDates == null)
                                        _lstOverBookingDates = new ArrayList();
                                    _lstOverBookingDates.Add(dt);
                                }
                            }

                            // When every day found a place the line was only split across rows.
                            // Message 82 is then shown, but only for lines ending after this time
                            // yesterday and only for sub-items not managed by bed.
                            if (!bHasProblem)
                            {
                                string sMsg0 = _mdb.Msg(82, _Token.eLang); // Error in reservation  @iOrderId (@dt)

                                sMsg0 = sMsg0.Replace("@iOrderId", iOrderId.ToString());
                                sMsg0 = sMsg0.Replace("@dt", dtLineStart.ToString("yyyy-MM-dd"));

                                if (dtLineEnd > DateTime.Now.AddDays(-1)) //Only Future Reservation
                                {
                                    bool bMngByBed = false;
                                    try
                                    {
                                        // bMngByBed is read once per such line; a failed read
                                        // leaves it false, which lets the message show.
                                        bMngByBed = Convert.ToBoolean(_mdb.ExecuteIntScalar(string.Format("select case when bMngByBed is null then 0 else bMngByBed end from SubItems where iSubItemId = {0}", iSubItemId)));
                                    }
                                    catch
                                    {
                                    }

                                    if (bMngByBed != true)
                                        CMsg.Show(_Token, sMsg0, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                                }
                            }
                        }
                    }
                    catch (Exception exp)
                    {
                        CLogger.LogErr("CRoomCalendar.Before.FillLine", exp);
                    }
                }

                // Handle the ParkingRoom - Begin

                if (_eRoomCalMode == eRoomCalMode_t.DpAns)
                {
                    // Parking lines in DpAns mode come from part 5 of KitchenRpt for the last
                    // window day. Remarks are removed and bHeadOffice is replaced before the
                    // split, so those apply to every part of the text.
                    sSQL = _mdb.SQLQuery("KitchenRpt");
                    sSQL = _mdb.RemoveRemarks(sSQL);
                    sSQL = sSQL.Replace("@bHeadOffice", _Token.bHeadOffice ? "1" : "0");
                    sSQL = sSQL.Split(Convert.ToChar("~"))[5];
                    sSQL = sSQL.Replace("@iItemId", _Token.iItemId.ToString());
                    sSQL = sSQL.Replace("@dtDate", _dtEnd.ToString("yyyy-MM-dd"));

                    //------------
                    // Format data 
                    //------------
                    dsRecord = _mdb.ds(sSQL).Tables[0].DefaultView;

                    for (int j = 0; j < dsRecord.Count; j++)
                    {
                        dr = dsRecord[j];
                        // Each line is placed on sub-item 100000 + order id and room 1, on _dtEnd
                        // alone, so order 345 goes to sub-item 100345. FillMeals uses the same ids
                        // for its part 4 rows.
                        iSubItemId = 100000 + Convert.ToInt32(dr["iOrderId"]);
                        iRoomId = 1;
                        dtLineStart = _dtEnd;
                        dtLineEnd = _dtEnd;

                        iOrderId = Convert.ToInt32(dr["iOrderId"]);
                        try
                        {
                            iResLineId = Convert.ToInt16(dr["iResLineId"]);
                        }
                        catch
                        {
                            iResLineId = 0;
                        }

                        bPaid = false;

                        string clientName;
                        // The client name is kept only for Weekly and Daily windows; other periods
                        // store an empty name.
                        if (_ePeriod == ePeriod_t.Weekly || _ePeriod == ePeriod_t.Daily)
                            clientName = dr["sClientName"].ToString();
                        else
                            clientName = "";

                        RoomInfo.Clear();
                        RoomInfo.iSubItemId = iSubItemId;
                        RoomInfo.iRoomId = iRoomId;
                        RoomInfo.dtStart = dtLineStart;
                        RoomInfo.dtEnd = dtLineEnd;
                        RoomInfo.iOrderId = iOrderId;
                        RoomInfo.iResLineId = iResLineId;
                        RoomInfo.bPaid = bPaid;
                        RoomInfo.sClientName = clientName;

                        try
                        {
                            // When FillLine returns false the message is shown at once and the
                            // line is retried per day, with nothing recorded in
                            // _lstOverBookingDates.
                            if (!FillLine(dtLineStart, dtLineEnd, RoomInfo))
                            {
                                string sMsg0 = _mdb.Msg(82, _Token.eLang); // Error in reservation  @iOrderId (@dt)

                                sMsg0 = sMsg0.Replace("@iOrderId", iOrderId.ToString());
                                sMsg0 = sMsg0.Replace("@dt", dtLineStart.ToString("yyyy-MM-dd"));
                                CMsg.Show(_Token, sMsg0, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);

                                for (DateTime dt = dtLineStart; dt < dtLineEnd.AddDays(1); dt = dt.AddDays(1))
                                    FillLine(dt, dt, RoomInfo);
                            }
                        }
                        catch (Exception exp)
                        {
                            CLogger.LogErr("CRoomCalendar.Before.FillLine", exp);
                        }
                    }
                }

                // Handle the ParkingRoom - End

            }
            catch (Exception exp)
            {
                CLogger.LogErr("CRoomCalendar.Fill", exp);
            }
            finally
            {
                _mdb.bKeepConnOpen = false;
            }
        }

        /// <summary>
        /// Writes one line into the day cells of a room and returns whether a room was found. With
        /// a positive room id that exists, free cells in range are filled and taken ones trigger a
        /// clash message, and the result is true even with clashes. Otherwise it searches from the
        /// sub-item's first row for a row whose cells are all free over the range and fills it.
        /// Here bVacancy true marks a taken cell.
        /// </summary>
        private bool FillLine(DateTime dtStart, DateTime dtEnd, CRoomInfo RoomInfo)
        {
            int iIndex1;
            int iIndex2;
            int iIndex;
            int i;
            CRoom R;

            bool bFrightsVacancy;
            bool bRetVal = false;

            // Cells record the line's own start from RoomInfo and the dtEnd argument before
            // clamping, so in a day-by-day retry each cell holds the line start and that single
            // day as its end.
            DateTime dtLineStartReal = RoomInfo.dtStart;
            DateTime dtLineEndReal = dtEnd;

            // Vacancy filter: true when the line and the filter range overlap, shared end days
            // included. A line over S to S+4 against a filter of S+2 to S+6 meets the first test;
            // the room the line ends on is then hidden at the end of this method.
            if (_bFilterByVacancyDates)
            {
                if ((dtStart <= _dtFilterVacancyStart && _dtFilterVacancyStart <= dtEnd) ||
                    (dtStart <= _dtFilterVacancyEnd && _dtFilterVacancyEnd <= dtEnd) ||
                    (dtStart <= _dtFilterVacancyStart && _dtFilterVacancyEnd <= dtEnd) ||
                    (_dtFilterVacancyStart <= dtStart && dtEnd <= _dtFilterVacancyEnd))
                {
                    bFrightsVacancy = true;
                }
                else
                    bFrightsVacancy = false;
            }
            else
                bFrightsVacancy = false;


            // Clamps the range to the window so indexes stay inside the arrays. For a window
            // starting at S and a line over S-2 to S+1, cells 0 and 1 are used.
            if (dtStart < _dtStart)
                dtStart = _dtStart;
            if (dtEnd > _dtEnd)
                dtEnd = _dtEnd;

            // A line wholly outside the window leaves iIndex1 above iIndex2, so the loops below
            // touch no cell.
            iIndex1 = (dtStart - _dtStart).Days;
            iIndex2 = iIndex1 + (dtEnd - dtStart).Days;

            if (RoomInfo.iRoomId > 0)
                R = GetRoom(RoomInfo.iSubItemId, RoomInfo.iRoomId);
            else
                R = null;

            // Fixed-room branch: the line names a room that exists in the calendar.
            if (RoomInfo.iRoomId > 0 && R != null)
            {
                R = GetRoom(RoomInfo.iSubItemId, RoomInfo.iRoomId);

                for (i = iIndex1; i <= iIndex2; i++)
                {
                    // A free cell takes the line; every field written here is what GetXml reads
                    // back for that day.
                    if (!((CRoom_DayInfo)R.aDayInfo.GetValue(i)).bVacancy) // //הזמנה או אזהרה
                    {
                        CRoom_DayInfo dayInfo = ((CRoom_DayInfo)R.aDayInfo.GetValue(i));
                        dayInfo.bVacancy = true;

                        dayInfo.iOrderId = RoomInfo.iOrderId;
                        dayInfo.iResLineId = RoomInfo.iResLineId;
                        dayInfo.bPaid = RoomInfo.bPaid;
                        dayInfo.dtStart = dtLineStartReal;
                        dayInfo.dtEnd = dtLineEndReal;
                        dayInfo.sClientName = RoomInfo.sClientName;

                        // _i is the cell's distance in days from the line's start, so a line
                        // starting 2 days before the window gives 2 for cell 0. It is passed to
                        // RoomInfo.Dup for the cell's MoreData.
                        int _i = (_dtStart - dtLineStartReal).Days + i;
                        dayInfo.MoreData = RoomInfo.Dup(_i);
                    }
                    else
                    {
                        // A taken cell shows message 83 only when this pair of orders differs from
                        // the last pair shown.
                        if (_iLastCollisionOrderId1 != RoomInfo.iOrderId || _iLastCollisionOrderId2 != ((CRoom_DayInfo)R.aDayInfo.GetValue(i)).iOrderId)
                        {
                            string sMsg = _mdb.Msg(83, _Token.eLang); // הזמנה @iOrderId1 מתנגשת בהזמנה @iOrderId2"
                            // An order id of zero or less is labelled with the translated word
                            // "OOO" before its number.
                            if (RoomInfo.iOrderId > 0)
                                sMsg = sMsg.Replace("@iOrderId1", RoomInfo.iOrderId.ToString());
                            else
                                sMsg = sMsg.Replace("@iOrderId1", _mdb.Translate("OOO", _Token.eLang) + " " + RoomInfo.iOrderId.ToString());
                            sMsg = sMsg.Replace("@iOrderId2", ((CRoom_DayInfo)R.aDayInfo.GetValue(i)).iOrderId.ToString());
                            CMsg.Show(_Token, sMsg, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);

                            _iLastCollisionOrderId1 = RoomInfo.iOrderId;
                            try
                            {
                                _iLastCollisionOrderId2 = ((CRoom_DayInfo)R.aDayInfo.GetValue(i)).iOrderId;
                            }
                            catch
                            {
                                _iLastCollisionOrderId2 = 0;
                            }
                        }
                    }
                }
                // A found room counts as success even when some of its days clashed.
                bRetVal = true;
            }
            else
            {
                // The search starts at the sub-item's first row; -1 means the sub-item has no
                // rows, R stays null and nothing is placed.
                iIndex = GetRoomIndex(RoomInfo.iSubItemId, 0);
                if (iIndex == -1)
                    R = null;
                else
                    R = _lstRooms.ElementAt(iIndex).Value;

                bool bFind = false;
                bool bLinesFreeInLinesPeriod;

                // The scan stops on a fit, when rows run out, or at the first row of another
                // sub-item, relying on Init adding a sub-item's rooms together; j limits it to the
                // list length. For a line wholly outside the window the all-free check stays true,
                // so the first row counts as found without any cell written.
                for (int j = 0; !bFind && R != null && R.iSubItemId == RoomInfo.iSubItemId && j < _lstRooms.Count; j++)
                {
                    bLinesFreeInLinesPeriod = true;

                    for (int k = iIndex1; bLinesFreeInLinesPeriod && k <= iIndex2; k++)
                    {
                        if (((CRoom_DayInfo)R.aDayInfo.GetValue(k)).bVacancy) // line not available at searched days
                            bLinesFreeInLinesPeriod = false;
                    }

                    // The whole span is free on this row, so every cell in range takes the line
                    // and the search ends.
                    if (bLinesFreeInLinesPeriod)
                    {
                        for (int k = iIndex1; k <= iIndex2; k++)
                        {
                            CRoom_DayInfo dayInfo = (CRoom_DayInfo)R.aDayInfo.GetValue(k);
                            dayInfo.bVacancy = true;
                            dayInfo.iOrderId = RoomInfo.iOrderId;
                            dayInfo.iResLineId = RoomInfo.iResLineId;
                            dayInfo.bPaid = RoomInfo.bPaid;
                            dayInfo.dtStart = dtLineStartReal;
                            dayInfo.dtEnd = dtLineEndReal;
                            dayInfo.sClientName = RoomInfo.sClientName;

                            int _i = (_dtStart - dtLineStartReal).Days + k;
                            dayInfo.MoreData = RoomInfo.Dup(_i);
                        }

                        bFind = true;
                    }
                    else if (iIndex < _lstRooms.Count - 1)
                        R = _lstRooms.ElementAt(iIndex = iIndex + 1).Value;
                    else
                        R = null;
                }
                // False means no row of the sub-item was free for the whole span, which makes Fill
                // retry day by day.
                bRetVal = bFind;
            }

            // R is the row the line was placed on or the last row looked at; when the line
            // overlaps the vacancy filter that row is hidden.
            if (R != null & bFrightsVacancy)
                R.bHide = true;

            return bRetVal;
        }

        /// <summary>
        /// Counts meals per room for the last window day. Each room gets a fresh CRoomMeal array,
        /// one slot per meal header, so earlier counts are dropped. Rows from part 1 of DailyStatus
        /// and parts 2 to 4 of KitchenRpt are tied to rooms by the order-and-line GetRoom, and
        /// their adults and children are added to the matching slot. Fill must run first, since
        /// rooms with room id 0 are found through their filled cells.
        /// </summary>
        public void FillMeals(CMdb mdb, Int16 iItemId)
        {
            CRoom r;
            string sql;
            DataSet ds;
            string[] asSql;
            int iOrderId;
            int iSubItemId;
            Int16 iRoomId;
            Int16 iResLineId;
            Int16 iAdults;
            Int16 iChilds;
            Int16 iExtraType;
            Int16 iExtraId;
            int I;
            GalvaRix.CMealsTypes MealsTypes = new GalvaRix.CMealsTypes();

            // Meal headers for _dtEnd; their index order defines the slots in every room's aaMeals
            // and in GetXml's totals.
            MealsTypes.Fill(_Token.iItemId, new CDBInterface(_mdb), _Token.eLang, _dtEnd, GalvaRix.eRpt_t.DayChange);

            for(int i =0; i < _lstRooms.Count;i++)
            {
                r = _lstRooms.ElementAt(i).Value;

                r.aaMeals = Array.CreateInstance(typeof(GalvaRix.CRoomMeal), MealsTypes.lstMealsHeader.Count);
                for (int j = 0; j < MealsTypes.lstMealsHeader.Count; j++)
                    r.aaMeals.SetValue(new GalvaRix.CRoomMeal(), j);
            }

            try
            {
                sql = mdb.SQLQuery("DailyStatus");
                sql = _mdb.RemoveRemarks(sql);
                sql = sql.Replace("@bHeadOffice", _Token.bHeadOffice ? "1" : "0");
                sql = sql.Replace("@iItemId", iItemId.ToString());
                sql = sql.Replace("@dtDate", _dtEnd.ToString("yyyy-MM-dd"));
                // Placeholders are replaced before the split, so every part gets the same item,
                // flag and date.
                asSql = sql.Split(Convert.ToChar("~"));

                //Breakfast
                sql = asSql[1];
                ds = mdb.ds(sql);
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    iOrderId = Convert.ToInt32(ds.Tables[0].Rows[i]["iOrderId"]);
                    iSubItemId = Convert.ToInt32(ds.Tables[0].Rows[i]["iSubItemId"]);
                    iRoomId = Convert.ToInt16(ds.Tables[0].Rows[i]["iRoomId"]);
                    iResLineId = Convert.ToInt16(ds.Tables[0].Rows[i]["iResLineId"]);


                    // If no row holds this order and line, GetRoom returns null and the row is
                    // skipped.
                    r = GetRoom(ePeriod_t.Daily, iSubItemId, iRoomId, iOrderId, iResLineId);
                    if (r == null)
                        continue;


                    iAdults = Convert.ToInt16(ds.Tables[0].Rows[i]["iBreakFast_Adults"]);
                    iChilds = Convert.ToInt16(ds.Tables[0].Rows[i]["iBreakFast_Childs"]);
                    // Breakfast, lunch and dinner use meal types 1, 2 and 3 with extra id 0; only
                    // rows with at least one adult or child add to a slot.
                    if (iAdults > 0 || iChilds > 0)
                    {
                        I = MealsTypes.GetMealTypeIndex(Convert.ToInt16(1), 0);
                        GalvaRix.CRoomMeal CRM = (GalvaRix.CRoomMeal)r.aaMeals.GetValue(I);
                        CRM.iAdults += iAdults;
                        CRM.iChilds += iChilds;
                    }

                    //Lunch
                    iAdults = Convert.ToInt16(ds.Tables[0].Rows[i]["iLunch_Adults"]);
                    iChilds = Convert.ToInt16(ds.Tables[0].Rows[i]["iLunch_Childs"]);
                    if (iAdults > 0 || iChilds > 0)
                    {
                        I = MealsTypes.GetMealTypeIndex(Convert.ToInt16(2), 0);
                        GalvaRix.CRoomMeal CRM = (GalvaRix.CRoomMeal)r.aaMeals.GetValue(I);
                        CRM.iAdults += iAdults;
                        CRM.iChilds += iChilds;
                    }

                    //Dinner
                    iAdults = Convert.ToInt16(ds.Tables[0].Rows[i]["iDinner_Adults"]);
                    iChilds = Convert.ToInt16(ds.Tables[0].Rows[i]["iDinner_Childs"]);
                    if (iAdults > 0 || iChilds > 0)
                    {
                        I = MealsTypes.GetMealTypeIndex(Convert.ToInt16(3), 0);
                        GalvaRix.CRoomMeal CRM = (GalvaRix.CRoomMeal)r.aaMeals.GetValue(I);
                        CRM.iAdults += iAdults;
                        CRM.iChilds += iChilds;
                    }
                }

                //kitchen eatings
                sql = mdb.SQLQuery("KitchenRpt");
                sql = mdb.RemoveRemarks(sql);
                sql = sql.Replace("@bHeadOffice", _Token.bHeadOffice ? "1" : "0");
                sql = sql.Replace("@iItemId", iItemId.ToString());
                sql = sql.Replace("@dtDate", _dtEnd.ToString("yyyy-MM-dd"));
                asSql = sql.Split(Convert.ToChar("~"));

                // Part 2 rows carry their own extra type and id, which choose the slot.
                sql = asSql[2];
                ds = mdb.ds(sql);
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    iOrderId = Convert.ToInt32(ds.Tables[0].Rows[i]["iOrderId"]);
                    iSubItemId = Convert.ToInt32(ds.Tables[0].Rows[i]["iSubItemId"]);
                    iRoomId = Convert.ToInt16(ds.Tables[0].Rows[i]["iRoomId"]);
                    iResLineId = Convert.ToInt16(ds.Tables[0].Rows[i]["iResLineId"]);

                    iExtraType = Convert.ToInt16(ds.Tables[0].Rows[i]["iExtraType"]);
                    iExtraId = Convert.ToInt16(ds.Tables[0].Rows[i]["iExtraId"]);

                    iAdults = Convert.ToInt16(ds.Tables[0].Rows[i]["iAdults"]);
                    iChilds = Convert.ToInt16(ds.Tables[0].Rows[i]["iChilds"]);

                    r = GetRoom(ePeriod_t.Daily, iSubItemId, iRoomId, iOrderId, iResLineId);
                    if (r == null)
                        continue;

                    if (iAdults > 0 || iChilds > 0)
                    {
                        I = MealsTypes.GetMealTypeIndex(iExtraType, iExtraId);
                        GalvaRix.CRoomMeal CRM = (GalvaRix.CRoomMeal)r.aaMeals.GetValue(I);
                        CRM.iAdults += iAdults;
                        CRM.iChilds += iChilds;
                    }
                }

                // Part 3 rows are moved to the order's first room line: sub-item and room come
                // from its lowest iResLineId with line type 0, and a null room becomes 0. Without
                // such a line the row keeps its own ids.
                sql = asSql[3];
                ds = mdb.ds(sql);
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    // Reassigns the iItemId parameter to the row's item for the room-line lookup;
                    // the query texts were built earlier, so the later part is unaffected.
                    iItemId = Convert.ToInt16(ds.Tables[0].Rows[i]["iItemId"]);

                    iOrderId = Convert.ToInt32(ds.Tables[0].Rows[i]["iOrderId"]);
                    iSubItemId = Convert.ToInt32(ds.Tables[0].Rows[i]["iSubItemId"]);
                    iRoomId = Convert.ToInt16(ds.Tables[0].Rows[i]["iRoomId"]);

                    sql = "select iSubItemId, iRoomId from Reservations where iItemId = @iItemId and iOrderId = @iOrderId and iLineType = 0 Order By iResLineId";
                    sql = sql.Replace("@iItemId", iItemId.ToString());
                    sql = sql.Replace("@iOrderId", iOrderId.ToString());
                    DataSet dsTmp = _mdb.ds(sql);

                    if(dsTmp.Tables[0].Rows.Count > 0)
                    {
                        iSubItemId = Convert.ToInt32(dsTmp.Tables[0].Rows[0]["iSubItemId"]);
                        try
                        {
                            iRoomId = Convert.ToInt16(dsTmp.Tables[0].Rows[0]["iRoomId"]);
                        }
                        catch
                        {
                            iRoomId = 0;
                        }
                    }

                    iResLineId = Convert.ToInt16(ds.Tables[0].Rows[i]["iResLineId"]);

                    iExtraType = Convert.ToInt16(ds.Tables[0].Rows[i]["iExtraType"]);
                    iExtraId = Convert.ToInt16(ds.Tables[0].Rows[i]["iExtraId"]);

                    iAdults = Convert.ToInt16(ds.Tables[0].Rows[i]["iAdults"]);
                    iChilds = Convert.ToInt16(ds.Tables[0].Rows[i]["iChilds"]);

                    r = GetRoom(ePeriod_t.Daily, iSubItemId, iRoomId, iOrderId, iResLineId);
                    if (r == null)
                        continue;
                    if (iAdults > 0 || iChilds > 0)
                    {
                        I = MealsTypes.GetMealTypeIndex(iExtraType, iExtraId);
                        GalvaRix.CRoomMeal CRM = (GalvaRix.CRoomMeal)r.aaMeals.GetValue(I);
                        CRM.iAdults += iAdults;
                        CRM.iChilds += iChilds;
                    }
                }

                // Part 4 rows use the same ids as Fill's parking lines: sub-item 100000 + order id
                // and room 1.
                sql = asSql[4];
                ds = mdb.ds(sql);
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    iOrderId = Convert.ToInt32(ds.Tables[0].Rows[i]["iOrderId"]);
                    iSubItemId = 100000 + iOrderId;
                    iRoomId = 1;
                    iResLineId = Convert.ToInt16(ds.Tables[0].Rows[i]["iResLineId"]);

                    iExtraType = Convert.ToInt16(ds.Tables[0].Rows[i]["iExtraType"]);
                    iExtraId = Convert.ToInt16(ds.Tables[0].Rows[i]["iExtraId"]);

                    iAdults = Convert.ToInt16(ds.Tables[0].Rows[i]["iAdults"]);
                    iChilds = Convert.ToInt16(ds.Tables[0].Rows[i]["iChilds"]);

                    // There is no null test on r here; a missing room throws inside the try, which
                    // logs the extra type and goes on with the next row.
                    r = GetRoom(ePeriod_t.Daily, iSubItemId, iRoomId, iOrderId, iResLineId);
                    if (iAdults > 0 || iChilds > 0)
                    {
                        try
                        {
                            I = MealsTypes.GetMealTypeIndex(iExtraType, iExtraId);
                            GalvaRix.CRoomMeal CRM = (GalvaRix.CRoomMeal)r.aaMeals.GetValue(I);
                            CRM.iAdults += iAdults;
                            CRM.iChilds += iChilds;
                        }
                        catch
                        {
                            CLogger.LogErr("MealsTyps.GetMealTypeIndex(iExtraType, iExtraId " + iExtraType.ToString());
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                // A failure outside the per-row try ends the remaining parts; counts added so far
                // stay on the rooms.
                CLogger.LogErr("FillMeals", exp);
            }
        }

        /// <summary>
        /// Builds one CClean per room per day of the window. Clean types and per-room clean times
        /// are loaded once; then, for each day, both parts of the FillCleanings query are read, and
        /// each row is tied to a room and sets that day's entry. A positive clean id is described
        /// with GetCleanDetails; zero or less marks an automatic clean with no time.
        /// </summary>
        public void FillCleanings(CMdb mdb, Int16 iItemId)
        {
            // Start, error and end markers are logged only for one fixed item id.
            if(_Token.iItemId == 2091)
            {
                CLogger.LogErr("FillCleanings - START");
            }

            CClean oC;
            CClean_Room oCR;
            CRoom r;

            int iIndexDay;

            string sql;
            DataSet ds;
            string[] asSql;
            int iOrderId;

            int iSubItemId;
            Int16 iRoomId;
            Int16 iResLineId;
            Int16 iCleanId;
            string sCleanDesc, sCleanShortDesc;
            double dCleanTime;

            #region mdb.Execute(  -> Useless query
            #pragma warning disable 219
            string sql2 = "select min(iCleanId) from CleanTypes where bCheckIn = 1 and iItemId = " + iItemId.ToString();
            Int16 iClearIn_AfterFirst_CleanId;
            try
            {
                iClearIn_AfterFirst_CleanId = Convert.ToInt16(mdb.ExecuteScaler(sql2));
            }
            catch
            {
                iClearIn_AfterFirst_CleanId = 2000;
            }

            sql2 = "select min(iCleanId)  from CleanTypes where iItemId = " + iItemId.ToString() + " and bCheckOut = 1";

            Int16 iClearOut_First_CleanId;
            try
            {
                iClearOut_First_CleanId = Convert.ToInt16(mdb.ExecuteScaler(sql2));
            }
            catch
            {
                iClearOut_First_CleanId = 2000;
            }

            sql2 = "select min(iCleanId) from CleanTypes where iItemId = " + iItemId.ToString() + " and bDaily = 1";
            Int16 iDaily_First_CleanId;
            try
            {
                iDaily_First_CleanId = Convert.ToInt16(mdb.ExecuteScaler(sql2));
            }
            catch
            {
                iDaily_First_CleanId = 2000;
            }
            #pragma warning restore 219
            #endregion

            // aCleanNS is ordered by clean id and aCleanings by room then clean id;
            // GetCleanDetails scans both forward and relies on these orders.
            ArrayList aCleanNS = new ArrayList();
            ArrayList aCleanings = new ArrayList();
            
            sql = "select iCleanId, sDesc, sShortDesc from CleanTypes where iItemId = " + iItemId.ToString() + " Order by iCleanId";
            ds = mdb.ds(sql);
            for (int i = 0; ds != null && i < ds.Tables[0].Rows.Count; i++)
            {
                oC = new CClean();
                oC.iCleanId = Convert.ToInt16(ds.Tables[0].Rows[i]["iCleanId"]);
                oC.sDesc = Convert.ToString(ds.Tables[0].Rows[i]["sDesc"]);
                oC.sShortDesc = Convert.ToString(ds.Tables[0].Rows[i]["sShortDesc"]);
                aCleanNS.Add(oC);
            }

            sql = "SELECT RT.iRoomId, RT.iCleanId, T.sDesc, T.sShortDesc, RT.dTime FROM CleanTypes as T INNER JOIN RoomsCleanTime as RT ON (RT.iCleanId = T.iCleanId) AND (T.iItemId = RT.iItemId) where T.iItemId = " + iItemId.ToString() + " ORDER BY RT.iRoomId, RT.iCleanId";
            ds = mdb.ds(sql);
            for (int i = 0; ds != null && i < ds.Tables[0].Rows.Count; i++)
            {
                oCR = new CClean_Room();
                oCR.iRoomId = Convert.ToInt16(ds.Tables[0].Rows[i]["iRoomId"]);
                oCR.iCleanId = Convert.ToInt16(ds.Tables[0].Rows[i]["iCleanId"]);
                oCR.sDesc = Convert.ToString(ds.Tables[0].Rows[i]["sDesc"]);
                oCR.sShortDesc = Convert.ToString(ds.Tables[0].Rows[i]["sShortDesc"]);
                oCR.dTime = Convert.ToDouble(ds.Tables[0].Rows[i]["dTime"]);
                aCleanings.Add(oCR);
            }



            for (int i = 0; i < _lstRooms.Count; i++)
            {
                r = _lstRooms.ElementAt(i).Value;

                // Each call replaces the rooms' cleaning arrays, so earlier results are dropped;
                // each array has _iDaysCount entries, one more than the days walked below.
                r.aCCleanings = Array.CreateInstance(typeof(CClean), _iDaysCount);
                for (int j = 0; j < _iDaysCount; j++)
                    r.aCCleanings.SetValue(new CClean(), j);
            }


            sql = mdb.SQLQuery("FillCleanings");
            sql = mdb.RemoveRemarks(sql);
            sql = sql.Replace("@iItemId", iItemId.ToString());
            // Only the item is replaced up front; @dtDate is filled per day inside the loop.
            asSql = sql.Split(Convert.ToChar("~"));

            try
            {
                int iDateNo = -1;

                // iIndexDay counts days from 0 at _dtStart, matching the day-cell indexes of the
                // rooms.
                for (DateTime dt = _dtStart; dt <= _dtEnd; dt = dt.AddDays(1))
                {
                    iIndexDay = ++iDateNo;

                    sql = asSql[0];
                    ds = mdb.ds(sql.Replace("@dtDate", dt.ToString("yyyy-MM-dd")));
                    for (int i = 0; ds != null && i < ds.Tables[0].Rows.Count; i++)
                    {
                        iOrderId = Convert.ToInt32(ds.Tables[0].Rows[i]["iOrderId"]);
                        iSubItemId = Convert.ToInt32(ds.Tables[0].Rows[i]["iSubItemId"]);
                        iRoomId = Convert.ToInt16(ds.Tables[0].Rows[i]["iRoomId"]);
                        iResLineId = Convert.ToInt16(ds.Tables[0].Rows[i]["iResLineId"]);

                        iCleanId = Convert.ToInt16(ds.Tables[0].Rows[i]["iCleanId"]);

                        // A row with room 0 is found through the order and line that Fill placed;
                        // any other row by sub-item and room id. Rows with no loaded room are
                        // skipped.
                        if (iRoomId == 0)
                            r = GetRoom(ePeriod_t.Daily, iSubItemId, iRoomId, iOrderId, iResLineId);
                        else
                            r = GetRoom(iSubItemId, iRoomId);

                        if (r == null)
                            continue;
                        oC = (CClean)r.aCCleanings.GetValue(iIndexDay);

                        oC.iCleanId = iCleanId;
                        // A positive clean id takes its text and time from the lookup tables;
                        // automatic entries clear them.
                        if (iCleanId > 0)
                        {
                            GetCleanDetails(oC.iCleanId, iRoomId, aCleanNS, aCleanings, out sCleanDesc, out sCleanShortDesc, out dCleanTime);
                            oC.sDesc = sCleanDesc;
                            oC.dTime = dCleanTime;
                            oC.bAutoClean = false;
                        }
                        else
                        {
                            oC.sDesc = "";
                            oC.dTime = 0;
                            oC.bAutoClean = true;
                        }
                    }

                    // Part 1 rows are handled the same way after part 0, so for the same room and
                    // day the later row wins.
                    sql = asSql[1];
                    ds = mdb.ds(sql.Replace("@dtDate", dt.ToString("yyyy-MM-dd")));
                    for (int i = 0; ds != null && i < ds.Tables[0].Rows.Count; i++)
                    {
                        iOrderId = Convert.ToInt32(ds.Tables[0].Rows[i]["iOrderId"]);
                        iSubItemId = Convert.ToInt32(ds.Tables[0].Rows[i]["iSubItemId"]);
                        iRoomId = Convert.ToInt16(ds.Tables[0].Rows[i]["iRoomId"]);
                        iResLineId = Convert.ToInt16(ds.Tables[0].Rows[i]["iResLineId"]);

                        iCleanId = Convert.ToInt16(ds.Tables[0].Rows[i]["iCleanId"]);

                        if (iRoomId == 0)
                            r = GetRoom(ePeriod_t.Daily, iSubItemId, iRoomId, iOrderId, iResLineId);
                        else
                            r = GetRoom(iSubItemId, iRoomId);

                        if (r == null)
                            continue;
                        oC = (CClean)r.aCCleanings.GetValue(iIndexDay);

                        oC.iCleanId = iCleanId;
                        if (iCleanId > 0)
                        {
                            GetCleanDetails(oC.iCleanId, iRoomId, aCleanNS, aCleanings, out sCleanDesc, out sCleanShortDesc, out dCleanTime);
                            oC.sDesc = sCleanDesc;
                            oC.dTime = dCleanTime;
                            oC.bAutoClean = false;
                        }
                        else
                        {
                            oC.sDesc = "";
                            oC.dTime = 0;
                            oC.bAutoClean = true;
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                CLogger.LogErr("FillMeals", exp);

                if (_Token.iItemId == 2091)
                {
                    CLogger.LogErr("FillCleanings - ERROR");
                }
            }

            if (_Token.iItemId == 2091)
            {
                CLogger.LogErr("FillCleanings - END");
            }
        }

        /// <summary>
        /// Looks up description, short description and time for a clean id, first in the room's own
        /// clean times, then in the general list, and returns whether one was found. In the room
        /// list it skips lower room ids and reads on while the room matches and the clean id is not
        /// above the target. For room 12 and clean 3 over (10,1), (12,1), (12,3), (12,5), it stops
        /// at (12,3).
        /// </summary>
        private bool GetCleanDetails(Int16 iCleanId, Int16 iRoomId, ArrayList lstCleanings, ArrayList lstCleanings_dTime, out string sCleanDesc, out string sCleanShortDesc, out double dTime)
        {
            bool bRetVal = false;

            sCleanDesc = sCleanShortDesc = "";
            dTime = 0;
            try
            {
                // A room id of zero or less skips the room list and goes straight to the general
                // list.
                if (iRoomId > 0)
                {
                    int i = 0;
                    while (i < lstCleanings_dTime.Count && ((CClean_Room)lstCleanings_dTime[i]).iRoomId < iRoomId)
                        i++;
                    while (!bRetVal && i < lstCleanings_dTime.Count && iRoomId == ((CClean_Room)lstCleanings_dTime[i]).iRoomId && iCleanId >= ((CClean)lstCleanings_dTime[i]).iCleanId)
                    {
                        if (iCleanId == ((CClean)lstCleanings_dTime[i]).iCleanId)
                        {
                            sCleanDesc = ((CClean)lstCleanings_dTime[i]).sDesc;
                            sCleanShortDesc = ((CClean)lstCleanings_dTime[i]).sShortDesc;
                            dTime = ((CClean)lstCleanings_dTime[i]).dTime;
                            bRetVal = true;
                        }
                        i++;
                    }
                }

                // The general list gives text only, so the time stays 0 when the match comes from
                // here.
                if (!bRetVal)
                {
                    int i = 0;
                    while (i < lstCleanings.Count && ((CClean)lstCleanings[i]).iCleanId < iCleanId)
                        i++;

                    if (i < lstCleanings.Count && iCleanId == ((CClean)lstCleanings[i]).iCleanId)
                    {
                        sCleanDesc = ((CClean)lstCleanings[i]).sDesc;
                        sCleanShortDesc = ((CClean)lstCleanings[i]).sShortDesc;
                        bRetVal = true;
                    }
                }
            }
            catch (Exception exp)
            {
                CLogger.LogErr("GetCleanDetails", exp);
            }

            return bRetVal;
        }

        /// <summary>
        /// Window of the period's default length.
        /// </summary>
        private void Set_dtStart_dtEnd_iDaysCount(DateTime dtDate, ePeriod_t ePeriod)
        {
            Set_dtStart_dtEnd_iDaysCount(dtDate, ePeriod, 0);
        }

        /// <summary>
        /// Sets _ePeriod, _dtStart, _dtEnd and _iDaysCount. Without the vacancy filter, from a date
        /// D: Monthly starts where SetFirstDayOfMonth puts D and spans 31 days; Weekly spans D to
        /// D+6 and TwoWeeks D to D+13; weekly CleaningByTime spans D-1 to D+6, or D-1 to D-1+iDays;
        /// any other period spans D-1 to D.
        /// </summary>
        private void Set_dtStart_dtEnd_iDaysCount(DateTime dtDate, ePeriod_t ePeriod, int iDays)
        {
            _ePeriod = ePeriod;
            CDateTime cDateTime = new CDateTime();
            cDateTime.SetDate(dtDate);

            if (!_bFilterByVacancyDates)
            {
                if (_ePeriod == ePeriod_t.Monthly)
                {
                    cDateTime.SetFirstDayOfMonth();
                    _dtEnd = cDateTime.dtDate;
                    _dtEnd = _dtEnd.AddDays(31);
                }
                else if (_ePeriod == ePeriod_t.Weekly || _ePeriod == ePeriod_t.TwoWeeks)
                {
                    // CleaningByTime starts one day earlier so index 0 is the day before, which
                    // GetXml skips.
                    if (_eRoomCalMode == eRoomCalMode_t.CleaningByTime)
                    {
                        cDateTime.SetDate(cDateTime.dtDate.AddDays(-1));
                        _dtEnd = cDateTime.dtDate;

                        if (iDays == 0)
                            _dtEnd = _dtEnd.AddDays(8);
                        else
                            _dtEnd = _dtEnd.AddDays(iDays + 1);

                    }
                    else
                    {
                        _dtEnd = cDateTime.dtDate;
                        _dtEnd = _dtEnd.AddDays(_ePeriod == ePeriod_t.TwoWeeks ? 14 : 7);
                    }
                }
                else
                {
                    cDateTime.SetDate(cDateTime.dtDate.AddDays(-1));
                    _dtEnd = cDateTime.dtDate;
                    _dtEnd = _dtEnd.AddDays(2);
                }
            }
            else
            {
                // With the filter on the passed date is ignored. Monthly runs from 14 days before
                // the filter start to 14 after its end; the others run from 3 before to 2 after,
                // widened to 7 days when shorter, so a one-day filter on F gives F-3 to F+3.
                if (_ePeriod == ePeriod_t.Monthly)
                {
                    cDateTime.SetDate(_dtFilterVacancyStart.AddDays(-14));
                    _dtEnd = _dtFilterVacancyEnd.AddDays(15);
                }
                else
                {
                    cDateTime.SetDate(_dtFilterVacancyStart.AddDays(-3));
                    _dtEnd = _dtFilterVacancyEnd.AddDays(3);

                    int iDaysSpan = (_dtEnd - cDateTime.dtDate).Days;

                    if (iDaysSpan < 7)
                        _dtEnd = _dtEnd.AddDays(7 - iDaysSpan);
                }
            }
            _dtStart = cDateTime.dtDate;
            // Converting to short date text and back drops any time of day, using the current
            // culture both ways.
            _dtStart = Convert.ToDateTime(_dtStart.ToShortDateString());
            _dtEnd = Convert.ToDateTime(_dtEnd.ToShortDateString());

            // The end is pulled back one day so it is inclusive, and _iDaysCount adds 2 to the day
            // difference. A Weekly window from D ends at D+6 and its count is 6 + 2 = 8.
            _dtEnd = _dtEnd.AddDays(-1);
            TimeSpan ts = _dtEnd - _dtStart;
            _iDaysCount = ts.Days + 2;
        }

        /// <summary>
        /// Xml עבור
        /// </summary>
        /// <param name="ePeriod"></param>
        /// <returns></returns>
        public string GetXml_Header(ePeriod_t ePeriod)
        {
            // Returns the board header as XML text built in SB: period, first shown date, language
            // and mode flags, column width, visible sub-items sorted by name, rooms groups when
            // property management is on, and one Day element per shown day with weekend, holiday
            // and today marks. Period choices follow _ePeriod, not the ePeriod parameter.
            XmlDocument oXml = new XmlDocument();
            oXml.CreateXmlDeclaration("1.0", "utf-8", null);

            XmlElement xmlElement;
            XmlElement DaysNode;
            XmlElement RoomsGroupsNode;
            XmlElement xmlElementSuite;
            XmlText xmlText;

            XmlElement RootNode = oXml.CreateElement("NewDataSet");
            oXml.AppendChild(RootNode);

            DataSet dsRecord = null;
            DataView dv;
            string sql = "";
            string sHoliday = "";

            StringBuilder SB = new StringBuilder();

            xmlElement = oXml.CreateElement("ePeriod");
            xmlText = oXml.CreateTextNode(Convert.ToInt32(_ePeriod).ToString());
            xmlElement.AppendChild(xmlText);
            RootNode.AppendChild(xmlElement);

            xmlElement = oXml.CreateElement("iMonth");
            xmlText = oXml.CreateTextNode(_dtStart.AddDays(0).Month.ToString());
            xmlElement.AppendChild(xmlText);
            RootNode.AppendChild(xmlElement);

            xmlElement = oXml.CreateElement("iYear");
            xmlText = oXml.CreateTextNode(_dtStart.AddDays(0).Year.ToString());
            xmlElement.AppendChild(xmlText);
            RootNode.AppendChild(xmlElement);

            xmlElement = oXml.CreateElement("iDay");
            xmlText = oXml.CreateTextNode(_dtStart.AddDays(0).Day.ToString());
            xmlElement.AppendChild(xmlText);
            RootNode.AppendChild(xmlElement);


            xmlElement = oXml.CreateElement("wd");
            xmlText = oXml.CreateTextNode(((int)_dtStart.DayOfWeek).ToString());
            xmlElement.AppendChild(xmlText);
            RootNode.AppendChild(xmlElement);

            xmlElement = oXml.CreateElement("iLang");
            xmlText = oXml.CreateTextNode(_Token.iLang.ToString());
            xmlElement.AppendChild(xmlText);
            RootNode.AppendChild(xmlElement);

            xmlElement = oXml.CreateElement("bCleaningMode");
            xmlText = oXml.CreateTextNode(_eRoomCalMode == eRoomCalMode_t.Cleaning ? "1" : "0");
            xmlElement.AppendChild(xmlText);
            RootNode.AppendChild(xmlElement);

            xmlElement = oXml.CreateElement("bPropertyManagement");
            xmlText = oXml.CreateTextNode(_bPropertyManagement ? "1" : "0");
            xmlElement.AppendChild(xmlText);
            RootNode.AppendChild(xmlElement);

            SB.Append("<NewDataSet>");

            SB.Append("<ePeriod>");
            SB.Append(Convert.ToInt32(_ePeriod).ToString());
            SB.Append("</ePeriod>");


            SB.Append("<iMonth>");
            // For Daily the shown date is _dtStart + 1, which is _dtEnd, the chosen day; other
            // periods show _dtStart.
            SB.Append(_dtStart.AddDays(_ePeriod == ePeriod_t.Daily ? 1 : 0).Month.ToString());
            SB.Append("</iMonth>");

            SB.Append("<iYear>");
            SB.Append(_dtStart.AddDays(_ePeriod == ePeriod_t.Daily ? 1 : 0).Year.ToString());
            SB.Append("</iYear>");

            SB.Append("<iDay>");
            SB.Append(_dtStart.AddDays(_ePeriod == ePeriod_t.Daily ? 1 : 0).Day.ToString());
            SB.Append("</iDay>");

            SB.Append("<wd>");
            SB.Append(((int)_dtStart.AddDays(_ePeriod == ePeriod_t.Daily ? 1 : 0).DayOfWeek).ToString());
            SB.Append("</wd>");

            SB.Append("<iLang>");
            SB.Append(_Token.iLang.ToString());
            SB.Append("</iLang>");

            SB.Append("<bCleaningMode>");
            SB.Append(_eRoomCalMode == eRoomCalMode_t.Cleaning ? "1" : "0");
            SB.Append("</bCleaningMode>");

            SB.Append("<bPropertyManagement>");
            SB.Append(_bPropertyManagement ? "1" : "0");
            SB.Append("</bPropertyManagement>");

            // The width comes from the iRoomNameColWidth property, a stored parameter or a
            // screen-based default.
            SB.Append("<iRoomNameColWidth>");
            SB.Append(this.iRoomNameColWidth.ToString());
            SB.Append("</iRoomNameColWidth>");
            
            xmlElement = oXml.CreateElement("iRoomNameColWidth");
            xmlText = oXml.CreateTextNode(this.iRoomNameColWidth.ToString());
            xmlElement.AppendChild(xmlText);
            RootNode.AppendChild(xmlElement);

            // Only sub-items that are not hidden and have at least one room are listed, sorted by
            // name.
            dv = _mdb.dsSubItemList(_Token.bHeadOffice, _Token.iItemId).Tables[0].DefaultView;
            dv.RowFilter = "bHide = 0 and iQty > 0";
            dv.Sort = "sName";

            SB.Append("<SubItems>");
            XmlElement SubItemsNode = oXml.CreateElement("SubItems");
            RootNode.AppendChild(SubItemsNode);
            for (int i = 0; i < dv.Count; i++)
            {
                xmlElementSuite = oXml.CreateElement("SubItem");
                SubItemsNode.AppendChild(xmlElementSuite);

                xmlElement = oXml.CreateElement("iSubItemId");
                xmlText = oXml.CreateTextNode(dv[i]["iSubItemId"].ToString());
                xmlElement.AppendChild(xmlText);
                xmlElementSuite.AppendChild(xmlElement);

                xmlElement = oXml.CreateElement("sSubItemName");
                xmlText = oXml.CreateTextNode(dv[i]["sName"].ToString());
                xmlElement.AppendChild(xmlText);
                xmlElementSuite.AppendChild(xmlElement);

                SB.Append("<SubItem>");
                SB.Append("<iSubItemId>");
                SB.Append(dv[i]["iSubItemId"].ToString());
                SB.Append("</iSubItemId>");
                SB.Append("<sSubItemName>");
                SB.Append(dv[i]["sName"].ToString());
                SB.Append("</sSubItemName>");
                SB.Append("</SubItem>");
            }

            SB.Append("</SubItems>");

            // Rooms groups are the tblStatus rows whose table name is RoomsGroup for this item.
            if (_bPropertyManagement)
            {
                sql = string.Format("select iStatusId as iRoomGroup, sDesc as sRoomGroupName from tblStatus where iItemId = {0} and sTblName = 'RoomsGroup'", _Token.iItemId);
                dv = _mdb.ds(sql).Tables[0].DefaultView;

                SB.Append("<RoomsGroup>");
                RoomsGroupsNode = oXml.CreateElement("RoomsGroup");
                RootNode.AppendChild(RoomsGroupsNode);

                for (int i = 0; i < dv.Count; i++)
                {
                    xmlElementSuite = oXml.CreateElement("RoomGroup");
                    RoomsGroupsNode.AppendChild(xmlElementSuite);

                    xmlElement = oXml.CreateElement("iRoomGroup");
                    xmlText = oXml.CreateTextNode(dv[i]["iRoomGroup"].ToString());
                    xmlElement.AppendChild(xmlText);
                    xmlElementSuite.AppendChild(xmlElement);

                    xmlElement = oXml.CreateElement("sRoomGroupName");
                    xmlText = oXml.CreateTextNode(dv[i]["sRoomGroupName"].ToString());
                    xmlElement.AppendChild(xmlText);
                    xmlElementSuite.AppendChild(xmlElement);

                    SB.Append("<RoomGroup>");
                    SB.Append("<iRoomGroup>");
                    SB.Append(dv[i]["iRoomGroup"].ToString());
                    SB.Append("</iRoomGroup>");
                    SB.Append("<sRoomGroupName>");
                    SB.Append(dv[i]["sRoomGroupName"].ToString());
                    SB.Append("</sRoomGroupName>");
                    SB.Append("</RoomGroup>");
                }
                SB.Append("</RoomsGroup>");
            }

            //days

            if (_ePeriod == ePeriod_t.Weekly || _ePeriod == ePeriod_t.TwoWeeks)
            {
                // Weekly windows send both ends; Daily sends only dtStart, filled with _dtEnd, the
                // chosen day.
                xmlElement = oXml.CreateElement("dtStart");
                xmlText = oXml.CreateTextNode(_dtStart.ToShortDateString());
                xmlElement.AppendChild(xmlText);
                RootNode.AppendChild(xmlElement);

                xmlElement = oXml.CreateElement("dtEnd");
                xmlText = oXml.CreateTextNode(_dtEnd.ToShortDateString());
                xmlElement.AppendChild(xmlText);
                RootNode.AppendChild(xmlElement);

                SB.Append("<dtStart>");
                SB.Append(_dtStart.ToShortDateString());
                SB.Append("</dtStart>");

                SB.Append("<dtEnd>");
                SB.Append(_dtEnd.ToShortDateString());
                SB.Append("</dtEnd>");
            }
            else if (_ePeriod == ePeriod_t.Daily)
            {
                xmlElement = oXml.CreateElement("dtStart");
                xmlText = oXml.CreateTextNode(_dtEnd.ToShortDateString());
                xmlElement.AppendChild(xmlText);
                RootNode.AppendChild(xmlElement);

                SB.Append("<dtStart>");
                SB.Append(_dtEnd.ToShortDateString());
                SB.Append("</dtStart>");
            }

            //Days Loop
            if (_ePeriod != ePeriod_t.Daily)
            {
                // Non-daily windows get one Day per date from _dtStart to _dtEnd inclusive.
                for (DateTime dt = _dtStart; dt <= _dtEnd; dt = dt.AddDays(1))
                {
                    DaysNode = oXml.CreateElement("Day");
                    RootNode.AppendChild(DaysNode);
                    SB.Append("<Day>");

                    SB.Append("<D>");
                    if (_ePeriod == ePeriod_t.Monthly)
                    {
                        xmlElement = oXml.CreateElement("D");
                        xmlText = oXml.CreateTextNode(DDateFormat(dt));
                        xmlElement.AppendChild(xmlText);
                        DaysNode.AppendChild(xmlElement);
                        // Monthly D is the two-digit day, such as "05", and a two-digit month
                        // follows in M; other periods use DDateFormat for D.
                        SB.Append((dt.Day.ToString().Length < 2 ? "0" + dt.Day.ToString() : dt.Day.ToString()));
                    }
                    else
                    {
                        xmlElement = oXml.CreateElement("D");
                        xmlText = oXml.CreateTextNode(DDateFormat(dt));
                        xmlElement.AppendChild(xmlText);
                        DaysNode.AppendChild(xmlElement);

                        string sTmp = DDateFormat(dt);
                        SB.Append(sTmp);
                    }
                    SB.Append("</D>");

                    if (_ePeriod == ePeriod_t.Monthly)
                    {
                        SB.Append("<M>");
                        xmlElement = oXml.CreateElement("M");
                        xmlText = oXml.CreateTextNode((dt.Month.ToString().Length < 2 ? "0" + dt.Month.ToString() : dt.Month.ToString()));
                        xmlElement.AppendChild(xmlText);
                        DaysNode.AppendChild(xmlElement);
                        SB.Append((dt.Month.ToString().Length < 2 ? "0" + dt.Month.ToString() : dt.Month.ToString()));
                        SB.Append("</M>");
                    }


                    SB.Append("<DATE>");
                    SB.Append(dt.ToShortDateString());
                    SB.Append("</DATE>");

                    SB.Append("<WD>");
                    SB.Append(EldeTro.CMisc.sDayOfWeek(Convert.ToInt32(dt.DayOfWeek), _Token.eLang));
                    SB.Append("</WD>");

                    int iDayOfWeek = 0;
                    // Maps Sunday to 1 through Saturday to 7, the numbering of the bWeekend_i
                    // parameters; 2^iDayOfWeek is then tested against the weekend mask, so
                    // Saturday tests 128.
                    switch (dt.DayOfWeek)
                    {
                        case DayOfWeek.Sunday:
                            iDayOfWeek = 1;
                            break;
                        case DayOfWeek.Monday:
                            iDayOfWeek = 2;
                            break;
                        case DayOfWeek.Tuesday:
                            iDayOfWeek = 3;
                            break;
                        case DayOfWeek.Wednesday:
                            iDayOfWeek = 4;
                            break;
                        case DayOfWeek.Thursday:
                            iDayOfWeek = 5;
                            break;
                        case DayOfWeek.Friday:
                            iDayOfWeek = 6;
                            break;
                        case DayOfWeek.Saturday:
                            iDayOfWeek = 7;
                            break;
                    }

                    if ((Convert.ToInt32(Math.Pow(2, iDayOfWeek)) & _iFlag_WeekEndDays) > 0)
                        SB.Append("<bWeekEnd>1</bWeekEnd>");

                    bool bHoliday;
                    Int16 iPriceLevel_cell_container;
                    Int16 iPriceLevel = 0;
                    bool bIsHoliday = false;
                    Int16 iPriceLevel_holidayStatus = -1;
                    Int16 iPriceLevel_holidayRegular = -1;

                    try
                    {
                        // Holiday rows for the whole window are read once, on the first day, from
                        // part 33 of the Misc query, and then filtered for each day.
                        if (dsRecord == null)
                        {
                            string sSQL = _mdb.SQLQuery("Misc");
                            sSQL = sSQL.Split(Convert.ToChar("~"))[33];

                            // For a head-office group both placeholders become the column name
                            // iItemId rather than a number.
                            if (_Token.bHeadOffice && _Token.eHeadOfficeType == eHeadOffice_t.HeadGroup)
                            {
                                sSQL = sSQL.Replace("@iItemId", "iItemId");
                                sSQL = sSQL.Replace("@iParentItemId", "iItemId");
                            }
                            else
                            {
                                sSQL = sSQL.Replace("@iItemId", _Token.iItemId.ToString());
                                sSQL = sSQL.Replace("@iParentItemId", _Token.iParentItemId.ToString());
                            }
                            sSQL = sSQL.Replace("@dtStart", _dtStart.ToString("yyyy-MM-dd"));
                            sSQL = sSQL.Replace("@dtEnd", _dtEnd.ToString("yyyy-MM-dd"));

                            // When bit 2 of the item flags is set, rows with item id 0 or less are
                            // left out.
                            if ((_mdb.iItemFlag(_Token.iItemId) & 2) > 0)
                                sSQL += " and iItemId > 0";

                            dsRecord = _mdb.ds(sSQL);
                        }

                        DataView dv1 = dsRecord.Tables[0].DefaultView;
                        // Keeps the rows whose range covers this day, with the day written as a
                        // yyyy-MM-dd literal in the filter.
                        dv1.RowFilter = "dtStart <= '" + dt.ToString("yyyy-MM-dd") + "' and '" + dt.ToString("yyyy-MM-dd") + "' <= dtEnd";
                        if (dv1.Count > 0)
                        {
                            // With one row the day counts as a holiday when bHoliday is set or the
                            // price level is above 0, and that row's text and level are used.
                            if (dv1.Count == 1)
                            {
                                iPriceLevel_cell_container = Convert.ToInt16(dv1[0]["iPriceLevel"]);
                                bHoliday = Convert.ToBoolean(dv1[0]["bHoliday"]);

                                if (bHoliday || (!bHoliday && iPriceLevel_cell_container > 0))
                                {
                                    sHoliday = dv1[0]["sDesc"].ToString();
                                    iPriceLevel = Convert.ToInt16(dv1[0]["iPriceLevel"]);
                                    bIsHoliday = true;
                                }
                            }
                            else
                            {
                                // With several rows the texts are joined with "/", skipping empty
                                // ones, and the level is the highest among non-holiday rows, or
                                // among holiday rows when there are none. Rows (holiday, level 2,
                                // "A") and (non-holiday, level 1, "B") give "A/B" and level 1.
                                sHoliday = "";
                                for (int i = 0; i < dv1.Count; i++)
                                {
                                    iPriceLevel_cell_container = Convert.ToInt16(dv1[i]["iPriceLevel"]);
                                    bHoliday = Convert.ToBoolean(dv1[i]["bHoliday"]);
                                    string sTmp = dv1[i]["sDesc"].ToString();
                                    if (i > 0)
                                        if (sHoliday.Length > 0 && sTmp.Length > 0)
                                            sHoliday += "/";
                                    sHoliday += sTmp;

                                    if (bHoliday)
                                    {
                                        if (iPriceLevel_cell_container > iPriceLevel_holidayStatus)
                                            iPriceLevel_holidayStatus = iPriceLevel_cell_container;
                                    }
                                    else if (iPriceLevel_cell_container > iPriceLevel_holidayRegular)
                                        iPriceLevel_holidayRegular = iPriceLevel_cell_container;

                                    if ((bHoliday || (!bHoliday && iPriceLevel_cell_container > 0)))
                                        bIsHoliday = true;
                                }
                                if (iPriceLevel_holidayRegular > -1)
                                    iPriceLevel = iPriceLevel_holidayRegular;
                                else
                                    iPriceLevel = iPriceLevel_holidayStatus;
                            }
                        }
                    }
                    catch (Exception exp)
                    {
                        // A failure on one day clears that day's holiday data and logs; later days
                        // still run.
                        CLogger.LogErr("CRoomCalendar.GetXml_Header.Holidays", exp);
                        bIsHoliday = false;
                        sHoliday = "";
                        iPriceLevel = 0;
                    }
                    // bRealHoliday is 1 only when the day has holiday text; a day counted only for
                    // its price level can have none.
                    if (bIsHoliday)
                    {
                        SB.Append("<bHoliday>1</bHoliday>");
                        SB.Append("<bRealHoliday>" + (sHoliday.Length > 0 ? "1" : "0") + "</bRealHoliday>");

                        SB.Append("<sHoliday>");
                        SB.Append(sHoliday);
                        SB.Append("</sHoliday>");

                        SB.Append("<isHoliday_Len>");
                        SB.Append(sHoliday.Length.ToString());
                        SB.Append("</isHoliday_Len>");

                        SB.Append("<iPriceLevel>");
                        SB.Append(iPriceLevel.ToString());
                        SB.Append("</iPriceLevel>");
                    }



                    // Today is matched by comparing short date text, so the time of day plays no
                    // part.
                    if (dt.ToShortDateString() == DateTime.Now.ToShortDateString())
                    {
                        SB.Append("<bToday>1</bToday>");
                    }

                    SB.Append("</Day>");
                }
            }
            else
            {
                // Daily writes a single Day for _dtEnd, with its holiday name from HolidayName.
                for (DateTime dt = _dtEnd; dt <= _dtEnd; dt = dt.AddDays(1))
                {
                    SB.Append("<Day>");

                    SB.Append("<D>");
                    SB.Append(dt.ToShortDateString());
                    SB.Append("</D>");

                    SB.Append("<WD>");
                    SB.Append(EldeTro.CMisc.sDayOfWeek(Convert.ToInt32(dt.DayOfWeek), _Token.eLang));
                    SB.Append("</WD>");

                    sHoliday = _mdb.HolidayName(_Token.bHeadOffice, _Token.iParentItemId, dt);
                    if (sHoliday != null && sHoliday.Length > 0)
                    {
                        SB.Append("<bHoliday>1</bHoliday>");

                        SB.Append("<sHoliday>");
                        SB.Append(sHoliday);
                        SB.Append("</sHoliday>");
                    }

                    if (dt.ToShortDateString() == DateTime.Now.ToShortDateString())
                    {
                        SB.Append("<bToday>1</bToday>");
                    }

                    SB.Append("</Day>");
                }
            }

            SB.Append("</NewDataSet>");

            // This first unescapes existing "&amp;" and then escapes every "&". Input with "A
            // &amp; B" or "A & B" both end as "A &amp; B", so values are never escaped twice.
            return SB.ToString().Replace("&amp;", "&").Replace("&", "&amp;");
        }

        public string GetXml(ePeriod_t ePeriod)
        {
            return GetXml(ePeriod, false);
        }

        /// <summary>
        /// Returns the board as XML from xmlDoc: display settings, the cleaning-type list in
        /// Cleaning mode, one Room per RoomList entry with its flags and a Day per shown cell,
        /// parking rooms, per-day notice placeholders and per-day Totals. Any exception gives an
        /// empty string. DpAns needs FillMeals and CleaningByTime needs FillCleanings first, or
        /// their null arrays end the call with that empty string.
        /// </summary>
        public string GetXml(ePeriod_t ePeriod, bool bDevideByDay)
        {
            CRoom r;
            StringBuilder SB = new StringBuilder();
            CRoom_DayInfo RoomDayInfo_Current, RoomDayInfo_Previous;

            int iDisplayResWithNoLina = 0;

            DataSet ds;
            bool bHide;
            bool bRoomBoard_CellDblHeight = false;
            bool bbOnToday_Show_Yesturday = false;
            bool bWeeklyAllwaysFromSunday = false;

            // Check-in time is read for the item; the double-height and show-board flags are
            // global parameters.
            string sCheckInTime = _mdb.GetParam(_Token.iItemId, "CheckInTime");
            string sRoomBoard_CellDblHeight = _mdb.GetParam("bRoomBoard_CellDblHeight");
            bool bShowRoomBoard = _mdb.GetParam("bShowRoomBoard") == true.ToString();

            try
            {
                // When the double-height parameter is missing it is written: True for 10 rooms or
                // fewer, else False, so this call can change stored parameters.
                if (sRoomBoard_CellDblHeight == null)
                {
                    if (_mdb.RoomQty(_Token.iItemId) <= 10)
                        _mdb.SetParam("bRoomBoard_CellDblHeight", true.ToString());
                    else
                        _mdb.SetParam("bRoomBoard_CellDblHeight", false.ToString());
                }

                bRoomBoard_CellDblHeight = _mdb.GetParam("bRoomBoard_CellDblHeight") == true.ToString();
                bbOnToday_Show_Yesturday = _mdb.GetParam("bOnToday_Show_Yesturday") == true.ToString();

                // Empty times default to 15:00 check-in and 11:00 check-out, and both are parsed
                // on one fixed day so only the time of day is compared later; an unparsable value
                // resets both to the defaults.
                if (sCheckInTime == null || sCheckInTime.Length == 0)
                    sCheckInTime = "15:00";

                string sCheckOutTime = _mdb.GetParam(_Token.iItemId, "CheckOutTime");
                if (sCheckOutTime == null || sCheckOutTime.Length == 0)
                    sCheckOutTime = "11:00";

                DateTime dtCheckInTime, dtCheckOutTime;
                try
                {
                    dtCheckInTime = Convert.ToDateTime("2001-01-01 " + sCheckInTime);
                    dtCheckOutTime = Convert.ToDateTime("2001-01-01 " + sCheckOutTime);
                }
                catch
                {
                    dtCheckInTime = Convert.ToDateTime("2001-01-01 15:00");
                    dtCheckOutTime = Convert.ToDateTime("2001-01-01 11:00");
                }

                bool bEchResGetColor = false;

                bool bShowPersonsCount = false;

                try
                {
                    bEchResGetColor = _mdb.GetParam("bEchResGetColor") == true.ToString();
                }
                catch
                { }

                try
                {
                    bShowPersonsCount = _mdb.GetParam("bShowPersonsCount") == true.ToString();
                }
                catch
                { }
                try
                {
                    bWeeklyAllwaysFromSunday = _mdb.GetParam("bWeeklyAllwaysFromSunday") == true.ToString();
                }
                catch
                { }

                // A missing parameter converts to 0, and non-numeric text throws and is ignored,
                // also leaving 0.
                try
                {
                    iDisplayResWithNoLina = Convert.ToInt32(_mdb.GetParam("iShowResWithNoLinaLine"));
                }
                catch
                {

                }

                if (_Filter.iSubItemId > 0 || _Filter.iRoomsGroup > 0) // אם נבחר סוג חדר ספיציפי, אז חובה להציג הזמנות גם אם אין להם שורה
                {
                    iDisplayResWithNoLina = 2;
                }

                int iDays;
                Array CellsStatistic_ArrivalsOccupancy;
                Array CellsStatistic_ArrivalsDayQty;
                Array CellsStatistic_Adults;
                Array CellsStatistic_Childs;
                Array CellsStatistic_OOO;
                GalvaRix.CMealsTypes MealsTypes = null;
                XmlDocument xmlDoc = new XmlDocument();
                XmlElement NewDataSetNode;
                XmlElement MainNode;
                XmlElement DaysNode;
                XmlElement xmlElement;
                XmlElement xmlElement2;
                XmlElement xmlNode;
                XmlText xmlText;
                TimeSpan ts;
                bool bMarkCleanRooms;

                // One counter per window day, indexed like the day cells.
                ts = _dtEnd - _dtStart;
                iDays = ts.Days + 1;
                CellsStatistic_ArrivalsOccupancy = Array.CreateInstance(typeof(int), iDays);
                CellsStatistic_ArrivalsDayQty = Array.CreateInstance(typeof(int), iDays);
                CellsStatistic_Adults = Array.CreateInstance(typeof(int), iDays);
                CellsStatistic_Childs = Array.CreateInstance(typeof(int), iDays);
                CellsStatistic_OOO = Array.CreateInstance(typeof(int), iDays);
                MealsTypes = null;
                // Meal headers are loaded only in DpAns, the only mode that reads them below.
                if (_eRoomCalMode == eRoomCalMode_t.DpAns)
                {
                    MealsTypes = new GalvaRix.CMealsTypes();
                    MealsTypes.Fill(_Token.iItemId, new CDBInterface(_mdb), _Token.eLang, _dtEnd, GalvaRix.eRpt_t.DayChange);
                }

                xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);

                NewDataSetNode = xmlDoc.CreateElement("NewDataSet");
                xmlDoc.AppendChild(NewDataSetNode);

                xmlElement = xmlDoc.CreateElement("ePeriod");
                xmlText = xmlDoc.CreateTextNode(Convert.ToInt32(_ePeriod).ToString());
                xmlElement.AppendChild(xmlText);
                NewDataSetNode.AppendChild(xmlElement);

                xmlElement = xmlDoc.CreateElement("iRoomNameColWidth");
                xmlText = xmlDoc.CreateTextNode(this.iRoomNameColWidth.ToString());
                xmlElement.AppendChild(xmlText);
                NewDataSetNode.AppendChild(xmlElement);

                xmlElement = xmlDoc.CreateElement("iLang");
                xmlText = xmlDoc.CreateTextNode(_Token.iLang.ToString());
                xmlElement.AppendChild(xmlText);
                NewDataSetNode.AppendChild(xmlElement);

                xmlElement = xmlDoc.CreateElement("bEchResGetColor");
                xmlText = xmlDoc.CreateTextNode(bEchResGetColor ? "1" : "0");
                xmlElement.AppendChild(xmlText);
                NewDataSetNode.AppendChild(xmlElement);

                xmlElement = xmlDoc.CreateElement("iShowResWithNoLinaLine");
                xmlText = xmlDoc.CreateTextNode(iDisplayResWithNoLina.ToString());
                xmlElement.AppendChild(xmlText);
                NewDataSetNode.AppendChild(xmlElement);

                xmlElement = xmlDoc.CreateElement("bShowPersonsCount");
                xmlText = xmlDoc.CreateTextNode(bShowPersonsCount ? "1" : "0");
                xmlElement.AppendChild(xmlText);
                NewDataSetNode.AppendChild(xmlElement);

                xmlElement = xmlDoc.CreateElement("bRoomBoard_CellDblHeight");
                xmlText = xmlDoc.CreateTextNode(bRoomBoard_CellDblHeight ? "1" : "0");
                xmlElement.AppendChild(xmlText);
                NewDataSetNode.AppendChild(xmlElement);

                xmlElement = xmlDoc.CreateElement("bShowRoomBoard");
                xmlText = xmlDoc.CreateTextNode(bShowRoomBoard ? "1" : "0");
                xmlElement.AppendChild(xmlText);
                NewDataSetNode.AppendChild(xmlElement);

                xmlElement = xmlDoc.CreateElement("bOnToday_Show_Yesturday");
                xmlText = xmlDoc.CreateTextNode(bbOnToday_Show_Yesturday ? "1" : "0");
                xmlElement.AppendChild(xmlText);
                NewDataSetNode.AppendChild(xmlElement);

                xmlElement = xmlDoc.CreateElement("bWeeklyAllwaysFromSunday");
                xmlText = xmlDoc.CreateTextNode(bWeeklyAllwaysFromSunday ? "1" : "0");
                xmlElement.AppendChild(xmlText);
                NewDataSetNode.AppendChild(xmlElement);

                xmlElement = xmlDoc.CreateElement("bShowImgOnMonthly");
                xmlText = xmlDoc.CreateTextNode((ShowImgOnMonthly ? "1" : "0"));
                xmlElement.AppendChild(xmlText);
                NewDataSetNode.AppendChild(xmlElement);

                xmlElement = xmlDoc.CreateElement("bDisplayResWithNoLina");
                xmlText = xmlDoc.CreateTextNode((bDisplayResWithNoLina ? "1" : "0"));
                xmlElement.AppendChild(xmlText);
                NewDataSetNode.AppendChild(xmlElement);

                xmlElement = xmlDoc.CreateElement("bFilterOn");
                xmlText = xmlDoc.CreateTextNode((_bFilterByVacancyDates ? "1" : "0"));
                xmlElement.AppendChild(xmlText);
                NewDataSetNode.AppendChild(xmlElement);

                // Read per item, unlike most display flags here, which are global.
                bMarkCleanRooms = _mdb.GetParam(_Token.iItemId, "bMarkCleanRooms") == true.ToString();

                xmlElement = xmlDoc.CreateElement("bMarkCleanRooms");
                xmlText = xmlDoc.CreateTextNode(bMarkCleanRooms ? "1" : "0");
                xmlElement.AppendChild(xmlText);
                NewDataSetNode.AppendChild(xmlElement);

                xmlElement = xmlDoc.CreateElement("dtToday");
                xmlText = xmlDoc.CreateTextNode(DateTime.Now.ToShortDateString());
                xmlElement.AppendChild(xmlText);
                NewDataSetNode.AppendChild(xmlElement);

                // Total rooms, counting each dorm sub-item once; head office has no WHERE and
                // counts all items.
                string sql = "SELECT sum(case when bDorm  = 1 then 1 else iQty end) FROM SubItems ";
                if (!_Token.bHeadOffice)
                    sql += " WHERE iItemId = @iItemId";
                sql = sql.Replace("@iItemId", _Token.iItemId.ToString());
                int iQtyRoom = _mdb.ExecuteIntScalar(sql);

                xmlElement = xmlDoc.CreateElement("iQty");
                xmlText = xmlDoc.CreateTextNode(iQtyRoom.ToString());
                xmlElement.AppendChild(xmlText);
                NewDataSetNode.AppendChild(xmlElement);

                if (_eRoomCalMode == eRoomCalMode_t.Cleaning)
                {
                    //CanSelectOnlyFutureDays
                    xmlElement = xmlDoc.CreateElement("bFutureDate");
                    // bFutureDate is 1 when _dtEnd is tomorrow or later, 0 otherwise.
                    xmlText = xmlDoc.CreateTextNode(Convert.ToDateTime(EldeTro.dt.Now().AddDays(1).ToShortDateString()) > _dtEnd ? "0" : "1");
                    xmlElement.AppendChild(xmlText);
                    NewDataSetNode.AppendChild(xmlElement);

                    if (_sXmlCleaningList == "")
                    {
                        sql = "select iCleanId, sDesc from CleanTypes where iItemId = @iItemId order by iCleanId";
                        sql = sql.Replace("@iItemId", _Token.iItemId.ToString());

                        ds = _mdb.ds(sql);

                        // The list opens with value 0 labelled with the translated word "select",
                        // then one entry per clean type in id order.
                        MainNode = xmlDoc.CreateElement("ddlCleanType");
                        NewDataSetNode.AppendChild(MainNode);

                        xmlElement = xmlDoc.CreateElement("iValue");
                        xmlText = xmlDoc.CreateTextNode("0");
                        xmlElement.AppendChild(xmlText);
                        MainNode.AppendChild(xmlElement);

                        xmlElement = xmlDoc.CreateElement("sValue");
                        xmlText = xmlDoc.CreateTextNode(_mdb.Translate("select", _Token.eLang));
                        xmlElement.AppendChild(xmlText);
                        MainNode.AppendChild(xmlElement);

                        for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                        {
                            MainNode = xmlDoc.CreateElement("ddlCleanType");
                            NewDataSetNode.AppendChild(MainNode);

                            xmlElement = xmlDoc.CreateElement("iValue");
                            xmlText = xmlDoc.CreateTextNode(ds.Tables[0].Rows[i]["iCleanId"].ToString());
                            xmlElement.AppendChild(xmlText);
                            MainNode.AppendChild(xmlElement);

                            xmlElement = xmlDoc.CreateElement("sValue");
                            xmlText = xmlDoc.CreateTextNode(ds.Tables[0].Rows[i]["sDesc"].ToString());
                            xmlElement.AppendChild(xmlText);
                            MainNode.AppendChild(xmlElement);
                        }
                    }
                }

                xmlElement = xmlDoc.CreateElement("bCleaningMode");
                xmlText = xmlDoc.CreateTextNode(_eRoomCalMode == eRoomCalMode_t.Cleaning ? "1" : "0");
                xmlElement.AppendChild(xmlText);
                NewDataSetNode.AppendChild(xmlElement);

                if (bDevideByDay)
                {
                    SB.Append("<DayDevide>");
                    SB.Append("<dtDate>");
                    SB.Append(_dtEnd.ToShortDateString());
                    SB.Append("</dtDate>");
                }


                // Rooms are written in RoomList order; the room's position i2 there and the day
                // index i build each cell key "Cell[i2][i]".
                for (int i2 = 0; i2 < RoomList.Count; i2++)
                {
                    r = RoomList[i2];

                    MainNode = xmlDoc.CreateElement("Room");
                    NewDataSetNode.AppendChild(MainNode);

                    xmlElement = xmlDoc.CreateElement("iItemId");
                    xmlText = xmlDoc.CreateTextNode(r.iItemId.ToString());
                    xmlElement.AppendChild(xmlText);
                    MainNode.AppendChild(xmlElement);

                    xmlElement = xmlDoc.CreateElement("iItemsSort");
                    xmlText = xmlDoc.CreateTextNode(r.iItemsSort.ToString());
                    xmlElement.AppendChild(xmlText);
                    MainNode.AppendChild(xmlElement);

                    xmlElement = xmlDoc.CreateElement("iSubItemId");
                    xmlText = xmlDoc.CreateTextNode(r.iSubItemId.ToString());
                    xmlElement.AppendChild(xmlText);
                    MainNode.AppendChild(xmlElement);

                    xmlElement = xmlDoc.CreateElement("sRoomType");
                    xmlText = xmlDoc.CreateTextNode(r.sSubItemName);
                    xmlElement.AppendChild(xmlText);
                    MainNode.AppendChild(xmlElement);

                    xmlElement = xmlDoc.CreateElement("bSIColor");
                    xmlText = xmlDoc.CreateTextNode(r.sSIColor.Length > 0 ? "1" : "0");
                    xmlElement.AppendChild(xmlText);
                    MainNode.AppendChild(xmlElement);

                    xmlElement = xmlDoc.CreateElement("sSIColor");
                    xmlText = xmlDoc.CreateTextNode(r.sSIColor);
                    xmlElement.AppendChild(xmlText);
                    MainNode.AppendChild(xmlElement);

                    xmlElement = xmlDoc.CreateElement("iRoomId");
                    xmlText = xmlDoc.CreateTextNode(r.iRoomId.ToString());
                    xmlElement.AppendChild(xmlText);
                    MainNode.AppendChild(xmlElement);

                    xmlElement = xmlDoc.CreateElement("sName");
                    xmlText = xmlDoc.CreateTextNode(r.sRoomName);
                    xmlElement.AppendChild(xmlText);
                    MainNode.AppendChild(xmlElement);

                    xmlElement = xmlDoc.CreateElement("iCategories");
                    xmlText = xmlDoc.CreateTextNode(r.iCategories.ToString());
                    xmlElement.AppendChild(xmlText);
                    MainNode.AppendChild(xmlElement);

                    xmlElement = xmlDoc.CreateElement("iSort");
                    xmlText = xmlDoc.CreateTextNode(r.iSort.ToString());
                    xmlElement.AppendChild(xmlText);
                    MainNode.AppendChild(xmlElement);

                    // Hidden when the room is, when it lacks any bit of the category mask, or when
                    // a rooms group filter is set and the room belongs to another group.
                    bHide = (r.bHide || (_iFilterCategories > 0 && !((_iFilterCategories & r.iCategories) == _iFilterCategories)));
                    if (!bHide && _Filter.iRoomsGroup > 0)
                        bHide = r.iRoomsGroup != _Filter.iRoomsGroup;
                    xmlElement = xmlDoc.CreateElement("bHide");
                    xmlText = xmlDoc.CreateTextNode(bHide ? "1" : "0");
                    xmlElement.AppendChild(xmlText);
                    MainNode.AppendChild(xmlElement);

                    string sToolTip = "";
                    // The title is "type - room", plus the category text on a new line when the
                    // room has categories.
                    sToolTip += r.sSubItemName + " - " + r.sRoomName;
                    if (r.iCategories > 0)
                    {
                        sToolTip += "\n" + r.sToolTip;
                    }

                    xmlElement = xmlDoc.CreateElement("sTitle");
                    xmlText = xmlDoc.CreateTextNode(sToolTip);
                    xmlElement.AppendChild(xmlText);
                    MainNode.AppendChild(xmlElement);

                    xmlElement = xmlDoc.CreateElement("bClean");
                    xmlText = xmlDoc.CreateTextNode(r.bClean ? "1" : "0");
                    xmlElement.AppendChild(xmlText);
                    MainNode.AppendChild(xmlElement);

                    xmlElement = xmlDoc.CreateElement("iCleanId");
                    // A clean room sends cleaning id 0 and empty colour and text; a room not clean
                    // sends its colour, or "red" when none is stored.
                    xmlText = xmlDoc.CreateTextNode((r.bClean ? 0 : r.iCleanId).ToString());
                    xmlElement.AppendChild(xmlText);
                    MainNode.AppendChild(xmlElement);

                    xmlElement = xmlDoc.CreateElement("bReception");
                    xmlText = xmlDoc.CreateTextNode(r.bReception ? "1" : "0");
                    xmlElement.AppendChild(xmlText);
                    MainNode.AppendChild(xmlElement);

                    xmlElement = xmlDoc.CreateElement("sCleanColor");
                    xmlText = xmlDoc.CreateTextNode(r.bClean ? "" : (String.IsNullOrEmpty(r.sCleanColor) ? "red" : r.sCleanColor));
                    xmlElement.AppendChild(xmlText);
                    MainNode.AppendChild(xmlElement);

                    xmlElement = xmlDoc.CreateElement("sCleanDesc");
                    xmlText = xmlDoc.CreateTextNode(r.bClean ? "" : (r.sCleanDesc));
                    xmlElement.AppendChild(xmlText);
                    MainNode.AppendChild(xmlElement);

                    xmlElement = xmlDoc.CreateElement("sCleanBorderColor");
                    // The border is green when reception has checked the room, red otherwise.
                    xmlText = xmlDoc.CreateTextNode(r.bReception ? "green" : "red");
                    xmlElement.AppendChild(xmlText);
                    MainNode.AppendChild(xmlElement);

                    string sCleanTitle = "";
                    // The cleaning title stays empty for rooms out of order and for room id 999;
                    // otherwise it combines stay, clean and checked states through the dictionary.
                    if (!(r.bOOO || r.iRoomId == 999))
                    {
                        if (r.bClean && r.bClientInRoom)
                        {
                            sCleanTitle = _Token.Dictionary.Translate("Stay") + " - " + _Token.Dictionary.Translate("IsClean") + "\n" + (r.bReception ? "" : _Token.Dictionary.Translate("not") ?? "") + _Token.Dictionary.Translate("checked");
                        }
                        else if (!r.bClean && r.bClientInRoom)
                        {
                            sCleanTitle = _Token.Dictionary.Translate("Stay") + " - " + _Token.Dictionary.Translate("Not") + " " + _Token.Dictionary.Translate("IsClean");
                        }
                        else if (r.bClean)
                        {
                            sCleanTitle = _Token.Dictionary.Translate("IsClean");

                            sCleanTitle += "\n" + (r.bReception ? "" : _Token.Dictionary.Translate("not") + " ") + _Token.Dictionary.Translate("checked");
                        }
                        else
                        {
                            sCleanTitle = _Token.Dictionary.Translate("Not") + " " + _Token.Dictionary.Translate("IsClean");
                        }
                    }

                    xmlElement = xmlDoc.CreateElement("sCleanTitle");
                    xmlText = xmlDoc.CreateTextNode(sCleanTitle);
                    xmlElement.AppendChild(xmlText);
                    MainNode.AppendChild(xmlElement);

                    xmlElement = xmlDoc.CreateElement("bOOO");
                    xmlText = xmlDoc.CreateTextNode(r.bOOO ? "1" : "0");
                    xmlElement.AppendChild(xmlText);
                    MainNode.AppendChild(xmlElement);

                    xmlElement = xmlDoc.CreateElement("bClientInRoom");
                    xmlText = xmlDoc.CreateTextNode(r.bClientInRoom ? "1" : "0");
                    xmlElement.AppendChild(xmlText);
                    MainNode.AppendChild(xmlElement);


                    if (r.iSonRoomId > 0)
                    {
                        xmlElement = xmlDoc.CreateElement("iSonRoomId");
                        xmlText = xmlDoc.CreateTextNode(r.iSonRoomId.ToString());
                        xmlElement.AppendChild(xmlText);
                        MainNode.AppendChild(xmlElement);

                        xmlElement = xmlDoc.CreateElement("sSonRoomName");
                        xmlText = xmlDoc.CreateTextNode(r.sSonRoomName);
                        xmlElement.AppendChild(xmlText);
                        MainNode.AppendChild(xmlElement);
                    }

                    if(r.iParentRoomId > 0)
                    {
                        xmlElement = xmlDoc.CreateElement("iParentRoomId");
                        xmlText = xmlDoc.CreateTextNode(r.iParentRoomId.ToString());
                        xmlElement.AppendChild(xmlText);
                        MainNode.AppendChild(xmlElement);

                        xmlElement = xmlDoc.CreateElement("sParentRoomName");
                        xmlText = xmlDoc.CreateTextNode(r.sParentRoomName);
                        xmlElement.AppendChild(xmlText);
                        MainNode.AppendChild(xmlElement);
                    }

                    // GetUpperBound(0) is Length - 1, so i runs over the window's days and the
                    // extra last cell is never written.
                    for (int i = 0; i < r.aDayInfo.GetUpperBound(0); i++)
                    {
                        // Weekly, TwoWeeks and Monthly write every day; Daily and CleaningByTime
                        // skip index 0, the day before the chosen date, so a Daily room shows one
                        // cell.
                        if ((_eRoomCalMode != eRoomCalMode_t.CleaningByTime && (ePeriod == ePeriod_t.Weekly ||
                            ePeriod == ePeriod_t.Monthly ||
                            ePeriod == ePeriod_t.TwoWeeks ||
                            (ePeriod == ePeriod_t.Daily && i > 0))) ||
                            (_eRoomCalMode == eRoomCalMode_t.CleaningByTime && i > 0))
                        {
                            DaysNode = xmlDoc.CreateElement("Day");
                            MainNode.AppendChild(DaysNode);

                            xmlElement = xmlDoc.CreateElement("CellKey");
                            xmlText = xmlDoc.CreateTextNode(string.Format("Cell[{0}][{1}]", i2, i));

                            xmlElement.AppendChild(xmlText);
                            DaysNode.AppendChild(xmlElement);



                            xmlElement = xmlDoc.CreateElement("Vacancy");
                            // Vacancy is the inverse of bVacancy: 1 for a free cell, 0 for a taken
                            // one.
                            xmlText = xmlDoc.CreateTextNode((((CRoom_DayInfo)r.aDayInfo.GetValue(i)).bVacancy ? "0" : "1"));
                            xmlElement.AppendChild(xmlText);
                            DaysNode.AppendChild(xmlElement);

                            xmlElement = xmlDoc.CreateElement("iOrderId");
                            xmlText = xmlDoc.CreateTextNode(((CRoom_DayInfo)r.aDayInfo.GetValue(i)).iOrderId.ToString());
                            xmlElement.AppendChild(xmlText);
                            DaysNode.AppendChild(xmlElement);

                            // Positive orders count as occupancy. Negative ones count in
                            // CellsStatistic_OOO and, for rooms not excluded from statistics, in
                            // CellsStatistic_ArrivalsDayQty, which Totals subtracts from the room
                            // count.
                            if (((CRoom_DayInfo)r.aDayInfo.GetValue(i)).iOrderId > 0)
                                CellsStatistic_ArrivalsOccupancy.SetValue(((int)CellsStatistic_ArrivalsOccupancy.GetValue(i) + 1), i);

                            if (((CRoom_DayInfo)r.aDayInfo.GetValue(i)).iOrderId < 0)
                            {
                                CellsStatistic_OOO.SetValue(((int)CellsStatistic_OOO.GetValue(i) + 1), i);
                                if (!r.bExcStat)
                                    CellsStatistic_ArrivalsDayQty.SetValue(((int)CellsStatistic_ArrivalsDayQty.GetValue(i) + 1), i);
                            }

                            // sOrderId is the last two digits, padded to two: 1234 gives "34" and
                            // 7 gives "07".
                            string sOrderId = ((CRoom_DayInfo)r.aDayInfo.GetValue(i)).iOrderId.ToString();
                            if (sOrderId.Length > 2)
                                sOrderId = sOrderId.Substring(sOrderId.Length - 2);
                            if (sOrderId.Length == 1)
                                sOrderId = "0" + sOrderId;
                            xmlElement = xmlDoc.CreateElement("sOrderId");
                            xmlText = xmlDoc.CreateTextNode(sOrderId);
                            xmlElement.AppendChild(xmlText);
                            DaysNode.AppendChild(xmlElement);
                            xmlElement = xmlDoc.CreateElement("iResLineId");
                            xmlText = xmlDoc.CreateTextNode(((CRoom_DayInfo)r.aDayInfo.GetValue(i)).iResLineId.ToString());
                            xmlElement.AppendChild(xmlText);
                            DaysNode.AppendChild(xmlElement);
                            xmlElement = xmlDoc.CreateElement("bPaid");
                            xmlText = xmlDoc.CreateTextNode((((CRoom_DayInfo)r.aDayInfo.GetValue(i)).bPaid ? "1" : "0"));
                            xmlElement.AppendChild(xmlText);
                            DaysNode.AppendChild(xmlElement);
                            xmlElement = xmlDoc.CreateElement("dtStart");
                            xmlText = xmlDoc.CreateTextNode(((CRoom_DayInfo)r.aDayInfo.GetValue(i)).dtStart.ToShortDateString());
                            xmlElement.AppendChild(xmlText);
                            DaysNode.AppendChild(xmlElement);
                            xmlElement = xmlDoc.CreateElement("dtEnd");
                            xmlText = xmlDoc.CreateTextNode(((CRoom_DayInfo)r.aDayInfo.GetValue(i)).dtEnd.ToShortDateString());
                            xmlElement.AppendChild(xmlText);
                            DaysNode.AppendChild(xmlElement);

                            // Check-out is the day after the stored end when the range is in
                            // order, otherwise the stored start; a cell stored over S to S+2 gives
                            // S+3.
                            DateTime dtCheckOut = ((CRoom_DayInfo)r.aDayInfo.GetValue(i)).dtStart;
                            if (((CRoom_DayInfo)r.aDayInfo.GetValue(i)).dtStart <= ((CRoom_DayInfo)r.aDayInfo.GetValue(i)).dtEnd)
                                dtCheckOut = ((CRoom_DayInfo)r.aDayInfo.GetValue(i)).dtEnd.AddDays(1);
                            xmlElement = xmlDoc.CreateElement("dtCheckOut");
                            xmlText = xmlDoc.CreateTextNode(dtCheckOut.ToShortDateString());
                            xmlElement.AppendChild(xmlText);
                            DaysNode.AppendChild(xmlElement);

                            xmlElement = xmlDoc.CreateElement("dtDate");
                            // The cell's own date is worked out from its index, not from the line
                            // it holds.
                            xmlText = xmlDoc.CreateTextNode(_dtStart.AddDays(i).ToShortDateString());
                            xmlElement.AppendChild(xmlText);
                            DaysNode.AppendChild(xmlElement);

                            // iColor folds the order id into 00 to 50: take the last two digits,
                            // subtract 50 when above 50, then pad. Order 1287 gives 87 and then
                            // "37"; order 1203 gives "03".
                            if (((CRoom_DayInfo)r.aDayInfo.GetValue(i)).iOrderId > 0)
                            {
                                int iColor = ((CRoom_DayInfo)r.aDayInfo.GetValue(i)).iOrderId < 0 ? r.iItemId : ((CRoom_DayInfo)r.aDayInfo.GetValue(i)).iOrderId;
                                sOrderId = iColor.ToString();
                                if (sOrderId.Length > 2)
                                    sOrderId = sOrderId.Substring(sOrderId.Length - 2);
                                if (Convert.ToInt32(sOrderId) > 50)
                                    sOrderId = (Convert.ToInt32(sOrderId) - 50).ToString();
                                if (sOrderId.Length == 1)
                                    sOrderId = "0" + sOrderId;
                                SB.Append(sOrderId);

                                xmlElement = xmlDoc.CreateElement("iColor");
                                xmlText = xmlDoc.CreateTextNode(sOrderId);
                                xmlElement.AppendChild(xmlText);
                                DaysNode.AppendChild(xmlElement);

                                // The name is unescaped here and re-escaped by the final replace,
                                // so it is never escaped twice.
                                string sClientName = ((CRoom_DayInfo)r.aDayInfo.GetValue(i)).sClientName.Replace("&amp;", "&");
                                xmlElement = xmlDoc.CreateElement("sClientName");
                                xmlText = xmlDoc.CreateTextNode(sClientName);
                                xmlElement.AppendChild(xmlText);
                                DaysNode.AppendChild(xmlElement);

                                // Daily cells carry the full line detail from MoreData and add to
                                // the day's adult and child totals.
                                if (ePeriod == ePeriod_t.Daily)
                                {
                                    CRoomInfo o = ((CRoom_DayInfo)r.aDayInfo.GetValue(i)).MoreData;
                                    xmlElement = xmlDoc.CreateElement("iAdults");
                                    xmlText = xmlDoc.CreateTextNode(o.iAdults.ToString());
                                    xmlElement.AppendChild(xmlText);
                                    DaysNode.AppendChild(xmlElement);

                                    CellsStatistic_Adults.SetValue(((int)CellsStatistic_Adults.GetValue(i) + Convert.ToInt32(o.iAdults)), i);

                                    xmlElement = xmlDoc.CreateElement("iChilds");
                                    xmlText = xmlDoc.CreateTextNode(o.iChilds.ToString());
                                    xmlElement.AppendChild(xmlText);
                                    DaysNode.AppendChild(xmlElement);

                                    CellsStatistic_Childs.SetValue(((int)CellsStatistic_Childs.GetValue(i) + Convert.ToInt32(o.iChilds)), i);

                                    xmlElement = xmlDoc.CreateElement("iInfants");
                                    xmlText = xmlDoc.CreateTextNode(o.iInfants.ToString());
                                    xmlElement.AppendChild(xmlText);
                                    DaysNode.AppendChild(xmlElement);

                                    xmlElement = xmlDoc.CreateElement("iNight");
                                    xmlText = xmlDoc.CreateTextNode(o.iNight.ToString());
                                    xmlElement.AppendChild(xmlText);
                                    DaysNode.AppendChild(xmlElement);

                                    xmlElement = xmlDoc.CreateElement("iNights");
                                    xmlText = xmlDoc.CreateTextNode(o.iNights.ToString());
                                    xmlElement.AppendChild(xmlText);
                                    DaysNode.AppendChild(xmlElement);

                                    xmlElement = xmlDoc.CreateElement("sRemark");
                                    xmlText = xmlDoc.CreateTextNode(o.sRemark.Trim());
                                    xmlElement.AppendChild(xmlText);
                                    DaysNode.AppendChild(xmlElement);

                                    xmlElement = xmlDoc.CreateElement("sOperationRemark");
                                    xmlText = xmlDoc.CreateTextNode(o.sOperationRemark.Trim());
                                    xmlElement.AppendChild(xmlText);
                                    DaysNode.AppendChild(xmlElement);

                                    xmlElement = xmlDoc.CreateElement("iLineRemark");
                                    xmlText = xmlDoc.CreateTextNode((o.sRemark.Length).ToString());
                                    xmlElement.AppendChild(xmlText);
                                    DaysNode.AppendChild(xmlElement);

                                    xmlElement = xmlDoc.CreateElement("iOperationRemark");
                                    xmlText = xmlDoc.CreateTextNode((o.sOperationRemark.Length).ToString());
                                    xmlElement.AppendChild(xmlText);
                                    DaysNode.AppendChild(xmlElement);

                                    xmlElement = xmlDoc.CreateElement("bBreakfast");
                                    xmlText = xmlDoc.CreateTextNode((o.bBreakfast ? "1" : "0"));
                                    xmlElement.AppendChild(xmlText);
                                    DaysNode.AppendChild(xmlElement);

                                    xmlElement = xmlDoc.CreateElement("iRoomStatus");
                                    xmlText = xmlDoc.CreateTextNode(o.iRoomStatus.ToString());
                                    xmlElement.AppendChild(xmlText);
                                    DaysNode.AppendChild(xmlElement);

                                    xmlElement = xmlDoc.CreateElement("bCoupon");
                                    xmlText = xmlDoc.CreateTextNode((o.bCoupon ? "1" : "0"));
                                    xmlElement.AppendChild(xmlText);
                                    DaysNode.AppendChild(xmlElement);

                                    string sTmp = "";
                                    try
                                    {
                                        sTmp = o.bCouponRecieved ? "1" : "0";
                                    }
                                    catch
                                    {
                                    }
                                    xmlElement = xmlDoc.CreateElement("bCouponRecieved");
                                    xmlText = xmlDoc.CreateTextNode(sTmp);
                                    xmlElement.AppendChild(xmlText);
                                    DaysNode.AppendChild(xmlElement);

                                    xmlElement = xmlDoc.CreateElement("iRealRoomId");
                                    xmlText = xmlDoc.CreateTextNode(o.iRoomId.ToString());
                                    xmlElement.AppendChild(xmlText);
                                    DaysNode.AppendChild(xmlElement);

                                    xmlElement = xmlDoc.CreateElement("iReservationsLineId");
                                    xmlText = xmlDoc.CreateTextNode(o.iReservationsLineId.ToString());
                                    xmlElement.AppendChild(xmlText);
                                    DaysNode.AppendChild(xmlElement);

                                    // i is at least 1 here, because Daily cells start at index 1,
                                    // so the previous cell always exists. Checked out today means
                                    // the day before held a different positive order.
                                    RoomDayInfo_Previous = ((CRoom_DayInfo)r.aDayInfo.GetValue(i - 1));
                                    RoomDayInfo_Current = ((CRoom_DayInfo)r.aDayInfo.GetValue(i));
                                    bool bCheckedOutToday = (RoomDayInfo_Previous.iOrderId > 0 && RoomDayInfo_Previous.iOrderId != RoomDayInfo_Current.iOrderId);
                                    xmlElement = xmlDoc.CreateElement("bCheckedOutToday");
                                    xmlText = xmlDoc.CreateTextNode((bCheckedOutToday ? "1" : "0"));
                                    xmlElement.AppendChild(xmlText);
                                    DaysNode.AppendChild(xmlElement);

                                    // The check-in time is compared with the default: earlier
                                    // writes bEarlyCheckIn, later bLateCheckIn, each with the
                                    // time; equal writes nothing and unparsable text is skipped.
                                    // With default 15:00, "13:00" is early.
                                    if (o.sCheckInTime.Length > 0)
                                    {
                                        try
                                        {
                                            DateTime dtTmp = Convert.ToDateTime("2001-01-01 " + o.sCheckInTime);

                                            if (dtTmp < dtCheckInTime)
                                            {
                                                xmlElement = xmlDoc.CreateElement("bEarlyCheckIn");
                                                xmlText = xmlDoc.CreateTextNode("1");
                                                xmlElement.AppendChild(xmlText);
                                                DaysNode.AppendChild(xmlElement);

                                                xmlElement = xmlDoc.CreateElement("sCheckInTime");
                                                xmlText = xmlDoc.CreateTextNode(o.sCheckInTime);
                                                xmlElement.AppendChild(xmlText);
                                                DaysNode.AppendChild(xmlElement);
                                            }
                                            else if (dtTmp > dtCheckInTime)
                                            {
                                                xmlElement = xmlDoc.CreateElement("bLateCheckIn");
                                                xmlText = xmlDoc.CreateTextNode("1");
                                                xmlElement.AppendChild(xmlText);
                                                DaysNode.AppendChild(xmlElement);

                                                xmlElement = xmlDoc.CreateElement("sCheckInTime");
                                                xmlText = xmlDoc.CreateTextNode(o.sCheckInTime);
                                                xmlElement.AppendChild(xmlText);
                                                DaysNode.AppendChild(xmlElement);
                                            }
                                        }
                                        catch
                                        {
                                        }
                                    }

                                    // Check-out mirrors check-in: later than the default is late,
                                    // earlier is early, equal writes nothing.
                                    if (o.sCheckOutTime.Length > 0)
                                    {
                                        try
                                        {
                                            DateTime dtTmp = Convert.ToDateTime("2001-01-01 " + o.sCheckOutTime);

                                            if (dtTmp > dtCheckOutTime)
                                            {
                                                xmlElement = xmlDoc.CreateElement("bLateCheckOut");
                                                xmlText = xmlDoc.CreateTextNode("1");
                                                xmlElement.AppendChild(xmlText);
                                                DaysNode.AppendChild(xmlElement);

                                                xmlElement = xmlDoc.CreateElement("sCheckOutTime");
                                                xmlText = xmlDoc.CreateTextNode(o.sCheckOutTime);
                                                xmlElement.AppendChild(xmlText);
                                                DaysNode.AppendChild(xmlElement);
                                            }
                                            else if (dtTmp < dtCheckOutTime)
                                            {
                                                xmlElement = xmlDoc.CreateElement("bEarlyCheckOut");
                                                xmlText = xmlDoc.CreateTextNode("1");
                                                xmlElement.AppendChild(xmlText);
                                                DaysNode.AppendChild(xmlElement);

                                                xmlElement = xmlDoc.CreateElement("sCheckOutTime");
                                                xmlText = xmlDoc.CreateTextNode(o.sCheckOutTime);
                                                xmlElement.AppendChild(xmlText);
                                                DaysNode.AppendChild(xmlElement);
                                            }
                                        }
                                        catch
                                        {
                                        }
                                    }

                                    xmlElement = xmlDoc.CreateElement("bRoomBlock");
                                    xmlText = xmlDoc.CreateTextNode(o.bRoomBlock ? "1" : "0");
                                    xmlElement.AppendChild(xmlText);
                                    DaysNode.AppendChild(xmlElement);

                                    xmlElement = xmlDoc.CreateElement("iOTH");
                                    xmlText = xmlDoc.CreateTextNode(o.iOTH_HU.ToString());
                                    xmlElement.AppendChild(xmlText);
                                    DaysNode.AppendChild(xmlElement);


                                    xmlElement = xmlDoc.CreateElement("iPackageId");
                                    xmlText = xmlDoc.CreateTextNode(o.iPackageId.ToString());
                                    xmlElement.AppendChild(xmlText);
                                    DaysNode.AppendChild(xmlElement);

                                    xmlElement = xmlDoc.CreateElement("iResMode");
                                    xmlText = xmlDoc.CreateTextNode(o.iResMode.ToString());
                                    xmlElement.AppendChild(xmlText);
                                    DaysNode.AppendChild(xmlElement);


                                    xmlElement = xmlDoc.CreateElement("bInternetRes");
                                    xmlText = xmlDoc.CreateTextNode(o.bInternetRes ? "1" : "0");
                                    xmlElement.AppendChild(xmlText);
                                    DaysNode.AppendChild(xmlElement);

                                    xmlElement = xmlDoc.CreateElement("iAgentId");
                                    xmlText = xmlDoc.CreateTextNode(o.iAgentId.ToString());
                                    xmlElement.AppendChild(xmlText);
                                    DaysNode.AppendChild(xmlElement);

                                    xmlElement = xmlDoc.CreateElement("iFlag");
                                    xmlText = xmlDoc.CreateTextNode(o.iFlag.ToString());
                                    xmlElement.AppendChild(xmlText);
                                    DaysNode.AppendChild(xmlElement);

                                    xmlElement = xmlDoc.CreateElement("iBoardBase");
                                    xmlText = xmlDoc.CreateTextNode(o.iBoardBase.ToString());
                                    xmlElement.AppendChild(xmlText);
                                    DaysNode.AppendChild(xmlElement);

                                    // Days mode adds the order's notices for the chosen date, as
                                    // joined by GetNotices.
                                    if (_eRoomCalMode == eRoomCalMode_t.Days)
                                    {
                                        xmlElement = xmlDoc.CreateElement("Notices");
                                        xmlText = xmlDoc.CreateTextNode(GetNotices(r.iItemId, ((CRoom_DayInfo)r.aDayInfo.GetValue(i)).iOrderId, _dtEnd));
                                        xmlElement.AppendChild(xmlText);
                                        DaysNode.AppendChild(xmlElement);
                                    }

                                    bool bOvernight = o.iNight == 1;

                                    if (_eRoomCalMode == eRoomCalMode_t.Days ||
                                        _eRoomCalMode == eRoomCalMode_t.Cleaning)
                                    {
                                        // Check CheckInDate not One Day Reservation
                                        if (_eRoomCalMode == eRoomCalMode_t.Cleaning)
                                        {
                                            // In Cleaning mode, when another order left the day
                                            // before and o.iNight is not 1, the room's next
                                            // check-in from _dtEnd is looked up.
                                            if (bCheckedOutToday && !bOvernight)
                                            {
                                                DateTime dtNextCheckIn = Convert.ToDateTime("01/01/01");
                                                Int16 iAdults = 0;
                                                Int16 iChilds = 0;
                                                Int16 iInfants = 0;
                                                if (GetNextCheckIn(_dtEnd, r.iRoomId, ref dtNextCheckIn, ref iAdults, ref iChilds, ref iInfants))
                                                {
                                                    SB.Append("<bNextCheckIn>1</bNextCheckIn>");
                                                    SB.Append("<NextCheckIn>");
                                                    SB.Append("<dtNextCheckIn>");
                                                    SB.Append(dtNextCheckIn.ToShortDateString());
                                                    SB.Append("</dtNextCheckIn>");
                                                    SB.Append("<iAdults>");
                                                    SB.Append(iAdults.ToString());
                                                    SB.Append("</iAdults>");
                                                    SB.Append("<iChilds>");
                                                    SB.Append(iChilds.ToString());
                                                    SB.Append("</iChilds>");
                                                    SB.Append("<iInfants>");
                                                    SB.Append(iInfants.ToString());
                                                    SB.Append("</iInfants>");
                                                    SB.Append("</NextCheckIn>");
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Other periods write the same guest and timing detail without
                                    // night numbers, notices or next check-in, and send the remark
                                    // text as sLineRemark.
                                    CRoomInfo o = ((CRoom_DayInfo)r.aDayInfo.GetValue(i)).MoreData;

                                    xmlElement = xmlDoc.CreateElement("iAdults");
                                    xmlText = xmlDoc.CreateTextNode(o.iAdults.ToString());
                                    xmlElement.AppendChild(xmlText);
                                    DaysNode.AppendChild(xmlElement);

                                    CellsStatistic_Adults.SetValue(((int)CellsStatistic_Adults.GetValue(i) + Convert.ToInt32(o.iAdults)), i);

                                    xmlElement = xmlDoc.CreateElement("iChilds");
                                    xmlText = xmlDoc.CreateTextNode(o.iChilds.ToString());
                                    xmlElement.AppendChild(xmlText);
                                    DaysNode.AppendChild(xmlElement);

                                    CellsStatistic_Childs.SetValue(((int)CellsStatistic_Childs.GetValue(i) + Convert.ToInt32(o.iChilds)), i);

                                    xmlElement = xmlDoc.CreateElement("iInfants");
                                    xmlText = xmlDoc.CreateTextNode(o.iInfants.ToString());
                                    xmlElement.AppendChild(xmlText);
                                    DaysNode.AppendChild(xmlElement);

                                    xmlElement = xmlDoc.CreateElement("iRoomStatus");
                                    xmlText = xmlDoc.CreateTextNode(o.iRoomStatus.ToString());
                                    xmlElement.AppendChild(xmlText);
                                    DaysNode.AppendChild(xmlElement);

                                    xmlElement = xmlDoc.CreateElement("bCoupon");
                                    xmlText = xmlDoc.CreateTextNode((o.bCoupon ? "1" : "0"));
                                    xmlElement.AppendChild(xmlText);
                                    DaysNode.AppendChild(xmlElement);

                                    xmlElement = xmlDoc.CreateElement("bCouponRecieved");
                                    xmlText = xmlDoc.CreateTextNode((o.bCouponRecieved ? "1" : "0"));
                                    xmlElement.AppendChild(xmlText);
                                    DaysNode.AppendChild(xmlElement);

                                    xmlElement = xmlDoc.CreateElement("iRealRoomId");
                                    xmlText = xmlDoc.CreateTextNode(o.iRoomId.ToString());
                                    xmlElement.AppendChild(xmlText);
                                    DaysNode.AppendChild(xmlElement);

                                    xmlElement = xmlDoc.CreateElement("iReservationsLineId");
                                    xmlText = xmlDoc.CreateTextNode(o.iReservationsLineId.ToString());
                                    xmlElement.AppendChild(xmlText);
                                    DaysNode.AppendChild(xmlElement);

                                    xmlElement = xmlDoc.CreateElement("iNights");
                                    xmlText = xmlDoc.CreateTextNode(o.iNights.ToString());
                                    xmlElement.AppendChild(xmlText);
                                    DaysNode.AppendChild(xmlElement);

                                    xmlElement = xmlDoc.CreateElement("iLineRemark");
                                    xmlText = xmlDoc.CreateTextNode((o.sRemark.Length).ToString());
                                    xmlElement.AppendChild(xmlText);
                                    DaysNode.AppendChild(xmlElement);

                                    xmlElement = xmlDoc.CreateElement("sLineRemark");
                                    xmlText = xmlDoc.CreateTextNode(o.sRemark);
                                    xmlElement.AppendChild(xmlText);
                                    DaysNode.AppendChild(xmlElement);


                                    xmlElement = xmlDoc.CreateElement("iOperationRemark");
                                    xmlText = xmlDoc.CreateTextNode((o.sOperationRemark.Length).ToString());
                                    xmlElement.AppendChild(xmlText);
                                    DaysNode.AppendChild(xmlElement);


                                    xmlElement = xmlDoc.CreateElement("sOperationRemark");
                                    xmlText = xmlDoc.CreateTextNode(o.sOperationRemark);
                                    xmlElement.AppendChild(xmlText);
                                    DaysNode.AppendChild(xmlElement);


                                    if (o.sCheckInTime.Length > 0)
                                    {
                                        try
                                        {
                                            DateTime dtTmp = Convert.ToDateTime("2001-01-01 " + o.sCheckInTime);

                                            if (dtTmp < dtCheckInTime)
                                            {
                                                xmlElement = xmlDoc.CreateElement("bEarlyCheckIn");
                                                xmlText = xmlDoc.CreateTextNode("1");
                                                xmlElement.AppendChild(xmlText);
                                                DaysNode.AppendChild(xmlElement);

                                                xmlElement = xmlDoc.CreateElement("sCheckInTime");
                                                xmlText = xmlDoc.CreateTextNode(o.sCheckInTime);
                                                xmlElement.AppendChild(xmlText);
                                                DaysNode.AppendChild(xmlElement);
                                            }
                                            else if (dtTmp > dtCheckInTime)
                                            {
                                                xmlElement = xmlDoc.CreateElement("bLateCheckIn");
                                                xmlText = xmlDoc.CreateTextNode("1");
                                                xmlElement.AppendChild(xmlText);
                                                DaysNode.AppendChild(xmlElement);

                                                xmlElement = xmlDoc.CreateElement("sCheckInTime");
                                                xmlText = xmlDoc.CreateTextNode(o.sCheckInTime);
                                                xmlElement.AppendChild(xmlText);
                                                DaysNode.AppendChild(xmlElement);
                                            }
                                        }
                                        catch
                                        {
                                        }
                                    }

                                    if (o.sCheckOutTime.Length > 0)
                                    {
                                        try
                                        {
                                            DateTime dtTmp = Convert.ToDateTime("2001-01-01 " + o.sCheckOutTime);

                                            if (dtTmp > dtCheckOutTime)
                                            {
                                                xmlElement = xmlDoc.CreateElement("bLateCheckOut");
                                                xmlText = xmlDoc.CreateTextNode("1");
                                                xmlElement.AppendChild(xmlText);
                                                DaysNode.AppendChild(xmlElement);

                                                xmlElement = xmlDoc.CreateElement("sCheckOutTime");
                                                xmlText = xmlDoc.CreateTextNode(o.sCheckOutTime);
                                                xmlElement.AppendChild(xmlText);
                                                DaysNode.AppendChild(xmlElement);
                                            }
                                            else if (dtTmp < dtCheckOutTime)
                                            {
                                                xmlElement = xmlDoc.CreateElement("bEarlyCheckOut");
                                                xmlText = xmlDoc.CreateTextNode("1");
                                                xmlElement.AppendChild(xmlText);
                                                DaysNode.AppendChild(xmlElement);

                                                xmlElement = xmlDoc.CreateElement("sCheckOutTime");
                                                xmlText = xmlDoc.CreateTextNode(o.sCheckOutTime);
                                                xmlElement.AppendChild(xmlText);
                                                DaysNode.AppendChild(xmlElement);
                                            }
                                        }
                                        catch
                                        {
                                        }
                                    }

                                    xmlElement = xmlDoc.CreateElement("bRoomBlock");
                                    xmlText = xmlDoc.CreateTextNode(o.bRoomBlock ? "1" : "0");
                                    xmlElement.AppendChild(xmlText);
                                    DaysNode.AppendChild(xmlElement);

                                    xmlElement = xmlDoc.CreateElement("iOTH");
                                    xmlText = xmlDoc.CreateTextNode(o.iOTH_HU.ToString());
                                    xmlElement.AppendChild(xmlText);
                                    DaysNode.AppendChild(xmlElement);

                                    xmlElement = xmlDoc.CreateElement("iPackageId");
                                    xmlText = xmlDoc.CreateTextNode(o.iPackageId.ToString());
                                    xmlElement.AppendChild(xmlText);
                                    DaysNode.AppendChild(xmlElement);

                                    xmlElement = xmlDoc.CreateElement("iResMode");
                                    xmlText = xmlDoc.CreateTextNode(o.iResMode.ToString());
                                    xmlElement.AppendChild(xmlText);
                                    DaysNode.AppendChild(xmlElement);

                                    xmlElement = xmlDoc.CreateElement("bInternetRes");
                                    xmlText = xmlDoc.CreateTextNode(o.bInternetRes ? "1" : "0");
                                    xmlElement.AppendChild(xmlText);
                                    DaysNode.AppendChild(xmlElement);

                                    xmlElement = xmlDoc.CreateElement("iAgentId");
                                    xmlText = xmlDoc.CreateTextNode(o.iAgentId.ToString());
                                    xmlElement.AppendChild(xmlText);
                                    DaysNode.AppendChild(xmlElement);

                                    xmlElement = xmlDoc.CreateElement("iFlag");
                                    xmlText = xmlDoc.CreateTextNode(o.iFlag.ToString());
                                    xmlElement.AppendChild(xmlText);
                                    DaysNode.AppendChild(xmlElement);

                                    xmlElement = xmlDoc.CreateElement("iBoardBase");
                                    xmlText = xmlDoc.CreateTextNode(o.iBoardBase.ToString());
                                    xmlElement.AppendChild(xmlText);
                                    DaysNode.AppendChild(xmlElement);

                                }
                            }
                            else if (((CRoom_DayInfo)r.aDayInfo.GetValue(i)).iOrderId < 0)
                            {
                                // Negative-order cells carry only their text.
                                xmlElement = xmlDoc.CreateElement("sClientName");
                                xmlText = xmlDoc.CreateTextNode(((CRoom_DayInfo)r.aDayInfo.GetValue(i)).sClientName);
                                xmlElement.AppendChild(xmlText);
                                DaysNode.AppendChild(xmlElement);
                            }
                            else if (ePeriod == ePeriod_t.Daily)
                            {
                                // A free Daily cell after a day with a positive order is marked
                                // checked out today; in Cleaning mode the next check-in is looked
                                // up for such a cell and also for a free cell after a free day.
                                if (((CRoom_DayInfo)r.aDayInfo.GetValue(i - 1)).iOrderId > 0)
                                {
                                    xmlElement = xmlDoc.CreateElement("bCheckedOutToday");
                                    xmlText = xmlDoc.CreateTextNode("1");
                                    xmlElement.AppendChild(xmlText);
                                    DaysNode.AppendChild(xmlElement);

                                    bool bOvernight = false;

                                    bool bCheckedOutToday = true;

                                    if (_eRoomCalMode == eRoomCalMode_t.Cleaning)
                                    {
                                        // Check CheckInDate not One Day Reservation
                                        if (bCheckedOutToday && !bOvernight)
                                        {
                                            DateTime dtNextCheckIn = Convert.ToDateTime("01/01/01");
                                            Int16 iAdults = 0;
                                            Int16 iChilds = 0;
                                            Int16 iInfants = 0;
                                            if (GetNextCheckIn(_dtEnd, r.iRoomId, ref dtNextCheckIn, ref iAdults, ref iChilds, ref iInfants))
                                            {
                                                SB.Append("<bNextCheckIn>1</bNextCheckIn>");
                                                SB.Append("<NextCheckIn>");
                                                SB.Append("<dtNextCheckIn>");
                                                SB.Append(dtNextCheckIn.ToShortDateString());
                                                SB.Append("</dtNextCheckIn>");
                                                SB.Append("<iAdults>");
                                                SB.Append(iAdults.ToString());
                                                SB.Append("</iAdults>");
                                                SB.Append("<iChilds>");
                                                SB.Append(iChilds.ToString());
                                                SB.Append("</iChilds>");
                                                SB.Append("<iInfants>");
                                                SB.Append(iInfants.ToString());
                                                SB.Append("</iInfants>");
                                                SB.Append("</NextCheckIn>");
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    if (_eRoomCalMode == eRoomCalMode_t.Cleaning)
                                    {
                                        DateTime dtNextCheckIn = Convert.ToDateTime("01/01/01");
                                        Int16 iAdults = 0;
                                        Int16 iChilds = 0;
                                        Int16 iInfants = 0;
                                        if (GetNextCheckIn(_dtEnd, r.iRoomId, ref dtNextCheckIn, ref iAdults, ref iChilds, ref iInfants))
                                        {
                                            SB.Append("<bNextCheckIn>1</bNextCheckIn>");
                                            SB.Append("<NextCheckIn>");
                                            SB.Append("<dtNextCheckIn>");
                                            SB.Append(dtNextCheckIn.ToShortDateString());
                                            SB.Append("</dtNextCheckIn>");
                                            SB.Append("<iAdults>");
                                            SB.Append(iAdults.ToString());
                                            SB.Append("</iAdults>");
                                            SB.Append("<iChilds>");
                                            SB.Append(iChilds.ToString());
                                            SB.Append("</iChilds>");
                                            SB.Append("<iInfants>");
                                            SB.Append(iInfants.ToString());
                                            SB.Append("</iInfants>");
                                            SB.Append("</NextCheckIn>");
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Meal counts per room; each non-zero slot is also added to the header of the
                    // same index in MealsTypes for the totals.
                    if (_eRoomCalMode == eRoomCalMode_t.DpAns)
                    {
                        SB.Append("<Meals>");
                        // This is used only in DpAns mode, where MealsTypes holds the meal
                        // headers that the per-meal totals are added to.
                        for (int i = 0; i < r.aaMeals.Length; i++)
                        {
                            try
                            {
                                GalvaRix.CRoomMeal oCRM = (GalvaRix.CRoomMeal)r.aaMeals.GetValue(i);
                                SB.Append("<Meal>");
                                SB.Append("<iAdults>" + oCRM.iAdults.ToString() + "</iAdults>");
                                SB.Append("<iChilds>" + oCRM.iChilds.ToString() + "</iChilds>");
                                SB.Append("</Meal>");
                                if (oCRM.iAdults > 0 || oCRM.iChilds > 0)
                                {
                                    GalvaRix.CMealHeader o = MealsTypes.lstMealsHeader[i];
                                    o.iTotalAdults += oCRM.iAdults;
                                    o.iTotalChilds += oCRM.iChilds;
                                }
                            }
                            catch (Exception exp)
                            {
                                CLogger.LogErr("CroomCalendar.GetXml3", exp);
                            }
                        }
                        SB.Append("</Meals>");
                    }
                }//i2

                // Parking rooms are appended to the document root after all rooms.
                XmlParkingRooms(ref xmlDoc, ref NewDataSetNode, ePeriod, _dtStart, _dtEnd);

                if (_eRoomCalMode == eRoomCalMode_t.DpAns)
                {
                    SB.Append("<Total>");
                    for (int i = 0; i < MealsTypes.lstMealsHeader.Count; i++)
                    {
                        SB.Append("<Meal><iAdults>" + MealsTypes.lstMealsHeader[i].iTotalAdults.ToString() + "</iAdults>");
                        SB.Append("<iChilds>" + MealsTypes.lstMealsHeader[i].iTotalChilds.ToString() + "</iChilds></Meal>");
                    }
                    SB.Append("</Total>");
                }

                if (bDevideByDay)
                    SB.Append("</DayDevide>");

                int i3 = 0;
                // Weekly and TwoWeeks add one Notice per day with a count of 0.
                if (ePeriod == ePeriod_t.Weekly || ePeriod == ePeriod_t.TwoWeeks)
                {
                    xmlElement = xmlDoc.CreateElement("Notices");
                    NewDataSetNode.AppendChild(xmlElement);
                    for (DateTime dt = _dtStart; dt <= _dtEnd; dt = dt.AddDays(1))
                    {
                        xmlElement2 = xmlDoc.CreateElement("Notice");
                        xmlElement.AppendChild(xmlElement2);

                        xmlNode = xmlDoc.CreateElement("dtDate");
                        xmlText = xmlDoc.CreateTextNode(dt.ToShortDateString());
                        xmlNode.AppendChild(xmlText);
                        xmlElement2.AppendChild(xmlNode);

                        xmlNode = xmlDoc.CreateElement("iNotices");
                        xmlText = xmlDoc.CreateTextNode("0");
                        xmlNode.AppendChild(xmlText);
                        xmlElement2.AppendChild(xmlNode);
                    }
                }

                int iHouseUnion;
                if (_eRoomCalMode != eRoomCalMode_t.CleaningByTime)
                {
                    xmlElement = xmlDoc.CreateElement("Totals");
                    NewDataSetNode.AppendChild(xmlElement);
                    // Multi-day periods write Totals for every window day from index 0.
                    if (ePeriod == ePeriod_t.Weekly ||
                        ePeriod == ePeriod_t.TwoWeeks ||
                        ePeriod == ePeriod_t.Monthly)
                    {
                        i3 = 0;

                        for (DateTime dt = _dtStart; dt <= _dtEnd; dt = dt.AddDays(1))
                        {
                            DaysNode = xmlDoc.CreateElement("Day");
                            xmlElement.AppendChild(DaysNode);

                            xmlNode = xmlDoc.CreateElement("CellKey");
                            // string.Format receives an already interpolated text with no braces
                            // left, so it returns it unchanged.
                            xmlText = xmlDoc.CreateTextNode(string.Format($"OccKey[{i3}]"));
                            xmlNode.AppendChild(xmlText);
                            DaysNode.AppendChild(xmlNode);

                            xmlNode = xmlDoc.CreateElement("CellPosKey");
                            xmlText = xmlDoc.CreateTextNode(string.Format($"PosKey[{i3}]"));
                            xmlNode.AppendChild(xmlText);
                            DaysNode.AppendChild(xmlNode);

                            xmlNode = xmlDoc.CreateElement("CellNoRmKey");
                            xmlText = xmlDoc.CreateTextNode(string.Format($"NoRmKey[{i3}]"));
                            xmlNode.AppendChild(xmlText);
                            DaysNode.AppendChild(xmlNode);

                            xmlNode = xmlDoc.CreateElement("CellRemarkKey");
                            xmlText = xmlDoc.CreateTextNode(string.Format($"RemarkKey;{i3}"));
                            xmlNode.AppendChild(xmlText);
                            DaysNode.AppendChild(xmlNode);

                            xmlNode = xmlDoc.CreateElement("dtDate");
                            xmlText = xmlDoc.CreateTextNode(dt.ToShortDateString());
                            xmlNode.AppendChild(xmlText);
                            DaysNode.AppendChild(xmlNode);

                            // iDayQty is the room count minus negative-order cells and excluded
                            // rooms, floored at 0: with 20 rooms, 3 such cells and none excluded
                            // it is 17.
                            iHouseUnion = _lstRooms.Count - ((int)CellsStatistic_ArrivalsDayQty.GetValue(i3) + _NumberOfExcStatRooms);
                            if (iHouseUnion < 0)
                                iHouseUnion = 0;

                            xmlNode = xmlDoc.CreateElement("iOccupancy");
                            xmlText = xmlDoc.CreateTextNode(((int)CellsStatistic_ArrivalsOccupancy.GetValue(i3)).ToString());
                            xmlNode.AppendChild(xmlText);
                            DaysNode.AppendChild(xmlNode);

                            xmlNode = xmlDoc.CreateElement("iDayQty");
                            xmlText = xmlDoc.CreateTextNode(iHouseUnion.ToString());
                            xmlNode.AppendChild(xmlText);
                            DaysNode.AppendChild(xmlNode);

                            xmlNode = xmlDoc.CreateElement("iAdults");
                            xmlText = xmlDoc.CreateTextNode(((int)CellsStatistic_Adults.GetValue(i3)).ToString());
                            xmlNode.AppendChild(xmlText);
                            DaysNode.AppendChild(xmlNode);

                            xmlNode = xmlDoc.CreateElement("iChilds");
                            xmlText = xmlDoc.CreateTextNode(((int)CellsStatistic_Childs.GetValue(i3)).ToString());
                            xmlNode.AppendChild(xmlText);
                            DaysNode.AppendChild(xmlNode);

                            i3++;
                        }
                    }
                    else
                    {
                        // Other periods write Totals from _dtStart + 1 and read the counters at i3
                        // + 1, so the chosen Daily day uses index 1, like its cell.
                        for (DateTime dt = _dtStart.AddDays(1); dt <= _dtEnd; dt = dt.AddDays(1))
                        {
                            iHouseUnion = _lstRooms.Count - ((int)CellsStatistic_ArrivalsDayQty.GetValue(i3 + 1) + _NumberOfExcStatRooms);
                            DaysNode = xmlDoc.CreateElement("Day");

                            xmlElement.AppendChild(DaysNode);
                            xmlNode = xmlDoc.CreateElement("CellKey");
                            xmlText = xmlDoc.CreateTextNode(string.Format($"OccKey[{i3 + 1}]"));
                            xmlNode.AppendChild(xmlText);
                            DaysNode.AppendChild(xmlNode);

                            xmlNode = xmlDoc.CreateElement("CellPosKey");
                            xmlText = xmlDoc.CreateTextNode(string.Format($"PosKey[{i3 + 1}]"));
                            xmlNode.AppendChild(xmlText);
                            DaysNode.AppendChild(xmlNode);

                            xmlNode = xmlDoc.CreateElement("CellNoRmKey");
                            xmlText = xmlDoc.CreateTextNode(string.Format($"NoRmKey[{i3 + 1}]"));
                            xmlNode.AppendChild(xmlText);
                            DaysNode.AppendChild(xmlNode);

                            xmlNode = xmlDoc.CreateElement("CellRemarkKey");
                            xmlText = xmlDoc.CreateTextNode(string.Format($"RemarkKey;{i3 + 1}"));
                            xmlNode.AppendChild(xmlText);
                            DaysNode.AppendChild(xmlNode);

                            xmlNode = xmlDoc.CreateElement("dtDate");
                            xmlText = xmlDoc.CreateTextNode(dt.ToShortDateString());
                            xmlNode.AppendChild(xmlText);
                            DaysNode.AppendChild(xmlNode);

                            xmlNode = xmlDoc.CreateElement("iOccupancy");
                            xmlText = xmlDoc.CreateTextNode(((int)CellsStatistic_ArrivalsOccupancy.GetValue(i3 + 1)).ToString());
                            xmlNode.AppendChild(xmlText);
                            DaysNode.AppendChild(xmlNode);

                            xmlNode = xmlDoc.CreateElement("iDayQty");
                            xmlText = xmlDoc.CreateTextNode(iHouseUnion.ToString());
                            xmlNode.AppendChild(xmlText);
                            DaysNode.AppendChild(xmlNode);

                            xmlNode = xmlDoc.CreateElement("iAdults");
                            xmlText = xmlDoc.CreateTextNode(((int)CellsStatistic_Adults.GetValue(i3 + 1)).ToString());
                            xmlNode.AppendChild(xmlText);
                            DaysNode.AppendChild(xmlNode);

                            xmlNode = xmlDoc.CreateElement("iChilds");
                            xmlText = xmlDoc.CreateTextNode(((int)CellsStatistic_Childs.GetValue(i3 + 1)).ToString());
                            xmlNode.AppendChild(xmlText);
                            DaysNode.AppendChild(xmlNode);

                            if (_eRoomCalMode == eRoomCalMode_t.DpAns)
                            {
                                for (int i1 = 0; i1 < MealsTypes.lstMealsHeader.Count; i1++)
                                {
                                    SB.Append("<Meals><iAdults>" + MealsTypes.lstMealsHeader[i1].iTotalAdults.ToString() + "</iAdults>");
                                    SB.Append("<iChilds>" + MealsTypes.lstMealsHeader[i1].iTotalChilds.ToString() + "</iChilds></Meals>");
                                }
                            }

                            i3++;
                        }
                    }
                }
                else
                {
                    // CleaningByTime sums, for each day from index 1, the clean times of all
                    // rooms, plus a grand total over those days.
                    SB.Append("<Totals>");
                    i3 = 1;

                    double dTotal_dTime = 0;
                    for (DateTime dt = _dtStart.AddDays(1); dt <= _dtEnd; dt = dt.AddDays(1))
                    {
                        double dTimeDaily = 0;
                        for (int i1 = 0; i1 < _lstRooms.Count; i1++)
                        {
                            r = _lstRooms.ElementAt(i1).Value;
                            dTimeDaily += ((CClean)r.aCCleanings.GetValue(i3)).dTime;
                        }
                        dTotal_dTime += dTimeDaily;

                        SB.Append("<Day>");
                        SB.Append("<dtDate>");
                        SB.Append(dt.ToShortDateString());
                        SB.Append("</dtDate>");

                        SB.Append("<dTime>");
                        SB.Append(dTimeDaily.ToString());
                        SB.Append("</dTime>");
                        SB.Append("</Day>");
                        i3++;
                    }
                    SB.Append("</Totals>");

                    SB.Append("<dTime_GrandTotal>" + dTotal_dTime.ToString() + "</dTime_GrandTotal>");
                }

                // Same unescape-then-escape as the header, applied to the whole document.
                return xmlDoc.OuterXml.Replace("&amp;", "&").Replace("&", "&amp;");
            }
            catch (Exception)
            {
            }

            return "";
        }

        #region Notices

        /// <summary>
        /// Returns the texts of an order's notices for a date, joined with " * ", such as "A * B",
        /// using part 3 of NoticesLst with order type 0. A failure is logged and returns the text
        /// gathered so far, often empty.
        /// </summary>
        private string GetNotices(Int16 iItemId, int iOrderId, DateTime dtDate)
        {
            string RetVal = "";
            try
            {
                DataSet dsRecord;
                if (sSQLNotices.Length == 0)
                {
                    sSQLNotices = _mdb.SQLQuery("NoticesLst");
                    sSQLNotices = _mdb.RemoveRemarks(sSQLNotices);
                }

                // Only the cached text is shared between calls; the part is split out and filled
                // anew each time.
                string sql = sSQLNotices.Split(Convert.ToChar("~"))[3];
                sql = sql.Replace("@iItemId", iItemId.ToString());
                sql = sql.Replace("@iOrderId", iOrderId.ToString());
                sql = sql.Replace("@iOrderType", "0");
                sql = sql.Replace("@dtDate", dtDate.ToString("yyyy-MM-dd"));
                dsRecord = _mdb.ds(sql);

                if (dsRecord != null && dsRecord.Tables.Count > 0)
                {
                    for (int j = 0; j < dsRecord.Tables[0].Rows.Count; j++)
                    {
                        if (j > 0)
                            RetVal += " * ";
                        RetVal += dsRecord.Tables[0].Rows[j]["sText"].ToString();
                    }
                }
            }
            catch (Exception exp)
            {
                CLogger.LogErr("CRoomCalendar.GetNotices", exp);
            }

            return RetVal;
        }

        #endregion

        #region GetCleaning

        private bool GetCleaning(int iOrderId, Int16 iResLineId, Int16 iRoomId, DateTime dtDate, bool bCheckedInToday, bool bCheckedOutToday, ref Int16 iRetVal_CleanId, ref string sRetVal_Desc, ref string sRetVal_ShortDesc, ref decimal dRetVal_CleanTime, ref string sLastCleaningDesc, ref Int16 iLastCleaning, ref DateTime dtlastCleaning, ref bool bAutoClean)
        {
            string sql;
            DataSet ds;
            string sShortDescDaily, sShortDescCheckIn, sShortDescCheckOut;
            sShortDescDaily = sShortDescCheckIn = sShortDescCheckOut = "";
            decimal dTimeCheckIn, dTimeCheckOut, dTimeDaily;
            dTimeCheckIn = dTimeCheckOut = dTimeDaily = 0M;
            Int16 iCleanIdCheckIn, iCleanIdCheckOut, iCleanIdDaily;
            iCleanIdCheckIn = iCleanIdCheckOut = iCleanIdDaily = 0;
            string sDescCheckIn, sDescCheckOut, sDescDaily;
            sDescCheckIn = sDescCheckOut = sDescDaily = "";

            //Check for manual cleaning command.
            bAutoClean = true;

            sql = "select count(iOrderId) from CleaningsManual where iItemId = @iItemId and iOrderId = @iOrderId and iResLineId = @iResLineId and dtDate >= '@dtStart' and dtDate < '@dtEnd' and bActive = true";
            sql = sql.Replace("@iItemId", _Token.iItemId.ToString());
            sql = sql.Replace("@iOrderId", iOrderId.ToString());
            sql = sql.Replace("@iResLineId", iResLineId.ToString());
            sql = sql.Replace("@dtStart", dtDate.ToString("yyyy-MM-dd"));
            sql = sql.Replace("@dtEnd", dtDate.AddDays(1).ToString("yyyy-MM-dd"));
            if (Convert.ToInt32(_mdb.ExecuteScaler(sql)) <= 0)
            {
                if (bCheckedInToday)
                {
                    sql = "SELECT CleanTypes.iCleanId, CleanTypes.sDesc, CleanTypes.sShortDesc, isnull(RoomsCleanTime.dTime is null, 0) as dTime";
                    sql += " FROM CleanTypes inner JOIN RoomsCleanTime ON CleanTypes.iItemId = RoomsCleanTime.iItemId and CleanTypes.iCleanId = RoomsCleanTime.iCleanId";
                    sql += " WHERE CleanTypes.bCheckIn = true and (RoomsCleanTime.iRoomId is null or RoomsCleanTime.iRoomId = @iRoomId) ";
                    sql += " ORDER BY isnull(RoomsCleanTime.dTime, 0) desc";
                    sql = sql.Replace("@iRoomId", iRoomId.ToString());
                    sql = sql.Replace("@iItemId", _Token.iItemId.ToString());

                    ds = _mdb.ds(sql);
                    if (ds.Tables[0].Rows.Count > 0)
                    {
                        iCleanIdCheckIn = Convert.ToInt16(ds.Tables[0].Rows[0]["iCleanId"]);
                        sDescCheckIn = ds.Tables[0].Rows[0]["sDesc"].ToString();
                        sShortDescCheckIn = ds.Tables[0].Rows[0]["sShortDesc"].ToString();
                        dTimeCheckIn = Convert.ToDecimal(ds.Tables[0].Rows[0]["dTime"]);
                    }
                    else
                    {
                        sql = "SELECT TOP 1 CleanTypes.iCleanId, CleanTypes.sDesc, CleanTypes.sShortDesc, 0 as dTime";
                        sql += " FROM CleanTypes";
                        sql += " WHERE iItemId = @iItemId and CleanTypes.bCheckIn = true ";
                        sql += " ORDER BY iCleanId";
                        sql = sql.Replace("@iItemId", _Token.iItemId.ToString());
                        ds = _mdb.ds(sql);
                        if (ds.Tables[0].Rows.Count > 0)
                        {
                            iCleanIdCheckIn = Convert.ToInt16(ds.Tables[0].Rows[0]["iCleanId"]);
                            sDescCheckIn = ds.Tables[0].Rows[0]["sDesc"].ToString();
                            sShortDescCheckIn = ds.Tables[0].Rows[0]["sShortDesc"].ToString();
                            dTimeCheckIn = Convert.ToDecimal(ds.Tables[0].Rows[0]["dTime"]);
                        }
                    }
                }
                else if (bCheckedOutToday)
                {
                    sql = "SELECT CleanTypes.iCleanId, CleanTypes.sDesc, CleanTypes.sShortDesc, iif(RoomsCleanTime.dTime, 0) as dTime";
                    sql += " FROM CleanTypes inner JOIN RoomsCleanTime ON CleanTypes.iItemId = RoomsCleanTime.iItemId and CleanTypes.iCleanId = RoomsCleanTime.iCleanId";
                    sql += " WHERE CleanTypes.iItemId = @iItemId and CleanTypes.bCheckOut = true and (RoomsCleanTime.iRoomId is null or RoomsCleanTime.iRoomId = @iRoomId) ";
                    sql += " ORDER BY isnull(RoomsCleanTime.dTime, 0) desc";
                    sql = sql.Replace("@iRoomId", iRoomId.ToString());
                    sql = sql.Replace("@iItemId", _Token.iItemId.ToString());

                    ds = _mdb.ds(sql);
                    if (ds.Tables[0].Rows.Count > 0)
                    {
                        iCleanIdCheckOut = Convert.ToInt16(ds.Tables[0].Rows[0]["iCleanId"]);
                        sDescCheckOut = ds.Tables[0].Rows[0]["sDesc"].ToString();
                        sShortDescCheckOut = ds.Tables[0].Rows[0]["sShortDesc"].ToString();
                        dTimeCheckOut = Convert.ToDecimal(ds.Tables[0].Rows[0]["dTime"]);
                    }
                    else
                    {
                        sql = "SELECT TOP 1 CleanTypes.iCleanId, CleanTypes.sDesc, CleanTypes.sShortDesc, 0 as dTime";
                        sql += " FROM CleanTypes";
                        sql += " WHERE iItemId = @iItemId and CleanTypes.bCheckOut = true ";
                        sql += " ORDER BY iCleanId";
                        sql = sql.Replace("@iItemId", _Token.iItemId.ToString());
                        ds = _mdb.ds(sql);
                        if (ds.Tables[0].Rows.Count > 0)
                        {
                            iCleanIdCheckOut = Convert.ToInt16(ds.Tables[0].Rows[0]["iCleanId"]);
                            sDescCheckOut = ds.Tables[0].Rows[0]["sDesc"].ToString();
                            sShortDescCheckOut = ds.Tables[0].Rows[0]["sShortDesc"].ToString();
                            dTimeCheckOut = Convert.ToDecimal(ds.Tables[0].Rows[0]["dTime"]);
                        }
                    }

                }
                else
                {
                    sql = "SELECT CleanTypes.iCleanId, CleanTypes.sDesc, CleanTypes.sShortDesc, isnull(RoomsCleanTime.dTime, 0) as dTime";
                    sql += " FROM CleanTypes LEFT JOIN RoomsCleanTime ON CleanTypes.iItemId = RoomsCleanTime.iItemId and CleanTypes.iCleanId = RoomsCleanTime.iCleanId";
                    sql += " WHERE CleanTypes.iItemId = @iItemId and CleanTypes.bDaily = true and (RoomsCleanTime.iRoomId is null or RoomsCleanTime.iRoomId = @iRoomId) ";
                    sql += " ORDER BY isnull(RoomsCleanTime.dTime, 0) desc";
                    sql = sql.Replace("@iRoomId", iRoomId.ToString());
                    sql = sql.Replace("@iItemId", _Token.iItemId.ToString());

                    ds = _mdb.ds(sql);
                    if (ds.Tables[0].Rows.Count > 0)
                    {
                        iCleanIdDaily = Convert.ToInt16(ds.Tables[0].Rows[0]["iCleanId"]);
                        sDescDaily = ds.Tables[0].Rows[0]["sDesc"].ToString();
                        sShortDescDaily = ds.Tables[0].Rows[0]["sShortDesc"].ToString();
                        dTimeDaily = Convert.ToDecimal(ds.Tables[0].Rows[0]["dTime"]);
                    }
                    else
                    {
                        sql = "SELECT TOP 1 CleanTypes.iCleanId, CleanTypes.sDesc, CleanTypes.sShortDesc, 0 as dTime";
                        sql += " FROM CleanTypes";
                        sql += " WHERE iItemId = @iItemId and CleanTypes.bDaily = true ";
                        sql += " ORDER BY iCleanId";
                        sql = sql.Replace("@iItemId", _Token.iItemId.ToString());
                        ds = _mdb.ds(sql);
                        if (ds.Tables[0].Rows.Count > 0)
                        {
                            iCleanIdDaily = Convert.ToInt16(ds.Tables[0].Rows[0]["iCleanId"]);
                            sDescDaily = ds.Tables[0].Rows[0]["sDesc"].ToString();
                            sShortDescDaily = ds.Tables[0].Rows[0]["sShortDesc"].ToString();
                            dTimeDaily = Convert.ToDecimal(ds.Tables[0].Rows[0]["dTime"]);
                        }
                    }

                    #region Manual cleaning
                    try
                    {
                        if (sSQLCleaning.Length == 0)
                        {
                            sSQLCleaning = _mdb.SQLQuery("CleaningLst");
                            sSQLCleaning = _mdb.RemoveRemarks(sSQLCleaning);
                        }

                        sql = sSQLCleaning.Split(Convert.ToChar("~"))[0];
                        sql = sql.Replace("@iOrderId", iOrderId.ToString());
                        sql = sql.Replace("@iRoomId", iRoomId.ToString());
                        sql = sql.Replace("@dtDate", dtDate.ToString("yyyy-MM-dd"));
                        ds = _mdb.ds(sql);

                        if (ds != null && ds.Tables.Count > 0)
                        {
                            for (int j = 0; j < ds.Tables[0].Rows.Count; j++)
                            {
                                if (Convert.ToDecimal(ds.Tables[0].Rows[0]["dTime"]) >= dTimeDaily)
                                {
                                    iCleanIdDaily = Convert.ToInt16(ds.Tables[0].Rows[0]["iCleanId"]);
                                    sDescDaily = ds.Tables[0].Rows[0]["sDesc"].ToString();
                                    sShortDescDaily = ds.Tables[0].Rows[0]["sShortDesc"].ToString();
                                    dTimeDaily = Convert.ToDecimal(ds.Tables[0].Rows[0]["dTime"]);
                                }
                            }
                        }
                    }
                    catch (Exception exp)
                    {
                        CLogger.LogErr("CRoomCalendar.GetCleaning", exp);
                    }
                    #endregion
                }

                if (bCheckedInToday)
                {
                    if (dTimeCheckIn > dTimeDaily || sDescDaily.Length == 0)
                    {
                        iRetVal_CleanId = iCleanIdCheckIn;
                        sRetVal_Desc = sDescCheckIn;
                        sRetVal_ShortDesc = sShortDescCheckIn;
                        dRetVal_CleanTime = dTimeCheckIn;
                    }
                    else
                    {
                        iRetVal_CleanId = iCleanIdDaily;
                        sRetVal_Desc = sDescDaily;
                        sRetVal_ShortDesc = sShortDescDaily;
                        dRetVal_CleanTime = dTimeDaily;
                    }
                }
                else if (bCheckedOutToday)
                {
                    if (dTimeCheckOut > dTimeDaily || sDescDaily.Length == 0)
                    {
                        iRetVal_CleanId = iCleanIdCheckOut;
                        sRetVal_Desc = sDescCheckOut;
                        sRetVal_ShortDesc = sShortDescCheckOut;
                        dRetVal_CleanTime = dTimeCheckOut;
                    }
                    else
                    {
                        iRetVal_CleanId = iCleanIdDaily;
                        sRetVal_Desc = sDescDaily;
                        sRetVal_ShortDesc = sShortDescDaily;
                        dRetVal_CleanTime = dTimeDaily;
                    }
                }
                else
                {
                    iRetVal_CleanId = iCleanIdDaily;
                    sRetVal_Desc = sDescDaily;
                    sRetVal_ShortDesc = sShortDescDaily;
                    dRetVal_CleanTime = dTimeDaily;
                }
            }



            return (sRetVal_Desc.Length > 0);
        }

        #endregion
        #region GetNextCheckIn

        /// <summary>
        /// Finds the first active reservation line for the room starting on or after dtDate and
        /// returns its start and guest counts through the ref arguments. It returns false with the
        /// ref values unchanged when there is none, and on any failure, which is logged. Lines are
        /// matched by item and room id only.
        /// </summary>
        private bool GetNextCheckIn(DateTime dtDate, Int16 iRoomId, ref DateTime dtNextCheckIn, ref Int16 iAdults, ref Int16 iChilds, ref Int16 iInfants)
        {
            string sql, sql2;
            int iLineId = 0;
            DataSet ds;

            try
            {
                sql = "select count(r1.dtStart) from Reservations as r1 where r1.iStatus = 1 and r1.iItemId = " + _Token.iItemId.ToString() + " and r1.iRoomId = " + iRoomId.ToString() + " and r1.iLineType = 0 and r1.iLineStatus = 1 and r1.dtStart >= '@dtDate'";
                sql = sql.Replace("@dtDate", dtDate.ToString("yyyy-MM-dd"));
                // The count is checked first so the min() query runs only when such a line exists.
                if (Convert.ToInt32(_mdb.ExecuteScaler(sql)) > 0)
                {
                    sql = "select R.iLineId";
                    sql += " from Reservations as R";
                    sql += " where R.iStatus = 1 and R.iItemId = " + _Token.iItemId.ToString() + " and R.iRoomId = " + iRoomId.ToString() + " and R.iLineType = 0 and R.iLineStatus = 1 and ";
                    sql += " R.dtStart = (select min(r1.dtStart) from Reservations as r1 where r1.iStatus = 1 and r1.iItemId = " + _Token.iItemId.ToString() + " and r1.iRoomId = " + iRoomId.ToString() + " and r1.iLineType = 0 and r1.iLineStatus = 1 and r1.dtStart >= '@dtDate')";
                    sql = sql.Replace("@dtDate", dtDate.ToString("yyyy-MM-dd"));
                    string sTmp = _mdb.ExecuteScaler(sql);
                    if (sTmp == null || sTmp.Length == 0)
                        return false;
                    iLineId = Convert.ToInt32(sTmp);
                    sql2 = "select dtStart, iAdults, iChilds, iInfants from Reservations where iItemId = " + _Token.iItemId.ToString() + " and iLineId = " + iLineId.ToString();
                    ds = _mdb.ds(sql2);
                    // A result with no rows throws on Rows[0] and ends in the catch, which returns
                    // false.
                    if (ds != null)
                    {
                        dtNextCheckIn = Convert.ToDateTime(ds.Tables[0].Rows[0]["dtStart"]);
                        iAdults = Convert.ToInt16(ds.Tables[0].Rows[0]["iAdults"]);
                        iChilds = Convert.ToInt16(ds.Tables[0].Rows[0]["iChilds"]);
                        iInfants = Convert.ToInt16(ds.Tables[0].Rows[0]["iInfants"]);
                        return true;
                    }
                    return false;
                }
                return false;
            }
            catch (Exception exp)
            {
                CLogger.LogErr("GetNextCheckIn", exp);
                return false;
            }

        }
        #endregion

        /// <summary>
        /// Appends part 4 of the RoomsBoard query under RootNode. Each row adds a bHasParkingRoom
        /// element and a ParkingRoom holding its position as iIndex, dtDate from dt_Start and one
        /// element per column, named after the column. The returned text is always empty.
        /// </summary>
        private string XmlParkingRooms(ref XmlDocument xmlDoc, ref XmlElement RootNode, ePeriod_t ePeriod, DateTime dtStart, DateTime dtEnd)
        {
            dtStart = dtEnd = Convert.ToDateTime("2002-02-02");

            string sql = _mdb.SQLQuery("RoomsBoard");
            sql = sql.Split(Convert.ToChar("~"))[4];

            sql = sql.Replace("@bHeadOffice", _Token.bHeadOffice ? "1" : "0");
            sql = sql.Replace("@iItemId", _Token.iItemId.ToString());
            
            DataSet ds = _mdb.ds(sql);
            DataRow dr;

            XmlElement xmlNode;
            XmlElement xmlNode2;
            XmlText xmlText;
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                xmlNode = xmlDoc.CreateElement("bHasParkingRoom");
                xmlText = xmlDoc.CreateTextNode("1");
                xmlNode.AppendChild(xmlText);
                RootNode.AppendChild(xmlNode);

                dr = ds.Tables[0].Rows[i];

                xmlNode2 = xmlDoc.CreateElement("ParkingRoom");
                RootNode.AppendChild(xmlNode2);

                xmlNode = xmlDoc.CreateElement("iIndex");
                xmlText = xmlDoc.CreateTextNode(i.ToString());
                xmlNode.AppendChild(xmlText);
                xmlNode2.AppendChild(xmlNode);

                xmlNode = xmlDoc.CreateElement("dtDate");
                xmlText = xmlDoc.CreateTextNode(Convert.ToDateTime(dr["dt_Start"]).ToString("yyyy-MM-dd"));
                xmlNode.AppendChild(xmlText);
                xmlNode2.AppendChild(xmlNode);

                for (int j = 0; j < ds.Tables[0].Columns.Count; j++)
                {
                    xmlNode = xmlDoc.CreateElement(ds.Tables[0].Columns[j].ColumnName);
                    xmlText = xmlDoc.CreateTextNode(dr[j].ToString());
                    xmlNode.AppendChild(xmlText);
                    xmlNode2.AppendChild(xmlNode);
                }

            }


            return "";
        }

        /// <summary>
        /// Rooms sorted by iItemsSort, then item id, then iSort; LINQ OrderBy is stable, so ties
        /// keep dictionary order. Built on first read and then reused.
        /// </summary>
        public List<CRoom> RoomList
        {
            get
            {
                if (this._RoomsList == null)
                {
                    this._RoomsList = _lstRooms.Values.ToList(); 
                    this._RoomsList=this._RoomsList.OrderBy(r => r.iItemsSort).ThenBy(r => r.iItemId).ThenBy(r => r.iSort).ToList();
                }

                return this._RoomsList;
            }
        }

        /// <summary>
        /// Returns the live dictionary itself, so changes made through it change the calendar.
        /// </summary>
        public Dictionary<GalvaRix.RoomKey, CRoom> Rooms
        {
            get
            {
                return _lstRooms;
            }
        }

        /// <summary>
        /// A stored iRoomNameColWidth wins, and non-numeric text makes Convert throw. Otherwise the
        /// width is 220 when the primary screen is at least 1024 pixels wide, or 169, which also
        /// stays when the screen cannot be read.
        /// </summary>
        public int iRoomNameColWidth
        {
            get
            {
                string s = _mdb.GetParam("iRoomNameColWidth");
                if (!String.IsNullOrEmpty(s))
                    return Convert.ToInt32(s);

                int w = 169;
                try
                {
                    if (Screen.PrimaryScreen.Bounds.Width >= 1024)
                        w = 220;
                    else
                        w = 169;
                }
                catch
                {
                }
                return w;
            }
        }

        /// <summary>
        /// האם להציג תמונות בתצוגה חודשית.
        /// </summary>
        public bool ShowImgOnMonthly
        {
            // True only when the global parameter text is exactly "True"; the setter stores "True"
            // or "False".
            get
            {
                bool bRetVal;

                try
                {
                    string s = _mdb.GetParam("bShowImgOnMonthly");
                    bRetVal = true;
                    bRetVal = (s == bRetVal.ToString());
                }
                catch
                {
                    return false;
                }

                return bRetVal;
            }
            set
            {
                _mdb.SetParam("bShowImgOnMonthly", value.ToString());
            }
        }

        /// <summary>
        /// Same rule as ShowImgOnMonthly for the bDisplayResWithNoLina parameter; GetXml writes it
        /// as 1 or 0.
        /// </summary>
        public bool bDisplayResWithNoLina
        {
            get
            {
                bool bRetVal;

                try
                {
                    string s = _mdb.GetParam("bDisplayResWithNoLina");
                    bRetVal = true;
                    bRetVal = (s == bRetVal.ToString());
                }
                catch
                {
                    return false;
                }

                return bRetVal;
            }
            set
            {
                _mdb.SetParam("bDisplayResWithNoLina", value.ToString());
            }
        }

        /// <summary>
        /// "dd/MM" gives day and month as two digits each, and the "/" becomes the current
        /// culture's date separator, so day 5 of month 3 shows as 05/03 where that separator is
        /// '/'.
        /// </summary>
        public static string DDateFormat(DateTime Date)
        {
            return Date.ToString("dd/MM");
        }
    }
}
