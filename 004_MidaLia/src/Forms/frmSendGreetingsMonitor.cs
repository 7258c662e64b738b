using System;
using System.Drawing;
using System.Windows.Forms;
using EldeTro;

namespace MidaLia
{
    /// <summary>
    /// The monitor of a greetings run (mail and SMS, Form1.DisplaySendMailMonitor): what is being sent
    /// and the counts so far, updated by the main window and closed by it at the end.
    /// </summary>
    public class frmSendGreetingsMonitor : Form
    {
        private Label lblMessage;
        private Label lblSubMessage;
        private Label lblSubMessage2;

        public frmSendGreetingsMonitor(CSettings Settings, string a_sMessage)
        {
            lblMessage = new Label { Dock = DockStyle.Top, Height = 44, TextAlign = ContentAlignment.MiddleCenter, Font = new Font(Font.FontFamily, 11F), Text = a_sMessage };
            lblSubMessage = new Label { Dock = DockStyle.Top, Height = 28, TextAlign = ContentAlignment.MiddleCenter };
            lblSubMessage2 = new Label { Dock = DockStyle.Top, Height = 28, TextAlign = ContentAlignment.MiddleCenter };
            Controls.Add(lblSubMessage2);
            Controls.Add(lblSubMessage);
            Controls.Add(lblMessage);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(400, 110);
            Text = "MidaLia";
            if (Settings.Token.eLang == eLang_t.Heb)
            {
                RightToLeft = RightToLeft.Yes;
                RightToLeftLayout = true;
            }
        }

        public string sMessage { set { lblMessage.Text = value; } }
        public string sSubMessage { set { lblSubMessage.Text = value; } }
        public string sSubMessage2 { set { lblSubMessage2.Text = value; } }
    }
}
