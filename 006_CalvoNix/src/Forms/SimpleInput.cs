/*
 * Asks for one line of text with translated OK and Cancel buttons. The buttons close the dialog
 * through their DialogResult, and the caller reads the text through sInput_0. One constructor
 * centres the dialog on its parent; the other chains to it and then places it at a given point.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using EldeTro;
using EZdb;
using EZMisc;

namespace CalvoNix
{
    /// <summary>
    /// Asks for one line of text under a caption. OK returns the text in sInput_0.
    /// </summary>
    public class SimpleInput : Form
    {
        private Label lblCaption;
        private TextBox tbInput_0;

        public SimpleInput(CInfoToken a_Token, CMdb a_mdb, string sCaption)
        {
            lblCaption = new Label { Text = sCaption, Location = new Point(10, 12), AutoSize = true };
            tbInput_0 = new TextBox { Location = new Point(10, 36), Width = 300 };
            Button btOK = new Button { Text = a_mdb.Translate("OK", a_Token.eLang), DialogResult = DialogResult.OK, Location = new Point(10, 70) };
            Button btCancel = new Button { Text = a_mdb.Translate("Cancel", a_Token.eLang), DialogResult = DialogResult.Cancel, Location = new Point(100, 70) };
            Controls.AddRange(new Control[] { lblCaption, tbInput_0, btOK, btCancel });
            // Enter presses OK and Esc presses Cancel.
            AcceptButton = btOK;
            CancelButton = btCancel;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(322, 106);
            // Hebrew goes through the Dir setter, which mirrors the layout as well as the text.
            if (a_Token.eLang == eLang_t.Heb) Dir = eDir_t.rtl;
        }

        /// <summary>Opens with its top-left corner at x, y (screen pixels).</summary>
        public SimpleInput(CInfoToken a_Token, CMdb a_mdb, string sCaption, int x, int y)
            : this(a_Token, a_mdb, sCaption)
        {
            // The base constructor set CenterParent, which would ignore Location. Switching to
            // Manual makes the given x, y take effect.
            StartPosition = FormStartPosition.Manual;
            Location = new Point(x, y);
        }

        /// <summary>
        /// Setting this before showing the dialog fills the box with starting text.
        /// </summary>
        public string sInput_0 { get { return tbInput_0.Text; } set { tbInput_0.Text = value; } }

        public eDir_t Dir
        {
            set
            {
                RightToLeft = value == eDir_t.rtl ? RightToLeft.Yes : RightToLeft.No;
                RightToLeftLayout = value == eDir_t.rtl;
            }
        }
    }
}
