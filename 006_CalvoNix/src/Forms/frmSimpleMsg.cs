/*
 * Builds a small dialog entirely in code. InitializeComponent lays out the labels, check box and
 * button panel, and then the constructor adds buttons whose Tag carries the DialogResult each one
 * answers. Every button click goes through bt_Click, which finds the button by name and reads that
 * Tag back. A jumping notice also adds itself to the token's form list on load and raises its
 * notice events through the token.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using EldeTro;
using EZMisc;

namespace CalvoNix
{
    /// <summary>
    /// The program's message box: a message, up to two sub-messages, an optional check box and the
    /// buttons of a MessageBoxButtons set. The affirmative button (OK, Yes) answers OK and No answers
    /// Cancel, the answers the program's callers compare with; Retry, Abort and Ignore answer themselves.
    /// A jumping notice (bIsJumpingNotice) reports on OK that it was seen ("UpdNoticeJumped"), and a click
    /// on its sub-message asks for it again in ten minutes ("UpdNoticeTiming").
    /// </summary>
    public class frmSimpleMsg : Form
    {
        /// <summary>
        /// Only the first constructor sets this. A form from the second constructor leaves it null,
        /// so bIsJumpingNotice only works with the first constructor: OnLoad and both notice events
        /// read _Token.
        /// </summary>
        private CInfoToken _Token;
        private Label lblMessage;
        private LinkLabel lblSubMessage;
        private Label lblSubMessage2;
        private CheckBox chkBox;
        private FlowLayoutPanel pnlButtons;

        /// <summary>
        /// Set this before the form is shown, because OnLoad reads it at that point.
        /// </summary>
        public bool bIsJumpingNotice;
        public int iNoticeId;
        /// <summary>
        /// iItemId and iNoticeId make up the event payload "item;notice". For example, item 3 and
        /// notice 17 give "3;17".
        /// </summary>
        public short iItemId;
        public int iOrderId;
        public eOrderLineType_t eOrderType;
        public int iClientId;

        public frmSimpleMsg(CInfoToken a_Token, string a_sMessage, MessageBoxButtons msgboxButtons, MessageBoxIcon msgboxIcon)
        {
            _Token = a_Token;
            // This must run before sMessage and AddButton, because both use controls it creates.
            InitializeComponent(a_Token.eLang);
            sMessage = a_sMessage;
            switch (msgboxButtons)
            {
                case MessageBoxButtons.OK: AddButton("btOK", a_Token.sTranslation_OK, "OK", DialogResult.OK); break;
                case MessageBoxButtons.OKCancel: AddButton("btOK", a_Token.sTranslation_OK, "OK", DialogResult.OK); AddButton("btCancel", a_Token.sTranslation_Cancel, "Cancel", DialogResult.Cancel); break;
                case MessageBoxButtons.YesNo: AddButton("btYes", a_Token.sTranslation_Yes, "Yes", DialogResult.OK); AddButton("btNo", a_Token.sTranslation_No, "No", DialogResult.Cancel); break;
                // Unlike YesNo, here No answers No, so the caller can still tell it apart from
                // Cancel.
                case MessageBoxButtons.YesNoCancel: AddButton("btYes", a_Token.sTranslation_Yes, "Yes", DialogResult.OK); AddButton("btNo", a_Token.sTranslation_No, "No", DialogResult.No); AddButton("btCancel", a_Token.sTranslation_Cancel, "Cancel", DialogResult.Cancel); break;
                case MessageBoxButtons.RetryCancel: AddButton("btRetry", a_Token.sTranslation_TryAgain, "Retry", DialogResult.Retry); AddButton("btCancel", a_Token.sTranslation_Cancel, "Cancel", DialogResult.Cancel); break;
                // Abort and Ignore are given no translated text, so AddButton falls back to the
                // English words.
                case MessageBoxButtons.AbortRetryIgnore: AddButton("btAbort", "", "Abort", DialogResult.Abort); AddButton("btRetry", a_Token.sTranslation_TryAgain, "Retry", DialogResult.Retry); AddButton("btIgnore", "", "Ignore", DialogResult.Ignore); break;
            }
            // Error and Stop share the value of Hand, and Warning shares that of Exclamation, so
            // those icons also turn the message dark red.
            if (msgboxIcon == MessageBoxIcon.Hand || msgboxIcon == MessageBoxIcon.Exclamation) lblMessage.ForeColor = Color.DarkRed;
        }

        /// <summary>A modeless message without buttons, updated and closed by its owner.</summary>
        public frmSimpleMsg(string a_sMessage, eLang_t eLang)
        {
            InitializeComponent(eLang);
            sMessage = a_sMessage;
            // With no close box and no buttons, only the owner's code can close this form.
            ControlBox = false;
        }

        /// <summary>
        /// Top-docked controls stack in reverse order of adding, so the message ends up above the
        /// two sub-messages and the check box. A sub-message click does nothing unless the form is
        /// a jumping notice. Hebrew mirrors the whole layout.
        /// </summary>
        private void InitializeComponent(eLang_t eLang)
        {
            lblMessage = new Label { Dock = DockStyle.Top, AutoSize = false, Height = 90, Font = new Font(Font.FontFamily, 11F), TextAlign = ContentAlignment.MiddleCenter };
            lblSubMessage = new LinkLabel { Dock = DockStyle.Top, Height = 24, TextAlign = ContentAlignment.MiddleCenter, LinkBehavior = LinkBehavior.NeverUnderline };
            lblSubMessage2 = new Label { Dock = DockStyle.Top, Height = 24, TextAlign = ContentAlignment.MiddleCenter };
            chkBox = new CheckBox { Dock = DockStyle.Top, Height = 24, Visible = false };
            pnlButtons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 40, FlowDirection = FlowDirection.RightToLeft };
            lblSubMessage.LinkClicked += (s, e) => { if (bIsJumpingNotice) { _Token.GeneralEvent.RaiseEvent("UpdNoticeTiming", iItemId + ";" + iNoticeId); Close(); } };
            Controls.Add(chkBox);
            Controls.Add(lblSubMessage2);
            Controls.Add(lblSubMessage);
            Controls.Add(lblMessage);
            Controls.Add(pnlButtons);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = false;
            MaximizeBox = false;
            TopMost = true;
            ClientSize = new Size(420, 210);
            if (eLang == eLang_t.Heb)
            {
                RightToLeft = RightToLeft.Yes;
                RightToLeftLayout = true;
            }
        }

        /// <summary>
        /// The first button added becomes the Enter button, and any button answering Cancel becomes
        /// the Esc button. In YesNo that is No.
        /// </summary>
        private void AddButton(string sName, string sText, string sDefaultText, DialogResult eResult)
        {
            Button bt = new Button { Name = sName, Text = string.IsNullOrEmpty(sText) ? sDefaultText : sText, Tag = eResult, Width = 90 };
            // bt_Click finds the button again by its Name, so names must be unique on the form;
            // each button set uses distinct ones.
            bt.Click += (s, e) => bt_Click(sName);
            pnlButtons.Controls.Add(bt);
            if (pnlButtons.Controls.Count == 1) AcceptButton = bt;
            if (eResult == DialogResult.Cancel) CancelButton = bt;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (bIsJumpingNotice) _Token.Forms.Add(this);
        }

        public void bt_Click(string sId)
        {
            // Setting DialogResult closes a modal form once the handler returns. A modeless form
            // stays open, which is why Close follows.
            DialogResult = (DialogResult)pnlButtons.Controls[sId].Tag;
            // Yes also answers OK, so a Yes on a notice counts as seen.
            if (bIsJumpingNotice && DialogResult == DialogResult.OK)
            {
                _Token.GeneralEvent.RaiseEvent("UpdNoticeJumped", iItemId + ";" + iNoticeId);
            }
            if (!Modal) Close();
        }

        public string sMessage { get { return lblMessage.Text; } set { lblMessage.Text = value; } }
        public string sSubMessage { get { return lblSubMessage.Text; } set { lblSubMessage.Text = value; } }
        public string sSubMessage2 { get { return lblSubMessage2.Text; } set { lblSubMessage2.Text = value; } }
        public string sChkBoxText { get { return chkBox.Text; } set { chkBox.Text = value; chkBox.Visible = !string.IsNullOrEmpty(value); } }
        public bool bChecked { get { return chkBox.Checked; } set { chkBox.Checked = value; } }
    }
}
