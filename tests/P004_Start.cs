using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CentralServer;
using EldeTro;
using EZdb;
using EZMisc;
using MidaLia;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>
    /// The start of the program (Program.Main's steps): the local database of a new data folder, the
    /// first run, the station's sign-in against the central server's stand-in (whose licence answer
    /// is always a refusal), and Form1 made behind the licence check with a signed-in token.
    /// </summary>
    public class P004_Start : IDisposable
    {
        readonly string _sDir = Path.Combine(Path.GetTempPath(), "P004_Start_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
        readonly CSettings _Settings;

        public P004_Start()
        {
            CInfoToken Token = new CInfoToken();
            Token.sDataDir = _sDir;
            Token.iItemId = 1;
            Token.iLoginItemId = 1;
            Token.Forms = new FormsCollection();
            Token.GeneralEvent = new CGeneralEvent();
            CMdb mdb = Shared.LocalDb(Token);
            Shared.SignIn(Token, mdb);
            _Settings = new CSettings { Token = Token, mdb = mdb };
        }

        public void Dispose()
        {
            _Settings.mdb.Dispose();
            try { Directory.Delete(_sDir, true); } catch { }
        }

        /// <summary>Answers the modal forms the test thread opens: each form met is handed to Answer.</summary>
        static List<Form> DriveDialogs(Func<Form, bool> Answer, Action Run)
        {
            List<Form> Seen = new List<Form>();
            Timer t = new Timer { Interval = 100 };
            t.Tick += delegate
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (f.Visible && f.Modal && !Seen.Contains(f))
                    {
                        Seen.Add(f);
                        if (!Answer(f)) f.DialogResult = DialogResult.Cancel;
                    }
                }
            };
            t.Start();
            try { Run(); }
            finally { t.Stop(); t.Dispose(); }
            return Seen;
        }

        /// <summary>Needs the start command's MONO_IOMAP=all: CSettings names its files with Windows separators.</summary>
        [Fact]
        public void Init_NewDataFolder_MakesTheDatabaseAndTheFolders()
        {
            // The data folder is chosen by the marker file under the ApplicationData folder, here a
            // folder of the test's own (Mono reads XDG_CONFIG_HOME for it).
            string sOldConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _sDir + "cfg");
            Directory.CreateDirectory(_sDir + "cfg/MidaLia");
            File.WriteAllText(_sDir + "cfg/MidaLia/MidaliaRoaming.txt", "");
            CSettings Settings = new CSettings();
            try
            {
                bool bInit = false;
                DriveDialogs(f => false, () => bInit = Settings.Init());

                Assert.True(bInit);
                Assert.StartsWith(_sDir + "cfg", Settings.Token.sDataDir);
                Assert.True(File.Exists(Settings.Token.sMdbPath));
                Assert.NotNull(Settings.mdb.ds("select * from Items where 1 = 2"));
                Assert.True(Directory.Exists(Settings.Token.sCssDir));
                Assert.True(Directory.Exists(Settings.Token.DocsDir));
            }
            finally
            {
                if (Settings.mdb != null) Settings.mdb.Dispose();
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", sOldConfig);
            }
        }

        [Fact]
        public void FirstRunOnly_EndsTheFirstRunAndGivesTheStationItsPriceLevel()
        {
            _Settings.Token.eAppMode = AppMode.OffLine;
            Assert.True(_Settings.mdb.IsFirstRun());

            _Settings.FirstRunOnly();

            Assert.False(_Settings.mdb.IsFirstRun());
            Assert.Equal("8", _Settings.mdb.GetParam(1, "iWorkingHoursStart"));
            Assert.Equal(1, _Settings.mdb.ExecuteIntScalar("select count(*) from PriceLevels where iItemId = 1 and iPriceLevel = 0"));
        }

        [Fact]
        public void Load_TheExpiredLicenceIsRefused_AndLoadReturnsFalse()
        {
            string sOldUrl = CWebService.sServiceUrl;
            CCentralServer Server = Shared.StartCentralServer(_sDir + "server.db");
            try
            {
                // A station signed in before, whose licence ran out: its Settings.dat keeps the old date.
                _Settings.FirstRunOnly();
                _Settings.Token.sUsrName = "clerk";
                _Settings.Token.sPwd = "pwd";
                _Settings.dtLicense = new DateTime(2001, 1, 1);
                _Settings.aLicenseLst = new ArrayList();
                _Settings.SerializeToFile();

                int iLogins = 0;
                bool bLoaded = true;
                DriveDialogs(f =>
                {
                    // The sign-in form is quit; the messages are answered OK.
                    if (f is CLogin) { iLogins++; return false; }
                    f.DialogResult = DialogResult.OK;
                    return true;
                }, () => bLoaded = _Settings.Load(false));

                Assert.False(bLoaded);
                Assert.Equal(1, iLogins);
                Assert.True(_Settings.dtLicense < DateTime.Now);
            }
            finally
            {
                CWebService.sServiceUrl = sOldUrl;
                Server.Dispose();
            }
        }

        static ToolStripMenuItem MenuItem(Form f, string sName)
        {
            MenuStrip Menu = (MenuStrip)f.Controls.Find("menuStrip1", true).Single();
            return Find(Menu.Items, sName);
        }

        static ToolStripMenuItem Find(ToolStripItemCollection Items, string sName)
        {
            foreach (ToolStripMenuItem Item in Items.OfType<ToolStripMenuItem>())
            {
                if (Item.Name == sName) return Item;
                ToolStripMenuItem Found = Find(Item.DropDownItems, sName);
                if (Found != null) return Found;
            }
            return null;
        }

        [Fact]
        public void Form1_MenuFollowsTheLicenceBitsAndThePermission()
        {
            // Signed in behind the licence check: a valid licence for invoices and activities only.
            CInfoToken Token = _Settings.Token;
            Token.AddItem(new CItem { iItemId = 1, iParentItemId = 1, eItemType = eItemType_t.Hotel });
            Token.iLicenseType = (int)(eLicenseType_t.Invoice | eLicenseType_t.Activities);
            Token.eUserPermission = eUserPermission_t.ReadOnly;
            _Settings.dtLicense = DateTime.Now.AddYears(1);
            _Settings.aLicenseLst = new ArrayList();

            using (Form1 f = new Form1(_Settings, new frmPre(_Settings)))
            {
                // Its handle is made; the window is not shown (Form1_Load and Form1_Shown do the whole start).
                f.CreateControl();
                f.Translate();
                typeof(Form1).GetMethod("SetPermissions", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(f, null);

                Assert.True(MenuItem(f, "openFrmtToolStripMenuItem2").Enabled);
                Assert.False(MenuItem(f, "restaurantToolStripMenuItem").Enabled);
                // A read-only clerk reaches neither the room settings, the users nor the settings.
                Assert.False(MenuItem(f, "frmSIRoomsNamesToolStripMenuItem").Enabled);
                Assert.False(MenuItem(f, "usersToolStripMenuItem").Enabled);
                Assert.False(MenuItem(f, "SettingsToolStripMenuItem").Enabled);

                Token.eUserPermission = eUserPermission_t.Admin;
                typeof(Form1).GetMethod("SetPermissions", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(f, null);
                Assert.True(MenuItem(f, "frmSIRoomsNamesToolStripMenuItem").Enabled);
                Assert.True(MenuItem(f, "usersToolStripMenuItem").Enabled);

                // The cleaning staff reach neither the actions nor the settings.
                Token.eUserPermission = eUserPermission_t.CleaningOnly;
                typeof(Form1).GetMethod("SetPermissions", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(f, null);
                Assert.False(MenuItem(f, "actionsToolStripMenuItem").Enabled);
                Assert.False(MenuItem(f, "SettingsToolStripMenuItem").Enabled);
            }
        }
    }
}
