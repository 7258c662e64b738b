/*
 * Runs each outside-service client of the program against an in-process COutsideServices server
 * and checks what reaches it. P003_StandIn starts that server once for the whole collection and
 * writes a copy of the test config pointed at it. Each test hands the name of a private static
 * body to Run, which executes it in a fresh AppDomain through P003_StandInRunner. The bodies seed
 * the server's lists over its control path with Put, drive a client, and read back what the server
 * stored with Get.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using CalvoNix;
using EldeTro;
using EZdb;
using EZMisc;
using GarbeZa.ZCredit_Pci;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OutsideServices;
using TorteLin.External.Services.Dts;
using TorteLin.External.Services.Icmega;
using TorteLin.External.Services.InforUMobile;
using TorteLin.External.Services.MultiPass;
using TorteLin.External.Services.Zcredit;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>
    /// The outside-services stand-in, started in-process on a free loopback port, and a copy of the
    /// test config whose loopback addresses (127.0.0.1:18303, P003's listener; SMTP port 2525) point at it instead.
    /// </summary>
    public class P003_StandIn : IDisposable
    {
        /// <summary>
        /// Base address of the started server, ending in a slash, so "control/..." and "images/..."
        /// can be appended directly.
        /// </summary>
        public readonly string Url;
        /// <summary>
        /// A GUID in the name gives each fixture instance its own temp config file, which Dispose
        /// deletes.
        /// </summary>
        public readonly string ConfigFile = Path.Combine(Path.GetTempPath(), "P003_StandIn-" + Guid.NewGuid() + ".config");
        public readonly COutsideServices Server;

        /// <summary>
        /// Binding a listener to port 0 lets the OS choose a free loopback port; the listener is
        /// stopped at once so COutsideServices can bind the same port through Url.
        /// </summary>
        public P003_StandIn()
        {
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)port.LocalEndpoint).Port + "/";
            port.Stop();
            Server = new COutsideServices(Url, null, 0);
            Server.Start();
            // The rewritten config is the current domain's own config file with the fixed listener
            // address swapped for Url and the SMTP port attribute swapped for the server's actual
            // SMTP port. Both Replace calls match literal text, so a config written any other way
            // keeps its old values.
            File.WriteAllText(ConfigFile, File.ReadAllText(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile).Replace("http://127.0.0.1:18303/", Url)
                .Replace("port=\"2525\"", "port=\"" + Server.SmtpPort + "\""));
        }

        public void Dispose()
        {
            // Stops the server before deleting the config file that domains created by Run were
            // pointed at.
            Server.Dispose();
            File.Delete(ConfigFile);
        }
    }

    /// <summary>
    /// The collection makes every test class marked with this name share one P003_StandIn, so a
    /// single server and config file serve all tests in it.
    /// </summary>
    [CollectionDefinition("P003_OutsideServices")]
    public class P003_StandInCollection : ICollectionFixture<P003_StandIn>
    {
    }

    /// <summary>
    /// Runs one test body in a domain of its own. Under the test host, Mono swaps a domain's
    /// configuration system for the web one the first time System.Web's configuration is read
    /// (e.g. by a SOAP client), and appSettings then read empty; the clients read
    /// their url settings when they are built, so each body gets a fresh domain with the stand-in's config.
    /// </summary>
    public class P003_StandInRunner : MarshalByRefObject
    {
        /// <summary>
        /// Runs in the new domain, where the test class's static fields start unset, so the three
        /// values are copied in before the body runs. Returns null on success or the body's
        /// exception as text. Only a string crosses back to the calling domain.
        /// </summary>
        public string Run(string sBody, string sUrl, int iSmtpPort, int iLockPort)
        {
            P003_OutsideServices.Url = sUrl;
            P003_OutsideServices.SmtpPort = iSmtpPort;
            P003_OutsideServices.LockPort = iLockPort;
            try
            {
                // The body is found by name among non-public static methods; a misspelled name
                // makes GetMethod return null, and the resulting exception is not a
                // TargetInvocationException, so it is not caught here.
                typeof(P003_OutsideServices).GetMethod(sBody, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
                return null;
            }
            catch (TargetInvocationException Ex)
            {
                // Invoke wraps whatever the body threw, so the inner exception carries the failing
                // assertion or client error.
                return Ex.InnerException.ToString();
            }
        }
    }

    [Collection("P003_OutsideServices")]
    public class P003_OutsideServices
    {
        /// <summary>
        /// Static fields are set per domain by P003_StandInRunner.Run before a body reads them; the
        /// bodies are static and cannot reach the fixture.
        /// </summary>
        public static string Url;
        public static int SmtpPort;
        public static int LockPort;
        readonly P003_StandIn _StandIn;

        public P003_OutsideServices(P003_StandIn StandIn)
        {
            _StandIn = StandIn;
        }

        /// <summary>
        /// Each call creates a domain with the same base directory but the rewritten config, runs
        /// one body there, and passes the body's error text to Assert.True as its message so the
        /// failure shows in the outer test.
        /// </summary>
        void Run(string sBody)
        {
            var setup = new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = _StandIn.ConfigFile };
            // Unloading in the finally block discards the domain's configuration state even when
            // the body fails.
            var domain = AppDomain.CreateDomain("P003_OutsideServices_" + sBody, null, setup);
            try
            {
                var runner = (P003_StandInRunner)domain.CreateInstanceAndUnwrap(typeof(P003_StandInRunner).Assembly.FullName, typeof(P003_StandInRunner).FullName);
                string sError = runner.Run(sBody, _StandIn.Url, _StandIn.Server.SmtpPort, _StandIn.Server.LockPort);
                Assert.True(sError == null, sError);
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        // The stand-in's control path: puts data in, reads what was sent.
        static void Put(string sList, object Entries)
        {
            // Entries is serialized to JSON and posted to control/<list>; an anonymous object or
            // an array both serialize as the server's list expects.
            using (var wc = new WebClient())
                wc.UploadString(Url + "control/" + sList, JsonConvert.SerializeObject(Entries));
        }

        /// <summary>
        /// Expects the control path to answer with a JSON array; any other JSON makes JArray.Parse
        /// throw.
        /// </summary>
        static JArray Get(string sList)
        {
            using (var wc = new WebClient())
                return JArray.Parse(wc.DownloadString(Url + "control/" + sList));
        }

        [Fact]
        public void MultiPass_BudgetChecked_Consumed_AndCancelledBack() { Run(nameof(MultiPass)); }

        static void MultiPass()
        {
            // Seeds one card with a budget of 300.5 and one benefit, which the later reads and
            // consumes act on.
            Put("MultiPassCards", new { CardCode = "4580", OrganizationID = 44, Budget = 300.5, ClientName = "Dana", Benefits = new[] { new { BenefitID = 7, BenefitName = "Spa", Amount = 2 } } });
            var budget = new CardBudget { OrganizationID = 44, UserName = "u", Password = "p", CardCode = "4580", PosId = 3 };
            var before = budget.Get();
            Assert.True(budget.Ok);
            Assert.Equal(0, before.ResultId);
            Assert.Equal(300.5, before.UpdatedBugdet);
            Assert.Equal("Spa", before.BenefitList.Single().BenefitName);

            var benefit = new CardBenefit { OrganizationID = 44, UserName = "u", Password = "p", CardCode = "4580", PosId = 3, TotalAmount = 125.50m, Items = new CatItems() };
            var consumed = benefit.Consume();
            Assert.Equal(0, consumed.ResultId);
            // Consuming 125.50 from 300.5 leaves 175.0, as the second budget read shows.
            Assert.Equal(175.0, budget.Get().UpdatedBugdet);

            // 200 is more than the 175.0 left, so this consume must come back with a non-zero
            // ResultId.
            var tooMuch = new CardBenefit { OrganizationID = 44, UserName = "u", Password = "p", CardCode = "4580", PosId = 3, TotalAmount = 200m, Items = new CatItems() }.Consume();
            Assert.NotEqual(0, tooMuch.ResultId);

            // Cancelling by the transaction id of the successful consume returns its 125.50,
            // bringing the budget back to 300.5.
            var cancel = new CardTransaction { Transaction = consumed.MltpTransactionId };
            Assert.Equal(0, cancel.Cancel().ResultId);
            Assert.Equal(300.5, budget.Get().UpdatedBugdet);
            // A card code that was never put gives a non-zero ResultId.
            Assert.NotEqual(0, new CardBudget { OrganizationID = 44, CardCode = "9999" }.Get().ResultId);
        }

        [Fact]
        public void Dts_CouponUsed_OverUseRefused_AndCancelRestores() { Run(nameof(Dts)); }

        static void Dts()
        {
            // One member with two units of barcode B-1.
            Put("DtsMembers", new { MemberId = "m1", Card = "778899", FirstName = "Dana", OrganizationId = "org", Items = new[] { new { FullBarCode = "B-1", Name = "Massage", Quantity = 2 } } });
            Func<DtsGetBalanceResult> balance = () => new HttpDtsGetBalance { Request = new DtsGetBalanceRequest { Request = new Request { ForeignTerminal = "TS_1", SearchString = "778899" } } }.Post();
            Func<short, UseBenefitsResult> use = qty => new HttpDtsUseBenefits
            {
                Request = new DtsUseBenefitsRequest
                {
                    Request = new UseBenefitsRequest { ForeignTerminal = "TS_1", OriginalRequestId = "1017" },
                    Customer = new Customer { MemberId = "m1" },
                    Items = new List<UseBenefitsItemRequest> { new UseBenefitsItemRequest { OrganizationId = "org", FullBarCode = "B-1", Quantity = qty } }
                }
            }.Post();

            // Quantity comes back as a string; using 1 of 2 leaves "1", and asking for 2 when 1 is
            // left is refused.
            Assert.Equal("2", balance().Items.Single().Quantity);
            var used = use(1);
            Assert.Equal("0", used.Result.ResultCode);
            Assert.Equal("1", balance().Items.Single().Quantity);
            Assert.NotEqual("0", use(2).Result.ResultCode);

            // Cancelling by the confirmation number of the first use restores the quantity to "2".
            var cancelled = new HttpDtsCancel { Request = new DtsCancelRequest { Request = new CancelRequest { ForeignTerminal = "TS_1" }, DtsConfirmationNumber = used.DtsConfirmationNumber } }.Post();
            Assert.Equal("0", cancelled.Result.ResultCode);
            Assert.Equal("2", balance().Items.Single().Quantity);
        }

        [Fact]
        public void Icmega_BenefitChecked_UsedOnce() { Run(nameof(Icmega)); }

        static void Icmega()
        {
            // One voucher with quantity "1", so it can be used exactly once.
            Put("IcmegaVouchers", new { sapak_id = "12", barcode = "55512", title = "Massage", q = "1", ticket_type = "3" });
            var check = new HttpIcmegaCheck { Request = new IcmegaRequest { sapak_id = "12", barcode = "55512" } }.Post();
            Assert.Equal("200", check.statusCode);
            Assert.Equal("Massage", check.title);

            // The first use returns "200"; the second use of the same barcode returns "0", as does
            // a check under a supplier id that was never put.
            Assert.Equal("200", new HttpIcmegaUse { Request = new IcmegaRequest { sapak_id = "12", barcode = "55512" } }.Post().statusCode);
            var again = new HttpIcmegaUse { Request = new IcmegaRequest { sapak_id = "12", barcode = "55512" } }.Post();
            Assert.Equal("0", again.statusCode);
            Assert.Equal("0", new HttpIcmegaCheck { Request = new IcmegaRequest { sapak_id = "99", barcode = "55512" } }.Post().statusCode);
        }

        [Fact]
        public void Sms_SentThroughInforU_IsStored() { Run(nameof(Sms)); }

        static void Sms()
        {
            // Sends to one recipient; Result.Data.Recipients reports the count as the string "1".
            var sms = new InforUSms { Sms = new SmsData { Message = "Room 12 is ready", Recipients = new List<Recipient> { new Recipient { Phone = "0501234567" } }, Settings = new Settings { Sender = "Hotel" } } };
            Assert.True(sms.Send());
            Assert.Equal("1", sms.Result.Data.Recipients);
            // Last() takes the newest stored message, which works because each body appends to a
            // list the server keeps for the whole collection.
            var stored = Get("Sms").Last();
            Assert.Equal("Room 12 is ready", (string)stored["Message"]);
            Assert.Equal("0501234567", (string)stored["Phones"][0]);

            // With an empty recipient list Send returns false.
            Assert.False(new InforUSms { Sms = new SmsData { Message = "x", Recipients = new List<Recipient>() } }.Send());
        }

        [Fact]
        public void Mail_SentBySmtp_IsStored() { Run(nameof(Mail)); }

        static void Mail()
        {
            // Sends straight to the server's SMTP port on loopback, not through central-server
            // settings.
            eSendMailStatus_t eRc = CMailing.SendMail(new CInfoToken(), false, "127.0.0.1", "user", "pwd", false, SmtpPort,
                "hotel@example.com", "Hotel", "guest@example.com", "", eLang_t.Esh, "Welcome", "<p>Hello</p>", "", "", "",
                eMailType_t.Welcome, "", false, "");

            Assert.Equal(eSendMailStatus_t.Success, eRc);
            // The mail list may hold entries that came by other routes, so the newest entry with
            // Via "SMTP" is the one checked.
            var mail = Get("Mails").Last(m => (string)m["Via"] == "SMTP");
            Assert.Equal("hotel@example.com", (string)mail["From"]);
            Assert.Contains("guest@example.com", mail["To"].Select(t => (string)t));
        }

        [Fact]
        public void Mail_SentViaMidaLia_ReachesTheServerTheCentralServerNames() { Run(nameof(GatewayMail)); }

        // The mail server of "send via MidaLia" comes from the central server (Mail_Get_Smtp); its
        // port from system.net/mailSettings.
        static void GatewayMail()
        {
            // A unique temp directory per run keeps the central server's database file apart from
            // other runs.
            string sDir = Path.Combine(Path.GetTempPath(), "P003_OutsideServices_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(sDir);
            using (Shared.StartCentralServer(sDir + "server.db"))
            {
                var Token = new CInfoToken { iItemId = 1, iLoginItemId = 1, sDataDir = sDir, eAppMode = AppMode.OnLine };
                var Service = new CWebService(Token);
                // Each entry is split at '=' into parameter name and value and stored as an item
                // parameter of item 1; InsUpdItemParam must succeed for every entry.
                foreach (var p in new[] { "SmtpHost_1=127.0.0.1", "SmtpUser_1=system@midalia.example", "SmtpFrom_1=MidaLia", "SmtpPassword_1=pw" })
                    Assert.True(Service.InsUpdItemParam(1, p.Split('=')[0], p.Split('=')[1]));

                // Host, user and port are passed empty or zero and the second argument is true, so
                // the SMTP server and sender come from the central server's parameters rather than
                // these arguments.
                eSendMailStatus_t eRc = CMailing.SendMail(Token, true, "", "", "", false, 0, "hotel@example.com", "Hotel", "guest@example.com", "",
                    eLang_t.Esh, "Your stay", "<p>Hello</p>", "", "", "", eMailType_t.Welcome, "", false, "");

                Assert.Equal(eSendMailStatus_t.Success, eRc);
                var mail = Get("Mails").Last(m => (string)m["Via"] == "SMTP");
                // The stored From is the SmtpUser_1 parameter, not the from address passed to
                // SendMail.
                Assert.Equal("system@midalia.example", (string)mail["From"]);
                Assert.Contains("guest@example.com", mail["To"].Select(t => (string)t));
            }
        }

        [Fact]
        public void Bezeq_RoomCheckIn_ReachesTheAlarmSystem() { Run(nameof(Bezeq)); }

        static void Bezeq()
        {
            var Data = new GarbeZa.CData { Token = new CInfoToken() };
            // A room named in Hebrew (12 and the letter alef) keeps its letters.
            Assert.True(new GalvaRix.RoomsBoard.BezeqAlarmSystem { ItemId = 7, RoomName = "12\u05D0", NewRoomStatus = (int)eRoomReceptionStatus_t.CheckIn, User = Data }.Update());
            var Event = Get("BezeqEvents").Last();
            // The event joins ItemId and RoomName with a comma, so 7 and the room name give "7,12"
            // followed by the letter.
            Assert.Equal("7,12\u05D0", (string)Event["HotelAndRoomId"]);
            Assert.Equal("checkin", (string)Event["status"]);
        }

        [Fact]
        public void Lock_RoomKeyEncoded_ReachesTheEncoder_AndItsTagFindsTheStay() { Run(nameof(Lock)); }

        // A room key cut on the ORBITA encoder (its address in the station params) is joined to its
        // stay; the key read back from the encoder finds that stay, as the cash register's charge by tag does.
        static void Lock()
        {
            // The directory is not created here; Shared.LocalDb builds the offline database under
            // it from the token.
            string sDir = Path.Combine(Path.GetTempPath(), "P003_OutsideServices_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            var Token = new CInfoToken { sDataDir = sDir, iItemId = 1, eAppMode = AppMode.OffLine };
            using (var mdb = Shared.LocalDb(Token))
            {
                // The encoder's address and port are read from these station parameters, so they
                // are pointed at the server's lock listener before a key is cut.
                mdb.SetParam("sKeyCodingSystem_IP", "127.0.0.1");
                mdb.SetParam("sKeyCodingSystem_Port", LockPort.ToString());

                // Cuts a key for room 101 for stay 55 over the given arrival and check-out times;
                // BurnAccessCard must report success.
                Assert.True(GarbeZa.MyClasses.CLock.BurnAccessCard(mdb, Token, 1, 0, "DoNotUseLocker", new DateTime(2026, 12, 13, 14, 0, 0), new DateTime(2026, 12, 15, 11, 0, 0), 55, 900, new List<int> { 101 }));
                var Frame = Get("LockFrames").Last();
                Assert.Equal("101", (string)Frame["Room"]);

                // Reads the key back from the encoder; the tag it returns must equal the tag the
                // server recorded in the newest lock frame.
                string sTag = GarbeZa.MyClasses.CLock.Read(GarbeZa.MyClasses.CLock.Auth(mdb));
                Assert.Equal((string)Frame["Tag"], sTag);
                // The tag is formatted straight into the SQL as the iLeftId of an active by-tag
                // join of item 1.
                var ds = mdb.ds(string.Format("select sText from tblJoins where iItemId = 1 and iJoinType = {0} and iLeftId = {1} and bActive = 1", (int)eJoinType_t.eByTag, sTag));
                // The join text is "R", the stay id 55 passed to BurnAccessCard, and the check-out
                // day as day/month/year.
                Assert.Equal("R,55,15/12/2026", ds.Tables[0].Rows[0]["sText"]);
            }
        }

        [Fact]
        public void Logo_FoundOnTheImageHost_BranchFallsBackToHeadOffice() { Run(nameof(Logo)); }

        // A branch with no logo of its own gets the head office's; the greeting picture falls back to the shared one.
        static void Logo()
        {
            var Params = new GalvaRix.ResConfirmationParams();
            // Before any image is put, no logo is found and the result is an empty string.
            Assert.Equal("", Params.sLogo_FromSite(12, 3));
            // Only head office 12 gets a logo and only branch 2 gets a greeting picture; branch 3
            // has neither.
            Put("Images", new[] { new { Path = "12/Logo.jpg", Base64 = "/9j/" }, new { Path = "12/2/Greet_3.png", Base64 = "iVBO" } });
            // Branch 3 has no logo of its own, so both lookups fall back to 12's logo at Url plus
            // "images/12/Logo.jpg".
            Assert.Equal(Url + "images/12/Logo.jpg", Params.sLogo_FromSite(12, 3));
            Assert.Equal(Url + "images/12/Logo.jpg", EldeTro.CMisc.OnlineLogoPath(12, 3));
            // GreetPicLink is reached through reflection on the MidaLia assembly and takes three
            // short arguments.
            var GreetPicLink = typeof(MidaLia.Form1).Assembly.GetType("MidaLia.CMailing").GetMethod("GreetPicLink");
            Assert.Equal(Url + "images/12/2/Greet_3.png", GreetPicLink.Invoke(null, new object[] { (short)2, (short)3, (short)12 }));
            // With 1 in place of 2 there is no matching branch picture, so the link falls back to
            // the shared zimclient picture with a .jpg extension.
            Assert.Equal(Url + "images/zimclient/Greet_3.jpg", GreetPicLink.Invoke(null, new object[] { (short)1, (short)3, (short)12 }));
        }

        [Fact]
        public void ZCredit_ChargeRefusedUnpaid_UntilTheCardIsPutIn() { Run(nameof(ZCredit)); }

        static void ZCredit()
        {
            // Registers terminal T17, whose name the settings read must return.
            Put("ZCreditTerminals", new { TerminalNumber = "T17", Password = "pw", TerminalName = "Hotel" });
            var terminal = new TerminalSettings { TerminalId = "T17", Password = "pw" };
            Assert.True(terminal.Get());
            Assert.True(terminal.Ok);
            Assert.Equal("Hotel", terminal.TerminlaName);

            // Under the test host the SOAP client's base constructor already leaves this domain's
            // appSettings empty (see P003_StandInRunner) before 008's constructor reads its address, so the
            // setting is read first and handed on.
            string sUrl = System.Configuration.ConfigurationManager.AppSettings["GarbeZa_CCredit_PCI_clsZCreditWS"];
            // Each call makes a fresh client and charges 250 on the same card; the assertion
            // inside ties success to a zero code with a positive reference.
            Func<bool> charge = () =>
            {
                string card = "4580000011112222", exp = "1230", auth = "", name, issuer, financer, brand, voucher, approval, message;
                int code, reference;
                bool ok = new clsZCreditWS { Url = sUrl }.CommitFullTransaction("T17", "pw", "", ref card, ref exp, 250f, 1, 0f, 0f, false, 1, 1, 0, false, 0f, "", "", "", true, "", "", "", "",
                    ref auth, out code, out message, out name, out issuer, out financer, out brand, out reference, out voucher, out approval);
                Assert.Equal(ok, code == 0 && reference > 0);
                return ok;
            };
            // The card is not yet known to the server, so the first charge is refused.
            Assert.False(charge());

            // With a limit of 400, one charge of 250 succeeds and a second fails, since 500 would
            // exceed the limit.
            Put("ZCreditCards", new { CardNumber = "4580000011112222", ExpDate_MMYY = "1230", Limit = 400 });
            Assert.True(charge());
            Assert.False(charge());
        }

        [Fact]
        public void ExchangeRates_ReadFromTheCentralBanksPages() { Run(nameof(ExchangeRates)); }

        static void ExchangeRates()
        {
            // JPY is put but has no slot among the four rates the filler writes; index 0 and index
            // 3 keep their starting 1.
            Put("Rates", new[] { new { Code = "USD", Name = "Dollar", Rate = 3.6512m }, new { Code = "EUR", Name = "Euro", Rate = 3.9876m }, new { Code = "JPY", Name = "Yen", Rate = 2.4m } });
            Put("TurkishRates", new { Code = "GBP", Name = "İngiliz Sterlini", Rate = 41.25m });
            var aRates = new decimal[] { 1, 1, 1, 1 };
            // The expected values are the put USD and EUR rates each plus 0.05 when 5 is passed:
            // 3.6512 becomes 3.7012 and 3.9876 becomes 4.0376.
            new CBankIsraelRates(aRates, 5).Fill();
            Assert.Equal(new[] { 1m, 3.7012m, 4.0376m, 1m }, aRates);

            // With 0 as the second argument the GBP rate lands in index 3 unchanged at 41.25.
            new CBankITurkish(aRates, 0).Fill();
            Assert.Equal(41.25m, aRates[3]);
        }
    }
}
