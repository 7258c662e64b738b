/*
 * Lets the user choose which activities an item's extras are joined to, through an HTML page in a
 * WebBrowser whose script calls back into this form's public methods. On load the page template is
 * fetched, its handler names are rewritten to window.external calls, and the saved window geometry
 * is restored. Once the page has loaded, the activity and department data are read, and LoadData
 * builds one checkbox row per activity, ticking those already joined. bt_Click routes page events
 * by the id part before the first ';'. Its update branch writes only the rows whose tick differs
 * from the value recorded at load, then closes the dialog.
 */
using System;
using System.Data;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Windows.Forms;
using EldeTro;
using EZdb;
using EZMisc;
using CalvoNix;

namespace GarbeZa.Forms
{
    /// <summary>
    /// Summary description for ActivityJoinExtras.
    /// </summary>
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    [ComVisible(true)]
    public class ActivityJoinExtras : Form
    {
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Hosts the page; ObjectForScripting is set to this form on load, so script calls to
        /// window.external reach the public methods below.
        /// </summary>
        private WebBrowser webBrowser1;

        private CMdb _mdb;
        private CInfoToken _Token;
        /// <summary>
        /// Created only in online mode, the first time an update or delete needs it, and reused
        /// after that.
        /// </summary>
        private CWebService _Service;

        private DataSet _dsActivities;
        private DataSet _dsExtras;
        /// <summary>
        /// Both stay 0 unless the constructor gets a positive extra item id; a zero _iExtraId makes
        /// the queries cover every extra of the current item instead of one.
        /// </summary>
        private short _iExtraItemId = 0;
        private int _iExtraId = 0;

        /// <summary>
        /// Keeps the token and database handle and takes the extra ids only when a_iExtraItemId is
        /// positive. Any language other than Esh switches the form to left-to-right, and the
        /// designer caption is translated.
        /// </summary>
        public ActivityJoinExtras(CInfoToken a_Token, CMdb a_mdb, short a_iExtraItemId, int a_iExtraId)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            _Token = a_Token;
            _mdb = a_mdb;
            if (a_iExtraItemId > 0)
            {
                _iExtraItemId = a_iExtraItemId;
                _iExtraId = a_iExtraId;
            }

            if (_Token.eLang != EldeTro.eLang_t.Esh)
            {
                // left to right
                this.RightToLeft = RightToLeft.No;
            }

            this.Text = _mdb.Translate(this.Text, _Token.eLang);
        }

        private void ActivityJoinExtras_Load(object sender, EventArgs e)
        {
            // Set before the page loads so that the page's window.external calls reach this form.
            webBrowser1.ObjectForScripting = this;
            try
            {
                // The stored value is "width,height,left,top", as written by
                // ActivityJoinExtras_ResizeEnd; "476,406,100,50" gives Width 476, Height 406, Left
                // 100, Top 50. A missing or malformed value throws, and the empty catch keeps the
                // designer size and position.
                string[] RoomInfoSize = _mdb.GetParam(this.Name + "Size").Split(Convert.ToChar(","));
                this.Height = Convert.ToInt32(RoomInfoSize[1]);
                this.Width = Convert.ToInt32(RoomInfoSize[0]);
                this.Left = Convert.ToInt32(RoomInfoSize[2]);
                this.Top = Convert.ToInt32(RoomInfoSize[3]);

            }
            catch
            {

            }

            // The replacements below turn the template's plain handler calls into window.external
            // calls on this form, and point image and stylesheet paths at the token's directories.
            string html = CWasMisc.InnerHTML("ActivitiesJoinExtras.htm", _mdb, _Token, _Token.eLang);

            html = html.Replace("bt_Click(this.id)", "window.external.bt_Click(this.id)");
            html = html.Replace("On_Click(", "window.external.On_Click(");
            html = html.Replace("On_Activate", "window.external.On_Activate");
            html = html.Replace("OnBlur(", "window.external.OnBlur(");
            html = html.Replace("ddl_Change(this.id)", "window.external.ddlChange(this.id)");
            html = html.Replace("Images/", _Token.sImagesDir);
            html = html.Replace("Css\\", _Token.sCssDir);
            html = html.Replace("Default.css", "Hotel.css");
            html = html.Replace("On_KeyDown(this.id)", "window.external.On_KeyDown(this.id)");

            // Setting DocumentText loads the page asynchronously, so the rows are filled in
            // DocumentCompleted, once the elements looked up by id exist.
            webBrowser1.DocumentText = html;
            webBrowser1.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(webBrowser1_DocumentCompleted);
        }

        /// <summary>
        /// Caches the activities, fills the department dropdown and preselects the edited extra's
        /// department, then builds the rows through LoadData.
        /// </summary>
        private void webBrowser1_DocumentCompleted(object sender, System.Windows.Forms.WebBrowserDocumentCompletedEventArgs e)
        {
            // Covers activities of both the current item and its parent item. A null department is
            // read as 0, so the "General" option (value 0) can select them in LoadData.
            string sQuery = "select iItemId, iActivityId, sDesc, case when iDeptId is null then 0 else iDeptId end as iDeptId from ActivitiesTypes where (iItemId = @iItemId or iItemId = @iParentItemId) ORDER BY sDesc";
            sQuery = sQuery.Replace("@iItemId", _Token.iItemId.ToString());
            sQuery = sQuery.Replace("@iParentItemId", _Token.iParentItemId.ToString());
            _dsActivities = _mdb.ds(sQuery);

            sQuery = "select iItemId, iExtraId, sDesc from ItemExtrasPriceList where iItemId = @iItemId ";
            sQuery = sQuery.Replace("@iItemId", _Token.iItemId.ToString());
            if (_iExtraId > 0)
            {
                sQuery = sQuery + " and iExtraId=" + _iExtraId.ToString();
            }
            sQuery = sQuery + " ORDER BY sDesc";
            _dsExtras = _mdb.ds(sQuery);
            #region ComboBoxs LOAD
            HtmlElement ddlDepts = webBrowser1.Document.GetElementById("ddlDepts");
            // The fixed options come first: "All" with -1, which turns the filter off in LoadData;
            // "General" with 0; and "spa" with 5. The parent item's departments are appended after
            // them.
            webBrowser1.Document.InvokeScript("AddOption", new string[] { ddlDepts.Id, _mdb.Translate("All", _Token.eLang), "-1" });
            webBrowser1.Document.InvokeScript("AddOption", new string[] { ddlDepts.Id, _mdb.Translate("General", _Token.eLang), "0" });
            webBrowser1.Document.InvokeScript("AddOption", new string[] { ddlDepts.Id, _mdb.Translate("spa", _Token.eLang), "5" });

            sQuery = "select iDeptId, sDesc from ExtrasDepartments where iItemId = "
                + _Token.iParentItemId.ToString();
            DataSet dsDepts = _mdb.ds(sQuery);
            for (int iRow = 0; iRow < dsDepts.Tables[0].Rows.Count; iRow++)
            {
                webBrowser1.Document.InvokeScript("AddOption"
                    , new string[] { ddlDepts.Id
                    , dsDepts.Tables[0].Rows[iRow]["sDesc"].ToString()
                    , dsDepts.Tables[0].Rows[iRow]["iDeptId"].ToString()
                });
            }

            // For a single edited extra, the dropdown is set to that extra's iExtraType; if the
            // scalar query fails, 0 ("General") is selected.
            if (_iExtraId > 0)
            {
                sQuery = "select iExtraType as iDeptId from ItemExtrasPriceList where iItemId = " + _Token.iItemId.ToString()
                    + " and iExtraId = " + _iExtraId.ToString();
                int iDeptId = 0;
                try
                {
                    iDeptId = _mdb.ExecuteIntScalar(sQuery);
                }
                catch
                {

                }
                ddlDepts.SetAttribute("value", iDeptId.ToString());
            }
            #endregion

            // Must come after the dropdown value is set, because LoadData reads it to filter the
            // activities.
            LoadData();
        }
        /// <summary>
        /// Rebuilds the checkbox rows from the cached activities, filtered by the selected
        /// department. It ticks the activities that already have an active join (bStatus = 1) to
        /// the current item's extras and records each row's starting state in PrevValue for
        /// bt_Click's update branch.
        /// </summary>
        private void LoadData()
        {
            string sQuery = "SELECT AJE.iActivityItemId, AJE.iExtraItemId, EX.iExtraId, EX.sDesc, T.iActivityId, T.sDesc";
            sQuery += " FROM ActivitiesJoinExtras as AJE inner join ActivitiesTypes as T on AJE.iActivityItemId = T.iItemId and AJE.iActivityId = T.iActivityId inner join ItemExtrasPriceList as EX on AJE.iExtraItemId = EX.iItemId and AJE.iExtraId = EX.iExtraId";
            sQuery += " WHERE \tAJE.bStatus = 1 and AJE.iExtraItemId = @iItemId ";
            if (_iExtraId > 0)
            {
                sQuery = sQuery + " and EX.iExtraId = " + _iExtraId.ToString();
            }
            sQuery = sQuery.Replace("@iItemId", _Token.iItemId.ToString());
            DataSet dsExtraActivity = _mdb.ds(sQuery);

            HtmlElement ddlDepts = webBrowser1.Document.GetElementById("ddlDepts");
            // A value of 3 gives the filter "iDeptId=3"; -1 ("All") gives an empty filter, which
            // shows every cached activity.
            int iDeptId = Convert.ToInt32(ddlDepts.GetAttribute("value"));
            DataView dv = _dsActivities.Tables[0].DefaultView;
            dv.RowFilter = (iDeptId > -1 ? "iDeptId=" + iDeptId.ToString() : "");
            // Row 0 belongs to the template and is reset here (tick cleared, label blanked) before
            // filling. The loop calls AddRow(0) again for the first activity and creates rows 1
            // onward.
            AddRow(0);
            HtmlElement e = webBrowser1.Document.GetElementById("tdlblActivityDesc;" + 0.ToString());
            e.InnerHtml = "";
            for (int i = 0; i < dv.Count; i++)
            {
                AddRow(i);
                DataRowView dr = dv[i];

                // The ids are kept on the checkbox itself, so the update branch can rebuild the
                // join line from the element alone. PrevValue starts as "False".
                e = webBrowser1.Document.GetElementById("chkiActivityId;" + i.ToString());
                e.SetAttribute("iActivityItemId", dr["iItemId"].ToString());
                e.SetAttribute("iActivityId", dr["iActivityId"].ToString());
                e.SetAttribute("PrevValue", false.ToString());

                e = webBrowser1.Document.GetElementById("tdlblActivityDesc;" + i.ToString());
                e.InnerHtml = dr["sDesc"].ToString();

            }
            // Each joined activity ticks the first row whose stored item id and activity id both
            // match as text. A joined activity that the department filter removed matches no row.
            for (int iRow = 0; iRow < dsExtraActivity.Tables[0].Rows.Count; iRow++)
            {
                DataRow drExtraActivity = dsExtraActivity.Tables[0].Rows[iRow];
                bool bFound = false;
                for (int i = 0; !bFound && i < dv.Count; i++)
                {
                    e = webBrowser1.Document.GetElementById("chkiActivityId;" + i.ToString());
                    if (e.GetAttribute("iActivityItemId") == drExtraActivity["iActivityItemId"].ToString()
                        && e.GetAttribute("iActivityId") == drExtraActivity["iActivityId"].ToString())
                    {
                        e.SetAttribute("checked", "checked");
                        // Stores "True", so a tick the user leaves alone compares equal in
                        // bt_Click and is not written again.
                        e.SetAttribute("PrevValue", true.ToString());
                        bFound = true;
                    }
                }
            }
        }

        public void bt_Click(string sId)
        {
            HtmlElement hEle;
            string[] sIds = sId.Split(Convert.ToChar(";"));
            int iLine;
            switch (sIds[0])
            {
                case "chkAll":
                    hEle = webBrowser1.Document.GetElementById(sId);
                    bool bCheck = (hEle.GetAttribute("checked") == true.ToString());
                    // Walks the rows by id from 0 until a lookup returns null. With rows 0 to 2,
                    // looking up "chkiActivityId;3" ends the loop, so every existing row takes the
                    // state of the "All" checkbox.
                    hEle = webBrowser1.Document.GetElementById("chkiActivityId;0");
                    for (int i = 0; hEle != null; i++)
                    {
                        hEle = webBrowser1.Document.GetElementById("chkiActivityId;" + i.ToString());
                        if (hEle != null)
                        {
                            hEle.SetAttribute("checked", bCheck ? "checked" : "");
                        }
                    }
                    break;
                case "ddlDepts":
                    LoadData();
                    break;
                case "ddliActivityId":
                    // Choosing in the last line's dropdown appends the next line; if that line
                    // already exists, nothing is added.
                    iLine = Convert.ToInt32(sIds[1]);
                    hEle = webBrowser1.Document.GetElementById("ddliActivityId;" + (iLine + 1).ToString());
                    if (hEle == null)
                    {
                        AddRow(iLine + 1);
                    }
                    break;
                case "rdByActivities":
                case "rdByExtras":
                    LoadData();
                    break;
                case "btCancel":
                    // Setting DialogResult on a modal form closes it.
                    DialogResult = DialogResult.Cancel;
                    break;
                case "btUpdate":
                    this.Cursor = Cursors.WaitCursor;
                    // Stays true unless the last insert attempted returns false; in that case the
                    // reload is skipped.
                    bool bReload = true;
                    if (_Token.eAppMode == EldeTro.AppMode.OnLine && _Service == null)
                    {
                        _Service = new CWebService(_Token);
                    }

                    // A single line object serves every row; its fields are overwritten for each
                    // row before Ins or Del is called.
                    CActivityJoinExtrasLine joinExtras = new CActivityJoinExtrasLine();
                    hEle = webBrowser1.Document.GetElementById("chkiActivityId;0");
                    for (int i = 0; hEle != null; i++)
                    {
                        hEle = webBrowser1.Document.GetElementById("chkiActivityId;" + i.ToString());
                        if (hEle != null)
                        {
                            joinExtras.iExtraItemId = _Token.iItemId;
                            joinExtras.bStatus = true;
                            bool bZero = false;
                            try
                            {
                                // LoadData stored these ids as text. A conversion failure sets
                                // both to 0, which keeps the row out of the insert branch.
                                joinExtras.iActivityItemId = Convert.ToInt16(hEle.GetAttribute("iActivityItemId"));
                                joinExtras.iActivityId = Convert.ToInt16(hEle.GetAttribute("iActivityId"));
                            }
                            catch
                            {
                                joinExtras.iActivityItemId = joinExtras.iActivityId = 0;
                            }
                            // A row counts as changed when its checked text differs from
                            // PrevValue, e.g. "True" against "False" after the user ticks it.
                            bool bChanged = (hEle.GetAttribute("checked") != hEle.GetAttribute("PrevValue"));
                            // Every line uses the edited extra id, or 0 when all of the item's
                            // extras are shown.
                            joinExtras.iExtraId = Convert.ToInt16(_iExtraId);

                            if (_Token.eAppMode == AppMode.OnLine)
                            {
                                joinExtras._Service = _Service;
                            }

                            joinExtras._mdb = _mdb;
                            if (bChanged || bZero)
                            {
                                // Ticked rows are inserted only when both item ids are positive
                                // and either the activity id or the extra id is positive. Unticked
                                // rows go to Del, and a failed delete shows message 196 while the
                                // loop continues.
                                if (hEle.GetAttribute("checked") == true.ToString())
                                {
                                    // insert or update to db
                                    if ((joinExtras.iActivityId > 0 || joinExtras.iExtraId > 0) &&
                                         (joinExtras.iActivityItemId > 0 && joinExtras.iExtraItemId > 0))
                                    {
                                        bReload = joinExtras.Ins();
                                    }
                                }
                                else
                                {
                                    //  del from db
                                    if (!joinExtras.Del())
                                    {
                                        CMsg.Show(_Token,
                                            _mdb.Msg(196, _Token.eLang),
                                            MessageBoxButtons.OK,
                                            MessageBoxIcon.Asterisk);
                                    }
                                }
                            }
                        }
                    }
                    // After all rows are written, online mode starts replication on another
                    // thread. The price list's join flag is then updated, and the rows are
                    // reloaded so PrevValue matches the saved state before the dialog closes with
                    // OK.
                    if (_Token.eAppMode == AppMode.OnLine)
                    {
                        CDoRepl.ReplOnDiferentThread(_Token);
                    }
                    _mdb.UpdItemExtrasPriceList_bIsJoinActivity();
                    if (bReload)
                    {
                        LoadData();
                    }
                    this.Cursor = Cursors.Default;
                    DialogResult = DialogResult.OK;
                    break;

                // If the line's delete button carries an iActivityId, a delete line is built from
                // that button's four id attributes and a Yes/No prompt (message 98) comes before
                // the Del branch. Otherwise only the line's activity and extra dropdowns are reset
                // to 0.
                case "btDelete":
                    iLine = Convert.ToInt32(sIds[1]);
                    hEle = webBrowser1.Document.GetElementById("btDelete;" + iLine.ToString());
                    if (hEle.GetAttribute("iActivityId").Length > 0)
                    {
                        CActivityJoinExtrasLine delExtras = new CActivityJoinExtrasLine();
                        delExtras._mdb = _mdb;
                        if (_Token.eAppMode == AppMode.OnLine)
                        {
                            if (_Service == null)
                            {
                                _Service = new CWebService(_Token);
                            }
                            delExtras._Service = _Service;
                        }
                        delExtras.iActivityId = Convert.ToInt16(hEle.GetAttribute("iActivityId"));
                        delExtras.iActivityItemId = Convert.ToInt16(hEle.GetAttribute("iActivityItemId"));
                        delExtras.iExtraItemId = Convert.ToInt16(hEle.GetAttribute("iExtraItemId"));
                        delExtras.iExtraId = Convert.ToInt16(hEle.GetAttribute("iExtraId"));
                        if (CMsg.Show(_Token,
                            _mdb.Msg(98, _Token.eLang),
                            MessageBoxButtons.YesNo,
                            MessageBoxIcon.Question) == DialogResult.OK)
                        {
                            if (delExtras.Del())
                            {
                                LoadData();
                            }
                            else
                            {
                                CMsg.Show(_Token,
                                    _mdb.Msg(196, _Token.eLang),
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Asterisk);
                            }

                        }
                    }
                    else
                    {
                        hEle = webBrowser1.Document.GetElementById("ddliActivityId;" + iLine.ToString());
                        hEle.SetAttribute("value", "0");
                        hEle = webBrowser1.Document.GetElementById("ddliExtraId;" + iLine.ToString());
                        hEle.SetAttribute("value", "0");
                    }
                    break;
            }
        }

        /// <summary>
        /// Leaving the last line's description box with text in it appends a new line. A blur on
        /// "tbsDesc;2" with no "tbsDesc;3" and a non-empty value calls AddRow(3); sValue is not
        /// read.
        /// </summary>
        public void OnBlur(string sId, string sValue)
        {
            string[] sPars = sId.Split(Convert.ToChar(";"));
            if (sPars[0] == "tbsDesc")
            {
                int iLine = Convert.ToInt32(sPars[1]);
                if (webBrowser1.Document.GetElementById("tbsDesc;" + (iLine + 1).ToString()) == null)
                {
                    if (webBrowser1.Document.GetElementById("tbsDesc;" + iLine.ToString()).GetAttribute("value").Length > 0)
                    {
                        AddRow(iLine + 1);
                    }
                }
            }
        }

        /// <summary>
        /// Switches the keyboard input language to sName when a field is activated, but forces "en"
        /// when the token language is Heb. Any exception, such as an id with no ';' part, is logged
        /// instead of reaching the page script.
        /// </summary>
        public void On_Activate(string sId, string sName)
        {
            try
            {
                if (_Token.eLang == EldeTro.eLang_t.Heb)
                {
                    sName = "en";
                }

                EZMisc.CMisc.InputLang(sName);
                string[] sPars = sId.Split(Convert.ToChar(";"));
                HtmlElement e = webBrowser1.Document.GetElementById(sPars[0] + ";" + (Convert.ToInt16(sPars[1]) + 1).ToString());
            }
            catch (Exception ex)
            {
                EldeTro.CLogger.LogErr("RoomInfo.On_Activate", ex);
            }
        }

        /// <summary>
        /// Has the page script AddRow2 create row i. For i &gt; 0, it copies the width and
        /// alignment of row 0's cells and builds the row's checkbox from row 0's checkbox (class,
        /// style, size, maxlength, title). For i = 0 the template row already exists, so only its
        /// tick is cleared.
        /// </summary>
        private void AddRow(int i)
        {
            webBrowser1.Document.InvokeScript("AddRow2", new string[] { i.ToString() });
            if (i > 0)
            {
                string sTdId = "chkiActivityId";
                HtmlElement eTd = webBrowser1.Document.GetElementById("td" + sTdId + ";" + i.ToString());
                HtmlElement eSrc = webBrowser1.Document.GetElementById("td" + sTdId + ";" + (0).ToString());

                eTd.SetAttribute("width", eSrc.GetAttribute("width"));
                eTd.SetAttribute("align", eSrc.GetAttribute("align"));

                HtmlElement eNew = webBrowser1.Document.CreateElement("INPUT");
                eNew.SetAttribute("type", "checkbox");
                eNew.SetAttribute("id", sTdId + ";" + i.ToString());
                eSrc = webBrowser1.Document.GetElementById(sTdId + ";0");
                eNew.SetAttribute("classname", eSrc.GetAttribute("classname"));
                eNew.Style = eSrc.Style;
                eNew.SetAttribute("style", eSrc.GetAttribute("style"));
                eNew.SetAttribute("size", eSrc.GetAttribute("size"));
                eNew.SetAttribute("maxlength", eSrc.GetAttribute("maxlength"));
                eNew.SetAttribute("title", eSrc.GetAttribute("title"));
                // The created checkbox gets no handler from the template markup, so its click is
                // attached here and passed to bt_Click with its id.
                eNew.Click += new HtmlElementEventHandler(eNew_Click);
                eTd.AppendChild(eNew);

                sTdId = "lblActivityDesc";
                eTd = webBrowser1.Document.GetElementById("td" + sTdId + ";" + i.ToString());
                eSrc = webBrowser1.Document.GetElementById("td" + sTdId + ";" + (0).ToString());

                eTd.SetAttribute("width", eSrc.GetAttribute("width"));
                eTd.SetAttribute("align", eSrc.GetAttribute("align"));
            }
            else
            {
                HtmlElement hEle = webBrowser1.Document.GetElementById("chkiActivityId;0");
                hEle.SetAttribute("checked", "");
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ActivityJoinExtras));
            this.webBrowser1 = new System.Windows.Forms.WebBrowser();
            this.SuspendLayout();
            // 
            // webBrowser1
            // 
            this.webBrowser1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webBrowser1.Location = new System.Drawing.Point(0, 0);
            this.webBrowser1.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowser1.Name = "webBrowser1";
            this.webBrowser1.Size = new System.Drawing.Size(476, 406);
            this.webBrowser1.TabIndex = 0;
            // 
            // ActivityJoinExtras
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(476, 406);
            this.Controls.Add(this.webBrowser1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ActivityJoinExtras";
            this.Text = "ActivityJoinExtras";
            this.Load += new System.EventHandler(this.ActivityJoinExtras_Load);
            this.ResizeEnd += new System.EventHandler(this.ActivityJoinExtras_ResizeEnd);
            this.ResumeLayout(false);

        }
        #endregion

        private void eNew_Click(object sender, HtmlElementEventArgs e)
        {
            bt_Click(((HtmlElement) sender).Id);
        }

        /// <summary>
        /// Passes a lost-focus event to OnBlur with an empty value.
        /// </summary>
        private void e_LostFocus(object sender, HtmlElementEventArgs e)
        {
            OnBlur(((HtmlElement) sender).Id, "");
        }
        /// <summary>
        /// Only digits (key codes 48 to 57) and Enter (13) get through; setting ReturnValue to
        /// false cancels any other key.
        /// </summary>
        private void e_KeyPress(object sender, HtmlElementEventArgs e)
        {
            string sKey = ((HtmlElement)sender).GetAttribute("value");
            if (e.KeyPressedCode < 48 || e.KeyPressedCode > 57)
            {
                if (e.KeyPressedCode != 13)
                {
                    e.ReturnValue = false;
                }
            }

        }

        /// <summary>
        /// Saves width, height, left and top in the order ActivityJoinExtras_Load reads them back
        /// by index.
        /// </summary>
        private void ActivityJoinExtras_ResizeEnd(object sender, EventArgs e)
        {
            _mdb.SetParam(this.Name + "Size", this.Width.ToString()
                + "," + this.Height.ToString()
                + "," + this.Left.ToString()
                + "," + this.Top.ToString());
        }
    }
}
