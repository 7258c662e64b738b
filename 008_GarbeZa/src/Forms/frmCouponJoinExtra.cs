/*
 * Shows a modal list of the active extras of the token's item and returns the one picked.
 * FindExtra builds the form. OK, whether by the button or a double click, stores the selected
 * extra in Extra before closing, and FindExtra then turns it into a tuple with the name of the
 * extra's item.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using EldeTro;
using EZdb;
using EZMisc;
using GalvaRix;

namespace GarbeZa.Forms
{
    /// <summary>
    /// Picks the extra a coupon type is joined to: the active extras of the item in a list, OK
    /// takes the chosen one.
    /// </summary>
    public class frmCouponJoinExtra : Form
    {
        private CInfoToken _Token;
        private CMdb _mdb;
        private CExtrasList _lstExtras;
        private ListBox lbExtras;
        private Button btOK;
        private Button btCancel;

        public CExtra Extra;

        public frmCouponJoinExtra(CInfoToken a_Token, CMdb a_mdb)
        {
            _Token = a_Token;
            _mdb = a_mdb;
            _lstExtras = new CExtrasList(new CDBInterface(_mdb));
            _lstExtras.LoadFromDB(_Token.iItemId, _Token.eLang);

            // The list items are the CExtra objects themselves, shown by their sDesc, so
            // SelectedItem gives back the extra.
            lbExtras = new ListBox { Dock = DockStyle.Top, Height = 300, DisplayMember = "sDesc" };
            foreach (CExtra E in _lstExtras.lstExtras)
                if (E.bActive)
                    lbExtras.Items.Add(E);
            lbExtras.DoubleClick += (s, e) => bt_Click("btOK");
            btOK = new Button { Location = new Point(10, 310), Size = new Size(120, 34), Text = _Token.sTranslation_OK };
            btCancel = new Button { Location = new Point(150, 310), Size = new Size(120, 34), Text = _Token.sTranslation_Cancel };
            btOK.Click += (s, e) => bt_Click("btOK");
            btCancel.Click += (s, e) => bt_Click("btCancel");
            Controls.AddRange(new Control[] { lbExtras, btOK, btCancel });
            ClientSize = new Size(280, 354);
            Text = _Token.Dictionary.Translate("select", _Token.eLang) + " " + _Token.Dictionary.Translate("Extra", _Token.eLang);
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

        public void bt_Click(string sId)
        {
            if (sId == "btOK")
            {
                Extra = lbExtras.SelectedItem as CExtra;
                // With nothing selected, OK does nothing and the dialog stays open.
                if (Extra == null)
                    return;
                DialogResult = DialogResult.OK;
            }
            else
            {
                DialogResult = DialogResult.Cancel;
            }
        }

        /// <summary>
        /// Opens the pick; the chosen extra as (description, extra id, its item id, the item's
        /// name), or null when cancelled.
        /// </summary>
        public static Tuple<string, int, Int16, string> FindExtra(CInfoToken Token, CMdb mdb)
        {
            using (frmCouponJoinExtra frm = new frmCouponJoinExtra(Token, mdb))
            {
                // Any result other than OK, including closing the window, gives null.
                if (frm.ShowDialog() != DialogResult.OK)
                    return null;
                // Extra is non-null here, since bt_Click sets OK only after a non-null pick.
                return new Tuple<string, int, Int16, string>(frm.Extra.sDesc, frm.Extra.iExtraId, frm.Extra.iItemId, mdb.ItemName(frm.Extra.iItemId));
            }
        }
    }
}
