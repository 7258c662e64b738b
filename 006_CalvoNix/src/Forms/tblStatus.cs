/*
 * Shows a two-column grid: a read-only id and an editable text. LoadFromDB fills it and keeps each
 * row's loaded text in the row's Tag. Update compares every row with that Tag and sends only
 * changed or new rows through CTblStatusLine.InsUpd, using the local database when off line or one
 * shared web service when on line. After that it replicates (on line only), reloads the grid and
 * shows the result.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using EldeTro;
using EZdb;
using EZMisc;

namespace CalvoNix
{
    /// <summary>
    /// Edits one of the small named lists of tblStatus (sTblName, e.g. "RoomsGroup") of an item: the
    /// texts of the existing rows and new rows at the end. Update writes the changed rows (locally when
    /// off line, else through the central server, then replicates).
    /// </summary>
    public class tblStatus : Form
    {
        private short _iItemId;
        private CInfoToken _Token;
        private CMdb _mdb;
        private string _sTblName;
        private DataGridView grdLines;
        private Label lblResult;

        public tblStatus(short a_iItemId, CInfoToken a_Token, CMdb a_mdb, string a_sTblName, string sTitle)
        {
            _iItemId = a_iItemId;
            _Token = a_Token;
            _mdb = a_mdb;
            _sTblName = a_sTblName;
            Text = sTitle;
            // Rows can't be deleted here, only edited or added in the new row at the end.
            grdLines = new DataGridView { Dock = DockStyle.Fill, AllowUserToDeleteRows = false, RowHeadersVisible = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill };
            grdLines.Columns.Add("iStatusId", "#");
            grdLines.Columns.Add("sDesc", a_mdb.Translate("Description", a_Token.eLang));
            // A row added by the user has no id, so it is sent with id 0.
            grdLines.Columns["iStatusId"].ReadOnly = true;
            grdLines.Columns["iStatusId"].FillWeight = 20;
            FlowLayoutPanel pnl = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36 };
            Button btUpdate = new Button { Text = a_mdb.Translate("Update", a_Token.eLang) };
            btUpdate.Click += (s, e) => bt_Click("btUpdate");
            Button btClose = new Button { Text = a_mdb.Translate("Close", a_Token.eLang) };
            btClose.Click += (s, e) => bt_Click("btClose");
            lblResult = new Label { AutoSize = true, Padding = new Padding(0, 6, 0, 0) };
            pnl.Controls.AddRange(new Control[] { btUpdate, btClose, lblResult });
            Controls.Add(grdLines);
            Controls.Add(pnl);
            ClientSize = new Size(360, 320);
            StartPosition = FormStartPosition.CenterParent;
            if (a_Token.eLang == eLang_t.Heb)
            {
                RightToLeft = RightToLeft.Yes;
                RightToLeftLayout = true;
            }
            // Loading in the constructor fills the grid before the form is shown.
            LoadFromDB();
        }

        private void LoadFromDB()
        {
            // Clearing first stops a reload after Update from duplicating rows.
            grdLines.Rows.Clear();
            DataSet ds = _mdb.Fill("select iStatusId, sDesc from tblStatus where iItemId = @iItemId and sTblName = @sTblName order by iStatusId",
                new EzSqlParam[] { new EzSqlParam(SqlDbType.SmallInt, _iItemId, "@iItemId"), new EzSqlParam(SqlDbType.NVarChar, _sTblName, "@sTblName") });
            // If Fill returns null, the grid stays empty and no error is shown.
            if (ds == null) return;
            foreach (DataRow r in ds.Tables[0].Rows)
            {
                int i = grdLines.Rows.Add(r["iStatusId"], r["sDesc"]);
                // Update skips a row whose text still equals this Tag. A new row has a null Tag,
                // so any text typed there counts as changed.
                grdLines.Rows[i].Tag = r["sDesc"].ToString();
            }
        }

        public void bt_Click(string sId)
        {
            switch (sId)
            {
                case "btClose":
                    Close();
                    break;
                case "btUpdate":
                    // EndEdit commits the cell still being typed into; without it that last edit
                    // would be missed.
                    grdLines.EndEdit();
                    bool bOk = true;
                    CWebService Service = null;
                    foreach (DataGridViewRow row in grdLines.Rows)
                    {
                        string sDesc = Convert.ToString(row.Cells["sDesc"].Value) ?? "";
                        // Blank text is skipped, so a text can't be cleared from this form. The
                        // comparison uses the untrimmed text: "Floor 1" retyped unchanged is
                        // skipped, but " Floor 1 " differs and is sent trimmed as "Floor 1".
                        if (row.IsNewRow || sDesc.Trim().Length == 0 || sDesc == (string)row.Tag) continue;
                        CTblStatusLine line = new CTblStatusLine(_sTblName);
                        line.iStatusId = Convert.ToInt16(row.Cells["iStatusId"].Value ?? 0);
                        line.sDesc = sDesc.Trim();
                        if (_Token.eAppMode == AppMode.OffLine)
                        {
                            line.mdb = _mdb;
                        }
                        else
                        {
                            // One service object is created on the first changed row and shared by
                            // the rest. None is created off line or when nothing changed.
                            if (Service == null) Service = new CWebService(_Token);
                            line.Service = Service;
                        }
                        // InsUpd comes before the && so that every remaining row is still sent
                        // after a failure. Any result of 0 or less marks the whole update as
                        // failed.
                        bOk = line.InsUpd(_iItemId) > 0 && bOk;
                    }
                    if (_Token.eAppMode == AppMode.OnLine)
                    {
                        // Replication runs on line even when no row was sent.
                        CDoRepl.ReplOnDiferentThread(_Token);
                    }
                    // Reloading gives new rows their stored ids and resets every Tag, so a second
                    // Update doesn't resend the same rows.
                    LoadFromDB();
                    // Message 6 appears only if every sent row succeeded, including when none was
                    // sent; a single failure leaves the label empty.
                    lblResult.Text = bOk ? _mdb.Msg(6, _Token.eLang) : "";
                    break;
            }
        }
    }
}
