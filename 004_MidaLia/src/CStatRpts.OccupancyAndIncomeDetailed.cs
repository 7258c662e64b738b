/*
 * Builds the XML strings behind the occupancy and income reports from database queries. The
 * occupancy report lists sub-item entries, or one entry per named room. It then runs a stored
 * query section once for each of twelve months starting at dtStart and adds occupancy, overnights
 * and out-of-order counts into per-entry and per-month totals. It adds the month names from
 * MonthsSql last. The income reports first call GarbeZa.CData.Fill_tmpIncomeDetailed and then pick
 * and edit a section of the "Income_Detailed" stored query. The detailed variant builds its XML
 * node by node, with optional department extras and paid amounts per order; the other two splice
 * header elements into DataSet.GetXml output.
 */
using System;
using System.Collections;
using System.Data;
using System.Text;
using System.Xml;
using EldeTro;
using EZMisc;
using EZdb;

namespace MidaLia
{
	public static partial class CStatRpts
	{
		/// <summary>
		/// The Months rows of the range in report order. dtEnd is treated as exclusive: the last
		/// month is taken from the day before it. A range across the year end lists its months
		/// from dtStart's month to December, then January on.
		/// </summary>
		private static string MonthsSql(DateTime dtStart, DateTime dtEnd, eLang_t eLang)
		{
			string sSQLStr = "select iMonth, sDesc, iDays from Months where iLang = " + Convert.ToInt32(eLang).ToString();
			// Example: dtStart in month 11 and dtEnd the day after the end of month 2 gives 2 <
			// 11, so the "or" branch selects months 11, 12, 1 and 2.
			if (dtEnd.AddDays(-1).Month >= dtStart.Month)
				sSQLStr += " and iMonth >= " + dtStart.Month.ToString() + " and iMonth <= " + dtEnd.AddDays(-1).Month.ToString();
			else
				sSQLStr += " and (iMonth >= " + dtStart.Month.ToString() + " or iMonth <= " + dtEnd.AddDays(-1).Month.ToString() + ")";
			// The case expression sorts months from dtStart's month onward ahead of the earlier
			// ones, so 11, 12, 1, 2 come out in that order and row k is the k-th month counted
			// from dtStart.
			return sSQLStr + " order by case when iMonth >= " + dtStart.Month.ToString() + " then 0 else 1 end, iMonth";
		}

		/// <summary>
		/// Returns occupancy XML with one SubItem per entry and a Total. Each holds twelve Table
		/// elements, where slot k is the k-th month counted from dtStart's month, not a calendar
		/// month. In AllRooms mode an entry is a sub-item. Otherwise it is a sub-item total row or
		/// a named room, and its key in _subItemsIdsList is "subItemId;roomId". Without
		/// bHeadOffice, only sub-items of iItemId with iQty &gt; 0 are listed.
		/// </summary>
		public static string xmlOccupancyRptGroupBy(bool bHeadOffice, CMdb mdb, short iItemId, eGroupBy_t eGroupBy, string sRptName, DateTime dtStart, DateTime dtEnd, eLang_t eLang)
		{
			StringBuilder _Str = new StringBuilder();
			System.Data.DataSet _ds;
			string sSQLStr;
			string sMonthSQLStr;
			int iSubItemId, changeableSubItemId;
			short iRoomId;
			int iTotalRoomsQty = 0;
			int iOccupation;
			string[] _aQues;
			SI_MonthValues _SI_MonthValues;

			// Per-month totals over all entries, indexed by month offset from dtStart (0 to 11);
			// _aMonths_NoShow holds the summed iOverNights values.
			System.Array _aMonths_Occupation = System.Array.CreateInstance(typeof(System.Int32), 12);
			System.Array _aMonths_NoShow = System.Array.CreateInstance(typeof(System.Int32), 12);
			System.Array _aMonths_OOO = System.Array.CreateInstance(typeof(System.Int32), 12);
			// _aMonthsData and _subItemsIdsList are filled in the same order, so an index found in
			// the key list picks the matching SI_MonthValues.
			System.Collections.ArrayList _aMonthsData = new ArrayList();
			System.Collections.ArrayList _subItemsIdsList = new ArrayList();

			if (eGroupBy == eGroupBy_t.AllRooms)
			{
				// A dorm sub-item counts as one room whatever its iQty.
				sSQLStr = "select iSubItemId, sName, case when bDorm=1 then 1 else iQty end as iQty from SubItems";
				if (!bHeadOffice)
					sSQLStr +=" where iQty > 0 and iItemId = " + iItemId.ToString();
				sSQLStr +=" order by iSort, iSubItemId";
			}
			else
			{
				// The first UNION part gives every sub-item a total row with room id 0 and sort
				// -1, so these rows sort ahead of the room rows. The second part adds one row per
				// named room, or room id 0 with sort 0 when the sub-item has no room names.
				sSQLStr = "select iSubItemId, 0 as iRoomId, sName, '' as sRoomName, case when bDorm=1 then 1 else iQty end as iQty, -1 as iSort from SubItems";
				if (!bHeadOffice)
					sSQLStr +=" where iQty > 0 and iItemId = " + iItemId.ToString();
				sSQLStr +=" UNION ";
				sSQLStr +="select SI.iSubItemId, case when tbl.iRoomId is null then 0 else tbl.iRoomId end as iRoomId, SI.sName, case when tbl.sRoomName is null then '' else tbl.sRoomName end as sRoomName, case when tbl.iRoomId is null then case when SI.bDorm=1 then 1 else SI.iQty end else 1 end as iQty, case when tbl.iSort is null then 0 else tbl.iSort end as iSort from SubItems as SI left join tblSIRoomsNames as tbl on SI.iSubItemId = tbl.iSubItemId";
				if (!bHeadOffice)
					sSQLStr +=" where SI.iQty > 0 and SI.iItemId = " + iItemId.ToString();
				sSQLStr +=" order by iSort, iSubItemId";
			}
			// Entries are listed in the query's iSort, iSubItemId order, which is also the order
			// of SubItem elements in the output.
			_ds = mdb.ds(sSQLStr);
			for (int i = 0; i < _ds.Tables[0].Rows.Count; i++)
			{
				_SI_MonthValues = new SI_MonthValues();
				iSubItemId = Convert.ToInt32(_ds.Tables[0].Rows[i]["iSubItemId"]);
				_SI_MonthValues.iSubItemId = iSubItemId;
				_SI_MonthValues.sName = Convert.ToString(_ds.Tables[0].Rows[i]["sName"]);
				if (eGroupBy == eGroupBy_t.AllRooms)
				{
					// The id is stored as a boxed int, and ArrayList.IndexOf compares with Equals,
					// so later lookups must also pass an int to match.
					_subItemsIdsList.Add(iSubItemId);
					_SI_MonthValues.iRoomId = 0;
					_SI_MonthValues.sRoomName = "";
					_SI_MonthValues.iQty = Convert.ToInt16(_ds.Tables[0].Rows[i]["iQty"]);
				}
				else
				{
					iRoomId = Convert.ToInt16(_ds.Tables[0].Rows[i]["iRoomId"]);
					// IndexOf returns the first match, so if two rows give the same "sub;room"
					// key, only the first entry receives values.
					_subItemsIdsList.Add(iSubItemId.ToString() + ";" + iRoomId.ToString());
					_SI_MonthValues.iRoomId = iRoomId;
					_SI_MonthValues.sRoomName = Convert.ToString(_ds.Tables[0].Rows[i]["sRoomName"]);
					// In room mode each entry counts as one room, so iTotalRoomsQty becomes the
					// number of entries rather than the sum of the query's iQty.
					_SI_MonthValues.iQty = 1;
				}
				iTotalRoomsQty += _SI_MonthValues.iQty;
				// Each entry gets its own zeroed twelve-slot arrays, so months with no result rows
				// report 0.
				_SI_MonthValues.aMonthValues_Lina = System.Array.CreateInstance(typeof(System.Decimal), 12);
				_SI_MonthValues.aMonthValues_Adds = System.Array.CreateInstance(typeof(System.Decimal), 12);
				_SI_MonthValues.aiOOO = System.Array.CreateInstance(typeof(System.Int16), 12);
				_aMonthsData.Add(_SI_MonthValues);
			}
			
			//load params SQL string
			sSQLStr = mdb.SQLQuery("Statistics2");
			// Remarks are removed before placeholders are replaced, so placeholders inside remarks
			// are never substituted.
			sSQLStr = mdb.RemoveRemarks(sSQLStr);
			sSQLStr = sSQLStr.Replace("@bHeadOffice", bHeadOffice ? "1" : "0");
			sSQLStr = sSQLStr.Replace("@iItemId", iItemId.ToString());
			sSQLStr = sSQLStr.Replace("@iLang", Convert.ToInt32(eLang).ToString());
			// Only section [1] of the "~"-separated query text is used; the other sections are
			// dropped.
			_aQues = sSQLStr.Split(Convert.ToChar("~"));
			sSQLStr = _aQues[1];
			// end of params sql
			// SQl select string
			if (eGroupBy == eGroupBy_t.AllRooms)
			{
				// String.Replace changes every uppercase "SELECT" in the section, so each one gets
				// the sub-item column; the GROUP BY is appended at the very end of the text.
				sSQLStr = sSQLStr.Replace("SELECT", "SELECT R.iSubItemId, ");
				sSQLStr += " GROUP BY R.iSubItemId";
			}
			else
			{
				// The null room id is mapped to 0 in both the select list and the GROUP BY, so
				// rows without a room get the key "sub;0".
				sSQLStr = sSQLStr.Replace("SELECT", "SELECT R.iSubItemId, case when R.iRoomId is null then 0 else R.iRoomId end as iRoomId, ");
				sSQLStr += " GROUP BY R.iSubItemId, case when R.iRoomId is null then 0 else R.iRoomId end";
			}
			

			// Twelve months are always queried, whatever dtEnd is.
			for(int iMonth = 1; iMonth <= 12; iMonth++)
			{
				// Month windows are offsets from dtStart and keep its day of month. If dtStart is
				// the 1st, month 3 runs from the 1st of the third month to the day before the 1st
				// of the fourth.
				sMonthSQLStr = sSQLStr.Replace("@FirstDayOfMonth", dtStart.AddMonths(iMonth-1).ToString("yyyy-MM-dd"));
				// AddMonths(iMonth) followed by AddDays(-1) gives the day before the next window
				// starts, so consecutive windows do not overlap.
				sMonthSQLStr = sMonthSQLStr.Replace("@LastDayOfMonth", dtStart.AddMonths(iMonth -1 + 1).AddDays(-1).ToString("yyyy-MM-dd"));
				_ds = mdb.ds(sMonthSQLStr);
				for (int i = 0; i < _ds.Tables[0].Rows.Count; i++)
				{
					// get index of item
					if (eGroupBy == eGroupBy_t.AllRooms)
					{
						iSubItemId = Convert.ToInt32(_ds.Tables[0].Rows[i]["iSubItemId"]);
						// An id absent from the list gives -1, and the _aMonthsData lookup below
						// would then throw.
						changeableSubItemId = _subItemsIdsList.IndexOf(iSubItemId);
					}
					else
					{
						iSubItemId = Convert.ToInt32(_ds.Tables[0].Rows[i]["iSubItemId"]);
						iRoomId = Convert.ToInt16(_ds.Tables[0].Rows[i]["iRoomId"]);
						changeableSubItemId = _subItemsIdsList.IndexOf(iSubItemId.ToString()+ ";" + iRoomId.ToString());
						// A room id with no named entry falls back to the sub-item's total row
						// (room id 0).
						if(changeableSubItemId == -1)
							changeableSubItemId = _subItemsIdsList.IndexOf(iSubItemId.ToString() + ";0");
					}
					//  get values
					iOccupation = Convert.ToInt32(_ds.Tables[0].Rows[i]["iOcuupation"]);
					// The month total is added before the entry lookup, so it counts every result
					// row.
					_aMonths_Occupation.SetValue(Convert.ToInt32(_aMonths_Occupation.GetValue(iMonth-1)) + iOccupation, iMonth-1);
					_SI_MonthValues = (SI_MonthValues)_aMonthsData[changeableSubItemId];
					// Per-row values are added, so two result rows that map to the same entry in
					// one month both count, as in the month totals.
					_SI_MonthValues.aMonthValues_Lina.SetValue(Convert.ToDecimal(_SI_MonthValues.aMonthValues_Lina.GetValue(iMonth - 1)) + iOccupation, iMonth - 1);
					// The overnights value goes both into the entry's Adds array and into the
					// month total written as iOverNights under Total.
					iOccupation = Convert.ToInt32(_ds.Tables[0].Rows[i]["iOverNights"]);
					_SI_MonthValues.aMonthValues_Adds.SetValue(Convert.ToDecimal(_SI_MonthValues.aMonthValues_Adds.GetValue(iMonth - 1)) + iOccupation, iMonth - 1);
					_aMonths_NoShow.SetValue(Convert.ToInt32(_aMonths_NoShow.GetValue(iMonth-1)) + iOccupation, iMonth-1);
					iOccupation = Convert.ToInt16(_ds.Tables[0].Rows[i]["iOOO"]);
					// The entry's out-of-order sum is kept as Int16, so Convert.ToInt16 throws
					// OverflowException once a month's sum exceeds 32767; the month total is an
					// Int32.
					_SI_MonthValues.aiOOO.SetValue(Convert.ToInt16(Convert.ToInt16(_SI_MonthValues.aiOOO.GetValue(iMonth - 1)) + iOccupation), iMonth - 1);
					_aMonths_OOO.SetValue(Convert.ToInt32(_aMonths_OOO.GetValue(iMonth-1)) + iOccupation, iMonth-1);

				}
			}
			
			// bIncome_0_Occupancy_1 is fixed at 1 for this report; the report name is passed
			// through CStr.ParseXmlCompitible before it is embedded.
			_Str.Append("<NewDataSet>");
			_Str.Append("<bIncome_0_Occupancy_1>1</bIncome_0_Occupancy_1>");
			_Str.Append("<sRptName>" + CStr.ParseXmlCompitible(sRptName)+ "</sRptName>");
			_Str.Append("<iRoomsQty>" + iTotalRoomsQty.ToString() + "</iRoomsQty>");

			// Day counts are stored by row position from MonthsSql, which follows the same
			// dtStart-based order as the value arrays. Slots beyond the returned rows stay 0.
			Array _aMonths_Days = System.Array.CreateInstance(typeof(System.Int32), 12);
			_ds = mdb.ds(MonthsSql(dtStart, dtEnd, eLang));
			_Str.Append("<Months>");
			for(int y = 0; y < _ds.Tables[0].Rows.Count; y++)
			{
				_Str.Append("<Month>");
				_Str.Append("<iMonth>" + _ds.Tables[0].Rows[y]["iMonth"].ToString() + "</iMonth>");
				_Str.Append("<sMonth>" + _ds.Tables[0].Rows[y]["sDesc"].ToString() + "</sMonth>");
				_Str.Append("</Month>");
				_aMonths_Days.SetValue(Convert.ToInt32(_ds.Tables[0].Rows[y]["iDays"]),y);
			}
			_Str.Append("</Months>");

			_Str.Append("<Occupancy>");
			// Entries are written in load order; the room name is appended after " - " only when
			// it is not empty.
			for (int sIndex = 0; sIndex < _aMonthsData.Count; sIndex++)
			{
				_SI_MonthValues  = (SI_MonthValues)_aMonthsData[sIndex];
				_Str.Append("<SubItem>");
				_Str.Append("<iSubItemId>" + _SI_MonthValues.iSubItemId.ToString() + "</iSubItemId>");
				if(eGroupBy == eGroupBy_t.AllRooms)
					_Str.Append("<sSubItemName>" + CStr.ParseXmlCompitible(_SI_MonthValues.sName) + "</sSubItemName>");
				else
					_Str.Append("<sSubItemName>" + CStr.ParseXmlCompitible(_SI_MonthValues.sName + (_SI_MonthValues.sRoomName.Length > 0 ? " - ": "") + _SI_MonthValues.sRoomName) + "</sSubItemName>");
				_Str.Append("<iRoomsQty>" + _SI_MonthValues.iQty.ToString() + "</iRoomsQty>");
				// The iMonth element carries the 1-based month position counted from dtStart,
				// matching the array slot.
				for(int iMonth = 0; iMonth < 12; iMonth++)
				{
					_Str.Append("<Table>");
					_Str.Append("<iMonth>" + (iMonth + 1).ToString() + "</iMonth>");
					_Str.Append("<iOccupation>" + _SI_MonthValues.aMonthValues_Lina.GetValue(iMonth).ToString() + "</iOccupation>");
					_Str.Append("<iOverNights>" + _SI_MonthValues.aMonthValues_Adds.GetValue(iMonth).ToString() + "</iOverNights>");
					_Str.Append("<iMonthDays>" + _aMonths_Days.GetValue(iMonth).ToString() + "</iMonthDays>");
					_Str.Append("<iOOO>" + _SI_MonthValues.aiOOO.GetValue(iMonth).ToString() + "</iOOO>");
					_Str.Append("</Table>");
				}
				_Str.Append("</SubItem>");
			}
			// The Total block repeats the overall room count and writes the per-month sums
			// gathered in the month loop.
			_Str.Append("<Total>");
				_Str.Append("<iRoomsQty>" + iTotalRoomsQty.ToString() + "</iRoomsQty>");
				for(int iMonth = 0; iMonth < 12; iMonth++)
				{
					_Str.Append("<Table>");
					_Str.Append("<iMonth>" + (iMonth + 1).ToString() + "</iMonth>");
					_Str.Append("<iOccupation>" + _aMonths_Occupation.GetValue(iMonth).ToString() + "</iOccupation>");
					_Str.Append("<iOverNights>" + _aMonths_NoShow.GetValue(iMonth).ToString() + "</iOverNights>");
					_Str.Append("<iMonthDays>" + _aMonths_Days.GetValue(iMonth).ToString() + "</iMonthDays>");
					_Str.Append("<iOOO>" + _aMonths_OOO.GetValue(iMonth).ToString() + "</iOOO>");
					_Str.Append("</Table>");
				}
			_Str.Append("</Total>");
				
			_Str.Append("</Occupancy>");
			_Str.Append("</NewDataSet>");
			return _Str.ToString();
		}

        public static string xmlIncome_Detailed(CInfoToken _Token, bool bHeadOffice, CMdb mdb, short iItemId, string sRptName, DateTime dtStart, DateTime dtEnd, eLang_t eLang)
        {
            // Shortcut overload: no grouping (0) and the remaining defaults.
            return xmlIncome_Detailed(_Token, bHeadOffice, mdb, iItemId, sRptName, dtStart, dtEnd, eLang, 0);
        }

        public static string xmlIncome_Detailed(CInfoToken _Token, bool bHeadOffice, CMdb mdb, short iItemId, string sRptName, DateTime dtStart, DateTime dtEnd, eLang_t eLang, short iGroupBy_0None_1ByRoomId_2SalesSegment)
        {
            // Passes iSalesSegment 0, so the SalesSegment block of the query stays commented out.
            return xmlIncome_Detailed(_Token, bHeadOffice, mdb, iItemId, sRptName, dtStart, dtEnd, eLang, iGroupBy_0None_1ByRoomId_2SalesSegment, 0);
        }

        public static string xmlIncome_Detailed(CInfoToken _Token, bool bHeadOffice, CMdb mdb, short iItemId, string sRptName, DateTime dtStart, DateTime dtEnd, eLang_t eLang, short iGroupBy_0None_1ByRoomId_2SalesSegment_3Order, short iSalesSegment)
        {
            // Department grouping and paid amounts are both off for this overload.
            bool bWithGroupByDepts = false;
            bool bWithPaid = false;

            return xmlIncome_Detailed(_Token, bHeadOffice, mdb, iItemId, sRptName, dtStart, dtEnd, eLang, iGroupBy_0None_1ByRoomId_2SalesSegment_3Order, iSalesSegment, bWithGroupByDepts, bWithPaid);
        }

        /// <summary>
        /// Builds the detailed income XML. Grouping mode 0 or 1 picks the branch or head-office
        /// query variant, 1 also enabling its GroupByRoomId block. Mode 2 and mode 3 use their own
        /// variants, and only mode 3 can add paid amounts. With bWithGroupByDepts, each row also
        /// gets prorated extras for each top-level active department that has data.
        /// </summary>
        public static string xmlIncome_Detailed(CInfoToken _Token, bool bHeadOffice, CMdb mdb, short iItemId, string sRptName, DateTime dtStart, DateTime dtEnd, eLang_t eLang, short iGroupBy_0None_1ByRoomId_2SalesSegment_3Order, short iSalesSegment, bool bWithGroupByDepts, bool bWithPaid)
        {
            string sSQLStr, sTmpSQLStr; string[] _aQues;
            System.Data.DataSet _ds = null, _ds_f_BPRES = null, _ds_f_BPRESOTHER = null;

            // Fills the temporary income data by date out; the three datasets come back by ref and
            // are used later for the department list and department extras.
            GarbeZa.CData.Fill_tmpIncomeDetailed(_Token, bHeadOffice, mdb, iItemId, dtStart, dtEnd, GarbeZa.RptIncomeDetailed_ByWhat_e.ByDateOut, bWithGroupByDepts, ref _ds, ref _ds_f_BPRES, ref _ds_f_BPRESOTHER);

            string retStr;
            DataSet ds;
            bool bRptsWithNoVat = false;
            try
            {
                // Any failure reading the parameter leaves bRptsWithNoVat false; only the exact
                // text of bool.TrueString turns it on.
                bRptsWithNoVat = mdb.GetParam("bRptsWithNoVat") == bool.TrueString;
            }
            catch { }

            sSQLStr = mdb.SQLQuery("Income_Detailed");
            _aQues = sSQLStr.Split(Convert.ToChar("~"));
            // Section [4] of the "~"-split query holds the variants, which are split on ";", so no
            // variant can contain a semicolon itself.
            sSQLStr = _aQues[4];
            _aQues = sSQLStr.Split(Convert.ToChar(";"));

            if (iGroupBy_0None_1ByRoomId_2SalesSegment_3Order == 2)
                sSQLStr = _aQues[2];
            else if (iGroupBy_0None_1ByRoomId_2SalesSegment_3Order == 3)
            {
                sSQLStr = _aQues[3];
                if (bWithGroupByDepts)
                {
                    // Removing both markers turns the commented bSHowClients block into live SQL;
                    // this happens only in mode 3 with department grouping.
                    sSQLStr = sSQLStr.Replace("/*bSHowClients", "");
                    sSQLStr = sSQLStr.Replace("bSHowClients*/", "");
                }
            }
            else
            {
                // Any mode other than 2 or 3, including unexpected values, uses variant [0] or
                // [1].
                if (bHeadOffice)
                    sSQLStr = _aQues[1];
                else
                    sSQLStr = _aQues[0];
                if (iGroupBy_0None_1ByRoomId_2SalesSegment_3Order == 1)
                {
                    sSQLStr = sSQLStr.Replace("/*GroupByRoomId", "");
                    sSQLStr = sSQLStr.Replace("GroupByRoomId*/", "");
                }
            }

            if (bRptsWithNoVat)
            {
                // Each column reference is swapped for its _NoVat counterpart, so the report shows
                // amounts without VAT.
                sSQLStr = sSQLStr.Replace("T.cLina_NoCoupons", "T.cLina_NoCoupons_NoVat");
                sSQLStr = sSQLStr.Replace("T.cExtras_NoCoupons", "T.cExtras_NoCoupons_NoVat");
                sSQLStr = sSQLStr.Replace("T.cLina_CouponsOnly", "T.cLina_CouponsOnly_NoVat");
                sSQLStr = sSQLStr.Replace("T.cExtras_CouponsOnly", "T.cExtras_CouponsOnly_NoVat");
            }

            // A segment of 0 or below leaves the segment filter commented out, and @iSalesSegment
            // is then not replaced.
            if (iSalesSegment > 0)
            {
                sSQLStr = sSQLStr.Replace("/*SalesSegment", "");
                sSQLStr = sSQLStr.Replace("SalesSegment*/", "");
                sSQLStr = sSQLStr.Replace("@iSalesSegment", iSalesSegment.ToString());
            }

            ds = mdb.ds(sSQLStr);

            // Paid amounts are looked up only for order grouping, one query per result row.
            if (bWithPaid && iGroupBy_0None_1ByRoomId_2SalesSegment_3Order == 3)
            {
                decimal cPaid;
                short iMinCurrency, iMaxCurrency;
                bool bRecieptsOnly = false;
                // The receipts-only setting is read from the invoice item of iItemId and picks
                // which stored query and section computes the paid amount.
                bRecieptsOnly = (mdb.GetParam(_Token.GetItem(iItemId).iInvoiceItemId, "bRecieptsOnly") == bool.TrueString);
                sSQLStr = bRecieptsOnly ? mdb.SQLQuery("ResLines_Paid") : mdb.SQLQuery("RptOrderInvoices");
                _aQues = sSQLStr.Split(Convert.ToChar("~"));
                string sTmpSQLStr2 = bRecieptsOnly ? _aQues[11] : _aQues[1];
                
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    int iOrderId = Convert.ToInt32(ds.Tables[0].Rows[i]["iOrderId"]);
                    cPaid = 0;
                    sTmpSQLStr = sTmpSQLStr2.Replace("@iItemId", iItemId.ToString());
                    sTmpSQLStr = sTmpSQLStr.Replace("@iOrderId", iOrderId.ToString());

                    if (!bRecieptsOnly)
                    {
                        try
                        {
                            // Any failure of the scalar query, including a null result, gives a
                            // paid amount of 0.
                            cPaid = Convert.ToDecimal(mdb.ExecuteScaler(sTmpSQLStr));
                        }
                        catch
                        {
                            cPaid = 0;
                        }
                    }
                    else
                    {
                        DataSet dsPaid = mdb.ds(sTmpSQLStr);
                        try
                        {
                            // Only the first result row is read. When all receipts share one
                            // currency its cAmount_1 is used, otherwise cAmount; a missing row or
                            // bad value leaves cPaid at 0.
                            iMinCurrency = Convert.ToInt16(dsPaid.Tables[0].Rows[0]["iMinCurrency"]);
                            iMaxCurrency = Convert.ToInt16(dsPaid.Tables[0].Rows[0]["iMaxCurrency"]);
                            if (iMinCurrency == iMaxCurrency)
                                cPaid = Convert.ToDecimal(dsPaid.Tables[0].Rows[0]["cAmount_1"]);
                            else
                                cPaid = Convert.ToDecimal(dsPaid.Tables[0].Rows[0]["cAmount"]);
                        }
                        catch { }
                    }
                    // The assignment does not create a column, so the chosen variant must already
                    // return a cPaid column.
                    ds.Tables[0].Rows[i]["cPaid"] = cPaid;
                }
            }

            System.Xml.XmlDocument _xmlDoc = new XmlDocument();
            System.Xml.XmlDeclaration _xmlDeclare = _xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);
            System.Xml.XmlElement _xmlElement = null;
            System.Xml.XmlElement _xmlElementSub;
            System.Xml.XmlElement _xmlElementDept;

            System.Xml.XmlElement _xmlRoot = _xmlDoc.CreateElement("NewDataSet");
            System.Xml.XmlText _xmlText;

            // The declaration is inserted before the document element while there is none yet,
            // which places it first.
            _xmlDoc.InsertBefore(_xmlDeclare, _xmlDoc.DocumentElement);
            _xmlDoc.AppendChild(_xmlRoot);

            _xmlElement = _xmlDoc.CreateElement("sRptName");
            _xmlText = _xmlDoc.CreateTextNode(sRptName);
            _xmlElement.AppendChild(_xmlText);
            _xmlRoot.AppendChild(_xmlElement);

            _xmlElement = _xmlDoc.CreateElement("dtNow");
            // Short time comes before short date, both in the current culture's format.
            _xmlText = _xmlDoc.CreateTextNode(EldeTro.dt.Now().ToShortTimeString() + " " + EldeTro.dt.Now().ToShortDateString());
            _xmlElement.AppendChild(_xmlText);
            _xmlRoot.AppendChild(_xmlElement);

            _xmlElement = _xmlDoc.CreateElement("iLang");
            _xmlText = _xmlDoc.CreateTextNode(Convert.ToInt32(eLang).ToString());
            _xmlElement.AppendChild(_xmlText);
            _xmlRoot.AppendChild(_xmlElement);

            _xmlElement = _xmlDoc.CreateElement("dir");
            // dir is "0" for left-to-right and "1" for any other direction.
            _xmlText = _xmlDoc.CreateTextNode(_Token.eLangDir == EldeTro.eDir_t.ltr ? "0" : "1");
            _xmlElement.AppendChild(_xmlText);
            _xmlRoot.AppendChild(_xmlElement);

            _xmlElement = _xmlDoc.CreateElement("bHeadOffice");
            _xmlText = _xmlDoc.CreateTextNode(bHeadOffice ? "1" : "0");
            _xmlElement.AppendChild(_xmlText);
            _xmlRoot.AppendChild(_xmlElement);

            _xmlElement = _xmlDoc.CreateElement("cExchangeRate_1");
            // The values at indices 1 and 2 of the token's exchange-rate array are written as they
            // are.
            _xmlText = _xmlDoc.CreateTextNode(Convert.ToDecimal(_Token.aExchangeRates.GetValue(1)).ToString());
            _xmlElement.AppendChild(_xmlText);
            _xmlRoot.AppendChild(_xmlElement);

            _xmlElement = _xmlDoc.CreateElement("cExchangeRate_2");
            _xmlText = _xmlDoc.CreateTextNode(Convert.ToDecimal(_Token.aExchangeRates.GetValue(2)).ToString());
            _xmlElement.AppendChild(_xmlText);
            _xmlRoot.AppendChild(_xmlElement);

            _xmlElement = _xmlDoc.CreateElement("bWithGroupByDepts");
            _xmlText = _xmlDoc.CreateTextNode(bWithGroupByDepts ? "1" : "0");
            _xmlElement.AppendChild(_xmlText);
            _xmlRoot.AppendChild(_xmlElement);

            _xmlElement = _xmlDoc.CreateElement("iGroupBy_0None_1ByRoomId_2SalesSegment_3Order");
            _xmlText = _xmlDoc.CreateTextNode(iGroupBy_0None_1ByRoomId_2SalesSegment_3Order.ToString());
            _xmlElement.AppendChild(_xmlText);
            _xmlRoot.AppendChild(_xmlElement);

            _xmlElement = _xmlDoc.CreateElement("bWithPaid");
            _xmlText = _xmlDoc.CreateTextNode(bWithPaid ? "1" : "0");
            _xmlElement.AppendChild(_xmlText);
            _xmlRoot.AppendChild(_xmlElement);

            CDeptsList _DeptsList = null; ArrayList _aDepts = null;
            if (bWithGroupByDepts)
            {
                _DeptsList = new CDeptsList(_Token);
                // Departments are loaded for the item and its parent item, and only top-level
                // active ones (parent id -1) are kept.
                _DeptsList.LoadFromDB(iItemId, _Token.GetItem(iItemId).iParentItemId, mdb, _Token.eLang);
                _aDepts = new ArrayList();
                for (int i = 0; i < _DeptsList.lstDepts.Count; i++)
                {
                    CDept Dept_i = (CDept)_DeptsList.lstDepts[i];
                    if (Dept_i.iParentDeptId == -1 && Dept_i.bActive)
                        _aDepts.Add(Dept_i);
                }

                // The loop walks backwards so RemoveAt does not shift departments that have not
                // been checked yet.
                for (int iDept = _aDepts.Count; iDept > 0; iDept--)
                {
                    CDept Dept_i = (CDept)_aDepts[iDept - 1];
                    DataView dv; bool bFound = false;
                    // The search stops at the first of the three datasets that has a matching row;
                    // null or empty datasets are skipped.
                    for (int i = 0; !bFound && i < 3; i++)
                    {
                        DataSet ds_f;
                        switch (i)
                        {
                            case 0: ds_f = _ds; break;
                            case 1: ds_f = _ds_f_BPRES; break;
                            default: ds_f = _ds_f_BPRESOTHER; break;
                        } //switch

                        if (ds_f != null && ds_f.Tables.Count > 0 && ds_f.Tables[0].Rows.Count > 0)
                        {
                            dv = ds_f.Tables[0].DefaultView;
                            // Department 0 also matches negative ids, and department 1 covers ids
                            // 1 to 4. The filter stays on each table's DefaultView until it is set
                            // again.
                            if (Dept_i.iDeptId == 0)
                                dv.RowFilter = "iDeptId <= 0";
                            else if (Dept_i.iDeptId == 1)
                                dv.RowFilter = "iDeptId >= 1 and iDeptId <= 4";
                            else
                                dv.RowFilter = "iDeptId = " + Dept_i.iDeptId.ToString();

                            bFound = (dv.Count > 0);
                        }
                    } //for i

                    if (!bFound)
                        _aDepts.RemoveAt(iDept - 1);
                }

                // A Depts header element is written for each remaining department, in the same
                // order the per-row values use below.
                for (int iDept = 0; iDept < _aDepts.Count; iDept++)
                {
                    _xmlElementSub = _xmlDoc.CreateElement("Depts");
                    _xmlRoot.AppendChild(_xmlElementSub);

                    CDept Dept_i = (CDept)_aDepts[iDept];

                    _xmlElement = _xmlDoc.CreateElement("iDeptId");
                    _xmlText = _xmlDoc.CreateTextNode(Dept_i.iDeptId.ToString());
                    _xmlElement.AppendChild(_xmlText);
                    _xmlElementSub.AppendChild(_xmlElement);

                    _xmlElement = _xmlDoc.CreateElement("sDesc");
                    _xmlText = _xmlDoc.CreateTextNode(Dept_i.sDesc);
                    _xmlElement.AppendChild(_xmlText);
                    _xmlElementSub.AppendChild(_xmlElement);
                } //for iDept

            } //if (bWithGroupByDepts)

            // With no result rows only the header elements are written.
            if (ds.Tables[0].Rows.Count > 0)
            {
                for (int y = 0; y < ds.Tables[0].Rows.Count; y++)
                {
                    _xmlElement = _xmlDoc.CreateElement("Table");
                    _xmlRoot.AppendChild(_xmlElement);

                    // iLineIndex is the zero-based row position in the result.
                    _xmlElementSub = _xmlDoc.CreateElement("iLineIndex");
                    _xmlText = _xmlDoc.CreateTextNode(y.ToString());
                    _xmlElementSub.AppendChild(_xmlText);
                    _xmlElement.AppendChild(_xmlElementSub);

                    for (int i = 0; i < ds.Tables[0].Columns.Count; i++)
                    {
                        if (ds.Tables[0].Columns[i].DataType == typeof(DateTime))
                        {
                            _xmlElementSub = _xmlDoc.CreateElement("i" + ds.Tables[0].Columns[i].ColumnName);
                            // DateTime columns also get an element with an "i" prefix holding
                            // whole days from a fixed reference date; days before it come out
                            // negative.
                            TimeSpan ts = Convert.ToDateTime(ds.Tables[0].Rows[y][i]) - Convert.ToDateTime("2001-01-01");
                            _xmlText = _xmlDoc.CreateTextNode(ts.Days.ToString());
                            _xmlElementSub.AppendChild(_xmlText);
                            _xmlElement.AppendChild(_xmlElementSub);
                        }
                        else if (ds.Tables[0].Columns[i].DataType == typeof(decimal))
                        {
                            // Decimal columns also get an "f" element in N0 format (rounded, with
                            // culture group separators). A value that fails to convert, such as
                            // DBNull, gives "0".
                            _xmlElementSub = _xmlDoc.CreateElement("f" + ds.Tables[0].Columns[i].ColumnName);
                            try
                            {
                                _xmlText = _xmlDoc.CreateTextNode(Convert.ToDecimal(ds.Tables[0].Rows[y][i]).ToString("N0"));
                            }
                            catch
                            {
                                _xmlText = _xmlDoc.CreateTextNode("0");
                            }
                            _xmlElementSub.AppendChild(_xmlText);
                            _xmlElement.AppendChild(_xmlElementSub);
                        }
                        // Every column, including the ones above, is also written under its own
                        // name with its raw ToString text.
                        _xmlElementSub = _xmlDoc.CreateElement(ds.Tables[0].Columns[i].ColumnName);
                        _xmlText = _xmlDoc.CreateTextNode(ds.Tables[0].Rows[y][i].ToString());
                        _xmlElementSub.AppendChild(_xmlText);
                        _xmlElement.AppendChild(_xmlElementSub);
                    }

                    if (bWithGroupByDepts)
                    {
                        try
                        {
                            DataRow dr = ds.Tables[0].Rows[y];
                            short iItemId_ = Convert.ToInt16(dr["iItemId"]);
                            // The item and order ids come from the report row and select the
                            // matching extras rows in the three datasets.
                            int iOrderId_ = Convert.ToInt32(dr["iOrderId"]);

                            for (int iDept = 0; iDept < _aDepts.Count; iDept++)
                            {
                                _xmlElementDept = _xmlDoc.CreateElement("Depts");
                                _xmlElement.AppendChild(_xmlElementDept);

                                CDept Dept_i = (CDept)_aDepts[iDept];

                                decimal cExtras = 0;
                                {
                                    DataView dv;
                                    for (int i = 0; i < 3; i++)
                                    {
                                        DataSet ds_f;
                                        switch (i)
                                        {
                                            case 0: ds_f = _ds; break;
                                            case 1: ds_f = _ds_f_BPRES; break;
                                            default: ds_f = _ds_f_BPRESOTHER; break;
                                        } //switch
                                        
                                        if (ds_f != null && ds_f.Tables.Count > 0 && ds_f.Tables[0].Rows.Count > 0)
                                        {
                                            dv = ds_f.Tables[0].DefaultView;
                                            // The department rules match the header check above,
                                            // narrowed further to this row's item and order.
                                            if (Dept_i.iDeptId == 0)
                                                dv.RowFilter = "iItemId = " + iItemId_ + " and iOrderId = " + iOrderId_ + " and iDeptId <= " + "0";
                                            else if (Dept_i.iDeptId == 1)
                                                dv.RowFilter = "iItemId = " + iItemId_ + " and iOrderId = " + iOrderId_ + " and iDeptId >= " + "1" + " and iDeptId <= " + "4";
                                            else
                                                dv.RowFilter = "iItemId = " + iItemId_ + " and iOrderId = " + iOrderId_ + " and iDeptId = " + Dept_i.iDeptId.ToString();

                                            for (int j = 0; j < dv.Count; j++)
                                            {
                                                decimal cExtrasTmp = 0;
                                                try
                                                {
                                                    int iNightsInRange = Convert.ToInt32(dv[j]["iNightsInRange"]);
                                                    int iTotalNights = Convert.ToInt32(dv[j]["iTotalNights"]);

                                                    if (bRptsWithNoVat)
                                                        cExtrasTmp = Convert.ToDecimal(dv[j]["cExtras_NoCoupons_NoVat"]) + Convert.ToDecimal(dv[j]["cExtras_CouponsOnly_NoVat"]);
                                                    else
                                                        cExtrasTmp = Convert.ToDecimal(dv[j]["cExtras_NoCoupons"]) + Convert.ToDecimal(dv[j]["cExtras_CouponsOnly"]);

                                                    // Extras are prorated by nights in range. Example:
                                                    // 300 with 2 of 3 nights in range gives 300 * 2 / 3
                                                    // = 200. A total of 0 nights divides by 1.
                                                    cExtrasTmp = cExtrasTmp * iNightsInRange / (iTotalNights == 0 ? 1 : iTotalNights);
                                                }
                                                catch (Exception ex) { }
                                                // A row that fails to convert adds 0, so the other
                                                // rows still count.
                                                cExtras += cExtrasTmp;
                                            } //for j
                                        } //if (ds_f != null && ds_f.Tables[0].Rows.Count > 0)
                                    } //for i
                                }

                                // The summed extras are written unformatted, one cValue per
                                // department.
                                _xmlElementSub = _xmlDoc.CreateElement("cValue");
                                _xmlText = _xmlDoc.CreateTextNode(cExtras.ToString());
                                _xmlElementSub.AppendChild(_xmlText);
                                _xmlElementDept.AppendChild(_xmlElementSub);
                            } //for iDept
                        }
                        catch (Exception ex) { }
                    } //if (bWithGroupByDepts)
                } //for y
            } //if(ds.Tables[0].Rows.Count > 0)

            retStr = _xmlDoc.OuterXml;

            // The flag is spliced in as text after the root tag, so it becomes the root's first
            // child.
            if (iGroupBy_0None_1ByRoomId_2SalesSegment_3Order == 1)
                retStr = retStr.Replace("<NewDataSet>", "<NewDataSet><bByRoomId>1</bByRoomId>");

            return retStr;
        } //xmlIncome_Detailed

        /// <summary>
        /// Builds the income report by start date. It fills the temporary data by date start
        /// without department grouping, runs the branch or head-office variant and returns
        /// DataSet.GetXml with header elements inserted.
        /// </summary>
        public static string xmlIncome_Detailed_ByDtStart(CInfoToken _Token, bool bHeadOffice, CMdb mdb, short iItemId, string sRptName, DateTime dtStart, DateTime dtEnd, eLang_t eLang, short iSalesSegment)
        {
            string sSQLStr, retStr; string[] _aQues; System.Data.DataSet _ds;

            System.Data.DataSet dsRoomExtras = null, dsResExtras = null, dsNoLinaExtras = null;
            // The temporary data must be filled before the query below runs.
            GarbeZa.CData.Fill_tmpIncomeDetailed(_Token, bHeadOffice, mdb, iItemId, dtStart, dtEnd, GarbeZa.RptIncomeDetailed_ByWhat_e.ByDtStart, false, ref dsRoomExtras, ref dsResExtras, ref dsNoLinaExtras);

            bool bRptsWithNoVat = false;
            try
            {
                bRptsWithNoVat = mdb.GetParam("bRptsWithNoVat") == bool.TrueString;
            }
            catch { }

            sSQLStr = mdb.SQLQuery("Income_Detailed");
            _aQues = sSQLStr.Split(Convert.ToChar("~"));
            // The same section [4] and ";" split as the detailed report, but only variant [0] or
            // [1]; no room, segment or order variants are used here.
            sSQLStr = _aQues[4];
            _aQues = sSQLStr.Split(Convert.ToChar(";"));
            if (bHeadOffice)
                sSQLStr = _aQues[1];
            else
                sSQLStr = _aQues[0];

            if (bRptsWithNoVat)
            {
                sSQLStr = sSQLStr.Replace("T.cLina_NoCoupons", "T.cLina_NoCoupons_NoVat");
                sSQLStr = sSQLStr.Replace("T.cExtras_NoCoupons", "T.cExtras_NoCoupons_NoVat");
                sSQLStr = sSQLStr.Replace("T.cLina_CouponsOnly", "T.cLina_CouponsOnly_NoVat");
                sSQLStr = sSQLStr.Replace("T.cExtras_CouponsOnly", "T.cExtras_CouponsOnly_NoVat");
            }

            if (iSalesSegment > 0)
            {
                sSQLStr = sSQLStr.Replace("/*SalesSegment", "");
                sSQLStr = sSQLStr.Replace("SalesSegment*/", "");
                sSQLStr = sSQLStr.Replace("@iSalesSegment", iSalesSegment.ToString());
            }

            _ds = mdb.ds(sSQLStr);
            // GetXml writes one element per row and column under the dataset's name, which the
            // replacements below expect to be NewDataSet.
            retStr = _ds.GetXml();
            // Each replacement inserts directly after the opening tag, so later inserts come
            // first: the exchange rates, then bHeadOffice, then sRptName. sRptName is inserted as
            // raw text.
            retStr = retStr.Replace("<NewDataSet>", "<NewDataSet><sRptName>" + sRptName + "</sRptName>");
            if (bHeadOffice)
                retStr = retStr.Replace("<NewDataSet>", "<NewDataSet><bHeadOffice>1</bHeadOffice>");
            retStr = retStr.Replace("<NewDataSet>", "<NewDataSet><cExchangeRate_1>" + Convert.ToDecimal(_Token.aExchangeRates.GetValue(1)).ToString() + "</cExchangeRate_1>");
            retStr = retStr.Replace("<NewDataSet>", "<NewDataSet><cExchangeRate_2>" + Convert.ToDecimal(_Token.aExchangeRates.GetValue(2)).ToString() + "</cExchangeRate_2>");

            return retStr;
        } //xmlIncome_Detailed_ByDtStart

        public static string xmlIncome_Detailed_GroupByOrder(CInfoToken _Token, bool bHeadOffice, CMdb mdb, short iItemId, string sRptName, DateTime dtStart, DateTime dtEnd, eLang_t eLang)
        {
            string sSQLStr, retStr; string[] _aQues; System.Data.DataSet _ds;

            System.Data.DataSet dsRoomExtras = null, dsResExtras = null, dsNoLinaExtras = null;
            // Fills the temporary data in Income mode without department grouping before the query
            // runs.
            GarbeZa.CData.Fill_tmpIncomeDetailed(_Token, bHeadOffice, mdb, iItemId, dtStart, dtEnd, GarbeZa.RptIncomeDetailed_ByWhat_e.Income, false, ref dsRoomExtras, ref dsResExtras, ref dsNoLinaExtras);

            bool bRptsWithNoVat = false;
            try
            {
                bRptsWithNoVat = mdb.GetParam("bRptsWithNoVat") == bool.TrueString;
            }
            catch { }

            sSQLStr = mdb.SQLQuery("Income_Detailed");
            _aQues = sSQLStr.Split(Convert.ToChar("~"));
            // Section [5] is used whole, with no ";" split, grouping or segment filter.
            sSQLStr = _aQues[5];

            if (bRptsWithNoVat)
            {
                sSQLStr = sSQLStr.Replace("T.cLina_NoCoupons", "T.cLina_NoCoupons_NoVat");
                sSQLStr = sSQLStr.Replace("T.cExtras_NoCoupons", "T.cExtras_NoCoupons_NoVat");
                sSQLStr = sSQLStr.Replace("T.cLina_CouponsOnly", "T.cLina_CouponsOnly_NoVat");
                sSQLStr = sSQLStr.Replace("T.cExtras_CouponsOnly", "T.cExtras_CouponsOnly_NoVat");
            }

            _ds = mdb.ds(sSQLStr);
            // The header elements are added the same way as in the start-date report, so they
            // appear in the same reverse order.
            retStr = _ds.GetXml();
            retStr = retStr.Replace("<NewDataSet>", "<NewDataSet><sRptName>" + sRptName + "</sRptName>");
            if (bHeadOffice)
                retStr = retStr.Replace("<NewDataSet>", "<NewDataSet><bHeadOffice>1</bHeadOffice>");
            retStr = retStr.Replace("<NewDataSet>", "<NewDataSet><cExchangeRate_1>" + Convert.ToDecimal(_Token.aExchangeRates.GetValue(1)).ToString() + "</cExchangeRate_1>");
            retStr = retStr.Replace("<NewDataSet>", "<NewDataSet><cExchangeRate_2>" + Convert.ToDecimal(_Token.aExchangeRates.GetValue(2)).ToString() + "</cExchangeRate_2>");

            return retStr;
        } //xmlIncome_Detailed_GroupByOrder
    }
}
