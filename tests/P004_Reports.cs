/*
 * Builds a fresh seeded database for each test and drives the statistics screens, occupancy and
 * open reports, the open-format tax export, the user and price-level editors and the
 * property-owner report against it, checking the XML, data tables or text files they produce.
 * xUnit makes a new instance for every test, so the constructor's seed and the cleanup in Dispose
 * run once per test and no test sees rows another one added. A test that needs more data inserts
 * it before it calls the code under test. All dates are offsets from the first of the current
 * month, so the expectations hold whenever the tests run.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml;
using CalvoNix;
using EldeTro;
using EZdb;
using EZMisc;
using MidaLia;
using MidaLia.Forms;
using MidaLia.MyClasses;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>
    /// 004's statistics, reports, tax export and settings screens on a local database made by
    /// CMdb.Upgrade4: one hotel (item 1) with a room type of two rooms and, this month, a booking of
    /// three nights in room 101 for 300, a cancelled booking, and two documents (a third one next
    /// month). The screens are driven by their public handlers.
    /// </summary>
    public class P004_Reports : IDisposable
    {
        /// <summary>
        /// Each instance gets its own folder, named with a 32-hex-digit Guid in "N" format. The
        /// trailing separator lets later code append names by plain concatenation, as in _sDir +
        /// "Docs".
        /// </summary>
        readonly string _sDir = Path.Combine(Path.GetTempPath(), "P004_Reports_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
        /// <summary>
        /// Passed to the open-reports and editor calls. Only DocsDir is set here, in the
        /// constructor.
        /// </summary>
        readonly CInfoToken _Token = new CInfoToken();
        readonly CSettings _Settings = new CSettings();
        readonly CMdb _mdb;
        /// <summary>
        /// The first day of the current month. AddDays(4) on it lands on the fifth day, so every
        /// seeded row stays inside this month no matter when the tests run.
        /// </summary>
        readonly DateTime _dtMonth = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);

        public P004_Reports()
        {
            // Set before the database is made. This keeps the documents folder inside the per-test
            // folder that Dispose deletes recursively.
            _Token.DocsDir = _sDir + "Docs";
            // Every insert below and every screen in the tests works on this one database handle.
            _mdb = Shared.Station(_Token, _Settings, _sDir);
            CDBInterface dbi = new CDBInterface(_mdb);
            // Item 1 is the only hotel. Its sHPNumber is the value the open-format test expects to
            // find in the first line of BKMVDATA.TXT.
            Ins("Items", "iItemId", (short)1, "iParentItemId", (short)0, "iChainStatus", 0, "sName", "Hotel", "iItemType", (short)0, "sHPNumber", "514000001");
            // The assertion pins the call's return value to 1 for this first room type. Its iQty
            // of 2 matches the two room-name rows inserted next, which the occupancy-by-day tests
            // rely on for their 50.
            Assert.Equal(1, dbi.Upsert_SubItem(new CSubItemDetails { iItemId = 1, iSubItemId = 1, sName = "Double", iQty = 2, iSort = 1, iStandardPersons = 2, iMaxPersons = 3 }));
            // Each room's number serves as its line id, its room id, its displayed name and its
            // sort key.
            foreach (short iRoomId in new short[] { 101, 102 })
                Ins("tblSIRoomsNames", "iItemId", (short)1, "iLineId", (int)iRoomId, "iRoomId", iRoomId, "iSubItemId", 1, "sRoomName", iRoomId.ToString(), "iSort", iRoomId);
            // Client 5 is the guest and the payer of both orders and the client of every document.
            Ins("Clients", "iItemId", (short)1, "iClientId", 5, "sFullName", "Guest", "bNoVat", false, "iLang", (short)0, "bVIP", false);
            // The check-in falls on the fifth day of the month.
            DateTime dtIn = _dtMonth.AddDays(4);
            // Order 10 has status 1 and a total of 300 for three nights. The revenue tests expect
            // exactly this 300 for the month.
            Ins("Orders", "iItemId", (short)1, "iOrderId", 10, "iLineType", (short)0, "iClientId", 5, "iPayClientId", 5, "iStatus", (short)1, "dtStart", dtIn, "dtCreated", _dtMonth,
                "cPrice", 300m, "iCurrency", (short)0, "cExchangeRate", 1m, "iRooms", (short)1, "iNights", (short)3, "iAdults", (short)2);
            // Room 101's line of order 10: a unit price of 100 times three nights gives the cPrice
            // of 300.
            Ins("Reservations", "iItemId", (short)1, "iLineId", 1, "iOrderId", 10, "iLineType", (short)0, "iResLineId", (short)1, "iSubItemId", 1, "iRoomId", (short)101,
                "dtStart", dtIn, "dtEnd", dtIn.AddDays(2), "iAdults", (short)2, "iChilds", (short)0, "iInfants", (short)0, "cPrice", 300m, "cUnitPrice", 100m, "cDiscount", 0m,
                "iStatus", (short)1, "iLineStatus", (short)1, "iClientId", 5);
            // Order 11 has status 0 and no reservation line. The cancelled-orders report is
            // expected to list it alone, and the revenue tests expect its 500 to be left out.
            Ins("Orders", "iItemId", (short)1, "iOrderId", 11, "iLineType", (short)0, "iClientId", 5, "iPayClientId", 5, "iStatus", (short)0, "dtStart", dtIn, "dtCreated", _dtMonth,
                "cPrice", 500m, "iRooms", (short)1, "iNights", (short)2);
            // Marked for check-out only. It is the one clean type available to the cleanings
            // report.
            Ins("CleanTypes", "iItemId", (short)1, "iCleanId", 1, "sDesc", "Check out", "bCheckIn", false, "bCheckOut", true, "bDaily", false);

            // Invoice 1001 on the seventh day.
            Invoice(1, 1001, eInvoiceType_t.Invoice, _dtMonth.AddDays(6), 351m);
            // Invoice-receipt 2001 on the eighth day. It is the only seeded document that gets a
            // tender row.
            Invoice(2, 2001, eInvoiceType_t.InvoiceReciept, _dtMonth.AddDays(7), 117m);
            // Invoice 1002 is dated next month. The open-format export of this month therefore
            // holds two documents. Invoices 1001 and 1002 are consecutive, so the continuity check
            // finds a gap only after a test adds 1004.
            Invoice(3, 1002, eInvoiceType_t.Invoice, _dtMonth.AddMonths(1).AddDays(1), 50m);
        }

        public void Dispose()
        {
            // The database is closed before its folder is deleted. Any failure to delete is
            // swallowed so that cleanup cannot fail a test that passed.
            _mdb.Dispose();
            try { Directory.Delete(_sDir, true); } catch { }
        }

        /// <summary>
        /// Writes one document: a header, a single line and, for an invoice-receipt, a cash tender.
        /// The amount includes VAT: the net is cAmount / 1.17 and the VAT is the rest. For example
        /// 351 gives a net of 300 and VAT of 51, and 117 gives 100 and 17.
        /// </summary>
        void Invoice(int iKey, int iInvoiceId, eInvoiceType_t eType, DateTime dtCreated, decimal cAmount)
        {
            // Every document belongs to item 1, client 5 and order 10, and is written with bStatus
            // true. dtValue is set to the same day as dtCreated.
            Ins("InvoiceHeader", "iItemId", (short)1, "iInvoiceInternalKey", iKey, "iInvoiceId", iInvoiceId, "iInvoiceType", (int)eType, "dtCreated", dtCreated, "dtValue", dtCreated,
                "iClientId", 5, "iOrderId", 10, "cAmount", cAmount, "cVat", cAmount - cAmount / 1.17m, "cDiscount", 0m, "bStatus", true);
            // The one line carries the whole amount with the same net and VAT split as the header.
            // Header and line therefore agree.
            Ins("InvoiceLines", "iItemId", (short)1, "iInvoiceInternalKey", iKey, "iLineId", 1, "sDesc", "Room", "iQty", 1, "cUnitPrice", cAmount / 1.17m,
                "cLineAmount", cAmount, "cLineAmount_NoVat", cAmount / 1.17m, "cVat", cAmount - cAmount / 1.17m, "cDiscount", 0m);
            // Only invoice-receipts get a payment row. This gives the export test its single D120
            // line.
            if (eType == eInvoiceType_t.InvoiceReciept)
                Ins("InvoiceTender", "iItemId", (short)1, "iInvoiceInternalKey", iKey, "iLineId", 1, "iTenderId", (int)eTenderType_t.Cash, "cLineAmount", cAmount, "cAmount", cAmount, "sDesc", "Cash");
        }

        /// <summary>
        /// Forwards alternating column names and values to Shared.Ins for this test's database.
        /// </summary>
        void Ins(string sTable, params object[] a)
        {
            Shared.Ins(_mdb, sTable, a);
        }

        static XmlDocument Xml(string s)
        {
            XmlDocument x = new XmlDocument();
            // LoadXml throws XmlException on text that is not well-formed. A report that returns
            // broken XML therefore fails the test here.
            x.LoadXml(s);
            return x;
        }

        [Fact]
        public void Statistics_Revenue_OfTheMonthIsTheBookingsPrice()
        {
            // The report name and the range are set before RefreshDisplay. RefreshDisplay then
            // fills sXML and sHtml.
            frmStatistics f = new frmStatistics(_Settings);
            f.sRpt = "Income";
            f.dtStart = _dtMonth;
            // The end is the first of next month, so the range covers one calendar month.
            f.dtEnd = _dtMonth.AddMonths(1);
            f.RefreshDisplay();

            // The row is picked by calendar month. cLina must equal order 10's 300 alone.
            XmlNode n = Xml(f.sXML).SelectSingleNode("//Income/Total/Table[iMonth=" + _dtMonth.Month + "]/cLina");
            Assert.Equal(300m, Convert.ToDecimal(n.InnerText));
            Assert.NotEqual("", f.sHtml);
        }

        [Fact]
        public void Statistics_Revenue_OfARoomTypeAddsTheSameMonthOfTwoYears()
        {
            // The same stay again a year later, in a range of thirteen months.
            DateTime dtIn = _dtMonth.AddYears(1).AddDays(4);
            // The same three-night stay in room 101 as order 10, a year later, with dtCreated set
            // to the check-in day.
            Ins("Orders", "iItemId", (short)1, "iOrderId", 12, "iLineType", (short)0, "iClientId", 5, "iPayClientId", 5, "iStatus", (short)1, "dtStart", dtIn, "dtCreated", dtIn,
                "cPrice", 300m, "iCurrency", (short)0, "cExchangeRate", 1m, "iRooms", (short)1, "iNights", (short)3, "iAdults", (short)2);
            Ins("Reservations", "iItemId", (short)1, "iLineId", 2, "iOrderId", 12, "iLineType", (short)0, "iResLineId", (short)1, "iSubItemId", 1, "iRoomId", (short)101,
                "dtStart", dtIn, "dtEnd", dtIn.AddDays(2), "iAdults", (short)2, "iChilds", (short)0, "iInfants", (short)0, "cPrice", 300m, "cUnitPrice", 100m, "cDiscount", 0m,
                "iStatus", (short)1, "iLineStatus", (short)1, "iClientId", 5);
            frmStatistics f = new frmStatistics(_Settings);
            f.sRpt = "Income";
            f.dtStart = _dtMonth;
            // Thirteen months from the first of this month reach the same calendar month of next
            // year. iMonth is therefore shared by two years.
            f.dtEnd = _dtMonth.AddMonths(13);
            f.RefreshDisplay();

            XmlDocument x = Xml(f.sXML);
            // 600 = 300 from this year plus 300 from next year, summed into the one iMonth row of
            // the totals.
            Assert.Equal(600m, Convert.ToDecimal(x.SelectSingleNode("//Income/Total/Table[iMonth=" + _dtMonth.Month + "]/cLina").InnerText));
            // The same 600 under room type 1's own node, since both stays are in that type.
            Assert.Equal(600m, Convert.ToDecimal(x.SelectSingleNode("//Income/SubItem[iSubItemId=1]/Table[iMonth=" + _dtMonth.Month + "]/cLina").InnerText));
        }

        [Fact]
        public void Statistics_Occupancy_CountsTheBookedNights()
        {
            frmStatistics f = new frmStatistics(_Settings);
            // Same one-month range as the revenue test, now for the occupancy report.
            f.sRpt = "Occupancy";
            f.dtStart = _dtMonth;
            f.dtEnd = _dtMonth.AddMonths(1);
            f.RefreshDisplay();

            // The months of this report count from the range's first month.
            XmlNode n = Xml(f.sXML).SelectSingleNode("//Total/Table[iMonth=1]/iOccupation");
            // Order 10's three nights.
            Assert.Equal(3, Convert.ToInt32(n.InnerText));
        }

        [Fact]
        public void Statistics_ARangeAcrossTheYearEnd_ListsItsMonths()
        {
            // November to January: the months from the range's first, their days in its slots.
            frmStatistics f = new frmStatistics(_Settings);
            f.sRpt = "Occupancy";
            // The range starts on November 1 of the current year.
            f.dtStart = new DateTime(_dtMonth.Year, 11, 1);
            // AddMonths(3) ends the range on February 1 of next year. That gives three months
            // across the year end.
            f.dtEnd = f.dtStart.AddMonths(3);
            f.RefreshDisplay();

            XmlDocument x = Xml(f.sXML);
            Assert.Equal(new[] { "11", "12", "1" }, x.SelectNodes("//Months/Month/iMonth").Cast<XmlNode>().Select(n => n.InnerText).ToArray());
            // Slot 3 holds January, so its iMonthDays is 31.
            Assert.Equal("31", x.SelectSingleNode("//Total/Table[iMonth=3]/iMonthDays").InnerText);

            // Only sRpt changes and RefreshDisplay is not called again. sXML is still expected to
            // list the same three months for the revenue report.
            f.sRpt = "Income";
            x = Xml(f.sXML);
            Assert.Equal(new[] { "11", "12", "1" }, x.SelectNodes("//Months/Month/iMonth").Cast<XmlNode>().Select(n => n.InnerText).ToArray());
        }

        [Fact]
        public void Statistics_OccupancyByMonth_OfTwoMonthsHasOneTotal()
        {
            frmStatistics f = new frmStatistics(_Settings);
            f.sRpt = "OccupancyByMonth";
            f.dtStart = _dtMonth;
            f.dtEnd = _dtMonth.AddMonths(2);
            f.RefreshDisplay();

            XmlDocument x = Xml(f.sXML);
            // One Month node for each of the two months in the range.
            Assert.Equal(2, x.SelectNodes("/NewDataSet/Month").Count);
            // A single Total node whose iOcc is order 10's three nights.
            Assert.Equal("3", x.SelectSingleNode("/NewDataSet/Total/iOcc").InnerText);
            Assert.Single(x.SelectNodes("/NewDataSet/Total").Cast<XmlNode>());
        }

        [Fact]
        public void Statistics_MarketingMgr_AClerksCountLinesHaveTheHeadersStatuses()
        {
            // Clerk 3 took order 10 and has an inquiry with a step this month.
            Assert.True(_mdb.ExecuteSQL("update Orders set iClerkId = 3 where iOrderId = 10", new EzSqlParam[0]));
            // The inquiry header: clerk 3, client 5, status 1, not deleted.
            Ins("MarketingHeader", "iItemId", (short)1, "iLineId", 1, "iClientId", 5, "iClerkId", 3, "iMarketingStatus", 1, "bDeleted", false, "sDesc", "Inquiry");
            // The inquiry's one step is dated the third day of this month, inside the range.
            Ins("MarketingLines", "iItemId", (short)1, "iLineId", 1, "iHeaderLineId", 1, "iLineType", (short)0, "iStatus", 1, "iClerkId", 3, "dtStatus", _dtMonth.AddDays(2), "sSummary", "Called");
            frmStatistics f = new frmStatistics(_Settings);
            f.dtStart = _dtMonth;
            f.dtEnd = _dtMonth.AddMonths(1);
            // sXML is read directly afterwards, with no RefreshDisplay call.
            f.sRpt = "MarketingMgr";

            XmlDocument x = Xml(f.sXML);
            // The statuses of the rows whose bMarketing is 0 are sorted as text. The comparison
            // then does not depend on the order of the nodes.
            string[] asHeader = x.SelectNodes("/root/Table[bMarketing=0]/iStatus").Cast<XmlNode>().Select(n => n.InnerText).OrderBy(s => s).ToArray();
            Assert.Equal(new[] { "0", "90" }, asHeader);
            // The clerk's own node must carry the same statuses as the overall rows.
            Assert.Equal(asHeader, x.SelectNodes("/root/Clerk[iClerkId=3]/Table[bMarketing=0]/iStatus").Cast<XmlNode>().Select(n => n.InnerText).OrderBy(s => s).ToArray());
        }

        [Fact]
        public void Statistics_MonthlyOrders_OfOneDayShowTheStayThatSpansIt()
        {
            // Order 10 at the special occupancy tariff; the range is its middle day alone.
            Assert.True(_mdb.ExecuteSQL("update Orders set iTariffType = " + (int)eTariffType_t.Server_Occupancy_Special + " where iOrderId = 10", new EzSqlParam[0]));
            frmStatistics f = new frmStatistics(_Settings);
            // Start and end are the same day, the sixth. That day lies inside the stay that begins
            // on the fifth.
            f.dtStart = _dtMonth.AddDays(5);
            f.dtEnd = _dtMonth.AddDays(5);
            f.sRpt = "MonthlyOrders";

            // Order 10 must appear even though its check-in falls before the range.
            Assert.NotNull(Xml(f.sXML).SelectSingleNode("//Table[iOrderId=10]"));
        }

        [Fact]
        public void Occupancy_ByDay_ASecondFillCountsEachNightOnce()
        {
            // A range of 10 days or less also gets the occupancy of each day: 1 of the 2 rooms.
            DateTime dtIn = _dtMonth.AddDays(4);
            // Item 1, from check-in to five days later. That span is within the ten days that get
            // per-day occupancy.
            GalvaRix.COccRpts Rpt = new GalvaRix.COccRpts(new CDBInterface(_mdb), eLang_t.Esh, "Occ", 1, 0, dtIn, dtIn.AddDays(5));
            Assert.True(Rpt.Fill(false));
            // Filling twice must not add the nights again. A doubled count would make the check-in
            // day 100 instead of 50.
            Assert.True(Rpt.Fill(false));

            // One booked room out of the two rooms of type 1 gives 50 on the check-in day.
            Assert.Equal(50, Rpt.OccByDay[dtIn]);
        }

        [Fact]
        public void Occupancy_ByDay_ARoomTypeLeftOutOfStatisticsIsNotInTheCapacity()
        {
            // A second type of two rooms is marked with bExcStat. The call is expected to return 2
            // for it. If its rooms counted, the capacity would be four and the day would read 25.
            Assert.Equal(2, new CDBInterface(_mdb).Upsert_SubItem(new CSubItemDetails { iItemId = 1, iSubItemId = 2, sName = "Staff", iQty = 2, iSort = 2, iStandardPersons = 2, iMaxPersons = 2, bExcStat = true }));
            DateTime dtIn = _dtMonth.AddDays(4);
            GalvaRix.COccRpts Rpt = new GalvaRix.COccRpts(new CDBInterface(_mdb), eLang_t.Esh, "Occ", 1, 0, dtIn, dtIn.AddDays(5));
            Assert.True(Rpt.Fill(false));

            Assert.Equal(50, Rpt.OccByDay[dtIn]);
        }

        [Fact]
        public void Report_Cleanings_ListsTheHotelsRooms()
        {
            DateTime dtOut = _dtMonth.AddDays(7);
            string sXsl;
            // asXmlRpt returns the report's XML strings and gives the stylesheet's file name
            // through the out parameter.
            string[] asXml = COpenRpts.asXmlRpt(_Token, _mdb, "Cleanings", dtOut, dtOut.AddDays(1), "", out sXsl);

            // The cleanings report must pick this stylesheet.
            Assert.Equal("CalendarRoomsCleaningsRpt.xsl", sXsl);
            Assert.NotNull(Xml(asXml[0]).SelectSingleNode("//Room[iRoomId=101]"));
        }

        [Fact]
        public void Report_CanceledOrders_ListsOnlyTheCancelledOrder()
        {
            string sXsl;
            // Only the first XML string is read. The range is this month.
            XmlDocument x = Xml(COpenRpts.asXmlRpt(_Token, _mdb, "CanceledOrders", _dtMonth, _dtMonth.AddMonths(1), "", out sXsl)[0]);

            // Only order 11 must be listed. Order 10 is a booking with status 1.
            Assert.Equal(new[] { "11" }, x.SelectNodes("/root/Table/iOrderId").Cast<XmlNode>().Select(n => n.InnerText).ToArray());
        }

        [Fact]
        public void OpenFormat_FilesOfAMonth_HoldItsTwoDocuments()
        {
            // Writes the export files for this month under the test folder and returns the
            // directory that holds them. Invoice 1002, dated next month, is outside the range.
            string sDir = new CMofGovTaxes(_Settings).CreateOpenFrmtFiles(_dtMonth, _dtMonth.AddMonths(1), _sDir);

            string[] asData = File.ReadAllLines(Path.Combine(sDir, "BKMVDATA.TXT"));
            // The data file must begin with an A100 line and end with a Z900 line.
            Assert.StartsWith("A100", asData[0]);
            Assert.StartsWith("Z900", asData[asData.Length - 1]);
            // Substring(22, 3) reads the three characters at offset 22 of each C100 line. The
            // expected values must appear in this order, one for each of the month's two
            // documents.
            Assert.Equal(new[] { "305", "320" }, asData.Where(s => s.StartsWith("C100")).Select(s => s.Substring(22, 3)).ToArray());
            // Two D110 lines, as many as the month's documents have lines. One D120 line, as many
            // as the seeded tender rows.
            Assert.Equal(2, asData.Count(s => s.StartsWith("D110")));
            Assert.Equal(1, asData.Count(s => s.StartsWith("D120")));
            // INI.TXT must contain this exact line.
            Assert.Contains("C100000000000000002", File.ReadAllLines(Path.Combine(sDir, "INI.TXT")));
            // The first line carries the hotel's sHPNumber from the seed.
            Assert.Contains("514000001", asData[0]);
        }

        [Fact]
        public void OpenFormat_ContinuityCheck_FindsTheMissingInvoiceNumber()
        {
            // The invoice numbers are now 1001, 1002 and 1004.
            Invoice(4, 1004, eInvoiceType_t.Invoice, _dtMonth.AddDays(9), 10m);

            // No date range is passed to the continuity check.
            DataTable dtGaps = new CMofGovTaxes(_Settings).dtContinuityGaps();

            // The one missing number, 1003, makes a single gap row whose start and end are both
            // 1003.
            Assert.Single(dtGaps.Rows);
            Assert.Equal(1003, dtGaps.Rows[0]["iFrom"]);
            Assert.Equal(1003, dtGaps.Rows[0]["iTo"]);
        }

        [Fact]
        public void Users_AddedUserIsWritten()
        {
            Users f = new Users(_Token, _mdb);
            // The handlers take the control's name and, for edits, a "row;column" key with the new
            // text as a string. btNew adds row 0, which these edits fill.
            f.bt_Click("btNew");
            f.txt_Change("0;sUserName", "dana");
            f.txt_Change("0;sFullName", "Dana");
            f.txt_Change("0;iPermission", "2");
            f.txt_Change("0;bActive", "True");
            // btUpdate writes the row.
            f.bt_Click("btUpdate");

            DataTable dt = _mdb.ds("select iUserId, sUserName, iPermission from Users where iItemId = 1").Tables[0];
            Assert.Single(dt.Rows);
            Assert.Equal("dana", dt.Rows[0]["sUserName"]);
            // The first user of item 1 is given id 1.
            Assert.Equal(1, Convert.ToInt32(dt.Rows[0]["iUserId"]));
        }

        [Fact]
        public void PriceLevels_SavedLevelIsUpdatedInPlace()
        {
            PriceLevels f = new PriceLevels(_Token, _mdb);
            f.bt_Click("btNew");
            f.txt_Change("0;sDesc", "BB");
            // The first update writes the new level.
            f.bt_Click("btUpdate");
            f.txt_Change("0;sDesc", "HB");
            // The second update must change that same row, not add a new one. One row, holding HB,
            // is expected.
            f.bt_Click("btUpdate");

            DataTable dt = _mdb.ds("select iPriceLevel, sDesc from PriceLevels where iItemId = 1").Tables[0];
            Assert.Single(dt.Rows);
            Assert.Equal("HB", dt.Rows[0]["sDesc"]);
        }

        [Fact]
        public void PropertyOwner_ExpenseOfARoomWhoseOwnerHasAHighClientId_IsListed()
        {
            // room 101 belongs to the owner client 40000; an expense of 80 for it this month
            Ins("tblJoins", "iItemId", (short)1, "iLineId", 1, "iJoinType", 3, "iLeftId", 40000, "iRightId", 101, "bActive", true);
            // The expense is on room 101 of type 1, dated the third day of this month, inside the
            // report's range.
            Ins("tblExpenses", "iItemId", (short)1, "iLineId", 1, "iExpenseId", 1, "iSubItemId", (short)1, "iRoomId", 101, "dtValue", _dtMonth.AddDays(2), "cInputAmount", 80m);
            // The report class is created by reflection from the assembly that holds CSettings.
            // Passing true to GetType throws if the type is not found, so a renamed class fails
            // here.
            object o = Activator.CreateInstance(typeof(CSettings).Assembly.GetType("MidaLia.MyClasses.CRptPropertyOwner", true), _Token, _mdb);
            // Fill returns true when it succeeds for this month's range.
            Assert.True((bool)o.GetType().GetMethod("Fill").Invoke(o, new object[] { _dtMonth, _dtMonth.AddMonths(1) }));
            // Picks the rows of the expense line type. Indexing with [0] throws if there are none.
            DataRow r = ((DataSet)o.GetType().GetMethod("ds").Invoke(o, null)).Tables[0].Select("iLineType = " + (int)GalvaRix.Reports.eRptPropOwnerLineType_t.Expense)[0];
            Assert.Equal(40000, r["iPropertyOwnerId"]);
            // The whole 80 is assigned to the owner, in column _0.
            Assert.Equal(80m, r["cPropertyOwner_0"]);
        }

        [Fact]
        public void PropertyOwner_NightlyAverageOfABookingInAnotherCurrency_IsInEachCurrency()
        {
            // two nights for 100 in a currency at the rate 4: 50 a night in it, 200 in the country's currency
            object o = Activator.CreateInstance(typeof(CSettings).Assembly.GetType("MidaLia.MyClasses.CRptPropertyOwner", true), _Token, _mdb);
            // Builds one report line directly, without Fill, by setting its public fields through
            // reflection.
            object oLine = Activator.CreateInstance(o.GetType().Assembly.GetType("MidaLia.MyClasses.CRptPropertyOwner_Line", true));
            foreach (var v in new[] { Tuple.Create<string, object>("iNights", (short)2), Tuple.Create<string, object>("cGrossPrice", 100m), Tuple.Create<string, object>("cExchangeRate", 4m) })
                oLine.GetType().GetField(v.Item1).SetValue(oLine, v.Item2);
            ((System.Collections.IList)o.GetType().GetField("_lst", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(o)).Add(oLine);
            DataRow r = ((DataSet)o.GetType().GetMethod("ds").Invoke(o, null)).Tables[0].Rows[0];
            // 100 gross over 2 nights gives 50 a night in the booking's currency (_1). Times the
            // rate of 4, that is 200 in _0.
            Assert.Equal("50|200", r["cAveragePricePerNight_1"] + "|" + r["cAveragePricePerNight_0"]);
        }

        [Fact]
        public void PropertyOwner_StatementOfLinesInOneCurrency_ShowsTheOwnerTotalInIt()
        {
            // two lines in currency 1 giving the owner 25 and 15 in it
            DataSet ds = new DataSet();
            DataTable t = ds.Tables.Add("StatTable");
            // The two short columns come first. Rows.Add fills the columns by position.
            foreach (string s in new[] { "iLineType", "iCurrency" }) t.Columns.Add(s, typeof(short));
            foreach (string s in new[] { "cLocalAmount", "cPrice_0", "cPrice_1", "cPropertyOwner_0", "cPropertyOwner_1" }) t.Columns.Add(s, typeof(decimal));
            t.Rows.Add(1, 1, 100m, 100m, 25m, 100m, 25m);
            // By position, cPrice_1 and cPropertyOwner_1 get 25 and 15 in these two rows.
            t.Rows.Add(1, 1, 60m, 60m, 15m, 60m, 15m);
            DataView dv = null;
            string sFilter = "", sSort = "";
            // The remaining arguments are empty arrays, a null view and empty filter and sort
            // strings. Only the dataset with StatTable drives the output.
            XmlDocument x = Xml(new CXmlRptPropOwner3 { mdb = _mdb }.sXml(_Token, "", "Owner", ds, null, ref dv, ref sFilter, ref sSort, new bool[0], new string[0], new string[0], new bool[0], false));
            // 25 + 15 gives 40. It is formatted with N2 in the current culture and is expected
            // next to currency 1.
            Assert.Equal(40m.ToString("N2") + "|1", x.SelectSingleNode("/NewDataSet/fcTotal_ProperyOwner_1").InnerText + "|" + x.SelectSingleNode("/NewDataSet/iCurrency").InnerText);
        }
    }
}
