/*
 * Builds a list of toggle-style buttons, one per CListItem in Lst, when the form loads. A Cancel
 * button is always added, and an OK button only in multi-select mode. When _bChangeButtons is set,
 * a small change button goes beside each entry. All buttons send their name to bt_Click, which
 * either closes the dialog (Cancel, Retry for a change button) or toggles an entry. In
 * single-select mode it collects the result right away; in multi-select mode it waits for OK. Set
 * Lst and the public flags before showing the form, because OnLoad reads them once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using EldeTro;
using EZdb;
using EZMisc;

namespace CalvoNix.Forms
{
    /// <summary>
    /// Touch-screen picker: one large button per entry of Lst (CListItem), shown at x, y under sCaption.
    /// A single pick closes with OK; with bMultiLineSelection the buttons toggle and OK closes. The picked
    /// entries come back as CListItemPlusDefValue in aRetVal (the first also in RetVal).
    /// </summary>
    public class DlgTouchScreen_SelectItemFromList : Form
    {
        private CMdb _mdb;
        private CInfoToken _Token;
        private Label lblCaption;
        private FlowLayoutPanel pnlItems;
        /// <summary>
        /// Empty by default, so a form shown without Lst offers only Cancel.
        /// </summary>
        private ArrayList _Lst = new ArrayList();
        /// <summary>
        /// Empty until an OK close, so RetVal returns null after Cancel or Retry.
        /// </summary>
        private CListItemPlusDefValue[] _aRetVal = new CListItemPlusDefValue[0];

        public bool bMultiLineSelection = false;
        public bool bIsTouchScreen = true;
        /// <summary>Each entry also gets a change button, which closes the dialog with Retry (see iLastIndexClicked).</summary>
        protected bool _bChangeButtons = false;
        /// <summary>
        /// Stays -1 unless a change button closes the dialog with Retry.
        /// </summary>
        public int iLastIndexClicked = -1;

        public DlgTouchScreen_SelectItemFromList(CInfoToken a_Token, CMdb a_mdb, int x, int y)
        {
            _Token = a_Token;
            _mdb = a_mdb;
            lblCaption = new Label { Dock = DockStyle.Top, Height = 30, TextAlign = ContentAlignment.MiddleCenter, Font = new Font(Font.FontFamily, 11F) };
            pnlItems = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true };
            Controls.Add(pnlItems);
            Controls.Add(lblCaption);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            StartPosition = FormStartPosition.Manual;
            Location = new Point(x, y);
            if (a_Token.eLang == eLang_t.Heb)
            {
                RightToLeft = RightToLeft.Yes;
                RightToLeftLayout = true;
            }
        }

        public string sCaption { set { lblCaption.Text = value; Text = value; } }
        public ArrayList Lst { set { _Lst = value; } }
        public CListItemPlusDefValue RetVal { get { return _aRetVal.Length > 0 ? _aRetVal[0] : null; } }
        public CListItemPlusDefValue[] aRetVal { get { return _aRetVal; } }

        protected override void OnLoad(EventArgs e)
        {
            int iHeight = bIsTouchScreen ? 60 : 30;
            for (int i = 0; i < _Lst.Count; i++)
            {
                // AutoCheck is off, so the checked state changes only in bt_Click. The name
                // "Item;i" is the key that bt_Click uses to find this box again.
                CheckBox bt = new CheckBox { Name = "Item;" + i, Text = ((CListItem)_Lst[i]).sText, Appearance = Appearance.Button, AutoCheck = false, Width = 260, Height = iHeight, TextAlign = ContentAlignment.MiddleCenter };
                // A fresh local is made for each pass, so each lambda gets its own id rather than
                // the shared loop counter.
                string sId = bt.Name;
                bt.Click += (s, ev) => bt_Click(sId);
                pnlItems.Controls.Add(bt);
                // AddButton sets the width to 260, so the width is narrowed to 40 afterwards for
                // the small change button.
                if (_bChangeButtons) AddButton("Change;" + i, "...", iHeight).Width = 40;
            }
            if (bMultiLineSelection)
            {
                AddButton("btOK", _mdb.Translate("OK", _Token.eLang), iHeight);
            }
            AddButton("btCancel", _mdb.Translate("Cancel", _Token.eLang), iHeight);
            // The height counts every control in the panel. Example: three entries, single-select,
            // touch screen gives 4 controls, so 30 + 4*66 + 10 = 304. It is capped at 600, and
            // AutoScroll handles the rest.
            ClientSize = new Size(_bChangeButtons ? 340 : 290, Math.Min(600, lblCaption.Height + pnlItems.Controls.Count * (iHeight + 6) + 10));
            base.OnLoad(e);
        }

        private Button AddButton(string sId, string sText, int iHeight)
        {
            Button bt = new Button { Name = sId, Text = sText, Width = 260, Height = iHeight };
            bt.Click += (s, e) => bt_Click(sId);
            pnlItems.Controls.Add(bt);
            return bt;
        }

        public void bt_Click(string sId)
        {
            if (sId == "btCancel")
            {
                DialogResult = DialogResult.Cancel;
                return;
            }
            if (sId.StartsWith("Change;"))
            {
                // "Change;" is 7 characters long, so "Change;3" gives index 3.
                iLastIndexClicked = Convert.ToInt32(sId.Substring(7));
                DialogResult = DialogResult.Retry;
                return;
            }
            if (sId.StartsWith("Item;"))
            {
                // Controls[sId] finds the control by its Name.
                CheckBox bt = (CheckBox)pnlItems.Controls[sId];
                bt.Checked = !bt.Checked;
                // In single-select mode the click falls through, so the entry it just checked is
                // collected and the dialog closes at once. The OK button also reaches the
                // collection below.
                if (bMultiLineSelection) return;
            }
            List<CListItemPlusDefValue> lst = new List<CListItemPlusDefValue>();
            for (int i = 0; i < _Lst.Count; i++)
            {
                if (((CheckBox)pnlItems.Controls["Item;" + i]).Checked)
                {
                    CListItem li = (CListItem)_Lst[i];
                    lst.Add(new CListItemPlusDefValue { sKey = li.sKey, sText = li.sText });
                }
            }
            // The picked entries come back in Lst order, not click order.
            _aRetVal = lst.ToArray();
            DialogResult = DialogResult.OK;
        }
    }

    /// <summary>The picker with a change button beside each entry (Retry + iLastIndexClicked).</summary>
    public class DlgTouchScreen_SelectItemFromList_Change : DlgTouchScreen_SelectItemFromList
    {
        public DlgTouchScreen_SelectItemFromList_Change(CInfoToken a_Token, CMdb a_mdb, int x, int y)
            : base(a_Token, a_mdb, x, y)
        {
            // Set in the constructor, so it is already true when OnLoad adds the change buttons.
            _bChangeButtons = true;
        }
    }
}
