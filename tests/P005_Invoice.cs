/*
 * Drives frmInvoice through the same steps the program uses for order 12, with no network, on a
 * local database. The constructor builds a token for item 1 with a dictionary, a cache, a VAT rate
 * of 17, a client, the order and a two-night reservation line. Open creates and shows the form and
 * raises its browser's document completion by reflection; AddRoomLine adds the line the form would
 * list. Ok presses OK while a timer closes the windows it opens, and Header reads the saved header
 * row back. The tests cover an invoice's VAT, a receipt's two tender lines and a credit's join to
 * its base invoice.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using EldeTro;
using EZdb;
using EZMisc;
using EZInvoice;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>
    /// frmInvoice as the program opens it for an order (CResActions: the order constructor, then the
    /// page's completion), filled as the page does (OnBlur, the form's lines) and produced with the
    /// page's OK (bt_Click("btOk") hands it to InvoiceEngine), off line on a local database.
    /// </summary>
    public class P005_Invoice : IDisposable
    {
        /// <summary>
        /// A unique folder per instance keeps tests from sharing a database file. The trailing
        /// separator is needed because the XSL directory below is built by concatenation.
        /// </summary>
        readonly string _sDir = Path.Combine(Path.GetTempPath(), "P005_Inv_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
        readonly CInfoToken _Token = new CInfoToken();
        readonly CMdb _mdb;
        readonly List<string> _lstMsgs = new List<string>();

        public P005_Invoice()
        {
            _Token.sDataDir = _sDir;
            _Token.sXmlXslDir = _sDir + "XmlXsl"; // the printed document's XSL, laid out from the shipped ones
            // This is a static field, so every instance sets it again. It points the XSL copy at
            // the repository's shipped files.
            CalvoNix.XslFactory.sShippedXslDir = Shared.RepoDir("XmlXsl");
            _Token.iItemId = 1;
            // Item 1 is its own invoice item and parent, so lookups through either id land back on
            // item 1.
            _Token.AddItem(new CItem { iItemId = 1, iInvoiceItemId = 1, iParentItemId = 1 });
            _mdb = Shared.LocalDb(_Token);
            // The dictionary and the cache are built over the database, so they can only be made
            // after LocalDb has returned it.
            _Token.Dictionary = new CDictionary(new CDBInterface(_mdb), eLang_t.Esh);
            _Token.Cache = new GalvaRix.Cache.CCache(new CDBInterface(_mdb));
            // At a 17 percent rate, a gross 200 contains 200 − 200/1.17 = 29.06 VAT, which is the
            // figure the invoice test expects in the header.
            _mdb.SetParam(1, "cVat", "17");
            _mdb.SetParam(1, "cVatRooms", "17");
            Ins("Clients", "iItemId", 1, "iClientId", 7, "sFullName", "Dana Levi");
            Ins("Orders", "iItemId", 1, "iOrderId", 12, "iLineType", 0, "iClientId", 7, "cPrice", 200m, "cTotal", 200m);
            // The reservation line holds 2 nights at 100, so cPrice is 200. It matches the order
            // total and the line AddRoomLine adds, with sub item 3 and line id 1.
            Ins("Reservations", "iItemId", 1, "iOrderId", 12, "iLineType", 0, "iLineId", 1, "iResLineId", 1, "iLineStatus", 1, "iSubItemId", 3, "iAdults", 2,
                "cPrice", 200m, "cUnitPrice", 100m, "dtStart", new DateTime(2026, 6, 1), "dtEnd", new DateTime(2026, 6, 3), "iClientId", 7);
        }

        public void Dispose()
        {
            _mdb.Dispose();
            try { Directory.Delete(_sDir, true); } catch { }
        }

        void Ins(string sTable, params object[] a)
        {
            Shared.Ins(_mdb, sTable, a);
        }

        /// <summary>The form for order 12, its page completed (the engine-less browser never completes it itself).</summary>
        frmInvoice Open()
        {
            // The form is opened for item 1 and order 12 with a reservation attribution, the same
            // way the order screen opens it.
            frmInvoice frm = new frmInvoice(true, _Token, _mdb, 1, 12, eAttribution_t.Reservation);
            // The form is shown before the page completion is raised on its browser.
            frm.Show();
            // webBrowser1 is private, so reflection is the only way to reach it.
            WebBrowser wb = (WebBrowser)typeof(frmInvoice).GetField("webBrowser1", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(frm);
            // The protected OnDocumentCompleted is called directly, so the form's completion
            // handlers run as if a page had loaded at about:blank.
            typeof(WebBrowser).GetMethod("OnDocumentCompleted", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(wb, new object[] { new WebBrowserDocumentCompletedEventArgs(new Uri("about:blank")) });
            // This fires the blur handler for the name field, as the page does when the user
            // leaves it.
            frm.OnBlur("tbsUserFullName", "Dana Levi");
            return frm;
        }

        /// <summary>The order's room line as the form lists it (two nights of 100 on reservation line 1).</summary>
        static void AddRoomLine(frmInvoice frm)
        {
            // 2 × 100 = 200 matches the reservation's price, so the line agrees with the order it
            // is billed against.
            var L = frm.FrmGui.AddLine();
            L.bActive = true;
            L.sDesc = "Double room";
            L.iQty = 2;
            L.cUnitPrice = 100;
            L.cPrice = 200;
            L.iItemInternalKey = 3;
            L.iResItemId = 1;
            L.eRefType = eRefType_t.ReservationLine;
            L.iRefId = 1;
        }

        /// <summary>
        /// bt_Click("btOk"); the windows it opens (the printed document, a message) are closed as
        /// they come; a message only once it has stayed a second, as other tests answer theirs at once.
        /// </summary>
        void Ok(frmInvoice frm)
        {
            // Records when each window was first seen, so the one-second wait for messages is
            // counted from its first appearance.
            Dictionary<Form, DateTime> dicSeen = new Dictionary<Form, DateTime>();
            // A Windows Forms timer raises Tick on this thread's message loop. Windows are
            // therefore closed while the modal windows opened inside bt_Click are pumping
            // messages.
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                // The snapshot with ToList is needed because closing a form changes
                // Application.OpenForms while it is being enumerated.
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => !(f is frmInvoice)).ToList())
                {
                    if (!dicSeen.ContainsKey(f)) dicSeen[f] = DateTime.Now;
                    // A message younger than one second is skipped on this tick and checked again
                    // 50 ms later.
                    if (f is CalvoNix.frmSimpleMsg && DateTime.Now - dicSeen[f] < TimeSpan.FromSeconds(1)) continue;
                    // The text is recorded so that Header's failure message can show what the form
                    // reported.
                    _lstMsgs.Add(f is CalvoNix.frmSimpleMsg ? ((CalvoNix.frmSimpleMsg)f).sMessage : f.GetType().Name);
                    f.Close();
                }
            };
            timer.Start();
            frm.bt_Click("btOk");
            timer.Stop();
        }

        DataRow Header(int iKey)
        {
            // Reads back the single header row for the given internal key under item 1.
            DataSet ds = _mdb.ds("select * from InvoiceHeader where iItemId = 1 and iInvoiceInternalKey = " + iKey);
            // When the row is missing, the collected messages are attached to the failure to show
            // why OK did not save it.
            Assert.True(ds.Tables[0].Rows.Count == 1, "no document " + iKey + ": " + string.Join("; ", _lstMsgs));
            return ds.Tables[0].Rows[0];
        }

        /// <summary>
        /// Produces a saved invoice for the room line and returns the key the form assigned when OK
        /// was pressed. The key is read after Close, from the form's Invoice object.
        /// </summary>
        int Invoice()
        {
            frmInvoice frm = Open();
            frm.OnBlur("ddlInvoiceType", ((int)eInvoiceType_t.Invoice).ToString());
            AddRoomLine(frm);
            Ok(frm);
            frm.Close();
            return frm.Invoice.iInvoiceInternalKey;
        }

        [Fact]
        public void InvoiceForTheOrdersLine_CarriesTheVatInsideThePrice()
        {
            int iKey = Invoice();

            DataRow H = Header(iKey);
            Assert.Equal((int)eInvoiceType_t.Invoice, Convert.ToInt32(H["iInvoiceType"]));
            Assert.Equal(12, Convert.ToInt32(H["iOrderId"]));
            Assert.Equal(200m, Convert.ToDecimal(H["cAmount"]));
            // The header VAT is the share inside the gross 200 at 17 percent, 29.06, not VAT added
            // on top.
            Assert.Equal(29.06m, Convert.ToDecimal(H["cVat"]));
            DataRow L = _mdb.ds("select * from InvoiceLines where iItemId = 1 and iInvoiceInternalKey = " + iKey).Tables[0].Rows[0];
            Assert.Equal((int)eRefType_t.ReservationLine, Convert.ToInt32(L["iRefType"]));
            Assert.Equal(1, Convert.ToInt32(L["iRefId"]));
            Assert.Equal(17m, Convert.ToDecimal(L["cVat"]));
        }

        [Fact]
        public void ReceiptWithTwoTenders_WritesBothTenderLines()
        {
            frmInvoice frm = Open();
            frm.OnBlur("ddlInvoiceType", ((int)eInvoiceType_t.Reciept).ToString());
            // Tender rows are addressed by name and index: "TenderId;n" picks the tender type and
            // "TendercPrice;n" the amount of row n.
            frm.OnBlur("TenderId;0", ((int)eTenderType_t.Cash).ToString());
            frm.OnBlur("TendercPrice;0", "120");
            frm.OnBlur("TenderId;1", ((int)eTenderType_t.BankTrans).ToString());
            frm.OnBlur("TendercPrice;1", "80");
            // No lines are added here, and the header amount of 200 equals the tenders' 120 + 80.
            Ok(frm);
            frm.Close();

            DataRow H = Header(frm.Invoice.iInvoiceInternalKey);
            Assert.Equal((int)eInvoiceType_t.Reciept, Convert.ToInt32(H["iInvoiceType"]));
            Assert.Equal(200m, Convert.ToDecimal(H["cAmount"]));
            // Sorting by iLineId lets the amounts be compared in the order the tenders were
            // entered.
            DataTable T = _mdb.ds("select iTenderId, cAmount from InvoiceTender where iItemId = 1 and iInvoiceInternalKey = " + frm.Invoice.iInvoiceInternalKey + " order by iLineId").Tables[0];
            Assert.Equal(2, T.Rows.Count);
            Assert.Equal(new[] { 120m, 80m }, T.Rows.Cast<DataRow>().Select(r => Convert.ToDecimal(r["cAmount"])).ToArray());
        }

        [Fact]
        public void CreditBasedOnAnInvoice_IsJoinedToIt()
        {
            // The base invoice is saved first, through its own form instance, so its key exists
            // before the credit refers to it.
            int iInvoice = Invoice();

            frmInvoice frm = Open();
            // The base invoice key is set on the form before the credit type is chosen and OK is
            // pressed.
            frm.iInvoiceCreditBasedOn = iInvoice;
            frm.OnBlur("ddlInvoiceType", ((int)eInvoiceType_t.InvoiceCredit).ToString());
            AddRoomLine(frm);
            Ok(frm);
            frm.Close();

            DataRow H = Header(frm.Invoice.iInvoiceInternalKey);
            Assert.Equal((int)eInvoiceType_t.InvoiceCredit, Convert.ToInt32(H["iInvoiceType"]));
            DataTable J = _mdb.ds("select * from InvoiceJoin where iItemId = 1").Tables[0];
            // Passes if any InvoiceJoin row links the base invoice to the new credit; other join
            // rows are ignored.
            Assert.Contains(J.Rows.Cast<DataRow>(), r => Convert.ToInt32(r["iBaseInvInternalKey"]) == iInvoice && Convert.ToInt32(r["iInvInternalKey"]) == frm.Invoice.iInvoiceInternalKey);
        }
    }
}
