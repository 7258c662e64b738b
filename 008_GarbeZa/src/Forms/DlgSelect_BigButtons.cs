/*
 * Shows a grid of large touch buttons, one per CDlgSelectNode plus a translated Cancel, and
 * returns the picked node's key as an integer. The buttons are built in OnLoad, not in the
 * constructor. Each carries an id, "Node;" with the node's index or "btCancel", which bt_Click
 * decodes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using EldeTro;
using EZdb;
using EZMisc;

namespace GarbeZa.Forms
{
    /// <summary>
    /// Touch-screen pick of one entry (a waiter of the restaurant): one big button per node under
    /// the title. A pick closes with OK and gives the node's key in iClerkId.
    /// </summary>
    public class DlgSelect_BigButtons : Form
    {
        private CInfoToken _Token;
        private CMdb _mdb;
        private CDlgSelectNode[] _aNodes;
        private Label lblTitle;
        private FlowLayoutPanel pnlButtons;

        /// <summary>
        /// Set only by a node pick; Cancel leaves it at whatever it held.
        /// </summary>
        public int iClerkId;

        public DlgSelect_BigButtons(CInfoToken a_Token, CMdb a_mdb, string sTitle, CDlgSelectNode[] a_aNodes)
        {
            _Token = a_Token;
            _mdb = a_mdb;
            _aNodes = a_aNodes;
            lblTitle = new Label { Dock = DockStyle.Top, Height = 34, Text = sTitle, TextAlign = ContentAlignment.MiddleCenter, Font = new Font(Font.FontFamily, 12F) };
            pnlButtons = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true };
            // The Fill panel is added before the Top label, so docking gives the label its strip
            // first and the panel the rest.
            Controls.Add(pnlButtons);
            Controls.Add(lblTitle);
            Text = sTitle;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;
            if (a_Token.eLang == eLang_t.Heb)
            {
                RightToLeft = RightToLeft.Yes;
                RightToLeftLayout = true;
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            for (int i = 0; i < _aNodes.Length; i++)
                AddButton("Node;" + i, _aNodes[i].sValue);
            AddButton("btCancel", _mdb.Translate("Cancel", _Token.eLang));
            // Three 160-pixel buttons a row with their margins take 166 pixels each. Rows are the
            // button count divided by 3, rounded up, at 86 pixels each. Example: 5 nodes and
            // Cancel make 6 buttons and 2 rows, so the height is 34 + 172 + 10 = 216; past 600 the
            // panel scrolls.
            ClientSize = new Size(3 * 166 + 10, Math.Min(600, lblTitle.Height + ((pnlButtons.Controls.Count + 2) / 3) * 86 + 10));
            base.OnLoad(e);
        }

        private void AddButton(string sId, string sText)
        {
            Button bt = new Button { Name = sId, Text = sText, Width = 160, Height = 80, Font = new Font(Font.FontFamily, 12F) };
            bt.Click += (s, ev) => bt_Click(sId);
            pnlButtons.Controls.Add(bt);
        }

        public void bt_Click(string sId)
        {
            if (sId.StartsWith("Node;"))
            {
                // The text after "Node;" is the index into _aNodes, and the node's sKey must hold
                // a number.
                iClerkId = Convert.ToInt32(_aNodes[Convert.ToInt32(sId.Substring(5))].sKey);
                DialogResult = DialogResult.OK;
            }
            else
            {
                DialogResult = DialogResult.Cancel;
            }
        }
    }
}
