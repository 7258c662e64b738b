/*
 * Shows an item's marketing connections and their contacts in an embedded browser, for all clients
 * or only the one in iClientId, and lets the page open connections and record contacts.
 * RefreshDisplay reads the non-deleted connections with their client and advertiser names, then
 * all contacts of those connections. It joins both into one XML document with tables named Header
 * and Line and the client filter prepended, and renders that through a stylesheet. Page buttons
 * reach bt_Click through window.external, which calls NewConnection or AddLine and then redraws.
 * AddLine writes the contact first and updates the connection's status only once that write
 * succeeds.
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
    /// Marketing: the item's marketing connections (MarketingHeader: a client reached through an
    /// advertiser, with its status) and the contacts of each (MarketingLines), of one client when
    /// iClientId is set, through Marketing.xsl. The page calls bt_Click:
    /// "btNew;iAdvertiserId;sDesc" opens a connection for the client, "btAddLine;iHeaderLineId;
    /// iStatus;yyyy-MM-dd;iNextStatus;sSummary" records a contact (the date is the next action's)
    /// and sets the connection's status to it.
    /// </summary>
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    [ComVisible(true)]
    public class Marketing : Form
    {
        private CInfoToken _Token;
        private CMdb _mdb;
        private short _iItemId;
        private WebBrowser webBrowser1;
        private string _sXml = "";

        /// <summary>
        /// Client filter: 0 shows every client's connections, and it is also the client given to
        /// new connections by NewConnection.
        /// </summary>
        public int iClientId = 0;

        public Marketing(CInfoToken a_Token, CMdb a_mdb, short a_iItemId)
        {
            _Token = a_Token;
            _mdb = a_mdb;
            _iItemId = a_iItemId;
            Name = "Marketing";
            Text = a_mdb.Translate("Marketing", a_Token.eLang);
            // Page script reaches the public bt_Click through this form as the scripting object.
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

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            RefreshDisplay();
        }

        public void RefreshDisplay()
        {
            // Deleted connections (bDeleted 1) are left out, the newest line id comes first, and
            // missing names, status and description become empty strings or 0.
            DataSet ds = _mdb.Fill("select H.iLineId as iHeaderLineId, H.iClientId, ifnull(C.sFullName, '') as sFullName, H.iAdvertiserId, ifnull(A.sDesc, '') as sAdvertiser,"
                + " ifnull(H.iMarketingStatus, 0) as iStatus, ifnull(H.sDesc, '') as sDesc, H.iClerkId"
                + " from MarketingHeader H left join Clients C on C.iItemId = H.iItemId and C.iClientId = H.iClientId"
                + " left join Advertisers A on A.iItemId = H.iItemId and A.iAdvertiserId = H.iAdvertiserId"
                + " where H.iItemId = @iItemId and ifnull(H.bDeleted, 0) = 0 and (@iClientId = 0 or H.iClientId = @iClientId) order by H.iLineId desc",
                new EzSqlParam[] { new EzSqlParam(SqlDbType.SmallInt, _iItemId, "@iItemId"), new EzSqlParam(SqlDbType.Int, iClientId, "@iClientId") });
            // Contacts are limited by the same item, deletion and client filter through their
            // connection, ordered by connection and then by contact time, so the stylesheet can
            // group them under each header.
            DataSet dsLines = _mdb.Fill("select L.iHeaderLineId, L.iLineId, L.dtStatus, L.iStatus, L.dtNextStatus, L.iNextStatus, L.iClerkId, ifnull(L.sSummary, '') as sSummary"
                + " from MarketingLines L inner join MarketingHeader H on H.iItemId = L.iItemId and H.iLineId = L.iHeaderLineId"
                + " where L.iItemId = @iItemId and ifnull(H.bDeleted, 0) = 0 and (@iClientId = 0 or H.iClientId = @iClientId) order by L.iHeaderLineId, L.dtStatus",
                new EzSqlParam[] { new EzSqlParam(SqlDbType.SmallInt, _iItemId, "@iItemId"), new EzSqlParam(SqlDbType.Int, iClientId, "@iClientId") });
            // Table names become the XML element names, so the stylesheet sees rows as Header and
            // Line elements.
            ds.Tables[0].TableName = "Header";
            // A table still owned by one DataSet cannot be added to another, so a copy is added
            // instead.
            DataTable tLines = dsLines.Tables[0].Copy();
            tLines.TableName = "Line";
            ds.Tables.Add(tLines);
            ds.DataSetName = "NewDataSet";
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(ds.GetXml());
            XmlElement el = doc.CreateElement("iClientId");
            el.InnerText = iClientId.ToString();
            // The current client filter is placed first under the root so the page knows which
            // client it shows.
            doc.DocumentElement.PrependChild(el);
            _sXml = doc.OuterXml;
            try
            {
                XslCompiledTransform xsl = new XslCompiledTransform();
                xsl.Load(XslFactory.XmlXslPath(_Token, _mdb, _Token.eLang, "Marketing.xsl"));
                StringWriter sw = new StringWriter();
                xsl.Transform(doc, null, sw);
                // Image and CSS paths are pointed at the token's folders, and bt_Click( calls go
                // to this form.
                webBrowser1.DocumentText = sw.ToString().Replace("Images/", _Token.sImagesDir).Replace("Css\\", _Token.sCssDir).Replace("bt_Click(", "window.external.bt_Click(");
            }
            catch (Exception exp)
            {
                // Only stylesheet loading and the transform are guarded; an error is logged and
                // the old page remains.
                CLogger.LogErr("Marketing.RefreshDisplay", exp);
            }
        }

        public void bt_Click(string sId)
        {
            // At most six parts, so a summary may contain ';': "btAddLine;12;3;d;4;call back; ask
            // price" gives ss[5] = "call back; ask price".
            string[] ss = sId.Split(new char[] { ';' }, 6);
            switch (ss[0])
            {
                case "btNew":
                    // "btNew;5" with no description opens a connection with an empty one.
                    NewConnection(Convert.ToInt32(ss[1]), ss.Length > 2 ? ss[2] : "");
                    RefreshDisplay();
                    break;
                case "btAddLine":
                    // The date part is parsed with the current culture by Convert.ToDateTime; a
                    // missing or unparsable part throws here before anything is written.
                    AddLine(Convert.ToInt32(ss[1]), Convert.ToInt32(ss[2]), Convert.ToDateTime(ss[3]), Convert.ToInt32(ss[4]), ss.Length > 5 ? ss[5] : "");
                    RefreshDisplay();
                    break;
                case "btClose":
                    Close();
                    break;
            }
        }

        /// <summary>A new connection of the client through the advertiser; its id, 0 when not written.</summary>
        public int NewConnection(int iAdvertiserId, string sDesc)
        {
            // Uses the form's current iClientId and the signed-in user as clerk; InsUpd's result
            // is returned unchanged.
            return new CMarketingHeader(_mdb) { iItemId = _iItemId, iClientId = iClientId, iAdvertiserId = (short)iAdvertiserId, iClerkId = _Token.iCurrUserId, sDesc = sDesc }.InsUpd();
        }

        /// <summary>A contact of the connection, with its status and next action; the connection takes its status.</summary>
        public bool AddLine(int iHeaderLineId, int iStatus, DateTime dtNextStatus, int iNextStatus, string sSummary)
        {
            // The contact's own time is now, while dtNextStatus is the planned time of the next
            // action; statuses are narrowed to short.
            CMarketingLines Line = new CMarketingLines(_mdb) { iItemId = _iItemId, iHeaderLineId = iHeaderLineId, iStatus = (short)iStatus, dtStatus = DateTime.Now,
                iNextStatus = (short)iNextStatus, dtNextStatus = dtNextStatus, iClerkId = _Token.iCurrUserId, sSummary = sSummary };
            // The && makes the header update run only when the contact row got an id above 0, so a
            // failed insert leaves the connection's status and dtRepl untouched and returns false.
            return Line.InsUpd() > 0 && _mdb.ExecuteSQL("update MarketingHeader set iMarketingStatus = @iStatus, dtRepl = @dtRepl where iItemId = @iItemId and iLineId = @iHeaderLineId",
                new EzSqlParam[] { new EzSqlParam(SqlDbType.Int, iStatus, "@iStatus"), new EzSqlParam(SqlDbType.DateTime, DateTime.Now, "@dtRepl"),
                    new EzSqlParam(SqlDbType.SmallInt, _iItemId, "@iItemId"), new EzSqlParam(SqlDbType.Int, iHeaderLineId, "@iHeaderLineId") });
        }
    }
}
