/*
 * Seeds a fresh database with a hotel, its rooms and two clients, then drives the screens through
 * their public properties and handlers. Each test adds its own orders, room lines and extras
 * through Order, Room and Extra, which all write through Ins and so through the single _mdb. Only
 * after that does it create a screen, set its date or report name, and read the HTML or XML the
 * screen builds. The tests match that output with regular expressions or XPath. xUnit makes a new
 * instance for every test, so each test starts from the same seed rows in its own folder, and
 * Dispose removes that folder.
 */
using System;
using System.IO;
using System.Xml;
using CalvoNix;
using EldeTro;
using EZdb;
using EZMisc;
using MidaLia;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>
    /// What the screens show through their views and named queries, on a local database
    /// made by CMdb.Upgrade4: one hotel (item 1) with the room types Double (rooms 101, 102) and
    /// Suite (room 201), driven by the screens' public handlers.
    /// </summary>
    public class P004_Screens : IDisposable
    {
        /// <summary>
        /// The Guid in the folder name gives each test instance its own folder and so its own
        /// database. The path ends with the directory separator.
        /// </summary>
        readonly string _sDir = Path.Combine(Path.GetTempPath(), "P004_Screens_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
        readonly CInfoToken _Token = new CInfoToken();
        /// <summary>
        /// These settings are passed to Shared.Station together with the token, and later to the
        /// constructor of every screen the tests create.
        /// </summary>
        readonly CSettings _Settings = new CSettings();
        readonly CMdb _mdb;

        public P004_Screens()
        {
            // Station has to run before any Ins, because every row below is written through the
            // _mdb it returns.
            _mdb = Shared.Station(_Token, _Settings, _sDir);

            Ins("Items", "iItemId", (short)1, "iParentItemId", (short)1, "sName", "Hotel");
            Ins("SubItems", "iItemId", (short)1, "iSubItemId", 1, "sName", "Double", "iQty", 2, "iSort", 1);
            Ins("SubItems", "iItemId", (short)1, "iSubItemId", 2, "sName", "Suite", "iQty", 1, "iSort", 2);
            // Each room's iSubItemId comes from integer division of its number: 101/100 and
            // 102/100 give 1 (Double), and 201/100 gives 2 (Suite). The room number also serves as
            // iLineId and iSort.
            foreach (short iRoomId in new short[] { 101, 102, 201 })
                Ins("tblSIRoomsNames", "iItemId", (short)1, "iLineId", (int)iRoomId, "iRoomId", iRoomId, "iSubItemId", iRoomId / 100, "sRoomName", iRoomId.ToString(), "iSort", iRoomId);
            // Client ids 5 and 6 are the ones the orders use, so the screens can show Cohen and
            // Levi next to their orders.
            Ins("Clients", "iItemId", (short)1, "iClientId", 5, "sFullName", "Cohen", "bActive", true);
            Ins("Clients", "iItemId", (short)1, "iClientId", 6, "sFullName", "Levi", "bActive", true);
        }

        public void Dispose()
        {
            // The database is disposed before its folder is removed. Any exception from the delete
            // is swallowed, so a folder left behind never fails a test.
            _mdb.Dispose();
            try { Directory.Delete(_sDir, true); } catch { }
        }

        /// <summary>
        /// The arguments alternate column name and value. The casts to short at the call sites set
        /// the type of each value passed.
        /// </summary>
        void Ins(string sTable, params object[] a)
        {
            Shared.Ins(_mdb, sTable, a);
        }

        /// <summary>An order of one client, from its first night dtStart to dtEnd, the day after its last night.</summary>
        void Order(int iOrderId, short iLineType, int iClientId, DateTime dtStart, DateTime dtEnd, short iAdults)
        {
            // Every order is written with status 1, no children, parent item 1, and a creation
            // date equal to its start.
            Ins("Orders", "iItemId", (short)1, "iOrderId", iOrderId, "iLineType", iLineType, "iClientId", iClientId, "iParentItemId", (short)1, "iStatus", (short)1,
                "dtStart", dtStart, "dtEnd", dtEnd, "dtCreated", dtStart, "iAdults", iAdults, "iChilds", (short)0);
        }

        /// <summary>A room line of an order: its nights from dtStart to dtLast, both included.</summary>
        void Room(int iLineId, int iOrderId, short iResLineId, int iClientId, int iSubItemId, short iRoomId, DateTime dtStart, DateTime dtLast, decimal cPrice)
        {
            // Unlike Order, the dtEnd column of a room line holds the last night itself. For
            // example, Room(..., today, today+1) covers two nights inside an order whose dtEnd is
            // today+2.
            Ins("Reservations", "iItemId", (short)1, "iLineId", iLineId, "iOrderId", iOrderId, "iLineType", (short)0, "iResLineId", iResLineId, "iSubItemId", iSubItemId, "iRoomId", iRoomId,
                "dtStart", dtStart, "dtEnd", dtLast, "iAdults", (short)2, "iChilds", (short)0, "cPrice", cPrice, "iStatus", (short)1, "iLineStatus", (short)1, "iClientId", iClientId, "iParentItemId", (short)1);
        }

        /// <summary>
        /// The amount goes into both cAdds and cPrice with a quantity of 1, and dtValue also fills
        /// dtStart. iReservationLineId ties the extra to the iLineId of a room line.
        /// </summary>
        void Extra(int iLineId, int iOrderId, int iReservationLineId, int iExtraId, decimal cAdds, DateTime dtValue)
        {
            Ins("Adds", "iItemId", (short)1, "iLineId", iLineId, "iOrderId", iOrderId, "iLineType", (short)0, "iExtraId", iExtraId, "iReservationLineId", iReservationLineId, "iQty", 1,
                "cAdds", cAdds, "cPrice", cAdds, "iLineStatus", 1, "iStatus", 1, "dtValue", dtValue, "dtStart", dtValue);
        }

        /// <summary>
        /// LoadXml throws on malformed text, so a screen whose XML does not parse fails the test at
        /// this point.
        /// </summary>
        static XmlDocument Xml(string s)
        {
            XmlDocument x = new XmlDocument();
            x.LoadXml(s);
            return x;
        }

        [Fact]
        public void ReservationList_ShowsTheDaysReservationsOfTheCalendarAndOfReception()
        {
            // Order 1001 starts today with nights today and tomorrow, so today is night 1/2. Order
            // 1003 started yesterday with nights yesterday and today, so today is night 2/2. Its
            // two room lines are room 102 (Double) and room 201 (Suite).
            DateTime dtToday = DateTime.Today;
            Order(1001, 0, 5, dtToday, dtToday.AddDays(2), 2);
            // The room lines carry client 0, yet the expected rows show Cohen and Levi, so the
            // client name is read from the order.
            Room(1, 1001, 1, 0, 1, 101, dtToday, dtToday.AddDays(1), 1000m);
            Order(1003, 0, 6, dtToday.AddDays(-1), dtToday.AddDays(1), 4);
            Room(3, 1003, 1, 0, 1, 102, dtToday.AddDays(-1), dtToday, 1500m);
            Room(4, 1003, 2, 0, 2, 201, dtToday.AddDays(-1), dtToday, 1500m);

            frmReservations Calendar = new frmReservations(_Settings);
            Calendar.dtDate = dtToday;
            Reception Desk = new Reception(_Settings);
            Desk.dtDate = dtToday;

            // Both screens must give the same rows for the same date.
            foreach (string sHtml in new[] { Calendar.sHtml, Desk.sHtml })
            {
                // a row per room line: order, client, room type, room, night of the stay, persons; a click opens the order
                Assert.Contains("id=\"Order;1;1001;0\"", sHtml);
                Assert.Matches("<td>1001</td>\\s*<td>Cohen</td>\\s*<td>Double</td>\\s*<td>101</td>\\s*<td>1/2</td>", sHtml);
                Assert.Matches("<td>1003</td>\\s*<td>Levi</td>\\s*<td>Suite</td>\\s*<td>201</td>\\s*<td>2/2</td>", sHtml);
            }
        }

        [Fact]
        public void Reports_ThatGroupTheirRecordsShowThem()
        {
            DateTime dtMonth = new DateTime(2026, 12, 1);
            // The order runs from the 5th to the 8th of December, and its room line holds the
            // nights of the 5th to the 7th. That makes 3 nights, and with 2 adults each, 6
            // overnights. The massage falls on the 6th.
            Order(1001, 0, 5, dtMonth.AddDays(4), dtMonth.AddDays(7), 2);
            Room(1, 1001, 1, 5, 1, 101, dtMonth.AddDays(4), dtMonth.AddDays(6), 1500m);
            // The department row (1, Spa) is what the services report groups the Massage extra
            // under.
            Ins("ExtrasDepartments", "iItemId", (short)1, "iDeptId", 1, "sDesc", "Spa", "sDeptDesc", "Spa", "bActive", true);
            Ins("ItemExtrasPriceList", "iItemId", (short)1, "iExtraId", 1, "sDesc", "Massage", "cPrice", 200m, "iDeptId", 1, "bActive", true);
            Extra(1, 1001, 1, 1, 200m, dtMonth.AddDays(5));

            // dtEnd is the first of January, so the range covers December alone.
            frmStatistics Stats = new frmStatistics(_Settings) { sRpt = "Occupancy", dtStart = dtMonth, dtEnd = dtMonth.AddMonths(1) };
            Stats.RefreshDisplay();
            // Occupancy/SubItem (the room type) and its Table per month of the range: the first holds the three nights
            // and their six overnights (two adults)
            Assert.Matches("<td>1</td>\\s*<td>Double</td>", Stats.sHtml);
            Assert.Matches("<td>1</td>\\s*<td>3</td>\\s*<td>6</td>", Stats.sHtml);

            // The same month and records are read again by frmReports under the services report.
            frmReports Rpts = new frmReports(_Settings) { sRpt = "RptServices", dtStart = dtMonth, dtEnd = dtMonth.AddMonths(1) };
            Rpts.RefreshDisplay();
            // Dept (the department) and its Table per extra
            Assert.Contains("<td>Spa</td>", Rpts.sHtml);
            Assert.Matches("<td>Massage</td>\\s*<td>200</td>", Rpts.sHtml);
        }

        [Fact]
        public void Income_CountsEachExtraWholeOnItsOwnRoomLine()
        {
            DateTime dtMonth = new DateTime(2026, 12, 1);
            // Neither price-list row names a department here, unlike in the test above.
            Ins("ItemExtrasPriceList", "iItemId", (short)1, "iExtraId", 1, "sDesc", "Massage", "cPrice", 200m, "bActive", true);
            Ins("ItemExtrasPriceList", "iItemId", (short)1, "iExtraId", 2, "sDesc", "Breakfast", "cPrice", 60m, "bActive", true);
            // three nights in a Double with a massage; two nights in the Suite and a Double with breakfasts in the Suite
            Order(1001, 0, 5, dtMonth.AddDays(4), dtMonth.AddDays(7), 2);
            Room(1, 1001, 1, 5, 1, 101, dtMonth.AddDays(4), dtMonth.AddDays(6), 1500m);
            Extra(1, 1001, 1, 1, 200m, dtMonth.AddDays(5));
            Order(1002, 0, 6, dtMonth.AddDays(11), dtMonth.AddDays(13), 4);
            Room(4, 1002, 1, 6, 2, 201, dtMonth.AddDays(11), dtMonth.AddDays(12), 1600m);
            Room(6, 1002, 2, 6, 1, 102, dtMonth.AddDays(11), dtMonth.AddDays(12), 800m);
            Extra(2, 1002, 4, 2, 240m, dtMonth.AddDays(12));

            frmStatistics Stats = new frmStatistics(_Settings) { sRpt = "Income", dtStart = dtMonth, dtEnd = dtMonth.AddMonths(1) };
            Stats.RefreshDisplay();
            XmlDocument x = Xml(Stats.sXML);
            Assert.Equal(200m, Convert.ToDecimal(x.SelectSingleNode("//Income/SubItem[iSubItemId=1]/Table[iMonth=12]/cAdds").InnerText));
            Assert.Equal(240m, Convert.ToDecimal(x.SelectSingleNode("//Income/SubItem[iSubItemId=2]/Table[iMonth=12]/cAdds").InnerText));

            // The test reads sXML straight after changing sRpt, without another RefreshDisplay
            // call.
            Stats.sRpt = "IncomeDetailed";
            x = Xml(Stats.sXML);
            Assert.Equal(200m, Convert.ToDecimal(x.SelectSingleNode("//Table[iSubItemId=1]/cExtras_NoCoupons").InnerText));
            Assert.Equal(240m, Convert.ToDecimal(x.SelectSingleNode("//Table[iSubItemId=2]/cExtras_NoCoupons").InnerText));
            Assert.Equal(5, Convert.ToInt32(x.SelectSingleNode("//Table[iSubItemId=1]/iNightsInRange").InnerText));
            // no line of extras without a room line
            Assert.Null(x.SelectSingleNode("//Table[iSubItemId=0]"));
        }

        [Fact]
        public void ActivitiesBoard_ShowsItsBookingsByDayAndItsMonth()
        {
            DateTime dtDay = DateTime.Today;
            // The month is taken from today, so the board's current month holds the bookings
            // below.
            DateTime dtMonth = new DateTime(dtDay.Year, dtDay.Month, 1);
            Ins("ActivitiesTypes", "iItemId", (short)1, "iActivityId", 1, "sDesc", "Massage", "bActive", true, "iQty", 1, "iDeptId", 0, "iType", 2, "iSort", 1);
            // order 20 books only a massage, on the month's 9th at 11:00
            Order(20, 0, 5, dtMonth.AddDays(8), dtMonth.AddDays(8), 2);
            // This extra has iReservationLineId 0, meaning no room line: the massage is the
            // order's only line.
            Ins("Adds", "iItemId", (short)1, "iLineId", 1, "iOrderId", 20, "iLineType", (short)0, "iExtraId", 1, "iQty", 1, "iLineStatus", 1, "iStatus", 1,
                "dtStart", dtMonth.AddDays(8), "dtEnd", dtMonth.AddDays(8), "dtValue", dtMonth.AddDays(8), "iReservationLineId", 0, "dtCreated", dtMonth, "dtUpdate", dtMonth, "sAdds", "Massage", "dtRepl", DateTime.Now);
            // iAddsLineId 1 joins this session to the Adds line above. It runs from 11:00 to 12:00
            // on the 9th.
            Ins("Activities", "iItemId", (short)1, "iAddsLineId", 1, "iIndex", 0, "iActivityItemId", 1, "iActivityId", 1, "iQty", 1, "iStatus", 1,
                "dtStart", dtMonth.AddDays(8).AddHours(11), "dtEnd", dtMonth.AddDays(8).AddHours(12));
            // a quotation (line type 1) of three for the 12th
            Order(30, 1, 6, dtMonth.AddDays(11), dtMonth.AddDays(12), 3);

            // This board, unlike the others, also receives the database object itself.
            ActivitiesBoard Frm = new ActivitiesBoard(_Settings, _mdb);
            Frm.dtDate = dtMonth.AddDays(8);
            // the booked cell of the day's board opens its order
            Assert.NotNull(Xml(Frm.sXml).SelectSingleNode("/NewDataSet/Board/Activity[sDesc='Massage']"));
            Assert.Matches("id=\"Order;1;20\"[^>]*>Cohen", Frm.sHtml);

            // Handed the string "ddlPeriod;0", the board rebuilds its HTML with counts for each
            // day of the month, as the next asserts read.
            Frm.ddl_Change("ddlPeriod;0");
            // day: bookings/persons (quotations/persons, waiting list/persons)
            Assert.Contains("9: 1/2 (0/0, 0/0)", Frm.sHtml);
            // The 12th shows no bookings and one quotation of 3 persons, from order 30 with line
            // type 1 and 3 adults. The 9th shows order 20's single booking of 2.
            Assert.Contains("12: 0/0 (1/3, 0/0)", Frm.sHtml);
        }
    }
}
