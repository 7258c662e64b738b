/*
 * A dialog where the user picks one seating for each of three meals, for every room of a booking,
 * using HTML shown in a WebBrowser. On Load it writes a shell page whose handler calls are
 * redirected to window.external, which is this form. When the document completes, LoadBoard
 * fetches seating settings and vacancies, runs GetXml output through an XSL file, and fills one
 * drop-down per room and meal, plus shared ones when there are several rooms. A change in a
 * drop-down calls ddl_Change, which copies a shared choice to every room and recomputes totals.
 * The sSeats getter then reads the choices back from the page.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Xsl;
using EZdb;
using EZMisc;
using CalvoNix;
using EldeTro;
using GalvaRix.Reaturante_Seats;
using RalteRia.Data.Entity;
using RalteRia.Data.Types;

namespace GarbeZa.Forms {
    /// <summary>
    /// ComVisible is needed for the form to serve as WebBrowser.ObjectForScripting, so page script
    /// can reach the public ddl_Change and bt_Click.
    /// </summary>
    [ComVisible(true), PermissionSet( SecurityAction.Demand, Name="FullTrust")]

    public class BoardBaseSeats : System.Windows.Forms.Form
    {
        private CInfoToken _Token;
        private CMdb _mdb;
        /// <summary>
        /// Vacancy list per meal, built once in LoadBoard. A meal gets an entry only if the board
        /// plan offers it and its settings have more than one seating, and ContainsKey on this map
        /// decides whether that meal's drop-downs are filled or disabled.
        /// </summary>
        private Dictionary<eExtraType_t, List<CResturante_Seat>> _Seats;
        private Dictionary<eExtraType_t, CResturante_Seat_Settings> _Seat_Settings;
        private short _iItemId;
        private int _iOrderId;
        private int _iReservationsLineId;
        private DateTime _dtStart, _dtEnd;
        /// <summary>
        /// Shared seat choice per meal. It is set by the sSeats setter before the page loads and
        /// overwritten with the first room's values whenever the sSeats getter runs.
        /// </summary>
        private short _iSeat_1;
        private short _iSeat_2;
        private short _iSeat_3;
        private EldeTro.eBoardBase_t _eBoardBase;
        private List<CRoomSeats> _Rooms;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.WebBrowser webBrowser1;

        public BoardBaseSeats( CInfoToken a_Token, CMdb a_mdb, short a_iItemId, int a_iOrderId, DateTime a_dtStart, DateTime a_dtEnd, EldeTro.eBoardBase_t a_eBoardBase, List<CRoomSeats> a_Rooms )
        {
            InitializeComponent ();

            _Token = a_Token;
            _mdb = a_mdb;
            this._iItemId = a_iItemId;
            this._iOrderId = a_iOrderId;
            this._dtStart = a_dtStart;
            this._dtEnd = a_dtEnd;
            this._eBoardBase = a_eBoardBase;
            this._Rooms = a_Rooms;
        }

        /// <summary>
        /// Sum of adults over all rooms, used only for the summary line in GetXml.
        /// </summary>
        int _iAdults
        {
            get
            {
                int iAdults = 0;

                foreach (var room in _Rooms)
                    iAdults += room.iAdults;
            
                return iAdults;
            }
        }

        int _iChilds
        {
            get
            {
                int iChilds = 0;

                foreach (var room in _Rooms)
                    iChilds += room.iChilds;

                return iChilds;
            }
        }

        /// <summary>
        /// Reads drop-down "ddliSeat_{room};{meal}" for each room and meal 1 to 3, so the page must
        /// be loaded. If every room matches the first, it returns one "a;b;c"; otherwise it joins
        /// all rooms with "~". For example, rooms 2;0;1 and 2;0;3 give "2;0;1~2;0;3", while two
        /// rooms of 2;0;1 give "2;0;1". Side effect: the _iSeat fields are overwritten.
        /// </summary>
        public string sSeats
        {
            get
            {
                bool bSameUpdate = true;

                string sSeatsRooms = "";

                for ( int i = 0; i < _Rooms.Count; i++ )
                {
                    int iSeat_1 = 0;
                    int iSeat_2 = 0;
                    int iSeat_3 = 0;

                    HtmlElement ddl;

                    for (int j = 1; j < 4; j++)
                    {
                        // Every room drop-down gets a "---" option with value "0" before anything
                        // else, so even a disabled list reads as 0.
                        ddl = webBrowser1.Document.GetElementById("ddliSeat_" + i + ";" + j);
                        switch (j)
                        {
                            case 1: iSeat_1 = Convert.ToInt32(ddl.GetAttribute("value")); break;
                            case 2: iSeat_2 = Convert.ToInt32(ddl.GetAttribute("value")); break;
                            case 3: iSeat_3 = Convert.ToInt32(ddl.GetAttribute("value")); break;
                        }
                    }

                    if (i == 0)
                    {
                        _iSeat_1 = (short)iSeat_1;
                        _iSeat_2 = (short)iSeat_2;
                        _iSeat_3 = (short)iSeat_3;
                    }

                    // Room 0 always matches here, because the fields were just copied from it.
                    if (iSeat_1 != _iSeat_1 || iSeat_2 != _iSeat_2 || iSeat_3 != _iSeat_3)
                        bSameUpdate = false;

                    sSeatsRooms += (sSeatsRooms.Length == 0 ? "" : "~") + string.Format("{0};{1};{2}", iSeat_1, iSeat_2, iSeat_3);
                }

                if (bSameUpdate)
                    return string.Format("{0};{1};{2}", _iSeat_1, _iSeat_2, _iSeat_3);
                else
                    return sSeatsRooms;

            }
            
            // Expects "a;b;c". If any part is missing or not a short, all three fields are reset
            // to 0. For example, "1;2;3~4;5;6" splits its third part as "3~4", so every field
            // becomes 0. Parts after the third are ignored.
            set
            {
                string[] arrSeats = value.Split(Convert.ToChar(";"));

                try
                {
                    _iSeat_1 = Convert.ToInt16(arrSeats[0]);
                    _iSeat_2 = Convert.ToInt16(arrSeats[1]);
                    _iSeat_3 = Convert.ToInt16(arrSeats[2]);
                } 
                catch 
                {
                    _iSeat_1 = _iSeat_2 = _iSeat_3 = 0;
                }

            }
        }

        /// <summary>
        /// Reads the shared drop-down "ddliSeat;{n}". A missing element or non-numeric value is
        /// caught inside the try and gives 0.
        /// </summary>
        private int GetSeat(int iIndex )
        {
            HtmlElement ddl;

            ddl = webBrowser1.Document.GetElementById("ddliSeat;" + iIndex);
            try
            {
                return Convert.ToInt32(ddl.GetAttribute("value"));
            } 
            catch { }

            return 0;
        }

        private void BoardBaseSeats_Load(object sender, EventArgs e)
        {
            // Set before the document loads so that the window.external calls in the page reach
            // this form.
            webBrowser1.ObjectForScripting = this;

            Text = _mdb.Translate(Name, _Token.eLang);

            try
            {
                // The saved text is "Width,Height,Left,Top", as written by ResizeEnd. With a
                // single room the height is fixed at 467. On a parse failure, values already
                // assigned stay and the rest keep their current size.
                string sSize = _mdb.GetParam( Name + "Size" );
                string[] arrSize = sSize.Split(Convert.ToChar(","));
                Height = _Rooms.Count == 1 ? 467 : Convert.ToInt32(arrSize[1]);
                Width = Convert.ToInt32(arrSize[0]);
                Left = Convert.ToInt32(arrSize[2]);
                Top = Convert.ToInt32(arrSize[3]);
            } 
            catch { }

            string sHTML = CWasMisc.InnerHTML("EmptyPage.htm", _mdb, _Token, _Token.eLang);

            sHTML = sHTML.Replace("Css\\", _Token.sCssDir);
            // Hebrew uses Hotel.css; any other language uses Hotel_{iLang}.css.
            sHTML = sHTML.Replace("Default.css", _Token.eLang == eLang_t.Heb ? "Hotel.css" : "Hotel_" + _Token.iLang + ".css");
            sHTML = sHTML.Replace("Images\\", _Token.sImagesDir);
            sHTML = sHTML.Replace("Images/", _Token.sImagesDir);

            // Prefixes handler names so inline script calls the form's public methods; On_Activate
            // is replaced without a parenthesis.
            sHTML = sHTML.Replace("bt_Click(", "window.external.bt_Click(");
            sHTML = sHTML.Replace("On_Blur(", "window.external.On_Blur(");
            sHTML = sHTML.Replace("On_Activate", "window.external.On_Activate");
            sHTML = sHTML.Replace("ddl_Change(", "window.external.ddl_Change(");

            webBrowser1.DocumentText = sHTML;

            // Attached after DocumentText is set; every completed load runs LoadBoard again.
            webBrowser1.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(WebBrowser1_DocumentCompleted);
        }


        private void WebBrowser1_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            LoadBoard();
        }

        private void LoadBoard()
        {
            // Settings and vacancies are fetched only once per form; later loads reuse both maps
            // and only rebuild the HTML.
            if (_Seats == null)
            {
                _Seats = new Dictionary<eExtraType_t, List<CResturante_Seat>>();

                CResturante_Seats cResturante_Seats = new CResturante_Seats( new CDBInterface( _mdb ) );
                _Seat_Settings = new Dictionary<eExtraType_t, CResturante_Seat_Settings>();
                _Seat_Settings.Add(eExtraType_t.Breakfast, cResturante_Seats.GetSeatSettings(_iItemId, eExtraType_t.Breakfast));
                _Seat_Settings.Add(eExtraType_t.Lunch, cResturante_Seats.GetSeatSettings(_iItemId, eExtraType_t.Lunch));
                _Seat_Settings.Add(eExtraType_t.Dinner, cResturante_Seats.GetSeatSettings(_iItemId, eExtraType_t.Dinner));

                // Meals offered by board plan: BB gives breakfast; HalfBoard gives breakfast and dinner;
                // HB gives all three; any other plan gives none. A meal also needs more than one
                // seating in its settings.
                foreach (var item in _Seat_Settings)
                {
                    bool bBoardType = false;
                    // Any board plan not listed here leaves bBoardType false, so that meal gets no
                    // seats.
                    switch (_eBoardBase)
                    {
                        case EldeTro.eBoardBase_t.BB: bBoardType = item.Key == eExtraType_t.Breakfast; break;
                        case EldeTro.eBoardBase_t.HalfBoard: bBoardType = item.Key == eExtraType_t.Breakfast || item.Key == eExtraType_t.Dinner; break;
                        case EldeTro.eBoardBase_t.HB: bBoardType = item.Key == eExtraType_t.Breakfast || item.Key == eExtraType_t.Lunch || item.Key == eExtraType_t.Dinner; break;
                    }

                    if (bBoardType && item.Value.iSeats > 1)
                    {
                        // Breakfast is queried one day later than the stay dates, e.g. a stay from
                        // the 1st to the 3rd looks up breakfast from the 2nd to the 4th; lunch and
                        // dinner use the dates as given.
                        DateTime dtStart = _dtStart.AddDays(item.Key == eExtraType_t.Breakfast ? 1 : 0);
                        DateTime dtEnd = _dtEnd.AddDays(item.Key == eExtraType_t.Breakfast ? 1 : 0);
                        List<CResturante_Seat> lstSeats = cResturante_Seats.GetSeatsVacancy(_iItemId, item.Key, dtStart, dtEnd, 0, _iOrderId, _iReservationsLineId);
                        _Seats.Add(item.Key, lstSeats);
                    }
                }
            }

            string data = "";
            string sXslPath = "";
            string sHTML = "";

            StringWriter sw = new StringWriter(new StringBuilder());
            XmlDataDocument xmlDoc1 = new XmlDataDocument();

            // The XSL file is picked for the token's language, and its output replaces the inner
            // HTML of "Content" in the shell page. Handler names are redirected again because this
            // HTML is new.
            data = GetXml();
            sXslPath = XslFactory.XmlXslPath(_Token, _mdb, _Token.eLang, "BoardBaseSeats.xsl");

            xmlDoc1.LoadXml(data);

            XslCompiledTransform xslt1 = new XslCompiledTransform();
            xslt1.Load(sXslPath);

            xslt1.Transform(xmlDoc1, null, sw);

            sHTML = sw.ToString();

            HtmlElement ddl = webBrowser1.Document.GetElementById("Content");
            sHTML = sHTML.Replace("Images", _Token.sImagesDir);
            sHTML = sHTML.Replace("bt_Click(", "window.external.bt_Click(");
            sHTML = sHTML.Replace("ddl_Change(", "window.external.ddl_Change(");
            ddl.InnerHtml = sHTML;

            int icnt, jcnt;

            // bSameValue stays true only if every room has the same sSeats text; then the shared
            // drop-downs are preselected with the _iSeat fields. sSeats is never empty, so the
            // first room sets sValue.
            bool bSameValue = true;
            string sValue = "";
            foreach (var room in _Rooms)
            {
                if (sValue == "")
                    sValue = room.sSeats;
                else if (sValue != room.sSeats)
                    bSameValue = false;
            }

            // Shared "ddliSeat;{meal}" drop-downs are filled only when there is more than one
            // room. Options are "---" (value 0), then one "start - occupied/max" entry per
            // seating, with the seating's iIndex as the value.
            if (_Rooms.Count > 1)
            {
                for (icnt = 1; icnt < 4; icnt++)
                {
                    ddl = webBrowser1.Document.GetElementById("ddliSeat;" + icnt);
                    webBrowser1.Document.InvokeScript("AddOption", new string[] { ddl.Id.ToString(), "---", "0" });

                    // The loop counter, cast to eExtraType_t, must match the keys used in _Seats;
                    // meals with no entry are disabled.
                    if (_Seats.ContainsKey((eExtraType_t)icnt))
                    {
                        foreach (var seat in _Seats[(eExtraType_t)icnt])
                        {
                            webBrowser1.Document.InvokeScript("AddOption", new string[] { ddl.Id.ToString(), string.Format("{0} - {1}/{2}", seat.sStartTime, seat.iOcc, seat.iMaxQty), seat.iIndex.ToString() });
                        }

                        if (bSameValue)
                        {
                            switch (icnt)
                            {
                                case 1: ddl.SetAttribute("value", _iSeat_1.ToString()); break;
                                case 2: ddl.SetAttribute("value", _iSeat_2.ToString()); break;
                                case 3: ddl.SetAttribute("value", _iSeat_3.ToString()); break;
                            }
                        }
                    }
                    else
                        ddl.SetAttribute("disabled", "disabled");
                }
            }

            // Per-room drop-downs are always filled and preselected with that room's own stored
            // seat for each meal.
            for (int i = 0; i < _Rooms.Count; i++)
            {
                CRoomSeats room = _Rooms[i];

                for (jcnt = 1; jcnt < 4; jcnt++)
                {
                    ddl = webBrowser1.Document.GetElementById("ddliSeat_" + i + ";" + jcnt);
                    webBrowser1.Document.InvokeScript("AddOption", new string[] { ddl.Id.ToString(), "---", "0" });

                    if (_Seats.ContainsKey((eExtraType_t)jcnt))
                    {
                        foreach (var seat in _Seats[(eExtraType_t)jcnt])
                        {
                            webBrowser1.Document.InvokeScript("AddOption", new string[] { ddl.Id.ToString(), string.Format("{0} - {1}/{2}", seat.sStartTime, seat.iOcc, seat.iMaxQty), seat.iIndex.ToString() });
                        }

                        switch (jcnt)
                        {
                            case 1: ddl.SetAttribute("value", room.iSeat_1.ToString()); break;
                            case 2: ddl.SetAttribute("value", room.iSeat_2.ToString()); break;
                            case 3: ddl.SetAttribute("value", room.iSeat_3.ToString()); break;
                        }
                    }
                    else
                        ddl.SetAttribute("disabled", "disabled");

                }
            }

            // Runs after all values are set, because totals are read from the drop-downs' current
            // values.
            RefreshTotals();
        }

        /// <summary>
        /// Parses ids such as "ddliSeat_2;3" into room 2 and meal 3. "ddliSeat;3" has no room part,
        /// so the index stays -1 and the shared value is copied to every room's drop-down for that
        /// meal. Ids with other prefixes do nothing.
        /// </summary>
        public void ddl_Change(string sId)
        {
            HtmlElement ddl;


            string[] arrId = sId.Split(Convert.ToChar(";"));
            string[] arrIdRoomMeal = arrId[0].Split(Convert.ToChar("_"));
            int iMeal = 0;

            ddl = webBrowser1.Document.GetElementById(sId);

            if (arrIdRoomMeal[0] == "ddliSeat")
            {
                int iIndex = -1;
                if (arrIdRoomMeal.Length > 1)
                    iIndex = Convert.ToInt32(arrIdRoomMeal[1]);

                iMeal = Convert.ToInt32(arrId[1]);

                if (iIndex == -1)
                {
                    for (int i = 0; i < _Rooms.Count; i++)
                        webBrowser1.Document.GetElementById( string.Format("ddliSeat_{0};{1}", i, iMeal) ).SetAttribute("value", ddl.GetAttribute("value"));
                }                

                RefreshTotals();
            }
        }

        /// <summary>
        /// For each seating of an offered meal, adds the adults and children of every room whose
        /// drop-down selects that seating to the seating's booked iOcc, and writes the sum to
        /// "Total{meal};{index}". For example, iOcc 10 with rooms of 2+1 and 2+0 both choosing it
        /// shows 15.
        /// </summary>
        private void RefreshTotals()
        {
            foreach ( var meal in _Seat_Settings)
            {
                if (meal.Value.iSeats > 1)
                { 
                    int iMeal = (int)meal.Key;
                    if (_Seats.ContainsKey(meal.Key))
                    {
                        foreach (CResturante_Seat seat in _Seats[meal.Key])
                        {
                            int iTotal = 0;
                            for (int iRoom = 0; iRoom < _Rooms.Count; iRoom++)
                            {
                                CRoomSeats roomSeats = _Rooms[iRoom];
                                // The meal's enum value forms the id, the same number LoadBoard
                                // used when naming the drop-downs.
                                if (Convert.ToInt32(webBrowser1.Document.GetElementById(string.Format("ddliSeat_{0};{1}", iRoom, iMeal)).GetAttribute("value")) == seat.iIndex)
                                    iTotal += roomSeats.iAdults + roomSeats.iChilds;
                            }

                            webBrowser1.Document.GetElementById(string.Format("Total{0};{1}", iMeal, seat.iIndex)).InnerHtml = (seat.iOcc + iTotal).ToString();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only the part of the id before the first ";" selects the action, and ids other than
        /// these two are ignored. Setting DialogResult closes the form when it was shown with
        /// ShowDialog.
        /// </summary>
        public void bt_Click(string sId)
        {
            string[] arrValues = sId.Split(Convert.ToChar(";"));

            switch (arrValues[0])
            {
                case "btCancel":
                    DialogResult = DialogResult.Cancel;
                    break;

                case "btUpdate":
                    Cursor = Cursors.WaitCursor;
                    Cursor = Cursors.Default;
                    DialogResult = DialogResult.OK; 
                    break;
            }

        }

        /// <summary>
        /// Builds the XSL input: the room count, one summary line with total adults and children,
        /// one Line per room, and one Meal per settings entry. A Meal with one seating or fewer
        /// stays empty; a Meal with no vacancy list has only iMeal.
        /// </summary>
        private string GetXml()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("<NewDataSet>");

            sb.Append("<iRooms>" + _Rooms.Count + "</iRooms>");

            sb.Append("<Line>");
            sb.Append("<iAdults>" + _iAdults + "</iAdults>");
            sb.Append("<iChilds>" + _iChilds + "</iChilds>");
            sb.Append("</Line>");

            sb.Append("<Rooms>");
            int i = 0;
            foreach (var room in _Rooms)
            {
                sb.Append("<Line>");
                // Serial number starts at 1 while iIndex starts at 0, and the post-increment
                // advances i after both are written.
                sb.Append("<iSerialNo>" + (i + 1) + "</iSerialNo>");
                sb.Append("<iIndex>" + (i++) + "</iIndex>");
                sb.Append("<iAdults>" + room.iAdults + "</iAdults>");
                sb.Append("<iChilds>" + room.iChilds + "</iChilds>");
                sb.Append("</Line>");
            }
            sb.Append("</Rooms>");

            sb.Append("<Total>");
            foreach (var mealType in _Seat_Settings )
            {
                sb.Append("<Meal>");
                if ( mealType.Value.iSeats > 1)
                { 
                    sb.Append("<iMeal>" + (int)mealType.Key + "</iMeal>");
                    if (_Seats.ContainsKey(mealType.Key))
                    {
                        foreach (CResturante_Seat seat in _Seats[mealType.Key])
                        {
                            sb.Append("<Seat>");
                            sb.Append("<iIndex>" + seat.iIndex + "</iIndex>");
                            sb.Append("<sStartTime>" + seat.sStartTime + "</sStartTime>");
                            sb.Append("<iMaxQty>" + seat.iMaxQty + "</iMaxQty>");
                            sb.Append("<iOcc>" + seat.iOcc + "</iOcc>");
                            sb.Append("</Seat>");
                        }
                    }
                }
                sb.Append("</Meal>");
            }
            sb.Append("</Total>");

            sb.Append("</NewDataSet>");

            return sb.ToString();
        }


        private void BoardBaseSeats_ResizeEnd(object sender, EventArgs e)
        {
            // Saved in the same order that Load reads back: width, height, left, top.
            _mdb.SetParam(Name + "Size", Width + "," + Height + "," + Left + "," + Top);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BoardBaseSeats));
            this.webBrowser1 = new System.Windows.Forms.WebBrowser();
            this.SuspendLayout();
            // 
            // webBrowser1
            // 
            this.webBrowser1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webBrowser1.Location = new System.Drawing.Point(0, 0);
            this.webBrowser1.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowser1.Name = "webBrowser1";
            this.webBrowser1.Size = new System.Drawing.Size(346, 428);
            this.webBrowser1.TabIndex = 0;
            // 
            // BoardBaseSeats
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(346, 428);
            this.Controls.Add(this.webBrowser1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "BoardBaseSeats";
            this.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.Text = "BoardBaseSeats";
            this.Load += new System.EventHandler(this.BoardBaseSeats_Load);
            this.ResizeEnd += new System.EventHandler(this.BoardBaseSeats_ResizeEnd);
            this.ResumeLayout(false);

        }
    }
    /// <summary>
    /// One room's adult and child counts plus its chosen seating for each of the three meals.
    /// </summary>
    public class CRoomSeats
    {
        public int iReservationsLineId;
        public int iAdults, iChilds;
        public short iSeat_1, iSeat_2, iSeat_3;

        public string sSeats
        {

            get
            {
                return string.Format("{0};{1};{2}", iSeat_1, iSeat_2, iSeat_3);
            }

            // Same parsing rule as the form's setter: if any of the three parts fails, all three
            // are reset to 0.
            set
            {
                string[] arrSeats = value.Split(Convert.ToChar(";"));

                try
                {
                    iSeat_1 = Convert.ToInt16(arrSeats[0]);
                    iSeat_2 = Convert.ToInt16(arrSeats[1]);
                    iSeat_3 = Convert.ToInt16(arrSeats[2]);
                }
                catch
                {
                    iSeat_1 = iSeat_2 = iSeat_3 = 0;
                }

            }
        }

        public CRoomSeats() { }
        public CRoomSeats(int a_iReservationsLineId, int a_iAdults, int a_iChilds, short a_iSeat_1, short a_iSeat_2, short a_iSeat_3)
        {
            this.iReservationsLineId = a_iReservationsLineId;
            this.iAdults = a_iAdults;
            this.iChilds = a_iChilds;
            iSeat_1 = a_iSeat_1;
            iSeat_2 = a_iSeat_2;
            iSeat_3 = a_iSeat_3;
        }
    }
}
