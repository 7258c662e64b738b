/*
 * Shows a one-day scheduling board for activity lines inside a hosted web browser, built from an
 * HTML template whose handler calls are rewritten to window.external so script events reach this
 * form. The constructor copies or reloads the activity list and sets the board date to midnight of
 * the first line's start. It then reads working hours and the slot interval from item parameters
 * and widens or narrows them using two stored queries. When the document finishes loading,
 * LoadOneDay draws the board, paints booked and own lines, builds the edit rows and may append an
 * empty row. sRetVal returns the serialized list only while _bStatus is set, which LoadOneDay sets
 * on success.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Windows.Forms;

using GalvaRix;
using EldeTro;
using EZdb;
using EZMisc;
using CalvoNix;

using RalteRia.Data.Types;


namespace GarbeZa.Forms {
	[ComVisible(true), PermissionSet(SecurityAction.Demand, Name="FullTrust")]
	public partial class ActivityTiming : Form {
		#region private members 
		/// <summary>
		/// Board layout. ByRoom keys cells by activity; ByAttendant keys them by worker and
		/// relabels the page in webBrowser1_DocumentCompleted.
		/// </summary>
		private eActvBooard_ViewType_t _eActvBooard_ViewType = eActvBooard_ViewType_t.ByRoom;
		private CItem _Item;
		private string _sDesc = "";
		private CMdb _mdb;
		private CInfoToken _Token;
		private CDBInterface _DBInterface;
		private CWebService _Service;
		private DateTime __dtDate;
		private bool _bStatus;
		private BClstActivities _lstActivities;
		/// <summary>
		/// Holds the caller's list as passed in. When the working list loads with no lines, its
		/// first line is cloned from here.
		/// </summary>
		private BClstActivities _lstActivitiesOriginal;
		/// <summary>
		/// Working hours are whole hours after midnight of the board date. They default to 8 and 20
		/// and can be widened by the constructor's first query.
		/// </summary>
		private int _iWorkingHoursStart;
		private int _iWorkingHoursEnd;
		private short _iPrevQty;
		private short _iPrevDuration;
		private int _iCurrActivityIndex;
		private string sColorBlock;
		private string sColorThisOne;
		private string sEvenColor;
		private int _iAddsQty;
		private DataSet _dsSchedualedActivities;
		private CActivityTypesList _lstActivityTypes;
		private DataSet _dsWorkers;
		private string _sComeFrom;

		private DateTime _dtOrderStart;
		private DateTime _dtOrderEnd;
		private bool _bResWithNoLina;
		/// <summary>
		/// Minutes per slot on the board and in the time dropdowns. It falls back to 60 when
		/// missing or zero, and the second query can lower it, but not below 10.
		/// </summary>
		private int _iActvInterval = 60;
		private CWorkersScheduler _WorkersScheduler = new CWorkersScheduler();
		private bool _bUseWorkersScheduler;
		private string _sTranslation_Minutes;
		private string _sTranslation_Hour;
		private DataSet _dsTreats;

		private short _iLastActivityItemId_dsTreatsSearch;
		private short _iLastDeptId_dsTreatsSearch;
		/// <summary>
		/// Read only through the Extra property, which fills both fields on first access.
		/// </summary>
		CExtrasList _lstExtras_DoNotUseDirectly;
		CExtra _Extra_DoNotUseDirectly;

		CActivityTiming_GuiLines _GuiLines;
		private System.ComponentModel.IContainer components;
		private WebBrowser webBrowser1;
		#endregion

		/// <summary>
		/// With a_sComeFrom "frmOrder" the lines are copied from a_lstActivities. Otherwise they
		/// are reloaded from the database by item and adds line. a_lstActivities must hold at least
		/// one line whenever the reload returns none.
		/// </summary>
		public ActivityTiming(
				string a_sComeFrom,
				CInfoToken a_Token,
				CMdb a_mdb,
				ClstActivities a_lstActivities,
				int a_iAddsQty,
				DateTime a_dtOrderStart,
				DateTime a_dtOrderEnd,
				eActvBooard_ViewType_t a_eActvBooard_ViewType) {
			InitializeComponent();

			_eActvBooard_ViewType = a_eActvBooard_ViewType;
			_Item = a_Token.GetItem(a_lstActivities.iItemId);
			_sComeFrom = a_sComeFrom;
			_dtOrderStart = a_dtOrderStart;
			_dtOrderEnd = a_dtOrderEnd;
			_Token = a_Token;
			_mdb = a_mdb;
			// The web service exists only in online mode. Otherwise _Service stays null when it is
			// passed to CDBInterface.
			if (_Token.eAppMode == AppMode.OnLine) {
				_Service = new CWebService(_Token);
			}
			_DBInterface = new CDBInterface(_mdb, _Service);
			_lstActivities = new GalvaRix.ClstActivities(_DBInterface); 
			// Exact string match against "True". Any other stored value, including other casing,
			// leaves the scheduler off.
			_bUseWorkersScheduler = _mdb.GetParam(_Item.iItemId, "bUseWorkersScheduler") == Boolean.TrueString;
			if (_sComeFrom == "frmOrder") {
				// Round-tripping through the string form gives the form its own list object, so
				// edits do not touch the caller's object until sRetVal is read.
				_lstActivities.FromString(a_lstActivities.ToString());
			}
			else {
				_lstActivities.LoadFromDB(a_lstActivities.iItemId, a_lstActivities.iAddsLineId);
				_lstActivities.iExtraId = a_lstActivities.iExtraId;
			}
			_lstActivitiesOriginal = a_lstActivities;
			_iAddsQty = a_iAddsQty;
			if (_lstActivities.lst.Count == 0) {
				CActivityLine ActivityLine = new CActivityLine(_DBInterface);
				ActivityLine.FromString(_lstActivitiesOriginal.lst[0].ToString());
				_lstActivities.lst.Add(ActivityLine);
			}
			// Strips the time of day. For example, 14:35 minus 14 hours gives 00:35, and minus 35
			// minutes gives 00:00. Seconds are not removed.
			var l = _lstActivities.lst[0];
			_dtDate = l.dtStart;
			_dtDate = _dtDate.AddHours(-1 * l.dtStart.Hour);
			_dtDate = _dtDate.AddMinutes(-1 * _dtDate.Minute);
			if (l.iActivityId > 0) {
				_sDesc= a_mdb.ExecuteScaler("select sDesc from ActivitiesTypes where iItemId = " 
						+ l.iItemId.ToString() + " and iActivityId = " + l.iActivityId.ToString());
			}
			else {
				// An activity id of zero is shown as a guest room rather than a looked-up activity
				// type.
				_sDesc = a_mdb.Translate("Guest Room", _Token.eLang);
			}
			if (_Token.eLang != eLang_t.Esh) {
				RightToLeft = RightToLeft.No;
			}
			Text = a_mdb.Translate(Text, _Token.eLang);
			// Foreign items take their parameters from iCallCntrItemId, and other items from their
			// own id. Missing or non-numeric values fall back to 8, 20 and 60.
			if (!_Item.bForeignItem) {
				try {
					_iWorkingHoursStart = Convert.ToInt32(a_mdb.GetParam(_Item.iItemId, "iWorkingHoursStart"));
				}
				catch {
					_iWorkingHoursStart = 8;
				} 
				try {
					_iWorkingHoursEnd = Convert.ToInt32(a_mdb.GetParam(_Item.iItemId, "iWorkingHoursEnd"));
				}
				catch {
					_iWorkingHoursEnd = 20;
				}
				// Both hours being zero is treated as unset rather than as a zero-length day.
				if ((_iWorkingHoursStart == 0) && (_iWorkingHoursEnd == 0)) {
					_iWorkingHoursStart = 8;
					_iWorkingHoursEnd = 20;
				}
				try {
					_iActvInterval = Convert.ToInt32(a_mdb.GetParam(_Item.iItemId, "iActvInterval"));
				}
				catch {
					_iActvInterval = 60;
				}
			}
			else {
				try {
					_iWorkingHoursStart = Convert.ToInt32(a_mdb.GetParam(_Item.iCallCntrItemId, "iWorkingHoursStart"));
				}
				catch {
					_iWorkingHoursStart = 8;
				}
				try {
					_iWorkingHoursEnd = Convert.ToInt32(a_mdb.GetParam(_Item.iCallCntrItemId, "iWorkingHoursEnd"));
				}
				catch {
					_iWorkingHoursEnd = 20;
				}
				if ((_iWorkingHoursStart == 0) && (_iWorkingHoursEnd == 0)) {
					_iWorkingHoursStart = 8;
					_iWorkingHoursEnd = 20;
				}
				try {
					_iActvInterval = Convert.ToInt32(a_mdb.GetParam(_Item.iCallCntrItemId, "iActvInterval"));
				}
				catch {
					_iActvInterval = 60;
				}
			}
			// A zero interval would stop every slot loop from advancing.
			if (_iActvInterval == 0) {
				_iActvInterval = 60;
			}

			// The stored query text holds several statements separated by '~'. Entries 8 and 10
			// are used here, with placeholders replaced as text. Any failure in this block is
			// swallowed, keeping the values already computed.
			try {
				string s = _mdb.SQLQuery("ActivityMgr");
				string[] sqls = s.Split(Convert.ToChar("~"));
				s = sqls[8];
				s = s.Replace("@bHeadOffice", _Token.bHeadOffice ? "1" : "0");
				s = s.Replace("@iItemId", _lstActivities.iItemId.ToString());
				s = s.Replace("@dtDate", _dtDate.ToString("yyyy-MM-dd"));
				var ds = _mdb.ds(s);
				if (ds.Tables[0].Rows.Count > 0) {
					var dr = ds.Tables[0].Rows[0];
					DateTime dt = Convert.ToDateTime(dr["dtStart"]);
					// Widens the day to fit the first row's times. A start of 06:30 against 8
					// gives 6. An end of 21:15 against 20 gives 21, then 22 because of the
					// minutes, so the partial hour still gets cells.
					if (dt < _dtDate.AddHours(_iWorkingHoursStart)) {
						_iWorkingHoursStart = (int)dt.Hour;
					}
					dt = Convert.ToDateTime(dr["dtEnd"]);
					if (dt > _dtDate.AddHours(_iWorkingHoursEnd)) {
						_iWorkingHoursEnd = (int)dt.Hour;
						if (dt.Minute > 0) {
							_iWorkingHoursEnd++;
						}
					}
				}
				s = sqls[10];
				s = s.Replace("@bHeadOffice", _Token.bHeadOffice ? "1" : "0");
				s = s.Replace("@iItemId", _lstActivities.iItemId.ToString());
				s = s.Replace("@dtDate", _dtDate.ToString("yyyy-MM-dd"));
				ds = _mdb.ds(s);
				if (ds.Tables[0].Rows.Count > 0) {
					var dr = ds.Tables[0].Rows[0];
					int i = 0;
					try {
						i = Convert.ToInt32(dr[0]);
					}
					catch { }
					// The stored value can only shrink the interval. For example, 60 with a value
					// of 15 becomes 15. The floor of 10 applies whenever this query returns a row.
					if ((i > 0) && (i < _iActvInterval)) {
						_iActvInterval = i;
					}
					if (_iActvInterval < 10) {
						_iActvInterval = 10;
					}
				}
			}
			catch { }

			// A start later than its end is repaired. The working start hour is added to the
			// start, and the end is set one hour after it.
			if (l.dtStart > l.dtEnd) {
				l.dtStart = l.dtStart.AddHours(_iWorkingHoursStart);
				l.dtEnd = l.dtStart.AddHours(1);
			}
			// Convert.ToInt16 throws for durations above 32767, which would abort the constructor.
			_iPrevDuration = Convert.ToInt16(l.iDuration);
			_iPrevQty = l.iQty;
			sColorBlock = "#ff7f7f";
			sColorThisOne = "#00ffff";
			sEvenColor = "#F2F2F2";
			// True when the order start equals the order end. AddNewLine_WhenNeeded then offers
			// two months of dates from the order start instead of the order range.
			_bResWithNoLina = (_dtOrderStart == _dtOrderEnd);
		}
		#region properties
		/// <summary>
		/// Loads the extras list once. After the first call the list field is non-null, so a null
		/// result is returned again without another load.
		/// </summary>
		private CExtra Extra {
			get {
				if (_lstExtras_DoNotUseDirectly == null) {
					_lstExtras_DoNotUseDirectly = new CExtrasList(_DBInterface);
					_lstExtras_DoNotUseDirectly.LoadFromDB(_lstActivities.iItemId, _lstActivities.iExtraId, _Token.eLang);
					_Extra_DoNotUseDirectly = _lstExtras_DoNotUseDirectly.GetExtraBy_iExtraId(_lstActivities.iExtraId);
				}
				return _Extra_DoNotUseDirectly;
			}
		}

		public string sRetVal {
			get {
				return _bStatus ? _lstActivities.ToString() : "";
			}
		}
		#endregion

		#region events
		/// <summary>
		/// ObjectForScripting must point at this form before the page loads, so the rewritten
		/// window.external calls can reach its handlers. This relies on the ComVisible attribute on
		/// the class.
		/// </summary>
		private void ActivityTiming_Load(object sender, EventArgs e) {
			webBrowser1.ObjectForScripting = this;
			try {
				// The stored size string is read as width, height, left, top. A missing or
				// malformed value leaves the designer size in place.
				string[] s = _mdb.GetParam(Name + "Size").Split(Convert.ToChar(","));
				Height = Convert.ToInt32(s[1]);
                Width = Convert.ToInt32(s[0]);
				Left = Convert.ToInt32(s[2]);
				Top = Convert.ToInt32(s[3]);
			}
			catch { }
			var sSource = CWasMisc.InnerHTML("ActivityTiming.htm", _mdb, _Token, _Token.eLang);
			// Each replacement routes one template handler call to this form. Image and stylesheet
			// paths are redirected to the token's directories.
			sSource = sSource.Replace("bt_Click(this.id)", "window.external.bt_Click(this.id)");
			sSource = sSource.Replace("On_Click(", "window.external.On_Click(");
			sSource = sSource.Replace("On_Activate", "window.external.On_Activate");
			sSource = sSource.Replace("OnBlur(", "window.external.OnBlur(");
			sSource = sSource.Replace("ddl_Change(this.id)", "window.external.ddl_Change(this.id)");
			sSource = sSource.Replace("ddl_Click(this.id)", "window.external.ddl_Click(this.id)");
			sSource = sSource.Replace("Images/", _Token.sImagesDir);
			sSource = sSource.Replace("Css\\", _Token.sCssDir);
			sSource = sSource.Replace("Default.css", "Hotel.css");
			sSource = sSource.Replace("On_KeyDown(this.id)", "window.external.On_KeyDown(this.id)");
			webBrowser1.DocumentText = sSource;
			webBrowser1.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(webBrowser1_DocumentCompleted);
		}

		private void webBrowser1_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e) {
			// Cached here for the end-time captions that AddNewLine_WhenNeeded builds.
			_sTranslation_Hour = _mdb.Translate("Hour", _Token.eLang);
			_sTranslation_Minutes = _mdb.Translate("Minutes", _Token.eLang);
			// In attendant view the two lookup labels swap texts, and the recurrence, group
			// schedule and workers board controls are hidden through the page's Hide script.
			if (_eActvBooard_ViewType == eActvBooard_ViewType_t.ByAttendant) {
				var el = webBrowser1.Document.GetElementById("lblBy");
				el.InnerHtml = _mdb.Translate("By", _Token.eLang) + " " + _mdb.Translate("attendant", _Token.eLang);
				el = webBrowser1.Document.GetElementById("RecurrenceArea_Header;1");
				webBrowser1.Document.InvokeScript("Hide", new string[] { el.Id });
				el = webBrowser1.Document.GetElementById("RecurrenceArea_Header;2");
				webBrowser1.Document.InvokeScript("Hide", new string[] { el.Id });
				el = webBrowser1.Document.GetElementById("GroupSchedArea_Header;1");
				webBrowser1.Document.InvokeScript("Hide", new string[] { el.Id });
				el = webBrowser1.Document.GetElementById("GroupSchedArea_Header;2");
				webBrowser1.Document.InvokeScript("Hide", new string[] { el.Id });
				el = webBrowser1.Document.GetElementById("btWorkersBoard");
				webBrowser1.Document.InvokeScript("Hide", new string[] { el.Id });
				el = webBrowser1.Document.GetElementById("lblActivity");
				el.InnerHtml = _mdb.Translate("attendant", _Token.eLang);
				el = webBrowser1.Document.GetElementById("lblAttendant");
				el.InnerHtml = _mdb.Translate("Activity", _Token.eLang);
			}
			LoadOneDay(_dtDate);
		}
		#endregion

		#region methods
		/// <summary>
		/// Redraws the board for one day. The order matters: empty cells first, then worker
		/// schedules, booked activities and this form's own lines, and only then the edit rows,
		/// which read the board state.
		/// </summary>
		private void LoadOneDay(DateTime dtStart) {
			try {
				// Keeps one connection open across the many queries below. It is reset in finally,
				// even on failure.
				_mdb.bKeepConnOpen = true;
				// The short-date round trip drops the time, and then the working start hour is
				// added back.
				dtStart = Convert.ToDateTime(dtStart.ToShortDateString());
				dtStart = dtStart.AddHours(_iWorkingHoursStart);
				if (_iWorkingHoursEnd == 0) {
					_iWorkingHoursEnd = 24;
				}
				var dtEnd = dtStart.AddHours(_iWorkingHoursEnd - _iWorkingHoursStart);
				if (Extra != null) {
					webBrowser1.Document.GetElementById("ExtraDesc").InnerHtml = Extra.sDesc
							+ "(" + _iAddsQty.ToString() + ")";
				}
				LoadEmptyBoard(dtStart, dtEnd);
				MarkWorkerSchedOnBoard();
				LoadSchedualedActivities(dtStart, dtEnd, true);
				foreach (var a in _lstActivities.lst) {
					MarkActivityOnBoard(a);
				}
				// In room view, a single line not yet saved (adds line id 0) gets its quantity
				// capped by the first activity type, unless bit 0x2 of that type is set. For
				// example, adds quantity 5 with a type maximum of 3 gives 3. The board is then
				// cleared and re-marked so the new quantity shows.
				if (_eActvBooard_ViewType == eActvBooard_ViewType_t.ByRoom) {
					bool bActivity = false;
					var a = _lstActivities.lst[0];
					try {
						bActivity = (a.iAddsLineId == 0) && (_lstActivities.lst.Count == 1);
					}
					catch { }
					if (bActivity) {
						var AType = _lstActivityTypes.lst.Values.ToList()[0];
						var iActivityType = AType.iActivityType;
						if ((iActivityType & 0x2) == 0) {
							var iMaxQty = AType.iQty;
							if (_iAddsQty > iMaxQty) {
								a.iQty = Convert.ToInt16(iMaxQty);
							}
							else {
								a.iQty = Convert.ToInt16(_iAddsQty);
							}
						}
						LoadGuiLines();
						if ((iActivityType & 0x2) == 0) {
							ClearBoard();
							MarkWorkerSchedOnBoard();
							MarkActivityOnBoard(a);
							_lstActivities.lst[0] = a;
						}
					}
					else {
						LoadGuiLines();
					}
				}
				else {
					LoadGuiLines();
				}
				AddNewLine_WhenNeeded();
				_bStatus = true;
			}
			catch {
				CMsg.Show(_Token, "Err", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				_bStatus = false;
			}
			finally {
				_mdb.bKeepConnOpen = false;
			}
		}

		/// <summary>
		/// Sums the quantity dropdowns ddliQty;0, ddliQty;1 and so on. It stops at a missing row,
		/// at a row whose activity or worker is still "0", or at a quantity of 0. A new row is
		/// added only when the total is below _iAddsQty and the last row was complete. For example,
		/// adds quantity 4 with rows of 1 and 2 gives 3, so row 2 is added.
		/// </summary>
		private void AddNewLine_WhenNeeded() {
			HtmlElement el;
			int iActivitiesQty = 0;
			int iLastRowNumber = 0;
			int iQty;
			bool bCont = true;
			el = webBrowser1.Document.GetElementById("ddliQty;0");
			var i = 0;
			while (bCont && (el != null)) {
				el = webBrowser1.Document.GetElementById("ddliQty;" + i.ToString());
				if (el != null) {
					iLastRowNumber = i;
					iQty = 0;
					try {
						iQty = Convert.ToInt32(el.GetAttribute("value"));
					}
					catch { }
					iActivitiesQty += iQty;
					el = webBrowser1.Document.GetElementById(
							(_eActvBooard_ViewType == eActvBooard_ViewType_t.ByRoom ? "ddliActivityId;"
									: "ddliWorkerId;") + i.ToString());
					// An unselected activity or worker marks the row as incomplete, so no further
					// row is offered.
					bCont = el.GetAttribute("value") != "0";
					if (iQty == 0) {
						bCont = false;
					}
				}
				i++;
			}
			if ((_iAddsQty > iActivitiesQty) && bCont) {
				AddRow(iLastRowNumber + 1);
				el = webBrowser1.Document.GetElementById("ddldtDate;" + (iLastRowNumber + 1).ToString());
				webBrowser1.Document.InvokeScript("DdlClear", new Object[] { el.Id });
				// The date choices span the order's days. A booking with equal start and end
				// instead gets every day up to two months after the order start.
				if (!_bResWithNoLina) {
					for (var dt = _dtOrderStart; dt <= _dtOrderEnd; dt = dt.AddDays(1)) {
						webBrowser1.Document.InvokeScript("AddOption", new Object[] { el.Id, dt.ToShortDateString(), dt.ToShortDateString() });
					}
				}
				else {
					for (var dt = _dtOrderStart; dt <= _dtOrderStart.AddMonths(2); dt = dt.AddDays(1)) {
						webBrowser1.Document.InvokeScript("AddOption", new Object[] { el.Id, dt.ToShortDateString(), dt.ToShortDateString() });
					}
				}
				// The new row takes the previous row's date. If that date is not among the options
				// it is added, and if it is still empty the board date is used.
				var el1 = webBrowser1.Document.GetElementById("ddldtDate;" + iLastRowNumber.ToString());
				el.SetAttribute("value", el1.GetAttribute("value"));
				if (el.GetAttribute("value") == "") {
					webBrowser1.Document.InvokeScript("AddOption", new Object[] { el.Id, el1.GetAttribute("value"), el1.GetAttribute("value") });
					el.SetAttribute("value", el1.GetAttribute("value"));
				}
				if (el.GetAttribute("value") == "") {
					el.SetAttribute("value", _dtDate.ToShortDateString());
				}
				el = webBrowser1.Document.GetElementById("ddlTmStart;" + (iLastRowNumber + 1).ToString());
				var s = el.GetAttribute("value");
				if (el.GetAttribute("value") == "") {
					el = webBrowser1.Document.GetElementById("ddldtDate;" + (iLastRowNumber + 1).ToString());
					var dtDate = _dtDate;
					try {
						dtDate = Convert.ToDateTime(el.GetAttribute("value"));
					}
					catch {
						dtDate = _dtDate;
					}
					el = webBrowser1.Document.GetElementById("ddlTmStart;" + (iLastRowNumber + 1).ToString());
					// Option value "0" is the "select" prompt. Real options run from the working
					// start hour in interval steps up to, but not including, the working end hour.
					webBrowser1.Document.InvokeScript("AddOption", new Object[] { el.Id, _mdb.Translate("select", _Token.eLang), "0" });
					var dtStart = dtDate.AddHours(_iWorkingHoursStart);
					while (dtStart < dtDate.AddHours(_iWorkingHoursEnd)) {
						webBrowser1.Document.InvokeScript("AddOption", new Object[] {
							el.Id,
							dtStart.Hour.ToString() + ":" + (dtStart.Minute.ToString().Length == 2 ? dtStart.Minute.ToString() : dtStart.Minute.ToString() + "0"),
							iHourMinetes(dtStart.Hour, dtStart.Minute).ToString()});
						dtStart = dtStart.AddMinutes(_iActvInterval);
					}
					try {
						var a = _lstActivities.lst[0];
						// Preselects the first line's start time when it falls inside working
						// hours, and otherwise the working start.
						if (a.dtStart.Hour >= _iWorkingHoursStart) {
							el.SetAttribute("value", iHourMinetes(a.dtStart.Hour, a.dtStart.Minute).ToString());
						}
						else {
							el.SetAttribute("value", iHourMinetes(_iWorkingHoursStart, 0).ToString());
						}
						el = webBrowser1.Document.GetElementById("ddlTmEnd;" + (iLastRowNumber + 1).ToString());
						webBrowser1.Document.InvokeScript("AddOption", new Object[] { el.Id, _mdb.Translate("select", _Token.eLang), "0" });
						// End options start one interval after the first line's start and run to
						// the working end of that day, each captioned with its duration. For
						// example, 30 minutes gives "(30 Minutes)", 120 gives "(2 Hour)" and 90
						// gives "(1:30 )".
						var dt = a.dtStart.AddMinutes(_iActvInterval);
						while (dt <= Convert.ToDateTime(a.dtStart.ToShortDateString()).AddHours(_iWorkingHoursEnd)) {
							var sCaption = "";
							var ts = (dt - a.dtStart);
							if (ts.Hours == 0) {
								sCaption = "(" + ts.Minutes.ToString() + " " + _sTranslation_Minutes + ")";
							}
							else if (ts.Minutes == 0) {
								sCaption = "(" + ts.Hours.ToString() + " " + _sTranslation_Hour + ")";
							}
							else {
								sCaption = "(" + ts.Hours.ToString() + ":" + ts.Minutes.ToString() + " )";
							}
							webBrowser1.Document.InvokeScript(
								"AddOption",
								new Object[] { el.Id, dt.Hour.ToString() + ":" + (dt.Minute.ToString().Length == 2 ? dt.Minute.ToString() : dt.Minute.ToString() + "0") + " " + sCaption, iHourMinetes(dt.Hour, dt.Minute).ToString() });
							dt = dt.AddMinutes(_iActvInterval);
						}
						el.SetAttribute("value", iHourMinetes(a.dtEnd.Hour, a.dtEnd.Minute).ToString());
					}
					catch { }
				}
			}
		}

		/// <summary>
		/// Passing false paints this form's own lines in their own colour instead of skipping them.
		/// </summary>
		private void LoadSchedualedActivities(DateTime a_dtStart, DateTime a_dtEnd) {
			bool bIgnoreThisOne = false;
			LoadSchedualedActivities(a_dtStart, a_dtEnd, bIgnoreThisOne);
		}

		/// <summary>
		/// Paints every booked row that overlaps the day, one cell per unit of quantity in each
		/// slot. It uses query 0 of the stored set, covering the start date to the next day.
		/// Failures are reported and logged, and the cursor is always restored.
		/// </summary>
		private void LoadSchedualedActivities(DateTime a_dtStart, DateTime a_dtEnd, bool bIgnoreThisOne) {
			try {
				Cursor = Cursors.WaitCursor;
				var sQuery = _mdb.SQLQuery("ActivityMgr");
				sQuery = sQuery.Split(Convert.ToChar("~"))[0];  //#define SQL_GetSchedualedActivities
				sQuery = sQuery.Replace("@bHeadOffice", _Token.bHeadOffice ? "1" : "0");
				sQuery = sQuery.Replace("@iItemId", _lstActivities.iItemId.ToString());
				sQuery = sQuery.Replace("@iAddsLineId", _lstActivities.iAddsLineId.ToString());
				sQuery = sQuery.Replace("@iExtraId", _lstActivities.iExtraId.ToString());
				sQuery = sQuery.Replace("@dtStart", a_dtStart.ToString("yyyy-MM-dd"));
				sQuery = sQuery.Replace("@dtEnd", a_dtStart.AddDays(1).ToString("yyyy-MM-dd"));
				_dsSchedualedActivities = _mdb.ds(sQuery);
				for (var i = 0; i < _dsSchedualedActivities.Tables[0].Rows.Count; i++) {
					var dr = _dsSchedualedActivities.Tables[0].Rows[i];
					DateTime ActivityLine_dtStart = Convert.ToDateTime(dr["dtStart"]);
					DateTime ActivityLine_dtEnd = Convert.ToDateTime(dr["dtEnd"]);
					// Walks the slots from the later of the two starts until the earlier of the
					// two ends. For example, 09:00 to 10:30 with a 30-minute interval marks 09:00,
					// 09:30 and 10:00.
					var dtStart = (a_dtStart < ActivityLine_dtStart ? ActivityLine_dtStart : a_dtStart);
					while (dtStart < (ActivityLine_dtEnd < a_dtEnd ? ActivityLine_dtEnd : a_dtEnd)) {
						var bThisOne = Convert.ToBoolean(dr["bThisOne"]);
						// Rows belonging to this form are skipped only when the caller asks to
						// ignore them, and the loop still advances one slot.
						if (bThisOne & bIgnoreThisOne) {
							dtStart = dtStart.AddMinutes(_iActvInterval);
							continue;
						}
						var iQty = Convert.ToInt16(dr["iQty"]);
						var iActivityId = Convert.ToInt16(dr["iActivityId"]);
						var iWorkerId = Convert.ToInt16(dr["iWorkerId"]);
						var iActivityItemId = Convert.ToInt16(dr["iActivityItemId"]);
						var iIndex = Convert.ToInt16(dr["iIndex"]);
						// Duplicate cells share the same slot id and differ in the last part. The
						// index is reset for each slot but carries over between units, so each
						// unit searches from where the previous one stopped.
						var iDupIndex = 0;
						bool bFirstEmptyCell;
						if (iQty > 0) {
							for (var j = 0; j < iQty; j++) {
								HtmlElement el;
								if (_eActvBooard_ViewType == eActvBooard_ViewType_t.ByRoom) {
									el = webBrowser1.Document.GetElementById(
										"Cell;"
										+ iActivityItemId.ToString() + ";"
										+ iActivityId.ToString() + ";"
										+ dtStart.Hour.ToString() + ";"
										+ dtStart.Minute.ToString() + ";"
										+ iDupIndex.ToString());
									if (el != null) {
										bFirstEmptyCell = false;
										// Skips cells already marked used. If the search runs past
										// the last cell, it restarts once from index 0. When every
										// cell is used, el ends as null and that unit is not
										// drawn.
										while ((el != null) && (el.GetAttribute("bUsed") == "1")) {
											iDupIndex++;
											el = webBrowser1.Document.GetElementById(
												"Cell;"
												+ iActivityItemId.ToString() + ";"
												+ iActivityId.ToString() + ";"
												+ dtStart.Hour.ToString() + ";"
												+ dtStart.Minute.ToString() + ";"
												+ iDupIndex.ToString());
											if ((el == null) && !bFirstEmptyCell) {
												iDupIndex = 0;
												bFirstEmptyCell = true;
												el = webBrowser1.Document.GetElementById(
													"Cell;"
													+ iActivityItemId.ToString() + ";"
													+ iActivityId.ToString() + ";"
													+ dtStart.Hour.ToString() + ";"
													+ dtStart.Minute.ToString() + ";"
													+ iDupIndex.ToString());
											}
										}
										if (el != null) {
											// Cells for this form's own rows get a tooltip with
											// the 1-based line number. The bUsed, iIndex and
											// bThisOne attributes are what later searches and
											// handlers read.
											if (bThisOne) {
												el.Style = "background-color:" + sColorThisOne;
												el.SetAttribute("title", _Token.Dictionary.Translate("Line Id") + ": " + (iIndex + 1).ToString());
											}
											else {
												el.Style = "background-color:" + sColorBlock;
											}
											el.SetAttribute("bUsed", "1");
											el.SetAttribute("iIndex", iIndex.ToString());
											el.SetAttribute("bThisOne", bThisOne ? "1" : "0");
										}
									}
								}
								else if(iWorkerId > 0) {
									el = webBrowser1.Document.GetElementById(
										"Cell;"
										+ _Token.iParentItemId.ToString() + ";"
										+ iWorkerId.ToString() + ";"
										+ dtStart.Hour.ToString() + ";"
										+ dtStart.Minute.ToString() + ";"
										+ iDupIndex.ToString());
									if (el != null) {
										bFirstEmptyCell = false;
										while ((el != null) && (el.GetAttribute("bUsed") == "1")) {
											iDupIndex++;
											el = webBrowser1.Document.GetElementById(
												"Cell;"
												+ _Token.iParentItemId.ToString() + ";"
												+ iWorkerId.ToString() + ";"
												+ dtStart.Hour.ToString() + ";"
												+ dtStart.Minute.ToString() + ";"
												+ iDupIndex.ToString());
											if ((el == null) && !bFirstEmptyCell) {
												iDupIndex = 0;
												bFirstEmptyCell = true;
												el = webBrowser1.Document.GetElementById(
													"Cell;"
													+ _Token.iParentItemId.ToString() + ";"
													+ iWorkerId.ToString() + ";"
													+ dtStart.Hour.ToString() + ";"
													+ dtStart.Minute.ToString() + ";"
													+ iDupIndex.ToString());
											}
										}
										if (el != null) {
											if (bThisOne) {
												el.Style = "background-color:" + sColorThisOne;
												el.SetAttribute("title", _Token.Dictionary.Translate("Line Id") + ": " + (iIndex + 1).ToString());
											}
											else {
												el.Style = "background-color:" + sColorBlock;
											}
											el.SetAttribute("bUsed", "1");
											el.SetAttribute("iIndex", iIndex.ToString());
											el.SetAttribute("bThisOne", bThisOne ? "1" : "0");
										}
									}
								}
							}
						}
						dtStart = dtStart.AddMinutes(_iActvInterval);
					}
				}
			}
			catch (Exception ex) {
				CMsg.Show(_Token, "Error!", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				CLogger.LogErr("LoadSchedualedActivities", ex);
			}
			finally {
				Cursor = Cursors.Default;
			}
		}
		#endregion
	}
}
