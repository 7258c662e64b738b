/*
 * Shows an on-screen keyboard whose letter keys come from one of two fixed strings, picked by
 * language when the form loads. Each button carries an id, and one click handler, bt_Click,
 * decides from that id whether to add a character, a space, delete the last character, or close
 * the dialog. The text box holds the typed text, and the caller reads it through sResult after OK.
 * Set eLang before the form is shown, because the key set is chosen in OnLoad.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using EldeTro;
using EZMisc;

namespace CalvoNix.Forms
{
    /// <summary>
    /// Touch-screen keyboard: a text line under Instructions and one key per letter of the keyboard of
    /// eLang (Hebrew or English), digits, space and backspace. OK returns the text in sResult.
    /// </summary>
    public class DlgKeyboard : Form
    {
        /// <summary>
        /// Each character of these two strings becomes one key, in this order.
        /// </summary>
        private const string cKeysHeb = "1234567890קראטוןםפשדגכעיחלךףזסבהנמצתץ";
        private const string cKeysEng = "1234567890QWERTYUIOPASDFGHJKLZXCVBNM@.-";
        private Label lblInstructions;
        private TextBox tbResult;
        private FlowLayoutPanel pnlKeys;
        private eLang_t _eLang;
        private string _sOK, _sCancel;

        public DlgKeyboard(CInfoToken a_Token)
        {
            _eLang = a_Token.eLang;
            lblInstructions = new Label { Dock = DockStyle.Top, Height = 28, TextAlign = ContentAlignment.MiddleCenter, Font = new Font(Font.FontFamily, 11F) };
            tbResult = new TextBox { Dock = DockStyle.Top, Font = new Font(Font.FontFamily, 14F) };
            pnlKeys = new FlowLayoutPanel { Dock = DockStyle.Fill };
            // The Fill panel is added first so that it gets only the space left by the two
            // top-docked controls. The label is added last, so it sits above the text box.
            Controls.Add(pnlKeys);
            Controls.Add(tbResult);
            Controls.Add(lblInstructions);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;
            ClientSize = new Size(640, 330);
            Text = a_Token.Dictionary == null ? "" : a_Token.Dictionary.Translate("Keyboard", a_Token.eLang);
            _sOK = a_Token.sTranslation_OK;
            _sCancel = a_Token.sTranslation_Cancel;
        }

        public string Instructions { set { lblInstructions.Text = value; } }
        /// <summary>
        /// This only has an effect before the form loads, because OnLoad reads _eLang once to build
        /// the keys.
        /// </summary>
        public eLang_t eLang { set { _eLang = value; } }
        public string sResult { get { return tbResult.Text; } }

        protected override void OnLoad(EventArgs e)
        {
            string sKeys = _eLang == eLang_t.Heb ? cKeysHeb : cKeysEng;
            // A key's id is "Key;" plus its character, so bt_Click's default case can take it back
            // with Substring(4). For example, "Key;Q" gives "Q".
            for (int i = 0; i < sKeys.Length; i++) AddKey("Key;" + sKeys[i], sKeys[i].ToString(), 55);
            AddKey("btSpace", " ", 230);
            AddKey("btBack", "<-", 110);
            AddKey("btOK", _sOK, 150);
            AddKey("btCancel", _sCancel, 150);
            base.OnLoad(e);
            // Focus is set after base.OnLoad so the caret sits in the text box. The keys have
            // TabStop off, so clicking them does not take focus away from it.
            tbResult.Focus();
        }

        private void AddKey(string sId, string sText, int iWidth)
        {
            Button bt = new Button { Name = sId, Text = sText, Width = iWidth, Height = 50, TabStop = false };
            bt.Click += (s, e) => bt_Click(sId);
            pnlKeys.Controls.Add(bt);
        }

        public void bt_Click(string sId)
        {
            switch (sId)
            {
                // Setting DialogResult closes the dialog when it is shown modally.
                case "btOK": DialogResult = DialogResult.OK; break;
                case "btCancel": DialogResult = DialogResult.Cancel; break;
                case "btSpace": tbResult.AppendText(" "); break;
                // Backspace removes only the last character and does nothing when the text is
                // empty.
                case "btBack": if (tbResult.Text.Length > 0) tbResult.Text = tbResult.Text.Substring(0, tbResult.Text.Length - 1); break;
                // Any id that is not one of the named buttons is a letter key. Its character
                // follows the 4-character prefix.
                default: tbResult.AppendText(sId.Substring(4)); break;
            }
        }
    }
}
