/*
 * Keeps the state of a touch-screen cash register form and wires its four HTML panels to it: each
 * page's clicks are rewritten to call back into the form through window.external, and the form
 * redraws the panels by putting generated HTML into their elements. Loading runs in a fixed order:
 * the saved size and layout are applied, the department and extra lists are loaded unless a caller
 * already set them, and the four pages are loaded; only when all four report completion are the
 * register number, the department buttons, the sale lines and the buttons for the form's kind
 * drawn. A clicked extra goes through Extra_Click_Like, which prices it, adds it to
 * _CashReg_Items, and may add son lines, credit dishes or fires before it redraws the lines.
 * FillInvoice turns the active lines and paid tenders into an invoice. Most settings come from
 * item parameters, and a parameter that can't be read leaves the field at its default.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Xsl;
using CalvoNix;
using CalvoNix.Forms;
using EldeTro;
using EZdb;
using EZMisc;
using GalvaRix;
using GalvaRix.Invoice;

namespace GarbeZa.Forms
{
    /// <summary>
    /// The cash register's state, its construction and window handlers, and the helpers the
    /// other pieces call. Its four panels are pages whose script calls On_Click: webBrowser1
    /// the departments and extras (CashRegister.htm), wbRigntBottom the client and input line
    /// (CashRegister_RightBottom.htm), wbItemsList the lines of the sale
    /// (CashRegister_ItemsList.htm with CashRegister_ItemsList.xsl), wbLeft_Bottom the pay
    /// buttons (CashRegister_LeftBottom.htm).
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
    public partial class CashRegister
    {
        #region controls
        /// <summary>
        /// The controls below are created in InitializeComponent, which the constructor calls
        /// before anything else.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private SplitContainer splitContainer_Main;
        private WebBrowser webBrowser1;
        private WebBrowser wbRigntBottom;
        private WebBrowser wbItemsList;
        private WebBrowser wbLeft_Bottom;
        private Timer timer1;
        /// <summary>
        /// A one-shot timer that hands focus back to the input line; FormClosed disposes it when it
        /// exists.
        /// </summary>
        private System.Timers.Timer aTimer;
        /// <summary>
        /// The input line of the right-bottom panel, found once all pages are loaded; it stays null
        /// until then, so every call that focuses it is guarded.
        /// </summary>
        private HtmlElement _tbsMain;
        #endregion controls

        #region state
        private CInfoToken _Token;
        private CMdb _mdb;
        private CDBInterface _DBInterface;
        private CItem _Item;
        /// <summary>
        /// The item the form was opened for, as passed to the constructor; _Item is looked up from
        /// it.
        /// </summary>
        private short _iResItemId;
        private eCashRegisterForm_t _CashRegisterFormType;
        /// <summary>
        /// Starts as a receipt invoice; the constructor changes it to a plain invoice for the two
        /// kinds that return a list instead of taking payment.
        /// </summary>
        private eInvoiceType_t _eInvoiceType = eInvoiceType_t.InvoiceReciept;
        private short _iCashRegistrNo;
        private CCashRegRibbon _Ribbon;

        /// <summary>
        /// The lines of the sale, with their totals, paid tenders and the index of the line to
        /// scroll to.
        /// </summary>
        private CCashReg_Items _CashReg_Items = new CCashReg_Items();
        private CDeptsList _lstDepts;
        private CExtrasList _lstExtras;
        /// <summary>
        /// The department whose buttons are shown; -1 is the top level, where only departments
        /// without a parent appear.
        /// </summary>
        private int _iCurrDept = -1;
        private short _iTopLevelDept = -1;
        /// <summary>
        /// The quantity the next added line takes; Extra_Click_Like sets it back to 1 right after
        /// using it, so a multiplier applies to one line only.
        /// </summary>
        private short _iMultiply = 1;

        private CClientLight _Client;
        private CClientLight _WalkInCustomer;
        private string _WalkInCustomer_ClientName = "";
        private bool _bHideClient = true;
        /// <summary>
        /// When set, its order id becomes the invoice's order.
        /// </summary>
        private CRoomChargeInfo _RoomChargeInfo;
        private string _sCCNumber_ByMagneticReader = "";

        private CFixedMenuSettings _Fires;
        private CFixedMenuSettings _CreditDishes = new CFixedMenuSettings();
        private CFixedMenuSettings _PrePaidMeals = new CFixedMenuSettings();
        private List<GalvaRix.Timing.Activity> _Timings;

        private int _iLastCreated_InvoiceInternalKey;
        private int _iLastCreated_InvoiceId;
        private short _iLastCreated_InvoiceType;
        private int _iLastMimush_AgentId;
        /// <summary>
        /// The coupon type chosen for the last coupon line; while _iLastCouponId is not 0 the next
        /// coupon lines reuse it without asking again.
        /// </summary>
        private short _iLastCouponId;
        private short _iLastCouponItemId;
        /// <summary>
        /// The unit price each line of the chosen coupon type gets.
        /// </summary>
        private decimal _cLastCouponValue;
        private bool _bFalseAlarm_Not_a_DTS;
        private Dictionary<int, int> _CouponCompany;

        private bool _bZoomed;
        private bool _bAfterPay_StayOnLastDept;
        private bool _bCashReg_For_Reservation_Only;
        private bool _bCashReg_AlwaysAskRoomFirst;
        private bool? __bOnCoupon_BonsPerPerson;
        private int __iWorkingHoursStart = -1;

        /// <summary>
        /// Persons, nights and date, set only by the reservation constructor; with _iPersons 0 the
        /// quantity of an added extra is left as the multiplier.
        /// </summary>
        private short _iPersons;
        private short _iNights;
        private DateTime _dtExtra = DateTime.Today;
        /// <summary>
        /// Counts the panel pages that finished loading; the form is drawn when it reaches 4.
        /// </summary>
        private int _iDocumentsCompleted;
        #endregion state

        #region public members (read and set by Restaurant, the reservation form and 004)
        /// <summary>The department the register opens on (004 sets it from iCashRegistr_TopLevelDept).</summary>
        public short iTopLevelDept { get { return _iTopLevelDept; } set { _iTopLevelDept = value; _iCurrDept = value; } }
        /// <summary>
        /// Public settings the caller sets before showing the form; eItemsType filters which
        /// departments and extras are loaded, and iPriceLevel with iDiscount price every line.
        /// </summary>
        public bool bCustumButtonsEnabled;
        /// <summary>Set by the main window while it shows the form: its activation and resizing are not the clerk's.</summary>
        public bool bFalseAlarm;
        public eItemsType_t eItemsType = eItemsType_t.All;
        public short iPriceLevel;
        public short iDiscount;
        public bool bAddNewExtrasToExistingReservation_PriceWithNoVat;
        public bool bAddNewExtrasToExistingReservation_ClientNoVat;
        public string sTableName = "";

        /// <summary>
        /// A list set here before the form loads is used as is; CashRegister_Load loads from the
        /// database only a list still null.
        /// </summary>
        public CDeptsList lstDepts { get { return _lstDepts; } set { _lstDepts = value; } }
        public CExtrasList lstExtras { get { return _lstExtras; } set { _lstExtras = value; } }

        /// <summary>The lines of the sale (inactive ones included) when the form closes with OK.</summary>
        public List<CCashRegItem> RetVal_ItemsList { get { return _CashReg_Items.lst; } }

        /// <summary>A restaurant bill's dishes still to choose, prepaid and not fired, in CFixedMenuSettings' string form.</summary>
        public string sCreditDishes { get { return _CreditDishes.ToString(); } set { _CreditDishes = new CFixedMenuSettings(); _CreditDishes.FromString(value); } }
        /// <summary>
        /// Like sCreditDishes: setting the string replaces the whole list with a new one parsed
        /// from it.
        /// </summary>
        public string sPrePaidMeals { get { return _PrePaidMeals.ToString(); } set { _PrePaidMeals = new CFixedMenuSettings(); _PrePaidMeals.FromString(value); } }
        public string sFires
        {
            // With no fires yet this gives the string of an empty CFixedMenuSettings, so the
            // caller always gets something it can parse back.
            get { return _Fires == null ? new CFixedMenuSettings().ToString() : _Fires.ToString(); }
            set { _Fires = new CFixedMenuSettings(); _Fires.FromString(value); }
        }
        #endregion public members

        /// <summary>
        /// Builds the form for one item and one kind of register; the window itself is drawn later,
        /// when CashRegister_Load has loaded the panels.
        /// </summary>
        public CashRegister(CInfoToken Token, short iItemId, CMdb mdb, eCashRegisterForm_t eCashRegisterForm)
        {
            InitializeComponent();
            _Token = Token;
            _mdb = mdb;
            _iResItemId = iItemId;
            // The item is taken from the token; its parent item is the one whose clients and
            // departments are used below.
            _Item = _Token.GetItem(iItemId);
            _CashRegisterFormType = eCashRegisterForm;
            _DBInterface = new CDBInterface(_mdb, null, _Token.Cache);
            _Client = new CClientLight(_Item.iParentItemId, _DBInterface);
            _WalkInCustomer = new CClientLight(_Item.iParentItemId, _DBInterface);
            // The walk-in customer id comes from the item's iWalkInCustomer parameter; a value
            // that can't be read leaves 0, and then the shown name is the translated word instead
            // of a client's name.
            int iWalkInCustomer = 0;
            try { iWalkInCustomer = Convert.ToInt32(_mdb.GetParam(_Item.iItemId, "iWalkInCustomer")); }
            catch { }
            _WalkInCustomer.iClientId = iWalkInCustomer;
            _WalkInCustomer_ClientName = iWalkInCustomer > 0 ? _WalkInCustomer.sFullName : _Token.Dictionary.Translate("WalkInCustomer", _Token.eLang);

            // These two kinds hand their lines back to the caller instead of taking payment.
            if (_CashRegisterFormType == eCashRegisterForm_t.AddNewExtrasToExistingReservation || _CashRegisterFormType == eCashRegisterForm_t.ItemSelection_NoNeedPrice)
                _eInvoiceType = eInvoiceType_t.Invoice;

            // Boolean parameters are stored as text, so each is compared with the string of true;
            // any other or missing value reads as false.
            _bZoomed = _mdb.GetParam("bCashRegZoomed") == true.ToString();
            _bAfterPay_StayOnLastDept = _mdb.GetParam(_Item.iItemId, "bCashReg_AfterPay_StayOnLastDept") == true.ToString();
            _bCashReg_For_Reservation_Only = _mdb.GetParam(_Item.iItemId, "bCashReg_For_Reservation_Only") == true.ToString();
            _bCashReg_AlwaysAskRoomFirst = _mdb.GetParam(_Item.iItemId, "bCashReg_AlwaysAskRoomFirst") == true.ToString();
            // The register number; an unreadable parameter leaves 0, and the ribbon log is created
            // for that number.
            try { _iCashRegistrNo = Convert.ToInt16(_mdb.GetParam("iCashRegistrNo")); }
            catch { }
            _Ribbon = new CCashRegRibbon(_Token, _iCashRegistrNo);

            Text = _Token.Dictionary.Translate("CashRegister", _Token.eLang);
            // Only Hebrew keeps the right-to-left layout.
            if (_Token.eLang != eLang_t.Heb)
                RightToLeft = RightToLeft.No;
        }

        /// <summary>Adding extras to a reservation: the quantity of an extra follows its debit type over the persons and nights, its price the date.</summary>
        public CashRegister(CInfoToken Token, short iItemId, CMdb mdb, eCashRegisterForm_t eCashRegisterForm, short iPersons, short iNights, DateTime dtExtra)
            : this(Token, iItemId, mdb, eCashRegisterForm)
        {
            // The reservation constructor first runs the main one, then keeps the values
            // Extra_Click_Like multiplies an extra's quantity by.
            _iPersons = iPersons;
            _iNights = iNights;
            _dtExtra = dtExtra;
        }

        #region window handlers
        /// <summary>
        /// Applies the saved window size and position, layout and lists, then starts loading the
        /// four panels; nothing is drawn into them until all have loaded.
        /// </summary>
        private void CashRegister_Load(object sender, EventArgs e)
        {
            try
            {
                // The parameter holds "width,height,left,top", as CashRegister_ResizeEnd_1 saves
                // it; a missing or short value throws and leaves the designer's size.
                string[] sParams = _mdb.GetParam(Name + "Size").Split(',');
                Width = Convert.ToInt32(sParams[0]);
                Height = Convert.ToInt32(sParams[1]);
                Left = Convert.ToInt32(sParams[2]);
                Top = Convert.ToInt32(sParams[3]);
            }
            catch { }
            if (_bZoomed)
                WindowState = FormWindowState.Maximized;
            try
            {
                // The two bottom panels share one saved height.
                wbLeft_Bottom.Height = wbRigntBottom.Height = Convert.ToInt32(_mdb.GetParam("CashReg_wbLeft_Bottom_Height"));
                splitContainer_Main.SplitterDistance = Convert.ToInt32(_mdb.GetParam("CashReg_SplitterDistance"));
            }
            catch { }

            if (_lstDepts == null)
            {
                _lstDepts = new CDeptsList(_Token);
                _lstDepts.LoadFromDB(_Item.iItemId, _Item.iParentItemId, _mdb, eItemsType, _Token.eLang);
            }
            if (_lstExtras == null)
            {
                _lstExtras = new CExtrasList(_DBInterface);
                _lstExtras.LoadFromDB(_Item.iItemId, 0, _Item.iParentItemId, eItemsType, _Token.eLang);
            }

            // Each page loads asynchronously; Browser_DocumentCompleted counts their completions.
            LoadPage(webBrowser1, "CashRegister.htm");
            LoadPage(wbRigntBottom, "CashRegister_RightBottom.htm");
            LoadPage(wbItemsList, "CashRegister_ItemsList.htm");
            LoadPage(wbLeft_Bottom, "CashRegister_LeftBottom.htm");
            // Starts the clock of the items panel.
            timer1.Start();
        }

        /// <summary>A panel's page, its handlers calling this form through window.external.</summary>
        private void LoadPage(WebBrowser Browser, string sPage)
        {
            // window.external in the page is this form, so the class has to be visible to COM for
            // the page's calls to reach On_Click.
            Browser.ObjectForScripting = this;
            // The page's HTML is read for the token's language and then rewritten: page calls to
            // On_Click go to the form, and image and style paths point at the token's folders.
            string sHtml = CWasMisc.InnerHTML(sPage, _mdb, _Token, _Token.eLang);
            sHtml = sHtml.Replace("On_Click(", "window.external.On_Click(");
            sHtml = sHtml.Replace("Images/", _Token.sImagesDir);
            sHtml = sHtml.Replace("Css\\", _Token.sCssDir);
            // Hebrew uses Hotel.css, other languages Hotel_ with the language number, e.g.
            // language 2 gives Hotel_2.css.
            sHtml = sHtml.Replace("Default.css", _Token.eLang == eLang_t.Heb ? "Hotel.css" : "Hotel_" + _Token.iLang.ToString() + ".css");
            // The handler is attached before DocumentText is set so the completion of this load is
            // not missed.
            Browser.DocumentCompleted += Browser_DocumentCompleted;
            Browser.DocumentText = sHtml;
        }

        /// <summary>Once the four pages are loaded, the departments, the lines and the buttons of the form's kind are shown.</summary>
        private void Browser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            ((WebBrowser)sender).DocumentCompleted -= Browser_DocumentCompleted;
            // The handler removes itself from each browser first, so each page counts once; the
            // fourth completion, whichever page it is, draws the form.
            if (++_iDocumentsCompleted < 4)
                return;
            Refresh_CashRegisterNo();
            // The first draw starts at the top-level department the caller set, -1 by default.
            LoagGui(_iTopLevelDept);
            RefreshItemsList();
            SetFormState();
            try
            {
                wbRigntBottom.Document.GetElementById("lblClient").InnerHtml = _WalkInCustomer_ClientName;
                _tbsMain = wbRigntBottom.Document.GetElementById("tbsMain");
                _tbsMain.Focus();
            }
            catch { }
            // A walk-in register set to ask for the room first opens the room selection as if its
            // button were clicked.
            if (_CashRegisterFormType == eCashRegisterForm_t.WalkInCustomer && _bCashReg_AlwaysAskRoomFirst)
                On_Click("btShow_ClickSelect_Room");
        }

        /// <summary>The main window brings the open register back: its number and departments are read again and the input line takes the focus.</summary>
        public void MyActivate()
        {
            // Redraws the department last shown, not the top one.
            Refresh_CashRegisterNo();
            LoagGui();
            try { _tbsMain.Focus(); }
            catch { }
        }

        /// <summary>
        /// While the main window shows the form, bFalseAlarm keeps this from restarting the clock
        /// and moving focus.
        /// </summary>
        private void CashRegister_Activated(object sender, EventArgs e)
        {
            if (bFalseAlarm)
                return;
            timer1.Start();
            try { _tbsMain.Focus(); }
            catch { }
        }

        /// <summary>
        /// The clock runs only while the form is active.
        /// </summary>
        private void CashRegister_Deactivate(object sender, EventArgs e)
        {
            timer1.Stop();
        }

        private void CashRegister_Leave(object sender, EventArgs e)
        {
            timer1.Stop();
        }

        /// <summary>A sale with lines is closed only when the clerk agrees to lose it.</summary>
        private void CashRegister_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Only a walk-in sale with lines and not closed by OK asks; every other close goes
            // ahead.
            if (DialogResult != DialogResult.OK && _CashRegisterFormType == eCashRegisterForm_t.WalkInCustomer && _CashReg_Items.iCount > 0)
            {
                // The close is cancelled unless the message box returns OK.
                if (CMsg.Show(this, _Token, _Token.Dictionary.Translate("clean", _Token.eLang) + "?\n" + _mdb.Msg(235, _Token.eLang), MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.OK)
                    e.Cancel = true;
            }
        }

        /// <summary>
        /// Stops both timers so neither calls into a closed form.
        /// </summary>
        private void CashRegister_FormClosed(object sender, FormClosedEventArgs e)
        {
            timer1.Stop();
            if (aTimer != null)
                aTimer.Dispose();
        }

        /// <summary>
        /// Only a normal-sized window is saved, in the "width,height,left,top" form
        /// CashRegister_Load reads; sizes set while bFalseAlarm is on are not the clerk's and are
        /// skipped.
        /// </summary>
        private void CashRegister_ResizeEnd_1(object sender, EventArgs e)
        {
            if (!bFalseAlarm && WindowState == FormWindowState.Normal)
                _mdb.SetParam(Name + "Size", Width + "," + Height + "," + Left + "," + Top);
        }

        /// <summary>
        /// Saved on every move, read back by CashRegister_Load.
        /// </summary>
        private void splitContainer_Main_SplitterMoved(object sender, SplitterEventArgs e)
        {
            _mdb.SetParam("CashReg_SplitterDistance", splitContainer_Main.SplitterDistance.ToString());
        }

        /// <summary>The clock of the items panel.</summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            // Fails quietly while the items page is not loaded.
            try { wbItemsList.Document.GetElementById("lblClock").InnerHtml = DateTime.Now.ToString("HH:mm"); }
            catch { }
        }

        /// <summary>The one-shot timer set after a sale or an import: the input line takes the focus again.</summary>
        private void OnTimedEvent(object source, System.Timers.ElapsedEventArgs e)
        {
            ((System.Timers.Timer)source).Enabled = false;
            // The elapsed event of a System.Timers.Timer can come on a worker thread, so
            // BeginInvoke runs the focus on the form's thread.
            try
            {
                BeginInvoke((MethodInvoker)delegate
                {
                    if (_tbsMain != null)
                        _tbsMain.Focus();
                });
            }
            catch { }
        }
        #endregion window handlers

        #region helpers
        /// <summary>Shows or hides the element by the state ShowHide last gave it.</summary>
        private bool ShowHide(string sId)
        {
            // Flips the state: an element counted as shown is hidden and the other way round.
            return ShowHide(sId, !bIsShown(sId));
        }

        /// <summary>The state ShowHide last gave the element, looked up in the panels in ShowHide's order; an element never set counts as shown.</summary>
        private bool bIsShown(string sId)
        {
            // The first panel holding the id decides; an element found in no panel counts as
            // hidden.
            foreach (WebBrowser Browser in new WebBrowser[] { webBrowser1, wbItemsList, wbLeft_Bottom, wbRigntBottom })
            {
                HtmlElement T = Browser.Document == null ? null : Browser.Document.GetElementById(sId);
                if (T != null)
                    return T.GetAttribute("bIsShown") != false.ToString();
            }
            return false;
        }

        /// <summary>A sale of extras imported from a reservation (mimush): no other line may be added or changed.</summary>
        private bool IsMimush()
        {
            // Only active lines count, so a mimush line removed from the sale no longer locks it.
            foreach (CCashRegItem Item in _CashReg_Items.lst)
                if (Item.bActive && Item.bMimushExtra)
                    return true;
            return false;
        }

        /// <summary>
        /// Whether the clerk may do sAction: the item's iMinUserPermission_CashReg_{action} is the
        /// lowest permission allowed (none: everyone).
        /// </summary>
        private bool CheckPermmission(string sAction)
        {
            // A missing or unreadable parameter leaves 0, which every permission passes; e.g. a
            // parameter of 3 turns away a clerk whose permission is 2, with a warning.
            int iMinPermission = 0;
            try { iMinPermission = Convert.ToInt32(_mdb.GetParam(_Item.iItemId, "iMinUserPermission_CashReg_" + sAction)); }
            catch { }
            if ((int)_Token.eUserPermission >= iMinPermission)
                return true;
            CMsg.Show(this, _Token, _mdb.Translate("Access denied", _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return false;
        }

        /// <summary>The amount paid on the sale so far, shown while there is one.</summary>
        private decimal ShowAlreadyPaid
        {
            // Hidden while the amount is 0; any error, such as a page not loaded, is ignored.
            set
            {
                try
                {
                    HtmlElement Element = wbLeft_Bottom.Document.GetElementById("lblAlreadyPaid");
                    Element.InnerHtml = value.ToString("N2");
                    ShowHide(Element.Id, value != 0);
                }
                catch { }
            }
        }

        /// <summary>The buttons of the form's kind: room charge for the lobby bar, the list's return for a reservation or a restaurant table, pay otherwise.</summary>
        private void SetFormState()
        {
            // Returning the list: reservation extras, item selection and restaurant tables;
            // LobbyBar gets room charge instead of pay, and only the two walk-in kinds get
            // delivery, room and key buttons.
            bool bReturnsList = _CashRegisterFormType == eCashRegisterForm_t.AddNewExtrasToExistingReservation || _CashRegisterFormType == eCashRegisterForm_t.ItemSelection_NoNeedPrice
                || _CashRegisterFormType == eCashRegisterForm_t.Resturante;
            bool bWalkIn = _CashRegisterFormType == eCashRegisterForm_t.WalkInCustomer || _CashRegisterFormType == eCashRegisterForm_t.LobbyBar;
            try
            {
                ShowHide("btAddListToReservation", bReturnsList);
                ShowHide("btPay;5", !bReturnsList && _CashRegisterFormType != eCashRegisterForm_t.LobbyBar);
                ShowHide("btChargeRoom;5", _CashRegisterFormType == eCashRegisterForm_t.LobbyBar);
                ShowHide("btCreateDelivery", bWalkIn);
                ShowHide("btSelectRoom", bWalkIn);
                ShowHide("btSelectKey", bWalkIn);
                ShowHide("divClient", !_bHideClient);
                // The table name is shown only on a restaurant table.
                HtmlElement Element = wbItemsList.Document.GetElementById("lblCurrTable");
                if (Element != null)
                {
                    Element.InnerHtml = _CashRegisterFormType == eCashRegisterForm_t.Resturante ? _Token.Dictionary.Translate("table", _Token.eLang) + ": " + sTableName : "";
                    ShowHide(Element.Id, _CashRegisterFormType == eCashRegisterForm_t.Resturante);
                }
            }
            catch { }
        }

        /// <summary>
        /// Redraws the department shown now.
        /// </summary>
        private void LoagGui()
        {
            LoagGui(_iCurrDept);
        }

        /// <summary>
        /// The buttons of a department (-1: the top): up, its sub departments (btDept;n), its
        /// active extras (btExtra;n), and on a restaurant table the dishes still to choose
        /// (btCreditDish;n, the n-th of _CreditDishes).
        /// </summary>
        private void LoagGui(int iDeptId)
        {
            // The department becomes the current one before the buttons are built, so the next
            // call of LoagGui() redraws it.
            _iCurrDept = iDeptId;
            StringBuilder sb = new StringBuilder();
            // No Back button at the top level or at the caller's top-level department; Back from a
            // department without a parent leads to -1, the top.
            if (iDeptId > -1 && iDeptId != _iTopLevelDept)
            {
                CDept Dept = _lstDepts.GetDept_ByDeptId((short)iDeptId);
                int iUp = Dept == null || Dept.iParentDeptId <= 0 ? -1 : Dept.iParentDeptId;
                sb.AppendFormat("<input type=\"button\" class=\"btTouchSmall\" id=\"btDept;up\" iDeptId=\"{0}\" value=\"{1}\" onclick=\"On_Click(this.id)\" />", iUp, _Token.Dictionary.Translate("Back", _Token.eLang));
            }
            foreach (CDept Dept in _lstDepts.lstDepts)
            {
                // At -1 the top-level departments are those whose parent is 0 or less.
                if (Dept.bActive && (Dept.iParentDeptId == iDeptId || (iDeptId == -1 && Dept.iParentDeptId <= 0)))
                    sb.AppendFormat("<input type=\"button\" class=\"btTouchSmall\" id=\"btDept;{0}\" iDeptId=\"{0}\" value=\"{1}\" style=\"background-color:{2}\" onclick=\"On_Click(this.id)\" />",
                        Dept.iDeptId, System.Web.HttpUtility.HtmlAttributeEncode(Dept.sDesc), Dept.sColor);
            }
            // Extras appear only inside a department: those of its sub department, or of the
            // department itself when they have no sub department.
            if (iDeptId > -1)
            {
                foreach (CExtra Extra in _lstExtras.lstExtras)
                {
                    if (Extra.bActive && (Extra.iSubDeptId == iDeptId || (Extra.iSubDeptId <= 0 && Extra.iDeptId == iDeptId)))
                        sb.AppendFormat("<input type=\"button\" class=\"btTouchSmall\" id=\"btExtra;{0}\" value=\"{1}\" onclick=\"On_Click(this.id)\" />",
                            Extra.iExtraId, System.Web.HttpUtility.HtmlAttributeEncode(Extra.sDesc));
                }
            }
            // Credit dishes are listed in every department, numbered from 1, while their ids keep
            // the 0-based index into _CreditDishes.
            for (int i = 0; _CreditDishes != null && i < _CreditDishes.lstDishes.Count; i++)
            {
                CFixedMenuDish Dish = (CFixedMenuDish)_CreditDishes.lstDishes[i];
                sb.AppendFormat("<input type=\"button\" class=\"btTouchSmall_Selected\" id=\"btCreditDish;{0}\" sDish=\"{1}\" value=\"{2}\" onclick=\"On_Click(this.id)\" />",
                    i, System.Web.HttpUtility.HtmlAttributeEncode(Dish.ToString()), _Token.Dictionary.Translate("Credit", _Token.eLang) + " " + (i + 1));
            }
            try
            {
                // The whole button area is replaced; a page not loaded yet is ignored.
                webBrowser1.Document.GetElementById("Content").InnerHtml = sb.ToString();
            }
            catch { }
        }

        /// <summary>
        /// Redraws the lines and hides the change message of the last sale.
        /// </summary>
        private void RefreshItemsList()
        {
            RefreshItemsList(false);
        }

        /// <summary>
        /// The lines of the sale through CashRegister_ItemsList.xsl into the items panel, with the
        /// totals; bKeepMessage leaves the change message of the last sale on screen.
        /// </summary>
        private void RefreshItemsList(bool bKeepMessage)
        {
            // The lines are rendered as XML and run through the stylesheet; if that fails the
            // error is logged with the XML and the panel gets empty content.
            string sXml = _CashReg_Items.sSML(_Token);
            StringWriter sw = new StringWriter(new StringBuilder());
            try
            {
                XmlDocument xDoc = new XmlDocument();
                xDoc.LoadXml(sXml);
                XslCompiledTransform xslt = new XslCompiledTransform();
                xslt.Load(XslFactory.XmlXslPath(_Token, _mdb, _Token.eLang, "CashRegister_ItemsList.xsl"));
                xslt.Transform(xDoc, null, sw);
            }
            catch (Exception ex)
            {
                CLogger.LogErr("CashRegister.RefreshItemsList: sXml=" + sXml, ex);
            }
            StringBuilder sb = sw.GetStringBuilder();
            sb.Replace("Images/", _Token.sImagesDir);
            // The stylesheet's button calls are sent to the form's On_Click as well.
            sb.Replace("bt_Click(", "window.external.On_Click(");
            try
            {
                if (!bKeepMessage)
                {
                    HtmlElement obj = wbItemsList.Document.GetElementById("divPopMsg");
                    if (obj != null) ShowHide(obj.Id, false);
                }
                wbItemsList.Document.GetElementById("Content").InnerHtml = sb.ToString();
                // Scrolls the line kept in iFocusItemIndex into view, e.g. the fixed menu just
                // added; a negative index leaves the scroll where it is.
                if (_CashReg_Items.iFocusItemIndex >= 0)
                {
                    HtmlElement el = wbItemsList.Document.GetElementById("Col0;" + _CashReg_Items.iFocusItemIndex);
                    if (el != null) el.ScrollIntoView(false);
                }
                // Totals are read from the lines each time, the amount with two decimals and the
                // count as a whole number.
                wbItemsList.Document.GetElementById("tdcTotal").InnerHtml = _CashReg_Items.cTotal.ToString("N2");
                wbItemsList.Document.GetElementById("tdiTotal").InnerHtml = _CashReg_Items.iTotal.ToString();
            }
            catch { }
        }

        /// <summary>
        /// Adds an extra to the sale and answers the lines added. Its price is the item's price
        /// list at the form's price level and discount (none with bZeroPrice, for a dish a menu or
        /// a prepaid meal already covers); with a multiplier the line takes that quantity, and an
        /// extra added to a reservation takes its quantity from its debit type over the persons and
        /// nights. A coupon line (ePayMathod COUPON) carries its coupon type and is priced at the
        /// coupon's value. A fixed menu adds its single-choice dishes as son lines and keeps the others
        /// to choose (credit dishes); the dishes a restaurant department fires from its list are
        /// kept as fires.
        /// </summary>
        private List<CCashRegItem> Extra_Click_Like(
            short iExtraId,
            bool bZeroPrice,
            CFixedMenuDish FixedMenuDish,
            CFixedMenuDish PrePaidDish,
            bool bFixMenuSon,
            string sFixedMenuSon_sDish,
            bool bMultiply,
            ePayMathod_e ePayMathod,
            bool bIsMimushLine,
            string fullBarcode,
            string qty,
            string useBarcode,
            string search)
        {
            // An id not in the loaded extras adds nothing and returns an empty list.
            List<CCashRegItem> lst = new List<CCashRegItem>();
            CExtra Extra = _lstExtras.GetExtraBy_iExtraId(iExtraId);
            if (Extra == null)
                return lst;

            CCashRegItem Item = new CCashRegItem();
            Item.iExtraId = iExtraId;
            Item.sDesc = Extra.sDesc;
            Item.iBonType = Extra.iBonType;
            Item.iPriceLevel = iPriceLevel;
            Item.bFixedMenu = Extra.bFixedMenu;
            Item.bFixMenuSon = bFixMenuSon;
            Item.sFixedMenuSon_sDish = sFixedMenuSon_sDish ?? "";
            Item.CreditDishes = FixedMenuDish;
            Item.PrePaidMeals = PrePaidDish;
            Item.bMimushExtra = bIsMimushLine;
            Item.FullBarcode = fullBarcode;
            Item.UseBarcode = useBarcode;
            Item.CouponQty = qty;
            Item.Search = search;

            // The multiplier is used here and reset at once, before any son line of a fixed menu
            // is added, so sons get quantity 1 times their own factors.
            Item.iQty = _iMultiply;
            _iMultiply = 1;
            // Only when adding to a reservation: e.g. multiplier 2, 3 persons and 4 nights give 2
            // for per room, 6 per person, 8 per room each night and 24 per person each night; 0
            // nights count as 1.
            if (_iPersons > 0 && _CashRegisterFormType == eCashRegisterForm_t.AddNewExtrasToExistingReservation)
            {
                if (Extra.eDebitType == eDebitType_t.PerPerson)
                    Item.iQty = (short)(Item.iQty * _iPersons);
                else if (Extra.eDebitType == eDebitType_t.PerRoomEachNight)
                    Item.iQty = (short)(Item.iQty * Math.Max((short)1, _iNights));
                else if (Extra.eDebitType == eDebitType_t.PerPersonEachNight)
                    Item.iQty = (short)(Item.iQty * _iPersons * Math.Max((short)1, _iNights));
            }

            // A coupon line takes the quantity the coupon read gave when it is a positive number,
            // overriding the factors above.
            if (ePayMathod == ePayMathod_e.COUPON)
            {
                short iQty;
                if (short.TryParse(qty, out iQty) && iQty > 0)
                    Item.iQty = iQty;
                // The coupon type is asked for only when none is kept; if none is found or the
                // clerk cancels, no line is added.
                if (_iLastCouponId == 0 && !SelectCoupon(Extra))
                    return lst;
                Item.iCouponItemId = _iLastCouponItemId;
                Item.iCouponId = _iLastCouponId;
                Item.cUnitPrice = _cLastCouponValue;
                // The coupon number is the search text, else the barcode, else empty.
                Item.sCouponNo = search ?? fullBarcode ?? "";
            }
            else if (!bZeroPrice && _CashRegisterFormType != eCashRegisterForm_t.ItemSelection_NoNeedPrice)
            {
                // For a reservation the price depends on the extra's date and the item's weekend
                // days parameter (0 when unreadable); otherwise on the price level and discount
                // only. Item selection and zero-price lines stay unpriced.
                Item.cUnitPrice = _CashRegisterFormType == eCashRegisterForm_t.AddNewExtrasToExistingReservation
                    ? Extra.GetPrice(iPriceLevel, iDiscount, _dtExtra, ToInt(_mdb.GetParam(_Item.iItemId, "iWeekendDays_Extras")))
                    : Extra.GetPrice(iPriceLevel, iDiscount);
            }

            // The line is added and logged before any son lines, so sons follow their menu in the
            // sale.
            _CashReg_Items.InsertItem(Item);
            lst.Add(Item);
            LogRibbon(Item);

            // A fixed menu's dish with one choice is settled now: a department choice becomes a
            // fire and an extra choice a zero-priced son line carrying the dish text; dishes with
            // several choices wait as credit dishes for LoagGui to show.
            if (Extra.bFixedMenu)
            {
                CFixedMenuSettings Menu = new CFixedMenuSettings();
                Menu.FromString(Extra.sBonCookOptions);
                foreach (CFixedMenuDish Dish in Menu.lstDishes)
                {
                    if (Dish.lst_Or_Dishes.Count == 1)
                    {
                        if (Dish.eRefType_Extra_Or_Dept == eRefType_t.Department)
                        {
                            if (_Fires == null)
                                _Fires = new CFixedMenuSettings();
                            _Fires.lstDishes.Add(Dish);
                        }
                        else
                            lst.AddRange(Extra_Click_Like(Convert.ToInt16(Dish.lst_Or_Dishes[0]), true, null, null, true, Dish.ToString()));
                    }
                    else
                        _CreditDishes.lstDishes.Add(Dish);
                }
                _CashReg_Items.iFocusItemIndex = Item.iIndex;
            }

            // At a restaurant table, an extra of a department that fires from its list of dishes
            // is also kept as a fire of that one extra.
            if (_CashRegisterFormType == eCashRegisterForm_t.Resturante)
            {
                CDept Dept = _lstDepts.GetDept_ByDeptId(Extra.iSubDeptId);
                if (Dept != null && Dept.iFireType == (int)eKitFire_Start_t.From_List_Of_Dishes)
                {
                    if (_Fires == null)
                        _Fires = new CFixedMenuSettings();
                    CFixedMenuDish Fire = new CFixedMenuDish();
                    Fire.eRefType_Extra_Or_Dept = eRefType_t.Extra;
                    Fire.lst_Or_Dishes.Add(Extra.iExtraId);
                    _Fires.lstDishes.Add(Fire);
                }
            }

            // The multiply button shows "*" again, matching the reset multiplier.
            try
            {
                HtmlElement elm = wbRigntBottom.Document.GetElementById("btMultiply");
                elm.SetAttribute("value", "*");
            }
            catch { }
            RefreshItemsList();
            return lst;
        }

        /// <summary>
        /// The coupon type of a coupon line: the one its extra is joined to, or the clerk's choice
        /// among several (or among all the item's coupon types when the extra has none). It is kept
        /// for the next lines of the same multiplied sale.
        /// </summary>
        private bool SelectCoupon(CExtra Extra)
        {
            // The coupon types joined to the extra through active coupon joins; with none joined,
            // every active coupon type of the item is offered.
            ArrayList Lst = new ArrayList();
            List<int> lstCouponIds = _DBInterface.TblJoins(Extra.iItemId, eJoinType_t.et_26_Coupon_Extras, Extra.iExtraId).Where(J => J.bActive).Select(J => J.iRightId).ToList();
            foreach (EldeTro.Cache.bxCouponTypes C in _DBInterface.CouponTypes(_Item.iItemId))
            {
                // The key packs item id, coupon id and value as "item~coupon~value"; the value is
                // written in the invariant culture so it parses back the same under any locale,
                // e.g. 12.5 and not 12,5.
                if (C.bActive && (lstCouponIds.Count == 0 || lstCouponIds.Contains(C.iCouponId)))
                    Lst.Add(new CListItem { sKey = C.iItemId + "~" + C.iCouponId + "~" + C.cCouponValue.ToString(System.Globalization.CultureInfo.InvariantCulture), sText = C.sDesc });
            }
            if (Lst.Count == 0)
                return false;
            // With a single choice it is taken without asking.
            CListItem Selected = (CListItem)Lst[0];
            if (Lst.Count > 1)
            {
                System.Drawing.Point P = Cursor.Position;
                // The list opens near the cursor.
                DlgTouchScreen_SelectItemFromList Dlg = new DlgTouchScreen_SelectItemFromList(_Token, _mdb, P.X - 5, P.Y - 5);
                Dlg.sCaption = _Token.Dictionary.Translate("select", _Token.eLang) + " " + _Token.Dictionary.Translate("Coupon", _Token.eLang);
                Dlg.Lst = Lst;
                Dlg.ShowDialog(this);
                if (Dlg.DialogResult != DialogResult.OK)
                    return false;
                Selected = (CListItem)Dlg.RetVal;
            }
            // The chosen type is kept in the last-coupon fields, which Extra_Click_Like reads for
            // this and later coupon lines.
            string[] aKey = Selected.sKey.Split('~');
            _iLastCouponItemId = Convert.ToInt16(aKey[0]);
            _iLastCouponId = Convert.ToInt16(aKey[1]);
            _cLastCouponValue = Convert.ToDecimal(aKey[2], System.Globalization.CultureInfo.InvariantCulture);
            return true;
        }

        /// <summary>A walk-in sale's line on the ribbon.</summary>
        private void LogRibbon(CCashRegItem Item)
        {
            // Only walk-in sales are logged; a failed log is recorded and does not stop the sale.
            if (_CashRegisterFormType != eCashRegisterForm_t.WalkInCustomer)
                return;
            try
            {
                CCashRegRibbon_Line_SimpleSaleLine rLine = new CCashRegRibbon_Line_SimpleSaleLine();
                rLine.eActionType = eCashRegRibbonActionType_t.BillLine;
                rLine.iItemInternalKey = Item.iExtraId;
                rLine.iQty = Item.iQty;
                rLine.cUnitPrice = Item.cUnitPrice;
                rLine.cDiscount = Item.cDiscount;
                rLine.cPrice = Item.cPrice;
                rLine.sDesc = Item.sDesc;
                _Ribbon.LogIt(rLine);
            }
            catch (Exception ex) { CLogger.LogErr("Extra_Click_Like.Ribbon", ex); }
        }

        private static int ToInt(string s)
        {
            // Used for numeric parameters: text that isn't a whole number gives 0.
            int i;
            return int.TryParse(s, out i) ? i : 0;
        }

        /// <summary>
        /// The invoice of the sale: its header (register, client, business details, VAT of the
        /// item's cVat parameter taken out of the gross amount) and a line per active line of the
        /// sale (a coupon line refers to its coupon type and number), then the tenders paid.
        /// </summary>
        public bool FillInvoice(CItem Item, ref BCInvoice Invoice, eInvoiceType_t eInvoiceType)
        {
            // Any exception while filling is logged and makes the result false; the invoice may
            // then be partly filled.
            bool bRet = true;
            try
            {
                // The VAT rate in percent; an unreadable parameter is logged and leaves 0.
                decimal cVat = 0;
                try { cVat = EZMisc.CMisc.ToDecimal(_mdb.GetParam(Item.iInvoiceItemId, "cVat")); }
                catch (Exception ex) { CLogger.LogErr("Must have Vat in Params.", ex); }
                short iHPIndex = 0;
                try { iHPIndex = Convert.ToInt16(_mdb.GetParam(Item.iInvoiceItemId, "iHPIndex")); }
                catch { }

                // A chosen client wins; otherwise the invoice is on the walk-in customer's id,
                // which may be 0.
                int iClientId = _Client.iClientId > 0 ? _Client.iClientId : _WalkInCustomer.iClientId;
                CInvFixedDetails FixedDetails = new CInvFixedDetails();
                FixedDetails.iClientId = iClientId;
                if (_Client.iClientId > 0)
                {
                    EZdb.CClient Client = new EZdb.CClient(_mdb);
                    Client.Fill(_DBInterface, Item.iParentItemId, _Client.iClientId);
                    FixedDetails.sFullName = Client.sFullName;
                    FixedDetails.sTel1 = Client.sTel1;
                    FixedDetails.sAddress = Client.sAddress;
                    FixedDetails.sAddress2 = Client.sAddress2;
                    FixedDetails.sZipCode = Client.sZipCode;
                    FixedDetails.sID = Client.sID;
                }
                else
                {
                    // Without a client, the name typed on the page is used, else the walk-in name.
                    string sName = "";
                    try { sName = Gui_ClientName; }
                    catch { }
                    FixedDetails.sFullName = sName.Length > 0 ? sName : _WalkInCustomer_ClientName;
                }

                Invoice.iItemId = Item.iInvoiceItemId;
                Invoice.iResItemId = Item.iItemId;
                Invoice.iHPIndex = iHPIndex;
                Invoice.iCashRegistrNo = _iCashRegistrNo;
                Invoice.iClientId = iClientId;
                Invoice.OrderId = _RoomChargeInfo != null ? _RoomChargeInfo.iOrderId : 0;
                Invoice.cExchangeRate = 1;
                Invoice.sInvFixedDetails = FixedDetails.ToString();
                // No VAT only for a chosen client marked as exempt.
                Invoice.bClientNoVat = _Client.iClientId > 0 && _Client.bClientNoVat;
                Invoice.bLocationHeadOffice = _Token.bHeadOffice || _Token.bHeadOfficeStation;
                Invoice.bPriceWithNoVat = false;
                Invoice.cAmount = _CashReg_Items.cTotal;
                // The total includes VAT, so the VAT is taken out of it: e.g. 117 at 17 percent
                // gives 117 / 1.17 = 100, so VAT 17.
                Invoice.cVat = Invoice.bClientNoVat ? 0 : Invoice.cAmount - Invoice.cAmount / (1 + cVat / 100);
                Invoice.cAdvance = 0;
                Invoice.sRemark = "";
                Invoice.dtPayment = DateTime.Now;
                Invoice.dtValue = DateTime.Now;

                foreach (CCashRegItem CashRegItem in _CashReg_Items.lst)
                {
                    // Inactive lines stay in the sale's list but are left out of the invoice.
                    if (!CashRegItem.bActive)
                        continue;
                    GalvaRix.Invoice.CInvoiceLine Line = new GalvaRix.Invoice.CInvoiceLine();
                    Line.bInclude = true;
                    Line.sDesc = CashRegItem.sDesc;
                    Line.iQty = CashRegItem.iQty;
                    Line.cUnitPrice = CashRegItem.cUnitPrice;
                    Line.cDiscount = CashRegItem.cDiscount;
                    Line.cPrice = CashRegItem.cPrice;
                    Line.cVat = Invoice.bClientNoVat ? 0 : cVat;
                    Line.iItemInternalKey = CashRegItem.iExtraId;
                    Line.iResItemId = Item.iItemId;
                    Line.iCurrency = _Token.iCountryCurrency;
                    Line.eTaxBaseDocType = eTaxBaseDocType_t.None;
                    Line.iBaseDocId = 0;
                    // A coupon line refers to its coupon type, with the coupon number as second
                    // reference only when that number is numeric.
                    if (CashRegItem.bCoupon)
                    {
                        Line.eRefType = eRefType_t.Coupon;
                        Line.iRefId = CashRegItem.iCouponId;
                        int iCouponNo;
                        if (int.TryParse(CashRegItem.sCouponNo, out iCouponNo))
                            Line.iRefId2 = iCouponNo;
                    }
                    else
                    {
                        // A line imported from a reservation refers to its reservation extras
                        // line; others keep their own reference.
                        Line.eRefType = CashRegItem.bMimushExtra ? eRefType_t.MimushExtraLine : CashRegItem.eRefType;
                        Line.iRefId = CashRegItem.bMimushExtra ? CashRegItem.iAddsLineId : CashRegItem.iRefId;
                    }
                    Invoice.lstInvoiceLines.Add(Line);
                }

                // The tenders already paid are added as they are, after all the lines.
                for (int i = 0; _CashReg_Items.lstPaid_TenderLines != null && i < _CashReg_Items.lstPaid_TenderLines.Count; i++)
                    Invoice.lstTenderLines.Add((CInvoiceTenderLine)_CashReg_Items.lstPaid_TenderLines[i]);
            }
            catch (Exception ex)
            {
                CLogger.LogErr("CashRegister.FillInvoice", ex);
                bRet = false;
            }
            return bRet;
        }

        /// <summary>The simple bons of the sale (one per line, or per person of a coupon line) on the POS printer.</summary>
        private static void PrnSimpleBons(CInfoToken Token, CMdb mdb, eLang_t eLang, List<TBon_PrnSimple> lstSimpls)
        {
            bool bSimulator;
            bool bNoNeedReverseHeb;
            // The printer is claimed with the token's settings, each bon is printed and followed
            // by a full cut, and the printer is released in finally even when printing fails.
            BCMyPosPrinter PosPrinter = CPosPrnProcs.GetPosPrinter(Token, mdb, out bSimulator, out bNoNeedReverseHeb);
            try
            {
                PosPrinter.Claim(Token.PrintSettings.sPosPrinterName, Token.PrintSettings.iCharSet_OposOnly, Token.PrintSettings.iLeftOffset);
                foreach (TBon_PrnSimple Bon in lstSimpls)
                {
                    CPosPrnProcs.Print_SimpleBon(PosPrinter, Token, bNoNeedReverseHeb, eLang, Bon, false);
                    PosPrinter.CutPaper(eCutPaper_t.eCP_FULL);
                }
            }
            catch (Exception ex) { CLogger.LogErr("CashRegister.PrnSimpleBons", ex); }
            finally
            {
                PosPrinter.Release();
            }
        }

        /// <summary>The flight tickets of the sale on the ticket printer.</summary>
        private static void PrnFlightTicket(CInfoToken Token, CMdb mdb, CWebService Service, short iItemId, eLang_t eLang, List<CBon_PrnFlightTicket> lstTickets)
        {
            // Printing is handed to the ticket printer class with the list of tickets.
            new GarbeZa.MyClasses.CEPosTicketPrinter(Token, mdb, Service, iItemId, eLang, lstTickets).PrnFlightTicket();
        }
        #endregion helpers
    }
}
