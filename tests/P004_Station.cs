/*
 * Sets up, for each test, a signed-in off-line station database with one hotel, two room types
 * over five named rooms, a single user and a required sign-in. It then drives the main form's
 * password change, the find-reservation form, the room-names editor and the sending of mail. Form1
 * is created without being shown, and its private menu handler is invoked by reflection. A
 * WinForms timer hands each modal dialog that opens to an answer callback, which fills the
 * dialog's fields and presses its button. The mail tests point the station's SMTP parameters at a
 * local CSmtpStandIn and read the messages it captures.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using EldeTro;
using EZdb;
using EZMisc;
using MidaLia;
using MidaLia.Forms;
using MidaLia.MyClasses;
using Newtonsoft.Json.Linq;
using OutsideServices;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>
    /// A signed-in off-line station (on line for one change of password) of Hotel Sunrise (item 1; rooms 101-103 and 201-202; clerk dana / pw1):
    /// the change of password, the found reservation, the room-names editor and a mailed page.
    /// </summary>
    public class P004_Station : IDisposable
    {
        /// <summary>
        /// A unique temporary folder for each instance. The trailing separator allows plain
        /// concatenation, as in _sDir + "server.db".
        /// </summary>
        readonly string _sDir = Path.Combine(Path.GetTempPath(), "P004_Station_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
        readonly CSettings _Settings;
        readonly CMdb _mdb;
        /// <summary>
        /// Captured when the instance is built, before the test runs. Dispose puts it back so that
        /// a change made during a test does not reach the next one.
        /// </summary>
        readonly string _sServiceUrl = CWebService.sServiceUrl;

        public P004_Station()
        {
            CInfoToken Token = new CInfoToken();
            Token.sDataDir = _sDir;
            Token.iItemId = 1;
            Token.iLoginItemId = 1;
            Token.Forms = new FormsCollection();
            Token.GeneralEvent = new CGeneralEvent();
            // The station starts off-line. Only the on-line password test switches it on.
            Token.eAppMode = AppMode.OffLine;
            _mdb = Shared.LocalDb(Token);
            Shared.Ins(_mdb, "Items", "iItemId", 1, "sName", "Hotel Sunrise", "sEmailAdd", "hotel@sunrise.example", "iParentItemId", 1);
            // Three rooms of type Double and two of type Suite, matching the five room rows below.
            Shared.Ins(_mdb, "SubItems", "iItemId", 1, "iSubItemId", 1, "sName", "Double", "iQty", 3, "iSort", 1);
            Shared.Ins(_mdb, "SubItems", "iItemId", 1, "iSubItemId", 2, "sName", "Suite", "iQty", 2, "iSort", 2);
            string[] asRooms = { "101", "102", "103", "201", "202" };
            // Loop steps 1 to 3 go to type 1 and steps 4 and 5 to type 2. The room id is the loop
            // index, while the number is stored as the name.
            for (int i = 1; i <= 5; i++)
                Shared.Ins(_mdb, "TblSIRoomsNames", "iItemId", 1, "iLineId", i, "iSubItemId", i <= 3 ? 1 : 2, "iRoomId", i, "sName", asRooms[i - 1], "sRoomName", asRooms[i - 1], "iSort", i);
            Shared.Ins(_mdb, "Users", "iItemId", 1, "iUserId", 1, "sUserName", "dana", "sUserPwd", "pw1", "sFullName", "Dana Levi", "iPermission", 99, "bActive", true);
            _mdb.SetParam(1, "bUserMustLogin", "True");
            // The password is also kept as the parameter UsrPwd1, which the password-change tests
            // read back.
            _mdb.SetParam(1, "UsrPwd1", "pw1");
            // Signs in first. The hotel item is then added to the token as type Hotel, with itself
            // as parent.
            Shared.SignIn(Token, _mdb);
            Token.AddItem(new CItem { iItemId = 1, iParentItemId = 1, eItemType = eItemType_t.Hotel });
            _Settings = new CSettings { Token = Token, mdb = _mdb };
        }

        public void Dispose()
        {
            // The database is closed before its folder is deleted, and the static service URL is
            // restored. Errors from the delete are ignored.
            _mdb.Dispose();
            CWebService.sServiceUrl = _sServiceUrl;
            try { Directory.Delete(_sDir, true); } catch { }
        }

        /// <summary>Runs Run while a timer hands each modal form the test thread opens to Answer, in turn.</summary>
        static void DriveDialogs(Action<Form> Answer, Action Run)
        {
            // A form stays in OpenForms across many ticks. Seen makes sure each form object is
            // handed to Answer only once.
            List<Form> Seen = new List<Form>();
            // A WinForms timer ticks on the test thread's message loop. That loop keeps running
            // inside ShowDialog, so Answer runs while Run is blocked on a modal form.
            Timer t = new Timer { Interval = 100 };
            t.Tick += delegate
            {
                // A snapshot is taken because Answer may close forms, which changes OpenForms
                // during the loop.
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Visible && f.Modal && !Seen.Contains(f)).ToList())
                {
                    Seen.Add(f);
                    Answer(f);
                }
            };
            t.Start();
            // The timer is stopped and disposed even when Run throws.
            try { Run(); }
            finally { t.Stop(); t.Dispose(); }
        }

        [Fact]
        public void ChangePwd_TheClerkSignsInWithTheNewPassword_AndKeepsHisDetails()
        {
            // the answers to each LoginUser shown: the change pw1 -> pw2, then the sign-in after it
            Queue<string[]> Answers = new Queue<string[]>(new[] { new[] { "", "pw1", "pw2" }, new[] { "dana", "pw1", "" }, new[] { "dana", "pw2", "" } });
            // dana is signed in; the sign-in after the change sets her permission again
            _Settings.iCurrUserId = 1;
            // The permission is cleared. The later Admin assertion can then pass only if a sign-in
            // after the change sets it again.
            _Settings.Token.eUserPermission = eUserPermission_t.None;
            using (Form1 f = new Form1(_Settings, new frmPre(_Settings)))
            {
                // Creates the form's handle without showing it, so its handler can open dialogs.
                f.CreateControl();
                EventHandler Answer = null;
                Answer = (s, e) =>
                {
                    LoginUser lu = (LoginUser)s;
                    // VisibleChanged also fires when the form hides. Only showings are answered.
                    if (!lu.Visible) return;
                    // Once the answers run out, the form is cancelled so the handler stops showing
                    // it.
                    if (Answers.Count == 0) { lu.DialogResult = DialogResult.Cancel; return; }
                    // All three answers must be used up. After the change, the old password is
                    // tried once, and the form must come back to take the new one.
                    string[] a = Answers.Dequeue();
                    // Posted with BeginInvoke so that the fields are filled and accepted after the
                    // current showing has finished.
                    lu.BeginInvoke((Action)(() =>
                    {
                        ((TextBox)typeof(LoginUser).GetField("tbUserName", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(lu)).Text = a[0];
                        ((TextBox)typeof(LoginUser).GetField("tbPwd", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(lu)).Text = a[1];
                        ((TextBox)typeof(LoginUser).GetField("tbPwdNew", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(lu)).Text = a[2];
                        ((TextBox)typeof(LoginUser).GetField("tbPwdNew2", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(lu)).Text = a[2];
                        lu.AcceptButton.PerformClick();
                    }));
                };
                DriveDialogs(g =>
                {
                    // Any other modal form, such as a message, is answered OK.
                    if (!(g is LoginUser)) { g.DialogResult = DialogResult.OK; return; }
                    // Later showings of the same LoginUser object are caught through
                    // VisibleChanged, since DriveDialogs already holds it in Seen.
                    g.VisibleChanged += Answer;
                    // The first showing is answered at once.
                    Answer(g, EventArgs.Empty);
                }, () => typeof(Form1).GetMethod("changePwdToolStripMenuItem_Click", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(f, new object[] { f, EventArgs.Empty }));

                Assert.Empty(Answers);
                Assert.Equal(1, _Settings.iCurrUserId);
                Assert.Equal(eUserPermission_t.Admin, _Settings.Token.eUserPermission);
                Assert.Equal("pw2", _mdb.GetParam(1, "UsrPwd1"));
                // The stored details must be unchanged: same name, full name, permission 99 and
                // bActive read back as 1.
                Assert.Equal("dana|Dana Levi|99|1", _mdb.ds("select sUserName || '|' || sFullName || '|' || iPermission || '|' || bActive from Users where iItemId = 1 and iUserId = 1").Tables[0].Rows[0][0]);
            }
        }

        [Fact]
        public void ChangePwd_OnLine_TheClerkKeepsHisDetails()
        {
            // the user goes to the central server's stand-in and comes back by the replication; no sign-in after it
            _mdb.SetParam(1, "bUserMustLogin", "False");
            _Settings.iCurrUserId = 1;
            _Settings.Token.eAppMode = AppMode.OnLine;
            // The central server lives only for this test, and the form is disposed before it.
            using (Shared.StartCentralServer(_sDir + "server.db"))
            using (Form1 f = new Form1(_Settings, new frmPre(_Settings)))
            {
                f.CreateControl();
                DriveDialogs(g =>
                {
                    // Each "field:value" pair names a private TextBox of LoginUser and the text to
                    // put in it. The user name is left as it is.
                    foreach (string s in new[] { "tbPwd:pw1", "tbPwdNew:pw2", "tbPwdNew2:pw2" })
                        ((TextBox)typeof(LoginUser).GetField(s.Split(':')[0], BindingFlags.Instance | BindingFlags.NonPublic).GetValue(g)).Text = s.Split(':')[1];
                    g.AcceptButton.PerformClick();
                }, () => typeof(Form1).GetMethod("changePwdToolStripMenuItem_Click", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(f, new object[] { f, EventArgs.Empty }));

                // The new password must reach the local parameter after the change goes through
                // the server.
                Assert.Equal("pw2", _mdb.GetParam(1, "UsrPwd1"));
                Assert.Equal("dana|Dana Levi|99|1", _mdb.ds("select sUserName || '|' || sFullName || '|' || iPermission || '|' || bActive from Users where iItemId = 1 and iUserId = 1").Tables[0].Rows[0][0]);
            }
        }

        [Fact]
        public void ChangePwd_TheAdminOfABranchChangesThePasswordHeSignsInWith()
        {
            // the hotel's settings are held by item 2; the admin changes bosspw -> newpw (the form shown again is cancelled)
            _Settings.Token.Item.iParentItemId = 2;
            // The admin password is stored under item 2, not under the hotel's item 1.
            _mdb.SetParam(2, "sAdminPassword", "bosspw");
            _Settings.iCurrUserId = 0;
            using (Form1 f = new Form1(_Settings, new frmPre(_Settings)))
            {
                f.CreateControl();
                DriveDialogs(g =>
                {
                    // Registered before the accept click, so any later showing of the same form is
                    // cancelled after it appears. This ends the handler's loop.
                    g.VisibleChanged += (s, e) => { if (g.Visible) g.BeginInvoke((Action)(() => g.DialogResult = DialogResult.Cancel)); };
                    foreach (string s in new[] { "tbPwd:bosspw", "tbPwdNew:newpw", "tbPwdNew2:newpw" })
                        ((TextBox)typeof(LoginUser).GetField(s.Split(':')[0], BindingFlags.Instance | BindingFlags.NonPublic).GetValue(g)).Text = s.Split(':')[1];
                    g.AcceptButton.PerformClick();
                }, () => typeof(Form1).GetMethod("changePwdToolStripMenuItem_Click", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(f, new object[] { f, EventArgs.Empty }));

                // The new password must be stored under item 2.
                Assert.Equal("newpw", _mdb.GetParam(2, "sAdminPassword"));
            }
        }

        [Fact]
        public void FindReservation_TheFoundOrderOpensInTheOrderForm()
        {
            List<string> Events = new List<string>();
            // Each raised event is recorded as "description|parameter".
            _Settings.Token.GeneralEvent.GeneralEvent_Event += (sDesc, sParam) => Events.Add(sDesc + "|" + sParam);
            DriveDialogs(f =>
            {
                // the order number typed in the page's tbFind (Mono's WebBrowser has no page to type in)
                typeof(GarbeZa.Forms.FindRes).GetField("_iOrderId", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(f, 5001);
                // OK makes the opener act on the order number set above.
                f.DialogResult = DialogResult.OK;
            }, () => COpenForms.OpenFrm(null, _Settings, "FindReservation"));

            // Exactly one event: the parameter joins item 1, order 5001 and 0 with semicolons.
            Assert.Equal(new[] { "btEdtReservation|1;5001;0" }, Events);
        }

        [Fact]
        public void SIRoomsNames_ShowsTheStoredNames_AndSavesTheRenamedRooms()
        {
            string sShown = null;
            DriveDialogs(f =>
            {
                // The editor is expected to hold exactly one grid and one button. Single throws
                // otherwise.
                DataGridView g = f.Controls.OfType<DataGridView>().Single();
                sShown = string.Join("|", g.Rows.Cast<DataGridViewRow>().Select(r => r.Cells["sRoomName"].Value));
                g.Rows[0].Cells["sRoomName"].Value = "101A";
                g.Rows[1].Cells["sRoomName"].Value = "102A";
                // Room 103's name is blanked. The stored name is expected to stay 103.
                g.Rows[2].Cells["sRoomName"].Value = "";
                f.Controls.OfType<Button>().Single().PerformClick();
            }, () => COpenForms.OpenFrm(null, _Settings, "SIRoomsNames"));

            Assert.Equal("101|102|103|201|202", sShown);
            // Rows are read back by line id as "room id:name". The first two are renamed and the
            // blanked one is unchanged.
            Assert.Equal("1:101A|2:102A|3:103|4:201|5:202", string.Join("|", _mdb.ds("select iRoomId || ':' || sRoomName from TblSIRoomsNames where iItemId = 1 order by iLineId").Tables[0].Rows.Cast<System.Data.DataRow>().Select(r => r[0])));
        }

        /// <summary>The station's SMTP server and its user, pointed at the stand-in.</summary>
        void UseSmtp(CSmtpStandIn Smtp)
        {
            // Only the SMTP host, port, user and password are set. The port is the one the local
            // server was given.
            _mdb.SetParam(1, "SMTPServer", "127.0.0.1");
            _mdb.SetParam(1, "iSmtpPort", Smtp.Port.ToString());
            _mdb.SetParam(1, "sMailUsrName", "hotel");
            _mdb.SetParam(1, "sMailPwd", "x");
        }

        [Fact]
        public void SendMail_OnANewStation_TheUnsetMailSettingsReadAsFalse_AndTheMailIsSent()
        {
            // The capture callback may run on another thread, so each add takes the list's lock.
            List<JObject> Mails = new List<JObject>();
            using (CSmtpStandIn Smtp = new CSmtpStandIn(0, m => { lock (Mails) Mails.Add(m); }))
            {
                Smtp.Start();
                // the SMTP server and its user only: SendMailViaMidalia, bEnableSSL and SendMailViaSupplier are not set
                UseSmtp(Smtp);
                GarbeZa.frmSimpleHtml F = new GarbeZa.frmSimpleHtml(_Settings.Token);
                F.sTitle = "ReservationForm";
                F.sXslPath = Shared.RepoDir("XmlXsl") + "Rpt.xsl";
                F.sXML = "<NewDataSet><sRptTitle>ReservationForm</sRptTitle></NewDataSet>";
                F.sEmailAdd = "yossi@example.com";
                // Builds the page from the XML and the stylesheet, using this database's settings,
                // before it is sent.
                F.LoadHtml(500, 300, _mdb);
                F.bt_Click("btSend");
                // Waits up to 50 × 100 ms, about five seconds, for the mail to arrive, and stops
                // at the first one.
                for (int i = 0; i < 50 && Mails.Count == 0; i++) System.Threading.Thread.Sleep(100);
            }
            // Exactly one mail was captured, sent to the address set in sEmailAdd.
            Assert.Equal("yossi@example.com", (string)Mails.Single()["To"][0]);
            Assert.Contains("ReservationForm", (string)Mails.Single()["Subject"]);
        }

        [Fact]
        public void SendOneMail_AMailWithNoSubjectFirstInTheQueue_DoesNotHoldBackTheNextMail()
        {
            List<JObject> Mails = new List<JObject>();
            using (CSmtpStandIn Smtp = new CSmtpStandIn(0, m => { lock (Mails) Mails.Add(m); }))
            {
                Smtp.Start();
                UseSmtp(Smtp);
                // The free-text mail is set to picture-without-text for this test.
                _mdb.SetParam(1, "bFreetxt_PicNoText", "True");
                // first a free-text mail whose subject is not set, then a birthday greeting
                Assert.True(_mdb.ExecuteSQL("insert into tmpMailingList (iItemId, iId, sEmailAdd, iLang, iEmailType) values (1, 1, 'avi@example.com', 1, "
                    + (int)eMailType_t.FreeText + "), (1, 2, 'bella@example.com', 1, " + (int)eMailType_t.BirthDay + ")"));
                // CMailing is not reachable by name here. It is created by reflection with the
                // settings.
                Type tMailing = typeof(Form1).Assembly.GetType("MidaLia.CMailing");
                object Mailing = Activator.CreateInstance(tMailing, _Settings);
                // Two calls, one for each queued mail, both given null.
                for (int i = 0; i < 2; i++) tMailing.GetMethod("SendOneMail").Invoke(Mailing, new object[] { null });
            }
            // Only the birthday mail to the second address arrives. The first mail, without a
            // subject, must neither be sent nor block it.
            Assert.Equal("bella@example.com", (string)Mails.Single()["To"][0]);
        }

        [Fact]
        public void SendMails_ToTwoGuests_TheGuestsInBccCountAsSent()
        {
            // Mails are accepted and not captured. Only the returned text is checked.
            using (CSmtpStandIn Smtp = new CSmtpStandIn(0, m => { }))
            {
                Smtp.Start();
                // No SMTPServer parameter is set. The host goes to SendMails as an argument.
                _mdb.SetParam(1, "iSmtpPort", Smtp.Port.ToString());
                _mdb.SetParam(1, "sMailUsrName", "hotel");
                _mdb.SetParam(1, "sMailPwd", "x");
                Type tMailing = typeof(Form1).Assembly.GetType("MidaLia.CMailing");
                object Mailing = Activator.CreateInstance(tMailing, _Settings);
                // SendMails is overloaded, so the eleven-parameter version is picked by its name
                // and parameter count.
                string sRes = (string)tMailing.GetMethods().Single(m => m.Name == "SendMails" && m.GetParameters().Length == 11).Invoke(Mailing,
                    new object[] { (short)1, (short)1, "127.0.0.1", "hotel@sunrise.example", "avi@example.com;bella@example.com", "Greetings", "<p>Hi</p>", "", "", eMailType_t.BirthDay, eLang_t.Esh });
                // Each recipient, sent in Bcc, must appear in the result followed by a semicolon.
                Assert.Contains("avi@example.com;", sRes);
                Assert.Contains("bella@example.com;", sRes);
            }
        }
    }
}
