/*
 * Independent static helpers for stay lengths, active-day periods, weekday labels, coupon numbers,
 * duration text and logo lookup. The logo methods make synchronous HEAD requests against URLs
 * built from sImagesUrl and return the first address that answers.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Web;
using QRCoder;

namespace EldeTro
{
	public static class CMisc
	{
	    /// <summary>
	    /// The base URL comes from configuration, with a built-in default. The formats below append
	    /// the item id directly, so it must end with a slash.
	    /// </summary>
	    private static readonly string sImagesUrl = System.Configuration.ConfigurationManager.AppSettings["Images.Url"] ?? "https://secure.example/Images/";
	    /// <summary>
	    /// Splits a stay of iNigths nights starting at dtStart into whole months plus leftover
	    /// days. For a start on the 10th of a 31-day month with 45 nights, the end is the 24th of
	    /// the next month, giving iMonth 1 and iDays 14.
	    /// </summary>
	    public static void SetiMonthiDays(DateTime dtStart, int iNigths, ref int iMonth, ref int iDays)
	    {
			iMonth = iDays = 0;;
			DateTime dtEnd = dtStart.AddDays(iNigths);
			DateTime dtTmpS = dtStart;

			iMonth = 0;
			DateTime dtTmpE = dtTmpS.AddMonths(1);
			// When the start is the last day of its month, each boundary is pushed to the last day
			// of the following month, so month-end stays count from month end to month end.
			if (dtTmpS.AddDays(1).Month != dtTmpS.Month) 
			{ while (dtTmpE.AddDays(1).Month == dtTmpE.Month) { dtTmpE = dtTmpE.AddDays(1); } }
			while (dtTmpE <= dtEnd)
			{
				iMonth += 1;
				dtTmpS = dtTmpE;
				dtTmpE = dtTmpS.AddMonths(1);
				if (dtStart.AddDays(1).Month != dtStart.Month) {
					if(dtTmpS.AddDays(1).Month != dtTmpS.Month) {
						while (dtTmpE.AddDays(1).Month == dtTmpE.Month) { dtTmpE = dtTmpE.AddDays(1); }
					}
				}
				// Re-anchors the next boundary to dtStart plus whole months, so clamping in a
				// short month does not carry over. A start on the 30th resumes on the 30th after
				// the month-end boundary of a short month.
				if (dtStart.AddMonths(iMonth) < dtTmpE)
				{
					dtTmpE = dtStart.AddMonths(iMonth + 1);
				}
			}
			// For a stay shorter than one boundary, dtTmpS is still dtStart, so iDays equals
			// iNigths.
			TimeSpan t = dtEnd - dtTmpS;
			iDays = t.Days;
	    }

		public static bool IsMeal(RalteRia.Data.Types.eExtraType_t eExtraType)
		{
			if (eExtraType == RalteRia.Data.Types.eExtraType_t.Dinner)
				return true;
			if (eExtraType == RalteRia.Data.Types.eExtraType_t.Lunch)
				return true;
			if (eExtraType == RalteRia.Data.Types.eExtraType_t.Breakfast)
				return true;
			if (eExtraType == RalteRia.Data.Types.eExtraType_t.OtherMeal)
				return true;
			return false;
		}

		/// <summary>
		/// Bit DayOfWeek+1 of iActiveDays marks an active weekday: Sunday is 2 and Saturday is 128,
		/// and bit 0 is unused. Active days from dtStart through dtEnd are merged into runs of
		/// consecutive days, with each run's start and end stored at the same index. Over two weeks
		/// beginning on a Sunday, a value of 6 yields two Sunday to Monday runs.
		/// </summary>
		public static void FillActiveDaysPeriods(DateTime dtStart, DateTime dtEnd, int iActiveDays, ref ArrayList lstActiveDaysDtStart, ref ArrayList lstActiveDaysDtEnd)
		{
			ArrayList lstActiveDays = new ArrayList();
			// The output lists are reused and cleared when the start list exists, and both are
			// created when it is null.
			if (lstActiveDaysDtStart == null)
			{
				lstActiveDaysDtStart = new ArrayList();
				lstActiveDaysDtEnd = new ArrayList();
			}
			else
			{
				lstActiveDaysDtStart.Clear();
				lstActiveDaysDtEnd.Clear();
			}
			for (DateTime dt = dtStart; dt <= dtEnd; dt = dt.AddDays(1))
			{

				if ((iActiveDays & Convert.ToInt32(Math.Pow(2, (double)(1+(int)dt.DayOfWeek)))) > 0)
				{
					lstActiveDays.Add(dt);
				}
			}
			DateTime dtCur;
			// This placeholder is always replaced at the first element before it is compared.
			DateTime dtLast = Convert.ToDateTime("2011-01-01");
			for (int i = 0; i < lstActiveDays.Count; i++)
			{
				dtCur = Convert.ToDateTime(lstActiveDays[i]);
				if (i == 0)
				{
					lstActiveDaysDtStart.Add(dtCur);
					lstActiveDaysDtEnd.Add(dtCur);
					dtLast = Convert.ToDateTime(lstActiveDays[i]);
				}
				else
				{
					dtCur = Convert.ToDateTime(lstActiveDays[i]);
					if ((dtLast.AddDays(1)) == dtCur)
					{
						lstActiveDaysDtEnd[lstActiveDaysDtEnd.Count - 1] = dtCur;
						dtLast = dtCur;
					}
					else
					{
						lstActiveDaysDtStart.Add(dtCur);
						lstActiveDaysDtEnd.Add(dtCur);
						dtLast = dtCur;
					}
				}
			}

		}

		/// <summary>
		/// Maps a DayOfWeek number from 0 to 6 to a one-letter Hebrew label for Heb, or a
		/// two-letter English label for any other language. Values outside that range give "0".
		/// </summary>
		public static string sDayOfWeek(int iWD, eLang_t eLang)
		{
			string sDayOfWeek = "";
			if (eLang == eLang_t.Heb)
			{

				if (iWD == (int)DayOfWeek.Sunday) sDayOfWeek = "א";
				else if (iWD == (int)DayOfWeek.Monday) sDayOfWeek = "ב";
				else if (iWD == (int)DayOfWeek.Tuesday) sDayOfWeek = "ג";
				else if (iWD == (int)DayOfWeek.Wednesday) sDayOfWeek = "ד";
				else if (iWD == (int)DayOfWeek.Thursday) sDayOfWeek = "ה";
				else if (iWD == (int)DayOfWeek.Friday) sDayOfWeek = "ו";
				else if (iWD == (int)DayOfWeek.Saturday) sDayOfWeek = "ש";
				else sDayOfWeek = "0";
			}
			else
			{
				if (iWD == (int)DayOfWeek.Sunday) sDayOfWeek = "Su";
				else if (iWD == (int)DayOfWeek.Monday) sDayOfWeek = "Mo";
				else if (iWD == (int)DayOfWeek.Tuesday) sDayOfWeek = "Tu";
				else if (iWD == (int)DayOfWeek.Wednesday) sDayOfWeek = "We";
				else if (iWD == (int)DayOfWeek.Thursday) sDayOfWeek = "Th";
				else if (iWD == (int)DayOfWeek.Friday) sDayOfWeek = "Fr";
				else if (iWD == (int)DayOfWeek.Saturday) sDayOfWeek = "Sa";
				else sDayOfWeek = "0";
			}
			return sDayOfWeek;
		}


		public static int iDays_from_year_2000(DateTime dt)
		{
			// Counts whole days from the fixed base date. Earlier dates give negative counts, and
			// partial days are truncated.
			return Convert.ToInt32((dt - Convert.ToDateTime("2000-01-01")).Days);
		}
		public static DateTime StartOfMonth(DateTime dt)
		{
			// The time of day is kept, and only the day moves back to the 1st.
			return (dt.AddDays((-1) * dt.Day + 1));
		}
		public static DateTime dtEnd_Cache_FirstTime()
		{
			// Returns the later of today plus 14 days and the last day of the current month. On
			// the 5th of a month that is the month's end; on the 25th it is 14 days ahead.
			DateTime d = DateTime.Today.AddDays(14);
			DateTime d2 = StartOfMonth(DateTime.Today);
			d2 = d2.AddMonths(1).AddDays(-1);
			if (d < d2)
				return d2;
			return d;
		}



    public static string CouponSaleNumber(short ItemId, eRefType_t2 Ref, int RefVal)
    {
        string sCouponNumber;
        // Concatenates the digit count of ItemId, ItemId, the numeric Ref and RefVal, then appends
        // the digit sum mod 10. For ItemId 123, Ref 2 and RefVal 45, this builds "3123245"; its
        // digits sum to 20, so the result is "31232450".
        sCouponNumber = String.Format("{0}{1}{2}{3}", ItemId.ToString().Length, ItemId, (byte)Ref, RefVal);
        long cs = long.Parse(sCouponNumber);
        long c = 0;
        //SUM(MOD(cs, 10)) 
        for (; cs > 0; cs /= 10)
        {
            c += cs % 10;
        }
        sCouponNumber = String.Format("{0}{1}", sCouponNumber, (c % 10));
        return sCouponNumber;
    }

    public static Tuple<short, eRefType_t2, int> CouponSaleSplit(string CouponNo)
    {
        int i = CouponNo.IndexOf("-");
        if (i >= 0)
        {
            // Anything from the first "-" onward is dropped before parsing.
            CouponNo = CouponNo.Substring(0, CouponNo.Length - (CouponNo.Length - i));
        }
        int _ItemIdLen = int.Parse(CouponNo.Substring(0, 1));
				short _ItemId = short.Parse(CouponNo.Substring(1, _ItemIdLen));
        eRefType_t2 _Ref = (eRefType_t2)byte.Parse(CouponNo.Substring(1 + _ItemIdLen, 1));
        // RefVal is everything between the one-digit Ref and the final check digit, which is
        // dropped without comparison. For "31232450" this reads ItemId 123, Ref 2 and RefVal 45.
        int _RefVal = int.Parse(CouponNo.Substring(1 + _ItemIdLen + 1, CouponNo.Length - (1 + _ItemIdLen + 1 + 1)));
        return (new Tuple<short, eRefType_t2, int>(_ItemId, _Ref, _RefVal));

    }

    public static bool InRange_RoundDates(DateTime dtDate, DateTime dtStart, DateTime dtEnd)
    {
        // Compares dates only, and both ends are inclusive.
        if ((dtStart.Date <= dtDate.Date) && (dtDate.Date <= dtEnd.Date))
        {
            return true;
        }
        return false;
    }
    /// <summary>
    /// Up to 90 minutes gives "N Minutes", whole hours give "H Hours", and anything else gives
    /// "H:MM". For example, 60 gives "60 Minutes", 95 gives "1:35" and 120 gives "2 Hours", with
    /// the words translated for _iLang.
    /// </summary>
    public static string DurationDesc(int iDuration, BCDBInterface _DBInterface, short _iLang)
		{
			String sRet;
			string sMin = _DBInterface.Translate("Minutes", _iLang);
			string sHour = _DBInterface.Translate("Hour", _iLang);
			string sHours = _DBInterface.Translate("Hours", _iLang);
			int a = iDuration;
			Int32 h = a / 60;
			string sh = h.ToString();
			int iMinutes = 0;
			int r = Math.DivRem(a, 60, out iMinutes);
			string sm = iMinutes.ToString();
			if (sm.Length == 1)
				sm = "0" + sm;
			if (iDuration <= 90)
				sRet = String.Format("{0} {1}", iDuration, sMin);
			else if (iMinutes == 0)
			{
				sRet = String.Format("{0} {1}", sh, sHours);
			}
			else
				sRet = String.Format("{0}:{1}", sh, sm);
			return (sRet);
		}

    public static string OnlineLogoPath(short iItemId)
    {
        short iItemBranchId=0;
        return(OnlineLogoPath(iItemId, iItemBranchId));
    }

    /// <summary>
    /// The branch logo is tried first when the branch id is positive, then the item-level logo. An
    /// empty string means neither was found.
    /// </summary>
    public static string OnlineLogoPath(short iItemId, short iItemBranchId)
    {
        string sFileName = "";

        if (iItemBranchId > 0)
        {
            sFileName = _OnlineLogoPath(iItemId, iItemBranchId);
        }

        if (String.IsNullOrEmpty(sFileName))
        {
            sFileName = _OnlineLogoPath(iItemId);
        }
        return (sFileName); 
    }

    static string _OnlineLogoPath(short iItemId, short iItemBranchId)
    {
        string sFile = "";
        try
        {
            // Logo.png is probed first and Logo.jpg only if that fails. Any exception from a
            // request counts as not found, and each response is closed in finally.
            string s = string.Format(sImagesUrl + "{0}/{1}//Logo.png", iItemId, iItemBranchId);
            HttpWebResponse res = null;
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(s);
            req.Method = "HEAD";
            bool bIsOk = false;
            try
            {
                res = (HttpWebResponse)req.GetResponse();
                bIsOk = true;
            }
            catch (Exception x)
            {
            }
            finally
            {
                if (res != null) { res.Close(); }
            }
            if (!bIsOk)
            {
                s = string.Format(sImagesUrl + "{0}/{1}//Logo.jpg", iItemId, iItemBranchId);
                req = (HttpWebRequest)WebRequest.Create(s);
                req.Method = "HEAD";
                try
                {
                    res = (HttpWebResponse)req.GetResponse();
                    bIsOk = true;
                }
                catch (Exception x)
                {
                }
                finally
                {
                    if (res != null) { res.Close(); }
                }
            }

           


            if (bIsOk)
            {
                sFile = s;
            }

        }
        catch
        {
        }
        return(sFile);
    }

    static string _OnlineLogoPath(short iItemId)
    {
        string sFile = "";
        try
        {
            // This is the same PNG then JPG probe without the branch segment in the path.
            string s = sImagesUrl + iItemId.ToString() + "/Logo.png";
            HttpWebResponse res = null;
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(s);
            req.Method = "HEAD";
            bool bIsOk = false;
            try
            {
                res = (HttpWebResponse)req.GetResponse();
                bIsOk = true;
            }
            catch (Exception x)
            {
            }
            finally
            {
                if (res != null) { res.Close(); }
            }
            if (!bIsOk)
            {
                s = sImagesUrl + iItemId.ToString() + "/Logo.jpg";
                req = (HttpWebRequest)WebRequest.Create(s);
                req.Method = "HEAD";
                try
                {
                    res = (HttpWebResponse)req.GetResponse();
                    bIsOk = true;
                }
                catch (Exception x)
                {
                }
                finally
                {
                    if (res != null) { res.Close(); }
                }
            }
            if (bIsOk)
            {
                sFile = s;
            }

        }
        catch
        {
        }
        return (sFile);
    }
  }
}
