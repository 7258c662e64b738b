/*
 * Integration tests point the external service clients at a loopback HTTP listener on a fixed
 * local port, so no real service is contacted. One listener is shared by all tests through a class
 * fixture, and each test's constructor clears the recorded calls. Each test installs an Answer
 * delegate that asserts on the request and builds the reply, then drives a client. Between them
 * the tests cover form-posted JSON wrapped in XML, SOAP envelopes and faults, JSON with Basic
 * authorization, a three-step zip upload sequence, and token tampering. A failed assertion inside
 * Answer reaches the client as an HTTP 500 carrying the assertion message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using RalteRia.Data.Entity;
using TorteLin.External.Services.Cellact;
using TorteLin.External.Services.Dts;
using TorteLin.External.Services.Icmega;
using TorteLin.External.Services.InforUMobile;
using TorteLin.External.Services.Jwt;
using TorteLin.External.Services.MidaLia;
using TorteLin.External.Services.MultiPass;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>
    /// Loopback HTTP listener for the 003 clients. The test config points their URL settings
    /// (MultiPass.Url, Dts.Url, ...) at http://127.0.0.1:18303/; each test sets Answer, which
    /// builds the reply from the request it gets.
    /// </summary>
    public class P003_Loopback : IDisposable
    {
        /// <summary>
        /// One recorded request: its path, UTF-8 body and the two headers the tests inspect.
        /// </summary>
        public class Call
        {
            public string Path;
            public string Body;
            public string Authorization;
            public string SoapAction;
        }

        readonly HttpListener _Listener = new HttpListener();
        /// <summary>
        /// Filled by the listener thread and read by test code. Writers and the clear in the test
        /// constructor lock the list itself.
        /// </summary>
        public readonly List<Call> Calls = new List<Call>();
        /// <summary>
        /// Set per test; it receives the recorded call and returns the status code and body to send
        /// back.
        /// </summary>
        public Func<Call, Tuple<int, string>> Answer;

        public P003_Loopback()
        {
            _Listener.Prefixes.Add("http://127.0.0.1:18303/");
            _Listener.Start();
            // A background thread so a still-waiting GetContext does not keep the test process
            // alive.
            new Thread(Loop) { IsBackground = true }.Start();
        }

        void Loop()
        {
            while (_Listener.IsListening)
            {
                HttpListenerContext ctx;
                // GetContext throws once Dispose closes the listener, which ends this thread.
                try { ctx = _Listener.GetContext(); } catch { return; }
                var call = new Call
                {
                    Path = ctx.Request.Url.AbsolutePath,
                    Body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd(),
                    Authorization = ctx.Request.Headers["Authorization"],
                    SoapAction = ctx.Request.Headers["SOAPAction"]
                };
                // The call is recorded before Answer runs, so even rejected or failing requests
                // appear in Calls.
                lock (Calls) Calls.Add(call);
                Tuple<int, string> reply;
                // Any exception, including a failed xUnit assertion, becomes a 500 reply with its
                // message. The client under test then sees the failure as a server error.
                try { reply = Answer(call); } catch (Exception ex) { reply = Tuple.Create(500, ex.Message); }
                var bytes = Encoding.UTF8.GetBytes(reply.Item2);
                ctx.Response.StatusCode = reply.Item1;
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                // Closing the response sends it and frees the listener for the next request, which
                // is handled one at a time.
                ctx.Response.Close();
            }
        }

        public void Dispose()
        {
            _Listener.Close();
        }
    }

    public class P003_ExternalServices : IClassFixture<P003_Loopback>
    {
        /// <summary>
        /// Namespace placed on the response and result elements of built SOAP replies so the client
        /// can match them to the operation.
        /// </summary>
        const string MultiPassNs = "https://wsSec1.mltp.co.il/GenericTransactionsService.asmx";
        readonly P003_Loopback _Server;

        public P003_ExternalServices(P003_Loopback Server)
        {
            _Server = Server;
            // xUnit creates a new instance per test, so this clears calls left over from earlier
            // tests on the shared listener.
            lock (_Server.Calls) _Server.Calls.Clear();
        }

        /// <summary>
        /// Wraps result XML as the element named Operation + "Result" inside Operation +
        /// "Response", within a SOAP 1.1 body.
        /// </summary>
        static string SoapReply(string Operation, string ResultXml)
        {
            return "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body>" +
                   $"<{Operation}Response xmlns=\"{MultiPassNs}\"><{Operation}Result>{ResultXml}</{Operation}Result></{Operation}Response>" +
                   "</s:Body></s:Envelope>";
        }

        [Fact]
        public void Dts_GetBalance_PostsRequestField_AndReadsWrappedJson()
        {
            _Server.Answer = call =>
            {
                Assert.Equal("/dts/GetBalance", call.Path);
                Assert.StartsWith("Request=", call.Body);
                // The body is one form field, Request=, holding URL-encoded JSON whose inner
                // Request object carries the search string.
                var req = JObject.Parse(WebUtility.UrlDecode(call.Body.Substring("Request=".Length)));
                var code = (string)req["Request"]["SearchString"];
                var json = new JObject
                {
                    ["Result"] = new JObject { ["ResultCode"] = "0", ["ResultMessage"] = "OK" },
                    ["Customer"] = new JObject { ["MemberId"] = "m-" + code },
                    ["Items"] = new JArray(new JObject { ["FullBarCode"] = code, ["Quantity"] = "2" })
                };
                // The JSON reply is sent as the text of an XML string element. The client has to
                // unwrap and parse it, and the member id echoes the code to prove the round trip.
                return Tuple.Create(200, new XElement(XName.Get("string", "http://tempuri.org/"), json.ToString()).ToString());
            };

            var balance = new HttpDtsGetBalance { Request = new DtsGetBalanceRequest { Request = new Request { ForeignTerminal = "T1", SearchString = "778899" } } }.Post();

            Assert.Equal("0", balance.Result.ResultCode);
            Assert.Equal("m-778899", balance.Customer.MemberId);
            Assert.Equal("778899", balance.Items.Single().FullBarCode);
            Assert.Equal("2", balance.Items[0].Quantity);
        }

        [Fact]
        public void MultiPass_BudgetChecked_ThenConsumedInAgorot()
        {
            _Server.Answer = call =>
            {
                // Both operations carry a tranInfo element. Its child fields are found by local
                // name, which ignores namespaces.
                var body = XDocument.Parse(call.Body).Descendants().First(e => e.Name.LocalName == "tranInfo");
                string Field(string n) => body.Elements().First(e => e.Name.LocalName == n).Value;
                Assert.Equal("4580", Field("CardCode"));
                // The budget query is told apart from a transaction by its operation element in
                // the raw body. Everything else is treated as a charge.
                if (call.Body.Contains("<GetBudget "))
                {
                    return Tuple.Create(200, SoapReply("GetBudget",
                        "<ResultId>0</ResultId><UpdatedBugdet>300.5</UpdatedBugdet><ClientName>Dana</ClientName>" +
                        "<BenefitList><BenefitInfo><BenefitName>Spa</BenefitName><Amount>2</Amount><BenefitID>7</BenefitID></BenefitInfo></BenefitList>"));
                }
                Assert.Equal("T", Field("TranType"));
                // The transaction reply echoes the sent sum so the test can see how the amount was
                // encoded.
                return Tuple.Create(200, SoapReply("AddTransaction",
                    $"<ResultId>0</ResultId><ResultMessage>sum {Field("TranSum")}</ResultMessage><MltpTransactionId>991</MltpTransactionId>"));
            };

            var budget = new CardBudget { OrganizationID = 44, UserName = "u", Password = "p", CardCode = "4580", PosId = 3 };
            var result = budget.Get();
            Assert.True(budget.Ok);
            Assert.Equal(0, result.ResultId);
            Assert.Equal(300.5, result.UpdatedBugdet);
            Assert.Equal("Spa", result.BenefitList.Single().BenefitName);

            var benefit = new CardBenefit { OrganizationID = 44, UserName = "u", Password = "p", CardCode = "4580", PosId = 3, TotalAmount = 125.50m, Items = new CatItems() };
            var consumed = benefit.Consume();
            Assert.True(benefit.Ok);
            Assert.Equal(991, consumed.MltpTransactionId);
            // 125.50 arrives as 12550, so the sum is sent in hundredths.
            Assert.Equal("sum 12550", consumed.ResultMessage);
        }

        [Fact]
        public void MultiPass_SoapFault_IsAFailedResult()
        {
            // Every request gets a 500 status with a SOAP fault. Both client operations must turn
            // this into a failed result, not an exception.
            _Server.Answer = call => Tuple.Create(500, "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body><s:Fault><faultcode>s:Client</faultcode><faultstring>Bad card</faultstring></s:Fault></s:Body></s:Envelope>");

            var budget = new CardBudget { OrganizationID = 44, CardCode = "4580" };
            Assert.NotEqual(0, budget.Get().ResultId);
            Assert.False(budget.Ok);
            // Consume must also report a nonzero result id on a fault.
            Assert.NotEqual(0, new CardBenefit { OrganizationID = 44, CardCode = "4580", Items = new CatItems() }.Consume().ResultId);
        }

        [Fact]
        public void Icmega_Check_PostsJsonWithCheckCommand()
        {
            _Server.Answer = call =>
            {
                Assert.Equal("/icmega", call.Path);
                var req = JObject.Parse(call.Body);
                // The status is "200" only if the JSON body names the check command and the
                // expected barcode. A wrong request yields "0" and fails the assertion below.
                var ok = (string)req["om"] == "check" && (string)req["barcode"] == "55512";
                return Tuple.Create(200, new JObject { ["statusCode"] = ok ? "200" : "0", ["title"] = "Massage " + (string)req["sapak_id"] }.ToString());
            };

            var check = new HttpIcmegaCheck { Request = new IcmegaRequest { sapak_id = "12", barcode = "55512" } };
            var response = check.Post();

            Assert.Equal("200", response.statusCode);
            Assert.Equal("Massage 12", response.title);
        }

        [Fact]
        public void InforU_Mail_SentWithAuthorization_AndFailureKeepsServiceError()
        {
            _Server.Answer = call =>
            {
                Assert.Equal("/inforu/Umail/Message/Send", call.Path);
                var data = JObject.Parse(call.Body)["Data"];
                // A missing Authorization header or a missing subject gets a 401 with a JSON
                // status body. This is how the second, subject-less mail fails below.
                if (string.IsNullOrEmpty(call.Authorization) || (string)data["Subject"] == null)
                    return Tuple.Create(401, new JObject { ["StatusId"] = "-1", ["StatusDescription"] = "Unauthorized" }.ToString());
                // The reply reports the number of contacts received, so "2" proves both recipients
                // were sent.
                return Tuple.Create(200, new JObject
                {
                    ["StatusId"] = "1",
                    ["Data"] = new JObject { ["Recipients"] = ((JArray)data["IncludeContacts"]).Count.ToString() }
                }.ToString());
            };

            var mail = new InforUMail { Data = new InforUData { Subject = "Hi", Body = "<p>x</p>", IncludeContacts = new List<Contact> { new Contact { Email = "a@b.c" }, new Contact { Email = "d@e.f" } } } };
            Assert.True(mail.Send());
            Assert.Equal("2", mail.Result.Data.Recipients);
            // The successful request carried Basic authentication.
            Assert.StartsWith("Basic ", _Server.Calls.Last().Authorization);

            var bad = new InforUMail { Data = new InforUData { Body = "no subject" } };
            Assert.False(bad.Send());
            // On failure the client keeps the service's error description in Result instead of
            // discarding the body.
            Assert.Equal("Unauthorized", bad.Result.StatusDescription);
        }

        [Fact]
        public void Cellact_CompactMail_UploadsZip_AddsTemplate_ThenSends()
        {
            var dir = Path.Combine(Path.GetTempPath(), "p003-" + Guid.NewGuid());
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "mail.htm"), "<html>hello " + Guid.NewGuid() + "</html>");
            // Set by the upload step and compared in the later steps, so all three must refer to
            // the same zip.
            string zipName = null;
            _Server.Answer = call =>
            {
                // The credentials in the header are placeholders that are not well-formed XML, so
                // the body fields are read by element name.
                string Value(string n) => System.Text.RegularExpressions.Regex.Match(call.Body, $"<{n}>(.*?)</{n}>").Groups[1].Value;
                switch (call.SoapAction)
                {
                    case "http://cellact.com/AppendChunk":
                        Assert.EndsWith("/cellact/wsext2.asmx", call.Path);
                        // The upload must be a base64 zip holding exactly the one HTML file.
                        zipName = Value("FileName");
                        using (var zip = new ZipArchive(new MemoryStream(Convert.FromBase64String(Value("buffer")))))
                            Assert.Equal("mail.htm", zip.Entries.Single().Name);
                        return Tuple.Create(200, "<ok/>");
                    case "http://cellact.com/AddTemplate":
                        Assert.Equal(zipName, Value("FileName"));
                        return Tuple.Create(200, "<ok/>");
                    case "http://cellact.com/SendMail":
                        Assert.EndsWith("/cellact/wssend.asmx", call.Path);
                        // The send step names the template without its extension, so adding ".zip"
                        // must give the uploaded file name.
                        Assert.Equal(zipName, Value("TemplateName") + ".zip");
                        return Tuple.Create(200, "<ok/>");
                }
                // Any unexpected action fails with a 500, which would make SendMail return false.
                return Tuple.Create(500, "unknown action");
            };
            try
            {
                var mail = new CellactCompact { ContentPath = dir, FileName = "mail.htm", SenderMail = "s@h.il", RecipientMail = "<string>r@h.il</string>", Subject = "Welcome" };
                Assert.True(mail.SendMail(), mail.Error);
                // The three actions must arrive in exactly this order: upload, template
                // registration, then send.
                Assert.Equal(new[] { "http://cellact.com/AppendChunk", "http://cellact.com/AddTemplate", "http://cellact.com/SendMail" },
                    _Server.Calls.Select(c => c.SoapAction).ToArray());

                // The HTML is changed before the failing attempt, so this run must upload again
                // rather than reuse the earlier zip.
                File.WriteAllText(Path.Combine(dir, "mail.htm"), "<html>changed</html>");
                _Server.Answer = call => Tuple.Create(500, "quota exceeded");
                var failed = new CellactCompact { ContentPath = dir, FileName = "mail.htm", SenderMail = "s@h.il", RecipientMail = "<string>r@h.il</string>", Subject = "Welcome" };
                Assert.False(failed.SendMail());
                // Upload is the first step, so its 500 body is reported with a step prefix and no
                // later step runs.
                Assert.Equal("Append Chunk returned quota exceeded", failed.Error);
            }
            finally
            {
                Directory.Delete(dir, true);
                // Removes GUID-named zips from the working directory, leaving unrelated zip files
                // alone.
                foreach (var zip in Directory.GetFiles(Directory.GetCurrentDirectory(), "*.zip").Where(f => Guid.TryParse(Path.GetFileNameWithoutExtension(f), out _)))
                    File.Delete(zip);
            }
        }

        [Fact]
        public void Cellact_CompactMail_LeavesNoZip_AndSameInstanceSendsChangedHtml()
        {
            var dir = Path.Combine(Path.GetTempPath(), "p003-" + Guid.NewGuid());
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "mail.htm"), "<html>hello " + Guid.NewGuid() + "</html>");
            _Server.Answer = call => Tuple.Create(200, "<ok/>");
            // Counts zips already in the working directory, so the check below only sees files
            // created by SendMail.
            var zipsBefore = Directory.GetFiles(Directory.GetCurrentDirectory(), "*.zip").Length;
            try
            {
                var mail = new CellactCompact { ContentPath = dir, FileName = "mail.htm", SenderMail = "s@h.il", RecipientMail = "<string>r@h.il</string>", Subject = "Welcome" };
                Assert.True(mail.SendMail(), mail.Error);
                // No zip file is left behind in the working directory after a successful send.
                Assert.Equal(zipsBefore, Directory.GetFiles(Directory.GetCurrentDirectory(), "*.zip").Length);

                File.WriteAllText(Path.Combine(dir, "mail.htm"), "<html>changed " + Guid.NewGuid() + "</html>");
                // Reusing the same instance after the HTML changes must upload again, giving a
                // second upload call.
                Assert.True(mail.SendMail(), mail.Error);
                Assert.Equal(2, _Server.Calls.Count(c => c.SoapAction == "http://cellact.com/AppendChunk"));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void MidaLia_UpsertTimings_ReadsWrappedJson_AndFailureGivesUnknownError()
        {
            _Server.Answer = call =>
            {
                Assert.Equal("/midalia/UpsertTimings", call.Path);
                // The timings travel as URL-encoded JSON in one form field. The reply echoes the
                // item id and the number of timings back to the test.
                var timing = JObject.Parse(WebUtility.UrlDecode(call.Body.Substring("UpsertTimingsAsJson=".Length)));
                var reply = new JObject { ["iItemId"] = timing["ItemId"], ["iValue"] = ((JArray)timing["Timings"]).Count, ["eResult"] = 0 };
                // As in the balance test, the JSON reply is carried as text in an XML string
                // element.
                return Tuple.Create(200, new XElement(XName.Get("string", "http://www.service.example/"), reply.ToString()).ToString());
            };

            var client = new MidaLiaTiming();
            var timings = new UpsertTiming { ItemId = 5, Timings = new List<InsUpdTiming> { new InsUpdTiming(), new InsUpdTiming() } };
            var ok = client.Upsert(timings, CancellationToken.None);
            // An eResult of 0 in the reply maps to Success.
            Assert.Equal(RalteRia.Data.Response.eUpdResError_t.Success, ok.eResult);
            Assert.Equal(5, ok.iItemId);
            Assert.Equal(2, ok.iValue);

            _Server.Answer = call => Tuple.Create(500, "down");
            var failed = client.Upsert(timings, CancellationToken.None);
            // A 500 reply maps to UnknownError, not an exception.
            Assert.Equal(RalteRia.Data.Response.eUpdResError_t.UnknownError, failed.eResult);
        }

        [Fact]
        public void MidaLia_UpsertTimings_RemarkWithAmpersandAndPlusArrivesWhole()
        {
            // The vendor's Service.asmx reads form fields URL-decoded, as the central server does.
            string remark = null;
            _Server.Answer = call =>
            {
                var timing = JObject.Parse(WebUtility.UrlDecode(call.Body.Substring("UpsertTimingsAsJson=".Length)));
                // Captures the remark as the server decodes it. A raw '&' would split the field,
                // and a raw '+' would decode to a space.
                remark = (string)timing["Timings"][0]["Remark"];
                var reply = new JObject { ["iItemId"] = timing["ItemId"], ["iValue"] = 1, ["eResult"] = 0 };
                return Tuple.Create(200, new XElement(XName.Get("string", "http://www.service.example/"), reply.ToString()).ToString());
            };

            var timings = new UpsertTiming { ItemId = 5, Timings = new List<InsUpdTiming> { new InsUpdTiming { Remark = "Dana & Tom, 2+1 towels, 50% off" } } };
            var ok = new MidaLiaTiming().Upsert(timings, CancellationToken.None);

            Assert.Equal(RalteRia.Data.Response.eUpdResError_t.Success, ok.eResult);
            // The whole remark arrives intact, so the client must URL-encode the JSON before
            // posting it.
            Assert.Equal("Dana & Tom, 2+1 towels, 50% off", remark);
        }

        [Fact]
        public void Jwt_RoundTrip_AndTamperedTokenRejected()
        {
            var jwt = new JsonWebToken();
            var token = jwt.Generate(new UserPayload { UserId = 17, Items = new List<short> { 3, 9 }, TimeStamp = 1234.5, User = "dana", Permission = 4 });

            // Every payload field, including the list of items and the fractional timestamp, must
            // come back unchanged.
            var back = jwt.UserToken(token);
            Assert.Equal(17, back.UserId);
            Assert.Equal(new List<short> { 3, 9 }, back.Items);
            Assert.Equal(1234.5, back.TimeStamp);
            Assert.Equal("dana", back.User);
            Assert.Equal(4, back.Permission);

            var parts = token.Split('.');
            // Keeps the original header and signature but swaps in a new base64 payload without
            // padding. The signature no longer matches, so reading the token must throw.
            var forged = parts[0] + "." + Convert.ToBase64String(Encoding.UTF8.GetBytes("{\"id\":\"1\"}")).TrimEnd('=') + "." + parts[2];
            Assert.ThrowsAny<Exception>(() => jwt.UserToken(forged));
        }
    }
}
