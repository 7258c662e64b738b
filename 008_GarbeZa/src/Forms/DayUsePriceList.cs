/*
 * Edits the day-use prices of every sub-item of the current item in an HTML page hosted in a
 * WebBrowser, with the page calling back into this form's public methods through window.external.
 * Load restores the saved window geometry, rewrites the HTML template's handler calls and asset
 * paths, and hands the page to the browser. When the document completes, the stored price text is
 * parsed and one row per sub-item is built and filled, with each shown value also copied to a
 * PrevValue attribute. On btUpdate the rows are read back into a new list, which is written only
 * if some field differs from its PrevValue.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using EldeTro;
using EZdb;
using GalvaRix;
using EZMisc;
using CalvoNix;
using System.Security.Permissions;
#pragma warning disable 618

namespace GarbeZa.Forms
{
    /// <summary>
    /// ComVisible is needed because the form is set as the browser's ObjectForScripting, so script
    /// can call bt_Click, OnBlur and the other public methods.
    /// </summary>
    [ComVisible(true)]
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]

    public class DayUsePriceList : System.Windows.Forms.Form
    {
        /// <summary>
        /// Used for parameters, translations, messages and the sub-item list.
        /// </summary>
        CMdb _mdb;
        CInfoToken _Token;
        CDayUsePriceList _DayUsePriceList;
        /// <summary>
        /// Created only in online mode and stays null offline.
        /// </summary>
        CWebService _Service;
        /// <summary>
        /// Built once with whatever _Service held at construction, so offline it gets a null
        /// service.
        /// </summary>
        CDBInterface _DBInterface;

        private IContainer components = null;
        private WebBrowser webBrowser1;


        public DayUsePriceList(CInfoToken a_Token, CMdb a_mdb)
        {
            
            InitializeComponent();

            _Token = a_Token;
            _mdb = a_mdb;

            if (_Token.eAppMode == AppMode.OnLine)
            {
                _Service = new CWebService(_Token);

            }

            _DBInterface = new CDBInterface(_mdb, _Service);
            


            // The designer starts the form right-to-left, and only Hebrew keeps that layout.
            if (_Token.eLang != eLang_t.Heb)
                this.RightToLeft = RightToLeft.No;
            
            this.Text = _mdb.Translate(this.Text, _Token.eLang);
        }

        private void DayUsePriceList_Load(object sender, EventArgs e)
        {
            string lc_HTML;

            // Must be set before the page runs script, or the window.external calls rewritten
            // below have no target.
            webBrowser1.ObjectForScripting = this;
            try
            {
                // The parameter holds "width,height,left,top" as written by ResizeEnd; e.g.
                // "800,600,100,50" gives Width 800, Height 600, Left 100, Top 50. A missing or
                // malformed value throws and is ignored, but sizes already assigned before the
                // failing index stay applied.
                string[] lc_position = _mdb.GetParam(this.Name + "Size").Split(Convert.ToChar(","));

                this.Height = Convert.ToInt32(lc_position[1]);
                this.Width = Convert.ToInt32(lc_position[0]);
                this.Left = Convert.ToInt32(lc_position[2]);
                this.Top = Convert.ToInt32(lc_position[3]);
            }
            catch
            { }

            lc_HTML = CWasMisc.InnerHTML("DayUsePriceList.htm", _mdb, _Token, _Token.eLang);
            // The template uses bare handler names; prefixing window.external routes them to this
            // form's methods of the same name, and ddl_Change is mapped to ddlChange.
            lc_HTML = lc_HTML.Replace(@"bt_Click(this.id)", "window.external.bt_Click(this.id)");
            lc_HTML = lc_HTML.Replace("On_Click(", "window.external.On_Click(");
            lc_HTML = lc_HTML.Replace("On_Activate", "window.external.On_Activate");
            lc_HTML = lc_HTML.Replace("OnBlur(", "window.external.OnBlur(");
            lc_HTML = lc_HTML.Replace("ddl_Change(this.id)", "window.external.ddlChange(this.id)");
            // Relative image and style paths are pointed at the directories carried by the token,
            // and the default stylesheet is swapped for Hotel.css.
            lc_HTML = lc_HTML.Replace("Images/", _Token.sImagesDir);
            lc_HTML = lc_HTML.Replace("Css\\", _Token.sCssDir);
            lc_HTML = lc_HTML.Replace("Default.css", "Hotel.css");
            lc_HTML = lc_HTML.Replace("On_KeyDown(this.id)", "window.external.On_KeyDown(this.id)");

            webBrowser1.DocumentText = lc_HTML;
            webBrowser1.DocumentCompleted += webBrowser1_DocumentCompleted;
        }
        private void webBrowser1_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            // Creates the service if it is still missing in online mode; _DBInterface keeps the
            // one passed to it in the constructor.
            if (_Service == null && _Token.eAppMode == AppMode.OnLine)
            {
                _Service = new CWebService(_Token);

            }

            // The whole price list lives as one text record keyed by item id, type
            // BnbItemActivities and ref id 1, the same key the save in bt_Click writes.
            CtblTextLine lc_tbl = new CtblTextLine(_DBInterface);

            lc_tbl.iItemId = _Token.iItemId;
            lc_tbl.etblTextRefType = etblTextRefType_t.BnbItemActivities;
            lc_tbl.iRefId = 1;
            lc_tbl.LoadFromDB();

            _DayUsePriceList = new CDayUsePriceList();
            // FromString reverses the ToString used when saving.
            _DayUsePriceList.FromString(lc_tbl.sText);

            
           
            DataSet _ds = _mdb.dsSubItemList(_Token.bHeadOffice, _Token.iItemId);

            for (int i = 0; i < _ds.Tables[0].Rows.Count; i++)
            {
                // Row i must exist before its elements are looked up by the ";i" suffix.
                AddRow(i);

                HtmlElement _el = webBrowser1.Document.GetElementById("lblSubItem;" + i.ToString());
                _el.InnerHtml = _ds.Tables[0].Rows[i]["sName"].ToString();
                // The sub-item id is kept on the label so bt_Click can rebuild each node from the
                // page alone.
                _el.SetAttribute("iSubItemId", _ds.Tables[0].Rows[i]["iSubItemId"].ToString());


                CDayUsePriceListNode lc_Price = _DayUsePriceList.GetNode(Convert.ToInt32(_ds.Tables[0].Rows[i]["iSubItemId"]));
                // A sub-item without a stored node keeps AddRow's defaults: blank price, 120
                // minutes in price, 30-minute extra interval.
                if (lc_Price != null)
                {
                    _el = webBrowser1.Document.GetElementById("tbcPrice;" + i.ToString());
                    _el.SetAttribute("value", lc_Price.cPrice.ToString());
                    // PrevValue records what was loaded, so bt_Click can tell edited fields from
                    // untouched ones by string comparison.
                    _el.SetAttribute("PrevValue", _el.GetAttribute("value"));


                    _el = webBrowser1.Document.GetElementById("ddliMinutesInPrice;" + i.ToString());
                    _el.SetAttribute("value", lc_Price.iMinutesInPrice.ToString());
                    _el.SetAttribute("PrevValue", _el.GetAttribute("value"));


                    _el = webBrowser1.Document.GetElementById("tbcPriceEachInterval;" + i.ToString());
                    _el.SetAttribute("value", lc_Price.cPriceEachInterval.ToString());
                    _el.SetAttribute("PrevValue", _el.GetAttribute("value"));


                    _el = webBrowser1.Document.GetElementById("ddliMinutesExtraInterval;" + i.ToString());
                    _el.SetAttribute("value", lc_Price.iMinutesExtraInterval.ToString());
                    _el.SetAttribute("PrevValue", _el.GetAttribute("value"));
                }



            }
        }

        /// <summary>
        /// The id is split on ';' and its first part picks the action, so "btUpdate" and
        /// "btUpdate;x" both save.
        /// </summary>
        public void bt_Click(string sId)
        {
            HtmlElement _el;
            string[] lc_s = sId.Split(Convert.ToChar(";"));

            switch (lc_s[0])
            {
                case "btCancel":
                    Close();
                    break;
                case "btUpdate":
                    bool _filled = true;
                    CWebService _Service = null;

                    if (_Token.eAppMode == AppMode.OnLine)
                    {
                        _Service = new CWebService(_Token);

                    }

                    CDayUsePriceList lc_DayUsePriceList = new CDayUsePriceList();
                    bool b_changed = false;

                    // Only primes the loop; each pass fetches row i again, and the loop ends at
                    // the first index with no label, e.g. rows 0 to 2 give nodes for i 0, 1 and 2
                    // and stop at i 3.
                    _el = webBrowser1.Document.GetElementById("lblSubItem;0");

                    int i = 0;
                    // After a found row, _el ends on that row's last dropdown, which is not null,
                    // so scanning goes on.
                    while (_el != null)
                    {
                        _el = webBrowser1.Document.GetElementById("lblSubItem;" + i.ToString());
                        if (_el != null)
                        {
                            CDayUsePriceListNode lc_node = new CDayUsePriceListNode();
                            lc_node.iItemId = _Token.iItemId;
                            lc_node.iSubItemId = Convert.ToInt32(_el.GetAttribute("iSubItemId"));
                            // Every node is saved as active.
                            lc_node.bActive = true;

                            _el = webBrowser1.Document.GetElementById("tbcPrice;" + i.ToString());
                            // An empty box keeps the default 0. Other text that can't be parsed stops
                            // the save before anything is written, and the error is shown.
                            try
                            {
                                lc_node.cPrice = Convert.ToDecimal(_el.GetAttribute("value"));
                            }
                            catch
                            { if (_el.GetAttribute("value").Length > 0) { webBrowser1.Document.GetElementById("lblRemark").InnerHtml = _mdb.Msg(45, _Token.eLang); return; } }

                            // A missing PrevValue attribute reads as an empty string, so a row
                            // that had no stored node counts as changed once its dropdowns hold
                            // their defaults.
                            if (_el.GetAttribute("value") != _el.GetAttribute("PrevValue"))
                                b_changed = true;


                            _el = webBrowser1.Document.GetElementById("ddliMinutesInPrice;" + i.ToString());

                            try
                            {
                                // Unparseable minute values are ignored and leave the node's
                                // default.
                                lc_node.iMinutesInPrice = Convert.ToInt32(_el.GetAttribute("value"));
                            }
                            catch
                            { }

                            if (_el.GetAttribute("value") != _el.GetAttribute("PrevValue"))
                                b_changed = true;

                            _el = webBrowser1.Document.GetElementById("tbcPriceEachInterval;" + i.ToString());
                            try
                            {
                                lc_node.cPriceEachInterval = Convert.ToDecimal(_el.GetAttribute("value"));
                            }
                            catch
                            { if (_el.GetAttribute("value").Length > 0) { webBrowser1.Document.GetElementById("lblRemark").InnerHtml = _mdb.Msg(45, _Token.eLang); return; } }
                            string _s = _el.GetAttribute("PrevValue");

                            if (_el.GetAttribute("value") != _s)
                                b_changed = true;

                            _el = webBrowser1.Document.GetElementById("ddliMinutesExtraInterval;" + i.ToString());
                            try
                            {
                                lc_node.iMinutesExtraInterval = Convert.ToInt32(_el.GetAttribute("value"));
                            }
                            catch
                            { }

                            if (_el.GetAttribute("value") != _el.GetAttribute("PrevValue"))
                                b_changed = true;



                            // Nodes are added in row order, which follows the order of the
                            // sub-item query.
                            lc_DayUsePriceList.Add(lc_node);
                        }
                        i++;
                    }


                    // With no changed field nothing is written, yet DialogResult is still set to
                    // OK below.
                    if (b_changed)
                    {
                        CtblTextLine lc_tbl = new CtblTextLine(_DBInterface);

                        lc_tbl.iItemId = _Token.iItemId;
                        lc_tbl.etblTextRefType = etblTextRefType_t.BnbItemActivities;
                        lc_tbl.iRefId = 1;
                        // Serialized with ToString so that DocumentCompleted can read it back with
                        // FromString.
                        lc_tbl.sText = lc_DayUsePriceList.ToString();
                        lc_tbl.InsUpd();

                        if (_Token.eAppMode == AppMode.OnLine)
                        {
                            // In online mode replication starts on another thread after the local
                            // write.
                            CDoRepl.ReplOnDiferentThread(_Token);
                        }

                        _el = webBrowser1.Document.GetElementById("lblRemark");
                        if (_filled)
                            _el.InnerHtml = _mdb.Msg(6, _Token.eLang);
                        else
                            _el.InnerHtml = _mdb.Msg(45, _Token.eLang);
                    }


                    // If the form was opened with ShowDialog, setting DialogResult also closes it.
                    DialogResult = DialogResult.OK;


                    break;
                case "btActivitiesJoinExtras":
                    // Opens the extras form modally; this form waits until it is closed.
                    ActivityJoinExtras frmExtras = new ActivityJoinExtras(_Token, _mdb, 0, 0);
                    frmExtras.ShowDialog();

                    break;
               


            }

        }

        /// <summary>
        /// Grows the list of description rows: leaving the last tbsDesc field with text in it adds
        /// the next row, e.g. leaving tbsDesc;2 when tbsDesc;3 does not exist calls AddRow(3).
        /// </summary>
        public void OnBlur(string sId, string sValue)
        {
            string[] _parm = sId.Split(Convert.ToChar(";"));
            

            switch (_parm[0])
            {
                case "tbsDesc":

                    int _cont = Convert.ToInt32(_parm[1]);

                    if (webBrowser1.Document.GetElementById("tbsDesc;" + (_cont + 1).ToString()) == null)
                    {
                        if (webBrowser1.Document.GetElementById("tbsDesc;" + _cont.ToString()).GetAttribute("value").Length > 0)
                        {

                            AddRow(_cont + 1);
                        }
                    }

             

                    break;
            }
        }

        /// <summary>
        /// Switches the keyboard input language to the one named by the page, except that Esh
        /// always uses "en"; errors are logged, not rethrown.
        /// </summary>
        public void On_Activate(string sId, string sName)
        {
            try
            {
                if (_Token.eLang == eLang_t.Esh)
                    sName = "en";

                EZMisc.CMisc.InputLang(sName);
                string[] _parm = sId.Split(Convert.ToChar(";"));

                HtmlElement _el = webBrowser1.Document.GetElementById(_parm[0] + ";" + (Convert.ToInt16(_parm[1]) + 1).ToString());

                return;
            }
            catch (Exception _ex)
            {
                CLogger.LogErr("RoomInfo.On_Activate", _ex);
            }
        }

        /// <summary>
        /// Row 0 exists in the template. Any other row is cloned from row 0's HTML with ";0" in its
        /// ids changed to ";i", and its dropdown options are then cleared and added again.
        /// </summary>
        void AddRow(int i)
        {
            HtmlElement _el;

            if (i > 0)
            {
                // Page script creates the empty container tdMain;i, which is then filled with a
                // copy of row 0.
                webBrowser1.Document.InvokeScript("AddRow", new string[] { i.ToString() });

                _el = webBrowser1.Document.GetElementById("tdMain;" + i.ToString());
                HtmlElement _el0 = webBrowser1.Document.GetElementById("tdMain;0");
                // Renaming ";0" to ";i" keeps ids unique per row, e.g. "tbcPrice;0" becomes
                // "tbcPrice;3".
                _el.InnerHtml = _el0.InnerHtml.Replace(";0", ";" + i.ToString());
            }


            string _sTime = "";
            string _sHours = _mdb.Translate("Hours", _Token.eLang);
            string _sMinutes = _mdb.Translate("Minutes", _Token.eLang);
           

            _el = webBrowser1.Document.GetElementById("ddliMinutesInPrice;" + i.ToString());
            // Row markup copied from row 0 carries its options; they are cleared before the fill.
            webBrowser1.Document.InvokeScript("DdlClear", new string[] { _el.Id });

            // Steps every 15 minutes from 00:00 to 12:45, storing total minutes as the option
            // value: 00:15 gives "15 Minutes" (15), 01:00 gives "1 Hours" (60), 01:30 gives "1:30"
            // (90), 12:00 gives "12 Hours" (720). From 04:00 on only whole hours get a label, so
            // 04:15 is skipped.
            for (DateTime _dt = Convert.ToDateTime("2001-01-01"); _dt.Hour < 13; _dt = _dt.AddMinutes(15))
            {
                _sTime = "";
                if (_dt.Hour == 0)
                {
                    _sTime = _dt.Minute.ToString() + " " + _sMinutes;
                }
                else if(_dt.Minute == 0)
                {
                    _sTime = _dt.Hour.ToString() + " " + _sHours;
                }
                else if (_dt.Hour < 4)
                {
                    _sTime = _dt.Hour.ToString() + ":" + _dt.Minute.ToString();
                }
               
               

                if(_sTime.Length>0)
                    webBrowser1.Document.InvokeScript("AddOption", new string[] { _el.Id, _sTime, ( _dt.Hour * 60 + _dt.Minute).ToString() } );
            }

            // Default is 120 minutes, the "2 Hours" option.
            _el.SetAttribute("value", "120");



            _el = webBrowser1.Document.GetElementById("ddliMinutesExtraInterval;" + i.ToString());
            // Row markup copied from row 0 carries its options; they are cleared before the fill.
            webBrowser1.Document.InvokeScript("DdlClear", new string[] { _el.Id });


            // The extra interval offers only 5, 10, 15, 30 and 60 minutes, stored as plain minute
            // counts.
            int _time = 5;
            _sTime = _time.ToString() + " " + _sMinutes;
            webBrowser1.Document.InvokeScript("AddOption", new string[] { _el.Id, _sTime, _time.ToString() });

            _time = 10;
            _sTime = _time.ToString() + " " + _sMinutes;
            webBrowser1.Document.InvokeScript("AddOption", new string[] { _el.Id, _sTime, _time.ToString() });

            _time = 15;
            _sTime = _time.ToString() + " " + _sMinutes;
            webBrowser1.Document.InvokeScript("AddOption", new string[] { _el.Id, _sTime, _time.ToString() });

            _time = 30;
            _sTime = _time.ToString() + " " + _sMinutes;
            webBrowser1.Document.InvokeScript("AddOption", new string[] { _el.Id, _sTime, _time.ToString() });

            _time = 60;
            _sTime = _time.ToString() + " " + _sMinutes;
            webBrowser1.Document.InvokeScript("AddOption", new string[] { _el.Id, _sTime, _time.ToString() });

            // Default extra interval is 30 minutes.
            _el.SetAttribute("value", "30");

        }

     
        private void eNew_Click(object sender, HtmlElementEventArgs e)
        {
            
        }

        private void e_LostFocus(object sender, HtmlElementEventArgs e)
        {

            // Forwards the element's id to OnBlur with an empty value.
            OnBlur(((System.Windows.Forms.HtmlElement)(sender)).Id, "");
        }

        private void e_KeyPress(object sender, HtmlElementEventArgs e)
        {
            // Lets digits (key codes 48 to 57) and Enter (13) through; any other key is cancelled
            // by setting ReturnValue to false.
            if (e.KeyPressedCode >= 48 && e.KeyPressedCode <= 57)
            {
                // OK
            }
            else if (e.KeyPressedCode == 13)
            {
                // OK
            }

            else
            {

                e.ReturnValue = false;

            }  
        }

        private void DayUsePriceList_ResizeEnd(object sender, EventArgs e)
        {
            // Saves the geometry in the "width,height,left,top" order that Load reads back by
            // index.
            _mdb.SetParam(this.Name + "Size", this.Width.ToString() + "," + this.Height.ToString() + "," + this.Left.ToString() + "," + this.Top.ToString());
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
        /// The browser fills the whole client area, the form starts right-to-left, and the Load and
        /// ResizeEnd handlers that drive the page setup and geometry saving are attached here.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(DayUsePriceList));
            this.webBrowser1 = new WebBrowser();
            this.SuspendLayout();

            this.webBrowser1.Dock = DockStyle.Fill;
            this.webBrowser1.Location = new Point(0, 0);
            this.webBrowser1.MinimumSize = new Size(20, 20);
            this.webBrowser1.Name = "webBrowser1";
            this.webBrowser1.Size = new Size(760, 635);
            this.webBrowser1.TabIndex = 0;

            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(760, 635);
            this.Controls.Add(this.webBrowser1);
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DayUsePriceList";
            this.RightToLeft = RightToLeft.Yes;
            this.Text = "DayUsePriceList";
            this.Load += new EventHandler(this.DayUsePriceList_Load);
            this.ResizeEnd += new EventHandler(this.DayUsePriceList_ResizeEnd);
            this.ResumeLayout(false);
        }
    }
}
