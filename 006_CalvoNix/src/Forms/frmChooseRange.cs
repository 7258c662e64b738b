/*
 * Lets the user choose either a month and year or a start and end date. The read-only properties
 * turn the chosen mode into a period that runs from dtStart up to, but not including, dtEnd. The
 * bOneDateOnly setter switches the form to range mode with only the start picker, so dtEnd becomes
 * the day after that date. The properties read the controls live, so they are meaningful after the
 * dialog closes with OK.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using EldeTro;
using EZdb;
using EZMisc;

namespace CalvoNix
{
    /// <summary>
    /// Chooses the period of a report: a whole month (iYear, iMonth, sMonth) or a date range; with
    /// bOneDateOnly a single day. dtEnd is the day after the period (exclusive).
    /// </summary>
    public class frmChooseRange : Form
    {
        private RadioButton rbMonth, rbRange;
        private ComboBox ddlMonth;
        private NumericUpDown nudYear;
        private DateTimePicker dtpStart, dtpEnd;

        public frmChooseRange(CInfoToken a_Token, CMdb a_mdb)
        {
            rbMonth = new RadioButton { Text = a_mdb.Translate("Month", a_Token.eLang), Location = new Point(10, 10), AutoSize = true, Checked = true };
            ddlMonth = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(30, 34), Width = 130 };
            // Month names follow the current culture. Item 0 is the first month, which is why
            // iMonth adds 1.
            for (int m = 1; m <= 12; m++) ddlMonth.Items.Add(CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(m));
            // The month starts at today's month and the year at today's year.
            ddlMonth.SelectedIndex = DateTime.Today.Month - 1;
            nudYear = new NumericUpDown { Minimum = 2000, Maximum = 2100, Value = DateTime.Today.Year, Location = new Point(170, 34), Width = 70 };
            rbRange = new RadioButton { Text = a_mdb.Translate("Dates", a_Token.eLang), Location = new Point(10, 66), AutoSize = true };
            dtpStart = new DateTimePicker { Format = DateTimePickerFormat.Short, Location = new Point(30, 90), Width = 105, Value = DateTime.Today };
            dtpEnd = new DateTimePicker { Format = DateTimePickerFormat.Short, Location = new Point(140, 90), Width = 105, Value = DateTime.Today };
            Button btOK = new Button { Text = a_Token.sTranslation_OK, DialogResult = DialogResult.OK, Location = new Point(10, 126) };
            Button btCancel = new Button { Text = a_Token.sTranslation_Cancel, DialogResult = DialogResult.Cancel, Location = new Point(100, 126) };
            Controls.AddRange(new Control[] { rbMonth, ddlMonth, nudYear, rbRange, dtpStart, dtpEnd, btOK, btCancel });
            AcceptButton = btOK;
            CancelButton = btCancel;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;
            ClientSize = new Size(255, 160);
        }

        public bool bOneDateOnly
        {
            set
            {
                rbRange.Checked = value;
                // In one-date mode the month controls are disabled and the end picker is hidden.
                // dtEnd then falls back to the start date.
                rbMonth.Enabled = ddlMonth.Enabled = nudYear.Enabled = dtpEnd.Visible = !value;
            }
        }
        private bool bMonth { get { return rbMonth.Checked; } }
        /// <summary>
        /// In range mode iYear and iMonth return 0, and sMonth returns null, so callers must check
        /// the mode first.
        /// </summary>
        public int iYear { get { return bMonth ? (int)nudYear.Value : 0; } }
        public int iMonth { get { return bMonth ? ddlMonth.SelectedIndex + 1 : 0; } }
        public string sMonth { get { return bMonth ? ddlMonth.Text : null; } }
        /// <summary>
        /// In month mode the start is the first of the chosen month; in range mode it is the picked
        /// date without its time.
        /// </summary>
        public DateTime dtStart { get { return bMonth ? new DateTime(iYear, iMonth, 1) : dtpStart.Value.Date; } }
        public DateTime dtEnd
        {
            get
            {
                // Example: March 2024 gives dtStart = 1 March and dtEnd = 1 April.
                if (bMonth) return dtStart.AddMonths(1);
                // The chosen last day is included by moving one day past it. Range 5–7 May gives 8
                // May, and a single date of 5 May gives 6 May.
                return (dtpEnd.Visible ? dtpEnd.Value.Date : dtpStart.Value.Date).AddDays(1);
            }
        }
    }
}
