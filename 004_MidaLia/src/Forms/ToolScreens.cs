/*
 * Three dialogs built entirely in code. frmExport turns a kind and a date range into a WHERE
 * clause, binds only the parameters that clause names, and writes the result as tab-separated text
 * in the token's DocsDir. Dlg_OffLine_To_OnLine preloads a date picker from the dtForceOffLine
 * parameter and returns the chosen day. frmImportElectrictyFile reads a delimited file and, for
 * each line, finds the reservation staying in that room on that date. It then inserts an Adds row
 * priced from the chosen extra, and starts replication when at least one line was charged on line.
 * Both forms send their button clicks through a public bt_Click(string).
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using EldeTro;
using EZdb;
using EZMisc;

namespace MidaLia
{
    /// <summary>
    /// Export to Excel: the rows of one kind (clients, orders, room lines, extras, documents,
    /// document lines) for a range, written as a tab-separated file (.xls) in the Docs folder.
    /// </summary>
    public class frmExport : Form
    {
        /// <summary>
        /// Taken once in the constructor; the token supplies the item ids bound in Export and the
        /// DocsDir it writes to.
        /// </summary>
        private CSettings _Settings;
        private CInfoToken _Token;
        private CMdb _mdb;
        private ComboBox ddlKind;
        private DateTimePicker dtpStart;
        private DateTimePicker dtpEnd;
        private Label lblResult;
        /// <summary>
        /// Path returned by the last export, or "" when that export hit an unknown kind or a failed
        /// query.
        /// </summary>
        public string sLastFile = "";

        /// <summary>
        /// Each name fills the combo and is used as both the table in the select and the file
        /// prefix; Export's switch handles exactly these six.
        /// </summary>
        public static readonly string[] asKinds = { "Clients", "Orders", "Reservations", "Adds", "InvoiceHeader", "InvoiceLines" };

        public frmExport(CSettings Settings)
        {
            _Settings = Settings;
            _Token = Settings.Token;
            _mdb = Settings.mdb;
            Text = _mdb.Translate("Export", _Token.eLang);
            FlowLayoutPanel pnl = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown };
            ddlKind = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 220 };
            foreach (string s in asKinds) ddlKind.Items.Add(s);
            ddlKind.SelectedIndex = 0;
            // The default range runs from the first of this month to the first of next month;
            // Export treats the end as exclusive, so only the current month is covered.
            DateTime dtMonth = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            dtpStart = new DateTimePicker { Format = DateTimePickerFormat.Short, Value = dtMonth };
            dtpEnd = new DateTimePicker { Format = DateTimePickerFormat.Short, Value = dtMonth.AddMonths(1) };
            Button btExport = new Button { Text = _mdb.Translate("Export", _Token.eLang), AutoSize = true };
            btExport.Click += (s, e) => bt_Click("btExport");
            lblResult = new Label { AutoSize = true };
            pnl.Controls.AddRange(new Control[] { ddlKind, dtpStart, dtpEnd, btExport, lblResult });
            Controls.Add(pnl);
            ClientSize = new Size(360, 200);
            StartPosition = FormStartPosition.CenterParent;
        }

        public void bt_Click(string sId)
        {
            if (sId == "btExport")
            {
                // Time of day is dropped so the SQL date() comparisons work on whole days.
                sLastFile = Export(ddlKind.Text, dtpStart.Value.Date, dtpEnd.Value.Date);
                lblResult.Text = sLastFile;
            }
        }

        /// <summary>Writes the rows of sKind for the range into the Docs folder; returns the file, or "" when the kind is unknown or the query fails.</summary>
        public string Export(string sKind, DateTime dtStart, DateTime dtEnd)
        {
            string sWhere;
            short iItemId = _Token.iItemId;
            switch (sKind)
            {
                // Clients are matched against the parent item id, not the current item, and by
                // creation date.
                case "Clients":
                    sWhere = "iItemId = @iParentItemId and date(dtCreated) >= date(@dtStart) and date(dtCreated) < date(@dtEnd)";
                    break;
                case "Orders":
                // These three tables share one clause: rows of the current item whose dtStart
                // falls in the range.
                case "Reservations":
                case "Adds":
                    sWhere = "iItemId = @iItemId and date(dtStart) >= date(@dtStart) and date(dtStart) < date(@dtEnd)";
                    break;
                case "InvoiceHeader":
                    sWhere = "iItemId = @iInvoiceItemId and date(dtCreated) >= date(@dtStart) and date(dtCreated) < date(@dtEnd)";
                    break;
                // Lines are chosen through the keys of invoice headers created in the range, not
                // by a date of their own.
                case "InvoiceLines":
                    sWhere = "iItemId = @iInvoiceItemId and iInvoiceInternalKey in (select iInvoiceInternalKey from InvoiceHeader where iItemId = @iInvoiceItemId and date(dtCreated) >= date(@dtStart) and date(dtCreated) < date(@dtEnd))";
                    break;
                // An unknown kind returns before any query, so only the six listed names are ever
                // concatenated into the SQL text.
                default:
                    return "";
            }
            List<EzSqlParam> p = new List<EzSqlParam> { new EzSqlParam(SqlDbType.SmallInt, iItemId, "@iItemId"), new EzSqlParam(SqlDbType.SmallInt, _Token.iParentItemId, "@iParentItemId"),
                new EzSqlParam(SqlDbType.SmallInt, _Token.iInvoiceItemId, "@iInvoiceItemId"), new EzSqlParam(SqlDbType.DateTime, dtStart, "@dtStart"), new EzSqlParam(SqlDbType.DateTime, dtEnd, "@dtEnd") };
            // Parameters the clause does not name are dropped. For Clients only @iParentItemId,
            // @dtStart and @dtEnd stay, because "@iItemId" does not occur in that text.
            p.RemoveAll(x => sWhere.IndexOf(x.sName) < 0);
            DataSet ds = _mdb.Fill("select * from " + sKind + " where " + sWhere, p.ToArray());
            // A null DataSet is how a failed query shows here; no file is written then.
            if (ds == null) return "";
            StringBuilder sb = new StringBuilder();
            List<string> lst = new List<string>();
            // The first row holds the column names, in the same order as ItemArray below.
            foreach (DataColumn c in ds.Tables[0].Columns) lst.Add(c.ColumnName);
            sb.AppendLine(string.Join("\t", lst.ToArray()));
            foreach (DataRow r in ds.Tables[0].Rows)
            {
                lst.Clear();
                // Tabs and line breaks inside values become spaces so each record stays on one
                // line with its columns aligned. DBNull converts to "".
                foreach (object o in r.ItemArray) lst.Add(Convert.ToString(o).Replace("\t", " ").Replace("\r", " ").Replace("\n", " "));
                sb.AppendLine(string.Join("\t", lst.ToArray()));
            }
            // Has no effect when the folder already exists.
            Directory.CreateDirectory(_Token.DocsDir);
            // The name is the kind plus both dates as yyyyMMdd, so exporting the same kind and
            // range again overwrites the earlier file. The content is plain text despite the .xls
            // extension.
            string sFile = Path.Combine(_Token.DocsDir, sKind + "_" + dtStart.ToString("yyyyMMdd") + "_" + dtEnd.ToString("yyyyMMdd") + ".xls");
            File.WriteAllText(sFile, sb.ToString(), Encoding.UTF8);
            return sFile;
        }
    }
}

namespace MidaLia.Forms
{
    /// <summary>
    /// Asks before the station's off-line work is sent to the central server: shows since when the
    /// station works off line (param dtForceOffLine) and lets the user set the date the transfer
    /// starts from (dtForceOffLine).
    /// </summary>
    public class Dlg_OffLine_To_OnLine : Form
    {
        /// <summary>
        /// The dialog's only state; it holds the date read back through dtForceOffLine.
        /// </summary>
        private DateTimePicker dtpFrom;

        public Dlg_OffLine_To_OnLine(CInfoToken a_Token, CMdb a_mdb)
        {
            Text = a_mdb.Translate("OfflineToOnline", a_Token.eLang);
            DateTime dtFrom = a_mdb.GetdtParam("dtForceOffLine");
            // A stored date before 2001 counts as never set, for example an empty or default
            // value, so the picker starts at today.
            if (dtFrom.Year < 2001) dtFrom = DateTime.Today;
            FlowLayoutPanel pnl = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown };
            Label lbl = new Label { AutoSize = true, Text = a_mdb.Msg(235, a_Token.eLang) };
            dtpFrom = new DateTimePicker { Format = DateTimePickerFormat.Short, Value = dtFrom.Date };
            FlowLayoutPanel pnlBt = new FlowLayoutPanel { AutoSize = true };
            // Setting DialogResult makes each button close the dialog with that result;
            // AcceptButton and CancelButton map Enter and Esc to them.
            Button btOk = new Button { Text = a_Token.sTranslation_OK, DialogResult = DialogResult.OK };
            Button btCancel = new Button { Text = a_Token.sTranslation_Cancel, DialogResult = DialogResult.Cancel };
            pnlBt.Controls.AddRange(new Control[] { btOk, btCancel });
            pnl.Controls.AddRange(new Control[] { lbl, dtpFrom, pnlBt });
            Controls.Add(pnl);
            AcceptButton = btOk;
            CancelButton = btCancel;
            ClientSize = new Size(360, 160);
            StartPosition = FormStartPosition.CenterParent;
        }

        /// <summary>
        /// The getter returns the date part only, to be read after the dialog closes.
        /// </summary>
        public DateTime dtForceOffLine { get { return dtpFrom.Value.Date; } set { dtpFrom.Value = value; } }
    }

    /// <summary>
    /// Imports an electricity meters' file (lines "room,date,quantity", e.g. "101,2024-03-31,120")
    /// as an extra (chosen in the screen) charged to the order staying in each room on the date, at
    /// the extra's price.
    /// </summary>
    public class frmImportElectrictyFile : Form
    {
        private CInfoToken _Token;
        private CMdb _mdb;
        private ComboBox ddlExtra;
        private TextBox tbFile;
        private Label lblResult;
        /// <summary>
        /// Raw lines Import did not charge. It is reset at the start of each Import, and bt_Click
        /// adds its count to work out the total.
        /// </summary>
        public List<string> lstErrors = new List<string>();

        public frmImportElectrictyFile(CInfoToken a_Token, CMdb a_mdb)
        {
            _Token = a_Token;
            _mdb = a_mdb;
            Text = a_mdb.Translate("ImportExtras", a_Token.eLang);
            FlowLayoutPanel pnl = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown };
            // Items are KeyValuePair values: Key is the extra id and Value, the displayed text, is
            // its description.
            ddlExtra = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 300, DisplayMember = "Value" };
            DataSet ds = a_mdb.Fill("select iExtraId, sDesc from ItemExtrasPriceList where iItemId = @iItemId and bActive = 1 order by sDesc",
                new[] { new EzSqlParam(SqlDbType.SmallInt, a_Token.iItemId, "@iItemId") });
            // If the query fails the combo stays empty, and btImport then returns at the null
            // check without importing.
            if (ds != null)
                foreach (DataRow r in ds.Tables[0].Rows)
                    ddlExtra.Items.Add(new KeyValuePair<int, string>(Convert.ToInt32(r["iExtraId"]), r["sDesc"].ToString()));
            if (ddlExtra.Items.Count > 0) ddlExtra.SelectedIndex = 0;
            tbFile = new TextBox { Width = 300 };
            Button btBrowse = new Button { Text = "...", AutoSize = true };
            btBrowse.Click += (s, e) => bt_Click("btBrowse");
            Button btImport = new Button { Text = a_mdb.Translate("Import", a_Token.eLang), AutoSize = true };
            btImport.Click += (s, e) => bt_Click("btImport");
            lblResult = new Label { AutoSize = true };
            pnl.Controls.AddRange(new Control[] { ddlExtra, tbFile, btBrowse, btImport, lblResult });
            Controls.Add(pnl);
            ClientSize = new Size(360, 220);
        }

        public void bt_Click(string sId)
        {
            switch (sId)
            {
                case "btBrowse":
                    OpenFileDialog fd = new OpenFileDialog();
                    if (fd.ShowDialog() == DialogResult.OK) tbFile.Text = fd.FileName;
                    break;
                case "btImport":
                    if (ddlExtra.SelectedItem == null) return;
                    int iLines = Import(tbFile.Text, ((KeyValuePair<int, string>)ddlExtra.SelectedItem).Key);
                    // Shows charged over non-blank lines, followed by the failing lines. For
                    // example, 8 charged and 2 errors gives "8 / 10" and then the two lines.
                    lblResult.Text = iLines + " / " + (iLines + lstErrors.Count) + (lstErrors.Count > 0 ? "\n" + string.Join("\n", lstErrors.ToArray()) : "");
                    break;
            }
        }

        /// <summary>Charges each line of the file; returns the lines charged (lstErrors holds the others).</summary>
        public int Import(string sFile, int iExtraId)
        {
            lstErrors.Clear();
            short iItemId = _Token.iItemId;
            decimal cPrice = 0;
            // The unit price is read once for all lines. A failed query or DBNull is swallowed and
            // leaves 0, so lines are still inserted, at a zero price.
            try { cPrice = Convert.ToDecimal(_mdb.ExecuteScaler("select cPrice from ItemExtrasPriceList where iItemId = " + iItemId + " and iExtraId = " + iExtraId)); } catch { }
            int iDone = 0;
            // The file is read whole; a missing or unreadable file throws out of Import, and
            // bt_Click does not catch it.
            foreach (string sLine in File.ReadAllLines(sFile))
            {
                // Fields may be separated by comma, semicolon or tab; anything after the third
                // field is ignored.
                string[] a = sLine.Split(new[] { ',', ';', '\t' });
                short iRoomId;
                DateTime dtValue;
                decimal cQty;
                // The date is parsed with the current culture, the quantity with the invariant
                // culture (dot as decimal point).
                if (a.Length < 3 || !short.TryParse(a[0].Trim(), out iRoomId) || !DateTime.TryParse(a[1].Trim(), out dtValue)
                    || !decimal.TryParse(a[2].Trim(), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out cQty))
                {
                    // Blank lines are skipped silently; any other malformed line is recorded.
                    if (sLine.Trim().Length > 0) lstErrors.Add(sLine);
                    continue;
                }
                EzSqlParam[] p = { new EzSqlParam(SqlDbType.SmallInt, iItemId, "@iItemId"), new EzSqlParam(SqlDbType.SmallInt, iRoomId, "@iRoomId"), new EzSqlParam(SqlDbType.DateTime, dtValue.Date, "@dtValue") };
                // Matches room lines (iLineType 0) whose status is not 0 and whose line status is
                // 1, with NULL counting as 1 for both. The stay must cover the date inclusively at
                // both ends, and only the first matching row is used.
                DataSet ds = _mdb.Fill("select iOrderId, iLineId, iSubItemId, iClientId from Reservations where iItemId = @iItemId and iRoomId = @iRoomId and iLineType = 0 and ifnull(iStatus, 1) > 0 and ifnull(iLineStatus, 1) = 1"
                    + " and date(dtStart) <= date(@dtValue) and date(dtEnd) >= date(@dtValue)", p);
                if (ds == null || ds.Tables[0].Rows.Count == 0)
                {
                    lstErrors.Add(sLine);
                    continue;
                }
                DataRow r = ds.Tables[0].Rows[0];
                // Computed again for every line, so consecutive inserts in one run get increasing
                // ids within the item.
                int iLineId = _mdb.ExecuteIntScalar("select ifnull(max(iLineId), 0) + 1 from Adds where iItemId = " + iItemId);
                // iQty is rounded with Math.Round, which rounds halves to even, while cPrice uses
                // the unrounded quantity. At price 0.6 and quantity 120.5, iQty is 120 and cPrice
                // is 72.30.
                EzSqlParam[] pAdd = { new EzSqlParam(SqlDbType.SmallInt, iItemId, "@iItemId"), new EzSqlParam(SqlDbType.Int, iLineId, "@iLineId"),
                    new EzSqlParam(SqlDbType.Int, r["iOrderId"], "@iOrderId"), new EzSqlParam(SqlDbType.Int, r["iLineId"], "@iReservationLineId"),
                    new EzSqlParam(SqlDbType.Int, r["iSubItemId"], "@iSubItemId"), new EzSqlParam(SqlDbType.SmallInt, iRoomId, "@iRoomId"),
                    new EzSqlParam(SqlDbType.Int, r["iClientId"], "@iClientId"), new EzSqlParam(SqlDbType.Int, iExtraId, "@iExtraId"),
                    new EzSqlParam(SqlDbType.Int, (int)Math.Round(cQty), "@iQty"), new EzSqlParam(SqlDbType.Money, cPrice, "@cUnitPrice"),
                    new EzSqlParam(SqlDbType.Money, cPrice * cQty, "@cPrice"), new EzSqlParam(SqlDbType.DateTime, dtValue.Date, "@dtValue"),
                    new EzSqlParam(SqlDbType.DateTime, DateTime.Now, "@dtCreated") };
                // cAdds repeats cPrice, dtStart repeats dtValue and dtRepl repeats dtCreated.
                // iLineType, iStatus and iLineStatus are fixed at 0, 1 and 1.
                if (_mdb.ExecuteSQL("insert into Adds (iItemId, iLineId, iOrderId, iLineType, iReservationLineId, iSubItemId, iRoomId, iClientId, iExtraId, iQty, cUnitPrice, cPrice, cAdds, dtValue, dtStart, dtCreated, dtRepl, iStatus, iLineStatus)"
                    + " values (@iItemId, @iLineId, @iOrderId, 0, @iReservationLineId, @iSubItemId, @iRoomId, @iClientId, @iExtraId, @iQty, @cUnitPrice, @cPrice, @cPrice, @dtValue, @dtValue, @dtCreated, @dtCreated, 1, 1)", pAdd))
                    iDone++;
                else
                    lstErrors.Add(sLine);
            }
            // Replication starts only when something was inserted and the token is in on-line
            // mode.
            if (iDone > 0 && _Token.eAppMode == AppMode.OnLine) CDoRepl.ReplOnDiferentThread(_Token);
            return iDone;
        }
    }
}
