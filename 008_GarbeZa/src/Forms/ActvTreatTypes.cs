/*
 * Edits the current item's activity treatment types as rows of inputs in an embedded browser and
 * saves the rows the user changed. After the page template loads, DocumentCompleted creates the
 * row map once, reads the parent item's departments and calls LoadGui. LoadGui adds a page row per
 * stored type plus one blank row and seeds each line's Value and PrevValue with the stored fields.
 * Typing a description into the last row appends another blank row through OnBlur. On btUpdate,
 * bt_Click compares Value with PrevValue field by field, saves changed rows with InsUpd, reports
 * the outcome in lblRemark and reloads the rows.
 */
namespace GarbeZa.Forms
{
    using EldeTro;
    using EZdb;
    using EZMisc;
    using CalvoNix;
    using System;
    using System.ComponentModel;
    using System.Data;
    using System.Drawing;
    using System.Runtime.InteropServices;
    using System.Security.Permissions;
    using System.Windows.Forms;

    /// <summary>
    /// Needed so the page's window.external calls can reach bt_Click, OnBlur and On_Activate on
    /// this form.
    /// </summary>
    [ComVisible(true), PermissionSet(SecurityAction.Demand, Name="FullTrust")]
    public class ActvTreatTypes : Form
    {
        private CMdb _mdb;
        private CInfoToken _Token;
        /// <summary>
        /// The parent item's departments, read again on each page completion; AddRow lists them in
        /// every department drop-down after the two fixed options.
        /// </summary>
        private DataSet _dsDepts;
        private int _iFilterDisplayByExample;
        /// <summary>
        /// Maps each row index to a line over the page controls. It is created in DocumentCompleted
        /// and must exist before LoadGui or AddRow touch a row.
        /// </summary>
        private CActvTreatType_GuiLines _GuiLines;
        private IContainer components;
        private WebBrowser webBrowser1;
        /// <summary>
        /// One dialog serves every btClr click, so when the clicked image has no parsable Value the
        /// last picked color is shown.
        /// </summary>
        private ColorDialog colorDialog1;

        public ActvTreatTypes(CInfoToken a_Token, CMdb a_mdb)
        {
            this.InitializeComponent();
            this._Token = a_Token;
            this._mdb = a_mdb;
            if (this._Token.eLang != eLang_t.Heb)
            {
                this.RightToLeft = System.Windows.Forms.RightToLeft.No;
            }
            this.Text = this._mdb.Translate(this.Text, this._Token.eLang);
        }

        private void ActvTreatTypes_Load(object sender, EventArgs e)
        {
            string str;
            this.webBrowser1.ObjectForScripting = this;
            try
            {
                string[] strArray = this._mdb.GetParam(this.Name + "Size").Split(new char[] { Convert.ToChar(",") });
                this.Height = Convert.ToInt32(strArray[1]);
                this.Width = Convert.ToInt32(strArray[0]);
                this.Left = Convert.ToInt32(strArray[2]);
                this.Top = Convert.ToInt32(strArray[3]);
            }
            catch
            {
            }
            // The template's inline handler calls are redirected to window.external so they reach
            // this form, and image and stylesheet paths are pointed at the token's directories.
            str = CWasMisc.InnerHTML("ActvTreatTypes.htm", this._mdb, this._Token, this._Token.eLang);
            str = str.Replace("bt_Click(this.id)", "window.external.bt_Click(this.id)");
            str = str.Replace("On_Click(", "window.external.On_Click(");
            str = str.Replace("On_Activate", "window.external.On_Activate");
            str = str.Replace("OnBlur(", "window.external.OnBlur(");
            str = str.Replace("ddl_Change(this.id)", "window.external.ddlChange(this.id)");
            str = str.Replace("Images/", this._Token.sImagesDir);
            str = str.Replace(@"Css\", this._Token.sCssDir);
            str = str.Replace("Default.css", "Hotel.css");
            str = str.Replace("On_KeyDown(this.id)", "window.external.On_KeyDown(this.id)");
            // DocumentCompleted runs once this text has loaded; only then do row 0 and the page
            // scripts AddRow, AddOption and DdlClear exist.
            this.webBrowser1.DocumentText = str;
            this.webBrowser1.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(this.webBrowser1_DocumentCompleted);
        }

        private void ActvTreatTypes_ResizeEnd(object sender, EventArgs e)
        {
            // Written as Width,Height,Left,Top, the order ActvTreatTypes_Load reads back.
            this._mdb.SetParam(this.Name + "Size", this.Width.ToString() + "," + this.Height.ToString() + "," + this.Left.ToString() + "," + this.Top.ToString());
        }

        /// <summary>
        /// Ids have the form "control;row". btCancel closes with Cancel, btClr picks a color for
        /// that row and btUpdate saves. Any other id, such as a checkbox or a department list
        /// forwarded by eNew_Click, returns without effect. Unlike btCancel, btUpdate leaves the
        /// form open.
        /// </summary>
        public void bt_Click(string sId)
        {
            bool bChanged;
            HtmlElement element;
            string[] strArray = sId.Split(new char[] { Convert.ToChar(";") });
            string sCtrl = strArray[0];
            if (!(sCtrl == "btCancel"))
            {
                if (sCtrl != "btUpdate")
                {
                    if (sCtrl == "btClr")
                    {
                        // The part after ";" is the row number that addresses the line in
                        // _GuiLines; a missing or non-numeric part throws here.
                        int iRow = Convert.ToInt32(strArray[1]);
                        this.colorDialog1.AllowFullOpen = true;
                        this.colorDialog1.AnyColor = true;
                        element = this.webBrowser1.Document.GetElementById(sId);
                        try
                        {
                            // Seeds the dialog from the image's Value attribute when it holds an
                            // HTML color; otherwise the dialog keeps its previous color.
                            this.colorDialog1.Color = ColorTranslator.FromHtml(element.GetAttribute("Value"));
                        }
                        catch
                        {
                        }
                        if (DialogResult.OK == this.colorDialog1.ShowDialog())
                        {
                            Color color = this.colorDialog1.Color;
                            // Stores the pick as #RRGGBB in upper-case hex, so R=255, G=128, B=0
                            // gives "#FF8000". Only the line's Value changes, so the row now
                            // differs from PrevValue and is saved on the next btUpdate.
                            this._GuiLines[iRow].Clr.Value = "#" + color.R.ToString("X2") + color.G.ToString("X2") + color.B.ToString("X2");
                        }
                    }
                    return;
                }
            }
            else
            {
                this.DialogResult = DialogResult.Cancel;
                return;
            }
            // bAllSaved becomes false once any InsUpd call fails. It stays true when no row had
            // changes.
            bool bAllSaved = true;
            CWebService service = null;
            // In online mode a single web service object is shared by the save of every row.
            if (this._Token.eAppMode == AppMode.OnLine)
            {
                service = new CWebService(this._Token);
            }
            // One CActvTreatType is reused for all rows; Clear at the top of each pass keeps one
            // row's fields from carrying into the next.
            CActvTreatType type = new CActvTreatType();
            for (int i = 0; i < this._GuiLines.Count; i++)
            {
                bChanged = false;
                type.Clear();
                type.iItemId = this._Token.iItemId;
                try
                {
                    // A failed read is ignored; the row goes on only if sDesc then holds text.
                    type.sDesc = this._GuiLines[i].Desc.Value;
                }
                catch
                {
                }
                // Rows without a description, including the trailing blank row, are never saved.
                if ((type.sDesc != null) && (type.sDesc.Length > 0))
                {
                    if (this._GuiLines[i].Desc.Value != this._GuiLines[i].Desc.PrevValue)
                    {
                        bChanged = true;
                    }
                    // Active, DeptId and TreatId are held as strings; Convert.ToBoolean expects
                    // "True" or "False" and Convert.ToInt16 a number, so a value they cannot parse
                    // raises an exception.
                    type.bActive = Convert.ToBoolean(this._GuiLines[i].Active.Value);
                    if (this._GuiLines[i].Active.Value != this._GuiLines[i].Active.PrevValue)
                    {
                        bChanged = true;
                    }
                    type.iDeptId = Convert.ToInt16(this._GuiLines[i].DeptId.Value);
                    if (this._GuiLines[i].DeptId.Value != this._GuiLines[i].DeptId.PrevValue)
                    {
                        bChanged = true;
                    }
                    try
                    {
                        // A new row's id box is empty, so its id becomes 0 here.
                        type.iTreatId = Convert.ToInt64(this._GuiLines[i].TreatId.Value);
                    }
                    catch
                    {
                        type.iTreatId = 0L;
                    }
                    if (this._GuiLines[i].TreatId.Value != this._GuiLines[i].TreatId.PrevValue)
                    {
                        bChanged = true;
                    }
                    type.sColor = this._GuiLines[i].Clr.Value;
                    if (this._GuiLines[i].Clr.Value != this._GuiLines[i].Clr.PrevValue)
                    {
                        bChanged = true;
                    }
                    if (this._Token.eAppMode == AppMode.OnLine)
                    {
                        type.Service = service;
                    }
                    type.mdb = this._mdb;
                    // Only changed rows are written, and an InsUpd result above 0 counts as
                    // success.
                    if (bChanged && ((type.iTreatId > 0L) || (type.sDesc.Length > 0)))
                    {
                        bAllSaved &= type.InsUpd() > 0L;
                    }
                }
            }
            if (this._Token.eAppMode == AppMode.OnLine)
            {
                // Online saves are followed by a replication call for the token.
                CDoRepl.ReplOnDiferentThread(this._Token);
            }
            element = this.webBrowser1.Document.GetElementById("lblRemark");
            // The message key is translated to the user's language before it is shown.
            element.InnerText = this._mdb.Translate(bAllSaved ? "successfully updated" : "ActionFailed", this._Token.eLang);
            // Reloading resets every PrevValue to what is now stored, so the next update sends
            // only later edits. Rows already on the page stay, because AddRow skips any row whose
            // description box exists.
            this.LoadGui();
        }

        /// <summary>
        /// Row 0 is part of the page template and only needs its department list filled. Any other
        /// row is built by the page's AddRow script. Each new control then copies width, alignment,
        /// class, style and title from its row-0 counterpart, so row 0 must exist first. A row
        /// already on the page (a reload after update) is left as it is, and row 0's department
        /// list is filled anew.
        /// </summary>
        private void AddRow(int i)
        {
            string sId;
            HtmlElement element;
            HtmlElement element3;
            if (i > 0)
            {
                // This early return keeps LoadGui's reload after an update from creating a second
                // copy of a row.
                if (this.webBrowser1.Document.GetElementById("tbsDesc;" + i.ToString()) != null)
                {
                    return;
                }
                // The page script creates the empty cells td<control>;i that the controls below
                // are appended to.
                this.webBrowser1.Document.InvokeScript("AddRow", new string[] { i.ToString() });
                sId = "bActive";
                HtmlElement element2 = this.webBrowser1.Document.GetElementById("td" + sId + ";" + i.ToString());
                element = this.webBrowser1.Document.GetElementById("td" + sId + ";0");
                element2.SetAttribute("width", element.GetAttribute("width"));
                element2.SetAttribute("align", element.GetAttribute("align"));
                element3 = this.webBrowser1.Document.CreateElement("INPUT");
                element3.SetAttribute("type", "checkbox");
                element3.SetAttribute("id", sId + ";" + i.ToString());
                element = this.webBrowser1.Document.GetElementById(sId + ";0");
                element3.SetAttribute("classname", element.GetAttribute("classname"));
                // Assigning Style copies the inline style text, and the style attribute is then
                // copied as well.
                element3.Style = element.Style;
                element3.SetAttribute("style", element.GetAttribute("style"));
                element3.SetAttribute("size", element.GetAttribute("size"));
                element3.SetAttribute("maxlength", element.GetAttribute("maxlength"));
                element3.SetAttribute("title", element.GetAttribute("title"));
                // A new row starts active.
                element3.SetAttribute("checked", "checked");
                // Controls created from .NET have no inline handler, so their clicks are routed to
                // bt_Click through eNew_Click.
                element3.Click += new HtmlElementEventHandler(this.eNew_Click);
                element2.AppendChild(element3);
                element3.SetAttribute("checked", "checked");
                sId = "tbiTreatId";
                HtmlElement element4 = this.webBrowser1.Document.GetElementById("td" + sId + ";" + i.ToString());
                element = this.webBrowser1.Document.GetElementById("td" + sId + ";0");
                element4.SetAttribute("width", element.GetAttribute("width"));
                element4.SetAttribute("align", element.GetAttribute("align"));
                element3 = this.webBrowser1.Document.CreateElement("INPUT");
                element3.SetAttribute("type", "text");
                element3.SetAttribute("id", sId + ";" + i.ToString());
                element = this.webBrowser1.Document.GetElementById(sId + ";0");
                element3.SetAttribute("classname", element.GetAttribute("classname"));
                element3.Style = element.Style;
                element3.SetAttribute("style", element.GetAttribute("style"));
                element3.SetAttribute("size", element.GetAttribute("size"));
                element3.SetAttribute("maxlength", element.GetAttribute("maxlength"));
                element3.SetAttribute("title", element.GetAttribute("title"));
                // The id box is read-only; an id only ever comes from a stored row.
                element3.SetAttribute("disabled", "disabled");
                element4.AppendChild(element3);
                sId = "ddliDeptId";
                HtmlElement element5 = this.webBrowser1.Document.GetElementById("td" + sId + ";" + i.ToString());
                element = this.webBrowser1.Document.GetElementById("td" + sId + ";0");
                element5.SetAttribute("width", element.GetAttribute("width"));
                element5.SetAttribute("align", element.GetAttribute("align"));
                element3 = this.webBrowser1.Document.CreateElement("SELECT");
                element3.SetAttribute("id", sId + ";" + i.ToString());
                element = this.webBrowser1.Document.GetElementById(sId + ";0");
                element3.SetAttribute("classname", element.GetAttribute("classname"));
                element3.Style = element.Style;
                element3.SetAttribute("style", element.GetAttribute("style"));
                element3.SetAttribute("size", element.GetAttribute("size"));
                element3.SetAttribute("maxlength", element.GetAttribute("maxlength"));
                element3.SetAttribute("title", element.GetAttribute("title"));
                element3.Click += new HtmlElementEventHandler(this.eNew_Click);
                element5.AppendChild(element3);
                // Each department list starts with "General" (value 0) and "spa" (value 5),
                // followed by one option per department with iDeptId as the value; row 0 gets the
                // same list in the else branch.
                this.webBrowser1.Document.InvokeScript("AddOption", new string[] { element3.Id, this._mdb.Translate("General", this._Token.eLang), "0" });
                this.webBrowser1.Document.InvokeScript("AddOption", new string[] { element3.Id, this._mdb.Translate("spa", this._Token.eLang), "5" });
                for (int j = 0; j < this._dsDepts.Tables[0].Rows.Count; j++)
                {
                    this.webBrowser1.Document.InvokeScript("AddOption", new string[] { element3.Id, this._dsDepts.Tables[0].Rows[j]["sDesc"].ToString(), this._dsDepts.Tables[0].Rows[j]["iDeptId"].ToString() });
                }
                sId = "tbsDesc";
                HtmlElement element6 = this.webBrowser1.Document.GetElementById("td" + sId + ";" + i.ToString());
                element = this.webBrowser1.Document.GetElementById("td" + sId + ";0");
                element6.SetAttribute("width", element.GetAttribute("width"));
                element6.SetAttribute("align", element.GetAttribute("align"));
                element3 = this.webBrowser1.Document.CreateElement("INPUT");
                element3.SetAttribute("type", "text");
                element3.SetAttribute("id", sId + ";" + i.ToString());
                element = this.webBrowser1.Document.GetElementById(sId + ";0");
                element3.SetAttribute("classname", element.GetAttribute("classname"));
                element3.Style = element.Style;
                element3.SetAttribute("style", element.GetAttribute("style"));
                element3.SetAttribute("size", element.GetAttribute("size"));
                element3.SetAttribute("maxlength", element.GetAttribute("maxlength"));
                element3.SetAttribute("title", element.GetAttribute("title"));
                // Leaving the description box calls OnBlur, which may append the next row.
                element3.LostFocus += new HtmlElementEventHandler(this.e_LostFocus);
                element6.AppendChild(element3);
                sId = "btClr";
                HtmlElement element7 = this.webBrowser1.Document.GetElementById("td" + sId + ";" + i.ToString());
                element = this.webBrowser1.Document.GetElementById("td" + sId + ";0");
                element7.SetAttribute("width", element.GetAttribute("width"));
                element7.SetAttribute("align", element.GetAttribute("align"));
                element3 = this.webBrowser1.Document.CreateElement("IMG");
                element3.SetAttribute("id", sId + ";" + i.ToString());
                element = this.webBrowser1.Document.GetElementById(sId + ";0");
                element3.SetAttribute("className", element.GetAttribute("className"));
                element3.Style = element.Style;
                element3.SetAttribute("style", element.GetAttribute("style"));
                element3.SetAttribute("src", element.GetAttribute("src"));
                element3.SetAttribute("width", element.GetAttribute("width"));
                element3.SetAttribute("height", element.GetAttribute("height"));
                element3.SetAttribute("border", element.GetAttribute("border"));
                element3.SetAttribute("title", element.GetAttribute("title"));
                // Replaces the copied inline style, so only the pointer cursor remains on the new
                // image.
                element3.Style = "cursor:pointer";
                element3.Click += new HtmlElementEventHandler(this.eNew_Click);
                element7.AppendChild(element3);
                // Reading this index creates the row's line in _GuiLines, and its description
                // starts empty.
                this._GuiLines[i].Desc.Value = "";
            }
            else
            {
                this.webBrowser1.Document.InvokeScript("AddRow", new string[] { i.ToString() });
                element3 = this.webBrowser1.Document.GetElementById("ddliDeptId;0");
                // DdlClear runs first so that repeated loads do not stack duplicate options in row
                // 0's list.
                this.webBrowser1.Document.InvokeScript("DdlClear", new string[] { element3.Id });
                this.webBrowser1.Document.InvokeScript("AddOption", new string[] { element3.Id, this._mdb.Translate("General", this._Token.eLang), "0" });
                this.webBrowser1.Document.InvokeScript("AddOption", new string[] { element3.Id, this._mdb.Translate("spa", this._Token.eLang), "5" });
                for (int k = 0; k < this._dsDepts.Tables[0].Rows.Count; k++)
                {
                    this.webBrowser1.Document.InvokeScript("AddOption", new string[] { element3.Id, this._dsDepts.Tables[0].Rows[k]["sDesc"].ToString(), this._dsDepts.Tables[0].Rows[k]["iDeptId"].ToString() });
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void e_KeyPress(object sender, HtmlElementEventArgs e)
        {
            string attribute = ((HtmlElement) sender).GetAttribute("value");
            // Allows only the digit keys 0 to 9 (codes 0x30 to 0x39) and Enter (13); any other key
            // is cancelled by setting ReturnValue to false.
            if (((e.KeyPressedCode < 0x30) || (e.KeyPressedCode > 0x39)) && (e.KeyPressedCode != 13))
            {
                e.ReturnValue = false;
            }
        }

        private void e_LostFocus(object sender, HtmlElementEventArgs e)
        {
            // Forwards an empty value; OnBlur reads the text from the page itself.
            this.OnBlur(((HtmlElement) sender).Id, "");
        }

        private void eNew_Click(object sender, HtmlElementEventArgs e)
        {
            // The element id decides the action: "btClr;3", for example, opens the color dialog
            // for row 3.
            this.bt_Click(((HtmlElement) sender).Id);
        }

        public int iFilterDisplayByExample
        {
            set
            {
                this._iFilterDisplayByExample = value;
            }
        }

        private void InitializeComponent()
        {
            ComponentResourceManager manager = new ComponentResourceManager(typeof(ActvTreatTypes));
            this.webBrowser1 = new WebBrowser();
            this.colorDialog1 = new ColorDialog();
            base.SuspendLayout();
            this.webBrowser1.Dock = DockStyle.Fill;
            this.webBrowser1.Location = new System.Drawing.Point(0, 0);
            this.webBrowser1.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowser1.Name = "webBrowser1";
            this.webBrowser1.Size = new System.Drawing.Size(0x1aa, 0x10a);
            this.webBrowser1.TabIndex = 0;
            base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(0x1aa, 0x10a);
            base.Controls.Add(this.webBrowser1);
            this.Icon = (Icon) manager.GetObject("$this.Icon");
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ActvTreatTypes";
            this.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.Text = "ActvTreatTypes";
            base.Load += new EventHandler(this.ActvTreatTypes_Load);
            base.ResizeEnd += new EventHandler(this.ActvTreatTypes_ResizeEnd);
            base.ResumeLayout(false);
        }

        private void LoadGui()
        {
            // Types are ordered by description, so page row numbers follow that order and not the
            // ids.
            string str = "SELECT T.iTreatId, T.iDeptId, T.sDesc, T.bActive, T.sColor FROM ActvTreatTypes as T where T.iItemId = @iItemId ORDER BY sDesc";
            // The item id is written into the query text in place of @iItemId.
            str = str.Replace("@iItemId", this._Token.iItemId.ToString());
            DataSet set = this._mdb.ds(str);
            for (int i = 0; i < set.Tables[0].Rows.Count; i++)
            {
                // AddRow runs before the line is filled because it creates the page controls for
                // row i, or keeps them on a reload.
                this.AddRow(i);
                DataRow row = set.Tables[0].Rows[i];
                // Setting Value and PrevValue to the same stored text marks the row unchanged, so
                // bt_Click skips it until the user edits a field.
                this._GuiLines[i].Desc.Value = this._GuiLines[i].Desc.PrevValue = row["sDesc"].ToString();
                this._GuiLines[i].TreatId.Value = this._GuiLines[i].TreatId.PrevValue = row["iTreatId"].ToString();
                this._GuiLines[i].Active.Value = this._GuiLines[i].Active.PrevValue = row["bActive"].ToString();
                this._GuiLines[i].DeptId.Value = this._GuiLines[i].DeptId.PrevValue = row["iDeptId"].ToString();
                string color = "";
                try
                {
                    // A missing sColor column leaves the color empty instead of failing the load.
                    color = row["sColor"].ToString();
                }
                catch
                {
                }
                this._GuiLines[i].Clr.Value = this._GuiLines[i].Clr.PrevValue = color;
            }
            // The extra blank row after the stored ones is where a new type is typed; with 3
            // stored types it is row 3.
            this.AddRow(set.Tables[0].Rows.Count);
        }

        /// <summary>
        /// Called from page script and from e_LostFocus, and the text is read from the page rather
        /// than from sValue. Only description boxes matter: when row N's box has text and no row
        /// N+1 exists, row N+1 is added. Leaving tbsDesc;3 with text while rows 0 to 3 exist adds
        /// row 4; leaving it empty adds nothing.
        /// </summary>
        public void OnBlur(string sId, string sValue)
        {
            string[] strArray = sId.Split(new char[] { Convert.ToChar(";") });
            if (strArray[0] == "tbsDesc")
            {
                int index = Convert.ToInt32(strArray[1]);
                if ((this.webBrowser1.Document.GetElementById("tbsDesc;" + (index + 1).ToString()) == null) && (this.webBrowser1.Document.GetElementById("tbsDesc;" + index.ToString()).GetAttribute("value").Length > 0))
                {
                    this.AddRow(index + 1);
                }
            }
        }

        public void On_Activate(string sId, string sName)
        {
            try
            {
                // Esh forces the "en" input language; for other languages the name sent by the
                // page is used.
                if (this._Token.eLang == eLang_t.Esh)
                {
                    sName = "en";
                }
                EZMisc.CMisc.InputLang(sName);
                string[] strArray = sId.Split(new char[] { Convert.ToChar(";") });
                this.webBrowser1.Document.GetElementById(strArray[0] + ";" + (Convert.ToInt16(strArray[1]) + 1).ToString());
            }
            catch (Exception exception)
            {
                // Any failure, including an id without a row part, is only logged.
                CLogger.LogErr("RoomInfo.On_Activate", exception);
            }
        }

        private void webBrowser1_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            // On a repeated page completion the existing line map is kept rather than rebuilt.
            if (this._GuiLines == null)
            {
                this._GuiLines = new CActvTreatType_GuiLines(this.webBrowser1);
            }
            string str = "select * from ExtrasDepartments where iItemId = @iItemId";
            // Departments are looked up by the parent item's id, whereas treatment types use the
            // item's own id.
            str = str.Replace("@iItemId", this._Token.iParentItemId.ToString());
            this._dsDepts = this._mdb.ds(str);
            this.LoadGui();
        }
    }
}
