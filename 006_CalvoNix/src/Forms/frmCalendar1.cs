using System;
using System.Drawing;
using System.Windows.Forms;
using EldeTro;
using EZdb;
using EZMisc;

namespace CalvoNix
{
    /// <summary>
    /// Picks one date, shown at x, y. A click on a date closes it with OK and the date in dt; MinDt is the
    /// earliest date offered.
    /// </summary>
    public class frmCalendar1 : Form
    {
        private MonthCalendar calendar1;

        public frmCalendar1(CInfoToken a_Token, CMdb a_mdb, int x, int y)
        {
            calendar1 = new MonthCalendar { MaxSelectionCount = 1, Dock = DockStyle.Fill };
            calendar1.DateSelected += (s, e) => DialogResult = DialogResult.OK;
            Controls.Add(calendar1);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            Text = a_mdb.Translate("Date", a_Token.eLang);
            StartPosition = FormStartPosition.Manual;
            Location = new Point(x, y);
            ClientSize = calendar1.SingleMonthSize;
            if (a_Token.eLang == eLang_t.Heb)
            {
                RightToLeft = RightToLeft.Yes;
                RightToLeftLayout = true;
            }
        }

        public DateTime dt { get { return calendar1.SelectionStart.Date; } set { calendar1.SetDate(value); } }
        public DateTime MinDt { set { calendar1.MinDate = value; } }
    }
}
