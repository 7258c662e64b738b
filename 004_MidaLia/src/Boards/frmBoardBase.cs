using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Xsl;

using EldeTro;
using EZMisc;
using EZdb;
using CalvoNix;

namespace MidaLia
{
    /// <summary>
    /// What the board and reservation screens share: a WebBrowser page built from the screen's XML
    /// (sXml) through its XSL (XslFactory), whose buttons call back bt_Click(id) (ddl_Change,
    /// Item_Click) on the form through window.external.
    /// "Prev", "Next", "btToday" and "GDate;yyyy-MM-dd" move the shown date; any other id goes to
    /// the screen's Command. Activating the screen redraws it, unless bFalseAlarm was set by the
    /// main window while it switches screens.
    /// </summary>
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    [ComVisible(true)]
    public class frmBoardBase : Form
    {
        protected CSettings _Settings;
        protected CInfoToken _Token;
        protected CMdb _mdb;
        protected WebBrowser webBrowser1;
        protected DateTime _dtDate = DateTime.Today;
        protected string _sXml = "";
        protected string _sHtml = "";
        protected string _sXslName = "";

        public bool bFalseAlarm = false;

        public frmBoardBase()
        {
        }

        public frmBoardBase(CSettings a_Settings, CInfoToken a_Token, CMdb a_mdb, string a_sXslName)
        {
            _Settings = a_Settings;
            _Token = a_Token;
            _mdb = a_mdb;
            _sXslName = a_sXslName;
            // The screen registers in the token's form list, where the main window looks for it
            // to redraw it when a replication brings data.
            if (_Token.Forms != null)
                _Token.Forms.Add(this);
            webBrowser1 = new WebBrowser { Dock = DockStyle.Fill, ObjectForScripting = this, IsWebBrowserContextMenuEnabled = false };
            Controls.Add(webBrowser1);
            ClientSize = new Size(1000, 640);
            if (_Token.eLang == eLang_t.Heb)
            {
                RightToLeft = RightToLeft.Yes;
                RightToLeftLayout = true;
            }
        }

        /// <summary>The date shown; setting it redraws the screen.</summary>
        public DateTime dtDate
        {
            get { return _dtDate; }
            set { _dtDate = value.Date; RefreshDisplay(); }
        }

        /// <summary>The XML of the last drawing.</summary>
        public string sXml { get { return _sXml; } }

        /// <summary>The page of the last drawing.</summary>
        public string sHtml { get { return _sHtml; } }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            RefreshDisplay();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            if (_Token.Forms != null)
                _Token.Forms.Remove(this);
            base.OnFormClosed(e);
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            if (!bFalseAlarm && Visible)
                RefreshDisplay();
            bFalseAlarm = false;
        }

        /// <summary>Builds the screen's XML and shows it through its XSL.</summary>
        public virtual void RefreshDisplay()
        {
            try
            {
                _sXml = BuildXml();
                ShowPage(_sXml, _sXslName);
            }
            catch (Exception exp)
            {
                CLogger.LogErr(GetType().Name + ".RefreshDisplay", exp);
            }
        }

        /// <summary>The screen's XML for the shown date.</summary>
        protected virtual string BuildXml()
        {
            return "<NewDataSet />";
        }

        /// <summary>A page command other than the date moves.</summary>
        protected virtual void Command(string[] ss)
        {
        }

        /// <summary>How far Prev and Next move the date.</summary>
        protected virtual int iDaysStep { get { return 1; } }

        public void bt_Click(string sId)
        {
            string[] ss = sId.Split(';');
            switch (ss[0])
            {
                case "Prev":
                    dtDate = _dtDate.AddDays(-iDaysStep);
                    break;
                case "Next":
                    dtDate = _dtDate.AddDays(iDaysStep);
                    break;
                case "btToday":
                    dtDate = DateTime.Today;
                    break;
                case "GDate":
                    dtDate = Convert.ToDateTime(ss[1]);
                    break;
                case "Refresh":
                    RefreshDisplay();
                    break;
                default:
                    Command(ss);
                    break;
            }
        }

        /// <summary>
        /// Puts the XML through the XSL into the page; images, CSS and scripts are taken from the
        /// program's folders.
        /// </summary>
        protected void ShowPage(string sXmlPage, string sXslName)
        {
            XslCompiledTransform xsl = new XslCompiledTransform();
            xsl.Load(XslFactory.XmlXslPath(_Token, _mdb, _Token.eLang, sXslName));
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(sXmlPage);
            StringWriter sw = new StringWriter();
            xsl.Transform(doc, null, sw);
            _sHtml = sw.ToString().Replace("Images/", _Token.sImagesDir).Replace("Css\\", _Token.sCssDir)
                .Replace("ReservationList_Click(this)", "bt_Click(this.id)").Replace("Item_Click(this)", "Item_Click(this.id)")
                .Replace("bt_Click(", "window.external.bt_Click(").Replace("ddl_Change(", "window.external.ddl_Change(").Replace("Item_Click(", "window.external.Item_Click(");
            webBrowser1.DocumentText = _sHtml;
        }

        /// <summary>
        /// One XML of the parts an engine gives (header, board ...): their roots side by side
        /// under NewDataSet.
        /// </summary>
        protected static string JoinXml(params string[] asXml)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("NewDataSet");
            doc.AppendChild(root);
            foreach (string s in asXml)
            {
                if (string.IsNullOrEmpty(s))
                    continue;
                XmlDocument part = new XmlDocument();
                part.LoadXml(s);
                root.AppendChild(doc.ImportNode(part.DocumentElement, true));
            }
            return doc.OuterXml;
        }

        /// <summary>A number parameter of the item; iDefault when it is not set or below iMin.</summary>
        protected int ParamInt(string sName, int iDefault, int iMin)
        {
            int i;
            return int.TryParse(_mdb.GetParam(_Token.iItemId, sName), out i) && i >= iMin ? i : iDefault;
        }

        /// <summary>Adds the element sName with the text sValue to parent.</summary>
        protected static void AddEl(XmlDocument doc, XmlElement parent, string sName, string sValue)
        {
            XmlElement el = doc.CreateElement(sName);
            el.InnerText = sValue ?? "";
            parent.AppendChild(el);
        }

        /// <summary>Opens a reservation in the reservation form and redraws the screen after it.</summary>
        protected void OpenOrder(short iItemId, int iOrderId, eOrderLineType_t eLineType)
        {
            GarbeZa.frmOrder frm = new GarbeZa.frmOrder(iItemId, eLineType, iOrderId, _Token, _mdb);
            frm.ShowDialog(this);
            RefreshDisplay();
        }
    }
}
