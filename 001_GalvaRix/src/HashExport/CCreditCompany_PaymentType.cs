/*
 * Turns a day-range text such as "1-2:30~3:40" into rules and uses them to move a value date to a
 * pay day. The constructor parses the text once into a list, and GetdtValue takes the first rule
 * whose range holds the date's day.
 */
using System;using System.Collections.Generic;using System.Linq;using System.Text;using System.Threading.Tasks;

namespace GalvaRix.HashExport
{
    public class CCreditCompany_PaymentType
    {
        List<CCreditCompany_PaymentTypeLine> lst=new List<CCreditCompany_PaymentTypeLine>();
        public CCreditCompany_PaymentType(string sCreditCompany_PaymentFormat)
        {
            FromString(sCreditCompany_PaymentFormat);
        }
        /// <summary>
        /// Entries are split on '~', each written as "start-end:payday" or "day:payday". Text of
        /// two characters or fewer gives no rules, and a parse error stops parsing but keeps the
        /// entries already added.
        /// </summary>
        private void FromString(string sValue)
        {
            lst.Clear();
            //1-2:30~3:40
            try
            {
                string[] tt = sValue.Split(Convert.ToChar("~"));
                if (sValue.Length > 2)
                {
                    foreach (string s in tt)
                    {
                        string[] ss = s.Split(Convert.ToChar(":"));
                        string[] ss1 = ss[0].Split(Convert.ToChar("-"));
                        CCreditCompany_PaymentTypeLine ll = new CCreditCompany_PaymentTypeLine();
                        ll.iDayStart = Convert.ToInt32(ss1[0]);
                        ll.iDayEnd = ss1.Length > 1 ? Convert.ToInt32(ss1[1]) : ll.iDayStart;
                        ll.iPayDay = Convert.ToInt32(ss[1]);
                        lst.Add(ll);
                    }
                }
            }
            catch { }
        }
        public DateTime GetdtValue(DateTime dtValue)
        {
            int iPaydayFound = 0;
            DateTime dtPayDate = dtValue;
            foreach (CCreditCompany_PaymentTypeLine ll in lst)
            {
                if (iPaydayFound == 0)
                {
                    if (ll.iDayStart <= dtValue.Day && dtValue.Day <= ll.iDayEnd)
                    {
                        //Line of day match
                        iPaydayFound = ll.iPayDay;//We found the day in which we want to pay
                    }
                }
            }
            

            // On a match the result is the pay day of the next month, capped at that month's last
            // day, with the time dropped. For example, Jan 25 with "21-31:31" gives Feb 28, or Feb
            // 29 in a leap year. With no match, or a pay day of zero or less, the input is
            // returned unchanged.
            if (iPaydayFound > 0)
            {
                dtPayDate = new DateTime(dtValue.Year, dtValue.Month, 1).AddMonths(1);
                dtPayDate = dtPayDate.AddDays(Math.Min(iPaydayFound, DateTime.DaysInMonth(dtPayDate.Year, dtPayDate.Month)) - 1);
            }
            return dtPayDate;

        }
    }
    public class CCreditCompany_PaymentTypeLine
    {
        // Day range From-To:PayDay 
        public int iDayStart;
        public int iDayEnd;
        public int iPayDay;
    }
}
