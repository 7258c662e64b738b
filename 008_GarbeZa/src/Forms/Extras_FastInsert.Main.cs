/*
 * Edits the extras of one reservation line through an HTML page hosted in a WebBrowser, with this
 * form as the page's script object. The constructor loads the order twice, into PrevRes and
 * NewRes, and picks the line. Once the page finishes loading, LoadGui fills it with the line and
 * its extras rows while FalseAlarm mutes OnBlur. Page events then call the public methods here,
 * which reprice rows and lines in the page itself. FillByForm_ResLine reads the line back into SI
 * and grades its change against _SIPrev, and RoomAdd_ReadLineByForm turns each extras row into a
 * CAdd.
 */
using System;
using System.Collections;
using System.Data;
using System.Windows.Forms;
using EldeTro;
using EZdb;
using EZMisc;
using GalvaRix;
using CalvoNix;

namespace GarbeZa.Forms
{
    /// <summary>
    /// The main piece of Extras_FastInsert: its fields, constructor, the two handlers its
    /// InitializeComponent (Extras_FastInsert.ChangeLevel.cs) wires, and the page helpers the other pieces
    /// call. The page is Extras_FastInsert.htm: one reservation line (index 0) and its extras rows,
    /// the same element ids as frmOrder's room lines.
    /// </summary>
    public partial class Extras_FastInsert : Form
    {
        #region Fields

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.WebBrowser webBrowser1;

        private CInfoToken _Token;
        private CMdb _mdb;
        private CDBInterface _DBInterface;
        private CWebService _Service;
        private CfrmOrderParams _Params;
        // The reservation-form code shared with frmOrder (nights prices, meals plan, multiple extras).
        private CfrmOrderExt ExtProcs;

        private short _iItemId;
        private int _iOrderId;
        private eOrderLineType_t _eOrderLineType;
        private int _iReservationLineId;
        private short _iResLineId;
        private short _iRoomId;
        private eExtrasFastInsert_frmMode _frmMode;
        // The day whose room occupant gets the extras (NewExtras_WithSelectRoom).
        private DateTime _dtDate;
        /// <summary>
        /// Start of the line being edited: first the given date, then the line's start once
        /// LoadResLine finds it, then the start read by ComplexResLine_DatesChange.
        /// </summary>
        private DateTime _dtStart;
        private short _iCurrency;
        private bool _bPriceWithNoVat;
        private bool _bClientNoVat;
        private bool _bClient_VatFree;
        private CFalseAlarm _FalseAlarm = new CFalseAlarm();
        private int iAddsLineId;

        // The reservation line the extras belong to, and the list of lines holding it; _lstAdds
        // keeps the extras as they were loaded, to work out each line's change level.
        private CSubItem SI;
        private ArrayList _lstSubItems = new ArrayList();
        private ArrayList _lstAdds = new ArrayList();
        /// <summary>
        /// The same line taken from PrevRes, the copy that edits never touch; it is the baseline
        /// for the change level.
        /// </summary>
        private CSubItem _SIPrev;
        /// <summary>
        /// Markup of the page's template extras row, captured before anything changes the page;
        /// RoomAdds_AddRow builds each new row from it.
        /// </summary>
        private string _sRoomAddsLine_InnerHtml = "";

        #endregion

        /// <summary>
        /// Extras of one reservation line (a_iReservationLineId) of an order; in
        /// NewExtras_WithSelectRoom mode the order is found from the room chosen on the page, for the
        /// guest staying in it on a_dtDate.
        /// </summary>
        public Extras_FastInsert(CInfoToken a_Token, CMdb a_mdb, short a_iItemId, int a_iOrderId, eOrderLineType_t a_eOrderLineType, int a_iReservationLineId,
                                 eExtrasFastInsert_frmMode a_frmMode, DateTime a_dtDate)
        {
            // InitializeComponent runs first, so webBrowser1 and the form's handlers exist before
            // any state is set.
            InitializeComponent();
            _Token = a_Token;
            _mdb = a_mdb;
            _iItemId = a_iItemId;
            _iOrderId = a_iOrderId;
            _eOrderLineType = a_eOrderLineType;
            _iReservationLineId = a_iReservationLineId;
            _frmMode = a_frmMode;
            _dtDate = a_dtDate;
            _dtStart = a_dtDate;

            // Online, the web service is handed to CDBInterface, and NewReservation builds online
            // reservation objects.
            if (_Token.eAppMode == AppMode.OnLine)
            {
                _Service = new CWebService(_Token);
            }
            _DBInterface = new CDBInterface(_mdb, _Service, _Token.Cache);

            // The params run the shared reservation code in Complex edit mode for this order; the
            // price list is built from the item, its parent item id and the language.
            _Params = new CfrmOrderParams();
            _Params.ResItem = _Token.GetItem(_iItemId);
            _Params.frmResMode = FormResMode_t.Complex;
            _Params.frmMode = FormMode_t.EditMode;
            _Params.iOrderId = _iOrderId;
            _Params.AddsPriceList = new CExtrasList(_DBInterface, _iItemId, _Params.ResItem.iParentItemId, _Token.eLang);
            // Two separate reservation objects: NewRes takes the edits, and PrevRes keeps the
            // order as loaded.
            _Params.PrevRes = NewReservation();
            _Params.NewRes = NewReservation();

            // Runs in the constructor, so the line is known before the page exists.
            LoadResLine();
        }

        CEditReservation NewReservation()
        {
            if (_Token.eAppMode == AppMode.OnLine)
                return new COnLineEditReservation(_iItemId, _Token, _mdb);
            return new COffLineEditReservation(_iItemId, _Token, _mdb);
        }

        /// <summary>
        /// Reads the order and picks its line _iReservationLineId (the first line when none is
        /// given) as SI; the extras already on it are kept in _lstAdds.
        /// </summary>
        private void LoadResLine()
        {
            // Everything is reset first, so with no order (an id of 0 or less) the form holds no
            // line and LoadGui fills nothing.
            SI = null;
            _lstSubItems.Clear();
            _lstAdds.Clear();
            if (_iOrderId <= 0)
                return;

            CReservation Res = _Params.PrevRes;
            int iClientId = 0;
            // The same order is filled into both reservations, and iClientId carries over between
            // the two calls.
            CMakeRes.FillReservation(_Token, _mdb, _iItemId, _iOrderId, _eOrderLineType, ref Res, ref iClientId);
            Res = _Params.NewRes;
            CMakeRes.FillReservation(_Token, _mdb, _iItemId, _iOrderId, _eOrderLineType, ref Res, ref iClientId);

            // Nights, currency and price level come from the loaded copy.
            _Params.iNights = _Params.PrevRes.iNights;
            _Params.iCurrency = _Params.PrevRes.iCurrency;
            _Params.iPriceLevel = _Params.PrevRes.iPriceLevel;
            _iCurrency = _Params.iCurrency;

            for (int i = 0; i < _Params.NewRes.lstSubItems.Count; i++)
            {
                CSubItem S = (CSubItem)_Params.NewRes.lstSubItems[i];
                // A line id of 0 takes the first line; otherwise the line with that id is taken.
                // The SI == null test keeps the first match.
                if (SI == null && (_iReservationLineId == 0 || S.iLineId == _iReservationLineId))
                {
                    SI = S;
                    // The baseline is taken at the same index, since both lists are filled from
                    // the same order by the same call.
                    _SIPrev = (CSubItem)_Params.PrevRes.lstSubItems[i];
                }
            }
            if (SI != null)
            {
                // A line id of 0 is replaced by the id of the line actually chosen, so later code
                // sees the real id.
                _iReservationLineId = SI.iLineId;
                _iResLineId = SI.iResLineId;
                _iRoomId = SI.iRoomId;
                _dtStart = SI.dtStart;
                // An empty list is created, so LoadGui and the readers can walk it without a null
                // check.
                if (SI.lstAdds == null)
                    SI.lstAdds = new System.Collections.Generic.List<CAdd>();
                foreach (CAdd A in SI.lstAdds)
                    _lstAdds.Add(A);
                // _lstSubItems holds at most this one line; package lines look up their header
                // through index j of it.
                _lstSubItems.Add(SI);
            }
        }

        #region Form events

        private void Extras_FastInsert_Load(object sender, EventArgs e)
        {
            // Makes the public methods here reachable from the page as window.external.
            webBrowser1.ObjectForScripting = this;
            this.Text = _mdb.Translate(this.Name, _Token.eLang);
            try
            {
                // The stored size is "width,height,left,top"; a missing or malformed value keeps
                // the designer size.
                string[] _size = _mdb.GetParam(this.Name + "Size").Split(Convert.ToChar(","));
                // Example: a stored "800,600,20,40" gives width 800, height 600, left 20 and top
                // 40.
                Width = Convert.ToInt32(_size[0]);
                Height = Convert.ToInt32(_size[1]);
                Left = Convert.ToInt32(_size[2]);
                Top = Convert.ToInt32(_size[3]);
            }
            catch { }

            string sHtml = CWasMisc.InnerHTML("Extras_FastInsert.htm", _mdb, _Token, _Token.eLang);
            // The page's inline handlers are rewritten to call this form through window.external,
            // and the image and style paths are pointed at the token's folders.
            sHtml = sHtml.Replace("bt_Click(this.id)", "window.external.bt_Click(this.id)");
            sHtml = sHtml.Replace("OnBlur(", "window.external.OnBlur(");
            sHtml = sHtml.Replace("ddl_Change(this.id)", "window.external.ddl_Change(this.id)");
            sHtml = sHtml.Replace("ddl_Click(this.id)", "window.external.ddl_Click(this.id)");
            sHtml = sHtml.Replace("Images/", _Token.sImagesDir);
            sHtml = sHtml.Replace("Css\\", _Token.sCssDir);

            // Loading is asynchronous, so filling the page waits for DocumentCompleted.
            webBrowser1.DocumentText = sHtml;
            webBrowser1.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(webBrowser1_DocumentCompleted);
        }

        private void Extras_FastInsert_ResizeEnd(object sender, EventArgs e)
        {
            // Stored in the order Load reads back: width, height, left, top.
            _mdb.SetParam(this.Name + "Size", Width + "," + Height + "," + Left + "," + Top);
        }

        void webBrowser1_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            // The handler removes itself, so LoadGui runs once even if the page loads again.
            webBrowser1.DocumentCompleted -= new WebBrowserDocumentCompletedEventHandler(webBrowser1_DocumentCompleted);
            LoadGui();
        }

        /// <summary>
        /// Fills the page from the line: its room type, room, guests and price, and one extras row
        /// per extra already on it plus an empty one.
        /// </summary>
        private void LoadGui()
        {
            // FalseAlarm stays on while the page is filled, so values set here don't trigger
            // OnBlur's repricing; it is turned off at the end.
            _Params.FalseAlarm.IsOn = true;
            HtmlElement el = webBrowser1.Document.GetElementById("tblRoomAddsLine;x;y");
            // The template row, whose ids end in ";x;y", is saved before CfrmOrderExt or any added
            // row can change the page.
            if (el != null) _sRoomAddsLine_InnerHtml = el.InnerHtml;
            ExtProcs = new CfrmOrderExt(this, _mdb, _Token, webBrowser1, ref _Params);

            el = webBrowser1.Document.GetElementById("ddlRooms");
            if (el != null)
            {
                // The rooms of the item, for picking the guest staying in one on _dtDate.
                webBrowser1.Document.InvokeScript("AddOption", new string[] { el.Id, "", "0" });
                foreach (DataRow dr in _mdb.Fill("select iRoomId, sRoomName from TblSIRoomsNames where iItemId = @iItemId order by iSort, sRoomName",
                    new EzSqlParam[] { new EzSqlParam(SqlDbType.Int, _iItemId, "@iItemId") }).Tables[0].Rows)
                    webBrowser1.Document.InvokeScript("AddOption", new string[] { el.Id, dr["sRoomName"].ToString(), dr["iRoomId"].ToString() });
                el.SetAttribute("value", _iRoomId.ToString());
                // The room list can be changed only in NewExtras_WithSelectRoom mode; in every
                // other mode it is shown disabled.
                el.SetAttribute("disabled", _frmMode == eExtrasFastInsert_frmMode.NewExtras_WithSelectRoom ? "" : "disabled");
            }
            el = webBrowser1.Document.GetElementById("ddlSubItems;0");
            if (el != null)
            {
                foreach (DataRow dr in _mdb.Fill("select iSubItemId, sName from SubItems where iItemId = @iItemId order by iSort, sName",
                    new EzSqlParam[] { new EzSqlParam(SqlDbType.Int, _iItemId, "@iItemId") }).Tables[0].Rows)
                    webBrowser1.Document.InvokeScript("AddOption", new string[] { el.Id, dr["sName"].ToString(), dr["iSubItemId"].ToString() });
            }

            if (SI != null)
            {
                // The page's first line has suffix 0, and its extras rows have suffixes "0;k".
                SetDdl("ddlNights;0", _Params.iNights, 1);
                SetDdl("ddlInfants;0", SI.iInfants, 0);
                SetValue("ddlSubItems;0", SI.iSubItemId.ToString());
                // This must run between setting the room type and the room: it refills ddlRoomName
                // with that type's rooms, so the room value set next can match an option.
                ddlSubItems_Change(0);
                SetValue("ddlRoomName;0", SI.iRoomId.ToString());
                SetValue("tbsdtStart;0", SI.dtStart.ToShortDateString());
                SetValue("tbsdtEnd;0", SI.dtEnd.ToShortDateString());
                SetDdl("ddlAdults;0", SI.iAdults, 0);
                SetDdl("ddlChilds;0", SI.iChilds, 0);
                // Zero prices show as empty fields.
                SetValue("cUnitPrice;0", SI.cUnitPrice > 0 ? SI.cUnitPrice.ToString("N2") : "");
                SetValue("cDiscount;0", SI.cDiscount > 0 ? SI.cDiscount.ToString("N2") : "");
                SetValue("cPrice;0", SI.cPrice > 0 ? SI.cPrice.ToString("N2") : "");

                for (int k = 0; k < SI.lstAdds.Count; k++)
                {
                    CAdd A = SI.lstAdds[k];
                    // Each saved extra gets its own row k, filled from its CAdd. The adult
                    // quantity and adult unit price are shown when set, and the totals otherwise.
                    RoomAdds_AddRow(0, k);
                    string sRow = "0;" + k;
                    SetValue("ddlsAdds;" + sRow, A.iExtraId.ToString());
                    SetValue("tbiAddsQty;" + sRow, A.iQty_Adult > 0 ? A.iQty_Adult.ToString() : A.iQty.ToString());
                    SetValue("tbiAddsQty_Child;" + sRow, A.iQty_Child.ToString());
                    SetValue("tbcAddsUnitPrice;" + sRow, A.cUnitPrice_Adult > 0 ? A.cUnitPrice_Adult.ToString("N2") : A.cUnitPrice.ToString("N2"));
                    SetValue("tbcAddsUnitPrice_Child;" + sRow, A.cUnitPrice_Child.ToString("N2"));
                    SetValue("tbcAdds;" + sRow, A.cPrice.ToString("N2"));
                    el = webBrowser1.Document.GetElementById("tbcAdds;" + sRow);
                    // The saved line id rides on the price field's name attribute;
                    // RoomAdd_ReadLineByForm reads it back to tell saved rows from new ones.
                    if (el != null) el.SetAttribute("name", A.iLineId.ToString());
                    SetValue("dtAdds;" + sRow, A.dtValue.ToShortDateString());
                    el = webBrowser1.Document.GetElementById("btEdtRemark;" + sRow);
                    // The remark is kept as an attribute of its edit button, where the readers
                    // look for it.
                    if (el != null) el.SetAttribute("sRemark", A.sRemark);
                }
                // One empty row after the saved ones lets the user add an extra.
                RoomAdds_AddRow(0, SI.lstAdds.Count);
            }
            _Params.FalseAlarm.IsOn = false;
        }

        private void SetValue(string sId, string sValue)
        {
            HtmlElement el = webBrowser1.Document.GetElementById(sId);
            if (el != null)
            {
                el.SetAttribute("value", sValue);
                // LastValue records the value as set here, next to the value itself.
                el.SetAttribute("LastValue", sValue);
            }
        }

        private string GetValue(string sId)
        {
            HtmlElement el = webBrowser1.Document.GetElementById(sId);
            // Null means the element is not on the page, unlike an empty value; the readers skip a
            // field on null.
            return el == null ? null : el.GetAttribute("value");
        }

        #endregion

        #region Page helpers

        /// <summary>
        /// Called when a field of the page loses focus: an extras field reprices its row, a room
        /// price field its line (unit price less discount; nothing under a coupon).
        /// </summary>
        public void OnBlur(string sId, string sValue)
        {
            // Blur events raised while LoadGui fills the page are ignored.
            if (_Params.FalseAlarm.IsOn)
                return;

            string[] ids = sId.Split(Convert.ToChar(";"));
            // The id is the field name followed by its row after the first ';'. "tbiAddsQty;0;2"
            // gives field "tbiAddsQty" and row "0;2"; an id with no ';' gives an empty row.
            string sRow = sId.Length > ids[0].Length ? sId.Substring(ids[0].Length + 1) : "";
            try
            {
                switch (ids[0])
                {
                    case "tbiAddsQty":
                    case "tbiAddsQty_Child":
                    case "tbcAddsUnitPrice":
                    case "tbcAddsUnitPrice_Child":
                    case "bAddsCoupon":
                        {
                            // A checkbox's checked attribute reads "True" when it is ticked.
                            bool bCoupon = webBrowser1.Document.GetElementById("bAddsCoupon;" + sRow) != null &&
                                           webBrowser1.Document.GetElementById("bAddsCoupon;" + sRow).GetAttribute("checked") == true.ToString();
                            decimal cTotal = 0;
                            if (!bCoupon)
                            {
                                // Example: 2 adults at 50 and 1 child at 25 give 125.00. A coupon
                                // row totals 0, and a total of 0 empties the field.
                                cTotal = EZMisc.CMisc.ToDecimal(GetValue("tbiAddsQty;" + sRow)) * EZMisc.CMisc.ToDecimal(GetValue("tbcAddsUnitPrice;" + sRow))
                                       + EZMisc.CMisc.ToDecimal(GetValue("tbiAddsQty_Child;" + sRow)) * EZMisc.CMisc.ToDecimal(GetValue("tbcAddsUnitPrice_Child;" + sRow));
                            }
                            HtmlElement el = webBrowser1.Document.GetElementById("tbcAdds;" + sRow);
                            if (el != null)
                                el.SetAttribute("value", cTotal > 0 ? cTotal.ToString("N2") : "");
                            CalcSetTotalPrice();
                        }
                        break;
                    case "cUnitPrice":
                    case "cDiscount":
                    case "chkCoupon":
                        {
                            HtmlElement el = webBrowser1.Document.GetElementById("chkCoupon;" + sRow);
                            bool bCoupon = el != null && el.GetAttribute("checked") == true.ToString();
                            // Example: a unit price of 400 less a discount of 50 gives 350.00; a
                            // coupon makes it 0, which shows as empty.
                            decimal cPrice = bCoupon ? 0 : EZMisc.CMisc.ToDecimal(GetValue("cUnitPrice;" + sRow)) - EZMisc.CMisc.ToDecimal(GetValue("cDiscount;" + sRow));
                            el = webBrowser1.Document.GetElementById("cPrice;" + sRow);
                            if (el != null)
                                el.SetAttribute("value", cPrice > 0 ? cPrice.ToString("N2") : "");
                            CalcSetTotalPrice();
                        }
                        break;
                    case "cPrice":
                        CalcSetTotalPrice();
                        break;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, because the call comes from page script.
                CLogger.LogErr("Extras_FastInsert.OnBlur " + sId, ex);
            }
        }

        /// <summary>Fills the full option list of a guests list left short ("NeedFill").</summary>
        public void ddl_Click(string sId)
        {
            HtmlElement el = webBrowser1.Document.GetElementById(sId);
            // A list marked "NeedFill" is rebuilt on its first click, starting from 0 with no
            // minimum. The mark is then cleared, so this happens once.
            if (el != null && el.GetAttribute("name") == "NeedFill")
            {
                webBrowser1.Document.InvokeScript("ClearDdl", new string[] { sId });
                SetDdl(sId, 0, 0);
                el.SetAttribute("name", "");
            }
        }

        private void SetDdl(string sId, int iValue, int iMinValue)
        {
            COrderExtras.SetDdl(webBrowser1, sId, iValue, iMinValue);
        }

        /// <summary>
        /// The value chosen in a numbers list. The "++" and "---" entries move the list's window
        /// of ten values up or down (see COrderExtras.SetDdl); the list is then rebuilt there.
        /// </summary>
        private short Get_Load_DdlSet(string sId, int iValue, int iMinValue)
        {
            HtmlElement el = webBrowser1.Document.GetElementById(sId);
            int iSelected;
            // A missing element, or a value that isn't a number, falls back to iValue.
            try { iSelected = Convert.ToInt32(el.GetAttribute("value")); }
            catch { iSelected = iValue; }

            // Values 0 to 10 are returned as they are. A negative value -n becomes n - 10, but no
            // lower than iMinValue: -25 gives 15, and -12 gives 2 unless iMinValue is higher. A
            // value above 10 rebuilds the list there and is returned unchanged.
            if (iSelected < 0 || iSelected > 10)
            {
                if (iSelected < 0)
                    iSelected = Math.Max(-iSelected - 10, iMinValue);
                webBrowser1.Document.InvokeScript("ClearDdl", new string[] { sId });
                SetDdl(sId, iSelected, iMinValue);
            }
            return Convert.ToInt16(iSelected);
        }

        /// <summary>Shows or hides the coupon fields of a room line.</summary>
        private void ShowCouponArea(int iSuffix, bool bShow)
        {
            // Ids are the field name plus the line suffix, such as "tbsCouponNo;0"; fields not on
            // the page are skipped.
            foreach (string s in new string[] { "ddliCouponId;", "tbsCouponNo;", "tbcCouponValue;" })
            {
                HtmlElement el = webBrowser1.Document.GetElementById(s + iSuffix);
                if (el != null)
                    webBrowser1.Document.InvokeScript(bShow ? "Show" : "Hide", new string[] { el.Id });
            }
        }

        /// <summary>Shows or hides the coupon fields of an extras row (iTableLine -1: a row with no room).</summary>
        private void ShowAddsCouponArea(int iTableLine, short iSuffix, bool bShow)
        {
            string sRow = (iTableLine > -1 ? iTableLine + ";" : "") + iSuffix;
            foreach (string s in new string[] { "ddlAddsiCouponId;", "tbsAddsCouponNo;" })
            {
                HtmlElement el = webBrowser1.Document.GetElementById(s + sRow);
                if (el != null)
                    webBrowser1.Document.InvokeScript(bShow ? "Show" : "Hide", new string[] { el.Id });
            }
        }

        /// <summary>The extras row of the room that holds a package, or -1.</summary>
        private int bIsRoomPackage(int iRoomIndx)
        {
            HtmlElement el;
            // Rows are walked from k = 0 until an id is missing, so row numbers must run without
            // gaps. The first package row found is returned.
            for (int k = 0; (el = webBrowser1.Document.GetElementById("ddlsAdds;" + iRoomIndx + ";" + k)) != null; k++)
            {
                short iExtraId = 0;
                // A value that isn't a number counts as no extra.
                try { iExtraId = Convert.ToInt16(el.GetAttribute("value")); } catch { }
                CExtra E = iExtraId > 0 ? _Params.AddsPriceList.GetExtraBy_iExtraId(iExtraId) : null;
                if (E != null && E.bIsPackage)
                    return k;
            }
            return -1;
        }

        private void RoomAdds_AddRow(int iResLineId, int iAdds)
        {
            // New rows are built from the template markup saved by LoadGui, with this price list
            // and the order's currency.
            COrderExtras.RoomAdds_AddRow(_Token, _mdb, webBrowser1, iResLineId, iAdds, _Params.iCurrency, _sRoomAddsLine_InnerHtml, _Params.AddsPriceList);
        }

        /// <summary>
        /// New dates of a room line: the line's nights and start are taken from the page and the
        /// room is repriced for them.
        /// </summary>
        private void ComplexResLine_DatesChange(int iSuffix, ref short iRoomIndex)
        {
            // The constructor sets Complex mode, so the "_QuickComplex" date fields are the first
            // choice and the plain ids are the fallback.
            string sSuffix = _Params.frmResMode == FormResMode_t.Complex ? "_QuickComplex" : "";
            HtmlElement el = webBrowser1.Document.GetElementById("tbsdtStart" + sSuffix + ";" + iSuffix) ?? webBrowser1.Document.GetElementById("tbsdtStart;" + iSuffix);
            // Both dates must parse, or the conversion throws.
            DateTime dtStart = Convert.ToDateTime(el.GetAttribute("value"));
            el = webBrowser1.Document.GetElementById("tbsdtEnd" + sSuffix + ";" + iSuffix) ?? webBrowser1.Document.GetElementById("tbsdtEnd;" + iSuffix);
            DateTime dtEnd = Convert.ToDateTime(el.GetAttribute("value"));

            iRoomIndex = Convert.ToInt16(iSuffix);
            _dtStart = dtStart;
            // Nights are the whole days between the two dates: a start on the 10th and an end on
            // the 13th give 3.
            _Params.iNights = Convert.ToInt16((dtEnd.Date - dtStart.Date).TotalDays);
            ddl_Change("ddlAdults;" + iSuffix);
        }

        /// <summary>Lists the rooms of the room type chosen in the line.</summary>
        private void ddlSubItems_Change(int iRoomIndx)
        {
            HtmlElement el = webBrowser1.Document.GetElementById("ddlSubItems;" + iRoomIndx);
            HtmlElement elRooms = webBrowser1.Document.GetElementById("ddlRoomName;" + iRoomIndx);
            // Without the room type list or the room list on the page, nothing changes.
            if (el == null || elRooms == null)
                return;
            int iSubItemId = 0;
            try { iSubItemId = Convert.ToInt32(el.GetAttribute("value")); } catch { }

            // The room list is cleared and restarts with a blank entry of value 0, followed by the
            // type's rooms sorted by name. A type value that isn't a number lists the rooms of
            // type 0.
            webBrowser1.Document.InvokeScript("ClearDdl", new string[] { elRooms.Id });
            webBrowser1.Document.InvokeScript("AddOption", new string[] { elRooms.Id, "", "0" });
            DataSet ds = _mdb.Fill("select iRoomId, sRoomName from TblSIRoomsNames where iItemId = @iItemId and iSubItemId = @iSubItemId order by sRoomName",
                new EzSqlParam[] { new EzSqlParam(SqlDbType.Int, _iItemId, "@iItemId"), new EzSqlParam(SqlDbType.Int, iSubItemId, "@iSubItemId") });
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                webBrowser1.Document.InvokeScript("AddOption", new string[] { elRooms.Id, dr["sRoomName"].ToString(), dr["iRoomId"].ToString() });
            }
        }

        /// <summary>
        /// Adds under a package row (its ddlsAdds element) one row per line of the package, with
        /// the line's extra and quantity.
        /// </summary>
        private void AddPackageLines(HtmlElement ddlsAdds)
        {
            // The row is the part of the id after its first ';': "ddlsAdds;0;2" gives "0;2", and
            // package line i gets "0;2;i".
            string sRow = ddlsAdds.Id.Substring(ddlsAdds.Id.IndexOf(';') + 1);
            short iExtraId = Convert.ToInt16(ddlsAdds.GetAttribute("value"));
            CExtra Package = _Params.AddsPriceList.GetExtraBy_iExtraId(iExtraId);
            if (Package == null)
                return;

            // Only the package's active lines are listed, in iIndex order.
            DataSet ds = _mdb.Fill("select iExtraId, iQty from PackageLines where iItemId = @iItemId and iPackageId = @iPackageId and bActive = 1 order by iIndex",
                new EzSqlParam[] { new EzSqlParam(SqlDbType.Int, _Params.ResItem.iItemId, "@iItemId"), new EzSqlParam(SqlDbType.Int, Package.iPackageId, "@iPackageId") });
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                DataRow dr = ds.Tables[0].Rows[i];
                string sLine = sRow + ";" + i;
                // A row is added only when it is missing, so running this again refills the
                // existing rows instead of adding more.
                if (webBrowser1.Document.GetElementById("ddlsAdds_PackageLine;" + sLine) == null)
                    webBrowser1.Document.InvokeScript("PackageLines_AddRow", new string[] { sRow, i.ToString() });
                HtmlElement el = webBrowser1.Document.GetElementById("ddlsAdds_PackageLine;" + sLine);
                CExtra E = _Params.AddsPriceList.GetExtraBy_iExtraId(Convert.ToInt16(dr["iExtraId"]));
                // An extra no longer in the price list leaves the line's extra list unset, though
                // its quantity is still filled.
                if (el != null && E != null)
                {
                    webBrowser1.Document.InvokeScript("AddOption", new string[] { el.Id, E.sDesc, E.iExtraId.ToString() });
                    el.SetAttribute("value", E.iExtraId.ToString());
                }
                el = webBrowser1.Document.GetElementById("tbiAddsQty_PackageLine;" + sLine);
                if (el != null)
                    el.SetAttribute("value", dr["iQty"].ToString());
            }
        }

        /// <summary>Adds coupon row iIndex of the order's coupons table.</summary>
        private void tblCoupon_AddRow(int iOrderId, short iIndex)
        {
            webBrowser1.Document.InvokeScript("tblCoupon_AddRow", new string[] { iOrderId.ToString(), iIndex.ToString() });
        }

        /// <summary>After the guests of a room changed: every extras row of it is filled again from the price list.</summary>
        private void CalcAddsQty(int iRoomIndx)
        {
            HtmlElement el;
            for (int k = 0; (el = webBrowser1.Document.GetElementById("ddlsAdds;" + iRoomIndx + ";" + k)) != null; k++)
            {
                // Rows with no extra chosen, "0" or empty, are skipped; the rest run their change
                // handler again.
                if (el.GetAttribute("value") != "0" && el.GetAttribute("value") != "")
                    ddl_Change(el.Id);
            }
        }

        /// <summary>
        /// Reads the reservation line (room 0 of the page) into SI and works out its change level
        /// against the line as loaded; its extras are read next by FillByForm_ByRoomAdds. False when
        /// a value can't be read.
        /// </summary>
        private bool FillByForm_ResLine()
        {
            // Without a loaded line there is nothing to read.
            if (SI == null)
                return false;
            try
            {
                string s;
                // Fields missing from the page keep the line's loaded value, and an empty room
                // becomes 0.
                if ((s = GetValue("ddlSubItems;0")) != null) SI.iSubItemId = Convert.ToInt32(s);
                if ((s = GetValue("ddlRoomName;0")) != null) SI.iRoomId = Convert.ToInt16(s == "" ? "0" : s);
                if ((s = GetValue("ddlAdults;0")) != null) SI.iAdults = Convert.ToInt16(s);
                if ((s = GetValue("ddlChilds;0")) != null) SI.iChilds = Convert.ToInt16(s);
                if ((s = GetValue("cUnitPrice;0")) != null) SI.cUnitPrice = EZMisc.CMisc.ToDecimal(s);
                if ((s = GetValue("cDiscount;0")) != null) SI.cDiscount = EZMisc.CMisc.ToDecimal(s);
                if ((s = GetValue("cPrice;0")) != null) SI.cPrice = EZMisc.CMisc.ToDecimal(s);
                HtmlElement el = webBrowser1.Document.GetElementById("bBlock;0");
                if (el != null) SI.bBlock = el.GetAttribute("checked") == true.ToString();
                el = webBrowser1.Document.GetElementById("btEdtOperationRemark;0");
                if (el != null && el.GetAttribute("sRemark") != null) SI.sOperationRemark = el.GetAttribute("sRemark");

                // Level 2 is any change of room type, room, guests or price. Level 1 is a change
                // of only the block flag or the operation remark. Level 0 means nothing changed,
                // or there is no loaded copy to compare against.
                SI.iChangeLevel = 0;
                if (_SIPrev != null)
                {
                    if (SI.iSubItemId != _SIPrev.iSubItemId || SI.iRoomId != _SIPrev.iRoomId || SI.iAdults != _SIPrev.iAdults || SI.iChilds != _SIPrev.iChilds
                        || SI.cUnitPrice != _SIPrev.cUnitPrice || SI.cDiscount != _SIPrev.cDiscount || SI.cPrice != _SIPrev.cPrice)
                        SI.iChangeLevel = 2;
                    else if (SI.bBlock != _SIPrev.bBlock || SI.sOperationRemark != _SIPrev.sOperationRemark)
                        SI.iChangeLevel = 1;
                }

                // The extras are read again from the page.
                SI.lstAdds.Clear();
                return true;
            }
            catch (Exception ex)
            {
                CLogger.LogErr("Extras_FastInsert.FillByForm_ResLine", ex);
                return false;
            }
        }

        /// <summary>
        /// Reads extras row k of record iRecord (or, for bPackageLine, line i of the package in
        /// that row) into a new objAdd; objAdd is null for an empty row that was never saved.
        /// False when a value can't be read.
        /// </summary>
        private bool RoomAdd_ReadLineByForm(int j, int iRecord, int k, ref CAdd objAdd, bool bPackageLine = false, int i = 0)
        {
            // A row's id suffix is "iRecord;k"; a package line adds ";i" and uses the
            // "_PackageLine" field names.
            string sRow = iRecord + ";" + k;
            string sPkg = bPackageLine ? "_PackageLine" : "";
            string sLine = bPackageLine ? sRow + ";" + i : sRow;
            objAdd = null;
            try
            {
                short iExtraId = Convert.ToInt16(GetValue("ddlsAdds" + sPkg + ";" + sLine) ?? "0");
                int iLineId = 0;
                // The saved line id sits on a name attribute: on the price field for a row, and on
                // the quantity field for a package line. No id reads as 0, a new line.
                HtmlElement el = webBrowser1.Document.GetElementById((bPackageLine ? "tbiAddsQty_PackageLine;" : "tbcAdds;") + sLine);
                try { iLineId = Convert.ToInt32(el.GetAttribute("name")); } catch { }
                // No extra and no saved line means an empty row, which is skipped with success.
                if (iExtraId == 0 && iLineId == 0)
                    return true;

                CAdd A = new CAdd();
                A.iItemId = _iItemId;
                A.iLineId = iLineId;
                A.iExtraId = iExtraId;
                A.iCurrency = _Params.iCurrency;
                // Every line read here gets status 1.
                A.iLineStatus = 1;
                CExtra E = iExtraId > 0 ? _Params.AddsPriceList.GetExtraBy_iExtraId(iExtraId) : null;
                if (E != null)
                {
                    A.sDesc = E.sDesc;
                    A.eDebitType = E.eDebitType;
                    A.eExtraType = E.eExtraType;
                    // A package extra makes the line a package header.
                    if (E.bIsPackage)
                    {
                        A.bIsPackageHeader = true;
                        A.iPackageId = E.iPackageId;
                    }
                }
                if (bPackageLine)
                {
                    A.iQty = A.iQty_Adult = Convert.ToInt16(EZMisc.CMisc.ToDecimal(GetValue("tbiAddsQty_PackageLine;" + sLine)));
                    CSubItem SIj = (CSubItem)_lstSubItems[j];
                    // A package line takes the package of the last add in line j's lstAdds, so its
                    // header must be added there before the header's lines are read.
                    CAdd Header = SIj.lstAdds.Count > 0 ? SIj.lstAdds[SIj.lstAdds.Count - 1] : null;
                    if (Header != null && Header.bIsPackageHeader)
                        A.iPackageId = Header.iPackageId;
                }
                else
                {
                    A.iQty_Adult = Convert.ToInt16(EZMisc.CMisc.ToDecimal(GetValue("tbiAddsQty;" + sRow)));
                    A.iQty_Child = Convert.ToInt16(EZMisc.CMisc.ToDecimal(GetValue("tbiAddsQty_Child;" + sRow)));
                    // Example: 2 adults and 1 child give iQty 3; cUnitPrice takes the adult unit
                    // price.
                    A.iQty = Convert.ToInt16(A.iQty_Adult + A.iQty_Child);
                    A.cUnitPrice_Adult = EZMisc.CMisc.ToDecimal(GetValue("tbcAddsUnitPrice;" + sRow));
                    A.cUnitPrice_Child = EZMisc.CMisc.ToDecimal(GetValue("tbcAddsUnitPrice_Child;" + sRow));
                    A.cUnitPrice = A.cUnitPrice_Adult;
                    A.cPrice = EZMisc.CMisc.ToDecimal(GetValue("tbcAdds;" + sRow));
                    string sDate = GetValue("dtAdds;" + sRow);
                    // An empty date field gets the fixed date written here, and a date that
                    // doesn't parse throws, which fails the row.
                    A.dtValue = string.IsNullOrEmpty(sDate) ? Convert.ToDateTime("01/01/2000") : Convert.ToDateTime(sDate);

                    el = webBrowser1.Document.GetElementById("btEdtRemark;" + sRow);
                    if (el != null && el.GetAttribute("sRemark") != null) A.sRemark = el.GetAttribute("sRemark");
                    el = webBrowser1.Document.GetElementById("bAddsCoupon;" + sRow);
                    A.bCoupon = el != null && el.GetAttribute("checked") == true.ToString();
                    // The coupon id and number are read only when the coupon box is ticked.
                    if (A.bCoupon)
                    {
                        A.iCouponId = Convert.ToInt16(GetValue("ddlAddsiCouponId;" + sRow) ?? "0");
                        A.sCouponNo = GetValue("tbsAddsCouponNo;" + sRow) ?? "";
                    }
                    el = webBrowser1.Document.GetElementById("btEdtAdd;" + sRow);
                    // Meal timing is parsed from the edit button's sMealsTiming attribute, keyed
                    // by the item, the line id and the row's date.
                    if (el != null && !string.IsNullOrEmpty(el.GetAttribute("sMealsTiming")))
                        A.lstMealsTiming = GarbeZa.CMisc.lstMealsTiming_FromString(_iItemId, A.iLineId, A.dtValue, el.GetAttribute("sMealsTiming"));
                }
                // A line already saved counts as changed unless Get_A_iChangeLevel_RoomAdd finds it the same.
                A.iChangeLevel = Convert.ToInt16(A.iLineId > 0 ? 0 : 2);
                objAdd = A;
                return true;
            }
            catch (Exception ex)
            {
                // Errors are logged; objAdd stays null and the call returns false.
                CLogger.LogErr("Extras_FastInsert.RoomAdd_ReadLineByForm " + sLine, ex);
                return false;
            }
        }

        #endregion
    }
}
