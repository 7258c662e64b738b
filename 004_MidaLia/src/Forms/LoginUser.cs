/*
 * Builds one dialog for both sign-in and password change and switches between them through
 * IsChangePwd, which shows or hides the two new-password rows and locks the user name. In change
 * mode, OK closes the dialog only when the two new passwords match; otherwise it shows a red
 * message and the dialog stays open. Every time the dialog is shown, all password boxes are
 * cleared, so one instance can be shown again and again while it keeps the user name.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using EldeTro;

namespace MidaLia.Forms
{
    /// <summary>
    /// The clerk's sign-in to the station (bUserMustLogin, Log off) and, with IsChangePwd, the change of
    /// the clerk's password: user name, password and, when changing, the new password twice. Form1 checks
    /// the answers against the admin parameters and the Users table.
    /// </summary>
    public class LoginUser : Form
    {
        private TextBox tbUserName;
        private TextBox tbPwd;
        private TextBox tbPwdNew;
        private TextBox tbPwdNew2;
        private Label lblPwdNew;
        private Label lblPwdNew2;
        private Label lblError;
        private bool _bChangePwd;

        public LoginUser(CSettings Settings)
        {
            CLoginText t = new CLoginText(Settings);
            int y = 12;
            // The labels of the first two rows are not kept, but those of the new-password rows
            // are, so IsChangePwd can hide them together with their boxes.
            tbUserName = AddField(t.Get("User name"), ref y, false, out Label lblUserName);
            tbPwd = AddField(t.Get("Password"), ref y, true, out Label lblPwd);
            tbPwdNew = AddField(t.Get("New password"), ref y, true, out lblPwdNew);
            tbPwdNew2 = AddField(t.Get("Confirm password"), ref y, true, out lblPwdNew2);
            // The message sits below the last field and stays hidden until the new passwords
            // differ.
            lblError = new Label { Location = new Point(130, y), AutoSize = true, ForeColor = Color.DarkRed, Text = t.Get("Passwords do not match"), Visible = false };
            Controls.Add(lblError);
            y += 24;
            Button btOK = new Button { Text = t.Get("OK"), Location = new Point(130, y) };
            btOK.Click += btOK_Click;
            Button btCancel = new Button { Text = t.Get("Cancel"), DialogResult = DialogResult.Cancel, Location = new Point(220, y) };
            Controls.Add(btOK);
            Controls.Add(btCancel);
            AcceptButton = btOK;
            CancelButton = btCancel;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(360, y + 40);
            Text = "MidaLia";
            if (Settings.Token.eLang == eLang_t.Heb)
            {
                RightToLeft = RightToLeft.Yes;
                RightToLeftLayout = true;
            }
            // This is set last, after every field exists, so the form starts in plain sign-in mode
            // with the new-password rows hidden.
            IsChangePwd = false;
        }

        private TextBox AddField(string sCaption, ref int y, bool bPwd, out Label lbl)
        {
            lbl = new Label { Text = sCaption, Location = new Point(10, y + 3), Width = 115 };
            Controls.Add(lbl);
            TextBox tb = new TextBox { Location = new Point(130, y), Width = 210, UseSystemPasswordChar = bPwd };
            Controls.Add(tb);
            y += 30;
            return tb;
        }

        private void btOK_Click(object sender, EventArgs e)
        {
            if (IsChangePwd && tbPwdNew.Text != tbPwdNew2.Text)
            {
                lblError.Visible = true;
                return;
            }
            // Setting DialogResult on a modal form closes it, so no Close call is needed.
            DialogResult = DialogResult.OK;
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // The user name is not cleared, so a value preset through sUserName survives. In
            // change mode the user name box is disabled, so focus goes to the current password
            // instead.
            tbPwd.Text = tbPwdNew.Text = tbPwdNew2.Text = "";
            lblError.Visible = false;
            (IsChangePwd ? tbPwd : tbUserName).Focus();
        }

        /// <summary>Shows the new-password fields; the user name is then not asked.</summary>
        public bool IsChangePwd
        {
            get { return _bChangePwd; }
            set
            {
                _bChangePwd = value;
                tbPwdNew.Visible = tbPwdNew2.Visible = lblPwdNew.Visible = lblPwdNew2.Visible = value;
                tbUserName.Enabled = !value;
            }
        }

        /// <summary>
        /// The user name is trimmed, but the passwords are returned exactly as typed.
        /// </summary>
        public string sUserName { get { return tbUserName.Text.Trim(); } set { tbUserName.Text = value; } }
        public string sPwd { get { return tbPwd.Text; } }
        public string sPwdNew { get { return tbPwdNew.Text; } }
    }
}
