/*
 * Builds a station database seeded with a spa, two activity types, two workers, two clients and
 * two orders, then checks that each activity board's XML names the right workers, hours and
 * clients, and that the order form's events open the right dialogs. The constructor signs in and
 * seeds the rows through Ins and Stay; every test reads or changes those same rows and gets a
 * fresh database, since xUnit constructs the class anew for each test. Modal dialogs raised by the
 * events are closed from an Application.Idle handler so the calls return.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using EldeTro;
using EZdb;
using EZMisc;
using MidaLia;
using MidaLia.Forms;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>
    /// The activity boards and the client names of the boards, each through its own XML builder, on
    /// the rows a station holds as the job runs seed them (no creation dates on the extras, no parent
    /// item on the orders): a spa with Massage and Sauna, workers Noa and Avi, order 1001 of Ruth
    /// Cohen (room 101) with a massage by Noa at 11:00 and a sauna by Avi at 14:00, and a day use,
    /// order 2001 of Dan Levi in room 102 from 10:00 to 14:00; all tomorrow, so the activities are
    /// still due.
    /// </summary>
    public class P004_ActivityBoards : IDisposable
    {
        /// <summary>
        /// A per-instance temp directory keeps each test's database apart; Dispose removes it.
        /// </summary>
        readonly string _sDir = Path.Combine(Path.GetTempPath(), "P004_ActivityBoards_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
        readonly CInfoToken _Token;
        readonly CMdb _mdb;
        readonly CSettings _Settings;
        /// <summary>
        /// Tomorrow, at midnight, is the base every seeded start and end is an offset of.
        /// </summary>
        readonly DateTime _dt = DateTime.Today.AddDays(1);

        public P004_ActivityBoards()
        {
            _Token = new CInfoToken { sDataDir = _sDir, iItemId = 1 };
            // The query files are read from the repository's Queries folder.
            _Token.sQueriesDir = Shared.RepoDir("Queries");
            _mdb = Shared.LocalDb(_Token);
            Shared.SignIn(_Token, _mdb);
            _Token.AddItem(new CItem { iItemId = 1, iParentItemId = 1, sName = "Hotel" });
            _Settings = new CSettings { Token = _Token, mdb = _mdb };

            Ins("Items", "iItemId", (short)1, "iParentItemId", (short)1, "sName", "Hotel");
            // Two rooms, named 101 and 102 from 100 plus the loop index.
            Ins("SubItems", "iItemId", (short)1, "iSubItemId", 1, "sName", "Double", "iQty", (short)2, "iSort", (short)1);
            for (short i = 1; i <= 2; i++)
                Ins("tblSIRoomsNames", "iItemId", (short)1, "iLineId", (int)i, "iRoomId", i, "iSubItemId", 1, "sRoomName", (100 + i).ToString(), "iSort", i);
            Ins("ExtrasDepartments", "iItemId", (short)1, "iDeptId", (short)1, "sDesc", "Spa", "bActive", true, "iSort", (short)1);
            string[] asActv = { "Massage", "Sauna" }, asWorker = { "Noa", "Avi" };
            for (int i = 1; i <= 2; i++)
            {
                // Activity i is joined to extra 9 + i, so activity 1 is extra 10 and activity 2 is
                // extra 11, and worker i is the worker of activity i.
                Ins("ActivitiesTypes", "iItemId", (short)1, "iActivityId", i, "sDesc", asActv[i - 1], "iDeptId", (short)1, "iQty", 2, "iSort", i, "bActive", true, "iType", (short)0);
                Ins("ServiceWorkers", "iItemId", (short)1, "iWorkerId", i, "sName", asWorker[i - 1], "iWorkerType", 1, "bActive", true, "sColor", "#ff8080");
                Ins("ItemExtrasPriceList", "iItemId", (short)1, "iExtraId", 9 + i, "sDesc", asActv[i - 1], "cPrice", 100m, "bActive", true, "bIsActivity", true, "bTiming", true, "iDeptId", (short)1);
                Ins("ActivitiesJoinExtras", "iItemId", (short)1, "iActivityItemId", (short)1, "iActivityId", i, "iExtraItemId", (short)1, "iExtraId", 9 + i, "bStatus", true);
                Ins("Clients", "iItemId", (short)1, "iClientId", i, "sFullName", i == 1 ? "Ruth Cohen" : "Dan Levi", "bActive", true, "iStatus", (short)1);
            }
            // Order 1001 ends the day after the base date with no check-in time; order 2001 ends
            // the day before it starts, which with a check-in time makes it a day use.
            Stay(1001, 1, 1, 1, _dt.AddDays(1), "");
            Stay(2001, 2, 2, 2, _dt.AddDays(-1), "10:00");
            for (int i = 1; i <= 2; i++)
            {
                // Activity 1 runs from 11:00 for 60 minutes and activity 2 from 14:00 for 30
                // minutes; both belong to order 1001.
                DateTime dtStart = _dt.AddHours(i == 1 ? 11 : 14);
                Ins("Adds", "iItemId", (short)1, "iLineId", i, "iOrderId", 1001, "iLineType", (short)0, "iReservationLineId", 1, "iResLineId", (short)1, "iExtraId", 9 + i,
                    "iQty", 1, "iStatus", (short)1, "iLineStatus", (short)1, "cPrice", 100m, "dtValue", _dt, "dtStart", _dt, "dtRepl", DateTime.Now);
                Ins("Activities", "iItemId", (short)1, "iAddsLineId", i, "iIndex", (short)0, "iActivityItemId", (short)1, "iActivityId", i, "iWorkerId", i,
                    "dtStart", dtStart, "dtEnd", dtStart.AddMinutes(i == 1 ? 60 : 30), "iQty", 1, "iStatus", (short)1, "dtRepl", DateTime.Now);
            }
        }

        public void Dispose()
        {
            _mdb.Dispose();
            // Failures while deleting the directory are swallowed so cleanup does not fail the
            // test.
            try { Directory.Delete(_sDir, true); } catch { }
        }

        void Ins(string sTable, params object[] a)
        {
            // Arguments alternate column name and value; the column types follow the C# casts,
            // such as short for the short columns.
            Shared.Ins(_mdb, sTable, a);
        }

        /// <summary>An order of one room line; a day use ends the day before it starts, from sIn for four hours.</summary>
        void Stay(int iOrderId, int iLineId, int iClientId, short iRoomId, DateTime dtEnd, string sIn)
        {
            // An empty check-in time leaves the check-out time empty too; otherwise check-out is
            // 14:00.
            string sOut = sIn == "" ? "" : "14:00";
            Ins("Orders", "iItemId", (short)1, "iOrderId", iOrderId, "iLineType", (short)0, "iStatus", (short)1, "iLineStatus", (short)1, "iClientId", iClientId,
                "dtStart", _dt, "dtEnd", dtEnd, "iRooms", (short)1, "iAdults", (short)2, "cPrice", 300m, "dtCreated", _dt, "sCheckInTime", sIn, "sCheckOutTime", sOut, "dtRepl", DateTime.Now);
            Ins("Reservations", "iItemId", (short)1, "iLineId", iLineId, "iOrderId", iOrderId, "iLineType", (short)0, "iResLineId", (short)1, "iSubItemId", 1, "iRoomId", iRoomId,
                "dtStart", _dt, "dtEnd", dtEnd, "iLineStatus", (short)1, "iStatus", (short)1, "iAdults", (short)2, "iClientId", iClientId, "cPrice", 300m, "sCheckInTime", sIn, "sCheckOutTime", sOut);
        }

        [Fact]
        public void ActivitiesBoard_EachActivityInItsWorkersTimeCell()
        {
            ActivitiesBoard Frm = new ActivitiesBoard(_Settings, _mdb);
            Frm.dtDate = _dt;

            // Keeps only cells of order 1001 that are not marked to be skipped when the XML is
            // built, then orders them by hour so worker 1 at 11 comes before worker 2 at 14.
            var Cells = XDocument.Parse(Frm.sXml).Descendants("CActvBoardCell").Where(c => (string)c.Element("iOrderId") == "1001" && (string)c.Element("bSkipThisCellOnXmlCreate") == "0").ToList();
            Assert.Equal(new[] { "Noa 11 Ruth Cohen", "Avi 14 Ruth Cohen" }, Cells.OrderBy(c => (int)c.Element("iHour")).Select(c => c.Element("sWorkerName").Value + " " + c.Element("iHour").Value + " " + c.Element("sClientName").Value));
        }

        /// <summary>The room view's page as DragActivityCell reads it: cell "S" is Ruth Cohen's massage, dragged one cell along its row.</summary>
        class Dragger : GalvaRix.ActivitiesBoard.IDragActivityCell
        {
            public DateTime dt;
            public eUserPermission_t Permission => eUserPermission_t.Admin;
            public void showInfo(string Info) { }
            public string Translate(string Word) => Word;
            /// <summary>
            /// Fixed drop coordinates; the move target comes from Date below, which always answers
            /// 12:00 of the base date.
            /// </summary>
            public Tuple<int, int, int> DropPosition => Tuple.Create(100, 130, 960);
            public int DayWorkingEndHour => 20;
            public int DayWorkingStartHour => 8;
            public int ActvIntervalMin => 15;
            public bool Rtl => false;
            public Tuple<string, DateTime> Date(string Params, int MultiplierMinusPlus, int CellsMoved) => Tuple.Create("T", dt.AddHours(12));
            /// <summary>
            /// Every cell value asked for reads "1" except iIndex, which reads "0".
            /// </summary>
            public string CellValue(string Id, string Name) => Name == "iIndex" ? "0" : "1";
            public bool ViewByRoom => true;
            /// <summary>
            /// Source cell "S" starts at 11:00 and any other id at 12:00.
            /// </summary>
            public DateTime ActivityStart(string Id) => dt.AddHours(Id == "S" ? 11 : 12);
            public bool CheckRoomIndex(string SourceId, string TargetId) => true;
            public DateTime EndOfDay => dt.AddHours(20);
            /// <summary>
            /// Every confirmation is answered yes so Drop goes through without prompting.
            /// </summary>
            public bool ShowYesNo(int Msg) => true;
            public void ReplicateByLast() { }
            public void RefreshTheDisplay() { }
            public eLang_t Lang => eLang_t.Esh;
            public bool ShowYesNo(string Msg) => true;
            public void ShowError(int Msg) { }
            public void Replicate() { }
            public void OnReplBroughtData() { }
        }

        [Fact]
        public void DragActivityCell_OnTheRoomViewMovesABookingAlongItsRow()
        {
            // Source and target are the same cell; the new time comes from the dragger's Date
            // answer.
            var Drag = new GalvaRix.ActivitiesBoard.DragActivityCell { Dragger = new Dragger { dt = _dt }, SourceId = "S", TargetId = "S", Data = new CDBInterface(_mdb) };
            Drag.Drop();
            Assert.Equal(_dt.AddHours(12), Convert.ToDateTime(_mdb.ds("select dtStart from Activities where iAddsLineId = 1").Tables[0].Rows[0][0]));
        }

        [Fact]
        public void ActvMatrix_ABookingWithNoFreePlaceTakesNoTakenSlot()
        {
            // two places, one booking each: the third booking of 10:00 finds none free
            CActvMatrix Matrix = new CActvMatrix(8, 20, 2, 60);
            // The same 10:00 to 11:00 slot is asked for three times; the matrix set up with 2 as
            // its third argument hands out places 0 and 1 and then -1 when none is free.
            int[] aLanes = Enumerable.Range(0, 3).Select(i => Matrix.Get_and_Set_MatrixRightIndex(_dt.AddHours(10), _dt.AddHours(11), 2, 1)).ToArray();
            Assert.Equal(new[] { 0, 1, -1 }, aLanes);
        }

        [Fact]
        public void ActivityTiming_OpensWithTheOrdersActivities()
        {
            GalvaRix.ClstActivities Lst = new GalvaRix.ClstActivities(new CDBInterface(_mdb));
            // Loads the activities of item 1 and order 1001 into the list whose string form the
            // event receives.
            Assert.True(Lst.LoadFromDB(1, 1));
            string sTimings = null;
            EventHandler Close = (s, e) =>
            {
                // The timing form shows modally, so its message loop raises Idle; the handler
                // records its timings and cancels it, letting GeneralEvent_Event return.
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f is GarbeZa.Forms.ActivityTimingNew && f.Visible).ToList())
                {
                    sTimings = ((GarbeZa.Forms.ActivityTimingNew)f).TimingsAsString;
                    f.DialogResult = DialogResult.Cancel;
                }
            };
            // The handler is removed in finally so it cannot close forms in later tests.
            Application.Idle += Close;
            try
            {
                // As the order form raises it: the list, the order, its dates, the order again.
                Form1Ext.GeneralEvent_Event(null, _Settings, _Token, _mdb, "btActivityTiming", Lst.ToString() + ";1001;" + _dt.ToString("yyyy-MM-dd") + ";" + _dt.AddDays(1).ToString("yyyy-MM-dd") + ";1001");
            }
            finally
            {
                Application.Idle -= Close;
            }
            Assert.NotNull(sTimings);
            // The timings string must start with the fixed prefix and contain the 11:00 start of
            // the first activity.
            Assert.StartsWith("1%1%10%", sTimings);
            Assert.Contains("11:00", sTimings);
        }

        [Fact]
        public void CheckIn_OpensTheCardOfTheRoomsGuest()
        {
            // Dan Levi stays in the room of Ruth Cohen's order 1001.
            Assert.True(_mdb.ExecuteSQL("update Reservations set iClientId = 2 where iItemId = 1 and iOrderId = 1001"));
            int iCardClientId = 0;
            EventHandler Close = (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible).ToList())
                {
                    // Any other modal form that opens is cancelled too; only a client card records
                    // its client id.
                    if (f is GarbeZa.frmEdtClient) iCardClientId = ((GarbeZa.frmEdtClient)f).iClientId;
                    f.DialogResult = DialogResult.Cancel;
                }
            };
            Application.Idle += Close;
            try
            {
                // As a board raises it: the item, the order, its line type, the room line.
                Form1Ext.GeneralEvent_Event(null, _Settings, _Token, _mdb, "btCheckIn", "1;1001;0;1");
            }
            finally
            {
                Application.Idle -= Close;
            }
            // The card shows client 2, the client on the room line, not client 1 on order 1001.
            Assert.Equal(2, iCardClientId);
        }

        [Fact]
        public void AttractionsBoard_TheOrderOfTheDayWithItsClient()
        {
            AttractionsBoard Frm = new AttractionsBoard(_Settings, _Token, _mdb);
            Frm.dtDate = _dt;

            // Single() fails unless the board has exactly one row; only order 1001 has extras.
            XElement Row = XDocument.Parse(Frm.sXml).Descendants("Table").Single();
            Assert.Equal("1001", (string)Row.Element("iOrderId"));
            Assert.Equal("Ruth Cohen", (string)Row.Element("sFullName"));
        }

        [Fact]
        public void WorkersBoard_EachWorkersActivityInItsHour()
        {
            WorkersBoard Frm = new WorkersBoard(_Settings, _mdb, false);
            Frm.dtDate = _dt;

            // Each Table is one worker, whose Hour elements hold bookings; only those of order
            // 1001 are kept and combined into "worker hour client" strings sorted for comparison.
            var Booked = XDocument.Parse(Frm.sXml).Descendants("Table").SelectMany(t => t.Elements("Hour").Where(h => (string)h.Element("iOrderId") == "1001")
                .Select(h => t.Element("sName").Value + " " + h.Element("iHour").Value + " " + h.Element("sClientName").Value)).ToList();
            Assert.Equal(new[] { "Avi 14 Ruth Cohen", "Noa 11 Ruth Cohen" }, Booked.OrderBy(s => s));
        }

        [Fact]
        public void WorkersBoard_TheTreatmentOfAnActivityWithoutItsItemIsNamed()
        {
            // Noa's massage is a deep one, stored without its activity item (0 means this item's).
            Ins("ActvTreatTypes", "iItemId", (short)1, "iTreatId", 1, "sDesc", "Deep", "sColor", "#00ff00", "bActive", true);
            Assert.True(_mdb.ExecuteSQL("update Activities set iTreatId = 1, iActivityItemId = 0 where iItemId = 1 and iAddsLineId = 1"));
            WorkersBoard Frm = new WorkersBoard(_Settings, _mdb, false);
            Frm.dtDate = _dt;

            var Booked = XDocument.Parse(Frm.sXml).Descendants("Table").SelectMany(t => t.Elements("Hour").Where(h => (string)h.Element("iOrderId") == "1001")
                .Select(h => t.Element("sName").Value + " " + h.Element("iHour").Value + " " + h.Element("sTreatDesc").Value)).ToList();
            Assert.Equal(new[] { "Avi 14 ", "Noa 11 Deep" }, Booked.OrderBy(s => s));
        }

        [Fact]
        public void AirPortBoard_TheActivitiesStillDue()
        {
            ActvAirPortBoard Frm = new ActvAirPortBoard(_Token, _mdb);
            Frm.dtDate = _dt;

            // Rows must come in start order, 11:00 then 14:00, with activity, worker and client
            // names.
            Assert.Equal(new[] { "11:00 Massage Noa Ruth Cohen", "14:00 Sauna Avi Ruth Cohen" }, XDocument.Parse(Frm.sXml).Descendants("Table")
                .Select(t => t.Element("sStart").Value + " " + t.Element("sActivityDesc").Value + " " + t.Element("sWorkerName").Value + " " + t.Element("sClientName").Value));
        }

        [Fact]
        public void DayUsePlanningAndCheckInOutBoards_NameTheOrdersClients()
        {
            DayUseBoard DayUse = new DayUseBoard(_Settings, _mdb);
            DayUse.dtDate = _dt;
            // Single throws unless exactly one cell belongs to day use order 2001.
            XElement Cell = XDocument.Parse(DayUse.sXml).Descendants("Cell").Single(c => (string)c.Element("iOrderId") == "2001");
            Assert.Equal("Dan Levi", (string)Cell.Element("sClientName"));

            PlanningBoard Planning = new PlanningBoard(_Token, _mdb);
            Planning.dtDate = _dt;
            Assert.Contains(XDocument.Parse(Planning.sXml).Descendants("Day").Where(d => (string)d.Element("iOrderId") == "1001"), d => (string)d.Element("sClientName") == "Ruth Cohen");

            CheckInOutBoard CheckInOut = new CheckInOutBoard(_Token, _mdb);
            CheckInOut.dtDate = _dt;
            // ToDictionary throws if an order id appears twice, so each order must have exactly
            // one row on the check-in and check-out board.
            var Names = XDocument.Parse(CheckInOut.sXml).Descendants("Table").ToDictionary(t => (string)t.Element("iOrderId"), t => (string)t.Element("sFullName"));
            Assert.Equal("Ruth Cohen", Names["1001"]);
            Assert.Equal("Dan Levi", Names["2001"]);
        }
    }
}
