/*
 * Unit tests in xUnit for the bookkeeping export records, invoice lines and barcodes, reservation
 * totals, sale prices, order upsert checks and the activity extras cache. Each test builds its
 * input by hand and asserts exact strings, amounts or error codes. The order tests share one
 * in-memory model double and a request builder. The cache tests each create their own database in
 * a fresh temporary folder and remove it afterwards.
 */
using System;
using System.Collections.Generic;
using System.Data;
using EldeTro;
using GalvaRix.HashExport;
using GalvaRix.Invoice;
using GalvaRix.Order;
using RalteRia.Data.Entity;
using RalteRia.Data.Request;
using RalteRia.Data.Response;
using RalteRia.Data.Types;
using Xunit;

namespace Enterprise.Tests
{
    public class P001_BookKeeping
    {
        [Fact]
        public void One_HeaderAndTrailer_Are200CharRecords()
        {
            // The code "07" passed to the header follows its three leading characters, and the
            // remark follows that code.
            var h = new COne_HeaderLine("07") { sRemark = "exp", sFolderName = "F1" };
            string sH = h.ToString();
            Assert.Equal(200, sH.Length);
            Assert.StartsWith("21207exp ", sH);
            // The folder name takes a 20-character field that starts at offset 71.
            Assert.Equal("F1", sH.Substring(71, 20).Trim());

            // The footer writes the invoice and line counts zero-padded, then debits and credits
            // right-aligned in 12 characters with two decimals: 1234.5 becomes "     1234.50".
            var f = new COne_FooterLine { iTotal_Invoices = 2, iTotal_InvoiceLines = 5, cTotal_Debits = 1234.5M, cTotal_Credits = 10M };
            string sF = f.ToString();
            Assert.Equal(200, sF.Length);
            Assert.Equal("99901000000002000000005", sF.Substring(0, 23));
            Assert.Equal("     1234.50", sF.Substring(23, 12));
            Assert.Equal("       10.00", sF.Substring(35, 12));
        }

        [Fact]
        public void Hash_MoveInLine_DosRecord_PlacesFieldsByWidth()
        {
            // bHashDos selects the DOS record layout; bReverseHeb is off, so the text fields are
            // expected to stay as given.
            var p = new CBookKeepingExportParams(null, 1) { bHashDos = true, bReverseHeb = false };
            var ml = new CHash_MoveInLine(p)
            {
                sMoveType = "HSH", sRef1 = "123", sRef2 = "77", iCurrency = 0,
                dtRef1 = new DateTime(2024, 3, 5), dtValue = new DateTime(2024, 3, 6),
                sDetails = "room", sAccDebit1 = "1001", sAccCredit1 = "4000",
                cAccDebit1 = 117M, cAccCredit1 = 117M
            };
            string s = ml.ToString();
            // The move type is followed by sRef1 zero-padded to five digits: "123" becomes
            // "00123".
            Assert.StartsWith("HSH00123", s);
            // Both dates are written as ddMMyy, so 5 March 2024 gives "050324" and 6 March gives
            // "060324".
            Assert.Equal("050324060324", s.Substring(13, 12));
            // A local-currency move writes "$" as its currency code.
            Assert.Equal("$ ", s.Substring(25, 2));
            // Details take 22 characters from offset 27; the debit account takes 8 from 49 and the
            // credit account 8 from 65.
            Assert.Equal("room", s.Substring(27, 22).Trim());
            Assert.Equal("1001", s.Substring(49, 8).Trim());
            Assert.Equal("4000", s.Substring(65, 8).Trim());
        }
    }

    public class P001_InvoiceLine
    {
        [Fact]
        public void Price_TakesFlatThenPercentDiscount_AndUnitPriceReversesIt()
        {
            // Traced: 2 × 50 = 100, minus the flat discount of 10 gives 90, minus 10 percent gives
            // 81. Taking the percent first would give 80, so the order of the two discounts
            // matters.
            var l = new CInvoiceLine { iQty = 2, cUnitPrice = 50, cDiscount = 10, cResDiscount = 10 };
            Assert.Equal(81M, l.cCalaculatedPrice);
            l.cPrice = 81M;
            // The reverse: 81 / 0.9 = 90, plus 10 gives 100, divided by the quantity 2 gives 50.
            Assert.Equal(50M, l.cCalaculatedUnitPrice);
        }

        [Fact]
        public void Barcode_RoundTrips_AndKeepsRoomOnlyForRooms()
        {
            // The barcode reads item, item type, internal key and room, joined by '~'. A sub-item
            // keeps its room 7.
            Assert.Equal("12~1~500~7", new CBarcode(12, eInternalItemType_t.SubItem, 500, 7).ToString());
            // An extra is written with room 0 even though it was given room 7.
            Assert.Equal("12~2~33~0", new CBarcode(12, eInternalItemType_t.Extra, 33, 7).ToString());
            var b = new CBarcode();
            b.FromString("12~1~500~7");
            Assert.Equal(eInternalItemType_t.SubItem, b.eInternalItemType);
            Assert.Equal(500, b.iItemInternalKey);
            Assert.Equal((short)7, b.iRoomId);
        }
    }

    /// <summary>
    /// Checks that the reservation discount is taken on the sub-item, on its adds and on the
    /// reservation's own adds. Only an add in a currency other than the reservation's is divided by
    /// the exchange rate.
    /// </summary>
    public class P001_Reservation
    {
        [Fact]
        public void Total_DiscountsEveryLine_AndConvertsOnlyForeignExtras()
        {
            var r = new GalvaRix.CReservation { cDiscount = 10, iCurrency = 0, cExchangeRate = 4 };
            var si = new CSubItem { cPrice = 200 };
            si.lstAdds = new List<CAdd> { new CAdd { cPrice = 100, iCurrency = 1 } };
            r.lstSubItems = new List<CSubItem> { si };
            r.lstAdds = new List<CAdd> { new CAdd { cPrice = 50, iCurrency = 0 } };
            // 200 - 20, (100 - 10) / 4, 50 - 5
            Assert.Equal(180M + 22.5M + 45M, r.cTotal);
        }
    }

    public class P001_SalePrice
    {
        [Fact]
        public void EarlyCheckIn_TakesPercentOnlyOnItsDaysWithinRange()
        {
            // 2024-03-04 is a Monday (bit 1); iX 2 allows Mondays only.
            var s = new GalvaRix.CItemSalePrice(eLang_t.Esh) { iYType = 20, iX = 2, cY = 15, dtStart = new DateTime(2024, 3, 1), dtEnd = new DateTime(2024, 3, 31) };
            // iYType 20 is the value that makes the sale an early check-in sale.
            Assert.Equal(eSaleType_t.EarlyCheckInSale, s.eSaleType);
            // 15 percent off 200 gives 170 on an allowed Monday inside the range.
            Assert.Equal(170M, s.GetExtraPrice_AfterSaleDiscount(200M, new DateTime(2024, 3, 4)));
            // 5 March 2024 is a Tuesday, which the day mask leaves out, so the price stays 200.
            Assert.Equal(200M, s.GetExtraPrice_AfterSaleDiscount(200M, new DateTime(2024, 3, 5)));
            // 1 April is outside dtStart to dtEnd, so no discount is taken even though it is a
            // Monday.
            Assert.Equal(200M, s.GetExtraPrice_AfterSaleDiscount(200M, new DateTime(2024, 4, 1)));
        }
    }

    public class P001_Order
    {
        /// <summary>
        /// A hand-made model for the order checks. Params stands in for the item params, and
        /// GetItemParam gives "" for a name it lacks. Rooms_ is what RoomNames returns, and Extra_
        /// is the price given for every extra. The coupon lookups return 0 or null.
        /// </summary>
        class Model : EzApi.Iface.IPreUpsertModel
        {
            public Dictionary<string, string> Params = new Dictionary<string, string>();
            public DataSet Rooms_ = new DataSet();
            public string Translate(int iTextId, short iLang) { return iTextId.ToString(); }
            public string Translate(string sKey, short iLang) { return sKey; }
            public string GetItemParam(short iItemId, string sParamName) { return Params.TryGetValue(sParamName, out var s) ? s : ""; }
            public Order Order { get; set; }
            public List<OrderRoom> Rooms { get; set; }
            public List<OrderRoom> RoomList { get; set; }
            public Dictionary<int, Extra> Extras { get; set; }
            public ExtraPrice Extra_;
            public ExtraPrice Extra(short iItemId, short iExtraId) { return Extra_; }
            public int? Inventory(short iExtraId, int iDays) { return null; }
            public Dictionary<short, CResturante_Seat_Settings> SeatSettings { get; set; }
            public Dictionary<short, Dictionary<int, PacakgeRoom>> PackageRooms { get; set; }
            public DataSet RoomNames { get { return Rooms_; } }
            public bool HasRomingList { get; set; }
            public short CountryCurrency { get; set; }
            public short ParentItmId { get; set; }
            public short AgentType(short iItemId, short iAgentId) { return 0; }
            public string Tel { get; set; }
            public string Tel2 { get; set; }
            public string EMail { get; set; }
            public string Address { get; set; }
            public string ID { get; set; }
            public short Country { get; set; }
            public bool MandatoryCustField_0 { get; set; }
            public bool MandatoryCustField_1 { get; set; }
            public bool MandatoryCustField_2 { get; set; }
            public int CouponUsed(short iItemId, int iOrderId, short iCouponId, string sCouponNo) { return 0; }
            public DataSet CouponExtras(short iItemId, short iCouponId, string sCouponNo) { return null; }
            public DataSet CouponType(short iItemId, short iCouponId) { return null; }
            public DataSet CouponLines(short iItemId, short iCouponId, string sCouponNo) { return null; }
            public DataSet CouponHeader(short iItemId, short iCouponId) { return null; }
            public int CouponCompany(short iCouponId) { return 0; }
        }

        /// <summary>
        /// Builds an order for item 1 and client 9 with the given reservation mode and rooms.
        /// </summary>
        static UpsertOrderRequest Request(short iMode, params OrderRoom[] rooms)
        {
            return new UpsertOrderRequest { Order = new Order { ItemId = 1, ClientId = 9, ReservationMode = iMode, Rooms = new List<OrderRoom>(rooms) } };
        }

        [Fact]
        public void PreUpsert_NeedsRooms_AndARoomOfItsOwnType()
        {
            var m = new Model();
            // An order with no rooms is refused before any room lookup.
            var r = new PreUpsertOrder { Model = m, Request = Request(eReservationMode_t.Reservation) }.Begin();
            Assert.False(r.Ok);
            Assert.Equal((int)UpsertOrderErrorTypes.PleaseSelectRoomType, r.Error);

            // The room table maps sub-item 5 to room 12 and sub-item 6 to room 13.
            var t = m.Rooms_.Tables.Add();
            t.Columns.Add("iSubItemId", typeof(int));
            t.Columns.Add("iRoomId", typeof(short));
            t.Rows.Add(5, (short)12);
            t.Rows.Add(6, (short)13);
            // Room 13 is asked for under sub-item 5, but the table puts it under sub-item 6, so
            // the types do not match.
            r = new PreUpsertOrder { Model = m, Request = Request(eReservationMode_t.Guided, new OrderRoom { SubItemId = 5, RoomId = 13 }) }.Begin();
            Assert.False(r.Ok);
            Assert.Equal((int)UpsertOrderErrorTypes.RoomTypesNotMatch, r.Error);
        }

        [Fact]
        public void MandatoryFields_ReportTheFirstMissingField()
        {
            var m = new Model { Tel = "03-1234567" };
            // The mandatory fields are read from the item param as an int of eResFrmFields flags;
            // here e-mail and telephone are required.
            m.Params["iResFrmMandatoryFields"] = ((int)(eResFrmFields.EMail | eResFrmFields.Tel)).ToString();
            var req = Request(eReservationMode_t.Reservation);
            req.Order.AgentId = 3;
            var r = new MandatoryFields { Model = m, Request = req }.Check();
            Assert.False(r.Ok);
            // The telephone is set, so e-mail is the only field missing, and it is reported as
            // error 8.
            Assert.Equal(8, r.Error);

            m = new Model { Tel = "03-1234567", EMail = "a@b.c" };
            m.Params["iResFrmMandatoryFields"] = ((int)(eResFrmFields.EMail | eResFrmFields.Tel)).ToString();
            // The same request passes once the model also carries an e-mail.
            Assert.True(new MandatoryFields { Model = m, Request = req }.Check().Ok);
        }

        [Fact]
        public void MandatoryFields_AlsoHoldForAnOrderWithoutAgent()
        {
            var m = new Model { Tel = "03-1234567" };
            m.Params["iResFrmMandatoryFields"] = ((int)eResFrmFields.EMail).ToString();
            // The order has no AgentId, and the same error 8 still comes back.
            var r = new MandatoryFields { Model = m, Request = Request(eReservationMode_t.Reservation) }.Check();
            Assert.False(r.Ok);
            Assert.Equal(8, r.Error);
        }

        [Fact]
        public void MandatoryFields_NewOrderWithItsCardPasses()
        {
            var m = new Model();
            m.Params["iResFrmMandatoryFields"] = ((int)eResFrmFields.CCDetails).ToString();
            var req = Request(eReservationMode_t.Reservation);
            // With card details required and no card on the order, the check gives error 17.
            Assert.Equal(17, new MandatoryFields { Model = m, Request = req }.Check().Error);
            req.Order.CCardAsString = "4580000000000000";
            Assert.True(new MandatoryFields { Model = m, Request = req }.Check().Ok);
        }

        [Fact]
        public void Packages_HeaderWithoutLinesIsRefused()
        {
            var req = Request(eReservationMode_t.Reservation);
            // A package header whose Extras list is empty is refused with error 33.
            req.Order.Extras = new List<Extra> { new Extra { ExtraId = 5, IsPackageHeader = true, Extras = new List<Extra>() } };
            var r = new Packages { Model = new Model(), Request = req }.Check();
            Assert.False(r.Ok);
            Assert.Equal(33, r.Error);
        }

        [Fact]
        public void MoreValidation_AgentRaisesDiscountOnAnOrderWithAFreeExtra()
        {
            // Extra_ gives every extra an empty price record, so the free extra's zero price is
            // looked up without failing.
            var m = new Model { Extra_ = new ExtraPrice() };
            m.Params["Max_Discount_AgentNet"] = "20";
            var req = Request(eReservationMode_t.NonSpecificRoom, new OrderRoom { SubItemId = 5, Price = 200, UnitPrice = 200, Checkin = "10/05/2026", Checkout = "12/05/2026",
                Extras = new List<Extra> { new Extra { ExtraId = 7, Qty = 1, Adults = 2, UnitPrice = 0, Price = 0, Date = "10/05/2026" } } });
            req.Permission = ePermissionLevel.AgentNet;
            req.Order.Checkin = "10/05/2026";
            req.Order.Checkout = "12/05/2026";
            req.Order.Discount = 10;
            // An agent-net order with 10 percent discount, below the Max_Discount_AgentNet of 20,
            // and a zero-priced extra must pass. Pre takes the same model and request, and
            // r.Message is shown if the check fails.
            var r = new MoreValidation { Model = m, Request = req, Pre = new PreUpsertOrder { Model = m, Request = req } }.Check();
            Assert.True(r.Ok, r.Message);
        }
    }

    /// <summary>The activity extras cache the activities board reads (GalvaRix.Cache.CCache_AddsMnged).</summary>
    public class P001_Cache
    {
        [Fact]
        public void AddsMnged_DayGetOnTheFirst_LeavesTheMonthsOtherDaysToBeRead()
        {
            // Each test uses its own folder with a trailing separator, so the tests do not share a
            // database.
            string sDir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "P001_Adds_" + Guid.NewGuid().ToString("N")) + System.IO.Path.DirectorySeparatorChar;
            var Token = new EZMisc.CInfoToken { sDataDir = sDir, iItemId = 1 };
            var mdb = Shared.LocalDb(Token);
            try
            {
                DateTime d1 = new DateTime(2026, 5, 1);
                // Extra 7 is an active activity with timing, and order 8 has status 1; both are
                // needed for its rides to appear.
                Assert.True(mdb.ExecuteSQL("insert into ItemExtrasPriceList (iItemId, iExtraId, sDesc, bActive, bIsActivity, bTiming) values (1, 7, 'Horse riding', 1, 1, 1)"));
                Assert.True(mdb.ExecuteSQL("insert into Orders (iItemId, iOrderId, iLineType, iStatus, iClientId) values (1, 8, 0, 1, 0)"));
                // Both inserts get the same parameter array, and each statement uses only its own
                // parameter: @a is the 1st of May and @b the 20th.
                var p = new[] { new EZdb.EzSqlParam(SqlDbType.DateTime, d1, "@a"), new EZdb.EzSqlParam(SqlDbType.DateTime, d1.AddDays(19), "@b") };
                // One ride on the 1st and one on the 20th of the month.
                Assert.True(mdb.ExecuteSQL("insert into Adds (iItemId, iLineId, iOrderId, iLineType, iExtraId, iQty, iLineStatus, iStatus, dtValue, sAdds) values (1, 21, 8, 0, 7, 1, 1, 1, @a, '10:00')", p));
                Assert.True(mdb.ExecuteSQL("insert into Adds (iItemId, iLineId, iOrderId, iLineType, iExtraId, iQty, iLineStatus, iStatus, dtValue, sAdds) values (1, 22, 8, 0, 7, 1, 1, 1, @b, '11:00')", p));
                var Cache = new GalvaRix.Cache.CCache(new EZdb.CDBInterface(mdb));

                Assert.Equal(21, Assert.Single(Cache.AddsMnged.Get(1, d1)).iLineId);
                Assert.Equal(22, Assert.Single(Cache.AddsMnged.Get(1, d1.AddDays(19))).iLineId);
            }
            finally { mdb.Dispose(); try { System.IO.Directory.Delete(sDir, true); } catch { } }
        }

        [Fact]
        public void AddsMnged_OrderCancelledThenRestored_ShowsItsRideAgain()
        {
            string sDir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "P001_Adds_" + Guid.NewGuid().ToString("N")) + System.IO.Path.DirectorySeparatorChar;
            var mdb = Shared.LocalDb(new EZMisc.CInfoToken { sDataDir = sDir, iItemId = 1 });
            try
            {
                DateTime d1 = new DateTime(2026, 5, 1);
                Assert.True(mdb.ExecuteSQL("insert into ItemExtrasPriceList (iItemId, iExtraId, sDesc, bActive, bIsActivity, bTiming) values (1, 7, 'Horse riding', 1, 1, 1)"));
                Assert.True(mdb.ExecuteSQL("insert into Orders (iItemId, iOrderId, iLineType, iStatus, iClientId) values (1, 8, 0, 1, 0)"));
                Assert.True(mdb.ExecuteSQL("insert into Adds (iItemId, iLineId, iOrderId, iLineType, iExtraId, iQty, iLineStatus, iStatus, dtValue, sAdds) values (1, 21, 8, 0, 7, 1, 1, 1, @a, '10:00')", new[] { new EZdb.EzSqlParam(SqlDbType.DateTime, d1, "@a") }));
                var Cache = new GalvaRix.Cache.CCache(new EZdb.CDBInterface(mdb));
                Assert.Single(Cache.AddsMnged.Get(1, d1));

                // The two calls differ only in their fifth argument, 0 and then 1. The first hides
                // the ride of order 8 and the second shows it again.
                Cache.AddsMnged.MarkDirty_Orders(1, 8, 0, new DateTime(2000, 1, 1), 0, -1, false, -1, -1, -1);
                Assert.Empty(Cache.AddsMnged.Get(1, d1));
                Cache.AddsMnged.MarkDirty_Orders(1, 8, 0, new DateTime(2000, 1, 1), 1, -1, false, -1, -1, -1);
                Assert.Equal(21, Assert.Single(Cache.AddsMnged.Get(1, d1)).iLineId);
            }
            finally { mdb.Dispose(); try { System.IO.Directory.Delete(sDir, true); } catch { } }
        }
    }
}
