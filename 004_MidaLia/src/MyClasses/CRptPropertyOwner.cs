/*
 * Builds a property-owner statement. Fill first caches per-room owner data. It then turns CStat2
 * income rows (room nights and extras) into lines with derived prices and owner shares, and adds
 * general expense and room maintenance lines from named SQL queries, all into one in-memory list.
 * ds then copies that list into a single DataTable, dropping extras with no owner share and
 * writing amounts as whole-number text. Call Fill before ds. Amounts ending _1 are source amounts
 * divided by the line's exchange rate, and those ending _0 are multiplied back by it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MidaLia.MyClasses
{
    class CRptPropertyOwner
    {
        private EZMisc.CInfoToken _Token;
        private EZdb.CMdb _mdb;
        /// <summary>
        /// Stays null until the first Fill, then is reused by later calls. Keys are
        /// "itemId~roomId", for example "12~7".
        /// </summary>
        private Dictionary<string, GalvaRix.Reports.ST_RoomInfo> _lstRoomInfo;
        /// <summary>
        /// Each Fill appends to this list and nothing clears it. ds reads it.
        /// </summary>
        private List<CRptPropertyOwner_Line> _lst = new List<CRptPropertyOwner_Line>();
        /// <summary>
        /// Per-item cache of extras lists, shared by Fill and ds. The key is only the item id, so
        /// whichever method loads an item first decides which LoadFromDB overload filled the cached
        /// list.
        /// </summary>
        private Dictionary<short, GalvaRix.CExtrasList> _lstItems_lstExtras = new Dictionary<short, GalvaRix.CExtrasList>();
        /// <summary>
        /// Keeps the enum's default value unless the constructor finds the parameter equal to "1".
        /// </summary>
        private GalvaRix.Reports.eFixedField_t _eFixedField;

        public CRptPropertyOwner(EZMisc.CInfoToken a_Token, EZdb.CMdb a_mdb)
        {
            _mdb = a_mdb;
            _Token = a_Token;
            // Only the value "1" switches to Lina_amount. Any other
            // value leaves the enum at its default, and Fill compares that default with
            // PropOwner_Amount.
            if (_mdb.GetParam(_Token.iItemId, "iPropMng_FixedAmountType") == "1")
            {
                _eFixedField = GalvaRix.Reports.eFixedField_t.Lina_amount;
            }
        }

        /// <summary>
        /// Returns false if anything in the main block throws. Lines added before the failure stay
        /// in _lst. Exceptions from Fill_lstRoomInfo are not caught, because that call sits before
        /// the try.
        /// </summary>
        public bool Fill(DateTime dtStart, DateTime dtEnd)
        {
            bool rc = true;
            string sRptName = "";


            CRptPropertyOwner_Line o;
            System.Data.DataRow dr;
            string stQ;
            bool bHeadOffice = _Token.bHeadOffice;
            // Fixed to false here, so every date substitution below takes the first branch and
            // uses dtStart as given.
            bool bByAffectDate = false;


            if (_lstRoomInfo == null)
            {
                Fill_lstRoomInfo();
            }

            try
            {
                // Keeps one connection open across the many queries below. The finally block
                // resets this flag even when Fill fails.
                _mdb.bKeepConnOpen = true;

                GalvaRix.CStat2 oStat = new GalvaRix.CStat2(new EZdb.CDBInterface(_mdb), _Token.eLang);
                EldeTro.cStat2_ReportType_e eReportType = EldeTro.cStat2_ReportType_e.eExpenses;
                bool bAllParams = true;
                // Each row's iLineSource marks it as a room-night line or an extra line. The loop
                // turns every row into one CRptPropertyOwner_Line.
                var ds = oStat.dsIncomeDetails(GalvaRix.eFillSource_t.UserRequest, _Token.iItemId, 0, sRptName, dtStart, dtEnd, eReportType, bAllParams);

                System.Data.DataSet ds1;

                for (int r = 0; r < ds.Tables[0].Rows.Count; r++)
                {
                    dr = ds.Tables[0].Rows[r];
                    o = new CRptPropertyOwner_Line();
                    o.iItemId = Convert.ToInt16(dr["iItemId"]);
                    o.iSubItemId = Convert.ToInt16(dr["iSubItemId"]);
                    o.iReservationsLineId = Convert.ToInt32(dr["iReservationLineId"]);
                    o.iRoomId = Convert.ToInt16(dr["iRoomId"]);
                    o.iOrderId = Convert.ToInt32(dr["iOrderId"]);
                    o.eRptPropOwnerLineType = (GalvaRix.Reports.eRptPropOwnerLineType_t)Convert.ToInt32(dr["iLineSource"]);
                    if (o.eRptPropOwnerLineType == GalvaRix.Reports.eRptPropOwnerLineType_t.Extra)
                    {
                        o.iAddsLineId = Convert.ToInt32(dr["iAddsLineId"]);
                    }
                    o.dtStart = Convert.ToDateTime(dr["dtStart"]);
                    if (o.eRptPropOwnerLineType == GalvaRix.Reports.eRptPropOwnerLineType_t.Lina)
                    {
                        // The row's end date is the last night, so adding a day gives the night
                        // count. For example, start 1 March and end 3 March become dtEnd 4 March
                        // and 3 nights. Other line types keep iNights at 0.
                        o.dtEnd = Convert.ToDateTime(dr["dtEnd"]).AddDays(1);
                        o.iNights = Convert.ToInt16(o.dtEnd.Subtract(o.dtStart).Days);
                    }
                    else
                    {
                        o.dtEnd = Convert.ToDateTime(dr["dtEnd"]);
                    }

                    if (o.iRoomId > 0)
                    {
                        // Throws KeyNotFoundException for a room missing from the room info. The
                        // outer catch turns that into a false result.
                        var st = _lstRoomInfo[o.iItemId.ToString() + "~" + o.iRoomId.ToString()];
                        o.iPropOwnerId = st.iPropertyOwnerId;
                        o.cPropOwnerPercent = st.cPropertyOwnerPercent;
                        o.iRoomsGroup = st.iRoomGroup;
                        o.sRoomName = st.sRoomName;
                        o.sSIName = st.sSIName;

                        if (o.eRptPropOwnerLineType == GalvaRix.Reports.eRptPropOwnerLineType_t.Lina)
                        {
                            // The paid flag is true when an active join of the owner-plus type
                            // exists for this line. Room nights match on the reservation line id,
                            // and extras match on the adds line id with the extras join type. The
                            // query yields only 1 or 0.
                            stQ = string.Format("select case when count(ileftId) > 0 then 1 else 0 end from tblJoins where iItemId = {0} and ileftId = {1} and bActive = 1 and iJoinType = {2}",
                                o.iItemId, o.iReservationsLineId, (short)EldeTro.eJoinType_t.ePropertyOwnerPlus);
                        }
                        else
                        {
                            stQ = string.Format("select case when count(ileftId) > 0 then 1 else 0 end from tblJoins where iItemId = {0} and ileftId = {1} and bActive = 1 and iJoinType = {2}",
                                o.iItemId, o.iAddsLineId, (short)EldeTro.eJoinType_t.ePropertyOwnerPlusExtras);
                        }

                        o.bPaid = _mdb.ExecuteIntScalar(stQ) == 1;


                        if (o.eRptPropOwnerLineType == GalvaRix.Reports.eRptPropOwnerLineType_t.Lina)
                        {
                            stQ = string.Format("select sRemark from tblRemarks where iItemId = {0} and iRefId = {1} and iRefType = {2}",
                                o.iItemId, o.iOrderId, (int)EldeTro.etblTextRefType_t.Reservation);

                            // The remark is looked up by order id. Any failure is ignored and the
                            // remark stays "".
                            try
                            {
                                o.sRemark = _mdb.ExecuteScaler(stQ);
                                if (o.sRemark == null)
                                {
                                    o.sRemark = "";
                                }
                            }
                            catch { }
                        }

                    }
                    else
                    {
                        // Lines with no room (id 0 or less) get no owner, a zero percent, and a
                        // translated "Block Room" caption.
                        o.iPropOwnerId = 0;
                        o.cPropOwnerPercent = 0;
                        o.iRoomsGroup = 0;
                        o.sRoomName = "";
                        o.sSIName = _Token.Dictionary.Translate("Block") + " " + _Token.Dictionary.Translate("Room");

                    }

                    o.cExchangeRate = Convert.ToDecimal(dr["cExchangeRate"]);
                    o.iCurrency = Convert.ToInt16(dr["iCurrency"]);

                    if (o.eRptPropOwnerLineType == GalvaRix.Reports.eRptPropOwnerLineType_t.Lina)
                    {
                        // Converts by dividing by the exchange rate. A rate of 0 gives 0 instead
                        // of throwing. For example, cLina 700 at rate 3.5 gives 200.
                        o.cGrossPrice = o.cExchangeRate == 0 ? 0 : Convert.ToDecimal(dr["cLina"]) / o.cExchangeRate;
                    }
                    else
                    {
                        o.cGrossPrice = o.cExchangeRate == 0 ? 0 : Convert.ToDecimal(dr["cExtras"]) / o.cExchangeRate;

                        int iOrderedExtraId = Convert.ToInt32(dr["iExtraId"]);
                        GalvaRix.CExtrasList lstExtras;
                        // Loads each item's extras list once, then reuses it for every later line
                        // of that item.
                        if (_lstItems_lstExtras.ContainsKey(o.iItemId))
                        {
                            lstExtras = _lstItems_lstExtras[o.iItemId];
                        }
                        else
                        {
                            lstExtras = new GalvaRix.CExtrasList(new EZdb.CDBInterface(_mdb));
                            lstExtras.LoadFromDB(o.iItemId, EldeTro.eItemsType_t.Room_item, _Token.eLang);
                            _lstItems_lstExtras.Add(o.iItemId, lstExtras);
                        }

                        GalvaRix.CExtra obj = lstExtras.GetExtraBy_iExtraId(iOrderedExtraId);
                        if (obj != null && obj.cPropertyOwnerPercent > 0)
                        {
                            // This works the full price back from the owner's portion. For
                            // example, an owner part of 30 at 20% with rate 1 gives a gross of 100
                            // * 30 / 20 = 150. As in the line above, a rate of 0 gives 0.
                            o.cGrossPrice = o.cExchangeRate == 0 ? 0 : 100 * Convert.ToDecimal(dr["cExtras_PropertyOwner"]) / obj.cPropertyOwnerPercent / o.cExchangeRate;
                        }
                    }
                    o.iExtraId = Convert.ToInt16(dr["iExtraId"]);
                    o.iAgentId = Convert.ToInt16(dr["iAgentId"]);
                    o.iClientId = Convert.ToInt32(dr["iClientId"]);
                    o.sClientName = dr["sClientName"].ToString();

                    o.cPropertyOwnerFixed = Convert.ToDecimal(dr["cPropertyOwnerFixed"]);
                    o.cAgentFixed = Convert.ToDecimal(dr["cAgentFixed"]);

                    // Fixed amounts apply to the whole order, so they are split evenly over its
                    // active lines of type 0. For example, a fixed 300 over 3 lines gives 100
                    // each. A count of 0, or a failed query that leaves 1, keeps the full amount.
                    if (o.cPropertyOwnerFixed > 0 || o.cAgentFixed > 0)
                    {
                        stQ = string.Format("select count(iLineId) from Reservations where iItemId = {0} and iOrderId = {1} and iLineType = 0 and iLineStatus = 1",
                            o.iItemId, o.iOrderId);
                        int iLinesCount = 1;
                        try
                        {
                            iLinesCount = _mdb.ExecuteIntScalar(stQ);
                        }
                        catch { }

                        if (iLinesCount == 0)
                        {
                            iLinesCount = 1;
                        }
                        if (iLinesCount > 1)
                        {
                            o.cPropertyOwnerFixed = o.cPropertyOwnerFixed / iLinesCount;
                            o.cAgentFixed = o.cAgentFixed / iLinesCount;
                        }
                    }

                    // A fixed agent amount replaces the row's agent commission. Otherwise cAgent
                    // is divided by the rate, with a rate of 0 treated as 1. This differs from the
                    // gross price, where a rate of 0 gives 0.
                    if (o.cAgentFixed > 0)
                    {
                        o.cAgent_1 = o.cAgentFixed;
                    }
                    else
                    {
                        o.cAgent_1 = Convert.ToDecimal(dr["cAgent"]) / (o.cExchangeRate == 0 ? 1 : o.cExchangeRate);
                    }


                    // The net price after the agent. For example, gross 200 and agent 20 give 180.
                    o.cPrice_1 = o.cGrossPrice - o.cAgent_1;


                    // In PropOwner_Amount mode the fixed amount is itself the owner's share.
                    // Otherwise it replaces the gross price and the share is worked from it. For
                    // example, fixed 500, agent 50 and 40% give (500 - 50) * 40 / 100 = 180.
                    if (o.cPropertyOwnerFixed > 0)
                    {
                        if (_eFixedField == GalvaRix.Reports.eFixedField_t.PropOwner_Amount)
                        {
                            o.cPropOwner_1 = o.cPropertyOwnerFixed;
                        }
                        else
                        {
                            o.cGrossPrice = o.cPropertyOwnerFixed;
                            o.cPrice_1 = o.cGrossPrice - o.cAgent_1;
                            o.cPropOwner_1 = o.cPrice_1 * o.cPropOwnerPercent / 100;
                        }
                    }

                    
                    else
                    {
                        switch (o.eRptPropOwnerLineType)
                        {
                            case GalvaRix.Reports.eRptPropOwnerLineType_t.Lina:
                                // For example, a net price of 180 with a 40% owner percent gives
                                // 72.
                                o.cPropOwner_1 = o.cPrice_1 * o.cPropOwnerPercent / 100;
                                break;

                            // Extras use the extra's own owner percent. If the extra is not found
                            // or its percent is 0, cPropOwner_1 stays 0, and ds later leaves the
                            // line out.
                            case GalvaRix.Reports.eRptPropOwnerLineType_t.Extra:
                                int iOrderedExtraId = Convert.ToInt32(dr["iExtraId"]);
                                GalvaRix.CExtrasList lstExtras;
                                if (_lstItems_lstExtras.ContainsKey(o.iItemId))
                                {
                                    lstExtras = _lstItems_lstExtras[o.iItemId];
                                }
                                else
                                {
                                    lstExtras = new GalvaRix.CExtrasList(new EZdb.CDBInterface(_mdb));
                                    lstExtras.LoadFromDB(o.iItemId, EldeTro.eItemsType_t.Room_item, _Token.eLang);
                                    _lstItems_lstExtras.Add(o.iItemId, lstExtras);
                                }

                                GalvaRix.CExtra obj = lstExtras.GetExtraBy_iExtraId(iOrderedExtraId);
                                if (obj != null && obj.cPropertyOwnerPercent > 0)
                                {
                                    o.cPropOwner_1 = o.cPrice_1 * obj.cPropertyOwnerPercent / 100;
                                }

                                break;
                        }
                    }

                    // Converts back by multiplying by the rate. Lines with a rate of 0 end with
                    // both _0 amounts at 0.
                    o.cPrice_0 = o.cPrice_1 * o.cExchangeRate;
                    o.cPropOwner_0 = o.cPropOwner_1 * o.cExchangeRate;

                    _lst.Add(o);
                }

                // Uses the first '~'-separated part of the named query and fills its placeholders
                // as text. Dates are written as yyyy-MM-dd.
                stQ = _mdb.SQLQuery("RptExpensesGroupByRoom");
                stQ = stQ.Split('~')[0];
                stQ = stQ.Replace("@bHeadOffice", _Token.bHeadOffice ? "1" : "0");
                stQ = stQ.Replace("@iItemId", _Token.iItemId.ToString());
                stQ = stQ.Replace("@iSubItemId", "0");
                stQ = stQ.Replace("@iHPIndex", "-1");
                if (!bByAffectDate)
                {
                    stQ = stQ.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd"));
                }
                else
                {

                    stQ = stQ.Replace("@dtStart", dtStart.AddMonths(-3).ToString("yyyy-MM-dd"));
                }
                stQ = stQ.Replace("@dtEnd", dtEnd.ToString("yyyy-MM-dd"));
                // string.Replace acts on every case-sensitive "WHERE" in the text. It limits rows
                // to expenses with a positive sub item and no parent line.
                stQ = stQ.Replace("WHERE", "WHERE E.iSubItemId > 0 and E.iParentLineId = 0 and ");

                ds1 = _mdb.ds(stQ);


                if (ds1.Tables[0].Rows.Count > 0)
                {
                    for (int r = 0; r < ds1.Tables[0].Rows.Count; r++)
                    {
                        dr = ds1.Tables[0].Rows[r];
                        o = new CRptPropertyOwner_Line();
                        // Expense lines have no exchange rate (cExchangeRate stays 0). The one
                        // input amount becomes the gross price, the net price and the owner share
                        // in both currencies. The currency is the country currency.
                        o.bPaid = Convert.ToBoolean(dr["bPaid"]);
                        o.cPrice_0 = o.cPrice_1 = o.cGrossPrice = Convert.ToDecimal(dr["cInputAmount"]);
                        o.cPropOwner_1 = o.cPropOwner_0 = o.cPrice_1;
                        o.dtEnd = o.dtStart = Convert.ToDateTime(dr["dtValue"]);
                        o.eRptPropOwnerLineType = GalvaRix.Reports.eRptPropOwnerLineType_t.Expense;
                        o.iCurrency = _Token.iCountryCurrency;
                        o.iExtraId = Convert.ToInt16(dr["iExpenseId"]);
                        o.iItemId = Convert.ToInt16(dr["iItemId"]);
                        o.iOrderId = 0;
                        o.iPropOwnerId = Convert.ToInt32(dr["iPropertyOwner_ClientId"]);
                        o.iRoomId = Convert.ToInt16(dr["iRoomId"]);
                        o.iRoomsGroup = Convert.ToInt16(dr["iRoomsGroup"]);
                        o.iSubItemId = Convert.ToInt32(dr["iSubItemId"]);
                        o.sRoomName = dr["sSubItemName"].ToString();
                        o.sSIName = dr["sRoomName"].ToString();
                        o.sDesc = dr["sDesc"].ToString();
                        o.iAddsLineId = Convert.ToInt32(dr["iLineId"]);

                        // A non-empty remark is appended to the description after " - ".
                        if (dr["sRemark"].ToString().Length > 0)
                        {
                            o.sDesc += " - " + dr["sRemark"].ToString();
                        }


                        _lst.Add(o);
                    }
                }

                // Uses the fifth '~'-separated part (index 4) of the RoomMaintenance query.
                stQ = _mdb.SQLQuery("RoomMaintenance");
                stQ = stQ.Split('~')[4];
                stQ = stQ.Replace("@bHeadOffice", bHeadOffice ? "1" : "0");
                stQ = stQ.Replace("@iItemId", _Token.iItemId.ToString());
                stQ = stQ.Replace("@iSubItemId", "0");
                if (!bByAffectDate)
                {
                    stQ = stQ.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd"));
                }
                else
                {

                    stQ = stQ.Replace("@dtStart", dtStart.AddMonths(-3).ToString("yyyy-MM-dd"));
                }
                stQ = stQ.Replace("@dtEnd", dtEnd.ToString("yyyy-MM-dd"));

                ds1 = _mdb.ds(stQ);

                if (ds1.Tables[0].Rows.Count > 0)
                {
                    for (int r = 0; r < ds1.Tables[0].Rows.Count; r++)
                    {
                        dr = ds1.Tables[0].Rows[r];
                        o = new CRptPropertyOwner_Line();
                        o.bPaid = Convert.ToBoolean(dr["bPaid"]);
                        // Maintenance lines use the cost exactly as expense lines use the input
                        // amount.
                        o.cPrice_0 = o.cPrice_1 = o.cGrossPrice = Convert.ToDecimal(dr["cCost"]);
                        o.cPropOwner_1 = o.cPropOwner_0 = o.cPrice_1;
                        o.dtEnd = o.dtStart = Convert.ToDateTime(dr["dtValue"]);
                        o.eRptPropOwnerLineType = GalvaRix.Reports.eRptPropOwnerLineType_t.Maint;
                        o.iCurrency = _Token.iCountryCurrency;
                        o.iItemId = Convert.ToInt16(dr["iItemId"]);
                        o.iOrderId = 0;
                        o.iPropOwnerId = Convert.ToInt32(dr["iPropertyOwner_ClientId"]);
                        o.iRoomId = Convert.ToInt16(dr["iRoomId"]);
                        o.iRoomsGroup = Convert.ToInt16(dr["iRoomsGroup"]);
                        o.iSubItemId = Convert.ToInt32(dr["iSubItemId"]);
                        o.sRoomName = dr["sSubItemName"].ToString();
                        o.sSIName = dr["sRoomName"].ToString();                        
                        o.sDesc = dr["sDesc"].ToString();
                        o.iAddsLineId = Convert.ToInt32(dr["iLineId"]);
                        _lst.Add(o);
                    }
                }

            }
            catch (Exception e)
            {
                rc = false;
            }
            finally
            {
                _mdb.bKeepConnOpen = false;
            }

            return rc;
        }

        /// <summary>
        /// Builds one table named "StatTable" from _lst, one row per line. The exception is extra
        /// lines whose owner share is 0, which are skipped. Amounts are stored as N0 text in
        /// decimal-typed columns, so they hold values rounded to whole units. If any row throws,
        /// the method returns null.
        /// </summary>
        public System.Data.DataSet ds()
        {
            System.Data.DataSet ds = new System.Data.DataSet();
            System.Data.DataTable dt = new System.Data.DataTable("StatTable");
            ds.Tables.Add(dt);
            try
            {
                ds.Tables[0].Columns.Add("iLineType", typeof(short));
                ds.Tables[0].Columns.Add("iItemId", typeof(short));
                ds.Tables[0].Columns.Add("iOrderId", typeof(Int32));
                ds.Tables[0].Columns.Add("iSubItemId", typeof(int));
                ds.Tables[0].Columns.Add("iRoomId", typeof(short));
                ds.Tables[0].Columns.Add("sRoomId", typeof(int));
                ds.Tables[0].Columns.Add("sSubItemName", typeof(string));
                ds.Tables[0].Columns.Add("iCurrency", typeof(short));
                ds.Tables[0].Columns.Add("iCountryCurrency", typeof(short));
                ds.Tables[0].Columns.Add("cGrossPrice", typeof(decimal));
                ds.Tables[0].Columns.Add("cAgent_1", typeof(decimal));
                ds.Tables[0].Columns.Add("cPrice_1", typeof(decimal));
                ds.Tables[0].Columns.Add("cAveragePricePerNight_0", typeof(string));
                ds.Tables[0].Columns.Add("cAveragePricePerNight_1", typeof(string));
                ds.Tables[0].Columns.Add("cPrice_0", typeof(decimal));
                ds.Tables[0].Columns.Add("cPropertyOwner_1", typeof(decimal));
                ds.Tables[0].Columns.Add("cPropertyOwner_0", typeof(decimal));
                ds.Tables[0].Columns.Add("sDesc", typeof(string));
                ds.Tables[0].Columns.Add("iReservationLineId", typeof(int));
                ds.Tables[0].Columns.Add("iAddsLineId", typeof(int));
                ds.Tables[0].Columns.Add("iClientId", typeof(int));
                ds.Tables[0].Columns.Add("iAgentId", typeof(int));
                ds.Tables[0].Columns.Add("sClientName", typeof(string));
                ds.Tables[0].Columns.Add("sAgentName", typeof(string));
                ds.Tables[0].Columns.Add("dtStart", typeof(DateTime));
                ds.Tables[0].Columns.Add("idtStart1", typeof(int));
                ds.Tables[0].Columns.Add("dtEnd", typeof(DateTime));
                ds.Tables[0].Columns.Add("dtValue", typeof(DateTime));
                ds.Tables[0].Columns.Add("iNights", typeof(short));
                ds.Tables[0].Columns.Add("iPropertyOwnerId", typeof(int));
                ds.Tables[0].Columns.Add("cPropertyOwnerPercent", typeof(decimal));
                ds.Tables[0].Columns.Add("iRoomsGroup", typeof(short));
                ds.Tables[0].Columns.Add("bPaid", typeof(Int16));
                ds.Tables[0].Columns.Add("sPropertyOwnerRemark", typeof(string));
                ds.Tables[0].Columns.Add("iPropertyOwnerRemarkLength", typeof(Int32));
            }
            catch { }

            System.Data.DataRow r;

            for (short ii = 0; ii < _lst.Count; ii++)
            {
                CRptPropertyOwner_Line o = _lst[ii];
                bool bOk = true;

                // This drops the extras that Fill gave no owner share, such as ones whose extra
                // was not found.
                if (o.eRptPropOwnerLineType == GalvaRix.Reports.eRptPropOwnerLineType_t.Extra)
                {
                    if (o.cPropOwner_1 == 0)
                    {
                        bOk = false;
                    }
                }

                if (bOk)
                {
                    try
                    {
                        r = ds.Tables[0].NewRow();
                        r["iLineType"] = (int)o.eRptPropOwnerLineType;
                        r["iItemId"] = o.iItemId;
                        r["iSubItemId"] = o.iSubItemId;
                        r["iOrderId"] = o.iOrderId;
                        r["iRoomId"] = o.iRoomId;

                        try
                        {
                            // Joins the item id, a "0", and the room id as digits. For example,
                            // item 12 and room 7 give 1207. If the text will not convert to an
                            // int, the room id alone is used.
                            r["sRoomId"] = Convert.ToInt32(o.iItemId.ToString() + "0" + o.iRoomId.ToString());
                        }
                        catch
                        {
                            r["sRoomId"] = Convert.ToInt32(o.iRoomId.ToString());
                        }


                        r["iSubItemId"] = o.iSubItemId;
                        // Rooms show as "sub item - room". Lines with no room show only sSIName,
                        // such as "Block Room".
                        r["sSubItemName"] = o.sSIName + (o.iRoomId > 0 ? " - " : "") + o.sRoomName;

                        switch (o.eRptPropOwnerLineType)
                        {
                            case GalvaRix.Reports.eRptPropOwnerLineType_t.Extra:

                                GalvaRix.CExtrasList lstExtras;
                                if (_lstItems_lstExtras.ContainsKey(o.iItemId))
                                {
                                    lstExtras = _lstItems_lstExtras[o.iItemId];
                                }
                                else
                                {
                                    // This load uses the overload without an item type, unlike
                                    // Fill. It only runs if Fill never cached this item.
                                    lstExtras = new GalvaRix.CExtrasList(new EZdb.CDBInterface(_mdb));
                                    lstExtras.LoadFromDB(o.iItemId, _Token.eLang);
                                    _lstItems_lstExtras.Add(o.iItemId, lstExtras);
                                }

                                // Only extras, expenses and maintenance lines set sDesc.
                                // Room-night lines leave the column unset.
                                r["sDesc"] = lstExtras.GetExtraBy_iExtraId(o.iExtraId).sDesc;
                                break;

                            case GalvaRix.Reports.eRptPropOwnerLineType_t.Expense:
                            case GalvaRix.Reports.eRptPropOwnerLineType_t.Maint:
                                r["sDesc"] = o.sDesc;
                                break;
                        }

                        r["iPropertyOwnerId"] = o.iPropOwnerId;
                        r["iRoomsGroup"] = o.iRoomsGroup;
                        r["iReservationLineId"] = o.iReservationsLineId;
                        r["iAddsLineId"] = o.iAddsLineId;
                        r["iAgentId"] = o.iAgentId;
                        r["iClientId"] = o.iClientId;
                        r["sClientName"] = o.sClientName;
                        r["dtStart"] = o.dtStart;
                        // Days since 2001-01-01. For example, a start of 2001-01-31 gives 30.
                        r["idtStart1"] = (o.dtStart - Convert.ToDateTime("2001-01-01")).Days;
                        r["dtEnd"] = o.dtEnd;
                        r["dtValue"] = o.dtStart;
                        r["iNights"] = o.iNights;
                        r["iCurrency"] = o.iCurrency;
                        r["iCountryCurrency"] = _Token.iCountryCurrency;
                        r["cGrossPrice"] = o.cGrossPrice.ToString("N0");
                        r["cAgent_1"] = o.cAgent_1.ToString("N0");
                        r["cPrice_1"] = o.cPrice_1.ToString("N0");
                        // Average price per night, 0 for lines without nights. For example, gross
                        // 300 at rate 2 over 3 nights gives 200 in the _0 column and 100 in the _1
                        // column.
                        r["cAveragePricePerNight_0"] = (o.iNights == 0 ? 0 : (o.cGrossPrice * o.cExchangeRate) / o.iNights).ToString("N0");
                        r["cAveragePricePerNight_1"] = (o.iNights == 0 ? 0 : (o.cGrossPrice) / o.iNights).ToString("N0");
                        r["cPrice_0"] = o.cPrice_0.ToString("N0");
                        r["cPropertyOwner_1"] = o.cPropOwner_1.ToString("N0");
                        r["cPropertyOwner_0"] = o.cPropOwner_0.ToString("N0");
                        r["bPaid"] = o.bPaid ? 1 : 0;
                        r["sPropertyOwnerRemark"] = o.sRemark;
                        // The length is converted to text and stored in an Int32 column.
                        r["iPropertyOwnerRemarkLength"] = o.sRemark.Length.ToString();


                        ds.Tables[0].Rows.Add(r);
                    }
                    catch (Exception e)
                    {
                        // After this, later iterations fail on the null ds and land here again, so
                        // the method returns null.
                        ds = null;
                    }
                }
            }

            return ds;
        }

        /// <summary>
        /// Fills the room info cache from the 31st '~'-separated part (index 30) of the Misc query
        /// for the token's item. A duplicate "item~room" key throws ArgumentException, which
        /// reaches the caller of Fill.
        /// </summary>
        private void Fill_lstRoomInfo()
        {
            _lstRoomInfo = new Dictionary<string, GalvaRix.Reports.ST_RoomInfo>();

            string sSql = _mdb.SQLQuery("Misc");
            sSql = sSql.Split('~')[30];
            sSql = sSql.Replace("@iItemId", _Token.iItemId.ToString());

            System.Data.DataSet ds = _mdb.ds(sSql);

            for (int r = 0; r < ds.Tables[0].Rows.Count; r++)
            {

                System.Data.DataRow dr = ds.Tables[0].Rows[r];
                GalvaRix.Reports.ST_RoomInfo st = new GalvaRix.Reports.ST_RoomInfo();

                st.iItemId = Convert.ToInt16(dr["iItemId"]);
                st.iSubItemId = Convert.ToInt32(dr["iSubItemId"]);
                st.iRoomId = Convert.ToInt16(dr["iRoomId"]);
                st.cPropertyOwnerPercent = Convert.ToDecimal(dr["cPropertyOwnerPercent"]);
                st.cManagementFee = Convert.ToDecimal(dr["cManagementFee"]);
                st.iPropertyOwnerId = Convert.ToInt32(dr["iPropertyOwnerId"]);
                st.iRoomGroup = Convert.ToInt16(dr["iRoomGroup"]);
                st.sRoomName = dr["sRoomName"].ToString();
                st.sSIName = dr["sSubItemName"].ToString();

                _lstRoomInfo.Add(st.iItemId.ToString() + "~" + st.iRoomId.ToString(), st);
            }
        }


    }

    /// <summary>
    /// One line of the property-owner statement, as CRptPropertyOwner.Fill builds it.
    /// </summary>
    class CRptPropertyOwner_Line
    {
        public GalvaRix.Reports.eRptPropOwnerLineType_t eRptPropOwnerLineType;
        public short iItemId;
        public int iSubItemId;
        public short iRoomId;
        public int iOrderId;
        public int iReservationsLineId;
        public int iAddsLineId;
        public short iExtraId;
        public short iAgentId;
        public int iClientId;
        public string sClientName = "";
        public int iPropOwnerId;
        public decimal cPropOwnerPercent;
        public short iRoomsGroup;
        public string sRoomName = "";
        public string sSIName = "";
        public string sDesc = "";
        public string sRemark = "";
        public DateTime dtStart;
        public DateTime dtEnd;
        public short iNights;
        public bool bPaid;
        public short iCurrency;
        public decimal cExchangeRate;
        public decimal cGrossPrice;
        public decimal cAgentFixed;
        public decimal cAgent_1;
        public decimal cPrice_0;
        public decimal cPrice_1;
        public decimal cPropertyOwnerFixed;
        public decimal cPropOwner_0;
        public decimal cPropOwner_1;
    }
}
