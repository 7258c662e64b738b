using System;
using System.Drawing;
using System.Windows.Forms;
using EldeTro;

namespace MidaLia
{
    /// <summary>
    /// A modeless progress window: a message and a bar that moves one step per Step() (round again after
    /// its end). The main window updates and closes it (Form1.DisplaySimpleProgressMsg).
    /// </summary>
    public class frmSimpleProgressMsg : Form
    {
        private Label lblMessage;
        private ProgressBar prgBar;

        public frmSimpleProgressMsg(string a_sMessage, CSettings Settings)
        {
            lblMessage = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, Font = new Font(Font.FontFamily, 11F), Text = a_sMessage };
            prgBar = new ProgressBar { Dock = DockStyle.Bottom, Height = 20, Maximum = 20, Step = 1 };
            Controls.Add(lblMessage);
            Controls.Add(prgBar);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ControlBox = false;
            ShowInTaskbar = false;
            TopMost = true;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(380, 110);
            if (Settings.Token.eLang == eLang_t.Heb)
            {
                RightToLeft = RightToLeft.Yes;
                RightToLeftLayout = true;
            }
        }

        public string sMessage { set { lblMessage.Text = value; } }

        public void Step()
        {
            if (prgBar.Value >= prgBar.Maximum) prgBar.Value = 0;
            prgBar.PerformStep();
        }
    }
}
