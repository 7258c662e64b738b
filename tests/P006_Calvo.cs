/*
 * Tests several parts of the CalvoNix library, each class on its own. The rate readers fetch a
 * page from a one-request loopback HTTP server, with their static URL swapped and restored in a
 * finally block. XmlXslPath makes per-language XSL copies, TranslateScript handles tilde language
 * blocks, and CMsg.Show returns an answer for each button, clicked by a timer. The regular report
 * factory turns a filtered table into XML, and SendMail is received by a small loopback SMTP
 * listener. Static settings changed by a test are put back in finally blocks, so other tests see
 * their original values.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using CalvoNix;
using EldeTro;
using EZdb;
using EZMisc;
using Xunit;

namespace Enterprise.Tests
{
    public class P006_CalvoRates
    {
        /// <summary>Answers one GET on a free loopback port with sBody, while run(url) calls it.</summary>
        private static void ServeOnce(string sBody, string sContentType, Action<string> run)
        {
            // Port 0 makes the system pick a free port, which is read and released so that
            // HttpListener can take it.
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            string sUrl = "http://127.0.0.1:" + ((IPEndPoint)port.LocalEndpoint).Port + "/";
            port.Stop();
            using (var listener = new HttpListener())
            {
                // An HttpListener prefix must end with "/", which the URL already does.
                listener.Prefixes.Add(sUrl);
                listener.Start();
                // The server thread handles exactly one request and then ends.
                var server = new Thread(() =>
                {
                    // GetContext blocks until the code under test sends its GET.
                    var ctx = listener.GetContext();
                    byte[] b = Encoding.UTF8.GetBytes(sBody);
                    ctx.Response.ContentType = sContentType;
                    ctx.Response.OutputStream.Write(b, 0, b.Length);
                    // Closing the response ends the body, so the client's read finishes.
                    ctx.Response.Close();
                });
                server.Start();
                // run executes on the calling thread while the server thread waits for the
                // request.
                run(sUrl);
                // Waits at most five seconds for the server thread before the listener is
                // disposed.
                server.Join(5000);
            }
        }

        [Fact]
        public void BankIsraelRates_ReadsTheRateSitesAnswer()
        {
            const string sAnswer = "<?xml version=\"1.0\" encoding=\"utf-8\"?><CURRENCIES><LAST_UPDATE>2026-12-11</LAST_UPDATE>"
                + "<CURRENCY><NAME>Dollar</NAME><UNIT>1</UNIT><CURRENCYCODE>USD</CURRENCYCODE><COUNTRY>USA</COUNTRY><RATE>3.612</RATE><CHANGE>-0.11</CHANGE></CURRENCY>"
                + "<CURRENCY><NAME>Yen</NAME><UNIT>100</UNIT><CURRENCYCODE>JPY</CURRENCYCODE><COUNTRY>Japan</COUNTRY><RATE>2.41</RATE><CHANGE>0.2</CHANGE></CURRENCY>"
                + "<CURRENCY><NAME>Euro</NAME><UNIT>1</UNIT><CURRENCYCODE>EUR</CURRENCYCODE><COUNTRY>EMU</COUNTRY><RATE>3.905</RATE><CHANGE>0.05</CHANGE></CURRENCY>"
                + "<CURRENCY><NAME>Pound</NAME><UNIT>1</UNIT><CURRENCYCODE>GBP</CURRENCYCODE><COUNTRY>Great Britain</COUNTRY><RATE>4.52</RATE><CHANGE>0.01</CHANGE></CURRENCY></CURRENCIES>";
            ServeOnce(sAnswer, "text/xml", sUrl =>
            {
                // The static URL is saved here and restored in finally, so other tests keep the
                // real address.
                string sOldUrl = CBankIsraelRates.sRatesUrl;
                CBankIsraelRates.sRatesUrl = sUrl + "currency.xml";
                try
                {
                    // Filled in place. Slot 0 stays 1 and the others hold dollar, euro and pound,
                    // judging by the expected values.
                    decimal[] aRates = { 1, 0, 0, 0 };
                    new CBankIsraelRates(aRates, 2).Fill();
                    // Each filled slot is the served rate plus 0.02 with the constructor argument
                    // 2, for example 3.612 → 3.632 and 4.52 → 4.54. The yen entry, quoted per 100,
                    // has no slot.
                    Assert.Equal(new decimal[] { 1, 3.632m, 3.925m, 4.54m }, aRates);
                }
                finally { CBankIsraelRates.sRatesUrl = sOldUrl; }
            });
        }

        [Fact]
        public void TurkishRates_ARowWithNoRateKeepsTheRateItHad()
        {
            // The USD row has empty rate cells. The EUR row's last cell, 41.5000, is the value the
            // euro slot receives.
            const string sPage = "<html><body><h2>Tarihinde Geçerli Olan Resmi Kurlar</h2><table><tbody>"
                + "<tr><td>USD</td><td>Dolar (USD)</td><td>1</td><td></td><td></td></tr>"
                + "<tr><td>EUR</td><td>Euro (EUR)</td><td>1</td><td>41.2000</td><td>41.5000</td></tr></tbody></table></body></html>";
            ServeOnce(sPage, "text/html; charset=utf-8", sUrl =>
            {
                string sOldUrl = CBankITurkish.sRatesUrl;
                CBankITurkish.sRatesUrl = sUrl + "kur_sorgulama";
                try
                {
                    // Non-zero starting rates show which slots are left alone: the empty USD row
                    // keeps 38.9, and 47.1 stays because the page has no pound row.
                    decimal[] aRates = { 1, 38.9m, 40.8m, 47.1m };
                    new CBankITurkish(aRates, 0).Fill();
                    // With argument 0, the euro slot takes 41.5 with nothing added.
                    Assert.Equal(new decimal[] { 1, 38.9m, 41.5m, 47.1m }, aRates);
                }
                finally { CBankITurkish.sRatesUrl = sOldUrl; }
            });
        }
    }

    public class P006_CalvoXsl
    {
        [Fact]
        public void XmlXslPath_GivesEachLanguageItsOwnTranslatedCopy()
        {
            string sDir = Path.Combine(Path.GetTempPath(), "P006_CalvoXsl_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(sDir + "Shipped");
            // The shipped copy is written right to left, so the test can see whether a language's
            // copy was rewritten.
            File.WriteAllText(sDir + "Shipped/List.xsl", "<xsl:template match=\"/\"><div dir=\"rtl\" style=\"text-align:right\">x</div></xsl:template>");
            string sOldShipped = XslFactory.sShippedXslDir;
            // A static setting, restored in finally.
            XslFactory.sShippedXslDir = sDir + "Shipped/";
            try
            {
                var Token = new CInfoToken { sXmlXslDir = sDir + "XmlXsl/", sDataDir = sDir };
                var mdb = new CMdb(Token, sDir + "log.txt");
                // Each language gets its own file under the token's per-language XSL directory.
                string sHeb = XslFactory.XmlXslPath(Token, mdb, eLang_t.Heb, "List.xsl");
                string sEsh = XslFactory.XmlXslPath(Token, mdb, eLang_t.Esh, "List.xsl");

                Assert.Equal(Token.sXmlXsl_Dir(eLang_t.Heb) + "List.xsl", sHeb);
                Assert.Equal(Token.sXmlXsl_Dir(eLang_t.Esh) + "List.xsl", sEsh);
                // The Hebrew copy keeps the shipped direction unchanged.
                Assert.Contains("dir=\"rtl\" style=\"text-align:right\"", File.ReadAllText(sHeb));
                // The English copy has its direction and alignment flipped to ltr and left.
                Assert.Contains("dir=\"ltr\" style=\"text-align:left\"", File.ReadAllText(sEsh));
            }
            finally
            {
                XslFactory.sShippedXslDir = sOldShipped;
                Directory.Delete(sDir, true);
            }
        }

        [Fact]
        public void TranslateScript_KeepsATildeThatOpensNoLanguageBlock()
        {
            string sDir = Path.Combine(Path.GetTempPath(), "P006_CalvoTilde_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            var Token = new CInfoToken { sDataDir = sDir };
            var mdb = new CMdb(Token, sDir + "log.txt");
            // The English block is kept without its markers, the Hebrew one is dropped, and the
            // plain "~ 20" stays as it is.
            Assert.Equal("Rooms ~ 20|Open| |", CWasMisc.TranslateScript("Rooms ~ 20| ~1Open ~| ~0Sagur ~|", mdb, Token, eLang_t.Esh));
        }
    }

    public class P006_CalvoMsg
    {
        // Clicks button sButton of the message box CMsg.Show opens, and returns CMsg.Show's answer.
        private static DialogResult Answer(MessageBoxButtons eButtons, string sButton)
        {
            var Token = new CInfoToken();
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            // The Tick handler runs inside the message loop of the modal box that CMsg.Show opens,
            // so it can click a button while Show is still waiting.
            timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms)
                {
                    // Only a modal frmSimpleMsg is answered.
                    if (f is frmSimpleMsg && f.Modal) // not a notice another test left open
                    {
                        // Stopped before clicking, so later ticks cannot click a second box. The
                        // return ends the search at the first match.
                        timer.Stop();
                        ((Button)f.Controls.Find(sButton, true)[0]).PerformClick();
                        return;
                    }
                }
            };
            timer.Start();
            // The timer is disposed whether Show returns or throws.
            try { return CMsg.Show(Token, "?", eButtons, MessageBoxIcon.Question); }
            finally { timer.Dispose(); }
        }

        /// <summary>
        /// Yes maps to OK and No to Cancel, so code comparing against OK and Cancel works the same
        /// for YesNo boxes. Retry comes back as Retry.
        /// </summary>
        [Theory]
        [InlineData(MessageBoxButtons.OK, "btOK", DialogResult.OK)]
        [InlineData(MessageBoxButtons.OKCancel, "btCancel", DialogResult.Cancel)]
        [InlineData(MessageBoxButtons.YesNo, "btYes", DialogResult.OK)]
        [InlineData(MessageBoxButtons.YesNo, "btNo", DialogResult.Cancel)]
        [InlineData(MessageBoxButtons.RetryCancel, "btRetry", DialogResult.Retry)]
        public void Show_AnswersWhatTheCallersCompareWith(MessageBoxButtons eButtons, string sButton, DialogResult eExpected)
        {
            Assert.Equal(eExpected, Answer(eButtons, sButton));
        }
    }

    public class P006_CalvoXmlRpt
    {
        [Fact]
        public void RegularReport_KeepsTheFilteredRowsWithTheirColumns()
        {
            // The invariant culture fixes the thousands and decimal separators that the formatted
            // column is compared against.
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                var ds = new DataSet();
                DataTable t = ds.Tables.Add("Table");
                t.Columns.Add("iInvoiceType", typeof(int));
                t.Columns.Add("sName", typeof(string));
                t.Columns.Add("cAmount", typeof(decimal));
                t.Rows.Add(1, "a", 10.5m);
                t.Rows.Add(2, "b", 1234.5m);
                t.Rows.Add(0, "c", 3m);
                var Token = new CInfoToken { eLang = eLang_t.Esh, eLangDir = eDir_t.ltr };
                // Used through its base type BCXmlRptFactory.
                BCXmlRptFactory f = new CXmlRpt_Regular { eRptHeader = eRptHeader_t.Regular };
                DataView dv = null;
                string sFilter = "", sSort = "";

                // Filter value 1 with "zero exists" selects type 0; value 3 selects type 2.
                string sXml = f.sXml(Token, "Invoices", "Invoices", ds, null, ref dv, ref sFilter, ref sSort,
                    new bool[] { true }, new string[] { "iInvoiceType" }, new string[] { "3" }, new bool[] { true }, false);

                // The filter comes back through the ref parameter: value 3 less one gives type 2.
                Assert.Equal("iInvoiceType=2", sFilter);
                XElement root = XDocument.Parse(sXml).Root;
                Assert.Equal("Invoices", (string)root.Element("sRptName"));
                Assert.Equal("iInvoiceType", (string)root.Element("iFilter"));
                var rows = root.Elements("Table").ToList();
                // Only row "b" has type 2, so the filter leaves one Table element.
                Assert.Single(rows);
                Assert.Equal("b", (string)rows[0].Element("sName"));
                // The formatted column fcAmount adds a group separator and two decimals: 1234.5
                // becomes "1,234.50".
                Assert.Equal("1,234.50", (string)rows[0].Element("fcAmount"));
                // The raw cAmount keeps its plain invariant form, 1234.5.
                Assert.Equal("1234.5", (string)rows[0].Element("cAmount"));
            }
            finally { Thread.CurrentThread.CurrentCulture = culture; }
        }
    }

    public class P006_CalvoMailing
    {
        // A loopback SMTP listener that takes one message and returns what the client sent.
        private static Thread SmtpListener(TcpListener listener, StringBuilder sbReceived)
        {
            var t = new Thread(() =>
            {
                // Accepts a single client. The reader and the writer share one network stream.
                using (TcpClient c = listener.AcceptTcpClient())
                using (var r = new StreamReader(c.GetStream(), Encoding.ASCII))
                using (var w = new StreamWriter(c.GetStream(), Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" })
                {
                    // The 220 greeting has to come first, because an SMTP client waits for it
                    // before sending any command.
                    w.WriteLine("220 localhost");
                    string sLine;
                    bool bData = false;
                    // Reads until the client closes the connection or QUIT breaks the loop.
                    while ((sLine = r.ReadLine()) != null)
                    {
                        if (bData)
                        {
                            // A line holding only "." ends the message body and is answered with
                            // 250.
                            if (sLine == ".") { bData = false; w.WriteLine("250 queued"); }
                            else sbReceived.AppendLine(sLine);
                        }
                        else if (sLine.StartsWith("DATA")) { bData = true; w.WriteLine("354 go on"); }
                        else if (sLine.StartsWith("QUIT")) { w.WriteLine("221 bye"); break; }
                        else { sbReceived.AppendLine(sLine); w.WriteLine("250 localhost"); }
                    }
                }
            });
            t.Start();
            return t;
        }

        private static string Decoded(string sMessage)
        {
            // Decodes UTF-8 Base64 encoded words, the MIME form used in headers, so header text
            // can be searched as plain text.
            return Regex.Replace(sMessage, @"=\?utf-8\?B\?([^?]*)\?=", m => Encoding.UTF8.GetString(Convert.FromBase64String(m.Groups[1].Value)), RegexOptions.IgnoreCase);
        }

        [Fact]
        public void SendMail_BuildsTheMessageForAllRecipients()
        {
            // Port 0 picks a free port, and SendMail is given that port below.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var sbReceived = new StringBuilder();
            Thread server = SmtpListener(listener, sbReceived);
            var Token = new CInfoToken();
            string sLogged = null;
            // Captures the parameter of the LogMailSend event that SendMail raises through the
            // token.
            Token.GeneralEvent.GeneralEvent_Event += (sDesc, sParam) => { if (sDesc == "LogMailSend") sLogged = sParam; };

            eSendMailStatus_t eRc = CMailing.SendMail(Token, false, "127.0.0.1", "user", "pwd", false, ((IPEndPoint)listener.LocalEndpoint).Port,
                "hotel@example.com", "Hotel", "a@example.com;b@example.com", "", eLang_t.Esh, "Welcome", "<p>Hello</p>", "", "", "",
                eMailType_t.Welcome, "cc@example.com", false, "conf@example.com");
            // Gives the server up to ten seconds to receive the message and the QUIT.
            server.Join(10000);
            listener.Stop();

            Assert.Equal(eSendMailStatus_t.Success, eRc);
            string sMessage = Decoded(sbReceived.ToString());
            Assert.Contains("RCPT TO:<a@example.com>", sMessage);
            Assert.Contains("RCPT TO:<b@example.com>", sMessage);
            Assert.Contains("RCPT TO:<cc@example.com>", sMessage);
            Assert.Contains("RCPT TO:<conf@example.com>", sMessage);
            // Found only after Decoded, because the header text may be sent as encoded words.
            Assert.Contains("Hotel | Welcome", sMessage);
            Assert.Contains("text/html", sMessage);
            // The log entry starts with the two "to" addresses joined by "~", then the cc and
            // confirmation addresses joined by "~", then 0.
            Assert.StartsWith("a@example.com~b@example.com;cc@example.com~conf@example.com;0;", sLogged);
        }
    }
}
