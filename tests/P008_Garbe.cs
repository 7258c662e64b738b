/*
 * Holds small test classes for separate parts of the application: receipt printer output, the
 * day-use price list and its pricing, rooming list XML, an offline reservation's life cycle, the
 * daily numerator, reception and report XML on empty data, and the calendar's in-memory room list.
 * Each class that needs a database builds its own token and temp directory and removes them in a
 * finally block. Assertions work on what each part leaves behind: a printer file, a string form,
 * an XML document, table rows or a data view.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using EldeTro;
using EZMisc;
using GarbeZa;
using Microsoft.PointOfService;
using Xunit;

namespace Enterprise.Tests
{
    public class P008_GarbePosPrinter
    {
        [Fact]
        public void PosPrinter_PrintsLinesOnTheReceiptPrinter()
        {
            // The devices directory is static, so it is swapped for a temp directory and restored
            // in finally, leaving other tests with their own value.
            string sOldDir = PosExplorer.sDevicesDir;
            PosExplorer.sDevicesDir = Path.Combine(Path.GetTempPath(), "P008_Pos_" + Guid.NewGuid().ToString("N"));
            try
            {
                var Printer = new CMyPosPrinter(eAlign_t.Left);
                Assert.True(Printer.Claim("Receipt1", 0, 0));
                // The 30 is the line width. The expected tail fills it exactly: 4 spaces, "12.50",
                // 16 spaces and "Total" make 30 characters.
                var Line = new CPosPrintLine(30) { eLineType = eLineType_t.TotalList, eDir = eDir_t.ltr, sDesc = "Total", sDesc2 = "12.50" };
                Assert.True(Printer.PrintLine(Line));
                Assert.True(Printer.PrintLine_Bold("Thanks"));
                // The printer is released before its file is read.
                Printer.Release();

                string[] aLines = File.ReadAllLines(Path.Combine(PosExplorer.sDevicesDir, "Receipt1.txt"));
                // Each print call writes one line of the file.
                Assert.Equal(2, aLines.Length);
                Assert.EndsWith("    12.50" + new string(' ', 16) + "Total", aLines[0]);
                // The second line carries the UnifiedPOS bold escape sequence ahead of its text.
                Assert.Contains("\u001b|bC", aLines[1]);
                Assert.EndsWith("Thanks", aLines[1]);
            }
            finally
            {
                if (Directory.Exists(PosExplorer.sDevicesDir)) Directory.Delete(PosExplorer.sDevicesDir, true);
                PosExplorer.sDevicesDir = sOldDir;
            }
        }
    }

    public class P008_GarbeDayUse
    {
        [Fact]
        public void DayUsePriceList_StringFormKeepsTheNodesAndPrices()
        {
            var List = new GalvaRix.CDayUsePriceList();
            // Sub-item 7 costs 100 for its first 60 minutes, then 15 for each 30-minute interval;
            // sub-item 8 has a flat price of 50.
            List.Add(new GalvaRix.CDayUsePriceListNode { iItemId = 3, iSubItemId = 7, bActive = true, cPrice = 100, iMinutesInPrice = 60, cPriceEachInterval = 15, iMinutesExtraInterval = 30 });
            List.Add(new GalvaRix.CDayUsePriceListNode { iItemId = 3, iSubItemId = 8, bActive = true, cPrice = 50 });

            var Read = new GalvaRix.CDayUsePriceList();
            // FromString parses the text ToString produces, and the round trip must give back the
            // same string.
            Assert.True(Read.FromString(List.ToString()));

            Assert.Equal(List.ToString(), Read.ToString());
            // 10:00-11:40: the price covers the first hour, then one interval starts at 11:00 and one at 11:30.
            Assert.Equal(130m, Read.GetPrice(7, new DateTime(2026, 1, 1, 10, 0, 0), new DateTime(2026, 1, 1, 11, 40, 0)));
            // Sub-item 9 has no node, so GetNode returns null.
            Assert.Null(Read.GetNode(9));
        }
    }

    public class P008_GarbeRoomingList
    {
        [Fact]
        public void RoomingList_BulkLineShowsTheLinesThatPassTheFilter()
        {
            string sDir = Path.Combine(Path.GetTempPath(), "P008_RL_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            try
            {
                var mdb = Shared.LocalDb(new CInfoToken { sDataDir = sDir });
                var Bulk = new CRoomingList_BulkLine
                {
                    dtStart = new DateTime(2026, 3, 1),
                    dtEnd = new DateTime(2026, 3, 3),
                    lstLines = new List<CRoomingListLine>
                    {
                        new CRoomingListLine { sClientName = "Dana Levi", iAdults = 2, iSubItemId = 4, iRoomId = 12, sRoomName = "12", sSubItemName = "Suite", sRemark = "", sOperationRemark = "" },
                        new CRoomingListLine { sClientName = "Eli Cohen", iAdults = 1, iSubItemId = 4, iRoomId = 13, sRoomName = "13", sSubItemName = "Suite", sRemark = "", sOperationRemark = "" }
                    }
                };
                // The client-name filter matches only the first line.
                var List = new CRoomingList { iItemId = 3, iOrderId = 77, lstBulks = new List<CRoomingList_BulkLine> { Bulk }, sFilter_sClientName = "Dana" };

                XElement Xml = XElement.Parse(List.sXML(mdb, false, null, null));

                XElement BulkXml = Xml.Element("Bulk");
                // The check-out written into the XML is one day after the bulk's dtEnd.
                Assert.Equal("3/4/2026", DateTime.Parse((string)BulkXml.Element("dtCheckOut")).ToString("M/d/yyyy", System.Globalization.CultureInfo.InvariantCulture));
                var Rooms = Xml.Descendants("Room").ToList();
                // Only the filtered line's room, 12, comes out as a Room element.
                Assert.Single(Rooms);
                Assert.Equal("12", (string)Rooms[0].Element("iRoomId"));
            }
            finally { Directory.Delete(sDir, true); }
        }
    }

    public class P008_GarbePrice
    {
        [Fact]
        public void DayUsePrice_ComesFromTheListTheDayUseScreenSaves()
        {
            string sDir = Path.Combine(Path.GetTempPath(), "P008_Price_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            try
            {
                var mdb = Shared.LocalDb(new CInfoToken { sDataDir = sDir });
                var List = new GalvaRix.CDayUsePriceList();
                // Sub-item 7 costs 100 for its first 120 minutes, then 20 for each 60-minute
                // interval.
                List.Add(new GalvaRix.CDayUsePriceListNode { iItemId = 3, iSubItemId = 7, bActive = true, cPrice = 100, iMinutesInPrice = 120, cPriceEachInterval = 20, iMinutesExtraInterval = 60 });
                // Saved the way the day-use price list screen saves it (Forms/DayUsePriceList.cs).
                var Line = new GalvaRix.CtblTextLine(new EZdb.CDBInterface(mdb)) { iItemId = 3, etblTextRefType = etblTextRefType_t.BnbItemActivities, iRefId = 1, sText = List.ToString() };
                Assert.True(Line.InsUpd());

                // 09:00-12:30: two hours in the price, then intervals starting 11:00 and 12:00.
                decimal cPrice = CCalcSIFullPrice.CalcSIFullPrice_DayUse(mdb, new CItem { iItemId = 3 }, 7, 0, new DateTime(2026, 5, 1, 9, 0, 0), new DateTime(2026, 5, 1, 12, 30, 0));
                // The 12:00 interval is only half used but counts in full: 100 + 2 × 20 = 140.
                Assert.Equal(140m, cPrice);
            }
            finally { Directory.Delete(sDir, true); }
        }
    }
    /// <summary>A reservation saved off line on a local database made by CMdb.Upgrade4, read back, cancelled and revived.</summary>
    public class P008_GarbeOffLineRes
    {
        [Fact]
        public void OffLineReservation_SavedReadBackCancelledAndRevived()
        {
            string sDir = Path.Combine(Path.GetTempPath(), "P008_Res_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            // The queries directory points at the repository's Queries folder, which
            // Shared.RepoDir resolves.
            CInfoToken Token = new CInfoToken { sDataDir = sDir, iItemId = 1, iCurrUserId = 3, eAppMode = AppMode.OffLine, sQueriesDir = Shared.RepoDir("Queries") };
            var mdb = Shared.LocalDb(Token);
            try
            {
                DateTime dt0 = new DateTime(2026, 5, 10);
                // The reservation's date string is taken from CDateTime so it has the form
                // CDateTime produces.
                CDateTime cdt = new CDateTime();
                cdt.SetDate(dt0);
                CReservation Res = new COffLineReservation(1, Token, mdb);
                Res.eLineType = eOrderLineType_t.Reservation;
                Res.sDate = cdt.sDate;
                Res.iNights = 2;
                Res.iRooms = 1;
                // The order price 450 is the line's 400 (2 nights × 200) plus breakfast at 2 × 25
                // = 50.
                Res.cPrice = 450;
                Res.sRemark = "late arrival";
                CSubItem SI = new CSubItem { iItemId = 1, iSubItemId = 4, iRoomId = 12, iAdults = 2, cPrice = 400, cUnitPrice = 200, iResLineId = 1, lstAdds = new List<CAdd>() };
                SI.dtStart = dt0;
                SI.iNights = 2;
                SI.lstAdds.Add(new CAdd { iItemId = 1, iExtraId = 7, sDesc = "Breakfast", iQty = 2, cUnitPrice = 25, cPrice = 50 });
                Res.lstSubItems.Add(SI);

                // The reservation is made for client 5, and the returned response carries the new
                // order id.
                var Resp = Res.MakeReservation(5, "", false, false);

                Assert.True(Resp.iOrderId > 0);
                CReservation Back = new COffLineEditReservation(1, Token, mdb);
                System.Data.DataSet ds = null;
                // A separate edit-reservation object fills itself from the database, so the
                // asserts check what was stored.
                Assert.True(Back.Fill(1, 1, eOrderLineType_t.Reservation, Resp.iOrderId, 0, ref ds, false, eResFill_t.Full));
                Assert.Equal(5, Back.iClientId);
                Assert.Equal("late arrival", Back.sRemark);
                Assert.Equal(450m, Back.cPrice);
                CSubItem Line = Assert.Single(Back.lstSubItems);
                Assert.Equal(4, Line.iSubItemId);
                Assert.Equal((short)12, Line.iRoomId);
                Assert.Equal((short)2, Line.iAdults);
                Assert.Equal(dt0, Line.dtStart.Date);
                // The extra is stored linked to its reservation line through iReservationLineId.
                Assert.Equal(1, mdb.ExecuteIntScalar("select count(*) from Adds where iOrderId = " + Resp.iOrderId + " and iReservationLineId = " + Line.iLineId + " and iExtraId = 7"));

                // Saved again as edited: the same order and line are updated, not doubled.
                Line.iAdults = 3;
                // Saving the edited copy returns the same order id.
                Assert.Equal(Resp.iOrderId, Back.MakeReservation(5, "", false, false).iOrderId);
                // A sum of 3 adults shows the line was updated; a second line would make it 5.
                Assert.Equal(3, mdb.ExecuteIntScalar("select sum(iAdults) from Reservations where iOrderId = " + Resp.iOrderId));
                // The extra is not written a second time.
                Assert.Equal(1, mdb.ExecuteIntScalar("select count(*) from Adds where iOrderId = " + Resp.iOrderId));

                // Cancel leaves none of the order's lines with line status 1, and Revived brings
                // back order status 1 and one active line.
                Assert.True(Res.Cancel(false));
                Assert.Equal(0, mdb.ExecuteIntScalar("select count(*) from Reservations where iOrderId = " + Resp.iOrderId + " and iLineStatus = 1"));
                Assert.True(Res.Revived());
                Assert.Equal(1, mdb.ExecuteIntScalar("select iStatus from Orders where iOrderId = " + Resp.iOrderId));
                Assert.Equal(1, mdb.ExecuteIntScalar("select count(*) from Reservations where iOrderId = " + Resp.iOrderId + " and iLineStatus = 1"));
            }
            finally { mdb.Dispose(); try { Directory.Delete(sDir, true); } catch { } }
        }
    }
    public class P008_GarbeNumerator
    {
        [Fact]
        public void OffLineDailyNumerator_CountsOnAfterTheFirstNumberOfTheDay()
        {
            string sDir = Path.Combine(Path.GetTempPath(), "P008_Num_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            var Token = new CInfoToken { sDataDir = sDir, iItemId = 1, eAppMode = AppMode.OffLine };
            var mdb = Shared.LocalDb(Token);
            try
            {
                // The counter is kept per item and name, and it resets by day: the first call of
                // the day returns 1 and the next returns 2.
                Assert.Equal(1, GarbeZa.CMisc.GetNextNumerator(Token, null, mdb, 1, "FlightTicketNumerator", eResetNumeratorPeriod_t.DAY));
                Assert.Equal(2, GarbeZa.CMisc.GetNextNumerator(Token, null, mdb, 1, "FlightTicketNumerator", eResetNumeratorPeriod_t.DAY));
            }
            finally { mdb.Dispose(); try { Directory.Delete(sDir, true); } catch { } }
        }
    }
    public class P008_GarbeReception
    {
        [Fact]
        public void ReceptionList_OfAHotelWithNoRoomTypesYet_IsStillBuilt()
        {
            string sDir = Path.Combine(Path.GetTempPath(), "P008_Rcp_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            var Token = new CInfoToken { sDataDir = sDir, iItemId = 1, sQueriesDir = Shared.RepoDir("Queries") };
            var mdb = Shared.LocalDb(Token);
            try
            {
                // The Reception board's call, on a station whose hotel has no sub-items.
                string sXml = CData.xmlReservationList(Token, mdb, false, 1, 0, 0, DateTime.Today, eLang_t.Esh, false, 0, 0, 0, 0, 0, 1, "iOrderId", false);
                Assert.Null(XElement.Parse(sXml).Element("Item"));
            }
            finally { mdb.Dispose(); try { Directory.Delete(sDir, true); } catch { } }
        }
    }
    public class P008_GarbeRoomReports
    {
        [Theory]
        [InlineData("RptExpensesGroupByRoom")]
        [InlineData("RoomsIncome_InvoiceLines")]
        public void RoomReport_OfAPeriodWithNoLines_IsWellFormed(string sRpt)
        {
            string sDir = Path.Combine(Path.GetTempPath(), "P008_RoomRpt_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            var Token = new CInfoToken { sDataDir = sDir, iItemId = 1, sQueriesDir = Shared.RepoDir("Queries") };
            var mdb = Shared.LocalDb(Token);
            try
            {
                // Both report names share this call, and with no lines in the period the XML must
                // parse and contain no Room element.
                string sXml = CData.xmlInvoiceRpt(Token, mdb, false, 1, 1, 0, sRpt, sRpt, 0, new DateTime(2026, 2, 1), new DateTime(2026, 2, 28), false, 0, 0, 0, eInvoiceStatus_t.None, 0, "", 0, null);
                Assert.Empty(XElement.Parse(sXml).Elements("Room"));
            }
            finally { mdb.Dispose(); try { Directory.Delete(sDir, true); } catch { } }
        }

        [Fact]
        public void InvoicesReport_ShowsTheCancelledInvoiceAsCancelled()
        {
            string sDir = Path.Combine(Path.GetTempPath(), "P008_InvRpt_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            var Token = new CInfoToken { sDataDir = sDir, iItemId = 1, sQueriesDir = Shared.RepoDir("Queries") };
            var mdb = Shared.LocalDb(Token);
            try
            {
                // Two invoices are inserted in the same period: 101 with bStatus 1 and 102 with
                // bStatus 0.
                Assert.True(mdb.ExecuteSQL("insert into InvoiceHeader (iItemId, iInvoiceInternalKey, iInvoiceId, iInvoiceType, dtValue, bStatus) values (1, 1, 101, 1, '2026-02-10', 1), (1, 2, 102, 1, '2026-02-11', 0)"));
                string sXml = CData.xmlInvoiceRpt(Token, mdb, false, 1, 1, 0, "Invoices", "Invoices", -1, new DateTime(2026, 2, 1), new DateTime(2026, 2, 28), false, 0, 0, 0, eInvoiceStatus_t.issued, 0, "", 0, null);
                // Both invoices are listed in spite of the status filter passed, each row's
                // iStatus follows its stored status, and the 0 row comes first.
                Assert.Equal(new[] { "0", "1" }, XElement.Parse(sXml).Elements("Table").Select(e => (string)e.Element("iStatus")));
            }
            finally { mdb.Dispose(); try { Directory.Delete(sDir, true); } catch { } }
        }
    }
    /// <summary>The calendar boards' in-memory reservation lines (CItemCal's free rooms, the rooms board's lines).</summary>
    public class P008_GarbeCalendarList
    {
        [Fact]
        public void InMemoryList_GivesFreeRoomsPerDayAndTheBoardLinesWithAndWithoutRoom()
        {
            string sDir = Path.Combine(Path.GetTempPath(), "P008_Cal_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            var Token = new CInfoToken { sDataDir = sDir, iItemId = 1 };
            var mdb = Shared.LocalDb(Token);
            try
            {
                // Using the first day of next month keeps the reservations in the future whenever
                // the test runs.
                DateTime d1 = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(1);
                // Sub-item 4 has 3 rooms.
                Assert.True(mdb.ExecuteSQL("insert into SubItems (iItemId, iSubItemId, iQty, sName) values (1, 4, 3, 'Suite')"));
                Assert.True(mdb.ExecuteSQL("insert into Orders (iItemId, iOrderId, iLineType, iStatus, iClientId) values (1, 8, 0, 1, 0)"));
                // The same @s and @e parameters feed both inserts, so both lines share their
                // dates.
                var p = new[] { new EZdb.EzSqlParam(System.Data.SqlDbType.DateTime, d1.AddDays(2), "@s"), new EZdb.EzSqlParam(System.Data.SqlDbType.DateTime, d1.AddDays(3), "@e") };
                // Two rooms for the nights of the 3rd and 4th of next month, one of them not yet in a room.
                Assert.True(mdb.ExecuteSQL("insert into Reservations (iItemId, iLineId, iOrderId, iLineType, iStatus, iLineStatus, iSubItemId, iRoomId, dtStart, dtEnd) values (1, 1, 8, 0, 1, 1, 4, 12, @s, @e)", p));
                Assert.True(mdb.ExecuteSQL("insert into Reservations (iItemId, iLineId, iOrderId, iLineType, iStatus, iLineStatus, iSubItemId, iRoomId, dtStart, dtEnd) values (1, 2, 8, 0, 1, 1, 4, 0, @s, @e)", p));
                var List = new GarbeZa.MyClasses.CCalendarRooms_InMemoryList(Token, mdb, null);
                List.Fill();

                // Days 3 and 4 show 1 free room out of 3, because the two reservation lines take
                // two rooms on those days.
                Array aFree = List.aCalendar(false, 1, d1, new GarbeZa.MyClasses.CRoomsBoardFilter());
                Assert.Equal(new[] { 3, 3, 1, 1, 3 }, aFree.Cast<int>().Take(5).ToArray());
                // With the last argument false, only the line placed in room 12 is returned; its
                // iNight is 2.
                var dvRooms = List.dv(false, 1, d1, d1.AddDays(6), d1.AddDays(3), new GarbeZa.MyClasses.CRoomsBoardFilter(), false);
                System.Data.DataRowView Line = Assert.Single(dvRooms.Cast<System.Data.DataRowView>());
                Assert.Equal(12, Convert.ToInt32(Line["i_RoomId"]));
                Assert.Equal(2, Convert.ToInt32(Line["iNight"]));
                // With the last argument true and the month's first day as the date, exactly one
                // line is returned as well.
                Assert.Single(List.dv(false, 1, d1, d1.AddDays(6), d1, new GarbeZa.MyClasses.CRoomsBoardFilter(), true).Cast<System.Data.DataRowView>());
            }
            finally { mdb.Dispose(); try { Directory.Delete(sDir, true); } catch { } }
        }
    }
}
