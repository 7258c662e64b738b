// Stand-in for the outside services (see Program.cs). Paths under the listener's url, and the
// setting of the program that points at each (value = url + path):
//   multipass                      MultiPass.Url        SOAP GetBudget / AddTransaction / DeleteTransaction
//   dts/{GetBalance|UseBenefits|Cancel}  Dts.Url        Request=<json>, answer <string> wrapping json
//   icmega                         Icmega.Url           json {om: check|use, sapak_id, barcode}
//   inforu/Umail/Message/Send, inforu/SMS/SendSms        InforU.Url
//   cellact/wsext2.asmx, cellact/wssend.asmx             Cellact.Url, Cellact.SendUrl
//   zcredit/zcreditws.asmx         Zcredit.Url, GarbeZa_CCredit_PCI_clsZCreditWS (SOAP)
//   zcredit/ZCreditWS/api/{Transaction/CommitFullTransaction|Token/GetTokenData|Reports/GetTransactionsReport}
//                                  Zcredit.PciUrl (= .../zcredit; json card charging)
//   boi/PublicApi/GetExchangeRates Boi.Url
//   rates/currency.xml, rates/matah.shtml, rates/kur_sorgulama  BankIsraelRatesUrl, BizportalRatesUrl, TurkishRatesUrl
//   callbox/app/global.php         CallBox.Url
//   cnn/api/v1/order/{code}        Cnn.Url (= .../cnn/api/v1)
//   spaplus/prices.php             SpaPlus.Url
//   ezcache/Update                 EzCache.Url (= .../ezcache)
//   midalia/InsUpdAdvertiser       MidaLia.Url (the advertiser; the vendor's other operations are the central server's)
//   helpdesk/{ContactUs|UploadFile|FinalizeUpload}.ashx  MidaLia.HelpUrl
//   onlineres/{target}             MidaLia.OnlineResUrl
//   maps/api/geocode/json          Google.GeocodeUrl
//   hook                           a self-notification url (ExternalHooker)
//   bezeq/events                   Bezeq.Url            the alarm system's room check-in/out events (008 CData)
//   images/{item}[/{branch}]/Logo.{png|jpg}, images/{item}/{lang}/Greet_{n}.{jpg|png}  Images.Url (= .../images/)
//                                  the vendor's image host: the sites' logos and greeting pictures
// The data (cards, coupons, vouchers, terminals, rates, addresses) is put in, and what was sent is
// read back, through control/{list}: POST a json object or array adds or replaces entries by key,
// GET returns the list. The lists are kept in memory and saved to the data file after each change.
// Put in: MultiPassCards, DtsMembers, IcmegaVouchers, ZCreditTerminals, ZCreditCards, Rates,
// TurkishRates, CnnVouchers, Addresses, Images (Path under images/, Base64 content), Lockers (shapes at each service below; Lockers in
// CLockStandIn.cs). Written by the calls: Mails (InforU, Cellact, SMTP), Sms, MultiPassTransactions,
// DtsUses, ZCreditTransactions, CellactFiles, CellactTemplates, CallBoxCalls, SpaPlusPrices,
// CacheRows, Advertisers, HelpIssues, OnlineRes, Hooks, BezeqEvents, LockFrames.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace OutsideServices
{
    public class COutsideServices : IDisposable
    {
        private const string MultiPassNs = "https://wsSec1.mltp.co.il/GenericTransactionsService.asmx";
        private const string SoapEnvelope = "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>{0}</soap:Body></soap:Envelope>";

        // The key of each control list: a posted entry replaces the one with the same key.
        private static readonly Dictionary<string, string> _Keys = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "MultiPassCards", "CardCode" }, { "DtsMembers", "MemberId" }, { "IcmegaVouchers", "barcode" },
            { "ZCreditTerminals", "TerminalNumber" }, { "ZCreditCards", "CardNumber" }, { "Rates", "Code" },
            { "TurkishRates", "Code" }, { "CnnVouchers", "code" }, { "Addresses", "address" }, { "Images", "Path" }, { "Lockers", "Locker" }
        };

        private readonly HttpListener _Listener = new HttpListener();
        private readonly string _DataFile;
        private readonly CSmtpStandIn _Smtp;
        private readonly CLockStandIn _Lock;
        private readonly JObject _Data;
        private Thread _Thread;

        public COutsideServices(string sUrl, string sDataFile, int iSmtpPort, int iLockPort = 0)
        {
            _Listener.Prefixes.Add(sUrl.EndsWith("/") ? sUrl : sUrl + "/");
            _DataFile = sDataFile;
            _Data = sDataFile != null && File.Exists(sDataFile) ? JObject.Parse(File.ReadAllText(sDataFile)) : new JObject();
            _Smtp = new CSmtpStandIn(iSmtpPort, StoreMail);
            _Lock = new CLockStandIn(iLockPort, this);
        }

        public void Start()
        {
            _Listener.Start();
            _Smtp.Start();
            _Lock.Start();
            _Thread = new Thread(Loop) { IsBackground = true };
            _Thread.Start();
        }

        public void Dispose()
        {
            _Listener.Close();
            _Smtp.Dispose();
            _Lock.Dispose();
        }

        public int SmtpPort { get { return _Smtp.Port; } }

        public int LockPort { get { return _Lock.Port; } }

        /// <summary>The entries of one list (a copy), e.g. "Mails", "Sms", "MultiPassCards".</summary>
        public JArray Get(string sList)
        {
            lock (_Data) return (JArray)List(sList).DeepClone();
        }

        /// <summary>Adds or replaces entries of a list, as POST control/{list} does.</summary>
        public void Put(string sList, JToken Entries)
        {
            lock (_Data)
            {
                foreach (JObject Entry in Entries is JArray ? (IEnumerable<JToken>)Entries : new[] { Entries })
                {
                    string sKey;
                    if (_Keys.TryGetValue(sList, out sKey))
                        foreach (var Old in List(sList).Where(e => (string)e[sKey] == (string)Entry[sKey]).ToList())
                            Old.Remove();
                    List(sList).Add(Entry);
                }
                Save();
            }
        }

        private JArray List(string sList)
        {
            var List = _Data[sList] as JArray;
            if (List == null)
                _Data[sList] = List = new JArray();
            return List;
        }

        private void Save()
        {
            if (_DataFile != null)
                File.WriteAllText(_DataFile, _Data.ToString());
        }

        private int NextId(string sName)
        {
            int iId = ((int?)_Data["Next" + sName] ?? 1000) + 1;
            _Data["Next" + sName] = iId;
            return iId;
        }

        private void StoreMail(JObject Mail)
        {
            lock (_Data)
            {
                List("Mails").Add(Mail);
                Save();
            }
        }

        private void Loop()
        {
            while (_Listener.IsListening)
            {
                HttpListenerContext Ctx;
                try { Ctx = _Listener.GetContext(); } catch { return; }
                ThreadPool.QueueUserWorkItem(_ => Answer(Ctx));
            }
        }

        private class CReply
        {
            public int Status = 200;
            public string ContentType = "text/xml; charset=utf-8";
            public string Body = "";
            public byte[] Bytes;
        }

        private void Answer(HttpListenerContext Ctx)
        {
            var Reply = new CReply();
            try
            {
                string sBody = new StreamReader(Ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
                lock (_Data)
                    Dispatch(Ctx.Request, Ctx.Request.Url.AbsolutePath.Trim('/'), sBody, Reply);
            }
            catch (Exception Ex)
            {
                Reply = new CReply { Status = 500, ContentType = "text/plain", Body = Ex.Message };
            }
            var Bytes = Reply.Bytes ?? Encoding.UTF8.GetBytes(Reply.Body);
            Ctx.Response.StatusCode = Reply.Status;
            Ctx.Response.ContentType = Reply.ContentType;
            Ctx.Response.ContentLength64 = Bytes.Length;
            Ctx.Response.OutputStream.Write(Bytes, 0, Bytes.Length);
            Ctx.Response.Close();
        }

        private void Dispatch(HttpListenerRequest Req, string sPath, string sBody, CReply Reply)
        {
            string[] aPath = sPath.Split('/');
            string sAction = (Req.Headers["SOAPAction"] ?? "").Trim('"');
            switch (aPath[0].ToLowerInvariant())
            {
                case "control":
                    Reply.ContentType = "application/json";
                    if (Req.HttpMethod == "POST")
                        Put(aPath[1], JToken.Parse(sBody));
                    Reply.Body = List(aPath[1]).ToString();
                    return;
                case "multipass":
                    Reply.Body = MultiPass(sBody);
                    return;
                case "dts":
                    Reply.Body = new XElement(XName.Get("string", "http://tempuri.org/"), Dts(aPath[1], JObject.Parse(WebUtility.UrlDecode(sBody.Substring("Request=".Length)))).ToString()).ToString();
                    return;
                case "icmega":
                    Json(Reply, Icmega(JObject.Parse(sBody)));
                    return;
                case "inforu":
                    InforU(sPath, Req.Headers["Authorization"], JObject.Parse(sBody)["Data"] as JObject, Reply);
                    return;
                case "cellact":
                    Cellact(sAction, sBody, Reply);
                    return;
                case "zcredit":
                    if (sPath.EndsWith("CommitFullTransaction"))
                        Json(Reply, ZCreditCharge(JObject.Parse(sBody)));
                    else if (sPath.EndsWith("GetTokenData") || sPath.EndsWith("GetTransactionsReport"))
                        Json(Reply, ZCreditReport(aPath.Last(), JObject.Parse(sBody)));
                    else
                        ZCreditSoap(sAction, sBody, Reply);
                    return;
                case "boi":
                    // The Bank of Israel API answer is built from the Rates list and RatesDate, so
                    // the rates never change unless a control call puts new ones in, where the
                    // bank publishes new rates each business day.
                    Json(Reply, new JObject { ["exchangeRates"] = new JArray(List("Rates").Select(r => new JObject { ["key"] = r["Code"], ["currentExchangeRate"] = r["Rate"], ["lastUpdate"] = RatesDate() })) });
                    return;
                case "rates":
                    Rates(aPath[1], Reply);
                    return;
                case "callbox":
                    Json(Reply, CallBox(JObject.Parse(sBody)));
                    return;
                case "cnn":
                    Cnn(aPath, Req.QueryString["token"], Reply);
                    return;
                case "spaplus":
                    foreach (JObject Price in JObject.Parse(sBody)["Prices"] ?? new JArray())
                        Upsert("SpaPlusPrices", Price, "ItemId", "SubItemId", "Date");
                    Json(Reply, new JObject { ["success"] = true });
                    return;
                case "ezcache":
                    Json(Reply, EzCache(JObject.Parse(sBody)));
                    return;
                case "midalia":
                    MidaLia(aPath[1], sBody, Reply);
                    return;
                case "helpdesk":
                    Json(Reply, HelpDesk(aPath[1], JObject.Parse(sBody)));
                    return;
                case "onlineres":
                    List("OnlineRes").Add(new JObject { ["Target"] = sPath.Substring(aPath[0].Length).Trim('/'), ["Body"] = sBody, ["Date"] = DateTime.Now });
                    Save();
                    Reply.ContentType = "text/plain";
                    return;
                case "maps":
                    Json(Reply, Geocode(Req.QueryString["address"]));
                    return;
                case "bezeq":
                    // The Bezeq alarm system's events endpoint: each room check-in/out event (json appId,
                    // HotelAndRoomId, status, datetime) is stored with the Authorization it came with.
                    var Event = JObject.Parse(sBody);
                    Event["Authorization"] = Req.Headers["Authorization"];
                    List("BezeqEvents").Add(Event);
                    Save();
                    Reply.ContentType = "text/plain";
                    return;
                case "images":
                    // A stored picture is served (a HEAD gets its headers only); empty folders in
                    // the path (".../Images/12/3//Logo.png") are skipped.
                    string sImage = String.Join("/", aPath.Skip(1).Where(s => s != ""));
                    var Image = List("Images").FirstOrDefault(i => String.Equals((string)i["Path"], sImage, StringComparison.OrdinalIgnoreCase));
                    if (Image == null)
                        break;
                    Reply.ContentType = sImage.EndsWith(".png", StringComparison.OrdinalIgnoreCase) ? "image/png" : "image/jpeg";
                    Reply.Bytes = Convert.FromBase64String((string)Image["Base64"]);
                    return;
                case "hook":
                    List("Hooks").Add(new JObject { ["Body"] = sBody, ["Date"] = DateTime.Now });
                    Save();
                    Reply.ContentType = "text/plain";
                    return;
            }
            Reply.Status = 404;
            Reply.ContentType = "text/plain";
            Reply.Body = "no service at /" + sPath;
        }

        private static void Json(CReply Reply, JToken Json)
        {
            Reply.ContentType = "application/json; charset=utf-8";
            Reply.Body = Json.ToString(Formatting.None);
        }

        // The clients put unescaped values (and placeholder credentials) into their XML, so fields
        // are read by element name rather than by an XML parser.
        private static string Field(string sXml, string sName)
        {
            var M = Regex.Match(sXml, "<" + sName + ">(.*?)</" + sName + ">", RegexOptions.Singleline);
            return M.Success ? M.Groups[1].Value.Trim() : null;
        }

        private static string Xml(string sName, object Value)
        {
            return "<" + sName + ">" + SecurityElement.Escape(Convert.ToString(Value, CultureInfo.InvariantCulture) ?? "") + "</" + sName + ">";
        }

        private static double Number(string s)
        {
            return String.IsNullOrEmpty(s) ? 0 : Double.Parse(s, CultureInfo.InvariantCulture);
        }

        private void Upsert(string sList, JObject Entry, params string[] aKey)
        {
            var Old = List(sList).FirstOrDefault(e => aKey.All(k => JToken.DeepEquals(e[k], Entry[k]))) as JObject;
            if (Old == null)
                List(sList).Add(Entry);
            else
                foreach (var Prop in Entry.Properties().Where(p => p.Value.Type != JTokenType.Null))
                    Old[Prop.Name] = Prop.Value;
            Save();
        }

        //==================================================================================== MultiPass
        // Card: {CardCode, OrganizationID, Budget (in shekels), ClientName, EmployeeName, CompanyId,
        // Benefits: [{BenefitID, BenefitName, Amount, CouponCodes: [..], ExpirationDate}]}.
        // Sums in AddTransaction come in agorot (hundredths).
        private string MultiPass(string sBody)
        {
            string sOp = sBody.Contains("<GetBudget ") ? "GetBudget" : sBody.Contains("<AddTransaction ") ? "AddTransaction" : "DeleteTransaction";
            string sResult;
            if (sOp == "DeleteTransaction")
            {
                var Tran = List("MultiPassTransactions").FirstOrDefault(t => (string)t["MltpTransactionId"] == Field(sBody, "TransactionId") && !(bool)t["Deleted"]);
                if (Tran == null)
                    sResult = Xml("ResultId", 3) + Xml("ErrorMessage", "Transaction not found") + Xml("ResultMessage", "");
                else
                {
                    var Card = MultiPassCard((string)Tran["CardCode"], null);
                    Card["Budget"] = (double)Card["Budget"] + ((string)Tran["TranType"] == "S" ? -1 : 1) * (double)Tran["TranSum"] / 100;
                    Tran["Deleted"] = true;
                    Save();
                    sResult = Xml("ResultId", 0) + Xml("ErrorMessage", "") + Xml("ResultMessage", "Transaction deleted");
                }
            }
            else
            {
                var Card = MultiPassCard(Field(sBody, "CardCode"), Field(sBody, "OrganizationID"));
                if (Card == null)
                    sResult = Xml("ResultId", 1) + Xml("ErrorMessage", "Card not found") + Xml("ResultMessage", "");
                else if (sOp == "GetBudget")
                    sResult = Xml("ResultId", 0) + Xml("ResultMessage", "") + Xml("ErrorMessage", "") + Xml("UpdatedBugdet", Card["Budget"])
                        + Xml("CompanyId", Card["CompanyId"] ?? 0) + Xml("EmployeeName", Card["EmployeeName"]) + Xml("ClientName", Card["ClientName"])
                        + "<BenefitList>" + String.Concat((Card["Benefits"] ?? new JArray()).Select(b =>
                            "<BenefitInfo>" + Xml("BenefitName", b["BenefitName"]) + Xml("Amount", b["Amount"] ?? 0)
                            + "<CouponCodes>" + String.Concat((b["CouponCodes"] ?? new JArray()).Select(c => Xml("string", c))) + "</CouponCodes>"
                            + Xml("BenefitID", b["BenefitID"] ?? 0) + Xml("ExpirationDateAvailable", b["ExpirationDate"] != null ? "true" : "false")
                            + Xml("ExpirationDate", b["ExpirationDate"]) + "</BenefitInfo>")) + "</BenefitList>";
                else
                {
                    // T consumes from the budget, S loads (credits) it.
                    string sType = Field(sBody, "TranType");
                    double dSum = Number(Field(sBody, "TranSum")) / 100;
                    if (sType == "T" && dSum > (double)Card["Budget"])
                        sResult = Xml("ResultId", 2) + Xml("ErrorMessage", "Insufficient budget") + Xml("ResultMessage", "") + Xml("MltpTransactionId", 0);
                    else
                    {
                        Card["Budget"] = (double)Card["Budget"] + (sType == "S" ? dSum : -dSum);
                        int iId = NextId("MultiPassTransaction");
                        List("MultiPassTransactions").Add(new JObject { ["MltpTransactionId"] = iId.ToString(), ["CardCode"] = Card["CardCode"], ["TranType"] = sType, ["TranSum"] = dSum * 100, ["Deleted"] = false });
                        Save();
                        sResult = Xml("ResultId", 0) + Xml("ErrorMessage", "") + Xml("ResultMessage", "Budget left " + ((double)Card["Budget"]).ToString(CultureInfo.InvariantCulture)) + Xml("MltpTransactionId", iId);
                    }
                }
            }
            return String.Format("<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body><{0}Response xmlns=\"{1}\"><{0}Result>{2}</{0}Result></{0}Response></s:Body></s:Envelope>", sOp, MultiPassNs, sResult);
        }

        private JObject MultiPassCard(string sCardCode, string sOrganizationId)
        {
            return List("MultiPassCards").FirstOrDefault(c => (string)c["CardCode"] == sCardCode
                && (sOrganizationId == null || c["OrganizationID"] == null || (string)c["OrganizationID"] == sOrganizationId)) as JObject;
        }

        //========================================================================================== DTS
        // Member: {MemberId, Card, FirstName, LastName, OrganizationId, OrganizationName,
        // Items: [{FullBarCode, PosBarcode, Name, BusinessName, Quantity, Expiry, BenefitId}]}; a search
        // finds the member by MemberId, Card or a benefit's FullBarCode.
        private JObject Dts(string sOp, JObject Req)
        {
            if (sOp == "GetBalance")
            {
                string sSearch = (string)Req["Request"]?["SearchString"];
                var Member = List("DtsMembers").FirstOrDefault(m => (string)m["MemberId"] == sSearch || (string)m["Card"] == sSearch
                    || (m["Items"] ?? new JArray()).Any(i => (string)i["FullBarCode"] == sSearch)) as JObject;
                var Items = Member == null ? new JArray() : new JArray((Member["Items"] ?? new JArray()).Where(i => (int)i["Quantity"] > 0).Select(i => new JObject
                {
                    ["OrganizationId"] = Member["OrganizationId"], ["BusinessName"] = i["BusinessName"], ["FullBarCode"] = i["FullBarCode"],
                    ["PosBarcode"] = i["PosBarcode"], ["Quantity"] = ((int)i["Quantity"]).ToString(), ["Name"] = i["Name"],
                    ["MemberId"] = Member["MemberId"], ["Expiry"] = i["Expiry"], ["BenefitId"] = i["BenefitId"]
                }));
                if (Items.Count == 0)
                    return DtsResult("Z002", "No benefits applicable found", null);
                var Result = DtsResult("0", "Success", Member);
                Result["Items"] = Items;
                return Result;
            }
            if (sOp == "UseBenefits")
            {
                var Member = List("DtsMembers").FirstOrDefault(m => (string)m["MemberId"] == (string)Req["Customer"]?["MemberId"]) as JObject;
                if (Member == null)
                    return DtsResult("Z003", "Member not found", null);
                var Wanted = (Req["Items"] ?? new JArray()).Select(w => new { Item = (Member["Items"] ?? new JArray()).FirstOrDefault(i => (string)i["FullBarCode"] == (string)w["FullBarCode"]), Quantity = (int)w["Quantity"] }).ToList();
                if (Wanted.Count == 0 || Wanted.Any(w => w.Item == null || w.Quantity <= 0 || (int)w.Item["Quantity"] < w.Quantity))
                    return DtsResult("Z004", "Benefit not available in the quantity asked", Member);
                foreach (var w in Wanted)
                    w.Item["Quantity"] = (int)w.Item["Quantity"] - w.Quantity;
                string sConfirmation = NextId("DtsConfirmation").ToString();
                List("DtsUses").Add(new JObject { ["DtsConfirmationNumber"] = sConfirmation, ["MemberId"] = Member["MemberId"], ["OriginalRequestId"] = Req["Request"]?["OriginalRequestId"], ["Items"] = new JArray(Wanted.Select(w => new JObject { ["FullBarCode"] = w.Item["FullBarCode"], ["Quantity"] = w.Quantity })), ["Cancelled"] = false });
                Save();
                var Result = DtsResult("0", "Success", Member);
                Result["DtsConfirmationNumber"] = sConfirmation;
                Result["Items"] = new JArray(Wanted.Select(w => new JObject { ["OrganizationId"] = Member["OrganizationId"], ["FullBarCode"] = w.Item["FullBarCode"], ["PosBarcode"] = w.Item["PosBarcode"], ["Quantity"] = w.Quantity, ["Name"] = w.Item["Name"], ["MemberId"] = Member["MemberId"] }));
                return Result;
            }
            // Cancel
            var Use = List("DtsUses").FirstOrDefault(u => (string)u["DtsConfirmationNumber"] == (string)Req["DtsConfirmationNumber"] && !(bool)u["Cancelled"]);
            if (Use == null)
                return DtsResult("Z005", "Confirmation number not found", null);
            var Owner = List("DtsMembers").First(m => (string)m["MemberId"] == (string)Use["MemberId"]) as JObject;
            foreach (var Used in Use["Items"])
            {
                var Item = Owner["Items"].First(i => (string)i["FullBarCode"] == (string)Used["FullBarCode"]);
                Item["Quantity"] = (int)Item["Quantity"] + (int)Used["Quantity"];
            }
            Use["Cancelled"] = true;
            Save();
            var Cancelled = DtsResult("0", "Success", Owner);
            Cancelled["DtsConfirmationNumber"] = Use["DtsConfirmationNumber"];
            return Cancelled;
        }

        private static JObject DtsResult(string sCode, string sMessage, JObject Member)
        {
            return new JObject
            {
                ["Result"] = new JObject { ["ResultCode"] = sCode, ["ResultMessage"] = sMessage, ["ResultFriendlyMessage"] = sCode == "0" ? "" : sMessage },
                ["Customer"] = Member == null ? null : new JObject { ["OrganizationId"] = Member["OrganizationId"], ["OrganizationName"] = Member["OrganizationName"], ["MemberId"] = Member["MemberId"], ["FirstName"] = Member["FirstName"], ["LastName"] = Member["LastName"] },
                ["ConfirmationOrganizationId"] = Member?["OrganizationId"]
            };
        }

        //======================================================================================= Icmega
        // Voucher: {sapak_id, barcode, title, q, ticket_type, id, Used}; "use" redeems it once.
        private JObject Icmega(JObject Req)
        {
            var Voucher = List("IcmegaVouchers").FirstOrDefault(v => (string)v["barcode"] == (string)Req["barcode"] && (string)v["sapak_id"] == (string)Req["sapak_id"]) as JObject;
            if (Voucher == null)
                return new JObject { ["statusCode"] = "0", ["errCode"] = "404", ["message"] = "Voucher not found" };
            if ((bool?)Voucher["Used"] == true)
                return new JObject { ["statusCode"] = "0", ["errCode"] = "409", ["message"] = "Voucher already used" };
            if ((string)Req["om"] == "use")
            {
                Voucher["Used"] = true;
                Save();
            }
            return new JObject { ["statusCode"] = "200", ["message"] = "", ["q"] = Voucher["q"], ["id"] = Voucher["id"], ["title"] = Voucher["title"], ["ticket_type"] = Voucher["ticket_type"] };
        }

        //================================================================================ InforU mail/SMS
        private void InforU(string sPath, string sAuthorization, JObject Data, CReply Reply)
        {
            bool bSms = sPath.EndsWith("SendSms", StringComparison.OrdinalIgnoreCase);
            var Recipients = bSms ? (Data?["Recipients"] ?? new JArray()).Select(r => (string)r["Phone"]) : (Data?["IncludeContacts"] ?? new JArray()).Select(r => (string)r["Email"]);
            var Good = Recipients.Where(r => !String.IsNullOrWhiteSpace(r)).ToList();
            // Any Authorization header that starts with "Basic " passes, and its user and password
            // are never checked, unlike the real service, which refuses wrong credentials.
            string sError = String.IsNullOrEmpty(sAuthorization) || !sAuthorization.StartsWith("Basic ") ? "Unauthorized"
                : Good.Count == 0 ? "No recipients" : bSms ? (String.IsNullOrEmpty((string)Data["Message"]) ? "Empty message" : null)
                : (String.IsNullOrEmpty((string)Data["Subject"]) ? "Missing subject" : null);
            if (sError != null)
            {
                Reply.Status = sError == "Unauthorized" ? 401 : 400;
                Json(Reply, new JObject { ["StatusId"] = "-1", ["StatusDescription"] = sError, ["FunctionName"] = bSms ? "SendSms" : "Send", ["Data"] = null });
                return;
            }
            // No message is delivered: a mail or SMS is only added to the Mails or Sms list, where
            // InforU sends it to each recipient.
            int iId = NextId("InforU");
            if (bSms)
                List("Sms").Add(new JObject { ["Via"] = "InforU", ["Sender"] = Data["Settings"]?["Sender"], ["Phones"] = new JArray(Good), ["Message"] = Data["Message"], ["Date"] = DateTime.Now });
            else
                List("Mails").Add(new JObject { ["Via"] = "InforU", ["From"] = Data["FromAddress"], ["To"] = new JArray(Good), ["Subject"] = Data["Subject"], ["Body"] = Data["Body"], ["Date"] = DateTime.Now });
            Save();
            var ResultData = bSms ? new JObject { ["Recipients"] = Good.Count.ToString(), ["Errors"] = "" } : new JObject { ["Recipients"] = Good.Count.ToString(), ["CampaignId"] = iId.ToString() };
            Json(Reply, new JObject { ["StatusId"] = "1", ["StatusDescription"] = "Success", ["FunctionName"] = bSms ? "SendSms" : "Send", ["RequestId"] = iId.ToString(), ["Data"] = ResultData });
        }

        //====================================================================================== Cellact
        // AppendChunk stores file bytes at an offset, AddTemplate names an uploaded zip, SendMail
        // sends a named template (the mail keeps the zip's .htm text), SendSMS2 sends a text.
        private void Cellact(string sAction, string sBody, CReply Reply)
        {
            string sOp = sAction.Substring(sAction.LastIndexOf('/') + 1);
            string sError = null;
            switch (sOp)
            {
                case "AppendChunk":
                    {
                        var File = List("CellactFiles").FirstOrDefault(f => (string)f["FileName"] == Field(sBody, "FileName")) as JObject;
                        var Old = File == null ? new byte[0] : Convert.FromBase64String((string)File["Data"]);
                        var Chunk = Convert.FromBase64String(Field(sBody, "buffer") ?? "");
                        int iOffset = (int)Number(Field(sBody, "Offset"));
                        var All = new byte[Math.Max(Old.Length, iOffset + Chunk.Length)];
                        Array.Copy(Old, All, Old.Length);
                        Array.Copy(Chunk, 0, All, iOffset, Chunk.Length);
                        if (File == null)
                            List("CellactFiles").Add(File = new JObject { ["FileName"] = Field(sBody, "FileName") });
                        File["Data"] = Convert.ToBase64String(All);
                        break;
                    }
                case "AddTemplate":
                    if (!List("CellactFiles").Any(f => (string)f["FileName"] == Field(sBody, "FileName")))
                        sError = "File not uploaded";
                    else
                        List("CellactTemplates").Add(new JObject { ["Name"] = Field(sBody, "Name"), ["FileName"] = Field(sBody, "FileName") });
                    break;
                case "SendMail":
                    {
                        var Template = List("CellactTemplates").LastOrDefault(t => (string)t["Name"] == Field(sBody, "TemplateName"));
                        var To = Regex.Matches(Field(sBody, "RecipientMails") ?? "", "<string>(.*?)</string>").Cast<Match>().Select(m => m.Groups[1].Value).ToList();
                        if (Template == null)
                            sError = "Template not found";
                        else if (To.Count == 0)
                            sError = "No recipients";
                        else
                        {
                            var Zip = (string)List("CellactFiles").First(f => (string)f["FileName"] == (string)Template["FileName"])["Data"];
                            string sHtml = "";
                            using (var Archive = new ZipArchive(new MemoryStream(Convert.FromBase64String(Zip))))
                                foreach (var Entry in Archive.Entries.Where(e => e.Name.EndsWith(".htm", StringComparison.OrdinalIgnoreCase) || e.Name.EndsWith(".html", StringComparison.OrdinalIgnoreCase)))
                                    using (var Reader = new StreamReader(Entry.Open()))
                                        sHtml += Reader.ReadToEnd();
                            // The mail is only added to the Mails list, with the text of the zip's
                            // .htm and .html entries joined as its body; nothing reaches the
                            // recipients, whereas Cellact would send it.
                            List("Mails").Add(new JObject { ["Via"] = "Cellact", ["From"] = Field(sBody, "SenderMail"), ["To"] = new JArray(To), ["Subject"] = Field(sBody, "Subject"), ["Body"] = sHtml, ["Date"] = DateTime.Now });
                        }
                        break;
                    }
                case "SendSMS2":
                    {
                        // As with mail, an SMS here is only recorded in the Sms list and never
                        // sent to the phones.
                        var Phones = Regex.Matches(Field(sBody, "RecipientPhones") ?? "", "<string>(.*?)</string>").Cast<Match>().Select(m => m.Groups[1].Value).ToList();
                        if (Phones.Count == 0)
                            sError = "No recipients";
                        else
                            List("Sms").Add(new JObject { ["Via"] = "Cellact", ["Sender"] = Field(sBody, "Callback"), ["Phones"] = new JArray(Phones), ["Message"] = Field(sBody, "Message"), ["Date"] = DateTime.Now });
                        break;
                    }
                default:
                    sError = "Unknown action " + sAction;
                    break;
            }
            if (sError != null)
            {
                Reply.Status = 500;
                Reply.Body = String.Format(SoapEnvelope, "<soap:Fault><faultcode>soap:Client</faultcode>" + Xml("faultstring", sError) + "</soap:Fault>");
                return;
            }
            Save();
            Reply.Body = String.Format(SoapEnvelope, "<" + sOp + "Response xmlns=\"http://cellact.com/\"><" + sOp + "Result>true</" + sOp + "Result></" + sOp + "Response>");
        }

        //===================================================================================== Z-Credit
        // A payment service: a charge is refused (unpaid) unless a control call has put the card in
        // ZCreditCards {CardNumber, ExpDate_MMYY, Limit, CardName}; an approved charge lowers what is
        // left of Limit and a refund raises it. Terminals: ZCreditTerminals {TerminalNumber, Password,
        // TerminalName}.
        private JObject Charge(string sTerminal, string sPassword, string sCard, string sExp, double dSum, bool bRefund, bool bAuthorizeOnly)
        {
            // A charge is decided only against the ZCreditTerminals and ZCreditCards lists, and no
            // card network is asked: an unlisted card is refused whatever its number, and a listed
            // one is approved up to its Limit. Example: with a Limit of 500, a charge of 120
            // leaves 380, and a refund of 120 brings it back to 500.
            var Terminal = List("ZCreditTerminals").FirstOrDefault(t => (string)t["TerminalNumber"] == sTerminal && (string)t["Password"] == sPassword);
            var Card = List("ZCreditCards").FirstOrDefault(c => (string)c["CardNumber"] == sCard || ((string)c["Token"] != null && (string)c["Token"] == sCard)) as JObject;
            string sError = Terminal == null ? "Terminal number or password is wrong"
                : Card == null ? "Declined: the card is not paid for"
                : !String.IsNullOrEmpty(sExp) && (string)Card["ExpDate_MMYY"] != sExp ? "Declined: wrong expiration date"
                : !bRefund && dSum > (double)Card["Limit"] ? "Declined: over the card's limit" : null;
            if (sError != null)
                return new JObject { ["HasError"] = true, ["ReturnCode"] = Terminal == null ? "1" : "4", ["ReturnMessage"] = sError };
            // An authorization (J 5, e.g. a card check) holds nothing.
            if (!bAuthorizeOnly)
                Card["Limit"] = (double)Card["Limit"] + (bRefund ? dSum : -dSum);
            // The token is a random GUID in hex, kept on the card entry, so a card keeps the same
            // token across later charges.
            if (Card["Token"] == null)
                Card["Token"] = Guid.NewGuid().ToString("N");
            // The reference, voucher and approval numbers all come from one counter, which starts
            // at 1001. The approval number is the reference times 7 modulo 1000000 in seven
            // digits: 1001 gives 7007, shown as 0007007. A real approval number comes from the
            // card issuer.
            int iRef = NextId("ZCreditReference");
            List("ZCreditTransactions").Add(new JObject { ["ReferenceNumber"] = iRef, ["TerminalNumber"] = sTerminal, ["CardNumber"] = Card["CardNumber"], ["Sum"] = dSum, ["IsRefund"] = bRefund, ["AuthorizeOnly"] = bAuthorizeOnly, ["Date"] = DateTime.Now });
            Save();
            string sNumber = (string)Card["CardNumber"];
            return new JObject
            {
                ["HasError"] = false, ["ReturnCode"] = "0", ["ReturnMessage"] = "Approved", ["CardNumber"] = "****" + sNumber.Substring(Math.Max(0, sNumber.Length - 4)),
                ["ExpDate_MMYY"] = Card["ExpDate_MMYY"], ["CardName"] = (string)Card["CardName"] ?? "Card", ["CardIssuerCode"] = "1", ["CardFinancerCode"] = "1", ["CardBrandCode"] = "1",
                ["ReferenceNumber"] = iRef.ToString(), ["VoucherNumber"] = iRef.ToString(), ["ApprovalNumber"] = (iRef * 7 % 1000000).ToString("D7"), ["IsTelApprovalNeeded"] = "false", ["Token"] = Card["Token"]
            };
        }

        private JObject ZCreditCharge(JObject Req)
        {
            return Charge((string)Req["TerminalNumber"], (string)Req["Password"], (string)Req["CardNumber"], (string)Req["ExpDate_MMYY"],
                Math.Abs(Number((string)Req["TransactionSum"])), ((string)Req["TransactionType"] ?? "01").TrimStart('0') == "53", (string)Req["J"] == "5");
        }

        // A token's card, and the terminal's transactions between two dates (yyyyMMdd or a full date).
        private JObject ZCreditReport(string sOp, JObject Req)
        {
            if (!List("ZCreditTerminals").Any(t => (string)t["TerminalNumber"] == (string)Req["TerminalNumber"] && (string)t["Password"] == (string)Req["Password"]))
                return new JObject { ["HasError"] = sOp == "GetTokenData" ? (JToken)"True" : true, ["ReturnCode"] = 1, ["ReturnMessage"] = "Terminal number or password is wrong" };
            if (sOp == "GetTokenData")
            {
                var Card = List("ZCreditCards").FirstOrDefault(c => (string)c["Token"] == (string)Req["Token"]);
                return Card == null ? new JObject { ["HasError"] = "True", ["ReturnCode"] = "2", ["ReturnMessage"] = "Token not found" }
                    : new JObject { ["HasError"] = "False", ["ReturnCode"] = "0", ["ReturnMessage"] = "", ["CardNumber"] = Card["CardNumber"], ["ExpDate_MMYY"] = Card["ExpDate_MMYY"], ["HolderID"] = Card["HolderID"] };
            }
            DateTime Day(string s) { return DateTime.ParseExact(s.Length == 8 ? s : s.Substring(0, 10).Replace("-", ""), "yyyyMMdd", CultureInfo.InvariantCulture); }
            DateTime dtFrom = Day((string)Req["FromDate"]), dtTo = Day((string)Req["ToDate"]).AddDays(1);
            return new JObject
            {
                ["HasError"] = false, ["ReturnCode"] = 0, ["ReturnMessage"] = "",
                ["Transactions"] = new JArray(List("ZCreditTransactions").Where(t => (string)t["TerminalNumber"] == (string)Req["TerminalNumber"] && (DateTime)t["Date"] >= dtFrom && (DateTime)t["Date"] < dtTo).Select(t => new JObject
                {
                    ["HasError"] = false, ["ReturnCode"] = 0, ["ReferenceNumber"] = ((int)t["ReferenceNumber"]).ToString(), ["VoucherNumber"] = ((int)t["ReferenceNumber"]).ToString(),
                    ["CardNumber"] = "****" + ((string)t["CardNumber"]).Substring(Math.Max(0, ((string)t["CardNumber"]).Length - 4)), ["ExpDate_MMYY"] = t["ExpDate_MMYY"], ["Token"] = t["Token"],
                    ["SaveDate"] = ((DateTime)t["Date"]).ToString("yyyy-MM-dd HH:mm:ss"), ["TransactionSum"] = ((double)t["Sum"]).ToString(CultureInfo.InvariantCulture),
                    ["J"] = (bool?)t["AuthorizeOnly"] == true ? 5 : 0, ["DealTypeCode"] = (bool)t["IsRefund"] ? "53" : "00"
                }))
            };
        }

        private void ZCreditSoap(string sAction, string sBody, CReply Reply)
        {
            string sOp = sAction.Substring(sAction.LastIndexOf('/') + 1), sOut;
            string sTerminal = Field(sBody, "TerminalNumber"), sPassword = Field(sBody, "Password");
            if (sOp == "GetTerminalSettings")
            {
                var Terminal = List("ZCreditTerminals").FirstOrDefault(t => (string)t["TerminalNumber"] == sTerminal && (string)t["Password"] == sPassword);
                sOut = Xml("GetTerminalSettingsResult", Terminal != null ? "true" : "false") + Xml("TerminalName", Terminal?["TerminalName"]) + Xml("TerminalVersion", Terminal == null ? "" : "1")
                    + Xml("TerminalBusinessNumbers", "") + Xml("Validation_Result_Code", Terminal != null ? 0 : 1) + Xml("Validation_Result_Message", Terminal != null ? "" : "Terminal number or password is wrong");
            }
            else if (sOp.StartsWith("CommitFullTransaction") || sOp.StartsWith("CommitSimple"))
            {
                var Res = Charge(sTerminal, sPassword, Field(sBody, "CardNumber"), Field(sBody, "ExpDate_MMYY"), Number(Field(sBody, "TransactionSum")), Field(sBody, "IsRefund") == "true", Field(sBody, "J") == "5");
                bool bOk = !(bool)Res["HasError"];
                sOut = Xml(sOp + "Result", bOk ? "true" : "false") + Xml("CardNumber", Res["CardNumber"] ?? Field(sBody, "CardNumber")) + Xml("ExpDate_MMYY", Res["ExpDate_MMYY"] ?? Field(sBody, "ExpDate_MMYY"))
                    + Xml("AuthNum", Res["ApprovalNumber"]) + Xml("Validation_Result_Code", Res["ReturnCode"]) + Xml("Validation_Result_Message", Res["ReturnMessage"])
                    + Xml("CardName", Res["CardName"]) + Xml("CardIssuerCode", Res["CardIssuerCode"]) + Xml("CardFinancerCode", Res["CardFinancerCode"]) + Xml("CardBrandCode", Res["CardBrandCode"])
                    + Xml("ReferenceNumber", (string)Res["ReferenceNumber"] ?? "0") + Xml("VoucherNumber", Res["VoucherNumber"]) + Xml("ApprovalType", bOk ? "1" : "")
                    + (sOp.EndsWith("_TK") ? Xml("Token", Res["Token"]) : "");
            }
            else
            {
                Reply.Status = 500;
                Reply.Body = String.Format(SoapEnvelope, "<soap:Fault><faultcode>soap:Client</faultcode>" + Xml("faultstring", "Operation not served: " + sOp) + "</soap:Fault>");
                return;
            }
            Reply.Body = String.Format(SoapEnvelope, "<" + sOp + "Response xmlns=\"http://z-credit.com/\">" + sOut + "</" + sOp + "Response>");
        }

        //======================================================================================== Rates
        // Rates {Code, Name, Unit, Country, Rate, Change} in shekels (Bank of Israel pages and API);
        // TurkishRates {Code, Name, Rate} in lira (the Turkish Cypriot central bank's page).
        private string RatesDate()
        {
            // This is the stored RatesDate value, or today when none is stored; it does not follow
            // when the listed rates were set.
            return ((DateTime?)_Data["RatesDate"] ?? DateTime.Today).ToString("yyyy-MM-dd");
        }

        private void Rates(string sPage, CReply Reply)
        {
            var Rates = List(sPage == "kur_sorgulama" ? "TurkishRates" : "Rates");
            string Rate(JToken r, string sFormat) { return ((decimal)r["Rate"]).ToString(sFormat, CultureInfo.InvariantCulture); }
            if (sPage == "currency.xml")
                Reply.Body = new XElement("CURRENCIES", new XElement("LAST_UPDATE", RatesDate()), Rates.Select(r => new XElement("CURRENCY",
                    new XElement("NAME", (string)r["Name"]), new XElement("UNIT", (string)r["Unit"] ?? "1"), new XElement("CURRENCYCODE", (string)r["Code"]),
                    new XElement("COUNTRY", (string)r["Country"]), new XElement("RATE", Rate(r, "0.0000")), new XElement("CHANGE", (string)r["Change"] ?? "0")))).ToString();
            else
            {
                // The bizportal page's ids for the euro, dollar and pound.
                var Ids = new Dictionary<string, string> { { "EUR", "1030" }, { "USD", "1002" }, { "GBP", "1007" } };
                Reply.ContentType = "text/html; charset=utf-8";
                Reply.Body = sPage == "matah.shtml"
                    ? "<html><body><table>" + String.Concat(Rates.Where(r => Ids.ContainsKey((string)r["Code"])).Select(r =>
                        "<tr><td><a href=\"/quote?p_id=" + Ids[(string)r["Code"]] + "\">" + (string)r["Code"] + "</a></td><td>" + Rate(r, "0.0000") + "</td></tr>")) + "</table></body></html>"
                    : "<html><body><h2>" + RatesDate() + " Tarihinde Geçerli Olan Resmi Kurlar</h2><table><thead><tr><th>Kod</th><th>Döviz</th><th>Birim</th><th>Döviz Alış</th><th>Döviz Satış</th></tr></thead><tbody>"
                        + String.Concat(Rates.Select(r => "<tr><td>" + (string)r["Code"] + "</td><td>" + SecurityElement.Escape((string)r["Name"] ?? "") + " (" + (string)r["Code"] + ")</td><td>1</td><td>"
                            + Rate(r, "0.0000") + "</td><td>" + Rate(r, "0.0000") + "</td></tr>")) + "</tbody></table></body></html>";
            }
        }

        //================================================================ CallBox, Cnn, cache, geocoding
        private JObject CallBox(JObject Call)
        {
            if (String.IsNullOrWhiteSpace((string)Call["phone"]))
                return new JObject { ["success"] = "0", ["error"] = "Missing phone", ["call_id"] = null };
            Call["call_id"] = NextId("CallBoxCall").ToString();
            Call["Date"] = DateTime.Now;
            List("CallBoxCalls").Add(Call);
            Save();
            return new JObject { ["success"] = "1", ["error"] = "", ["call_id"] = Call["call_id"] };
        }

        // Voucher {code, id, redeem_count_left, redeem_count, expiration_date, restaurant_id}: POST
        // order/{code} redeems one use, order/{code}/details reads it.
        private void Cnn(string[] aPath, string sToken, CReply Reply)
        {
            int iOrder = Array.IndexOf(aPath, "order");
            string sCode = iOrder >= 0 && aPath.Length > iOrder + 1 ? aPath[iOrder + 1] : null;
            var Voucher = List("CnnVouchers").FirstOrDefault(v => (string)v["code"] == sCode) as JObject;
            string sRequest = "/" + String.Join("/", aPath.Skip(1)) + "?token=" + sToken;
            if (String.IsNullOrEmpty(sToken))
                Reply.Status = 401;
            else if (Voucher == null)
                Reply.Status = 404;
            else if (aPath.Last() != "details")
            {
                if ((int)Voucher["redeem_count_left"] <= 0 || ((string)Voucher["expiration_date"] != null && DateTime.Parse((string)Voucher["expiration_date"], CultureInfo.InvariantCulture) < DateTime.Today))
                    Reply.Status = 409;
                else
                {
                    Voucher["redeem_count_left"] = (int)Voucher["redeem_count_left"] - 1;
                    Voucher["redeem_count"] = ((int?)Voucher["redeem_count"] ?? 0) + 1;
                    Voucher["redeemed"] = true;
                    Save();
                }
            }
            if (Reply.Status != 200)
                Json(Reply, new JObject { ["message"] = Reply.Status == 401 ? "Unauthorized" : Reply.Status == 404 ? "Order not found" : "Voucher has no use left", ["request"] = sRequest });
            else
                Json(Reply, Voucher);
        }

        // Keeps the newest value of each cached day row (item, table, sub-item, date).
        private JToken EzCache(JObject Upd)
        {
            foreach (var sRows in new[] { "Dvp", "Drp" })
                foreach (JObject Row in Upd[sRows] as JArray ?? new JArray())
                {
                    Row["ItemId"] = Row["ItemId"] ?? Upd["ItemId"];
                    Row["Table"] = Upd["Table"];
                    Upsert("CacheRows", Row, "ItemId", "Table", "SubItemId", "DateAsString");
                }
            return new JValue(true);
        }

        private JObject Geocode(string sAddress)
        {
            string Norm(string s) { return Regex.Replace((s ?? "").ToLowerInvariant(), @"[\s,]+", " ").Trim(); }
            var Found = List("Addresses").Where(a => Norm((string)a["address"]) == Norm(sAddress)).ToList();
            return new JObject
            {
                ["status"] = Found.Count > 0 ? "OK" : "ZERO_RESULTS",
                ["results"] = new JArray(Found.Select(a => new JObject { ["formatted_address"] = (string)a["formatted_address"] ?? (string)a["address"], ["geometry"] = new JObject { ["location"] = new JObject { ["lat"] = a["lat"], ["lng"] = a["lng"] } } }))
            };
        }

        //======================================================================= MidaLia advertiser, help desk
        private void MidaLia(string sOp, string sBody, CReply Reply)
        {
            if (sOp != "InsUpdAdvertiser")
            {
                Reply.Status = 500;
                Reply.ContentType = "text/plain";
                Reply.Body = "Operation not served here: " + sOp;
                return;
            }
            string sJson = Uri.UnescapeDataString(sBody.Substring(sBody.IndexOf('=') + 1));
            short iId = (short)NextId("Advertiser");
            List("Advertisers").Add(new JObject { ["Id"] = iId, ["Advertiser"] = JToken.Parse(sJson) });
            Save();
            Reply.Body = new XElement(XName.Get("short", "http://www.service.example/"), iId).ToString();
        }

        // ContactUs opens an issue; UploadFile adds (Create) or appends to an attachment of an open
        // issue; FinalizeUpload closes the attachment.
        private JObject HelpDesk(string sPage, JObject Req)
        {
            if (sPage.StartsWith("ContactUs", StringComparison.OrdinalIgnoreCase))
            {
                int iIssue = NextId("Issue");
                List("HelpIssues").Add(new JObject { ["IssueId"] = iIssue, ["Request"] = Req, ["Attachments"] = new JArray(), ["Date"] = DateTime.Now });
                Save();
                return new JObject { ["Ok"] = true, ["Message"] = "Issue " + iIssue + " opened", ["IssueId"] = iIssue };
            }
            var Issue = List("HelpIssues").FirstOrDefault(i => (int)i["IssueId"] == ((int?)Req["IssueId"] ?? 0));
            if (Issue == null)
                return new JObject { ["Ok"] = false, ["Message"] = "Issue not found" };
            var Attachment = Issue["Attachments"].FirstOrDefault(a => (string)a["Attachment"] == (string)Req["Attachment"] && !(bool)a["Final"]) as JObject;
            if (sPage.StartsWith("UploadFile", StringComparison.OrdinalIgnoreCase))
            {
                if (Attachment == null || (bool?)Req["Create"] == true)
                    ((JArray)Issue["Attachments"]).Add(Attachment = new JObject { ["Attachment"] = Req["Attachment"], ["Buffer"] = "", ["Final"] = false });
                Attachment["Buffer"] = (string)Attachment["Buffer"] + (string)Req["Buffer"];
            }
            else if (Attachment == null)
                return new JObject { ["Ok"] = false, ["Message"] = "Attachment not found" };
            else
                Attachment["Final"] = true;
            Save();
            return new JObject { ["Ok"] = true, ["Message"] = "" };
        }
    }
}
