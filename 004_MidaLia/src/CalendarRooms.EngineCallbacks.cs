/*
 * Implements the callback interfaces the room board's engines use to reach the board. These cover
 * translations and message boxes, licence and user data, the reservation menu in the second
 * browser, and moving, splitting, swapping and parking stays between rooms. Off-line work is plain
 * SQL on the local database or CDBInterface's *_OffLine methods; on-line work calls *_OnLine
 * methods, and some callbacks then start replication. Reads of a stay go through ResLine, which
 * picks the earliest active reservation line matching a filter, and StartDates, which turns that
 * row into nights and check-in and check-out times. The vacancy and overlap checks all count
 * active line-type-0 reservations over inclusive day ranges.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;

using EldeTro;
using EZdb;
using EZMisc;
using CalvoNix;
using GalvaRix.RoomsBoard;
using GarbeZa.MyClasses;

namespace MidaLia
{
    /// <summary>
    /// What the room board's engines (GalvaRix.RoomsBoard: DragCell, RoomStatus, BlockRoom,
    /// DynamicCheckInOutDayUse, BezeqAlarmSystem) call back on the board: messages, the room of the
    /// reservation menu (divResButtons), and the moves of stays between rooms, made on the local
    /// database (CDBInterface's *_OffLine) or through the central server (*_OnLine).
    /// </summary>
    public partial class CalendarRooms : Form, IDragCell, IChangeRoomStatus, IBrainUser, IBlockRoom, IDynamicCheckInOutDayUse, IRoomingListLine, IBezeqAlarmSystem
    {
        /// <summary>
        /// Reloads the calendar with both flags false. The callbacks below call it to redraw after
        /// rooms change.
        /// </summary>
        private void LoadCal()
        {
            LoadCal(false, false);
        }

        /// <summary>The day-use, rooming-list and alarm calls are GarbeZa.CData's, on this board's token and database.</summary>
        private GarbeZa.CData DayUse
        {
            // Builds a new CData on every read, so no state carries over between calls. Each
            // instance gets the board's current database, service and token.
            get { return new GarbeZa.CData() { Db = _mdb, Service = _Service, Token = _Token }; }
        }

        #region IBrainUser, IBlockRoom

        public string Translate(string Text)
        {
            return _mdb.Translate(Text, _Token.eLang);
        }

        /// <summary>A system message by its number.</summary>
        public string Translate(int Msg)
        {
            // Message numbers go through _mdb.Msg, not Translate.
            return _mdb.Msg(Msg, _Token.eLang);
        }

        /// <summary>
        /// Same value as LicenseType below; both read the token's licence type.
        /// </summary>
        public int License { get { return _Token.iLicenseType; } }

        public AppMode AppMode { get { return _Token.eAppMode; } }

        /// <summary>The room a stay is blocked into: a pick from the item's rooms (type;room), or Item1 false when none is picked.</summary>
        public System.Tuple<bool, int, short> SelectRoom(BlockRoom BlockRoom)
        {
            // Picks among the rooms of the blocked stay's item, not necessarily the board's
            // current item.
            return Form1.SelectRoom(this, _Token, _mdb, BlockRoom.ItemId);
        }

        public bool YesNo(string Question)
        {
            return CMsg.Show(_Token, Question, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.OK;
        }

        public void Replicate()
        {
            // Hands replication of the token's data to CDoRepl.
            CDoRepl.ReplOnDiferentThread(_Token);
        }

        public void Alert(string Alert)
        {
            CMsg.Show(_Token, Alert, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }

        #endregion

        #region IDynamicCheckInOutDayUse, IRoomingListLine, IBezeqAlarmSystem

        /// <summary>
        /// The board's own item, as opposed to the ItemId arguments the engines pass in.
        /// </summary>
        public short ItemId { get { return _Token.iItemId; } }

        public CItem Item(short ItemId)
        {
            return _Token.GetItem(ItemId);
        }

        public System.Tuple<bool, decimal, DateTime, DateTime> ShowDayUseCheckOutDialog(short ItemId, int SubItemId, DateTime CheckIn, DateTime CheckOut, decimal FullPrice)
        {
            // This method and the ones below in this region forward their arguments unchanged to a
            // fresh CData (see DayUse).
            return DayUse.ShowDayUseCheckOutDialog(ItemId, SubItemId, CheckIn, CheckOut, FullPrice);
        }

        public int CurrentUserId { get { return _Token.iCurrUserId; } }

        public bool UpdateOrderTotal(short ItemId, int OrderId, eOrderLineType_t eLineType)
        {
            return DayUse.UpdateOrderTotal(ItemId, OrderId, eLineType);
        }

        public void Checkout(short ItemId, int OrderId, short LineType, int ResLineId, bool Coupon, bool CouponRecieved)
        {
            DayUse.Checkout(ItemId, OrderId, LineType, ResLineId, Coupon, CouponRecieved);
        }

        public void ReplOnDiferentThread()
        {
            DayUse.ReplOnDiferentThread();
        }

        public string AccessCodingSystem()
        {
            return DayUse.AccessCodingSystem();
        }

        public void ReplOneTbl_OnDiferentThread()
        {
            DayUse.ReplOneTbl_OnDiferentThread();
        }

        public void ShowFatalError()
        {
            DayUse.ShowFatalError();
        }

        public bool ResLinesHistory_InsertBaseLine(short iItemId, int iLineId)
        {
            return DayUse.ResLinesHistory_InsertBaseLine(iItemId, iLineId);
        }

        public bool ResLinesHistory_Log(short iItemId, int iLineId, int iColsChanged, string sHistoryValue)
        {
            return DayUse.ResLinesHistory_Log(iItemId, iLineId, iColsChanged, sHistoryValue);
        }

        public int LicenseType { get { return _Token.iLicenseType; } }

        public bool UpdateBezeqAlarmSystem(short ItemId, string RoomName, string Status)
        {
            return DayUse.UpdateBezeqAlarmSystem(ItemId, RoomName, Status);
        }

        public void ShowBezeqError()
        {
            DayUse.ShowBezeqError();
        }

        #endregion

        #region IChangeRoomStatus: the room of the reservation menu (divResButtons) and the status chosen in it

        public EldeTro.eUserPermission_t UserPermission { get { return _Settings.Token.eUserPermission; } }

        /// <summary>
        /// Explicit implementation: IChangeRoomStatus sees the permission as RalteRia's enum,
        /// converted through its int value. The two enums must therefore keep the same numbering.
        /// </summary>
        RalteRia.Data.Types.eUserPermission_t IChangeRoomStatus.UserPermission
        {
            get { return (RalteRia.Data.Types.eUserPermission_t)(int)_Settings.Token.eUserPermission; }
        }

        /// <summary>An attribute of the reservation menu; "" when the page has none.</summary>
        private string ResButtons(string sAttribute)
        {
            // Reads the menu from the second browser's page. A page not loaded yet, or one without
            // the div, gives "" for every attribute.
            HtmlElement hf = webBrowser2.Document == null ? null : webBrowser2.Document.GetElementById("divResButtons");
            return hf == null ? "" : hf.GetAttribute(sAttribute);
        }

        /// <summary>
        /// Empty or unparsable text gives 0, so every Room* property below reads 0 when the menu is
        /// missing.
        /// </summary>
        private static short ToShort(string s) { short i; return short.TryParse(s, out i) ? i : (short)0; }
        private static int ToInt(string s) { int i; return int.TryParse(s, out i) ? i : 0; }

        public short NewStatus
        {
            get
            {
                // The status chosen in the menu's drop-down, or 0 when the drop-down is missing or
                // its value is not a number.
                HtmlElement he = webBrowser2.Document == null ? null : webBrowser2.Document.GetElementById("ddliRoomStatus");
                return he == null ? (short)0 : ToShort(he.GetAttribute("value"));
            }
        }

        public void HideDivResButtons()
        {
            HtmlElement hf = webBrowser2.Document == null ? null : webBrowser2.Document.GetElementById("divResButtons");
            // Hides the menu by turning block into none inside its style string. A style without
            // block is left unchanged.
            if (hf != null && hf.Style != null)
                hf.Style = hf.Style.Replace("block", "none");
        }

        public short RoomItemId { get { return ToShort(ResButtons("iItemId")); } }
        public int RoomSubItemId { get { return ToInt(ResButtons("iSubItemId")); } }
        public int RoomOrderId { get { return ToInt(ResButtons("iOrderId")); } }
        public DateTime RoomDate
        {
            get
            {
                DateTime dt;
                // Falls back to the board's current date when the attribute is missing or not a
                // date.
                return DateTime.TryParse(ResButtons("dtDate"), out dt) ? dt : _dtDate;
            }
        }
        public short RoomId { get { return ToShort(ResButtons("iRoomId")); } }
        public int RoomResLineId { get { return ToInt(ResButtons("iResLineId")); } }
        /// <summary>
        /// Accepts "1" or "true" in any casing. Anything else, including a missing menu, reads as
        /// unpaid.
        /// </summary>
        public bool RoomPaid { get { return ResButtons("bPaid") == "1" || ResButtons("bPaid").ToLower() == "true"; } }
        public short RoomStatus { get { return ToShort(ResButtons("iRoomStatus")); } }
        public int RoomReservationsLineId { get { return ToInt(ResButtons("iReservationsLineId")); } }

        /// <summary>When the order has more rooms: 1 this room only, 2 all its rooms, 0 cancel.</summary>
        public int UpdateAllRooms
        {
            // The % 3 maps a result of 3 to 0 and leaves 0, 1 and 2 unchanged.
            get { return CMsg.ShowOptions3(this, _Token, _mdb.Translate("This room", _Token.eLang), _mdb.Translate("All rooms", _Token.eLang), _mdb.Translate("Cancel", _Token.eLang)) % 3; }
        }

        public void Error(string Information)
        {
            CMsg.Show(_Token, Information, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public void ReplOneTbl_OnDiferentThread(string Tbl)
        {
            // Replicates one table, passing a time two minutes before now.
            CDoRepl.ReplOneTbl_OnDiferentThread(_Token, Tbl, DateTime.Now.AddMinutes(-2));
        }

        public void UpdateMemoryStatus(short ItemId, int ReservationsLineId, short RoomStatus)
        {
            // Updates only the cached calendar line; the database is not written here. A missing
            // cache or an unmatched line does nothing.
            if (_InMemoryList == null)
                return;
            CCalendarRooms_InMemoryList_Line line = _InMemoryList.GetLine(ItemId, ReservationsLineId);
            if (line != null)
                line.iRoomStatus = RoomStatus;
        }

        public void ShowError(int Error)
        {
            CMsg.Show(_Token, _mdb.Msg(Error, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public bool DayUseCheckOutMsg(short ItemId, int SubItemId, DateTime RealCheckIn, DateTime CheckOut, decimal FullPrice)
        {
            // Keeps only whether the dialog was confirmed (Item1). The price and times it returns
            // are dropped.
            return ShowDayUseCheckOutDialog(ItemId, SubItemId, RealCheckIn, CheckOut, FullPrice).Item1;
        }

        /// <summary>After a status change: the reservations go to the server.</summary>
        public void FinalRoomStatusChange(short ItemId, int OrderId, int ResLineId, short RoomStatus, int ReservationsLineId)
        {
            // Off-line boards keep the change local; only on-line boards send the Reservations
            // table.
            if (_Token.eAppMode == AppMode.OnLine)
                ReplOneTbl_OnDiferentThread("Reservations");
        }

        #endregion

        #region IDragCell: moving stays between rooms

        public BCDBInterface Data { get { return _DBInterface; } }

        public bool IsOffline { get { return _Token.eAppMode == AppMode.OffLine; } }

        public bool IsDormatory(int SubItemId)
        {
            // bDorm comes back as text, and "1" or "true" in any casing counts as a dormitory. An
            // unknown room type or a null value gives false.
            return _mdb.ExecuteScaler("select bDorm from SubItems where iItemId = @iItemId and iSubItemId = @iSubItemId",
                new EzSqlParam[] { new EzSqlParam(SqlDbType.SmallInt, _Token.iItemId, "@iItemId"), new EzSqlParam(SqlDbType.Int, SubItemId, "@iSubItemId") }) is string s
                && (s == "1" || s.ToLower() == "true");
        }

        /// <summary>An active reservation line, or null.</summary>
        private DataRow ResLine(short ItemId, string sWhere, params object[] aNameValue)
        {
            // aNameValue holds name-value pairs. ("@iOrderId", 5, "@iResLineId", 2) has 4 entries,
            // so the array gets 3 parameters with @iItemId first. Every value is sent as Int.
            EzSqlParam[] a = new EzSqlParam[aNameValue.Length / 2 + 1];
            a[0] = new EzSqlParam(SqlDbType.SmallInt, ItemId, "@iItemId");
            for (int i = 0; i < aNameValue.Length; i += 2)
                a[i / 2 + 1] = new EzSqlParam(SqlDbType.Int, aNameValue[i + 1], (string)aNameValue[i]);
            // Only active lines (iLineStatus 1) are read, joined to their order for its check-in
            // and check-out times. sWhere goes into the SQL text as is, so callers pass only fixed
            // text and keep values in parameters.
            DataSet ds = _mdb.Fill("select R.*, ifnull(O.sCheckInTime, '') as sOrderCheckInTime, ifnull(O.sCheckOutTime, '') as sOrderCheckOutTime from Reservations R"
                + " inner join Orders O on O.iItemId = R.iItemId and O.iOrderId = R.iOrderId and O.iLineType = R.iLineType"
                + " where R.iItemId = @iItemId and R.iLineStatus = 1 and " + sWhere + " order by R.dtStart", a);
            // When several lines match, the earliest-starting one wins; no match gives null.
            return ds == null || ds.Tables[0].Rows.Count == 0 ? null : ds.Tables[0].Rows[0];
        }

        /// <summary>(line id, first night, last night, connected rooms, check-in time, check-out time) of a line.</summary>
        private System.Tuple<int, DateTime, DateTime, bool, DateTime, DateTime> StartDates(DataRow dr)
        {
            // Null in gives null out, so callers must check before reading the tuple.
            if (dr == null)
                return null;
            DateTime dtStart = Convert.ToDateTime(dr["dtStart"]).Date;
            DateTime dtEnd = Convert.ToDateTime(dr["dtEnd"]).Date;
            // A line whose end is before its start is read as a one-night stay.
            if (dtEnd < dtStart)
                dtEnd = dtStart;
            TimeSpan tsIn, tsOut;
            // The line's own time wins, then the order's; an empty string falls through to the
            // next source.
            string sIn = dr["sCheckInTime"].ToString().Length > 0 ? dr["sCheckInTime"].ToString() : dr["sOrderCheckInTime"].ToString();
            string sOut = dr["sCheckOutTime"].ToString().Length > 0 ? dr["sCheckOutTime"].ToString() : dr["sOrderCheckOutTime"].ToString();
            // Last comes the item's CheckInTime or CheckOutTime parameter. If that fails to parse
            // too, the time stays zero, that is, midnight.
            if (!TimeSpan.TryParse(sIn, out tsIn)) TimeSpan.TryParse(_mdb.GetParam(_Token.iItemId, "CheckInTime") ?? "", out tsIn);
            if (!TimeSpan.TryParse(sOut, out tsOut)) TimeSpan.TryParse(_mdb.GetParam(_Token.iItemId, "CheckOutTime") ?? "", out tsOut);
            // A room with a son room (iSonRoomId above 0) is reported as connected.
            string sSon = _mdb.ExecuteScaler("select iSonRoomId from TblSIRoomsNames where iItemId = @iItemId and iRoomId = @iRoomId",
                new EzSqlParam[] { new EzSqlParam(SqlDbType.SmallInt, Convert.ToInt16(dr["iItemId"]), "@iItemId"), new EzSqlParam(SqlDbType.Int, Convert.ToInt32(dr["iRoomId"]), "@iRoomId") });
            // Item6 is the morning after the last night. For example, dtStart on day 10 and dtEnd
            // on day 12 with an 11:00 check-out give Item6 on day 13 at 11:00, and Item5 on day 10
            // at the check-in time.
            return new System.Tuple<int, DateTime, DateTime, bool, DateTime, DateTime>(Convert.ToInt32(dr["iLineId"]), dtStart, dtEnd, ToInt(sSon) > 0, dtStart + tsIn, dtEnd.AddDays(1) + tsOut);
        }

        public System.Tuple<int, DateTime, DateTime, bool, DateTime, DateTime> RoomStartDates(short ItemId, int ReservationsLineId)
        {
            // Looks the line up by its line id; gives null when the line is not active.
            return StartDates(ResLine(ItemId, "R.iLineId = @iLineId", "@iLineId", ReservationsLineId));
        }

        public System.Tuple<int, DateTime, DateTime, bool, DateTime, DateTime> RoomStartDates(short ItemId, int OrderId, int ResLineId)
        {
            return StartDates(ResLine(ItemId, "R.iOrderId = @iOrderId and R.iResLineId = @iResLineId", "@iOrderId", OrderId, "@iResLineId", ResLineId));
        }

        public bool HasMeals(short ItemId, int OrderId, short ResLineId, bool InResOnly)
        {
            // InResOnly sends 0 as the room line, so only meals of the order that are not tied to
            // a room are counted. Otherwise only meals of this room line are counted.
            return ToInt(_mdb.ExecuteScaler("select count(*) from AddsMealsTiming where iItemId = @iItemId and iOrderId = @iOrderId and iLineStatus = 1 and iResLineId = @iResLineId",
                new EzSqlParam[] { new EzSqlParam(SqlDbType.SmallInt, ItemId, "@iItemId"), new EzSqlParam(SqlDbType.Int, OrderId, "@iOrderId"), new EzSqlParam(SqlDbType.Int, InResOnly ? 0 : (int)ResLineId, "@iResLineId") })) > 0;
        }

        /// <summary>Booked activities of the stay: of its room's extras (InRoomOnly) or of the order's (InResOnly), or both.</summary>
        public bool HasActivities(short ItemId, int OrderId, short ResLineId, bool InRoomOnly, bool InResOnly)
        {
            string sSQL = "select count(*) from Activities ACT inner join Adds A on A.iItemId = ACT.iItemId and A.iLineId = ACT.iAddsLineId"
                + " where A.iItemId = @iItemId and A.iOrderId = @iOrderId and A.iLineStatus = 1 and ifnull(ACT.iStatus, 0) > 0";
            // InRoomOnly wins when both flags are set. With neither, every active booked activity
            // of the order counts. Only activities with a status above 0 are counted.
            if (InRoomOnly)
                sSQL += " and A.iResLineId = @iResLineId";
            else if (InResOnly)
                sSQL += " and ifnull(A.iResLineId, 0) = 0";
            return ToInt(_mdb.ExecuteScaler(sSQL, new EzSqlParam[] { new EzSqlParam(SqlDbType.SmallInt, ItemId, "@iItemId"), new EzSqlParam(SqlDbType.Int, OrderId, "@iOrderId"), new EzSqlParam(SqlDbType.Int, (int)ResLineId, "@iResLineId") })) > 0;
        }

        public int SplitRoomLocal(short ItemId, int OrderId, int SubItemId, short ResLineId, DateTime Start, short Nights, short RoomId, DateTime Split)
        {
            // Off-line split on the local database. Nights comes before RoomId here but after it
            // in SplitRoom.
            return Data.SplitRoom_OffLine(ItemId, OrderId, SubItemId, ResLineId, Start, Nights, RoomId, Split);
        }

        public int SplitRoom(short ResItemId, int ReservationsLineId, int OrderId, int SubItemId, short ResLineId, DateTime Start, short RoomId, short Nights, DateTime Split)
        {
            // On-line split under the current user, always as a Reservation line.
            return Data.SplitRoom_OnLine(ResItemId, ReservationsLineId, _Token.iCurrUserId, (short)eOrderLineType_t.Reservation, OrderId, SubItemId, ResLineId, Start, RoomId, Nights, Split);
        }

        /// <summary>The split of SplitRoom, made only while the item's rooms hold no two stays at once.</summary>
        public int IntegritySplitRoom(short ResItemId, int ReservationsLineId, int OrderId, int SubItemId, short ResLineId, DateTime Start, short RoomId, short Nights, DateTime Split)
        {
            // Returns 0 without splitting while any room of the item already holds overlapping
            // stays, so a split never starts from a double booking.
            if (!ResIntegrityOk(ResItemId))
                return 0;
            return SplitRoom(ResItemId, ReservationsLineId, OrderId, SubItemId, ResLineId, Start, RoomId, Nights, Split);
        }

        public System.Tuple<short, int> MoveRoom(short ItemId, int LineId, int OrderId, int SubItemId1, DateTime DragStart1, int SubItemId2, short RoomId, DateTime DropStart2, short Nights)
        {
            // This overload sends 0 as the room line id. The item id is returned alongside the
            // move's result.
            return new System.Tuple<short, int>(ItemId, Data.MoveRoom_OffLine(ItemId, LineId, OrderId, SubItemId1, 0, DragStart1, SubItemId2, RoomId, DropStart2, Nights, true));
        }

        public System.Tuple<short, int> MoveRoom(short ItemId, int LineId, int OrderId, int SubItemId1, short ResLineId, DateTime Start1, int SubItemId2, short RoomId, DateTime Start2, short Nights)
        {
            return new System.Tuple<short, int>(ItemId, Data.MoveRoom_OffLine(ItemId, LineId, OrderId, SubItemId1, ResLineId, Start1, SubItemId2, RoomId, Start2, Nights, true));
        }

        /// <summary>Takes the stay out of its room (room 0, the parking row).</summary>
        public int ParkRoomLocal(short ItemId, int LineId)
        {
            // Room 0 is the parking row, and dtRepl is set to the current time. Returns the line
            // id on success and 0 otherwise.
            return _mdb.ExecuteSQL("update Reservations set iRoomId = 0, dtRepl = @dtNow where iItemId = @iItemId and iLineId = @iLineId",
                new EzSqlParam[] { new EzSqlParam(SqlDbType.DateTime, DateTime.Now, "@dtNow"), new EzSqlParam(SqlDbType.SmallInt, ItemId, "@iItemId"), new EzSqlParam(SqlDbType.Int, LineId, "@iLineId") }) ? LineId : 0;
        }

        /// <summary>ParkRoomLocal through the central server: the line moves to room 0 on its own dates.</summary>
        public int ParkRoom(short ItemId, int LineId)
        {
            // Reads the line first to keep its room type and dates. A missing or inactive line
            // gives 0.
            DataRow dr = ResLine(ItemId, "R.iLineId = @iLineId", "@iLineId", LineId);
            if (dr == null)
                return 0;
            System.Tuple<int, DateTime, DateTime, bool, DateTime, DateTime> t = StartDates(dr);
            // The night count includes the last night: a first night on day 10 and a last night on
            // day 12 give 3.
            return Data.MoveRoom_OnLine(ItemId, _Token.iCurrUserId, LineId, Convert.ToInt32(dr["iSubItemId"]), 0, t.Item2, Convert.ToInt16((t.Item3 - t.Item2).Days + 1), true);
        }

        public void InMemoryParkRoom(short ItemId, int ReservationsLineId)
        {
            if (_InMemoryList == null)
                return;
            // Changes only the cache, like UpdateMemoryStatus.
            CCalendarRooms_InMemoryList_Line line = _InMemoryList.GetLine(ItemId, ReservationsLineId);
            if (line != null)
                line.i_RoomId = 0;
        }

        public void SchedAutoRoomCleanings(short ItemId, int LineId)
        {
            // Always runs off-line, whatever the app mode.
            Data.SchedAutoRoomCleanings_OffLine(ItemId, LineId);
        }

        /// <summary>True while no room of the item holds two active stays on the same night.</summary>
        public bool ResIntegrityOk(short ItemId)
        {
            // The self-join with R2.iLineId > R1.iLineId counts each overlapping pair once and
            // never a line against itself. Two ranges touch when each starts on or before the
            // other's end, so sharing a single day counts as a clash. Parked lines (room 0) and
            // lines with reversed dates are left out.
            return ToInt(_mdb.ExecuteScaler("select count(*) from Reservations R1 inner join Reservations R2 on R2.iItemId = R1.iItemId and R2.iRoomId = R1.iRoomId and R2.iLineId > R1.iLineId"
                + " where R1.iItemId = @iItemId and R1.iRoomId > 0 and R1.iLineStatus = 1 and R2.iLineStatus = 1 and R1.iLineType = 0 and R2.iLineType = 0"
                + " and R1.dtEnd >= R1.dtStart and R2.dtEnd >= R2.dtStart and R1.dtStart <= R2.dtEnd and R2.dtStart <= R1.dtEnd",
                new EzSqlParam[] { new EzSqlParam(SqlDbType.SmallInt, ItemId, "@iItemId") })) == 0;
        }

        public System.Tuple<int, bool> MoveRoomByLineId(short ItemId, int LineId, int SubItemId, short RoomId, DateTime CheckIn, DateTime CheckOut)
        {
            int i = Data.MoveRoom_ByLineId2_OnLine(ItemId, _Token.iCurrUserId, LineId, SubItemId, RoomId, CheckIn, CheckOut, true);
            // Returns the server's result together with whether it is above 0.
            return new System.Tuple<int, bool>(i, i > 0);
        }

        public void DynamicCheckInOutDayUseHandle(short ItemId, int LineId, short RoomStatus, bool UpdCalendar)
        {
            // The handler gets this board as its user plus the board's data interface. The
            // calendar is reloaded only when asked.
            new DynamicCheckInOutDayUse { User = this, Data = Data }.Handle(ItemId, LineId, (eRoomReceptionStatus_t)RoomStatus);
            if (UpdCalendar)
                LoadCal();
        }

        /// <summary>NEGATIVE_INVENTORY when on some night of the range the item has no room left, else OK.</summary>
        public eOverBooking_t OverBookingStatus(short ItemId, DateTime Start, short Nights)
        {
            // Total rooms of the visible room types. With none, the total is 0 and every night
            // reads as overbooked.
            int iRooms = ToInt(_mdb.ExecuteScaler("select sum(iQty) from SubItems where iItemId = @iItemId and ifnull(bHide, 0) = 0",
                new EzSqlParam[] { new EzSqlParam(SqlDbType.SmallInt, ItemId, "@iItemId") }));
            // At least one night is checked, even when Nights is 0.
            for (int i = 0; i < Math.Max((int)Nights, 1); i++)
            {
                // Counts active lines of real orders (order id above 0, status above 0 or null)
                // that cover the night. The night is sent as yyyy-MM-dd text to compare with
                // date().
                int iTaken = ToInt(_mdb.ExecuteScaler("select count(*) from Reservations R inner join Orders O on O.iItemId = R.iItemId and O.iOrderId = R.iOrderId and O.iLineType = R.iLineType"
                    + " where R.iItemId = @iItemId and R.iLineStatus = 1 and O.iLineType = 0 and O.iOrderId > 0 and ifnull(O.iStatus, 1) > 0 and date(R.dtStart) <= @dtDate and date(R.dtEnd) >= @dtDate",
                    new EzSqlParam[] { new EzSqlParam(SqlDbType.SmallInt, ItemId, "@iItemId"), new EzSqlParam(SqlDbType.NVarChar, Start.Date.AddDays(i).ToString("yyyy-MM-dd"), "@dtDate") }));
                // With 10 rooms, a night covered by 10 lines already returns NEGATIVE_INVENTORY.
                // The first full night ends the loop.
                if (iTaken >= iRooms)
                    return eOverBooking_t.NEGATIVE_INVENTORY;
            }
            return eOverBooking_t.OK;
        }

        /// <summary>The room type with each of its rooms marked vacant or not for the nights the stay is dropped on.</summary>
        public CSubItem SubItem(short ItemId, int LineId, int OrderId, DateTime DropStart, short Nights, int SubItemId)
        {
            // The type name comes from the board's loaded list, or "" when that list is not loaded
            // or lacks the type.
            CSubItemDetails si = _lstSubItems == null ? null : _lstSubItems.GetSI(SubItemId);
            CSubItem o = new CSubItem { iItemId = ItemId, iSubItemId = SubItemId, sName = si == null ? "" : si.sName };
            o.dicRooms = new System.Collections.Generic.Dictionary<short, EldeTro.CRoom>();
            DataSet ds = _mdb.Fill("select iRoomId, sRoomName from TblSIRoomsNames where iItemId = @iItemId and iSubItemId = @iSubItemId order by iSort, iRoomId",
                new EzSqlParam[] { new EzSqlParam(SqlDbType.SmallInt, ItemId, "@iItemId"), new EzSqlParam(SqlDbType.Int, SubItemId, "@iSubItemId") });
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                short iRoomId = Convert.ToInt16(dr["iRoomId"]);
                // The dragged line is left out of the check, so its own current room does not
                // count as taken.
                o.dicRooms[iRoomId] = new EldeTro.CRoom { iRoomId = iRoomId, iSubItemId = SubItemId, sRoomName = dr["sRoomName"].ToString(), bVacancy = IsVavcant(ItemId, LineId, SubItemId, DropStart, Nights, iRoomId) };
            }
            return o;
        }

        public EldeTro.CRoom GetRoom(short ItemId, int SubItemId, short RoomId)
        {
            // Falls back to a bare room with only its type and room ids set when the board has not
            // loaded that room.
            return _RoomCal.Rooms.Values.FirstOrDefault(r => r.iItemId == ItemId && r.iSubItemId == SubItemId && r.iRoomId == RoomId)
                ?? new EldeTro.CRoom { iRoomId = RoomId, iSubItemId = SubItemId };
        }

        public int TryMergeRoom(short ItemId, int LineId)
        {
            return Data.TryMergeRoom_OffLine(ItemId, LineId);
        }

        public void UpdReservationTryMergeRoom(short ItemId, int LineId, bool Repl)
        {
            // Merges on the server, then replicates only when asked.
            Data.UpdReservation_TryMergeRoom_OnLine(ItemId, _Token.iCurrUserId, (short)eOrderLineType_t.Reservation, LineId);
            if (Repl)
                ReplOnDiferentThread();
        }

        /// <summary>Swaps the rooms (and room types) of two lines, keeping their dates.</summary>
        private int SwapRooms(short ItemId1, int LineId1, short ItemId2, int LineId2)
        {
            // Both rows are read before any update, so each line gets the other's original room
            // and type.
            DataRow dr1 = ResLine(ItemId1, "R.iLineId = @iLineId", "@iLineId", LineId1);
            DataRow dr2 = ResLine(ItemId2, "R.iLineId = @iLineId", "@iLineId", LineId2);
            if (dr1 == null || dr2 == null)
                return 0;
            string sSQL = "update Reservations set iSubItemId = @iSubItemId, iRoomId = @iRoomId, dtRepl = @dtNow where iItemId = @iItemId and iLineId = @iLineId";
            bool b = _mdb.ExecuteSQL(sSQL, new EzSqlParam[] { new EzSqlParam(SqlDbType.Int, dr2["iSubItemId"], "@iSubItemId"), new EzSqlParam(SqlDbType.Int, dr2["iRoomId"], "@iRoomId"),
                new EzSqlParam(SqlDbType.DateTime, DateTime.Now, "@dtNow"), new EzSqlParam(SqlDbType.SmallInt, ItemId1, "@iItemId"), new EzSqlParam(SqlDbType.Int, LineId1, "@iLineId") });
            // The second update runs only when the first succeeded, and the result is 1 only when
            // both did.
            b = b && _mdb.ExecuteSQL(sSQL, new EzSqlParam[] { new EzSqlParam(SqlDbType.Int, dr1["iSubItemId"], "@iSubItemId"), new EzSqlParam(SqlDbType.Int, dr1["iRoomId"], "@iRoomId"),
                new EzSqlParam(SqlDbType.DateTime, DateTime.Now, "@dtNow"), new EzSqlParam(SqlDbType.SmallInt, ItemId2, "@iItemId"), new EzSqlParam(SqlDbType.Int, LineId2, "@iLineId") });
            return b ? 1 : 0;
        }

        private int LineOf(short ItemId, int OrderId, int SubItemId, short ResLineId, short RoomId)
        {
            // Gives 0 when no active line matches; SwapRooms then finds no row and also returns 0.
            DataRow dr = ResLine(ItemId, "R.iOrderId = @iOrderId and R.iSubItemId = @iSubItemId and R.iResLineId = @iResLineId and R.iRoomId = @iRoomId",
                "@iOrderId", OrderId, "@iSubItemId", SubItemId, "@iResLineId", (int)ResLineId, "@iRoomId", (int)RoomId);
            return dr == null ? 0 : Convert.ToInt32(dr["iLineId"]);
        }

        public int ExchangeBetweenRooms(short ItemId, int OrderId1, int SubItemId1, short ResLineId1, DateTime Start1, short Nights1, short RoomId1, int OrderId2, int SubItemId2, short ResLineId2, DateTime Start2, short Nights2, short RoomId2)
        {
            // Finds both line ids from their order, type, room line and room, then swaps them.
            return SwapRooms(ItemId, LineOf(ItemId, OrderId1, SubItemId1, ResLineId1, RoomId1), ItemId, LineOf(ItemId, OrderId2, SubItemId2, ResLineId2, RoomId2));
        }

        public int ExchangeBetweenRooms(short ItemId1, short ItemId2, int LineId, int OrderId1, int SubItemId1, short ResLineId1, DateTime Start1, short Nights1, short RoomId1, int OrderId2, int SubItemId2, DateTime Start2, short Nights2, short RoomId2)
        {
            // The second line is found by order, type and room in the second item, without a room
            // line id.
            DataRow dr2 = ResLine(ItemId2, "R.iOrderId = @iOrderId and R.iSubItemId = @iSubItemId and R.iRoomId = @iRoomId", "@iOrderId", OrderId2, "@iSubItemId", SubItemId2, "@iRoomId", (int)RoomId2);
            return dr2 == null ? 0 : SwapRooms(ItemId1, LineId, ItemId2, Convert.ToInt32(dr2["iLineId"]));
        }

        public int ExchangeBetweenRooms(short ItemId, int LineId1, int LineId2)
        {
            return SwapRooms(ItemId, LineId1, ItemId, LineId2);
        }

        /// <summary>ExchangeBetweenRooms through the central server: each line moves to the other's room on its own dates.</summary>
        public int ExchangeBetweenRoomsByLineId(short ItemId, int LineId1, int LineId2)
        {
            DataRow dr1 = ResLine(ItemId, "R.iLineId = @iLineId", "@iLineId", LineId1);
            DataRow dr2 = ResLine(ItemId, "R.iLineId = @iLineId", "@iLineId", LineId2);
            if (dr1 == null || dr2 == null)
                return 0;
            System.Tuple<int, DateTime, DateTime, bool, DateTime, DateTime> t1 = StartDates(dr1), t2 = StartDates(dr2);
            int i = Data.MoveRoom_ByLineId2_OnLine(ItemId, _Token.iCurrUserId, LineId1, Convert.ToInt32(dr2["iSubItemId"]), Convert.ToInt16(dr2["iRoomId"]), t1.Item5, t1.Item6, true);
            if (i <= 0)
                return 0;
            return Data.MoveRoom_ByLineId2_OnLine(ItemId, _Token.iCurrUserId, LineId2, Convert.ToInt32(dr1["iSubItemId"]), Convert.ToInt16(dr1["iRoomId"]), t2.Item5, t2.Item6, true);
        }

        public void OnReplBroughtData()
        {
            // After replication brings data, the cache is refilled before the calendar is
            // reloaded.
            if (_InMemoryList != null)
                _InMemoryList.Fill(true);
            LoadCal();
        }

        /// <summary>The room is free for Nights nights from Start, the lines given excepted.</summary>
        private bool RoomFree(short ItemId, int SubItemId, int RoomId, DateTime Start, int Nights, int LineId1, int LineId2)
        {
            // Lines that end before they start count as one night on their start day. Days compare
            // as yyyy-MM-dd text, and the last night is Start plus max(Nights, 1) minus 1. So 3
            // nights from day 10 check days 10 to 12, and 0 nights check day 10 only.
            return ToInt(_mdb.ExecuteScaler("select count(*) from Reservations where iItemId = @iItemId and iSubItemId = @iSubItemId and iRoomId = @iRoomId and iLineStatus = 1 and iLineType = 0"
                + " and iLineId <> @iLineId1 and iLineId <> @iLineId2 and date(dtStart) <= @dtLast and date(case when dtEnd < dtStart then dtStart else dtEnd end) >= @dtFirst",
                new EzSqlParam[] { new EzSqlParam(SqlDbType.SmallInt, ItemId, "@iItemId"), new EzSqlParam(SqlDbType.Int, SubItemId, "@iSubItemId"), new EzSqlParam(SqlDbType.Int, RoomId, "@iRoomId"),
                    new EzSqlParam(SqlDbType.Int, LineId1, "@iLineId1"), new EzSqlParam(SqlDbType.Int, LineId2, "@iLineId2"),
                    new EzSqlParam(SqlDbType.NVarChar, Start.Date.ToString("yyyy-MM-dd"), "@dtFirst"), new EzSqlParam(SqlDbType.NVarChar, Start.Date.AddDays(Math.Max(Nights, 1) - 1).ToString("yyyy-MM-dd"), "@dtLast") })) == 0;
        }

        public bool IsVavcant(short ItemId, int LineId1, int SubItemId, DateTime Start, int Nights, int OrderId, int LineId2, int RoomId)
        {
            // Both line ids are excluded, so two stays being swapped do not block each other.
            return RoomFree(ItemId, SubItemId, RoomId, Start, Nights, LineId1, LineId2);
        }

        public bool IsVavcant(short ItemId, int LineId, int SubItemId, DateTime Start, int Nights, int RoomId)
        {
            // The one line is passed twice, so it is the only line excluded.
            return RoomFree(ItemId, SubItemId, RoomId, Start, Nights, LineId, LineId);
        }

        public bool IsVavcant(short ItemId, int LineId1, int SubItemId, DateTime Start1, DateTime Start2, int Nights, int OrderId, int LineId2, int RoomId)
        {
            // Vacancy is checked from Start2, the drop date.
            return RoomFree(ItemId, SubItemId, RoomId, Start2, Nights, LineId1, LineId2);
        }

        #endregion
    }
}
