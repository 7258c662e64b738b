using System;
using System.Drawing;
using System.Windows.Forms;
using CalvoNix;
using EldeTro;
using RalteRia.Data.Entity;
using TorteLin.External.Services.MidaLia;

namespace MidaLia
{
    /// <summary>
    /// "Contact us": the user's name, phone and message, sent to the vendor's help desk as a new issue
    /// (MidaLiaHelpContactUs); the answer (the number, or why it failed) is shown.
    /// </summary>
    public class frmConnectUs : Form
    {
        private CSettings _Settings;
        private TextBox tbName;
        private TextBox tbTel;
        private TextBox tbMessage;

        public frmConnectUs(CSettings Settings)
        {
            _Settings = Settings;
            CLoginText t = new CLoginText(Settings);
            Controls.Add(new Label { Text = t.Get("Name"), Location = new Point(10, 15), Width = 100 });
            tbName = new TextBox { Location = new Point(115, 12), Width = 300 };
            Controls.Add(new Label { Text = t.Get("Tel"), Location = new Point(10, 45), Width = 100 });
            tbTel = new TextBox { Location = new Point(115, 42), Width = 300 };
            tbMessage = new TextBox { Location = new Point(10, 75), Size = new Size(405, 160), Multiline = true, ScrollBars = ScrollBars.Vertical };
            Button btSend = new Button { Text = t.Get("Send"), Location = new Point(250, 245) };
            btSend.Click += btSend_Click;
            Button btCancel = new Button { Text = t.Get("Cancel"), DialogResult = DialogResult.Cancel, Location = new Point(340, 245) };
            Controls.AddRange(new Control[] { tbName, tbTel, tbMessage, btSend, btCancel });
            CancelButton = btCancel;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(425, 280);
            Text = t.Get("Contact us");
            if (Settings.Token.eLang == eLang_t.Heb)
            {
                RightToLeft = RightToLeft.Yes;
                RightToLeftLayout = true;
            }
        }

        private void btSend_Click(object sender, EventArgs e)
        {
            MidaLiaHelpContactUs Help = new MidaLiaHelpContactUs
            {
                Request = new ContactUs { ItemId = _Settings.Token.iItemId, Name = tbName.Text.Trim(), Tel = tbTel.Text.Trim(), Message = tbMessage.Text }
            };
            try
            {
                Help.Contact();
            }
            catch (Exception x)
            {
                CLogger.LogErr("frmConnectUs", x);
            }
            if (Help.Ok && Help.Response != null && Help.Response.Ok)
            {
                CMsg.Show(_Settings.Token, Help.Response.Message, MessageBoxButtons.OK, MessageBoxIcon.Information);
                DialogResult = DialogResult.OK;
            }
            else
            {
                CMsg.Show(_Settings.Token, Help.Response != null && Help.Response.Message != null ? Help.Response.Message : _Settings.mdb.Msg(45, _Settings.Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }
    }
}
