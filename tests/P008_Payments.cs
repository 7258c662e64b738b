/*
 * Tests card charging, the invoice form's typed and chosen lines, its draft, a credit of an
 * invoice and the cash register's receipt, each against a local database. The card test needs the
 * P003_StandIn fixture's configuration, so Run creates a fresh AppDomain using its ConfigFile.
 * Inside that domain, P008_PaymentsRunner sets the static Url and invokes the named private static
 * body. The form tests drive frmInvoice without a browser engine. Open fires the page-completed
 * event, OnBlur and ddl_Change feed field values as the page would, and Press clicks a button
 * while a timer hands every other window to a callback and closes it. Results are checked by
 * querying InvoiceHeader, InvoiceLines and InvoiceTender, or by reading the OPOS device file.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using EldeTro;
using EZdb;
using EZMisc;
using EZInvoice;
using GarbeZa;
using GarbeZa.Forms;
using GalvaRix.Invoice;
using Microsoft.PointOfService;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>Runs a P008_Payments body in a domain of its own with the stand-in's config (see P003_StandInRunner).</summary>
    public class P008_PaymentsRunner : MarshalByRefObject
    {
        /// <summary>
        /// Runs inside the new domain. Url is static and therefore per domain, so it is set here
        /// rather than in the caller's domain. An exception from the body arrives wrapped in
        /// TargetInvocationException. Its inner exception is returned as text, and null means the
        /// body passed.
        /// </summary>
        public string Run(string sBody, string sUrl)
        {
            P008_Payments.Url = sUrl;
            try
            {
                // Reflection finds only non-public static methods, so each body must be a private
                // static method without parameters.
                typeof(P008_Payments).GetMethod(sBody, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
                return null;
            }
            catch (TargetInvocationException Ex)
            {
                return Ex.InnerException.ToString();
            }
        }
    }

    /// <summary>Card charging, an invoice's typed and chosen lines and its draft, a credit of an invoice and the cash register's receipt.</summary>
    [Collection("P003_OutsideServices")]
    public class P008_Payments : IDisposable
    {
        /// <summary>
        /// Static so that a body, which has no instance, can read the service address that Run
        /// gives it.
        /// </summary>
        public static string Url;
        readonly P003_StandIn _StandIn;
        readonly string _sDir = Path.Combine(Path.GetTempPath(), "P008_Payments_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
        readonly CInfoToken _Token;
        readonly CMdb _mdb;
        readonly CItem _Item = new CItem { iItemId = 1, iInvoiceItemId = 1, iParentItemId = 1 };

        public P008_Payments(P003_StandIn StandIn)
        {
            _StandIn = StandIn;
            // The offline token is built first, and the item is added before the database is
            // opened from it.
            _Token = Token(_sDir);
            _Token.AddItem(_Item);
            _mdb = Shared.LocalDb(_Token);
            Shared.SignIn(_Token, _mdb);
            // VAT of 17 is stored for item 1.
            _mdb.SetParam(1, "cVat", "17");
        }

        public void Dispose()
        {
            _mdb.Dispose();
            try { Directory.Delete(_sDir, true); } catch { }
        }

        static CInfoToken Token(string sDir)
        {
            // User 3 is the clerk whose Users row the receipt test adds. The XSL directory lives
            // inside the test directory.
            return new CInfoToken { sDataDir = sDir, sXmlXslDir = sDir + "XmlXsl", iItemId = 1, iCurrUserId = 3, eAppMode = AppMode.OffLine, eLang = eLang_t.Esh };
        }

        void Run(string sBody)
        {
            // The same ApplicationBase lets the new domain load this assembly. The configuration
            // file is the fixture's, so code reading app config in that domain sees its settings.
            var setup = new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = _StandIn.ConfigFile };
            var domain = AppDomain.CreateDomain("P008_Payments_" + sBody, null, setup);
            try
            {
                var runner = (P008_PaymentsRunner)domain.CreateInstanceAndUnwrap(typeof(P008_PaymentsRunner).Assembly.FullName, typeof(P008_PaymentsRunner).FullName);
                string sError = runner.Run(sBody, _StandIn.Url);
                // On failure, the assertion message is the body's inner exception text.
                Assert.True(sError == null, sError);
            }
            finally
            {
                // The domain is unloaded in finally, so a failing body does not leave it loaded.
                AppDomain.Unload(domain);
            }
        }

        [Fact]
        public void EZCredit_ApprovedCharge_ClosesWithOk() { Run(nameof(EZCreditCharge)); }

        /// <summary>
        /// The body runs in another domain with no test instance. It therefore builds its own
        /// directory, token and database instead of using the fields.
        /// </summary>
        static void EZCreditCharge()
        {
            string sDir = Path.Combine(Path.GetTempPath(), "P008_Payments_Card_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            CInfoToken T = Token(sDir);
            using (CMdb mdb = Shared.LocalDb(T))
            {
                Shared.SignIn(T, mdb);
                // The terminal id and password set here match the terminal registered with the
                // service below.
                mdb.SetParam(1, "sEZCredit_TermId", "T23");
                mdb.SetParam(1, "sEZCredit_TermPwd", "pw");
                using (var wc = new WebClient())
                {
                    // The terminal and the card, with a 5000 limit, are registered through the
                    // service's control endpoints before the charge.
                    wc.UploadString(Url + "control/ZCreditTerminals", JsonConvert.SerializeObject(new { TerminalNumber = "T23", Password = "pw", TerminalName = "Hotel" }));
                    wc.UploadString(Url + "control/ZCreditCards", JsonConvert.SerializeObject(new { CardNumber = "4580111122223333", ExpDate_MMYY = "1228", Limit = 5000 }));
                }
                using (EZCredit F = new EZCredit(T, mdb, 1))
                {
                    // Opens the form for a regular charge of 250 on the registered card.
                    F.OpenArgs("", 250m, 0, eCC_ActionType_t.Regular, "", "4580111122223333", "", 12, 2028, "012345678", "123", eCC_PaymentType_t.Regular, 1, "", true);
                    F.bt_Click("btCharge");
                    Assert.Equal(DialogResult.OK, F.DialogResult);
                    Assert.NotEqual("", F.sAthorizedNumber);
                }
                // The charge should leave the card's limit at 5000 − 250 = 4750 in the service.
                using (var wc = new WebClient())
                    Assert.Equal(4750m, (decimal)JArray.Parse(wc.DownloadString(Url + "control/ZCreditCards")).Single(c => (string)c["CardNumber"] == "4580111122223333")["Limit"]);
            }
            // The directory is deleted only after the using block has disposed the database.
            try { Directory.Delete(sDir, true); } catch { }
        }

        /// <summary>Shows the form with its page completed (the engine-less browser never completes it itself).</summary>
        static void Open(frmInvoice F)
        {
            // The form must be shown before the completed event is raised.
            F.Show();
            WebBrowser wb = (WebBrowser)typeof(frmInvoice).GetField("webBrowser1", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(F);
            // Invokes the private OnDocumentCompleted on the form's webBrowser1 with about:blank.
            // Handlers that wait for the page to load then run.
            typeof(WebBrowser).GetMethod("OnDocumentCompleted", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(wb, new object[] { new WebBrowserDocumentCompletedEventArgs(new Uri("about:blank")) });
        }

        /// <summary>bt_Click(sButton), each window it opens (the printed document, a message) handed to Seen and closed; then the form is closed.</summary>
        static void Press(frmInvoice F, string sButton, Action<Form> Seen)
        {
            // A Windows Forms timer ticks on the UI thread, so its ticks are handled by whatever
            // message loop runs there, including one that a window opened by bt_Click runs.
            Timer timer = new Timer { Interval = 50 };
            // ToList takes a snapshot first, because closing a form changes Application.OpenForms
            // during the loop.
            timer.Tick += (s, e) => { foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => !(f is frmInvoice)).ToList()) { Seen(f); f.Close(); } };
            timer.Start();
            F.bt_Click(sButton);
            // The timer stops before the invoice form is closed, so no tick closes other windows
            // afterwards.
            timer.Stop();
            F.Close();
        }

        /// <summary>The HTML of a shown document (GarbeZa.frmSimpleHtml), "" for another window.</summary>
        static string Html(Form f)
        {
            // Reads the private _sHtml field by reflection.
            return f is frmSimpleHtml ? (string)typeof(frmSimpleHtml).GetField("_sHtml", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f) : "";
        }

        /// <summary>The invoice form of order 12 (client Avi Cohen, 600), with two typed lines and their item chosen.</summary>
        frmInvoice OrderInvoiceWithTwoTypedLines()
        {
            // The static shipped XSL directory is set to the repository's XmlXsl before the form
            // renders.
            CalvoNix.XslFactory.sShippedXslDir = Shared.RepoDir("XmlXsl");
            Shared.Ins(_mdb, "Clients", "iItemId", 1, "iClientId", 7, "sFullName", "Avi Cohen");
            // Order 12 belongs to client 7 and totals 600, which the two typed lines add up to.
            Shared.Ins(_mdb, "Orders", "iItemId", 1, "iOrderId", 12, "iLineType", 0, "iClientId", 7, "cPrice", 600m, "cTotal", 600m);
            frmInvoice F = new frmInvoice(true, _Token, _mdb, 1, 12, eAttribution_t.Reservation);
            Open(F);
            F.OnBlur("ddlInvoiceType", "0");
            F.OnBlur("tbsUserFullName", "Avi Cohen");
            // As the page sends a typed line: the description, the box, the quantity, the price, then the line's item select.
            string[] aLines = { "Room 101|2|200|3", "Spa|1|200|1~2~7" };
            for (int i = 0; i < aLines.Length; i++)
            {
                string[] a = aLines[i].Split('|');
                F.OnBlur("tbsDesc;" + i, a[0]);
                F.OnBlur("chkYesno;" + i, "True");
                F.OnBlur("tbiQty;" + i, a[1]);
                F.OnBlur("tbcUnitPrice;" + i, a[2]);
                F.OnBlur("ddliItemInternalKey;" + i, a[3]);
                // ddl_Change comes after OnBlur, so the change handler sees the value just set.
                F.ddl_Change("ddliItemInternalKey;" + i);
            }
            return F;
        }

        [Fact]
        public void Invoice_TwoTypedLinesWithTheirItem_AreSaved()
        {
            frmInvoice F = OrderInvoiceWithTwoTypedLines();
            // The printed document is read, then closed, as a user would.
            string sPrinted = "";
            Press(F, "btOk", f => sPrinted += Html(f));
            // The header amount is 400 + 200 = 600.
            Assert.Equal("600", _mdb.ExecuteScaler("select cAmount from InvoiceHeader where iItemId = 1 and iOrderId = 12"));
            DataTable dt = _mdb.ds("select sDesc, iQty, cLineAmount, iItemInternalKey from InvoiceLines where iItemId = 1 order by iLineId").Tables[0];
            // Each saved line is joined as description;quantity;amount;item key, in iLineId order.
            Assert.Equal(new[] { "Room 101;2;400;3", "Spa;1;200;7" }, dt.Rows.Cast<DataRow>().Select(r => r[0] + ";" + r[1] + ";" + Convert.ToDecimal(r[2]).ToString("0") + ";" + r[3]));
            Assert.Contains("<td>Room 101</td>", sPrinted);
            Assert.Contains("<td>Spa</td>", sPrinted);
        }

        [Fact]
        public void Draft_OfTwoTypedLinesWithTheirItem_ShowsTheLinesAndTotal_AndStoresNothing()
        {
            frmInvoice F = OrderInvoiceWithTwoTypedLines();
            // The draft's window is read, then closed, as a user would.
            string sShown = "";
            Press(F, "btDraft", f => sShown += Html(f));
            Assert.Contains("<td>Room 101</td>", sShown);
            Assert.Contains("<td>Spa</td>", sShown);
            Assert.Contains("<td>600.00</td>", sShown);
            // The three counts sum to 0 only if the draft wrote no header, line or tender row.
            Assert.Equal("0", _mdb.ExecuteScaler("select (select count(*) from InvoiceHeader) + (select count(*) from InvoiceLines) + (select count(*) from InvoiceTender)"));
        }

        [Fact]
        public void CreditInvoice_OfAnInvoice_LoadsItsLinesWithTheirItemAndIsSaved()
        {
            CalvoNix.XslFactory.sShippedXslDir = Shared.RepoDir("XmlXsl");
            Shared.Ins(_mdb, "Clients", "iItemId", 1, "iClientId", 7, "sFullName", "Avi Cohen");
            // Invoice 5 is of type 0 and carries client 7. Its lines below hold item keys 3 and 7.
            Shared.Ins(_mdb, "InvoiceHeader", "iItemId", 1, "iInvoiceInternalKey", 5, "iInvoiceId", 5, "iInvoiceType", 0, "iClientId", 7, "cAmount", 600m, "bStatus", true);
            Shared.Ins(_mdb, "InvoiceLines", "iItemId", 1, "iInvoiceInternalKey", 5, "iLineId", 1, "sDesc", "Room 101", "iQty", 2, "cUnitPrice", 200m, "cLineAmount", 400m, "cVat", 17m, "iItemInternalKey", 3);
            Shared.Ins(_mdb, "InvoiceLines", "iItemId", 1, "iInvoiceInternalKey", 5, "iLineId", 2, "sDesc", "Spa", "iQty", 1, "cUnitPrice", 200m, "cLineAmount", 200m, "cVat", 17m, "iItemInternalKey", 7);
            // As Form1's MakeCreditInvoice opens it: no order, the invoice the credit is based on.
            frmInvoice F = new frmInvoice(false, _Token, _mdb, false, 1, eAttribution_t.CashRegister);
            // The invoice to credit is set before the form is opened and switched to the credit
            // type.
            F.iInvoiceCreditBasedOn = 5;
            Open(F);
            F.OnBlur("ddlInvoiceType", ((int)eInvoiceType_t.InvoiceCredit).ToString());
            Press(F, "btOk", f => { });
            // Only type 3 rows are selected, which leaves out invoice 5 of type 0.
            DataTable dt = _mdb.ds("select L.sDesc, L.iItemInternalKey, H.iClientId from InvoiceLines L join InvoiceHeader H on H.iItemId = L.iItemId and H.iInvoiceInternalKey = L.iInvoiceInternalKey where H.iInvoiceType = 3 order by L.iLineId").Tables[0];
            // Each credit line keeps its source line's item key, and the header keeps client 7.
            Assert.Equal(new[] { "Room 101;3;7", "Spa;7;7" }, dt.Rows.Cast<DataRow>().Select(r => r[0] + ";" + r[1] + ";" + r[2]));
        }

        [Fact]
        public void Invoice_ItemChosenInTheLineSelect_FillsTheLineAndIsSaved()
        {
            CalvoNix.XslFactory.sShippedXslDir = Shared.RepoDir("XmlXsl");
            // Extra 7 at price 150 is what the chosen line should take.
            Assert.True(_mdb.ExecuteSQL("insert into ItemExtrasPriceList (iItemId, iExtraId, sDesc, cPrice, bActive, iDeptId, iSubDeptId, iDebitType, iExtraType) values (1, 7, 'Massage', 150, 1, 1, 1, 0, 0)"));
            Shared.Ins(_mdb, "Clients", "iItemId", 1, "iClientId", 7, "sFullName", "Avi Cohen");
            frmInvoice F = new frmInvoice(true, _Token, _mdb, false, 1, eAttribution_t.CashRegister);
            Open(F);
            F.OnBlur("ddlInvoiceType", "0");
            F.OnBlur("tbsUserFullName", "Avi Cohen");
            // Confirms the typed client name as the page's Enter would.
            F.OnEnter_Click("tbsUserFullName");
            // The user picks the extra in an empty line's item select.
            F.OnBlur("ddliItemInternalKey;0", "1~2~7");
            // The expected saved line is quantity 1, amount 150, item key 7.
            F.ddl_Change("ddliItemInternalKey;0");
            Press(F, "btOk", f => { });
            DataTable dt = _mdb.ds("select sDesc, iQty, cLineAmount, iItemInternalKey from InvoiceLines where iItemId = 1").Tables[0];
            Assert.Equal(new[] { "Massage;1;150;7" }, dt.Rows.Cast<DataRow>().Select(r => r[0] + ";" + r[1] + ";" + Convert.ToDecimal(r[2]).ToString("0") + ";" + r[3]));
        }

        [Fact]
        public void CashRegister_Receipt_PrintsTheSalesLinesAndTotal()
        {
            string sOldDir = PosExplorer.sDevicesDir;
            // _sDir ends with a separator, so the concatenation is a folder inside it.
            PosExplorer.sDevicesDir = _sDir + "Pos";
            try
            {
                // The register's OPOS printer, as the station's settings name it.
                _mdb.SetParam("bPosPrinter", "True");
                _mdb.SetParam("ePosPrinter", ((int)ePosPrinter_t.OPOS).ToString());
                _mdb.SetParam("sPosPrinterName", "Receipt23");
                // Init reads the parameters just set, so it must follow the SetParam calls.
                _Token.PrintSettings.Init(_mdb);
                Shared.Ins(_mdb, "Items", "iItemId", 1, "iParentItemId", 1);
                // User 3 matches the token's iCurrUserId, so this name is the clerk on the
                // receipt.
                Shared.Ins(_mdb, "Users", "iItemId", 1, "iUserId", 3, "sFullName", "Dana Levi");
                // Prices 12 and 48 give the 60.00 total checked below.
                Assert.True(_mdb.ExecuteSQL("insert into ItemExtrasPriceList (iItemId, iExtraId, sDesc, cPrice, bActive, iDeptId, iSubDeptId, iDebitType, iExtraType) values (1, 1, 'Espresso', 12, 1, 1, 1, 0, 0), (1, 2, 'Club sandwich', 48, 1, 1, 1, 0, 0)"));

                // Inv is created outside the using block so it outlives the register.
                BCInvoice Inv = new CInvoiceOffLine(_Token, _mdb);
                using (CashRegister Reg = new CashRegister(_Token, 1, _mdb, eCashRegisterForm_t.WalkInCustomer))
                {
                    Reg.lstDepts = new CDeptsList(_Token);
                    Reg.lstExtras = new GalvaRix.CExtrasList(new CDBInterface(_mdb));
                    Assert.True(Reg.lstExtras.LoadFromDB(1, 0, 1, eItemsType_t.All, eLang_t.Esh));
                    // The clicks add extras 1 and 2 to the sale.
                    Reg.On_Click("btExtra;1");
                    Reg.On_Click("btExtra;2");
                    Inv.InvoiceType = eInvoiceType_t.InvoiceReciept;
                    // FillInvoice writes the sale into Inv through ref.
                    Assert.True(Reg.FillInvoice(_Item, ref Inv, eInvoiceType_t.InvoiceReciept));
                }
                // As the first document in a new database, it takes key 1, which the print call
                // then uses.
                Assert.Equal(1, Inv.DBInsert(_Item, Inv.lstInvoiceLines));
                Inv.PosPrinterPrint((CDictionary)_Token.Dictionary, _Item, 1, eLang_t.Esh);

                string[] aPrinted = File.ReadAllLines(Path.Combine(PosExplorer.sDevicesDir, "Receipt23.txt"));
                // Sales lines end with the extra's description, and the price appears before it.
                Assert.Contains(aPrinted, s => s.Contains("12.00") && s.EndsWith("Espresso"));
                Assert.Contains(aPrinted, s => s.Contains("48.00") && s.EndsWith("Club sandwich"));
                Assert.Contains(aPrinted, s => s.Contains("60.00"));
                // The label/value lines print their values: the date and the clerk's name.
                Assert.Contains(aPrinted, s => s.Contains("date ") && s.Contains(DateTime.Now.ToShortDateString()));
                Assert.Contains(aPrinted, s => s.Contains("Clerk ") && s.EndsWith("Dana Levi"));
            }
            finally
            {
                // The saved static directory is put back.
                PosExplorer.sDevicesDir = sOldDir;
            }
        }
    }
}
