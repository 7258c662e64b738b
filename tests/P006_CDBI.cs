/*
 * Builds a small hotel database in a fresh temporary folder for each test and drives the program's
 * booking, report, room-board, vacancy and search classes through CDBInterface against it. xUnit
 * creates a new instance per test, so the constructor seeds the same hotel every time and Dispose
 * removes it afterwards. Most rows are inserted directly through Ins, while the room type and
 * parameters go through the program's own write methods. Several nested CDBInterface subclasses
 * override a single query so the class under test reads rows shaped as a server would send them. A
 * RealProxy answers the room board's user interface so BlockRoom can run without a screen.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using EldeTro;
using EZdb;
using EZMisc;
using GalvaRix;
using GalvaRix.VacancyEngine;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>
    /// The 001 jobs that read through BCDBInterface, over EZdb.CDBInterface on a local database made
    /// by CMdb.Upgrade4: one hotel (item 1) with a room type of two rooms and one booking of three
    /// nights from today in room 101.
    /// </summary>
    public class P006_CDBI : IDisposable
    {
        /// <summary>
        /// A new GUID in "N" form (32 hex digits, no hyphens) gives each instance its own folder,
        /// so tests never share database files. The path ends with a separator because it is handed
        /// to the token as a data directory.
        /// </summary>
        readonly string _sDir = Path.Combine(Path.GetTempPath(), "P006_CDBI_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
        readonly CMdb _mdb;
        readonly CDBInterface _dbi;
        /// <summary>
        /// Read once per instance, so every seeded row and every assertion uses the same day even
        /// if a run crosses midnight.
        /// </summary>
        readonly DateTime _dt0 = DateTime.Today;

        /// <summary>
        /// Order matters: the database and interface exist before any row is written, and the hotel
        /// item row is inserted before the room type that belongs to it.
        /// </summary>
        public P006_CDBI()
        {
            CInfoToken Token = new CInfoToken();
            Token.sDataDir = _sDir;
            Token.iItemId = 1;
            _mdb = Shared.LocalDb(Token);
            _dbi = new CDBInterface(_mdb);

            // What the program writes itself goes through its own writes; the rest is inserted.
            Ins("Items", "iItemId", (short)1, "iParentItemId", (short)0, "iChainStatus", 0, "sName", "Hotel", "iItemType", (short)0);
            // Upsert_SubItem returns the id of the sub item it wrote, so 1 here confirms that room
            // type 1 ("Double", two rooms) was created.
            Assert.Equal(1, _dbi.Upsert_SubItem(new CSubItemDetails { iItemId = 1, iSubItemId = 1, sName = "Double", iQty = 2, iSort = 1, iStandardPersons = 2, iMaxPersons = 3 }));
            // The check-in time parameter is read back through GetParam in the cache test.
            _dbi.SetParam(1, "CheckInTime", "14:00");
            // Two rooms of type 1, where the line id equals the room id: 101 is booked below and
            // 102 stays free for the vacancy and room-block tests.
            foreach (short iRoomId in new short[] { 101, 102 })
                Ins("tblSIRoomsNames", "iItemId", (short)1, "iLineId", (int)iRoomId, "iRoomId", iRoomId, "iSubItemId", 1, "sRoomName", iRoomId.ToString(), "iSort", iRoomId);
            // Client 5 is both the ordering and the paying client of order 10.
            Ins("Clients", "iItemId", (short)1, "iClientId", 5, "sFullName", "Guest", "bNoVat", false, "iLang", (short)0, "bVIP", false);
            // Order 10 is three nights and one room at 300 in total, with no discount, exchange
            // rate 1 and a price that includes VAT.
            Ins("Orders", "iItemId", (short)1, "iOrderId", 10, "iLineType", (short)0, "iClientId", 5, "iPayClientId", 5, "iStatus", (short)1, "dtStart", _dt0, "dtCreated", _dt0,
                "cPrice", 300m, "cDiscount", 0m, "iCurrency", (short)0, "cExchangeRate", 1m, "bPriceWithNoVat", false, "iOTH_HU", (short)0, "iRooms", (short)1, "iNights", (short)3);
            // The room line stores its last night in dtEnd rather than the check-out day. From
            // _dt0 to _dt0+2 is nights 0, 1 and 2, which is three nights at a unit price of 100,
            // making the 300 of the order.
            Ins("Reservations", "iItemId", (short)1, "iLineId", 1, "iOrderId", 10, "iLineType", (short)0, "iResLineId", (short)1, "iSubItemId", 1, "iRoomId", (short)101,
                "dtStart", _dt0, "dtEnd", _dt0.AddDays(2), "iAdults", (short)2, "iChilds", (short)0, "iInfants", (short)0, "cPrice", 300m, "cUnitPrice", 100m, "cDiscount", 0m,
                "iStatus", (short)1, "iLineStatus", (short)1, "iClientId", 5, "bPaid", false, "bCoupon", false, "bBlock", false, "iFlag", 0, "iPackageId", (short)0, "iRoomStatus", (short)0, "iBoardBase", (short)0);
            // This cleaning type is done only at check-out. The cleaning report test expects it on
            // room 101's check-out day.
            Ins("CleanTypes", "iItemId", (short)1, "iCleanId", (short)1, "sDesc", "Check out", "bCheckIn", false, "bCheckOut", true, "bDaily", false);
        }

        /// <summary>
        /// xUnit calls this after each test. The database is disposed first so its files are closed
        /// before the folder is deleted.
        /// </summary>
        public void Dispose()
        {
            _mdb.Dispose();
            // Any error from the delete is swallowed, so a folder that cannot be removed never
            // fails a test.
            try { Directory.Delete(_sDir, true); } catch { }
        }

        /// <summary>
        /// The arguments after the table name alternate between column name and value, as every
        /// call in this class writes them.
        /// </summary>
        void Ins(string sTable, params object[] a)
        {
            Shared.Ins(_mdb, sTable, a);
        }

        /// <summary>
        /// The cache is built over _dbi and assigned back to it before any read. It should then
        /// show the seeded item, the room type with a quantity of 2, the check-in parameter and
        /// both room names (101 and 102).
        /// </summary>
        [Fact]
        public void Caches_LoadItemsSubItemsAndParams()
        {
            GalvaRix.Cache.CCache Cache = new GalvaRix.Cache.CCache(_dbi);
            _dbi.Cache = Cache;

            Assert.Equal("Hotel", Cache.Items.Get(1).sName);
            Assert.Equal("Double", Cache.SubItems.Get(1, 1).sName);
            Assert.Equal(2, Cache.SubItems.Get(1, 1).iQty);
            Assert.Equal("14:00", _dbi.GetParam(1, "CheckInTime"));
            Assert.Equal(2, _dbi.tblSIRoomsNames(1, 0).Count);
        }

        /// <summary>
        /// Fill loads order 10 for the reservation form. The one room line should carry room 101
        /// and the 300 price, and the night count should be the order's 3.
        /// </summary>
        [Fact]
        public void Reservation_FillsTheBookingAndItsLines()
        {
            CReservation Res = new CReservation { DBInterface = _dbi };
            DataSet ds = null;
            Assert.True(Res.Fill(1, 1, eOrderLineType_t.Reservation, 10, 0, ref ds, false, eInvoiceType_t.Invoice, false, false, 0, eResFill_t.ResForm));
            Assert.Single(Res.lstSubItems);
            Assert.Equal(101, Res.lstSubItems[0].iRoomId);
            Assert.Equal(300m, Res.lstSubItems[0].cPrice);
            Assert.Equal(3, Res.iNights);
        }

        /// <summary>The meal codes as a server keeps them: each meal type with the code joined to it, 0 for one without.</summary>
        class MealsCodesDbi : CDBInterface
        {
            readonly CMdb _mdb;
            public MealsCodesDbi(CMdb mdb) : base(mdb) { _mdb = mdb; }
            /// <summary>
            /// The left join returns every extra of item 1, and ifnull turns a missing join into
            /// meal code 0. The query reads item 1 whatever iItemId is passed in.
            /// </summary>
            public override DataSet dsMealsCode(short iItemId) => _mdb.ds("select E.iExtraId, ifnull(J.iRightId, 0) as iMealCode from ItemExtrasPriceList E left join tblJoins J on J.iItemId = E.iItemId and J.iLeftId = E.iExtraId and J.iJoinType = 22 where E.iItemId = 1 order by E.iExtraId");
        }

        /// <summary>
        /// Extras 7 and 8 both come back with code 0. The test checks that CMealsCodes then gives
        /// extra 8 code 5 rather than leaving it without one.
        /// </summary>
        [Fact]
        public void MealsCodes_TwoMealTypesWithoutACodeGetOneEach()
        {
            Ins("ItemExtrasPriceList", "iItemId", (short)1, "iExtraId", 7, "sDesc", "Breakfast", "bActive", true);
            Ins("ItemExtrasPriceList", "iItemId", (short)1, "iExtraId", 8, "sDesc", "Dinner", "bActive", true);
            Assert.Equal(5, new CMealsCodes(new MealsCodesDbi(_mdb)).iMealCode(1, 8));
        }

        /// <summary>
        /// The range runs from _dt0 to _dt0+6. It holds all three booked nights of room 101, so the
        /// occupancy total is 3.
        /// </summary>
        [Fact]
        public void OccupancyReport_CountsTheBookedNightsOfTheRange()
        {
            COccRpts Rpt = new COccRpts(_dbi, eLang_t.Esh, "Occ", 1, 0, _dt0, _dt0.AddDays(6));
            Assert.True(Rpt.Fill(false));
            Assert.Equal(3, Rpt.TotalInfo.iOcc);
        }

        /// <summary>
        /// Summing cLina over every line of order 10 gives the whole booking's 300, however the
        /// report splits it into lines.
        /// </summary>
        [Fact]
        public void IncomeReport_HasTheBookingsRevenue()
        {
            CStat2 Stat = new CStat2(_dbi, eLang_t.Esh);
            Assert.True(Stat.FillStatLines(eFillSource_t.UserRequest, 1, 0, _dt0, _dt0.AddDays(6), cStat2_ReportType_e.ByDatesRange, false, false, false, false, 0));
            Assert.Equal(300m, Stat.lstDataAsIs.Where(l => l.iOrderId == 10).Sum(l => l.cLina));
        }

        /// <summary>
        /// The booking is moved to fixed dates so the stay crosses a month boundary regardless of
        /// today's date.
        /// </summary>
        [Fact]
        public void IncomeByMonth_SplitsTheDiscountOfAStayOverTwoMonths()
        {
            // The booking at 10% off, from 30 January to 2 February.
            DateTime d1 = new DateTime(2024, 1, 30);
            // @b is d1+3, which is 2 February. The same two parameters serve both updates below,
            // and the Orders update uses only @a.
            var p = new[] { new EzSqlParam(SqlDbType.DateTime, d1, "@a"), new EzSqlParam(SqlDbType.DateTime, d1.AddDays(3), "@b") };
            // Both updates have no where clause. They touch the one seeded reservation and the one
            // seeded order.
            Assert.True(_mdb.ExecuteSQL("update Reservations set dtStart = @a, dtEnd = @b", p) && _mdb.ExecuteSQL("update Orders set dtStart = @a, cDiscount = 10", p));
            CStat2 Stat = new CStat2(_dbi, eLang_t.Esh);
            // The range from 1 January to 1 March covers both months of the stay.
            DataSet ds = Stat.dsIncomeDetails(eFillSource_t.UserRequest, 1, 0, "Income", new DateTime(2024, 1, 1), new DateTime(2024, 3, 1), cStat2_ReportType_e.ByDatesRange);
            // The detail rows are grouped by month, giving one row for January and one for
            // February.
            DataSet dsMonths = Stat.dsIncome_GroupBy(new CItem { iItemId = 1 }, false, 1, ds.Tables[0].DefaultView, CStat2.cStat2_EntityType_e.ByMonth);
            // 30 off 300, half in each month.
            Assert.Equal(new[] { 15m, 15m }, dsMonths.Tables[0].AsEnumerable().Select(r => r.Field<decimal>("cDiscount")));
        }

        /// <summary>
        /// The detailed income report is rendered as XML, and the test checks that the report name
        /// passed in appears as the sRptName element.
        /// </summary>
        [Fact]
        public void IncomeDetailedXml_CarriesTheReportsHeader()
        {
            string sXml = new CStat2(_dbi, eLang_t.Esh).xmlIncome_Detailed(null, false, 1, "Income", _dt0, _dt0.AddDays(6), CStat2.cStat2_EntityType_e.ByItem);
            Assert.Contains("<sRptName>Income</sRptName>", sXml);
        }

        /// <summary>The order extras as a server gives them to the income report: dated on their day, which the local rows leave empty.</summary>
        class DatedExtrasDbi : CDBInterface
        {
            public DatedExtrasDbi(CMdb mdb) : base(mdb) { }
            public override DataSet dsRptIncome_ResExtras(short iItemId, bool bHeadOffice, cStat2_ReportType_e eReportType, DateTime dtStart, DateTime dtEnd, DateTime dtTimePoint, bool bByPackages, bool bIncludeCancelaed, bool bIgnoreProfitCenters, short iExtraId, int iOrderId)
            {
                // Calls the base class for the local rows first, then adjusts them.
                DataSet ds = base.dsRptIncome_ResExtras(iItemId, bHeadOffice, eReportType, dtStart, dtEnd, dtTimePoint, bByPackages, bIncludeCancelaed, bIgnoreProfitCenters, iExtraId, iOrderId);
                // The chained assignment copies each row's dtValue into both R_dtStart and
                // R_dtEnd. Each extra then starts and ends on its own day and falls inside the
                // report range.
                foreach (DataRow dr in ds.Tables[0].Rows) dr["R_dtStart"] = dr["R_dtEnd"] = dr["dtValue"];
                return ds;
            }
        }

        /// <summary>
        /// The extra's price list price (80) is not what is counted. Two units on a 50 coupon give
        /// 2 × 50 = 100 in the coupons-only extras column.
        /// </summary>
        [Fact]
        public void IncomeReport_AnExtraOnACouponThatMultipliesByQuantity_CountsQuantityTimesCouponValue()
        {
            // Two units of extra 9 on paying coupon 3 (value 50, multiplied by the quantity).
            Ins("ItemExtrasPriceList", "iItemId", (short)1, "iExtraId", 9, "sDesc", "Spa day", "cPrice", 80m, "bActive", true);
            Ins("CouponTypes", "iItemId", (short)1, "iCouponId", 3, "sDesc", "Spa", "bActive", true, "bMyCoupon", false, "cCouponValue", 50m, "iCouponCompanyId", 0, "iFlag", 1, "iCouponType", (short)0);
            // cAdds is 0, so the amount can only come from the coupon's value.
            Ins("Adds", "iItemId", (short)1, "iLineId", 30, "iOrderId", 10, "iLineType", (short)0, "iExtraId", 9, "iQty", 2, "cAdds", 0m, "iLineStatus", (short)1, "iStatus", (short)1,
                "dtValue", _dt0, "bCoupon", true, "iCouponId", 3, "iCouponItemId", (short)1);
            CStat2 Stat = new CStat2(new DatedExtrasDbi(_mdb), eLang_t.Esh);
            Assert.True(Stat.FillStatLines(eFillSource_t.UserRequest, 1, 0, _dt0, _dt0.AddDays(6), cStat2_ReportType_e.ByDatesRange, false, false, false, false, 0));
            Assert.Equal(100m, Stat.lstDataAsIs.Where(l => l.iAddsLineId == 30).Sum(l => l.cExtras_CouponsOnly));
        }

        /// <summary>
        /// With VAT-inclusive reporting, order 10's single line keeps the full 300 as its
        /// foreign-currency total without coupons, and the 50 coupon amount stays as its discount.
        /// </summary>
        [Fact]
        public void IncomeReport_WithVat_ARoomOnACouponAmount_KeepsItsForeignCurrencyTotalAndDiscount()
        {
            // The room line of order 10 (300) is on a coupon of 50.
            Assert.True(_mdb.ExecuteSQL("update Reservations set bCoupon = 1, cDiscount = 50 where iLineId = 1"));
            CStat2 Stat = new CStat2(_dbi, eLang_t.Esh);
            Assert.True(Stat.FillStatLines(eFillSource_t.UserRequest, 1, 0, _dt0, _dt0.AddDays(6), cStat2_ReportType_e.ByDatesRange, false, false, false, false, 0));
            // Assert.Single also checks that order 10 produces exactly one line.
            CStatLine Line = Assert.Single(Stat.lstDataAsIs, l => l.iOrderId == 10);
            Assert.Equal(new[] { 300m, 50m }, new[] { Line.cLina_NoCoupons_ForiegnCurrency, Line.cDiscount });
        }

        /// <summary>
        /// A coupon amount of 117 that includes 17 percent VAT becomes 117 / 1.17 = 100 once the
        /// report is set to show amounts without VAT.
        /// </summary>
        [Fact]
        public void IncomeReport_WithoutVat_ARoomWithVatOnACouponAmount_TakesTheVatOffTheCouponTotal()
        {
            // The room line of order 10, priced with VAT 17, is on a coupon of 117.
            Assert.True(_mdb.ExecuteSQL("update Reservations set bCoupon = 1, cDiscount = 117 where iLineId = 1"));
            // Both parameters are set after the constructor and before the report is built, so the
            // report reads them.
            _dbi.SetParam(1, "cVat", "17");
            _dbi.SetParam(1, "bRptsWithNoVat", "True");
            CStat2 Stat = new CStat2(_dbi, eLang_t.Esh);
            Assert.True(Stat.FillStatLines(eFillSource_t.UserRequest, 1, 0, _dt0, _dt0.AddDays(6), cStat2_ReportType_e.ByDatesRange, false, false, false, false, 0));
            Assert.Equal(100m, Assert.Single(Stat.lstDataAsIs, l => l.iOrderId == 10).cLina_CouponsOnly);
        }

        [Fact]
        public void IncomeExtrasOfABranch_KeepAReservationExtraOfAnOrderWhoseRoomIsInTheBranch()
        {
            // Room type 1 is in branch 2; order 10 has extra 9 (80) of its own, on no room line.
            Assert.True(_mdb.ExecuteSQL("update SubItems set iItemBranchId = 2 where iItemId = 1"));
            Ins("ItemExtrasPriceList", "iItemId", (short)1, "iExtraId", 9, "sDesc", "Spa day", "cPrice", 80m, "bActive", true);
            Ins("Adds", "iItemId", (short)1, "iLineId", 30, "iOrderId", 10, "iLineType", (short)0, "iExtraId", 9, "iQty", 1, "cAdds", 80m, "iLineStatus", (short)1, "iStatus", (short)1, "dtValue", _dt0);
            CStat2 Stat = new CStat2(new DatedExtrasDbi(_mdb), eLang_t.Esh);
            // The item is 1 and the branch is 2, with an extra trailing argument of -99.
            Assert.True(Stat.FillStatLines(eFillSource_t.UserRequest, 1, 2, _dt0, _dt0.AddDays(6), cStat2_ReportType_e.ByDatesRange, false, false, false, false, 0, -99));
            Assert.Contains(Stat.lstDataAsIs, l => l.iAddsLineId == 30);
        }

        /// <summary>
        /// With room and meals reported separately, the breakfast is taken off a VAT-inclusive
        /// price list.
        /// </summary>
        [Fact]
        public void IncomeReport_WithoutVat_TakesTheVatOffTheBreakfastOfAPriceListWithVat()
        {
            // Bed and breakfast; the breakfast (extra 7) costs 11.70 on a price list with VAT 17.
            Assert.True(_mdb.ExecuteSQL("update Reservations set iBoardBase = 3 where iLineId = 1"));
            Ins("ItemExtrasPriceList", "iItemId", (short)1, "iExtraId", 7, "sDesc", "Breakfast", "cPrice", 11.7m, "bActive", true);
            // Each entry is split on '=' into a parameter name and a value for hotel 1.
            foreach (string s in new[] { "bRptIncome_SaparateRoomAndMeals=True", "iDefaultInPriceMeal_1=7", "iExtrasPriceListIncVat=1", "cVat=17", "bRptsWithNoVat=True" })
                _dbi.SetParam(1, s.Split('=')[0], s.Split('=')[1]);
            CStat2 Stat = new CStat2(_dbi, eLang_t.Esh);
            Assert.True(Stat.FillStatLines(eFillSource_t.UserRequest, 1, 0, _dt0, _dt0.AddDays(6), cStat2_ReportType_e.ByDatesRange, false, false, false, false, 0));

            // Three nights of two adults: six breakfasts at 10 without VAT.
            Assert.Equal(60m, Stat.lstDataAsIs.Where(l => l.iExtraId == 7).Sum(l => l.cExtras_NoCoupons));
        }

        /// <summary>
        /// The order is priced without VAT, so the coupon units used on its invoice are net
        /// amounts. Two units at 50 give 100, and 17 percent VAT on top is 17.
        /// </summary>
        [Fact]
        public void RevenueByInvoice_AUsedCouponOfAnOrderPricedWithoutVat_HasTheVatOnTop()
        {
            // Order 10 is priced without VAT; its invoice uses two coupon units (Mimush) at 50.
            Assert.True(_mdb.ExecuteSQL("update Orders set bPriceWithNoVat = 1 where iOrderId = 10"));
            _dbi.SetParam(1, "cVat", "17");
            // The invoice header ties invoice key 1 to order 10 of hotel 1 on _dt0.
            Ins("InvoiceHeader", "iItemId", (short)1, "iInvoiceInternalKey", 1, "iInvoiceId", 1, "iInvoiceType", (int)eInvoiceType_t.Invoice, "dtCreated", _dt0, "dtValue", _dt0, "iResItemId", (short)1, "iOrderId", 10);
            // The line's ref type marks it as a used coupon unit line, with a quantity of 2 and a
            // unit price of 50.
            Ins("InvoiceLines", "iItemId", (short)1, "iInvoiceInternalKey", 1, "iLineId", 1, "iRefType", (int)eRefType_t.MimushExtraLine, "iRefId", 1, "iQty", 2, "cUnitPrice", 50m, "cVat", 17m);

            // The one-day range and the Mimushim filter should yield exactly one revenue line.
            RptRevenueByInvLine Line = Assert.Single(new RptRevenueByInv(_dbi, eLang_t.Esh).Lines(1, _dt0, _dt0, eIncludeCouponsAndMimushim_t.Mimushim, false, 0, 0, 0));
            Assert.Equal(100m, Line.cSumHayav);
            Assert.Equal(17m, Line.cSumVat);
        }

        /// <summary>The owner report's rent line of order 10 (300, country currency), and its invoice line paying 300 for it.</summary>
        class PaidRentDbi : CDBInterface
        {
            public PaidRentDbi(CMdb mdb) : base(mdb) { }
            /// <summary>
            /// Builds a one-table set whose columns are named by the comma list and typed as
            /// object, and fills one row from the values in order. DataRowCollection.Add throws if
            /// there are more values than columns.
            /// </summary>
            static DataSet Ds(string sCols, params object[] a)
            {
                DataSet ds = new DataSet();
                DataTable t = ds.Tables.Add();
                foreach (string s in sCols.Split(',')) t.Columns.Add(s, typeof(object));
                t.Rows.Add(a);
                return ds;
            }
            public override DataSet dsRptPropOwner(short iItemId, DateTime dtStart, DateTime dtEnd, int iPropertyOwnerId, short iCountryCurrency, decimal cVat, decimal cExchangeRate_1, decimal cExchangeRate_2)
            {
                // The first table holds order 10's rent line of 300, with its dates taken from the
                // requested start. Three empty tables follow, so the set has four tables.
                DataSet ds = Ds("iStatus,iOrderId,iItemId,iSubItemId,iReservationLineId,bMonthly,iCurrency,iAgentId,iClientId,dtStart,dtEnd,cExchangeRate,cLina_1", 1, 10, 1, 1, 1, false, 0, 0, 5, dtStart, dtStart.AddDays(2), 1m, 300m);
                for (int i = 0; i < 3; i++) ds.Tables.Add();
                return ds;
            }
            /// <summary>
            /// Whatever line is asked for, the answer is one invoice line of type
            /// Reservations_MonthlyPaiment that pays 300, the full rent.
            /// </summary>
            public override DataSet dsInvoiceHeaderLines_ByRefTypeId(short iItemId, short iResItemId, short iRefType, int iRefId)
                => Ds("iRefType,iRefId2,iInvoiceType,IL_cAmount", (int)eRefType_t.Reservations_MonthlyPaiment, 0, (int)eInvoiceType_t.Invoice, 300m);
        }

        [Fact]
        public void PropOwnerReport_ARentLineTheClientPaidInFull_IsPaidByTheClient()
        {
            // The report over PaidRentDbi should give one line. Because the invoice amount equals
            // the rent, it is marked as paid by the client.
            var lst = new GalvaRix.Reports.CRptPropOwner(new PaidRentDbi(_mdb), 1).Get(_dt0, _dt0.AddDays(6), 0, 1m, 1m, 0);
            Assert.True(Assert.Single(lst).bPaidByClient);
        }

        /// <summary>Hotel 1 invoices through itself, and invoice 701 (key 1) is issued on _dt0: the invoice number on the one row of hotel 1's coupons report that day.</summary>
        int CouponsReportInvoiceId()
        {
            // Hotel 1 is made its own invoicing item so invoice 701 is found under it.
            Assert.True(_mdb.ExecuteSQL("update Items set iInvoiceItemId = 1 where iItemId = 1"));
            Ins("InvoiceHeader", "iItemId", (short)1, "iInvoiceInternalKey", 1, "iInvoiceId", 701, "iInvoiceType", (int)eInvoiceType_t.Invoice, "dtCreated", _dt0, "iResItemId", (short)1);
            // The report covers the single day _dt0, the day invoice 701 is created.
            DataSet ds = new GalvaRix.Reports.CRptCoupons(_dbi, 1, eLang_t.Esh).dsGet(1, _dt0, _dt0);
            // Assert.Single fails on zero rows or on more than one row. That is what the two-sons
            // test relies on to catch a duplicated coupon.
            return Convert.ToInt32(Assert.Single(ds.Tables[0].Rows.Cast<DataRow>())["iCouponInvoiceId"]);
        }

        [Fact]
        public void CouponsReport_Decoded_GivesACashRegisterCouponItsInvoiceNumber()
        {
            // The cash register sold coupon 1 of hotel 1 on invoice 701 (key 1).
            Ins("CouponTypes", "iItemId", (short)1, "iCouponId", 1, "sDesc", "Gift", "iCouponCompanyId", 5);
            Ins("InvoiceLines", "iItemId", (short)1, "iInvoiceInternalKey", 1, "iLineId", 1, "iCouponItemId", 1, "iCouponId", 1, "iQty", 1, "cAmount", 50m);
            Assert.Equal(701, CouponsReportInvoiceId());
        }

        /// <summary>
        /// Each son is inserted with iInvoiceItemId 1, so both invoice through hotel 1. The
        /// helper's Single check fails if the coupon is listed once per son.
        /// </summary>
        [Fact]
        public void CouponsReport_OfAHotelWithTwoSons_ListsItsCashRegisterCouponOnce()
        {
            // Hotels 2 and 3 are sons of hotel 1, whose cash register sold coupon 1 on invoice 701.
            foreach (short iSon in new short[] { 2, 3 })
                Ins("Items", "iItemId", iSon, "iParentItemId", (short)1, "iChainStatus", 0, "sName", "Son", "iItemType", (short)0, "iInvoiceItemId", (short)1);
            Ins("CouponTypes", "iItemId", (short)1, "iCouponId", 1, "sDesc", "Gift", "iCouponCompanyId", 5);
            Ins("InvoiceLines", "iItemId", (short)1, "iInvoiceInternalKey", 1, "iLineId", 1, "iCouponItemId", 1, "iCouponId", 1, "iQty", 1, "cAmount", 50m);
            Assert.Equal(701, CouponsReportInvoiceId());
        }

        [Fact]
        public void CouponsReport_ARoomOnAChainsOwnCoupon_GetsTheInvoiceNumberOfItsCouponLine()
        {
            // Room line 1 is on own coupon C-1 of type 1 of the chain (item 2), sold on invoice 701 (key 1).
            Ins("CouponTypes", "iItemId", (short)2, "iCouponId", 1, "sDesc", "Chain gift", "bMyCoupon", true);
            Ins("ResLinesLines", "iItemId", (short)1, "iReservationLineId", 1, "iLineType", (short)1, "iLineId", 1, "iCouponItemId", 2, "iCouponId", 1, "sCouponNo", "C-1");
            Ins("CouponLines", "iItemId", (short)2, "iCouponInternalKey", 1, "iCouponId", 1, "sCouponNo", "C-1", "iInvoiceInternalKey", 1);
            Assert.Equal(701, CouponsReportInvoiceId());
        }

        /// <summary>The room board of a station (off-line unless told) in a room block: it picks room 102 of type 1 and answers the rest with defaults.</summary>
        class BlockRoomUser : System.Runtime.Remoting.Proxies.RealProxy
        {
            readonly AppMode _eMode;
            public BlockRoomUser(AppMode eMode = AppMode.OffLine) : base(typeof(GalvaRix.RoomsBoard.IBlockRoom)) { _eMode = eMode; }

            /// <summary>
            /// Answers every interface call made through the transparent proxy. SelectRoom returns
            /// the tuple (true, 1, 102), meaning room 102 of type 1, and the AppMode getter returns
            /// the mode given to the constructor. Any other method returning a value type gets that
            /// type's default, and void or reference-type methods get null.
            /// </summary>
            public override IMessage Invoke(IMessage msg)
            {
                IMethodCallMessage Call = (IMethodCallMessage)msg;
                Type t = ((MethodInfo)Call.MethodBase).ReturnType;
                object o = Call.MethodName == "SelectRoom" ? Tuple.Create(true, 1, (short)102) : Call.MethodName == "get_AppMode" ? (object)_eMode
                    : t.IsValueType && t != typeof(void) ? Activator.CreateInstance(t) : null;
                // The ReturnMessage carries no out arguments and echoes the call's logical
                // context.
                return new ReturnMessage(o, null, 0, Call.LogicalCallContext, Call);
            }
        }

        [Fact]
        public void BlockRoom_OffLine_PutsAStayInProgressWithoutARoomInTheFreeRoom()
        {
            // Line 2 of order 10 began yesterday without a room; room 102 was free on its past day.
            Ins("Reservations", "iItemId", (short)1, "iLineId", 2, "iOrderId", 10, "iLineType", (short)0, "iResLineId", (short)2, "iSubItemId", 1, "iRoomId", (short)0,
                "dtStart", _dt0.AddDays(-1), "dtEnd", _dt0.AddDays(1), "iAdults", (short)2, "iStatus", (short)1, "iLineStatus", (short)1);
            GalvaRix.RoomsBoard.BlockRoom Block = new GalvaRix.RoomsBoard.BlockRoom { Data = _dbi, ItemId = 1, OrderId = 10, ReservationsLineId = 2, ResLineId = 2,
                Permission = eUserPermission_t.Admin, User = (GalvaRix.RoomsBoard.IBlockRoom)new BlockRoomUser().GetTransparentProxy() };
            Assert.True(Block.Click());
            Assert.Equal("102", _mdb.ExecuteScaler("select iRoomId from Reservations where iItemId = 1 and iLineId = 2"));
        }

        /// <summary>
        /// Nights 5 and 6 both move. Room 102 is stored, and dtEnd stays at _dt0+6, so the last
        /// night is not dropped.
        /// </summary>
        [Fact]
        public void BlockRoom_OffLine_MovesAFutureStayWithAllItsNights()
        {
            // Line 2 of order 10, nights 5 and 6 from now without a room, moves whole to the free room 102.
            Ins("Reservations", "iItemId", (short)1, "iLineId", 2, "iOrderId", 10, "iLineType", (short)0, "iResLineId", (short)2, "iSubItemId", 1, "iRoomId", (short)0,
                "dtStart", _dt0.AddDays(5), "dtEnd", _dt0.AddDays(6), "iAdults", (short)2, "iStatus", (short)1, "iLineStatus", (short)1);
            GalvaRix.RoomsBoard.BlockRoom Block = new GalvaRix.RoomsBoard.BlockRoom { Data = _dbi, ItemId = 1, OrderId = 10, ReservationsLineId = 2, ResLineId = 2,
                Permission = eUserPermission_t.Admin, User = (GalvaRix.RoomsBoard.IBlockRoom)new BlockRoomUser().GetTransparentProxy() };
            Assert.True(Block.Click());
            Assert.Equal("102", _mdb.ExecuteScaler("select iRoomId from Reservations where iItemId = 1 and iLineId = 2"));
            Assert.Equal(_dt0.AddDays(6), Convert.ToDateTime(_mdb.ExecuteScaler("select dtEnd from Reservations where iItemId = 1 and iLineId = 2")));
        }

        /// <summary>The central server's room move as an on-line station calls it; it keeps the night count it is given.</summary>
        class OnLineMoveDbi : CDBInterface
        {
            public short iNights;
            public OnLineMoveDbi(CMdb mdb) : base(mdb) { }
            /// <summary>
            /// Records the night count it receives and returns the line id, without touching the
            /// database.
            /// </summary>
            public override int MoveRoom_OnLine(short iResItemId, int iUserId, int iLineId, int iSubItemId_New, short iRoomId_New, DateTime dtStart_New, short iNights, bool bSaveHistory) { this.iNights = iNights; return iLineId; }
        }

        /// <summary>
        /// Yesterday to tomorrow under the last-night convention is three nights. The on-line path
        /// must pass all 3 to MoveRoom_OnLine, not only the nights from today on.
        /// </summary>
        [Fact]
        public void BlockRoom_OnLine_MovesAWholeStayInProgressWithAllItsNights()
        {
            // Line 2 of order 10, yesterday to tomorrow (three nights) without a room, moves whole to the free room 102.
            Ins("Reservations", "iItemId", (short)1, "iLineId", 2, "iOrderId", 10, "iLineType", (short)0, "iResLineId", (short)2, "iSubItemId", 1, "iRoomId", (short)0,
                "dtStart", _dt0.AddDays(-1), "dtEnd", _dt0.AddDays(1), "iAdults", (short)2, "iStatus", (short)1, "iLineStatus", (short)1);
            OnLineMoveDbi Dbi = new OnLineMoveDbi(_mdb);
            GalvaRix.RoomsBoard.BlockRoom Block = new GalvaRix.RoomsBoard.BlockRoom { Data = Dbi, ItemId = 1, OrderId = 10, ReservationsLineId = 2, ResLineId = 2,
                Permission = eUserPermission_t.Admin, User = (GalvaRix.RoomsBoard.IBlockRoom)new BlockRoomUser(AppMode.OnLine).GetTransparentProxy() };
            Assert.True(Block.Click());
            Assert.Equal(3, Dbi.iNights);
        }

        /// <summary>
        /// Scheduling runs before the report is filled. Room 101's last booked night is _dt0+2, so
        /// _dt0+3 is its check-out day, and its first day should hold clean type 1 flagged as
        /// check-out.
        /// </summary>
        [Fact]
        public void CleaningReport_ShowsTheCheckOutCleaningScheduledForTheBooking()
        {
            Assert.True(_dbi.SchedAutoRoomCleanings_OffLine(1, 1));
            CRptCleanings Rpt = new CRptCleanings(_dbi);
            Assert.True(Rpt.Fill(1, 0, ePeriod_t.Daily, _dt0.AddDays(3)));
            CRoomCleaningInfo Room = Rpt.lstRooms.Single(r => r.iRoomId == 101);
            Assert.Equal(1, Room.days[0].iCleanId);
            Assert.True(Room.days[0].bCheckOut);
        }

        /// <summary>
        /// The interface is given a web service over the same token. The remark written through it
        /// must land in the local database, which the plain _dbi then reads back.
        /// </summary>
        [Fact]
        public void Writes_StayLocal_WhenAServiceIsGivenButTheStationIsOffLine()
        {
            CDBInterface dbi = new CDBInterface(_mdb, new CWebService(_mdb.Token));
            Assert.True(dbi.InsUpdtblRemarks(1, etblTextRefType_t.Reservation, 10, "late arrival"));
            Assert.Equal("late arrival", _dbi.dstblRemarks(1, etblTextRefType_t.Reservation, 10).Tables[0].Rows[0]["sRemark"]);
        }

        /// <summary>
        /// The massage runs from 10 to 11, before Avi's 13 o'clock start. The switch still returns
        /// OK, and the activity row's worker becomes 2.
        /// </summary>
        [Fact]
        public void SwitchAttendant_ToAWorkerFreeOnlyOutsideHisHours_MovesTheActivityAndSaysOk()
        {
            // Noa (1) works 9-17 and gives a massage at 10; Avi (2), who can give it, works 13-17.
            _dbi.SetParam(1, "bUseWorkersScheduler", "True");
            foreach (short iWorker in new short[] { 1, 2 })
            {
                // Both workers have iTreats 1, matching the activity's iTreatId, so either of them
                // can give it.
                Ins("ServiceWorkers", "iItemId", (short)1, "iWorkerId", iWorker, "sName", iWorker == 1 ? "Noa" : "Avi", "iWorkerType", 1, "bActive", true, "iTreats", 1);
                Ins("WorkersScheduler", "iItemId", (short)1, "iLineId", (int)iWorker, "iWorkerId", iWorker, "dtStart", _dt0.AddHours(iWorker == 1 ? 9 : 13), "dtEnd", _dt0.AddHours(17), "bActive", true);
            }
            Ins("Activities", "iItemId", (short)1, "iAddsLineId", 20, "iIndex", (short)0, "iActivityItemId", (short)1, "iActivityId", (short)3, "iWorkerId", (short)1,
                "dtStart", _dt0.AddHours(10), "dtEnd", _dt0.AddHours(11), "iQty", (short)1, "iTreatId", 1, "iStatus", (short)1);

            Assert.Equal(eVacancyEngine_RetVal_t.OK, new CSwitchAttendant(_dbi).Switch(1, 1, 2, _dt0));
            Assert.Equal("2", _mdb.ExecuteScaler("select iWorkerId from Activities where iItemId = 1 and iAddsLineId = 20"));
        }

        /// <summary>The on-line search of hotel 1: its room type 1 is free on any single night, never on two in a row.</summary>
        class NoTwoNightsDbi : CDBInterface
        {
            public NoTwoNightsDbi(CMdb mdb) : base(mdb) { }

            /// <summary>
            /// Returns one row for room type 1 named "Double". The row's 15 values fill the first
            /// 15 of 18 columns, and the remaining picture columns are left null. Columns added
            /// without a type are string columns, so the values are stored as text.
            /// </summary>
            public override DataSet ResEngine(short iItemId, short iItemBranchId, string sAction, DateTime dtStart, short iNights, short iCurrency)
            {
                DataSet ds = new DataSet();
                DataTable t = ds.Tables.Add();
                foreach (string c in "iItemId iSubItemId iPriceSubItemId iQty iDisplayMaxPersons iMaxAdults iMaxChilds iMaxInfants iMaxPersons bDorm bMngByBed iAdultsIncInPrice iFacility_Flag iFacility_Flag_100 sName sName_1 sPic sPicList".Split(' '))
                    t.Columns.Add(c);
                t.Rows.Add(1, 1, 1, 2, 3, 2, 1, 0, 3, false, false, 2, 0, 0, "Double");
                return ds;
            }

            public override RalteRia.Data.Response.wsSearchHorels_Response AgencyChannels_SearchHotels(RalteRia.Data.Request.wsSearchHorels_Request Request)
            {
                var Room = new RalteRia.Data.Response.wsSearchHotelRoom { iRoomTypeCode = 1, iAvailable = 1, eBoardBase = RalteRia.Data.Types.eBoardBase_t.BB };
                // The hotel shows room type 1 with one room available only when asked for a single
                // night. For more nights the room list is empty.
                return new RalteRia.Data.Response.wsSearchHorels_Response { aHotels = new[] { new RalteRia.Data.Response.wsSearchHotel { Rooms = Request.iNights > 1 ? new RalteRia.Data.Response.wsSearchHotelRoom[0] : new[] { Room } } } };
            }
        }

        /// <summary>
        /// The request covers two nights for two adults. Each night is free but the pair is not, so
        /// the engine reports the missing sequence rather than a room.
        /// </summary>
        [Fact]
        public void RoomsEngine_NoRoomForTheStayButForEachNight_SaysThereIsNoSequenceOfNights()
        {
            var Request = new GalvaRix.Engine.CEngine_RoomsSearch_Request { iItemId = 1, iLang = 1, dtStart = _dt0, dtCheckOut = _dt0.AddDays(2),
                lstUsrRequestRooms = new System.Collections.Generic.List<GalvaRix.Engine.CEngine_RoomSearch> { new GalvaRix.Engine.CEngine_RoomSearch { iAdults = 2 } } };
            Assert.Equal("There is no sequence of nights in same room", new GalvaRix.Engine.CEngine(new NoTwoNightsDbi(_mdb)).GetRooms(Request).sErr);
        }

        [Fact]
        public void DeltaPrice_OneDormNightOnAFriday_IsInTheTotal()
        {
            // A second room type, a dorm of 8 beds, is written. The returned id confirms it is
            // type 2.
            Assert.Equal(2, _dbi.Upsert_SubItem(new CSubItemDetails { iItemId = 1, iSubItemId = 2, sName = "Dorm", iQty = 8, bDorm = true }));
            Ins("ItemPrice", "iItemId", (short)1, "iLineId", 1, "iSubItemId", (short)2, "dtStart", new DateTime(2001, 1, 1), "dtEnd", new DateTime(2099, 1, 1), "bActive", true, "cMidWeek", 80m, "cWeekEnd", 100m);
            _dbi.SetParam(1, "bWeekend_6", "True");
            // Gives the next Friday, or today if it is a Friday. For example, on a Tuesday (2): (5
            // - 2 + 7) % 7 = 3, and three days later is Friday.
            DateTime dtFriday = _dt0.AddDays(((int)DayOfWeek.Friday - (int)_dt0.DayOfWeek + 7) % 7);
            System.Collections.ArrayList a = null, c = null, i = null;
            // Two adults, one night: 2 x the one-night weekend rate, which falls back to the weekend rate.
            Assert.Equal(200m, new GalvaRix.CRoomRateFactory(_dbi).GetPrice_OneRoom_Delta(new CItem { iItemId = 1 }, eTariffType_t.Reg, eOthHu_t.None, 2, 0, 0, eBoardBase_t.NotSet_ByPriceLevel,
                dtFriday, 1, 2, 0, 0, 0, ref a, ref c, ref i));
        }

        /// <summary>
        /// The night from _dt0+1 to _dt0+2 is inside room 101's booking. Room 101 shows 0 vacancy,
        /// room 102 shows 1, and the room type totals 1.
        /// </summary>
        [Fact]
        public void VacancyEngine_FindsTheFreeRoom()
        {
            CSubItemVacancy v = new CRoomsVacancyEngine(_dbi).Get(1, 1, _dt0.AddDays(1), _dt0.AddDays(2), 0);
            Assert.Equal(1, v.iVacancy);
            Assert.Equal(0, v.Rooms.Single(r => r.iPK == 101).iVacancy);
            Assert.Equal(1, v.Rooms.Single(r => r.iPK == 102).iVacancy);
        }

        [Fact]
        public void VacancyEngine_ABookingOfARoomTypeNotLoaded_FailsInsteadOfFreeingTheRoomsBookedAfterIt()
        {
            // An earlier line of room type 9, which the hotel has not, comes first; room 101 stays booked.
            Ins("Reservations", "iItemId", (short)1, "iLineId", 2, "iOrderId", 10, "iLineType", (short)0, "iResLineId", (short)2, "iSubItemId", 9, "iRoomId", (short)0,
                "dtStart", _dt0.AddDays(-1), "dtEnd", _dt0.AddDays(1), "iAdults", (short)2, "iStatus", (short)1, "iLineStatus", (short)1);
            Assert.ThrowsAny<Exception>(() => new CRoomsVacancyEngine(_dbi).Get(1, _dt0.AddDays(1), _dt0.AddDays(2)));
        }
    }
}
