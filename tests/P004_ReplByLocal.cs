/*
 * Tests that upload data written on a local station while off line to the central server, which
 * runs here on its own database in the temporary folder. Each test inserts rows directly into the
 * local database and runs the upload code. It then reads the rows back through the web service, or
 * checks the local keys the upload rewrote. The xUnit collection attribute keeps these tests from
 * running in parallel with the other tests of the same collection.
 */
using System;
using System.Data;
using System.IO;
using CentralServer;
using EldeTro;
using EZdb;
using EZMisc;
using MidaLia;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>
    /// The upload of work done off line (Form1's "off line to on line": CReplByLocal.ReplByLocal)
    /// against the central-server stand-in, started here on a free loopback port.
    /// </summary>
    [Collection("P006_WS")]
    public class P004_ReplByLocal : IDisposable
    {
        /// <summary>
        /// A new folder for each test instance, holding both the server's database and the local
        /// one.
        /// </summary>
        readonly string _sDir = Path.Combine(Path.GetTempPath(), "P004_ReplByLocal_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
        readonly CInfoToken _Token = new CInfoToken();
        readonly CCentralServer _Server;
        readonly CMdb _mdb;

        public P004_ReplByLocal()
        {
            // The folder must exist before the server creates its database file inside it.
            Directory.CreateDirectory(_sDir);
            _Server = Shared.StartCentralServer(_sDir + "server.db");

            // The token must be filled before Shared.LocalDb builds the local database from it.
            _Token.sDataDir = _sDir;
            _Token.iItemId = 1;
            _Token.iLoginItemId = 1;
            _Token.sQueriesDir = Shared.RepoDir("Queries");
            _mdb = Shared.LocalDb(_Token);
        }

        public void Dispose()
        {
            // The local database and the server are closed before their shared folder is deleted.
            // A failed delete is ignored.
            _mdb.Dispose();
            _Server.Dispose();
            try { Directory.Delete(_sDir, true); } catch { }
        }

        [Fact]
        public void Reservation_WrittenOffLine_IsUploaded_AndStandsOnTheServer()
        {
            // dtUpdate and dtRepl are set to now, inside the upload window of 2001 to two years
            // ahead. The stay runs from three to five days after today.
            string sNow = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            string sStart = DateTime.Today.AddDays(3).ToString("yyyy-MM-dd");
            string sEnd = DateTime.Today.AddDays(5).ToString("yyyy-MM-dd");
            Assert.True(_mdb.ExecuteSQL("insert into Orders (iItemId, iOrderId, iLineType, iClientId, cPrice, dtStart, dtEnd, dtCreated, dtUpdate, dtRepl) " +
                "values (1, 41, 0, 0, 800, '" + sStart + "', '" + sEnd + "', '" + sNow + "', '" + sNow + "', '" + sNow + "')"));
            Assert.True(_mdb.ExecuteSQL("insert into Reservations (iItemId, iLineId, iOrderId, iLineType, iSubItemId, iLineStatus, iAdults, cPrice, sRemark, dtStart, dtEnd, dtCreated, dtUpdate, dtRepl) " +
                "values (1, 17, 41, 0, 2, 1, 2, 800, 'sea view', '" + sStart + "', '" + sEnd + "', '" + sNow + "', '" + sNow + "', '" + sNow + "')"));

            // The window Form1 uses when the station comes back on line.
            Assert.True(CReplByLocal.ReplByLocal(_Token, _mdb, new DateTime(2001, 2, 2), DateTime.Now.AddYears(2)));

            // Then the settings tables, as Form1 goes on (CAgent.TransferOffLineToOnLine_OtherTables).
            Assert.True(CReplByLocal.ReplByLocal_OtherTables(_Token, _mdb, new DateTime(2001, 2, 2)));

            CWebService Service = new CWebService(_Token);
            DataRow[] aRes = Service.dstblRepl(1, "Reservations", "01/01/2001", 1).Tables[0].Select("iLineId = 17");
            Assert.Single(aRes);
            Assert.Equal(41, Convert.ToInt32(aRes[0]["iOrderId"]));
            Assert.Equal(800m, Convert.ToDecimal(aRes[0]["cPrice"]));
            Assert.Equal("sea view", aRes[0]["sRemark"]);
            Assert.Single(Service.dstblRepl(1, "Orders", "01/01/2001", 1).Tables[0].Select("iOrderId = 41"));
        }

        [Fact]
        public void InvoiceKeysOfItem222_AreShiftedOnce_NotAgainOnTheNextRun()
        {
            // Adds a row for item 222 and an invoice header of item 8547 with internal key 11800.
            // The upload runs twice, and the key must still be 11885, the value after a single
            // shift.
            Assert.True(_mdb.ExecuteSQL("insert into Items (iItemId) values (222)"));
            Assert.True(_mdb.ExecuteSQL("insert into InvoiceHeader (iItemId, iInvoiceInternalKey, iInvoiceId, iInvoiceType) values (8547, 11800, 5, 2)"));
            CReplByLocal.ReplByLocal(_Token, _mdb, new DateTime(2001, 2, 2), DateTime.Now.AddYears(2));
            CReplByLocal.ReplByLocal(_Token, _mdb, new DateTime(2001, 2, 2), DateTime.Now.AddYears(2));
            Assert.Equal(11885, _mdb.ExecuteIntScalar("select iInvoiceInternalKey from InvoiceHeader where iItemId = 8547"));
        }

        [Fact]
        public void Extra_WrittenOffLine_IsUploadedWithItsCostAndItsOwnersPercent()
        {
            string sNow = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            // A priced extra with cost 40 and owner percent 30, stamped now so that it counts as
            // changed since 2001. The token is set to on line before the upload.
            Assert.True(_mdb.ExecuteSQL("insert into ItemExtrasPriceList (iItemId, iExtraId, sDesc, cPrice, cChildPrice, cCost, cPropertyOwnerPercent, bActive, iDebitType, iExtraType, dtRepl) " +
                "values (1, 5, 'Massage', 200, 0, 40, 30, 1, 0, 0, '" + sNow + "')"));

            // As Form1 sends it, once the station is on line again.
            _Token.eAppMode = AppMode.OnLine;
            Assert.True(CReplByLocal.ReplByLocal_OtherTables(_Token, _mdb, new DateTime(2001, 2, 2)));

            // The server's row for extra 5 must carry the same cost and owner percent.
            DataRow[] aExtra = new CWebService(_Token).dstblRepl(1, "ItemExtrasPriceList", "01/01/2001", 1).Tables[0].Select("iExtraId = 5");
            Assert.Single(aExtra);
            Assert.Equal(40m, Convert.ToDecimal(aExtra[0]["cCost"]));
            Assert.Equal(30m, Convert.ToDecimal(aExtra[0]["cPropertyOwnerPercent"]));
        }

        [Fact]
        public void ForcedOffLine_ReservationLineGetsANewKey_AndItsInvoiceLineFollows()
        {
            string sNow = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            string sStart = DateTime.Today.AddDays(3).ToString("yyyy-MM-dd");
            _Token.AddItem(new CItem { iItemId = 1, iParentItemId = 1 });
            Assert.True(_mdb.ExecuteSQL("insert into Reservations (iItemId, iLineId, iOrderId, iLineType, iSubItemId, iLineStatus, iAdults, cPrice, dtStart, dtEnd, dtCreated, dtUpdate, dtRepl, bForceOffLine) " +
                "values (1, 17, 41, 0, 2, 1, 2, 800, '" + sStart + "', '" + sStart + "', '" + sNow + "', '" + sNow + "', '" + sNow + "', 1)"));
            Assert.True(_mdb.ExecuteSQL("insert into InvoiceLines (iItemId, iInvoiceInternalKey, iLineId, iRefType, iRefId, iResItemId, cAmount) values (1, 3, 1, 1, 17, 1, 800)"));

            // Form1's forced off line -> on line: the lines made off line take keys the server cannot have.
            object Transfer = Activator.CreateInstance(typeof(CReplByLocal).Assembly.GetType("MidaLia.CReplByLocal2"), _Token, _mdb, DateTime.Now.AddHours(-1));
            Transfer.GetType().GetMethod("ReplByLocal_Create_Upd_Orders").Invoke(Transfer, null);

            // The reservation of order 41 must now have a line id other than 17, and the invoice
            // line's iRefId must equal that new id.
            int iNewLineId = _mdb.ExecuteIntScalar("select iLineId from Reservations where iOrderId = 41");
            Assert.NotEqual(17, iNewLineId);
            Assert.Equal(iNewLineId, _mdb.ExecuteIntScalar("select iRefId from InvoiceLines where iInvoiceInternalKey = 3"));
        }
    }
}
