/*
 * A modal dialog through which the caller chooses which rooms a rooming list covers: the caller
 * sets dtDate to show the date, shows the dialog, and after OK reads iFilter and iFilterOrderId,
 * both computed from the controls at the moment they are read.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using EldeTro;

namespace MidaLia
{
    /// <summary>
    /// Asks which rooms the rooming list of dtDate prints (CalendarRooms "btRoomingList"): all the
    /// rooms (iFilter 0), the occupied rooms (1), or the rooms of one order (2, iFilterOrderId).
    /// </summary>
    public class RoomingListPringDlg : Form
    {
        private RadioButton rbAll, rbOccupied, rbOrder;
        private TextBox tbOrderId;
        private Label lblDate;
        private DateTime _dtDate = DateTime.Today;

        public RoomingListPringDlg(CSettings a_Settings)
        {
            EZdb.CMdb mdb = a_Settings.mdb;
            eLang_t eLang = a_Settings.Token.eLang;
            lblDate = new Label { Location = new Point(10, 10), AutoSize = true };
            rbAll = new RadioButton { Text = mdb.Translate("All rooms", eLang), Location = new Point(10, 36), AutoSize = true, Checked = true };
            rbOccupied = new RadioButton { Text = mdb.Translate("Occupied rooms", eLang), Location = new Point(10, 62), AutoSize = true };
            rbOrder = new RadioButton { Text = mdb.Translate("Reservation", eLang), Location = new Point(10, 88), AutoSize = true };
            tbOrderId = new TextBox { Location = new Point(140, 86), Width = 100 };
            // Typing an order number selects the order option, so the filter matches what was
            // written.
            tbOrderId.TextChanged += (s, e) => rbOrder.Checked = true;
            // Buttons with a DialogResult close the dialog with that result; AcceptButton and
            // CancelButton below tie them to Enter and Escape.
            Button btOK = new Button { Text = a_Settings.Token.sTranslation_OK, DialogResult = DialogResult.OK, Location = new Point(10, 124) };
            Button btCancel = new Button { Text = a_Settings.Token.sTranslation_Cancel, DialogResult = DialogResult.Cancel, Location = new Point(100, 124) };
            Controls.AddRange(new Control[] { lblDate, rbAll, rbOccupied, rbOrder, tbOrderId, btOK, btCancel });
            AcceptButton = btOK;
            CancelButton = btCancel;
            Text = mdb.Translate("Rooming list", eLang);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(260, 160);
            // Hebrew mirrors the whole layout.
            if (eLang == eLang_t.Heb)
            {
                RightToLeft = RightToLeft.Yes;
                RightToLeftLayout = true;
            }
        }

        public DateTime dtDate
        {
            get { return _dtDate; }
            // The label is filled only by this setter, so it stays blank until the caller sets a
            // date.
            set { _dtDate = value; lblDate.Text = value.ToShortDateString(); }
        }

        /// <summary>0 all rooms, 1 occupied rooms, 2 the rooms of iFilterOrderId.</summary>
        public int iFilter
        {
            // The three options share one container, so at most one is checked; the order option
            // is tested first.
            get { return rbOrder.Checked ? 2 : rbOccupied.Checked ? 1 : 0; }
        }

        /// <summary>The order asked for (0 when none was written).</summary>
        public int iFilterOrderId
        {
            get
            {
                int i;
                // Text that is empty or not a whole number gives 0, e.g. " 42 " gives 42 and "42a"
                // gives 0.
                return int.TryParse(tbOrderId.Text.Trim(), out i) ? i : 0;
            }
        }
    }
}
