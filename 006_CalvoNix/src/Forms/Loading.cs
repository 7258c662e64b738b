using System;
using System.Drawing;
using System.Windows.Forms;
using EZdb;
using EZMisc;

namespace CalvoNix
{
    /// <summary>
    /// A small borderless "loading" notice shown at x, y while a caller works; the caller closes it.
    /// </summary>
    public class Loading : Form
    {
        public Loading(CInfoToken a_Token, CMdb a_mdb, int x, int y)
        {
            Controls.Add(new Label { Text = a_mdb.Translate("Loading", a_Token.eLang) + "...", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, Font = new Font(Font.FontFamily, 11F) });
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            TopMost = true;
            StartPosition = FormStartPosition.Manual;
            Location = new Point(x, y);
            ClientSize = new Size(160, 50);
        }
    }
}
