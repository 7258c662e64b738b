/*
 * Shows a report or document as HTML and lets the user print it, mail it, save it, or close with a
 * chosen result. Callers set the public fields and setters, then call LoadHtml with the database,
 * which sizes the form, fills the filter drop-downs and translates the buttons; OnLoad then calls
 * ShowHtml. ShowHtml builds the XML through XmlRptFactory when both it and dsData are set,
 * otherwise uses sXML. It transforms the XML with the XSL and keeps the HTML for Print, Send and
 * the Excel button to reuse. Each filter change rebuilds the page.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Xsl;
using EldeTro;
using EZdb;
using EZMisc;
using CalvoNix;

namespace GarbeZa
{
    /// <summary>
    /// The program's report and document viewer: sXML (or, with dsData and XmlRptFactory, the XML the
    /// factory builds for the chosen filters) turned into HTML by the XSL at sXslPath and shown in a
    /// WebBrowser under sTitle. Up to five filters (drop-downs filled by AddFilterOption "value,text" or
    /// "value;text") rebuild the report. Print goes to the POS printer (event "PosPrint" with
    /// sPosPrintParams) when bPosPrinter, else to the printer (sAltPrn made the default first); Send mails
    /// the page to the address in the e-mail box (sEmailAdd, sCC) and reports through "SendMailRetVal".
    /// The optional OK (sBtOkText) and actions (sbtActions_Title) buttons close it with OK and Retry.
    /// </summary>
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    [ComVisible(true)]
    public class frmSimpleHtml : Form
    {
        /// <summary>
        /// Every per-filter array below has this length, and filter i is at index i.
        /// </summary>
        private const int cFilters = 5;
        private CInfoToken _Token;
        private CMdb _mdb;
        private WebBrowser webBrowser1;
        private FlowLayoutPanel pnlFilters, pnlButtons;
        private TextBox tbEmailAdd;
        private Button btOk, btActions, btXls;
        private ComboBox[] addlFilters = new ComboBox[cFilters];
        private bool[] _abUseFilter = new bool[cFilters];
        private string[] _asFilterName = { "", "", "", "", "" };
        private bool[] _abZeroExists = new bool[cFilters];
        private int[] _aiDefaultValue = new int[cFilters];
        private bool[] _abDisabled = new bool[cFilters];
        /// <summary>
        /// Options are added by the AddFilterOption setters and read only when LoadHtml fills the
        /// drop-downs.
        /// </summary>
        private List<string>[] _alstFilterOptions = { new List<string>(), new List<string>(), new List<string>(), new List<string>(), new List<string>() };
        private string _sXML = "";
        /// <summary>
        /// The last HTML shown; it stays empty until ShowHtml runs, which Print and Send check.
        /// </summary>
        private string _sHtml = "";
        private short _iEntityItemId;
        /// <summary>
        /// Item and id of the order, invoice or coupon shown, passed to the mailer by Send.
        /// </summary>
        private int _iEntityId;

        public string sXslPath = "";
        public string sRptName = "";
        public string sCC = "";
        public string sAltPrn = "";
        public bool bPosPrinter = false;
        public string sPosPrintParams = "";
        public bool bIsNotDialog = false;
        public bool bInvoiceHeader = false;
        public eSimpleHtml_t eType;
        public eLang_t eForceLang;
        public DataSet dsData;
        public BCXmlRptFactory XmlRptFactory;
        public GuestRegCardData GuestCard;

        public frmSimpleHtml(CInfoToken a_Token)
        {
            _Token = a_Token;
            // The mail language starts as the token's language.
            eForceLang = a_Token.eLang;
            webBrowser1 = new WebBrowser { Dock = DockStyle.Fill, ObjectForScripting = this };
            pnlFilters = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 32, Visible = false };
            pnlButtons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36 };
            for (int i = 0; i < cFilters; i++)
            {
                addlFilters[i] = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 170, Visible = false };
                // A copy of the loop index for the handler; a lambda capturing i itself would see
                // the loop variable's final value.
                int iFilter = i;
                addlFilters[i].SelectionChangeCommitted += (s, e) => ddl_Change("ddlFilter" + iFilter);
                pnlFilters.Controls.Add(addlFilters[i]);
            }
            tbEmailAdd = new TextBox { Width = 220 };
            AddButton("btPrint", "Print");
            // The e-mail box sits between Print and Send in the button row.
            pnlButtons.Controls.Add(tbEmailAdd);
            AddButton("btSend", "Send");
            btXls = AddButton("btXls", "Excel");
            btOk = AddButton("btOk", "OK");
            btActions = AddButton("btActions", "Actions");
            AddButton("btClose", "Close");
            // Excel, OK and Actions stay hidden until the caller's setters show them.
            btXls.Visible = btOk.Visible = btActions.Visible = false;
            Controls.Add(webBrowser1);
            Controls.Add(pnlFilters);
            Controls.Add(pnlButtons);
            StartPosition = FormStartPosition.CenterScreen;
            // Right-to-left layout follows the token's language direction.
            if (a_Token.eLangDir == eDir_t.rtl) eDir = eDir_t.rtl;
        }

        private Button AddButton(string sId, string sText)
        {
            // The button text starts as an English key that TranslateButtons later replaces with
            // its translation.
            Button bt = new Button { Name = sId, Text = sText, AutoSize = true };
            bt.Click += (s, e) => bt_Click(sId);
            pnlButtons.Controls.Add(bt);
            return bt;
        }

        #region members set by the callers
        public string sTitle { get { return Text; } set { Text = value; } }
        public string sXML { get { return _sXML; } set { _sXML = value; } }
        public string sEmailAdd { get { return tbEmailAdd.Text; } set { tbEmailAdd.Text = value; } }
        public eDir_t eDir { set { RightToLeft = value == eDir_t.rtl ? RightToLeft.Yes : RightToLeft.No; RightToLeftLayout = value == eDir_t.rtl; } }
        public bool bXlsExport { set { btXls.Visible = value; } }
        public bool bShowBtOk { set { btOk.Visible = value; } }
        public string sBtOkText { set { btOk.Text = value; } }
        public bool bShowBtActions { set { btActions.Visible = value; } }
        public string sbtActions_Title { set { btActions.Text = value; } }

        /// <summary>
        /// These setters fill the per-filter arrays by position; only some filters have default or
        /// disabled setters, and the others keep 0 and false.
        /// </summary>
        public bool bUseFilter { set { _abUseFilter[0] = value; } }
        public bool bUseFilter2 { set { _abUseFilter[1] = value; } }
        public bool bUseFilter3 { set { _abUseFilter[2] = value; } }
        public bool bUseFilter4 { set { _abUseFilter[3] = value; } }
        public bool bUseFilter5 { set { _abUseFilter[4] = value; } }
        public string sFilterName { set { _asFilterName[0] = value; } }
        public string sFilterName2 { set { _asFilterName[1] = value; } }
        public string sFilterName3 { set { _asFilterName[2] = value; } }
        public string sFilterName4 { set { _asFilterName[3] = value; } }
        public string sFilterName5 { set { _asFilterName[4] = value; } }
        public string AddFilterOption { set { _alstFilterOptions[0].Add(value); } }
        public string AddFilterOption2 { set { _alstFilterOptions[1].Add(value); } }
        public string AddFilterOption3 { set { _alstFilterOptions[2].Add(value); } }
        public string AddFilterOption4 { set { _alstFilterOptions[3].Add(value); } }
        public string AddFilterOption5 { set { _alstFilterOptions[4].Add(value); } }
        public bool bZeroExists1 { set { _abZeroExists[0] = value; } }
        public bool bZeroExists2 { set { _abZeroExists[1] = value; } }
        /// <summary>
        /// An unset default of 0 selects an option whose key is "0", when one exists.
        /// </summary>
        public int iDefaultValue { set { _aiDefaultValue[0] = value; } }
        public int iDefaultValue5 { set { _aiDefaultValue[4] = value; } }
        public bool bDisabled { set { _abDisabled[0] = value; } }
        public bool bDisabled5 { set { _abDisabled[4] = value; } }

        /// <summary>The document shown is this order (its mail is logged under it).</summary>
        public void SetOrder(int iOrderId, short iItemId, short iRealParentItemId, eOrderLineType_t eLineType, bool bReservation, int iReservationsLineId = 0)
        {
            // Only the item and the order id are kept.
            _iEntityItemId = iItemId;
            _iEntityId = iOrderId;
        }
        public void SetInvoice(short iInvoiceItemId, int iInvoiceId, eInvoiceType_t eInvoiceType, int iInvoiceInternalKey)
        {
            _iEntityItemId = iInvoiceItemId;
            _iEntityId = iInvoiceInternalKey;
        }
        public void SetCoupon(short iCouponItemId, int iCouponInternalKey, string sCouponNo, int iClientId, int iGuestClientId)
        {
            _iEntityItemId = iCouponItemId;
            _iEntityId = iCouponInternalKey;
        }
        #endregion

        /// <summary>Sets the size (0, 0 = maximized) and fills the filter drop-downs.</summary>
        public void LoadHtml(int iWidth, int iHeight, CMdb a_mdb)
        {
            _mdb = a_mdb;
            // 0 and 0 maximize; otherwise the width is at least 640 and the button panel's height
            // is added, so 500 by 400 gives 640 by 436.
            if (iWidth == 0 && iHeight == 0) WindowState = FormWindowState.Maximized;
            else ClientSize = new Size(Math.Max(iWidth, 640), iHeight + pnlButtons.Height);
            for (int i = 0; i < cFilters; i++)
            {
                addlFilters[i].Items.Clear();
                addlFilters[i].Visible = _abUseFilter[i];
                addlFilters[i].Enabled = !_abDisabled[i];
                // The filter panel shows as soon as any filter is used.
                pnlFilters.Visible |= _abUseFilter[i];
                foreach (string sOption in _alstFilterOptions[i])
                {
                    // Each option splits at its first comma or semicolon into key and text:
                    // "3;Pool" gives key "3" and text "Pool", and "a,b;c" gives "a" and "b;c". An
                    // option with neither uses the whole text for both.
                    string[] a = sOption.Split(new char[] { ',', ';' }, 2);
                    int iItem = addlFilters[i].Items.Add(new KeyValuePair<string, string>(a[0], a.Length > 1 ? a[1] : a[0]));
                    // The option whose key equals the default is selected; with several matches,
                    // the last one wins.
                    if (a[0] == _aiDefaultValue[i].ToString()) addlFilters[i].SelectedIndex = iItem;
                }
                addlFilters[i].DisplayMember = "Value";
                // Without a match the first option is selected, so a filter that has options
                // always has a value.
                if (addlFilters[i].SelectedIndex < 0 && addlFilters[i].Items.Count > 0) addlFilters[i].SelectedIndex = 0;
            }
            // Translation needs _mdb, so it runs here once the database is known.
            TranslateButtons();
        }

        private void TranslateButtons()
        {
            // Before LoadHtml there is no database, and the English keys stay.
            if (_mdb == null) return;
            foreach (Control c in pnlButtons.Controls)
            {
                // OK and Actions keep caller-set text; the e-mail box is not a Button and is
                // passed over.
                if (c is Button && c != btOk && c != btActions) c.Text = _mdb.Translate(c.Text, _Token.eLang);
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // The page is built when the form is shown, so all settings must be in place before
            // Show or ShowDialog.
            ShowHtml();
        }

        public string sFilterValue(int iFilter)
        {
            object o = addlFilters[iFilter].SelectedItem;
            // A filter with nothing selected, such as one with no options, reports "0".
            return o == null ? "0" : ((KeyValuePair<string, string>)o).Key;
        }

        /// <summary>Builds the XML (by the factory for the chosen filters, when it has data) and shows its HTML.</summary>
        public string ShowHtml()
        {
            if (XmlRptFactory != null && dsData != null)
            {
                // The invoice header is set only when bInvoiceHeader; otherwise the factory's
                // header is left as it was.
                if (bInvoiceHeader) XmlRptFactory.eRptHeader = eRptHeader_t.Invoice;
                string[] asFilterValue = new string[cFilters];
                // Every filter's value is passed, with _abUseFilter telling the factory which ones
                // to apply.
                for (int i = 0; i < cFilters; i++) asFilterValue[i] = sFilterValue(i);
                DataView dv = null;
                string sFilter = "", sSort = "";
                // The report name is also used as the title, unless it is empty, when the window
                // title is used.
                _sXML = XmlRptFactory.sXml(_Token, sRptName, sRptName.Length > 0 ? sRptName : sTitle, dsData, null, ref dv, ref sFilter, ref sSort,
                    _abUseFilter, _asFilterName, asFilterValue, _abZeroExists, false);
            }
            XslCompiledTransform xsl = new XslCompiledTransform();
            xsl.Load(sXslPath);
            StringWriter sw = new StringWriter();
            XmlDocument doc = new XmlDocument();
            // Without the factory this is the caller's sXML; an empty or malformed string makes
            // LoadXml throw.
            doc.LoadXml(_sXML);
            xsl.Transform(doc, null, sw);
            _sHtml = sw.ToString();
            // Relative image and stylesheet paths are pointed at the token's folders.
            _sHtml = _sHtml.Replace("Images/", _Token.sImagesDir);
            _sHtml = _sHtml.Replace("Css\\", _Token.sCssDir);
            webBrowser1.DocumentText = _sHtml;
            return _sHtml;
        }

        public void ddl_Change(string sId)
        {
            // Any filter change rebuilds the whole report with the current selections.
            ShowHtml();
        }

        public void Print()
        {
            if (bPosPrinter)
            {
                // With a POS printer the page is not printed here; the event carries
                // sPosPrintParams to its handlers.
                _Token.GeneralEvent.RaiseEvent("PosPrint", sPosPrintParams);
                return;
            }
            // Builds the page first if it was never shown.
            if (_sHtml.Length == 0) ShowHtml();
            try
            {
                // An alternate printer name longer than one character becomes the default printer
                // before printing.
                if (sAltPrn != null && sAltPrn.Length > 1) CMisc2.SetDefaultPrinter(sAltPrn);
                webBrowser1.Print();
            }
            catch (Exception ex)
            {
                // Print errors are logged and not shown to the user.
                CLogger.LogErr("frmSimpleHtml.Print " + sTitle, ex);
            }
        }

        public void bt_Click(string sId)
        {
            switch (sId)
            {
                case "btPrint":
                    Print();
                    break;
                case "btSend":
                    Send();
                    break;
                case "btXls":
                    // The saved file holds the page's HTML under the title, with an .xls
                    // extension, in DocsDir; its path is then shown.
                    string sFile = Path.Combine(_Token.DocsDir, sTitle + ".xls");
                    File.WriteAllText(sFile, _sHtml);
                    CMsg.Show(this, _Token, sFile, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    break;
                case "btOk":
                    DialogResult = DialogResult.OK;
                    break;
                case "btActions":
                    DialogResult = DialogResult.Retry;
                    break;
                case "btClose":
                    // A modal dialog closes by setting DialogResult; a form shown with Show needs
                    // Close, since setting DialogResult does not close it.
                    if (Modal) DialogResult = DialogResult.Cancel;
                    else Close();
                    break;
            }
        }

        /// <summary>Mails the page with the item's mail settings.</summary>
        private void Send()
        {
            // All mail settings are read for the token's mail item.
            short iMailItemId = _Token.iMailItemId;
            if (_sHtml.Length == 0) ShowHtml();
            int iSmtpPort = 0;
            // A missing or non-numeric port leaves 0.
            try { iSmtpPort = Convert.ToInt32(_mdb.GetParam(iMailItemId, "iSmtpPort")); } catch { }
            // The flags count as set only when their text is "true" in any case; a missing
            // parameter counts as false.
            eSendMailStatus_t eRc = CMailing.SendMail(_Token,
                (_mdb.GetParam(iMailItemId, "SendMailViaMidalia") ?? "").ToLower() == "true",
                _mdb.GetParam(iMailItemId, "SMTPServer") ?? "",
                _mdb.GetParam(iMailItemId, "sMailUsrName") ?? "",
                _mdb.GetParam(iMailItemId, "sMailPwd") ?? "",
                (_mdb.GetParam(iMailItemId, "bEnableSSL") ?? "").ToLower() == "true",
                iSmtpPort,
                _mdb.sEmailAdd(iMailItemId), _mdb.ItemName(iMailItemId, _Token.eLang),
                sEmailAdd, sEmailAdd, eForceLang, sTitle, _sHtml, "", "", "",
                eMailType_t.Unknown, sCC ?? "", _iEntityItemId, _iEntityId, false, null,
                (_mdb.GetParam("SendMailViaSupplier") ?? "").ToLower() == "true", "");
            // The mail status is raised as its integer value in text.
            _Token.GeneralEvent.RaiseEvent("SendMailRetVal", ((int)eRc).ToString());
        }
    }
}
