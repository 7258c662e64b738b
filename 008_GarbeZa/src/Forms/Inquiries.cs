/*
 * Shows, in an embedded browser, the marketing contacts whose next action falls in a seven-day
 * window, each with its client's full name, and lets the page move the window or close an inquiry.
 * RefreshDisplay runs the stored query for the window, fills in each client's name with one lookup
 * per row, and wraps the rows in XML whose root also carries the window's start. It then turns
 * that XML into HTML through a stylesheet. The page's button handlers are rewritten to reach
 * bt_Click through window.external. Paging goes through the dtStart setter, which redraws, and
 * closing writes a contact through a Marketing form instance and then redraws.
 */
using System;
using System.Data;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Xsl;
using CalvoNix;
using EldeTro;
using EZdb;
using EZMisc;

namespace GarbeZa.Forms
{
    /// <summary>
    /// Inquiries: the marketing contacts whose next action falls in the shown week (the named
    /// query ActionsInquiriesToNextStatus), with the client of each, through Inquiries.xsl.
    /// bt_Click "Prev"/"Next" moves a week; "Close;iHeaderLineId" records that the inquiry is closed
    /// (status 255) by a contact of today with no next action.
    /// </summary>
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    [ComVisible(true)]
    public class Inquiries : Form
    {
        /// <summary>
        /// Written as the contact's status when bt_Click gets "Close"; the stylesheet and query are
        /// expected to treat it as the closed state.
        /// </summary>
        public const int iClosedStatus = 255;

        private CInfoToken _Token;
        private CMdb _mdb;
        private short _iItemId;
        private WebBrowser webBrowser1;
        private string _sXml = "";
        /// <summary>
        /// Start of the shown window, kept as a date with no time; the window ends seven days
        /// later.
        /// </summary>
        private DateTime _dtStart = DateTime.Today;

        public Inquiries(CMdb a_mdb, CInfoToken a_Token, short a_iItemId)
        {
            _Token = a_Token;
            _mdb = a_mdb;
            _iItemId = a_iItemId;
            Name = "Inquiries";
            Text = a_mdb.Translate("Inquiries", a_Token.eLang);
            // ObjectForScripting set to this form is what lets page script call the public
            // bt_Click through window.external.
            webBrowser1 = new WebBrowser { Dock = DockStyle.Fill, ObjectForScripting = this };
            Controls.Add(webBrowser1);
            ClientSize = new System.Drawing.Size(900, 600);
            if (a_Token.eLang == eLang_t.Heb)
            {
                RightToLeft = RightToLeft.Yes;
                RightToLeftLayout = true;
            }
        }

        /// <summary>The XML of the last drawing.</summary>
        public string sXml { get { return _sXml; } }

        /// <summary>The first day shown; a week from it is shown.</summary>
        public DateTime dtStart { get { return _dtStart; } set { _dtStart = value.Date; RefreshDisplay(); } }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            RefreshDisplay();
        }

        public void RefreshDisplay()
        {
            // Only the text before the first '~' of the stored query is run.
            string sSQL = _mdb.SQLQuery("ActionsInquiriesToNextStatus").Split('~')[0];
            // Client 0 is passed for @iClientId, and both bounds go in as yyyy-MM-dd strings; a
            // start of day D gives an end of D plus seven days.
            DataSet ds = _mdb.Fill(sSQL, new EzSqlParam[] { new EzSqlParam(SqlDbType.SmallInt, _iItemId, "@iItemId"), new EzSqlParam(SqlDbType.Int, 0, "@iClientId"),
                new EzSqlParam(SqlDbType.NVarChar, _dtStart.ToString("yyyy-MM-dd"), "@dtStart"), new EzSqlParam(SqlDbType.NVarChar, _dtStart.AddDays(7).ToString("yyyy-MM-dd"), "@dtEnd") });
            DataTable t = ds.Tables[0];
            // The query has no client name, so a column is added here and filled by one lookup per
            // row.
            t.Columns.Add("sFullName", typeof(string));
            foreach (DataRow dr in t.Rows)
            {
                // A connection with no matching client gives a null scalar, which becomes an empty
                // name.
                dr["sFullName"] = _mdb.ExecuteScaler("select C.sFullName from MarketingHeader H inner join Clients C on C.iItemId = H.iItemId and C.iClientId = H.iClientId where H.iItemId = @iItemId and H.iLineId = @iLineId",
                    new EzSqlParam[] { new EzSqlParam(SqlDbType.SmallInt, _iItemId, "@iItemId"), new EzSqlParam(SqlDbType.Int, Convert.ToInt32(dr["iHeaderLineId"]), "@iLineId") }) ?? "";
            }
            // The root element is named NewDataSet, the same as the hand-written root used when
            // there are no rows.
            ds.DataSetName = "NewDataSet";
            XmlDocument doc = new XmlDocument();
            // With no rows, an empty NewDataSet root is loaded instead of the dataset's own XML,
            // so there is still a root element for the dtStart child.
            doc.LoadXml(t.Rows.Count == 0 ? "<NewDataSet></NewDataSet>" : ds.GetXml());
            XmlElement el = doc.CreateElement("dtStart");
            el.InnerText = _dtStart.ToString("yyyy-MM-dd");
            // Prepending puts dtStart as the root's first child, ahead of the rows.
            doc.DocumentElement.PrependChild(el);
            _sXml = doc.OuterXml;
            try
            {
                XslCompiledTransform xsl = new XslCompiledTransform();
                xsl.Load(XslFactory.XmlXslPath(_Token, _mdb, _Token.eLang, "Inquiries.xsl"));
                StringWriter sw = new StringWriter();
                xsl.Transform(doc, null, sw);
                // Image and CSS paths are pointed at the token's folders, and every bt_Click( call
                // in the page is routed to this form.
                webBrowser1.DocumentText = sw.ToString().Replace("Images/", _Token.sImagesDir).Replace("Css\\", _Token.sCssDir).Replace("bt_Click(", "window.external.bt_Click(");
            }
            catch (Exception exp)
            {
                // Only the stylesheet load and transform are guarded; on failure the error is
                // logged and the previous page stays shown.
                CLogger.LogErr("Inquiries.RefreshDisplay", exp);
            }
        }

        public void bt_Click(string sId)
        {
            string[] ss = sId.Split(';');
            switch (ss[0])
            {
                case "Prev":
                    // Going through the property truncates to a date and redraws.
                    dtStart = _dtStart.AddDays(-7);
                    break;
                case "Next":
                    dtStart = _dtStart.AddDays(7);
                    break;
                case "Close":
                    // The contact is dated today with no next action (0), and its translated
                    // summary is "close"; AddLine also sets the connection's status to 255. Note
                    // the Marketing constructor takes the token before the database.
                    new Marketing(_Token, _mdb, _iItemId).AddLine(Convert.ToInt32(ss[1]), iClosedStatus, DateTime.Today, 0, _mdb.Translate("close", _Token.eLang));
                    // Redraw so the closed inquiry's new state is shown; ids other than Prev, Next
                    // and Close are ignored.
                    RefreshDisplay();
                    break;
            }
        }
    }
}
