/*
 * Formats a date as zero-padded month, day and year joined by the culture's date separator, using
 * a slash when the culture uses a space.
 */
using System;
using System.Globalization;

namespace EldeTro
{
    public static class CMyDate
    {
        public static string Format(DateTime dtDate)
        {
            try
            {
                string sDateSeparator = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.DateSeparator;
                if (sDateSeparator == " ")
                {
                    sDateSeparator = "/";
                }
                string sDay = dtDate.Day.ToString();
                string sMonth = dtDate.Month.ToString();
                string sYear = dtDate.Year.ToString();
                if (sDay.Length < 2)
                {
                    sDay = "0" + sDay;
                }
                if (sMonth.Length < 2)
                {
                    sMonth = "0" + sMonth;
                }
                // Month 3, day 5 gives "03/05/" followed by the year when the separator is a
                // slash.
                return sMonth + sDateSeparator + sDay + sDateSeparator + sYear;
            }
            catch (Exception e)
            {
                // On any failure, logs under this label and falls back to the culture's short
                // date.
                CLogger.LogErr("Toddmmyy", e);
            }
            return dtDate.ToShortDateString();
        }
    }
}
