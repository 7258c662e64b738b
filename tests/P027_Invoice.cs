using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using EldeTro;
using EZdb;
using EZMisc;
using EZInvoice;
using GarbeZa;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>The invoice form's draft (issue 27).</summary>
    public class P027_Invoice : IDisposable
    {
        readonly string _sDir = Path.Combine(Path.GetTempPath(), "P027_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
        readonly CInfoToken _Token;
        readonly CMdb _mdb;

        public P027_Invoice()
        {
            _Token = new CInfoToken { sDataDir = _sDir, sXmlXslDir = _sDir + "XmlXsl", iItemId = 1, iCurrUserId = 3, eAppMode = AppMode.OffLine, eLang = eLang_t.Esh };
            _Token.AddItem(new CItem { iItemId = 1, iInvoiceItemId = 1, iParentItemId = 1 });
            CalvoNix.XslFactory.sShippedXslDir = Shared.RepoDir("XmlXsl");
            _mdb = Shared.LocalDb(_Token);
            Shared.SignIn(_Token, _mdb);
            _mdb.SetParam(1, "cVat", "17");
        }

        public void Dispose()
        {
            _mdb.Dispose();
            try { Directory.Delete(_sDir, true); } catch { }
        }

        [Fact]
        public void Draft_OfTwoTypedLinesWithTheirItem_ShowsTheLinesAndTotal_AndStoresNothing()
        {
            Shared.Ins(_mdb, "Clients", "iItemId", 1, "iClientId", 7, "sFullName", "Avi Cohen");
            Shared.Ins(_mdb, "Orders", "iItemId", 1, "iOrderId", 12, "iLineType", 0, "iClientId", 7, "cPrice", 600m, "cTotal", 600m);
            frmInvoice F = new frmInvoice(true, _Token, _mdb, 1, 12, eAttribution_t.Reservation);
            F.Show();
            WebBrowser wb = (WebBrowser)typeof(frmInvoice).GetField("webBrowser1", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(F);
            typeof(WebBrowser).GetMethod("OnDocumentCompleted", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(wb, new object[] { new WebBrowserDocumentCompletedEventArgs(new Uri("about:blank")) });
            F.OnBlur("ddlInvoiceType", "0");
            F.OnBlur("tbsUserFullName", "Avi Cohen");
            string[] aLines = { "Room 101|2|200", "Room 201|1|200" };
            for (int i = 0; i < aLines.Length; i++)
            {
                string[] a = aLines[i].Split('|');
                F.OnBlur("tbsDesc;" + i, a[0]);
                F.OnBlur("chkYesno;" + i, "True");
                F.OnBlur("tbiQty;" + i, a[1]);
                F.OnBlur("tbcUnitPrice;" + i, a[2]);
                F.OnBlur("ddliItemInternalKey;" + i, "1");
                F.ddl_Change("ddliItemInternalKey;" + i);
            }
            // The draft's window (GarbeZa.frmSimpleHtml) is read, then closed, as a user would.
            string sShown = null;
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) => { foreach (frmSimpleHtml f in Application.OpenForms.OfType<frmSimpleHtml>().ToList()) { sShown = (string)typeof(frmSimpleHtml).GetField("_sHtml", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f); f.Close(); } };
            timer.Start();
            F.bt_Click("btDraft");
            timer.Stop();
            F.Close();
            Assert.NotNull(sShown);
            Assert.Contains("<td>Room 101</td>", sShown);
            Assert.Contains("<td>Room 201</td>", sShown);
            Assert.Contains("<td>600.00</td>", sShown);
            Assert.Equal("0", _mdb.ExecuteScaler("select (select count(*) from InvoiceHeader) + (select count(*) from InvoiceLines) + (select count(*) from InvoiceTender)"));
        }
    }
}
