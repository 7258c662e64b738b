/*
 * Edits the rows of one local table that belong to the current invoice item, for the column list a
 * subclass passes in. The constructor selects those columns into a DataTable bound to a grid. On
 * OK, all of the item's rows are deleted and every row still in the grid is inserted again with a
 * new replication time. ExpensesTypes and frmItemBarcodes only fix the table name and its columns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using EZdb;
using EZMisc;

namespace EZInvoice.Forms
{
    /// <summary>
    /// A grid over one item's rows of a local table (ExpensesTypes, tblBarcodes): the rows are
    /// edited in place and written back on OK.
    /// </summary>
    public class TblEditForm : Form
    {
        protected CInfoToken _Token;
        protected CMdb _mdb;
        private string _sTbl;
        private string[] _aCols;
        private DataTable _dt;
        protected DataGridView grd;

        /// <summary>
        /// Each entry of a_aCols must be a column of a_sTbl, since it goes into both the select and
        /// the insert. An iItemId entry is dropped from the insert columns because the item id is
        /// always given from the token.
        /// </summary>
        protected TblEditForm(CInfoToken a_Token, CMdb a_mdb, string a_sTbl, string[] a_aCols)
        {
            _Token = a_Token;
            _mdb = a_mdb;
            _sTbl = a_sTbl;
            _aCols = a_aCols;
            Text = _Token.Dictionary.Translate(a_sTbl, _Token.eLang);
            Width = 700;
            Height = 500;
            DataSet ds = _mdb.Fill("select " + string.Join(", ", _aCols) + " from " + _sTbl + " where iItemId = @iItemId", new[] { new EzSqlParam(SqlDbType.SmallInt, _Token.iInvoiceItemId, "@iItemId") });
            // When Fill returns null, the grid starts with an empty table.
            _dt = ds == null ? new DataTable() : ds.Tables[0];
            grd = new DataGridView { Dock = DockStyle.Fill, DataSource = _dt };
            Button btOk = new Button { Text = _Token.sTranslation_OK, Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
            btOk.Click += new EventHandler(btOk_Click);
            Controls.Add(grd);
            Controls.Add(btOk);
        }

        private void btOk_Click(object sender, EventArgs e)
        {
            // EndEdit commits the cell still being edited into the bound DataTable, so its value
            // is present when _dt is read below.
            grd.EndEdit();
            EzSqlParam pItem = new EzSqlParam(SqlDbType.SmallInt, _Token.iInvoiceItemId, "@iItemId");
            // The item's rows are replaced as a whole rather than updated one by one, so
            // afterwards the table holds exactly the rows left in the grid.
            _mdb.ExecuteSQL("delete from " + _sTbl + " where iItemId = @iItemId", new[] { pItem });
            List<string> lstCols = new List<string>(_aCols);
            lstCols.Remove("iItemId");
            // For ExpensesTypes this gives "insert into ExpensesTypes (iItemId, dtRepl,
            // iExpenseId, sDesc, ...) values (@iItemId, @dtRepl, @iExpenseId, @sDesc, ...)", one
            // parameter per column named "@" plus the column.
            string sSql = "insert into " + _sTbl + " (iItemId, dtRepl, " + string.Join(", ", lstCols) + ") values (@iItemId, @dtRepl, @" + string.Join(", @", lstCols) + ")";
            foreach (DataRow dr in _dt.Rows)
            {
                // Rows deleted in the grid stay in the DataTable in the Deleted state, and reading
                // their fields would throw. Skipping them leaves them removed by the delete above.
                if (dr.RowState == DataRowState.Deleted) continue;
                // The item parameter is shared by every row, and each row gets its own dtRepl of
                // the current time.
                List<EzSqlParam> p = new List<EzSqlParam> { pItem, new EzSqlParam(SqlDbType.DateTime, DateTime.Now, "@dtRepl") };
                foreach (string sCol in lstCols)
                    p.Add(new EzSqlParam(dr[sCol] is string ? SqlDbType.NVarChar : SqlDbType.Variant, dr[sCol] == DBNull.Value ? (object)0 : dr[sCol], "@" + sCol));
                _mdb.ExecuteSQL(sSql, p.ToArray());
            }
        }
    }

    /// <summary>The item's expense types (ExpensesTypes: id, description, kind, recognised part, VAT part, depreciation).</summary>
    public class ExpensesTypes : TblEditForm
    {
        public ExpensesTypes(CInfoToken a_Token, CMdb a_mdb)
            : base(a_Token, a_mdb, "ExpensesTypes", new[] { "iExpenseId", "sDesc", "iExpenseType", "cPartiality", "cVatPartiality", "cDepreciation" })
        {
        }
    }

    /// <summary>The item's barcodes (tblBarcodes: which room, extra or coupon a barcode stands for, and its profit center).</summary>
    public class frmItemBarcodes : TblEditForm
    {
        public frmItemBarcodes(CInfoToken a_Token, CMdb a_mdb)
            : base(a_Token, a_mdb, "tblBarcodes", new[] { "iItemType", "iItemInternalKey", "iRoomId", "sBarcode", "sBarcode2", "sInternalBarcode", "sProfitCenter", "iSalesSegment" })
        {
        }
    }
}
