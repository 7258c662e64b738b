/*
 * Builds a fixed dialog with five labelled text boxes, a grid of room type names and quantities,
 * and an Activities checkbox. OK returns early, showing a red hint, while the name is blank.
 * Otherwise it fills a new ItemInfo1 from the trimmed fields and the valid grid rows, sets the two
 * flags and sets DialogResult to OK. The caller reads ItemInfo1, bRoomsInserted and
 * bNeedOpenActivitiesSettings only after the dialog returns. Cancel leaves the flags false and
 * ItemInfo1 as the instance made with the form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using EldeTro;
using GarbeZa;

namespace MidaLia
{
    /// <summary>
    /// The registration of a new station (Form1_Shown, first run with no activities): the business's
    /// name, city, phones and fax and its room types or activities with their counts, handed to the
    /// central server as ItemInfo1. bRoomsInserted tells that room types were given;
    /// bNeedOpenActivitiesSettings that the business runs activities (spa, attractions), whose settings
    /// are then opened.
    /// </summary>
    public class frmRegistration : Form
    {
        private TextBox tbName;
        private TextBox tbCityName;
        private TextBox tbTel1;
        private TextBox tbTel2;
        private TextBox tbFax;
        private DataGridView dgvSubItems;
        private CheckBox chkActivities;
        private Label lblError;

        public bool bNeedOpenActivitiesSettings;
        public bool bRoomsInserted;
        /// <summary>
        /// This is replaced wholesale on a valid OK; until then it is the empty instance made here.
        /// </summary>
        public ItemInfo ItemInfo1 = new ItemInfo();

        public frmRegistration(CSettings Settings)
        {
            CLoginText t = new CLoginText(Settings);
            // y is the running top edge. Five fields take 30 each (12 to 162), the grid adds 168
            // (330), the checkbox 28 (358) and the error label 22 (380), so the buttons sit at 380
            // and the height is 420.
            int y = 12;
            tbName = AddField(t.Get("Name"), ref y);
            tbCityName = AddField(t.Get("City"), ref y);
            tbTel1 = AddField(t.Get("Tel1"), ref y);
            tbTel2 = AddField(t.Get("Tel2"), ref y);
            tbFax = AddField(t.Get("Fax"), ref y);
            // AllowUserToAddRows keeps a blank row at the end for typing a new type; OK skips it.
            dgvSubItems = new DataGridView { Location = new Point(10, y), Size = new Size(400, 160), AllowUserToAddRows = true, RowHeadersVisible = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill };
            dgvSubItems.Columns.Add("sName", t.Get("Room type"));
            dgvSubItems.Columns.Add("iQty", t.Get("Quantity"));
            Controls.Add(dgvSubItems);
            y += 168;
            chkActivities = new CheckBox { Text = t.Get("Activities"), Location = new Point(10, y), AutoSize = true };
            Controls.Add(chkActivities);
            y += 28;
            // The hint is the Name caption followed by "?", since a blank name is the only error
            // this form checks.
            lblError = new Label { Location = new Point(10, y), AutoSize = true, ForeColor = Color.DarkRed, Visible = false, Text = t.Get("Name") + "?" };
            Controls.Add(lblError);
            y += 22;
            Button btOK = new Button { Text = t.Get("OK"), Location = new Point(240, y) };
            btOK.Click += btOK_Click;
            Button btCancel = new Button { Text = t.Get("Cancel"), DialogResult = DialogResult.Cancel, Location = new Point(330, y) };
            Controls.Add(btOK);
            Controls.Add(btCancel);
            CancelButton = btCancel;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(420, y + 40);
            Text = "MidaLia";
            if (Settings.Token.eLang == eLang_t.Heb)
            {
                RightToLeft = RightToLeft.Yes;
                RightToLeftLayout = true;
            }
        }

        /// <summary>
        /// Places a caption 3 pixels lower than its box so their text lines up. The box's top is
        /// the current y, and the shared y then moves down 30 through ref.
        /// </summary>
        private TextBox AddField(string sCaption, ref int y)
        {
            Controls.Add(new Label { Text = sCaption, Location = new Point(10, y + 3), Width = 115 });
            TextBox tb = new TextBox { Location = new Point(130, y), Width = 280 };
            Controls.Add(tb);
            y += 30;
            return tb;
        }

        private void btOK_Click(object sender, EventArgs e)
        {
            // A name of spaces only counts as blank; the other fields may stay empty.
            if (tbName.Text.Trim().Length == 0)
            {
                lblError.Visible = true;
                return;
            }
            ItemInfo1 = new ItemInfo
            {
                sName = tbName.Text.Trim(),
                sCityName = tbCityName.Text.Trim(),
                sTel1 = tbTel1.Text.Trim(),
                sTel2 = tbTel2.Text.Trim(),
                sFax = tbFax.Text.Trim()
            };
            foreach (DataGridViewRow row in dgvSubItems.Rows)
            {
                if (row.IsNewRow) continue;
                // Convert.ToString gives "" for an empty cell (null), so Trim does not throw.
                string sName = Convert.ToString(row.Cells["sName"].Value).Trim();
                int iQty;
                // Only rows with a name and a whole quantity above zero count. "Double", "3" is
                // kept, while "Suite", "0" and "Suite", "two" are dropped without a message.
                if (sName.Length == 0 || !int.TryParse(Convert.ToString(row.Cells["iQty"].Value), out iQty) || iQty <= 0) continue;
                ItemInfo1.SubItemsList.Add(new SubItemInfo { sName = sName, iQty = iQty });
            }
            // This is true only when at least one grid row passed the check above.
            bRoomsInserted = ItemInfo1.SubItemsList.Count > 0;
            bNeedOpenActivitiesSettings = chkActivities.Checked;
            DialogResult = DialogResult.OK;
        }
    }
}
