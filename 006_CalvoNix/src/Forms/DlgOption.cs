/*
 * Shows a question with up to three answer buttons stacked from the top down. Each button's name
 * ends in its number, and the shared handler turns that number into iDialogResult before closing
 * with OK. The caller sets sQuestion and the Msg texts before showing the dialog. The third button
 * stays hidden unless Msg3 is given text.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using EldeTro;
using EZMisc;

namespace CalvoNix
{
    /// <summary>
    /// Asks the user to pick one of two or three answers. A pick closes the dialog with OK and
    /// iDialogResult = 1, 2 or 3; closing it otherwise leaves Cancel and 0.
    /// </summary>
    public class DlgOption : Form
    {
        private Label lblQuestion;
        private Button bt1, bt2, bt3;
        /// <summary>
        /// This stays 0 unless an answer button is clicked, so closing the dialog any other way
        /// reports 0.
        /// </summary>
        private int _iDialogResult = 0;

        public DlgOption(CInfoToken a_Token)
        {
            lblQuestion = new Label { Dock = DockStyle.Top, Height = 60, TextAlign = ContentAlignment.MiddleCenter, Font = new Font(Font.FontFamily, 11F), Text = "?" };
            FlowLayoutPanel pnl = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, Padding = new Padding(20, 0, 20, 0) };
            bt1 = AddButton(pnl, "bt1");
            bt2 = AddButton(pnl, "bt2");
            bt3 = AddButton(pnl, "bt3");
            // Starts hidden so that a two-answer question shows only two buttons. Msg3 can show
            // it.
            bt3.Visible = false;
            Controls.Add(pnl);
            Controls.Add(lblQuestion);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;
            ClientSize = new Size(380, 210);
            // Hebrew mirrors the whole layout, question and buttons included.
            if (a_Token.eLang == eLang_t.Heb)
            {
                RightToLeft = RightToLeft.Yes;
                RightToLeftLayout = true;
            }
        }

        private Button AddButton(FlowLayoutPanel pnl, string sName)
        {
            Button bt = new Button { Name = sName, Width = 330, Height = 36 };
            bt.Click += (s, e) => bt_Click(sName);
            pnl.Controls.Add(bt);
            return bt;
        }

        public void bt_Click(string sId)
        {
            // The number comes from the button name after "bt", so "bt2".Substring(2) gives 2.
            // Renaming a button would break this.
            _iDialogResult = Convert.ToInt32(sId.Substring(2));
            DialogResult = DialogResult.OK;
        }

        public string sQuestion { set { lblQuestion.Text = value; } }
        public string Msg1 { set { bt1.Text = value; } }
        public string Msg2 { set { bt2.Text = value; } }
        /// <summary>
        /// Setting null or an empty string hides the third button again.
        /// </summary>
        public string Msg3 { set { bt3.Text = value; bt3.Visible = !string.IsNullOrEmpty(value); } }
        public int iDialogResult { get { return _iDialogResult; } }
    }
}
