/*
 * Lets the user find and pick a row from a list rendered as HTML. On load and on each Find,
 * bt_Click fills _dsList from sSQL with the find word, or takes dsData. It then turns the list's
 * XML through the XSL into the page. The page calls bt_Click("Row;n"), and the n-th row's first
 * column becomes sRetVal. New client opens frmEdtClient instead and returns the new client's id.
 */
using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Xsl;
using EldeTro;
using EZdb;
using EZMisc;

namespace GarbeZa
{
    /// <summary>
    /// Finds a line in a list: the rows of sSQL (its parameter @sFindWord is bound to "%find word%") or of
    /// dsData (eListDataSourse byDataSet), shown through the XSL at sXslPath under Title. The page calls
    /// bt_Click("Row;n") for the chosen row: the dialog closes with OK and sRetVal = the row's first column.
    /// "New client" (hidden by bHidebtNewClient) adds a client and returns its id. A find word shorter than
    /// iMinFindStringLengthAllow shows nothing, unless bAllowZeroLengthFind and the word is empty.
    /// </summary>
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    [ComVisible(true)]
    public class frmList : Form
    {
        private CInfoToken _Token;
        private CMdb _mdb;
        private WebBrowser webBrowser1;
        private TextBox tbFind;
        private Button btNewClient;
        /// <summary>
        /// Rows of the last find; "Row;n" indexes its first table, so it has to match the page
        /// being shown.
        /// </summary>
        private DataSet _dsList;
        private string _sRetVal = "";

        public string sXslPath = "";
        public string sSQL = "";
        public DataSet dsData;
        public eListDataSourse_t eListDataSourse = eListDataSourse_t.BysSQL;
        public bool bAllowZeroLengthFind = false;
        public int iMinFindStringLengthAllow = 2;

        public frmList(CInfoToken a_Token, CMdb a_mdb)
        {
            _Token = a_Token;
            _mdb = a_mdb;
            webBrowser1 = new WebBrowser { Dock = DockStyle.Fill, ObjectForScripting = this };
            FlowLayoutPanel pnlFind = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 34 };
            tbFind = new TextBox { Width = 220 };
            Button btFind = new Button { Text = a_mdb.Translate("Find", a_Token.eLang), AutoSize = true };
            btFind.Click += (s, e) => bt_Click("btFind");
            btNewClient = new Button { Text = a_mdb.Translate("New client", a_Token.eLang), AutoSize = true };
            btNewClient.Click += (s, e) => bt_Click("btNewClient");
            Button btCancel = new Button { Text = a_Token.sTranslation_Cancel, AutoSize = true, DialogResult = DialogResult.Cancel };
            pnlFind.Controls.AddRange(new Control[] { tbFind, btFind, btNewClient, btCancel });
            AcceptButton = btFind;
            CancelButton = btCancel;
            Controls.Add(webBrowser1);
            Controls.Add(pnlFind);
            ClientSize = new Size(640, 480);
            StartPosition = FormStartPosition.CenterParent;
            if (a_Token.eLang == eLang_t.Heb)
            {
                RightToLeft = RightToLeft.Yes;
                RightToLeftLayout = true;
            }
        }

        public string Title { set { Text = value; } }
        /// <summary>The word to find first (callers double its quotes).</summary>
        public string sFindWord { set { tbFind.Text = (value ?? "").Replace("''", "'"); } }
        public bool bHidebtNewClient { set { btNewClient.Visible = !value; } }
        public string sRetVal { get { return _sRetVal; } }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // The first find runs as the form shows, with whatever word sFindWord put in the box.
            bt_Click("btFind");
        }

        public void bt_Click(string sId)
        {
            if (sId == "btFind")
            {
                string sWord = tbFind.Text.Trim();
                if (eListDataSourse == eListDataSourse_t.byDataSet)
                {
                    // A data-set source ignores the find word.
                    _dsList = dsData;
                }
                else if (sWord.Length >= iMinFindStringLengthAllow || (bAllowZeroLengthFind && sWord.Length == 0))
                {
                    _dsList = _mdb.Fill(sSQL, new EzSqlParam[] { new EzSqlParam(SqlDbType.NVarChar, "%" + sWord + "%", "@sFindWord") });
                }
                else
                {
                    _dsList = null;
                }
                XslCompiledTransform xsl = new XslCompiledTransform();
                xsl.Load(sXslPath);
                XmlDocument doc = new XmlDocument();
                // Without rows, the XSL still runs on an empty NewDataSet, so the page shows an
                // empty list.
                doc.LoadXml(_dsList == null ? "<NewDataSet />" : _dsList.GetXml());
                StringWriter sw = new StringWriter();
                xsl.Transform(doc, null, sw);
                // Relative image and stylesheet paths in the output are pointed at the token's
                // folders.
                webBrowser1.DocumentText = sw.ToString().Replace("Images/", _Token.sImagesDir).Replace("Css\\", _Token.sCssDir);
            }
            else if (sId == "btNewClient")
            {
                // The client is made for the token's parent item with id 0, so frmEdtClient starts
                // empty.
                frmEdtClient frm = new frmEdtClient(_Token.iParentItemId, 0, _Token, _mdb);
                if (frm.ShowDialog(this) == DialogResult.OK && frm.iClientId > 0)
                {
                    _sRetVal = frm.iClientId.ToString();
                    DialogResult = DialogResult.OK;
                }
            }
            else if (sId.StartsWith("Row;"))
            {
                // The text after "Row;" is the row index; the first column's value is returned as
                // text.
                _sRetVal = _dsList.Tables[0].Rows[Convert.ToInt32(sId.Substring(4))][0].ToString();
                DialogResult = DialogResult.OK;
            }
        }
    }
}
