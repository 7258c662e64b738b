using System;
using System.Data;
using System.Drawing;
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
    /// Restaurant screen reads. btNew adds a table, btUpdate writes the list.
    /// </summary>
    public class Restaurant_TableSettings : Form
    {
        private CInfoToken _Token;
        private CMdb _mdb;
        public DataTable dtTables;
        private DataGridView grdLines;
        private Label lblResult;

        public Restaurant_TableSettings(CInfoToken a_Token, CMdb a_mdb)
        {
            _Token = a_Token;
            _mdb = a_mdb;
            Text = a_mdb.Translate("Table_Settings", a_Token.eLang);
            grdLines = new DataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = false, AllowUserToDeleteRows = false, RowHeadersVisible = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill };
            FlowLayoutPanel pnl = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36 };
            foreach (string sBt in new[] { "btNew", "btUpdate", "btClose" })
            {
                string sId = sBt;
                Button bt = new Button { Text = a_mdb.Translate(sBt.Substring(2), a_Token.eLang) };
                bt.Click += (s, e) => bt_Click(sId);
                pnl.Controls.Add(bt);
            }
            lblResult = new Label { AutoSize = true, Padding = new Padding(0, 6, 0, 0) };
            pnl.Controls.Add(lblResult);
            Controls.Add(grdLines);
            Controls.Add(pnl);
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
            grdLines.DataSource = dtTables;
        }

        public void bt_Click(string sId)
        {
            switch (sId)
            {
                case "btClose":
                    Close();
                    break;
                case "btNew":
                    short iNext = 1;
                    foreach (DataRow r in dtTables.Rows)
                        if (Convert.ToInt16(r["iTableId"]) >= iNext) iNext = (short)(Convert.ToInt16(r["iTableId"]) + 1);
                    dtTables.Rows.Add(iNext, "", iNext, true);
                    break;
                case "btUpdate":
                    grdLines.EndEdit();
                    CCashRegister_TablesSettings aTablesSettings = new CCashRegister_TablesSettings();
                    aTablesSettings.FromString(null);
                    foreach (DataRow r in dtTables.Rows)
                    {
                        CCashRegister_Table aTable = new CCashRegister_Table();
                        aTable.iItemId = _Token.iItemId;
                        aTable.iTableId = Convert.ToInt16(r["iTableId"]);
                        // ';' and '~' separate the stored fields and tables.
                        aTable.sTableName = Convert.ToString(r["sTableName"]).Replace(";", " ").Replace("~", " ");
                        aTable.iSort = r["iSort"] == DBNull.Value ? aTable.iTableId : Convert.ToInt16(r["iSort"]);
                        aTable.bActive = r["bActive"] != DBNull.Value && Convert.ToBoolean(r["bActive"]);
                        aTablesSettings.lstTables.Add(aTable);
                        aTablesSettings.lstTablesIndex.Add(aTable.iTableId);
                    }
                    CtblTextLine aTextLine = TextLine();
                    aTextLine.sText = aTablesSettings.ToString();
                    bool bOk = aTextLine.InsUpd();
                    LoadFromDB();
                    lblResult.Text = bOk ? _mdb.Msg(6, _Token.eLang) : "";
                    break;
            }
        }
    }
}
