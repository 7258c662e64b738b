/*
 * Builds the month grid XML for the item calendar. xmlCalendar first pads the first week with days
 * before the 1st and then adds one cell for each row of ds. AppendCalendarDay opens and closes the
 * week elements from a running 1-based cell index that both methods share. A week opens at cells
 * 1, 8, 15 and so on and closes at 7, 14 and so on, and xmlCalendar closes a partial last week
 * itself.
 */
using System;
using System.Data;
using System.Text;
using EldeTro;
using EZdb;

namespace GarbeZa
{
    public partial class CData
    {
        /// <summary>
        /// The month grid of the item calendar (for ItemCalendar.xsl) from CMdb.dsItemCalendar:
        /// weeks of DayWeek cells from the week start before the 1st, each day of the month with its
        /// free rooms (iVacancy) and holiday; the same XML CItemCal makes from the in-memory list.
        /// </summary>
        public static string xmlCalendar(CMdb _mdb, bool bHeadOffice, DataSet ds, DateTime dtDate, int iFirstDayOfWeek, eLang_t eLang)
        {
            DateTime dtMonthFirstDay = new DateTime(dtDate.Year, dtDate.Month, 1);
            CDateTime cdt = new CDateTime();
            cdt.SetDate(dtMonthFirstDay);
            // An iFirstDayOfWeek of 1 starts weeks on Sunday, and any other value starts them on
            // Monday. cdt.dtDate is where the padding loop below starts counting.
            if (iFirstDayOfWeek == 1)
                cdt.SetSunday();
            else
                cdt.SetMonday();

            StringBuilder sb = new StringBuilder();
            sb.Append("<root>");
            // The direction flag is 0 for Hebrew and 1 for every other language.
            sb.Append("<dir>").Append(eLang == eLang_t.Heb ? "0" : "1").Append("</dir>");
            sb.Append("<iLang>").Append(((int)eLang).ToString()).Append("</iLang>");
            sb.Append("<dtDate>").Append(dtDate.ToShortDateString()).Append("</dtDate>");
            sb.Append("<iMonth>").Append(dtDate.Month.ToString()).Append("</iMonth>");
            sb.Append("<iYear>").Append(dtDate.Year.ToString()).Append("</iYear>");
            sb.Append("<iFirstDayOfWeek>").Append(iFirstDayOfWeek.ToString()).Append("</iFirstDayOfWeek>");

            // The index counts the padding cells and the month's days together. For example, when
            // the 1st is a Wednesday and weeks start on Sunday, the padding takes cells 1 to 3 and
            // the 1st becomes cell 4.
            int iIdx = 0;
            // The days of the previous month that fill the first week carry no vacancy.
            for (DateTime dt = cdt.dtDate; dt < dtMonthFirstDay; dt = dt.AddDays(1))
                AppendCalendarDay(sb, ++iIdx, dt, "0", "0", "", eLang);
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                // Cells follow the row order of ds, and each cell uses its row's own dtDate.
                DateTime dt = Convert.ToDateTime(dr["dtDate"]);
                // A day with no holiday gets an empty name, which sets bHoliday to 0.
                string sHoliday = _mdb.HolidayName(bHeadOffice, 0, dt) ?? "";
                AppendCalendarDay(sb, ++iIdx, dt, dr["iFree"].ToString(), dt.Day.ToString(), sHoliday, eLang);
            }
            // With 3 padding cells and 30 days there are 33 cells, and 33 % 7 = 5 leaves the last
            // week open, so it is closed here. A total of 35 cells would already have been closed
            // by AppendCalendarDay.
            if (iIdx % 7 != 0)
                sb.Append("</week>");
            sb.Append("</root>");
            return sb.ToString();
        }

        private static void AppendCalendarDay(StringBuilder sb, int iIdx, DateTime dt, string sVacancy, string sDayMonth, string sHoliday, eLang_t eLang)
        {
            // A cell whose index is one past a multiple of 7 starts a new week.
            if (iIdx % 7 == 1)
                sb.Append("<week>");
            sb.Append("<DayWeek>");
            sb.Append("<dtShort>").Append(dt.ToShortDateString()).Append("</dtShort>");
            sb.Append("<dtMDY>").Append(dt.ToString("MM/dd/yyyy")).Append("</dtMDY>");
            sb.Append("<dtDMY>").Append(dt.ToString("dd/MM/yyyy")).Append("</dtDMY>");
            sb.Append("<iVacancy>").Append(sVacancy).Append("</iVacancy>");
            sb.Append("<iDayMonth>").Append(sDayMonth).Append("</iDayMonth>");
            sb.Append("<bHoliday>").Append(sHoliday.Length > 0 ? "1" : "0").Append("</bHoliday>");
            // The holiday name is escaped, and bHoliday is derived from whether that name is
            // empty.
            sb.Append("<sHoliday>").Append(System.Security.SecurityElement.Escape(sHoliday)).Append("</sHoliday>");
            sb.Append("<iLang>").Append(((int)eLang).ToString()).Append("</iLang>");
            sb.Append("</DayWeek>");
            if (iIdx % 7 == 0)
                sb.Append("</week>");
        }
    }
}
