/*
 * Shows a room-occupancy board as HTML in two embedded web browsers: webBrowser1 holds the header
 * and filter controls, and webBrowser2 holds the room grid. On load the form restores its period
 * mode and window geometry from stored parameters. It then loads two HTML templates whose handler
 * names are rewritten to window.external calls, so page script reaches this form's public methods.
 * Each browser's DocumentCompleted sets its own flag, and whichever page finishes second triggers
 * LoadCal. LoadCal builds a CRoomCalendar, turns its XML into HTML with XSL stylesheets, injects
 * it into the pages and then marks dates on the header. RefreshDisplay reruns LoadCal when outside
 * code asks for it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Xsl;
using GalvaRix.RoomsBoard;
using EldeTro;
using EZdb;
using MidaLia.MyClasses;
using EZMisc;
using CalvoNix;
using GarbeZa;
using GarbeZa.MyClasses;

namespace MidaLia
{
    [ComVisible(true)]
	[PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
	public partial class CalendarRooms : Form, IDragCell, IChangeRoomStatus, IBrainUser, IBlockRoom, IDynamicCheckInOutDayUse, IRoomingListLine, IBezeqAlarmSystem
    {
        /// <summary>
        /// Supplies the token, the database object and the XslCompiledTransform that is cached on
        /// the settings and shared across loads.
        /// </summary>
        private CSettings _Settings;
        private CInfoToken _Token;
        private CMdb _mdb;
        private CDBInterface _DBInterface;
        /// <summary>
        /// Anchor date of the shown period. In weekly mode LoadCal may move it back to the start of
        /// the week, and later loads keep the moved value.
        /// </summary>
        private DateTime _dtDate;        
        /// <summary>
        /// Set by the DocumentCompleted handlers. LoadCal is started only when both this flag and
        /// bWebBrowser2Loaded are true.
        /// </summary>
        private bool bWebBrowser1Loaded;
        private bool bWebBrowser2Loaded;
        /// <summary>
        /// Starts from the constructor's choice and is then overwritten in CalendarRooms_Load by
        /// the stored "Last_ePeriodMode" parameter, when one exists.
        /// </summary>
        private ePeriod_t _ePeriodMode;
        private eRoomCalMode_t _eRoomCalMode;
        private bool _bNeedUpdate;        
        private CWebService _Service;
        /// <summary>
        /// Vacancy and category filter values, copied into each new _RoomCal in LoadCal. The
        /// category value is passed only when _bFilterCategories is true, and 0 otherwise.
        /// </summary>
        private bool _bFilterRoomsByVacancyDates;
        private DateTime _dtFilterVacancyStart;
        private DateTime _dtFilterVacancyEnd;
        private bool _bFilterCategories;
        private int _iFilterCategories;               
        /// <summary>
        /// Created at most once, on the first LoadCal that runs online with bit 1 of the item's
        /// license type set. Later loads hand the same instance to each new _RoomCal.
        /// </summary>
        private CCalendarRooms_InMemoryList _InMemoryList;
        /// <summary>
        /// Loaded from the database on the first LoadCal only and reused after that.
        /// </summary>
        private CSubItemList _lstSubItems;
        /// <summary>
        /// Replaced on every LoadCal, so no calendar state carries over between loads except what
        /// is copied in.
        /// </summary>
        private CRoomCalendar _RoomCal;
        /// <summary>
        /// Shared by reference with _RoomCal. It is compared with ViewCalendar.Filter to decide
        /// whether the grid must be rebuilt.
        /// </summary>
        private CRoomsBoardFilter _Filter = new CRoomsBoardFilter();
        private ViewCal _View;
        private readonly List<HtmlElement> _Listeners;
        public DateTime dtDate
	    {
            get { return _dtDate; }
            set { _dtDate = value; }
	    }
        /// <summary>
        /// Write-only. Reading the mode inside the form goes through _ePeriodMode directly.
        /// </summary>
        public ePeriod_t ePeriodMode
	    {
            set { _ePeriodMode = value; }
	    }
        private bool? _bLastEchResGetColor;
        private bool? _bRoomBoard_CellDblHeight;
        private bool? _bShowImgsOnMonthly;

        private IContainer components;

        private WebBrowser webBrowser1;
        private WebBrowser webBrowser2;

        /// <summary>
        /// Registers the form in the token's Forms list and creates a web service only in online
        /// mode. Offline, _Service stays null when it is handed to CDBInterface. Regular mode
        /// defaults to weekly and other modes to monthly. Cleaning and dining-room modes add a
        /// translated suffix to the title, and Hebrew switches the layout to right-to-left.
        /// </summary>
        public CalendarRooms(CSettings a_Settings, eRoomCalMode_t a_eRoomCalMode)
        {
            this.InitializeComponent();
            this._Settings = a_Settings;
            this._Token = _Settings.Token;
            _Settings.Token.Forms.Add(this);
            this._mdb = _Settings.mdb;
            if (_Token.eAppMode == AppMode.OnLine)
            {
                _Service = new CWebService(_Token);
            }
            _DBInterface = new CDBInterface(_mdb, _Service);
            _dtDate = dt.Now();
            _eRoomCalMode = a_eRoomCalMode;            
            // For example, eRoomCalMode_t.Cleaning gives ePeriod_t.Monthly here.
            // CalendarRooms_Load can still override this from the stored parameter.
            _ePeriodMode = (_eRoomCalMode == eRoomCalMode_t.Regular) ? ePeriod_t.Weekly : ePeriod_t.Monthly;
            if (_eRoomCalMode == eRoomCalMode_t.Cleaning)
            {                
                 Text += " - " + _mdb.Translate("Cleanings", _Settings.Token.eLang);
            }
            else
            {
                 if (_eRoomCalMode == eRoomCalMode_t.DinningRoom)
                    Text += " - " + _mdb.Translate("DinningRoomRpt", _Settings.Token.eLang);
            }
            RightToLeft = _Settings.Token.eLang == eLang_t.Heb ? RightToLeft.Yes : RightToLeft.No;
            _Listeners = new List<HtmlElement>();
        }

        /// <summary>
        /// Restores settings, loads both HTML templates and subscribes to their completion. The
        /// calendar itself is only drawn later, from the DocumentCompleted handlers.
        /// </summary>
        private void CalendarRooms_Load(object sender, EventArgs e)
        {
            // These two form names run without a control box.
            if (Name == "frmOccupation" || Name == "frmOccupancy")
            {
                ControlBox = false;
            }
            // Routes window.external calls from both pages to this form. This depends on the class
            // being marked ComVisible.
            webBrowser1.ObjectForScripting = this;
            webBrowser2.ObjectForScripting = this;
            webBrowser1.Height = 96;
            // A stored period mode replaces the default. A value that fails to convert is
            // swallowed by the empty catch, and the current mode is kept.
            try
            {
                string pval;
                pval = _mdb.GetParam("Last_ePeriodMode");
                if (pval != null)
                {
                    _ePeriodMode = (ePeriod_t) Convert.ToInt32(pval);
                }
            }
            catch
            {
            }
            try
            {
                if (Name != null)
                {
                    // Geometry is stored as "width,height,left,top". For example, "800,600,10,20"
                    // gives Width 800, Height 600, Left 10 and Top 20. A malformed or short value
                    // throws partway, and the empty catch keeps whatever was already set.
                    string sVal = _mdb.GetParam(Name + "Size");
                    if (!string.IsNullOrEmpty(sVal))
                    {
                        string[] parts = sVal.Split(Convert.ToChar(","));
                        Height = Convert.ToInt32(parts[1]);
                        Width = Convert.ToInt32(parts[0]);
                        Left = Convert.ToInt32(parts[2]);
                        Top = Convert.ToInt32(parts[3]);
                    }
                }
                // Maximized state is restored separately from the size, so a saved size still
                // gives the normal-state bounds.
                if (_mdb.GetParam(Name + "_WindowState") == "Maximized")
                {
                    WindowState = FormWindowState.Maximized;
                }
            }
            catch
            {
            }
            try
            {
                // Header template. Relative Css and Images paths become the token's directories.
                // The stylesheet is Hotel.css for Hebrew and otherwise Hotel_ plus iLang, so iLang
                // 2 gives Hotel_2.css.
                string s = CalvoNix.CWasMisc.InnerHTML("EmptyPage.htm", _mdb, _Settings.Token, _Settings.Token.eLang);
                s = s.Replace("Css\\", _Settings.Token.sCssDir);
                s = s.Replace("Default.css", _Settings.Token.eLang == eLang_t.Heb ? "Hotel.css" : "Hotel_" + _Settings.Token.iLang.ToString() +  ".css");
                s = s.Replace("Images\\", _Settings.Token.sImagesDir);
                s = s.Replace("Images/", _Settings.Token.sImagesDir);
                // Rewrites inline handler names so the page's script calls land on this form's
                // methods of the same name.
                s = s.Replace("bt_Click", "window.external.bt_Click");
                s = s.Replace("ddl_Change(this.id)", "window.external.ddl_Change(this.id)");
                webBrowser1.DocumentText = s;
                webBrowser1.DocumentCompleted += webBrowser1_DocumentCompleted;

                // Grid template. Besides the header's rewrites, it also routes cell clicks,
                // drag-drop, LoadCells and FillRows to this form.
                s = CalvoNix.CWasMisc.InnerHTML("CalendarRooms_DragDrop.htm", _mdb, _Settings.Token, _Settings.Token.eLang);
                s = s.Replace("Css\\", _Settings.Token.sCssDir);            
                s = s.Replace("Default.css", _Settings.Token.eLang == eLang_t.Heb ? "Hotel.css" : "Hotel_" + _Settings.Token.iLang.ToString() +  ".css");
                s = s.Replace("Images\\", _Settings.Token.sImagesDir);
                s = s.Replace("Images/", _Settings.Token.sImagesDir);
                s = s.Replace("bt_Click", "window.external.bt_Click");
                s = s.Replace("ddl_Change(this.id)", "window.external.ddl_Change(this.id)");
                s = s.Replace("Cell_Click", "window.external.Cell_Click");                        
                s = s.Replace("OnDragDrop", "window.external.OnDragDrop");
                s = s.Replace("LoadCells", "window.external.LoadCells");
                s = s.Replace("FillRows", "window.external.FillRows");
                webBrowser2.DocumentText = s;

                webBrowser2.DocumentCompleted += webBrowser2_DocumentCompleted;
            }
            catch (Exception eie)
            {
                CLogger.LogErr("CalendarRooms_Load", eie);
            }                                                
        }

        /// <summary>
        /// Fills the room-status dropdown of the grid page and then marks that page as loaded. Four
        /// fixed statuses come first with values 0, 5, 8 and 9, followed by the parent item's own
        /// statuses from the RoomStatus table in query order.
        /// </summary>
        private void webBrowser2_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {            
            HtmlElement oHE = webBrowser2.Document.GetElementById("ddliRoomStatus");
            webBrowser2.Document.InvokeScript("AddOption", new object[] {oHE.Id.ToString(), _mdb.Translate("Status", _Settings.Token.eLang) + " - " + _mdb.Translate("reserved", _Settings.Token.eLang), "0"});
            webBrowser2.Document.InvokeScript("AddOption", new object[] {oHE.Id.ToString(), _mdb.Translate("confirmed", _Settings.Token.eLang), "5"});
            webBrowser2.Document.InvokeScript("AddOption", new object[] {oHE.Id.ToString(), _mdb.Translate("CheckedIn", _Settings.Token.eLang), "8"});
            webBrowser2.Document.InvokeScript("AddOption", new object[] {oHE.Id.ToString(), _mdb.Translate("CheckedOut", _Settings.Token.eLang), "9"});

            string sSql = "select iStatusId, sDesc from RoomStatus where iItemId = " + _Settings.Token.iParentItemId.ToString();
            DataSet mDS = _mdb.ds(sSql);
            for (int i=0; i<=mDS.Tables[0].Rows.Count-1; i++)
            {
                webBrowser2.Document.InvokeScript("AddOption", new object[] {oHE.Id.ToString(), mDS.Tables[0].Rows[i]["sDesc"].ToString(), mDS.Tables[0].Rows[i]["iStatusId"].ToString()});
            }
            // Only the handler that completes second calls LoadCal, so the first draw happens
            // once, after both pages exist.
            bWebBrowser2Loaded = true;
            if (bWebBrowser1Loaded)
            {
                LoadCal(false, false);
            }            
        }

        /// <summary>
        /// Counterpart of webBrowser2_DocumentCompleted for the header page.
        /// </summary>
        private void webBrowser1_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            bWebBrowser1Loaded = true;
            if (bWebBrowser2Loaded)
            {
                LoadCal(false, false);
            }
        }

        /// <summary>
        /// Entry point for outside refresh requests. As an MDI child it reloads only when the
        /// shared bNeedRefreshDisply flag is set, and clears the flag after the reload.
        /// Highlighting is on only when the arguments are a CResChangedEventArgs&lt;bool&gt; whose
        /// Data is true. A form that is not an MDI child always reloads, without highlighting.
        /// </summary>
        public void RefreshDisplay(EventArgs eArgs)
        {           
            if (IsMdiChild)
            {
                if (_Settings.Token.MyPages.CalendarRooms.bNeedRefreshDisply)
                {
                    bool bHighlight;
                    try
                    {
                        // For any other argument type, or null, the as cast yields null and
                        // highlighting stays off.
                        var rc = eArgs as CResChangedEventArgs<bool>;
                        bHighlight = rc != null && rc.Data;
                    }
                    catch
                    {
                        bHighlight = false;
                    }
                    LoadCal(bHighlight, true);
                    _Settings.Token.MyPages.CalendarRooms.bNeedRefreshDisply = false;
                }
            }
            else
            {
                LoadCal(false, true);
            }
        }

        /// <summary>
        /// Redraws header and grid for _dtDate and _ePeriodMode. The grid HTML is rebuilt only when
        /// the condition below finds a change. bHighlight and bRepl feed that condition and are
        /// passed to the page's GetVisibleRows script.
        /// </summary>
        private void LoadCal(bool bHighlight, bool bRepl)
        {
            Cursor = Cursors.WaitCursor;                 
            // Collects the header transform output. A fresh writer replaces it before the grid
            // transform.
            var sw = new StringWriter(new System.Text.StringBuilder());
            XmlDataDocument xml = null;
            string sRet;
			string sXml = "";			
			_Filter.iItemBranchId = _Token.Item.ItemBranchs.iItemBranchId;

            if (_ePeriodMode == ePeriod_t.Weekly)
            {
                // When weekly views must start on a fixed day, the date snaps to Sunday if the
                // parent item's FirstDayOfWeek is "1", and to Monday otherwise.
                if (_mdb.GetParam("bWeeklyAllwaysFromSunday") == true.ToString())
                {
                    var dtw = new CDateTime();
                    dtw.SetDate(_dtDate);
                    if (_mdb.GetParam(_Settings.Token.iParentItemId, "FirstDayOfWeek") == "1")
                    {
                        dtw.SetSunday();
                    }
                    else
                    {
                        dtw.SetMonday();
                    }
                    _dtDate = dtw.dtDate;
                }
            }

            if (_lstSubItems == null)
            {
                _lstSubItems = new CSubItemList();
                _lstSubItems.LoadFromDB(_DBInterface, 0);
            }
            _RoomCal = new CRoomCalendar(_Settings, _eRoomCalMode, _lstSubItems);

            try
            {
                // Runs the fifth '~'-separated segment of the "Misc" query with the head-office
                // flag and item id filled in. Only an empty result lets the board load. Any row
                // sends control to the else branch, which opens the SIRoomsNames settings form and
                // closes this one.
                string sSql = _mdb.SQLQuery("Misc").Split('~')[4];
                sSql = sSql.Replace("@bHeadOffice", _Settings.Token.bHeadOffice ? "1" : "0");                
                sSql = sSql.Replace("@iItemId", _Settings.Token.iItemId.ToString());
                if (_mdb.ds(sSql).Tables[0].Rows.Count == 0)
                {
                    // Keeps the connection open across the many queries below. The finally block
                    // resets it even when an exception escapes.
                    _mdb.bKeepConnOpen = true;                    
                    _mdb.Refresh_tmpTblSIRoomsNames();
                    CData.MarkCleanRooms(_Settings.Token, _mdb, _Settings.Token.iItemId);
                    _RoomCal.bFilterRoomsByVacancyDates = _bFilterRoomsByVacancyDates;
                    _RoomCal.dtFilterVacancyStart = _dtFilterVacancyStart;
                    _RoomCal.dtFilterVacancyEnd = _dtFilterVacancyEnd;
                    _RoomCal.iFilterCategories = _bFilterCategories ? _iFilterCategories : 0;

                    // Reads the sub-item dropdown. A non-numeric value becomes 0. If the element
                    // is missing, _Filter keeps the sub-item from the previous load.
                    HtmlElement oHE = webBrowser1.Document.GetElementById("ddlSubItemId");
                    if (oHE != null)
                    {
                        int iSubItemId = 0;
                        try
                        {
                            iSubItemId = Convert.ToInt32(oHE.GetAttribute("value"));                            
                        }
                        catch
                        {
                            iSubItemId = 0;                            
                        }
                        _Filter.iSubItemId = iSubItemId;
                    }

                    int iRoomsGroup = 0;
                    oHE = webBrowser1.Document.GetElementById("ddlRoomsGroup");
                    if (oHE != null)                    
                    {                        
                        try
                        {
                            iRoomsGroup = Convert.ToInt32(oHE.GetAttribute("value"));
                        }
                        catch
                        {
                            iRoomsGroup = 0;                            
                        }
                        _Filter.iRoomsGroup = iRoomsGroup;
                    }

                    // On a head-office station that is not the head office itself, a chosen
                    // sub-item that does not belong to this item, counted as 0, clears the
                    // sub-item filter.
                    if ((_Filter.iSubItemId > 0) && _Settings.Token.bHeadOfficeStation && !_Settings.Token.bHeadOffice)
                    {
                        sSql = "select count(iItemId) from SubItems where iItemId = " + _Settings.Token.iItemId.ToString() + " and iSubItemId = " + _Filter.iSubItemId.ToString();
                        if (_mdb.ExecuteIntScalar(sSql) == 0)
                        {
                            _Filter.iSubItemId = 0;
                        }
                    }
                    _RoomCal._Filter = _Filter;
                    if (_InMemoryList == null && (_Token.eAppMode == AppMode.OnLine) && ((_Token.Item.iLicenseType & 1) > 0))
                    {
                        _InMemoryList = new CCalendarRooms_InMemoryList(_Settings.Token, _mdb, _lstSubItems);
                    }
                    _RoomCal._InMemoryList = _InMemoryList;
                    // Builds the header XML. A failure is logged and the code carries on, so the
                    // header transform below may work on a null or stale document.
                    try
                    {
                        _RoomCal.Init(_dtDate, _ePeriodMode, _eRoomCalMode);
                        _RoomCal.Fill(_dtDate);
                        sRet = _RoomCal.GetXml_Header(_ePeriodMode);
                        xml = new XmlDataDocument();
                        xml.LoadXml(sRet);
                    }
                    catch (Exception e22)
                    {
                        CLogger.LogErr("CalendarRooms.LoadCal", e22);
                    }
					// The shared transform is created once per settings object. Each Load swaps in
					// another stylesheet, so the header and grid steps must run one after the
					// other on it.
					if (_Settings.transform == null)
					{
						_Settings.transform = new XslCompiledTransform();
					}
					XslCompiledTransform transform = _Settings.transform;					
                    if (_eRoomCalMode == eRoomCalMode_t.Regular)
                    {
                        transform.Load(CalvoNix.XslFactory.XmlXslPath(_Token, _mdb, _Token.eLang, "CalendarRooms_Header.xsl"));
                    }
                    else
                    {
                        transform.Load(CalvoNix.XslFactory.XmlXslPath(_Token, _mdb, _Token.eLang, "CalendarRooms_HeaderCleanings.xsl"));
                    }					
					try
					{
						transform.Transform(xml, null, sw);
					}
					catch (Exception ed_h)
					{
						CLogger.LogErr("CalendarRooms_Header: sXml=" + sXml, ed_h);
					}
					// Rewrites the header output the same way as the template, and also routes
					// OnMouse_Over to this form.
					System.Text.StringBuilder oSB = sw.GetStringBuilder();
                    oSB.Replace("Images\\", _Settings.Token.sImagesDir);
                    oSB.Replace("Images/", _Settings.Token.sImagesDir);
                    oSB.Replace("bt_Click", "window.external.bt_Click");
                    oSB.Replace("Cell_Click", "window.external.Cell_Click");
                    oSB.Replace("ddl_Change(this.id)", "window.external.ddl_Change(this.id)");
                    oSB.Replace("OnMouse_Over", "window.external.OnMouse_Over");

                    sRet = oSB.ToString();
                    HtmlElement oDiv = webBrowser1.Document.GetElementById("Content");
                    oDiv.InnerHtml = sRet;
                    // Keeps the period dropdown in step with the mode actually drawn.
                    webBrowser1.Document.GetElementById("ddlPeriodMode").SetAttribute("value", Convert.ToInt32(_ePeriodMode).ToString());

                    // Each active filter gets a pink border and a "remove filter" tooltip on its
                    // button.
                    if (_bFilterRoomsByVacancyDates || _bFilterCategories)
                    {
                        oHE = webBrowser1.Document.GetElementById("btFilter");
                        oHE.SetAttribute("title", _mdb.Translate("remove", _Settings.Token.eLang) + " " + _mdb.Translate("filter", _Settings.Token.eLang));
                        oHE.Style = "border:2px solid #E6007D";
                    }
                    if (_Filter.iSubItemId > 0)
                    {
                        oHE = webBrowser1.Document.GetElementById("ddlSubItemId");
                        oHE.SetAttribute("value", _Filter.iSubItemId.ToString());
                        oHE = webBrowser1.Document.GetElementById("btFindSI");
                        oHE.SetAttribute("title", _mdb.Translate("remove", _Settings.Token.eLang) + " " + _mdb.Translate("filter", _Settings.Token.eLang));
                        oHE.Style = "border:2px solid #E6007D";
                    }
                    if (_Filter.iRoomsGroup > 0)
                    {
                        oHE = webBrowser1.Document.GetElementById("ddlRoomsGroup");
                        oHE.SetAttribute("value", iRoomsGroup.ToString());
                        oHE = webBrowser1.Document.GetElementById("btFindRoomsGroup");
                        oHE.SetAttribute("title", _mdb.Translate("remove", _Settings.Token.eLang) + " " + _mdb.Translate("filter", _Settings.Token.eLang));
                        oHE.Style = "border:2px solid #E6007D";
                    }

                    sw = new StringWriter(new System.Text.StringBuilder());
					if (_Settings.transform == null)
					{
						_Settings.transform = new XslCompiledTransform();
					}
                    transform = _Settings.transform;                    
                    if (_eRoomCalMode == eRoomCalMode_t.Regular)
                    {
                        // The grid is rebuilt when bMarkCleanRooms is on, or when any value cached
                        // in ViewCalendar or the Last properties differs from the current one. It
                        // is also rebuilt for a plain reload (bRepl without highlight) or in
                        // monthly mode. For example, a weekly highlighted reload with the same
                        // filter, categories, row count, column width and cell settings keeps the
                        // grid already in webBrowser2.
                        bool bCellDblHeight = _mdb.GetParam("bRoomBoard_CellDblHeight") == true.ToString();
                        if ((_mdb.GetParam(_Token.iItemId, "bMarkCleanRooms") == true.ToString()) || 
                             ((ViewCalendar.Period == null ||
                               ViewCalendar.Period.Value != _ePeriodMode ||
                               ViewCalendar.Filter == null ||
                               (!ViewCalendar.Filter.Equals(_Filter)) ||                           
                               (ViewCalendar.Categories == null ||
                                ViewCalendar.Categories.Value != _bFilterCategories) ||
                                ((!bHighlight && bRepl) ||
                                    (_ePeriodMode == ePeriod_t.Monthly) ||
                                    (LastRoomBoard_CellDblHeight != null && LastRoomBoard_CellDblHeight.Value != bCellDblHeight) ||
                                    (LastShowImgsOnMonthly != null && LastShowImgsOnMonthly.Value != _RoomCal.ShowImgOnMonthly) ||
                                    (ViewCalendar.Rows != null && ViewCalendar.Rows.Value != _RoomCal.RoomList.Count) ||
                                    (ViewCalendar.RoomNameColWidth != _RoomCal.iRoomNameColWidth)
                                 )
                                )
                              )
                        )
                        {
                            // Grid XML goes through CalendarRooms_2.xsl into webBrowser2's Content
                            // div. A failure to parse or transform is logged, and whatever the
                            // writer holds is still injected.
                            sXml = _RoomCal.GetXml(_ePeriodMode);
                            xml = new XmlDataDocument();
                            try
                            {
                                xml.LoadXml(sXml);
                            }
                            catch (Exception er)
                            {
                                CLogger.LogErr("CalendarRooms.LoadCal3 sXml: " + sXml, er);
                            }

                            transform.Load(CalvoNix.XslFactory.XmlXslPath(_Token, _mdb, _Token.eLang, "CalendarRooms_2.xsl"));
                            try
                            {
                                transform.Transform(xml, null, sw);
                            }
                            catch (Exception eIO)
                            {
                                CLogger.LogErr("GarbeZa.frmSimpleHtml: sXml=" + sXml, eIO);
                            }
                            System.Text.StringBuilder oSB2 = sw.GetStringBuilder();                        
                            oSB2.Replace("Images/", _Settings.Token.sImagesDir);
                            oSB2.Replace("bt_Click", "window.external.bt_Click");
                            oSB2.Replace("ddl_Change(this.id)", "window.external.ddl_Change(this.id)");
                            oSB2.Replace("Cell_Click", "window.external.Cell_Click");
                            
                            sRet = oSB2.ToString();
                            HtmlElement oDiv2 = webBrowser2.Document.GetElementById("Content");                        
                            oDiv2.InnerHtml = sRet;
                            
                        }
                    }

                    // Tells the grid script that the item is a hotel. For other item types the
                    // script is not called here.
                    if (_Settings.Token.Item.eItemType == eItemType_t.Hotel)
                    {
                        webBrowser2.Document.InvokeScript("SetbHotel", new[] { "1" });
                    }
                    // Regular mode decorates the header. MarkWaitingList and MarkDayUse get an
                    // exclusive end one day past dtEnd, while LoadDayRemarks gets dtEnd itself.
                    if (_eRoomCalMode == eRoomCalMode_t.Regular)
                    {
                        MarkWaitingList(_RoomCal.dtStart, _RoomCal.dtEnd.AddDays(1));
                        System.Collections.ArrayList aOb = _RoomCal.lstOverBookingDates;
                        if (aOb != null && aOb.Count > 0)
                        {
                            for (int i=0; i<=aOb.Count-1; i++)
                            {
                                HtmlElement objOverBooking;
                                // Header cell ids depend on the mode. Weekly and pivot modes use
                                // the culture's short date, daily uses a fixed two-digit
                                // day/month/four-digit year, and any other mode marks the single
                                // HeaderGuest cell for each overbooked date.
                                switch (_ePeriodMode)
                                {
                                    case ePeriod_t.Weekly:
                                    case ePeriod_t.WeeklyPivot:
                                    case ePeriod_t.DailyPivot:
                                        objOverBooking = webBrowser1.Document.GetElementById("HeaderDay;" + Convert.ToDateTime(aOb[i]).ToShortDateString());
                                        break;
                                    case ePeriod_t.Daily:
                                        string sDate = String.Format("HeaderDay;{0}", Convert.ToDateTime(aOb[i]).ToString("dd/MM/yyyy"));
                                        objOverBooking = webBrowser1.Document.GetElementById(sDate); // dd/MM/yyyy
                                        break;
                                    default:
                                        objOverBooking = webBrowser1.Document.GetElementById("HeaderGuest");
                                        break;
                                }
                                // Dates without a matching header cell are skipped. Red is
                                // appended after the existing inline style so it takes precedence
                                // over an earlier background.
                                if (objOverBooking != null)
                                {
                                    objOverBooking.Style = objOverBooking.Style + ";background-color:red";
                                    objOverBooking.SetAttribute("title", _mdb.Translate("OverBooking", _Settings.Token.eLang));
                                }
                            }
                        }
                        if (_RoomCal.bFilterRoomsByVacancyDates)
                        {
                            MarkSelectedFilterDates(_RoomCal.dtFilterVacancyStart, _RoomCal.dtFilterVacancyEnd);
                        }
                        MarkDayUse(_RoomCal.dtStart, _RoomCal.dtEnd.AddDays(1));
                        LoadDayRemarks(_RoomCal.dtStart, _RoomCal.dtEnd);
                    }
                    // The flags arrive in the script as the strings "True" or "False".
                    webBrowser2.Document.InvokeScript("GetVisibleRows", new object[] {bHighlight.ToString(), bRepl.ToString()});                                
                }
                else
                {
                    // connection parameters are missing - open seetings page
                    CMsg.Show(_Settings.Token,_mdb.Msg(72, _Settings.Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Information);                    
                    COpenForms.OpenFrm(this, _Settings, "SIRoomsNames"); // do not change the name! it is already used in many pages and setting can be opend only from ezReport
                    Close();
                }
                // Runs after either branch of the check above, so the grid script gets the period
                // and its local load call in regular mode either way.
                if (_eRoomCalMode == eRoomCalMode_t.Regular)
                {                    
                    webBrowser2.Document.InvokeScript("SetPeriod", new object[] {((int) _ePeriodMode).ToString()});
                    webBrowser2.Document.InvokeScript("OnLocalLoad");
                }
                // Stays empty unless the calendar displays reservations with no room, so
                // divNonRoom is cleared on every load where they are not shown.
                string sRoomUnavailabilityXml = "";
                if (_RoomCal.bDisplayResWithNoLina)
                {
                    string sXml_s = GetNonRoomXml();
                    var xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(sXml_s);
                    var transform = new XslCompiledTransform();
                    // The non-room list uses its own local transform, not the one shared on the
                    // settings.
                    transform.Load(CalvoNix.XslFactory.XmlXslPath(_Token, _mdb, _Token.eLang, "CalendarRooms_NonRoom.xsl"));
                    var myWriter = new StringWriter(new System.Text.StringBuilder());
                    transform.Transform(xmlDoc, null, myWriter);
                    sRoomUnavailabilityXml = myWriter.ToString();
                    sRoomUnavailabilityXml = sRoomUnavailabilityXml.Replace("Css\\", _Settings.Token.sCssDir);
                    sRoomUnavailabilityXml = sRoomUnavailabilityXml.Replace("Images\\", _Settings.Token.sImagesDir);
                    sRoomUnavailabilityXml = sRoomUnavailabilityXml.Replace("Images/", _Settings.Token.sImagesDir);
                    sRoomUnavailabilityXml = sRoomUnavailabilityXml.Replace("NonRoomCell_Click", "window.external.NonRoomCell_Click");
                }
                HtmlElement odiv = webBrowser2.Document.GetElementById("divNonRoom");
                odiv.InnerHtml = sRoomUnavailabilityXml;
            }
            catch (Exception e2)
            {
                // Logs any failure together with the grid XML, when it was built, then continues
                // to reset the cursor.
                CLogger.LogErr("CalendarRooms.LoadCal sXml: " + sXml, e2);
            }
            finally
            {
                _mdb.bKeepConnOpen = false;
            }             
            Cursor = Cursors.Default;                      
        }
    }
}
