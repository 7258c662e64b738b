/*
 * Runs the restaurant table screen of a point-of-sale form. It hosts two embedded browsers: the
 * left one shows a grid of tables, built as XML from table state and turned into HTML by an XSLT
 * sheet, and the right one shows command buttons. Script in both pages calls back into the form's
 * public methods through window.external, and bt_Click dispatches each button id to a flow. Each
 * flow reloads the table from the database, changes its bills, and saves it with InsUpd. Adding
 * items writes a delivery invoice; paying writes a second invoice joined to it. Online mode
 * replicates invoice and status tables from the server first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Xsl;

using RalteRia.Data;
using RalteRia.Data.Types;

using GalvaRix;
using GalvaRix.Invoice;
using EldeTro;
using EZdb;
using EZMisc;
using CalvoNix;
using CalvoNix.Forms;

namespace GarbeZa.Forms {
    /// <summary>
    /// ComVisible(true) is needed because the form is assigned to WebBrowser.ObjectForScripting,
    /// which accepts only COM-visible objects. The FullTrust demand requires every caller to run
    /// with full trust under code access security.
    /// </summary>
    [ComVisibleAttribute(true), PermissionSetAttribute(SecurityAction.Demand, Name = "FullTrust")]
    public class Restaurant : System.Windows.Forms.Form {

        #region Fields

        /// <summary>
        /// Local database access, used for queries, named parameters, translated messages and room
        /// and client lookups in every flow.
        /// </summary>
        private CMdb _mdb;
        private CInfoToken _Token;
        /// <summary>
        /// Built without a web service in the constructor. LoadGui replaces it with one bound to
        /// _Service if it has to create the restaurant extra while online.
        /// </summary>
        private CDBInterface _DBInterface;
        private CItem _Item;
        /// <summary>
        /// A static timer field that the shown methods never start or read.
        /// </summary>
        private static System.Timers.Timer aTimer;
        /// <summary>
        /// The table picked by the last action. Callers read it through iTableId after a free-table
        /// dialog closes with OK; btChangeTable does this.
        /// </summary>
        private Int16 _iTableId = 0;
        private string _sTableName = "";
        private int _iOrderId = 0;
        /// <summary>
        /// Cash register number, read from the iCashRegistrNo parameter on load. It stays 0 if the
        /// parameter is missing or not a number. It is stamped on every invoice and used for the X,
        /// Z and open-register actions.
        /// </summary>
        private Int16 _iCashRegistrNo = 0;
        /// <summary>
        /// Client id used on invoices when a bill has no client of its own. It stays 0 when the
        /// item has no iWalkInCustomer parameter.
        /// </summary>
        private int _iWalkInCustomer = 0;
        /// <summary>
        /// Selects which numbered business-number parameter to read. Index 0 reads sHPNumber and
        /// InvoiceBusinessName; index 2 reads sHPNumber2 and InvoiceBusinessName2.
        /// </summary>
        private Int16 _iHPIndex = 0;
        private string _sHPNumber = "";
        private string _sInvoiceBusinessName = "";
        /// <summary>
        /// Key of the last invoice inserted here. On Leave, replication is started if this key is
        /// still missing from the local InvoiceHeader.
        /// </summary>
        private int _iLastCreated_InvoiceInternalKey = 0;
        /// <summary>
        /// Created lazily, and only some paths create it. Code that calls it directly depends on an
        /// earlier LoadGui in online mode having set it.
        /// </summary>
        private CWebService _Service;
        /// <summary>
        /// In-memory list of active, named tables. It is built once from the table settings, and
        /// GetXml(true) updates its Table_Info entries from the status query.
        /// </summary>
        private CRestTables RestTables;
        /// <summary>
        /// Zero means no table is selected; most commands then only show a "select table" remark.
        /// </summary>
        private Int16 _iSelectedTableId;
        /// <summary>
        /// Price-list extra used as the item key on closing-invoice lines. LoadGui resolves it once
        /// and creates the extra when the parameter is zero.
        /// </summary>
        private int _iRestaurantExtraId;
        /// <summary>
        /// Index into the selected table's Bills list. It is reset to 0 when a table is clicked or
        /// a bill is removed, so it always refers to the current table.
        /// </summary>
        private int _iBillIndex;
        private DateTime _dtLastRefresh = Convert.ToDateTime("2001-01-01");
        /// <summary>
        /// Status replication times are kept as formatted strings in volatile fields. The local
        /// time is passed back as the since-time of the next RestaurantTblsStatus replication.
        /// </summary>
        private volatile string _sdtLastTblTableStatusRefresh_ServerTime = new DateTime(2001, 1, 1).ToString("yyyy-MM-dd");
        private volatile string _sdtLastTblTableStatusRefresh_LocalTime = new DateTime(2001, 1, 1).ToString("yyyy-MM-dd");
        /// <summary>
        /// Since-time for replicating invoice tables. It is also passed to the split-bill and
        /// show-bill dialogs.
        /// </summary>
        private DateTime _dtLastReplInvoices_ServerTime = Convert.ToDateTime("2001-01-01");
        /// <summary>
        /// The next two fields hold the change and the cash received from the last cash payment,
        /// shown in the popup by SelectedTable_Changed.
        /// </summary>
        private decimal _cCashChangeToCustomer;
        private decimal _cCashReceivedFromCustomer;
        /// <summary>
        /// Time the change popup was last armed. The far-future start means the 10-second expiry
        /// cannot fire before the first payment sets it.
        /// </summary>
        private DateTime _dtLastChangeToCustomerShow = Convert.ToDateTime("2201-01-01");
        /// <summary>
        /// When set before the form is shown, the form only lets the user pick a table and closes
        /// with OK; the button panel is hidden.
        /// </summary>
        private bool _bDialogMode_FreeTableOnly;
        /// <summary>
        /// The department and extras lists load once per form, in LoadGui, and are reused for every
        /// CashRegister dialog and for meal and fire lookups.
        /// </summary>
        private CDeptsList _lstDepts;
        private CExtrasList _lstExtras;
        /// <summary>
        /// Backing field for the lazy _DeptsRelations property.
        /// </summary>
        private CDeptsRelations __DeptsRelations;
        /// <summary>
        /// -1 marks "not yet read" for the lazy _iDessertDept property.
        /// </summary>
        private Int16 __iDessertDept = -1;
        /// <summary>
        /// When every room name is a plain integer, room entry uses a numeric calculator; otherwise
        /// DlgSelectRoom is shown.
        /// </summary>
        private bool _bAllRoomsNamesAreNumbers = false;

        /// <summary>
        /// Waiter names for the grid, the side panel and invoice fixed details.
        /// </summary>
        private CWaiters Waiters;
        /// <summary>
        /// True when the smaller touch-screen styles are swapped into the button page on load.
        /// </summary>
        private bool _bZoomed;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.WebBrowser webBrowser1;
        private System.Windows.Forms.WebBrowser webBrowser2;

        #endregion Fields 

        #region Constructors

        /// <summary>
        /// InitializeComponent must run first so the browsers and split container exist before
        /// anything else touches them.
        /// </summary>
        public Restaurant(CInfoToken a_Token, CMdb a_mdb, Int16 a_iItemId) {
            InitializeComponent();
            _Token = a_Token;
            _mdb = a_mdb;
            // The database interface starts without a web service. Online-only paths create
            // _Service later as needed.
            _DBInterface = new CDBInterface(_mdb, (CWebService)null);
            _Item = _mdb.GetItem(a_iItemId);//convert item id to CItem object, so we can use it
            // The designer sets the form to RightToLeft.Yes; every language other than Hebrew
            // switches it off.
            if (_Token.eLang != eLang_t.Heb) {
                this.RightToLeft = RightToLeft.No;
            }
            Waiters = new CWaiters(_mdb, _Item);
            // The caption set by the designer is used as the dictionary key for the translated
            // title.
            Text = _Token.Dictionary.Translate(Text, _Token.eLang);
        }

        #endregion Constructors 
        #region Properties

        /// <summary>
        /// Read by the caller after a free-table dialog closes; 0 means the cancel entry was
        /// picked.
        /// </summary>
        public Int16 iTableId {
            get { return _iTableId; }
        }

        public string sTableName {
            get { return _sTableName; }
        }

        public int iOrderId {
            get { return _iOrderId; }
        }

        /// <summary>
        /// Write-only, and it must be set before ShowDialog, because Load and GetXml read it while
        /// building the page.
        /// </summary>
        public bool bDialogMode_FreeTableOnly {
            set { _bDialogMode_FreeTableOnly = value; }
        }

        /// <summary>
        /// Built on first use from the parent item's department relations, then reused for every
        /// dessert check.
        /// </summary>
        private CDeptsRelations _DeptsRelations {
            get {
                if (__DeptsRelations == null) __DeptsRelations = new CDeptsRelations(_DBInterface, _Item.iParentItemId, _Token.eLang);
                return __DeptsRelations;
            }
        }

        /// <summary>
        /// Read once from the parent item's iDessertDept parameter. Any failure stores 0, so the
        /// lookup is not retried. A stored value of -1 would look unread and be fetched again on
        /// each access.
        /// </summary>
        private Int16 _iDessertDept {
            get {
                if (__iDessertDept == -1) {
                    try {
                        __iDessertDept = Convert.ToInt16(_DBInterface.GetParam(_Item.iParentItemId, "iDessertDept"));
                    }
                    catch { __iDessertDept = 0; }
                }
                return __iDessertDept;
            }
        }

        #endregion Properties 

        #region Methods

        /// <summary>
        /// Load wires both browsers to the form for script calls and flags the restaurant as open.
        /// It restores the saved size, reads register parameters, optionally refreshes table
        /// status, and then starts both pages loading. Rendering the grid waits for webBrowser1's
        /// DocumentCompleted.
        /// </summary>
        private void CashRegister_SelectTable_Load(object sender, EventArgs e) {
            // ObjectForScripting is set before any DocumentText, so script in the loaded pages can
            // reach window.external from the start.
            webBrowser1.ObjectForScripting = this;
            webBrowser2.ObjectForScripting = this;
            // The open flag plus the SuspendRepl_Changed event let other code react while this
            // screen is up; Leave and Activated flip the same flag.
            _Token.bRestaurantOpen = true;
            _Token.GeneralEvent.RaiseEvent("SuspendRepl_Changed", "");
            try {
                // The saved value is width,height,left,top, as written by ResizeEnd.
                // "1024,768,10,20" gives Width 1024, Height 768, Left 10, Top 20. A value with
                // fewer parts throws after some sizes are set, and the catch keeps whatever was
                // applied.
                string param = _mdb.GetParam(this.Name + "Size");
                if (param != null) {
                    string[] strParam = param.Split(Convert.ToChar(","));
                    this.Height = Convert.ToInt32(strParam[1]);
                    this.Width = Convert.ToInt32(strParam[0]);
                    this.Left = Convert.ToInt32(strParam[2]);
                    this.Top = Convert.ToInt32(strParam[3]);
                }
            }
            catch { }
            try {
                // A missing or non-numeric parameter leaves the walk-in client at 0.
                _iWalkInCustomer = Convert.ToInt32(_mdb.GetParam(_Item.iItemId, "iWalkInCustomer"));
            }
            catch { }
            try {
                _iCashRegistrNo = Convert.ToInt16(_mdb.GetParam("iCashRegistrNo"));
            }
            catch { }
            // Online, the table status table is pulled from the server before the first render, so
            // the grid shows tables opened at other stations.
            if (_Token.eAppMode == AppMode.OnLine) {
                RefreshTblTableStatus();
            }
            // In free-table mode the splitter moves to the full width, hiding the right-hand
            // button panel.
            if (_bDialogMode_FreeTableOnly) {
                splitContainer1.SplitterDistance = splitContainer1.Width;
            }
            else {
                // The room-name check only matters in normal mode, where hotel-guest and
                // room-charge flows prompt for a room.
                DataSet dsRooms = _mdb.ds(string.Format("select sRoomName from tblSIRoomsNames where iItemId = {0}", _Item.iItemId));
                _bAllRoomsNamesAreNumbers = true;
                // Each name must survive a round trip through an integer. "101" passes; "0101"
                // becomes "101" and fails; "A1" throws and fails. The loop stops at the first
                // failure. With no rooms the flag stays true.
                for (int i = 0; _bAllRoomsNamesAreNumbers && i < dsRooms.Tables[0].Rows.Count; i++) {
                    DataRow dr = dsRooms.Tables[0].Rows[i];
                    try {
                        _bAllRoomsNamesAreNumbers = Convert.ToInt32(dr["sRoomName"]).ToString() == dr["sRoomName"].ToString();
                    }
                    catch {
                        _bAllRoomsNamesAreNumbers = false;
                    }
                }
            }
            // The grid page starts empty. Its DocumentCompleted handler checks the business
            // details and then calls LoadGui, which fills the Content element.
            webBrowser1.DocumentText = PrepareHtml("EmptyPage.htm");
            // The page loads asynchronously, so subscribing right after the assignment still
            // catches its completion.
            webBrowser1.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(webBrowser1_DocumentCompleted);

            string sHtmlBody = PrepareHtml("RestaurantTableSelectButtons.htm");
            // For item 1002 the form's own width decides zoom; for any other item the primary
            // screen's width does. Below 1000 pixels the zoomed styles are used.
            if (_Token.iItemId == 1002) {
                _bZoomed = this.Width < 1000;
            }
            else {
                _bZoomed = Screen.PrimaryScreen.Bounds.Width < 1000;
            }
            if (_bZoomed) {
                // Replacing "TouchScreen_" also turns an existing "TouchScreen_Zoom_x" into
                // "TouchScreen_Zoom_Zoom_x". The next replace collapses that back to
                // "TouchScreen_Zoom_x".
                sHtmlBody = sHtmlBody.Replace("TouchScreen_", "TouchScreen_Zoom_");
                sHtmlBody = sHtmlBody.Replace("_Zoom_Zoom", "_Zoom");
            }
            webBrowser2.DocumentText = sHtmlBody;
            webBrowser2.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(webBrowser2_DocumentCompleted);
        }

        /// <summary>
        /// Reads an HTML template and rewrites its inline handler calls to window.external so they
        /// reach this form's public methods. It points image and CSS paths at the token's folders
        /// and picks the stylesheet by language.
        /// </summary>
        private string PrepareHtml(string sFileName) {
            string sHtmlBody = CWasMisc.InnerHTML(sFileName, _mdb, _Token, _Token.eLang);
            sHtmlBody = sHtmlBody.Replace("bt_Click(this.id)", "window.external.bt_Click(this.id)");
            sHtmlBody = sHtmlBody.Replace("On_Click(", "window.external.On_Click(");
            sHtmlBody = sHtmlBody.Replace("On_Activate", "window.external.On_Activate");
            sHtmlBody = sHtmlBody.Replace("OnBlur(", "window.external.OnBlur(");
            sHtmlBody = sHtmlBody.Replace("ddl_Change(this.id)", "window.external.ddlChange(this.id)");
            // Relative asset paths become the token's image and CSS folders, so the page works
            // from DocumentText, which has no base URL.
            sHtmlBody = sHtmlBody.Replace("Images/", _Token.sImagesDir);
            sHtmlBody = sHtmlBody.Replace("Css\\", _Token.sCssDir);
            // Hebrew uses Hotel.css; any other language uses a numbered sheet, so iLang 2 gives
            // "Hotel_2.css".
            sHtmlBody = sHtmlBody.Replace("Default.css", _Token.eLang == eLang_t.Heb ? "Hotel.css" : "Hotel_" + _Token.iLang.ToString() + ".css");
            sHtmlBody = sHtmlBody.Replace("On_KeyDown(this.id)", "window.external.On_KeyDown(this.id)");
            return sHtmlBody;
        }

        /// <summary>
        /// Nothing runs when the button page finishes loading; SelectedTable_Changed fills its
        /// labels later.
        /// </summary>
        private void webBrowser2_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e) {
        }

        /// <summary>
        /// Runs once the grid page has loaded. It reads the business number and business name for
        /// the selected index and closes the form with a message if either is missing. Only when
        /// both exist does it render the grid with fresh data.
        /// </summary>
        private void webBrowser1_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e) {
            bool bOk = true;
            try {
                // A missing or non-numeric iHPIndex leaves the index at 0, which selects the
                // unsuffixed parameter names.
                _iHPIndex = Convert.ToInt16(_mdb.GetParam(_Item.iInvoiceItemId, "iHPIndex"));
            }
            catch { }
            _sHPNumber = _mdb.GetParam(_Item.iInvoiceItemId, "sHPNumber" + (_iHPIndex > 0 ? _iHPIndex.ToString() : ""));
            // Both checks always run, so a form missing both values shows message 39 and then
            // message 55 before it closes.
            if (string.IsNullOrEmpty(_sHPNumber)) {
                CMsg.Show(this, _Token, _mdb.Msg(39, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Information);
                bOk = false;
                Close();
            }
            _sInvoiceBusinessName = _mdb.GetParam(_Item.iInvoiceItemId, "InvoiceBusinessName" + (_iHPIndex > 0 ? _iHPIndex.ToString() : ""));
            if (string.IsNullOrEmpty(_sInvoiceBusinessName)) {
                CMsg.Show(this, _Token, _mdb.Msg(55, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Information);
                bOk = false;
                Close();
            }
            if (bOk) {
                LoadGui(true);
            }
        }

        /// <summary>
        /// Renders the table grid. GetXml builds the table XML, refreshing from the database when
        /// asked. The restaurant extra and the department and extras lists are ensured, then the
        /// XML goes through CashRegister_SelectTable.xsl into the page's Content element. It needs
        /// webBrowser1's document loaded; LoadGui(false) reuses the cached RestTables.
        /// </summary>
        public void LoadGui(bool bWithRefreshData) {
            string sXml = GetXml(bWithRefreshData);
            StringWriter sw = new StringWriter(new StringBuilder());
            XmlDataDocument xmlDoc;
            XslCompiledTransform xslt;
            try {
                // The restaurant extra is resolved only while the field is 0; once set, later
                // calls skip this block entirely.
                if (_iRestaurantExtraId == 0) {
                    _iRestaurantExtraId = Convert.ToInt32(_mdb.GetParam(_Item.iItemId, "iRestaurantExtraId"));
                    if (_iRestaurantExtraId == 0) {
                        // With no configured extra, one is created for this item: a per-unit extra
                        // of restaurant type whose description is the translated word
                        // "Restaurant".
                        CExtra aExtra;
                        if (_Token.eAppMode == AppMode.OnLine) {
                            // Online, a service-backed database interface is created first, so the
                            // new extra is written through the service.
                            if (_Service == null) {
                                _Service = new CWebService(_Token);
                                _DBInterface = new CDBInterface(_mdb, _Service);
                            }
                            aExtra = new CExtra(_DBInterface);
                        }
                        else {
                            aExtra = new CExtra(_DBInterface);
                        }
                        aExtra.iItemId = _Token.iItemId;
                        aExtra.iExtraId = 0;
                        aExtra.sDesc = _Token.Dictionary.Translate("Restaurant", _Token.eLang);
                        aExtra.eDebitType = eDebitType_t.PerUnit;
                        aExtra.eExtraType = eExtraType_t.Restaurant;
                        Int16 iExtraId = aExtra.InsUpd();
                        // InsUpd returning 0 is taken as "not inserted, maybe already there": the
                        // extra is then looked up by description, with single quotes doubled for
                        // SQL, so "Chef's" becomes 'Chef''s'.
                        if (iExtraId == 0) {
                            string sSQL = string.Format("select iExtraId from ItemExtrasPriceList where iItemId = {0} and sDesc = '{1}'", _Token.iItemId, (aExtra.sDesc ?? "").Replace("'", "''"));
                            iExtraId = Convert.ToInt16(_mdb.ExecuteIntScalar(sSQL));
                        }
                        // A found or created id is stored as a local parameter. Online, it is also
                        // sent to the server, and the price list is replicated on another thread
                        // from two hours back so the new extra arrives locally.
                        if (iExtraId > 0) {
                            _iRestaurantExtraId = iExtraId;
                            _mdb.SetParam(_Token.iItemId, "iRestaurantExtraId", _iRestaurantExtraId.ToString());
                            if (_Token.eAppMode == AppMode.OnLine) {
                                _Service.InsUpdItemParam(_Token.iItemId, "iRestaurantExtraId", _iRestaurantExtraId.ToString());
                                CDoRepl.ReplOneTbl_OnDiferentThread(_Token, "ItemExtrasPriceList", DateTime.Now.AddHours(-2));
                            }
                        }
                        // The parameter is read back after saving; if it is still 0, message 367
                        // warns that closing invoices will have no item key.
                        _iRestaurantExtraId = Convert.ToInt32(_mdb.GetParam(_Item.iItemId, "iRestaurantExtraId"));
                        if (_iRestaurantExtraId == 0) {
                            CMsg.Show(this, _Token, _mdb.Msg(367, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                    }
                }
            }
            catch { }
            // Departments and extras load once per form; every CashRegister dialog shares these
            // same list objects.
            if (_lstDepts == null) {
                _lstDepts = new CDeptsList(_Token);
                _lstDepts.LoadFromDB(_Item.iItemId, _Item.iParentItemId, _mdb, eItemsType_t.RestaurantOnly, _Token.eLang);
                _lstExtras = new CExtrasList(_DBInterface);
                _lstExtras.LoadFromDB(_Item.iItemId, 0, _Item.iParentItemId, eItemsType_t.RestaurantOnly, _Token.eLang);
            }
            if (_Token.eAppMode == AppMode.OnLine && _Service == null) {
                _Service = new CWebService(_Token);
            }
            xmlDoc = new XmlDataDocument();
            // The generated XML has a NewDataSet root with a bShowFreeTablesOnly field and one
            // Table element per table, which the stylesheet turns into buttons.
            xmlDoc.LoadXml(sXml);
            xslt = new XslCompiledTransform();
            try {
                // A failed load or transform is logged with the whole XML; the writer then holds
                // partial or empty output, which is still placed on the page.
                xslt.Load(XslFactory.XmlXslPath(_Token, _mdb, _Token.eLang, "CashRegister_SelectTable.xsl"));
                xslt.Transform(xmlDoc, null, sw);
            }
            catch (Exception ex) {
                CLogger.LogErr("CalendarRooms_Header: sXml=" + sXml, ex);
            }
            StringBuilder sb = sw.GetStringBuilder();
            // Both path separator styles are mapped to the images folder, and handler names in the
            // transformed HTML are prefixed with window.external to reach this form.
            sb.Replace("Images\\", _Token.sImagesDir);
            sb.Replace("Images/", _Token.sImagesDir);
            sb.Replace("bt_Click", "window.external.bt_Click");
            sb.Replace("bt_DblClick", "window.external.bt_DblClick");
            sb.Replace("ddl_Change(this.id)", "window.external.ddl_Change(this.id)");
            sb.Replace("OnMouse_Over", "window.external.OnMouse_Over");
            // Needs an element with id Content in the loaded grid page; GetElementById returns
            // null before the empty page has loaded.
            webBrowser1.Document.GetElementById("Content").InnerHtml = sb.ToString();
        }

        /// <summary>
        /// Appends a child element holding one text node. ("iDiners", "4") gives
        /// &lt;iDiners&gt;4&lt;/iDiners&gt;. The text is stored as a text node, so characters such
        /// as &lt; or &amp; are escaped when the XML is serialized.
        /// </summary>
        private static void AppendXmlField(XmlDocument xmlDoc, XmlElement xmlParent, string sName, string sValue) {
            XmlElement xmlField = xmlDoc.CreateElement(sName);
            xmlField.AppendChild(xmlDoc.CreateTextNode(sValue));
            xmlParent.AppendChild(xmlField);
        }

        /// <summary>
        /// Builds the XML for the grid. With refresh, the table list is built once from saved
        /// settings, and the first part of the "Restaurant" query set updates each table's status
        /// from rows changed since the last refresh. It then emits one Table element per table with
        /// diners, elapsed time, bill flags, room and waiter.
        /// </summary>
        private string GetXml(bool bWithRefreshData) {
            CRestTable aRestTable;
            if (bWithRefreshData) {
                // The table list comes from the restaurant settings text line and is built only
                // once; later refreshes only update Table_Info.
                if (RestTables == null) {
                    RestTables = new CRestTables();
                    CtblTextLine aTextLine = new CtblTextLine(_DBInterface);
                    aTextLine.iItemId = _Item.iItemId;
                    aTextLine.etblTextRefType = etblTextRefType_t.Restaurant;
                    aTextLine.iRefId = 2;
                    aTextLine.LoadFromDB();
                    CCashRegister_TablesSettings aTablesSettings = new CCashRegister_TablesSettings();
                    aTablesSettings.FromString(aTextLine.sText);
                    for (int i = 0; i < aTablesSettings.lstTables.Count; i++) {
                        CCashRegister_Table aTable = (CCashRegister_Table)aTablesSettings.lstTables[i];
                        // Inactive tables and tables without a name are left out. Three configured
                        // tables with one inactive give two grid entries.
                        if (aTable.bActive && aTable.sTableName.Length > 0) {
                            aRestTable = new CRestTable(_Token, _mdb, _Service);
                            aRestTable.iItemId = _Token.iItemId;
                            aRestTable.iTableId = aTable.iTableId;
                            aRestTable.sTableName = aTable.sTableName;
                            RestTables.Add(aRestTable);
                        }
                    }
                }
                // The refresh time is taken before the query runs, so rows changed while it runs
                // have times at or after the new watermark and are fetched again next time.
                DateTime dtRefresh = DateTime.Now;
                // The named query holds several statements separated by '~'. This uses the first,
                // with the item id and the watermark (formatted "yyyy-MM-dd HH:mm:ss")
                // substituted. The first call therefore uses 2001-01-01 00:00:00.
                string[] sQueries = _mdb.SQLQuery("Restaurant").Replace("@iItemId", _Item.iItemId.ToString()).Replace("@dtRepl", _dtLastRefresh.ToString("yyyy-MM-dd HH:mm:ss")).Split(Convert.ToChar("~"));
                DataSet ds = _mdb.ds(sQueries[0]);
                // The watermark advances only when the query returned a dataset, so a failed query
                // is retried from the same point.
                if (ds != null) {
                    _dtLastRefresh = dtRefresh;
                }
                DataView dv = ds != null ? ds.Tables[0].DefaultView : null;
                // Only changed rows come back. Tables without a row keep their previous
                // Table_Info, which makes the refresh incremental.
                for (int i = 0; dv != null && i < dv.Count; i++) {
                    Int16 iRowTableId = 0;
                    try {
                        iRowTableId = Convert.ToInt16(dv[i]["iTableId"]);
                        // Rows with a non-positive table id, or an id not in the list, are
                        // ignored. A bad row throws inside the try and is skipped without stopping
                        // the others.
                        if (iRowTableId > 0) {
                            aRestTable = RestTables.GetTablePointer(iRowTableId);
                            if (aRestTable != null) {
                                aRestTable.Table_Info.FromString(dv[i]["sValue"].ToString());
                            }
                        }
                    }
                    catch { }
                }
            }
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);
            XmlElement xmlRoot = xmlDoc.CreateElement("NewDataSet");
            xmlDoc.AppendChild(xmlRoot);
            AppendXmlField(xmlDoc, xmlRoot, "bShowFreeTablesOnly", _bDialogMode_FreeTableOnly ? "1" : "0");
            XmlElement xmlTable;
            // In free-table mode a pseudo-table with id 0 and the translated word "cancel" comes
            // first. Picking it closes the dialog with iTableId 0, which btChangeTable treats as
            // no choice.
            if (_bDialogMode_FreeTableOnly) {
                xmlTable = xmlDoc.CreateElement("Table");
                xmlRoot.AppendChild(xmlTable);
                AppendXmlField(xmlDoc, xmlTable, "iTableId", 0.ToString());
                AppendXmlField(xmlDoc, xmlTable, "sTableName", _Token.Dictionary.Translate("cancel", _Token.eLang));
                AppendXmlField(xmlDoc, xmlTable, "iDiners", 0.ToString());
                AppendXmlField(xmlDoc, xmlTable, "bSelected", "0");
            }
            // Relies on RestTables existing; a call with bWithRefreshData false needs an earlier
            // refreshing call.
            for (int i = 0; i < RestTables.Count; i++) {
                aRestTable = RestTables.GetTableByIndex(i);
                xmlTable = xmlDoc.CreateElement("Table");
                xmlRoot.AppendChild(xmlTable);
                AppendXmlField(xmlDoc, xmlTable, "iTableId", aRestTable.iTableId.ToString());
                AppendXmlField(xmlDoc, xmlTable, "sTableName", aRestTable.sTableName);
                AppendXmlField(xmlDoc, xmlTable, "iDiners", aRestTable.Table_Info.iDiners.ToString());
                // Marks the selected table so the stylesheet can highlight it.
                AppendXmlField(xmlDoc, xmlTable, "bSelected", aRestTable.iTableId == _iSelectedTableId ? "1" : "0");
                int iMinutes = 0;
                int iHours = 0;
                // Elapsed time is shown only for occupied tables; free ones show "0:0".
                if (aRestTable.Table_Info.iDiners > 0) {
                    iMinutes = (DateTime.Now - aRestTable.Table_Info.dtCreated).Minutes;
                    iHours = (DateTime.Now - aRestTable.Table_Info.dtCreated).Hours;
                }
                // Hours and minutes are joined without padding, so 1 hour 5 minutes shows "1:5".
                // TimeSpan.Hours drops whole days, so 26 hours shows as 2 hours.
                AppendXmlField(xmlDoc, xmlTable, "sMinutes", iHours.ToString() + ":" + iMinutes.ToString());
                bool bBillPrinted = false;
                bool bNotYetFired = false;
                bool bHotelGuest = false;
                bool bDessert = false;
                int iRoomId = 0;
                string sRoomName = "";
                // The printed flag and the hotel-guest flag come from the first bill only; the
                // not-yet-fired and dessert flags are set if any bill has them.
                if (aRestTable.Table_Info.Bills.Count > 0) {
                    bBillPrinted = ((CTableBill)aRestTable.Table_Info.Bills[0]).bPrinted;
                    for (int j = 0; !bNotYetFired && j < aRestTable.Table_Info.Bills.Count; j++)
                        bNotYetFired = ((CTableBill)aRestTable.Table_Info.Bills[j]).NotYetFired.lstDishes.Count > 0;
                    for (int j = 0; !bDessert && j < aRestTable.Table_Info.Bills.Count; j++)
                        bDessert = ((CTableBill)aRestTable.Table_Info.Bills[j]).bDessert;
                    bHotelGuest = ((CTableBill)aRestTable.Table_Info.Bills[0]).iReservationsLineId > 0;
                    // For a hotel guest, the room id comes from the reservation line and is turned
                    // into a room name. Lookup errors leave the name empty.
                    if (bHotelGuest) {
                        try {
                            iRoomId = _mdb.ExecuteIntScalar(string.Format("select iRoomId from Reservations where iItemId = {0} and iLineId = {1}", aRestTable.iItemId, ((CTableBill)aRestTable.Table_Info.Bills[0]).iReservationsLineId));
                            sRoomName = _mdb.RoomName(aRestTable.iItemId, Convert.ToInt16(iRoomId), _Token.eLang);
                        }
                        catch { }
                    }
                }
                AppendXmlField(xmlDoc, xmlTable, "bBillPrinted", bBillPrinted ? "1" : "0");
                AppendXmlField(xmlDoc, xmlTable, "bNotYetFired", bNotYetFired ? "1" : "0");
                AppendXmlField(xmlDoc, xmlTable, "bHotelGuest", bHotelGuest ? "1" : "0");
                AppendXmlField(xmlDoc, xmlTable, "sRoomName", sRoomName);
                AppendXmlField(xmlDoc, xmlTable, "iWaiterId", aRestTable.Table_Info.iWaiterId.ToString());
                // The waiter name is looked up only for a positive waiter id, so free tables send
                // an empty name.
                AppendXmlField(xmlDoc, xmlTable, "sWaiterName", aRestTable.Table_Info.iWaiterId > 0 ? Waiters.GetWaiteName(aRestTable.Table_Info.iWaiterId) : "");
                AppendXmlField(xmlDoc, xmlTable, "bDessert", bDessert ? "1" : "0");
            }
            return xmlDoc.OuterXml;
        }

        /// <summary>
        /// Full refresh: re-reads table status into the grid, then redraws the side panel for the
        /// selected table.
        /// </summary>
        public void RefreshLists() {
            LoadGui(true);
            SelectedTable_Changed();
        }

        /// <summary>
        /// Dispatches a button id from page script or from another flow. The id is the mode,
        /// optionally followed by ';'-separated arguments. Flows call back into bt_Click with plain
        /// mode names to chain, for example btTable into btAddItems.
        /// </summary>
        public void bt_Click(string sId) {
            _Token.MarkSystemClicked();
            _Token.MarkSystemClicked();

            System.Windows.Forms.HtmlElement control;
            System.Windows.Forms.HtmlElement button;
            CashRegister frm;
            CRestTable aRestTable;
            bool bRet;
            CTableBill aTableBill;
            DlgCalculator calc;
            DlgCalculator dlgCalculator;
            int i;
            int iClientId;
            int iCustId;
            int iInvoiceInternalKey;
            BCInvoice aInvoice;
            string sMsg;

            string[] sModes;
            string sMode;


            // "btTable;7" splits into ["btTable","7"], giving mode btTable and table 7.
            // "btPlus;x;3" puts the list number in the third part.
            sModes = sId.Split(Convert.ToChar(";"));
            sMode = sModes[0];

            switch (sMode) {
                case "btBill":
                    // A bill tab id such as "btBill;2" selects that bill; only the side panel is
                    // redrawn.
                    _iBillIndex = Convert.ToInt16(sModes[1]);
                    SelectedTable_Changed();
                    break;
                // Adds an empty bill to an occupied table and selects it. A table holding 2 bills
                // gets the new one at index 2.
                case "btAddBill":
                    _iTableId = _iSelectedTableId;
                    if (_iTableId == 0) {
                        webBrowser2.Document.GetElementById("lblRemark").InnerHtml = _Token.Dictionary.Translate("select", _Token.eLang) + " " + _Token.Dictionary.Translate("table", _Token.eLang);
                        return;
                    }
                    aRestTable = new CRestTable(_Token, _mdb, _Service);
                    aRestTable.LoadFromDB(_Item.iItemId, _iSelectedTableId);
                    // A free table, with no diners, cannot take extra bills; the user is told to
                    // select a table instead.
                    if (aRestTable.Table_Info.iDiners == 0) {
                        webBrowser2.Document.GetElementById("lblRemark").InnerHtml = _Token.Dictionary.Translate("select", _Token.eLang) + " " + _Token.Dictionary.Translate("table", _Token.eLang);
                        return;
                    }
                    aRestTable.Table_Info.Bills.Add(new CTableBill());
                    _iBillIndex = aRestTable.Table_Info.Bills.Count - 1;
                    aRestTable.InsUpd();
                    LoadGui(true);
                    SelectedTable_Changed();
                    break;
                // Splits the current bill's invoice into a new one. It needs an occupied table
                // whose current bill already has an invoice. The dialog's new invoice becomes an
                // extra bill on the same table.
                case "btSplitBill":
                    if (_iSelectedTableId == 0) {
                        webBrowser2.Document.GetElementById("lblRemark").InnerHtml = _Token.Dictionary.Translate("select", _Token.eLang) + " " + _Token.Dictionary.Translate("table", _Token.eLang);
                        return;
                    }
                    aRestTable = new CRestTable(_Token, _mdb, _Service);
                    aRestTable.LoadFromDB(_Item.iItemId, _iSelectedTableId);
                    // Fills the table name from the cached list, both on the loaded table and in
                    // the form field that callers can read.
                    aRestTable.sTableName = _sTableName = RestTables.GetTablePointer(_iSelectedTableId).sTableName;
                    if (aRestTable.Table_Info.iDiners == 0) {
                        webBrowser2.Document.GetElementById("lblRemark").InnerHtml = _Token.Dictionary.Translate("select", _Token.eLang) + " " + _Token.Dictionary.Translate("table", _Token.eLang);
                        return;
                    }
                    if (aRestTable.Table_Info.Bills.Count > 0 && Convert.ToInt32(((CTableBill)aRestTable.Table_Info.Bills[_iBillIndex]).iInvoiceInternalKey) > 0) {
                        bRet = true;
                        // Online, the invoice tables are replicated first so the split dialog
                        // reads the latest lines. If that fails, message 4 is shown and nothing
                        // opens.
                        if (_Token.eAppMode == AppMode.OnLine) {
                            bRet = ReplInvoices();
                        }
                        if (bRet == false) {
                            CMsg.Show(this, _Token, _mdb.Msg(4, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            break;
                        }
                        RestSplitBill dlg = new RestSplitBill(_Token, _mdb, _Item.iItemId, Convert.ToInt32(((CTableBill)aRestTable.Table_Info.Bills[_iBillIndex]).iInvoiceInternalKey),
                            aRestTable, _iBillIndex, _dtLastReplInvoices_ServerTime);
                        dlg.ShowDialog(this);
                        // Only a confirmed split that returned a positive invoice key adds a bill;
                        // that bill carries the new invoice's id and key.
                        if (dlg.DialogResult == System.Windows.Forms.DialogResult.OK && dlg.iRetVal_InvoiceInternalKey > 0) {
                            aTableBill = new CTableBill();
                            aTableBill.iInvoiceId = dlg.iRetVal_InvoiceId;
                            aTableBill.iInvoiceInternalKey = dlg.iRetVal_InvoiceInternalKey;
                            aRestTable.Table_Info.Bills.Add(aTableBill);
                            // InsUpd is repeated while it fails and the user answers Retry to
                            // message 12. Cancel leaves the change in memory only, and the next
                            // LoadFromDB reads the stored state.
                            do {
                                bRet = aRestTable.InsUpd();
                            } while (bRet == false && CMsg.Show(this, _Token, _mdb.Msg(12, _Token.eLang), MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning) == DialogResult.Retry);

                            LoadGui(true);
                            SelectedTable_Changed();
                        }
                    }
                    break;
                // Opens the cash register with a fresh web service, whatever the app mode, for
                // this station's register number.
                case "btOpenCashRegister":
                    CWebService aService = null;
                    if (aService == null) aService = new CWebService(_Token);
                    CCashRegActions.BOD(this, _Token, _mdb, aService, _iCashRegistrNo);
                    break;
                // The X report runs even if invoice replication fails; its result is ignored here,
                // unlike the Z report.
                case "btRptX":
                    if (_Token.eAppMode == AppMode.OnLine) {
                        ReplInvoices();
                    }
                    CCashRegActions.RptX(_Token, _mdb, _iCashRegistrNo);
                    break;
                // The Z report, end of day, needs successful replication when online, then
                // confirmation.
                case "btRptZ":
                    bRet = true;
                    if (_Token.eAppMode == AppMode.OnLine) {
                        bRet = ReplInvoices();
                    }
                    if (bRet == false) {
                        CMsg.Show(this, _Token, _mdb.Msg(4, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        break;
                    }
                    sMsg = _Token.Dictionary.Translate("CashRegister", _Token.eLang);
                    // Builds a confirmation such as "CashRegister No.: 3", a line "EOD.", and
                    // message 235, each part translated.
                    sMsg = sMsg + " " + _Token.Dictionary.Translate("No.", _Token.eLang) + ": " + _iCashRegistrNo.ToString();
                    sMsg = sMsg + "\n" + _Token.Dictionary.Translate("EOD", _Token.eLang) + ".";
                    sMsg = sMsg + "\n" + _mdb.Msg(235, _Token.eLang);
                    // Across this form, a Yes/No prompt from CMsg.Show is compared with
                    // DialogResult.OK; any other answer ends the action.
                    if (CMsg.Show(this, _Token, sMsg, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.OK) {
                        break;
                    }
                    aService = null;
                    if (aService == null) aService = new CWebService(_Token);
                    CCashRegActions.EOD(_Token, _mdb, aService, _iCashRegistrNo);
                    break;
                case "btRptCCClear":
                    // Raises the RptEZCredit event with "0"; whatever handles that event does the
                    // work.
                    _Token.GeneralEvent.RaiseEvent("RptEZCredit", "0");
                    break;
                case "btCalculator":
                    calc = new DlgCalculator(eDlgDigits_t.Calculator);
                    calc.ShowDialog(this);
                    break;
                case "btCancel":
                    Close();
                    break;
                // Handles a click on a table button, "btTable;<id>". Clicking the already-selected
                // occupied table goes straight to ordering. Otherwise the table is selected. In
                // free-table mode the dialog closes with that table. A free or waiterless table is
                // opened with a waiter and a diner count, and then the guest type is asked.
                case "btTable":
                    // The bill index belongs to a table, so it returns to the first bill before
                    // anything else.
                    _iBillIndex = 0;
                    button = webBrowser1.Document.GetElementById(sId);
                    // A second click on an occupied table acts as "add items"; the break skips the
                    // side-panel redraw here because btAddItems does its own.
                    if (_iSelectedTableId == Convert.ToInt16(sModes[1])) {
                        aRestTable = new CRestTable(_Token, _mdb, _Service);
                        aRestTable.LoadFromDB(_Item.iItemId, _iSelectedTableId);
                        if (aRestTable.Table_Info.iDiners > 0) {
                            bt_Click("btAddItems");
                            break;
                        }
                    }
                    _iSelectedTableId = Convert.ToInt16(sModes[1]);
                    // In free-table mode the choice is returned without checking whether the table
                    // is free; the grid only offers free tables through the stylesheet flag.
                    if (_bDialogMode_FreeTableOnly) {
                        _iTableId = _iSelectedTableId;
                        DialogResult = System.Windows.Forms.DialogResult.OK;
                        break;
                    }
                    aRestTable = new CRestTable(_Token, _mdb, _Service);
                    // A failed load is reported and logged, but the flow continues with whatever
                    // the object holds.
                    if (aRestTable.LoadFromDB(_Item.iItemId, _iSelectedTableId) == false) {
                        CMsg.Show(this, _Token, "Resturante.Tbl.LoadFromDB Failed!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        CLogger.LogErr("Resturante.Tbl.LoadFromDB Failed!");
                    }
                    // A table that looks free may have been opened at another station. The status
                    // table is pulled from the server: a positive count re-renders and reloads,
                    // and -1 reports an error.
                    if (aRestTable.Table_Info.iDiners == 0 && _Token.eAppMode == AppMode.OnLine) {
                        i = RefreshTblTableStatus();
                        if (i > 0) {
                            LoadGui(true);
                            aRestTable.LoadFromDB(_Item.iItemId, _iSelectedTableId);
                        }
                        else if (i < 0) {
                            CMsg.Show(this, _Token, "Resturante.Tbl.RefreshTblTableStatus Failed!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                    // Runs for a free table, and also for an occupied table with no waiter. Diners
                    // are zeroed first, so that table is opened again from scratch. For example, 4
                    // diners and no waiter: diners become 0, the user picks a waiter, enters 4,
                    // and the start time resets to now.
                    if (aRestTable.Table_Info.iDiners == 0 || aRestTable.Table_Info.iWaiterId == 0) {
                        string title=_Token.Dictionary.Translate("select", _Token.eLang) + " " + _Token.Dictionary.Translate("Waiter", _Token.eLang);
                        DlgSelect_BigButtons dlgSelectClerk = new DlgSelect_BigButtons(_Token,_mdb,title, GetWaitersList().ToArray());
                        dlgSelectClerk.ShowDialog(this);
                        // Cancelling the waiter choice keeps the previous waiter id, which may be
                        // 0, and then the diner prompt is skipped.
                        if (dlgSelectClerk.DialogResult == DialogResult.OK)
                            aRestTable.Table_Info.iWaiterId =(Int16) dlgSelectClerk.iClerkId;
                        aRestTable.Table_Info.iDiners = 0;
                        if (aRestTable.Table_Info.iWaiterId > 0) {
                            i = 0;
                            dlgCalculator = new DlgCalculator(eDlgDigits_t.Integer);
                            dlgCalculator.Name = _Token.Dictionary.Translate("diners2", _Token.eLang);
                            dlgCalculator.ShowDialog(this);
                            if (dlgCalculator.DialogResult == DialogResult.OK)
                                i = dlgCalculator.iResult;
                            aRestTable.Table_Info.iDiners = Convert.ToInt16(i);
                            // A count of 0 or a cancelled calculator clears both the waiter and
                            // the diners, so the table stays free.
                            if (aRestTable.Table_Info.iDiners > 0)
                                aRestTable.Table_Info.dtCreated = DateTime.Now;
                            else {
                                aRestTable.Table_Info.iWaiterId = 0;
                                aRestTable.Table_Info.iDiners = 0;
                            }
                        }
                        // Only an opened table, one with diners, is saved and passed on to the
                        // guest-type question.
                        if (aRestTable.Table_Info.iDiners > 0) {
                            do {
                                bRet = aRestTable.InsUpd();
                            } while (bRet == false && CMsg.Show(this, _Token, _mdb.Msg(12, _Token.eLang), MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning) == DialogResult.Retry);

                            // The cached grid entry gets the saved state through a
                            // ToString/FromString round trip, so the grid shows the new diners
                            // without waiting for the next status query.
                            RestTables.GetTablePointer(_iSelectedTableId).Table_Info.FromString(aRestTable.Table_Info.ToString());
                            // Walk-in is the default: cancelling the dialog, or a selection whose
                            // type is not CListItemPlusDefValue, leads to adding items.
                            string sGuestType = "WALK_IN";
                            ArrayList alGuestTypes = new ArrayList();
                            CListItem li = new CListItem();
                            li.sKey = "HOTEL_GUEST"; li.sText = _Token.Dictionary.Translate("Guest") + " " + _Token.Dictionary.Translate("Hotel"); alGuestTypes.Add(li);
                            li = new CListItem();
                            li.sKey = "BY_RES"; li.sText = _Token.Dictionary.Translate("by") + " " + _Token.Dictionary.Translate("Reservation"); alGuestTypes.Add(li);
                            li = new CListItem();
                            li.sKey = "WALK_IN"; li.sText = _Token.Dictionary.Translate("WalkInCustomer"); alGuestTypes.Add(li);
                            Point pt = Cursor.Position;
                            DlgTouchScreen_SelectItemFromList dlg = new DlgTouchScreen_SelectItemFromList(_Token, _mdb, pt.X - 5, pt.Y - 5);
                            dlg.sCaption = _Token.Dictionary.Translate("Select", _Token.eLang);
                            dlg.Lst = alGuestTypes;
                            dlg.bMultiLineSelection = false;
                            dlg.ShowDialog(this);
                            if (dlg.DialogResult == DialogResult.OK) {
                                try {
                                    sGuestType = ((CListItemPlusDefValue)dlg.aRetVal.GetValue(0)).sKey;
                                }
                                catch { }
                            }
                            // Hotel guest and reservation flows attach a guest to the bill;
                            // walk-in goes straight to ordering. The side panel is redrawn after
                            // the chained call returns.
                            switch (sGuestType) {
                                case "HOTEL_GUEST":
                                    bt_Click("btHotelGuest");
                                    break;
                                case "BY_RES":
                                    bt_Click("btHasReservation");
                                    break;
                                default:
                                    bt_Click("btAddItems");
                                    break;
                            }
                        }
                    }
                    SelectedTable_Changed();
                    break;
                // Takes an order for the current bill. A waiter and a diner count are ensured
                // first. The CashRegister dialog collects items, and the active items go into a
                // delivery invoice: a new one for the bill's first order, or added to the existing
                // one. The bill records the invoice, credit dishes, prepaid meals and unfired
                // dishes. Kitchen tickets print for bon types 1 and 2.
                case "btAddItems": {
                    int iPMSOrder = 0;
                    int iLastCreated_InvoiceId = 0;
                    Int16 iWaiterId = 0;

                    // The chosen table is exposed through iTableId.
                    _iTableId = _iSelectedTableId;
                    if (_iTableId == 0) {
                        webBrowser2.Document.GetElementById("lblRemark").InnerHtml = _Token.Dictionary.Translate("select", _Token.eLang) + " " + _Token.Dictionary.Translate("table", _Token.eLang);
                        return;
                    }
                    aRestTable = new CRestTable(_Token, _mdb, _Service);
                    aRestTable.LoadFromDB(_Item.iItemId, _iSelectedTableId);
                    aRestTable.sTableName = _sTableName = RestTables.GetTablePointer(_iSelectedTableId).sTableName;
                    // Unlike btTable, diners are not zeroed before asking. If the calculator is
                    // then cancelled, diners and waiter are cleared and saved, and the flow stops
                    // below.
                    if (aRestTable.Table_Info.iWaiterId == 0 || aRestTable.Table_Info.iDiners == 0) {
                        string title=_Token.Dictionary.Translate("select", _Token.eLang) + " " + _Token.Dictionary.Translate("Waiter", _Token.eLang);
                        DlgSelect_BigButtons dlgSelectClerk = new DlgSelect_BigButtons(_Token, _mdb, title,GetWaitersList().ToArray());
                        dlgSelectClerk.ShowDialog(this);
                        if (dlgSelectClerk.DialogResult == DialogResult.OK)
                            aRestTable.Table_Info.iWaiterId = (Int16)dlgSelectClerk.iClerkId;
                        if (aRestTable.Table_Info.iWaiterId > 0) {
                            i = 0;
                            calc = new DlgCalculator(eDlgDigits_t.Integer);
                            calc.ShowDialog(this);
                            if (calc.DialogResult == DialogResult.OK)
                                i = calc.iResult;
                            aRestTable.Table_Info.iDiners = Convert.ToInt16(i);
                            if (aRestTable.Table_Info.iDiners > 0)
                                aRestTable.Table_Info.dtCreated = DateTime.Now;
                            else {
                                aRestTable.Table_Info.iWaiterId = 0;
                                aRestTable.Table_Info.iDiners = 0;
                            }
                            do {
                                bRet = aRestTable.InsUpd();
                            } while (bRet == false && CMsg.Show(this, _Token, _mdb.Msg(12, _Token.eLang), MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning) == DialogResult.Retry);
                        }
                    }
                    // No order can be taken for a table still lacking a waiter or diners.
                    if (aRestTable.Table_Info.iWaiterId == 0 || aRestTable.Table_Info.iDiners == 0) {
                        return;
                    }
                    // With no bills yet, the invoice key, client and order all start at 0, which
                    // leads to a new invoice.
                    aTableBill = aRestTable.Table_Info.Bills.Count > 0 ? (CTableBill)aRestTable.Table_Info.Bills[_iBillIndex] : null;
                    iInvoiceInternalKey = aTableBill != null ? aTableBill.iInvoiceInternalKey : 0;
                    iCustId = aTableBill != null ? aTableBill.iClientId : 0;
                    iPMSOrder = aTableBill != null ? aTableBill.iOrderId : 0;
                    iWaiterId = aRestTable.Table_Info.iWaiterId;

                    // The order dialog gets the shared department and extras lists and the table
                    // name.
                    frm = new CashRegister(_Token, _Item.iItemId, _mdb, eCashRegisterForm_t.Resturante);
                    frm.eItemsType = eItemsType_t.RestaurantOnly;
                    frm.lstDepts = _lstDepts;
                    frm.lstExtras = _lstExtras;
                    frm.sTableName = _sTableName;
                    // The bill's credit dishes, prepaid meals and unfired dishes are passed as
                    // strings and read back after the dialog, so the dialog can change them.
                    if (aRestTable.Table_Info.Bills.Count > 0) {
                        frm.sCreditDishes = ((CTableBill)aRestTable.Table_Info.Bills[_iBillIndex]).CreditDishes.ToString();
                        frm.sPrePaidMeals = ((CTableBill)aRestTable.Table_Info.Bills[_iBillIndex]).PrePaidMeals.ToString();
                        frm.sFires = ((CTableBill)aRestTable.Table_Info.Bills[_iBillIndex]).NotYetFired.ToString();
                    }
                    frm.ShowDialog(this);
                    // Cancelling the order dialog leaves the bill and invoice untouched.
                    if (frm.DialogResult != DialogResult.OK) break;
                    bool bFillInvoice = true;
                    List<CCashRegItem> lstItems;
                    ArrayList alToDel = new ArrayList();
                    lstItems = frm.RetVal_ItemsList;
                    // Inactive items are dropped. Indexes are collected first and removed from the
                    // highest down, so the earlier ones stay valid: with inactive items at 1 and
                    // 3, item 3 is removed before item 1.
                    for (i = 0; i < lstItems.Count; i++) {
                        if (lstItems[i].bActive == false)
                            alToDel.Add(i);
                    }
                    for (i = alToDel.Count; i > 0; i--)
                        lstItems.RemoveAt(Convert.ToInt32(alToDel[i - 1]));
                    // Nothing active means no invoice and no bill change.
                    if (lstItems.Count <= 0)
                        break;


                    if (_Token.eAppMode == AppMode.OnLine && _Service == null)
                        _Service = new CWebService(_Token);
                    // Offline and online invoices differ in type; the online one needs the web
                    // service before it writes.
                    if (_Token.eAppMode == AppMode.OffLine) aInvoice = new CInvoiceOffLine(_Token, _mdb);
                    else {
                        aInvoice = new CInvoiceOnLine(_Token, _mdb);
                        if (_Service == null) _Service = new CWebService(_Token);
                        ((CInvoiceOnLine)aInvoice).Service = _Service;
                    }
                    // Orders always form a delivery document; payment later writes a separate
                    // invoice that references it.
                    aInvoice.InvoiceType = eInvoiceType_t.Delivery;


                    DataSet ds;
                    int iLastCreated_InvoiceInternalKey;

                    if (bFillInvoice)
                        bFillInvoice = FillInvoice_Dellivery(_Item, ref aInvoice, iCustId, lstItems, aRestTable.Table_Info);
                    if (bFillInvoice) {
                        // A bill without an invoice key gets a new delivery invoice; later orders
                        // on the bill add lines to that same invoice.
                        if (iInvoiceInternalKey == 0) {
                            ds = null;
                            if (_Token.eAppMode == AppMode.OnLine) {
                                int aPrintInvoice = 0;
                                // Online insert returns a dataset whose first row carries the new
                                // internal key and invoice id. A null dataset means failure.
                                ds = aInvoice.DBInsert(_Item, (int)iWaiterId, aPrintInvoice);
                                bFillInvoice = (ds != null);
                                if (bFillInvoice) {
                                    _iLastCreated_InvoiceInternalKey = iLastCreated_InvoiceInternalKey = Convert.ToInt32(ds.Tables[0].Rows[0]["iInvoiceInternalKey"]);
                                    iInvoiceInternalKey = iLastCreated_InvoiceInternalKey;
                                    iLastCreated_InvoiceId = Convert.ToInt32(ds.Tables[0].Rows[0]["iInvoiceId"]);
                                }
                            }
                            else {
                                // Offline insert returns a positive count on success; the new key
                                // and id are then read from the invoice object.
                                bFillInvoice = (aInvoice.DBInsert(_Item, aInvoice.lstInvoiceLines, (int)iWaiterId) > 0);
                                if (bFillInvoice) {
                                    _iLastCreated_InvoiceInternalKey = iLastCreated_InvoiceInternalKey = aInvoice.iInvoiceInternalKey;
                                    iInvoiceInternalKey = iLastCreated_InvoiceInternalKey;
                                    iLastCreated_InvoiceId = aInvoice.iInvoiceId;
                                }
                            }
                        }
                        else {
                            // Adds this order's lines to the bill's existing delivery invoice.
                            aInvoice.iInvoiceInternalKey = iInvoiceInternalKey;
                            bFillInvoice = aInvoice.DBInsert_ToExistsInvoice(_Item);
                        }
                    }
                    // Bill bookkeeping runs only after the invoice write succeeded, so the table
                    // never points at an invoice that was not written.
                    if (bFillInvoice) {
                        // Three cases follow. A bill without an invoice records the new invoice
                        // and all order details. A table that gained a waiter records it.
                        // Otherwise only credit dishes and unfired dishes are refreshed on the
                        // existing bill.
                        if (aRestTable.Table_Info.Bills.Count == 0 || Convert.ToInt32(((CTableBill)aRestTable.Table_Info.Bills[_iBillIndex]).iInvoiceInternalKey) == 0) {
                            if (aRestTable.Table_Info.Bills.Count == 0) {
                                // A table with no bills gets its first bill here, which becomes
                                // index 0.
                                aTableBill = new CTableBill();
                                aRestTable.Table_Info.Bills.Add(aTableBill);
                            }
                            else {
                                aTableBill = (CTableBill)aRestTable.Table_Info.Bills[_iBillIndex];
                            }
                            aTableBill.iInvoiceInternalKey = iInvoiceInternalKey;
                            aTableBill.iInvoiceId = iLastCreated_InvoiceId;
                            aRestTable.Table_Info.iWaiterId = iWaiterId;
                            aTableBill.iOrderId = iPMSOrder;
                            aTableBill.iClientId = iCustId;
                            // An empty credit-dishes string from the dialog keeps the bill's
                            // existing credit dishes.
                            if (frm.sCreditDishes.Length > 0)
                                aTableBill.CreditDishes.FromString(frm.sCreditDishes);
                            aTableBill.PrePaidMeals.FromString(frm.sPrePaidMeals);
                            aTableBill.NotYetFired.FromString(frm.sFires);
                            do {
                                bFillInvoice = aRestTable.InsUpd();
                            } while (bFillInvoice == false && CMsg.Show(this, _Token, _mdb.Msg(12, _Token.eLang), MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning) == DialogResult.Retry);
                        }
                        else if (aRestTable.Table_Info.iWaiterId == 0 && iWaiterId > 0) {
                            aRestTable.Table_Info.iWaiterId = iWaiterId;
                            do {
                                bFillInvoice = aRestTable.InsUpd();
                            } while (bFillInvoice == false && CMsg.Show(this, _Token, _mdb.Msg(12, _Token.eLang), MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning) == DialogResult.Retry);
                        }
                        else {
                            aTableBill = (CTableBill)aRestTable.Table_Info.Bills[_iBillIndex];
                            aTableBill.CreditDishes.FromString(frm.sCreditDishes);
                            aTableBill.NotYetFired.FromString(frm.sFires);
                            do {
                                bFillInvoice = aRestTable.InsUpd();
                            } while (bFillInvoice == false && CMsg.Show(this, _Token, _mdb.Msg(12, _Token.eLang), MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning) == DialogResult.Retry);
                        }
                        // Marks the bill as dessert once any ordered item belongs to the dessert
                        // department. An item counts when its extra type equals that department,
                        // or its sub-department is a descendant of it. Checking stops once the
                        // flag is set.
                        if (aTableBill.bDessert == false) {
                            foreach (CCashRegItem li in lstItems) {
                                if (aTableBill.bDessert == false) {
                                    EldeTro.Cache.bxItemExtrasPriceList a_bxItemExtrasPriceList = _DBInterface.ItemExtrasPriceList(_Item.iItemId, (int)li.iExtraId);
                                    aTableBill.bDessert = (_iDessertDept == a_bxItemExtrasPriceList.iExtraType);
                                    if (aTableBill.bDessert == false) aTableBill.bDessert = _DeptsRelations.IsSonOf(_iDessertDept, a_bxItemExtrasPriceList.iSubDeptId);
                                }
                            }
                            // The table is saved again only when the dessert flag was newly set.
                            do {
                                if (aTableBill.bDessert) bFillInvoice = aRestTable.InsUpd();
                            } while (bFillInvoice == false && CMsg.Show(this, _Token, _mdb.Msg(12, _Token.eLang), MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning) == DialogResult.Retry);
                        }
                        // A kitchen ticket prints for bon type 1, and then one for type 2, only if
                        // at least one item has that type. The full item list is passed with the
                        // type.
                        Int16 iBonType = 1;
                        bRet = false;
                        for (i = 0; i < lstItems.Count && bRet == false; i++)
                            bRet = lstItems[i].iBonType == iBonType;
                        if (bRet)
                            CRestuarant.PrintBon(_Token, _mdb, aRestTable, iBonType, lstItems, aInvoice.iHPIndex, aInvoice.iCashRegistrNo, _lstExtras);
                        iBonType = 2;
                        bRet = false;
                        for (i = 0; i < lstItems.Count && bRet == false; i++)
                            bRet = lstItems[i].iBonType == iBonType;
                        if (bRet)
                            CRestuarant.PrintBon(_Token, _mdb, aRestTable, iBonType, lstItems, aInvoice.iHPIndex, aInvoice.iCashRegistrNo, _lstExtras);
                        // Re-renders the grid and side panel so the new flags and elapsed time
                        // show.
                        LoadGui(true);
                        SelectedTable_Changed();
                    }
                    break;
                }
                // Prints a temporary bill for the current bill's invoice. It needs an invoice and,
                // online, successful replication. It loads the invoice lines through the second
                // statement of the "Restaurant" query set, reads business index and register from
                // the invoice header, and adds the room name for hotel guests. The bill is then
                // marked printed.
                case "btBrintBill": {
                    i = 0;
                    _iTableId = _iSelectedTableId;
                    if (_iTableId == 0) {
                        webBrowser2.Document.GetElementById("lblRemark").InnerHtml = _Token.Dictionary.Translate("select", _Token.eLang) + " " + _Token.Dictionary.Translate("table", _Token.eLang);
                        return;
                    }
                    aRestTable = new CRestTable(_Token, _mdb, _Service);
                    aRestTable.LoadFromDB(_Item.iItemId, _iSelectedTableId);
                    aRestTable.sTableName = _sTableName = RestTables.GetTablePointer(_iSelectedTableId).sTableName;
                    // With no bills, or a bill without an invoice, the key is 0 and "bill empty"
                    // is shown.
                    i = aRestTable.Table_Info.Bills.Count > 0 ? Convert.ToInt32(((CTableBill)aRestTable.Table_Info.Bills[_iBillIndex]).iInvoiceInternalKey) : 0;
                    if (i == 0) {
                        // Word order follows the text direction: left-to-right shows "bill empty";
                        // otherwise the words are reversed to "empty bill".
                        if (_Token.eLangDir == eDir_t.ltr) {
                            webBrowser2.Document.GetElementById("lblRemark").InnerHtml = _Token.Dictionary.Translate("bill", _Token.eLang) + " " + _Token.Dictionary.Translate("empty", _Token.eLang);
                            return;
                        }
                        webBrowser2.Document.GetElementById("lblRemark").InnerHtml = _Token.Dictionary.Translate("empty", _Token.eLang) + " " + _Token.Dictionary.Translate("bill", _Token.eLang);
                        return;
                    }
                    bRet = true;
                    if (_Token.eAppMode == AppMode.OnLine) {
                        bRet = ReplInvoices();
                    }
                    if (bRet == false) {
                        CMsg.Show(this, _Token, _mdb.Msg(4, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        break;
                    }
                    aTableBill = (CTableBill)aRestTable.Table_Info.Bills[_iBillIndex];

                    CItem aItem = _Token.GetItem(_Item.iItemId);
                    sMsg = _mdb.SQLQuery("Restaurant");
                    // The query set is split on '~' and its second statement is filled with the
                    // invoice item id and the invoice key.
                    sMsg = sMsg.Split(Convert.ToChar("~"))[1];
                    sMsg = sMsg.Replace("@iItemId", _Item.iInvoiceItemId.ToString());
                    sMsg = sMsg.Replace("@iInvoiceInternalKey", i.ToString());
                    DataSet ds2 = _mdb.ds(sMsg);
                    ArrayList alItems = new ArrayList();
                    for (int ii = 0; ii < ds2.Tables[0].Rows.Count; ii++) {
                        DataRow dr = ds2.Tables[0].Rows[ii];
                        CCashRegItem aCashRegItem = new CCashRegItem();
                        aCashRegItem.iExtraId = Convert.ToInt16(dr["iItemInternalKey"]);
                        aCashRegItem.iQty = Convert.ToInt16(dr["iQty"]);
                        aCashRegItem.sDesc = dr["sDesc"].ToString();
                        aCashRegItem.cUnitPrice = Convert.ToDecimal(dr["cUnitPrice"]);
                        aCashRegItem.cDiscountPercent = Convert.ToDecimal(dr["cDiscountPercent"]);
                        int iRefType = 0;
                        try {
                            iRefType = Convert.ToInt32(dr["iRefType"]);
                        }
                        catch { }
                        // A line whose iRefType is 10 gets coupon id 999 on the item passed to the
                        // printer.
                        if (iRefType == 10) aCashRegItem.iCouponId = 999;
                        alItems.Add(aCashRegItem);
                    }
                    // Reads the invoice header's business index and register number; the header
                    // row is expected to exist after replication.
                    sMsg = string.Format("select iHPIndex, iCashRegistrNo from InvoiceHeader where iItemId = {0} and iInvoiceInternalKey = {1}", aItem.iInvoiceItemId, i);
                    ds2 = _mdb.ds(sMsg);
                    Int16 iHPIndex = Convert.ToInt16(ds2.Tables[0].Rows[0]["iHPIndex"]);
                    Int16 iCashRegistrNo = Convert.ToInt16(ds2.Tables[0].Rows[0]["iCashRegistrNo"]);
                    string sRoomName = "";
                    // Only a bill tied to a reservation line prints a room name, found through the
                    // reservation's room id.
                    if (aTableBill.iReservationsLineId > 0) {
                        Int16 iRoomId = Convert.ToInt16(_mdb.ExecuteIntScalar(string.Format("SELECT iRoomId from Reservations where iItemId = {0} and iLineId = {1}", _Item.iItemId, aTableBill.iReservationsLineId)));
                        if (iRoomId > 0)
                            sRoomName = _mdb.ExecuteScaler(string.Format("select sRoomName from tblSIRoomsNames where iItemId = {0} and iRoomId = '{1}'", _Item.iItemId, iRoomId));
                    }
                    CRestuarant.PrintTempBill(_Token, _mdb, aRestTable, alItems, iHPIndex, iCashRegistrNo, sRoomName);
                    ((CTableBill)aRestTable.Table_Info.Bills[_iBillIndex]).bPrinted = true;
                    // The printed flag is saved once, without the retry prompt.
                    aRestTable.InsUpd();
                    // When a table has several bills and the first one was printed, message 377 is
                    // shown.
                    if (aRestTable.Table_Info.Bills.Count > 1 && _iBillIndex == 0)
                        CMsg.Show(this, _Token, _mdb.Msg(377, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Information);
                    LoadGui(true);
                    SelectedTable_Changed();
                    break;
                }
                // Three payment commands share this flow. Each checks the register is not closed,
                // needs a bill with a delivery invoice, replicates invoices online, and loads that
                // invoice's lines. Then it either charges the room or reservation, issues a credit
                // invoice to a chosen client, or takes payment in the pay dialog. It writes a
                // closing invoice joined to the delivery invoice, prints it, and updates the
                // bill's paid amount.
                case "btPayTable":
                case "btPay_Credit":
                case "btPay_AddToReservation": {
                    // The newest history line for this register decides whether it is closed. If
                    // that line's action is a closure, no payment is taken.
                    sMsg = string.Format("select max(iLineId) from CashRegisterHistory where iItemId= {0} and iCashRegisterNo = {1}", _Token.Item.iInvoiceItemId, _iCashRegistrNo);
                    int iLineId = _mdb.ExecuteIntScalar(sMsg);
                    CCashRegHistory_sValue2Ints_1Decimal oCashRegHistory_sValue2Ints_1Decimal = new CCashRegHistory_sValue2Ints_1Decimal();
                    oCashRegHistory_sValue2Ints_1Decimal.FillByLineId(new CDBInterface(_mdb), _Item.iInvoiceItemId, _iCashRegistrNo, iLineId);
                    if (oCashRegHistory_sValue2Ints_1Decimal._eActionType == eCashRegHistory_ActionType_t.Closure) {
                        webBrowser2.Document.GetElementById("lblRemark").InnerHtml = _Token.Dictionary.Translate("CashRegistr", _Token.eLang) + " " + _Token.Dictionary.Translate("Closed", _Token.eLang);
                        return;
                    }
                    i = 0;
                    iClientId = 0;
                    _iTableId = _iSelectedTableId;
                    if (_iTableId == 0) {
                        webBrowser2.Document.GetElementById("lblRemark").InnerHtml = _Token.Dictionary.Translate("select", _Token.eLang) + " " + _Token.Dictionary.Translate("table", _Token.eLang);
                        return;
                    }
                    aRestTable = new CRestTable(_Token, _mdb, _Service);
                    aRestTable.LoadFromDB(_Item.iItemId, _iSelectedTableId);
                    aRestTable.sTableName = _sTableName = RestTables.GetTablePointer(_iSelectedTableId).sTableName;
                    // Selects the current bill; its invoice key and client drive the rest of the
                    // flow.
                    aTableBill = aRestTable.Table_Info.Bills.Count > 0 ? (CTableBill)aRestTable.Table_Info.Bills[_iBillIndex] : null;
                    i = aTableBill != null ? aTableBill.iInvoiceInternalKey : 0;
                    iClientId = aTableBill != null ? aTableBill.iClientId : 0;
                    if (i == 0) {
                        if (_Token.eLangDir == eDir_t.ltr) {
                            webBrowser2.Document.GetElementById("lblRemark").InnerHtml = _Token.Dictionary.Translate("bill", _Token.eLang) + " " + _Token.Dictionary.Translate("empty", _Token.eLang);
                            return;
                        }
                        webBrowser2.Document.GetElementById("lblRemark").InnerHtml = _Token.Dictionary.Translate("empty", _Token.eLang) + " " + _Token.Dictionary.Translate("bill", _Token.eLang);
                        return;
                    }
                    bRet = true;
                    if (_Token.eAppMode == AppMode.OnLine) {
                        bRet = ReplInvoices();
                    }
                    if (bRet == false) {
                        CMsg.Show(this, _Token, _mdb.Msg(4, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        break;
                    }
                    eInvoiceType_t eBaseInvoiceType = eInvoiceType_t.InvoiceReciept;
                    string sCardNo = "";
                    CRoomChargeInfo aRoomChargeInfo = null;
                    eCashRegisterForm_t eCashRegisterForm_t = eCashRegisterForm_t.None;
                    CCashReg_Items aCashReg_Items = null;
                    aCashReg_Items = new CCashReg_Items();
                    CCashRegItem aCashRegItem2 = null;
                    // Reads the delivery invoice's lines straight from InvoiceLines to rebuild the
                    // items and total.
                    sMsg = string.Format("select * from InvoiceLines where iItemId = {0} and iInvoiceInternalKey = {1}", _Item.iInvoiceItemId, i);
                    DataSet ds = _mdb.ds(sMsg);
                    for (int ii = 0; ii < ds.Tables[0].Rows.Count; ii++) {
                        DataRow dr = ds.Tables[0].Rows[ii];
                        aCashRegItem2 = new CCashRegItem();
                        aCashRegItem2.iExtraId = Convert.ToInt16(dr["iItemInternalKey"]);
                        aCashRegItem2.iQty = Convert.ToInt16(dr["iQty"]);
                        aCashRegItem2.sDesc = dr["sDesc"].ToString();
                        aCashRegItem2.cUnitPrice = Convert.ToDecimal(dr["cUnitPrice"]);
                        // The stored discount is an amount; it is turned back into a percent. A
                        // discount of 5 on unit price 25 with quantity 2 gives 100*5/(25*2) = 10%.
                        // Absolute values keep returns positive.
                        decimal cDiscount = Convert.ToDecimal(dr["cDiscount"]);
                        if (cDiscount != 0)
                            aCashRegItem2.cDiscountPercent = Math.Abs(100 * cDiscount / (aCashRegItem2.cUnitPrice * Math.Abs(aCashRegItem2.iQty)));
                        bool bCoupon = false;
                        try {
                            bCoupon = Convert.ToInt32(dr["iRefType"]) == (int)eRefType_t.Coupon;
                        }
                        catch { }
                        // Coupon lines keep their coupon id and number so the closing invoice can
                        // repeat them.
                        if (bCoupon) {
                            aCashRegItem2.iCouponId = Convert.ToInt16(dr["iRefId"]);
                            aCashRegItem2.sCouponNo = dr["iRefId2"].ToString();
                        }
                        aCashReg_Items.InsertItem(aCashRegItem2);
                    }
                    CashRegister_PayDialog dlgPay = null;
                    decimal cPaidSoFar = 0;
                    if (aTableBill == null)
                        aTableBill = aRestTable.Table_Info.Bills.Count > 0 ? (CTableBill)aRestTable.Table_Info.Bills[_iBillIndex] : null;
                    string sWalkInCustomer_Name = "";
                    string sWalkInCustomer_Id = "";
                    // Payment runs when there is an amount or coupons and at least one item; a
                    // zero total falls through to the no-payment closing below.
                    if (aCashReg_Items.cTotal > 0 || aCashReg_Items.bHasCoupons) {
                        if (aCashReg_Items.iTotal > 0) {
                            // Room or reservation charge. A bill without an order first gets one
                            // from a room lookup. A bill with no order and no reservation line
                            // stops here. The charge runs in lobby-bar mode with a pending invoice
                            // after confirmation.
                            if (sId == "btPay_AddToReservation") {
                                if (aTableBill.iOrderId == 0) {
                                    aTableBill = aRestTable.Table_Info.Bills.Count > 0 ? (CTableBill)aRestTable.Table_Info.Bills[_iBillIndex] : null;
                                    if (aTableBill == null) {
                                        aTableBill = new CTableBill();
                                        aRestTable.Table_Info.Bills.Add(aTableBill);
                                    }
                                    if (aTableBill.iOrderId == 0) {
                                        aRoomChargeInfo = null;
                                        // A numeric room number is looked up by name. Then the
                                        // active reservation line for that room is found whose
                                        // dates span today, taking its client, or the order's
                                        // client when the line has none.
                                        if (_bAllRoomsNamesAreNumbers) {
                                            calc = new DlgCalculator(eDlgDigits_t.Integer);
                                            calc.Name = _Token.Dictionary.Translate("RoomNoName", _Token.eLang);
                                            calc.ShowDialog(this);
                                            if (calc.DialogResult == DialogResult.OK) {
                                                i = calc.iResult;
                                                sWalkInCustomer_Name = i.ToString();
                                                Int16 iRoomId = 0;
                                                iRoomId = Convert.ToInt16(_mdb.ExecuteIntScalar(string.Format("select iRoomId from tblSIRoomsNames where iItemId = {0} and sRoomName = '{1}'"
                                                    , _Item.iItemId, sWalkInCustomer_Name)));
                                                if (iRoomId > 0) {
                                                    sMsg = "select iItemId, iOrderId, iLineId, iClientId from Reservations where iItemId = {0} and iLineType = 0 and iStatus = 1 and iLineStatus = 1 and iRoomId = {1} and '{2}' between dtStart and dtEnd";
                                                    sMsg = string.Format(sMsg, _Token.iItemId, iRoomId, DateTime.Now.ToString("yyyy-MM-dd"));
                                                    ds = _mdb.ds(sMsg);
                                                    if (ds.Tables[0].Rows.Count > 0) {
                                                        if (aRoomChargeInfo == null) aRoomChargeInfo = new CRoomChargeInfo();
                                                        aRoomChargeInfo.iItemId = Convert.ToInt16(ds.Tables[0].Rows[0]["iItemId"]);
                                                        aRoomChargeInfo.iOrderId = Convert.ToInt32(ds.Tables[0].Rows[0]["iOrderId"]);
                                                        aRoomChargeInfo.iReservationsLineId = Convert.ToInt32(ds.Tables[0].Rows[0]["iLineId"]);
                                                        aRoomChargeInfo.iClientId = Convert.ToInt32(ds.Tables[0].Rows[0]["iClientId"]);
                                                        if (aRoomChargeInfo.iClientId == 0) {
                                                            sMsg = string.Format("select iClientId from Orders where iItemId = {0} and iLineType = 0 and iOrderId = {1}", aRoomChargeInfo.iItemId, aRoomChargeInfo.iOrderId);
                                                            aRoomChargeInfo.iClientId = _mdb.ExecuteIntScalar(sMsg);
                                                        }
                                                    }
                                                    else
                                                        CMsg.Show(this, _Token, _Token.Dictionary.Translate("guest", _Token.eLang) + " " + _Token.Dictionary.Translate("NotExists", _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Information);
                                                }
                                                else
                                                    CMsg.Show(this, _Token, _Token.Dictionary.Translate("room", _Token.eLang) + " " + _Token.Dictionary.Translate("NotExists", _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Information);
                                            }
                                        }
                                        else {
                                            // Non-numeric room names are chosen in DlgSelectRoom,
                                            // which also returns the guest name.
                                            DlgSelectRoom dlg = new DlgSelectRoom();
                                            aRoomChargeInfo = dlg.SelectRoom(_Token, this, _mdb, ref sWalkInCustomer_Name);
                                            if (aRoomChargeInfo == null)
                                                CMsg.Show(this, _Token, _Token.Dictionary.Translate("guest", _Token.eLang) + " " + _Token.Dictionary.Translate("NotExists", _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Information);
                                        }
                                        // The guest is attached to the bill only after the user
                                        // confirms the client name shown with message 360.
                                        if (aRoomChargeInfo != null) {
                                            string sStrTitle = _Token.Dictionary.Translate("ClientName", _Token.eLang) + ":\n";
                                            sStrTitle = sStrTitle + _mdb.sClientName(_Item.iItemId, aRoomChargeInfo.iClientId);
                                            sStrTitle = sStrTitle + " \n" + _mdb.Msg(360, _Token.eLang);
                                            if (CMsg.Show(this, _Token, sStrTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.OK) {
                                                aTableBill.iOrderId = aRoomChargeInfo.iOrderId;
                                                aTableBill.iClientId = aRoomChargeInfo.iClientId;
                                                aTableBill.iReservationsLineId = aRoomChargeInfo.iReservationsLineId;
                                            }
                                        }
                                    }
                                }
                                if (aTableBill.iOrderId == 0 && aTableBill.iReservationsLineId == 0)
                                    break;
                                eCashRegisterForm_t = eCashRegisterForm_t.LobbyBar;
                                aRoomChargeInfo = new CRoomChargeInfo();
                                aRoomChargeInfo.iItemId = _Item.iItemId;
                                aRoomChargeInfo.iClientId = aTableBill.iClientId;
                                aRoomChargeInfo.iOrderId = aTableBill.iOrderId;
                                aRoomChargeInfo.iReservationsLineId = aTableBill.iReservationsLineId;
                                aRoomChargeInfo.sClientName = _mdb.sClientName(_Item.iItemId, aTableBill.iClientId);
                                string sPMSJourney;
                                // Message 368 confirms a room charge; a charge to a reservation
                                // without a room line uses a translated prompt plus message 235.
                                if (aTableBill.iReservationsLineId > 0)
                                    sPMSJourney = _mdb.Msg(368, _Token.eLang);
                                else
                                    sPMSJourney = _Token.Dictionary.Translate("charge", _Token.eLang) + " " + _Token.Dictionary.Translate("reservation", _Token.eLang) + "\n" + _mdb.Msg(235, _Token.eLang);
                                if (CMsg.Show(this, _Token, sPMSJourney, MessageBoxButtons.OKCancel, MessageBoxIcon.Question) != DialogResult.OK)
                                    break;
                            }
                            else if (sId == "btPay_Credit") {
                                eBaseInvoiceType = eInvoiceType_t.InvoiceCredit;
                                if (aTableBill.iClientId == 0) {
                                    frmList frmClients = new frmList(_Token, _mdb);
                                    frmClients.Title = _Token.Dictionary.Translate("ClientsList", _Token.eLang);
                                    frmClients.sXslPath = XslFactory.XmlXslPath(_Token, _mdb, _Token.eLang, "List.xsl");
                                    sMsg = _mdb.SQLQuery("ClientList_Like");
                                    sMsg = sMsg.Replace("@iItemId", _Token.Item.iParentItemId.ToString());
                                    sMsg = sMsg.Split(Convert.ToChar("~"))[0];
                                    iClientId = 0;
                                    frmClients.sSQL = sMsg;
                                    frmClients.sFindWord = "";
                                    frmClients.ShowDialog(this);
                                    if (frmClients.DialogResult == DialogResult.OK) {
                                        try {
                                            iClientId = Convert.ToInt32(frmClients.sRetVal);
                                        }
                                        catch {
                                            iClientId = 0;
                                        }
                                    }
                                    if (iClientId > 0) {
                                        aTableBill.iClientId = iClientId;
                                    }
                                }
                                if (aTableBill.iClientId == 0) break;
                                if (CMsg.Show(this, _Token, _Token.Dictionary.Translate("Create", _Token.eLang) + " " + _Token.Dictionary.Translate("Invoice", _Token.eLang) + ".\n"
                                    + _mdb.Msg(235, _Token.eLang), MessageBoxButtons.OKCancel, MessageBoxIcon.Question) != DialogResult.OK) break;
                            }
                            else if (eCashRegisterForm_t != eCashRegisterForm_t.LobbyBar) {
                                dlgPay = new CashRegister_PayDialog(_Token, _mdb, eCashRegister_PayDlg_t.Reg);
                                if (aTableBill.iClientId > 0) dlgPay.bShowClientName = false;
                                else dlgPay.bShowClientName = true;
                                dlgPay.bAllowPartlyPayment = true;
                                for (i = 0; aCashReg_Items.lstPaid_TenderLines != null
                                    && i < aCashReg_Items.lstPaid_TenderLines.Count; i++) {
                                    CInvoiceTenderLine CasherTender = (CInvoiceTenderLine)aCashReg_Items.lstPaid_TenderLines[i];
                                    cPaidSoFar = cPaidSoFar + CasherTender.cAmount;
                                }
                                // The dialog asks for what is still owed: a total of 300 with 120
                                // already paid asks for 180.
                                dlgPay.cAmount = aCashReg_Items.cTotal - aTableBill.cPaid;
                                if (aCashReg_Items.lstPaid_TenderLines == null)
                                    aCashReg_Items.lstPaid_TenderLines = new ArrayList();
                                dlgPay.lstPaid_TenderLines = aCashReg_Items.lstPaid_TenderLines;
                                // The dialog is shown only for an invoice-receipt with a positive
                                // total; otherwise its result stays unset.
                                if (eBaseInvoiceType == eInvoiceType_t.InvoiceReciept && aCashReg_Items.cTotal > 0) {
                                    if (sCardNo.Length > 0) {
                                        dlgPay.sCCNumber_ByMagneticReader = sCardNo;
                                        sCardNo = "";
                                        dlgPay.bFastLane = true;
                                    }
                                    dlgPay.ShowDialog(this);
                                }
                            }
                            bool bDontFillInvoice = false;
                            // A bill made only of coupons, with no room charge, asks message 371.
                            // Yes lets the flow go on without a pay dialog.
                            if (aCashReg_Items.cTotal == 0 && aCashReg_Items.bHasCoupons && aRoomChargeInfo == null) {
                                string msg2 = _Token.Dictionary.Translate("Coupons", _Token.eLang) + " - " + _mdb.Msg(371, _Token.eLang);
                                if (CMsg.Show(this, _Token, msg2, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.OK)
                                    bDontFillInvoice = true;
                            }
                            // A room charge that also carries coupons only shows a fixed notice
                            // here; it is then routed like a normal payment by the check below.
                            if (eCashRegisterForm_t == eCashRegisterForm_t.LobbyBar && aRoomChargeInfo != null) {
                                if (aRoomChargeInfo.iReservationsLineId > 0 || aRoomChargeInfo.iOrderId > 0) {
                                    if (aCashReg_Items.bHasCoupons) {
                                        string sMsgCoupons = "חיוב חדר, עם שוברים, לא נתמך כרגע";
                                        CMsg.Show(this, _Token, sMsgCoupons, MessageBoxButtons.OK, MessageBoxIcon.Question);
                                    }
                                }
                            }
                            // Every case except a room charge with a reservation or order and no
                            // coupons needs the pay dialog confirmed, or a credit invoice with a
                            // positive total. The one exception is a coupons-only bill where the
                            // user chose not to fill an invoice. Anything else ends the flow.
                            if (eCashRegisterForm_t != eCashRegisterForm_t.LobbyBar || aRoomChargeInfo == null
                                || ((aRoomChargeInfo.iReservationsLineId <= 0 && aRoomChargeInfo.iOrderId <= 0) || aCashReg_Items.bHasCoupons)) {
                                if ((aCashReg_Items.cTotal == 0 && aCashReg_Items.bHasCoupons && bDontFillInvoice) == false || aRoomChargeInfo != null) {
                                    if (dlgPay == null || dlgPay.DialogResult != DialogResult.OK) {
                                        if (eBaseInvoiceType != eInvoiceType_t.InvoiceCredit || aCashReg_Items.cTotal <= 0)
                                            break;
                                    }
                                }
                            }
                            sWalkInCustomer_Id = "";
                            // A walk-in's name and id typed in the pay dialog go on the invoice
                            // when the bill has no client.
                            if (dlgPay != null && aCashReg_Items.cTotal > 0 && aTableBill.iClientId == 0) {
                                sWalkInCustomer_Name = dlgPay.sRetVal_ClientName;
                                sWalkInCustomer_Id = dlgPay.sRetVal_ClientId;
                            }
                            // Arms the change popup; SelectedTable_Changed shows it and clears it
                            // 10 seconds later.
                            if (eCashRegisterForm_t != eCashRegisterForm_t.LobbyBar && dlgPay != null) {
                                _cCashChangeToCustomer = dlgPay.cCashChangeToCustomer;
                                _cCashReceivedFromCustomer = dlgPay.cCashReceivedFromCustomer;
                                _dtLastChangeToCustomerShow = DateTime.Now;
                            }
                            bRet = true;
                            // A room charge posts the whole bill to the reservation as one extra.
                            // Paid marks are updated first, then the extra is added; either
                            // failure shows message 12, and the invoice is not written.
                            if (eCashRegisterForm_t == eCashRegisterForm_t.LobbyBar && aRoomChargeInfo != null) {
                                if (aRoomChargeInfo.iReservationsLineId > 0 || aRoomChargeInfo.iOrderId > 0) {
                                    if (aCashReg_Items != null && aCashReg_Items.lst.Count > 0) {
                                        List<CCashRegItem> lstPostItems = aCashReg_Items.lst;
                                        // Item prices are summed into one line of quantity 1.
                                        // Items of 40 and 60 become one line with unit price 100,
                                        // using the restaurant extra as its item.
                                        decimal cTotalPrice = 0;
                                        for (int sz = 0; sz < lstPostItems.Count; sz++)
                                            cTotalPrice = cTotalPrice + lstPostItems[sz].cPrice;
                                        aCashRegItem2 = new CCashRegItem();
                                        aCashRegItem2.bActive = true;
                                        aCashRegItem2.cDiscountPercent = 0;
                                        aCashRegItem2.cUnitPrice = cTotalPrice;
                                        aCashRegItem2.iExtraId = Convert.ToInt16(_iRestaurantExtraId);
                                        aCashRegItem2.iQty = 1;
                                        string s2 = "";
                                        // The line text is translated into the client's language
                                        // and names the bill's delivery invoice id.
                                        eLang_t eLang_t2 = (eLang_t)_mdb.iClientLang(_Item.iItemId, aTableBill.iClientId);
                                        s2 = _Token.Dictionary.Translate("Restaurant", eLang_t2);
                                        s2 = s2 + ", " + _Token.Dictionary.Translate("Reservation", eLang_t2) + " " + _Token.Dictionary.Translate("No.", eLang_t2) + " " + ((CTableBill)aRestTable.Table_Info.Bills[_iBillIndex]).iInvoiceId.ToString();
                                        aCashRegItem2.sDesc = s2;
                                        aCashRegItem2.sRemark = aTableBill.iInvoiceId.ToString();
                                        List<CCashRegItem> aTisuf = new List<CCashRegItem>();
                                        aTisuf.Add(aCashRegItem2);

                                        if (_Token.eAppMode == AppMode.OnLine && _Service == null)
                                            _Service = new CWebService(_Token);
                                        bRet = CPaidProcs.Upd_Paid_Marks(new CDBInterface(_mdb, _Service), _Token.GetItem(aRoomChargeInfo.iItemId).iInvoiceItemId,
                                                aRoomChargeInfo.iItemId, aRoomChargeInfo.iOrderId,
                                                aRoomChargeInfo.iReservationsLineId > 0 ? eResPaidMark_WhatChanged_t.RoomExtrasAdded : eResPaidMark_WhatChanged_t.ResExtrasAdded,
                                                aRoomChargeInfo.iReservationsLineId);

                                        if (bRet) bRet = CMakeRes.AddExtrasToReservation(eCallerOrigion_t.Restaurant, _Token, _Service, _mdb, aRoomChargeInfo.iItemId,
                                                aRoomChargeInfo.iOrderId, eOrderLineType_t.Reservation, aRoomChargeInfo.iReservationsLineId, ref aTisuf);
                                        if (bRet == false) CMsg.Show(this, _Token, _mdb.Msg(12, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    }
                                }
                            }

                            if (_Token.eAppMode == AppMode.OffLine)
                                aInvoice = new CInvoiceOffLine(_Token, _mdb);
                            else {
                                aInvoice = new CInvoiceOnLine(_Token, _mdb);
                                if (_Service == null) _Service = new CWebService(_Token);
                                ((CInvoiceOnLine)aInvoice).Service = _Service;
                            }
                            // The closing invoice uses the chosen base type, receipt or credit, or
                            // Pending for room charges.
                            if (eCashRegisterForm_t != eCashRegisterForm_t.LobbyBar) {
                                aInvoice.InvoiceType = eBaseInvoiceType;
                            }
                            else {
                                aInvoice.InvoiceType = eInvoiceType_t.Pending;
                            }
                            // A partial payment bills only what was taken. With a total of 300 and
                            // 180 paid in the dialog, the invoice amount is 180. With no dialog,
                            // the amount still owed on the bill is used.
                            decimal cFillPayment = aCashReg_Items.cTotal - aTableBill.cPaid;
                            // A dialog that took exactly the total keeps the remaining-amount
                            // value; with nothing paid before, the two are equal.
                            if (dlgPay != null && dlgPay.cPaid != aCashReg_Items.cTotal)
                                cFillPayment = dlgPay.cPaid;
                            // The closing invoice gets one summary line for the payment amount,
                            // pointing at the delivery invoice by key and id, plus repeated coupon
                            // lines and the dialog's tender lines.
                            if (bRet)
                                bRet = FillInvoice(_Item, aRestTable.Table_Info, ref aInvoice, eInvoiceType_t.Delivery,
                                        Convert.ToInt32(((CTableBill)aRestTable.Table_Info.Bills[_iBillIndex]).iInvoiceInternalKey),
                                        Convert.ToInt32(((CTableBill)aRestTable.Table_Info.Bills[_iBillIndex]).iInvoiceId),
                                        aCashReg_Items, aTableBill.iClientId, sWalkInCustomer_Name, sWalkInCustomer_Id,
                                        cFillPayment
                                    );
                            // Lobby-bar invoices get "Reservation: <order>" in the remark, plus
                            // the room name, found through the reservation line when no name was
                            // typed.
                            if (eCashRegisterForm_t == eCashRegisterForm_t.LobbyBar) {
                                aInvoice.sRemark = aInvoice.sRemark + _Token.Dictionary.Translate("Reservation", _Token.eLang) + ": " + aTableBill.iOrderId.ToString();
                                if (sWalkInCustomer_Name.Length == 0) {
                                    sMsg = string.Format("select iRoomId from Reservations where iItemId = {0} and iLineId = {1}", _Item.iItemId, aTableBill.iReservationsLineId);
                                    Int16 iRoomId = Convert.ToInt16(_mdb.ExecuteIntScalar(sMsg));
                                    if (iRoomId > 0) {
                                        sMsg = string.Format("select sRoomName from tblSIRoomsNames where iItemId = {0} and iRoomId = {1}", _Item.iItemId, iRoomId);
                                        sWalkInCustomer_Name = _mdb.ExecuteScaler(sMsg);
                                    }
                                }
                                if (sWalkInCustomer_Name.Length > 0) {
                                    aInvoice.sRemark = aInvoice.sRemark + ", " + _Token.Dictionary.Translate("room", _Token.eLang) + ": " + sWalkInCustomer_Name;
                                }
                            }
                            DataSet ds_refresh = null;
                            if (bRet == false)
                                break;
                            // Online insert returns the new header as a dataset; offline insert
                            // returns the new key, where 0 means failure.
                            if (_Token.eAppMode == AppMode.OnLine) {
                                ds_refresh = aInvoice.DBInsert(_Item);
                                bRet = (ds_refresh != null);
                                if (bRet) {
                                    _iLastCreated_InvoiceInternalKey = Convert.ToInt32(ds_refresh.Tables[0].Rows[0]["iInvoiceInternalKey"]);
                                }
                            }
                            else {
                                _iLastCreated_InvoiceInternalKey = aInvoice.DBInsert(_Item, aInvoice.lstInvoiceLines);
                                bRet = (_iLastCreated_InvoiceInternalKey > 0);
                            }
                            int iInvoiceInternalKey_To;
                            int iInvoiceInternalKey_From;
                            bool bInserted = bRet;
                            // The join points from the delivery invoice, the "to" key, to the new
                            // closing invoice, the "from" key, and is written only when the insert
                            // succeeded.
                            iInvoiceInternalKey_To = Convert.ToInt32(((CTableBill)aRestTable.Table_Info.Bills[_iBillIndex]).iInvoiceInternalKey);
                            if (_Token.eAppMode == AppMode.OnLine) {
                                iInvoiceInternalKey_From = _iLastCreated_InvoiceInternalKey;
                                CInvoiceJoin_OnLine aInvoiceJoin_OnLine = new CInvoiceJoin_OnLine(new CDBInterface(_mdb, _Service), aInvoice.iItemId);
                                if (bInserted) aInvoiceJoin_OnLine.InsLine(aInvoice.iItemId, iInvoiceInternalKey_To, iInvoiceInternalKey_From);
                            }
                            else {
                                iInvoiceInternalKey_From = aInvoice.iInvoiceInternalKey;
                                CInvoiceJoin_OffLine aInvoiceJoin_OffLine = new CInvoiceJoin_OffLine(new CDBInterface(_mdb, null, _Token.Cache), aInvoice.iItemId);
                                if (bInserted) aInvoiceJoin_OffLine.InsLine(aInvoice.iItemId, iInvoiceInternalKey_To, iInvoiceInternalKey_From);
                            }
                            bool bRefreshed = true;
                            try {
                                if (bRet) {
                                    // Without a returned dataset, the write is checked locally.
                                    // The header must exist; invoice types with lines must have
                                    // lines; receipt types must have tender lines. Anything
                                    // missing is logged line by line and later reported with
                                    // message 93.
                                    if (ds_refresh == null) {
                                        if (_Token.eAppMode == AppMode.OnLine) CDoRepl.ReplOnDiferentThread(_Token);
                                        sMsg = "select count(iInvoiceInternalKey) from InvoiceHeader where iItemId = @iItemId and iInvoiceInternalKey = @iInvoiceInternalKey";
                                        sMsg = sMsg.Replace("@iItemId", _Item.iInvoiceItemId.ToString());
                                        sMsg = sMsg.Replace("@iInvoiceInternalKey", aInvoice.iInvoiceInternalKey.ToString());
                                        bRet = _mdb.ExecuteIntScalar(sMsg) > 0;
                                        if (bRet) {
                                            switch (aInvoice.InvoiceType) {
                                                case eInvoiceType_t.InvoiceCredit:
                                                case eInvoiceType_t.InvoiceReciept:
                                                case eInvoiceType_t.Documents:
                                                case eInvoiceType_t.PriceInvoice:
                                                case eInvoiceType_t.ProForma:
                                                case eInvoiceType_t.ReferenceInvoice999:
                                                case eInvoiceType_t.Pending:
                                                    sMsg = "select count(iInvoiceInternalKey) from InvoiceLines where iItemId = @iItemId and iInvoiceInternalKey = @iInvoiceInternalKey";
                                                    sMsg = sMsg.Replace("@iItemId", _Item.iInvoiceItemId.ToString());
                                                    sMsg = sMsg.Replace("@iInvoiceInternalKey", aInvoice.iInvoiceInternalKey.ToString());
                                                    bRet = _mdb.ExecuteIntScalar(sMsg) > 0;
                                                    if (bRet == false) {
                                                        bRefreshed = false;
                                                        foreach (CInvoiceLine aCInvoiceLine in aInvoice.lstInvoiceLines) {
                                                            if (aCInvoiceLine.bInclude)
                                                                CLogger.LogErr("Invoice Line: iInvoiceInternalKey: " + aInvoice.iInvoiceInternalKey.ToString() + " - " + aCInvoiceLine.ToString());
                                                        }
                                                    }
                                                    break;
                                            }
                                        }
                                        if (bRet) {
                                            switch (aInvoice.InvoiceType) {
                                                case eInvoiceType_t.Reciept:
                                                case eInvoiceType_t.InvoiceReciept:
                                                case eInvoiceType_t.Income:
                                                    sMsg = "select count(iInvoiceInternalKey) from InvoiceTender where iItemId = @iItemId and iInvoiceInternalKey = @iInvoiceInternalKey";
                                                    sMsg = sMsg.Replace("@iItemId", _Item.iInvoiceItemId.ToString());
                                                    sMsg = sMsg.Replace("@iInvoiceInternalKey", aInvoice.iInvoiceInternalKey.ToString());
                                                    bRet = _mdb.ExecuteIntScalar(sMsg) > 0;
                                                    if (bRet == false) {
                                                        bRefreshed = false;
                                                        foreach (CInvoiceTenderLine aCInvoiceTenderLine in aInvoice.lstTenderLines) {
                                                            CLogger.LogErr("Invoice Tender Line: iInvoiceInternalKey: " + aInvoice.iInvoiceInternalKey.ToString() + " - " + aCInvoiceTenderLine.ToString());
                                                        }
                                                    }
                                                    break;
                                            }
                                        }
                                    }
                                    if (bRet) {
                                        // Prints in the bill client's language when there is a
                                        // client; a failed lookup keeps the screen language.
                                        eLang_t ePrintLang = _Token.eLang;
                                        try {
                                            if (aTableBill.iClientId > 0) {
                                                sMsg = string.Format("select iLang from Clients where iItemId = {0} and iClientId = {1}", _Item.iParentItemId, aTableBill.iClientId);
                                                ePrintLang = (eLang_t)_mdb.ExecuteIntScalar(sMsg);
                                            }
                                        }
                                        catch { }
                                        // POS printer. With a dataset, it prints from the dataset
                                        // and reports the print to the server. Otherwise it prints
                                        // by key, marks bPrint locally, and, online, also reports
                                        // to the server.
                                        if (_Token.PrintSettings.bPosPrinter) {
                                            if (ds_refresh != null) {
                                                bool bPrinted = aInvoice.PosPrinterPrint((CDictionary)_Token.Dictionary, _Item, ds_refresh, ePrintLang);
                                                aInvoice.iInvoiceInternalKey = Convert.ToInt32(ds_refresh.Tables[0].Rows[0]["iInvoiceInternalKey"]);
                                                if (bPrinted && _Token.eAppMode == AppMode.OnLine) {
                                                    try {
                                                        if (_Service == null) _Service = new CWebService(_Token);
                                                        _Service.InvoiceSetPrint(_Item.iInvoiceItemId, aInvoice.iInvoiceInternalKey);
                                                    }
                                                    catch (Exception ex) { CLogger.LogErr("CInvoice.OnLine.Service.InvoiceSetPrint ", ex); }
                                                }
                                            }
                                            else {
                                                bool bPrinted = aInvoice.PosPrinterPrint((CDictionary)_Token.Dictionary, _Token.GetItem(aInvoice.iItemId), aInvoice.iInvoiceInternalKey, ePrintLang);
                                                if (_Token.eAppMode == AppMode.OnLine) CDoRepl.ReplOnDiferentThread(_Token);
                                                if (bPrinted) {
                                                    sMsg = "UPDATE InvoiceHeader SET bPrint = 1 WHERE iItemId = " + _Item.iInvoiceItemId.ToString() + " and iInvoiceInternalKey = " + aInvoice.iInvoiceInternalKey.ToString();
                                                    _mdb.ExecuteSQL(sMsg);
                                                    if (_Token.eAppMode == AppMode.OnLine) {
                                                        try {
                                                            if (_Service == null) _Service = new CWebService(_Token);
                                                            _Service.InvoiceSetPrint(_Item.iInvoiceItemId, aInvoice.iInvoiceInternalKey);
                                                        }
                                                        catch (Exception ex) { CLogger.LogErr("CInvoice.OnLine.Service.InvoiceSetPrint ", ex); }
                                                    }
                                                }
                                            }
                                        }
                                        else {
                                            if (_Token.eAppMode == AppMode.OnLine && ds_refresh == null) CDoRepl.ReplOnDiferentThread(_Token);
                                            string sDefaultPrinterName = "";
                                            string sNarrowPrinterName = "";
                                            try {
                                                // A narrow-printer name longer than one character
                                                // switches the system default printer to it for this
                                                // print; the previous default name is saved first.
                                                sNarrowPrinterName = _mdb.GetParam("sAltPrn_EZCreditSlip");
                                            }
                                            catch {
                                                sNarrowPrinterName = "";
                                            }
                                            if (sNarrowPrinterName == null) sNarrowPrinterName = "";
                                            if (sNarrowPrinterName.Length > 1) {
                                                try {
                                                    System.Drawing.Printing.PrintDocument pd = new System.Drawing.Printing.PrintDocument();
                                                    sDefaultPrinterName = pd.PrinterSettings.PrinterName;
                                                    CMisc2.SetDefaultPrinter(sNarrowPrinterName);
                                                }
                                                catch (Exception ex) {
                                                    CLogger.LogErr("EZCredit.sAltPrn_EZCreditSlip", ex);
                                                }
                                            }
                                            int iNarrowDisplayWidth = 0;
                                            if (sNarrowPrinterName.Length > 1) {
                                                try {
                                                    iNarrowDisplayWidth = Convert.ToInt32(_mdb.GetParam("iNarrowDisplayWidth"));
                                                }
                                                catch { }
                                                if (iNarrowDisplayWidth == 0) iNarrowDisplayWidth = 150;
                                            }
                                            // Narrow printing renders the invoice XML through
                                            // Invoice_Narrow.xsl in the client's language, prints
                                            // it to that printer, and then marks the header
                                            // printed if it is not already.
                                            if (sNarrowPrinterName.Length > 1) {
                                                EZdb.CClient aClient = new EZdb.CClient(_mdb);
                                                aClient.Fill(_DBInterface, _Item.iParentItemId, aInvoice.iClientId);
                                                string sXml;
                                                if (ds_refresh == null)
                                                    sXml = aInvoice.xmlInvoice(_Item.iInvoiceItemId, aInvoice.iInvoiceInternalKey, (eLang_t)(int)aClient.iLang);
                                                else
                                                    sXml = aInvoice.xmlInvoice(_Item.iInvoiceItemId, ds_refresh, (eLang_t)(int)aClient.iLang);
                                                frmSimpleHtml frmHtml = new frmSimpleHtml(_Token);
                                                frmHtml.sTitle = _Token.Dictionary.Translate(aInvoice.InvoiceType.ToString(), _Token.eLang);
                                                frmHtml.sXslPath = XslFactory.XmlXslPath(_Token, _mdb, _Token.eLang, "Invoice_Narrow.xsl");
                                                frmHtml.sXML = sXml;
                                                frmHtml.LoadHtml(500, 360, _mdb);
                                                frmHtml.bIsNotDialog = true;
                                                frmHtml.sAltPrn = sNarrowPrinterName;
                                                frmHtml.eType = eSimpleHtml_t.Server_Printer;
                                                frmHtml.Print();
                                                if (_Token.eAppMode == AppMode.OnLine && ds_refresh != null) CDoRepl.ReplOnDiferentThread(_Token);
                                                sMsg = "select count(iItemId) FROM InvoiceHeader WHERE bPrint = 0 and iItemId = " + _Item.iInvoiceItemId.ToString() + " and iInvoiceInternalKey = " + aInvoice.iInvoiceInternalKey.ToString();
                                                if (_mdb.ExecuteIntScalar(sMsg) > 0) {
                                                    sMsg = "UPDATE InvoiceHeader SET bPrint = 1 WHERE iItemId = " + _Item.iInvoiceItemId.ToString() + " and iInvoiceInternalKey = " + aInvoice.iInvoiceInternalKey.ToString();
                                                    _mdb.ExecuteSQL(sMsg);
                                                    if (_Token.eAppMode == AppMode.OnLine) {
                                                        try {
                                                            if (_Service == null) _Service = new CWebService(_Token);
                                                            _Service.InvoiceSetPrint(_Item.iInvoiceItemId, aInvoice.iInvoiceInternalKey);
                                                        }
                                                        catch (Exception ex) { CLogger.LogErr("CInvoice.OnLine.Service.InvoiceSetPrint ", ex); }
                                                    }
                                                }
                                            }
                                            else {
                                                // The standard print needs the key; when the invoice
                                                // object lacks it, the key is taken from the
                                                // returned dataset.
                                                if (aInvoice.iInvoiceInternalKey == 0) {
                                                    try {
                                                        aInvoice.iInvoiceInternalKey = Convert.ToInt32(ds_refresh.Tables[0].Rows[0]["iInvoiceInternalKey"]);
                                                    }
                                                    catch { }
                                                }
                                                // The third argument is true for every item except
                                                // 1001 and 1002.
                                                aInvoice.Print(this, _Item, aInvoice.iInvoiceInternalKey,
                                                    (_Item.iItemId != 1002 && (_Item.iItemId != 1001)),
                                                    ds_refresh);
                                            }
                                            // After narrow printing, the user is told about the
                                            // default printer, and SetDefalutPrinter is raised
                                            // with the saved name so the old default can be
                                            // restored.
                                            if (sNarrowPrinterName.Length > 1) {
                                                CMsg.Show(this, _Token, _Token.Dictionary.Translate("DefaultPrinter", _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Information);
                                                _Token.GeneralEvent.RaiseEvent("SetDefalutPrinter", sDefaultPrinterName);
                                            }
                                        }
                                    }
                                    if (bRefreshed == false) {
                                        CMsg.Show(this, _Token, _mdb.Msg(93, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    }
                                }
                                else {
                                    CLogger.LogErr("frmInvoice, Insert into DB return False");
                                }
                            }
                            catch (Exception ex) {
                                CLogger.LogErr("frmInvoice.Print Original", ex);
                            }
                            this.Cursor = System.Windows.Forms.Cursors.Default;
                            // Without a written invoice, the bill is left unchanged.
                            if (bInserted == false)
                                break;
                            ((CTableBill)aRestTable.Table_Info.Bills[_iBillIndex]).cPaid += cFillPayment;
                            if (aCashReg_Items.cTotal == ((CTableBill)aRestTable.Table_Info.Bills[_iBillIndex]).cPaid) {
                                // A fully paid bill is removed when the table has others. A
                                // table's only bill clears the table: no waiter, no diners, start
                                // time reset.
                                if (aRestTable.Table_Info.Bills.Count > 1) {
                                    aRestTable.Table_Info.Bills.RemoveAt(_iBillIndex);
                                    _iBillIndex = 0;
                                }
                                else {
                                    aRestTable.Table_Info.Bills.Clear();
                                    aRestTable.Table_Info.iWaiterId = 0;
                                    aRestTable.Table_Info.dtCreated = DateTime.Now;
                                    aRestTable.Table_Info.iDiners = 0;
                                }
                            }
                            do {
                                bRet = aRestTable.InsUpd();
                            } while (bRet == false && CMsg.Show(this, _Token, _mdb.Msg(12, _Token.eLang), MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning) == DialogResult.Retry);
                            LoadGui(true);
                            SelectedTable_Changed();
                            break;
                        }
                    }
                    // A zero-total bill is closed without payment after message 371. The remark is
                    // the reservation number, or typed text cut to 50 characters. It is written to
                    // the delivery invoice's header instead of creating a new invoice.
                    if (aCashReg_Items.cTotal == 0) {
                        bRet = true;
                        if (CMsg.Show(this, _Token, _mdb.Msg(371, _Token.eLang), MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.OK)
                            break;
                        string sRemark = "";
                        if (aTableBill.iOrderId > 0) {
                            sRemark = _Token.Dictionary.Translate("Reservation", _Token.eLang) + " " + _Token.Dictionary.Translate("No.", _Token.eLang) + " " + aTableBill.iOrderId.ToString();
                        }
                        else {
                            Remark dlg = new Remark(_Token, _mdb, _Token.iInvoiceItemId, etblTextRefType_t.Restaurant, sRemark);
                            dlg.Name = _Token.Dictionary.Translate("Remark", _Token.eLang); dlg.ShowDialog(this);
                            if (dlg.DialogResult == DialogResult.OK) {
                                sRemark = dlg.sRemark;
                            }
                        }
                        if (sRemark.Length > 50) sRemark = sRemark.Substring(0, 50);
                        if (_Token.eAppMode == AppMode.OffLine)
                            aInvoice = new CInvoiceOffLine(_Token, _mdb);
                        else {
                            aInvoice = new CInvoiceOnLine(_Token, _mdb);
                            if (_Service == null) _Service = new CWebService(_Token);
                            ((CInvoiceOnLine)aInvoice).Service = _Service;
                        }
                        aInvoice.InvoiceType = eInvoiceType_t.Delivery;
                        sWalkInCustomer_Name = "";
                        sWalkInCustomer_Id = "0";
                        if (bRet)
                            bRet = FillInvoice(_Item, aRestTable.Table_Info, ref aInvoice, eInvoiceType_t.Delivery,
                                Convert.ToInt32(((CTableBill)aRestTable.Table_Info.Bills[_iBillIndex]).iInvoiceInternalKey),
                                Convert.ToInt32(((CTableBill)aRestTable.Table_Info.Bills[_iBillIndex]).iInvoiceId),
                                aCashReg_Items, aTableBill.iClientId, sWalkInCustomer_Name, sWalkInCustomer_Id, aCashReg_Items.cTotal
                                );
                        if (bRet) {
                            // The invoice object is pointed at the existing delivery invoice, so
                            // only its header remark is updated.
                            aInvoice.iInvoiceInternalKey = aTableBill.iInvoiceInternalKey;
                            aInvoice.iInvoiceId = aTableBill.iInvoiceId;
                            aInvoice.sRemark = sRemark;
                            if (_Token.eAppMode == AppMode.OnLine) {
                                bRet = aInvoice.DBInsert_UpdIHRemark(_Item);
                            } else {
                                bRet = aInvoice.DBInsert_UpdIHRemark(_Item);
                            }
                        }
                        // The bill or table is cleared whether or not the remark update succeeded.
                        if (aRestTable.Table_Info.Bills.Count > 1) {
                            aRestTable.Table_Info.Bills.RemoveAt(_iBillIndex);
                            _iBillIndex = 0;
                        }
                        else {
                            aRestTable.Table_Info.Bills.Clear();
                            aRestTable.Table_Info.iWaiterId = 0;
                            aRestTable.Table_Info.dtCreated = DateTime.Now;
                            aRestTable.Table_Info.iDiners = 0;
                        }
                        do {
                            bRet = aRestTable.InsUpd();
                        } while (bRet == false && CMsg.Show(this, _Token, _mdb.Msg(12, _Token.eLang), MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning) == DialogResult.Retry);
                        LoadGui(true);
                        SelectedTable_Changed();
                        break;
                    }
                    break;
                }
                // Attaches a hotel guest or a reservation to the current bill, or offers to remove
                // one already attached. A hotel guest is found by room; a reservation by its
                // number. After confirmation, today's included meals are offered as prepaid
                // dishes, and ordering opens when any are picked.
                case "btHotelGuest":
                case "btHasReservation":
                case "btWalkInCustomer": {
                    DataSet ds;
                    if (_iSelectedTableId == 0) {
                        webBrowser2.Document.GetElementById("lblRemark").InnerHtml = _Token.Dictionary.Translate("select", _Token.eLang) + " " + _Token.Dictionary.Translate("table", _Token.eLang);
                        return;
                    }
                    aRestTable = new CRestTable(_Token, _mdb, _Service);
                    aRestTable.LoadFromDB(_Item.iItemId, _iSelectedTableId);
                    // Only occupied tables take a guest.
                    if (aRestTable.Table_Info.iDiners == 0) {
                        webBrowser2.Document.GetElementById("lblRemark").InnerHtml = _Token.Dictionary.Translate("select", _Token.eLang) + " " + _Token.Dictionary.Translate("table", _Token.eLang);
                        return;
                    }
                    // The current bill is used when it exists; otherwise a new bill is appended.
                    if (aRestTable.Table_Info.Bills.Count > _iBillIndex)
                        aTableBill = (CTableBill)aRestTable.Table_Info.Bills[_iBillIndex];
                    else {
                        aTableBill = new CTableBill();
                        aRestTable.Table_Info.Bills.Add(aTableBill);
                    }
                    if (aTableBill.iOrderId == 0) {
                        if (sId == "btHotelGuest" || sId == "btHasReservation") {
                            string sWalkInCustomer_Name = "";
                            CRoomChargeInfo aCRoomChargeInfo = null;
                            if (sId == "btHotelGuest") {
                                if (_bAllRoomsNamesAreNumbers) {
                                    calc = new DlgCalculator(eDlgDigits_t.Integer);
                                    calc.Name = _Token.Dictionary.Translate("RoomNoName", _Token.eLang);
                                    calc.ShowDialog(this);
                                    if (calc.DialogResult == DialogResult.OK) {
                                        i = calc.iResult;
                                        sWalkInCustomer_Name = i.ToString();
                                        Int16 iRoomId = 0;
                                        // Numeric room entry: 12 becomes the name "12", and a
                                        // missing room leaves id 0 and shows "Guest/room not
                                        // exists".
                                        try { iRoomId = Convert.ToInt16(_mdb.ExecuteIntScalar(string.Format("select iRoomId from tblSIRoomsNames where iItemId = {0} and sRoomName = '{1}'", _Item.iItemId, sWalkInCustomer_Name.Trim()))); }
                                        catch { }
                                        if (iRoomId > 0) {
                                            // Picks the first active reservation line for that
                                            // room whose dates span today, formatted yyyy-MM-dd.
                                            sMsg = "select iItemId, iOrderId, iLineId, iClientId from Reservations where iItemId = {0} and iLineType = 0 and iStatus = 1 and iLineStatus = 1 and iRoomId = {1} and '{2}' between dtStart and dtEnd";
                                            sMsg = string.Format(sMsg, _Token.iItemId, iRoomId, DateTime.Now.ToString("yyyy-MM-dd"));
                                            ds = _mdb.ds(sMsg);
                                            if (ds.Tables[0].Rows.Count > 0) {
                                                if (aCRoomChargeInfo == null) aCRoomChargeInfo = new CRoomChargeInfo();
                                                aCRoomChargeInfo.iItemId = Convert.ToInt16(ds.Tables[0].Rows[0]["iItemId"]);
                                                aCRoomChargeInfo.iOrderId = Convert.ToInt32(ds.Tables[0].Rows[0]["iOrderId"]);
                                                aCRoomChargeInfo.iReservationsLineId = Convert.ToInt32(ds.Tables[0].Rows[0]["iLineId"]);
                                                aCRoomChargeInfo.iClientId = Convert.ToInt32(ds.Tables[0].Rows[0]["iClientId"]);
                                                if (aCRoomChargeInfo.iClientId == 0) {
                                                    sMsg = string.Format("select iClientId from Orders where iItemId = {0} and iLineType = 0 and iOrderId = {1}", aCRoomChargeInfo.iItemId, aCRoomChargeInfo.iOrderId);
                                                    aCRoomChargeInfo.iClientId = _mdb.ExecuteIntScalar(sMsg);
                                                }
                                            }
                                            else
                                                CMsg.Show(this, _Token, _Token.Dictionary.Translate("Guest", _Token.eLang) + "/" + _Token.Dictionary.Translate("room", _Token.eLang) + " " + _Token.Dictionary.Translate("NotExists", _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Information);
                                        }
                                        else
                                            CMsg.Show(this, _Token, _Token.Dictionary.Translate("Guest", _Token.eLang) + "/" + _Token.Dictionary.Translate("room", _Token.eLang) + " " + _Token.Dictionary.Translate("NotExists", _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Information);
                                    }
                                }
                                else {
                                    DlgSelectRoom dlg = new DlgSelectRoom();
                                    aCRoomChargeInfo = dlg.SelectRoom(_Token, this, _mdb, ref sWalkInCustomer_Name);
                                }
                                if (aCRoomChargeInfo != null) {
                                    bRet = false;
                                    // A reservation line may sit on only one table. Each table's
                                    // first bill is compared, and a match shows message 432 and
                                    // drops the guest.
                                    for (int ii = 0; bRet == false && ii < RestTables.Count; ii++) {
                                        CRestTable aOtherTable = RestTables.GetTableByIndex(ii);
                                        try {
                                            if (aOtherTable.Table_Info.Bills.Count > 0) bRet = ((CTableBill)aOtherTable.Table_Info.Bills[0]).iReservationsLineId == aCRoomChargeInfo.iReservationsLineId;
                                        } catch { }
                                    }
                                    if (bRet) {
                                        CMsg.Show(this, _Token, _mdb.Msg(432, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                                        aCRoomChargeInfo = null;
                                    }
                                }
                            }
                            else {
                                // A reservation number is checked against the orders table. A
                                // cancelled or unknown number returns without redrawing.
                                calc = new DlgCalculator(eDlgDigits_t.Integer);
                                calc.Name = _Token.Dictionary.Translate("ReservationNo", _Token.eLang);
                                calc.ShowDialog(this);
                                if (calc.DialogResult == DialogResult.OK) {
                                    int iOrderId = calc.iResult;
                                    int iResClientId = 0;
                                    bool bRes = false;
                                    sMsg = string.Format("select iOrderId, iClientId from Orders where iItemId = {0} and iOrderId = {1} and iLineType = 0", _Item.iItemId, iOrderId);
                                    ds = _mdb.ds(sMsg);
                                    if (ds.Tables[0].Rows.Count > 0) {
                                        iOrderId = Convert.ToInt32(ds.Tables[0].Rows[0]["iOrderId"]);
                                        iResClientId = Convert.ToInt32(ds.Tables[0].Rows[0]["iClientId"]);
                                        bRes = true;
                                    }
                                    if (bRes) {
                                        aCRoomChargeInfo = new CRoomChargeInfo();
                                        aCRoomChargeInfo.iItemId = _Item.iItemId;
                                        aCRoomChargeInfo.iOrderId = iOrderId;
                                        aCRoomChargeInfo.iClientId = iResClientId;
                                    }
                                    else
                                        return;
                                }
                                else
                                    return;
                            }
                            if (aCRoomChargeInfo != null) {
                                bool bPrePaidMeals = false;
                                string sStrTitle = _Token.Dictionary.Translate("ClientName", _Token.eLang) + ":\n";
                                sStrTitle = sStrTitle + _mdb.sClientName(_Item.iItemId, aCRoomChargeInfo.iClientId);
                                sStrTitle = sStrTitle + " \n" + _mdb.Msg(360, _Token.eLang);
                                if (CMsg.Show(this, _Token, sStrTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.OK) {
                                    aTableBill.iOrderId = aCRoomChargeInfo.iOrderId;
                                    aTableBill.iClientId = aCRoomChargeInfo.iClientId;
                                    aTableBill.iReservationsLineId = aCRoomChargeInfo.iReservationsLineId;
                                    DateTime dtToday;
                                    DlgTouchScreen_SelectItemFromList_Change dlgMeals;
                                    // Offers today's meals until the user confirms or cancels.
                                    // Each pass rebuilds the dining report for the reservation
                                    // line, or for the whole order. A Retry result means the user
                                    // asked to change the clicked meal's quantity; after that
                                    // change, the list is rebuilt.
                                    while (true) {
                                        // Today at midnight, via a short-date string round trip.
                                        dtToday = Convert.ToDateTime(DateTime.Now.ToShortDateString());
                                        CDinningRoomRpt2 aDinningRoomRpt = new CDinningRoomRpt2(_DBInterface);
                                        aDinningRoomRpt.Init(_Item.iItemId, _Token.eLang, eDinningRoomGroupBy_t.ByDate, dtToday, dtToday.AddDays(1));
                                        if (aCRoomChargeInfo.iReservationsLineId > 0)
                                            aDinningRoomRpt.Fill(false, 0, true, aCRoomChargeInfo.iReservationsLineId, "Restaurant");
                                        else
                                            aDinningRoomRpt.Fill(true, aCRoomChargeInfo.iOrderId, false, 0, "Restaurant");
                                        GalvaRix.CRoomMeal aRoomMeal = null;
                                        ArrayList alMeals = new ArrayList();
                                        for (int iMeal = 0; iMeal < aDinningRoomRpt.MealsTyps.lstMealsHeader.Count; iMeal++) {
                                            CDinningRoomRpt2_Line aRptLine = null;
                                            // Only the first date node and its first value row are
                                            // read; each meal column comes from that row.
                                            CDinningRoomRpt_DateNode aDateNode = aDinningRoomRpt.aDates[0];
                                            try {
                                                if (aDateNode.lstValues.Count > 0) aRptLine = aDateNode.lstValues[0];
                                            }
                                            catch { }
                                            if (aRptLine != null) aRoomMeal = aRptLine.aaMeals[iMeal];
                                            int iMealDiners = 0;
                                            string sMealDesc = "";
                                            Int16 iMealExtraId = 0;
                                            Int16 iMealExtraType = -1;
                                            // Only meals with at least one adult or child are
                                            // listed.
                                            if (aRoomMeal != null && aRoomMeal.iAdults + aRoomMeal.iChilds > 0) {
                                                for (int iLine = 0; iLine < aRoomMeal.lstLines.Count; iLine++) {
                                                    CRoomMealLines aMealLine = (CRoomMealLines)aRoomMeal.lstLines[iLine];
                                                    iMealDiners = aMealLine.iAdults + aMealLine.iChilds;
                                                    sMealDesc = aDinningRoomRpt.MealsTyps.lstMealsHeader[iMeal].sDesc;
                                                    iMealExtraId = aDinningRoomRpt.MealsTyps.lstMealsHeader[iMeal].iExtraId;
                                                    // A line-specific extra replaces the meal header's
                                                    // extra. If that extra is not in the restaurant
                                                    // list, the id resets to 0 and the defaults below
                                                    // apply.
                                                    if (aMealLine.iExtraId > 0) {
                                                        iMealExtraId = aMealLine.iExtraId;
                                                        CExtra aMealExtra = _lstExtras.GetExtraBy_iExtraId((int)iMealExtraId);
                                                        if (aMealExtra == null) iMealExtraId = 0;
                                                        else sMealDesc = aMealExtra.sDesc;
                                                    }
                                                    iMealExtraType = aDinningRoomRpt.MealsTyps.lstMealsHeader[iMeal].iExtraType;
                                                    if (iMealExtraId == 0) {
                                                        // Defaults come from parameters. Meal type 3 on a
                                                        // Friday reads "iDefaultInPriceMeal_3_Friday"; other
                                                        // cases read "iDefaultInPriceMeal_<type>". If there
                                                        // is still no id, any price-list extra of that type
                                                        // is used and the header's description is kept.
                                                        if (iMealExtraType == 3 && DateTime.Now.DayOfWeek == DayOfWeek.Friday) {
                                                            try { iMealExtraId = Convert.ToInt16(_mdb.GetParam(_Item.iItemId, "iDefaultInPriceMeal_" + iMealExtraType.ToString() + "_Friday")); }
                                                            catch { }
                                                        }
                                                        else {
                                                            try { iMealExtraId = Convert.ToInt16(_mdb.GetParam(_Item.iItemId, "iDefaultInPriceMeal_" + iMealExtraType.ToString())); }
                                                            catch { }
                                                        }
                                                        if (iMealExtraId == 0) {
                                                            sMsg = string.Format("select iExtraId from ItemExtrasPriceList where iItemId = {0} and iExtraType = {1}", _Item.iItemId, iMealExtraType);
                                                            iMealExtraId = Convert.ToInt16(_mdb.ExecuteIntScalar(sMsg));
                                                        }
                                                        else {
                                                            sMsg = string.Format("select sDesc from ItemExtrasPriceList where iItemId = {0} and iExtraId = {1}", _Item.iItemId, iMealExtraId);
                                                            sMealDesc = _mdb.ExecuteScaler(sMsg);
                                                        }
                                                    }
                                                    if (iMealExtraId > 0) {
                                                        CListItem liMeal = new CListItem();
                                                        liMeal.sKey = iMealExtraId.ToString() + "~" + iMealDiners.ToString() + "~" + aMealLine.iReservationsLineId.ToString() + "~" + aMealLine.iAddsLineId.ToString();
                                                        liMeal.sText = sMealDesc + " (" + (aMealLine.iAdults + aMealLine.iChilds).ToString() + ")";
                                                        alMeals.Add(liMeal);
                                                    }
                                                }
                                            }
                                        }
                                        // No meals today skips the selection, and the guest is
                                        // still saved.
                                        if (alMeals.Count <= 0) {
                                            dlgMeals = null;
                                            break;
                                        }
                                        Point ptMeals = Cursor.Position;
                                        dlgMeals = new DlgTouchScreen_SelectItemFromList_Change(_Token, _mdb, ptMeals.X - 5, ptMeals.Y - 5);
                                        dlgMeals.sCaption = _Token.Dictionary.Translate("Select", _Token.eLang);
                                        dlgMeals.Lst = alMeals;
                                        // Several meals allow multi-select; a single meal is a
                                        // single choice.
                                        dlgMeals.bMultiLineSelection = alMeals.Count > 1;
                                        dlgMeals.ShowDialog(this);
                                        if (dlgMeals.DialogResult != DialogResult.Retry)
                                            break;
                                        // Only meals from an add-on line can change quantity;
                                        // included meals just show a notice.
                                        string[] sMealKeys = ((CListItem)alMeals[dlgMeals.iLastIndexClicked]).sKey.Split(Convert.ToChar("~"));
                                        int iAddsLineId = Convert.ToInt32(sMealKeys[3]);
                                        if (iAddsLineId > 0) {
                                            DlgChangeExtra dlgChangeExtra = new DlgChangeExtra(_Token, _mdb, ptMeals.X - 5, ptMeals.Y - 5, _Token.iItemId, iAddsLineId, dtToday);
                                            dlgChangeExtra.ShowDialog(this);
                                        }
                                        else {
                                            CMsg.Show(this, _Token, "Cn not change Quantity to Meals Included In Price", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                        }
                                    }
                                    if (dlgMeals != null && dlgMeals.DialogResult == DialogResult.OK) {
                                        CListItem[] aSelectedMeals = dlgMeals.aRetVal;
                                        CFixedMenuSettings aPrePaidMeals = null;
                                        for (int iSel = 0; iSel < aSelectedMeals.Length; iSel++) {
                                            CListItem liSelected = (CListItem)aSelectedMeals.GetValue(iSel);
                                            if (aPrePaidMeals == null) aPrePaidMeals = new CFixedMenuSettings();
                                            Int16 iDishExtraId = 0;
                                            Int16 iDishQty = 0;
                                            int iDishAddsLineId = 0;
                                            int iDishReservationsLineId = 0;
                                            try {
                                                string[] sParts = liSelected.sKey.Split(Convert.ToChar("~"));
                                                iDishExtraId = Convert.ToInt16(sParts[0]);
                                                iDishQty = Convert.ToInt16(sParts[1]);
                                                try {
                                                    iDishReservationsLineId = Convert.ToInt32(sParts[2]);
                                                    iDishAddsLineId = Convert.ToInt32(sParts[3]);
                                                }
                                                catch { }
                                            }
                                            catch { }
                                            if (iDishExtraId > 0) {
                                                for (int iQty = 0; iQty < iDishQty; iQty++) {
                                                    CFixedMenuDish aDish = new CFixedMenuDish();
                                                    aDish.eRefType_Extra_Or_Dept = eRefType_t.Extra;
                                                    aDish.lst_Or_Dishes.Add(iDishExtraId);
                                                    aDish.iReservationsLineId = iDishReservationsLineId;
                                                    aDish.iAddsLineId = iDishAddsLineId;
                                                    aPrePaidMeals.lstDishes.Add(aDish);
                                                    bPrePaidMeals = true;
                                                }
                                            }
                                        }
                                        // The selection replaces any earlier prepaid meals on the
                                        // bill.
                                        aTableBill.PrePaidMeals = aPrePaidMeals;
                                        int iOldPaidMeals = 0;
                                        for (int li = 0; aTableBill.PrePaidMeals != null && aTableBill.PrePaidMeals.lstDishes != null && li < aTableBill.PrePaidMeals.lstDishes.Count; li++) {
                                            CFixedMenuDish aFixedMenuDish = (CFixedMenuDish)aTableBill.PrePaidMeals.lstDishes[li];
                                            if (iOldPaidMeals != aFixedMenuDish.iAddsLineId) {
                                                CMakeRes.UpdAddsMealsTiming_bUsed(_Token, _Service, _mdb, _Item.iItemId, aFixedMenuDish.iAddsLineId, dtToday, true);
                                                iOldPaidMeals = aFixedMenuDish.iAddsLineId;
                                            }
                                        }
                                    }
                                    // The edited bill is written back: appended when the table has
                                    // none, otherwise replaced at the current index.
                                    if (aRestTable.Table_Info.Bills.Count == 0)
                                        aRestTable.Table_Info.Bills.Add(aTableBill);
                                    else
                                        aRestTable.Table_Info.Bills[_iBillIndex] = aTableBill;
                                    do {
                                        bRet = aRestTable.InsUpd();
                                    } while (bRet == false && CMsg.Show(this, _Token, _mdb.Msg(12, _Token.eLang), MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning) == DialogResult.Retry);
                                    LoadGui(true);
                                    // Picked prepaid meals lead straight into ordering, so they
                                    // can be put on the bill.
                                    if (bPrePaidMeals)
                                        bt_Click("btAddItems");
                                }
                            }
                        }
                    }
                    else {
                        // A bill that already has a guest offers to remove it. This is allowed
                        // only before an invoice exists; its add-on meals are unmarked for today
                        // and its prepaid meals cleared.
                        if (aTableBill.iOrderId > 0) {
                            if (CMsg.Show(this, _Token, _Token.Dictionary.Translate("remove", _Token.eLang) + " " + _Token.Dictionary.Translate("guest", _Token.eLang) + " " + _Token.Dictionary.Translate("hotel", _Token.eLang), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.OK) {
                                if (aTableBill.iInvoiceInternalKey == 0) {
                                    aTableBill.iOrderId = 0;
                                    aTableBill.iClientId = 0;
                                    aTableBill.iReservationsLineId = 0;
                                    DateTime dt = DateTime.Now;
                                    DateTime dtToday = Convert.ToDateTime(dt.ToShortDateString());
                                    int iOldPaidMeals = 0;
                                    for (int li = 0; aTableBill.PrePaidMeals != null && aTableBill.PrePaidMeals.lstDishes != null && li < aTableBill.PrePaidMeals.lstDishes.Count; li++) {
                                        CFixedMenuDish aFixedMenuDish = (CFixedMenuDish)aTableBill.PrePaidMeals.lstDishes[li];
                                        if (iOldPaidMeals != aFixedMenuDish.iAddsLineId) {
                                            bool bUsed = false;
                                            CMakeRes.UpdAddsMealsTiming_bUsed(_Token, _Service, _mdb, _Item.iItemId, aFixedMenuDish.iAddsLineId, dtToday, bUsed);
                                            iOldPaidMeals = aFixedMenuDish.iAddsLineId;
                                        }
                                    }
                                    aTableBill.PrePaidMeals.Clear();
                                    do {
                                        bRet = aRestTable.InsUpd();
                                    } while (bRet == false && CMsg.Show(this, _Token, _mdb.Msg(12, _Token.eLang), MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning) == DialogResult.Retry);
                                }
                                else {
                                    CMsg.Show(this, _Token, "Can not delete client with Bill", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                }
                            }
                        }
                    }
                    LoadGui(true);
                    SelectedTable_Changed();
                    break;
                }
                // Changes the waiter of an occupied table. Cancelling keeps the old one. The grid
                // is not re-queried, so its cached waiter name updates on the next full refresh.
                case "btChangeWaiter": {
                    if (_iSelectedTableId == 0) {
                        webBrowser2.Document.GetElementById("lblRemark").InnerHtml = _Token.Dictionary.Translate("select", _Token.eLang) + " " + _Token.Dictionary.Translate("table", _Token.eLang);
                        return;
                    }
                    aRestTable = new CRestTable(_Token, _mdb, _Service);
                    aRestTable.LoadFromDB(_Item.iItemId, _iSelectedTableId);
                    // A failed load, table id 0 or less, or a free table, does nothing.
                    if (aRestTable.iTableId <= 0 || aRestTable.Table_Info.iDiners <= 0)
                        break;
                    string title=_Token.Dictionary.Translate("select", _Token.eLang) + " " + _Token.Dictionary.Translate("Waiter", _Token.eLang);
                    DlgSelect_BigButtons dlgSelectClerk2 = new DlgSelect_BigButtons(_Token,_mdb,title,GetWaitersList().ToArray());
                    dlgSelectClerk2.ShowDialog(this);
                    if (dlgSelectClerk2.DialogResult != DialogResult.OK)
                        break;
                    aRestTable.Table_Info.iWaiterId = (Int16)dlgSelectClerk2.iClerkId;
                    do {
                        bRet = aRestTable.InsUpd();
                    } while (bRet == false && CMsg.Show(this, _Token, _mdb.Msg(12, _Token.eLang), MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning) == DialogResult.Retry);
                    SelectedTable_Changed();
                    break;
                }
                // Moves an occupied table to a free one picked in a second instance of this form
                // in free-table mode. Waiter, diners, start time and deep copies of all bills go
                // to the target. The source is cleared only if the target saved, and the selection
                // follows to the new table.
                case "btChangeTable":
                    if (_iSelectedTableId == 0) {
                        webBrowser2.Document.GetElementById("lblRemark").InnerHtml = _Token.Dictionary.Translate("select", _Token.eLang) + " " + _Token.Dictionary.Translate("table", _Token.eLang);
                        return;
                    }
                    aRestTable = new CRestTable(_Token, _mdb, _Service);
                    aRestTable.LoadFromDB(_Item.iItemId, _iSelectedTableId);
                    if (aRestTable.Table_Info.iDiners <= 0)
                        break;
                    Restaurant DialogEmptyTable = new Restaurant(_Token, _mdb, _Item.iItemId);
                    DialogEmptyTable.bDialogMode_FreeTableOnly = true;
                    DialogEmptyTable.ShowDialog(this);
                    // Cancel, or the cancel pseudo-table with id 0, leaves both tables as they
                    // were.
                    if (DialogEmptyTable.DialogResult != DialogResult.OK || DialogEmptyTable.iTableId <= 0)
                        break;
                    CRestTable NewRestTable = new CRestTable(_Token, _mdb, _Service);
                    NewRestTable.LoadFromDB(_Item.iItemId, DialogEmptyTable.iTableId);
                    NewRestTable.Table_Info.iWaiterId = aRestTable.Table_Info.iWaiterId;
                    NewRestTable.Table_Info.iDiners = aRestTable.Table_Info.iDiners;
                    NewRestTable.Table_Info.dtCreated = aRestTable.Table_Info.dtCreated;
                    NewRestTable.Table_Info.Bills.Clear();
                    for (i = 0; i < aRestTable.Table_Info.Bills.Count; i++) {
                        aTableBill = new CTableBill();
                        // Each bill is copied through its string form, so the two tables never
                        // share bill objects.
                        aTableBill.FromString(((CTableBill)aRestTable.Table_Info.Bills[i]).ToString());
                        NewRestTable.Table_Info.Bills.Add(aTableBill);
                    }
                    if (NewRestTable.InsUpd()) {
                        aRestTable.Table_Info.Bills.Clear();
                        aRestTable.Table_Info.iWaiterId = 0;
                        aRestTable.Table_Info.dtCreated = DateTime.Now;
                        aRestTable.Table_Info.iDiners = 0;
                        do {
                            bRet = aRestTable.InsUpd();
                        } while (bRet == false && CMsg.Show(this, _Token, _mdb.Msg(12, _Token.eLang), MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning) == DialogResult.Retry);
                        _iSelectedTableId = DialogEmptyTable._iTableId;
                    }
                    LoadGui(true);
                    SelectedTable_Changed();
                    break;
                // Clears a table. Bills without an invoice are removed first, and their add-on
                // meals are unmarked for today. A table left with no invoiced first bill is then
                // fully freed. One with invoiced bills is freed only by the manager variant, which
                // needs a confirmation and a remark; the normal variant shows message 381.
                case "btClearTable":
                case "btClearTable_Mgr":
                    if (_iSelectedTableId == 0) {
                        webBrowser2.Document.GetElementById("lblRemark").InnerHtml = _Token.Dictionary.Translate("select", _Token.eLang) + " " + _Token.Dictionary.Translate("table", _Token.eLang);
                        return;
                    }
                    aRestTable = new CRestTable(_Token, _mdb, _Service);
                    aRestTable.LoadFromDB(_Item.iItemId, _iSelectedTableId);
                    bRet = false;
                    if (aRestTable.Table_Info.Bills.Count > 0) {
                        ArrayList al = new ArrayList();
                        for (i = 0; i < aRestTable.Table_Info.Bills.Count; i++) {
                            aTableBill = (CTableBill)aRestTable.Table_Info.Bills[i];
                            if (aTableBill.iInvoiceInternalKey == 0) {
                                if (aTableBill.PrePaidMeals.lstDishes != null && aTableBill.PrePaidMeals.lstDishes.Count > 0) {
                                    DateTime dt = DateTime.Now;
                                    DateTime dtToday = Convert.ToDateTime(dt.ToShortDateString());
                                    int iOldPaidMeals = 0;
                                    for (int li = 0; aTableBill.PrePaidMeals != null && aTableBill.PrePaidMeals.lstDishes != null && li < aTableBill.PrePaidMeals.lstDishes.Count; li++) {
                                        CFixedMenuDish aFixedMenuDish = (CFixedMenuDish)aTableBill.PrePaidMeals.lstDishes[li];
                                        if (iOldPaidMeals != aFixedMenuDish.iAddsLineId) {
                                            bool bUsed = false;
                                            CMakeRes.UpdAddsMealsTiming_bUsed(_Token, _Service, _mdb, _Item.iItemId, aFixedMenuDish.iAddsLineId, dtToday, bUsed);
                                            iOldPaidMeals = aFixedMenuDish.iAddsLineId;
                                        }
                                    }
                                }
                                al.Add(i);
                            }
                        }
                        // Marked bills are removed from the highest index down so the others keep
                        // their positions.
                        for (i = al.Count; i > 0; i--)
                            aRestTable.Table_Info.Bills.RemoveAt(Convert.ToInt32(al[i - 1]));
                        if (al.Count > 0) {
                            do {
                                bRet = aRestTable.InsUpd();
                            } while (bRet == false && CMsg.Show(this, _Token, _mdb.Msg(12, _Token.eLang), MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning) == DialogResult.Retry);
                            bRet = true;
                        }
                    }

                    // Occupied with nothing invoiced: the table is reloaded from the database and
                    // reset to free.
                    if (aRestTable.Table_Info.iDiners > 0 && (aRestTable.Table_Info.Bills.Count == 0 || ((CTableBill)aRestTable.Table_Info.Bills[0]).iInvoiceInternalKey == 0)) {
                        aRestTable = new CRestTable(_Token, _mdb, _Service);
                        aRestTable.LoadFromDB(_Item.iItemId, _iSelectedTableId);
                        aRestTable.Table_Info.Bills.Clear();
                        aRestTable.Table_Info.iWaiterId = 0;
                        aRestTable.Table_Info.dtCreated = DateTime.Now;
                        aRestTable.Table_Info.iDiners = 0;
                        do {
                            bRet = aRestTable.InsUpd();
                        } while (bRet == false && CMsg.Show(this, _Token, _mdb.Msg(12, _Token.eLang), MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning) == DialogResult.Retry);
                        bRet = true;
                    }
                    else if (aRestTable.Table_Info.Bills.Count > 0) {
                        if (sId == "btClearTable_Mgr") {
                            if (CMsg.Show(this, _Token, _mdb.Msg(382, _Token.eLang), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.OK) {
                                string sRemark = "";
                                // The manager must type a remark; an empty one cancels the clear.
                                DlgKeyboard DlgKeyboard = new DlgKeyboard(_Token); DlgKeyboard.ShowDialog(this);
                                if (DlgKeyboard.DialogResult == DialogResult.OK)
                                    sRemark = DlgKeyboard.sResult;
                                if (sRemark.Length > 0) {
                                    aTableBill = aRestTable.Table_Info.Bills.Count > 0 ? (CTableBill)aRestTable.Table_Info.Bills[_iBillIndex] : null;
                                    if (_Token.eAppMode == AppMode.OffLine)
                                        aInvoice = new CInvoiceOffLine(_Token, _mdb);
                                    else {
                                        aInvoice = new CInvoiceOnLine(_Token, _mdb);
                                        if (_Service == null) _Service = new CWebService(_Token);
                                        ((CInvoiceOnLine)aInvoice).Service = _Service;
                                    } aInvoice.InvoiceType = eInvoiceType_t.Delivery;
                                    bool bUpdRemark = true;
                                    if (bUpdRemark) {
                                        aInvoice.iItemId = _Item.iInvoiceItemId;
                                        // The remark is written to the header of the current
                                        // bill's delivery invoice, which stays on record.
                                        aInvoice.iInvoiceInternalKey = aTableBill.iInvoiceInternalKey;
                                        aInvoice.iInvoiceId = aTableBill.iInvoiceId;
                                        aInvoice.sRemark = sRemark;
                                        if (_Token.eAppMode == AppMode.OnLine) {
                                            bUpdRemark = aInvoice.DBInsert_UpdIHRemark(_Item);
                                        } else {
                                            bUpdRemark = aInvoice.DBInsert_UpdIHRemark(_Item);
                                        }
                                    }
                                    // Only after the remark is stored is that bill removed. The
                                    // table is freed once no bills remain.
                                    if (bUpdRemark) {
                                        aRestTable.Table_Info.Bills.RemoveAt(_iBillIndex);
                                        _iBillIndex = 0;
                                        bRet = true;
                                        if (aRestTable.Table_Info.Bills.Count == 0) {
                                            aRestTable.Table_Info.iWaiterId = 0;
                                            aRestTable.Table_Info.dtCreated = DateTime.Now;
                                            aRestTable.Table_Info.iDiners = 0;
                                        }
                                        do {
                                            bUpdRemark = aRestTable.InsUpd();
                                        } while (bUpdRemark == false && CMsg.Show(this, _Token, _mdb.Msg(12, _Token.eLang), MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning) == DialogResult.Retry);
                                    }
                                }
                            }
                        }
                        else
                            CMsg.Show(this, _Token, _mdb.Msg(381, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    // The grid and panel are redrawn only when something was removed or freed.
                    if (bRet == false)
                        break;
                    _iBillIndex = 0;
                    LoadGui(true);
                    SelectedTable_Changed();
                    break;
                // Opens the bill view for the current bill's invoice after the same empty-bill
                // check and online replication as printing.
                case "btShowBill":
                    if (_iSelectedTableId == 0) {
                        webBrowser2.Document.GetElementById("lblRemark").InnerHtml = _Token.Dictionary.Translate("select", _Token.eLang) + " " + _Token.Dictionary.Translate("table", _Token.eLang);
                        return;
                    }
                    aRestTable = new CRestTable(_Token, _mdb, _Service);
                    aRestTable.LoadFromDB(_Item.iItemId, _iSelectedTableId);
                    aRestTable.sTableName = _sTableName = RestTables.GetTablePointer(_iSelectedTableId).sTableName;
                    i = aRestTable.Table_Info.Bills.Count > 0 ? Convert.ToInt32(((CTableBill)aRestTable.Table_Info.Bills[_iBillIndex]).iInvoiceInternalKey) : 0;
                    if (i == 0) {
                        if (_Token.eLangDir == eDir_t.ltr) {
                            webBrowser2.Document.GetElementById("lblRemark").InnerHtml = _Token.Dictionary.Translate("bill", _Token.eLang) + " " + _Token.Dictionary.Translate("empty", _Token.eLang);
                            return;
                        }
                        webBrowser2.Document.GetElementById("lblRemark").InnerHtml = _Token.Dictionary.Translate("empty", _Token.eLang) + " " + _Token.Dictionary.Translate("bill", _Token.eLang);
                        return;
                    }
                    bRet = true;
                    if (_Token.eAppMode == AppMode.OnLine) {
                        bRet = ReplInvoices();
                    }
                    if (bRet == false) {
                        CMsg.Show(this, _Token, _mdb.Msg(4, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        break;
                    }
                    RestBill RestBill = new RestBill(_Token, _mdb, _Item.iItemId, ((CTableBill)aRestTable.Table_Info.Bills[_iBillIndex]).iInvoiceInternalKey,
                            aRestTable, _iBillIndex, _dtLastReplInvoices_ServerTime);
                    RestBill.ShowDialog(this);
                    break;
                // Sends unfired dishes of the current bill to the kitchen. The user picks from a
                // list built from each dish's first extra id. A fire ticket prints for the picks,
                // and the matching dishes leave the not-yet-fired list.
                case "btShotFire": {
                    if (_iSelectedTableId == 0) {
                        webBrowser2.Document.GetElementById("lblRemark").InnerHtml = _Token.Dictionary.Translate("select", _Token.eLang) + " " + _Token.Dictionary.Translate("table", _Token.eLang);
                        return;
                    }
                    aRestTable = new CRestTable(_Token, _mdb, _Service);
                    aRestTable.LoadFromDB(_Item.iItemId, _iSelectedTableId);
                    aRestTable.sTableName = RestTables.GetTablePointer(_iSelectedTableId).sTableName;
                    // A table without bills has nothing to fire, and the panel is not redrawn.
                    if (aRestTable.Table_Info.Bills.Count == 0)
                        return;
                    CFixedMenuSettings RestaurantFires;
                    RestaurantFires = ((CTableBill)aRestTable.Table_Info.Bills[_iBillIndex]).NotYetFired;
                    if (RestaurantFires.lstDishes.Count <= 0)
                        break;
                    ArrayList alzHistory = new ArrayList();
                    CListItem liHistory;
                    CExtra aExtra;
                    short iExtraId;
                    for (i = 0; i < RestaurantFires.lstDishes.Count; i++) {
                        iExtraId = Convert.ToInt16(((CFixedMenuDish)RestaurantFires.lstDishes[i]).lst_Or_Dishes[0]);
                        aExtra = _lstExtras.GetExtraBy_iExtraId((int)iExtraId);
                        liHistory = new CListItem();
                        liHistory.sKey = iExtraId.ToString();
                        liHistory.sText = aExtra.sDesc;
                        alzHistory.Add(liHistory);
                    }
                    Point pt2 = Cursor.Position;
                    DlgTouchScreen_SelectItemFromList dlg2 = new DlgTouchScreen_SelectItemFromList(_Token, _mdb, pt2.X - 5, pt2.Y - 5);
                    dlg2.sCaption = _Token.Dictionary.Translate("select", _Token.eLang);
                    dlg2.Lst = alzHistory;
                    // Several unfired dishes allow multi-select.
                    dlg2.bMultiLineSelection =(alzHistory.Count > 1);
                    dlg2.ShowDialog(this);
                    if (dlg2.DialogResult != DialogResult.OK || dlg2.aRetVal.Length == 0 || dlg2.aRetVal[0] == null)
                        break;

                    ArrayList alCashRegItems = new ArrayList();
                    CListItem li;
                    CCashRegItem CashRegItem;
                    // Each pick becomes one printed item with quantity 1 and the dish's
                    // description.
                    for (int i2 = 0; i2 < dlg2.aRetVal.Length; i2++) {
                        li = (CListItem)dlg2.aRetVal.GetValue(i2);
                        CashRegItem = new CCashRegItem();
                        CashRegItem.sDesc = li.sText;
                        CashRegItem.iQty = 1;
                        alCashRegItems.Add(CashRegItem);
                    }

                    ArrayList alToRemoveFromFires = new ArrayList();
                    bool bFound;
                    short iExtraId_By_Selections;
                    // Each pick removes one dish. A matched dish has 10000 added to its id, so it
                    // no longer equals any pick and a second pick of the same extra matches the
                    // next dish. Unfired [12,12,15] with picks 12 and 12 removes indexes 0 and 1.
                    for (int i2 = 0; i2 < dlg2.aRetVal.Length; i2++) {
                        bFound = false;
                        iExtraId_By_Selections = Convert.ToInt16(((CListItem)dlg2.aRetVal.GetValue(i2)).sKey);
                        for (int i3 = 0; bFound == false && i3 < RestaurantFires.lstDishes.Count; i3++)
                            if (Convert.ToInt16(((CFixedMenuDish)RestaurantFires.lstDishes[i3]).lst_Or_Dishes[0]) == iExtraId_By_Selections) {
                                alToRemoveFromFires.Add(i3);
                                ((CFixedMenuDish)RestaurantFires.lstDishes[i3]).lst_Or_Dishes[0] = iExtraId_By_Selections + 10000;
                                bFound = true;
                            }
                    }
                    // Indexes are sorted and removed from the highest down, so the remaining
                    // positions stay valid.
                    alToRemoveFromFires.Sort();
                    for (i = alToRemoveFromFires.Count; i > 0; i--)
                        RestaurantFires.lstDishes.RemoveAt(Convert.ToInt32(alToRemoveFromFires[i - 1]));
                    Int16 iHPIndex = 0;
                    try {
                        // The business index for the fire ticket comes from the invoice item's
                        // parameter; it stays 0 if missing.
                        iHPIndex = Convert.ToInt16(_mdb.GetParam(_Token.iInvoiceItemId, "iHPIndex"));
                    }
                    catch { }
                    CRestuarant.PrintFire(_Token, _mdb, aRestTable, alCashRegItems, iHPIndex, 0);
                    // Saves the shortened unfired list once, without the retry prompt.
                    aRestTable.InsUpd();
                    LoadGui(true);
                    SelectedTable_Changed();
                    break;
                }
                case "btRestRptExceptions":
                    _Token.GeneralEvent.RaiseEvent("RestRptExceptions","");
                    break;
                // Routes to the matching guest flow. A bill with an order and a line goes to hotel
                // guest; an order only goes to reservation. Since the bill already has an order,
                // both flows offer removal. A bill without an order asks the type; walk-in or
                // cancel does nothing.
                case "btChange_GuestType":
                    aRestTable = new CRestTable(_Token, _mdb, _Service);
                    aRestTable.LoadFromDB(_Item.iItemId, _iSelectedTableId);
                    CTableBill theBill = aRestTable.Table_Info.Bills.Count > 0 ? (CTableBill)aRestTable.Table_Info.Bills[_iBillIndex] : null;
                    if (theBill == null) break;
                    if (theBill.iOrderId > 0 && theBill.iReservationsLineId > 0)
                        bt_Click("btHotelGuest");
                    else if (theBill.iOrderId > 0)
                        bt_Click("btHasReservation");
                    else {
                        string sGuestType = "NOT_SET";
                        ArrayList alGuestTypes = new ArrayList();
                        CListItem li = new CListItem();
                        li.sKey = "HOTEL_GUEST"; li.sText = _Token.Dictionary.Translate("Guest") + " " + _Token.Dictionary.Translate("Hotel"); alGuestTypes.Add(li);
                        li = new CListItem();
                        li.sKey = "BY_RES"; li.sText = _Token.Dictionary.Translate("by") + " " + _Token.Dictionary.Translate("Reservation"); alGuestTypes.Add(li);
                        li = new CListItem();
                        li.sKey = "WALK_IN"; li.sText = _Token.Dictionary.Translate("WalkInCustomer"); alGuestTypes.Add(li);
                        Point pt = Cursor.Position;
                        DlgTouchScreen_SelectItemFromList dlg = new DlgTouchScreen_SelectItemFromList(_Token, _mdb, pt.X - 5, pt.Y - 5);
                        dlg.sCaption = _Token.Dictionary.Translate("Select", _Token.eLang);
                        dlg.Lst = alGuestTypes;
                        dlg.bMultiLineSelection = false;
                        dlg.ShowDialog(this);
                        if (dlg.DialogResult == DialogResult.OK) {
                            try {
                                sGuestType = ((CListItemPlusDefValue)dlg.aRetVal.GetValue(0)).sKey;
                            }
                            catch { }
                        }
                        switch (sGuestType) {
                            case "HOTEL_GUEST":
                                bt_Click("btHotelGuest");
                                break;
                            case "BY_RES":
                                bt_Click("btHasReservation");
                                break;
                            default:
                                break;
                        }
                    }
                    break;
                // Toggles an expandable list on the button page. "btPlus;x;3" shows or hides
                // PlusList2_3 and swaps its arrow image between _Down and _Up. A null style is
                // treated as collapsed.
                case "btPlus":
                    i = Convert.ToInt32(sModes[2]);
                    control = webBrowser2.Document.GetElementById("PlusList2_" + i.ToString());
                    if (control.Style == null) {
                        control.Style = "display:block";
                        control = webBrowser2.Document.GetElementById("imgPlus_" + i.ToString());
                        control.SetAttribute("src", control.GetAttribute("src").Replace("_Down", "_Up"));
                    }
                    else {
                        control.Style = null;
                        control = webBrowser2.Document.GetElementById("imgPlus_" + i.ToString());
                        control.SetAttribute("src", control.GetAttribute("src").Replace("_Up", "_Down"));
                    }
                    break;
            }
        }

        /// <summary>
        /// Saves width,height,left,top in the order Load parses them.
        /// </summary>
        private void CashRegister_SelectTable_ResizeEnd(object sender, EventArgs e) {
            _mdb.SetParam(this.Name + "Size", this.Width.ToString() + "," + this.Height.ToString() + "," + this.Left.ToString() + "," + this.Top.ToString());
        }

        /// <summary>
        /// Fills the delivery invoice for an order. Header fields come from the register, business
        /// details and client or walk-in. The amount is the sum of active item prices, and each
        /// active item becomes one line. Any exception is logged and returns false, so the caller
        /// writes nothing.
        /// </summary>
        private bool FillInvoice_Dellivery(CItem Item, ref BCInvoice Invoice, int a_iClientId, List<CCashRegItem> lstItems, CTable_Info a_Tbl) {
            bool bRet = true;
            try {
                decimal cVat;
                // A missing VAT parameter is logged and treated as 0, which gives zero VAT on the
                // invoice.
                try { cVat = EZMisc.CMisc.ToDecimal(_mdb.GetParam(Item.iInvoiceItemId, "cVat")); }
                catch (Exception ex) { CLogger.LogErr("Must have Vat in Params.", ex); cVat = 0; }
                Invoice.iCashRegistrNo = _iCashRegistrNo;
                Invoice.eAttribution = eAttribution_t.Restaurant;
                Invoice.cExchangeRate = 1;
                CInvFixedDetails a_InvFixedDetails = new CInvFixedDetails();
                a_InvFixedDetails.sHPNumber = _sHPNumber;
                a_InvFixedDetails.sInvoiceBusinessName = _sInvoiceBusinessName;
                // Invoices without a client use the walk-in client id, which may be 0.
                a_InvFixedDetails.iClientId = a_iClientId > 0 ? a_iClientId : _iWalkInCustomer;
                if (a_iClientId > 0) {
                    EZdb.CClient Client = new EZdb.CClient(_mdb);
                    Client.Fill(_DBInterface, Item.iParentItemId, a_iClientId);
                    a_InvFixedDetails.sFullName = Client.sFullName;
                    a_InvFixedDetails.sTel1 = Client.sTel1;
                    a_InvFixedDetails.sAddress = Client.sAddress;
                    a_InvFixedDetails.sAddress2 = Client.sAddress2;
                    a_InvFixedDetails.sZipCode = Client.sZipCode;
                    a_InvFixedDetails.sID = Client.sID;
                    a_InvFixedDetails.iWaiterId = a_Tbl.iWaiterId;
                    a_InvFixedDetails.sWaiterName = Waiters.GetWaiteName(a_Tbl.iWaiterId);
                    a_InvFixedDetails.iDiners = a_Tbl.iDiners;
                }
                else {
                    // With no walk-in client configured, the name is empty rather than looked up.
                    if (_iWalkInCustomer == 0)
                        a_InvFixedDetails.sFullName = "";
                    else
                        a_InvFixedDetails.sFullName = _mdb.sClientName(Item.iItemId, _iWalkInCustomer);
                    if (a_InvFixedDetails.sFullName == null) a_InvFixedDetails.sFullName = "";
                    a_InvFixedDetails.sTel1 = "";
                    a_InvFixedDetails.sAddress = "";
                    a_InvFixedDetails.sAddress2 = "";
                    a_InvFixedDetails.sZipCode = "";
                    a_InvFixedDetails.sID = "";
                    a_InvFixedDetails.iWaiterId = a_Tbl.iWaiterId;
                    a_InvFixedDetails.sWaiterName = Waiters.GetWaiteName(a_Tbl.iWaiterId);
                    a_InvFixedDetails.iDiners = a_Tbl.iDiners;
                }

                Invoice.iHPIndex = _iHPIndex;
                Invoice.iCashRegistrNo = _iCashRegistrNo;
                Invoice.iClientId = a_InvFixedDetails.iClientId;
                Invoice.OrderId = 0;
                Invoice.iResItemId = Item.iItemId;
                Invoice.iItemId = Item.iInvoiceItemId;
                Invoice.sInvFixedDetails = a_InvFixedDetails.ToString();
                Invoice.bClientNoVat = false;
                Invoice.bLocationHeadOffice = _Token.bHeadOffice || _Token.bHeadOfficeStation;
                Invoice.bPriceWithNoVat = false;
                decimal cCashPaid = 0;
                for (int i = 0; lstItems != null && i < lstItems.Count; i++) {
                    CCashRegItem aCashRegItem = lstItems[i];
                    if (aCashRegItem.bActive)
                        cCashPaid = cCashPaid + aCashRegItem.cPrice;

                }
                // The amount is the sum of active item prices, already including VAT.
                Invoice.cAmount = cCashPaid;
                // VAT is taken out of the gross amount: 117 at 17% gives 117 - 117/1.17 = 17.
                Invoice.cVat = Invoice.cAmount - (Invoice.cAmount / (1 + (cVat / 100)));
                Invoice.cAdvance = 0;
                Invoice.sRemark = "";
                Invoice.dtPayment = DateTime.Now;
                Invoice.dtValue = DateTime.Now;


                for (int i = 0; i < lstItems.Count; i++) {
                    CCashRegItem aCashRegItem = lstItems[i];
                    if (aCashRegItem.bActive) {

                        CInvoiceLine aInvoiceLine = new CInvoiceLine();
                        aInvoiceLine.bInclude = true;
                        aInvoiceLine.cPrice = aCashRegItem.cPrice;
                        aInvoiceLine.cUnitPrice = aCashRegItem.cUnitPrice;
                        // The line discount is an amount: unit 50, quantity 2 and 10% give 10.
                        aInvoiceLine.cDiscount = aCashRegItem.cUnitPrice * aCashRegItem.iQty * aCashRegItem.cDiscountPercent / 100;
                        aInvoiceLine.cVat = cVat;
                        aInvoiceLine.eTaxBaseDocType = eTaxBaseDocType_t.None;
                        aInvoiceLine.eTaxDealType = eTaxDealType_t.Service;
                        aInvoiceLine.iBaseDocId = 0;
                        aInvoiceLine.iCurrency = _Token.iCountryCurrency;
                        aInvoiceLine.iItemInternalKey = aCashRegItem.iExtraId;
                        aInvoiceLine.iQty = aCashRegItem.iQty;
                        aInvoiceLine.iResItemId = Item.iItemId;
                        aInvoiceLine.sDesc = aCashRegItem.sDesc;

                        // Coupon items carry their coupon id and number. The number is parsed as
                        // an integer and left unset if that fails; other items keep their own
                        // reference.
                        if (aCashRegItem.bCoupon) {
                            aInvoiceLine.eRefType = eRefType_t.Coupon;
                            aInvoiceLine.iRefId = aCashRegItem.iCouponId;
                            try { aInvoiceLine.iRefId2 = Convert.ToInt32(aCashRegItem.sCouponNo); }
                            catch { }
                        }
                        else {
                            aInvoiceLine.eRefType = aCashRegItem.eRefType;
                            aInvoiceLine.iRefId = aCashRegItem.iRefId;
                        }
                        Invoice.lstInvoiceLines.Add(aInvoiceLine);
                    }
                }
            }
            catch (Exception ex) {
                CLogger.LogErr("Restaurant.FillInvoice_Dellivery", ex);
                bRet = false;
            }
            return bRet;
        }

        /// <summary>
        /// Fills the closing invoice that settles a delivery invoice. One summary line carries the
        /// amount and points at the delivery invoice by key and id. Coupon lines are copied again
        /// from the delivery invoice when there are coupons, and the pay dialog's tender lines are
        /// attached. cPaidSoFar is the amount to invoice. Any exception returns false.
        /// </summary>
        private bool FillInvoice(CItem Item, CTable_Info a_Tbl, ref BCInvoice Invoice, eInvoiceType_t eBaseInvoiceType
            , int iDeliveryInvoiceInternalKey, int iBaseInvoiceDeliveryId,
                CCashReg_Items CashReg_Items, int iClientId, string sWalkInCustomer_Name, string sWalkInCustomer_Id, decimal cPaidSoFar) {
            bool bRet = true;
            decimal cVat;
            try { cVat = EZMisc.CMisc.ToDecimal(_mdb.GetParam(Item.iInvoiceItemId, "cVat")); }
            catch (Exception ex) { CLogger.LogErr("Must have Vat in Params.", ex); cVat = 0; }
            try {
                Invoice.iCashRegistrNo = _iCashRegistrNo;
                Invoice.eAttribution = eAttribution_t.Restaurant;
                Invoice.cExchangeRate = 1;
                CInvFixedDetails a_InvFixedDetails = new CInvFixedDetails();
                a_InvFixedDetails.sHPNumber = _sHPNumber;
                a_InvFixedDetails.sInvoiceBusinessName = _sInvoiceBusinessName;
                a_InvFixedDetails.iClientId = iClientId > 0 ? iClientId : _iWalkInCustomer;
                if (iClientId > 0) {
                    EZdb.CClient Client = new EZdb.CClient(_mdb);
                    Client.Fill(_DBInterface, Item.iParentItemId, iClientId);
                    a_InvFixedDetails.sFullName = Client.sFullName;
                    a_InvFixedDetails.sTel1 = Client.sTel1;
                    a_InvFixedDetails.sAddress = Client.sAddress;
                    a_InvFixedDetails.sAddress2 = Client.sAddress2;
                    a_InvFixedDetails.sZipCode = Client.sZipCode;
                    a_InvFixedDetails.sID = Client.sID;
                    a_InvFixedDetails.iWaiterId = a_Tbl.iWaiterId;
                    a_InvFixedDetails.sWaiterName = Waiters.GetWaiteName(a_Tbl.iWaiterId);
                    a_InvFixedDetails.iDiners = a_Tbl.iDiners;
                }
                else {
                    // Unlike the delivery version, the walk-in client's name is looked up even
                    // when its id is 0. A typed walk-in name and id then override it.
                    a_InvFixedDetails.sFullName = _mdb.sClientName(Item.iItemId, _iWalkInCustomer);
                    if (a_InvFixedDetails.sFullName == null) a_InvFixedDetails.sFullName = "";
                    a_InvFixedDetails.sTel1 = "";
                    a_InvFixedDetails.sAddress = "";
                    a_InvFixedDetails.sAddress2 = "";
                    a_InvFixedDetails.sZipCode = "";
                    a_InvFixedDetails.sID = "";
                    a_InvFixedDetails.iWaiterId = a_Tbl.iWaiterId;
                    a_InvFixedDetails.sWaiterName = Waiters.GetWaiteName(a_Tbl.iWaiterId);
                    a_InvFixedDetails.iDiners = a_Tbl.iDiners;
                    if (sWalkInCustomer_Name.Length > 0) {
                        a_InvFixedDetails.sFullName = sWalkInCustomer_Name;
                        a_InvFixedDetails.sID = sWalkInCustomer_Id;
                    }
                }


                Invoice.iHPIndex = _iHPIndex;
                Invoice.iCashRegistrNo = _iCashRegistrNo;
                Invoice.iClientId = a_InvFixedDetails.iClientId;
                Invoice.OrderId = 0;
                Invoice.iResItemId = Item.iItemId;
                Invoice.iItemId = Item.iInvoiceItemId;
                Invoice.sInvFixedDetails = a_InvFixedDetails.ToString();
                Invoice.bClientNoVat = false;

                Invoice.bLocationHeadOffice = _Token.bHeadOffice || _Token.bHeadOfficeStation;
                Invoice.bPriceWithNoVat = false;
                Invoice.cAmount = cPaidSoFar;
                // With 180 paid at 17%, the VAT is 180 - 180/1.17, about 26.15.
                Invoice.cVat = Invoice.cAmount - (Invoice.cAmount / (1 + (cVat / 100)));
                Invoice.cAdvance = 0;
                Invoice.sRemark = "";
                Invoice.dtPayment = DateTime.Now;
                Invoice.dtValue = DateTime.Now;

                CInvoiceLine aInvoiceLine = new CInvoiceLine();
                aInvoiceLine.bInclude = true;
                aInvoiceLine.cPrice = Invoice.cAmount;
                aInvoiceLine.cUnitPrice = Invoice.cAmount;
                aInvoiceLine.cDiscount = 0;
                aInvoiceLine.cVat = cVat;
                aInvoiceLine.iRefId = 0;
                // The delivery invoice's key goes in the second reference and its id in the base
                // document, linking the closing line to the order it settles.
                aInvoiceLine.iRefId2 = iDeliveryInvoiceInternalKey;
                aInvoiceLine.eRefType = eRefType_t.Extra;
                aInvoiceLine.eTaxBaseDocType = eTaxBaseDocType_t.InvoiceDelivery;
                aInvoiceLine.eTaxDealType = eTaxDealType_t.Service;
                aInvoiceLine.iBaseDocId = iBaseInvoiceDeliveryId;
                aInvoiceLine.iCurrency = _Token.iCountryCurrency;
                aInvoiceLine.iItemInternalKey = _iRestaurantExtraId;
                aInvoiceLine.iQty = 1;
                aInvoiceLine.iResItemId = Item.iItemId;
                string sDesc = "";
                eLang_t eLang_t = _Token.eLang;
                if (iClientId > 0) {
                    // The line text uses the client's language when there is a client; it reads
                    // "Restaurant, Reservation No. <delivery invoice id>".
                    eLang_t = (eLang_t)_mdb.iClientLang(Item.iParentItemId, iClientId);
                }
                sDesc = _Token.Dictionary.Translate("Restaurant", eLang_t);
                sDesc = sDesc + ", " + _Token.Dictionary.Translate("Reservation", eLang_t) + " " + _Token.Dictionary.Translate("No.", eLang_t) + " " + iBaseInvoiceDeliveryId.ToString();
                aInvoiceLine.sDesc = sDesc;
                Invoice.lstInvoiceLines.Add(aInvoiceLine);
                if (CashReg_Items.bHasCoupons) {
                    CCashReg_Items aCashReg_Items = new CCashReg_Items();
                    string s = _mdb.SQLQuery("Restaurant");
                    // Coupons are re-read from the delivery invoice with the sixth statement of
                    // the "Restaurant" query set, ordered by line id.
                    s = s.Split(Convert.ToChar("~"))[5];
                    s = s.Replace("@iItemId", Item.iInvoiceItemId.ToString());
                    s = s.Replace("@iInvoiceInternalKey", iDeliveryInvoiceInternalKey.ToString());
                    DataView dv = _mdb.ds(s).Tables[0].DefaultView;
                    dv.Sort = "iLineId";
                    CCashRegItem aCashRegItem;
                    for (int i = 0; i < dv.Count; i++) {
                        DataRowView dr = dv[i];
                        // Zero-quantity rows are skipped, and only coupon rows are kept.
                        if (Convert.ToInt16(dr["iQty"]) != 0) {
                            aCashRegItem = new CCashRegItem();
                            aCashRegItem.sDesc = dr["sDesc"].ToString();
                            aCashRegItem.iExtraId = Convert.ToInt16(dr["iItemInternalKey"]);
                            aCashRegItem.iQty = Convert.ToInt16(dr["iQty"]);
                            aCashRegItem.cUnitPrice = Convert.ToDecimal(dr["cUnitPrice"]);
                            aCashRegItem.cDiscountPercent = Convert.ToDecimal(dr["cDiscountPercent"]);
                            bool bCoupon = false;
                            try {
                                bCoupon = Convert.ToInt32(dr["iRefType"]) == (int)eRefType_t.Coupon;
                            }
                            catch { }
                            if (bCoupon) {
                                aCashRegItem.iCouponId = Convert.ToInt16(dr["iRefId"]);
                                aCashRegItem.sCouponNo = dr["iRefId2"].ToString();
                                aCashReg_Items.lst.Add(aCashRegItem);
                            }
                        }
                    }
                    for (int i = 0; i < aCashReg_Items.lst.Count; i++) {
                        aCashRegItem = aCashReg_Items.lst[i];
                        aInvoiceLine = new CInvoiceLine();
                        aInvoiceLine.bInclude = true;
                        aInvoiceLine.cPrice = aCashRegItem.cPrice;
                        aInvoiceLine.cUnitPrice = aCashRegItem.cUnitPrice;
                        aInvoiceLine.cDiscount = 0;
                        aInvoiceLine.cVat = cVat;
                        aInvoiceLine.iRefId = aCashRegItem.iCouponId;
                        try { aInvoiceLine.iRefId2 = Convert.ToInt32(aCashRegItem.sCouponNo); }
                        catch { }
                        aInvoiceLine.eRefType = eRefType_t.Coupon;
                        aInvoiceLine.eTaxBaseDocType = eTaxBaseDocType_t.InvoiceDelivery;
                        aInvoiceLine.eTaxDealType = eTaxDealType_t.Service;
                        aInvoiceLine.iBaseDocId = iBaseInvoiceDeliveryId;
                        aInvoiceLine.iCurrency = _Token.iCountryCurrency;
                        aInvoiceLine.iItemInternalKey = _iRestaurantExtraId;
                        aInvoiceLine.iQty = 1;
                        aInvoiceLine.iResItemId = Item.iItemId;
                        sDesc = aCashRegItem.sDesc;
                        aInvoiceLine.sDesc = sDesc;
                        Invoice.lstInvoiceLines.Add(aInvoiceLine);
                    }
                }
                // The pay dialog's tender lines are added by reference.
                for (int i = 0; CashReg_Items.lstPaid_TenderLines != null
                        && i < CashReg_Items.lstPaid_TenderLines.Count; i++) {
                    CInvoiceTenderLine CasherTender = (CInvoiceTenderLine)CashReg_Items.lstPaid_TenderLines[i];
                    Invoice.lstTenderLines.Add(CasherTender);
                }
            }
            catch (Exception ex) {
                CLogger.LogErr("Restaurant.DillInvoice", ex);
                bRet = false;
            }
            return bRet;
        }

        /// <summary>
        /// Redraws the side panel for the selected table. It re-renders the grid from the cached
        /// list so the highlight moves, then loads the table fresh from the database for the
        /// labels. It shows or hides the fire, bill-view and bill-tab buttons, shows or expires the
        /// change popup, and collapses expanded lists.
        /// </summary>
        private void SelectedTable_Changed() {
            // LoadGui(false) re-renders the cached grid without querying, so only the selection
            // highlight changes.
            LoadGui(false);
            for (int i = 0; i < 1; i++)
                webBrowser2.Document.InvokeScript(_Token.eUserPermission == EldeTro.eUserPermission_t.CanAddTables ? "Hide" : "Show", new string[] { new string[] { "btRestRptExceptions"}[i] });
            webBrowser2.Document.GetElementById("lblRemark").InnerHtml = "";
            if (_iSelectedTableId > 0) {
                CRestTable aRestTable = new CRestTable(_Token, _mdb, _Service);
                aRestTable.LoadFromDB(_Item.iItemId, _iSelectedTableId);
                aRestTable.sTableName = RestTables.GetTablePointer(_iSelectedTableId).sTableName;
                HtmlElement hlse = webBrowser2.Document.GetElementById("lblTableName");
                hlse.InnerHtml = _Token.Dictionary.Translate("table", _Token.eLang) + ": " + aRestTable.sTableName;
                hlse = webBrowser2.Document.GetElementById("dtTableStart");
                if (aRestTable.Table_Info.iDiners > 0) {
                    // A start on today shows the time only; an older start shows date and time.
                    if (aRestTable.Table_Info.dtCreated.ToShortDateString() == DateTime.Now.ToShortDateString())
                        hlse.InnerHtml = aRestTable.Table_Info.dtCreated.ToShortTimeString();
                    else
                        hlse.InnerHtml = aRestTable.Table_Info.dtCreated.ToShortDateString() + " " + aRestTable.Table_Info.dtCreated.ToShortTimeString();
                }
                else
                    hlse.InnerHtml = "";
                hlse = webBrowser2.Document.GetElementById("lblClerkName");
                if (aRestTable.Table_Info.iWaiterId > 0 && aRestTable.Table_Info.iDiners > 0)
                    hlse.InnerHtml = Waiters.GetWaiteName(aRestTable.Table_Info.iWaiterId);
                else
                    hlse.InnerHtml = _Token.Dictionary.Translate("Free", _Token.eLang);

                hlse = webBrowser2.Document.GetElementById("lbliDiners");
                if (aRestTable.Table_Info.iDiners > 0)
                    hlse.InnerHtml = _Token.Dictionary.Translate("Diners2", _Token.eLang) + ": " + aRestTable.Table_Info.iDiners.ToString();
                else
                    hlse.InnerHtml = "";

                CTableBill aTableBill = aRestTable.Table_Info.Bills.Count > 0 ? (CTableBill)aRestTable.Table_Info.Bills[_iBillIndex] : null;
                // With no bills, an empty bill supplies defaults, so the labels read walk-in and
                // the buttons are hidden.
                if (aTableBill == null) aTableBill = new CTableBill();
                hlse = webBrowser2.Document.GetElementById("lblGuestType");
                if (aTableBill.iOrderId > 0 && aTableBill.iReservationsLineId > 0)
                    hlse.InnerHtml = _Token.Dictionary.Translate("guest") + " " + _Token.Dictionary.Translate("hotel");
                else if (aTableBill.iOrderId > 0 && aTableBill.iReservationsLineId == 0)
                    hlse.InnerHtml = _Token.Dictionary.Translate("By") + " " + _Token.Dictionary.Translate("Reservation");
                else hlse.InnerHtml = _Token.Dictionary.Translate("WalkInCustomer");
                webBrowser2.Document.InvokeScript(aTableBill.NotYetFired.lstDishes.Count > 0 ? "Show" : "Hide", new string[] { "btShotFire_Img" });
                webBrowser2.Document.InvokeScript(aTableBill.bPrinted ? "Show" : "Hide", new string[] { "btShowBill_Img" });
                // Up to four bill tabs exist, btBill;0 to btBill;3. They show only when the table
                // has several bills, one tab per bill. Three bills at index 1 show tabs 0 to 2 and
                // hide 3, with tab 1 selected.
                for (int i = 0; i < 4; i++) {
                    hlse = webBrowser2.Document.GetElementById("btBill;" + i.ToString());
                    if (aRestTable.Table_Info.Bills.Count > 1) {
                        webBrowser2.Document.InvokeScript(aRestTable.Table_Info.Bills.Count > i ? "Show" : "Hide", new string[] { hlse.Id });
                        hlse.Style = hlse.Style.Replace("btTouchSmall_Selected", "btTouchSmall");
                    }
                    else
                        webBrowser2.Document.InvokeScript("Hide", new string[] { hlse.Id });
                }
                if (aRestTable.Table_Info.Bills.Count > 1) {
                    hlse = webBrowser2.Document.GetElementById("btBill;" + _iBillIndex.ToString());
                    hlse.Style = hlse.Style.Replace("btTouchSmall", "btTouchSmall_Selected");
                }
            }
            else {
                HtmlElement hlse = webBrowser2.Document.GetElementById("lblTableName");
                hlse.InnerHtml = "";
                hlse = webBrowser2.Document.GetElementById("lblClerkName");
                hlse.InnerHtml = "";
                hlse = webBrowser2.Document.GetElementById("dtTableStart");
                hlse.InnerHtml = "";
            }
            // A nonzero change shows the popup with the received amount and the change. Once 10
            // seconds have passed since the payment, the change is zeroed, and the popup hides on
            // the next call.
            if (_cCashChangeToCustomer > 0) {
                // ShowForChangeMsg
                HtmlElement hdeShowForChangeMsg = webBrowser2.Document.GetElementById("divPopMsg");
                if (hdeShowForChangeMsg != null) {
                    webBrowser2.Document.InvokeScript("Show", new string[] { hdeShowForChangeMsg.Id });
                    hdeShowForChangeMsg = webBrowser2.Document.GetElementById("lblCashReceivedFromCustomer");
                    hdeShowForChangeMsg.InnerHtml = _cCashReceivedFromCustomer.ToString("N2");
                    hdeShowForChangeMsg = webBrowser2.Document.GetElementById("lblChangeToCustomer");
                    hdeShowForChangeMsg.InnerHtml = _cCashChangeToCustomer.ToString("N2");
                }
                if (_dtLastChangeToCustomerShow.AddSeconds(10) < DateTime.Now)
                    _cCashChangeToCustomer = 0;
            }
            else {
                HtmlElement hdeShowForChangeMsg = webBrowser2.Document.GetElementById("divPopMsg");
                if (hdeShowForChangeMsg != null) {
                    webBrowser2.Document.InvokeScript("Hide", new string[] { hdeShowForChangeMsg.Id });
                }
            }
            // Every expanded list, 0 to 4, is collapsed on each redraw.
            for (int i = 0; i < 5; i++) {
                HtmlElement hdePlus = webBrowser2.Document.GetElementById("PlusList2_" + i.ToString());
                if (hdePlus != null && hdePlus.Style != null && hdePlus.Style.IndexOf("block") > -1)
                    hdePlus.Style = null;
            }
        }

        /// <summary>
        /// Pulls the table status table from the server and returns the number of changed local
        /// rows, or -1 on any failure. A server time call first confirms the service answers.
        /// </summary>
        private int RefreshTblTableStatus() {
            bool bRet = false;
            int iLocalRowsChanged = -1;
            try {
                if (_Service == null) _Service = new CWebService(_Token);
                DateTime dtServerTime = Convert.ToDateTime("2001-01-01");
                // The local time is taken before contacting the server, so changes made during the
                // call fall after the next since-time and are fetched again.
                DateTime dtLocalTimeBeforeActionOnServer = DateTime.Now;
                bRet = _Service.Now(ref dtServerTime);
                if (bRet) {
                    // Replicates rows changed since the last successful local time; the 2001 start
                    // makes the first call fetch all.
                    iLocalRowsChanged = CDoRepl.ReplOneTbl_OnDiferentThread_WithRowCount(_Token, "RestaurantTblsStatus", Convert.ToDateTime(_sdtLastTblTableStatusRefresh_LocalTime));
                    // Times move forward only after a successful replication, so a failed one is
                    // retried from the same point.
                    bRet = iLocalRowsChanged >= 0;
                    if (bRet) {
                        _sdtLastTblTableStatusRefresh_ServerTime = dtServerTime.ToString("yyyy-MM-dd HH:mm:ss");
                        _sdtLastTblTableStatusRefresh_LocalTime = dtLocalTimeBeforeActionOnServer.ToString("yyyy-MM-dd HH:mm:ss");
                    }
                }
            }
            catch (Exception ex) {
                CLogger.LogErr("ResMgr.RefreshTblTableStatus", ex);
                bRet = false;
            }
            return bRet ? iLocalRowsChanged : -1;
        }

        /// <summary>
        /// Online only: replicates invoice headers, lines and tenders changed since the watermark,
        /// stopping at the first failure. Offline it returns true. It calls _Service directly, so
        /// the service must already exist, as LoadGui ensures online.
        /// </summary>
        private bool ReplInvoices() {
            bool bRet = true;
            if (_Token.eAppMode == AppMode.OnLine) {
                DateTime dtServerTime = Convert.ToDateTime("2001-01-01");
                bRet = _Service.Now(ref dtServerTime);
                if (bRet) {
                    // A watermark older than a month, including the 2001 start, is reset to two
                    // hours before server time, so the first call fetches only recent invoices.
                    if (_dtLastReplInvoices_ServerTime < DateTime.Now.AddMonths(-1)) _dtLastReplInvoices_ServerTime = dtServerTime.AddHours(-2);
                    bRet = CDoRepl.ReplOneTbl_OnDiferentThread_WithRowCount(_Token, "InvoiceHeader", _dtLastReplInvoices_ServerTime, 0) >= 0;
                    if (bRet)
                        bRet = CDoRepl.ReplOneTbl_OnDiferentThread_WithRowCount(_Token, "InvoiceLines", _dtLastReplInvoices_ServerTime, 0) >= 0;
                    if (bRet)
                        bRet = CDoRepl.ReplOneTbl_OnDiferentThread_WithRowCount(_Token, "InvoiceTender", _dtLastReplInvoices_ServerTime, 0) >= 0;
                    // The watermark moves to the server time captured before replicating, and only
                    // when all three tables succeeded.
                    if (bRet) _dtLastReplInvoices_ServerTime = dtServerTime;
                }
            }
            return bRet;
        }

        /// <summary>
        /// If the last invoice written here is not yet in the local header table, a replication is
        /// started. The restaurant-open flag is then cleared and the change announced.
        /// </summary>
        private void Restaurant_Leave(object sender, EventArgs e) {
            if (_iLastCreated_InvoiceInternalKey > 0 && _Token.eAppMode == AppMode.OnLine) {
                string s = string.Format("select count(*) from InvoiceHeader where iItemId = {0} and iInvoiceInternalKey = {1}", _Token.iInvoiceItemId, _iLastCreated_InvoiceInternalKey);
                if (_mdb.ExecuteIntScalar(s) == 0) CDoRepl.ReplOnDiferentThread(_Token);
                _iLastCreated_InvoiceInternalKey = 0;
            }
            _Token.bRestaurantOpen = false;
            _Token.GeneralEvent.RaiseEvent("SuspendRepl_Changed", "");

        }

        /// <summary>
        /// Reactivating the form sets the open flag again and raises the same event as Load.
        /// </summary>
        private void Restaurant_Activated(object sender, EventArgs e) {
            _Token.bRestaurantOpen = true;
            _Token.GeneralEvent.RaiseEvent("SuspendRepl_Changed", "");
        }

        /// <summary>
        /// Lists the item's waiters for the big-button picker, key being the worker id and value
        /// the name. The SQL filter keeps all workers when the waiter type value is 0, and only
        /// that type otherwise. Callers cast the chosen id to Int16.
        /// </summary>
        private List<CDlgSelectNode> GetWaitersList() {
            string s = string.Format("SELECT T.iWorkerId as iClerkId, T.sName as sFullName, 0 as iPermission FROM ServiceWorkers as T where T.iItemId = {0} and (({1} = 0) or ({1} > 0 and T.iWorkerType = {1})) ORDER BY sName", _Token.iItemId, (int)eWorkerType_t.Waiter);
            DataView dv = _mdb.ds(s).Tables[0].DefaultView;
            dv.Sort = "sFullName";
            List<CDlgSelectNode> a = new List<CDlgSelectNode>();
            for (int i = 0; i < dv.Count; i++) {
                CDlgSelectNode node = new CDlgSelectNode();
                node.sKey = dv[i]["iClerkId"].ToString();
                node.sValue = dv[i]["sFullName"].ToString();
                a.Add(node);
            }
            return a;
        }
        #endregion

        #region InitializeComponent
        /// <summary>
        /// Disposes designer components along with the form.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: a split container fills the form with the grid browser on the left, 600
        /// pixels wide, and the button browser on the right. Both panels and the form are
        /// right-to-left by default. Load, Activated, Leave and ResizeEnd are wired to the handlers
        /// above.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Restaurant));
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.webBrowser1 = new System.Windows.Forms.WebBrowser();
            this.webBrowser2 = new System.Windows.Forms.WebBrowser();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.webBrowser1);
            this.splitContainer1.Panel1.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.webBrowser2);
            this.splitContainer1.Panel2.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.splitContainer1.Size = new System.Drawing.Size(984, 672);
            this.splitContainer1.SplitterDistance = 600;
            this.splitContainer1.TabIndex = 0;
            // 
            // webBrowser1
            // 
            this.webBrowser1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webBrowser1.Location = new System.Drawing.Point(0, 0);
            this.webBrowser1.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowser1.Name = "webBrowser1";
            this.webBrowser1.Size = new System.Drawing.Size(600, 672);
            this.webBrowser1.TabIndex = 0;
            // 
            // webBrowser2
            // 
            this.webBrowser2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webBrowser2.Location = new System.Drawing.Point(0, 0);
            this.webBrowser2.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowser2.Name = "webBrowser2";
            this.webBrowser2.Size = new System.Drawing.Size(380, 672);
            this.webBrowser2.TabIndex = 0;
            // 
            // Restaurant
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(984, 672);
            this.Controls.Add(this.splitContainer1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Restaurant";
            this.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.Text = "CashRegister_SelectTable";
            this.Load += new System.EventHandler(this.CashRegister_SelectTable_Load);
            this.Activated += new System.EventHandler(this.Restaurant_Activated);
            this.Leave += new System.EventHandler(this.Restaurant_Leave);
            this.ResizeEnd += new System.EventHandler(this.CashRegister_SelectTable_ResizeEnd);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
