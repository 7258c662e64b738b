/*
 * Shows the service workers of one item as an editable HTML table, keeps the edits in a DataTable
 * and writes the new and changed rows back. On load, LoadFromDB reads the rows, marks them
 * unchanged and renders them. The page reports each cell edit through txt_Change and each button
 * through bt_Click. btNew adds a row with the next free id. btUpdate inserts Added rows and
 * updates Modified ones, then replicates when on line and reloads.
 */
using System;
using System.Data;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Windows.Forms;
using EldeTro;
using EZdb;
using EZMisc;

namespace GarbeZa.Forms
{
    /// <summary>
    /// The chain's service workers (ServiceWorkers: name, phone, mail, kind, gender, treatments,
    /// colour, active), a page of the rows edited in place (SettingsTbl.xsl, txt_Change("row;column",
    /// value)). eWorkerType, when set before the screen shows, narrows the list to one kind of
    /// worker and is the kind of the new rows. btUpdate writes the changed rows (with dtRepl, so
    /// replication sends them).
    /// </summary>
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    [ComVisible(true)]
    public class ServiceWorkers : Form
    {
        private CInfoToken _Token;
        private CMdb _mdb;
        private short _iItemId;
        /// <summary>
        /// This column order fixes the select list, the page columns and the SQL parameters alike;
        /// iWorkerId is handled apart as the key.
        /// </summary>
        private static readonly string[] _aCols = { "sName", "sTel1", "sEMailAdd", "iWorkerType", "iGender", "iTreats", "sColor", "bActive" };
        /// <summary>
        /// Must be set before the form loads to narrow the list.
        /// </summary>
        public eWorkerType_t eWorkerType = eWorkerType_t.All;
        public DataTable dtRows;
        public string sHtml = "";
        private WebBrowser webBrowser1;
        private string _sResult = "";

        public ServiceWorkers(CInfoToken a_Token, CMdb a_mdb)
        {
            _Token = a_Token;
            _mdb = a_mdb;
            // Workers belong to the token's parent item.
            _iItemId = a_Token.iParentItemId;
            Text = a_mdb.Translate("ServiceWorkers", a_Token.eLang);
            webBrowser1 = new WebBrowser { Dock = DockStyle.Fill, ObjectForScripting = this };
            Controls.Add(webBrowser1);
            ClientSize = new Size(760, 480);
            StartPosition = FormStartPosition.CenterParent;
            if (a_Token.eLang == eLang_t.Heb)
            {
                RightToLeft = RightToLeft.Yes;
                RightToLeftLayout = true;
            }
            // Rows load when the form loads, so a caller can set eWorkerType between construction
            // and showing.
            Load += (s, e) => LoadFromDB();
        }

        public void LoadFromDB()
        {
            // A @iWorkerType of 0 takes every kind; any other value keeps only that kind.
            DataSet ds = _mdb.Fill("select iWorkerId, " + string.Join(", ", _aCols) + " from ServiceWorkers where iItemId = @iItemId and (@iWorkerType = 0 or iWorkerType = @iWorkerType) order by iWorkerId",
                new[] { new EzSqlParam(SqlDbType.SmallInt, _iItemId, "@iItemId"), new EzSqlParam(SqlDbType.Int, (int)eWorkerType, "@iWorkerType") });
            // A failed fill gives an empty table.
            dtRows = ds == null ? new DataTable() : ds.Tables[0];
            // Marks every loaded row unchanged, so btUpdate writes only rows added or edited
            // afterwards.
            dtRows.AcceptChanges();
            ShowHtml();
        }

        private void ShowHtml()
        {
            // The page columns are iWorkerId followed by _aCols, with iWorkerId also passed as the
            // key column.
            string[] aCols = new string[_aCols.Length + 1];
            aCols[0] = "iWorkerId";
            _aCols.CopyTo(aCols, 1);
            sHtml = CSettingsPage.Show(webBrowser1, _Token, _mdb, CSettingsPage.sXml(_Token, _mdb, Text, dtRows, aCols, new[] { "iWorkerId" }, false,
                new[] { "btNew", "btUpdate", "btClose" }, _sResult));
        }

        public void txt_Change(string sId, string sValue)
        {
            // Called by the page script through ObjectForScripting; sId names the row and column
            // of the edited cell.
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
                    if (dtRows == null) LoadFromDB();
                    // The next id starts one above the highest stored for the item and is raised
                    // past unsaved new rows: a stored max of 7 gives 8, and an unsaved row 8
                    // pushes it to 9.
                    int iNext = _mdb.ExecuteIntScalar("select ifnull(max(iWorkerId), 0) + 1 from ServiceWorkers where iItemId = " + _iItemId);
                    foreach (DataRow r in dtRows.Rows)
                        if (r.RowState == DataRowState.Added && Convert.ToInt32(r["iWorkerId"]) >= iNext) iNext = Convert.ToInt32(r["iWorkerId"]) + 1;
                    DataRow dr = dtRows.NewRow();
                    dr["iWorkerId"] = iNext;
                    // The new row takes the screen's worker kind and starts active.
                    dr["iWorkerType"] = (int)eWorkerType;
                    dr["bActive"] = true;
                    dtRows.Rows.Add(dr);
                    ShowHtml();
                    break;
                case "btUpdate":
                    bool bOk = true;
                    foreach (DataRow r in dtRows.Rows)
                    {
                        // Unchanged and deleted rows are skipped.
                        if (r.RowState != DataRowState.Added && r.RowState != DataRowState.Modified) continue;
                        // Three fixed parameters come first, then one per column in _aCols order,
                        // matching the @ names built into the SQL.
                        EzSqlParam[] p = new EzSqlParam[_aCols.Length + 3];
                        p[0] = new EzSqlParam(SqlDbType.SmallInt, _iItemId, "@iItemId");
                        p[1] = new EzSqlParam(SqlDbType.Int, r["iWorkerId"], "@iWorkerId");
                        p[2] = new EzSqlParam(SqlDbType.DateTime, DateTime.Now, "@dtRepl");
                        for (int i = 0; i < _aCols.Length; i++)
                            p[i + 3] = new EzSqlParam(SqlDbType.Variant, r[_aCols[i]], "@" + _aCols[i]);
                        if (r.RowState == DataRowState.Added)
                            bOk = _mdb.ExecuteSQL("insert into ServiceWorkers (iItemId, iWorkerId, dtRepl, " + string.Join(", ", _aCols) + ") values (@iItemId, @iWorkerId, @dtRepl, @" + string.Join(", @", _aCols) + ")", p) && bOk;
                        else
                            bOk = _mdb.ExecuteSQL("update ServiceWorkers set dtRepl = @dtRepl, " + string.Join(", ", Array.ConvertAll(_aCols, c => c + " = @" + c)) + " where iItemId = @iItemId and iWorkerId = @iWorkerId", p) && bOk;
                    }
                    // Replication starts only when every write succeeded and the app is on line.
                    if (bOk && _Token.eAppMode == AppMode.OnLine) CDoRepl.ReplOnDiferentThread(_Token);
                    _sResult = bOk ? _mdb.Msg(6, _Token.eLang) : "";
                    // Reloading resets the row states and shows the result message, or no message
                    // after a failure.
                    LoadFromDB();
                    break;
            }
        }
    }
}
