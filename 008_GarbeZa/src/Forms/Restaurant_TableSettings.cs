using System;
using System.Data;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Windows.Forms;
using EldeTro;
using EZdb;
using EZMisc;
using GalvaRix;

namespace GarbeZa.Forms
{
    /// <summary>
    /// The restaurant's tables (number, name, sort, active), kept as the item's restaurant text
    /// (tblTexts: Restaurant, iRefId 2) in the form CCashRegister_TablesSettings writes, which the
    /// Restaurant screen reads; a page of the tables edited in place (SettingsTbl.xsl,
    /// txt_Change("row;column", value)). btNew adds a table, btUpdate writes the list.
    /// </summary>
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    [ComVisible(true)]
    public class Restaurant_TableSettings : Form
    {
        private CInfoToken _Token;
        private CMdb _mdb;
        public DataTable dtTables;
        public string sHtml = "";
        private WebBrowser webBrowser1;
        private string _sResult = "";

        public Restaurant_TableSettings(CInfoToken a_Token, CMdb a_mdb)
        {
            _Token = a_Token;
            _mdb = a_mdb;
            Text = a_mdb.Translate("Table_Settings", a_Token.eLang);
            webBrowser1 = new WebBrowser { Dock = DockStyle.Fill, ObjectForScripting = this };
            Controls.Add(webBrowser1);
            ClientSize = new Size(480, 420);
            StartPosition = FormStartPosition.CenterParent;
            if (a_Token.eLang == eLang_t.Heb)
            {
                RightToLeft = RightToLeft.Yes;
                RightToLeftLayout = true;
            }
            LoadFromDB();
        }

        private CtblTextLine TextLine()
        {
            CtblTextLine aTextLine = new CtblTextLine(new CDBInterface(_mdb));
            aTextLine.iItemId = _Token.iItemId;
            aTextLine.etblTextRefType = etblTextRefType_t.Restaurant;
            // iRefId 2 selects the table list among the restaurant texts. Load and save use the
            // same key.
            aTextLine.iRefId = 2;
            return aTextLine;
        }

        public void LoadFromDB()
        {
            CtblTextLine aTextLine = TextLine();
            aTextLine.LoadFromDB();
            CCashRegister_TablesSettings aTablesSettings = new CCashRegister_TablesSettings();
            aTablesSettings.FromString(aTextLine.sText);
            dtTables = new DataTable();
            dtTables.Columns.Add("iTableId", typeof(short));
            dtTables.Columns.Add("sTableName", typeof(string));
            dtTables.Columns.Add("iSort", typeof(short));
            dtTables.Columns.Add("bActive", typeof(bool));
            foreach (CCashRegister_Table aTable in aTablesSettings.lstTables)
                dtTables.Rows.Add(aTable.iTableId, aTable.sTableName, aTable.iSort, aTable.bActive);
            ShowHtml();
        }

        private void ShowHtml()
        {
            sHtml = CSettingsPage.Show(webBrowser1, _Token, _mdb, CSettingsPage.sXml(_Token, _mdb, Text, dtTables, new[] { "iTableId", "sTableName", "iSort", "bActive" }, new string[0], true,
                new[] { "btNew", "btUpdate", "btClose" }, _sResult));
        }

        public void txt_Change(string sId, string sValue)
        {
            CSettingsPage.SetValue(dtTables, sId, sValue);
        }

        public void bt_Click(string sId)
        {
            string[] a = sId.Split(';');
            switch (a[0])
            {
                case "btClose":
                    Close();
                    break;
                case "btNew":
                    // The next number is one above the highest table still listed, or 1 when the
                    // list is empty. Deleted rows are skipped because reading their fields throws.
                    short iNext = 1;
                    foreach (DataRow r in dtTables.Rows)
                        if (r.RowState != DataRowState.Deleted && Convert.ToInt16(r["iTableId"]) >= iNext) iNext = (short)(Convert.ToInt16(r["iTableId"]) + 1);
                    // A new table gets its number as its sort, an empty name, and is active.
                    dtTables.Rows.Add(iNext, "", iNext, true);
                    ShowHtml();
                    break;
                case "btDelete":
                    // Delete removes a row added since the load and only marks a loaded row as
                    // Deleted.
                    dtTables.Rows[Convert.ToInt32(a[1])].Delete();
                    ShowHtml();
                    break;
                case "btUpdate":
                    CCashRegister_TablesSettings aTablesSettings = new CCashRegister_TablesSettings();
                    // The stored list is rebuilt from the grid rows alone. It is not merged with
                    // the text already stored.
                    aTablesSettings.FromString(null);
                    foreach (DataRow r in dtTables.Rows)
                    {
                        if (r.RowState == DataRowState.Deleted) continue;
                        CCashRegister_Table aTable = new CCashRegister_Table();
                        aTable.iItemId = _Token.iItemId;
                        aTable.iTableId = Convert.ToInt16(r["iTableId"]);
                        // ';' and '~' separate the stored fields and tables.
                        aTable.sTableName = Convert.ToString(r["sTableName"]).Replace(";", " ").Replace("~", " ");
                        // An empty sort falls back to the table number.
                        aTable.iSort = r["iSort"] == DBNull.Value ? aTable.iTableId : Convert.ToInt16(r["iSort"]);
                        // An empty active cell counts as inactive.
                        aTable.bActive = r["bActive"] != DBNull.Value && Convert.ToBoolean(r["bActive"]);
                        aTablesSettings.lstTables.Add(aTable);
                        // lstTablesIndex is filled in step with lstTables.
                        aTablesSettings.lstTablesIndex.Add(aTable.iTableId);
                    }
                    CtblTextLine aTextLine = TextLine();
                    aTextLine.sText = aTablesSettings.ToString();
                    // Message 6 shows on success and nothing on failure. The reload then shows
                    // what is actually stored.
                    _sResult = aTextLine.InsUpd() ? _mdb.Msg(6, _Token.eLang) : "";
                    LoadFromDB();
                    break;
            }
        }
    }
}
