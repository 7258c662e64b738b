/*
 * Keeps a date both as a DateTime and as a display string. SetDate(string) parses text either
 * through Convert.ToDateTime or by splitting it on a separator, with 2000-01-01 as the base and
 * fallback. SetDate(DateTime) drops the time and rebuilds the string as month, day, year.
 * SetFirstDayOfMonth, AddMonths and AddDays call SetDate(DateTime), so both forms stay in step,
 * while SetSunday and SetMonday change only the DateTime.
 */
using System;
using System.Globalization;

namespace EldeTro
{
    public class CDateTime
    {
        private string m_sDate;
        private DateTime m_dtDate;

        public string sDate { get { return m_sDate; } }

        public void SetDate(string sDate)
        {
            // 2000-01-01 also works as the "not parsed yet" marker: the manual parse below runs
            // whenever dtDate still equals it.
            DateTime dtDate = Convert.ToDateTime("2000-01-01");
            string sDateSeparator = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.DateSeparator;
            // The direct Convert.ToDateTime route is tried only when the culture separates dates
            // with a space and the text contains no slash.
            if (sDateSeparator == " " && sDate.IndexOf(Convert.ToChar("/")) == -1)
            {
                try
                {
                    dtDate = Convert.ToDateTime(sDate);
                    this.SetDate(dtDate);
                    m_dtDate = dtDate;
                }
                catch { }
            }
            if (dtDate == Convert.ToDateTime("2000-01-01"))
            {
                if (sDate == null)
                {
                    sDate = "01/01/2000";
                }
                // On this path m_sDate keeps the raw input text rather than a reformatted one.
                m_sDate = sDate;
                m_dtDate = Convert.ToDateTime("01/01/2000");
                try
                {
                    // A slash in the text overrides the culture's separator.
                    if (sDate.IndexOf(Convert.ToChar("/")) > -1)
                    {
                        sDateSeparator = "/";
                    }
                    string[] saDate = sDate.Split(new Char[] { Convert.ToChar(sDateSeparator) });

                    // A four-character first part means year, month, day; otherwise the order is
                    // month, day, year. Each part is added to the base, so month 3 and day 5
                    // become AddMonths(2) and AddDays(4).
                    if (saDate[0].Length == 4)
                    {
                        m_dtDate = m_dtDate.AddYears(Convert.ToInt32(saDate[0]) - 2000);
                        m_dtDate = m_dtDate.AddMonths(Convert.ToInt32(saDate[1]) - 1);
                        m_dtDate = m_dtDate.AddDays(Convert.ToInt32(saDate[2]) - 1);
                    }
                    else
                    {
                        m_dtDate = m_dtDate.AddYears(Convert.ToInt32(saDate[2]) - 2000);
                        m_dtDate = m_dtDate.AddMonths(Convert.ToInt32(saDate[0]) - 1);
                        m_dtDate = m_dtDate.AddDays(Convert.ToInt32(saDate[1]) - 1);
                    }
                }
                catch (Exception) { m_dtDate = Convert.ToDateTime("01/01/2000"); }
            }
        }
        public void SetDate(DateTime dtDate)
        {
            // Round-trips through the short date string to drop the time part.
            this.m_dtDate = Convert.ToDateTime(dtDate.ToShortDateString());
            string strDate = m_dtDate.Day.ToString();
            string strMonth = m_dtDate.Month.ToString();
            if (strDate.Length == 1)
            {
                strDate = "0" + strDate;
            }
            if (strMonth.Length == 1)
            {
                strMonth = "0" + strMonth;
            }
            // The output is always zero-padded month, day, year: month 3, day 5 gives "03/05/"
            // followed by the year when the separator is a slash. A space separator is replaced by
            // a slash.
            string strDateSeparator = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.DateSeparator;
            if (strDateSeparator == " ")
            {
                strDateSeparator = "/";
            }
            m_sDate = strMonth + strDateSeparator + strDate + strDateSeparator + m_dtDate.Year.ToString();
        }

        public System.DateTime dtDate
        {
            get { return m_dtDate; }
        }

        public void SetFirstDayOfMonth()
        {
            // Day 17 steps back 16 days to day 1; the call goes through SetDate, so sDate is
            // refreshed.
            SetDate(m_dtDate.AddDays(-1 * m_dtDate.Day + 1));
        }

        public void SetSunday()
        {
            // DayOfWeek counts Sunday as 0, so a Wednesday (3) steps back 3 days. sDate is not
            // rebuilt here.
            m_dtDate = m_dtDate.AddDays(-1 * Convert.ToInt32(m_dtDate.DayOfWeek));
        }
        public void SetMonday()
        {
            DateTime dtMonday = m_dtDate;
            // Steps back DayOfWeek minus 1 days, so a Wednesday (3) goes back 2. A Sunday (0)
            // gives -1 and moves one day forward. As in SetSunday, sDate is not rebuilt.
            dtMonday = dtMonday.AddDays(-1 * (Convert.ToInt32(m_dtDate.DayOfWeek) - 1));
            // That forward move is undone here by stepping back a week, so Sunday maps to the
            // Monday before it, whichever month that falls in.
            if (dtMonday > m_dtDate)
            {
                dtMonday = dtMonday.AddDays(-7);
            }
            m_dtDate = dtMonday;
        }
        public void AddMonths(int iMonth)
        {
            m_dtDate = m_dtDate.AddMonths(iMonth);
            SetDate(m_dtDate);
        }
        public void AddDays(int iDays)
        {
            m_dtDate = m_dtDate.AddDays(iDays);
            SetDate(m_dtDate);
        }


    }
}
