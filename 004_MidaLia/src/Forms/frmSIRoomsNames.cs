/*
 * Lists every room of the item's room types with a quantity, one grid row each, numbered
 * consecutively from 1 across the types. Each row's Tag keeps the name already stored for that
 * room. OK walks the rows in grid order, gives each the same running number and writes only the
 * names that differ from the stored ones. Online it writes through CWebService and then replicates
 * TblSIRoomsNames; offline it updates or inserts local rows. It then refreshes tmpTblSIRoomsNames
 * in both modes.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using EldeTro;
using EZdb;

namespace MidaLia
{
    /// <summary>
    /// The names (numbers) of the rooms of each room type (Form1_Shown on a first run where room types
    /// have a quantity but no room has a name). One line per room, iQty lines per type (a stored name shown); OK writes the
    /// renamed rooms (tblSIRoomsNames) through the central server on line, else into the local database.
    /// </summary>
    public class frmSIRoomsNames : Form
    {
        /// <summary>
        /// Set once in the constructor; Fill and btOK_Click read the item id, language, mode and
        /// database from it.
        /// </summary>
        private CSettings _Settings;
        private DataGridView dgvRooms;

        public frmSIRoomsNames(CSettings Settings)
        {
            _Settings = Settings;
            CLoginText t = new CLoginText(Settings);
            dgvRooms = new DataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = false, AllowUserToDeleteRows = false, RowHeadersVisible = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill };
            dgvRooms.Columns.Add("iSubItemId", "");
            // The type's id travels hidden in each row so OK can store which room type the room
            // belongs to.
            dgvRooms.Columns["iSubItemId"].Visible = false;
            dgvRooms.Columns.Add("sSubItemName", t.Get("Room type"));
            dgvRooms.Columns["sSubItemName"].ReadOnly = true;
            dgvRooms.Columns.Add("sRoomName", t.Get("Room"));
            Button btOK = new Button { Text = t.Get("OK"), Dock = DockStyle.Bottom, Height = 32 };
            btOK.Click += btOK_Click;
            Controls.Add(dgvRooms);
            Controls.Add(btOK);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(400, 440);
            Text = t.Get("frmSIRoomsNames");
            if (Settings.Token.eLang == eLang_t.Heb)
            {
                RightToLeft = RightToLeft.Yes;
                RightToLeftLayout = true;
            }
            // The grid is filled once, when the form is built; closing without OK writes nothing.
            Fill();
        }

        private void Fill()
        {
            // Types with quantity 0 are left out and the order is iSort, then id. With type A of
            // quantity 2 and type B of quantity 3, rooms 1 and 2 are A and rooms 3 to 5 are B.
            DataSet ds = _Settings.mdb.Fill("select iSubItemId, sName, iQty from SubItems where iItemId = @iItemId and iQty > 0 order by iSort, iSubItemId",
                new EzSqlParam[] { new EzSqlParam(SqlDbType.SmallInt, _Settings.Token.iItemId, "@iItemId") });
            // With no data set the grid stays empty, and OK then only refreshes the temporary
            // table.
            if (ds == null) return;
            int iRoom = 0;
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                for (int i = 0; i < Convert.ToInt32(dr["iQty"]); i++)
                {
                    iRoom++;
                    // the stored name of the room (kept in the row's Tag), else its number
                    string sStored = _Settings.mdb.RoomName(_Settings.Token.iItemId, (short)iRoom, _Settings.Token.eLang);
                    // Rows.Add returns the new row's index, which is used here to reach the row
                    // and set its Tag.
                    dgvRooms.Rows[dgvRooms.Rows.Add(Convert.ToInt32(dr["iSubItemId"]), dr["sName"].ToString(), sStored.Length > 0 ? sStored : iRoom.ToString())].Tag = sStored;
                }
            }
        }

        private void btOK_Click(object sender, EventArgs e)
        {
            short iItemId = _Settings.Token.iItemId;
            CWebService Service = _Settings.Token.eAppMode == AppMode.OnLine ? new CWebService(_Settings.Token) : null;
            // The room number is the row's position, counted from 1 the same way Fill counts it.
            short iRoomId = 0;
            foreach (DataGridViewRow row in dgvRooms.Rows)
            {
                iRoomId++;
                int iSubItemId = Convert.ToInt32(row.Cells["iSubItemId"].Value);
                string sRoomName = Convert.ToString(row.Cells["sRoomName"].Value).Trim();
                // A cleared cell falls back to the stored name, else to the number, so a blank row
                // 4 with nothing stored becomes "4".
                if (sRoomName.Length == 0) sRoomName = Convert.ToString(row.Tag).Length > 0 ? Convert.ToString(row.Tag) : iRoomId.ToString();
                // Unchanged names are skipped. A room never stored whose shown number was kept is
                // still written, since "4" differs from an empty Tag.
                if (sRoomName == Convert.ToString(row.Tag)) continue;
                if (Service != null)
                {
                    Service.InsUpdSIRoomsNames(iItemId, iRoomId, iSubItemId, sRoomName, iRoomId, iRoomId, 0, 0, EldeTro.dt.Now(), Convert.ToDateTime("2100-01-01"));
                }
                else
                {
                    // One parameter set serves both the update and the insert; @dtCreated also
                    // fills dtRepl on update.
                    EzSqlParam[] aParams = {
                            new EzSqlParam(SqlDbType.SmallInt, iItemId, "@iItemId"),
                            new EzSqlParam(SqlDbType.SmallInt, iRoomId, "@iRoomId"),
                            new EzSqlParam(SqlDbType.Int, iSubItemId, "@iSubItemId"),
                            new EzSqlParam(SqlDbType.NVarChar, sRoomName, "@sRoomName"),
                            new EzSqlParam(SqlDbType.DateTime, EldeTro.dt.Now(), "@dtCreated") };
                    // When the update touches no row (Execute returns 0), the room is new. It is
                    // inserted with iLineId, iSort and iBlockSort all set to its room number.
                    if (_Settings.mdb.Execute("update TblSIRoomsNames set sRoomName = @sRoomName, dtRepl = @dtCreated where iItemId = @iItemId and iRoomId = @iRoomId", aParams) == 0)
                        _Settings.mdb.ExecuteSQL("insert into TblSIRoomsNames (iItemId, iLineId, iRoomId, iSubItemId, sRoomName, iSort, iBlockSort, dtCreated) values (@iItemId, @iRoomId, @iRoomId, @iSubItemId, @sRoomName, @iRoomId, @iRoomId, @dtCreated)", aParams);
                }
            }
            // The whole table is replicated once after the loop, and only in on-line mode.
            if (Service != null) CDoRepl.ReplOneTbl_OnDiferentThread(_Settings.Token, "TblSIRoomsNames", Convert.ToDateTime("2000-01-01"));
            // The temporary copy is rebuilt in both modes, after the writes, so it reflects the
            // new names.
            _Settings.mdb.Refresh_tmpTblSIRoomsNames();
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
