/*
 * Shows and edits the current item's activity-type rows inside a WebBrowser page, with the form
 * exposed to page script as window.external. On load, the form restores its saved bounds and
 * rewrites the HTML template so the page's handlers call back into the form. When the document
 * completes, it loads the department rows, and LoadGui then fills one HTML row per ActivitiesTypes
 * record plus a trailing blank row. AddRow builds each row's controls by copying attributes from
 * row 0, and blur handlers append a fresh row once the last description gets text. The update
 * button first totals active quantities against the item's licence limit, then saves every
 * described row through CActivityType and reloads the grid.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Security.Permissions;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using EZdb;

namespace GarbeZa.Forms
{
  /// <summary>
  /// The form is COM-visible because it is handed to the WebBrowser as ObjectForScripting, and page
  /// script can only reach public members of a COM-visible object through window.external. The
  /// public bt_Click, OnBlur and On_Activate are those entry points.
  /// </summary>
  [ComVisibleAttribute(true)]
  [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
  public class ActivitiesTypes : Form
  {
    private CMdb _mdb;
    private EZMisc.CInfoToken _Token;
    /// <summary>
    /// Department rows for the parent item. They are filled in webBrowser1_DocumentCompleted before
    /// LoadGui runs, and read again when a department dropdown is first clicked.
    /// </summary>
    private DataSet _dsDepts;
    /// <summary>
    /// Filter mode. Values 1, 2, 3, 4 and 8 narrow the query in LoadGui, relabel columns and preset
    /// fields of new rows in AddRow. Any other value, including 0, shows every row with the
    /// template labels.
    /// </summary>
    int _iFilterDisplayByExample = 0;

    private System.ComponentModel.IContainer components = null;
    private WebBrowser webBrowser1;

    public ActivitiesTypes(EZMisc.CInfoToken a_Token, CMdb a_mdb)
    {
      InitializeComponent();

      _Token = a_Token;
      _mdb = a_mdb;

      // Any language other than Hebrew forces left-to-right layout here.
      if (_Token.eLang != EldeTro.eLang_t.Heb)
      {
        this.RightToLeft = RightToLeft.No;
      }

      // The designer title is used as the translation key.
      this.Text = _mdb.Translate(this.Text, _Token.eLang);
    }

    /// <summary>
    /// Write-only. It is read in DocumentCompleted, LoadGui and AddRow, so it must be set before
    /// the form is shown to affect the first load.
    /// </summary>
    public int iFilterDisplayByExample
    {
      set { _iFilterDisplayByExample = value; }
    }

    private void Operatives_Load(object sender, EventArgs e)
    {
      // Exposing the form to page script is what lets the window.external calls injected below
      // reach bt_Click, OnBlur and On_Activate.
      webBrowser1.ObjectForScripting = this;

      try
      {
        // The saved parameter is "width,height,left,top", as written by Operatives_ResizeEnd. For
        // "800,600,10,20" the form becomes 800 wide and 600 high at (10,20). A missing or
        // malformed value throws, and the empty catch keeps the designer size.
        string[] Size = _mdb.GetParam(this.Name + "Size").Split(Convert.ToChar(","));
        this.Height = Convert.ToInt32(Size[1]);
        this.Width = Convert.ToInt32(Size[0]);
        this.Left = Convert.ToInt32(Size[2]);
        this.Top = Convert.ToInt32(Size[3]);
      }
      catch
      {
      }

      String sHtml = CalvoNix.CWasMisc.InnerHTML("ActivitiesTypes.htm", _mdb, _Token, _Token.eLang);

      // The template's handler calls are prefixed with window.external so they land on this form's
      // public methods. Resource paths are pointed at the token's image and CSS folders, and
      // Default.css is swapped for Hotel.css.
      sHtml = sHtml.Replace("bt_Click(this.id)", "window.external.bt_Click(this.id)");
      sHtml = sHtml.Replace("On_Click(", "window.external.On_Click(");
      sHtml = sHtml.Replace("On_Activate", "window.external.On_Activate");
      sHtml = sHtml.Replace("OnBlur(", "window.external.OnBlur(");
      sHtml = sHtml.Replace("ddl_Change(this.id)", "window.external.ddlChange(this.id)");
      sHtml = sHtml.Replace("Images/", _Token.sImagesDir);
      sHtml = sHtml.Replace("Css\\", _Token.sCssDir);
      sHtml = sHtml.Replace("Default.css", "Hotel.css");
      sHtml = sHtml.Replace("On_KeyDown(this.id)", "window.external.On_KeyDown(this.id)");

      webBrowser1.DocumentText = sHtml;
      // Filling rows needs the parsed DOM, so all further work waits for DocumentCompleted.
      webBrowser1.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(webBrowser1_DocumentCompleted);
    }

    private void webBrowser1_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
    {
      // Modes 1, 2, 3/4 and 8 replace the column captions. Mode 1 writes a fixed Hebrew caption
      // into lblsDesc without translation.
      if (_iFilterDisplayByExample == 1)
      {
        webBrowser1.Document.GetElementById("lbliQty").InnerHtml = _mdb.Translate("BedQty", _Token.eLang);
        webBrowser1.Document.GetElementById("lblsDesc").InnerHtml = "שמות חדרי הטיפול";
      }
      else if (_iFilterDisplayByExample == 2)
      {
        webBrowser1.Document.GetElementById("lblsDesc").InnerHtml = _mdb.Translate("Location", _Token.eLang);
      }
      else if (_iFilterDisplayByExample == 3 || _iFilterDisplayByExample == 4)
      {
        webBrowser1.Document.GetElementById("lblsDesc").InnerHtml = _mdb.Translate("Location", _Token.eLang) + "/" + _mdb.Translate("Activity", _Token.eLang);
      }
      else if (_iFilterDisplayByExample == 8)
      {
        webBrowser1.Document.GetElementById("lblsDesc").InnerHtml = _mdb.Translate("Resource", _Token.eLang);
      }

      // Departments come from the parent item (iParentItemId), while LoadGui reads activities by
      // iItemId. The id is spliced into the SQL text by string replacement.
      string sql = "select * from ExtrasDepartments where iItemId = @iItemId";
      sql = sql.Replace("@iItemId", _Token.iParentItemId.ToString());
      this._dsDepts = _mdb.ds(sql);

      // LoadGui reads _dsDepts, so it must run after the query above.
      LoadGui();
    }

    /// <summary>
    /// Rebuilds the grid from the database: one HTML row per record in description order, then an
    /// empty row at index Count for a new entry. Any exception is swallowed and only the cursor is
    /// restored, so a failure leaves a partly filled grid.
    /// </summary>
    void LoadGui()
    {
      try
      {
        Cursor = Cursors.WaitCursor;
        HtmlElement el = null;

        string sql = "SELECT T.iActivityId, T.sDesc, T.iDeptId, T.iType, T.bActive, T.iQty, T.iSort FROM ActivitiesTypes as T where T.iItemId = @iItemId ORDER BY sDesc";
        sql = sql.Replace("@iItemId", _Token.iItemId.ToString());

        // The filter is inserted by replacing the single lowercase "where" with "where
        // <conditions> and ". For mode 2 the clause becomes "where iDeptId != 5 and iQty = 1 and
        // iType = 1 and  T.iItemId = N".
        if (_iFilterDisplayByExample > 0)
        {
          if (_iFilterDisplayByExample == 1)
          {
            sql = sql.Replace("where", "where iDeptId = 5 and ");
          }
          else if (_iFilterDisplayByExample == 2)
          {
            sql = sql.Replace("where", "where iDeptId != 5 and iQty = 1 and iType = 1 and ");
          }
          else if (_iFilterDisplayByExample == 3 || _iFilterDisplayByExample == 4)
          {
            sql = sql.Replace("where", "where iDeptId != 5 and iQty > 1 and iType = 1 and ");
          }
          else if (_iFilterDisplayByExample == 8)
          {
            sql = sql.Replace("where", "where iType = 8 and ");
          }
        }

        DataSet ds = _mdb.ds(sql);

        for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
        {
          // The row's controls must exist before values are written into them, so AddRow comes
          // first.
          AddRow(i);
          DataRow dr = ds.Tables[0].Rows[i];

          el = webBrowser1.Document.GetElementById("tbsDesc;" + i.ToString());
          el.SetAttribute("value", dr["sDesc"].ToString());
          // The record id is stored as a custom attribute on the description box. bt_Click reads
          // it back to tell saved rows (id > 0) from new ones.
          el.SetAttribute("iActivityId", dr["iActivityId"].ToString());

          el = webBrowser1.Document.GetElementById("ddliDeptId;" + i.ToString());

          // Departments 0 and 5 get only the two fixed options. Any other department gets just its
          // own entry from _dsDepts, and the full list is added by eNew_Click when a NeedFill
          // dropdown is first clicked.
          if (dr["iDeptId"].ToString() == "0" || dr["iDeptId"].ToString() == "5")
          {
            webBrowser1.Document.InvokeScript("AddOption", new String[] { el.Id, _mdb.Translate("General", _Token.eLang), "0" });
            webBrowser1.Document.InvokeScript("AddOption", new String[] { el.Id, _mdb.Translate("spa", _Token.eLang), "5" });
          }
          else
          {
            foreach (DataRow dr1 in _dsDepts.Tables[0].Rows)
            {
              if (dr["iDeptId"].ToString() == dr1["iDeptId"].ToString())
              {
                webBrowser1.Document.InvokeScript("AddOption", new String[] { el.Id, dr1["sDesc"].ToString(), dr1["iDeptId"].ToString() });
              }
            }
          }

          // The stored department is selected only if a matching option was added above.
          el.SetAttribute("value", dr["iDeptId"].ToString());

          el = webBrowser1.Document.GetElementById("ddliType;" + i.ToString());
          el.SetAttribute("value", dr["iType"].ToString());

          el = webBrowser1.Document.GetElementById("tbiQty;" + i.ToString());
          el.SetAttribute("value", dr["iQty"].ToString());

          el = webBrowser1.Document.GetElementById("bActive;" + i.ToString());
          if (Convert.ToBoolean(dr["bActive"]))
          {
            el.SetAttribute("checked", "checked");
          }
          else
          {
            el.SetAttribute("checked", "");
          }

          el = webBrowser1.Document.GetElementById("ddliSort;" + i.ToString());
          // Only the stored sort value is added, so it can be selected. The 0 to 49 range is added
          // on first click by eNew_Click.
          webBrowser1.Document.InvokeScript("AddOption", new String[] { el.Id, dr["iSort"].ToString(), dr["iSort"].ToString() });

          el.SetAttribute("value", dr["iSort"].ToString());
        }

        // Trailing blank row for a new entry. Its department list receives the two fixed options,
        // and 5 is preselected in mode 1.
        AddRow(ds.Tables[0].Rows.Count);

        el = webBrowser1.Document.GetElementById("ddliDeptId;" + ds.Tables[0].Rows.Count.ToString());
        FillUp_ddliDeptId(el);
      }
      catch
      {
      }
      finally
      {
        Cursor = Cursors.Default;
      }
    }

    /// <summary>
    /// Adds department options 0 and 5, labelled by the "General" and "spa" translation keys, and
    /// selects 5 in mode 1. It is used for blank rows created by LoadGui and OnBlur.
    /// </summary>
    private void FillUp_ddliDeptId(HtmlElement el)
    {
      webBrowser1.Document.InvokeScript("AddOption", new String[] { el.Id, _mdb.Translate("General", _Token.eLang), "0" });
      webBrowser1.Document.InvokeScript("AddOption", new String[] { el.Id, _mdb.Translate("spa", _Token.eLang), "5" });
      if (_iFilterDisplayByExample == 1)
      {
        el.SetAttribute("value", "5");
      }
    }
    /// <summary>
    /// Called from page script with the clicked element's id. Only the part before the first ';' is
    /// compared, so "btUpdate;0" and "btUpdate" act the same.
    /// </summary>
    public void bt_Click(string sId)
    {
      HtmlElement el;
      string sNo = sId.Split(Convert.ToChar(";"))[0];

      if (sNo == "btCancel")
      {
        // Setting DialogResult closes the form when it was shown modally.
        this.DialogResult = DialogResult.Cancel;
      }
      else if (sNo == "btActivitiesJoinExtras")
      {
        ActivityJoinExtras af = new ActivityJoinExtras(this._Token, this._mdb, 0, 0);
        af.ShowDialog();
      }
      else if (sNo == "btUpdate")
      {
        try
        {
          Cursor = Cursors.WaitCursor;

          Boolean bIsOk = true;
          EZdb.CWebService ws = null;

          int iItemQty = 0;
          ws = new EZdb.CWebService(_Token);

          //===== Insert existing rows in Dictionary:
          Dictionary<int, int> existingActivities = new Dictionary<int, int>();
          // Seeds each saved activity of the item with its quantity, or 0 when it is inactive. Add
          // throws on a repeated iActivityId, and the outer catch then ends the update with
          // nothing saved.
          foreach (DataRow dr in _mdb.ds(string.Format("select iActivityId, iQty, bActive from ActivitiesTypes where iItemId = {0}", _Token.iItemId)).Tables[0].Rows)
          {
            var iActivityId = Convert.ToInt32(dr["iActivityId"]);
            var qty = Convert.ToInt32(dr["iQty"]);
            var bActive = Convert.ToBoolean(dr["bActive"]);
            existingActivities.Add(iActivityId, bActive ? qty : 0);
          }
          //===== Now check the active ones and count:
          el = webBrowser1.Document.GetElementById("tbsDesc;0");
          // Rows are walked from index 0 until the first missing description box.
          for (int i = 0; el != null; i++)
          {
            el = webBrowser1.Document.GetElementById("tbsDesc;" + i.ToString());
            if (el != null)
            {
              String sValue = el.GetAttribute("value");

              int iId = 0;
              try
              {
                // A new row has no iActivityId attribute. The conversion then yields 0 or throws,
                // and either way the row counts as new.
                iId = Convert.ToInt32(el.GetAttribute("iActivityId"));
              }
              catch { }

              el = webBrowser1.Document.GetElementById("bActive;" + i.ToString());
              // The checkbox counts as active only when its checked attribute reads exactly
              // "True".
              var bActive = el.GetAttribute("checked") == Boolean.TrueString;

              Int16 iQty = 1;
              el = webBrowser1.Document.GetElementById("tbiQty;" + i.ToString());
              try
              {
                // A blank, non-numeric or out-of-Int16-range quantity falls back to 1.
                iQty = Convert.ToInt16(el.GetAttribute("value"));
              }
              catch
              {
                iQty = 1;
              }

              // Saved rows overwrite their seeded value, so unchecking or clearing a row drops its
              // quantity, while new rows add directly. Example: saved A (id 3, qty 2, active) and
              // B (id 4, qty 5, inactive), with A changed to 4 on screen and a new "X" with qty 1.
              // The dictionary ends as {3:4, 4:0}, the new row adds 1, and the total is 5.
              if (iId > 0)
                existingActivities[iId] = !string.IsNullOrEmpty(sValue) && bActive && iQty > 0 ? iQty : 0;
              else if (!string.IsNullOrEmpty(sValue) && bActive && iQty > 0)
                iItemQty += iQty;
            }
          }

          // Add the extra activities as per the dictionary.
          foreach (var iAct in existingActivities)
            iItemQty += iAct.Value;
          // Item Qty is now counted.
          // Compare to license:
          var sSQL = string.Format("select iMaxActivities_InLicense from Items where iItemId={0}", _Token.iItemId);
          int iILVal = _mdb.ExecuteIntScalar(sSQL);
          sSQL = string.Format("select count(*) from Orders where iItemId={0}", _Token.iItemId);
          int iCount = _mdb.ExecuteIntScalar(sSQL);
          // The licence limit is enforced only once the item has more than 50 orders. A total
          // above iMaxActivities_InLicense then shows message 1144 with @X replaced by the limit,
          // and returns before anything is saved. With limit 10, 60 orders and total 12 the
          // warning appears; with 40 orders the same total is saved.
          if (iCount > 50 && iItemQty > iILVal)
          {
            var sMsg = _mdb.Msg(1144, _Token.eLang);
            sMsg = sMsg.Replace("@X", iILVal.ToString());
            CalvoNix.CMsg.Show(_Token, sMsg, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
          }
          // ===================================================

          CActivityType ActivityType = new CActivityType();
          // ActivityType is reused across rows, and Clear is called on it before each row is read.
          el = webBrowser1.Document.GetElementById("tbsDesc;0");
          for (int i = 0; el != null; i++)
          {
            el = webBrowser1.Document.GetElementById("tbsDesc;" + i.ToString());
            if (el != null)
            {
              ActivityType.Clear();
              ActivityType.sDesc = el.GetAttribute("value");

              el = webBrowser1.Document.GetElementById("bActive;" + i.ToString());
              ActivityType.bActive = el.GetAttribute("checked") == Boolean.TrueString;

              ActivityType.iItemId = _Token.iItemId;

              // The description box is fetched again because el now points at the checkbox.
              el = webBrowser1.Document.GetElementById("tbsDesc;" + i.ToString());
              try
              {
                // Id and the other numeric fields are read as Int16. Failed conversions give 0 for
                // id, department and type, and 1 for quantity and sort.
                ActivityType.iActivityId = Convert.ToInt16(el.GetAttribute("iActivityId"));
              }
              catch
              {
                ActivityType.iActivityId = 0;
              }

              el = webBrowser1.Document.GetElementById("ddliDeptId;" + i.ToString());
              try
              {
                ActivityType.iDeptId = Convert.ToInt16(el.GetAttribute("value"));
              }
              catch
              {
                ActivityType.iDeptId = 0;
              }

              el = webBrowser1.Document.GetElementById("ddliType;" + i.ToString());
              try
              {
                ActivityType.iActivityType = Convert.ToInt16(el.GetAttribute("value"));
              }
              catch
              {
                ActivityType.iActivityType = 0;
              }

              el = webBrowser1.Document.GetElementById("tbiQty;" + i.ToString());
              try
              {
                ActivityType.iQty = Convert.ToInt16(el.GetAttribute("value"));
              }
              catch
              {
                ActivityType.iQty = 1;
              }

              el = webBrowser1.Document.GetElementById("ddliSort;" + i.ToString());
              try
              {
                ActivityType.iSort = Convert.ToInt16(el.GetAttribute("value"));
              }
              catch
              {
                ActivityType.iSort = 1;
              }

              ActivityType.Service = ws;
              ActivityType.mdb = _mdb;

              // Rows with neither an id nor text, such as the trailing blank row, are skipped. A
              // single InsUpd result of 0 or less turns bIsOk false and makes the remark
              // "ActionFailed", while the remaining rows are still saved.
              if (ActivityType.iActivityId > 0 || ActivityType.sDesc.Length > 0)
              {
                bIsOk &= ActivityType.InsUpd() > 0;
              }

              if (!String.IsNullOrEmpty(ActivityType.sDesc) && ActivityType.bActive && ActivityType.iQty > 0)
              {
                iItemQty += ActivityType.iQty;
              }
            }
          }
          // Both calls run once, after all rows are written and before the remark is set and the
          // grid reloaded.
          EZdb.CDoRepl.ReplOnDiferentThread(_Token);
          _mdb.UpdItemExtrasPriceList_bIsJoinActivity();

          el = webBrowser1.Document.GetElementById("lblRemark");
          el.InnerText = _mdb.Translate(bIsOk ? "successfully updated" : "ActionFailed", _Token.eLang);

          // Reloads the grid from the database so it reflects what was saved.
          LoadGui();
        }
        catch
        {
        }
        finally
        {
          Cursor = Cursors.Default;
        }
      }
    }
    /// <summary>
    /// Only description boxes react. When blur leaves the last row (no row iRow+1 exists) with
    /// non-empty text, a blank row is appended and its department list filled, so the grid keeps an
    /// empty row for input.
    /// </summary>
    public void OnBlur(string sId, string sValue)
    {
      String[] Id = sId.Split(Convert.ToChar(";"));

      if (Id[0] == "tbsDesc")
      {
        // The row index is the part after ';', so "tbsDesc;3" gives 3.
        int iRow = Convert.ToInt32(Id[1]);

        HtmlElement el;

        el = webBrowser1.Document.GetElementById("tbsDesc;" + (iRow + 1).ToString());
        if (el == null)
        {
          el = webBrowser1.Document.GetElementById("tbsDesc;" + iRow.ToString());
          if (el.GetAttribute("value").Length > 0)
          {
            AddRow(iRow + 1);
            el = webBrowser1.Document.GetElementById("ddliDeptId;" + (iRow + 1).ToString());
            FillUp_ddliDeptId(el);
          }
        }
      }
    }
    /// <summary>
    /// Switches the keyboard input language to the name the page passes, except that Esh always
    /// uses "en". Failures are logged under "RoomInfo.On_Activate" instead of reaching the page.
    /// </summary>
    public void On_Activate(string sId, string sName)
    {
      try
      {
        if (_Token.eLang == EldeTro.eLang_t.Esh)
        {
          sName = "en";
        }

        EZMisc.CMisc.InputLang(sName);

        String[] Id = sId.Split(Convert.ToChar(";"));
        HtmlElement el = webBrowser1.Document.GetElementById(Id[0] + ";" + (Convert.ToInt16(Id[1]) + 1).ToString());
      }
      catch (Exception ex)
      {
        EldeTro.CLogger.LogErr("RoomInfo.On_Activate", ex);
      }
    }
    /// <summary>
    /// Creates the controls of row i. Row 0 comes entirely from the page's AddRow script, with only
    /// click handlers attached here. For later rows the script builds the cells, and this method
    /// creates each control, copying width and alignment from the row-0 cell and class, style,
    /// size, maxlength and title from the row-0 control.
    /// </summary>
    private void AddRow(int i)
    {
      HtmlElement el, el1;
      String sElement;

      if (i > 0)
      {
        webBrowser1.Document.InvokeScript("AddRow", new String[] { i.ToString() });

        sElement = "bActive";
        el1 = webBrowser1.Document.GetElementById("td" + sElement + ";" + i.ToString());
        el = webBrowser1.Document.GetElementById("td" + sElement + ";0");
        el1.SetAttribute("width", el.GetAttribute("width"));
        el1.SetAttribute("align", el.GetAttribute("align"));

        el = webBrowser1.Document.CreateElement("INPUT");
        el.SetAttribute("type", "checkbox");
        el.SetAttribute("id", sElement + ";" + i.ToString());

        HtmlElement el2 = webBrowser1.Document.GetElementById(sElement + ";0");

        el.SetAttribute("classname", el2.GetAttribute("classname"));
        el.Style = el2.Style;
        el.SetAttribute("style", el2.GetAttribute("style"));
        el.SetAttribute("size", el2.GetAttribute("size"));
        el.SetAttribute("maxlength", el2.GetAttribute("maxlength"));
        el.SetAttribute("title", el2.GetAttribute("title"));
        // New rows start active.
        el.SetAttribute("checked", "checked");
        el.Click += new HtmlElementEventHandler(eNew_Click);

        el1.AppendChild(el);

        el.SetAttribute("checked", "checked");

        sElement = "ddliDeptId";
        el1 = webBrowser1.Document.GetElementById("td" + sElement + ";" + i.ToString());
        el = webBrowser1.Document.GetElementById("td" + sElement + ";0");
        el1.SetAttribute("width", el.GetAttribute("width"));
        el1.SetAttribute("align", el.GetAttribute("align"));

        el = webBrowser1.Document.CreateElement("SELECT");
        el.SetAttribute("id", sElement + ";" + i.ToString());

        el2 = webBrowser1.Document.GetElementById(sElement + ";0");

        el.SetAttribute("classname", el2.GetAttribute("classname"));
        el.Style = el2.Style;
        el.SetAttribute("style", el2.GetAttribute("style"));
        el.SetAttribute("size", el2.GetAttribute("size"));
        el.SetAttribute("maxlength", el2.GetAttribute("maxlength"));
        el.SetAttribute("title", el2.GetAttribute("title"));
        // "NeedFill" marks a dropdown whose options are still partial. eNew_Click fills it on
        // first click and then clears the name.
        el.SetAttribute("name", "NeedFill");
        el.Click += new HtmlElementEventHandler(eNew_Click);

        el1.AppendChild(el);

        sElement = "ddliType";
        el1 = webBrowser1.Document.GetElementById("td" + sElement + ";" + i.ToString());
        el = webBrowser1.Document.GetElementById("td" + sElement + ";0");
        el1.SetAttribute("width", el.GetAttribute("width"));
        el1.SetAttribute("align", el.GetAttribute("align"));

        el = webBrowser1.Document.CreateElement("SELECT");
        el.SetAttribute("id", sElement + ";" + i.ToString());

        el2 = webBrowser1.Document.GetElementById(sElement + ";0");

        el.SetAttribute("classname", el2.GetAttribute("classname"));
        el.Style = el2.Style;
        el.SetAttribute("style", el2.GetAttribute("style"));
        el.SetAttribute("size", el2.GetAttribute("size"));
        el.SetAttribute("maxlength", el2.GetAttribute("maxlength"));
        el.SetAttribute("title", el2.GetAttribute("title"));
        el.Click += new HtmlElementEventHandler(eNew_Click);

        el1.AppendChild(el);

        sElement = "tbiQty";
        el1 = webBrowser1.Document.GetElementById("td" + sElement + ";" + i.ToString());
        el = webBrowser1.Document.GetElementById("td" + sElement + ";0");
        el1.SetAttribute("width", el.GetAttribute("width"));
        el1.SetAttribute("align", el.GetAttribute("align"));

        el = webBrowser1.Document.CreateElement("INPUT");
        el.SetAttribute("type", "text");
        el.SetAttribute("id", sElement + ";" + i.ToString());

        el2 = webBrowser1.Document.GetElementById(sElement + ";0");

        el.SetAttribute("classname", el2.GetAttribute("classname"));
        el.Style = el2.Style;
        el.SetAttribute("style", el2.GetAttribute("style"));
        el.SetAttribute("size", el2.GetAttribute("size"));
        el.SetAttribute("maxlength", el2.GetAttribute("maxlength"));
        el.SetAttribute("title", el2.GetAttribute("title"));
        // Quantity boxes accept digits only, and losing focus goes through OnBlur like the page's
        // own handlers.
        el.KeyPress += new HtmlElementEventHandler(e_KeyPress);
        el.LostFocus += new HtmlElementEventHandler(e_LostFocus);

        el1.AppendChild(el);

        sElement = "tbsDesc";
        el1 = webBrowser1.Document.GetElementById("td" + sElement + ";" + i.ToString());
        el = webBrowser1.Document.GetElementById("td" + sElement + ";0");
        el1.SetAttribute("width", el.GetAttribute("width"));
        el1.SetAttribute("align", el.GetAttribute("align"));

        el = webBrowser1.Document.CreateElement("INPUT");
        el.SetAttribute("type", "text");
        el.SetAttribute("id", sElement + ";" + i.ToString());

        el2 = webBrowser1.Document.GetElementById(sElement + ";0");

        el.SetAttribute("classname", el2.GetAttribute("classname"));
        el.Style = el2.Style;
        el.SetAttribute("style", el2.GetAttribute("style"));
        el.SetAttribute("size", el2.GetAttribute("size"));
        el.SetAttribute("maxlength", el2.GetAttribute("maxlength"));
        el.SetAttribute("title", el2.GetAttribute("title"));
        el.LostFocus += new HtmlElementEventHandler(e_LostFocus);

        el1.AppendChild(el);

        sElement = "ddliSort";
        el1 = webBrowser1.Document.GetElementById("td" + sElement + ";" + i.ToString());
        el = webBrowser1.Document.GetElementById("td" + sElement + ";0");
        el1.SetAttribute("width", el.GetAttribute("width"));
        el1.SetAttribute("align", el.GetAttribute("align"));

        el = webBrowser1.Document.CreateElement("SELECT");
        el.SetAttribute("id", sElement + ";" + i.ToString());

        el2 = webBrowser1.Document.GetElementById(sElement + ";0");

        el.SetAttribute("classname", el2.GetAttribute("classname"));
        el.Style = el2.Style;
        el.SetAttribute("style", el2.GetAttribute("style"));
        el.SetAttribute("size", el2.GetAttribute("size"));
        el.SetAttribute("maxlength", el2.GetAttribute("maxlength"));
        el.SetAttribute("title", el2.GetAttribute("title"));
        el.SetAttribute("name", "NeedFill");
        el.Click += new HtmlElementEventHandler(eNew_Click);

        el1.AppendChild(el);
      }
      else
      {
        webBrowser1.Document.InvokeScript("AddRow", new String[] { i.ToString() });

        el = webBrowser1.Document.GetElementById("ddliSort;" + i.ToString());
        el.Click += new HtmlElementEventHandler(eNew_Click);

        el = webBrowser1.Document.GetElementById("ddliDeptId;" + i.ToString());
        el.Click += new HtmlElementEventHandler(eNew_Click);
      }

      el = webBrowser1.Document.GetElementById("ddliSort;" + i.ToString());

      el = webBrowser1.Document.GetElementById("ddliDeptId;" + i.ToString());
      el = webBrowser1.Document.GetElementById("ddliType;" + i.ToString());

      // Every row's type dropdown gets the same five options, with values 1, 3, 7, 8 and 17. For
      // Hebrew no space follows the translated "and".
      webBrowser1.Document.InvokeScript("AddOption", new String[] { el.Id, _Token.Dictionary.Translate("Timing", _Token.eLang) + " " + _Token.Dictionary.Translate("Only", _Token.eLang), "1" });
      webBrowser1.Document.InvokeScript("AddOption", new String[] { el.Id, _Token.Dictionary.Translate("Timing", _Token.eLang) + " " + _Token.Dictionary.Translate("and", _Token.eLang) + (_Token.eLang == EldeTro.eLang_t.Heb ? "" : " ") + _Token.Dictionary.Translate("ActvTreatTypes", _Token.eLang), "3" });
      webBrowser1.Document.InvokeScript("AddOption", new String[] { el.Id, _Token.Dictionary.Translate("Timing", _Token.eLang) + " " + _Token.Dictionary.Translate("and", _Token.eLang) + (_Token.eLang == EldeTro.eLang_t.Heb ? "" : " ") + _Token.Dictionary.Translate("ActvTreatTypes", _Token.eLang) + " " + _Token.Dictionary.Translate("and", _Token.eLang) + (_Token.eLang == EldeTro.eLang_t.Heb ? "" : " ") + _Token.Dictionary.Translate("attendant", _Token.eLang), "7" });
      webBrowser1.Document.InvokeScript("AddOption", new String[] { el.Id, _Token.Dictionary.Translate("Timing", _Token.eLang) + " " + _Token.Dictionary.Translate("Resource", _Token.eLang), "8" });
      webBrowser1.Document.InvokeScript("AddOption", new String[] { el.Id, _Token.Dictionary.Translate("Timing", _Token.eLang) + " " + _Token.Dictionary.Translate("and", _Token.eLang) + " " + _Token.Dictionary.Translate("Guide", _Token.eLang), "17" });

      // Each mode presets and disables fields of the row: 1 locks department 5 and type 7, 2 locks
      // quantity 1 and type 1, 3 locks type 1, and 8 locks type 8. Mode 4 locks nothing.
      if (_iFilterDisplayByExample == 1)
      {
        el = webBrowser1.Document.GetElementById("ddliDeptId;" + i.ToString());
        el.SetAttribute("value", "5");
        el.SetAttribute("disabled", "disabled");

        el = webBrowser1.Document.GetElementById("ddliType;" + i.ToString());
        el.SetAttribute("value", "7");
        el.SetAttribute("disabled", "disabled");
      }
      else if (_iFilterDisplayByExample == 2)
      {
        el = webBrowser1.Document.GetElementById("tbiQty;" + i.ToString());
        el.SetAttribute("value", "1");
        el.SetAttribute("disabled", "disabled");

        el = webBrowser1.Document.GetElementById("ddliType;" + i.ToString());
        el.SetAttribute("value", "1");
        el.SetAttribute("disabled", "disabled");
      }
      else if (_iFilterDisplayByExample == 3)
      {
        el = webBrowser1.Document.GetElementById("ddliType;" + i.ToString());
        el.SetAttribute("value", "1");
        el.SetAttribute("disabled", "disabled");
      }
      else if (_iFilterDisplayByExample == 8)
      {
        el = webBrowser1.Document.GetElementById("ddliType;" + i.ToString());
        el.SetAttribute("value", "8");
        el.SetAttribute("disabled", "disabled");
      }


    }

    /// <summary>
    /// Fills a NeedFill dropdown on its first click. Departments get General, spa and every row of
    /// _dsDepts, and sort gets 0 to 49. The name is then cleared so later clicks add nothing, and
    /// the value read before filling is set again.
    /// </summary>
    private void eNew_Click(object sender, HtmlElementEventArgs e)
    {
      HtmlElement el = (HtmlElement)sender;

      string sOldValue, sName;


      sName = el.GetAttribute("name");
      sOldValue = el.GetAttribute("value");

      switch (el.Id.Split(Convert.ToChar(";"))[0])
      {
        case "ddliDeptId":
          if (sName != sOldValue && sName == "NeedFill")
          {
            webBrowser1.Document.InvokeScript("AddOption", new String[] { el.Id, _mdb.Translate("General", _Token.eLang), "0" });
            webBrowser1.Document.InvokeScript("AddOption", new String[] { el.Id, _mdb.Translate("spa", _Token.eLang), "5" });

            for (int i=0;i<_dsDepts.Tables[0].Rows.Count;i++)
            {
              webBrowser1.Document.InvokeScript("AddOption", new String[] { el.Id, _dsDepts.Tables[0].Rows[i]["sDesc"].ToString(), _dsDepts.Tables[0].Rows[i]["iDeptId"].ToString() });
            }

            el.SetAttribute("name", "");
            el.SetAttribute("value", sOldValue);
          }
          break;
        case "ddliSort":
          if (sName != sOldValue && sName == "NeedFill")
          {
            for (int i = 0; i < 50; i++)
            {
              webBrowser1.Document.InvokeScript("AddOption", new String[] { el.Id, i.ToString(), i.ToString() });
            }

            el.SetAttribute("name", "");
            el.SetAttribute("value", sOldValue);
          }
          break;
      }
    }

    private void e_LostFocus(object sender, HtmlElementEventArgs e)
    {
      HtmlElement el = (HtmlElement)sender;
      OnBlur(el.Id, "");
    }

    private void e_KeyPress(object sender, HtmlElementEventArgs e)
    {
      HtmlElement el = (HtmlElement)sender;
      String sValue = el.GetAttribute("value");

      // Key codes 48 to 57 are the ASCII digits 0 to 9 and 13 is Enter. Returning false cancels
      // every other keypress.
      if (e.KeyPressedCode < 48 || e.KeyPressedCode > 57)
      {
        if (e.KeyPressedCode != 13)
        {
          e.ReturnValue = false;
        }
      }
    }

    private void Operatives_ResizeEnd(object sender, EventArgs e)
    {
      // Stored as "width,height,left,top", the order Operatives_Load parses.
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
    /// A WebBrowser docked to fill the form, maximize and minimize boxes turned off, and the Load
    /// and ResizeEnd handlers that restore and save the window bounds.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ActivitiesTypes));
      this.webBrowser1 = new System.Windows.Forms.WebBrowser();
      this.SuspendLayout();
      //
      // webBrowser1
      //
      this.webBrowser1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.webBrowser1.Location = new System.Drawing.Point(0, 0);
      this.webBrowser1.MinimumSize = new System.Drawing.Size(20, 20);
      this.webBrowser1.Name = "webBrowser1";
      this.webBrowser1.Size = new System.Drawing.Size(425, 366);
      this.webBrowser1.TabIndex = 0;
      //
      // ActivitiesTypes
      //
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(425, 366);
      this.Controls.Add(this.webBrowser1);
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "ActivitiesTypes";
      this.Text = "Operatives";
      this.Load += new System.EventHandler(this.Operatives_Load);
      this.ResizeEnd += new System.EventHandler(this.Operatives_ResizeEnd);
      this.ResumeLayout(false);
    }
  }
}
