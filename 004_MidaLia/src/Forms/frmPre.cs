using System;
using System.Drawing;
using System.Windows.Forms;
using EldeTro;

namespace MidaLia
{
    /// <summary>
    /// The splash shown while the program starts (Program.Main shows it borderless and Form1 closes it),
    /// and, made with bAbout, the About box of the Help menu: the program's name, its version and the
    /// data folder, closed by a click or by OK.
    /// </summary>
    public class frmPre : Form
    {
        private Label lblName;
        private Label lblVer;

        public frmPre(CSettings Settings) : this(Settings, false) { }

        public frmPre(CSettings Settings, bool bAbout)
        {
            lblName = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, Font = new Font(Font.FontFamily, 28F, FontStyle.Italic | FontStyle.Bold), ForeColor = Color.White, Text = "MidaLia" };
            lblVer = new Label { Dock = DockStyle.Bottom, Height = 40, TextAlign = ContentAlignment.MiddleCenter, ForeColor = Color.White, Text = Application.ProductVersion };
            Controls.Add(lblName);
            Controls.Add(lblVer);
            BackColor = Color.FromArgb(0x45, 0x62, 0x87);
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = !bAbout;
            ClientSize = new Size(420, 220);
            Text = "MidaLia";
            if (bAbout)
            {
                FormBorderStyle = FormBorderStyle.FixedDialog;
                MinimizeBox = false;
                MaximizeBox = false;
                if (Settings.Token != null && Settings.Token.sDataDir != null) lblVer.Text += "\n" + Settings.Token.sDataDir;
                Button btOK = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
                Controls.Add(btOK);
                AcceptButton = btOK;
                lblName.Click += delegate { Close(); };
            }
        }
    }
}
