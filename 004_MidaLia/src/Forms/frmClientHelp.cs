using System;
using System.Drawing;
using System.Windows.Forms;

namespace MidaLia
{
    /// <summary>
    /// The vendor's help site (setting MidaLia.HelpUrl, as the help-desk calls of part 003) in a
    /// window of its own; one is open at a time (Token.Forms, "ClientHelp").
    /// </summary>
    public class frmClientHelp : Form
    {
        private CSettings _Settings;
        private WebBrowser webBrowser1;

        public frmClientHelp(CSettings Settings)
        {
            _Settings = Settings;
            Name = "ClientHelp";
            Text = Settings.mdb.Translate("Help", Settings.Token.eLang);
            webBrowser1 = new WebBrowser { Dock = DockStyle.Fill };
            Controls.Add(webBrowser1);
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(900, 650);
            Settings.Token.Forms.Add(this);
            FormClosed += delegate { _Settings.Token.Forms.Remove(this); };
            try
            {
                webBrowser1.Navigate(System.Configuration.ConfigurationManager.AppSettings["MidaLia.HelpUrl"] ?? "https://helpdesk.example");
            }
            catch (Exception e)
            {
                EldeTro.CLogger.LogErr("frmClientHelp", e);
            }
        }
    }
}
