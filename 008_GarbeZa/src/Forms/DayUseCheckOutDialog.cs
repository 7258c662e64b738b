/*
 * A modal dialog for a day-use check-out: two date-time pickers and a price box sit in a
 * two-column table above OK and Cancel buttons. A change to either picker reprices from iItemId
 * and iSubItemId, which the caller must set before assigning the times; the price stays editable,
 * and a price set after the times is kept until a time changes again.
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
    /// Checks a day-use guest out: the check-in and check-out times and the price, which follows the
    /// day-use price list (CCalcSIFullPrice.CalcSIFullPrice_DayUse) when a time changes and may be edited.
    /// OK accepts; the caller reads dtCheckIn, dtCheckOut and cNewPrice.
    /// </summary>
    public class DayUseCheckOutDialog : Form
    {
        private CInfoToken _Token;
        private CMdb _mdb;
        private DateTimePicker dtpCheckIn, dtpCheckOut;
        private NumericUpDown nudPrice;

        /// <summary>
        /// RecalcPrice looks this item up in the token and does nothing while it is unknown.
        /// </summary>
        public short iItemId;
        public int iSubItemId;

        public DayUseCheckOutDialog(CInfoToken a_Token, CMdb a_mdb)
        {
            _Token = a_Token;
            _mdb = a_mdb;
            // With two columns, each label and its control share a row.
            TableLayoutPanel tbl = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, Padding = new Padding(8) };
            dtpCheckIn = new DateTimePicker { Format = DateTimePickerFormat.Custom, CustomFormat = "dd/MM/yyyy HH:mm", Width = 160 };
            dtpCheckOut = new DateTimePicker { Format = DateTimePickerFormat.Custom, CustomFormat = "dd/MM/yyyy HH:mm", Width = 160 };
            // The minimum stays at the default 0, so the price ranges from 0 to 1,000,000 with two
            // decimals.
            nudPrice = new NumericUpDown { Maximum = 1000000, DecimalPlaces = 2, Width = 120 };
            tbl.Controls.Add(new Label { Text = a_mdb.Translate("CheckIn", a_Token.eLang), AutoSize = true });
            tbl.Controls.Add(dtpCheckIn);
            tbl.Controls.Add(new Label { Text = a_mdb.Translate("CheckOut", a_Token.eLang), AutoSize = true });
            tbl.Controls.Add(dtpCheckOut);
            tbl.Controls.Add(new Label { Text = a_mdb.Translate("Price", a_Token.eLang), AutoSize = true });
            tbl.Controls.Add(nudPrice);
            // Assigning dtCheckIn or dtCheckOut in code also fires these handlers, so setting the
            // times reprices.
            dtpCheckIn.ValueChanged += (s, e) => RecalcPrice();
            dtpCheckOut.ValueChanged += (s, e) => RecalcPrice();
            FlowLayoutPanel pnl = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36 };
            // The buttons' DialogResult closes the dialog with no click handlers.
            Button btOK = new Button { Text = a_Token.sTranslation_OK, DialogResult = DialogResult.OK };
            Button btCancel = new Button { Text = a_Token.sTranslation_Cancel, DialogResult = DialogResult.Cancel };
            pnl.Controls.AddRange(new Control[] { btOK, btCancel });
            AcceptButton = btOK;
            CancelButton = btCancel;
            Controls.Add(tbl);
            Controls.Add(pnl);
            Text = a_mdb.Translate("CheckOut", a_Token.eLang);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(320, 150);
        }

        private void RecalcPrice()
        {
            CItem Item = _Token.GetItem(iItemId);
            // Needs a known item and a check-out strictly after check-in; otherwise the shown
            // price is kept.
            if (Item == null || dtpCheckOut.Value <= dtpCheckIn.Value) return;
            // The calculated price is capped at the box's maximum, because assigning a larger
            // Value would throw.
            nudPrice.Value = Math.Min(nudPrice.Maximum, CCalcSIFullPrice.CalcSIFullPrice_DayUse(_mdb, Item, iSubItemId, _Token.iCountryCurrency, dtpCheckIn.Value, dtpCheckOut.Value));
        }

        public DateTime dtCheckIn { get { return dtpCheckIn.Value; } set { dtpCheckIn.Value = value; } }
        public DateTime dtCheckOut { get { return dtpCheckOut.Value; } set { dtpCheckOut.Value = value; } }
        /// <summary>
        /// Clamps to the range 0 to Maximum, so a negative price is stored as 0 and a larger one as
        /// 1,000,000.
        /// </summary>
        public decimal cNewPrice { get { return nudPrice.Value; } set { nudPrice.Value = Math.Min(nudPrice.Maximum, Math.Max(0, value)); } }
    }
}
