/*
 * Tests what the hotel screens and reports read from a local station database. The constructor
 * builds a fresh database in its own temporary folder and seeds one hotel, a two-room type and a
 * client. Stay writes an order and its reservation line directly with SQL, with the dates as text.
 * Each test seeds its rows, drives a screen or report object, then checks the XML or objects it
 * produces. xUnit creates a new instance per test, so no test sees another's rows, and Dispose
 * then removes the folder.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using EldeTro;
using EZdb;
using EZMisc;
using MidaLia;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>
    /// What the screens read from the named queries, the schema and the SQLite translation,
    /// on a local database made by CMdb.Upgrade4: one hotel (item 1), a room type of two rooms (101,
    /// 102). Rows that replication brings keep their dates as "yyyy-MM-dd HH:mm:ss" text.
    /// </summary>
    public class P004_Queries : IDisposable
    {
        /// <summary>
        /// The GUID in "N" form gives each instance its own folder, and the trailing separator
        /// makes the value a directory prefix.
        /// </summary>
        readonly string _sDir = Path.Combine(Path.GetTempPath(), "P004_Queries_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
        readonly CInfoToken _Token = new CInfoToken();
        readonly CSettings _Settings = new CSettings();
        readonly CMdb _mdb;

        public P004_Queries()
        {
            // The database must exist before any of the seeding inserts below, which all go
            // through it.
            _mdb = Shared.Station(_Token, _Settings, _sDir);
            Shared.Ins(_mdb, "Items", "iItemId", (short)1, "iParentItemId", (short)0, "iChainStatus", 0, "sName", "Hotel", "iItemType", (short)0);
            // Upsert_SubItem must report one row; the type's quantity of 2 matches the two rooms
            // inserted next.
            Assert.Equal(1, new CDBInterface(_mdb).Upsert_SubItem(new CSubItemDetails { iItemId = 1, iSubItemId = 1, sName = "Double", iQty = 2, iSort = 1, iStandardPersons = 2, iMaxPersons = 3 }));
            // The room number doubles as iLineId, so the two lines stay distinct (101 and 102).
            foreach (short iRoomId in new short[] { 101, 102 })
                Shared.Ins(_mdb, "tblSIRoomsNames", "iItemId", (short)1, "iLineId", (int)iRoomId, "iRoomId", iRoomId, "iSubItemId", 1, "sRoomName", iRoomId.ToString(), "iSort", iRoomId);
            Shared.Ins(_mdb, "Clients", "iItemId", (short)1, "iClientId", 5, "sFullName", "Cohen", "sTel1", "050-1111111", "bActive", true, "bNoVat", false, "iLang", (short)0, "bVIP", false);
        }

        public void Dispose()
        {
            _mdb.Dispose();
            // Runs only after the database is disposed; any error while deleting is ignored so
            // cleanup never fails a test.
            try { Directory.Delete(_sDir, true); } catch { }
        }

        /// <summary>An order of two adults in one room, its nights from dtStart to dtEnd, as replication writes it.</summary>
        void Stay(int iOrderId, int iLineId, short iRoomId, DateTime dtStart, DateTime dtEnd)
        {
            // The same current time fills both dtCreated and dtRepl.
            string sStart = dtStart.ToString("yyyy-MM-dd HH:mm:ss"), sEnd = dtEnd.ToString("yyyy-MM-dd HH:mm:ss"), sNow = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            // ExecuteSQL must return true, so a rejected insert fails the test here rather than
            // later in a query.
            Assert.True(_mdb.ExecuteSQL("insert into Orders (iItemId, iOrderId, iLineType, iClientId, iParentItemId, iStatus, bPaid, cPrice, dtStart, dtEnd, dtCreated, dtRepl) " +
                "values (1, " + iOrderId + ", 0, 5, 1, 1, 0, 600, '" + sStart + "', '" + sEnd + "', '" + sNow + "', '" + sNow + "')"));
            Assert.True(_mdb.ExecuteSQL("insert into Reservations (iItemId, iLineId, iOrderId, iLineType, iResLineId, iSubItemId, iRoomId, iAdults, iClientId, iStatus, iLineStatus, bPaid, cPrice, dtStart, dtEnd, dtRepl) " +
                "values (1, " + iLineId + ", " + iOrderId + ", 0, 1, 1, " + iRoomId + ", 2, 5, 1, 1, 0, 600, '" + sStart + "', '" + sEnd + "', '" + sNow + "')"));
        }

        [Fact]
        public void Reception_DeparturesAreTheStaysWhoseLastNightWasYesterday()
        {
            // Order 20 runs from two days ago to yesterday, while order 21 starts today and must
            // not be listed.
            Stay(20, 1, 101, DateTime.Today.AddDays(-2), DateTime.Today.AddDays(-1));
            Stay(21, 2, 102, DateTime.Today, DateTime.Today.AddDays(1));

            Reception Frm = new Reception(_Settings);
            Frm.dtDate = DateTime.Today;
            Frm.iFilter = 2;

            // Single throws unless exactly one reservation comes back; for order 20 the day
            // difference is 1, so the nights value is 1 + 1 = 2.
            XElement Line = XDocument.Parse(Frm.sXml).Descendants("Reception").Elements("Reservation").Single();
            Assert.Equal("20", (string)Line.Element("iOrderId"));
            Assert.Equal("0", (string)Line.Element("bPaid"));
            Assert.Equal("2", (string)Line.Element("iAdults"));
            // datediff(...) + 1 still adds.
            Assert.Equal("2", (string)Line.Element("iNights"));
        }

        [Fact]
        public void CleaningsReport_HoldsTheScheduledAndTheManualCleaningsOfTheDay()
        {
            // Tomorrow lies inside both stays, which run from today to two days ahead.
            DateTime dtDay = DateTime.Today.AddDays(1);
            Stay(30, 1, 101, DateTime.Today, DateTime.Today.AddDays(2));
            Stay(31, 2, 102, DateTime.Today, DateTime.Today.AddDays(2));
            // Type 2 is marked daily and type 3 is not; the room times below give room 101 20
            // minutes and room 102 15 minutes.
            Shared.Ins(_mdb, "CleanTypes", "iItemId", (short)1, "iCleanId", (short)2, "sDesc", "Daily tidy", "sShortDesc", "D", "bDaily", true);
            Shared.Ins(_mdb, "CleanTypes", "iItemId", (short)1, "iCleanId", (short)3, "sDesc", "Towels", "sShortDesc", "TW");
            Shared.Ins(_mdb, "RoomsCleanTime", "iItemId", (short)1, "iRoomId", 101, "iCleanId", 2, "dTime", 20m);
            Shared.Ins(_mdb, "RoomsCleanTime", "iItemId", (short)1, "iRoomId", 102, "iCleanId", 3, "dTime", 15m);
            // The schedule's daily tidy of room 101 (CSchedCleaningLines) and a manual towels change in room 102.
            Shared.Ins(_mdb, "CleaningsLines", "iItemId", (short)1, "iLineId", 1, "iRefType", 0, "bManualSched", false, "iRoomId", 101, "iRefLineId", 1, "dtDate", dtDay, "iCleanId", 2, "iLineStatus", 1);
            // The manual cleaning ties room 102 to order 31 on the same day.
            Shared.Ins(_mdb, "CleaningsManual", "iItemId", (short)1, "iCleaningId", 3, "iOrderId", 31, "iResLineId", 1, "iRoomId", 102, "dtDate", dtDay, "bActive", true);

            // The cleanings report of the day, as COpenRpts makes it.
            CRoomCalendar Cal = new CRoomCalendar(_Token, _mdb, eRoomCalMode_t.Cleaning);
            // Init, Fill and FillCleanings run in this order, each on the same day.
            Cal.Init(dtDay, ePeriod_t.Daily, eRoomCalMode_t.Cleaning);
            Cal.Fill(dtDay);
            Cal.FillCleanings(_mdb, 1);

            // Index 1 of a daily board is its day.
            CClean Tidy = (CClean)Cal.Rooms[new GalvaRix.RoomKey(1, 101)].aCCleanings.GetValue(1);
            Assert.Equal(2, Tidy.iCleanId);
            Assert.Equal(20, Tidy.dTime);
            // The cast throws unless room 102 was built as a room with manual cleanings.
            CRoom_WithManualCleanings Room = (CRoom_WithManualCleanings)Cal.Rooms[new GalvaRix.RoomKey(1, 102)];
            Assert.Equal("Towels", Room.sManualCleaningDesc);
            Assert.Equal("TW", Room.sManualCleaningShortDesc);
            Assert.Equal(15m, Room.dManualCleanTime);
        }

        [Fact]
        public void Occupancy_MonthHasItsNameAndDays()
        {
            // March 2026 has 31 days; the stay's nights fall on the 5th and 6th.
            DateTime dtMonth = new DateTime(2026, 3, 1);
            Stay(40, 1, 101, dtMonth.AddDays(4), dtMonth.AddDays(6));

            frmStatistics f = new frmStatistics(_Settings);
            f.sRpt = "Occupancy";
            f.dtStart = dtMonth;
            f.dtEnd = dtMonth.AddMonths(1);
            f.RefreshDisplay();

            XmlDocument x = new XmlDocument();
            x.LoadXml(f.sXML);
            Assert.Equal("March", x.SelectSingleNode("//Months/Month[iMonth=3]/sMonth").InnerText);
            Assert.Equal("31", x.SelectSingleNode("//Total/Table[iMonth=1]/iMonthDays").InnerText);
        }

        [Fact]
        public void SmsWelcome_OfOneOrderListsThatOrder()
        {
            Stay(50, 1, 101, DateTime.Today.AddDays(10), DateTime.Today.AddDays(11));

            // The last argument narrows the list to order 50, whose stay starts in ten days; the
            // list's first item is a DataSet.
            ArrayList a = CLocalMdb.iPrepare_SMSList(_mdb, _Token, false, 1, CLocalMdb.eSendSmsEMailType_t.WelcomeOnly, 50);

            Assert.NotNull(a);
            DataSet ds = (DataSet)a[0];
            // Single fails unless order 50 is the only row.
            Assert.Equal(50, Convert.ToInt32(ds.Tables[0].Rows.Cast<DataRow>().Single()["iOrderId"]));
        }
    }
}
