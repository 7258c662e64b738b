/*
 * Tests the web-service client, single-table replication and full replication end to end against a
 * central server started per test instance on its own database file in a fresh temporary
 * directory, next to a local station database. Tests write on the server through _Service,
 * replication copies rows into _mdb, and the asserts read back from whichever side they check. The
 * constructor starts the server before opening the local database and service. Dispose closes the
 * local database, then the server, then removes the directory. ServerClient reads a client row
 * back from the server through the same service.
 */
using System;
using System.Data;
using System.IO;
using CentralServer;
using EldeTro;
using EZdb;
using EZMisc;
using RalteRia.Data.Response;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>
    /// Runs apart from the other test classes: its first HTTP calls set up the process's
    /// configuration, which under Mono races with other classes reading their URL settings.
    /// </summary>
    [CollectionDefinition("P006_WS", DisableParallelization = true)]
    public class P006_WS_Collection
    {
    }

    /// <summary>
    /// EZdb.CWebService, CDoRepl and CReplicator against the central-server stand-in, started here
    /// on a free loopback port with a database of its own; the station's local database is a
    /// zero-byte file that Upgrade4 fills, as CSettings.Init makes it.
    /// </summary>
    [Collection("P006_WS")]
    public class P006_WS_CentralServer : IDisposable
    {
        /// <summary>
        /// Each test instance gets a new directory, so repeated or parallel runs do not share
        /// database files. The trailing separator lets file names be appended by plain
        /// concatenation, as the constructor does.
        /// </summary>
        readonly string _sDir = Path.Combine(Path.GetTempPath(), "P006_WS_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
        readonly CInfoToken _Token = new CInfoToken();
        /// <summary>
        /// These are created in the constructor and released in Dispose, the local database before
        /// the server.
        /// </summary>
        readonly CCentralServer _Server;
        readonly CMdb _mdb;
        readonly CWebService _Service;

        public P006_WS_CentralServer()
        {
            Directory.CreateDirectory(_sDir);
            // The server's database lives inside the test directory, so deleting the directory in
            // Dispose removes it too.
            _Server = Shared.StartCentralServer(_sDir + "server.db");

            // The token tells the local database and the service where the data lives and which
            // item and login they act for. Item 1 matches the item id the tests pass to the
            // service.
            _Token.sDataDir = _sDir;
            _Token.iItemId = 1;
            _Token.iLoginItemId = 1;
            _mdb = Shared.LocalDb(_Token);
            _Service = new CWebService(_Token);
        }

        public void Dispose()
        {
            _mdb.Dispose();
            _Server.Dispose();
            // Any failure to delete is swallowed, so a file still held open cannot make disposal
            // throw and hide the test's own result.
            try { Directory.Delete(_sDir, true); } catch { }
        }

        private DataRow ServerClient(int iClientId)
        {
            // Reads the server's Clients rows from an early date, so rows written during the test
            // are included, then filters them in memory by id.
            DataRow[] a = _Service.dstblRepl(1, "Clients", "01/01/2001", 1).Tables[0].Select("iClientId = " + iClientId);
            // Returns null unless exactly one row matches, so a missing or duplicated client makes
            // the caller's indexer throw.
            return a.Length == 1 ? a[0] : null;
        }

        [Fact]
        public void Client_WrittenOnLine_IsReadBack_AndUpdatedUnderItsId()
        {
            EZdb.CClient Client = new EZdb.CClient(_mdb);
            Client.iItemId = 1;
            Client.sFullName = "Dana Levi";
            Client.sTel1 = "050-1234567";
            // No client id is set yet, so the call creates the client and returns its new id.
            int iClientId = _Service.InsUpdClientDetails(1, Client);
            Assert.True(iClientId > 0);
            Assert.Equal("Dana Levi", ServerClient(iClientId)["sFullName"]);

            // With the returned id set, the same call updates instead. The id comes back
            // unchanged, the name changes, the phone set earlier is kept, and a count of 1 shows
            // no second client was made.
            Client.iClientId = iClientId;
            Client.sFullName = "Dana Cohen";
            Assert.Equal(iClientId, _Service.InsUpdClientDetails(1, Client));
            Assert.Equal("Dana Cohen", ServerClient(iClientId)["sFullName"]);
            Assert.Equal("050-1234567", ServerClient(iClientId)["sTel1"]);
            Assert.Equal(1, _Service.iClientsCount(1));
        }

        [Fact]
        public void Replication_WritesWhatChangedOnTheServer_IntoTheLocalDatabase_OnlyOnce()
        {
            // One parameter and one client are written on the server before any replication, so
            // the first run has two kinds of change to bring down.
            Assert.True(_Service.InsUpdItemParam(1, "sHotelName", "Sea View"));
            EZdb.CClient Client = new EZdb.CClient(_mdb);
            Client.sFullName = "Avi Ron";
            int iClientId = _Service.InsUpdClientDetails(1, Client);
            // Rows stamped in the very second a replication starts come again the next time.
            System.Threading.Thread.Sleep(1100);

            CReplicator Repl = new CReplicator(_Token);
            Repl.Replicate();
            // bStatus reports that the run succeeded; bNeedRepl reports that it brought changes.
            Assert.True(Repl.bStatus);
            Assert.True(Repl.bNeedRepl);
            Assert.Equal("Sea View", _mdb.GetParam(1, "sHotelName"));
            Assert.Equal("Avi Ron", _mdb.ds("select sFullName from Clients where iItemId = 1 and iClientId = " + iClientId).Tables[0].Rows[0][0]);

            // Nothing changed since: nothing comes. A change on the server replaces the local row.
            Repl.Replicate();
            Assert.True(Repl.bStatus);
            // The second run finds nothing newer, so bNeedRepl is false while bStatus stays true.
            Assert.False(Repl.bNeedRepl);
            Assert.True(_Service.InsUpdItemParam(1, "sHotelName", "Sea View II"));
            Assert.True(CDoRepl.ReplOnDiferentThread(_Token));
            Assert.Equal("Sea View II", _mdb.GetParam(1, "sHotelName"));
            // A count of 1 shows the new value replaced the local parameter row rather than adding
            // a second one.
            Assert.Equal(1, _mdb.ExecuteIntScalar("select count(*) from Params where iItemId = 1 and sName = 'sHotelName'"));
        }

        [Fact]
        public void Reservation_MadeOnLine_GetsAnOrderId_AndItsLinesReachTheStation()
        {
            wsCalrarexClientReservation Res = new wsCalrarexClientReservation();
            Res.Header = new wsRes_Header { iItemId = 1, iItemClientId = 5, iStatus = 1, sRemark = "late arrival" };
            Res.aLines = new[]
            {
                new wsRes_Room { iSubItemId = 2, dtStart = DateTime.Today, dtEnd = DateTime.Today.AddDays(2), cPrice = 400, iAdults = 2, iLineStatus = 1 },
                new wsRes_Room { iSubItemId = 3, dtStart = DateTime.Today, dtEnd = DateTime.Today.AddDays(2), cPrice = 250, iAdults = 1, iLineStatus = 1 },
            };
            // The two room lines, priced 400 and 250, make up one order.
            wsInsUpdRes_response Response = _Service.InsUpdRes_NewWay(Res, false, false, false);
            Assert.True(Response.iOrderId > 0);
            Assert.Equal(2, Response.Rooms.Count);

            // Replicating only this order's Reservations rows reports 2, one for each room line.
            Assert.Equal(2, CDoRepl.ReplOneTbl_OnDiferentThread_WithRowCount_WithPKEntity(_Token, "Reservations", DateTime.Today.AddDays(-1), 0, Response.iOrderId));
            Assert.True(CDoRepl.ReplOneTbl_OnDiferentThread(_Token, "Orders", DateTime.Today.AddDays(-1)));
            // The order row carries the sum of its lines: 400 + 250 = 650.
            Assert.Equal(650m, Convert.ToDecimal(_mdb.ExecuteScaler("select cPrice from Orders where iItemId = 1 and iOrderId = " + Response.iOrderId)));

            Assert.True(_Service.CancelReservation(1, Response.iOrderId, EldeTro.eOrderLineType_t.Reservation, 1, false));
            Assert.True(CDoRepl.ReplOneTbl_OnDiferentThread(_Token, "Reservations", DateTime.Today.AddDays(-1)));
            // After the order is cancelled and Reservations is replicated again, none of its lines
            // is left with iLineStatus 1.
            Assert.Equal(0, _mdb.ExecuteIntScalar("select count(*) from Reservations where iLineStatus = 1 and iOrderId = " + Response.iOrderId));
        }

        [Fact]
        public void ReplOneTbl_TwiceOverTheSameWindow_KeepsOneCopy_AlsoWhereTheLocalTableHasNoKey()
        {
            // Writes one activity with adds-line id 7 on the server; the call returns 1.
            Assert.Equal(1, _Service.InsUpdActivity(1, 7, 1, 1, 3, DateTime.Today.AddHours(9), DateTime.Today.AddHours(10), 1, 1, 0, 2, "massage"));
            DateTime dtFrom = DateTime.Today.AddDays(-1);
            Assert.Equal(1, CDoRepl.ReplOneTbl_OnDiferentThread_WithRowCount(_Token, "Activities", dtFrom));
            // The second run over the same window still reports one row, yet the local table keeps
            // a single copy.
            Assert.Equal(1, CDoRepl.ReplOneTbl_OnDiferentThread_WithRowCount(_Token, "Activities", dtFrom));
            Assert.Equal(1, _mdb.ExecuteIntScalar("select count(*) from Activities where iItemId = 1 and iAddsLineId = 7"));
        }

        [Fact]
        public void MailServerOfSendViaMidaLia_ComesFromTheCentralServer_AlsoOnAnOffLineStation()
        {
            Assert.True(_Service.InsUpdItemParam(1, "SmtpHost_1", "mail.midalia.example"));
            // The mode is checked so the test shows the SMTP host is fetched from the server even
            // on an off-line station.
            Assert.Equal(AppMode.OffLine, _Token.eAppMode);
            Assert.Equal("mail.midalia.example", CalvoNix.CMailing.EzSmtp(_Token, (short)EZdb.ezgocoil.EzSmtp.eConnectionCodeTypes.midaliaSystemSmtp).SmtpHost);
        }

        [Fact]
        public void Licence_IsAlwaysRefused()
        {
            // For these credentials the row reports not on line and a licence date in the past.
            // The licence tables also replicate empty, and item registration returns 0.
            DataRow dr = _Service.dsClientDetails("1234", "admin", "admin").Tables[0].Rows[0];
            Assert.False(Convert.ToBoolean(dr["bClientOnLine"]));
            Assert.True(Convert.ToDateTime(dr["dtLicense"]) < DateTime.Now);
            Assert.Equal(0, _Service.dsClientLicense("1234", "admin", "admin").Tables[0].Rows.Count);
            Assert.Equal(0, _Service.dstblRepl("dtLicense", "01/01/2001", 1).Tables[0].Rows.Count);
            Assert.Equal(0, _Service.dstblRepl("ItemLicense", "01/01/2001", 1).Tables[0].Rows.Count);
            Assert.Equal(0, _Service.ItemRegistration("Hotel", "City", "1", "2", "3", "1;", "1;"));
        }

        [Fact]
        public void NoServer_IsOffLine_AndReplicationFails()
        {
            // Points the service at a loopback port where the test expects no server, so the
            // connection fails.
            CWebService.sServiceUrl = "http://127.0.0.1:1/Service.asmx";
            Assert.False(_Service.IsOnLine);
            CReplicator Repl = new CReplicator(_Token);
            Repl.Replicate();
            Assert.False(Repl.bStatus);
            // Single-table replication signals the failure as a row count of -1, where a
            // successful run returns the number of rows.
            Assert.Equal(-1, CDoRepl.ReplOneTbl_OnDiferentThread_WithRowCount(_Token, "Clients", DateTime.Today));
        }
    }
}
