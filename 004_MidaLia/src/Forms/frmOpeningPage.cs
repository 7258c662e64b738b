using System;
using System.Windows.Forms;
using CalvoNix;
using EldeTro;
using EZdb;

namespace MidaLia
{
    /// <summary>
    /// The opening page, shown in the main window at the start (param bShowOpeningPage) and from the
    /// top bar: the page Scripts/OpeningPage.htm with the hotel's name, whose items open the main
    /// screens through Form1's bt_Click.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class frmOpeningPage : Form
    {
        private CSettings _Settings;
        private WebBrowser webBrowser1;

        public frmOpeningPage(CSettings Settings, CMdb mdb)
        {
            _Settings = Settings;
            Name = "frmOpeningPage";
            Text = mdb.Translate("Home", Settings.Token.eLang);
            webBrowser1 = new WebBrowser { Dock = DockStyle.Fill, AllowWebBrowserDrop = false, IsWebBrowserContextMenuEnabled = false, ObjectForScripting = this };
            Controls.Add(webBrowser1);
            string s = CWasMisc.InnerHTML("OpeningPage.htm", mdb, Settings.Token, Settings.Token.eLang);
            s = s.Replace("bt_Click", "window.external.bt_Click");
            s = s.Replace("Css\\", Settings.Token.sCssDir);
            s = s.Replace("Default.css", Settings.Token.eLang == eLang_t.Heb ? "Hotel.css" : "Hotel_" + Settings.Token.iLang + ".css");
            s = s.Replace("@sItemName", System.Security.SecurityElement.Escape(mdb.ItemName(Settings.Token.iItemId, Settings.Token.eLang)));
            webBrowser1.DocumentText = s;
        }

        /// <summary>An item of the page: opens that screen as the main toolbar does.</summary>
        public void bt_Click(string sId)
        {
            Form1 f = MdiParent as Form1;
            if (f != null) f.bt_Click(sId);
        }
    }
}
