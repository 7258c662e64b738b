/*
 * Exercises saving reservation extras, booking and loading activity lines, holding lockers and the
 * spa workers board, each test against a fresh local database in its own temporary directory. The
 * token is off line, acting as user 3, with the repository's Queries folder set. Each test seeds
 * the tables it needs through Ins, calls the objects that do the saving, and checks the outcome
 * with direct SQL. Dispose closes the database, then removes the directory and ignores any failure
 * to delete it.
 */
using System;
using System.IO;
using System.Linq;
using EldeTro;
using EZdb;
using EZMisc;
using GalvaRix;
using GarbeZa;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>
    /// Quick entry of a reservation's extras and the activity timing of 008 Forms, on a local
    /// database made by CMdb.Upgrade4. Their pages read the browser's DOM (none under Mono), so each
    /// job runs through the class the page's btUpdate hands the save to.
    /// </summary>
    public class P008_Activities : IDisposable
    {
        /// <summary>
        /// A new directory per instance keeps each test's database apart. The trailing separator
        /// lets file names be appended directly.
        /// </summary>
        readonly string _sDir = Path.Combine(Path.GetTempPath(), "P008_Actv_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
        readonly CInfoToken _Token;
        readonly CMdb _mdb;

        public P008_Activities()
        {
            _Token = new CInfoToken { sDataDir = _sDir, iItemId = 1, iCurrUserId = 3, eAppMode = AppMode.OffLine };
            // Set before LocalDb is called, so the database is opened with the queries folder
            // already on the token.
            _Token.sQueriesDir = Shared.RepoDir("Queries");
            _mdb = Shared.LocalDb(_Token);
        }

        public void Dispose()
        {
            _mdb.Dispose();
            try { Directory.Delete(_sDir, true); } catch { }
        }

        /// <summary>
        /// The row is given as alternating column names and values, passed on to Shared.Ins as
        /// received.
        /// </summary>
        void Ins(string sTable, params object[] a)
        {
            Shared.Ins(_mdb, sTable, a);
        }

        [Fact]
        public void Extras_AddedToAReservation()
        {
            DateTime dt0 = new DateTime(2026, 6, 1);
            // Order 10 with one reservation line, 4, which the extra will belong to.
            Ins("Orders", "iItemId", (short)1, "iOrderId", 10, "iLineType", (short)0, "iClientId", 5, "iStatus", (short)1, "dtStart", dt0, "dtCreated", dt0);
            Ins("Reservations", "iItemId", (short)1, "iLineId", 4, "iOrderId", 10, "iLineType", (short)0, "iResLineId", (short)1, "iSubItemId", 1, "iRoomId", (short)101,
                "dtStart", dt0, "dtEnd", dt0.AddDays(2), "iAdults", (short)2, "cPrice", 200m, "iStatus", (short)1, "iLineStatus", (short)1);

            // The '~' statements Extras_FastInsert's btUpdate prepares (off line) for CMakeRes.InsUpdAdd.
            string sql = _mdb.SQLQuery("UpdReservation");
            // The placeholders are replaced as text with literals for this order, user 3 and one
            // fixed timestamp, so the statements need no parameters.
            sql = sql.Replace("@iLineType", "0").Replace("@iItemId", "1").Replace("@iOrderId", "10");
            foreach (string s in new[] { "@dtRepl", "@dtCreated", "@dtUpdate" })
                sql = sql.Replace(s, "2026-06-01 10:00:00");
            sql = sql.Replace("@iCreatedBy", "3").Replace("@iUpdateBy", "3");
            // Each '~'-separated piece is one statement handed to InsUpdAdd.
            string[] arr = sql.Split('~');

            // Two extras read from the room's rows: a new one and, after saving, the same one changed.
            CAdd A = new CAdd { iItemId = 1, iExtraId = 7, sDesc = "Breakfast", iQty = 2, iQty_Adult = 2, cUnitPrice = 50m, cUnitPrice_Adult = 50m, cPrice = 100m,
                iResLineId = 1, iReservationLineId = 4, iLineStatus = 1, dtValue = dt0, iChangeLevel = 2 };
            Assert.True(CMakeRes.InsUpdAdd(_Token, _mdb, new CDBInterface(_mdb), A, arr, false));
            // The first save inserts the extra and sets A.iLineId. The second call reuses the same
            // object, so it updates that line instead of adding another.
            Assert.True(A.iLineId > 0);
            A.iQty = A.iQty_Adult = 3;
            A.cPrice = 150m;
            Assert.True(CMakeRes.InsUpdAdd(_Token, _mdb, new CDBInterface(_mdb), A, arr, false));

            // One Adds row with quantity 3 and cAdds 150 shows the second save changed the row in
            // place. These counts are compared with strings, matching what ExecuteScaler returns.
            Assert.Equal("1", _mdb.ExecuteScaler("select count(*) from Adds where iItemId = 1 and iOrderId = 10"));
            Assert.Equal("3", _mdb.ExecuteScaler("select iQty from Adds where iItemId = 1 and iOrderId = 10 and iReservationLineId = 4 and iExtraId = 7"));
            Assert.Equal(150m, Convert.ToDecimal(_mdb.ExecuteScaler("select cAdds from Adds where iItemId = 1 and iLineId = " + A.iLineId)));
        }

        [Fact]
        public void Activity_BookedInAFreeSlotAndRefusedInATakenOne()
        {
            // A pool for one guest at a time.
            Ins("ActivitiesTypes", "iItemId", (short)1, "iActivityId", 3, "sDesc", "Pool", "iQty", 1, "iType", 1, "bActive", true, "iSort", 0, "iDeptId", 0);
            CDBInterface DBInterface = new CDBInterface(_mdb);
            DateTime dt10 = new DateTime(2026, 6, 1, 10, 0, 0);
            // Declared outside Book so the last refusal code can be read after Book returns.
            int iStatus = 0;

            // What ActivityTiming's btUpdate does with its lines: group them, check each group's
            // vacancy; the caller then saves them.
            Func<int, DateTime, bool> Book = (iAddsLineId, dtStart) =>
            {
                // Holds one one-hour line of activity 3 for the given adds line.
                ClstActivities lst = new ClstActivities(DBInterface) { iItemId = 1, iAddsLineId = iAddsLineId };
                lst.lst.Add(new CActivityLine(DBInterface) { iItemId = 1, iAddsLineId = iAddsLineId, iActivityItemId = 1, iActivityId = 3, iQty = 1, dtStart = dtStart, dtEnd = dtStart.AddHours(1), iActvInterval = 60 });
                ClstActivities Grouped = CActivitiesMgr.GetLstActivities_GroupBy(DBInterface, lst);
                bool bVacancy = true;
                foreach (BCActivityLine Line in Grouped.lst)
                {
                    Line.DBInterface = DBInterface;
                    Line.iItemId = 1;
                    Line.iAddsLineId = iAddsLineId;
                    // The && stops calling bVacancy after the first refused group, so iStatus
                    // keeps that group's code.
                    bVacancy = bVacancy && Line.bVacancy(out iStatus);
                }
                // InsUpd runs only when every group had room, so a refused booking saves nothing.
                return bVacancy && lst.InsUpd();
            };

            Assert.True(Book(20, dt10));
            Assert.Equal("1", _mdb.ExecuteScaler("select count(*) from Activities where iItemId = 1 and iAddsLineId = 20"));
            Assert.False(Book(21, dt10));
            Assert.Equal((int)eVacancyEngine_RetVal_t.NO_ROOM, iStatus);
            Assert.Equal("0", _mdb.ExecuteScaler("select count(*) from Activities where iItemId = 1 and iAddsLineId = 21"));
            Assert.True(Book(22, dt10.AddHours(1)));
        }

        [Fact]
        public void ActivityList_SaveReportsTheLineRefusedAndKeepsTheOthers()
        {
            Ins("ActivitiesTypes", "iItemId", (short)1, "iActivityId", 3, "sDesc", "Pool", "iQty", 1, "iType", 1, "bActive", true, "iSort", 0, "iDeptId", 0);
            CDBInterface DBInterface = new CDBInterface(_mdb);
            DateTime dt10 = new DateTime(2026, 6, 1, 10, 0, 0);
            Func<int, DateTime[], ClstActivities> List = (iAddsLineId, adt) =>
            {
                ClstActivities lst = new ClstActivities(DBInterface) { iItemId = 1, iAddsLineId = iAddsLineId };
                foreach (DateTime dt in adt)
                    lst.lst.Add(new CActivityLine(DBInterface) { iItemId = 1, iAddsLineId = iAddsLineId, iActivityItemId = 1, iActivityId = 3, iQty = 1, dtStart = dt, dtEnd = dt.AddHours(1), iActvInterval = 60 });
                return lst;
            };

            Assert.True(List(20, new[] { dt10 }).InsUpd());
            // The pool at 10:00 is taken, at 12:00 free: the save says so and keeps the 12:00 line.
            Assert.False(List(21, new[] { dt10, dt10.AddHours(2) }).InsUpd());
            Assert.Equal("1", _mdb.ExecuteScaler("select count(*) from Activities where iItemId = 1 and iAddsLineId = 21 and iStatus = 1"));
            // SQLite's strftime('%H') gives the hour of dtStart as text, so '12' shows the kept
            // line is the 12:00 one.
            Assert.Equal("12", _mdb.ExecuteScaler("select strftime('%H', dtStart) from Activities where iItemId = 1 and iAddsLineId = 21 and iStatus = 1"));
        }

        [Fact]
        public void ActivityList_LoadKeepsTheRoomStatusSet()
        {
            DateTime dt10 = new DateTime(2026, 6, 1, 10, 0, 0);
            Ins("Activities", "iItemId", (short)1, "iAddsLineId", 20, "iIndex", (short)0, "iActivityItemId", (short)1, "iActivityId", (short)3,
                "dtStart", dt10, "dtEnd", dt10.AddHours(1), "iQty", (short)1, "iStatus", (short)1);
            CDBInterface DBInterface = new CDBInterface(_mdb);

            // The session's room is given status 2, as the board's btActivityLine_ChangeRoomStatus does;
            // the list loaded again for the page carries that status.
            Assert.True(new CActivityLine(DBInterface) { iItemId = 1, iAddsLineId = 20, iIndex = 0, iRoomStatus = 2 }.UpdActivity_RoomStatus());
            ClstActivities lst = new ClstActivities(DBInterface);
            // The list is reloaded from the database rather than taken from the object updated
            // above, so the check shows the status was written.
            Assert.True(lst.LoadFromDB(1, 20));
            Assert.Equal(2, lst.lst[0].iRoomStatus);
        }

        [Fact]
        public void Locker_HeldOnceIsNotHeldAgain()
        {
            CDBInterface DBInterface = new CDBInterface(_mdb);
            // Each call builds a new line object, so the second call reuses nothing from the first
            // call's object.
            Func<int> Hold = () => new CtblLockerLine(DBInterface) { iItemId = 1, eJoinType = eJoinType_t.AccessLookerNumber }.Locker_Hold("1-3", DateTime.Today.AddDays(2));

            // The same request twice gives 1, then 2: the locker held first is not handed out
            // again.
            Assert.Equal(1, Hold());
            Assert.Equal(2, Hold());
        }

        [Fact]
        public void WorkersBoard_TherapistBusyUntilTheSlotsEndIsNotOffered()
        {
            DateTime d = new DateTime(2026, 6, 1);
            Ins("ActivitiesTypes", "iItemId", (short)1, "iActivityId", 3, "sDesc", "Massage", "iQty", 2, "iType", 3, "bActive", true, "iSort", 0, "iDeptId", 0);
            Ins("ServiceWorkers", "iItemId", (short)1, "iWorkerId", 1, "sName", "Noa", "iWorkerType", 1, "bActive", true, "iGender", 2);
            Ins("Orders", "iItemId", (short)1, "iOrderId", 10, "iLineType", (short)0, "iClientId", 5, "iStatus", (short)1, "dtStart", d, "dtCreated", d);
            Ins("Adds", "iItemId", (short)1, "iLineId", 20, "iOrderId", 10, "iLineType", (short)0, "iExtraId", 7, "iQty", 1, "iStatus", (short)1, "iLineStatus", (short)1, "dtValue", d);
            Ins("Activities", "iItemId", (short)1, "iAddsLineId", 20, "iIndex", (short)0, "iActivityItemId", (short)1, "iActivityId", (short)3, "iWorkerId", (short)1,
                "dtStart", d.AddHours(11), "dtEnd", d.AddHours(12), "iQty", (short)1, "iStatus", (short)1);
            // Signs in before the board is built; the board takes the token's cache and language.
            Shared.SignIn(_Token, _mdb);

            // Noa's massage runs 11:00-12:00: for a 10:30-12:00 slot the workers board lists her as busy.
            var Board = new GalvaRix.Timing.DailySpaBoardWorkers(new CDBInterface(_mdb, (CWebService)null, _Token.Cache), (short)_Token.eLang, 1, 0, d, 1, 0, 0, 7, 0, 0, "", 60, d, d.AddDays(1), 0, null, default(eActvBoardDisplay_t));
            var W = Board.Therapists(0, d.AddHours(10.5), d.AddHours(12), -1, -1);
            // The first worker listed is checked, since only one worker is seeded.
            Assert.Equal("Noa", W[0].Name);
            Assert.False(W[0].Enabled);
        }

        [Fact]
        public void WorkersBoard_BookingAsManyAsFitInARow_TakesTheTherapistsActivityType()
        {
            DateTime d = new DateTime(2026, 6, 1);
            Ins("ActivitiesTypes", "iItemId", (short)1, "iActivityId", 3, "sDesc", "Massage", "iQty", 2, "iType", 7, "bActive", true, "iSort", 0, "iDeptId", 0);
            // Links activity 3 to extra 7.
            Ins("ActivitiesJoinExtras", "iItemId", (short)1, "iActivityItemId", (short)1, "iActivityId", 3, "iExtraItemId", (short)1, "iExtraId", 7, "bStatus", true);
            Ins("ServiceWorkers", "iItemId", (short)1, "iWorkerId", 1, "sName", "Noa", "iWorkerType", 1, "bActive", true, "iGender", 2);
            Shared.SignIn(_Token, _mdb);
            var Board = new GalvaRix.Timing.DailySpaBoardWorkers(new CDBInterface(_mdb, (CWebService)null, _Token.Cache), (short)_Token.eLang, 1, 0, d, 1, 0, 0, 7, 0, 0, "", 60, d, d.AddDays(1), 0, null, default(eActvBoardDisplay_t));
            // Row is the first board row whose column 0 starts at 10:00. First throws if the board
            // has no such row.
            short Row = (short)Enumerable.Range(0, Board.Board.GetLength(0)).First(r => Board.Board[r, 0].Time == d.AddHours(10));

            // Bulk 0 (as many as fit) at Noa's 10:00 cell books her a massage; her worker id 1 is no activity type.
            Assert.True(Board.AddMulti(Row, 0, 0, 0, 60, 1, "Guest", "", 0, "", 0L));
            Assert.Equal(3, Board.Board[Row, 0].Activity.ActivityId);
        }
    }
}
