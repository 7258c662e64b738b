/*
 * Shows a dialog where the user picks, for each meal date, how many adults and children attend and
 * which seat, with the rows drawn as HTML in an embedded WebBrowser. The constructor parses the
 * meal-timing string into _lstMealsTiming. On load the form restores its saved bounds and injects
 * an empty page whose script calls are rerouted to window.external. When that page finishes
 * loading, LoadBoard turns the list into XML, transforms it with an XSL file and fills the
 * dropdowns through the page's AddOption script. Page buttons call the public bt_Click, which
 * toggles rows, rebuilds the board for a new start date, or writes the chosen values back into the
 * list and closes with OK.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Xsl;

namespace GarbeZa.Forms {
    /// <summary>
    /// ComVisible is needed because the form itself is the browser's ObjectForScripting, which is
    /// how page script reaches bt_Click through window.external.
    /// </summary>
    [ComVisible(true), PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    public class MealsTimingSet : Form {

        #region Private variables

        /// <summary>
        /// In editing mode LoadBoard locks the row checkboxes and runs the chk handling for rows
        /// that start empty.
        /// </summary>
        private EldeTro.FormResMode_t _frmResMode = EldeTro.FormResMode_t.None;
        private EZMisc.CInfoToken _Token;
        private EZdb.CMdb _mdb;
        /// <summary>
        /// Parsed meal lines. Each item is cast to GalvaRix.CMealTimingLine when read. btUpdate
        /// changes the items in place, and a date change replaces the whole list with a fresh
        /// parse.
        /// </summary>
        private List<EldeTro.BCMealTimingLine> _lstMealsTiming;
        /// <summary>
        /// Head counts from the caller. They bound each row's dropdown options and are written into
        /// every XML line.
        /// </summary>
        private short _iAdults;
        private short _iChilds;
        /// <summary>
        /// When true, no numeric options are added to the adult and child dropdowns, and the XML
        /// carries bResExtra as 1. Set it before the page finishes loading, because LoadBoard reads
        /// it then.
        /// </summary>
        private Boolean _bResExtra = false;
        /// <summary>
        /// Seat vacancy keyed by meal date, fetched once for the whole date range while the board
        /// is built. It is reset to null on a date change so the next LoadBoard queries again.
        /// </summary>
        private Dictionary<DateTime, List<GalvaRix.Reaturante_Seats.CResturante_Seat>> _Seats = null;
        private int _iAddsLineId;
        private int _iOrderId;
        private int _iReservationsLineId;

        /// <summary>
        /// Kept so the list can be parsed again from a different start date in btDate.
        /// </summary>
        private string _sMealsTiming;
        /// <summary>
        /// A package line keeps the checkboxes and both count dropdowns disabled.
        /// </summary>
        private Boolean _bIsPackageLine;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.WebBrowser webBrowser1;

        #endregion

        /// <summary>
        /// InitializeComponent runs first so webBrowser1 exists before Load fires. The list is
        /// parsed starting at dtStart.
        /// </summary>
        public MealsTimingSet(EZMisc.CInfoToken a_Token, EZdb.CMdb a_mdb, EldeTro.FormResMode_t a_frmResMode, Boolean a_bIsPackageLine, int a_iAddsLineId, int a_iOrderId, int a_iReservationsLineId, DateTime dtStart, string a_sMealsTiming, short a_iAdults, short a_iChilds) {
            InitializeComponent();
            _Token = a_Token;
            _mdb = a_mdb;
            _iAdults = a_iAdults;
            _iChilds = a_iChilds;
            _frmResMode = a_frmResMode;
            _iAddsLineId = a_iAddsLineId;
            _iOrderId = a_iOrderId;
            _iReservationsLineId = a_iReservationsLineId;
            _sMealsTiming = a_sMealsTiming;
            _bIsPackageLine = a_bIsPackageLine;
            _lstMealsTiming = GarbeZa.CMisc.lstMealsTiming_FromString(_Token.iItemId, _iAddsLineId, dtStart, _sMealsTiming);
        }

        #region Public Properties

        /// <summary>
        /// Returns the live list. After OK the caller sees the counts and seats written by
        /// btUpdate; after a date change it sees the newly parsed list.
        /// </summary>
        public List<EldeTro.BCMealTimingLine> lstMealsTiming {
            get {
                return _lstMealsTiming;
            }
        }

        /// <summary>
        /// Write-only flag that LoadBoard and GetXml consult.
        /// </summary>
        public Boolean bResExtra {
            set {
                _bResExtra = value;
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Sets up the browser bridge, the title, the bounds and the empty page. The rows
        /// themselves are added later in LoadBoard.
        /// </summary>
        private void MealsTimingSet_Load(object sender, EventArgs e) {

            webBrowser1.ObjectForScripting = this;
            this.Text = _mdb.Translate(this.Name, _Token.eLang);

            try {
                // The saved value is width,height,left,top. For example "600,400,100,50" gives
                // Width 600, Height 400, Left 100 and Top 50. A missing or malformed part throws,
                // and the empty catch keeps the designer bounds.
                string[] sParts = _mdb.GetParam(this.Name + "Size").Split((Convert.ToChar(",")));
                this.Height = Convert.ToInt32( sParts[1]);
                this.Width = Convert.ToInt32(sParts[0]);
                this.Left = Convert.ToInt32(sParts[2]);
                this.Top = Convert.ToInt32(sParts[3]);
            } catch { }

            // The height set just above is replaced here: 30 pixels per row on a base of 174. For
            // example, 5 rows give 5*30+174 = 324. More than 14 rows fix the height at 544.
            if (_lstMealsTiming.Count > 14) {
                Height = 544;
            } else {
                Height = _lstMealsTiming.Count * 30 + 174;
            }
            string sHtml = CalvoNix.CWasMisc.InnerHTML("EmptyPage.htm", _mdb, _Token, _Token.eLang);
            sHtml = sHtml.Replace("Css\\", _Token.sCssDir);
            // Hebrew uses Hotel.css. Other languages use Hotel_<iLang>.css, e.g. iLang 2 gives
            // Hotel_2.css.
            sHtml = sHtml.Replace("Default.css", _Token.eLang == EldeTro.eLang_t.Heb ? "Hotel.css" : "Hotel_" + _Token.iLang.ToString() + ".css");
            sHtml = sHtml.Replace("Images\\", _Token.sImagesDir);
            sHtml = sHtml.Replace("Images/", _Token.sImagesDir);
            // Prefixing the handler names with window.external sends clicks in the page to this
            // form's public bt_Click through ObjectForScripting.
            sHtml = sHtml.Replace("bt_Click(", "window.external.bt_Click(");
            sHtml = sHtml.Replace("On_Blur(", "window.external.On_Blur(");
            sHtml = sHtml.Replace("On_Activate", "window.external.On_Activate");

            // DocumentText loads asynchronously and LoadBoard needs the parsed DOM, so the board
            // is built from DocumentCompleted and not here.
            webBrowser1.DocumentText = sHtml;
            webBrowser1.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(webBrowser1_DocumentCompleted);
        }

        /// <summary>
        /// Every completed load rebuilds the board from the current list.
        /// </summary>
        private void webBrowser1_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e) {
            LoadBoard();
        }

        /// <summary>
        /// Fills the Content element with the XSL output, then handles each row by element ids of
        /// the form name;n, where n is the row position written as iIndex in the XML. Each id
        /// looked up must exist in the output. The list must not be empty, because the seat query
        /// reads its first and last items.
        /// </summary>
        private void LoadBoard() {
            HtmlElement GueastHtmlElement;
            string Content;
            string sMealsTimingSetXyslPath = "";

            string sHtml = "";
            System.IO.StringWriter oStringWriter = new System.IO.StringWriter(new System.Text.StringBuilder());

            XmlDataDocument xmldoc = new XmlDataDocument();
            Content = GetXml();
            // The XSL path is resolved for the token's language.
            sMealsTimingSetXyslPath = CalvoNix.XslFactory.XmlXslPath(_Token, _mdb, _Token.eLang, "MealsTimingSet.xsl");

            xmldoc.LoadXml(Content);


            XslCompiledTransform xslt = new XslCompiledTransform();
            xslt.Load(sMealsTimingSetXyslPath);
            xslt.Transform(xmldoc, null, oStringWriter);
            sHtml = oStringWriter.ToString();
            GueastHtmlElement = webBrowser1.Document.GetElementById("Content");
            // The bare word Images is replaced wherever it occurs in the output, not only in
            // paths.
            sHtml = sHtml.Replace("Images", _Token.sImagesDir);
            sHtml = sHtml.Replace("bt_Click(", "window.external.bt_Click(");

            GueastHtmlElement.InnerHtml = sHtml;


            for (int a = 0; a < _lstMealsTiming.Count; a++) {
                GalvaRix.CMealTimingLine oMealTiming = (GalvaRix.CMealTimingLine)_lstMealsTiming[a];
                // A row with zero adults and children starts unchecked with both dropdowns
                // disabled. The options run from 0 to the form's head count, and that count is
                // preselected. For example, _iAdults 2 gives options 0, 1, 2 with 2 selected.
                if (oMealTiming.iAdults + oMealTiming.iChilds == 0) {
                    GueastHtmlElement = webBrowser1.Document.GetElementById("chk;" + a.ToString());
                    GueastHtmlElement.SetAttribute("checked", "");

                    GueastHtmlElement = webBrowser1.Document.GetElementById("ddliAdults;" + a.ToString());
                    for (int i = 0; !_bResExtra && i <= _iAdults; i++) {
                        webBrowser1.Document.InvokeScript("AddOption", new string[] { GueastHtmlElement.Id.ToString(), i.ToString(), i.ToString() });

                    }

                    // An _iAdults of 99 preselects 0 instead of the head count.
                    if (_iAdults == 99) {
                        GueastHtmlElement.SetAttribute("value", "0");
                    } else {
                        GueastHtmlElement.SetAttribute("value", _iAdults.ToString());
                    }
                    GueastHtmlElement.SetAttribute("disabled", "disabled");


                    GueastHtmlElement = webBrowser1.Document.GetElementById("ddliChilds;" + a.ToString());
                    for (int i = 0; !_bResExtra && i <= _iChilds; i++) {

                        webBrowser1.Document.InvokeScript("AddOption", new string[] { GueastHtmlElement.Id.ToString(), i.ToString(), i.ToString() });
                    }

                    if (_iAdults == 99) {
                        GueastHtmlElement.SetAttribute("value", "0");
                    } else {
                        GueastHtmlElement.SetAttribute("value", _iChilds.ToString());
                    }
                    GueastHtmlElement.SetAttribute("disabled", "disabled");
                } else {
                    // A row with stored counts offers options up to the larger of the form's count
                    // and its own. A stored value above the current head count therefore stays
                    // selectable: _iAdults 2 and a stored 4 give options 0 to 4 with 4 selected.
                    GueastHtmlElement = webBrowser1.Document.GetElementById("ddliAdults;" + a.ToString());
                    short iMaxValue = _iAdults;
                    if (oMealTiming.iAdults > iMaxValue) {
                        iMaxValue = oMealTiming.iAdults;

                    }

                    for (short i = 0; !_bResExtra && i <= iMaxValue; i++) {
                        webBrowser1.Document.InvokeScript("AddOption", new string[] { GueastHtmlElement.Id.ToString(), i.ToString(), i.ToString() });

                    }

                    GueastHtmlElement.SetAttribute("value", oMealTiming.iAdults.ToString());

                    GueastHtmlElement = webBrowser1.Document.GetElementById("ddliChilds;" + a.ToString());
                    iMaxValue = _iChilds;
                    if (oMealTiming.iChilds > iMaxValue) {
                        iMaxValue = oMealTiming.iChilds;
                    }
                    for (short i = 0; !_bResExtra && i <= iMaxValue; i++) {

                        webBrowser1.Document.InvokeScript("AddOption", new string[] { GueastHtmlElement.Id.ToString(), i.ToString(), i.ToString() });
                    }

                    GueastHtmlElement.SetAttribute("value", oMealTiming.iChilds.ToString());
                }


                // In editing mode an empty row is checked and passed through bt_Click, which
                // enables its three dropdowns. The checkbox itself is disabled in the next step.
                if (_frmResMode == EldeTro.FormResMode_t.FrmResModeType_Editing && oMealTiming.iAdults + oMealTiming.iChilds == 0) {

                    GueastHtmlElement = webBrowser1.Document.GetElementById("chk;" + a.ToString());
                    GueastHtmlElement.SetAttribute("checked", "checked");
                    this.bt_Click("chk;" + a.ToString());
                }

                // Editing mode and package lines lock every row checkbox and chkAll. In editing
                // mode without a package line, clearing disabled enables the row's date button.
                if (_frmResMode == EldeTro.FormResMode_t.FrmResModeType_Editing || _bIsPackageLine) {


                    GueastHtmlElement = webBrowser1.Document.GetElementById("chk;" + a.ToString());
                    GueastHtmlElement.SetAttribute("disabled", "disabled");
                    GueastHtmlElement = webBrowser1.Document.GetElementById("chkAll");
                    GueastHtmlElement.SetAttribute("disabled", "disabled");
                    if (!_bIsPackageLine) {
                        GueastHtmlElement = webBrowser1.Document.GetElementById("btDate;" + a.ToString());
                        GueastHtmlElement.SetAttribute("disabled", "");
                    }
                }

                // A package line also keeps both count dropdowns disabled, whatever the checkbox
                // handling did.
                if (_bIsPackageLine) {
                    GueastHtmlElement = webBrowser1.Document.GetElementById("ddliAdults;" + a.ToString());
                    GueastHtmlElement.SetAttribute("disabled", "disabled");
                    GueastHtmlElement = webBrowser1.Document.GetElementById("ddliChilds;" + a.ToString());
                    GueastHtmlElement.SetAttribute("disabled", "disabled");
                    GueastHtmlElement.SetAttribute("disabled", "disabled");
                    GueastHtmlElement.SetAttribute("disabled", "disabled");

                }

                // Vacancy is queried only on the first pass. The range runs from the first row's
                // date to the last row's date, using the first row's extra type and add-line id.
                if (_Seats == null) {
                    GalvaRix.Reaturante_Seats.CResturante_Seats oSeats = new GalvaRix.Reaturante_Seats.CResturante_Seats(new EZdb.CDBInterface(_mdb));
                    DateTime dtStart = _lstMealsTiming[0].dtDate;
                    DateTime dtEnd = _lstMealsTiming[_lstMealsTiming.Count - 1].dtDate;
                    _Seats = oSeats.GetSeatsVacancy_ByDate(_Token.iItemId, _lstMealsTiming[0].eExtraType, dtStart, dtEnd, _lstMealsTiming[0].iAddsLineId, _iOrderId, _iReservationsLineId);
                }

                GueastHtmlElement = webBrowser1.Document.GetElementById("ddliSeat;" + a.ToString());
                // Each seat dropdown starts with a --- option of value 0, which btUpdate stores
                // when no seat is picked.
                webBrowser1.Document.InvokeScript("AddOption", new string[] { GueastHtmlElement.Id.ToString(), "---", "0" });
                // Seats are listed only when the date has vacancy data and bit 1024 of the license
                // type is set; otherwise the dropdown is disabled. Each option text is sStartTime
                // - iOcc/iMaxQty, and its value is the seat's iIndex.
                if (_Seats.ContainsKey(oMealTiming.dtDate) && (_Token.Item.iLicenseType & 1024) > 0) {
                    foreach (GalvaRix.Reaturante_Seats.CResturante_Seat oSeat in _Seats[oMealTiming.dtDate]) {
                        webBrowser1.Document.InvokeScript("AddOption", new string[] { GueastHtmlElement.Id.ToString(), string.Format("{0} - {1}/{2}", oSeat.sStartTime, oSeat.iOcc, oSeat.iMaxQty), oSeat.iIndex.ToString() });
                        // The stored seat is set again after each added option, so it takes hold
                        // as soon as its option exists.
                        GueastHtmlElement.SetAttribute("value", oMealTiming.iSeat.ToString());
                    }

                } else {
                    GueastHtmlElement.SetAttribute("disabled", "disabled");
                }




            }


        }

        /// <summary>
        /// Called from page script with an element id. The id is split on ; into a name and, for
        /// row controls, a row index.
        /// </summary>
        public void bt_Click(string sId) {
            HtmlElement GueastHtmlElement;
            string[] sParts = sId.Split((Convert.ToChar(";")));
            switch (sParts[0]) {
                // Applies chkAll's state to chk;0, chk;1 and so on, running the chk handling for
                // each so the dropdowns follow. A checkbox counts as checked when its attribute
                // equals true.ToString(), that is "True".
                case "chkAll": {
                        GueastHtmlElement = webBrowser1.Document.GetElementById("chkAll");
                        Boolean bChecked = GueastHtmlElement.GetAttribute("checked") == true.ToString();
                        GueastHtmlElement = webBrowser1.Document.GetElementById("chk;0");
                        // The loop continues while the last lookup found an element, so it stops
                        // at the first missing index. The lookup of chk;0 only lets the loop
                        // start.
                        for (int i = 0; GueastHtmlElement != null; i++) {
                            GueastHtmlElement = webBrowser1.Document.GetElementById("chk;" + i.ToString());
                            if (GueastHtmlElement != null) {
                                if (bChecked) {
                                    GueastHtmlElement.SetAttribute("checked", "checked");
                                } else {
                                    GueastHtmlElement.SetAttribute("checked", "");
                                }
                                bt_Click("chk;" + i.ToString());
                            }
                        }
                        break;
                    }
                // A checked row enables its adult, child and seat dropdowns by clearing disabled;
                // an unchecked row disables them. Selected values are left unchanged.
                case "chk": {
                        int a = Convert.ToInt32(sParts[1]);
                        GueastHtmlElement = webBrowser1.Document.GetElementById("chk;" + a.ToString());

                        if (GueastHtmlElement.GetAttribute("checked") == true.ToString()) {


                            GueastHtmlElement = webBrowser1.Document.GetElementById("ddliAdults;" + a.ToString());
                            GueastHtmlElement.SetAttribute("disabled", "");

                            GueastHtmlElement = webBrowser1.Document.GetElementById("ddliChilds;" + a.ToString());
                            GueastHtmlElement.SetAttribute("disabled", "");

                            GueastHtmlElement = webBrowser1.Document.GetElementById("ddliSeat;" + a.ToString());


                            GueastHtmlElement.SetAttribute("disabled", "");
                        } else {

                            GueastHtmlElement = webBrowser1.Document.GetElementById("ddliAdults;" + a.ToString());
                            GueastHtmlElement.SetAttribute("disabled", "disabled");
                            GueastHtmlElement = webBrowser1.Document.GetElementById("ddliChilds;" + a.ToString());
                            GueastHtmlElement.SetAttribute("disabled", "disabled");

                            GueastHtmlElement = webBrowser1.Document.GetElementById("ddliSeat;" + a.ToString());
                            GueastHtmlElement.SetAttribute("disabled", "disabled");

                        }

                        break;
                    }
                // Opens a calendar 20 pixels up and left of the mouse pointer, or at 200,200 if
                // the pointer can't be read. It is seeded from the row's date label, or from today
                // if the label won't parse.
                case "btDate": {
                        int a = Convert.ToInt32(sParts[1]);
                        int x;
                        int y;
                        try {
                            this.Cursor = new Cursor(Cursor.Current.Handle);
                            Point oPoint = Cursor.Position;
                            x = oPoint.X - 20;
                            y = oPoint.Y - 20;

                        } catch {
                            x = y = 200;
                        }
                        CalvoNix.frmCalendar1 oCalendarForm = new CalvoNix.frmCalendar1(_Token, _mdb, x, y);
                        GueastHtmlElement = webBrowser1.Document.GetElementById("lblDate;" + a.ToString());
                        DateTime dtSelected = DateTime.Today;
                        try {
                            dtSelected = Convert.ToDateTime(GueastHtmlElement.InnerHtml);
                        } catch {
                        }
                        try {
                            oCalendarForm.dt = dtSelected;
                        } catch {
                            oCalendarForm.dt = DateTime.Today;
                        }
                        // Dates up to ten years before now can be picked.
                        oCalendarForm.MinDt = EldeTro.dt.Now().AddYears(-10); ;
                        oCalendarForm.ShowDialog(this);
                        // On OK the whole list is parsed again from the original string starting
                        // at the picked date. The cleared seat cache and LoadBoard then redraw
                        // every row, so choices made in the page so far are replaced.
                        if (oCalendarForm.DialogResult == DialogResult.OK) {

                            _lstMealsTiming = GarbeZa.CMisc.lstMealsTiming_FromString(_Token.iItemId, _iAddsLineId, oCalendarForm.dt, _sMealsTiming);

                            GueastHtmlElement = webBrowser1.Document.GetElementById("lblDate;" + a.ToString());
                            GueastHtmlElement.InnerHtml = oCalendarForm.dt.ToShortDateString();
                            GueastHtmlElement = webBrowser1.Document.GetElementById("lblWeekDay;" + a.ToString());
                            GueastHtmlElement.InnerHtml = oCalendarForm.dt.DayOfWeek.ToString();
                            _Seats = null;
                            LoadBoard();
                        }
                        break;
                    }
                // Setting DialogResult closes the modal dialog without touching the list.
                case "btCancel": {
                        DialogResult = DialogResult.Cancel;
                        break;
                    }

                // Copies each row back into its list item. A checked row takes its dropdown
                // values, with a blank count read as 0, and its seat. An unchecked row gets zero
                // adults and children, and its seat is left as it was. OK then closes the dialog.
                case "btUpdate": {
                        Cursor = Cursors.WaitCursor;



                        Cursor = Cursors.Default;
                        for (int a = 0; a < _lstMealsTiming.Count; a++) {
                            GalvaRix.CMealTimingLine oMealTiming = (GalvaRix.CMealTimingLine)_lstMealsTiming[a];
                            GueastHtmlElement = webBrowser1.Document.GetElementById("chk;" + a.ToString());
                            if (GueastHtmlElement.GetAttribute("checked") == true.ToString()) {
                                GueastHtmlElement = webBrowser1.Document.GetElementById("ddliAdults;" + a.ToString());
                                if (GueastHtmlElement.GetAttribute("value").Length == 0) {
                                    oMealTiming.iAdults = 0;
                                } else {
                                    oMealTiming.iAdults = Convert.ToInt16(GueastHtmlElement.GetAttribute("value"));
                                }
                                GueastHtmlElement = webBrowser1.Document.GetElementById("ddliChilds;" + a.ToString());
                                if (GueastHtmlElement.GetAttribute("value").Length == 0) {
                                    oMealTiming.iChilds = 0;
                                } else {
                                    oMealTiming.iChilds = Convert.ToInt16(GueastHtmlElement.GetAttribute("value"));
                                }

                                GueastHtmlElement = webBrowser1.Document.GetElementById("ddliSeat;" + a.ToString());
                                // The --- option stores 0 here.
                                oMealTiming.iSeat = Convert.ToInt16(GueastHtmlElement.GetAttribute("value"));
                            } else {
                                oMealTiming.iAdults = 0;
                                oMealTiming.iChilds = 0;
                            }
                        }
                        DialogResult = DialogResult.OK;
                        break;
                    }



                default:
                    break;

            }
        }

        /// <summary>
        /// Saves width,height,left,top in the order Load reads it back, each time a move or resize
        /// ends.
        /// </summary>
        private void MealsTimingSet_ResizeEnd(object sender, EventArgs e) {
            _mdb.SetParam(this.Name + "Size", this.Width.ToString() + "," + this.Height.ToString() + "," + this.Left.ToString() + "," + this.Top.ToString());
        }

        #region XSL Creation
        /// <summary>
        /// Builds the XML that the XSL renders: a bResExtra flag, then one Line per row with its
        /// position, short date and weekday letter. Each line carries the form's head counts rather
        /// than the row's stored counts, which LoadBoard applies later through the dropdowns.
        /// </summary>
        private String GetXml() {
            StringBuilder projSb = new StringBuilder();
            projSb.Append("<NewDataSet>");
            projSb.Append("<bResExtra>" + (_bResExtra ? "1" : "0") + "</bResExtra>");
            for (int a = 0; a < _lstMealsTiming.Count; a++) {
                GalvaRix.CMealTimingLine oMealTiming = (GalvaRix.CMealTimingLine)_lstMealsTiming[a];
                projSb.Append("<Line>");

                projSb.Append("<iIndex>" + a.ToString() + "</iIndex>");

                projSb.Append("<dtDate>" + oMealTiming.dtDate.ToShortDateString() + "</dtDate>");

                projSb.Append("<sDay>");
                // The weekday is always written as one Hebrew letter, whatever the token's
                // language.
                switch (oMealTiming.dtDate.DayOfWeek) {
                    case DayOfWeek.Sunday:
                        projSb.Append("א");
                        break;
                    case DayOfWeek.Monday:
                        projSb.Append("ב");
                        break;
                    case DayOfWeek.Tuesday:
                        projSb.Append("ג");
                        break;
                    case DayOfWeek.Wednesday:
                        projSb.Append("ד");
                        break;
                    case DayOfWeek.Thursday:
                        projSb.Append("ה");
                        break;
                    case DayOfWeek.Friday:
                        projSb.Append("ו");
                        break;
                    case DayOfWeek.Saturday:
                        projSb.Append("ש");
                        break;
                }
                projSb.Append("</sDay>");


                projSb.Append("<iAdults>" + _iAdults.ToString() + "</iAdults>");

                projSb.Append("<iChilds>" + _iChilds.ToString() + "</iChilds>");
                projSb.Append("</Line>");
            }

            projSb.Append("</NewDataSet>");

            return projSb.ToString();
        }

        #endregion


        #endregion

        /// <summary>
        /// Disposes the designer components along with the form.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: the browser fills the form, the form is right-to-left, and Load and
        /// ResizeEnd are wired to the handlers above.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MealsTimingSet));
            this.webBrowser1 = new System.Windows.Forms.WebBrowser();
            this.SuspendLayout();
            // 
            // webBrowser1
            // 
            this.webBrowser1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webBrowser1.Location = new System.Drawing.Point(0, 0);
            this.webBrowser1.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowser1.Name = "webBrowser1";
            this.webBrowser1.Size = new System.Drawing.Size(292, 266);
            this.webBrowser1.TabIndex = 0;
            // 
            // MealsTimingSet
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(292, 266);
            this.Controls.Add(this.webBrowser1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MealsTimingSet";
            this.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.Text = "MealsTimingSet";
            this.Load += new System.EventHandler(this.MealsTimingSet_Load);
            this.ResizeEnd += new System.EventHandler(this.MealsTimingSet_ResizeEnd);
            this.ResumeLayout(false);
        }
    }
}
