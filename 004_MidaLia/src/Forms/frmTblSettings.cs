/*
 * Three COM-visible forms edit database rows through a WebBrowser page built by CSettingsPage.
 * Each passes itself as ObjectForScripting so the page's script can call txt_Change and bt_Click.
 * LoadFromDB reads rows into a DataTable and calls AcceptChanges. Edits then only change that
 * table, and its RowState (Added, Modified, Deleted) marks what btUpdate must write. After
 * writing, each form stores a result message and reloads, so the page always shows what the
 * database now holds. frmTblSettings keys rows by item and a number, frmParamsSettings by
 * parameter name, and frmLangTblSettings by key and language; Dictionary and SysMsgs bind that
 * last form to two tables.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Windows.Forms;
using EldeTro;
using EZdb;
using EZMisc;
using GarbeZa.Forms;

namespace MidaLia.Forms
{
    /// <summary>
    /// A settings screen over one item's rows of a local table (users, holidays, price levels ...),
    /// a page (SettingsTbl.xsl) of the rows edited in place: txt_Change("row;column", value) sets a
    /// value, btNew adds a row with the next key, btDelete;row removes one, btUpdate writes the
    /// changed rows (with dtRepl, so replication sends them) and reloads. A fixed column
    /// (sFixedCol = oFixedValue) narrows the rows to one kind and is written into new rows.
    /// </summary>
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    [ComVisible(true)]
    public class frmTblSettings : Form
    {
        protected CInfoToken _Token;
        protected CMdb _mdb;
        protected short _iItemId;
        /// <summary>
        /// The table, key and column names are joined directly into the SQL text as identifiers.
        /// </summary>
        private string _sTbl;
        private string _sKey;
        private string[] _aCols;
        private string _sFixedCol;
        /// <summary>
        /// This is null when no fixed column is given; sWhere, aWhere, ShowHtml and NewRow all
        /// check _sFixedCol before using it.
        /// </summary>
        private object _oFixedValue;
        public DataTable dtRows;
        public string sHtml = "";
        protected WebBrowser webBrowser1;
        /// <summary>
        /// This is empty until the first btUpdate; the page shows it as the outcome of the last
        /// update.
        /// </summary>
        private string _sResult = "";

        public frmTblSettings(CInfoToken a_Token, CMdb a_mdb, short a_iItemId, string a_sTbl, string a_sKey, string[] a_aCols)
            : this(a_Token, a_mdb, a_iItemId, a_sTbl, a_sKey, a_aCols, null, null)
        {
        }

        /// <summary>
        /// LoadFromDB runs at the end, after every field it reads is set, so the page is ready as
        /// soon as the form exists.
        /// </summary>
        public frmTblSettings(CInfoToken a_Token, CMdb a_mdb, short a_iItemId, string a_sTbl, string a_sKey, string[] a_aCols, string a_sFixedCol, object a_oFixedValue)
        {
            _Token = a_Token;
            _mdb = a_mdb;
            _iItemId = a_iItemId;
            _sTbl = a_sTbl;
            _sKey = a_sKey;
            _aCols = a_aCols;
            _sFixedCol = a_sFixedCol;
            _oFixedValue = a_oFixedValue;
            Name = a_sTbl;
            // The title is translated by the runtime type name, so a derived class gets its own
            // title.
            Text = a_mdb.Translate(GetType().Name, a_Token.eLang);
            webBrowser1 = new WebBrowser { Dock = DockStyle.Fill, ObjectForScripting = this };
            Controls.Add(webBrowser1);
            ClientSize = new Size(760, 480);
            StartPosition = FormStartPosition.CenterParent;
            if (a_Token.eLang == eLang_t.Heb)
            {
                RightToLeft = RightToLeft.Yes;
                RightToLeftLayout = true;
            }
            LoadFromDB();
        }

        /// <summary>Columns shown but not edited (besides the key).</summary>
        protected virtual string[] aReadOnly { get { return new string[0]; } }

        /// <summary>
        /// The parameters match sWhere one for one; the fixed value goes as a Variant because its
        /// type depends on the column.
        /// </summary>
        private EzSqlParam[] aWhere()
        {
            List<EzSqlParam> p = new List<EzSqlParam> { new EzSqlParam(SqlDbType.SmallInt, _iItemId, "@iItemId") };
            if (_sFixedCol != null) p.Add(new EzSqlParam(SqlDbType.Variant, _oFixedValue, "@" + _sFixedCol));
            return p.ToArray();
        }

        private string sWhere
        {
            // With sFixedCol "iKind" this gives " where iItemId = @iItemId and iKind = @iKind".
            get { return " where iItemId = @iItemId" + (_sFixedCol != null ? " and " + _sFixedCol + " = @" + _sFixedCol : ""); }
        }

        public void LoadFromDB()
        {
            // The key always comes first in the select. If the data set is null, the table is
            // empty with no columns.
            DataSet ds = _mdb.Fill("select " + _sKey + ", " + string.Join(", ", _aCols) + " from " + _sTbl + sWhere + " order by " + _sKey, aWhere());
            dtRows = ds == null ? new DataTable() : ds.Tables[0];
            // This marks the loaded rows Unchanged, so only edits made later count at btUpdate.
            dtRows.AcceptChanges();
            ShowHtml();
        }

        public void ShowHtml()
        {
            List<string> lstCols = new List<string> { _sKey };
            lstCols.AddRange(_aCols);
            // The key and any fixed column are always added to the read-only list, on top of what
            // a subclass gives through aReadOnly.
            List<string> lstReadOnly = new List<string>(aReadOnly) { _sKey };
            if (_sFixedCol != null) lstReadOnly.Add(_sFixedCol);
            sHtml = CSettingsPage.Show(webBrowser1, _Token, _mdb, CSettingsPage.sXml(_Token, _mdb, Text, dtRows, lstCols.ToArray(), lstReadOnly.ToArray(), true,
                new[] { "btNew", "btUpdate", "btClose" }, _sResult));
        }

        public void txt_Change(string sId, string sValue)
        {
            // The id has the form "row;column", and CSettingsPage.SetValue applies the value to
            // that cell of dtRows; nothing reaches the database before btUpdate.
            CSettingsPage.SetValue(dtRows, sId, sValue);
        }

        public void bt_Click(string sId)
        {
            // A delete arrives as "btDelete;3", where the part after ';' is an index into
            // dtRows.Rows.
            string[] a = sId.Split(';');
            switch (a[0])
            {
                case "btClose":
                    Close();
                    break;
                case "btNew":
                    NewRow();
                    ShowHtml();
                    break;
                case "btDelete":
                    // Delete only marks the row; the SQL delete runs at btUpdate, and reloading
                    // before that brings the row back.
                    dtRows.Rows[Convert.ToInt32(a[1])].Delete();
                    ShowHtml();
                    break;
                case "btUpdate":
                    bool bOk = Update_Rows();
                    // Replication runs only when every write succeeded and the mode is on-line.
                    if (bOk && _Token.eAppMode == AppMode.OnLine) CDoRepl.ReplOnDiferentThread(_Token);
                    _sResult = bOk ? _mdb.Msg(6, _Token.eLang) : "";
                    // The reload always runs, so after a failed update the page shows the stored
                    // rows and the unsaved edits are gone.
                    LoadFromDB();
                    break;
            }
        }

        /// <summary>A new row with the next key of the table for the item (over all its kinds).</summary>
        public DataRow NewRow()
        {
            // The maximum spans every row of the item regardless of the fixed column, so keys stay
            // unique across kinds; ifnull makes the first key 1.
            int iNext = _mdb.ExecuteIntScalar("select ifnull(max(" + _sKey + "), 0) + 1 from " + _sTbl + " where iItemId = " + _iItemId);
            // The key is raised past rows added but not yet saved. With a stored maximum of 7 and
            // an unsaved row keyed 8, the next key is 9.
            foreach (DataRow r in dtRows.Rows)
                if (r.RowState != DataRowState.Deleted && r[_sKey] != DBNull.Value && Convert.ToInt32(r[_sKey]) >= iNext) iNext = Convert.ToInt32(r[_sKey]) + 1;
            DataRow dr = dtRows.NewRow();
            dr[_sKey] = iNext;
            if (_sFixedCol != null && dtRows.Columns.Contains(_sFixedCol)) dr[_sFixedCol] = _oFixedValue;
            dtRows.Rows.Add(dr);
            return dr;
        }

        private bool Update_Rows()
        {
            bool bOk = true;
            foreach (DataRow dr in dtRows.Rows)
            {
                // A deleted row only exposes its Original version; reading its current value would
                // throw.
                EzSqlParam pKey = new EzSqlParam(SqlDbType.Int, dr.RowState == DataRowState.Deleted ? dr[_sKey, DataRowVersion.Original] : dr[_sKey], "@" + _sKey);
                EzSqlParam pItem = new EzSqlParam(SqlDbType.SmallInt, _iItemId, "@iItemId");
                switch (dr.RowState)
                {
                    case DataRowState.Deleted:
                        // ExecuteSQL comes before && so every row is still tried after a failure,
                        // while bOk keeps any failure.
                        bOk = _mdb.ExecuteSQL("delete from " + _sTbl + " where iItemId = @iItemId and " + _sKey + " = @" + _sKey, new[] { pItem, pKey }) && bOk;
                        break;
                    case DataRowState.Added:
                    case DataRowState.Modified:
                        List<string> lstCols = new List<string>();
                        // dtRepl is stamped with the current time on every insert and update, so
                        // replication picks these rows up.
                        List<EzSqlParam> p = new List<EzSqlParam> { pItem, pKey, new EzSqlParam(SqlDbType.DateTime, DateTime.Now, "@dtRepl") };
                        foreach (string sCol in _aCols)
                        {
                            // A column holding DBNull is left out: an insert leaves it to the
                            // table's default, and an update keeps its stored value.
                            if (dr[sCol] == DBNull.Value) continue;
                            lstCols.Add(sCol);
                            // The parameter type follows the value: strings go as NVarChar, dates
                            // as DateTime, and anything else as Variant.
                            p.Add(new EzSqlParam(dr[sCol] is string ? SqlDbType.NVarChar : dr[sCol] is DateTime ? SqlDbType.DateTime : SqlDbType.Variant, dr[sCol], "@" + sCol));
                        }
                        string sSql;
                        // Keyed 9 with column sName set, this gives "insert into T (iItemId, iId,
                        // dtRepl, sName) values (@iItemId, @iId, @dtRepl, @sName)".
                        if (dr.RowState == DataRowState.Added)
                            sSql = "insert into " + _sTbl + " (iItemId, " + _sKey + ", dtRepl" + (lstCols.Count > 0 ? ", " + string.Join(", ", lstCols) : "") + ") values (@iItemId, @" + _sKey + ", @dtRepl" + (lstCols.Count > 0 ? ", @" + string.Join(", @", lstCols) : "") + ")";
                        else
                            sSql = "update " + _sTbl + " set dtRepl = @dtRepl" + (lstCols.Count > 0 ? ", " + string.Join(", ", lstCols.ConvertAll(c => c + " = @" + c)) : "") + " where iItemId = @iItemId and " + _sKey + " = @" + _sKey;
                        bOk = _mdb.ExecuteSQL(sSql, p.ToArray()) && bOk;
                        break;
                }
            }
            return bOk;
        }
    }

    /// <summary>
    /// A settings screen over named parameters of an item (Params, through GetParam/SetParam): a page
    /// of one line per parameter (txt_Change("line;sValue", value)); btUpdate writes the changed
    /// values.
    /// </summary>
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    [ComVisible(true)]
    public class frmParamsSettings : Form
    {
        protected CInfoToken _Token;
        protected CMdb _mdb;
        protected short _iItemId;
        private string[] _asParams;
        /// <summary>
        /// There is one row per name in _asParams; sName is kept in the row but not shown, and it
        /// is the key SetParam writes under.
        /// </summary>
        public DataTable dtParams;
        public string sHtml = "";
        private WebBrowser webBrowser1;
        private string _sResult = "";

        public frmParamsSettings(CInfoToken a_Token, CMdb a_mdb, short a_iItemId, string[] a_asParams)
        {
            _Token = a_Token;
            _mdb = a_mdb;
            _iItemId = a_iItemId;
            _asParams = a_asParams;
            Name = GetType().Name;
            Text = a_mdb.Translate(GetType().Name, a_Token.eLang);
            webBrowser1 = new WebBrowser { Dock = DockStyle.Fill, ObjectForScripting = this };
            Controls.Add(webBrowser1);
            ClientSize = new Size(560, 420);
            StartPosition = FormStartPosition.CenterParent;
            if (a_Token.eLang == eLang_t.Heb)
            {
                RightToLeft = RightToLeft.Yes;
                RightToLeftLayout = true;
            }
            LoadFromDB();
        }

        public void LoadFromDB()
        {
            // The table is rebuilt from scratch each load, so the rows follow _asParams and a
            // missing parameter shows as "".
            dtParams = new DataTable();
            dtParams.Columns.Add("sName", typeof(string));
            dtParams.Columns.Add("sDesc", typeof(string));
            dtParams.Columns.Add("sValue", typeof(string));
            foreach (string sName in _asParams)
                dtParams.Rows.Add(sName, _mdb.Translate(sName, _Token.eLang), _mdb.GetParam(_iItemId, sName) ?? "");
            // AcceptChanges makes every row Unchanged, so only values edited afterwards show as
            // Modified.
            dtParams.AcceptChanges();
            // Only the description and value are shown, and the description is read-only.
            sHtml = CSettingsPage.Show(webBrowser1, _Token, _mdb, CSettingsPage.sXml(_Token, _mdb, Text, dtParams, new[] { "sDesc", "sValue" }, new[] { "sDesc" }, false,
                new[] { "btUpdate", "btClose" }, _sResult));
        }

        public void txt_Change(string sId, string sValue)
        {
            CSettingsPage.SetValue(dtParams, sId, sValue);
        }

        public void bt_Click(string sId)
        {
            switch (sId)
            {
                case "btClose":
                    Close();
                    break;
                case "btUpdate":
                    bool bOk = true;
                    // Only Modified rows are written, each by parameter name; as in
                    // frmTblSettings, every row is tried even after a failure.
                    foreach (DataRow dr in dtParams.Rows)
                        if (dr.RowState == DataRowState.Modified)
                            bOk = _mdb.SetParam(_iItemId, (string)dr["sName"], (string)dr["sValue"]) && bOk;
                    _sResult = bOk ? _mdb.Msg(6, _Token.eLang) : "";
                    LoadFromDB();
                    break;
            }
        }
    }

    /// <summary>
    /// A settings screen over a table of texts per language (Dictionary, Msgs): a page of the texts
    /// of the token's language (txt_Change("row;column", value)); btNew adds a line for a new key,
    /// btUpdate writes the changed texts.
    /// </summary>
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    [ComVisible(true)]
    public class frmLangTblSettings : Form
    {
        protected CInfoToken _Token;
        protected CMdb _mdb;
        private string _sTbl;
        private string _sKey;
        private string _sText;
        public DataTable dtRows;
        public string sHtml = "";
        private WebBrowser webBrowser1;
        private string _sResult = "";

        public frmLangTblSettings(CInfoToken a_Token, CMdb a_mdb, string a_sTbl, string a_sKey, string a_sText)
        {
            _Token = a_Token;
            _mdb = a_mdb;
            _sTbl = a_sTbl;
            _sKey = a_sKey;
            _sText = a_sText;
            Name = GetType().Name;
            Text = a_mdb.Translate(GetType().Name, a_Token.eLang);
            webBrowser1 = new WebBrowser { Dock = DockStyle.Fill, ObjectForScripting = this };
            Controls.Add(webBrowser1);
            ClientSize = new Size(640, 480);
            if (a_Token.eLang == eLang_t.Heb)
            {
                RightToLeft = RightToLeft.Yes;
                RightToLeftLayout = true;
            }
            LoadFromDB();
        }

        public void LoadFromDB()
        {
            // Only the rows of the token's language are loaded and edited; other languages' texts
            // are not touched.
            DataSet ds = _mdb.Fill("select " + _sKey + ", " + _sText + " from " + _sTbl + " where iLang = @iLang order by " + _sKey,
                new[] { new EzSqlParam(SqlDbType.SmallInt, (short)_Token.eLang, "@iLang") });
            dtRows = ds == null ? new DataTable() : ds.Tables[0];
            dtRows.AcceptChanges();
            ShowHtml();
        }

        public void ShowHtml()
        {
            sHtml = CSettingsPage.Show(webBrowser1, _Token, _mdb, CSettingsPage.sXml(_Token, _mdb, Text, dtRows, new[] { _sKey, _sText }, new string[0], false,
                new[] { "btNew", "btUpdate", "btClose" }, _sResult));
        }

        public void txt_Change(string sId, string sValue)
        {
            CSettingsPage.SetValue(dtRows, sId, sValue);
        }

        public void bt_Click(string sId)
        {
            switch (sId)
            {
                case "btClose":
                    Close();
                    break;
                case "btNew":
                    // The new line starts blank; its key must be typed on the page, since a line
                    // without a key is skipped at update.
                    dtRows.Rows.Add(dtRows.NewRow());
                    ShowHtml();
                    break;
                case "btUpdate":
                    bool bOk = true;
                    foreach (DataRow dr in dtRows.Rows)
                    {
                        // Rows that are neither added nor modified, and rows without a key, are
                        // skipped.
                        if ((dr.RowState != DataRowState.Added && dr.RowState != DataRowState.Modified) || dr[_sKey] == DBNull.Value) continue;
                        EzSqlParam[] p = { new EzSqlParam(SqlDbType.Variant, dr[_sKey], "@" + _sKey), new EzSqlParam(SqlDbType.SmallInt, (short)_Token.eLang, "@iLang"),
                            new EzSqlParam(SqlDbType.NVarChar, Convert.ToString(dr[_sText]), "@" + _sText), new EzSqlParam(SqlDbType.DateTime, DateTime.Now, "@dtRepl") };
                        string sWhere = " where " + _sKey + " = @" + _sKey + " and iLang = @iLang";
                        // When Fill returns null, the ?. comparison is false and the row is
                        // inserted; an existing key and language pair is updated instead.
                        if (_mdb.Fill("select 1 from " + _sTbl + sWhere, p)?.Tables[0].Rows.Count > 0)
                            bOk = _mdb.ExecuteSQL("update " + _sTbl + " set " + _sText + " = @" + _sText + ", dtRepl = @dtRepl" + sWhere, p) && bOk;
                        else
                            bOk = _mdb.ExecuteSQL("insert into " + _sTbl + " (" + _sKey + ", iLang, " + _sText + ", dtRepl) values (@" + _sKey + ", @iLang, @" + _sText + ", @dtRepl)", p) && bOk;
                    }
                    _sResult = bOk ? _mdb.Msg(6, _Token.eLang) : "";
                    LoadFromDB();
                    break;
            }
        }
    }

    /// <summary>The dictionary: the program's words in the token's language.</summary>
    public class Dictionary : frmLangTblSettings
    {
        /// <summary>
        /// This binds the language form to the Dictionary table, keyed by sKey, with the text in
        /// sTranslation.
        /// </summary>
        public Dictionary(CSettings Settings, CInfoToken a_Token, CMdb a_mdb)
            : base(a_Token, a_mdb, "Dictionary", "sKey", "sTranslation")
        {
        }
    }

    /// <summary>The program's messages (Msgs) in the token's language.</summary>
    public class SysMsgs : frmLangTblSettings
    {
        /// <summary>
        /// This binds the language form to the Msgs table, keyed by iMsgId, with the text in sMsg.
        /// </summary>
        public SysMsgs(CSettings Settings, CInfoToken a_Token, CMdb a_mdb)
            : base(a_Token, a_mdb, "Msgs", "iMsgId", "sMsg")
        {
        }
    }
}
