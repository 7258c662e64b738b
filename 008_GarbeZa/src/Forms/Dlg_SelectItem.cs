/*
 * Builds the list of extras to offer from group ids, then shows them as large touch buttons and
 * returns the one picked. Filtering happens in the constructor, and the buttons, with an optional
 * extra cancel, are added in OnLoad. bShowNotNowCancel must therefore be set before the form is
 * shown. Without a given extras list, the extras of the token's item are loaded from the database.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using EldeTro;
using EZdb;
using EZMisc;
using GalvaRix;

namespace GarbeZa.Forms
{
    /// <summary>
    /// Touch-screen pick of one extra among groups: each entry of lstGroups is a department id (its
    /// active extras are offered) or an extra id (that extra); an id that is neither, such as the
    /// catalog's root node, offers every active extra. A pick closes with OK and gives the extra in
    /// RetValItem. bShowNotNowCancel adds a "not now" button that cancels.
    /// </summary>
    public class Dlg_SelectItem : Form
    {
        private CInfoToken _Token;
        private CMdb _mdb;
        private List<CExtra> _lstItems = new List<CExtra>();
        private FlowLayoutPanel pnlButtons;

        public bool bShowNotNowCancel;
        public CExtra RetValItem;

        public Dlg_SelectItem(CInfoToken a_Token, CMdb a_mdb, ArrayList lstGroups, CDeptsList lstDepts, CExtrasList lstExtras)
        {
            _Token = a_Token;
            _mdb = a_mdb;
            if (lstExtras == null)
            {
                lstExtras = new CExtrasList(new CDBInterface(_mdb));
                lstExtras.LoadFromDB(_Token.iItemId, _Token.eLang);
            }
            foreach (object oGroup in lstGroups)
            {
                // Each group must print as a number that fits a short, or the conversion throws.
                short iId = Convert.ToInt16(oGroup.ToString());
                bool bDept = false;
                // A group counts as a department when any department has its id, so a department
                // id wins over an extra with the same id.
                if (lstDepts != null)
                    foreach (CDept D in lstDepts.lstDepts)
                        bDept |= D.iDeptId == iId;
                CExtra E = lstExtras.GetExtraBy_iExtraId(iId);
                foreach (CExtra X in lstExtras.lstExtras)
                {
                    // Contains keeps an extra that two groups offer to a single button, placed
                    // where it was first reached. Inactive extras are never offered.
                    if (X.bActive && !_lstItems.Contains(X) && (bDept ? X.iDeptId == iId : (E == null || X == E)))
                        _lstItems.Add(X);
                }
            }

            pnlButtons = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true };
            Controls.Add(pnlButtons);
            Text = _Token.Dictionary.Translate("select", _Token.eLang);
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
            for (int i = 0; i < _lstItems.Count; i++)
                AddButton("Item;" + i, _lstItems[i].sDesc);
            if (bShowNotNowCancel)
                AddButton("btNotNow", _mdb.Translate("Not now", _Token.eLang));
            AddButton("btCancel", _mdb.Translate("Cancel", _Token.eLang));
            // Same grid as DlgSelect_BigButtons but without the title: 166 pixels per column and
            // 86 per row of three. Example: 7 extras plus Cancel make 8 buttons and 3 rows, so the
            // height is 268.
            ClientSize = new Size(3 * 166 + 10, Math.Min(600, ((pnlButtons.Controls.Count + 2) / 3) * 86 + 10));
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
            if (sId.StartsWith("Item;"))
            {
                // The text after "Item;" is the index into _lstItems; both "not now" and Cancel
                // leave RetValItem null.
                RetValItem = _lstItems[Convert.ToInt32(sId.Substring(5))];
                DialogResult = DialogResult.OK;
            }
            else
            {
                DialogResult = DialogResult.Cancel;
            }
        }
    }
}
