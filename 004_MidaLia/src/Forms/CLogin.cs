/*
 * Builds the station's sign-in dialog in code and shows it only when needed: the first read of any
 * answer property opens it modally, and later reads return what was typed without asking again.
 * Captions come from CLoginText, which falls back to the untranslated key. bQuit stays true unless
 * OK is pressed, so Exit, Escape or closing the window all leave it set.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using EldeTro;

namespace MidaLia
{
    /// <summary>
    /// The sign-in of the station to the central server (CSettings.Load): access code, user name,
    /// password and whether a proxy is used (preset by the caller through bUsingProxy). It asks when
    /// its first answer is read; Quit (or closing it) sets bQuit.
    /// </summary>
    public class CLogin : Form
    {
        private TextBox tbAccessCode;
        private TextBox tbUsrName;
        private TextBox tbUsrPwd;
        private CheckBox chkProxy;

        /// <summary>
        /// Starts true so that every way out of the dialog except OK counts as quitting; only the
        /// OK handler clears it.
        /// </summary>
        public bool bQuit = true;

        public CLogin(CSettings Settings)
        {
            CLoginText t = new CLoginText(Settings);
            // Top of the next row; AddField places a caption and a box there and moves it down 30
            // pixels, so the fields stack in the order they are added.
            int y = 12;
            tbAccessCode = AddField(t.Get("Access code"), ref y, false);
            tbUsrName = AddField(t.Get("User name"), ref y, false);
            tbUsrPwd = AddField(t.Get("Password"), ref y, true);
            chkProxy = new CheckBox { Text = t.Get("Proxy"), Location = new Point(130, y), AutoSize = true };
            Controls.Add(chkProxy);
            y += 34;
            Button btOK = new Button { Text = t.Get("OK"), Location = new Point(130, y) };
            btOK.Click += delegate { bQuit = false; DialogResult = DialogResult.OK; Close(); };
            Button btQuit = new Button { Text = t.Get("Exit"), DialogResult = DialogResult.Cancel, Location = new Point(220, y) };
            Controls.Add(btOK);
            Controls.Add(btQuit);
            AcceptButton = btOK;
            CancelButton = btQuit;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(360, y + 40);
            Text = "MidaLia";
            // For Hebrew the whole layout is mirrored, not only the text direction.
            if (Settings.Token.eLang == eLang_t.Heb)
            {
                RightToLeft = RightToLeft.Yes;
                RightToLeftLayout = true;
            }
        }

        /// <summary>
        /// After the first ShowDialog returns, DialogResult is OK or Cancel, so later property
        /// reads skip the dialog.
        /// </summary>
        private void Ask()
        {
            if (DialogResult == DialogResult.None) ShowDialog();
        }

        private TextBox AddField(string sCaption, ref int y, bool bPwd)
        {
            Controls.Add(new Label { Text = sCaption, Location = new Point(10, y + 3), Width = 115 });
            TextBox tb = new TextBox { Location = new Point(130, y), Width = 210, UseSystemPasswordChar = bPwd };
            Controls.Add(tb);
            y += 30;
            return tb;
        }

        public string sAccessCode { get { Ask(); return tbAccessCode.Text.Trim(); } }
        public string sUsrName { get { Ask(); return tbUsrName.Text.Trim(); } }
        /// <summary>
        /// Unlike the other text answers, the password is not trimmed, so any spaces in it are
        /// kept.
        /// </summary>
        public string sUsrPwd { get { Ask(); return tbUsrPwd.Text; } }
        /// <summary>
        /// The setter does not call Ask, so the caller can preset the box before the dialog first
        /// opens.
        /// </summary>
        public bool bUsingProxy { get { Ask(); return chkProxy.Checked; } set { chkProxy.Checked = value; } }
    }

    /// <summary>The captions of the sign-in forms, translated when the local database can.</summary>
    internal class CLoginText
    {
        private CSettings _Settings;
        public CLoginText(CSettings Settings) { _Settings = Settings; }
        /// <summary>
        /// Returns the translation when the local database is open, and returns the key itself when
        /// mdb is null or Translate throws.
        /// </summary>
        public string Get(string sKey)
        {
            try
            {
                if (_Settings.mdb != null) return _Settings.mdb.Translate(sKey, _Settings.Token.eLang);
            }
            catch { }
            return sKey;
        }
    }
}
