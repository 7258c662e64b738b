/*
 * Shows one restaurant table's bill as HTML inside an embedded browser, lets staff change its
 * lines, and posts the changes back to the stored invoice. LoadGui reads the invoice lines once
 * into two parallel lists: a working copy that the buttons change and an untouched snapshot.
 * RefreshItemsList renders the working copy through XSLT every time it changes. Page buttons call
 * bt_Click through window.external. On update, the two lists are compared into correction lines,
 * FillInvoice_Dellivery builds a delivery invoice from them, and the invoice is appended to the
 * table's existing invoice, with cancel reasons saved as line remarks.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Permissions;
using System.Text;
using System.Windows.Forms;
using EZdb;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Data;
using EldeTro;
using EZMisc;
using CalvoNix;
using CalvoNix.Forms;
using GalvaRix;
using GalvaRix.Invoice;

namespace GarbeZa.Forms
{
    /// <summary>
    /// The form is handed to the browser as ObjectForScripting, and that requires a COM-visible
    /// class. Its public methods (bt_Click, LoadGui) are what the page's rewritten handlers call.
    /// DialogResult tells the caller the outcome: OK after a successful post, Cancel on cancel, and
    /// Retry when a bill split is asked for.
    /// </summary>
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class RestBill : Form
    {
        /// <summary>
        /// Database access object, used for parameters, translations, messages and raw SQL queries
        /// all through the form.
        /// </summary>
        private CMdb _mdb;
        private CInfoToken _Token;
        /// <summary>
        /// Built with a null service in offline mode, because _Service is only created when the
        /// token is online.
        /// </summary>
        private CDBInterface _DBInterface;
        private CItem _Item;
        /// <summary>
        /// Key of the invoice shown. Together with the item's invoice item id, it selects the
        /// header and lines read in LoadGui.
        /// </summary>
        private int _iInvoiceInternalKey;
        private CWebService _Service;
        private CRestTable _Tbl;
        /// <summary>
        /// Index into _Tbl.Table_Info.Bills that gives the bill whose client id and invoice key are
        /// used when posting.
        /// </summary>
        private int _iBillIndex;
        /// <summary>
        /// Working list of bill rows that the buttons change; iFocusItemIndex on it marks the
        /// selected row.
        /// </summary>
        private CCashReg_Items _CashReg_Items;
        /// <summary>
        /// Snapshot of the rows as loaded. Index i here and index i in _CashReg_Items refer to the
        /// same invoice line, and rows at or past its Count were added in this session.
        /// </summary>
        private CCashReg_Items _CashReg_Items_Orig;
        /// <summary>
        /// Loaded lazily on the first add-item action, then reused for later adds.
        /// </summary>
        private CExtrasList _lstExtras;
        private short _iHPIndex;
        private short _iCashRegistrNo;
        /// <summary>
        /// Client used when the bill has no client id of its own. It stays 0 if the parameter
        /// cannot be read.
        /// </summary>
        private int _iWalkInCustomer;
        private CDeptsList _lstDepts;
        private System.ComponentModel.IContainer components;
        private WebBrowser webBrowser1;
        /// <summary>
        /// Replication watermark passed in by the caller. ReplInvoices moves it forward only after
        /// all three tables replicate.
        /// </summary>
        DateTime _dtLastReplInvoices_ServerTime = Convert.ToDateTime("2001-01-01");

        /// <summary>
        /// Only stores the context and resolves the item. The HTML and the data are loaded later,
        /// in RestBill_Load and LoadGui.
        /// </summary>
        public RestBill(CInfoToken a_Token, CMdb a_mdb, short a_iItemId, int a_iInvoiceInternalKey, CRestTable a_Tbl, int a_iBillIndex, DateTime a_dtLastReplInvoices_ServerTime)
        {
            InitializeComponent();
            _Token = a_Token;
            _mdb = a_mdb;
            // Online mode needs a web service for database access; offline mode leaves _Service
            // null.
            if (_Token.eAppMode == EldeTro.AppMode.OnLine) _Service = new CWebService(_Token);
            _DBInterface = new CDBInterface(_mdb, _Service);
            _Item = _mdb.GetItem(a_iItemId);
            _iInvoiceInternalKey = a_iInvoiceInternalKey;
            _Tbl = a_Tbl;
            _iBillIndex = a_iBillIndex;
            _dtLastReplInvoices_ServerTime = a_dtLastReplInvoices_ServerTime;
            // The designer sets right-to-left layout. It is switched off for every language other
            // than Hebrew.
            if (_Token.eLang != eLang_t.Heb)
            {
                this.RightToLeft = RightToLeft.No;
            }
            this.Text = _mdb.Translate(this.Text, _Token.eLang);
        }

        private void RestBill_Load(object sender, EventArgs e)
        {
            // Makes the public methods of this form callable from page script as
            // window.external.<method>.
            webBrowser1.ObjectForScripting = this;

            // Load last layout
            try
            {
                // The saved value has the form "width,height,left,top", as written by
                // RestBill_ResizeEnd. If it is missing or malformed, the empty catch keeps the
                // designer size and position.
                string[] aSz = _mdb.GetParam(Name + "Size").Split(new char[] { Convert.ToChar(",") });
                Height = Convert.ToInt32(aSz[1]);
                Width = Convert.ToInt32(aSz[0]);
                Left = Convert.ToInt32(aSz[2]);
                Top = Convert.ToInt32(aSz[3]);
            }
            catch { }


            // The page template comes back translated. The replacements below bind its inline
            // handlers to this form and point its image and CSS paths at the token's folders.
            string sHtml = CWasMisc.InnerHTML("RestBill.htm", _mdb, _Token, _Token.eLang);
            // Each plain handler call is turned into a window.external call, so a click such as
            // bt_Click("btUpdate") reaches the C# bt_Click of this form.
            sHtml = sHtml.Replace("bt_Click(this.id)", "window.external.bt_Click(this.id)");
            sHtml = sHtml.Replace("On_Click(", "window.external.On_Click(");
            sHtml = sHtml.Replace("On_Activate", "window.external.On_Activate");
            sHtml = sHtml.Replace("OnBlur(", "window.external.OnBlur(");
            // Note that ddl_Change in the template is mapped to a ddlChange method on the form.
            sHtml = sHtml.Replace("ddl_Change(this.id)", "window.external.ddlChange(this.id)");
            sHtml = sHtml.Replace("Images/", _Token.sImagesDir);
            sHtml = sHtml.Replace("Css\\", _Token.sCssDir);
            sHtml = sHtml.Replace("Default.css", "Hotel.css");
            sHtml = sHtml.Replace("On_KeyDown(this.id)", "window.external.On_KeyDown(this.id)");
            webBrowser1.DocumentText = sHtml;
            // LoadGui needs the page's elements, so it waits until the document has finished
            // loading.
            webBrowser1.DocumentCompleted += webBrowser1_DocumentCompleted;
        }

        /// <summary>
        /// Runs each time the browser finishes a document. LoadGui reads the database only on the
        /// first call and only redraws after that.
        /// </summary>
        private void webBrowser1_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            LoadGui();
        }

        /// <summary>
        /// Draws the working list as HTML into the page's "Content" element, then updates the
        /// totals cells. It is called after every change to _CashReg_Items so the page always
        /// matches the list.
        /// </summary>
        private void RefreshItemsList()
        {
            this.Cursor = Cursors.WaitCursor;
            // The XML produced from the current rows is the input of the XSLT transform.
            string sXml = _CashReg_Items.sSML(_Token);
            webBrowser1.ScrollBarsEnabled = false;
            StringWriter sw = new StringWriter(new StringBuilder());
            XmlDataDocument xDoc = new XmlDataDocument();
            xDoc.LoadXml(sXml);

            // An empty list serializes to just "<root />". Any longer text means there are rows,
            // so a pop-up message that may still be shown is hidden.
            if (sXml.Length > "<root />".Length)
            {
                try
                {
                    HtmlElement obj = webBrowser1.Document.GetElementById("divPopMsg");
                    // The page script's Hide function is called with the pop-up element's id.
                    // Script errors are swallowed so drawing goes on.
                    if (obj != null) webBrowser1.Document.InvokeScript("Hide", new String[] { obj.Id });
                }
                catch { }
            }

            XslCompiledTransform xslt = new XslCompiledTransform();
            // If loading or running the stylesheet fails, the error is logged together with the
            // XML, and whatever was written to sw, possibly nothing, is still placed in the page.
            try
            {
                xslt.Load(XslFactory.XmlXslPath(_Token, _mdb, _Token.eLang, "CashRegister_ItemsList.xsl"));
                xslt.Transform(xDoc, null, sw);
            }
            catch (Exception ex1)
            {
                CLogger.LogErr("Cash.RefreshItemsList: sXml=" + sXml, ex1);
            }

            StringBuilder sb = sw.GetStringBuilder();
            // The stylesheet output refers to images and click handlers the same way the template
            // does, so the same rewrites are applied, covering both slash styles of the image
            // path.
            sb.Replace("Images\\", _Token.sImagesDir);
            sb.Replace("Images/", _Token.sImagesDir);
            sb.Replace("bt_Click", "window.external.bt_Click");
            sb.Replace("bt_DblClick", "window.external.bt_DblClick");

            string sHtml = sb.ToString();
            HtmlElement elItems = webBrowser1.Document.GetElementById("Content");
            elItems.InnerHtml = sHtml;

            // A negative focus index means no row is selected. Otherwise the cell with id
            // "Col0;<index>" is scrolled into view, for example "Col0;3" for the fourth row.
            if (_CashReg_Items.iFocusItemIndex >= 0)
            {
                HtmlElement el;
                el = webBrowser1.Document.GetElementById("Col0;" + _CashReg_Items.iFocusItemIndex.ToString());
                el.ScrollIntoView(false);
            }

            // cTotal is shown with two decimals ("N2"), so 1234.5 appears as 1,234.50 in the
            // current culture. iTotal is shown as a plain integer.
            webBrowser1.Document.GetElementById("tdcTotal").InnerHtml = _CashReg_Items.cTotal.ToString("N2");
            webBrowser1.Document.GetElementById("tdiTotal").InnerHtml = _CashReg_Items.iTotal.ToString();

            this.Cursor = Cursors.Hand;
        }

        /// <summary>
        /// Loads the bill from the database on the first call only, sets the table caption, and
        /// redraws the rows. Later calls only redraw, which keeps the changes made so far.
        /// </summary>
        public void LoadGui()
        {
            if (_CashReg_Items == null)
            {
                _CashReg_Items = new CCashReg_Items();
                _CashReg_Items_Orig = new CCashReg_Items();
                string sSql;

                // The "Restaurant" query text holds several SQL statements joined by "~". The
                // sixth one (index 5) reads the invoice lines; its @iItemId and
                // @iInvoiceInternalKey placeholders are replaced with numbers.
                string sSqlForm = _mdb.SQLQuery("Restaurant");
                string[] asSQL = sSqlForm.Split(new char[] { Convert.ToChar("~") });
                sSql = asSQL[5];
                sSql = sSql.Replace("@iItemId", _Item.iInvoiceItemId.ToString());
                sSql = sSql.Replace("@iInvoiceInternalKey", _iInvoiceInternalKey.ToString());

                DataSet ds = _mdb.ds(sSql);
                DataView dv = ds.Tables[0].DefaultView;
                // Rows are ordered by line id, so both lists built below have the same order
                // across loads, and the index-by-index comparison in btUpdate depends on that.
                dv.Sort = "iLineId";
                ArrayList lst = new ArrayList();
                for (int i = 0; i < dv.Count; i++)
                {
                    DataRowView dr = dv[i];
                    // Lines with quantity 0 are left out of both lists. This keeps the two lists
                    // the same length and aligned.
                    if (Convert.ToInt16(dr["iQty"]) == 0)
                    {
                        continue;
                    }
                    CCashRegItem cri = new CCashRegItem();
                    cri.sDesc = dr["sDesc"].ToString();
                    cri.iExtraId = Convert.ToInt16(dr["iItemInternalKey"]);
                    cri.iQty = Convert.ToInt16(dr["iQty"]);
                    cri.cUnitPrice = Convert.ToDecimal(dr["cUnitPrice"]);
                    cri.cDiscountPercent = Convert.ToDecimal(dr["cDiscountPercent"]);
                    bool bIsCoupon = false;
                    // If the query returns no usable iRefType, the conversion throws and the row
                    // is treated as an ordinary line, not a coupon.
                    try
                    {
                        bIsCoupon = ((int)eRefType_t.Coupon == Convert.ToInt32(dr["iRefType"]));
                    }
                    catch { }
                    if (bIsCoupon)
                    {
                        // For coupon lines, iRefId holds the coupon id and iRefId2 the coupon
                        // number. Only the working list keeps them.
                        cri.iCouponId = Convert.ToInt16(dr["iRefId"]);
                        cri.sCouponNo = dr["iRefId2"].ToString();
                    }
                    _CashReg_Items.lst.Add(cri);
                }

                // Second pass over the same rows to build the snapshot. It uses separate objects,
                // so changes in the working list never reach the original values used for
                // comparison.
                for (int i = 0; i < dv.Count; i++)
                {
                    DataRowView dr = dv[i];

                    if (Convert.ToInt16(dr["iQty"]) == 0)
                    {
                        continue;
                    }
                    CCashRegItem cri = new CCashRegItem();
                    cri.iExtraId = Convert.ToInt16(dr["iItemInternalKey"]);
                    cri.iQty = Convert.ToInt16(dr["iQty"]);
                    cri.sDesc = dr["sDesc"].ToString();
                    cri.cUnitPrice = Convert.ToDecimal(dr["cUnitPrice"]);
                    cri.cDiscountPercent = Convert.ToDecimal(dr["cDiscountPercent"]);
                    _CashReg_Items_Orig.lst.Add(cri);
                }


                // The first header row gives the tax-identity index and the cash register number.
                // The register number is later written onto the posted invoice.
                sSql = string.Format("select iHPIndex, iCashRegistrNo from InvoiceHeader where iItemId = {0} and iInvoiceInternalKey = {1}",
                    _Item.iInvoiceItemId,
                    _iInvoiceInternalKey);
                ds = _mdb.ds(sSql);
                _iHPIndex = Convert.ToInt16(ds.Tables[0].Rows[0]["iHPIndex"]);
                _iCashRegistrNo = Convert.ToInt16(ds.Tables[0].Rows[0]["iCashRegistrNo"]);

                try
                {
                    // If the walk-in customer parameter cannot be read, _iWalkInCustomer stays 0.
                    _iWalkInCustomer = Convert.ToInt32(_mdb.GetParam(_Item.iItemId, "iWalkInCustomer"));
                }
                catch { }


            }
            // Runs on every LoadGui call, so the caption is restored whenever the document is
            // reloaded.
            webBrowser1.Document.GetElementById("lblCurrTable").InnerHtml = _mdb.Translate("table", _Token.eLang) + ": " + _Tbl.sTableName;
            RefreshItemsList();
        }




        /// <summary>
        /// Entry point for every button and row click on the page. sId is a command name,
        /// optionally followed by ";" and an argument, for example "Row;3". Each case changes
        /// _CashReg_Items and redraws, or sets DialogResult to close the form.
        /// </summary>
        public void bt_Click(string sId)
        {
            _Token.MarkSystemClicked();

            string[] split1 = sId.Split(new char[] { Convert.ToChar(";") });
            // Any earlier hint such as "select a row" is cleared before the new command runs.
            webBrowser1.Document.GetElementById("lblRemark").InnerHtml = "";

            int i;
            switch (split1[0])
            {
                // Selecting a row only moves the focus index and redraws. The row-based commands
                // below act on the row selected here.
                case "Row":
                    i = Convert.ToInt32(split1[1]);
                    _CashReg_Items.iFocusItemIndex = i;
                    RefreshItemsList();
                    break;
                case "btCalculator":
                    DlgCalculator dlg = new DlgCalculator(eDlgDigits_t.Calculator);
                    dlg.ShowDialog(this);
                    break;
                // Setting DialogResult closes the modal form, and no changes are posted.
                case "btCancel":
                    DialogResult = DialogResult.Cancel;
                    break;
                case "btBrintBill":
                    int iInvoiceInternalKey = _iInvoiceInternalKey;
                    CTableBill bill = (CTableBill)_Tbl.Table_Info.Bills[_iBillIndex];
                    int iInvoiceId = bill.iInvoiceId;
                    int iClientId = bill.iClientId;

                    CItem invoiceHeadItem = _Token.GetItem(_Item.iItemId);
                    string sSql = string.Format("select * from InvoiceLines where iItemId = {0} and iInvoiceInternalKey = {1}", invoiceHeadItem.iInvoiceItemId, iInvoiceInternalKey);
                    DataSet ds;
                    ds = _mdb.ds(sSql);

                    ArrayList arrInvoiceRows = new ArrayList();
                    CCashRegItem criLine = null;
                    DataRow drRow;
                    for (int iRow = 0; iRow < ds.Tables[0].Rows.Count; iRow++)
                    {
                        drRow = ds.Tables[0].Rows[iRow];
                        criLine = new CCashRegItem();
                        criLine.iExtraId = Convert.ToInt16(drRow["iItemInternalKey"]);
                        criLine.iQty = Convert.ToInt16(drRow["iQty"]);
                        criLine.sDesc = drRow["sDesc"].ToString();
                        criLine.cUnitPrice = Convert.ToDecimal(drRow["cUnitPrice"]);
                        decimal dLineDiscount = Convert.ToDecimal(drRow["cDiscount"]);
                        if (dLineDiscount != 0)
                        {
                            criLine.cDiscountPercent = Math.Abs(100 * dLineDiscount / criLine.cUnitPrice);
                        }
                        arrInvoiceRows.Add(criLine);
                    }


                    sSql = string.Format("select iHPIndex, iCashRegistrNo from InvoiceHeader where iItemId = {0} and iInvoiceInternalKey = {1}", invoiceHeadItem.iInvoiceItemId, iInvoiceInternalKey);
                    ds = _mdb.ds(sSql);
                    Int16 iHPIndex = Convert.ToInt16(ds.Tables[0].Rows[0]["iHPIndex"]);
                    Int16 iCashRegistrNo = Convert.ToInt16(ds.Tables[0].Rows[0]["iCashRegistrNo"]);

                    return;
                case "btQtyIncrement":
                    // The row-based commands below all need a selected row. Without one they show
                    // a translated "select a row" hint and stop.
                    CCashRegItem cashRegItem = _CashReg_Items.GetSelecterItem;
                    if (cashRegItem == null)
                    {
                        webBrowser1.Document.GetElementById("lblRemark").InnerHtml = _mdb.Translate("select a row", _Token.eLang);
                        return;
                    }
                    // A row with zero price and a positive quantity is locked: increment, price
                    // change and discount leave it as it is. Decrement also leaves it, unless it
                    // is a coupon.
                    if (cashRegItem.cPrice == decimal.Zero && cashRegItem.iQty > 0)
                    {
                        break;
                    }

                    _CashReg_Items.SetItem_IncrementiQty();
                    RefreshItemsList();
                    break;
                case "btQtyDecrement":
                    cashRegItem = _CashReg_Items.GetSelecterItem;
                    if (cashRegItem == null)
                    {
                        webBrowser1.Document.GetElementById("lblRemark").InnerHtml = _mdb.Translate("select a row", _Token.eLang);
                        return;
                    }
                    if (cashRegItem.cPrice == decimal.Zero && cashRegItem.iQty > 0 && !cashRegItem.bCoupon)
                    {
                        break;
                    }
                    // The list of cancel reasons offered to the user: canceled, returned, or
                    // other, each keyed by its enum value.
                    ArrayList lst = new ArrayList();
                    CListItem li;

                    li = new CListItem();
                    li.sKey = Convert.ToInt32(eRestCanceledDishReasonId_t.Canceled).ToString();
                    li.sText = _mdb.Translate(eRestCanceledDishReasonId_t.Canceled.ToString(), _Token.eLang);
                    lst.Add(li);

                    li = new CListItem();
                    li.sKey = Convert.ToInt32(eRestCanceledDishReasonId_t.Returns).ToString();
                    li.sText = _mdb.Translate(eRestCanceledDishReasonId_t.Returns.ToString(), _Token.eLang);
                    lst.Add(li);

                    li = new CListItem();
                    li.sKey = Convert.ToInt32(eRestCanceledDishReasonId_t.Other).ToString();
                    li.sText = _mdb.Translate(eRestCanceledDishReasonId_t.Other.ToString(), _Token.eLang);
                    lst.Add(li);

                    Point pnt = Cursor.Position;
                    // The reason picker opens five pixels up and left of the mouse pointer, so it
                    // appears under the finger on a touch screen.
                    DlgTouchScreen_SelectItemFromList dlg3 = new DlgTouchScreen_SelectItemFromList(_Token, _mdb, pnt.X - 5, pnt.Y - 5);
                    dlg3.sCaption = _mdb.Translate("select", _Token.eLang) + " " + _mdb.Translate("reason", _Token.eLang);
                    dlg3.Lst = lst;
                    dlg3.ShowDialog(this);
                    // -1 stands for no choice. If the picker is not confirmed, the quantity is not
                    // changed at all.
                    short iCancelReasonId = -1;
                    string sReason = "";
                    if (dlg3.DialogResult == DialogResult.OK)
                    {
                        iCancelReasonId = Convert.ToInt16(((CListItem)dlg3.RetVal).sKey);
                    }

                    if (iCancelReasonId >= 0)
                    {
                        // For every reason key other than 2, free text is also asked for. If that
                        // keyboard dialog is closed without OK, the reason text stays empty but
                        // the decrement still happens.
                        if (iCancelReasonId != 2)
                        {
                            DlgKeyboard dlgKeyboard = new DlgKeyboard(_Token);
                            dlgKeyboard.ShowDialog(this);
                            if (dlgKeyboard.DialogResult == DialogResult.OK)
                            {
                                sReason = dlgKeyboard.sResult;
                            }
                        }
                        // The decrement records the reason on the row. In btUpdate a non-empty
                        // reason text later becomes a remark on the posted invoice line.
                        _CashReg_Items.SetItem_DecrementiQty((eRestCanceledDishReasonId_t)iCancelReasonId, sReason);
                        RefreshItemsList();
                    }
                    break;
                case "btChangeUnitPrice":
                    cashRegItem = _CashReg_Items.GetSelecterItem;
                    if (cashRegItem == null)
                    {
                        webBrowser1.Document.GetElementById("lblRemark").InnerHtml = _mdb.Translate("select a row", _Token.eLang);
                        return;
                    }
                    if (cashRegItem.cPrice == decimal.Zero && cashRegItem.iQty > 0)
                    {
                        break;
                    }
                    // The new price comes from a decimal calculator. Closing it without OK leaves
                    // the row as it is.
                    decimal dUnitPrice = new decimal();
                    DlgCalculator dlg1 = new DlgCalculator(eDlgDigits_t.Decimal);
                    dlg1.ShowDialog(this);
                    if (dlg1.DialogResult != System.Windows.Forms.DialogResult.OK)
                    {
                        break;
                    }
                    dUnitPrice = dlg1.dResult;
                    // A zero price is refused (message 373) for rows that came from the database,
                    // that is, index below the snapshot count. Rows added in this session may be
                    // set to zero.
                    if (dUnitPrice == decimal.Zero && _CashReg_Items.iFocusItemIndex < _CashReg_Items_Orig.lst.Count)
                    {
                        CMsg.Show(_Token, _mdb.Msg(373, _Token.eLang), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
                        return;
                    }

                    _CashReg_Items.SetItem_cUnitPrice(dUnitPrice);
                    RefreshItemsList();
                    break;
                case "btDiscount":
                    cashRegItem = _CashReg_Items.GetSelecterItem;
                    if (cashRegItem == null)
                    {
                        webBrowser1.Document.GetElementById("lblRemark").InnerHtml = _mdb.Translate("select a row", _Token.eLang);
                        return;
                    }
                    if (cashRegItem.cPrice == decimal.Zero && cashRegItem.iQty > 0)
                    {
                        break;
                    }
                    decimal dDiscount = new decimal();
                    // Finds the value the calculator opens with: the selected row's own discount
                    // if it has one, otherwise the row just above it if that row has a discount.
                    // For example, with row 4 selected, no discount on it, and 10 on row 3, the
                    // calculator opens at 10.
                    cashRegItem = null;
                    if (_CashReg_Items.GetSelecterItem.cDiscountPercent > decimal.Zero)
                    {
                        cashRegItem = _CashReg_Items.GetSelecterItem;
                    }
                    else if (_CashReg_Items.iFocusItemIndex > 0)
                    {
                        cashRegItem = _CashReg_Items.lst[_CashReg_Items.iFocusItemIndex - 1];
                    }
                    dlg1 = new DlgCalculator(eDlgDigits_t.Decimal);
                    if (cashRegItem != null && cashRegItem.cDiscountPercent > decimal.Zero)
                    {
                        dlg1.cInitAmount = cashRegItem.cDiscountPercent;
                    }
                    dlg1.ShowDialog(this);
                    if (dlg1.DialogResult != System.Windows.Forms.DialogResult.OK)
                    {
                        break;
                    }
                    dDiscount = dlg1.dResult;
                    // The new percentage goes on the selected row, which is marked as a discount.
                    // The keyboard dialog then gives optional free text, stored as the reason and
                    // later posted as a line remark.
                    _CashReg_Items.SetItem_cDiscountPercent(dDiscount);
                    cashRegItem = _CashReg_Items.GetSelecterItem;
                    cashRegItem.eCanceledReason = eRestCanceledDishReasonId_t.Discount;
                    DlgKeyboard dlgKeyboard1 = new DlgKeyboard(_Token);
                    dlgKeyboard1.ShowDialog(this);
                    if (dlgKeyboard1.DialogResult == DialogResult.OK)
                    {
                        cashRegItem.sCancelledReaseon = dlgKeyboard1.sResult;
                    }
                    RefreshItemsList();
                    break;
                case "btCreditLine":
                    if (_CashReg_Items.GetSelecterItem == null)
                    {
                        webBrowser1.Document.GetElementById("lblRemark").InnerHtml = _mdb.Translate("select a row", _Token.eLang);
                        return;
                    }
                    // Only rows added in this session, at or past the snapshot count, can be
                    // turned into credit lines. Rows already on the invoice get message 375.
                    if (_CashReg_Items.iFocusItemIndex < _CashReg_Items_Orig.lst.Count)
                    {
                        CMsg.Show(_Token, _mdb.Msg(375, _Token.eLang), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
                        return;
                    }
                    _CashReg_Items.SetItem_AsCredit();
                    RefreshItemsList();
                    break;
                // One percentage and one reason text are applied to every row with a positive
                // quantity and a positive unit price. The focus index is moved to each row in turn
                // because SetItem_cDiscountPercent acts on the selected row, so the last row stays
                // selected afterwards.
                case "btBulkDiscount":
                    decimal dDef = new decimal();
                    DlgCalculator calc = new DlgCalculator(eDlgDigits_t.Decimal);
                    calc.ShowDialog(this);
                    if (calc.DialogResult != System.Windows.Forms.DialogResult.OK)
                    {
                        break;
                    }
                    dDef = calc.dResult;
                    string sReason2 = "";
                    DlgKeyboard dlgKeyboard2 = new DlgKeyboard(_Token);
                    dlgKeyboard2.ShowDialog(this);
                    if (dlgKeyboard2.DialogResult == DialogResult.OK)
                    {
                        sReason2 = dlgKeyboard2.sResult;
                    }
                    for (int j = 0; j < _CashReg_Items.lst.Count; j++)
                    {
                        _CashReg_Items.iFocusItemIndex = j;
                        CCashRegItem cri2 = _CashReg_Items.GetSelecterItem;
                        if (cri2.iQty > 0 && cri2.cUnitPrice > decimal.Zero)
                        {
                            _CashReg_Items.SetItem_cDiscountPercent(dDef);
                            cri2.eCanceledReason = eRestCanceledDishReasonId_t.Discount;
                            cri2.sCancelledReaseon = sReason2;
                        }
                    }
                    RefreshItemsList();
                    break;
                case "btUpdate":
                    // Becomes true once the lines are in the existing invoice. After that point an
                    // exception still closes the form with OK.
                    bool bLinesPosted = false;
                    try
                    {
                        ArrayList lstItems = new ArrayList();
                        CCashRegItem cri, cri_Orig, cri2;
                        // Each loaded row is compared with its current row at the same index. A
                        // quantity-only change gives one difference line. For example, 3 at load
                        // and 1 now gives a line of -2 that carries the cancel reason and the
                        // coupon data.
                        for (i = 0; i < _CashReg_Items_Orig.lst.Count; i++)
                        {
                            cri = (CCashRegItem)_CashReg_Items_Orig.lst[i];
                            cri2 = (CCashRegItem)_CashReg_Items.lst[i];
                            if (cri.iQty != cri2.iQty && (cri.cUnitPrice == cri2.cUnitPrice && cri.cDiscountPercent == cri2.cDiscountPercent))
                            {
                                cri_Orig = new CCashRegItem();
                                cri_Orig.iExtraId = cri.iExtraId;
                                cri_Orig.iQty = Convert.ToInt16(cri2.iQty - cri.iQty);
                                cri_Orig.sDesc = cri.sDesc;
                                cri_Orig.cUnitPrice = cri.cUnitPrice;
                                cri_Orig.cDiscountPercent = cri.cDiscountPercent;
                                cri_Orig.eCanceledReason = cri2.eCanceledReason;
                                cri_Orig.sCancelledReaseon = cri2.sCancelledReaseon;
                                cri_Orig.iCouponId = cri2.iCouponId;
                                cri_Orig.sCouponNo = cri2.sCouponNo;
                                lstItems.Add(cri_Orig);
                            }
                            else if (cri.cUnitPrice != cri2.cUnitPrice || cri.cDiscountPercent != cri2.cDiscountPercent)
                            {
                                cri_Orig = new CCashRegItem();
                                cri_Orig.iExtraId = cri.iExtraId;
                                cri_Orig.iQty = Convert.ToInt16(-1 * cri.iQty);
                                cri_Orig.sDesc = cri.sDesc;
                                cri_Orig.cUnitPrice = cri.cUnitPrice;
                                cri_Orig.cDiscountPercent = cri.cDiscountPercent;
                                lstItems.Add(cri_Orig);

                                cri_Orig = new CCashRegItem();
                                cri_Orig.iExtraId = cri2.iExtraId;
                                cri_Orig.iQty = cri2.iQty;
                                cri_Orig.sDesc = cri2.sDesc;
                                cri_Orig.cUnitPrice = cri2.cUnitPrice;
                                cri_Orig.eCanceledReason = cri2.eCanceledReason;
                                cri_Orig.sCancelledReaseon = cri2.sCancelledReaseon;
                                cri_Orig.iCouponId = cri2.iCouponId;
                                cri_Orig.sCouponNo = cri2.sCouponNo;
                                cri_Orig.cDiscountPercent = cri2.cDiscountPercent;
                                lstItems.Add(cri_Orig);
                            }
                        }

                        // Rows past the snapshot were added in this session and are posted as they
                        // are. Rows with no change produce nothing, so an unchanged bill leaves
                        // lstItems empty and the form stays open.
                        for (int j = _CashReg_Items_Orig.lst.Count; j < _CashReg_Items.lst.Count; j++)
                        {
                            cri2 = (CCashRegItem)_CashReg_Items.lst[j];
                            cri_Orig = new CCashRegItem();
                            cri_Orig.iExtraId = cri2.iExtraId;
                            cri_Orig.iQty = cri2.iQty;
                            cri_Orig.sDesc = cri2.sDesc;
                            cri_Orig.cUnitPrice = cri2.cUnitPrice;
                            cri_Orig.cDiscountPercent = cri2.cDiscountPercent;
                            lstItems.Add(cri_Orig);
                        }
                        if (lstItems.Count > 0)
                        {
                            BCInvoice Invoice;
                            // Offline and online modes use different invoice classes. The online
                            // one needs the web service, which is created here if the constructor
                            // did not create it.
                            if (_Token.eAppMode == EldeTro.AppMode.OffLine)
                            {
                                Invoice = new CInvoiceOffLine(_Token, _mdb);
                            }
                            else
                            {
                                Invoice = new CInvoiceOnLine(_Token, _mdb);
                                if (_Service == null) _Service = new CWebService(_Token);
                                ((CInvoiceOnLine)Invoice).Service = _Service;
                            }
                            // The corrections are built as a delivery invoice and then merged into
                            // the existing invoice, not saved as a document of their own.
                            Invoice.InvoiceType = eInvoiceType_t.Delivery;
                            string sErrMsg = "";
                            bool bOk;
                            try
                            {
                                bOk = FillInvoice_Dellivery(_Item, ref Invoice, ((CTableBill)_Tbl.Table_Info.Bills[_iBillIndex]).iClientId, lstItems, _Tbl.Table_Info, ref sErrMsg);
                            }
                            catch (Exception ex1)
                            {
                                bOk = false;
                                sErrMsg = sErrMsg + "OnCall FillInvoice_Dellivery, " + ex1.Message;
                            }
                            if (bOk == false)
                            {
                                CMsg.Show(_Token, "RestBill.FillInvoice_Dellivery - Failed \n" + sErrMsg, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                                CLogger.LogErr("RestBill.FillInvoice_Dellivery - Failed \n" + sErrMsg);
                            }


                            // InsertInvoice InTO ExistsInvoice
                            // update invoice internal Key
                            if (bOk == true)
                            {
                                // Points the new invoice at the bill's existing invoice key, so
                                // DBInsert_ToExistsInvoice adds the lines to it.
                                Invoice.iInvoiceInternalKey = ((CTableBill)_Tbl.Table_Info.Bills[_iBillIndex]).iInvoiceInternalKey;
                                bOk = Invoice.DBInsert_ToExistsInvoice(_Item);
                                bLinesPosted = bOk;
                                if (bOk == false)
                                {
                                    CMsg.Show(_Token, "Invoice.DBInsert_ToExistsInvoice - Failed \n" + sErrMsg, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                                    CLogger.LogErr("Invoice.DBInsert_ToExistsInvoice - Failed \n" + sErrMsg);
                                }
                                if (bOk == true)
                                {
                                    bool bIsCancel = false;
                                    // Checks whether any posted line carries a reason text. Only
                                    // then is replication run and the remarks written.
                                    for (int j = 0; bIsCancel == false && j < lstItems.Count; j++)
                                    {
                                        cri_Orig = (CCashRegItem)lstItems[j];
                                        bIsCancel = (cri_Orig.sCancelledReaseon.Length > 0);
                                    }
                                    if (bIsCancel)
                                    {
                                        if (_Token.eAppMode == AppMode.OnLine)
                                        {
                                            // In online mode the invoice tables are replicated
                                            // first, so the local InvoiceLines query below can see
                                            // the lines just inserted.
                                            ReplInvoices();
                                        }
                                        // get last added item
                                        sSql = string.Format("select * from InvoiceLines where iItemId = {0} and iInvoiceInternalKey = {1} order by iLineId", Invoice.iItemId, Invoice.iInvoiceInternalKey);
                                        ds = _mdb.ds(sSql);
                                        int iLastRow = ds.Tables[0].Rows.Count - 1;



                                        // Walks the posted items from last to first while walking
                                        // back from the last invoice line, one step each. Item k
                                        // is paired with the k-th line from the end. The row
                                        // counter moves back for every item, with or without a
                                        // reason.
                                        for (int j = lstItems.Count; j > 0; j--)
                                        {
                                            cri_Orig = (CCashRegItem)lstItems[j - 1];
                                            if (cri_Orig.sCancelledReaseon.Length > 0)
                                            {
                                                int iLineId = Convert.ToInt32(ds.Tables[0].Rows[iLastRow]["iLineId"]);
                                                if (iLineId > 0)
                                                {
                                                    // The remark refers to the invoice line by its line
                                                    // id and stores the reason text the user typed.
                                                    CtblRemarkLine rl = new CtblRemarkLine((BCDBInterface)_DBInterface);
                                                    rl.etblTextRefType = etblTextRefType_t.InvoiceLine;
                                                    rl.iItemId = Invoice.iItemId;
                                                    rl.iRefId = iLineId;
                                                    rl.sRemark = cri_Orig.sCancelledReaseon;
                                                    rl.InsUpd();
                                                }
                                            }
                                            iLastRow--;
                                        }
                                    }
                                }
                            }
                            if (bOk)
                            {
                                // OK is only set when the whole update succeeded. On any failure
                                // the form stays open, so the user sees the error and can try
                                // again.
                                DialogResult = DialogResult.OK;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        CLogger.LogErr("RestBill.btUpdate", ex);
                        CMsg.Show(_Token, "RestBill.btUpdate - Failed \n" + ex.Message, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                        // The lines are already on the invoice, so the form closes and they are
                        // not posted a second time.
                        if (bLinesPosted)
                        {
                            DialogResult = DialogResult.OK;
                        }
                    }
                    break;
                case "btAddItems":
                    ArrayList lstGoups = new ArrayList();
                    // The item picker is limited to the catalog branch of the item tree.
                    lstGoups.Add((int)EldeTro.eTreeNodeId_t.Container_Catalog);

                    Dlg_SelectItem dlg4 = new Dlg_SelectItem(_Token, _mdb, lstGoups, _lstDepts, _lstExtras);
                    dlg4.bShowNotNowCancel = true;
                    dlg4.ShowDialog(this);
                    if (dlg4.DialogResult != System.Windows.Forms.DialogResult.OK) break;

                    if (_lstExtras == null)
                    {
                        _lstExtras = new CExtrasList(_DBInterface);
                        _lstExtras.LoadFromDB(_Item.iItemId, _Token.eLang);
                    }

                    // The picked item is looked up among the extras to get its description and its
                    // price for today, with the token's weekend days deciding weekend prices.
                    CExtra extra = _lstExtras.GetExtraBy_iExtraId((int)dlg4.RetValItem.iExtraId);
                    CCashRegItem cri3 = new CCashRegItem();
                    cri3.iExtraId = extra.iExtraId;
                    cri3.iQty = 1;
                    cri3.cUnitPrice = extra.GetPrice(0, 0, System.DateTime.Now, _Token.Item.iWeekendDays_Extras);
                    cri3.sDesc = extra.sDesc;
                    // The new row goes to the end of the working list, past the snapshot. btUpdate
                    // therefore posts it as a new line, and btCreditLine may credit it.
                    _CashReg_Items.lst.Add(cri3);
                    RefreshItemsList();
                    break;
                case "btSplitBill":
                    // Retry tells the caller to open its bill-splitting flow. Nothing changed here
                    // is posted.
                    DialogResult = System.Windows.Forms.DialogResult.Retry;
                    break;
            }
        }

        /// <summary>
        /// Copies invoice data from the server into the local database after a change in online
        /// mode. It returns false as soon as the server time cannot be read or a table fails to
        /// replicate.
        /// </summary>
        private bool ReplInvoices()
        {
            bool bOk = true;
            if (_Token.eAppMode == AppMode.OnLine)
            {
                // Filled in by the web service call below. The starting value only matters if the
                // call fails.
                DateTime dtServerTime = Convert.ToDateTime("2001-01-01");
                bOk = _Service.Now(ref dtServerTime);
                if (bOk)
                {
                    // If the stored watermark is more than a month older than local time, it is
                    // replaced by server time minus two hours. Without this the replication would
                    // cover a very long period.
                    if (_dtLastReplInvoices_ServerTime < System.DateTime.Now.AddMonths(-1))
                        _dtLastReplInvoices_ServerTime = dtServerTime.AddHours(-2);

                    // The tables are replicated in this order: headers, then lines, then tenders.
                    // Each step runs only if the one before it succeeded. A row count of zero or
                    // more counts as success.
                    bOk = CDoRepl.ReplOneTbl_OnDiferentThread_WithRowCount(_Token, "InvoiceHeader", _dtLastReplInvoices_ServerTime, 0) >= 0;
                    if (bOk)
                    {
                        bOk = CDoRepl.ReplOneTbl_OnDiferentThread_WithRowCount(_Token, "InvoiceLines", _dtLastReplInvoices_ServerTime, 0) >= 0;
                    }
                    if (bOk)
                    {
                        bOk = CDoRepl.ReplOneTbl_OnDiferentThread_WithRowCount(_Token, "InvoiceTender", _dtLastReplInvoices_ServerTime, 0) >= 0;
                    }
                    if (bOk)
                    {
                        // The watermark moves to the server time read before replication started,
                        // so changes made during the run are picked up next time.
                        _dtLastReplInvoices_ServerTime = dtServerTime;
                    }
                }
            }
            return bOk;
        }

        /// <summary>
        /// Fills the header and lines of the delivery invoice from the correction rows. It returns
        /// false with a message in sErrMsg when a required tax detail is missing or any step
        /// throws. Until then sErrMsg collects a trail of the values read, which ends up in the
        /// failure message shown to the user.
        /// </summary>
        private bool FillInvoice_Dellivery(CItem Item, ref BCInvoice Invoice, int a_iClientId, ArrayList lstItems, CTable_Info a_Tbl, ref string sErrMsg)
        {
            bool bOk = true;

            string sHPNumber = "";
            string sInvoiceBusinessName = "";
            Int16 iHPIndex = 0;
            // Starting VAT percent. The cVat parameter read below replaces it, and if that
            // parameter cannot be parsed it becomes 0.
            decimal cVat = 18;

            sErrMsg = "Start, ";
            try
            {
                sErrMsg = sErrMsg + "_mdb: " + (_mdb == null ? "null" : "ok") + ", ";
                sErrMsg = sErrMsg + "Invoice: " + (Invoice == null ? "null" : "ok") + ", ";

                Invoice.iCashRegistrNo = _iCashRegistrNo;
                Invoice.eAttribution = eAttribution_t.NotSet;
                iHPIndex = 0;
                // The index picks which set of tax-identity parameters is used. For example, an
                // index of 2 reads "sHPNumber2" and "InvoiceBusinessName2", while 0 reads the
                // names with no suffix.
                try { iHPIndex = Convert.ToInt16(_mdb.GetParam(Item.iInvoiceItemId, "iHPIndex")); }
                catch { }
                sErrMsg = sErrMsg + "iHPIndex: " + iHPIndex.ToString() + ", ";

                if (sHPNumber == null || sHPNumber.Length == 0)
                {
                    sHPNumber = _mdb.GetParam(Item.iInvoiceItemId, "sHPNumber" + (iHPIndex > 0 ? iHPIndex.ToString() : ""));
                }
                sErrMsg = sErrMsg + "sHPNumber: " + sHPNumber + ", ";

                // The invoice cannot be issued without a tax number or a business name. The trail
                // is then replaced by a translated message (39 or 55).
                if (sHPNumber == null || sHPNumber == "")
                {
                    sErrMsg = _mdb.Msg(39, _Token.eLang);
                    return false;
                }

                sInvoiceBusinessName = _mdb.GetParam(Item.iInvoiceItemId, "InvoiceBusinessName" + (iHPIndex > 0 ? iHPIndex.ToString() : ""));
                sErrMsg = sErrMsg + "sInvoiceBusinessName: " + sInvoiceBusinessName + ", ";
                if (sInvoiceBusinessName == null || sInvoiceBusinessName == "")
                {
                    sErrMsg = _mdb.Msg(55, _Token.eLang);
                    return false;
                }

                Invoice.cExchangeRate = 1;
                try { cVat = EZMisc.CMisc.ToDecimal(_mdb.GetParam(Item.iInvoiceItemId, "cVat")); }
                catch (Exception)
                {
                    cVat = 0;
                }
                sErrMsg = sErrMsg + "cVat: " + cVat.ToString() + ", ";


                CInvFixedDetails invFixedDetails = new CInvFixedDetails();
                //
                // sHPNumber & sInvoiceBusinessName
                //
                invFixedDetails.sHPNumber = sHPNumber;
                invFixedDetails.sInvoiceBusinessName = sInvoiceBusinessName;
                // A bill without a client is charged to the walk-in customer set in LoadGui.
                invFixedDetails.iClientId = a_iClientId > 0 ? a_iClientId : _iWalkInCustomer;

                sErrMsg = sErrMsg + "a_iClientId: " + a_iClientId.ToString() + ", ";

                // With a real client, the contact details come from the client record, and the
                // waiter and diner count come from the table. If anything fails, only the name is
                // set to the walk-in marker text.
                if (a_iClientId > 0)
                {
                    sErrMsg = sErrMsg + " a_iClientId > 0";
                    try
                    {
                        // fill from Client
                        EZdb.CClient Client = new EZdb.CClient(_mdb);
                        Client.Fill((BCDBInterface)_DBInterface, Item.iParentItemId, a_iClientId);
                        invFixedDetails.sFullName = Client.sFullName;
                        invFixedDetails.sTel1 = Client.sTel1;
                        invFixedDetails.sAddress = Client.sAddress;
                        invFixedDetails.sAddress2 = Client.sAddress2;
                        invFixedDetails.sZipCode = Client.sZipCode;
                        invFixedDetails.sID = Client.sID;
                        invFixedDetails.iWaiterId = a_Tbl.iWaiterId;
                        invFixedDetails.sWaiterName = _mdb.ExecuteScaler(string.Format(
                            "select sName from ServiceWorkers where iItemId = {0} and iWorkerId = {1}", Item.iParentItemId, a_Tbl.iWaiterId));
                        invFixedDetails.iDiners = a_Tbl.iDiners;
                    }
                    catch
                    {
                        invFixedDetails.sFullName = "_iWalkInCustomer";
                    }
                }
                else
                {
                    // For a walk-in customer the contact fields are cleared. The name, waiter id
                    // and waiter name each have their own fallback, so one lookup failing does not
                    // stop the others.
                    try
                    {
                        try
                        {
                            sErrMsg = sErrMsg + " a_iClientId == 0";
                            invFixedDetails.sFullName = _mdb.sClientName(Item.iItemId, _iWalkInCustomer);
                            if (invFixedDetails.sFullName == null) invFixedDetails.sFullName = "";
                        }
                        catch
                        {
                            invFixedDetails.sFullName = "_iWalkInCustomer";
                        }
                        invFixedDetails.sTel1 = "";
                        invFixedDetails.sAddress = "";
                        invFixedDetails.sAddress2 = "";
                        invFixedDetails.sZipCode = "";
                        invFixedDetails.sID = "";
                        try
                        {
                            invFixedDetails.iWaiterId = a_Tbl.iWaiterId;
                        }
                        catch
                        {
                            invFixedDetails.iWaiterId = 0;
                        }
                        try
                        {
                            invFixedDetails.sWaiterName = _mdb.ExecuteScaler(string.Format(
                                "select sName from ServiceWorkers where iItemId = {0} and iWorkerId = {1}", Item.iParentItemId, invFixedDetails.iWaiterId));
                        }
                        catch
                        {
                            invFixedDetails.sWaiterName = "sWaiterName";
                        }
                        invFixedDetails.iDiners = a_Tbl.iDiners;
                    }
                    catch
                    {
                        invFixedDetails.sFullName = "_iWalkInCustomer";
                    }
                }
                sErrMsg = sErrMsg + "Client End";

                // The header's tax index is the one read from parameters in this method. The cash
                // register number comes from the invoice header read in LoadGui.
                Invoice.iHPIndex = iHPIndex;
                Invoice.iCashRegistrNo = _iCashRegistrNo;
                Invoice.iClientId = invFixedDetails.iClientId;
                Invoice.OrderId = 0;
                Invoice.iResItemId = (Int16)Item.iItemId;
                Invoice.iItemId = (Int16)Item.iInvoiceItemId;
                Invoice.sInvFixedDetails = invFixedDetails.ToString();
                Invoice.bClientNoVat = false;
                Invoice.bLocationHeadOffice = _Token.bHeadOffice || _Token.bHeadOfficeStation;
                Invoice.bPriceWithNoVat = false;

                //
                // Total Amount
                //
                sErrMsg = sErrMsg + " Cals cTotal";
                decimal cTotal = 0;
                // The total is the sum of cPrice over active rows only, and the same rows become
                // invoice lines below.
                for (int i = 0; lstItems != null && i < lstItems.Count; i++)
                {
                    CCashRegItem cri = (CCashRegItem)lstItems[i];
                    if (cri.bActive) cTotal += cri.cPrice;
                }
                Invoice.cAmount = cTotal;
                // The VAT is taken out of a total that includes it. For example, an amount of 117
                // with cVat 17 gives 117 - 117 / 1.17 = 17.
                Invoice.cVat = Invoice.cAmount - (Invoice.cAmount / (1 + cVat / 100));
                Invoice.cAdvance = 0;
                Invoice.sRemark = "";
                Invoice.dtPayment = System.DateTime.Now;
                Invoice.dtValue = System.DateTime.Now;



                sErrMsg = sErrMsg + ",Invoice Lines";
                for (int i = 0; i < lstItems.Count; i++)
                {
                    sErrMsg = sErrMsg + ", Line: " + i.ToString();
                    CCashRegItem cri = (CCashRegItem)lstItems[i];
                    if (cri.bActive)
                    {
                        CInvoiceLine row = new CInvoiceLine();
                        row.bInclude = true;
                        row.cPrice = cri.cPrice;
                        row.cUnitPrice = cri.cUnitPrice;
                        try
                        {
                            // Discount in money for the whole line. For example, 2 units at 50
                            // with 10 percent gives 2 * 50 * 10 / 100 = 10.
                            row.cDiscount = cri.cUnitPrice * cri.iQty * cri.cDiscountPercent / 100;
                        }
                        catch { }
                        row.cVat = cVat;
                        row.eRefType = eRefType_t.InvoiceLine;
                        row.eTaxBaseDocType = eTaxBaseDocType_t.NonDeductableTax;
                        row.eTaxDealType = eTaxDealType_t.NoTax;
                        row.iBaseDocId = 0;
                        row.iCurrency = _Token.iCountryCurrency;
                        row.iItemInternalKey = cri.iExtraId;
                        row.iQty = cri.iQty;
                        row.iResItemId = (Int16)Item.iItemId;
                        row.sDesc = cri.sDesc;
                        try
                        {
                            // The line's iRefRoomId field holds the cancel or discount reason as
                            // its enum number.
                            row.iRefRoomId = Convert.ToInt16((int)cri.eCanceledReason);
                        }
                        catch { }

                        // Coupon lines keep the coupon id and the coupon number, with the number
                        // parsed as an integer. Other lines take their reference type and id from
                        // the row.
                        if (cri.bCoupon)
                        {
                            row.eRefType = eRefType_t.Coupon;
                            try { row.iRefId = cri.iCouponId; }
                            catch { }
                            try { row.iRefId2 = Convert.ToInt32(cri.sCouponNo); }
                            catch { }
                        }
                        else
                        {
                            row.eRefType = cri.eRefType;
                            row.iRefId = cri.iRefId;
                        }
                        Invoice.lstInvoiceLines.Add(row);
                    }
                }
            }
            catch (Exception ex2)
            {
                sErrMsg = sErrMsg + ex2.Message;
                bOk = false;
            }
            return bOk;
        }


        /// <summary>
        /// Saves the layout in the "width,height,left,top" form that RestBill_Load reads, using the
        /// form name as the parameter key.
        /// </summary>
        private void RestBill_ResizeEnd(object sender, EventArgs e)
        {
            _mdb.SetParam(Name + "Size", Width.ToString() + "," + Height.ToString() + "," + Left.ToString() + "," + Top.ToString());
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the designer layout: one browser control fills the whole form. The form starts
        /// right-to-left, and the constructor changes that for languages other than Hebrew.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RestBill));
            this.webBrowser1 = new System.Windows.Forms.WebBrowser();
            this.SuspendLayout();
            // 
            // webBrowser1
            // 
            this.webBrowser1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webBrowser1.Location = new System.Drawing.Point(0, 0);
            this.webBrowser1.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowser1.Name = "webBrowser1";
            this.webBrowser1.Size = new System.Drawing.Size(578, 700);
            this.webBrowser1.TabIndex = 0;
            // 
            // RestBill
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(578, 700);
            this.Controls.Add(this.webBrowser1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RestBill";
            this.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.Text = "RestBill";
            this.Load += new System.EventHandler(this.RestBill_Load);
            this.ResizeEnd += new System.EventHandler(this.RestBill_ResizeEnd);
            this.ResumeLayout(false);
        }

    }
}
