/*
 * Provides a base page that shows one report, chosen from a list, as HTML for a date range, and
 * three screens built on it. The base owns the toolbar, the range pickers and the browser; each
 * subclass supplies only BuildXml, which returns the report's XML and may choose another XSL file.
 * RefreshDisplay resets the XSL name, calls BuildXml, turns empty or failed output into a No data
 * page, and otherwise transforms the XML to HTML. The browser's page calls the public bt_Click and
 * ddl_Change through ObjectForScripting, and frmInvoiceBooks uses this to print the document of a
 * clicked row.
 */
using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Xsl;
using CalvoNix;
using EldeTro;
using EZdb;
using EZMisc;
using MidaLia.MyClasses;

namespace MidaLia
{
    /// <summary>
    /// A page of the main window that shows one of its reports for a range: the report is chosen in
    /// ddlRpt, the range in the two dates; RefreshDisplay builds the report's XML (BuildXml) and
    /// shows it in the WebBrowser through its XSL. The page calls back bt_Click(id) and
    /// ddl_Change(id).
    /// </summary>
    public abstract class frmHtmlRange : Form
    {
        protected CInfoToken _Token;
        protected CMdb _mdb;
        protected WebBrowser webBrowser1;
        protected ComboBox ddlRpt;
        protected DateTimePicker dtpStart;
        protected DateTimePicker dtpEnd;
        /// <summary>
        /// Hold the last XML and HTML shown; both become empty when a refresh finds no data.
        /// </summary>
        public string sXML = "";
        public string sHtml = "";
        /// <summary>
        /// Reset to Rpt.xsl at the start of every refresh, so an XSL chosen by one report's
        /// BuildXml does not carry over to the next report.
        /// </summary>
        protected string sXsl = "Rpt.xsl";

        protected frmHtmlRange(CInfoToken a_Token, CMdb a_mdb, string[] asRpts)
        {
            _Token = a_Token;
            _mdb = a_mdb;
            // Exposes this form to the page's script, which is how the page reaches bt_Click and
            // ddl_Change.
            webBrowser1 = new WebBrowser { Dock = DockStyle.Fill, ObjectForScripting = this };
            FlowLayoutPanel pnl = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 34 };
            // Each item pairs the report name (Key) with its translated caption (Value), and only
            // the caption is displayed.
            ddlRpt = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 220, DisplayMember = "Value" };
            foreach (string sRpt in asRpts)
                ddlRpt.Items.Add(new System.Collections.Generic.KeyValuePair<string, string>(sRpt, a_mdb.Translate(sRpt, a_Token.eLang)));
            // The first report is selected before the change handler is attached, so building the
            // form does not trigger a refresh.
            if (ddlRpt.Items.Count > 0) ddlRpt.SelectedIndex = 0;
            // With no report names, as in frmInvoiceBooks, the list is hidden and sRpt reads as
            // empty.
            ddlRpt.Visible = asRpts.Length > 0;
            ddlRpt.SelectedIndexChanged += (s, e) => ddl_Change("ddlRpt");
            // The default range runs from the 1st of the current month to the 1st of the next
            // month.
            DateTime dtMonth = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            dtpStart = new DateTimePicker { Format = DateTimePickerFormat.Short, Width = 110, Value = dtMonth };
            dtpEnd = new DateTimePicker { Format = DateTimePickerFormat.Short, Width = 110, Value = dtMonth.AddMonths(1) };
            Button btRefresh = new Button { Text = a_mdb.Translate("Refresh", a_Token.eLang), AutoSize = true };
            btRefresh.Click += (s, e) => bt_Click("btRefresh");
            Button btPrint = new Button { Text = a_mdb.Translate("Print", a_Token.eLang), AutoSize = true };
            btPrint.Click += (s, e) => bt_Click("btPrint");
            pnl.Controls.AddRange(new Control[] { ddlRpt, dtpStart, dtpEnd, btRefresh, btPrint });
            Controls.Add(webBrowser1);
            Controls.Add(pnl);
            ClientSize = new Size(900, 600);
            if (a_Token.eLang == eLang_t.Heb)
            {
                RightToLeft = RightToLeft.Yes;
                RightToLeftLayout = true;
            }
        }

        /// <summary>The chosen report's name.</summary>
        public string sRpt
        {
            get { return ddlRpt.SelectedItem == null ? "" : ((System.Collections.Generic.KeyValuePair<string, string>)ddlRpt.SelectedItem).Key; }
            set
            {
                // A name not in the list leaves the selection unchanged; a new index fires
                // SelectedIndexChanged, which calls ddl_Change and so refreshes the page.
                for (int i = 0; i < ddlRpt.Items.Count; i++)
                    if (((System.Collections.Generic.KeyValuePair<string, string>)ddlRpt.Items[i]).Key == value) ddlRpt.SelectedIndex = i;
            }
        }

        /// <summary>
        /// Both getters drop any time of day the pickers hold.
        /// </summary>
        public DateTime dtStart { get { return dtpStart.Value.Date; } set { dtpStart.Value = value; } }
        public DateTime dtEnd { get { return dtpEnd.Value.Date; } set { dtpEnd.Value = value; } }

        /// <summary>The chosen report's XML for the range; null when it has nothing. May set sXsl.</summary>
        protected abstract string BuildXml();

        public void RefreshDisplay()
        {
            sXsl = "Rpt.xsl";
            string s = null;
            try
            {
                // An exception from BuildXml is logged and then handled like an empty report.
                s = BuildXml();
            }
            catch (Exception e)
            {
                CLogger.LogErr(GetType().Name + ".RefreshDisplay " + sRpt, e);
            }
            // Null XML and empty XML both end here with a translated No data page.
            sXML = s ?? "";
            if (sXML.Length == 0)
            {
                sHtml = "";
                webBrowser1.DocumentText = "<html><body>" + _mdb.Translate("No data", _Token.eLang) + "</body></html>";
                return;
            }
            XslCompiledTransform xsl = new XslCompiledTransform();
            // XslFactory turns the XSL file name, which BuildXml may have changed, into a path for
            // the token and language.
            xsl.Load(XslFactory.XmlXslPath(_Token, _mdb, _Token.eLang, sXsl));
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(sXML);
            StringWriter sw = new StringWriter();
            xsl.Transform(doc, null, sw);
            // Rewrites the relative Images/ and Css\ references in the HTML to the token's image
            // and style directories.
            sHtml = sw.ToString().Replace("Images/", _Token.sImagesDir).Replace("Css\\", _Token.sCssDir);
            webBrowser1.DocumentText = sHtml;
        }

        public virtual void bt_Click(string sId)
        {
            // Ids other than the two buttons' ids are ignored here.
            switch (sId)
            {
                case "btRefresh":
                    RefreshDisplay();
                    break;
                case "btPrint":
                    // A print failure is logged and the page stays as it is.
                    try { webBrowser1.Print(); }
                    catch (Exception e) { CLogger.LogErr(GetType().Name + ".Print", e); }
                    break;
            }
        }

        /// <summary>
        /// The id is not used: any change of the list refreshes the page.
        /// </summary>
        public void ddl_Change(string sId)
        {
            RefreshDisplay();
        }
    }

    /// <summary>
    /// The statistics screen: revenue, occupancy and the other statistics of CStatRpts for a range.
    /// bFalseAlarm holds off the refresh on activation while the main window shows it.
    /// </summary>
    public class frmStatistics : frmHtmlRange
    {
        /// <summary>
        /// While this is true, activating the window does not refresh it; otherwise every
        /// activation rebuilds the current report.
        /// </summary>
        public bool bFalseAlarm = false;
        private CSettings _Settings;

        public static readonly string[] asStats = { "Income", "IncomeDetailed", "Occupancy", "OccupancyByRoomType", "OccupancyByMonth", "OccupancyByWeekDay",
            "MonthlyOrders", "CheckInOutTraffic", "Costs", "ClientsSegmentation", "MarketingMgr", "MarketingAdvertisers", "ActivitiesByDate" };

        public frmStatistics(CSettings Settings)
            : base(Settings.Token, Settings.mdb, asStats)
        {
            _Settings = Settings;
            Name = "frmStatistics";
            Text = _mdb.Translate("Statistics", _Token.eLang);
            Activated += (s, e) => { if (!bFalseAlarm) RefreshDisplay(); };
        }

        protected override string BuildXml()
        {
            bool bHeadOffice = _Token.bHeadOffice;
            short iItemId = _Token.iItemId;
            string sRptName = _mdb.Translate(sRpt, _Token.eLang);
            // Dispatches on the report's untranslated name and passes the translated name only as
            // the title; a name with no case returns null, which shows No data.
            switch (sRpt)
            {
                case "Income":
                    return CStatRpts.xmlIncomeRptGroupBy(bHeadOffice, _mdb, iItemId, CStatRpts.eGroupBy_t.MainItems, sRptName, dtStart, dtEnd, _Token.eLang);
                case "IncomeDetailed":
                    return CStatRpts.xmlIncome_Detailed(_Token, bHeadOffice, _mdb, iItemId, sRptName, dtStart, dtEnd, _Token.eLang);
                case "Occupancy":
                    return CStatRpts.xmlOccupancyRptGroupBy(bHeadOffice, _mdb, iItemId, CStatRpts.eGroupBy_t.AllRooms, sRptName, dtStart, dtEnd, _Token.eLang);
                case "OccupancyByRoomType":
                    return CStatRpts.xmlRptOcc(_Token, bHeadOffice, _mdb, iItemId, _Token.iItemBranchId, sRptName, dtStart, dtEnd, _Token.eLang, EldeTro.eGroupBy_t.RoomType);
                case "OccupancyByMonth":
                    return CStatRpts.xmlRptOcc(_Token, bHeadOffice, _mdb, iItemId, _Token.iItemBranchId, sRptName, dtStart, dtEnd, _Token.eLang, EldeTro.eGroupBy_t.Month);
                case "OccupancyByWeekDay":
                    return CStatRpts.RptOccByWeekDay(bHeadOffice, _mdb, iItemId, sRptName, dtStart, dtEnd, _Token.eLang);
                case "MonthlyOrders":
                    return CStatRpts.RptMonthlyOrders(bHeadOffice, _mdb, iItemId, sRptName, dtStart, dtEnd, _Token.eLang, 0);
                case "CheckInOutTraffic":
                    return CStatRpts.XmlRptCheckInOutTraffic(_Token, bHeadOffice, _mdb, iItemId, _Token.iItemBranchId, sRptName, dtStart, dtEnd, _Token.eLang);
                case "Costs":
                    return CStatRpts.xmlRptCosts(_Token, bHeadOffice, _mdb, iItemId, sRptName, dtStart, dtEnd, _Token.eLang, false, 0);
                // This is the only report here that takes no date range.
                case "ClientsSegmentation":
                    return CStatRpts.xmlRptClientsSegmentation(bHeadOffice, _mdb, iItemId, sRptName);
                case "MarketingMgr":
                    return CStatRpts.xmlRptMarketingMgr(_Token, _mdb, bHeadOffice, iItemId, sRptName, dtStart, dtEnd);
                case "MarketingAdvertisers":
                    return CStatRpts.xmlRptMarketingAdvertisers(_Token, _mdb, bHeadOffice, iItemId, sRptName, dtStart, dtEnd);
                case "ActivitiesByDate":
                    return CStatRpts.xmlRptActivitiesByDate(bHeadOffice, new CDBInterface(_mdb), _mdb, iItemId, sRptName, dtStart, dtEnd, _Token.eLang);
            }
            return null;
        }
    }

    /// <summary>
    /// The reports screen: the reports of COpenRpts (CLocalMdb's, CStatRpts' and the plain lists)
    /// for a range, shown in the page with each report's XSL.
    /// </summary>
    public class frmReports : frmHtmlRange
    {
        private CSettings _Settings;

        public static readonly string[] asRpts = { "RptServices", "RptOffLineToOnLine", "OrdersByDtStart", "OrdersByDtCreated", "CanceledOrders", "LMS", "Cleanings", "CleaningsTotals",
            "dinningRoom", "kitchen", "MonthStatistics", "kremmer", "Nationality", "Agents", "Coupons", "Bills", "EZCredit", "MailsLog", "RestRptExceptions" };

        public frmReports(CSettings Settings)
            : base(Settings.Token, Settings.mdb, asRpts)
        {
            _Settings = Settings;
            Name = "frmReports";
            Text = _mdb.Translate("Reports", _Token.eLang);
        }

        protected override string BuildXml()
        {
            // asXmlRpt also picks the XSL through its out parameter, which replaces the Rpt.xsl
            // that RefreshDisplay set; only the first XML of the returned array is shown.
            string[] asXml = COpenRpts.asXmlRpt(_Token, _mdb, sRpt, dtStart, dtEnd, "", out sXsl);
            return asXml == null ? null : asXml[0];
        }
    }

    /// <summary>
    /// The invoice books: the documents of the invoice item for a range (the Invoices query); a row
    /// of the page prints its document through the main window's btPrintInvoice event.
    /// </summary>
    public class frmInvoiceBooks : frmHtmlRange
    {
        private DataTable _dtInvoices;

        public frmInvoiceBooks(CInfoToken a_Token, CMdb a_mdb)
            : base(a_Token, a_mdb, new string[0])
        {
            Name = "frmInvoices";
            Text = _mdb.Translate("InvoiceBooks", _Token.eLang);
            // Refreshes once when the form loads, because it has no report list whose change would
            // trigger a refresh.
            Load += (s, e) => RefreshDisplay();
        }

        protected override string BuildXml()
        {
            sXsl = "Invoices.xsl";
            // All filters are fixed values except the invoice item, which comes from the token;
            // the range comes from the pickers.
            EzSqlParam[] p = { new EzSqlParam(SqlDbType.Int, 0, "@iHPIndex"), new EzSqlParam(SqlDbType.Int, -1, "@iInvoiceType"), new EzSqlParam(SqlDbType.Int, 0, "@iClientId"),
                new EzSqlParam(SqlDbType.Int, 0, "@iOrderId"), new EzSqlParam(SqlDbType.Int, 0, "@iInvoiceId"), new EzSqlParam(SqlDbType.SmallInt, _Token.iInvoiceItemId, "@iItemId") };
            string sXml = COpenRpts.xmlNamedQuery(_Token, _mdb, "Invoices", "Invoices", Text, dtStart, dtEnd, p);
            // Cleared before each query so that row clicks never index into the rows of a previous
            // range; the rows are then read from the same XML that is shown, taken from its table
            // named Table.
            _dtInvoices = null;
            if (sXml != null)
            {
                DataSet ds = new DataSet();
                ds.ReadXml(new StringReader(sXml));
                _dtInvoices = ds.Tables.Contains("Table") ? ds.Tables["Table"] : null;
            }
            return sXml;
        }

        public override void bt_Click(string sId)
        {
            // A row click arrives as Row; followed by the row index. For example, Row;3 reads
            // Rows[3] and raises btPrintInvoice with that row's iItemId and iInvoiceInternalKey
            // joined by a semicolon. If no table is loaded, the id falls through to the base
            // method, which ignores it.
            if (sId.StartsWith("Row;") && _dtInvoices != null)
            {
                DataRow dr = _dtInvoices.Rows[Convert.ToInt32(sId.Substring(4))];
                _Token.GeneralEvent.RaiseEvent("btPrintInvoice", dr["iItemId"] + ";" + dr["iInvoiceInternalKey"]);
                return;
            }
            base.bt_Click(sId);
        }
    }
}
