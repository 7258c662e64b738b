/*
 * Tests that open the hotel's board screens on a fresh local database and check what each screen
 * shows. The constructor builds one hotel with two rooms of one room type, two clients, two
 * overnight stays and one day use, all dated from the Monday of the current week. Each test then
 * adds only the rows its own screen needs, opens that screen or engine, and checks its cells or
 * its XML output. The second class covers the marketing and inquiries screens on its own database
 * with one client. Every instance gets a fresh temporary folder, and Dispose deletes it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using EldeTro;
using EZdb;
using EZMisc;
using MidaLia;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>
    /// The board screens of 004 as Form1 opens them, each through its engine, on a local database
    /// made by CMdb.Upgrade4: one hotel (item 1), a room type of two rooms (101, 102), a stay of two
    /// nights from the board's Monday in room 101 (order 10), a stay arriving the Wednesday in room
    /// 102 (order 11), and a day use on the Monday in room 102 (order 12).
    /// </summary>
    public class P004_Boards : IDisposable
    {
        /// <summary>
        /// A new folder for each test instance, so tests never share a database. It ends with a
        /// separator because the token takes it as a folder to put files in.
        /// </summary>
        readonly string _sDir = Path.Combine(Path.GetTempPath(), "P004_Boards_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
        readonly CMdb _mdb;
        readonly CDBInterface _dbi;
        readonly CSettings _Settings;
        readonly DateTime _dtMonday;

        public P004_Boards()
        {
            // The token carries the data folder, the hotel (item 1) and the folder of query files.
            // It must be filled before Shared.LocalDb builds the database from it.
            CInfoToken Token = new CInfoToken();
            Token.sDataDir = _sDir;
            Token.iItemId = 1;
            Token.sQueriesDir = Shared.RepoDir("Queries");
            _mdb = Shared.LocalDb(Token);
            _dbi = new CDBInterface(_mdb);
            Shared.SignIn(Token, _mdb);
            // Item 1 is added to the token after sign-in and is its own parent. _Settings then
            // bundles the token and the database for the screens that take CSettings.
            Token.AddItem(new CItem { iItemId = 1, iParentItemId = 1, sName = "Hotel" });
            _Settings = new CSettings { Token = Token, mdb = _mdb };
            // Steps back to the Monday of the current week. For example, Sunday (0) gives (0+6)%7
            // = 6 days back, Monday (1) gives 0 and Saturday (6) gives 5.
            _dtMonday = DateTime.Today.AddDays(-(((int)DateTime.Today.DayOfWeek + 6) % 7));

            Ins("Items", "iItemId", (short)1, "iParentItemId", (short)0, "iChainStatus", 0, "sName", "Hotel", "iItemType", (short)0);
            // Room type 1 of the hotel with two rooms. Upsert_SubItem must report one row written,
            // or the rooms below would belong to nothing.
            Assert.Equal(1, _dbi.Upsert_SubItem(new CSubItemDetails { iItemId = 1, iSubItemId = 1, sName = "Double", iQty = 2, iSort = 1, iStandardPersons = 2, iMaxPersons = 3 }));
            // Rooms 101 and 102 of room type 1, each using its room number as its line id and its
            // sort order.
            foreach (short iRoomId in new short[] { 101, 102 })
                Ins("tblSIRoomsNames", "iItemId", (short)1, "iLineId", (int)iRoomId, "iRoomId", iRoomId, "iSubItemId", 1, "sRoomName", iRoomId.ToString(), "iSort", iRoomId);
            Ins("Clients", "iItemId", (short)1, "iClientId", 5, "sFullName", "Cohen", "sEMailAdd", "cohen@example.com", "bActive", true, "bNoVat", false, "iLang", (short)0, "bVIP", false);
            Ins("Clients", "iItemId", (short)1, "iClientId", 6, "sFullName", "Levi", "sEMailAdd", "levi@example.com", "bActive", true, "bNoVat", false, "iLang", (short)0, "bVIP", false);
            // Order 10 starts on the Monday in room 101 for client 5, and its end date is the
            // Tuesday.
            Stay(10, 1, 5, 101, _dtMonday, _dtMonday.AddDays(1), "", "");
            // Order 11 runs from the Wednesday (Monday + 2) to the Friday (Monday + 4) in room 102
            // for client 6.
            Stay(11, 2, 6, 102, _dtMonday.AddDays(2), _dtMonday.AddDays(4), "", "");
            // A day use ends before it starts: here 10:00 to 13:00 on the Monday.
            Stay(12, 3, 6, 102, _dtMonday, _dtMonday.AddDays(-1), "10:00", "13:00");
        }

        /// <summary>
        /// Closes the database before deleting its folder, since an open database file could block
        /// the delete. A failed delete is ignored so it cannot fail the test.
        /// </summary>
        public void Dispose()
        {
            _mdb.Dispose();
            try { Directory.Delete(_sDir, true); } catch { }
        }

        /// <summary>
        /// Writes one order and its single reservation line with the same dates, room type 1 and
        /// board base 3. The client is also the payer, and the price is 300 on both rows.
        /// </summary>
        void Stay(int iOrderId, int iLineId, int iClientId, short iRoomId, DateTime dtStart, DateTime dtEnd, string sIn, string sOut)
        {
            Ins("Orders", "iItemId", (short)1, "iOrderId", iOrderId, "iLineType", (short)0, "iClientId", iClientId, "iPayClientId", iClientId, "iParentItemId", (short)1, "iStatus", (short)1,
                "dtStart", dtStart, "dtEnd", dtEnd, "dtCreated", dtStart, "cPrice", 300m, "iCurrency", (short)0, "iRooms", (short)1);
            Ins("Reservations", "iItemId", (short)1, "iLineId", iLineId, "iOrderId", iOrderId, "iLineType", (short)0, "iResLineId", (short)1, "iSubItemId", 1, "iRoomId", iRoomId,
                "dtStart", dtStart, "dtEnd", dtEnd, "iAdults", (short)2, "iChilds", (short)0, "iInfants", (short)0, "cPrice", 300m, "iStatus", (short)1, "iLineStatus", (short)1,
                "iClientId", iClientId, "bPaid", false, "bCoupon", false, "bBlock", false, "iRoomStatus", (short)0, "iBoardBase", (short)3, "sCheckInTime", sIn, "sCheckOutTime", sOut);
        }

        /// <summary>
        /// Takes column names and values as alternating pairs, for example "iItemId", (short)1,
        /// "sName", "Hotel".
        /// </summary>
        void Ins(string sTable, params object[] a)
        {
            Shared.Ins(_mdb, sTable, a);
        }

        [Fact]
        public void RoomBoard_WeekShowsBothStaysInTheirRooms()
        {
            // The board is set to a weekly period starting on the Monday and then filled from that
            // date. The lookups below read what Fill loaded.
            CRoomCalendar Cal = new CRoomCalendar(_Settings.Token, _mdb, eRoomCalMode_t.Regular);
            Cal.Init(_dtMonday, ePeriod_t.Weekly, eRoomCalMode_t.Regular);
            Cal.Fill(_dtMonday);

            // Room 101 on the Tuesday shows order 10, and room 101 is still not vacant on the
            // Wednesday.
            Assert.Equal(10, Cal.GetCellInfo(1, 101, _dtMonday.AddDays(1)).iOrderId);
            Assert.False(Cal.GetCellInfo(1, 101, _dtMonday.AddDays(2)).bVacancy);
            // Room 102 shows order 11 on the Thursday, and on the Wednesday its cell carries
            // client 6's name.
            Assert.Equal(11, Cal.GetCellInfo(1, 102, _dtMonday.AddDays(3)).iOrderId);
            Assert.Equal("Levi", Cal.GetCellInfo(1, 102, _dtMonday.AddDays(2)).sClientName);
            // The weekly XML must include client 5's name, the guest of order 10.
            string sXml = Cal.GetXml(ePeriod_t.Weekly);
            Assert.Contains("Cohen", sXml);
        }

        [Fact]
        public void RoomBoard_DayWithACleaningOfADeletedCleanTypeShowsAllRooms()
        {
            // Order 10 asked for a cleaning of room 101 on the Monday, of a clean type no longer defined.
            Ins("CleaningsManual", "iItemId", (short)1, "iOrderId", 10, "iResLineId", 1, "iRoomId", 101, "iCleaningId", 5, "dtDate", _dtMonday, "bActive", true);
            // A daily board for the Monday with a cleaning row whose clean type 5 has no
            // definition. Both rooms must still have their cells.
            CRoomCalendar Cal = new CRoomCalendar(_Settings.Token, _mdb, eRoomCalMode_t.Regular);
            Cal.Init(_dtMonday, ePeriod_t.Daily, eRoomCalMode_t.Regular);
            Cal.Fill(_dtMonday);

            Assert.Equal(10, Cal.GetCellInfo(1, 101, _dtMonday).iOrderId);
            Assert.NotNull(Cal.GetCellInfo(1, 102, _dtMonday));
        }

        [Fact]
        public void RoomVacancy_AnOrderBeingChangedLeavesItsOwnRoomFree()
        {
            // Order 11 (room 102, Wednesday to Friday) asks again for its own dates: its own stay takes no room.
            var lst = new GalvaRix.VacancyEngine.CRoomsVacancyEngine(_dbi).Get(1, _dtMonday.AddDays(2), _dtMonday.AddDays(5), 11, 0, null);
            Assert.Equal(2, lst.Single(v => v.iSubItemId == 1).iVacancy);

            // The same engine, asked first without and then with the order to leave out.
            var Engine = new GalvaRix.VacancyEngine.CRoomsVacancyEngine(_dbi);
            // Without leaving any order out, order 11 holds room 102, so the room has 0 vacancy.
            // Leaving order 11 out gives it a vacancy of 1.
            Assert.Equal(0, Engine.Get(1, 1, _dtMonday.AddDays(2), _dtMonday.AddDays(5), 0).Rooms.Single(r => r.iPK == 102).iVacancy);
            Assert.Equal(1, Engine.Get(1, 1, _dtMonday.AddDays(2), _dtMonday.AddDays(5), 11).Rooms.Single(r => r.iPK == 102).iVacancy);
        }

        [Fact]
        public void RoomStatus_CheckInOfACancelledLineIsNotReportedAsDone()
        {
            Assert.True(_mdb.ExecuteSQL("update Reservations set iLineStatus = 0 where iLineId = 2", new EzSqlParam[0]));
            Assert.False(new GalvaRix.RoomStatus(_dbi).SetRoomReceptionStatus(1, 2, eRoomReceptionStatus_t.CheckIn));
        }

        class MealsUser : GalvaRix.RoomsBoard.IMealsPlan
        {
            public int ReservationsLineId => 1;
            public CResNightPriceList NightsPrice => null;
            public DateTime Start => DateTime.Today;
            public DateTime Checkout => DateTime.Today;
            public short ItemId => 1;
            public void SetValue(string Value) { }
            public eBoardBase_t Board => eBoardBase_t.RoomOnly;
            public eBoardBase_t RoomBoard(eBoardBase_t Board) => Board;
            public eLang_t Lang => eLang_t.Esh;
            public Tuple<CMealsPlan, byte> MealsPlan(CMealsPlan Plan) => Tuple.Create(Plan, (byte)0);
            public bool Select(GalvaRix.RoomsBoard.MealsPlan Plan) => false;
            public void Update(CMealsPlan Plan) { }
        }

        [Fact]
        public void MealsPlan_ASpecialBoardOnTheCheckoutDayCountsItsMealOfThatDay()
        {
            // Board 21: breakfast of the next day, then dinner of the same day.
            Assert.True(_mdb.SetParamLong(1, "SpecialBoards", "21#Half#HB#True#2#0^1^1~0^3^0"));
            var Line = new CMealPlanLine { eBoardBase = (eBoardBase_t)21 };
            // The plan holds one line on special board 21 and takes the stored SpecialBoards
            // parameter through Data.
            var Plan = new GalvaRix.RoomsBoard.MealsPlan { User = new MealsUser(), Data = _dbi, ThePlan = new CMealsPlan(_dbi) { lst = new System.Collections.ArrayList { Line } } };
            // k is the index of meal type (3, 0) in the plan's meal list. The first day's row must
            // count 1 adult at that index.
            int k = Plan.Meals.GetMealTypeIndex(3, 0);
            Assert.Equal(1, ((GalvaRix.CDinningRoomRpt2_Line)Plan.aDays.GetValue(0)).aaMeals[k].iAdults);
        }

        [Fact]
        public void Reception_ArrivalsOfADayAreTheStaysStartingThatDay()
        {
            // The list is read from sXml after the filter and the date are set. With filter 1 on
            // the Wednesday, it must hold order 11, which starts that day, and not order 10.
            Reception Frm = new Reception(_Settings);
            Frm.iFilter = 1;
            Frm.dtDate = _dtMonday.AddDays(2);

            XDocument Doc = XDocument.Parse(Frm.sXml);
            List<string> Orders = Doc.Descendants("iOrderId").Select(e => e.Value).Distinct().ToList();
            Assert.Contains("11", Orders);
            Assert.DoesNotContain("10", Orders);
        }

        [Fact]
        public void DayUseBoard_TheDayUseFillsItsHoursOfTheRoom()
        {
            // Sets the hotel's iStartWorkingHours parameter to 8 before the board is built.
            Ins("Params", "iItemId", (short)1, "sName", "iStartWorkingHours", "sValue", "8");
            DayUseBoard Frm = new DayUseBoard(_Settings, _mdb);
            Frm.dtDate = _dtMonday;

            // The row of room 102 must have exactly one cell for order 12. Its hour is 10, and its
            // colspan is 3 because 13:00 - 10:00 is three hours.
            XElement Room = XDocument.Parse(Frm.sXml).Descendants("Line").Single(l => (string)l.Element("iRoomId") == "102");
            XElement Cell = Room.Elements("Cell").Single(c => (string)c.Element("iOrderId") == "12");
            Assert.Equal("10", (string)Cell.Element("iHour"));
            Assert.Equal("3", (string)Cell.Element("iColspan"));
            Assert.Equal("Levi", (string)Cell.Element("sClientName"));
            // The stay of order 10 is not a day use.
            Assert.DoesNotContain(XDocument.Parse(Frm.sXml).Descendants("iOrderId"), e => e.Value == "10");
        }

        [Fact]
        public void ActivitiesBoard_DayShowsTheOneBooking()
        {
            Ins("ActivitiesTypes", "iItemId", (short)1, "iActivityId", 1, "sDesc", "Massage", "bActive", true, "iQty", 1, "iDeptId", 0, "iType", 2, "iSort", 1);
            Ins("Adds", "iItemId", (short)1, "iLineId", 1, "iOrderId", 10, "iLineType", (short)0, "iExtraId", 1, "iQty", 1, "iLineStatus", 1, "iStatus", 1,
                "dtStart", _dtMonday, "dtEnd", _dtMonday, "dtValue", _dtMonday, "iReservationLineId", 1, "dtCreated", _dtMonday, "dtUpdate", _dtMonday, "sAdds", "Massage", "dtRepl", DateTime.Now);
            Ins("Activities", "iItemId", (short)1, "iAddsLineId", 1, "iIndex", 0, "iActivityItemId", 1, "iActivityId", 1, "iQty", 1, "iStatus", 1,
                "dtStart", _dtMonday.AddHours(11), "dtEnd", _dtMonday.AddHours(12), "dtRepl", DateTime.Now);

            ActivitiesBoard Frm = new ActivitiesBoard(_Settings, _mdb);
            Frm.dtDate = _dtMonday;

            XDocument Doc = XDocument.Parse(Frm.sXml);
            Assert.Contains(Doc.Descendants("sDesc"), e => e.Value == "Massage");
            Assert.Contains(Doc.Descendants("iOrderId"), e => e.Value == "10");
        }

        [Fact]
        public void WorkersSchedulerBoard_TheWorkersShiftTakesItsHours()
        {
            // Active worker 7 has a shift from 12:00 to 14:00 on the Monday.
            Ins("ServiceWorkers", "iItemId", (short)1, "iWorkerId", 7, "sName", "Dana", "bActive", true);
            Ins("WorkersScheduler", "iItemId", (short)1, "iLineId", 1, "iWorkerId", 7, "dtStart", _dtMonday.AddHours(12), "dtEnd", _dtMonday.AddHours(14), "bActive", true);

            WorkersSchedulerBoard Frm = new WorkersSchedulerBoard(_Settings, _mdb);
            Frm.dtDate = _dtMonday;
            // After the date is set, hotel 1 and worker 7 are chosen, and sXml is read only after
            // that.
            Frm.SetWorker(1, 7);

            XDocument Doc = XDocument.Parse(Frm.sXml);
            Assert.Contains(Doc.Descendants("sName"), e => e.Value == "Dana");
            // The hour cells whose bIsEmpty is "0" are the booked ones. The shift fills 12 and 13,
            // so there are two, both dated on the Monday.
            List<XElement> Booked = Doc.Descendants("Hour").Where(h => (string)h.Element("bIsEmpty") == "0").ToList();
            Assert.Equal(2, Booked.Count);
            Assert.All(Booked, h => Assert.Equal(_dtMonday.ToShortDateString(), (string)h.Element("dtDate")));
        }

        [Fact]
        public void Lockers_TheChosenLockerAndActionAreReturned()
        {
            // Two lockers, both free. Each click passes a string of the form "kind;value". A
            // locker is chosen first, then an action, and after the action the dialog result is OK
            // with both values kept.
            var Cells = new List<Tuple<string, string>> { Tuple.Create("1", "free"), Tuple.Create("2", "free") };
            frmLockers Frm = new frmLockers(_mdb, _Settings.Token, 1, Cells, "0", "99999");
            Frm.bt_Click("Locker;1");
            Frm.bt_Click("Action;2");

            Assert.Equal(System.Windows.Forms.DialogResult.OK, Frm.DialogResult);
            Assert.Equal(1, Frm.Locker);
            Assert.Equal(2, Frm.Action);
        }

        [Fact]
        public void ClientLight_AnIdWithNoRowDropsTheHashOfTheClientBefore()
        {
            // Client 5 gets hash "H5". Setting iClientId to 99, for which no row exists, must
            // clear the hash to "" and not keep client 5's value.
            Assert.True(_mdb.ExecuteSQL("update Clients set sHashClientId = 'H5' where iClientId = 5", new EzSqlParam[0]));
            var Client = new GalvaRix.CClientLight(1, _dbi) { iClientId = 5 };
            Assert.Equal("H5", Client.sHashClientId);
            Client.iClientId = 99;
            Assert.Equal("", Client.sHashClientId);
        }

        [Fact]
        public void Crm_ByeByeListsTheGuestsLeavingToday()
        {
            // The hotel sends good-bye mails (its greeting kind 1).
            Assert.True(_mdb.ExecuteSQL("update Items set bGreet_1 = 1 where iItemId = 1", new EzSqlParam[0]));
            // The good-bye list for the Wednesday must name client 5 (order 10). It must not name
            // client 6, whose stays are order 11 arriving that day and the Monday day use.
            var Greetings = new CGreetings(new System.Windows.Forms.WebBrowser(), _mdb, _Settings);
            DataSet ds = Greetings.Byebye(false, _dtMonday.AddDays(2), 1);

            Assert.Contains(ds.Tables[0].Rows.Cast<DataRow>(), r => r["sFullName"].ToString() == "Cohen");
            Assert.DoesNotContain(ds.Tables[0].Rows.Cast<DataRow>(), r => r["sFullName"].ToString() == "Levi");
        }
    }

    /// <summary>The marketing and inquiries screens (GarbeZa.Forms), on a local database made by CMdb.Upgrade4.</summary>
    public class P004_Marketing : IDisposable
    {
        /// <summary>
        /// A separate folder and database for each test instance. The only data is client 5,
        /// inserted in the constructor.
        /// </summary>
        readonly string _sDir = Path.Combine(Path.GetTempPath(), "P004_Mkt_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
        readonly CMdb _mdb;

        public P004_Marketing()
        {
            _mdb = Shared.LocalDb(new CInfoToken { sDataDir = _sDir, iItemId = 1, sQueriesDir = Shared.RepoDir("Queries") });
            Assert.True(_mdb.ExecuteSQL("insert into Clients (iItemId, iClientId, sFullName) values (1, 5, 'Cohen')", new EzSqlParam[0]));
        }

        public void Dispose()
        {
            _mdb.Dispose();
            try { Directory.Delete(_sDir, true); } catch { }
        }

        [Fact]
        public void Inquiries_ListTheContactsDueThisWeekUntilClosed()
        {
            // The marketing screen of client 5 opens a contact header, and NewConnection returns
            // the header's id. AddLine adds one line to that header due in two days with the
            // summary "call back" and must succeed.
            var Mkt = new GarbeZa.Forms.Marketing(_mdb.Token, _mdb, 1) { iClientId = 5 };
            int iHeader = Mkt.NewConnection(0, "Wedding");
            Assert.True(Mkt.AddLine(iHeader, 1, DateTime.Today.AddDays(2), 3, "call back"));

            // The inquiries list from today must show client 5's name and the line's summary.
            var Inq = new GarbeZa.Forms.Inquiries(_mdb, _mdb.Token, 1);
            Inq.dtStart = DateTime.Today;
            Assert.Contains("<sFullName>Cohen</sFullName>", Inq.sXml);
            Assert.Contains("<sSummary>call back</sSummary>", Inq.sXml);

            // Closing the header from the inquiries screen must show status 255 on the marketing
            // screen once it is refreshed. After "Next", the closed contact's summary is no longer
            // listed.
            Inq.bt_Click("Close;" + iHeader);
            Mkt.RefreshDisplay();
            Assert.Contains("<iStatus>255</iStatus>", Mkt.sXml);
            Inq.bt_Click("Next");
            Assert.DoesNotContain("call back", Inq.sXml);
        }
    }
}
