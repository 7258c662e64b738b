/*
 * Builds the room board filter dialog in code and fills the category list from the item's
 * tblStatus rows. The list items keep the same order as the rows of _dtCategories. After OK, the
 * caller reads the read-only properties, which turn the checkbox, pickers and checked items into
 * dates and a bit mask.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using EldeTro;
using EZdb;
using EZMisc;

namespace CalvoNix
{
    /// <summary>
    /// Filter of the room board: an arrival and departure date (rooms vacant between them) and room
    /// categories. The categories are the rows of tblStatus named "RoomCategories" (iStatusId = bit
    /// number of tblSIRoomsNames.iCategories). OK returns dtStart/dtEnd (dtStart stays at its minimum when
    /// the dates are not asked for) and iCategories, the mask of the checked categories.
    /// </summary>
    public class DialogFilter : Form
    {
        private CheckBox chkDates;
        private DateTimePicker dtpStart, dtpEnd;
        private CheckedListBox lstCategories;
        /// <summary>
        /// Holds the category rows in the same order as the list items, so a checked list index i
        /// refers to row i here.
        /// </summary>
        private DataTable _dtCategories;

        public DialogFilter(CInfoToken a_Token, CMdb a_mdb)
        {
            chkDates = new CheckBox { Text = a_mdb.Translate("Vacancy", a_Token.eLang), Location = new Point(10, 10), AutoSize = true };
            dtpStart = new DateTimePicker { Format = DateTimePickerFormat.Short, Location = new Point(10, 36), Width = 120, Value = DateTime.Today };
            dtpEnd = new DateTimePicker { Format = DateTimePickerFormat.Short, Location = new Point(140, 36), Width = 120, Value = DateTime.Today.AddDays(1) };
            lstCategories = new CheckedListBox { Location = new Point(10, 70), Size = new Size(250, 120), CheckOnClick = true };
            // Takes only the categories of the session's item. They are ordered by iStatusId,
            // which is also the order the list shows them in.
            DataSet ds = a_mdb.Fill("select iStatusId, sDesc from tblStatus where iItemId = @iItemId and sTblName = 'RoomCategories' order by iStatusId",
                new EzSqlParam[] { new EzSqlParam(SqlDbType.SmallInt, a_Token.iItemId, "@iItemId") });
            // When Fill returns null, an empty table is used instead: the list stays empty and
            // iCategories returns 0.
            _dtCategories = ds == null ? new DataTable() : ds.Tables[0];
            foreach (DataRow r in _dtCategories.Rows) lstCategories.Items.Add(r["sDesc"].ToString());
            // Setting DialogResult on both buttons makes each one close the dialog with that
            // result, so no click handlers are needed.
            Button btOK = new Button { Text = a_Token.sTranslation_OK, DialogResult = DialogResult.OK, Location = new Point(10, 200) };
            Button btCancel = new Button { Text = a_Token.sTranslation_Cancel, DialogResult = DialogResult.Cancel, Location = new Point(100, 200) };
            Controls.AddRange(new Control[] { chkDates, dtpStart, dtpEnd, lstCategories, btOK, btCancel });
            AcceptButton = btOK;
            CancelButton = btCancel;
            Text = a_mdb.Translate("Filter", a_Token.eLang);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;
            ClientSize = new Size(272, 236);
        }

        /// <summary>
        /// dtEnd does not look at chkDates, so callers test dtStart against DateTime.MinValue to
        /// know whether a date range was asked for.
        /// </summary>
        public DateTime dtStart { get { return chkDates.Checked ? dtpStart.Value.Date : DateTime.MinValue; } }
        public DateTime dtEnd { get { return dtpEnd.Value.Date; } }
        public int iCategories
        {
            get
            {
                int iMask = 0;
                // Each checked category sets the bit numbered by its iStatusId. For example,
                // checked rows with iStatusId 2 and 5 give 4 | 32 = 36.
                foreach (int i in lstCategories.CheckedIndices) iMask |= 1 << Convert.ToInt32(_dtCategories.Rows[i]["iStatusId"]);
                return iMask;
            }
        }
    }
}
