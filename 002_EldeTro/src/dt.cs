/*
 * Returns the current local time to whole seconds, rebuilt by parsing year-month-day text; any
 * parse failure returns DateTime.Now unchanged.
 */
using System;

namespace EldeTro
{
	public static class dt
	{
		public static DateTime Now()
		{
			DateTime dtRet;
			try
			{
				DateTime dtTmp = Convert.ToDateTime(DateTime.Now.Year.ToString() + "-" + DateTime.Now.Month.ToString() + "-" + DateTime.Now.Day.ToString() + " " + DateTime.Now.ToLongTimeString());
				// If the current culture read the text as year-day-month, the day differs, so the
				// text is rebuilt with day and month swapped.
				if (DateTime.Now.Day != dtTmp.Day)
				{
					dtTmp = Convert.ToDateTime(DateTime.Now.Year.ToString() + "-" + DateTime.Now.Day.ToString() + "-" + DateTime.Now.Month.ToString() + " " + DateTime.Now.ToLongTimeString());
				}
				dtRet = dtTmp;
			}
			catch
			{
				dtRet = DateTime.Now;
			}
			return dtRet;
		}
	}
}
