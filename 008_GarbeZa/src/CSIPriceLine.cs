/*
 * Holds one price line for an item: midweek and weekend room rates, extra adult, child, infant,
 * single and one-night rates, and totals for common occupancies computed from them. Callers set
 * iCurrency and eBoardBase, then call LoadFromDB or LoadFromDB_PriceList. Each of these finds a
 * line id by item, sub-item and price level and passes it to LoadByLineId, which fills the fields
 * from one database row. The SQL texts come from the "ItemPrice" query, split on '~' and kept per
 * instance in _sSQLs after first use.
 */
using System;
using EldeTro;
namespace GarbeZa
{
	public class CSIPriceLine
	{
		public short iItemId;
		public int iSubItemId;
		public int iLineId;
		public short iPriceLevel;
		public short iCurrency;
		/// <summary>
		/// Both dates start at 2001-01-01, the same literal that LoadFromDB_PriceList searches for
		/// in the SQL text; Clear does not reset them.
		/// </summary>
		public DateTime dtStart = Convert.ToDateTime("2001-01-01");
		public DateTime dtEnd = Convert.ToDateTime("2001-01-01");
		public bool bActive = true;
		public eBoardBase_t eBoardBase = eBoardBase_t.RoomOnly;
		/// <summary>
		/// Takes the place of the enum value only when eBoardBase is SpecialBoard, and only in
		/// LoadFromDB_PriceList.
		/// </summary>
		public short iSpeciaBoardBase = Convert.ToInt16(eBoardBase_t.SpecialBoard);
		public string sSpeciaBoardBase = "";
		public decimal cWeekEnd;
		public decimal cMidWeek;
		public decimal cAddAdult;
		public decimal cAddAdult_Weekend;
		public decimal cChild;
		public decimal cChild_Weekend;
		public decimal cInfant;
		public decimal cOneNightMidWeek;
		public decimal cOneNightWeekend;
		public decimal cSingle_MidWeek;
		public decimal cSingle_MidWeek_OneNight;
		public decimal cSingle_WeekEnd;
		public decimal cSingle_WeekEnd_OneNight;
		public decimal cDailyRes_Single;
		public decimal cDailyRes;
		public decimal cMonthlyRate;
		public decimal cPersonRate;
		/// <summary>
		/// The occupancy totals below are computed on every read from the stored rates; for example
		/// cMidWeek 100, cAddAdult 30 and cChild 20 give a triple of 130 and a double with two
		/// children of 140.
		/// </summary>
		public decimal cDbl_MidWeek	{get{return cMidWeek;}}
		/// <summary>
		/// A zero single rate falls back to the double rate, so a single never prices at zero while
		/// cMidWeek is set.
		/// </summary>
		public decimal cSngl_MidWeek{get{return cSingle_MidWeek > 0 ? cSingle_MidWeek : cMidWeek;}}
		public decimal cTriple_MidWeek{get{return cMidWeek + cAddAdult;}}
		/// <summary>
		/// The fourth person costs cSecondExtraAdult_MidWeek when it is above zero, else a second
		/// cAddAdult: with 100 and 30 the total is 160, and with a second-adult rate of 25 it is
		/// 155.
		/// </summary>
		public decimal cQuatro_MidWeek{get{return cMidWeek + cAddAdult + (cSecondExtraAdult_MidWeek > 0? cSecondExtraAdult_MidWeek:cAddAdult);}}
		public decimal cDbl_1Child_MidWeek{get{return cMidWeek + cChild;}}
		public decimal cDbl_2Child_MidWeek{get{return cMidWeek + cChild*2;}}

		/// <summary>
		/// Weekend totals follow the same rules using the _Weekend extra rates and cWeekEnd.
		/// </summary>
		public decimal cDbl_WeekEnd{get{return cWeekEnd;}}
		public decimal cSngl_WeekEnd{get{return cSingle_WeekEnd > 0 ? cSingle_WeekEnd: cWeekEnd;}}
		public decimal cTriple_WeekEnd{get{return cWeekEnd + cAddAdult_Weekend;}}
		public decimal cQuatro_WeekEnd{get{return cWeekEnd + cAddAdult_Weekend + (cSecondExtraAdult_Weekend > 0? cSecondExtraAdult_Weekend:cAddAdult_Weekend);}}
		public decimal cDbl_1Child_WeekEnd{get{return cWeekEnd + cChild_Weekend;}}
		public decimal cDbl_2Child_WeekEnd{get{return cWeekEnd + cChild_Weekend*2;}}
		public short iAdultsIncInPrice;
		/// <summary>
		/// Filled from the cSaparateRoom_2Childs columns in LoadByLineId; when zero, the quad
		/// totals charge the ordinary extra-adult rate twice.
		/// </summary>
		public decimal cSecondExtraAdult_MidWeek;
		public decimal cSecondExtraAdult_Weekend;
		public decimal cSaparateRoom_3Childs;
		public decimal cSaparateRoom_3Childs_Weekend;
		public int iUpdateBy;
		public bool bHolidayPriceList;

		/// <summary>
		/// SQL pieces from the "ItemPrice" query; this class uses index 1 for the lookup by keys
		/// and indexes 0 and 7 for loading a row by line id.
		/// </summary>
		private string[] _sSQLs;

		/// <summary>
		/// Resets ids, level, currency, board base and every rate LoadByLineId fills; iItemId, the
		/// dates, bActive, bHolidayPriceList, the special board fields, cMonthlyRate, cPersonRate
		/// and iUpdateBy keep their values.
		/// </summary>
		public void Clear()
		{
			iLineId = iSubItemId = 0;
			iAdultsIncInPrice = 0;
			iCurrency = iPriceLevel = 0;
			eBoardBase = eBoardBase_t.RoomOnly;
			cSingle_MidWeek_OneNight = cSingle_WeekEnd_OneNight = cWeekEnd = cMidWeek = cAddAdult =  cChild = cInfant = 
				cOneNightMidWeek = cOneNightWeekend = cSingle_MidWeek = cSingle_WeekEnd = cDailyRes_Single = 
				cDailyRes = cAddAdult_Weekend = cChild_Weekend = 0;
			cSecondExtraAdult_MidWeek = cSecondExtraAdult_Weekend = 
				cSaparateRoom_3Childs = cSaparateRoom_3Childs_Weekend = 0;
		}

		/// <summary>
		/// Two lines count as equal when cMidWeek and cWeekEnd match; other rates are ignored, and
		/// the argument is cast directly, so it must be a CSIPriceLine.
		/// </summary>
		public override bool Equals(object PriceLine)
		{
			bool bRet = true;
			if(cMidWeek != ((CSIPriceLine)PriceLine).cMidWeek)
				bRet = false;
			if(bRet && cWeekEnd != ((CSIPriceLine)PriceLine).cWeekEnd)
				bRet = false;
			return bRet;
		}

		/// <summary>
		/// The lookup uses item, sub-item and level from the arguments and currency and board base
		/// from the current fields; a_dtDate does not enter the query.
		/// </summary>
		public void LoadFromDB(short	a_iItemId, int a_iSubItemId, short a_iPriceLevel, DateTime a_dtDate, 
			EZdb.CMdb _mdb, bool bGetPriceFromLowerLevelWhenNeed)
		{
			string sSQL;
			if(_sSQLs == null || _sSQLs.Length == 0)
			{
				sSQL = _mdb.SQLQuery("ItemPrice");
				_sSQLs = sSQL.Split(Convert.ToChar("~"));
			}
			// Only a positive id found by the queries below leads to a load at the end.
			int iLineId = 0;
			iItemId = a_iItemId;
			iSubItemId = a_iSubItemId;
			iPriceLevel = a_iPriceLevel;


			sSQL = _sSQLs[1];
			// Turning the selected column into a count makes the first query report how many lines
			// match, so the id query runs only when at least one exists.
			sSQL = sSQL.Replace("iLineId", "count(iLineId)");
			sSQL = sSQL.Replace("@iItemId", iItemId.ToString());
			sSQL = sSQL.Replace("@iSubItemId", iSubItemId.ToString());
			sSQL = sSQL.Replace("@iPriceLevel", iPriceLevel.ToString());
			sSQL = sSQL.Replace("@iCurrency", iCurrency.ToString());
			sSQL = sSQL.Replace("@iBoardBase", ((int)eBoardBase).ToString());
			int i = Convert.ToInt32(_mdb.ExecuteScaler(sSQL));
		
			if(i > 0)
			{
				sSQL = _sSQLs[1];
				sSQL = sSQL.Replace("@iItemId", iItemId.ToString());
				sSQL = sSQL.Replace("@iSubItemId", iSubItemId.ToString());
				sSQL = sSQL.Replace("@iPriceLevel", iPriceLevel.ToString());
				sSQL = sSQL.Replace("@iCurrency", iCurrency.ToString());
				sSQL = sSQL.Replace("@iBoardBase", ((int)eBoardBase).ToString());
				try
				{
					// A failing query or conversion counts as no line found, which lets the
					// fallback loop below run.
					iLineId = Convert.ToInt32(_mdb.ExecuteScaler(sSQL));
				}
				catch
				{
					iLineId = 0;
				}
			}

			// Walks down one price level at a time until a line is found or level 0 is tried;
			// asked for level 3 with a line only at level 1, it queries 2 and then 1. The field
			// iPriceLevel keeps the level last tried.
			while(bGetPriceFromLowerLevelWhenNeed && iLineId == 0 && iPriceLevel > 0)
			{
				iPriceLevel--;
				sSQL = _sSQLs[1];
				sSQL = sSQL.Replace("@iItemId", iItemId.ToString());
				sSQL = sSQL.Replace("@iSubItemId", iSubItemId.ToString());
				sSQL = sSQL.Replace("@iPriceLevel", iPriceLevel.ToString());
				sSQL = sSQL.Replace("@iPriceLevel", iPriceLevel.ToString());
				sSQL = sSQL.Replace("@iCurrency", iCurrency.ToString());
				sSQL = sSQL.Replace("@iBoardBase", ((int)eBoardBase).ToString());

				try
				{
					iLineId = Convert.ToInt32(_mdb.ExecuteScaler(sSQL));
				}
				catch
				{
					iLineId = 0;
				}

			}
			// When no level yields a line, nothing is loaded and the rates keep their earlier
			// values.
			if(iLineId > 0)
				LoadByLineId(iItemId, iLineId, _mdb, false);

		}
		/// <summary>
		/// Same lookup as LoadFromDB, but pinned to one price list by its exact start and end dates
		/// and without falling back to lower levels.
		/// </summary>
		public void LoadFromDB_PriceList(short	a_iItemId, int a_iSubItemId, short a_iPriceLevel, 
			DateTime a_dtStart, DateTime a_dtEnd, EZdb.CMdb _mdb)
		{

			string sSQL;
			if(_sSQLs == null || _sSQLs.Length == 0)
			{
				sSQL = _mdb.SQLQuery("ItemPrice");
				_sSQLs = sSQL.Split(Convert.ToChar("~"));
			}
			int iLineId = 0;
			iItemId = a_iItemId;
			iSubItemId = a_iSubItemId;
			iPriceLevel = a_iPriceLevel;
			
			// Special board lines are looked up by the stored iSpeciaBoardBase number; any other
			// board by the enum's numeric value.
			short iBoardBase = 0;
			if (eBoardBase == eBoardBase_t.SpecialBoard)
				iBoardBase = iSpeciaBoardBase;
			else 
				iBoardBase = Convert.ToInt16(((int)eBoardBase).ToString());


			sSQL = _sSQLs[1];
			sSQL = sSQL.Replace("iLineId", "count(iLineId)");
			sSQL = sSQL.Replace("@iItemId", iItemId.ToString());
			sSQL = sSQL.Replace("@iSubItemId", iSubItemId.ToString());
			sSQL = sSQL.Replace("@iPriceLevel", iPriceLevel.ToString());
			sSQL = sSQL.Replace("@iCurrency", iCurrency.ToString());
			sSQL = sSQL.Replace("@iBoardBase", iBoardBase.ToString());
			// The count and the id lookup below both require both dates to match.
			sSQL = sSQL.Replace("dtStart = '2001-01-01'", "dtStart = '" + a_dtStart.ToString("yyyy-MM-dd") + "' and dtEnd = '" + a_dtEnd.ToString("yyyy-MM-dd") + "'");
			
			// A count of zero skips the id query, so iLineId stays 0 and nothing is loaded.
			int i = Convert.ToInt32(_mdb.ExecuteScaler(sSQL));
		
			if(i > 0)
			{
				sSQL = _sSQLs[1];
				sSQL = sSQL.Replace("@iItemId", iItemId.ToString());
				sSQL = sSQL.Replace("@iSubItemId", iSubItemId.ToString());
				sSQL = sSQL.Replace("@iPriceLevel", iPriceLevel.ToString());
				sSQL = sSQL.Replace("@iCurrency", iCurrency.ToString());
				sSQL = sSQL.Replace("@iBoardBase", iBoardBase.ToString());
				sSQL = sSQL.Replace("dtStart = '2001-01-01'", "dtStart = '" + a_dtStart.ToString("yyyy-MM-dd") + "' and dtEnd = '" + a_dtEnd.ToString("yyyy-MM-dd") + "'");
				try
				{
					iLineId = Convert.ToInt32(_mdb.ExecuteScaler(sSQL));
				}
				catch
				{
					iLineId = 0;
				}
			}
			if(iLineId > 0)
				LoadByLineId(iItemId, iLineId, _mdb, false);
		}
		/// <summary>
		/// Clears the object, reads one row for the item and line id, and back-fills zero rates
		/// from related ones, so a row with only cMidWeek set still yields nonzero weekend,
		/// one-night, single and daily rates.
		/// </summary>
		public void LoadByLineId(short iItemId, int iLineId, EZdb.CMdb _mdb, bool bNoDefaults)
		{
			try
			{
				string sSQL;
				if(_sSQLs == null || _sSQLs.Length == 0)
				{
					sSQL = _mdb.SQLQuery("ItemPrice");
					_sSQLs = sSQL.Split(Convert.ToChar("~"));
				}

				// Clearing first means a line id of 0 or less leaves a zeroed object rather than
				// the previous line's rates.
				Clear();
				if(iLineId > 0)
				{
					// bNoDefaults picks SQL piece 7 instead of piece 0; the back-filling below
					// runs in both cases.
					if(bNoDefaults)
						sSQL = _sSQLs[7];
					else
						sSQL = _sSQLs[0];
					sSQL = sSQL.Replace("@iItemId", iItemId.ToString());
					sSQL = sSQL.Replace("@iLineId", iLineId.ToString());
					System.Data.DataSet ds = _mdb.ds(sSQL);
					// A query with no rows throws here; the catch below logs it and the object
					// stays cleared.
					System.Data.DataRow dr = ds.Tables[0].Rows[0];
					this.iLineId = iLineId;

					iSubItemId = Convert.ToInt32(dr["iSubItemId"]);
					iPriceLevel = Convert.ToInt16(dr["iPriceLevel"]);
					iCurrency = Convert.ToInt16(dr["iCurrency"]);		
					eBoardBase = (eBoardBase_t)Convert.ToInt32(dr["iBoardBase"]);
					dtStart = Convert.ToDateTime(dr["dtStart"]);
					dtEnd = Convert.ToDateTime(dr["dtEnd"]);
					bActive = Convert.ToBoolean(dr["bActive"]);
					bHolidayPriceList = Convert.ToBoolean(dr["bHolidayPriceList"]);
					cWeekEnd = Convert.ToDecimal(dr["cWeekEnd"]);
					cMidWeek = Convert.ToDecimal(dr["cMidWeek"]);
					// Order matters: cWeekEnd is filled before the weekend one-night, single and
					// daily rates that fall back to it. With cMidWeek 100 and zero weekend
					// columns, cWeekEnd, cSingle_WeekEnd and cSingle_WeekEnd_OneNight all become
					// 100.
					if(cWeekEnd == 0)
						cWeekEnd = cMidWeek;
					cAddAdult = Convert.ToDecimal(dr["cAddAdult"]);
					 cAddAdult_Weekend = Convert.ToDecimal(dr["cAddAdult_Weekend"]);
					 cChild = Convert.ToDecimal(dr["cChild"]);
					 cChild_Weekend = Convert.ToDecimal(dr["cChild_Weekend"]);
					 cInfant = Convert.ToDecimal(dr["cInfant"]);
					 cOneNightMidWeek = Convert.ToDecimal(dr["cOneNightMidWeek"]);
					if(cOneNightMidWeek == 0)
						cOneNightMidWeek = cMidWeek;
					 cOneNightWeekend = Convert.ToDecimal(dr["cOneNightWeekend"]);
					if(cOneNightWeekend == 0)
						cOneNightWeekend = cWeekEnd;

					iAdultsIncInPrice = Convert.ToInt16(dr["iAdultsIncInPrice"]);
					cSingle_MidWeek = Convert.ToDecimal(dr["cSingle_MidWeek"]);
					if(cSingle_MidWeek == 0)
						cSingle_MidWeek = cMidWeek;
					cSingle_WeekEnd = Convert.ToDecimal(dr["cSingle_WeekEnd"]);
					if(cSingle_WeekEnd == 0)
						cSingle_WeekEnd = cWeekEnd;
					// Relies on cSingle_MidWeek already being back-filled, so a row with only
					// cMidWeek 100 gives a daily single rate of 100.
					cDailyRes_Single = Convert.ToDecimal(dr["cDailyRes_Single"]);
					if(cDailyRes_Single == 0)
						cDailyRes_Single = cSingle_MidWeek;
					cDailyRes = Convert.ToDecimal(dr["cDailyRes"]);
					// Falls back to the weekend rate, which may itself have come from cMidWeek
					// above.
					if(cDailyRes == 0)
						cDailyRes = cWeekEnd;
					cSingle_MidWeek_OneNight = Convert.ToDecimal(dr["cSingle_MidWeek_OneNight"]);
					if(cSingle_MidWeek_OneNight == 0)
						cSingle_MidWeek_OneNight = cSingle_MidWeek;
					cSingle_WeekEnd_OneNight = Convert.ToDecimal(dr["cSingle_WeekEnd_OneNight"]);
					if(cSingle_WeekEnd_OneNight == 0)
						cSingle_WeekEnd_OneNight = cSingle_WeekEnd;
					// The second extra adult rates are read from the cSaparateRoom_2Childs
					// columns.
					cSecondExtraAdult_MidWeek = Convert.ToDecimal(dr["cSaparateRoom_2Childs"]);
					cSaparateRoom_3Childs = Convert.ToDecimal(dr["cSaparateRoom_3Childs"]);
					cSecondExtraAdult_Weekend = Convert.ToDecimal(dr["cSaparateRoom_2Childs_Weekend"]);
					cSaparateRoom_3Childs_Weekend = Convert.ToDecimal(dr["cSaparateRoom_3Childs_Weekend"]);
				}
			}
			catch(Exception e)
			{
				// Errors are logged and swallowed; fields set before the failure keep their new
				// values.
				EldeTro.CLogger.LogErr("LoadByLineId", e);
			}
		}
	}
}
