/*
 * Builds two XML report strings from database queries. The clerk follow-up report loads order
 * lines and makes one pass, sorted by order, to flag canceled, zero-priced and upgraded lines in
 * the view's iFollowUp column. It then re-sorts the same view by clerk and writes each flagged
 * line, with per-currency and local-currency totals. The income report first lists sub items, or
 * sub item and room pairs, as rows with twelve month slots. It then runs the Lina and Adds queries
 * once per month of the range, adds each result into its row and the column totals, and writes
 * rows and totals. Both reports fill SQL templates by plain text replacement and split them on
 * '~'.
 */
using System;
using System.Collections;
using System.Data;
using System.Text;

using EldeTro;
using EZdb;
using EZMisc;

namespace MidaLia
{
    public static partial class CStatRpts
    {
        #region xmlClerkFollowUp
        public static string xmlClerkFollowUp(CInfoToken _Token, bool bHeadOffice, CMdb mdb, CItem Item, int iLang,
            string sRptName, DateTime dtStart, DateTime dtEnd, int a_iClerkId, int ByCreatedDate0_byOrderDate1)
        {
            #region Declarations
            StringBuilder _sb = new StringBuilder();
            string _sSql;
            string[] _saSql;
            decimal _cPriceToFollow;
            decimal _cPriceUpgraded;
            decimal _fcPriceLocalCurrency, _fcCurrencyExchangeRate, _fcTotalIncome;
            _fcTotalIncome = 0;

            int _iCurrency, _iNights;
            _cPriceToFollow = 0;
            _cPriceUpgraded = 0;
            _iNights = 0;
            decimal _fcTotalIncome_Rate;
            _fcTotalIncome_Rate = 0;
            ArrayList _aDisplayLines = new ArrayList();
            ArrayList _aCurrencies = new ArrayList();
            ArrayList _aNights = new ArrayList();
            #endregion Declarations

            bool _bAllowCoupon = false;
            // Both flags are true only when the stored parameter text equals "True" exactly, since
            // that is what true.ToString() yields; "true" or "1" leave them false.
            _bAllowCoupon = mdb.GetParam(Item.iItemId, "b_ClerkProd_ShowCouponValue") == true.ToString();
            bool _bHideAgent = mdb.GetParam(Item.iItemId, "b_ClerkProd_HideAgentValue") == true.ToString();

            // The XML is built as text: free-text values go through CStr.ParseXmlCompitible, while
            // ids and numbers are appended as they are.
            _sb.Append("<NewDataSet>");
            _sb.Append("<sRptName>" + CStr.ParseXmlCompitible(sRptName) + "</sRptName>");
            _sb.Append("<dtNow>" + EldeTro.dt.Now().ToString("yyyy-MM-dd HH:mm:ss") + "</dtNow>");
            _sb.Append("<iLang>" + iLang.ToString() + "</iLang>");
            _sb.Append("<bClerkFollowUp>" + 1.ToString() + "</bClerkFollowUp>");
            _sSql = mdb.SQLQuery("ClerkProduction");
            // The stored query may hold several '~'-separated statements, and only the first one
            // is used.
            _saSql = _sSql.Split(Convert.ToChar("~"));
            _sSql = _saSql[0];
            // The flag is true when the parent item's parameter equals "0", and the placeholder
            // then receives 1.
            bool _bisAllResLinesToMainClerk = mdb.GetParam(Item.iParentItemId, "bAllResLinesToMainClerk") == "0";
            _sSql = _sSql.Replace("@bAllResLinesToMainClerk", _bisAllResLinesToMainClerk ? "1" : "0");
            _sSql = _sSql.Replace("@bHeadOffice", bHeadOffice ? "1" : "0");
            _sSql = _sSql.Replace("@iItemId", Item.iItemId.ToString());
            _sSql = _sSql.Replace("@iCallCntr_ItemId", Item.iCallCntrItemId.ToString());
            _sSql = _sSql.Replace("@iClerkId", a_iClerkId.ToString());
            _sSql = _sSql.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd"));
            _sSql = _sSql.Replace("@dtEnd", dtEnd.ToString("yyyy-MM-dd"));

            // Exchange rates 1 and 2 from the token's array become SQL literals. Commas turn into
            // dots so that a culture with a decimal comma still gives parseable SQL, e.g. 3,75
            // becomes 3.75.
            _sSql = _sSql.Replace("@cExchangeRate_1",
                Convert.ToDecimal(_Token.aExchangeRates.GetValue(1)).ToString().Replace(",", "."));
            _sSql = _sSql.Replace("@cExchangeRate_2", Convert.ToDecimal(_Token.aExchangeRates.GetValue(2)).ToString()
                .Replace(",", "."));
            _sSql = _sSql.Replace("@iCountryCurrency", _Token.iCountryCurrency.ToString());
            _saSql = _sSql.Split(Convert.ToChar("~"));

            // Mode 0 keeps the creation-date filters. Any other value swaps both date-range
            // conditions to start dates, which works only if the template holds these exact texts;
            // otherwise the Replace calls change nothing.
            if (ByCreatedDate0_byOrderDate1 == 0)
            {
                _sSql = _saSql[0];
            }
            else
            {
                _sSql = _saSql[0];
                _sSql = _sSql.Replace("<= O.dtCreated AND O.dtCreated <", "<= R.dtStart AND R.dtStart <");
                _sSql = _sSql.Replace("<= R.dtCreated AND R.dtCreated <", "<= O.dtStart AND O.dtStart <");
            }

            // Removing the active-status filter lets canceled lines (iLineStatus 0) reach the loop
            // below, which flags them with iFollowUp 3. The text must match exactly to be removed.
            _sSql = _sSql.Replace("AND O.iStatus = 1 AND R.iLineStatus = 1", "");

            // The first table's DefaultView is sorted and edited in place, so both passes below
            // work on the same rows.
            var ds = mdb.ds(_sSql);
            var _dr = ds.Tables[0].DefaultView;
            // Within an order and Res0_1Add group, active lines come first and then lines by id.
            // Each successor line is compared only against the last root line seen before it in
            // this order.
            _dr.Sort = "iOrderId, Res0_1Add, iLineStatus desc, iLineId";

            DataRowView _drv;
            int _iLineId, _iPrevLineId, _row_iLineId = -1;
            int _iRes0_1Add;
            int _iLineStatus, _row_index = -1;
            decimal _row_cOrderLinePrice;

            for (int _r = 0; _r < _dr.Count; _r++)
            {
                _drv = _dr[_r];
                _iRes0_1Add = Convert.ToInt32(_drv["Res0_1Add"]);
                _iLineId = Convert.ToInt32(_drv["iLineId"]);
                _row_cOrderLinePrice = Convert.ToDecimal(_drv["cPrice"]);
                _iNights = Convert.ToInt32(_drv["iNights"]);
                _iLineStatus = Convert.ToInt32(_drv["iLineStatus"]);
                _iPrevLineId = Convert.ToInt32(_drv["iPrevLineId"]);
                // A root line (iPrevLineId 0) resets the comparison base, keeping its price, id
                // and row position. It is flagged 3 when canceled, or 1 when active with a price
                // of 0 or less.
                if (_iPrevLineId == 0)
                {
                    if (_iLineStatus == 0)
                        _drv["iFollowUp"] = 3; //canceled
                    else if (_iLineStatus == 1 && _row_cOrderLinePrice <= 0)
                        _drv["iFollowUp"] = 1; // 0 or - prices
                    _cPriceUpgraded = _row_cOrderLinePrice;
                    _row_iLineId = _iLineId;
                    _row_index = _r;

                }
                else if (_row_iLineId == _iPrevLineId && _row_cOrderLinePrice > _cPriceUpgraded)
                {
                    //upgraded and greater in price
                    _drv["iFollowUp"] = 2;
                    if (_row_index > -1)
                    {
                        _dr[_row_index]["iFollowUp"] = 2;
                    }
                }
            }

            int _iCurrClerk = -1;
            short _iRowClerk;

            // Re-sorting by clerk makes each clerk's flagged lines contiguous, so one <Clerk>
            // element is opened and closed per clerk. The iFollowUp values written in the first
            // pass are read back here.
            _dr.Sort = "iClerkId, iOrderId, Res0_1Add, iLineStatus, iLineId";
            for (int _r = 0; _r < _dr.Count; _r++)
            {
                // Only lines flagged in the first pass, with iFollowUp above 0, are reported.
                if (Convert.ToInt16(_dr[_r]["iFollowUp"]) > 0)
                {
                    // Clerk ids outside the Int16 range make Convert.ToInt16 throw
                    // OverflowException.
                    _iRowClerk = Convert.ToInt16(_dr[_r]["iClerkId"]);
                    if (_iRowClerk != _iCurrClerk)
                    {
                        // Before a new clerk opens, the previous one, if any, is closed with one
                        // <Total> per currency it used and then its local-currency total. The
                        // three lists and the per-clerk sum are cleared afterwards.
                        if (_iCurrClerk >= 0)
                        {
                            for (int _c = 0; _c < _aDisplayLines.Count; _c++)
                            {
                                _sb.Append("<Total>");
                                _sb.Append("<iCurrency>" + _aCurrencies[_c].ToString() + "</iCurrency>");
                                _sb.Append("<iNights>" + _aNights[_c].ToString() + "</iNights>");
                                _sb.Append("<cPrice>" + _aDisplayLines[_c].ToString() + "</cPrice>");
                                // cPrice carries the raw decimal text, while fcPrice uses N2,
                                // which follows the current culture, e.g. 1234.5 becomes 1,234.50
                                // under en-US.
                                _sb.Append("<fcPrice>" + Convert.ToDecimal(_aDisplayLines[_c]).ToString("N2") + "</fcPrice>");
                                _sb.Append("</Total>");
                            }
                            _sb.Append("<fcPriceLocalCurrency_Total>" + _fcTotalIncome_Rate.ToString("N2") + "</fcPriceLocalCurrency_Total>");
                            _fcTotalIncome_Rate = 0;
                            _aCurrencies.Clear();
                            _aDisplayLines.Clear();
                            _aNights.Clear();
                            _sb.Append("</Clerk>");

                        }
                        _sb.Append("<Clerk>");
                        _sb.Append("<iClerkId>" + _dr[_r]["iClerkId"].ToString() + "</iClerkId>");
                        _sb.Append("<sFullName>" + CStr.ParseXmlCompitible(_dr[_r]["sFullName"].ToString()) + "</sFullName>");
                        _iCurrClerk = _iRowClerk;
                    }
                    _sb.Append("<Table>");
                    _sb.Append("<iLineStatus>" + _dr[_r]["iLineStatus"].ToString() + "</iLineStatus>");
                    _sb.Append("<iFollowUp>" + _dr[_r]["iFollowUp"].ToString() + "</iFollowUp>");
                    _sb.Append("<iLineType>" + _dr[_r]["iLineType"].ToString() + "</iLineType>");
                    _sb.Append("<Res0_1Add>" + _dr[_r]["Res0_1Add"].ToString() + "</Res0_1Add>");
                    _sb.Append("<iItemId>" + _dr[_r]["iItemId"].ToString() + "</iItemId>");
                    _sb.Append("<iOrderId>" + _dr[_r]["iOrderId"].ToString() + "</iOrderId>");
                    _sb.Append("<dtCreated>" + Convert.ToDateTime(_dr[_r]["dtCreated"]).ToShortDateString() +
                        " " + Convert.ToDateTime(_dr[_r]["dtCreated"]).ToString("HH:mm") + "</dtCreated>");
                    _sb.Append("<dtStart>" + Convert.ToDateTime(_dr[_r]["dtStart"]).ToShortDateString() + "</dtStart>");
                    _sb.Append("<sDesc>" + CStr.ParseXmlCompitible(_dr[_r]["sDesc"].ToString()) + "</sDesc>");
                    _sb.Append("<sClientName>" + CStr.ParseXmlCompitible(_dr[_r]["sClientName"].ToString()) + "</sClientName>");


                    bool _bCoupon = Convert.ToBoolean(_dr[_r]["bCoupon"]);

                    // Priority of condition depends first to Coupon and after to Agent 
                    bool _isAgentOrder = Convert.ToInt32(_dr[_r]["iAgentId"]) > 0;
                    // A zeroed price also counts as 0 in every per-currency and local total below,
                    // not only in the displayed line.
                    if (_bCoupon && !_bAllowCoupon)
                    {
                        _cPriceToFollow = 0;
                    }
                    else if (_isAgentOrder && _bHideAgent)
                    {
                        _cPriceToFollow = 0;
                    }
                    else
                    {
                        _cPriceToFollow = Convert.ToDecimal(_dr[_r]["cPrice"]);
                    }
                    _sb.Append("<cPrice>" + _cPriceToFollow.ToString() + "</cPrice>");

                    _iCurrency = Convert.ToInt32(_dr[_r]["iCurrency"]);
                    _iNights = Convert.ToInt32(_dr[_r]["iNights"]);
                    _sb.Append("<iCurrency>" + _iCurrency.ToString() + "</iCurrency>");
                    _sb.Append("<iNights>" + _iNights.ToString() + "</iNights>");
                    _sb.Append("<cfPrice>" + _cPriceToFollow.ToString("N2") + "</cfPrice>");

                    // _aCurrencies, _aDisplayLines and _aNights are parallel lists: a currency's
                    // index in the first picks its price sum and nights sum in the others, so a
                    // new currency is appended to all three together.
                    int _iRowPos = _aCurrencies.IndexOf(_iCurrency);
                    if (_iRowPos == -1)
                    {
                        _aCurrencies.Add(_iCurrency);
                        _aDisplayLines.Add(0);
                        _aNights.Add(0);
                    }
                    _iRowPos = _aCurrencies.IndexOf(_iCurrency);
                    _aDisplayLines[_iRowPos] = Convert.ToDecimal(_aDisplayLines[_iRowPos]) + _cPriceToFollow;
                    _aNights[_iRowPos] = Convert.ToInt32(_aNights[_iRowPos]) + _iNights;

                    // A value that cannot convert, such as DBNull, falls back to a rate of 1,
                    // which leaves the price unconverted.
                    try
                    {
                        _fcCurrencyExchangeRate = Convert.ToDecimal(_dr[_r]["cExchangeRate"]);
                    }
                    catch
                    {
                        _fcCurrencyExchangeRate = 1;
                    }
                    // For example, a price of 200 at rate 3.6 gives 720, which is added both to
                    // this clerk's total and to the report-wide total.
                    _fcPriceLocalCurrency = _cPriceToFollow * _fcCurrencyExchangeRate;

                    _fcTotalIncome += _cPriceToFollow * _fcCurrencyExchangeRate;

                    _fcTotalIncome_Rate += _cPriceToFollow * _fcCurrencyExchangeRate;

                    _sb.Append("<cPriceLocalCurrency>" + _fcPriceLocalCurrency.ToString() + "</cPriceLocalCurrency>");
                    _sb.Append("<fcPriceLocalCurrency>" + _fcPriceLocalCurrency.ToString("N2") + "</fcPriceLocalCurrency>");

                    _sb.Append("</Table>");

                }
            }
            // Closes the last clerk, since no further clerk change in the loop would close it.
            // This is skipped when no line was flagged.
            if (_iCurrClerk >= 0)
            {
                for (int _c = 0; _c < _aDisplayLines.Count; _c++)
                {
                    _sb.Append("<Total>");
                    _sb.Append("<iCurrency>" + _aCurrencies[_c].ToString() + "</iCurrency>");
                    _sb.Append("<iNights>" + _aNights[_c].ToString() + "</iNights>");
                    _sb.Append("<cPrice>" + _aDisplayLines[_c].ToString() + "</cPrice>");
                    _sb.Append("<fcPrice>" + Convert.ToDecimal(_aDisplayLines[_c]).ToString("N2") + "</fcPrice>");
                    _sb.Append("</Total>");
                }
                _sb.Append("<fcPriceLocalCurrency_Total>" + _fcTotalIncome_Rate.ToString("N2") + "</fcPriceLocalCurrency_Total>");

                // this for last clerk iteration
                _sb.Append("</Clerk>");

            }

            // The report-wide total sits at root level under the same element name as the
            // per-clerk totals. With no flagged lines it is zero and no <Clerk> element appears.
            _sb.Append("<fcPriceLocalCurrency_Total>" + _fcTotalIncome.ToString("N2") + "</fcPriceLocalCurrency_Total>");

            _sb.Append("</NewDataSet>");

            return _sb.ToString();

        }
        #endregion xmlClerkFollowUp

        #region xmlIncomeRptGroupBy
        /// <summary>
        /// Returns a twelve-month income XML for one item. Rows are per sub item for MainItems, or
        /// per sub item and room for any other grouping, and each month is split into Lina and Adds
        /// columns.
        /// </summary>
        public static string xmlIncomeRptGroupBy(bool bHeadOffice, CMdb mdb, Int16 iItemId, eGroupBy_t eGroupBy,
            string sRptName, DateTime dtStart, DateTime dtEnd, eLang_t eLang)
        {
            string _sSql;
            StringBuilder _sb = new StringBuilder();

            DataSet _ds;
            int _iSubItemId, _iSubItemPos;
            int _iRoomsQty = 0;
            int _iNights, _iMonthOcuupation;
            short _iRoomId;
            decimal _cLina, _cAdds;
            ArrayList _aSubItems, _aDisplayLines;
            SI_MonthValues _row;

            // Column totals per calendar month, indexed by Month minus 1.
            Array _aTotal_Lina = Array.CreateInstance(typeof(decimal), 12);
            Array _aTotal_Adds = Array.CreateInstance(typeof(decimal), 12);
            // True only when the parameter text equals "True"; it then selects the _NoVat columns
            // in both monthly queries.
            bool bRptsWithNoVat = mdb.GetParam("bRptsWithNoVat") == bool.TrueString;

            _aDisplayLines = new ArrayList();
            _aSubItems = new ArrayList();


            // MainItems lists every sub item for a head office, and otherwise only the item's sub
            // items with iQty above 0. Each row's key is the sub item id.
            if (eGroupBy == eGroupBy_t.MainItems)
            {
                _sSql = "select iSubItemId, sName, iQty from SubItems";
                if (!bHeadOffice)
                {
                    _sSql = _sSql + " where iQty > 0 and iItemId = " + iItemId.ToString();
                }
                _sSql += " order by iSort, iSubItemId";

            }
            else
            {
                // Other groupings union a plain sub item row (room 0, sort -1) with one row per
                // named room from tblSIRoomsNames, or a room-0 row for a sub item without room
                // names. Rows are keyed as "subItemId;roomId".
                _sSql = "select iSubItemId, 0 as iRoomId, sName, '' as sRoomName, iQty, -1 as iSort from SubItems";
                _sSql = _sSql + " where iQty > 0 and iItemId = " + iItemId.ToString();
                _sSql += " UNION ";
                _sSql +=
                    "select SI.iSubItemId, case when tbl.iRoomId is null then 0 else tbl.iRoomId end as iRoomId, SI.sName, case when tbl.sRoomName is null then '' else tbl.sRoomName end as sRoomName, case when tbl.iRoomId is null then SI.iQty else 1 end as iQty, case when tbl.iSort is null then 0 else tbl.iSort end as iSort from SubItems as SI left join tblSIRoomsNames as tbl on SI.iSubItemId = tbl.iSubItemId";
                _sSql = _sSql + " where iQty > 0 and SI.iItemId = " + iItemId.ToString();
                _sSql += " order by iSort, iSubItemId";
            }

            _ds = mdb.ds(_sSql);

            for (int j = 0; j < _ds.Tables[0].Rows.Count; j++)
            {
                _row = new SI_MonthValues();

                _iSubItemId = Convert.ToInt32(_ds.Tables[0].Rows[j]["iSubItemId"]);
                _row.iSubItemId = _iSubItemId;
                _row.sName = _ds.Tables[0].Rows[j]["sName"].ToString();
                // _aSubItems and _aDisplayLines grow together, so a key's index in _aSubItems is
                // also its row's index in _aDisplayLines.
                if (eGroupBy == eGroupBy_t.MainItems)
                {
                    _aSubItems.Add(_iSubItemId);
                    _row.iRoomId = 0;
                    _row.sRoomName = "";
                    _row.iQty = Convert.ToInt16(_ds.Tables[0].Rows[j]["iQty"]);
                }
                else
                {
                    _iRoomId = Convert.ToInt16(_ds.Tables[0].Rows[j]["iRoomId"]);
                    _aSubItems.Add(_iSubItemId.ToString() + ";" + _iRoomId.ToString());
                    _row.iRoomId = _iRoomId;
                    _row.sRoomName = _ds.Tables[0].Rows[j]["sRoomName"].ToString();
                    // In room grouping each row counts as one room toward _iRoomsQty, whatever
                    // iQty the query returned; in MainItems the sub item's iQty is added instead.
                    _row.iQty = 1;
                }
                _iRoomsQty += _row.iQty;

                _row.aMonthValues_Lina = Array.CreateInstance(typeof(decimal), 12);
                _row.aMonthValues_Adds = Array.CreateInstance(typeof(decimal), 12);
                _aDisplayLines.Add(_row);
            }

            #region build _sSql queries
            _sSql = mdb.SQLQuery("RptKremmer");
            _sSql = mdb.RemoveRemarks(_sSql);
            _sSql = _sSql.Replace("@bHeadOffice", bHeadOffice ? "1" : "0");
            _sSql = _sSql.Replace("@iItemId", iItemId.ToString());
            _sSql = _sSql.Replace("@iLang", Convert.ToInt32(eLang).ToString());

            // Segments 6 and 7 of the '~'-separated query are the Lina and Adds statements. The
            // shared placeholders are filled before splitting, while the month bounds are filled
            // per month below.
            string[] _saSql = _sSql.Split(Convert.ToChar("~"));
            string _sSql_Lina = _saSql[6];
            if (eGroupBy == eGroupBy_t.MainItems)
            {
                // Replace acts on every uppercase SELECT in the segment. The appended GROUP BY
                // returns one sum per sub item, or per sub item and room with a null room counted
                // as 0.
                _sSql_Lina = _sSql_Lina.Replace("SELECT", "SELECT R.iSubItemId, ");
                _sSql_Lina += " GROUP BY R.iSubItemId";
            }
            else
            {
                _sSql_Lina = _sSql_Lina.Replace("SELECT", "SELECT R.iSubItemId, case when R.iRoomId is null then 0 else R.iRoomId end as iRoomId, ");
                _sSql_Lina += " GROUP BY R.iSubItemId, case when R.iRoomId is null then 0 else R.iRoomId end";
            }


            string _sSql_Adds = _saSql[7];
            // the adds query keeps only the part before its UNION
            int _sSql_HebRemoval = _sSql_Adds.IndexOf("UNION");
            if (_sSql_HebRemoval > 0)
            {
                _sSql_Adds = _sSql_Adds.Substring(0, _sSql_HebRemoval);
            }
            // The adds statement already holds a GROUP BY, which gains R.iSubItemId in MainItems;
            // room grouping only adds the columns to the SELECT list.
            if (eGroupBy == eGroupBy_t.MainItems)
            {
                _sSql_Adds = _sSql_Adds.Replace("SELECT", "SELECT R.iSubItemId, ");
                _sSql_Adds = _sSql_Adds.Replace("GROUP BY", "GROUP BY R.iSubItemId, ");
            }
            else
            {
                _sSql_Adds = _sSql_Adds.Replace("SELECT", "SELECT R.iSubItemId, case when R.iRoomId is null then 0 else R.iRoomId end as iRoomId, ");
            }
            #endregion build _sSql queries

            // Each step queries one window from _dtMonth up to the same day of the next month, so
            // a start on the 15th gives windows from the 15th to the 15th. Results land in the
            // slot of _dtMonth.Month, so a range longer than twelve months adds same-named months
            // of different years into one slot.
            for (DateTime _dtMonth = dtStart; _dtMonth < dtEnd; _dtMonth = _dtMonth.AddMonths(1))
            { /// Lina values
                _sSql = _sSql_Lina.Replace("@FirstDayOfMonth", _dtMonth.ToString("yyyy-MM-dd"));
                _sSql = _sSql.Replace("@LastDayOfMonth", _dtMonth.AddMonths(1).ToString("yyyy-MM-dd"));
                _ds = mdb.ds(_sSql);

                for (int j = 0; j < _ds.Tables[0].Rows.Count; j++)
                {
                    if (eGroupBy == eGroupBy_t.MainItems)
                    {
                        _iSubItemId = Convert.ToInt32(_ds.Tables[0].Rows[j]["iSubItemId"]);
                        _iSubItemPos = _aSubItems.IndexOf(_iSubItemId);
                    }
                    else
                    {
                        _iSubItemId = Convert.ToInt32(_ds.Tables[0].Rows[j]["iSubItemId"]);
                        _iRoomId = Convert.ToInt16(_ds.Tables[0].Rows[j]["iRoomId"]);
                        _iSubItemPos = _aSubItems.IndexOf(_iSubItemId.ToString() + ";" + _iRoomId.ToString());
                        // A room not listed as a row falls back to the sub item's room-0 row. If
                        // neither key exists, the index stays -1 and reading _aDisplayLines throws
                        // ArgumentOutOfRangeException.
                        if (_iSubItemPos == -1)
                            _iSubItemPos = _aSubItems.IndexOf(_iSubItemId.ToString() + ";" + (0).ToString());
                    }
                    int _iMonth = _dtMonth.Month;

                    if (!bRptsWithNoVat)
                    {
                        _cLina = Convert.ToDecimal(_ds.Tables[0].Rows[j]["cLina"]);
                    }
                    else //without VAT
                    {
                        _cLina = Convert.ToDecimal(_ds.Tables[0].Rows[j]["cLina_NoVat"]);
                    }
                    _aTotal_Lina.SetValue(Convert.ToDecimal(_aTotal_Lina.GetValue(_iMonth - 1)) + _cLina, _iMonth - 1);

                    // SetValue updates the stored row even if the cast yields a copy, because the
                    // month array is shared by reference.
                    _row = (SI_MonthValues)_aDisplayLines[_iSubItemPos];
                    _row.aMonthValues_Lina.SetValue(Convert.ToDecimal(_row.aMonthValues_Lina.GetValue(_iMonth - 1)) + _cLina, _iMonth - 1);
                }

                /// Adds values
                _sSql = _sSql_Adds.Replace("@FirstDayOfMonth", _dtMonth.ToString("yyyy-MM-dd"));
                _sSql = _sSql.Replace("@LastDayOfMonth",  _dtMonth.AddMonths(1).ToString("yyyy-MM-dd"));
                _ds = mdb.ds(_sSql);

                for (int j = 0; j < _ds.Tables[0].Rows.Count; j++)
                {
                    if (eGroupBy == eGroupBy_t.MainItems)
                    {
                        _iSubItemId = Convert.ToInt32(_ds.Tables[0].Rows[j]["iSubItemId"]);
                        _iSubItemPos = _aSubItems.IndexOf(_iSubItemId);
                    }
                    else
                    {
                        _iSubItemId = Convert.ToInt32(_ds.Tables[0].Rows[j]["iSubItemId"]);
                        _iRoomId = Convert.ToInt16(_ds.Tables[0].Rows[j]["iRoomId"]);
                        _iSubItemPos = _aSubItems.IndexOf(_iSubItemId.ToString() + ";" + _iRoomId.ToString());
                        if (_iSubItemPos == -1)
                            _iSubItemPos = _aSubItems.IndexOf(_iSubItemId.ToString() + ";" + (0).ToString());
                    }
                    int _iMonth = _dtMonth.Month;

                    if (!bRptsWithNoVat)
                    {
                        _cAdds = Convert.ToDecimal(_ds.Tables[0].Rows[j]["cAdds"]);
                        _iNights = Convert.ToInt32(_ds.Tables[0].Rows[j]["iNights"]);
                        _iMonthOcuupation = Convert.ToInt32(_ds.Tables[0].Rows[j]["iMonthOcuupation"]);
                        // Adds amounts are prorated by the nights that fall in this month: 900
                        // over 10 nights with 4 in the month gives 900*4/10 = 360. Zero nights
                        // give 0 rather than dividing by zero.
                        _cAdds = _iNights == 0 ? 0 : _cAdds * _iMonthOcuupation / _iNights;
                    }
                    else //without VAT 
                    {
                        _cAdds = Convert.ToDecimal(_ds.Tables[0].Rows[j]["cAdds_NoVat"]);
                        _iNights = Convert.ToInt32(_ds.Tables[0].Rows[j]["iNights"]);
                        _iMonthOcuupation = Convert.ToInt32(_ds.Tables[0].Rows[j]["iMonthOcuupation"]);
                        _cAdds = _iNights == 0 ? 0 : _cAdds * _iMonthOcuupation / _iNights;
                    }
                    _aTotal_Adds.SetValue(Convert.ToDecimal(_aTotal_Adds.GetValue(_iMonth - 1)) + _cAdds, _iMonth - 1);

                    _row = (SI_MonthValues)_aDisplayLines[_iSubItemPos];
                    _row.aMonthValues_Adds.SetValue(Convert.ToDecimal(_row.aMonthValues_Adds.GetValue(_iMonth - 1)) + _cAdds, _iMonth - 1);
                }

            }

            _sb.Append("<NewDataSet>");
            _sb.Append("<bIncome_0_Occupancy_1>0</bIncome_0_Occupancy_1>");

            _sb.Append("<sRptName>" + CStr.ParseXmlCompitible(sRptName) + "</sRptName>");

            // Month names come from the rows of MonthsSql's query (iMonth, sDesc), while each sub
            // item below always writes all twelve slots, 1 to 12.
            _ds = mdb.ds(MonthsSql(dtStart, dtEnd, eLang));
            _sb.Append("<Months>");
            for (int j = 0; j < _ds.Tables[0].Rows.Count; j++)
            {
                _sb.Append("<Month>");
                _sb.Append("<iMonth>" + _ds.Tables[0].Rows[j]["iMonth"].ToString() + "</iMonth>");
                _sb.Append("<sMonth>" + _ds.Tables[0].Rows[j]["sDesc"].ToString() + "</sMonth>");
                _sb.Append("</Month>");
            }
            _sb.Append("</Months>");

            _sb.Append("<Income>");
            for (int i = 0; i < _aDisplayLines.Count; i++)
            {
                _row = (SI_MonthValues)_aDisplayLines[i];
                _sb.Append("<SubItem>");
                _sb.Append("<iSubItemId>" + _row.iSubItemId.ToString() + "</iSubItemId>");
                if (eGroupBy == eGroupBy_t.MainItems)
                {
                    _sb.Append("<sSubItemName>" + CStr.ParseXmlCompitible(_row.sName) + "</sSubItemName>");
                }
                else
                {
                    // Room rows are named "sub item - room", and a row with an empty room name
                    // keeps just the sub item name.
                    _sb.Append("<sSubItemName>" + CStr.ParseXmlCompitible(_row.sName + (_row.sRoomName.Length > 0 ? " - " : "") + _row.sRoomName) + "</sSubItemName>");
                }
                for (int j = 0; j < 12; j++)
                {
                    _sb.Append("<Table>");
                    _sb.Append("<iMonth>" + (j + 1).ToString() + "</iMonth>");
                    // Values are written as the decimals' default text without formatting, and
                    // untouched months show 0.
                    _sb.Append("<cLina>" + _row.aMonthValues_Lina.GetValue(j) + "</cLina>");
                    _sb.Append("<cAdds>" + _row.aMonthValues_Adds.GetValue(j) + "</cAdds>");
                    _sb.Append("</Table>");
                }

                _sb.Append("</SubItem>");
            }

            _sb.Append("<Total>");
            // iRoomsQty is the room count summed while the rows were built.
            _sb.Append("<iRoomsQty>" + _iRoomsQty.ToString() + "</iRoomsQty>");
            for (int j = 0; j < 12; j++)
            {
                _sb.Append("<Table>");
                _sb.Append("<iMonth>" + (j + 1).ToString() + "</iMonth>");
                _sb.Append("<cLina>" + _aTotal_Lina.GetValue(j) + "</cLina>");
                _sb.Append("<cAdds>" + _aTotal_Adds.GetValue(j) + "</cAdds>");
                _sb.Append("</Table>");

            }
            _sb.Append("</Total>");
            _sb.Append("</Income>");
            _sb.Append("</NewDataSet>");

            return _sb.ToString();

        }
        #endregion xmlIncomeRptGroupBy
    }
}
