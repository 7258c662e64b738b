/*
 * Edits, in a hosted web page, the list of dated quantity entries with an active flag stored in
 * tblJoins for the current item and a given left id. On load the form restores its saved geometry,
 * rewrites the HTML template so its event handlers call this form's public methods through
 * window.external, and fills the grid in LoadData once the document has finished loading. Grid
 * rows are indexed from 0, and each row's inputs are found by ids of the form "bActive;i",
 * "dtDate;i" and "iMaxQty;i". Row 0 acts as the template whose attributes AddRow copies into later
 * rows. On update, changed rows are written back, and in online mode replication is started.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using EldeTro;
using EZdb;
using EZMisc;
using CalvoNix;
using System.Security.Permissions;
using System.Runtime.InteropServices;

namespace GarbeZa.Forms
{
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    [ComVisibleAttribute(true)]
    public partial class DynamicInventory : System.Windows.Forms.Form
    {
        /// <summary>
        /// Used for the data query, translation, the saved window geometry and each CDBInterface
        /// built on save.
        /// </summary>
        private CMdb _mdb;
        /// <summary>
        /// Supplies the item id, language, app mode, and image and CSS directories.
        /// </summary>
        private CInfoToken _Token;
        /// <summary>
        /// Stays null until the first update in online mode; offline it is passed as null into
        /// CDBInterface.
        /// </summary>
        private CWebService _Service;
        /// <summary>
        /// Filters rows on iLeftId when loading and is written to iLeftId on every saved line.
        /// </summary>
        private int _iExtraId;

        public DynamicInventory(CInfoToken a_Token, CMdb a_mdb, int a_iExtraId)
        {
            InitializeComponent();
            _Token = a_Token;
            _mdb = a_mdb;
            _iExtraId = a_iExtraId;

            // Any language other than Heb switches the form to left-to-right layout.
            if (_Token.eLang != eLang_t.Heb)
            {
                this.RightToLeft = RightToLeft.No;
            }
            this.Text = _mdb.Translate(this.Text, _Token.eLang);
        }

        private void webBrowser1_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
        }

        private void DynamicInventory_Load(object sender, EventArgs e)
        {
            // Lets page script reach this form's public methods (bt_Click, OnBlur, On_Activate,
            // On_KeyDown) as window.external calls.
            this.webBrowser1.ObjectForScripting = this;
            try
            {
                // The parameter is stored by DynamicInventory_ResizeEnd as
                // "Width,Height,Left,Top", so index 0 is width and index 1 is height. If it is
                // missing, has fewer than four parts or holds a non-number, the empty catch keeps
                // the designer size.
                string[] s = _mdb.GetParam(this.Name + "Size").Split(Convert.ToChar(","));
                this.Height = Convert.ToInt32(s[1]);
                this.Width = Convert.ToInt32(s[0]);
                this.Left = Convert.ToInt32(s[2]);
                this.Top = Convert.ToInt32(s[3]);
            }
            catch { }

            String sHTML = CWasMisc.InnerHTML("DynamicInventory.htm", _mdb, _Token, _Token.eLang);
            // Each rewrite turns a handler call written in the template into a window.external
            // call on this form. The image and CSS path replacements point to the token's
            // directories.
            sHTML = sHTML.Replace("bt_Click(this.id)", "window.external.bt_Click(this.id)");
            sHTML = sHTML.Replace("On_Click(", "window.external.On_Click(");
            sHTML = sHTML.Replace("On_Activate", "window.external.On_Activate");
            sHTML = sHTML.Replace("OnBlur(", "window.external.OnBlur(");
            sHTML = sHTML.Replace("ddl_Change(this.id)", "window.external.ddlChange(this.id)");
            sHTML = sHTML.Replace("Images/", _Token.sImagesDir);
            sHTML = sHTML.Replace("Css\\", _Token.sCssDir);
            sHTML = sHTML.Replace("Default.css", "Hotel.css");
            sHTML = sHTML.Replace("On_KeyDown(this.id)", "window.external.On_KeyDown(this.id)");
            webBrowser1.DocumentText = sHTML;
            // Setting DocumentText loads the page asynchronously, so the handler attached here
            // still receives the completion event and fills the grid only after the page's
            // elements exist.
            webBrowser1.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(WebBrowser1_DocumentCompleted);
        }

        private void WebBrowser1_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            LoadData();
        }

        private void LoadData()
        {
            // iRightId holds the entry date as an integer and is aliased idtDate, so rows come
            // newest first. iLeftId is restricted to _iExtraId.
            string sSql = string.Format("SELECT iLeftId, iRightId as idtDate, bActive, sText FROM tblJoins WHERE iItemId={0} AND iJoinType={1} and iLeftId = {2} order by idtDate desc", _Token.iItemId, (Int32)eJoinType_t.OTADynamicScreenshotFromOTA, _iExtraId);
            DataView dv = _mdb.ds(sSql).Tables[0].DefaultView;
            for (int i = 0; i < dv.Count; i++)
            {
                // The row's cells must exist before its inputs can be found by id.
                AddRow(i);

                DataRowView dr = dv[i];
                HtmlElement e = webBrowser1.Document.GetElementById("bActive;" + i.ToString());
                // The checkbox value and PrevValue are set from the text "True" or "False".
                // bt_Click compares against PrevValue later to decide whether a row changed.
                e.SetAttribute("checked", dr["bActive"].ToString() == true.ToString() ? "checked" : "");
                e.SetAttribute("PrevValue", dr["bActive"].ToString() == true.ToString() ? true.ToString() : false.ToString());
                e = webBrowser1.Document.GetElementById("dtDate;" + i.ToString());
                DateTime tDateTime = EZMisc.CMisc.ToDateTime(Convert.ToInt32(dr["idtDate"]));
                e.SetAttribute("value", tDateTime.ToShortDateString());
                e.SetAttribute("PrevValue", tDateTime.ToShortDateString());
                // Dates of loaded rows cannot be edited, because the date is part of the row's key
                // when saving.
                e.SetAttribute("disabled", "disabled");
                e = webBrowser1.Document.GetElementById("iMaxQty;" + i.ToString());
                int iQty = 0;
                try
                {
                    // A non-numeric sText falls back to 0.
                    iQty = Convert.ToInt32(dr["sText"]);
                }
                catch { }
                e.SetAttribute("value", iQty.ToString());
                e.SetAttribute("PrevValue", iQty.ToString());
            }
            // Appends one blank row for a new entry. For example, with 3 stored rows, rows 0–2 are
            // filled and row 3 is empty.
            AddRow(dv.Count);
        }

        public void bt_Click(String sId)
        {
            // Ids have the form "name;index", and only the part before ';' selects the action.
            string[] ss = sId.Split(Convert.ToChar(";"));
            switch (ss[0])
            {
                case "btCancel":
                    // Setting DialogResult on a modal form closes it.
                    DialogResult = DialogResult.Cancel;
                    break;
                case "btUpdate":
                    Cursor = Cursors.WaitCursor;
                    bool bOk = true;

                    if (_Token.eAppMode == EldeTro.AppMode.OnLine && _Service == null)
                    {
                        _Service = new CWebService(_Token);
                    }
                    // The scan visits rows 0, 1, 2 and so on, and stops at the first index with no
                    // date input, so rows must be numbered without gaps.
                    HtmlElement e = webBrowser1.Document.GetElementById("dtDate;" + "0");
                    int i = 0;
                    while (e != null)
                    {
                        e = webBrowser1.Document.GetElementById("dtDate;" + i.ToString());
                        if (e != null)
                        {
                            bool bUpdate = false;
                            e = webBrowser1.Document.GetElementById("bActive;" + i.ToString());
                            bool bActive = e.GetAttribute("checked") == true.ToString() ? true : false;
                            // A row counts as changed when its checkbox or quantity text differs
                            // from PrevValue. Rows added by AddRow have no PrevValue, so their
                            // values always differ, and a new row is saved whenever its date and
                            // quantity parse.
                            if (bActive.ToString() != e.GetAttribute("PrevValue"))
                                bUpdate = true;
                            e = webBrowser1.Document.GetElementById("dtDate;" + i.ToString());
                            try
                            {
                                // An empty or unparseable date or quantity throws into the outer
                                // empty catch, so that row is skipped without clearing bOk. This
                                // is how the blank trailing row is passed over.
                                int iDate = EZMisc.CMisc.ToInt32(Convert.ToDateTime(e.GetAttribute("value")));
                                e = webBrowser1.Document.GetElementById("iMaxQty;" + i.ToString());
                                int iQty = Convert.ToInt32(e.GetAttribute("value"));
                                if (iQty.ToString() != e.GetAttribute("PrevValue"))
                                    bUpdate = true;

                                if (bUpdate)
                                {
                                    // The line is keyed by item, join type, left id and date, and
                                    // InsUpd either inserts or updates it. A false result or an
                                    // exception marks the whole update as failed but does not stop
                                    // the remaining rows.
                                    CtblJoinLine oLine = new CtblJoinLine(new CDBInterface(_mdb, _Service));
                                    oLine.iItemId = _Token.iItemId;
                                    oLine.eJoinType = eJoinType_t.OTADynamicScreenshotFromOTA;
                                    oLine.iLeftId = _iExtraId;
                                    oLine.iRightId = iDate;
                                    oLine.bActive = bActive;
                                    oLine.sText = iQty.ToString();
                                    try
                                    {
                                        if (!oLine.InsUpd())
                                            bOk = false;
                                    }
                                    catch (Exception exc)
                                    {
                                        bOk = false;
                                        CLogger.LogErr("DynamicInventory.bt_Click", exc);
                                    }
                                }
                            }
                            catch { }
                        }
                        i++;
                    }
                    // Replication starts in online mode even when some rows failed.
                    if (_Token.eAppMode == AppMode.OnLine)
                        EZdb.CDoRepl.ReplOnDiferentThread(_Token);
                    // On success the grid is reloaded and the dialog closes with OK. On failure
                    // the form stays open with the user's edits still on screen.
                    if (bOk)
                        LoadData();
                    Cursor = Cursors.Default;
                    if (bOk)
                        DialogResult = DialogResult.OK;

                    break;
                case "addRow":
                    {
                        // Counts the consecutive date inputs. With rows 0–2 present, the lookups
                        // for 0, 1 and 2 succeed, the lookup for 3 fails and ii ends at 4, so
                        // AddRow(3) is called.
                        HtmlElement ee = webBrowser1.Document.GetElementById("dtDate;" + "0");
                        int ii = 0;
                        ii = 0;
                        while (ee != null)
                        {
                            ee = webBrowser1.Document.GetElementById("dtDate;" + ii.ToString());
                            ii++;
                        }
                        AddRow(ii - 1);
                    }
                    break;
            }
        }

        public void OnBlur(String sId, String sValue)
        {
            String[] sSplit = sId.Split(Convert.ToChar(";"));
            switch(sSplit[0])
            {
                case "tbsDesc":
                    {
                        int iId = Convert.ToInt32(sSplit[1]);
                        // A new row is added only when the blurred description box is the last one
                        // and is not empty.
                        if (webBrowser1.Document.GetElementById("tbsDesc;" + (iId + 1).ToString()) == null && webBrowser1.Document.GetElementById("tbsDesc;" + iId.ToString()).GetAttribute("value").Length > 0)
                        {
                            AddRow(iId + 1);
                        }
                    }
                    break;
            }
        }

        public void On_Activate(String sId, String sName)
        {
            try
            {
                // For Esh the input language is forced to "en". Otherwise the element's name, as
                // passed by e_GotFocus or the page, selects it.
                if (_Token.eLang == eLang_t.Esh)
                    sName = "en";
                EZMisc.CMisc.InputLang(sName);
                //Suppose the id in form of sName;Id
                String[] sSplit = sId.Split(Convert.ToChar(";"));
                // An id with no ';' part or a non-numeric index throws here and is logged rather
                // than raised.
                System.Windows.Forms.HtmlElement next = webBrowser1.Document.GetElementById(sSplit[0] + ";" + (Convert.ToInt16(sSplit[1]) + 1).ToString());
            }
            catch(Exception ee)
            {
                CLogger.LogErr("RoomInfo.On_Activate", ee);
            }
        }

        private void AddRow(int i)
        {
            // The page script AddRow creates the row's cells. Index 0 gets no inputs from this
            // method, so row 0's inputs must come from the page itself, and every later row copies
            // its cell width and alignment and its input attributes from row 0.
            webBrowser1.Document.InvokeScript("AddRow", new String[] { i.ToString() });
            HtmlElement e;
            if (i > 0)
            {
                String sBase = "bActive";
                HtmlElement td = webBrowser1.Document.GetElementById("td" + sBase + ";" + i.ToString());
                HtmlElement tdN = webBrowser1.Document.GetElementById("td" + sBase + ";" + "0");
                td.SetAttribute("width", tdN.GetAttribute("width"));
                td.SetAttribute("align", tdN.GetAttribute("align"));

                e = webBrowser1.Document.CreateElement("INPUT");
                e.SetAttribute("type", "checkbox");
                e.SetAttribute("id", sBase + ";" + i.ToString());
                HtmlElement eRow0 = webBrowser1.Document.GetElementById(sBase + ";" + "0");
                e.SetAttribute("classname", eRow0.GetAttribute("classname"));
                e.Style = eRow0.Style;
                e.SetAttribute("style", eRow0.GetAttribute("style"));
                e.SetAttribute("size", eRow0.GetAttribute("size"));
                e.SetAttribute("maxlength", eRow0.GetAttribute("maxlength"));
                e.SetAttribute("title", eRow0.GetAttribute("title"));
                // New rows start as active.
                e.SetAttribute("checked", "checked");
                e.Click += new HtmlElementEventHandler(eNew_Click);
                td.AppendChild(e);

                sBase = "dtDate";
                td = webBrowser1.Document.GetElementById("td" + sBase + ";" + i.ToString());
                tdN = webBrowser1.Document.GetElementById("td" + sBase + ";" + "0");
                td.SetAttribute("width", tdN.GetAttribute("width"));
                td.SetAttribute("align", tdN.GetAttribute("align"));
                e = webBrowser1.Document.CreateElement("INPUT");
                e.SetAttribute("type", "text");
                e.SetAttribute("id", sBase + ";" + i.ToString());
                eRow0 = webBrowser1.Document.GetElementById(sBase + ";" + "0");
                e.SetAttribute("className", eRow0.GetAttribute("className"));
                e.Style = eRow0.Style;
                e.SetAttribute("style", eRow0.GetAttribute("style"));
                e.SetAttribute("size", eRow0.GetAttribute("size"));
                e.SetAttribute("maxlength", eRow0.GetAttribute("maxlength"));
                e.SetAttribute("name", eRow0.GetAttribute("name"));
                e.SetAttribute("title", eRow0.GetAttribute("title"));
                e.SetAttribute("dir", eRow0.GetAttribute("dir"));
                e.Click += new HtmlElementEventHandler(eNew_Click);
                td.AppendChild(e);

                sBase = "iMaxQty";
                td = webBrowser1.Document.GetElementById("td" + sBase + ";" + i.ToString());
                tdN = webBrowser1.Document.GetElementById("td" + sBase + ";" + "0");
                td.SetAttribute("width", tdN.GetAttribute("width"));
                td.SetAttribute("align", tdN.GetAttribute("align"));
                e = webBrowser1.Document.CreateElement("INPUT");
                e.SetAttribute("type", "text");
                e.SetAttribute("id", sBase + ";" + i.ToString());
                eRow0 = webBrowser1.Document.GetElementById(sBase + ";" + "0");
                e.SetAttribute("className", eRow0.GetAttribute("className"));
                e.Style = eRow0.Style;
                e.SetAttribute("style", eRow0.GetAttribute("style"));
                e.SetAttribute("size", eRow0.GetAttribute("size"));
                e.SetAttribute("maxlength", eRow0.GetAttribute("maxlength"));
                e.SetAttribute("name", eRow0.GetAttribute("name"));
                e.SetAttribute("title", eRow0.GetAttribute("title"));
                e.SetAttribute("dir", eRow0.GetAttribute("dir"));
                // Only the quantity input gets digit filtering and the focus handlers.
                e.KeyPress += new HtmlElementEventHandler(e_KeyPress);
                e.LostFocus += new HtmlElementEventHandler(e_LostFocus);
                e.GotFocus += new HtmlElementEventHandler(e_GotFocus);
                td.AppendChild(e);
            }
        }
        private void eNew_Click(object sender, HtmlElementEventArgs e)
        {
            // The element's "name;index" id is forwarded, and only the btCancel, btUpdate and
            // addRow prefixes trigger an action in bt_Click.
            bt_Click(((System.Windows.Forms.HtmlElement)sender).Id);
        }

        private void e_LostFocus(object sender, HtmlElementEventArgs e)
        {
            OnBlur(((System.Windows.Forms.HtmlElement)sender).Id, "");
        }
        private void e_GotFocus(object sender, HtmlElementEventArgs e)
        {
            On_Activate(((System.Windows.Forms.HtmlElement)sender).Id, ((System.Windows.Forms.HtmlElement)sender).Name);
        }
        private void e_KeyPress(object sender, HtmlElementEventArgs e)
        {
            String sValue = ((System.Windows.Forms.HtmlElement)sender).GetAttribute("value");
            // Keys.D0 to Keys.D9 are character codes 48–57, so any other key except Enter is
            // cancelled and the field accepts digits only.
            if (e.KeyPressedCode < (Int32)System.Windows.Forms.Keys.D0 || e.KeyPressedCode > (Int32)System.Windows.Forms.Keys.D9)
            {
                if (e.KeyPressedCode != (Int32)System.Windows.Forms.Keys.Enter)
                    e.ReturnValue = false;
            }
        }

        private void DynamicInventory_ResizeEnd(object sender, EventArgs e)
        {
            // The order Width, Height, Left, Top must match the parsing in DynamicInventory_Load.
            // For example, "800,450,100,50" restores width 800, height 450, left 100 and top 50.
            _mdb.SetParam(this.Name + "Size", this.Width.ToString() + "," + this.Height.ToString() + "," + this.Left.ToString() + "," + this.Top.ToString());
        }
    }
}
