/*
 * Shows an HTML fragment in a WebBrowser over a bottom strip of buttons, which is a small message
 * box that can carry markup. The buttons depend on the MessageBoxButtons value. Each button
 * carries a DialogResult, so clicking one ends a modal ShowDialog with that result. The fragment
 * is wrapped in a full page whose direction and stylesheet follow the token's language.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using EldeTro;

namespace MidaLia
{
    /// <summary>
    /// A message written in HTML (the licence notices of Form1_Shown: line breaks, bold, a link to the
    /// vendor's site) in a WebBrowser, with the buttons of a MessageBoxButtons set.
    /// </summary>
    public class frmMsg : Form
    {
        private WebBrowser webBrowser1;

        public frmMsg(CSettings Settings, string sTitle, string sHtml, MessageBoxButtons msgboxButtons)
        {
            webBrowser1 = new WebBrowser { Dock = DockStyle.Fill, AllowWebBrowserDrop = false, IsWebBrowserContextMenuEnabled = false };
            // With RightToLeft flow, the first button added sits at the right edge, so Cancel and
            // No end up to the right of OK and Yes.
            FlowLayoutPanel pnlButtons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 40, FlowDirection = FlowDirection.RightToLeft };
            Controls.Add(webBrowser1);
            // The panel is added last, so it docks first at the bottom and the Fill browser takes
            // only the space left above it.
            Controls.Add(pnlButtons);
            switch (msgboxButtons)
            {
                case MessageBoxButtons.OKCancel:
                    pnlButtons.Controls.Add(new Button { Text = Settings.Token.sTranslation_Cancel, DialogResult = DialogResult.Cancel });
                    pnlButtons.Controls.Add(new Button { Text = Settings.Token.sTranslation_OK, DialogResult = DialogResult.OK });
                    break;
                case MessageBoxButtons.YesNo:
                    pnlButtons.Controls.Add(new Button { Text = Settings.Token.sTranslation_No, DialogResult = DialogResult.No });
                    pnlButtons.Controls.Add(new Button { Text = Settings.Token.sTranslation_Yes, DialogResult = DialogResult.Yes });
                    break;
                // Any other button set, such as YesNoCancel, gets only an OK button.
                default:
                    pnlButtons.Controls.Add(new Button { Text = Settings.Token.sTranslation_OK, DialogResult = DialogResult.OK });
                    break;
            }
            Text = sTitle;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(480, 260);
            MinimizeBox = false;
            // Mirroring here follows eLangDir rather than a Hebrew check, so any right-to-left
            // language flips the window.
            if (Settings.Token.eLangDir == eDir_t.rtl)
            {
                RightToLeft = RightToLeft.Yes;
                RightToLeftLayout = true;
            }
            // The stylesheet is Hotel.css for Hebrew, else Hotel_ plus the language number (iLang
            // 2 gives Hotel_2.css). sHtml is inserted unescaped so its markup renders.
            webBrowser1.DocumentText = "<html dir='" + (Settings.Token.eLangDir == eDir_t.rtl ? "rtl" : "ltr") + "'><head><meta http-equiv='Content-Type' content='text/html; charset=utf-8' />"
                + "<link rel='stylesheet' type='text/css' href='" + Settings.Token.sCssDir + (Settings.Token.eLang == eLang_t.Heb ? "Hotel.css" : "Hotel_" + Settings.Token.iLang + ".css") + "' /></head>"
                + "<body>" + sHtml + "</body></html>";
        }
    }
}
