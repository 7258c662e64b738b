/*
 * Builds a fixed dialog whose four fields the caller fills through the properties before showing
 * it and reads back after it closes. Each button carries its own DialogResult, so either one
 * closes the modal dialog with OK or Cancel.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using EldeTro;

namespace MidaLia
{
    /// <summary>
    /// The proxy the station goes through to the central server: host, port, user and password
    /// (CSettings.Load keeps them as the sProxy* parameters).
    /// </summary>
    public class ProxyDetails : Form
    {
        private TextBox tbHostAddress;
        private NumericUpDown nudPort;
        private TextBox tbUsrName;
        private TextBox tbUsrPwd;

        public ProxyDetails(CSettings Settings)
        {
            CLoginText t = new CLoginText(Settings);
            int y = 12;
            // The host address box takes the translated Proxy caption.
            tbHostAddress = AddField(t.Get("Proxy"), ref y, false);
            Controls.Add(new Label { Text = t.Get("Port"), Location = new Point(10, y + 3), Width = 115 });
            // The range covers every valid TCP port number, 0 to 65535.
            nudPort = new NumericUpDown { Location = new Point(130, y), Width = 90, Minimum = 0, Maximum = 65535 };
            Controls.Add(nudPort);
            y += 30;
            tbUsrName = AddField(t.Get("User name"), ref y, false);
            tbUsrPwd = AddField(t.Get("Password"), ref y, true);
            // The buttons sit 4 pixels below the last row, and the window height of y + 44 leaves
            // room for them.
            Button btOK = new Button { Text = t.Get("OK"), DialogResult = DialogResult.OK, Location = new Point(130, y + 4) };
            Button btCancel = new Button { Text = t.Get("Cancel"), DialogResult = DialogResult.Cancel, Location = new Point(220, y + 4) };
            Controls.Add(btOK);
            Controls.Add(btCancel);
            AcceptButton = btOK;
            CancelButton = btCancel;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(360, y + 44);
            Text = "Proxy";
            if (Settings.Token.eLang == eLang_t.Heb)
            {
                RightToLeft = RightToLeft.Yes;
                RightToLeftLayout = true;
            }
        }

        private TextBox AddField(string sCaption, ref int y, bool bPwd)
        {
            Controls.Add(new Label { Text = sCaption, Location = new Point(10, y + 3), Width = 115 });
            TextBox tb = new TextBox { Location = new Point(130, y), Width = 210, UseSystemPasswordChar = bPwd };
            Controls.Add(tb);
            y += 30;
            return tb;
        }

        public string sHostAddress { get { return tbHostAddress.Text.Trim(); } set { tbHostAddress.Text = value; } }
        /// <summary>
        /// The setter clamps the value to the box's range first, because NumericUpDown throws on a
        /// Value outside Minimum and Maximum; for example, 70000 becomes 65535 and -1 becomes 0.
        /// </summary>
        public int iPort { get { return (int)nudPort.Value; } set { nudPort.Value = Math.Max(0, Math.Min(65535, value)); } }
        public string sUsrName { get { return tbUsrName.Text.Trim(); } set { tbUsrName.Text = value; } }
        /// <summary>
        /// The password is stored and returned untrimmed.
        /// </summary>
        public string sUsrPwd { get { return tbUsrPwd.Text; } set { tbUsrPwd.Text = value; } }
    }
}
