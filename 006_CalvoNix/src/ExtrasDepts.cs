/*
 * Lets the user view and edit the extras departments of the current item in a hosted HTML page,
 * with each department level opened in its own modal copy of the form. Load restores the saved
 * window bounds, rewrites the page so its inline handlers call this form's public methods through
 * window.external, and sets the HTML. DocumentCompleted then fills the header, works out whether
 * the level sits under department 7, and calls LoadFromDB. LoadFromDB builds rows through AddRow,
 * which clones row 0's controls, and bt_Click saves rows, opens a child level or picks a color.
 * Every row control is found by an id of the form name;index.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using EZMisc;
using EZdb;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Data;
using System.Drawing;

namespace CalvoNix
{
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public partial class ExtrasDepts : Form
    {
        /// <summary>
        /// Local database used for translations, params, queries and, offline, for saving
        /// department lines.
        /// </summary>
        private CMdb _mdb;
        private CInfoToken _Token;
        /// <summary>
        /// Created on the first online save and then reused for later saves and color params.
        /// </summary>
        private CWebService _Service;

        /// <summary>
        /// Department whose children this form lists; -1 means the top level, which also shows the
        /// four built-in departments 0, 1, 5 and 7.
        /// </summary>
        private short _iParentDeptId;
        /// <summary>
        /// Set in DocumentCompleted when this level is department 7 or lies below it; AddRow and
        /// LoadFromDB use it to show and fill the bon-type column.
        /// </summary>
        private bool _bRestaurantChild;
        public ExtrasDepts(CInfoToken a_Token, CMdb a_mdb, short a_iParentDeptId)
        {
            InitializeComponent();
            _Token = a_Token;
            _mdb = a_mdb;
            _iParentDeptId = a_iParentDeptId;

            // The designer sets RightToLeft to Yes, so only Hebrew keeps the right-to-left layout.
            if (_Token.eLang != EldeTro.eLang_t.Heb)
            {
                this.RightToLeft = System.Windows.Forms.RightToLeft.No;
            }
            this.Text = _mdb.Translate(this.Text, _Token.eLang);
        }

        private void ExtrasDepts_Load(object sender, EventArgs e)
        {
            // Page script reaches the public methods below (bt_Click, On_Activate, OnBlur) through
            // window.external; the class is COM-visible for this.
            this.webBrowser1.ObjectForScripting = this;
            try
            {
                // The param holds "width,height,left,top" as written by ExtrasDepts_ResizeEnd; a
                // missing or malformed value throws and the empty catch keeps the designer size.
                string[] l_SizeArray = _mdb.GetParam(this.Name + "Size").Split(Convert.ToChar(","));
                this.Height = Convert.ToInt32(l_SizeArray[1]);
                this.Width = Convert.ToInt32(l_SizeArray[0]);
                this.Left = Convert.ToInt32(l_SizeArray[2]);
                this.Top = Convert.ToInt32(l_SizeArray[3]);
            }
            catch { }

            string _sHtml = CWasMisc.InnerHTML("ExtrasDepts.htm", _mdb, _Token, _Token.eLang);
            // Prefixes the page's inline handler calls with window.external so they run on this
            // form instead of in page script.
            _sHtml = _sHtml.Replace("bt_Click(this.id)", "window.external.bt_Click(this.id)");
            _sHtml = _sHtml.Replace("On_Click(", "window.external.On_Click(");
            _sHtml = _sHtml.Replace("On_Activate", "window.external.On_Activate");
            _sHtml = _sHtml.Replace("OnBlur(", "window.external.OnBlur(");
            _sHtml = _sHtml.Replace("ddl_Change(this.id)", "window.external.ddl_Change(this.id)");
            // Points image and stylesheet paths at the directories configured in the token and
            // swaps the default stylesheet for Hotel.css.
            _sHtml = _sHtml.Replace("Images/", _Token.sImagesDir);
            _sHtml = _sHtml.Replace("Css\\", _Token.sCssDir);
            _sHtml = _sHtml.Replace("Default.css", "Hotel.css");
            _sHtml = _sHtml.Replace("On_KeyDown(this.id)", "window.external.On_KeyDown(this.id)");

            // Everything that touches page elements waits for DocumentCompleted, since the
            // elements only exist after the page has loaded.
            this.webBrowser1.DocumentText = _sHtml;
            this.webBrowser1.DocumentCompleted +=
                new WebBrowserDocumentCompletedEventHandler(webBrowser1_DocumentCompleted);
        }
        /// <summary>
        /// Runs once the page is loaded: sets the header, decides _bRestaurantChild, then fills the
        /// rows, so LoadFromDB and AddRow can rely on that flag.
        /// </summary>
        void webBrowser1_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            // At the top level (-1) the header is left as the page has it.
            if (_iParentDeptId > -1)
            {
                string _sParentName = "";
                switch (_iParentDeptId)
                {
                    // Built-in departments 0, 1, 5 and 7 have fixed, translated names; any other
                    // id is looked up in ExtrasDepartments.
                    case 0:
                        _sParentName = _mdb.Translate("general", _Token.eLang);
                        break;
                    case 1:
                        _sParentName = _mdb.Translate("Meals", _Token.eLang);
                        break;
                    case 5:
                        _sParentName = _mdb.Translate("Spa", _Token.eLang);
                        break;
                    case 7:
                        _sParentName = _mdb.Translate("Restaurant", _Token.eLang);
                        break;
                    default:
                        // The parent name lookup uses the token's iParentItemId.
                        string _sql = string.Format("select sDesc from ExtrasDepartments where iItemId = {0} and iDeptId = {1}", _Token.iParentItemId, _iParentDeptId);
                        _sParentName = _mdb.ExecuteScaler(_sql);
                        break;
                }
                this.webBrowser1.Document.GetElementById("lblH1").InnerHtml = _sParentName;
            }

            short iParentDeptId = -1;
            iParentDeptId = _iParentDeptId;
            if (iParentDeptId == 7)
            { _bRestaurantChild = true; }

            // Walks up the parent chain until it reaches department 7 or an id of 0 or less.
            // Example: listing department 12 whose parent is 7 runs the query once, gets 7 and
            // sets the flag.
            while (!_bRestaurantChild && iParentDeptId > 0)
            {
                // The case expression compares -1 for rows without a parent and iDeptId otherwise,
                // so the query returns the parent of the department whose id is the current one.
                const string sql = @"select T.iParentDeptId FROM ExtrasDepartments as T where T.iItemId = @iItemId and case when iParentDeptId is null then -1 else iDeptId end = @iParentDeptId";
                // A slave item reads the departments of its parent item.
                string _sql = sql.Replace("@iItemId",
                            (!_Token.Item.bSlave) ? _Token.iItemId.ToString() : _Token.Item.iParentItemId.ToString());
                _sql = _sql.Replace("@iParentDeptId",  iParentDeptId.ToString());
                iParentDeptId = (short)_mdb.ExecuteIntScalar(_sql);
                if (iParentDeptId == 7)
                { _bRestaurantChild = true; }
            }



            LoadFromDB(_iParentDeptId, _Token.eLang);
        }
        /// <summary>
        /// Handles all page buttons; sId is "name" or "name;index", and the part before the
        /// semicolon picks the action.
        /// </summary>
        public void bt_Click(string sId)
        {
            string[] _Id = sId.Split(Convert.ToChar(";"));
            switch (_Id[0])
            {
                case "btCancel":
                    this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
                    break;
                // Saves every row from index 0 upward until no tbsDesc;i element exists, then
                // reloads the list.
                case "btUpdate":
                    this.Cursor = Cursors.WaitCursor;
                    bool bOk = true;
                    CExtraDeptLine _Dept = new CExtraDeptLine();
                    HtmlElement _e;
                    _e = this.webBrowser1.Document.GetElementById("tbsDesc;" + "0");
                    for (int i = 0; _e != null; i++)
                    {
                        _e = this.webBrowser1.Document.GetElementById("tbsDesc;" + i.ToString());
                        // The iDeptId attribute is set by LoadFromDB on rows read from the
                        // database; when it is absent or does not parse, -1 is used.
                        _Dept.sDesc = _e.GetAttribute("value");
                        try
                        { _Dept.iDeptId = Convert.ToInt16(_e.GetAttribute("iDeptId")); }
                        catch
                        { _Dept.iDeptId = -1; }
                        _Dept.iParentDeptId = _iParentDeptId;
                        _e = this.webBrowser1.Document.GetElementById("bActive;" + i.ToString());
                        // A ticked checkbox reads back as "True", the string true.ToString()
                        // gives.
                        _Dept.bActive = (_e.GetAttribute("checked") == true.ToString());

                        // A missing or unparsable bon-type value falls back to 0.
                        _e = this.webBrowser1.Document.GetElementById("ddliBonType;" + i.ToString());
                        try
                        { _Dept.iBonType = Convert.ToInt16(_e.GetAttribute("value")); }
                        catch
                        { _Dept.iBonType = 0; }

                        // Department colors.
                        try
                        {
                            if ((_e = this.webBrowser1.Document.GetElementById("btColor;" + i.ToString())) != null)
                            {
                                _Dept.sColor = _e.GetAttribute("value");
                            }
                        }
                        catch { }

                        // Rows with an empty description are not saved.
                        if (_Dept.sDesc.Length > 0)
                        {
                            // Offline the line writes through the local database; online it writes
                            // through the shared web service.
                            if (_Token.eAppMode == EldeTro.AppMode.OffLine)
                            {
                                _Dept.mdb = _mdb;
                            }
                            else
                            {
                                if (_Service == null)
                                {
                                    _Service = new CWebService(_Token);
                                }
                                _Dept.Service = _Service;
                            }

                            // Ids 0 to 9 only get their color stored as the item param
                            // DeptColor_<id>, locally and, online, through the service too; the
                            // built-in rows 0, 1, 5 and 7 fall in this range. Other ids go through
                            // InsUpd, which must return a positive value for bOk to be true.
                            if (_Dept.iDeptId >= 0 && _Dept.iDeptId < 10)
                            {
                                bOk = _mdb.SetParam(_Token.iParentItemId, "DeptColor_" + _Dept.iDeptId.ToString(), _Dept.sColor);
                                if (_Token.eAppMode == EldeTro.AppMode.OnLine)
                                {
                                    bOk = _Service.InsUpdItemParam(_Token.iParentItemId, "DeptColor_" + _Dept.iDeptId.ToString(), _Dept.sColor);
                                }
                            }
                            else
                            {
                                bOk = (_Dept.InsUpd(_Token.iParentItemId) > 0);
                            }
                        }
                        // The next index decides whether the loop goes on; the loop stops once
                        // tbsDesc;(i+1) is absent.
                        _e = this.webBrowser1.Document.GetElementById("tbsDesc;" + (i + 1).ToString());
                    }
                    if (_Token.eAppMode == EldeTro.AppMode.OnLine)
                    {
                        // Online saves are followed by a replication run on another thread.
                        CDoRepl.ReplOnDiferentThread(_Token);
                    }
                    this.Cursor = Cursors.Default;
                    LoadFromDB(_iParentDeptId, _Token.eLang);
                    if (bOk)
                    {
                        // Message 6 is shown only when bOk is true.
                        this.webBrowser1.Document.GetElementById("lblResult").InnerHtml = _mdb.Msg(6, _Token.eLang);
                    }
                    break;

                // Opens a nested, modal copy of this form listing the children of the row's
                // department. Example: "btSubDept;3" reads iDeptId from tbsDesc;3. A row without
                // an iDeptId attribute keeps -1 and opens nothing.
                case "btSubDept":
                    HtmlElement _eDept;
                    short iParentDeptId = -1;
                    if ((_eDept = this.webBrowser1.Document.GetElementById("tbsDesc;" + _Id[1])) != null)
                    {
                        try
                        { iParentDeptId = Convert.ToInt16(_eDept.GetAttribute("iDeptId")); }
                        catch { }
                        if (iParentDeptId > -1)
                        {
                            ExtrasDepts _FormLocal = new ExtrasDepts(_Token, _mdb, iParentDeptId);
                            _FormLocal.ShowDialog(this);
                        }
                    }
                    break;
                // sId is the full element id "btColor;i"; the element's value attribute holds the
                // color as "#RRGGBB".
                case "btColor":
                    this.colorDialog1.AllowFullOpen = true;
                    this.colorDialog1.AnyColor = true;
                    HtmlElement _eTable;
                    _eTable = this.webBrowser1.Document.GetElementById(sId);
                    try
                    {
                        // Starts the dialog on the current color; an empty or invalid value throws
                        // and the dialog keeps its previous color.
                        this.colorDialog1.Color = ColorTranslator.FromHtml(_eTable.GetAttribute("Value"));
                    }
                    catch { }
                    if (this.colorDialog1.ShowDialog() == DialogResult.OK)
                    {
                        Color _SelectedColor = this.colorDialog1.Color;
                        // Writes the chosen color as background and value in "#RRGGBB" form, e.g.
                        // R=255, G=128, B=0 gives "#FF8000". The value is what btUpdate later
                        // saves.
                        _eTable.Style = "background-color:#" + _SelectedColor.R.ToString("X2") +
                            _SelectedColor.G.ToString("X2") + _SelectedColor.B.ToString("X2");


                        _eTable.SetAttribute("value", "#" + _SelectedColor.R.ToString("X2") +
                            _SelectedColor.G.ToString("X2") + _SelectedColor.B.ToString("X2"));
                    }
                    break;
            }

        }
        public void OnBlur(string sId, string sValue)
        {
            sId = sId.Split(Convert.ToChar(";"))[0];
        }
        /// <summary>
        /// Runs when a row's description field gets focus: sets the input language and, if this is
        /// the last row, adds an empty one after it.
        /// </summary>
        public void On_Activate(string sId, string sName)
        {
            try
            {
                // For Esh the input language is forced to "en"; otherwise sName, the element's
                // name, is passed on as is.
                if (_Token.eLang == EldeTro.eLang_t.Esh)
                { sName = "en"; }
                CMisc.InputLang(sName);
                string[] _Id = sId.Split(Convert.ToChar(";"));
                // Example: focus on tbsDesc;5 while no tbsDesc;6 exists calls AddRow(6), so the
                // list always ends with a blank row.
                if (this.webBrowser1.Document.GetElementById(_Id[0] + ";" + (Convert.ToInt16(_Id[1]) + 1).ToString()) == null)
                {
                    AddRow(Convert.ToInt16(_Id[1]) + 1);
                }
            }
            catch (Exception ex) { EldeTro.CLogger.LogErr("RoomInfo.On_Activate", ex); }
        }
        /// <summary>
        /// Asks the page script to add row i, then, for i above 0, fills its cells with controls
        /// copied from row 0. The cells tdbActive;i, tdtbsDesc;i, tdddliBonType;i, tdbtSubDept;i
        /// and tdbtColor;i must exist once the script returns.
        /// </summary>
        private void AddRow(int i)
        {
            this.webBrowser1.Document.InvokeScript("AddRow", new string[] { i.ToString() });

            // Row 0 comes from the page itself; under department 7 its bon-type header and cell
            // are made visible.
            if (i == 0 && _bRestaurantChild)
            {
                HtmlElement _elBonType;
                _elBonType = this.webBrowser1.Document.GetElementById("thBonType");
                this.webBrowser1.Document.InvokeScript("Show", new string[] { _elBonType.Id });

                _elBonType = this.webBrowser1.Document.GetElementById("tdddliBonType;" + "0");
                this.webBrowser1.Document.InvokeScript("Show", new string[] { _elBonType.Id });
            }

            HtmlElement eNew;
            HtmlElement ePrev;
            HtmlElement eParent;

            eNew = this.webBrowser1.Document.GetElementById("tdbActive;" + i.ToString());
            // Copies layout from row 0's cell and adds a checkbox that starts ticked.
            if (i > 0)
            {
                ePrev = this.webBrowser1.Document.GetElementById("tdbActive;" + "0");
                eNew.SetAttribute("valign", ePrev.GetAttribute("valign"));
                eNew.SetAttribute("align", ePrev.GetAttribute("align"));
                eParent = eNew;

                eNew = this.webBrowser1.Document.CreateElement("INPUT");
                eNew.SetAttribute("type", "checkbox");
                eNew.SetAttribute("id", "bActive;" + i.ToString());
                ePrev = this.webBrowser1.Document.GetElementById("bActive;" + "0");
                eNew.SetAttribute("className", ePrev.GetAttribute("className"));
                eNew.Style = ePrev.Style;
                eNew.SetAttribute("style", ePrev.GetAttribute("style"));
                eNew.SetAttribute("title", ePrev.GetAttribute("title"));

                eParent.AppendChild(eNew);
                eNew.SetAttribute("checked", "checked");
            }

            eNew = this.webBrowser1.Document.GetElementById("tdtbsDesc;" + i.ToString());
            // Adds the description box with row 0's look and limits; focus handlers are hooked up
            // here because the page's rewritten inline handlers do not apply to created elements.
            if (i > 0)
            {
                ePrev = this.webBrowser1.Document.GetElementById("tdtbsDesc;" + "0");
                eNew.SetAttribute("valign", ePrev.GetAttribute("valign"));
                eParent = eNew;

                eNew = this.webBrowser1.Document.CreateElement("INPUT");
                eNew.SetAttribute("type", "text");
                eNew.SetAttribute("id", "tbsDesc;" + i.ToString());
                ePrev = this.webBrowser1.Document.GetElementById("tbsDesc;" + "0");
                eNew.SetAttribute("className", ePrev.GetAttribute("className"));
                eNew.Style = ePrev.Style;
                eNew.SetAttribute("style", ePrev.GetAttribute("style"));
                eNew.SetAttribute("size", ePrev.GetAttribute("size"));
                eNew.SetAttribute("maxlength", ePrev.GetAttribute("maxlength"));
                // Only the first two characters of row 0's name are copied, and that name is what
                // eNew_GotFocus passes to On_Activate.
                if (ePrev.GetAttribute("name").Length >= 2)
                {
                    eNew.SetAttribute("name", ePrev.GetAttribute("name").Substring(0, 2));
                }
                eNew.SetAttribute("title", ePrev.GetAttribute("title"));
                eNew.LostFocus += new HtmlElementEventHandler(eNew_LostFocus);
                eNew.GotFocus += new HtmlElementEventHandler(eNew_GotFocus);

                eParent.AppendChild(eNew);
            }

            eNew = this.webBrowser1.Document.GetElementById("tdddliBonType;" + i.ToString());
            // Adds the bon-type list with three options whose values 0, 1 and 2 are the iBonType
            // values saved by btUpdate.
            if (i > 0)
            {
                ePrev = this.webBrowser1.Document.GetElementById("tdddliBonType;" + "0");
                eNew.SetAttribute("valign", ePrev.GetAttribute("valign"));
                eNew.Style = ePrev.Style;
                eParent = eNew;

                eNew = this.webBrowser1.Document.CreateElement("SELECT");
                eNew.SetAttribute("id", "ddliBonType;" + i.ToString());
                ePrev = this.webBrowser1.Document.GetElementById("ddliBonType;" + "0");
                eNew.SetAttribute("className", ePrev.GetAttribute("className"));
                eNew.Style = ePrev.Style;
                eNew.SetAttribute("style", ePrev.GetAttribute("style"));
                if (ePrev.GetAttribute("name").Length >= 2)
                {
                    eNew.SetAttribute("name", ePrev.GetAttribute("name").Substring(0, 2));
                }
                eNew.SetAttribute("title", ePrev.GetAttribute("title"));

                eParent.AppendChild(eNew);

                this.webBrowser1.Document.InvokeScript("AddOption", new string[] { eNew.Id, _mdb.Translate("without", _Token.eLang), "0" });
                this.webBrowser1.Document.InvokeScript("AddOption", new string[] { eNew.Id, _mdb.Translate("kitchen", _Token.eLang), "1" });
                this.webBrowser1.Document.InvokeScript("AddOption", new string[] { eNew.Id, _mdb.Translate("bar", _Token.eLang), "2" });
            }
            eNew = this.webBrowser1.Document.GetElementById("tdbtSubDept;" + i.ToString());
            // Adds the sub-department image; clicks go through eNew_Click to bt_Click with the id
            // "btSubDept;i".
            if (i > 0)
            {
                ePrev = this.webBrowser1.Document.GetElementById("tdbtSubDept;" + "0");
                eNew.SetAttribute("align", ePrev.GetAttribute("align"));
                eParent = eNew;

                eNew = this.webBrowser1.Document.CreateElement("IMG");
                eNew.SetAttribute("id", "btSubDept;" + i.ToString());
                ePrev = this.webBrowser1.Document.GetElementById("btSubDept;" + "0");
                eNew.SetAttribute("className", ePrev.GetAttribute("className"));
                eNew.Style = ePrev.Style;
                eNew.SetAttribute("style", ePrev.GetAttribute("style"));
                eNew.SetAttribute("src", ePrev.GetAttribute("src"));
                eNew.SetAttribute("width", ePrev.GetAttribute("width"));
                eNew.SetAttribute("height", ePrev.GetAttribute("height"));
                eNew.SetAttribute("border", ePrev.GetAttribute("border"));
                eNew.SetAttribute("title", ePrev.GetAttribute("title"));
                eNew.Click += new HtmlElementEventHandler(eNew_Click);

                eParent.AppendChild(eNew);
            }

            eNew = this.webBrowser1.Document.GetElementById("tdbtColor;" + i.ToString());
            // Adds the color image; clicks go through eNew_Click to bt_Click with the id
            // "btColor;i".
            if (i > 0)
            {
                ePrev = this.webBrowser1.Document.GetElementById("tdbtColor;" + "0");
                eNew.SetAttribute("align", ePrev.GetAttribute("align"));
                eParent = eNew;

                eNew = this.webBrowser1.Document.CreateElement("IMG");
                eNew.SetAttribute("id", "btColor;" + i.ToString());
                ePrev = this.webBrowser1.Document.GetElementById("btColor;" + "0");
                eNew.SetAttribute("className", ePrev.GetAttribute("className"));
                eNew.Style = ePrev.Style;
                eNew.SetAttribute("style", ePrev.GetAttribute("style"));
                eNew.SetAttribute("src", ePrev.GetAttribute("src"));
                eNew.SetAttribute("width", ePrev.GetAttribute("width"));
                eNew.SetAttribute("height", ePrev.GetAttribute("height"));
                eNew.SetAttribute("border", ePrev.GetAttribute("border"));
                eNew.SetAttribute("title", ePrev.GetAttribute("title"));
                eNew.Click += new HtmlElementEventHandler(eNew_Click);

                eParent.AppendChild(eNew);
            }
        }
        /// <summary>
        /// Stores the color in value and PrevValue of row iIndex's color image, and paints its
        /// background white when the color is null or empty. Does nothing if the row has no color
        /// image.
        /// </summary>
        private void SetGuiColor(string a_sColor, int iIndex)
        {
            try
            {

                string _sDefaultColor = string.IsNullOrEmpty(a_sColor) ? "#FFFFFF" : a_sColor;
                HtmlElement _eTable = this.webBrowser1.Document.GetElementById("btColor;" + iIndex.ToString());
                if (_eTable != null)
                {
                    _eTable.SetAttribute("value", a_sColor);
                    _eTable.SetAttribute("PrevValue", a_sColor);
                    _eTable.Style = "background-color:" + _sDefaultColor;
                }
            }
            catch { }
        }
        /// <summary>
        /// Fills the rows for one level: at the top level, rows 0 to 3 are the read-only built-in
        /// departments, followed by the stored departments. Each stored row fills index iRow+i and
        /// creates index iRow+i+1, so a blank row always ends the list.
        /// </summary>
        private void LoadFromDB(short iParentDeptId, EldeTro.eLang_t eLang)
        {
            string _sqlDept;
            DataSet _dsDept;
            HtmlElement _e;

            CExtraDeptLine _Dept = new CExtraDeptLine();

            string _sColor;

            int iRow = 0;
            // Example at the top level with two stored departments: rows 0 to 3 are built in, iRow
            // becomes 4, stored rows go to 4 and 5, and row 6 stays blank.
            if (iParentDeptId == -1)
            {
                AddRow(iRow);
                
                if ((_e = this.webBrowser1.Document.GetElementById("tbsDesc;" + iRow.ToString())) != null)
                {
                    _e.SetAttribute("value", _mdb.Translate("general", eLang));
                    _e.SetAttribute("iDeptId", (0).ToString());
                    // Built-in rows carry fixed iDeptId values and read-only names; their color
                    // comes from the item param DeptColor_<id>, the same param btUpdate writes.
                    _e.SetAttribute("readonly", "readonly");
                    _e.SetAttribute("title", _Token.Dictionary.Translate("Code") + ": 0");
                    
                    _sColor = _mdb.GetParam(_Token.iParentItemId, "DeptColor_" + "0");
                    
                    SetGuiColor(_sColor , iRow);
                }
                if ((_e = this.webBrowser1.Document.GetElementById("bActive;" + iRow.ToString())) != null)
                {
                    // Built-in departments are always shown as active and cannot be switched off.
                    _e.SetAttribute("checked", "checked");
                    _e.SetAttribute("disabled", "disabled");
                }
                iRow++;

                AddRow(iRow);
                if ((_e = this.webBrowser1.Document.GetElementById("tbsDesc;" + iRow.ToString())) != null)
                {
                    _e.SetAttribute("value", _mdb.Translate("Meals", eLang));
                    _e.SetAttribute("iDeptId", (1).ToString());
                    _e.SetAttribute("readonly", "readonly");
                    _e.SetAttribute("title", _Token.Dictionary.Translate("Code") + ": 1");

                    _sColor = _mdb.GetParam(_Token.iParentItemId, "DeptColor_" + "1");
                    
                    SetGuiColor(_sColor, iRow);
                }
                if ((_e = this.webBrowser1.Document.GetElementById("bActive;" + iRow.ToString())) != null)
                {
                    _e.SetAttribute("checked", "checked");
                    _e.SetAttribute("disabled", "disabled");
                }

                iRow++;

                AddRow(iRow);
                if ((_e = this.webBrowser1.Document.GetElementById("tbsDesc;" + iRow.ToString())) != null)
                {
                    _e.SetAttribute("value", _mdb.Translate("Spa", eLang));
                    _e.SetAttribute("iDeptId", (5).ToString());
                    _e.SetAttribute("readonly", "readonly");
                    _e.SetAttribute("title", _Token.Dictionary.Translate("Code") + ": 5");

                    _sColor = _mdb.GetParam(_Token.iParentItemId, "DeptColor_" + "5");
                    
                    SetGuiColor(_sColor, iRow);
                }
                if ((_e = this.webBrowser1.Document.GetElementById("bActive;" + iRow.ToString())) != null)
                {
                    _e.SetAttribute("checked", "checked");
                    _e.SetAttribute("disabled", "disabled");
                }

                iRow++;

                AddRow(iRow);
                if ((_e = this.webBrowser1.Document.GetElementById("tbsDesc;" + iRow.ToString())) != null)
                {
                    _e.SetAttribute("value", _mdb.Translate("Restaurant", eLang));
                    _e.SetAttribute("iDeptId", (7).ToString());
                    _e.SetAttribute("readonly", "readonly");
                    _e.SetAttribute("title", _Token.Dictionary.Translate("Code") + ": 7");

                    
                    _sColor = _mdb.GetParam(_Token.iParentItemId, "DeptColor_" + "7");
                    
                    SetGuiColor(_sColor, iRow);
                }
                if ((_e = this.webBrowser1.Document.GetElementById("bActive;" + iRow.ToString())) != null)
                {
                    _e.SetAttribute("checked", "checked");
                    _e.SetAttribute("disabled", "disabled");
                }
                iRow++;
                AddRow(iRow);
            }
            else
            {
                // Below the top level, stored rows start at index 0.
                AddRow(0);
            }
            // Picks departments whose parent is the given id, with rows lacking a parent matching
            // -1; ordered by iDeptId.
            _sqlDept = @"select T.* 
                        FROM ExtrasDepartments as T 
                        where T.iItemId = @iItemId and case when iParentDeptId is null then -1 else iParentDeptId end = @iParentDeptId
                        order by T.iDeptId";

            _sqlDept = _sqlDept.Replace("@iItemId", (!_Token.Item.bSlave) ? _Token.iItemId.ToString() : _Token.Item.iParentItemId.ToString());
            _sqlDept = _sqlDept.Replace("@iParentDeptId", iParentDeptId.ToString());

            _dsDept = _mdb.ds(_sqlDept);
            for (int i = 0; i < _dsDept.Tables[0].Rows.Count; i++)
            {
                AddRow(i + iRow + 1);

                _Dept.iDeptId = Convert.ToInt16(_dsDept.Tables[0].Rows[i]["iDeptId"]);
                _Dept.sDesc = _dsDept.Tables[0].Rows[i]["sDesc"].ToString();
                _Dept.sColor = _dsDept.Tables[0].Rows[i]["sColor"].ToString();
                // A null bActive or iBonType keeps the value read for the previous row, or the
                // CExtraDeptLine default on the first row.
                if (!_dsDept.Tables[0].Rows[i].IsNull("bActive"))
                {
                    _Dept.bActive = Convert.ToBoolean(_dsDept.Tables[0].Rows[i]["bActive"]);
                }
                if (!_dsDept.Tables[0].Rows[i].IsNull("iBonType"))
                {
                    _Dept.iBonType = Convert.ToInt16(_dsDept.Tables[0].Rows[i]["iBonType"]);
                }
                _e = this.webBrowser1.Document.GetElementById("tbsDesc;" + (i + iRow).ToString());
                _e.SetAttribute("value", _Dept.sDesc);
                // Stores the id on the element so btUpdate updates this department instead of
                // inserting a new one, and btSubDept can open its children.
                _e.SetAttribute("iDeptId", _Dept.iDeptId.ToString());
                _e.SetAttribute("title", _Token.Dictionary.Translate("Code") + ": " + _Dept.iDeptId.ToString());

                // Department colors.
                SetGuiColor(_Dept.sColor, (i + iRow));
                

                // The bon-type list is only set under department 7 and for values above 0;
                // otherwise it shows its default option.
                if (_bRestaurantChild && _Dept.iBonType>0)
                {
                    this.webBrowser1.Document.GetElementById("ddliBonType;" + (i + iRow).ToString()).SetAttribute("value",
                        _Dept.iBonType.ToString());

                }

                this.webBrowser1.Document.GetElementById("bActive;" + (i + iRow).ToString()).SetAttribute("checked",
                            ((_Dept.bActive) ? "checked" : ""));
            }
        }
        /// <summary>
        /// Created elements forward clicks by their id, which matches what the page's inline
        /// handlers pass to bt_Click.
        /// </summary>
        private void eNew_Click(object sender, HtmlElementEventArgs e)
        {
            this.bt_Click(((HtmlElement)(sender)).Id);
        }

        private void eNew_LostFocus(object sender, HtmlElementEventArgs e)
        {
            this.OnBlur(((HtmlElement)(sender)).Id, "");
        }

        private void eNew_GotFocus(object sender, HtmlElementEventArgs e)
        {
            this.On_Activate(((HtmlElement)(sender)).Id, ((HtmlElement)(sender)).Name);
        }

        /// <summary>
        /// Saves the bounds in the "width,height,left,top" order that ExtrasDepts_Load reads back.
        /// </summary>
        private void ExtrasDepts_ResizeEnd(object sender, EventArgs e)
        {
            _mdb.SetParam(this.Name + "Size", this.Width.ToString() + "," + this.Height.ToString() + "," + this.Left.ToString() + "," + this.Top.ToString());
        }
    }
}
