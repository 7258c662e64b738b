/*
 * Edits one extras department in a dialog whose whole UI is an HTML page inside a WebBrowser. The
 * form is the page's window.external, so page script calls bt_Click, On_KeyDown and the other
 * public methods. Load finds the department (passed in, loaded by id, or new), restores saved
 * window geometry, rewrites the HTML template so its handlers call into the form, and loads it.
 * When the document has loaded, LoadGui fills the dropdowns and fields through page script.
 * btUpdate reads the fields back, maps dropdown values back to stored parent ids, and writes only
 * when something differs from the loaded department.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using EldeTro;
using EZMisc;
using CalvoNix;
using EZdb;
using EZdb.MyClassess;

namespace GarbeZa.Forms
{
  [ComVisibleAttribute(true), PermissionSetAttribute(SecurityAction.Demand, Name = "FullTrust")]
  public partial class frmDept : Form
  {
    private CInfoToken _Token;
    private CMdb _mdb;
    private CWebService _Service;
    /// <summary>
    /// Item whose department list Load reads, together with that item's parent item.
    /// </summary>
    private Int16 _iItemId;
    /// <summary>
    /// A value of zero or less means a new department; Load then skips the lookup.
    /// </summary>
    private Int16 _iDeptId;
    private bool _bDidNothing = true;
    /// <summary>
    /// Department being edited; null until Load unless the second constructor supplied one.
    /// </summary>
    private CDept _Dept = null;

    /// <summary>
    /// Returns the id fixed at construction; saving does not update it.
    /// </summary>
    public Int16 iDeptId { get { return _iDeptId; } }

    /// <summary>
    /// Only the id is kept; Load fetches the department when the id is positive.
    /// </summary>
    public frmDept(CInfoToken a_Token, CMdb a_mdb, Int16 a_iItemId, Int16 a_iDeptId)
    {
      this.InitializeComponent();
      _Token = a_Token;
      _mdb = a_mdb;
      _iItemId = a_iItemId;
      _iDeptId = a_iDeptId;
    }

    /// <summary>
    /// If a_Dept is null, reading its id throws and the catch sets the id to 0, so Load then
    /// creates a new CDept.
    /// </summary>
    public frmDept(CInfoToken a_Token, CMdb a_mdb, Int16 a_iItemId, CDept a_Dept)
    {
      this.InitializeComponent();
      _Token = a_Token;
      _mdb = a_mdb;
      _iItemId = a_iItemId;
      _Dept = a_Dept;
      try { this._iDeptId = _Dept.iDeptId; }
      catch { _iDeptId = 0; }
    }

    private void frmDept_Load(object sender, EventArgs e)
    {
      // Page script that calls window.external reaches this form's public methods; the ComVisible
      // attribute on the class lets the browser see them.
      webBrowser1.ObjectForScripting = this;
      this.Text = _mdb.Translate(this.Text, _Token.eLang);

      // Only when no department object was given: start from an empty one, and for a positive id
      // load the list for this item and its parent item and pick the department by id.
      if (_Dept == null)
      {
        _Dept = new CDept();
        if (_iDeptId > 0)
        {
          CDeptsList Depts = new CDeptsList(_Token);
          Depts.LoadFromDB(_iItemId, _mdb.GetItem(_iItemId).iParentItemId, _mdb, _Token.eLang);
          _Dept = Depts.GetDept_ByDeptId(_iDeptId);
        }
      }

      try
      {
        // The saved value is "Width,Height,Left,Top", as written by frmDept_ResizeEnd; e.g.
        // "400,320,100,80" gives Width 400, Height 320, Left 100, Top 80. A missing or non-numeric
        // part throws, and the catch keeps whatever was already applied.
        string[] splitted = _mdb.GetParam(Name + "Size").Split(Convert.ToChar(","));
        Height = Convert.ToInt32(splitted[1]);
        Width = Convert.ToInt32(splitted[0]);
        Left = Convert.ToInt32(splitted[2]);
        Top = Convert.ToInt32(splitted[3]);
      }
      catch { }
      try
      {
        // The template is rewritten: "Images" and Css\ become the token's directories, and bare
        // handler calls gain a window.external. prefix so they reach this form; OnBlur( is renamed
        // to On_Blur( to match the method.
        string x = CWasMisc.InnerHTML("FrmDept.htm", _mdb, _Token, _Token.eLang);
        x = x.Replace("Images", _Token.sImagesDir);
        x = x.Replace("bt_Click(", "window.external.bt_Click(");
        x = x.Replace("OnBlur(", "window.external.On_Blur(");
        x = x.Replace("On_KeyDown(", "window.external.On_KeyDown(");
        x = x.Replace("ddl_Change(", "window.external.ddl_Change(");
        x = x.Replace("On_Activate(", "window.external.On_Activate(");
        x = x.Replace(@"Css\", _Token.sCssDir);
        // Hebrew uses Hotel.css. Other languages use Hotel_<iLang>.css.
        x = x.Replace("Default.css", _Token.eLang.Equals(eLang_t.Heb) ? "Hotel.css" : "Hotel_" + _Token.iLang + ".css");
        webBrowser1.DocumentText = x;
        // LoadGui runs from this event because the page's elements and script functions exist only
        // once the document has loaded.
        webBrowser1.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(webBrowser1_DocumentCompleted);
      }
      catch (Exception Err) { CLogger.LogErr("ItemsForm.Load", Err); }
    }

    /// <summary>
    /// Converts the stored parent id to a dropdown value. Stored 0 (general) becomes 999 and stored
    /// -1 (no parent) becomes 0, the "select" option. btUpdate reverses this. This changes _Dept
    /// itself.
    /// </summary>
    private void webBrowser1_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
    {

      if (_Dept != null)
      {
        // select list
        if (_Dept.iParentDeptId == 0)
          _Dept.iParentDeptId = 999;
        else if (_Dept.iParentDeptId == -1)
          _Dept.iParentDeptId = 0;
      }
      LoadGui();

    }

    /// <summary>
    /// Fills both dropdowns, selects current values and shows or hides rows, all through the page's
    /// AddOption, Show and Hide script functions.
    /// </summary>
    private void LoadGui()
    {
      HtmlElement ddl = webBrowser1.Document.GetElementById("ddliParentDeptId");

      // Fixed options: 0 is the prompt, 999 is General, and 1 to 7 are named categories. btUpdate
      // maps 0 and 999 back before saving.
      webBrowser1.Document.InvokeScript("AddOption", new string[] { ddl.Id, _mdb.Translate("select", _Token.eLang) + " " + _mdb.Translate("Dept", _Token.eLang), "0" });
      webBrowser1.Document.InvokeScript("AddOption", new string[] { ddl.Id, _mdb.Translate("General", _Token.eLang), "999" });
      webBrowser1.Document.InvokeScript("AddOption", new string[] { ddl.Id, _mdb.Translate("Breakfast", _Token.eLang), "1" });
      webBrowser1.Document.InvokeScript("AddOption", new string[] { ddl.Id, _mdb.Translate("Lunch", _Token.eLang), "2" });
      webBrowser1.Document.InvokeScript("AddOption", new string[] { ddl.Id, _mdb.Translate("Dinner", _Token.eLang), "3" });
      webBrowser1.Document.InvokeScript("AddOption", new string[] { ddl.Id, _mdb.Translate("OtherMeal", _Token.eLang), "4" });
      webBrowser1.Document.InvokeScript("AddOption", new string[] { ddl.Id, _mdb.Translate("Spa", _Token.eLang), "5" });
      webBrowser1.Document.InvokeScript("AddOption", new string[] { ddl.Id, _mdb.Translate("Meals", _Token.eLang), "6" });
      webBrowser1.Document.InvokeScript("AddOption", new string[] { ddl.Id, _mdb.Translate("restaurant", _Token.eLang), "7" });

      // we need to check if the item baing nested (level2 or level3)
      string sql = "select iDeptId, sDesc from ExtrasDepartments where iItemId = " + _Token.Item.iParentItemId.ToString() + " and case when iParentDeptId is null then -1 else iParentDeptId end = -1 ORDER BY sDesc";
      // Top-level departments of the parent item, whose parent is NULL or -1. The edited
      // department is left out so it cannot become its own parent.
      DataSet ds = _mdb.ds(sql);
      for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
      {
        if (Convert.ToInt16(ds.Tables[0].Rows[i]["iDeptId"]) != _Dept.iDeptId)
          webBrowser1.Document.InvokeScript("AddOption", new string[] { ddl.Id, ds.Tables[0].Rows[i]["sDesc"].ToString(), Convert.ToInt32(ds.Tables[0].Rows[i]["iDeptId"]).ToString() });
      }

      ddl = webBrowser1.Document.GetElementById("ddliParentDeptId");
      // Load deps root list
      DataSet dsLv1 = null;
      bool bfound = false;

      CDeptsExtrasTree deptsExtrasTree = null;
      // The tree is built only for an existing department; it decides which rows to skip below.
      if (_Dept.iDeptId > 0)
      {
        // Get depts extras tree
        deptsExtrasTree = new CDeptsExtrasTree(_Token, _mdb);
        deptsExtrasTree.InitDepts();
      }

      if (dsLv1 == null)
      {
        // Rows with a parent id of zero or more; rows with a NULL parent fail the >= 0 test in
        // SQL. The CASE column then returns the stored parent.
        sql = string.Format(@"select iDeptId, sDesc, case when iParentDeptId is null then -1 else iParentDeptId end as iParentDeptId from ExtrasDepartments where iItemId = {0} and iParentDeptId >= 0 " +
                                                   " ORDER BY sDesc", _Token.Item.iParentItemId);
        dsLv1 = _mdb.ds(sql);
      }
      DataRow dr;
      for (int i = 0; i < dsLv1.Tables[0].Rows.Count; i++)
      {
        dr = dsLv1.Tables[0].Rows[i];
        if (Convert.ToInt16(dr["iParentDeptId"]) >= 0)
        {
          Int16 iCurrentLevel2DeptId = Convert.ToInt16(dr["iDeptId"]);
          // skip current codeid and codeids that this nodes are sons of
          if (_Dept.iDeptId > 0)
            bfound = deptsExtrasTree.IsSonOf(_iDeptId, iCurrentLevel2DeptId);
          // For a new department bfound stays false, so every row is listed. For an existing one
          // it is recomputed per row, and the department itself is always excluded.
          if (!bfound && Convert.ToInt16(dr["iDeptId"]) != _Dept.iDeptId)
            webBrowser1.Document.InvokeScript("AddOption", new string[] { ddl.Id, dr["sDesc"].ToString(), dr["iDeptId"].ToString() });
        }
      }


      HtmlElement ddlBonType;
      Int16 iLopDeptId = -1;
      bool bGoOut = false;

      // Walks up the parent chain from the current dropdown value to learn whether the department
      // sits under option 7, restaurant.
      iLopDeptId = _Dept.iParentDeptId;

      if (_Dept.iParentDeptId == 7) // restaurant
          bGoOut = true;
        else
        {
          // Each step fetches the parent of the department whose id equals iLopDeptId. With a
          // positive id, rows with a NULL parent yield -1 in the CASE and never match. Slave items
          // query their parent item. Example: parent 12, and row 12 has parent 7, so the loop ends
          // after one step with bGoOut set. The walk stops at 32 steps or when the id drops to 0.
          for (int i = 0; i < 32 && !bGoOut && iLopDeptId > 0; i++)
          {
            sql = "select T.iParentDeptId FROM ExtrasDepartments as T where T.iItemId = @iItemId and case when iParentDeptId is null then -1 else iDeptId end = @iParentDeptId";
            sql = sql.Replace("@iItemId", _Token.Item.bSlave ? _Token.Item.iParentItemId.ToString() : _Token.iItemId.ToString());
            sql = sql.Replace("@iParentDeptId", iLopDeptId.ToString());
            iLopDeptId = (Int16)_mdb.ExecuteIntScalar(sql);
            if (iLopDeptId == 7) // restaurant
              bGoOut = true;
          }
        }
      webBrowser1.Document.InvokeScript("Show", new string[] { "trBonType" });
      ddlBonType = webBrowser1.Document.GetElementById("ddliBonType");
      // The prompt's word order follows the text direction.
      if (_Token.eLangDir.Equals(eDir_t.ltr))
        webBrowser1.Document.InvokeScript("AddOption", new string[] { ddlBonType.Id, _mdb.Translate("bon", _Token.eLang) + " " + _mdb.Translate("type", _Token.eLang), "0" });
      else
        webBrowser1.Document.InvokeScript("AddOption", new string[] { ddlBonType.Id, _mdb.Translate("type", _Token.eLang) + " " + _mdb.Translate("bon", _Token.eLang), "0" });

        // Restaurant departments get Kitchen (1) and bar (2); all others get CashRegister (4) and
        // Ticket (5). bGoOut also decides at the end whether the fire-type row is shown.
        if (bGoOut)
      {
        webBrowser1.Document.InvokeScript("AddOption", new string[] { ddlBonType.Id, _mdb.Translate("Kitchen", _Token.eLang), "1" });
        webBrowser1.Document.InvokeScript("AddOption", new string[] { ddlBonType.Id, _mdb.Translate("bar", _Token.eLang), "2" });
      }
      else
      {
        webBrowser1.Document.InvokeScript("AddOption", new string[] { ddlBonType.Id, _mdb.Translate("CashRegister", _Token.eLang), "4" });
        webBrowser1.Document.InvokeScript("AddOption", new string[] { ddlBonType.Id, _mdb.Translate("Ticket", _Token.eLang), "5" });
      }


      // An existing department fills every field. A new one sets only the active box and the
      // parent selection.
      if (_Dept.iDeptId > 0)
      {
        HtmlElement e = webBrowser1.Document.GetElementById("bActive");
        if (_Dept.bActive)
          e.SetAttribute("checked", "checked");
        e = webBrowser1.Document.GetElementById("tbsDesc");
        e.SetAttribute("value", _Dept.sDesc);
        e = webBrowser1.Document.GetElementById("ddliParentDeptId");
        // Set after the options exist, so the value picks an option that is already in the list.
        e.SetAttribute("value", _Dept.iParentDeptId.ToString());
        e = webBrowser1.Document.GetElementById("ddliBonType");
        e.SetAttribute("value", _Dept.iBonType.ToString());
        e = webBrowser1.Document.GetElementById("ddliFireType");
        e.SetAttribute("value", _Dept.iFireType.ToString());

        e = webBrowser1.Document.GetElementById("lblCodeId");
        e.InnerHtml = _Token.Dictionary.Translate("Code") + ": " + _Dept.iDeptId.ToString();

        e = webBrowser1.Document.GetElementById("chkCashRegisterOnly");
        // The checkbox reflects the bCashRegisterOnly bit of iFlag.
        e.SetAttribute("checked", ((_Dept.iFlag & (Int16)eExtrasDepts_Flag_t.bCashRegisterOnly) > 0) ? "checked" : "");

        try
        {
          // A non-empty color goes into btClr's value, PrevValue and background; any error is
          // ignored.
          string color = _Dept.sColor;
          if (!string.IsNullOrEmpty(color))
          {
            e = webBrowser1.Document.GetElementById("btClr");
            if (e != null)
            {
              e.SetAttribute("value", color);
              e.SetAttribute("PrevValue", color);
              e.Style = "background-color:" + color;
            }
          }
        }
        catch { }

      }
      else
      {
        HtmlElement e = webBrowser1.Document.GetElementById("bActive");
        if (_Dept.bActive)
          e.SetAttribute("checked", "checked");

        e = webBrowser1.Document.GetElementById("ddliParentDeptId");
        e.SetAttribute("value", _Dept.iParentDeptId.ToString());
      }
      webBrowser1.Document.InvokeScript((bGoOut ? "Show" : "Hide"), new string[] { "trFireType" });


    }

    private bool Save()
    {

      _bDidNothing = false;
      return true;
    }

    public void On_Activate(string sId, string sName)
    {
      // Passes sName to CMisc.InputLang and ignores any exception.
      try { EZMisc.CMisc.InputLang(sName); }
      catch { }
    }

    public void On_KeyDown(string sId, string KeyCode)
    {
      // Key code 13 (Enter) is handled like leaving the field. A non-numeric KeyCode makes Convert
      // throw.
      if (Convert.ToInt32(KeyCode) == 13)
        On_Blur(sId);
    }

    public void On_Blur(string sId)
    {
    }


    public void ddl_Change(string sId)
    {
    }

    public void ddl_Click(string sId)
    {
    }

    private void frmDept_ResizeEnd(object sender, EventArgs e)
    {
      // Written in the order Load reads back: width, height, left, top.
      _mdb.SetParam(Name + "Size", Width.ToString() + "," + Height.ToString() + "," + Left.ToString() + "," + Top.ToString());
    }

    public void bt_DblClick(string sId)
    {
      string arrId = sId.Split(Convert.ToChar(";"))[0];
      switch (arrId)
      {
        case "btDept":

          break;

      }

    }

    public void bt_Click(string sId)
    {
      // sId may carry ";"-separated parts; only the first part picks the action.
      switch (sId.Split(Convert.ToChar(";"))[0])
      {
        case "btClr":
          {
            colorDialog1.AllowFullOpen = true;
            colorDialog1.AnyColor = true;
            HtmlElement e = webBrowser1.Document.GetElementById(sId);
            // The button's current value is the dialog's starting color; an unparsable value
            // leaves the dialog's default.
            try { colorDialog1.Color = ColorTranslator.FromHtml(e.GetAttribute("Value")); }
            catch { }
            if (colorDialog1.ShowDialog() == DialogResult.OK)
            {
              Color c = colorDialog1.Color;
              // Each channel becomes two hex digits; e.g. R=255, G=128, B=0 gives #FF8000 for both
              // the background and the value.
              e.Style = "background-color:#" + c.R.ToString("X2") + c.G.ToString("X2") + c.B.ToString("X2");
              e.SetAttribute("value", "#" + c.R.ToString("X2") + c.G.ToString("X2") + c.B.ToString("X2"));
            }
            break;
          }
        case "btCancel":
          {
            // Setting DialogResult on a modal form closes it.
            DialogResult = DialogResult.Cancel;
            break;
          }
        case "btUpdate":
          {
            // A fresh department is built from the page and compared field by field with _Dept.
            CDept dept = new CDept();
            dept.iDeptId = _Dept.iDeptId;

            HtmlElement e = webBrowser1.Document.GetElementById("bActive");
            // The attribute text is compared with "True".
            dept.bActive = (e.GetAttribute("checked") == true.ToString());

            e = webBrowser1.Document.GetElementById("tbsDesc");
            dept.sDesc = e.GetAttribute("value");
            e = webBrowser1.Document.GetElementById("ddliParentDeptId");
            // A parse failure leaves -1 (no parent). Dropdown 0 becomes -1, 999 becomes 0, and
            // other values are stored as they are.
            short iParent = -1;
            try
            {
              iParent = Convert.ToInt16(e.GetAttribute("value"));
              if (iParent == 0)
                iParent = -1;
              else if (iParent == 999) // general
                iParent = 0;
            }
            catch { }
            dept.iParentDeptId = iParent;

            // A department may not be its own parent; otherwise message 391 is shown and nothing
            // is saved.
            if (dept.iDeptId == 0 || dept.iDeptId != dept.iParentDeptId)
            {
              e = webBrowser1.Document.GetElementById("ddliBonType");
              if (e != null)
                dept.iBonType = Convert.ToInt16(e.GetAttribute("value"));
              e = webBrowser1.Document.GetElementById("ddliFireType");
              if (e != null)
                dept.iFireType = Convert.ToInt16(e.GetAttribute("value"));
              e = webBrowser1.Document.GetElementById("chkCashRegisterOnly");
              // Starts from the loaded flags so that bits not shown on the page are kept.
              dept.iFlag = _Dept.iFlag;
              if (e != null)
              {
                // The CASH_REGISTER bit follows the checkbox; the other flag bits keep the loaded values.
                dept.iFlag &= ~(int)eExtrasDepts_Flag_t.bCashRegisterOnly;
                if (e.GetAttribute("checked") == true.ToString())
                  dept.iFlag += (int)eExtrasDepts_Flag_t.bCashRegisterOnly;
              }

              try
              {
                e = webBrowser1.Document.GetElementById("btClr");
                if (e != null)
                {
                  dept.sColor = e.GetAttribute("value");
                }
              }
              catch { }

              // Check if something changed first
              if (dept.sDesc.Length > 0)
              {
                // A new department is always saved; otherwise the fields are compared in turn
                // until one differs. An empty description saves nothing and leaves the dialog
                // open.
                bool bSave = false;
                if (dept.iDeptId == 0)
                  bSave = true;
                if (!bSave)
                  bSave = !dept.bActive.Equals(_Dept.bActive);
                if (!bSave)
                  bSave = dept.sDesc != _Dept.sDesc;
                if (!bSave)
                  bSave = !dept.iParentDeptId.Equals(_Dept.iParentDeptId);
                if (!bSave)
                  bSave = !dept.iBonType.Equals(_Dept.iBonType);
                if (!bSave)
                  bSave = !dept.iFireType.Equals(_Dept.iFireType);
                if (!bSave)
                  bSave = !dept.iFlag.Equals(_Dept.iFlag);
                if (!bSave)
                  bSave = dept.sColor != _Dept.sColor;
                bool bRes = true;
                if (bSave)
                {
                  CExtraDeptLine el = new CExtraDeptLine();
                  el.sDesc = dept.sDesc;
                  // A new department is sent with id -1, not 0.
                  el.iDeptId = dept.iDeptId == 0 ? (Int16)(-1) : dept.iDeptId;
                  el.iParentDeptId = dept.iParentDeptId;
                  el.bActive = dept.bActive;
                  el.iBonType = dept.iBonType;
                  el.iFireType = dept.iFireType;
                  el.iFlag = dept.iFlag;
                  el.sColor = dept.sColor;
                  // Offline the line writes through the local database; online it goes through a
                  // web service, created on first use and reused.
                  if (_Token.eAppMode == AppMode.OffLine)
                    el.mdb = _mdb;
                  else
                  {
                    if (_Service == null)
                      _Service = new CWebService(_Token);
                    el.Service = _Service;
                  }

                  // Ids 0 to 9 store only the color, as item parameter "DeptColor_<id>" under the
                  // parent item; e.g. id 3 gives "DeptColor_3". New departments (-1) take the
                  // other branch. Online, the service result replaces bRes.
                  if (el.iDeptId >= 0 && el.iDeptId < 10)
                  {
                    string item_param_name = "DeptColor_" + el.iDeptId.ToString();
                    bRes = _mdb.SetParam(_Token.iParentItemId, item_param_name, el.sColor);
                    if (_Token.eAppMode == AppMode.OnLine)
                    {
                      bRes = _Service.InsUpdItemParam(_Token.iParentItemId, item_param_name, el.sColor);
                    }
                  }
                  else
                  {
                    // A positive InsUpd result counts as success. Online, a replication of
                    // ExtrasDepartments starting two hours back is run, and the save succeeds only
                    // if both succeed.
                    bRes = el.InsUpd(_Token.iParentItemId) > 0;
                    if (_Token.eAppMode == AppMode.OnLine)
                      bRes = CDoRepl.ReplOneTbl_OnDiferentThread(_Token, "ExtrasDepartments", DateTime.Now.AddHours(-2)) && bRes;
                  }
                  // Success closes the dialog with OK. Failure shows message 12 and leaves it
                  // open.
                  if (bRes)
                    DialogResult = DialogResult.OK;
                  else
                  {
                    CMsg.Show(_Token, _mdb.Msg(12, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
                  }
                }


              }
            }
            else
            {
              CMsg.Show(_Token, _mdb.Msg(391, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
              break;
            }
            break;
          }
        case "btBonRemark":
          {
            Int16 iItemId = _Token.iItemId;
            Int32 iCodeId = _Dept.iDeptId;
            // Opens the remark editor for this department's id, under the current item.
            LargeText frm = new LargeText(_Token, _mdb, iItemId, etblTextRefType_t.CashRegBon_DeptTerms, iCodeId);
            string sRemark = _mdb.Translate("Bon", _Token.eLang) + " - " + _mdb.Translate("Remark", _Token.eLang);
            // When the current item differs from the parent item, a translated note is appended to
            // the title. The full string is assigned to the editor's Name.
            if (_Token.iItemId != _Token.iParentItemId)
            {
              sRemark += " - " + _Token.Dictionary.Translate("note");
              sRemark += ": ";
              sRemark += _Token.Dictionary.Translate("Remark") + " " + _Token.Dictionary.Translate("Per") + " " + _Token.Dictionary.Translate("Item") + " ";
              sRemark += _Token.Dictionary.Translate("not") + " " + _Token.Dictionary.Translate("Per") + " " + _Token.Dictionary.Translate("Chain") + " ";
            }
            frm.Name = sRemark;
            frm.ShowDialog();
            break;

          }
      }
    }



  }
}
