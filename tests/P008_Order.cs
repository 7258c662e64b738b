using System;
using System.IO;
using EldeTro;
using EZdb;
using EZMisc;
using GarbeZa;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>The order form's price rules for an extra's unit price (COrderProcs, as CGui_Extra calls it).</summary>
    public class P008_Order
    {
        [Fact]
        public void ExtraUnitPrice_FollowsTheVatOfThePriceListTheOrderAndTheClient()
        {
            var Params = new CfrmOrderParams { cVat = 17, bPriceWithNoVat = true, Client = new EZdb.CClient(null) { iClientId = 5 } };
            var Procs = new COrderProcs(null, Params);

            // A gross list price on an order priced without VAT loses the VAT.
            Assert.Equal(100.00m, Procs.ManipulateVatPrice(1, false, 117m, false, false, 17, eExtraPriceListIncVat_e.IncVat));
            // A VAT-free extra keeps its price.
            Assert.Equal(117m, Procs.ManipulateVatPrice(1, false, 117m, false, true, 17, eExtraPriceListIncVat_e.IncVat));

            // A net list price on an order with VAT gets the VAT, unless the extra is tourist-exempt
            // and the saved client pays no VAT.
            Params.bPriceWithNoVat = false;
            Assert.Equal(117.00m, Procs.ManipulateVatPrice(1, false, 100m, true, false, 17, eExtraPriceListIncVat_e.NotIncVat));
            Params.Client.bNoVat = true;
            Assert.Equal(100m, Procs.ManipulateVatPrice(1, true, 100m, true, false, 17, eExtraPriceListIncVat_e.NotIncVat));
        }
    }

    /// <summary>The order form's vacancy of the room types (CSubItems_and_Rooms_Vacancy, as frmOrder.Main fills it) on a local database.</summary>
    public class P008_OrderVacancy : IDisposable
    {
        readonly string _sDir = Path.Combine(Path.GetTempPath(), "P008_Vac_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
        readonly CInfoToken _Token = new CInfoToken();
        readonly CMdb _mdb;

        public P008_OrderVacancy()
        {
            _Token.sDataDir = _sDir;
            _Token.sQueriesDir = Shared.RepoDir("Queries");
            _Token.iItemId = 1;
            _Token.AddItem(new CItem { iItemId = 1, iParentItemId = 1 });
            _mdb = Shared.LocalDb(_Token);
        }

        public void Dispose()
        {
            _mdb.Dispose();
            try { Directory.Delete(_sDir, true); } catch { }
        }

        [Fact]
        public void DayUse_OfARoomTypeThatAllowsOverbooking_IsNotAutoApproved()
        {
            Shared.Ins(_mdb, "SubItems", "iItemId", 1, "iSubItemId", 1, "sName", "Double", "iQty", 3, "bDorm", false, "bMngByBed", false, "bAllowOverBooking", true,
                "iMaxPersons", 2, "iMaxAdults", 2, "iMaxChilds", 1, "iMaxInfants", 1);
            var Vacancy = new CSubItems_and_Rooms_Vacancy(_Token, _mdb, 1);
            DateTime dtDay = DateTime.Today.AddDays(3);

            // Check-in and check-out on the same date: no night is marked for overbooking.
            Vacancy.Fill(eOrderLineType_t.All, 0, dtDay.AddHours(10), dtDay.AddHours(14), 0);

            Assert.Equal(eOverBooking_t.CloseAvailability, Vacancy.lstSubItems[0].eOverBooking);
        }

        [Fact]
        public void OffLineOrderTotal_UnderADecimalCommaCulture_KeepsTheFractions()
        {
            _Token.eAppMode = AppMode.OffLine;
            Assert.True(_mdb.SetParam(_Token.iInvoiceItemId, "cVat", "17"));
            Assert.True(_mdb.ExecuteSQL("insert into Orders (iItemId, iOrderId, iLineType, cPrice) values (1, 8, 0, 0)"));
            Assert.True(_mdb.ExecuteSQL("insert into Reservations (iItemId, iLineId, iOrderId, iLineType, iLineStatus, cPrice) values (1, 1, 8, 0, 1, 100.5)"));
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try { Assert.True(new CData { Token = _Token, Db = _mdb }.UpdateOrderTotal(1, 8, eOrderLineType_t.Reservation)); }
            finally { System.Threading.Thread.CurrentThread.CurrentCulture = culture; }
            Assert.Equal(100.5m, Convert.ToDecimal(_mdb.ExecuteScaler("select cPrice from Orders where iItemId = 1 and iOrderId = 8")));
        }
    }
}
