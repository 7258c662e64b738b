/*
 * Shows a small time-of-day picker at the given screen point. Whatever is set through dt is what
 * the picker starts from. dt reads the value back, rounded to the nearest half hour when
 * bRoundHour_30 was set.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using EZdb;
using EZMisc;

namespace CalvoNix
{
    /// <summary>
    /// Picks a time of day, shown at x, y; OK returns it in dt (date part kept). With bRoundHour_30 the
    /// minutes go in steps of 30.
    /// </summary>
    public class DlgTime2 : Form
    {
        private DateTimePicker dtpTime;
        private bool _bRoundHour_30 = false;

        public DlgTime2(CInfoToken a_Token, CMdb a_mdb, int x, int y)
        {
            dtpTime = new DateTimePicker { Format = DateTimePickerFormat.Custom, CustomFormat = "HH:mm", ShowUpDown = true, Location = new Point(10, 10), Width = 100 };
            Button btOK = new Button { Text = a_mdb.Translate("OK", a_Token.eLang), DialogResult = DialogResult.OK, Location = new Point(120, 8) };
            Controls.AddRange(new Control[] { dtpTime, btOK });
            AcceptButton = btOK;
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            StartPosition = FormStartPosition.Manual;
            Location = new Point(x, y);
            ClientSize = new Size(205, 42);
        }

        public bool bRoundHour_30 { set { _bRoundHour_30 = value; } }

        public DateTime dt
        {
            get
            {
                DateTime d = dtpTime.Value;
                // The time is rebuilt from the date, hour and minute, so seconds are dropped. For
                // example, 10:14 gives 10:00, 10:20 gives 10:30 and 10:50 gives 11:00, while 23:50
                // rolls over to midnight of the next day.
                if (_bRoundHour_30) d = d.Date.AddHours(d.Hour).AddMinutes(d.Minute < 15 ? 0 : d.Minute < 45 ? 30 : 60);
                return d;
            }
            set { dtpTime.Value = value; }
        }
    }
}
