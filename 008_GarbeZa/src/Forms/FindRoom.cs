/*
 * A dialog that hosts an HTML page in a WebBrowser and uses the form itself as the page's script
 * object, so page events call its public methods. On load it restores the saved size and position,
 * fetches the page markup, and rewrites handler names and resource paths before displaying it.
 * When the document completes, it runs a first search. A search reads the order, customer and room
 * fields from the page, asks CReservationList for XML in check-in, check-out or stay mode, and
 * renders that XML through an XSL file into the Content element. Clicking a rendered row goes to
 * ReservationList.Click, which is only valid after a search has created ReservationList. In
 * check-out mode, after confirmation, the click also writes room status 9 to one line or to every
 * open line of the order.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Xml.Xsl;
using System.Xml;
using System.Security.Permissions;
using System.Runtime.InteropServices;
using EldeTro;
using EZMisc;
using EZdb;
using CalvoNix;

namespace GarbeZa.Forms
{
    /// <summary>
    /// The WebBrowser requires a COM-visible object for ObjectForScripting, so the form is marked
    /// ComVisible before being assigned as the page's window.external.
    /// </summary>
    [System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
    [ComVisibleAttribute(true)]
    public class FindRoom : Form
    {
        private CInfoToken _Token;
        private CMdb _mdb;
        /// <summary>
        /// Mode flags, defaulting to check-in. Each public setter writes all three flags, so the
        /// last setter called decides the mode: for example, bCheckOut = true leaves only
        /// _bCheckOut set.
        /// </summary>
        private bool _bCheckIn = true;
        private bool _bCheckOut = false;
        private bool _bStay = false;
        private CReservationList ReservationList;
        /// <summary>
        /// Search date. It starts from dt.Now() in the constructor and can be replaced through
        /// dtDate before the page loads and searches.
        /// </summary>
        private DateTime _dtDate;
        private IContainer components = null;
        private WebBrowser webBrowser1;

        public FindRoom(CInfoToken a_Token, CMdb a_mdb)
        {

            InitializeComponent();
            _Token = a_Token;
            _mdb = a_mdb;
            _dtDate = dt.Now();

        }
        public bool bCheckIn
        {
            set { 
                _bCheckIn = value;
                _bCheckOut = !value;
                _bStay= !value;
            }
        }
        public bool bCheckOut
        {
            set { _bCheckOut = value;
                _bCheckIn = !value;
                _bStay= !value;
            }
        }
        public bool bStay
        {
            set { _bStay = value;
                _bCheckIn = !value;
                _bCheckOut = !value;
            }
        }
        public DateTime dtDate
        {
            set { _dtDate = value; }
        }

        private void FindRoom_Load(object sender, EventArgs e)
        {
            webBrowser1.ObjectForScripting = this;
            try
            {
                // The saved value is "Width,Height,Left,Top", matching what FindRoom_ResizeEnd
                // writes. For example, "800,600,10,20" gives Width 800, Height 600, Left 10 and
                // Top 20. A missing or malformed value throws, and the empty catch keeps the
                // designer size.
                string[] Size = _mdb.GetParam(Name + "Size").Split(Convert.ToChar(","));
                Height = Convert.ToInt32(Size[1]);
                Width = Convert.ToInt32(Size[0]);
                Left = Convert.ToInt32(Size[2]);
                Top = Convert.ToInt32(Size[3]);
            }
            catch { }

            // The title is translated only for languages other than Esh. For Esh the designer text
            // stays.
            if (_Token.eLang != eLang_t.Esh)
            {
                Text = _mdb.Translate("Customer Details", _Token.eLang);
            }
            string sContent = CWasMisc.InnerHTML("FindRoom.htm", _mdb, _Token, _Token.eLang);
            // These replacements turn the page's inline handler calls into window.external calls,
            // so they reach bt_Click, On_Activate, OnBlur and ddl_Change on this form.
            sContent = sContent.Replace("bt_Click(", "window.external.bt_Click(");
            sContent = sContent.Replace("On_Activate", "window.external.On_Activate");
            sContent = sContent.Replace("OnBlur(", "window.external.OnBlur(");
            sContent = sContent.Replace("ddl_Change(this.id)", "window.external.ddl_Change(this.id)");
            sContent = sContent.Replace("Images/", _Token.sImagesDir);
            sContent = sContent.Replace("Css\\", _Token.sCssDir);
            // Picks the stylesheet by language: Heb uses Hotel.css, and any other language uses
            // Hotel_<iLang>.css, for example Hotel_2.css when iLang is 2.
            sContent = sContent.Replace("Default.css", (_Token.eLang == eLang_t.Heb ? "Hotel.css" : "Hotel_" + _Token.iLang.ToString() + ".css"));
            webBrowser1.DocumentText = sContent;
            // The handler is attached after DocumentText is set. This works because loading
            // DocumentText completes asynchronously, so the first search runs only once the page's
            // elements exist.
            webBrowser1.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(webBrowser1_DocumentCompleted);
        }

        private void webBrowser1_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            // In stay and check-out modes the page script Show reveals divByRoomId. Every mode
            // then runs the initial search.
            if (_bStay || _bCheckOut)
            {
              HtmlDocument hoConfirm = webBrowser1.Document;
              hoConfirm.InvokeScript("Show", new string[] { "divByRoomId" });
            }
            bt_Click("btFind");
        }

        public void OnKeyDown(string sId)
        {
        }

        public void bt_Click(string sId)
        {
            HtmlElement element;
            int iFindId = 0;
            // Row ids from the rendered list carry several ';'-separated parts. The switch uses
            // the whole id, so such ids fall to the default branch, where sIdAll supplies the
            // parts.
            string[] sIdAll = sId.Split(Convert.ToChar(";"));
            switch (sId)
            {
                case ("btClose"):
                    DialogResult = DialogResult.Cancel;
                    break;
                // Clears the customer field and opens a customer list dialog. Its SQL is the
                // stored ClientList_Like query with the item id substituted, keeping only the text
                // before the first '~'.
                case ("tbFind"):
                    element = webBrowser1.Document.GetElementById("tbFind");
                    element.SetAttribute("value", "");
                    frmList frm13 = new frmList(_Token, _mdb);
                    if (_Token.eLang != eLang_t.Esh)
                    {
                        frm13.Title = _mdb.Translate("Customers List", _Token.eLang);
                    }
                    else
                    {
                        frm13.Title = "רשימת לקוחות";
                    }
                    frm13.sXslPath = XslFactory.XmlXslPath(_Token, _mdb, _Token.eLang, "List.xsl");
                    string sSql = _mdb.SQLQuery("ClientList_Like");
                    sSql = sSql.Replace("@iItemId", _Token.iItemId.ToString());
                    sSql = sSql.Split(Convert.ToChar("~"))[0];
                    frm13.sSQL = sSql;
                    frm13.sFindWord = "";
                    frm13.ShowDialog();
                    if (frm13.DialogResult == DialogResult.OK)
                    {
                        try
                        {
                            // A non-numeric return value becomes 0, and only a positive id is
                            // written into tbFind and followed by a recursive search.
                            iFindId = Convert.ToInt32(frm13.sRetVal);
                        }
                        catch 
                        {
                            iFindId = 0;
                        }
                        if (iFindId > 0)
                        {
                            element = webBrowser1.Document.GetElementById("tbFind");
                            element.SetAttribute("value", iFindId.ToString());
                            bt_Click("btFind");
                        }
                    }
                    break;
                // A room dropdown change and the Find button run the same search.
                case ("ddliRoomId"):
                case ("btFind"):
                    {
                        const string cXslReservationList1 = "ReservationList.xsl";
                        int iCustomerId = 0;
                        int iRoom = 0;
                        int iOrderId;
                        bool bFillRoom = false;
                        string sXml;
                        string sRetVal = "";
                        System.IO.StringWriter writer = new System.IO.StringWriter(new StringBuilder());
                        string xslPath = XslFactory.XmlXslPath(_Token, _mdb, _Token.eLang, cXslReservationList1);
                        XmlDataDocument dom = new XmlDataDocument();

                        // The list object is rebuilt on every search. The default branch calls
                        // ReservationList.Click, so a row click needs a search to have run first,
                        // as the DocumentCompleted handler ensures.
                        ReservationList = new CReservationList(webBrowser1, _mdb, _Token);
                        iOrderId = 0;
                        element = webBrowser1.Document.GetElementById("tbiOrderId");
                        // An empty or non-numeric order id leaves iOrderId at 0. The customer id
                        // below is handled the same way.
                        if (element.GetAttribute("value").Length > 0)
                        {
                            try
                            {
                                iOrderId = Convert.ToInt32(element.GetAttribute("value"));
                            }
                            catch { }
                        }
                        element = webBrowser1.Document.GetElementById("tbFind");
                        if (element.GetAttribute("value").Length > 0)
                        {
                            try
                            {
                                iCustomerId = Convert.ToInt32(element.GetAttribute("value"));
                            }
                            catch { }
                        }
                        element = webBrowser1.Document.GetElementById("ddliRoomId");
                        bFillRoom = false;
                        // The dropdown counts as unfilled when InnerHtml is null. The search then
                        // runs with room 0 and fills the options afterwards through
                        // Fill_ddlRoomId.
                        if (element.InnerHtml == null)
                        {
                            bFillRoom = true;
                        }
                        else
                        {
                            iRoom = Convert.ToInt32(element.GetAttribute("value"));
                        }
                        // The mode code is 1 for check-in, 2 for check-out and 3 otherwise, and
                        // check-in wins if its flag is set. Check-out searches one day earlier, so
                        // a date of the 10th queries the 9th.
                        sXml = ReservationList.sXml(_Token.bHeadOffice, _bCheckOut ? _dtDate.AddDays(-1) : _dtDate, Convert.ToInt16(_bCheckIn ? 1 : (_bCheckOut ? 2 : 3)), iOrderId, iCustomerId, iRoom, 0);
                        if (bFillRoom)
                        {
                            Fill_ddlRoomId(sXml);
                        }
                        dom.LoadXml(sXml);
                        XslCompiledTransform transform = new XslCompiledTransform();
                        // If the XSL fails to load or transform, the error is logged with the XML.
                        // sRetVal stays empty, so the Content element is cleared.
                        try
                        {
                            transform.Load(xslPath);
                            transform.Transform(dom, null, writer);
                            sRetVal = writer.ToString();
                            // Each row's click handler is rewritten to pass its id to bt_Click,
                            // which routes it to the default branch below.
                            sRetVal = sRetVal.Replace("ReservationList_Click(this)", "window.external.bt_Click(this.id)");
                            sRetVal = sRetVal.Replace("Images", _Token.sImagesDir);
                        }
                        catch (Exception ex)
                        {
                            CLogger.LogErr("LoadCheckInList transform.Load(xslPath): " + sXml, ex);
                        }
                        element = webBrowser1.Document.GetElementById("Content");
                        if (element != null)
                        {
                            element.InnerHtml = sRetVal;
                        }
                    }
                    break;
                default:
                    // Outside check-out mode, the result is set to OK before the row click is
                    // handled. In check-out mode OK is set only after the status update step.
                    if (!_bCheckOut)
                    {
                        DialogResult = DialogResult.OK;
                    }
                    ReservationList.Click(sId);
                    if (_bCheckOut)
                    {    //צ'ק-אאוט
                        // The room-status update runs only when CMsg.Show returns OK for message
                        // 186.
                        if (CMsg.Show(_Token,_mdb.Msg(186, _Token.eLang), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.OK)
                        {
                            //שינוי סטטוס החדר ל 9
                            bool bUpdateAll = false;
                            CWebService WebService = null;
                            Int16 iResLineId;
                            int iDocLineId = 0;
                            Int16 iLineType = 9;
                            int iOrderId = 0;
                            Convert.ToInt16(sIdAll[1]);
                            // The row id needs at least four ';'-separated parts: index 2 is the
                            // order id and index 3 the reservation line id.
                            iOrderId = Convert.ToInt32(sIdAll[2]);
                            iResLineId = Convert.ToInt16(sIdAll[3]);

                            string sQuery;
                            // Counts the order's open reservation lines (line type 0, status 1,
                            // line status 1) whose room status is not yet 9. When more than one
                            // remain, message 124 asks whether to update them all.
                            sQuery = "select count(*) from Reservations where iItemId = " + _Token.iItemId.ToString() + " and iOrderId = " + iOrderId.ToString() + " and iLineType = 0 and iStatus = 1 and iLineStatus = 1 and iRoomStatus <>" + iLineType.ToString();
                            if (Convert.ToInt32(_mdb.ExecuteScaler(sQuery)) > 1)
                            {
                                if (CMsg.Show(_Token, _mdb.Msg(124, _Token.eLang), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.OK)
                                {
                                    bUpdateAll = true;
                                }
                            }
                            if (bUpdateAll == false)
                            {
                                // Offline, only the local database is updated. Online, the web
                                // service is called first, and the local row is updated only when
                                // the service returns a positive value. The license flag passed is
                                // bit 0 of iLicenseType.
                                if (_Token.eAppMode == AppMode.OffLine)
                                {
                                    _mdb.UpdReservation_iRoomStatus(_Token.iItemId, iDocLineId, eOrderLineType_t.Reservation, iOrderId, iResLineId, iLineType);
                                }
                                else
                                {
                                    if (WebService == null)
                                    {
                                        // The web service client is created on first use and
                                        // reused, including across the loop below.
                                        WebService = new CWebService(_Token); 
                                    }
                                    if (WebService.UpdReservation_iRoomStatus(_Token.iItemId, iDocLineId, iOrderId, eOrderLineType_t.Reservation, iResLineId, iLineType, Convert.ToInt16(_Token.iCurrUserId), ((_Token.iLicenseType & 1) > 0)) > 0)
                                    {
                                        _mdb.UpdReservation_iRoomStatus(_Token.iItemId, iDocLineId, eOrderLineType_t.Reservation, iOrderId, iResLineId, iLineType);
                                    }
                                }
                            }
                            else
                            {
                                // Updates every remaining open line of the order. The web service
                                // receives each row's iLineId, while the local update passes
                                // iDocLineId, which is 0.
                                sQuery = "select iResLineId, iLineId from Reservations where iItemId = " + _Token.iItemId.ToString() + " and iOrderId = " + iOrderId.ToString() + " and iLineType = 0 and iStatus = 1 and iLineStatus = 1 and iRoomStatus <>" + iLineType.ToString();
                                System.Data.DataSet ds = _mdb.ds(sQuery);
                                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                                {
                                    if (_Token.eAppMode == AppMode.OffLine)
                                    {
                                        _mdb.UpdReservation_iRoomStatus(_Token.iItemId, iDocLineId, eOrderLineType_t.Reservation, iOrderId, Convert.ToInt16(ds.Tables[0].Rows[i]["iResLineId"]), iLineType);
                                    }
                                    else
                                    {
                                        if (WebService == null)
                                        {
                                            WebService = new CWebService(_Token);
                                        }
                                        if (WebService.UpdReservation_iRoomStatus(_Token.iItemId, Convert.ToInt32(ds.Tables[0].Rows[i]["iLineId"]), iOrderId, eOrderLineType_t.Reservation, Convert.ToInt16(ds.Tables[0].Rows[i]["iResLineId"]), iLineType, Convert.ToInt16(_Token.iCurrUserId), ((_Token.iLicenseType & 1) > 0)) > 0)
                                        {
                                            _mdb.UpdReservation_iRoomStatus(_Token.iItemId, iDocLineId, eOrderLineType_t.Reservation, iOrderId, Convert.ToInt16(ds.Tables[0].Rows[i]["iResLineId"]), iLineType);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Check-out closes with OK whether or not the status update was confirmed.
                    if (_bCheckOut)
                    {    //צ'ק-אאוט
                        DialogResult = DialogResult.OK;
                    }
                    break;
            }

        }
        private void FindRoom_ResizeEnd(object sender, EventArgs e)
        {
            // Saves the layout in the same Width,Height,Left,Top order that FindRoom_Load parses,
            // under the form name plus "Size".
            _mdb.SetParam(Name + "Size", Width.ToString() + "," + Height.ToString() + "," +
                Left.ToString() + "," + Top.ToString());
        }

        private void Fill_ddlRoomId(string sXML)
        {
            HtmlElement element = webBrowser1.Document.GetElementById("ddliRoomId");
            // Adds a translated "select" option with value 0 first, then one option per room in
            // iSort order. Each option's text is "room name - sub-item name" and its value is
            // iRoomId.
            webBrowser1.Document.InvokeScript("AddOption", new string[] { element.Id, _mdb.Translate("select", _Token.eLang), "0" });

            string sQuery;
            sQuery = "select T.iRoomId, T.sRoomName, SI.sName from tblSIRoomsNames as T inner join SubItems as SI on T.iSubItemId = SI.iSubItemId where T.iItemId = @iItemId ORDER BY T.iSort";
            sQuery = sQuery.Replace("@iItemId", _Token.iItemId.ToString());
            System.Data.DataSet ds = _mdb.ds(sQuery);
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                webBrowser1.Document.InvokeScript("AddOption", new string[] { element.Id, ds.Tables[0].Rows[i]["sRoomName"].ToString() + " - " + ds.Tables[0].Rows[i]["sName"].ToString(), ds.Tables[0].Rows[i]["iRoomId"].ToString() });
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The components container is released only on explicit disposal, then the base form
            // cleans up.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: the browser fills the form, the form is right-to-left without minimize
        /// or maximize buttons, and Load and ResizeEnd are wired to the handlers above.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FindRoom));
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
            // FindRoom
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(292, 266);
            this.Controls.Add(this.webBrowser1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FindRoom";
            this.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.Text = "FindRoom";
            this.Load += new System.EventHandler(this.FindRoom_Load);
            this.ResizeEnd += new System.EventHandler(this.FindRoom_ResizeEnd);
            this.ResumeLayout(false);
        }
    }
}
