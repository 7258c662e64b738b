/*
 * Builds the rows of a property owner report for a date range, where dtStart is inclusive and
 * dtEnd is exclusive. Fill runs four groups of stored SQL: reservation rent lines, extras,
 * internal expenses and room maintenance. It turns each row it keeps into a CRptPropOwner_Line_2
 * appended to _lstLines, working out the owner share, the agent commission, currency conversions,
 * management fee lines and paid flags on the way. ds() then flattens _lstLines into one
 * "StatTable" DataTable, so Fill must run before ds(). Fill_lstRoomInfo loads the room lookup the
 * first time any section meets a room, and that lookup is shared by all sections. Both public
 * methods set _mdb.bKeepConnOpen for their run and clear it in a finally block.
 */
using System;
using System.Collections.Generic;
using EZMisc;
using EZdb;
using System.Data;
using GalvaRix;
using GalvaRix.Reports;

namespace MidaLia.MyClasses
{
    /// <summary>
    /// Holds the settings passed to the constructor and the lines collected by Fill. Nothing clears
    /// _lstLines, so a second Fill call appends to the lines of the first.
    /// </summary>
    class CRptPropOwner_2
    {
        CInfoToken _Token;
        bool _bHeadOffice;
        CMdb _mdb;
        short _iItemId;
        Dictionary<String, GalvaRix.Engine.CRoomInfo> _lstRooms;
        /// <summary>
        /// Room lookup keyed "iItemId~iRoomId". It stays null until the first row with a room, and
        /// the null check before each use triggers Fill_lstRoomInfo.
        /// </summary>
        Dictionary<string, ST_RoomInfo> _lstRoomInfo;
        /// <summary>
        /// Agent list, created and filled only when the first reservation row with iAgentId &gt; 0
        /// appears, then reused for every later row.
        /// </summary>
        CLstAgents _lstAgents;
        /// <summary>
        /// Report lines in the order Fill adds them: rent lines, each followed at most by its
        /// management fee line, then extras, internal expenses and maintenance. ds() emits them in
        /// this order.
        /// </summary>
        List<CRptPropOwner_Line_2> _lstLines = new List<CRptPropOwner_Line_2>();
        Dictionary<short, GalvaRix.CExtrasList> _lstItems_lstExtras = new Dictionary<short, GalvaRix.CExtrasList>();

        /// <summary>
        /// Only stores the arguments; no query runs until Fill is called.
        /// </summary>
        public CRptPropOwner_2(CInfoToken a_Token, bool bHeadOffice, CMdb mdb, 
            short iItemId)
        {
            _Token = a_Token;
            _bHeadOffice = bHeadOffice;
            _mdb = mdb;
            _iItemId= iItemId;
        }

        /// <summary>
        /// Returns false when an exception escapes the local try blocks. Lines appended before the
        /// failure stay in _lstLines, so ds() still reports them. The end date is treated as
        /// exclusive: the reservation and extras queries receive dtEnd minus one day.
        /// </summary>
        public bool Fill(DateTime dtStart, DateTime dtEnd, Int32 iPropertyOwnerId)
        {
            bool bSucc = true;
            // Keys already used for management fee lines, so that each item, room and report month
            // gets one fee line even when several rent rows share it.
            Dictionary<String, String> lstAddedManagementFee = new Dictionary<string, string>();
            // Owner names by owner id, cached for the whole Fill run so that each owner's name is
            // queried once across all four sections.
            Dictionary<Int32, String> lstClientsNames = new Dictionary<Int32, string>();
            Int32 i;
            try
            {
                // Keeps one connection open across the many queries below; the finally block at
                // the end of Fill turns it off again on both success and failure.
                _mdb.bKeepConnOpen = true;
                String sSql;
                String[] asTemp;
                DataSet ds;
                eFixedField_t eFixedField = eFixedField_t.PropOwner_Amount;
                Decimal cExchangeRate, cAgentFixed, cPropertyOwnerFixed, cPrice, cAgent, cPropertyOwner, cLocalAmount, cAgentPercent, cPaid;
                Decimal cPropertyOwnerPercent, cPrice_AllLine, cAgent_AllLine, cPaid_ByClient;
                Int16 iMonthIndex;
                DateTime dtValue;
                DataRow dr;
                Boolean bPaid;
                Int16 iRoomId;
                Int32 iOrderId, iReservationLineId;
                Decimal cLineManagementFee, cVat;
                Dictionary<string, short> dPaid;
                Dictionary<string, short> dPaid_Adds;
                string sSqlPaid;
                Dictionary<string, string> dAllOrdersRemarks;
                {
                    try
                    {
                        bool bRptWith0Vat = _mdb.GetParam(_iItemId,
                             "bRptsWithNoVat")
                             == true.ToString();
                    }
                    catch
                    {
                    }
                }

                // In the default mode a fixed owner amount replaces the percentage share (see the
                // block after the conversion). Parameter value "1" instead uses the fixed amount
                // to rescale the price of the row.
                eFixedField = eFixedField_t.PropOwner_Amount;
                if (_mdb.GetParam(_iItemId, "iPropMng_FixedAmountType") == "1")
                    eFixedField = eFixedField_t.Lina_amount;
                // When set, a monthly slice's report start is moved to the first day of its month
                // in the slice calculation further down.
                Boolean bMonthlyCoordinatePayments = _mdb.GetParam(_iItemId, "MnthlyPay_CoordinatePayments") == "1";
                cExchangeRate = cPropertyOwnerFixed = cPropertyOwner = cLocalAmount = cPaid = 0;
                iMonthIndex = -1;
                // 7/2 is 3.5, and formatting it with "N2" in the current culture gives "3.50" or
                // "3,50". The character at index 1 is therefore the culture's decimal separator.
                // The extras section uses it to parse decimal text that comes from the database
                // with a '.' separator.
                Decimal cSeparatorSample = (decimal)7 / (decimal)2;
                String sDecimalSeparator = cSeparatorSample.ToString("N2").Substring(1, 1);
                bool bReceiptOnly = _mdb.GetParam(_Token.GetItem(_iItemId).iInvoiceItemId, "bRecieptsOnly") == true.ToString();
                // Called before any report query is built, so the queries below read whatever this
                // call updates.
                CStatRpts.UpdOrdes_CalcColumns(_Token, _bHeadOffice, _mdb, _iItemId);
                // The stored query text holds several SQL statements separated by '~'.
                // Placeholders are filled by plain text replacement, so every occurrence of each
                // placeholder is replaced.
                sSql = _mdb.SQLQuery("PropertyOwnerRpt2");
                sSql = sSql.Replace("@iItemId", _iItemId.ToString());
                sSql = sSql.Replace("@iInvoiceItemId", _Token.GetItem(_iItemId).iInvoiceItemId.ToString());
                sSql = sSql.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd"));
                // The query gets the last included day: dtEnd is exclusive for Fill, so one day is
                // taken off. For example, a range ending on the first of a month becomes the last
                // day of the previous month.
                sSql = sSql.Replace("@dtEnd", dtEnd.AddDays(-1).ToString("yyyy-MM-dd"));
                sSql = sSql.Replace("@iCountryCurrency", _Token.iCountryCurrency.ToString());
                // Any ',' in the rate text is turned into '.' so that the number is a valid SQL
                // decimal literal whatever the culture's decimal separator is.
                sSql = sSql.Replace("@cExchangeRate_1", _Token.aExchangeRates.GetValue(1).ToString().Replace(",", "."));
                sSql = sSql.Replace("@cExchangeRate_2", _Token.aExchangeRates.GetValue(2).ToString().Replace(",", "."));
                sSql = sSql.Replace("@bByInvoices", "0".ToString());
                // VAT defaults to zero when the parameter is missing or does not convert to a
                // decimal.
                var cVat_Temp = Decimal.Zero;
                try
                {
                    cVat_Temp = Convert.ToDecimal(_mdb.GetParam(_Token.iInvoiceItemId, "cVat"));
                }
                catch (Exception)
                {
                }
                sSql = sSql.Replace("@cVat", cVat_Temp.ToString().Replace(",", "."));
                // The same split array is reused later in Fill: section 9 is the rent-line query
                // run below, section 8 is the per-line paid sum, section 10 is the extras query,
                // and sections 6 and 7 are the extras paid sums.
                asTemp = sSql.Split(new Char[] { Convert.ToChar("~") });
                sSql = asTemp[9];
                // Narrows the query to one owner by prefixing the condition to the WHERE text;
                // String.Replace does this for every "WHERE" in the section. An id of zero or less
                // keeps all owners.
                if (iPropertyOwnerId > 0)
                    sSql = sSql.Replace("WHERE", "WHERE J3_POwner.iLeftId = " + iPropertyOwnerId.ToString() + " and ");

                // dPaid and dPaid_Adds are used as sets (the value is always 1): a key is present
                // when an active join exists for the line. Only joins with dtRepl later than two
                // years before now are loaded.
                dPaid = new Dictionary<string, short>();
                dPaid_Adds = new Dictionary<string, short>();
                sSqlPaid = "select iItemId, ileftId as RLL_iLineId, iRightId as iReservationLineId from tblJoins where iItemId = {0} and bActive = 1 and iJoinType = {1} and dtRepl > '{2}'";
                sSqlPaid = String.Format(sSqlPaid, _iItemId, 16, DateTime.Now.AddYears(-2).ToString("yyyy-MM-dd"));
                ds = _mdb.ds(sSqlPaid);
                // Keys are "item~RLL_iLineId~reservation line". A duplicate key makes Add throw;
                // the empty catch skips it, so the first row wins.
                for (i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    dr = ds.Tables[0].Rows[i];
                    try
                    {
                        dPaid.Add(dr["iItemId"].ToString() + "~" + dr["RLL_iLineId"].ToString() + "~" + dr["iReservationLineId"].ToString(), Convert.ToInt16(1));
                    }
                    catch (Exception e)
                    {
                    }
                }
                // Same set for extras lines, keyed "item~iAddsLineId", from the join type for
                // property owner extras.
                sSqlPaid = "select iItemId, ileftId as iAddsLineId from tblJoins where iItemId = {0} and bActive = 1 and iJoinType = {1} and dtRepl > '{2}'";
                sSqlPaid = String.Format(sSqlPaid, _iItemId, (int)EldeTro.eJoinType_t.ePropertyOwnerPlusExtras, DateTime.Now.AddYears(-2).ToString("yyyy-MM-dd"));
                ds = _mdb.ds(sSqlPaid);
                for (i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    dr = ds.Tables[0].Rows[i];
                    try
                    {
                        dPaid_Adds.Add(dr["iItemId"].ToString() + "~" + dr["iAddsLineId"].ToString(), Convert.ToInt16(1));
                    }
                    catch (Exception e)
                    {
                    }
                }
                // Owner remarks keyed "item~order". Because duplicates are skipped, only the first
                // remark returned for an order is kept.
                dAllOrdersRemarks = new Dictionary<string, string>();
                sSqlPaid = "select iItemId, iRefId as iOrderId, sRemark from tblRemarks where iItemId = {0} and iRefType = {1} and dtRepl > '{2}'";
                sSqlPaid = String.Format(sSqlPaid, _iItemId, (int)EldeTro.etblTextRefType_t.PropertyOwnerRemark, DateTime.Now.AddYears(-2).ToString("yyyy-MM-dd"));
                ds = _mdb.ds(sSqlPaid);
                for (i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    dr = ds.Tables[0].Rows[i];
                    try
                    {
                        dAllOrdersRemarks.Add(dr["iItemId"].ToString() + "~" + dr["iOrderId"].ToString(), dr["sRemark"].ToString());
                    }
                    catch (Exception e)
                    {
                    }
                }

                CDBInterface dbInterface = new CDBInterface(_mdb, null, _Token.Cache);

                ds = _mdb.ds(sSql);
                // One rent line per kept row. Rows are skipped only by the cancelled-status check;
                // every other row produces a line.
                for (i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    dr = ds.Tables[0].Rows[i];
                    Int16 iStatus = Convert.ToInt16(dr["iStatus"]);
                    try
                    {
                        iOrderId = Convert.ToInt32(dr["iOrderId"]);
                    }
                    catch (Exception e)
                    {
                        // A missing or non-numeric order id becomes 0 for the invoice check below.
                        // The line field itself is read again later without a fallback.
                        iOrderId = 0;
                    }
                    if (iStatus == 0)  // in case of Cancelled, show it only if it is followed by an invoice
                    {
                        var NotFwdToAcconting_DontPrint = false;
                        Int16 iItemId = Convert.ToInt16(dr["iItemId"]);
                        // Counts the invoices with iInvoiceType <= 3 for this order in the item's
                        // invoice item. The cancelled row is kept only when the count is positive;
                        // if the count is zero or the query fails, the row is skipped.
                        sSql = String.Format("select count(*) from InvoiceHeader where iItemId = {0} and iResItemId = {1} and iOrderId = {2} and iInvoiceType <= 3",
                        _Token.GetItem(iItemId).iInvoiceItemId, iItemId, iOrderId);
                        try
                        {
                            NotFwdToAcconting_DontPrint = (_mdb.ExecuteIntScalar(sSql) > 0); 
                        }
                        catch (Exception e)
                        {}
                        if (!NotFwdToAcconting_DontPrint)
                            continue;
                    }
                    CRptPropOwner_Line_2 RptLine;
                    // The line is added to _lstLines before its fields are set. If a later
                    // conversion in this row throws, the partly filled line stays in the list
                    // while Fill returns false.
                    RptLine = new CRptPropOwner_Line_2();
                    RptLine.eRptPropOwnerLineType = eRptPropOwnerLineType_t.Lina;
                    _lstLines.Add(RptLine);
                    iRoomId = 0;
                    iMonthIndex = -1;
                    iReservationLineId = 0;
                    // Resets the per-row amounts so that nothing carries over from the previous
                    // row. cAgent is not reset here but is always assigned before it is read.
                    cAgentFixed = cPropertyOwnerFixed = cAgentPercent = cExchangeRate = cLineManagementFee = cLocalAmount = cPaid = cPrice = 0;
                    RptLine.iItemId = Convert.ToInt16(dr["iItemId"]);
                    RptLine.iStatus = Convert.ToInt16(dr["iStatus"]);
                    RptLine.iSubItemId = Convert.ToInt32(dr["iSubItemId"]);
                    RptLine.iReservationLineId = Convert.ToInt32(dr["iReservationLineId"]);
                    RptLine.iOrderId = Convert.ToInt32(dr["iOrderId"]);
                    RptLine.bMonthly = Convert.ToBoolean(dr["bMonthly"]);
                    RptLine.iCurrency = Convert.ToInt16(dr["iCurrency"]);
                    RptLine.iAgentId = Convert.ToInt16(dr["iAgentId"]);
                    RptLine.iClientId = Convert.ToInt16(dr["iClientId"]);
                    // When the agent id is not in the list, the lookup throws and the catch sets
                    // the commission percent and the agent client id to 0.
                    if (RptLine.iAgentId > 0)
                    {
                        if (RptLine.iAgentId > 0 && _lstAgents == null)
                        {
                            _lstAgents = new CLstAgents(_Token, _mdb);
                            _lstAgents.Fill();
                        }
                        try
                        {
                            cAgentPercent = _lstAgents.lst[RptLine.iAgentId].cPercent;
                            RptLine.iAgentClientId = _lstAgents.lst[RptLine.iAgentId].iClientId;
                        }
                        catch (Exception e)
                        {
                            cAgentPercent = 0;
                            RptLine.iAgentClientId = 0;
                        }
                    }
                    RptLine.dtStart = Convert.ToDateTime(dr["dtStart"]);
                    RptLine.dtEnd = Convert.ToDateTime(dr["dtEnd"]);
                    // iMonthIndex stays -1 when the column does not convert. -1 marks a line that
                    // is not a monthly slice, and both the paid query and the report dates test
                    // for it.
                    try
                    {
                        iMonthIndex = Convert.ToInt16(dr["iMonthIndex"]);
                    }
                    catch (Exception e)
                    {

                    }
                    RptLine.iMonthIndex = iMonthIndex;
                    cPaid = 0;
                    // Paid sum for this reservation line from section 8. A month index of -1 is
                    // sent as 0. A failing query or a null result leaves cPaid at 0, and
                    // RptLine.cPaid is set only when the sum is positive.
                    sSql = asTemp[8];
                    sSql = sSql.Replace("@iRefId", RptLine.iReservationLineId.ToString());
                    sSql = sSql.Replace("@iMonthIndex",
                        (iMonthIndex != -1)
                            ? iMonthIndex.ToString() : 0.ToString());
                    try
                    {
                        cPaid = Convert.ToDecimal(_mdb.ExecuteScaler(sSql));
                    }
                    catch (Exception e)
                    {
                    }
                    if (cPaid > 0)
                        RptLine.cPaid = cPaid;
                    // Kept for the paid-by-client test near the end of the row.
                    Decimal cPaid_Sum = cPaid;
                    try
                    {
                        cAgentFixed = Convert.ToDecimal(dr["cAgentFixed"]);
                    }
                    catch (Exception e)
                    {
                    }
                    try
                    {
                        cExchangeRate = Convert.ToDecimal(dr["cExchangeRate"]);
                    }
                    catch
                    {
                    }
                    try
                    {
                        cPrice = Convert.ToDecimal(dr["cLina_1"]);
                    }
                    catch
                    {
                    }
                    try
                    {
                        cPropertyOwnerFixed = Convert.ToDecimal(dr["cPropertyOwnerFixed"]);
                    }
                    catch
                    {
                    }
                    // A fixed agent or owner amount belongs to the whole order, so it is split
                    // evenly over the order's active reservation lines. For example, a fixed owner
                    // amount of 900 on an order with 3 lines gives 300 per line. A count of 0, or
                    // a failing count query, divides by 1.
                    if (cPropertyOwnerFixed > 0 || cAgentFixed > 0)
                    {
                        sSql = String.Format("select count(iLineId) from Reservations where iItemId = {0} and iOrderId = {1} and iLineType = 0 and iLineStatus = 1",
                            RptLine.iItemId, RptLine.iOrderId);
                        var iRes_Cnt_ResLines = 1;
                        try
                        {
                            iRes_Cnt_ResLines = _mdb.ExecuteIntScalar(sSql);
                        }
                        catch (Exception e)
                        {
                        }
                        if (iRes_Cnt_ResLines == 0)
                            iRes_Cnt_ResLines = 1;
                        if (iRes_Cnt_ResLines > 1)
                        {
                            cPropertyOwnerFixed /= iRes_Cnt_ResLines;
                            cAgentFixed /= iRes_Cnt_ResLines;
                        }
                    }
                    try
                    {
                        DateTime dtStart2 = Convert.ToDateTime(dr["dtStart"]);
                    }
                    catch { }
                    try
                    {
                        DateTime dtEnd2 = Convert.ToDateTime(dr["dtEnd"]);
                    }
                    catch { }
                    try
                    {
                        iRoomId = Convert.ToInt16(dr["iRoomId"]);
                    }
                    catch (Exception e)
                    {
                    }
                    // Rows with a room take the owner, percentage, group, name and management fee
                    // from the room lookup. An item/room pair missing from the lookup throws
                    // KeyNotFoundException, and Fill then returns false.
                    if (iRoomId > 0)
                    {
                        RptLine.iRoomId = iRoomId;
                        if (_lstRoomInfo == null)
                            Fill_lstRoomInfo();
                        ST_RoomInfo ST_RoomInfo = _lstRoomInfo[RptLine.iItemId.ToString() + "~" + RptLine.iRoomId.ToString()];
                        RptLine.iPropOwnerId = ST_RoomInfo.iPropertyOwnerId;
                        if (!lstClientsNames.ContainsKey(RptLine.iPropOwnerId))
                            lstClientsNames.Add(RptLine.iPropOwnerId, _mdb.sClientName(_Token.GetItem(RptLine.iItemId), RptLine.iPropOwnerId));
                        RptLine.sPropOwnerName = lstClientsNames[RptLine.iPropOwnerId];
                        cPropertyOwnerPercent = ST_RoomInfo.cPropertyOwnerPercent;
                        RptLine.iRoomsGroup = ST_RoomInfo.iRoomGroup;
                        RptLine.sDesc = _Token.Dictionary.Translate("Rent");
                        RptLine.sRoomName = ST_RoomInfo.sRoomName;
                        // Only monthly lines take the room's management fee; other lines keep 0,
                        // so no fee line is created for them.
                        if (RptLine.bMonthly)
                            cLineManagementFee = ST_RoomInfo.cManagementFee;
                        if (RptLine.eRptPropOwnerLineType == eRptPropOwnerLineType_t.Lina)
                        {
                            // Builds the key in dPaid's "item~RLL_iLineId~reservation line" format
                            // from this row's values.
                            var ileftId = Convert.ToInt32(dr["RLL_iLineId"]);
                            RptLine.bPaid = dPaid.ContainsKey(RptLine.iItemId.ToString() + "~" + ileftId.ToString()
                                + "~" + RptLine.iReservationLineId.ToString());
                        }
                        else
                            RptLine.bPaid = dPaid_Adds.ContainsKey(RptLine.iItemId.ToString() + "~" + RptLine.iAddsLineId.ToString());
                        // The remark comes from the preloaded dAllOrdersRemarks set instead of a
                        // query per row.
                        if (dAllOrdersRemarks.ContainsKey(RptLine.iItemId.ToString() + "~" + RptLine.iOrderId.ToString()))
                            RptLine.sRemark = dAllOrdersRemarks[RptLine.iItemId.ToString() + "~" + RptLine.iOrderId.ToString()];
                    }
                    else
                    {
                        // Rows without a room get owner 0 and percentage 0, so their owner share
                        // works out to zero unless a fixed owner amount replaces it.
                        RptLine.iPropOwnerId = 0;
                        cPropertyOwnerPercent = 0;
                        RptLine.iRoomsGroup = 0;
                        RptLine.sDesc = "";
                        RptLine.sRoomName = _Token.Dictionary.Translate("Block") + " " + _Token.Dictionary.Translate("Room");
                    }
                    // Works out the month slice. A reservation starting on the 15th with
                    // iMonthIndex 2 gets a slice starting two months later on the 15th, or on the
                    // 1st of that month when payments are coordinated. The slice ends one month
                    // after its start, but never after the reservation's dtEnd, and it never
                    // starts before dtStart (snapping month 0 to the 1st would otherwise move it
                    // earlier). Non-monthly lines keep the reservation's own dates.
                    RptLine.dtStart_ForRpt = RptLine.dtStart.AddMonths((iMonthIndex != -1) ? iMonthIndex : 0);
                    if (iMonthIndex != -1)
                        if (bMonthlyCoordinatePayments)
                            RptLine.dtStart_ForRpt = RptLine.dtStart_ForRpt.AddDays(-1 * RptLine.dtStart_ForRpt.Day + 1);
                    if (iMonthIndex == -1)
                        RptLine.dtEnd_ForRpt = RptLine.dtEnd;
                    else
                    {
                        RptLine.dtEnd_ForRpt = RptLine.dtStart_ForRpt.AddMonths(1);
                        if (RptLine.dtEnd_ForRpt > RptLine.dtEnd)
                            RptLine.dtEnd_ForRpt = RptLine.dtEnd;
                        if (RptLine.dtStart_ForRpt < RptLine.dtStart)
                            RptLine.dtStart_ForRpt = RptLine.dtStart;
                    }
                    // In Lina_amount mode the fixed amount rescales the price: price = fixed ×
                    // (cLina_1 / cUnitPrice). For example, fixed 300, cLina_1 2000 and unit price
                    // 1000 give a price of 600; a unit price of 0 gives 0. The fixed amount is
                    // then zeroed so that the later fixed-owner branch does not apply.
                    if (cPropertyOwnerFixed > 0
                        && eFixedField == GalvaRix.Reports.eFixedField_t.Lina_amount)
                    {
                        var cUnitPrice = Convert.ToDecimal(dr["cUnitPrice"]);
                        if (cUnitPrice == Decimal.Zero)
                            cPrice = Decimal.Zero;
                        else
                            cPrice = cPropertyOwnerFixed * (cPrice / cUnitPrice);
                        cPropertyOwnerFixed = Decimal.Zero;
                    }

                    // Full price in local currency, stored as cPrice_0.
                    cPrice_AllLine = (cPrice * cExchangeRate);
                    // A fixed commission takes priority over the percentage. Example: price 1000
                    // with a 10 percent agent and no fixed amount gives a commission of 100.
                    if (cAgentFixed > Decimal.Zero)
                        cAgent = cAgentFixed;
                    else
                        cAgent = cPrice * (cAgentPercent / Convert.ToDecimal(100));
                    cAgent_AllLine = Decimal.Zero;
                    // In local currency the net amount is simply converted by the row's rate: rate
                    // 1, price 1000 and commission 100 give 900.
                    if (RptLine.iCurrency == _Token.iCountryCurrency)
                        cAgent_AllLine = cExchangeRate * (cPrice - cAgent);
                    else
                    {
                        decimal cSumAgentPrice = 0;
                        decimal cSumAgentPrice_LocalValues = 0;
                        sSql = String.Format("select IH.iInvoiceInternalKey, IH.iInvoiceType, IL.cAmount, IL.cExchangeRate, IL.iCurrency, IL.iRefType, IL.iRefId from InvoiceHeader as IH " +
                                "inner join InvoiceLines as IL on IH.iItemId = IL.iItemId and IH.iInvoiceInternalKey = IL.iInvoiceInternalKey where " +
                                "IH.iItemId = {0} and IH.iInvoiceType <= 3 and IH.iResItemId = {1} and IH.iOrderId = {2} ", _Token.GetItem(RptLine.iItemId).iInvoiceItemId, RptLine.iItemId, RptLine.iOrderId);
                        DataSet dsInvoices_Lines = _mdb.ds(sSql);
                        sSql = String.Format("select IH.dtCreated, IH.iInvoiceInternalKey, IH.iInvoiceType, IL.cAmount, IL.cExchangeRate, IL.iCurrency, 0 as iRefType, 0 as iRefId from InvoiceHeader as IH " +
                                "inner join InvoiceTender as IL on IH.iItemId = IL.iItemId and IH.iInvoiceInternalKey = IL.iInvoiceInternalKey where " +
                                "IH.iItemId = {0} and IH.iInvoiceType = 1 and IH.iResItemId = {1} and IH.iOrderId = {2} ", _Token.GetItem(RptLine.iItemId).iInvoiceItemId, RptLine.iItemId, RptLine.iOrderId);
                        DataSet dsInvoices_Tenders = _mdb.ds(sSql);

                        // -1 means the order's active line count has not been queried yet; it is
                        // queried at most once per row and stays -1 if the query fails.
                        var iCountLinesInRpt_Cache = -1;
                        decimal cExRate_NonLocal = cExchangeRate;
                        var bAlreadySavedNonLocalCurrExRate = false;
                        var bFoundRelevantLocalAgentAmount = true;
                        var lst_NonLocalAgentPrices = new List<KeyValuePair<decimal, decimal>>();
                        foreach (DataRow dr_Temp in dsInvoices_Lines.Tables[0].Rows)
                        {
                            var iInternalKey_Temp = Convert.ToInt32(dr_Temp["iInvoiceInternalKey"]);
                            var InvoiceType_Temp = Convert.ToInt16(dr_Temp["iInvoiceType"]);
                            var iCurrency_Temp = Convert.ToInt16(dr_Temp["iCurrency"]);
                            var iRefType_Temp = Convert.ToInt16(dr_Temp["iRefType"]);
                            var iRefId_Temp = Convert.ToInt32(dr_Temp["iRefId"]);
                            // Only invoice lines in the row's own foreign currency are taken into
                            // account; local-currency lines and other currencies are ignored.
                            if (iCurrency_Temp != _Token.iCountryCurrency && iCurrency_Temp == RptLine.iCurrency)
                            {
                                // A line that points at this reservation line (iRefType 1 with
                                // this id) needs no count. Any other line triggers the count of
                                // the order's active lines, which decides below whether the line
                                // can still be attributed to this reservation line.
                                if (iRefType_Temp == 1 && iRefId_Temp == RptLine.iReservationLineId)
                                { }
                                else
                                {
                                    if (iCountLinesInRpt_Cache == -1)
                                    {
                                        sSql = String.Format("select count(iLineId) from Reservations where iItemId = {0} and iOrderId = {1} and iLineType = 0 and iLineStatus = 1",
                                            RptLine.iItemId, RptLine.iOrderId);
                                        try
                                        {
                                            iCountLinesInRpt_Cache = _mdb.ExecuteIntScalar(sSql);
                                        }
                                        catch (Exception e)
                                        {
                                        }
                                    }
                                }
                                var cExRate_Line = Decimal.One;
                                // An invoice line counts toward this reservation line only when it
                                // has iRefType 1 and either the order has exactly one active line
                                // or the line refers to this reservation line. Credit documents
                                // (type 3) are negated. Foreign amounts and their local values are
                                // summed separately, and each pair is kept for the weighted
                                // average.
                                if (iRefType_Temp == 1)
                                    if (iCountLinesInRpt_Cache == 1 || iRefId_Temp == RptLine.iReservationLineId)
                                    {
                                        decimal cLineAmount = Convert.ToDecimal(InvoiceType_Temp == 3 ? -1 : 1) * Convert.ToDecimal(dr_Temp["cAmount"]);
                                        cExRate_Line = Convert.ToDecimal(dr_Temp["cExchangeRate"]);
                                        cSumAgentPrice_LocalValues = cSumAgentPrice_LocalValues + (cLineAmount * cExRate_Line);
                                        cSumAgentPrice = cSumAgentPrice + cLineAmount;
                                        lst_NonLocalAgentPrices.Add(new KeyValuePair<decimal, decimal>(cLineAmount, cExRate_Line));
                                    }
                                bFoundRelevantLocalAgentAmount = true;

                                // cExRate_NonLocal starts as the row's rate. The first invoice
                                // rate other than 1 replaces it, and after that any lower rate on
                                // a matching invoice line lowers it further, so it ends as the
                                // smallest rate seen.
                                if (!bAlreadySavedNonLocalCurrExRate && cExRate_Line != Decimal.One)
                                {
                                    cExRate_NonLocal = cExRate_Line;
                                    bAlreadySavedNonLocalCurrExRate = true;
                                }

                                if (Convert.ToDecimal(dr_Temp["cExchangeRate"]) < cExRate_NonLocal)
                                    cExRate_NonLocal = Convert.ToDecimal(dr_Temp["cExchangeRate"]);
                            }
                        }
                        // Tender rates of 1 or 0 are ignored. Among the other tender rates, the
                        // first replaces the rate unless an invoice line already did, and any
                        // lower one then lowers it. Rows that fail to convert are skipped.
                        foreach (DataRow dr_Temp in dsInvoices_Tenders.Tables[0].Rows)
                        {
                            try
                            {
                                var cExchangeRate_Tender = Convert.ToDecimal(dr_Temp["cExchangeRate"]);
                                if (cExchangeRate_Tender != Decimal.One && cExchangeRate_Tender != Decimal.Zero)
                                {
                                    if (!bAlreadySavedNonLocalCurrExRate)
                                    {
                                        cExRate_NonLocal = cExchangeRate_Tender;
                                        bAlreadySavedNonLocalCurrExRate = true;
                                    }
                                    if (cExchangeRate_Tender < cExRate_NonLocal)
                                        cExRate_NonLocal = cExchangeRate_Tender;
                                }
                            }
                            catch { }
                        }
                        // When the invoiced foreign sum is positive and covers the net (price
                        // minus commission), the whole net is converted at the amount-weighted
                        // average of the invoice rates. For example, 500 at 3.5 and 500 at 3.7
                        // give 3600 / 1000 = 3.6, so a net of 900 becomes 3240.
                        if (cSumAgentPrice > Decimal.Zero && (cPrice - cAgent <= cSumAgentPrice) && lst_NonLocalAgentPrices.Count>0)
                        {
                            decimal cWeightedRateSum = 0;
                            decimal cAmountSum = 0;
                            foreach (var keyValuePair_Temp in lst_NonLocalAgentPrices)
                            {
                                cWeightedRateSum = cWeightedRateSum + keyValuePair_Temp.Key * keyValuePair_Temp.Value;
                                cAmountSum = cAmountSum + keyValuePair_Temp.Key;
                            }
                            // The divisor is the sum of the amounts, and this sum is positive here
                            // because cSumAgentPrice > 0 was checked above.
                            var cAverageAgentExRate = cWeightedRateSum / cAmountSum;
                            cAgent_AllLine = (cPrice - cAgent) * cAverageAgentExRate;
                        }
                        else
                        {
                            // Otherwise the invoiced part keeps its own local value and the rest
                            // is converted at cExRate_NonLocal, because the flag is true from its
                            // declaration on. Example: net 900 with 400 invoiced at 3.5 gives 1400
                            // plus 500 × 3.5 = 1750, which is 3150. With no invoices,
                            // cExRate_NonLocal is still the row's rate.
                            cAgent_AllLine = cSumAgentPrice_LocalValues;
                            cAgent_AllLine += (bFoundRelevantLocalAgentAmount ? cExRate_NonLocal : cExchangeRate) * (cPrice - cAgent - cSumAgentPrice);
                        }
                    }

                    // Owner share of the local net amount: 3240 at 70 percent gives 2268.
                    cPropertyOwner = Convert.ToDecimal(cAgent_AllLine) * Convert.ToDecimal(cPropertyOwnerPercent / new Decimal(100));
                    Decimal cMgtFee = Decimal.Zero;
                    Boolean bPlusMinusPercentFromAmount = false;
                    // In PropOwner_Amount mode a positive fixed amount replaces the percentage
                    // share outright. It also removes the management fee and the tariff, and marks
                    // the percentage as -1.
                    if (cPropertyOwnerFixed > Decimal.Zero && eFixedField == GalvaRix.Reports.eFixedField_t.PropOwner_Amount)
                    {
                        cPropertyOwner = cPropertyOwnerFixed;
                        cLineManagementFee = Decimal.Zero;
                        cMgtFee = Decimal.Zero;
                        cPropertyOwnerPercent = -1;
                    }
                    else if (cPropertyOwnerPercent == 100)
                    {
                        cLineManagementFee = cLineManagementFee;
                    }
                    else
                    {
                        cMgtFee = 100 - cPropertyOwnerPercent;
                        bPlusMinusPercentFromAmount = true;
                    }
                    // The _0 fields are in local currency and the _1 fields in the row's currency.
                    // The owner amount is divided back by the row's exchange rate, so a zero rate
                    // throws DivideByZeroException and Fill returns false.
                    RptLine.cPrice_0 = cPrice_AllLine;
                    RptLine.cPrice_1 = cPrice;
                    RptLine.cPropertyOwnerFixed = cPropertyOwnerFixed;
                    RptLine.cPropertyOwner = cPropertyOwner;
                    RptLine.cPropertyOwner_1 = RptLine.cPropertyOwner / cExchangeRate;
                    RptLine.cAgent_0 = cExchangeRate * cAgent;
                    RptLine.cAgent_1 = cAgent;
                    RptLine.cLocalAmount = cAgent_AllLine;
                    Boolean bPaidByClient = false;
                    // The line counts as paid by the client when the paid sum plus 1, plus 2% of
                    // the paid sum, reaches the local amount.
                    bPaidByClient = (cPaid_Sum + Decimal.One + cPaid_Sum * Convert.ToDecimal(0.02)) >= cAgent_AllLine;
                    // For example, a paid sum of 1000 passes for a local amount of up to 1021
                    // (1000 + 1 + 20).
                    RptLine.bPaidByClient = bPaidByClient;
                    RptLine.cLineTarrif = bPlusMinusPercentFromAmount ? cMgtFee : cMgtFee;
                    RptLine.cManagementFee = cLineManagementFee;
                    RptLine.bLineTarrifPercent = bPlusMinusPercentFromAmount;
                    // -1 marks a fixed owner amount; in Lina_amount mode the fixed amount was
                    // already zeroed, so the room percentage is kept.
                    RptLine.cPropertyOwnerPercent = cPropertyOwnerFixed > Decimal.Zero ? -1 : cPropertyOwnerPercent;
                    // Adds one fee line per item, room and report year and month. Later rent rows
                    // of the same room in the same month find the key and add nothing. The fee
                    // line carries the fee as a negative owner amount at 100 percent and copies
                    // the identifying fields and dates of the rent line.
                    if (cLineManagementFee > Decimal.Zero)
                    {
                        String sSomeUniqueKeyOnThisManagementFee = RptLine.iItemId + "~" + RptLine.iRoomId + "~" + RptLine.dtStart_ForRpt.Year + RptLine.dtStart_ForRpt.Month;
                        if (!lstAddedManagementFee.ContainsKey(sSomeUniqueKeyOnThisManagementFee))
                        {
                            lstAddedManagementFee.Add(sSomeUniqueKeyOnThisManagementFee, sSomeUniqueKeyOnThisManagementFee);
                            CRptPropOwner_Line_2 RptLineMangmntFee = new CRptPropOwner_Line_2();
                            RptLineMangmntFee.eRptPropOwnerLineType = eRptPropOwnerLineType_t.MngFee;
                            _lstLines.Add(RptLineMangmntFee);
                            RptLineMangmntFee.iItemId = RptLine.iItemId;
                            RptLineMangmntFee.bMonthly = RptLine.bMonthly;
                            RptLineMangmntFee.bPaid = RptLine.bPaid;
                            RptLineMangmntFee.cLocalAmount = cLineManagementFee;
                            RptLineMangmntFee.cManagementFee = cLineManagementFee;
                            RptLineMangmntFee.cPrice_0 = Decimal.Zero;
                            RptLineMangmntFee.cPropertyOwner = Decimal.MinusOne * cLineManagementFee;
                            // Divides by the same exchange rate as the rent line, with the same
                            // failure on a zero rate.
                            RptLineMangmntFee.cPropertyOwner_1 = Decimal.MinusOne * cLineManagementFee / cExchangeRate;
                            RptLineMangmntFee.cPropertyOwnerPercent = new Decimal(100);
                            RptLineMangmntFee.dtStart_ForRpt = RptLine.dtStart_ForRpt;
                            RptLineMangmntFee.dtEnd_ForRpt = RptLine.dtEnd_ForRpt;
                            RptLineMangmntFee.iMonthIndex = RptLine.iMonthIndex;
                            RptLineMangmntFee.iOrderId = RptLine.iOrderId;
                            RptLineMangmntFee.iPropOwnerId = RptLine.iPropOwnerId;
                            RptLineMangmntFee.sPropOwnerName = RptLine.sPropOwnerName;
                            RptLineMangmntFee.iReservationLineId = RptLine.iReservationLineId;
                            RptLineMangmntFee.iRoomId = RptLine.iRoomId;
                            RptLineMangmntFee.iRoomsGroup = RptLine.iRoomsGroup;
                            RptLineMangmntFee.iSubItemId = RptLine.iSubItemId;
                            RptLineMangmntFee.sRoomName = RptLine.sRoomName;
                            RptLineMangmntFee.sDesc = _Token.Dictionary.Translate("ManagementFee ");
                            RptLineMangmntFee.cPaid = RptLine.cPaid;
                            RptLineMangmntFee.iClientId = RptLine.iClientId;
                        }
                    }
                }
                // Extras use section 10 with the token's own item id and head-office flag rather
                // than _iItemId. As in the rent query, the end date is one day before dtEnd.
                sSql = asTemp[10];
                sSql = sSql.Replace("@bHeadOffice", _Token.bHeadOffice ? "1" : "0");
                sSql = sSql.Replace("@iItemId", _Token.iItemId.ToString());
                sSql = sSql.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd"));
                sSql = sSql.Replace("@dtEnd", dtEnd.AddDays(-1).ToString("yyyy-MM-dd"));
                sSql = sSql.Replace("@iCountryCurrency", _Token.iCountryCurrency.ToString());
                sSql = sSql.Replace("@cExchangeRate_1", _Token.aExchangeRates.GetValue(1).ToString().Replace(",", "."));
                sSql = sSql.Replace("@cExchangeRate_2", _Token.aExchangeRates.GetValue(2).ToString().Replace(",", "."));
                if (iPropertyOwnerId > 0)
                    sSql = sSql.Replace("WHERE", "WHERE J3_POwner.iLeftId = " + iPropertyOwnerId.ToString() + " and ");
                ds = _mdb.ds(sSql);
                // Clears the amounts left over from the rent loop before the extras loop reuses
                // them.
                cPrice_AllLine = cPropertyOwnerFixed = cPropertyOwner = cLocalAmount =
                    cPrice = cAgent = cLineManagementFee = cPaid = cPaid_ByClient = cExchangeRate = Decimal.Zero;
                for (i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    dr = ds.Tables[0].Rows[i];
                    dtValue = Convert.ToDateTime(dr["dtValue"]);
                    bPaid = Convert.ToBoolean(dr["bPaid"]);
                    // Only extras whose value date lies from dtStart up to but not including dtEnd
                    // produce a line; others are skipped silently.
                    if (dtValue >= dtStart && dtValue < dtEnd)
                    {
                        CRptPropOwner_Line_2 RptLine;
                        RptLine = new CRptPropOwner_Line_2();
                        RptLine.eRptPropOwnerLineType = eRptPropOwnerLineType_t.Extra;
                        _lstLines.Add(RptLine);
                        iRoomId = 0;
                        iMonthIndex = -1;
                        iReservationLineId = 0;
                        cPropertyOwnerFixed = decimal.Zero;
                        try
                        {
                            iOrderId = Convert.ToInt32(dr["iOrderId"]);
                        }
                        catch (Exception e)
                        {
                        }
                        RptLine.iItemId = Convert.ToInt16(dr["iItemId"]);
                        RptLine.iStatus = Convert.ToInt16(dr["iStatus"]);
                        RptLine.iSubItemId = Convert.ToInt32(dr["iSubItemId"]);
                        RptLine.iRoomId = Convert.ToInt16(dr["iRoomId"]);
                        RptLine.iClientId = Convert.ToInt16(dr["iClientId"]);
                        Decimal cPaid_Sum;
                        int iInvoiceInternalKey;
                        Boolean bCoupon, bWithNoVat;
                        Decimal cDiscount, cAddsPrice;
                        // The percentage set from the room lookup here is overwritten further down
                        // by the row's own cPropertyOwnerPercent, so for extras the room only
                        // supplies the owner, name and group.
                        if (RptLine.iRoomId > 0)
                        {
                            if (_lstRoomInfo == null)
                                Fill_lstRoomInfo();
                            ST_RoomInfo ST_RoomInfo = _lstRoomInfo[RptLine.iItemId.ToString() + "~" + RptLine.iRoomId.ToString()];
                            RptLine.iPropOwnerId = ST_RoomInfo.iPropertyOwnerId;
                            if (!lstClientsNames.ContainsKey(RptLine.iPropOwnerId))
                                lstClientsNames.Add(RptLine.iPropOwnerId, _mdb.sClientName(_Token.GetItem(RptLine.iItemId), RptLine.iPropOwnerId));
                            RptLine.sPropOwnerName = lstClientsNames[RptLine.iPropOwnerId];
                            cPropertyOwnerPercent = ST_RoomInfo.cPropertyOwnerPercent;
                            RptLine.iRoomsGroup = ST_RoomInfo.iRoomGroup;
                            RptLine.sRoomName = ST_RoomInfo.sRoomName;
                        }
                        else
                        {
                            RptLine.iPropOwnerId = 0;
                            cPropertyOwnerPercent = 0;
                            RptLine.iRoomsGroup = 0;
                            RptLine.sRoomName = "";
                        }
                        RptLine.iAddsLineId = Convert.ToInt32(dr["iAddsLineId"]);
                        RptLine.iOrderId = Convert.ToInt32(dr["iOrderId"]);
                        RptLine.iCurrency = Convert.ToInt16(dr["iCurrency"]);
                        // An extra is a single dated item, so its start, end and report dates are
                        // all the value date, and ds() reports 0 nights for it.
                        RptLine.dtStart_ForRpt = RptLine.dtStart = Convert.ToDateTime(dr["dtValue"]);
                        RptLine.dtEnd_ForRpt = RptLine.dtEnd = RptLine.dtStart;
                        RptLine.sDesc += dr["sExtraDesc"].ToString();
                        // Looks the room up again for the paid flag. Because the line type is
                        // Extra, the paid test uses the extras join on iAddsLineId. This query has
                        // no try block, so a failure ends Fill with false.
                        if (RptLine.iRoomId > 0)
                        {
                            if (_lstRoomInfo == null)
                                Fill_lstRoomInfo();
                            ST_RoomInfo ST_RoomInfo = _lstRoomInfo[RptLine.iItemId.ToString() + "~" + RptLine.iRoomId.ToString()];
                            RptLine.iPropOwnerId = ST_RoomInfo.iPropertyOwnerId;
                            RptLine.iRoomsGroup = ST_RoomInfo.iRoomGroup;
                            if (RptLine.bMonthly)
                                cLineManagementFee = ST_RoomInfo.cManagementFee;
                            if (RptLine.eRptPropOwnerLineType == eRptPropOwnerLineType_t.Lina)
                                sSql = String.Format("select case when count(ileftId) > 0 then 1 else 0 end from tblJoins where iItemId = {0} and ileftId = {1} and bActive = 1 and iJoinType = {2}",
                                    RptLine.iItemId, RptLine.iReservationLineId, (int)EldeTro.eJoinType_t.ePropertyOwnerPlus);
                            else
                                sSql = String.Format("select case when count(ileftId) > 0 then 1 else 0 end from tblJoins where iItemId = {0} and ileftId = {1} and bActive = 1 and iJoinType = {2}",
                                    RptLine.iItemId, RptLine.iAddsLineId, (int)EldeTro.eJoinType_t.ePropertyOwnerPlusExtras);
                            RptLine.bPaid = (_mdb.ExecuteIntScalar(sSql) == 1);

                            if (RptLine.eRptPropOwnerLineType == eRptPropOwnerLineType_t.Lina)
                            {
                                sSql = String.Format("select sRemark from tblRemarks where iItemId = {0} and iRefId = {1} and iRefType = {2}",
                                    RptLine.iItemId, RptLine.iOrderId, (int)EldeTro.etblTextRefType_t.PropertyOwnerRemark);
                                try
                                {
                                    RptLine.sRemark = _mdb.ExecuteScaler(sSql);
                                    if (RptLine.sRemark == null)
                                        RptLine.sRemark = "";
                                }
                                catch (Exception e)
                                {
                                }
                            }
                        }
                        else
                        {
                            RptLine.iPropOwnerId = 0;
                            RptLine.iRoomsGroup = 0;
                        }
                        // Section 7 is used for monthly extras (index 0 or more) and section 6
                        // otherwise. Both placeholders are filled from the current row, and a
                        // failing paid query leaves cPaid at 0.
                        iMonthIndex = Convert.ToInt16(dr["iMonthIndex"]);
                        var iAddsLineId_Temp = Convert.ToInt32(dr["iAddsLineId"]);
                        cPaid = Decimal.Zero;
                        sSql = iMonthIndex >= 0 ? asTemp[7] : asTemp[6];
                        sSql = sSql.Replace("@iAddsLineId", ds.Tables[0].Rows[i]["iAddsLineId"].ToString());
                        sSql = sSql.Replace("@iMonthIndex", ds.Tables[0].Rows[i]["iMonthIndex"].ToString());
                        try
                        {
                            cPaid = Convert.ToDecimal(_mdb.ExecuteScaler(sSql));
                        }
                        catch (Exception e)
                        {
                        }
                        // The '.' in the text form is replaced by the culture's decimal separator
                        // before parsing, as set up by sDecimalSeparator.
                        cPropertyOwnerPercent = Convert.ToDecimal(dr["cPropertyOwnerPercent"].ToString().Replace(".", sDecimalSeparator));

                        // Coupons are priced at zero. Otherwise the price is the extras amount
                        // less the discount percent, grossed up by VAT when it was stored without
                        // VAT. For example, 200 less 10 percent is 180, and with 17 percent VAT it
                        // becomes 210.6.
                        bCoupon = Convert.ToBoolean(dr["bCoupon"]);
                        bWithNoVat = Convert.ToBoolean(dr["bPriceWithNoVat"]);
                        cDiscount = Convert.ToDecimal(dr["cDiscount"].ToString().Replace(".", sDecimalSeparator));
                        cAddsPrice = Convert.ToDecimal(dr["cAdds"].ToString().Replace(".", sDecimalSeparator));
                        cExchangeRate = Convert.ToDecimal(dr["cExchangeRate"].ToString().Replace(".", sDecimalSeparator));
                        cVat = Convert.ToDecimal(dr["cVat"].ToString().Replace(".", sDecimalSeparator));
                        if (bCoupon)
                            cPrice = 0;
                        else
                        {
                            cPrice = cAddsPrice - cAddsPrice * cDiscount / new Decimal(100);
                            if (bWithNoVat)
                                cPrice = cPrice * (new Decimal(1) + cVat / new Decimal(100));
                        }
                        RptLine.cPrice_1 = cPrice;
                        if (bCoupon)
                            cLocalAmount = 0;
                        else
                        {
                            cLocalAmount = cAddsPrice - cAddsPrice * cDiscount / new Decimal(100);
                            if (bWithNoVat)
                                cLocalAmount = cLocalAmount * (new Decimal(1) + cVat / new Decimal(100));
                        }
                        // Converts to local currency with the row's rate: 210.6 at 3.5 gives
                        // 737.1, which is stored as both the local amount and cPrice_0.
                        cLocalAmount = cLocalAmount * cExchangeRate;
                        RptLine.cLocalAmount = RptLine.cPrice_0 = cLocalAmount;
                        // The owner share uses the row's percentage: 737.1 at 50 percent gives
                        // 368.55. Dividing back by a zero rate throws and ends Fill with false.
                        cPropertyOwner = cLocalAmount * cPropertyOwnerPercent / new Decimal(100);
                        RptLine.cPropertyOwner = cPropertyOwner;
                        RptLine.cPropertyOwner_1 = cPropertyOwner / cExchangeRate;
                        iInvoiceInternalKey = 0;
                        try
                        {
                            iInvoiceInternalKey = Convert.ToInt32(dr["iPaid_InvoiceInternalKey"]);
                        }
                        catch (Exception e)
                        {

                        }
                        cPaid_Sum = cPaid;
                        // The extra counts as paid by the client when the paid sum, with the same
                        // tolerance, reaches its local amount.
                        Boolean bPaid_Temp = cPaid_Sum + Decimal.One + cPaid_Sum * Convert.ToDecimal(0.02) >= cLocalAmount;

                        RptLine.bPaidByClient = bPaid_Temp;
                        RptLine.cPaid_ByClient = cPaid_Sum;
                        RptLine.cPropertyOwnerPercent = cPropertyOwnerPercent;
                    }
                }
                // Internal expenses come from section 1 of "RptExpensesGroupByRoom", using the
                // full dtEnd rather than dtEnd minus one day. The extra condition is added to
                // every "WHERE" in the text, and the owner filter, when given, is then put in
                // front of it.
                sSql = _mdb.SQLQuery("RptExpensesGroupByRoom");
                asTemp = sSql.Split(new Char[] { Convert.ToChar("~") });
                sSql = asTemp[1];
                sSql = sSql.Replace("@bHeadOffice", _Token.bHeadOffice ? "1" : "0");
                sSql = sSql.Replace("@iItemId", _Token.iItemId.ToString());
                sSql = sSql.Replace("@iSubItemId", 0.ToString());
                sSql = sSql.Replace("@iHPIndex", (-1).ToString());
                sSql = sSql.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd"));
                sSql = sSql.Replace("@dtEnd", dtEnd.ToString("yyyy-MM-dd"));
                sSql = sSql.Replace("WHERE", "WHERE E.iSubItemId > 0 and E.iParentLineId = 0 and ");
                if (iPropertyOwnerId > 0)
                    sSql = sSql.Replace("WHERE", "WHERE J3_POwner.iLeftId = " + iPropertyOwnerId.ToString() + " and ");
                ds = _mdb.ds(sSql);
                for (i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    dr = ds.Tables[0].Rows[i];
                    dtValue = Convert.ToDateTime(dr["dtValue"]);
                    bPaid = Convert.ToBoolean(dr["bPaid"]);
                    // Because && binds tighter than || and AddMonths(0) leaves dtStart unchanged,
                    // this test reduces to dtValue >= dtStart. Together with the inner check, rows
                    // from dtStart up to but not including dtEnd are kept, whether paid or not.
                    if (dtValue >= dtStart || dtValue >= dtStart.AddMonths(0) && !bPaid)
                    {
                        if (dtValue < dtEnd)
                        {
                            CRptPropOwner_Line_2 RptLine;
                            RptLine = new CRptPropOwner_Line_2();
                            RptLine.eRptPropOwnerLineType = eRptPropOwnerLineType_t.Internal;
                            _lstLines.Add(RptLine);
                            RptLine.iItemId = Convert.ToInt16(dr["iItemId"]);
                            RptLine.iSubItemId = Convert.ToInt32(dr["iSubItemId"]);
                            RptLine.iRoomId = Convert.ToInt16(dr["iRoomId"]);
                            RptLine.iReservationLineId = Convert.ToInt32(dr["iLineId"]);
                            RptLine.iCurrency = _Token.iCountryCurrency;
                            RptLine.dtStart_ForRpt = RptLine.dtStart = Convert.ToDateTime(dr["dtValue"]);
                            RptLine.dtEnd_ForRpt = RptLine.dtEnd = RptLine.dtStart;
                            RptLine.sDesc = dr["sDesc"].ToString();
                            // Unlike the other sections, a room missing from the lookup is caught
                            // here, so the expense line simply keeps its default owner, group and
                            // name.
                            if (RptLine.iRoomId > 0)
                            {
                                if (_lstRoomInfo == null)
                                    Fill_lstRoomInfo();
                                try
                                {
                                    ST_RoomInfo ST_RoomInfo = _lstRoomInfo[RptLine.iItemId.ToString() + "~" + RptLine.iRoomId.ToString()];
                                    RptLine.iPropOwnerId = ST_RoomInfo.iPropertyOwnerId;
                                    RptLine.iRoomsGroup = ST_RoomInfo.iRoomGroup;
                                    RptLine.sRoomName = ST_RoomInfo.sRoomName;
                                    if (!lstClientsNames.ContainsKey(RptLine.iPropOwnerId))
                                        lstClientsNames.Add(RptLine.iPropOwnerId, _mdb.sClientName(_Token.GetItem(RptLine.iItemId), RptLine.iPropOwnerId));
                                    RptLine.sPropOwnerName = lstClientsNames[RptLine.iPropOwnerId];
                                }
                                catch (Exception e)
                                {
                                }
                            }
                            // Expenses are negated: an input amount of 500 becomes -500 in all
                            // three price fields. With cPropOwner 50, the owner amount becomes
                            // -250. A cPropOwner that does not convert means 100 percent.
                            RptLine.cLocalAmount = RptLine.cPrice_0 = RptLine.cPrice_1 =
                                Decimal.MinusOne * Convert.ToDecimal(dr["cInputAmount"]);
                            RptLine.cPropertyOwner = RptLine.cLocalAmount;
                            try
                            {
                                RptLine.cPropertyOwnerPercent = Convert.ToDecimal(dr["cPropOwner"]);
                            }
                            catch
                            {
                                RptLine.cPropertyOwnerPercent = 100;
                            }
                            cPropertyOwner = RptLine.cLocalAmount * RptLine.cPropertyOwnerPercent / new Decimal(100);
                            RptLine.cPropertyOwner = cPropertyOwner;
                            RptLine.bPaid = Convert.ToBoolean(dr["bPaid"]);
                            RptLine.cPaid = Convert.ToDecimal(dr["cPaid"]);
                        }
                    }
                }
                // Room maintenance comes from section 5 of "RoomMaintenance", with the same
                // full-dtEnd range, the same date filter and the same optional owner filter.
                sSql = _mdb.SQLQuery("RoomMaintenance");
                asTemp = sSql.Split(new Char[] { Convert.ToChar("~") });
                sSql = asTemp[5];
                sSql = sSql.Replace("@bHeadOffice", _Token.bHeadOffice ? "1" : "0");
                sSql = sSql.Replace("@iItemId", _Token.iItemId.ToString());
                sSql = sSql.Replace("@iSubItemId", 0.ToString());
                sSql = sSql.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd"));
                sSql = sSql.Replace("@dtEnd", dtEnd.ToString("yyyy-MM-dd"));
                if (iPropertyOwnerId > 0)
                    sSql = sSql.Replace("WHERE", "WHERE J3_POwner.iLeftId = " + iPropertyOwnerId.ToString() + " and ");
                ds = _mdb.ds(sSql);
                for (i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    dr = ds.Tables[0].Rows[i];
                    dtValue = Convert.ToDateTime(dr["dtValue"]);
                    bPaid = Convert.ToBoolean(dr["bPaid"]);
                    if (dtValue >= dtStart || dtValue >= dtStart.AddMonths(0) && !bPaid)
                    {
                        if (dtValue < dtEnd)
                        {
                            CRptPropOwner_Line_2 RptLine;
                            RptLine = new CRptPropOwner_Line_2();
                            RptLine.eRptPropOwnerLineType = eRptPropOwnerLineType_t.Maint;
                            _lstLines.Add(RptLine);
                            RptLine.iItemId = Convert.ToInt16(dr["iItemId"]);
                            RptLine.iSubItemId = Convert.ToInt32(dr["iSubItemId"]);
                            RptLine.iRoomId = Convert.ToInt16(dr["iRoomId"]);
                            RptLine.iReservationLineId = Convert.ToInt32(dr["iLineId"]);
                            RptLine.iCurrency = _Token.iCountryCurrency;
                            RptLine.dtStart_ForRpt = RptLine.dtStart = Convert.ToDateTime(dr["dtValue"]);
                            RptLine.dtEnd_ForRpt = RptLine.dtEnd = RptLine.dtStart;
                            RptLine.sDesc = dr["sDesc"].ToString();
                            if (RptLine.iRoomId > 0)
                            {
                                if (_lstRoomInfo == null)
                                    Fill_lstRoomInfo();
                                // This lookup is not guarded, so a missing room throws and Fill
                                // returns false.
                                ST_RoomInfo ST_RoomInfo = _lstRoomInfo[RptLine.iItemId.ToString() + "~" + RptLine.iRoomId.ToString()];
                                RptLine.iPropOwnerId = ST_RoomInfo.iPropertyOwnerId;
                                RptLine.iRoomsGroup = ST_RoomInfo.iRoomGroup;
                                RptLine.sRoomName = ST_RoomInfo.sRoomName;
                                if (!lstClientsNames.ContainsKey(RptLine.iPropOwnerId))
                                    lstClientsNames.Add(RptLine.iPropOwnerId, _mdb.sClientName(_Token.GetItem(RptLine.iItemId), RptLine.iPropOwnerId));
                                RptLine.sPropOwnerName = lstClientsNames[RptLine.iPropOwnerId];
                            }
                            // The maintenance cost is charged wholly to the owner as a negative
                            // amount at 100 percent.
                            RptLine.cLocalAmount = RptLine.cPrice_0 = RptLine.cPrice_1 =
                                Decimal.MinusOne * Convert.ToDecimal(dr["cCost"]);
                            RptLine.cPropertyOwner = RptLine.cLocalAmount;
                            RptLine.cPropertyOwnerPercent = 100;
                            RptLine.bPaid = Convert.ToBoolean(dr["bPaid"]);
                            RptLine.cPaid = Convert.ToDecimal(dr["cPaid"]);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any uncaught error in any section ends up here; the method reports failure but
                // keeps the lines it already added.
                bSucc = false;
            }
            finally
            {
                _mdb.bKeepConnOpen = false;
            }
            return bSucc;
        }

        /// <summary>
        /// Builds a new DataSet on every call from the current _lstLines, with one row per line in
        /// list order. Each line's client name is looked up without caching. The method returns
        /// null if filling any row throws.
        /// </summary>
        public DataSet ds()
        {
            DataSet dsRpt = new DataSet();
            DataTable dtRpt = new DataTable("StatTable");
            dsRpt.Tables.Add(dtRpt);
            try
            {
                // Amount columns are decimal but mostly receive text formatted with "N0", which
                // rounds to whole units in the current culture. The conversion back into each
                // column's type is left to the DataTable.
                dsRpt.Tables[0].Columns.Add("iLineType", typeof(System.Int16));
                dsRpt.Tables[0].Columns.Add("iItemId", typeof(System.Int16));
                dsRpt.Tables[0].Columns.Add("iRoomsGroup", typeof(System.Int16));
                dsRpt.Tables[0].Columns.Add("iStatus", typeof(System.Int16));
                dsRpt.Tables[0].Columns.Add("iOrderId", typeof(System.Int32));
                dsRpt.Tables[0].Columns.Add("iSubItemId", typeof(System.Int32));
                dsRpt.Tables[0].Columns.Add("iRoomId", typeof(System.Int16));
                dsRpt.Tables[0].Columns.Add("iPropOwnerId", typeof(System.Int32));
                dsRpt.Tables[0].Columns.Add("sPropOwnerName", typeof(System.String));
                dsRpt.Tables[0].Columns.Add("sDesc", typeof(System.String));
                dsRpt.Tables[0].Columns.Add("sRoomName", typeof(System.String));
                dsRpt.Tables[0].Columns.Add("iAgentId", typeof(System.Int32));
                dsRpt.Tables[0].Columns.Add("iClientId", typeof(System.Int32));
                dsRpt.Tables[0].Columns.Add("sAgentName", typeof(System.String));
                dsRpt.Tables[0].Columns.Add("sClientName", typeof(System.String));
                dsRpt.Tables[0].Columns.Add("bMonthly", typeof(System.Boolean));
                dsRpt.Tables[0].Columns.Add("iMonthIndex", typeof(System.Int32));
                dsRpt.Tables[0].Columns.Add("bThisMonth", typeof(System.Int16));
                dsRpt.Tables[0].Columns.Add("iReservationLineId", typeof(System.Int32));
                dsRpt.Tables[0].Columns.Add("iAddsLineId", typeof(System.Int32));
                dsRpt.Tables[0].Columns.Add("dtStart", typeof(System.DateTime));
                dsRpt.Tables[0].Columns.Add("idtStart1", typeof(System.Int32));
                dsRpt.Tables[0].Columns.Add("dtEnd", typeof(System.DateTime));
                dsRpt.Tables[0].Columns.Add("dtValue", typeof(System.DateTime));
                dsRpt.Tables[0].Columns.Add("iNights", typeof(System.Int16));
                dsRpt.Tables[0].Columns.Add("dtStart_ForRpt", typeof(System.DateTime));
                dsRpt.Tables[0].Columns.Add("dtEnd_ForRpt", typeof(System.DateTime));
                dsRpt.Tables[0].Columns.Add("bPaid", typeof(System.Int16));
                dsRpt.Tables[0].Columns.Add("cPaid", typeof(System.Decimal));
                dsRpt.Tables[0].Columns.Add("iCurrency", typeof(System.Int16));
                dsRpt.Tables[0].Columns.Add("iCountryCurrency", typeof(System.Int16));
                dsRpt.Tables[0].Columns.Add("cPrice_0", typeof(System.Decimal));
                dsRpt.Tables[0].Columns.Add("cPrice_1", typeof(System.Decimal));
                dsRpt.Tables[0].Columns.Add("cAgent_0", typeof(System.Decimal));
                dsRpt.Tables[0].Columns.Add("cAgent_1", typeof(System.Decimal));
                dsRpt.Tables[0].Columns.Add("cPrice_1_Minus_cAgent", typeof(System.Decimal));
                dsRpt.Tables[0].Columns.Add("cLocalAmount", typeof(System.Decimal));
                dsRpt.Tables[0].Columns.Add("cAvgPricePerNight_0", typeof(System.Decimal));
                dsRpt.Tables[0].Columns.Add("cAvgPricePerNight_1", typeof(System.Decimal));
                dsRpt.Tables[0].Columns.Add("cPaid_ByClient", typeof(System.Decimal));
                dsRpt.Tables[0].Columns.Add("bPaidByClient", typeof(System.Boolean));
                dsRpt.Tables[0].Columns.Add("bForcePaidByClient", typeof(System.Boolean));
                dsRpt.Tables[0].Columns.Add("cLineTarrif", typeof(System.Decimal));
                dsRpt.Tables[0].Columns.Add("cPropertyOwnerPercent", typeof(System.Decimal));
                dsRpt.Tables[0].Columns.Add("bLineTarrifPercent", typeof(System.Int16));
                dsRpt.Tables[0].Columns.Add("cManagementFee", typeof(System.Decimal));
                dsRpt.Tables[0].Columns.Add("cAveragePricePerNight_0", typeof(System.String));
                dsRpt.Tables[0].Columns.Add("cAveragePricePerNight_1", typeof(System.String));
                dsRpt.Tables[0].Columns.Add("cPropertyOwner_0", typeof(System.Decimal));
                dsRpt.Tables[0].Columns.Add("cPropertyOwner_1", typeof(System.Decimal));
                dsRpt.Tables[0].Columns.Add("sPropertyOwnerRemark", typeof(System.String));
                dsRpt.Tables[0].Columns.Add("iPropertyOwnerRemarkLength", typeof(System.Int32));
                dsRpt.Tables[0].Columns.Add("cPaid", typeof(System.Decimal));
            }
            catch
            {
            }
            try
            {
                _mdb.bKeepConnOpen = true;
                DataRow dtRow;
                
                for (short ia = 0; ia < _lstLines.Count; ia++)
                {
                    CRptPropOwner_Line_2 RptLine = _lstLines[ia];
                    bool b = true;
                    if (b)
                    {
                        try
                        {
                            dtRow = dsRpt.Tables[0].NewRow();
                            dtRow["iLineType"] = (int)RptLine.eRptPropOwnerLineType;
                            dtRow["iItemId"] = RptLine.iItemId;
                            dtRow["iStatus"] = RptLine.iStatus;
                            dtRow["iSubItemId"] = RptLine.iSubItemId;
                            dtRow["iOrderId"] = RptLine.iOrderId;
                            dtRow["iRoomId"] = RptLine.iRoomId;
                            dtRow["iPropOwnerId"] = RptLine.iPropOwnerId;
                            dtRow["iRoomsGroup"] = RptLine.iRoomsGroup;
                            dtRow["sPropOwnerName"] = RptLine.sPropOwnerName;
                            var s = "";
                            dtRow["sDesc"] = s;
                            dtRow["sRoomName"] = RptLine.sRoomName;
                            dtRow["iAgentId"] = RptLine.iAgentId;
                            dtRow["iClientId"] = RptLine.iClientId;
                            // One client name query per report line; unlike Fill, nothing is
                            // cached here.
                            dtRow["sClientName"] = _mdb.sClientName(RptLine.iItemId, RptLine.iClientId);
                            dtRow["bMonthly"] = RptLine.bMonthly;
                            dtRow["iMonthIndex"] = RptLine.iMonthIndex;
                            // 1 only for the first month of a monthly reservation (index 0); 0 for
                            // later slices and for non-monthly lines (index -1).
                            dtRow["bThisMonth"] = (RptLine.iMonthIndex == 0) ? 1 : 0;
                            dtRow["iReservationLineId"] = RptLine.iReservationLineId;
                            dtRow["iAddsLineId"] = RptLine.iAddsLineId;
                            dtRow["dtStart"] = RptLine.dtStart;
                            // Whole days between dtStart and the fixed reference date in the code,
                            // stored as an integer day number.
                            dtRow["idtStart1"] = (RptLine.dtStart - Convert.ToDateTime("2001-01-01")).Days;
                            dtRow["dtEnd"] = RptLine.dtEnd;
                            dtRow["dtStart_ForRpt"] = RptLine.dtStart_ForRpt;
                            dtRow["dtEnd_ForRpt"] = RptLine.dtEnd_ForRpt;
                            dtRow["dtValue"] = RptLine.dtStart;
                            try
                            {
                                // Nights in the report slice; extras, expenses and maintenance
                                // lines have equal start and end dates and get 0.
                                dtRow["iNights"] = ((RptLine.dtEnd_ForRpt - RptLine.dtStart_ForRpt).Days);
                            }
                            catch
                            {
                                dtRow["iNights"] = 0;
                            }
                            dtRow["sPropertyOwnerRemark"] = RptLine.sRemark;
                            dtRow["iPropertyOwnerRemarkLength"] = RptLine.sRemark.Length.ToString();
                            dtRow["bPaid"] = RptLine.bPaid ? 1 : 0;
                            dtRow["iCurrency"] = RptLine.iCurrency;
                            dtRow["iCountryCurrency"] = _Token.iCountryCurrency;
                            dtRow["cPrice_0"] = RptLine.cPrice_0.ToString("N0");
                            dtRow["cPrice_1"] = RptLine.cPrice_1.ToString("N0");
                            dtRow["cAgent_0"] = RptLine.cAgent_0.ToString("N0");
                            dtRow["cAgent_1"] = RptLine.cAgent_1.ToString("N0");
                            dtRow["cPrice_1_Minus_cAgent"] = (RptLine.cPrice_1 - RptLine.cAgent_1).ToString("N0");
                            dtRow["cLocalAmount"] = RptLine.cLocalAmount.ToString("N0");
                            // The divisor is held to at least 1, so a 0-night line shows its full
                            // amount as the per-night average: 737 over 0 nights gives 737.
                            Int32 iTemp = (RptLine.dtEnd_ForRpt - RptLine.dtStart_ForRpt).Days;
                            if (iTemp < 1) iTemp = 1;
                            dtRow["cAvgPricePerNight_0"] = (RptLine.cLocalAmount / iTemp).ToString("N0");
                            dtRow["cAvgPricePerNight_1"] = ((RptLine.cPrice_1 - RptLine.cAgent_1) / iTemp).ToString("N0");
                            dtRow["cPaid_ByClient"] = RptLine.cPaid_ByClient.ToString("N0");
                            dtRow["bPaidByClient"] = RptLine.bPaidByClient;
                            dtRow["cPropertyOwnerPercent"] = RptLine.cPropertyOwnerPercent.ToString("N0");
                            dtRow["cLineTarrif"] = RptLine.cLineTarrif.ToString("N0");
                            dtRow["cManagementFee"] = RptLine.cManagementFee.ToString("N0");
                            dtRow["bLineTarrifPercent"] = RptLine.bLineTarrifPercent ? 1 : 0;
                            dtRow["cPropertyOwner_0"] = RptLine.cPropertyOwner.ToString("N0");
                            dtRow["cPropertyOwner_1"] = RptLine.cPropertyOwner_1.ToString("N0");
                            dtRow["cPaid"] = RptLine.cPaid;
                            dtRow["sDesc"] = RptLine.sDesc;
                            dsRpt.Tables[0].Rows.Add(dtRow);
                        }
                        catch (Exception e)
                        {
                            // A failure in one row sets the result to null. Every later row then
                            // fails on the null table too, so the method returns null rather than
                            // a partial table.
                            dsRpt = null;
                        }
                    }
                }
            }
            catch
            {
            }
            finally
            {
                // Always clears the keep-open flag, even when building a row failed.
                _mdb.bKeepConnOpen = false;
            }
            return dsRpt;
        }

        /// <summary>
        /// Loads every room for the token's item from section 30 of the "Misc" query into
        /// _lstRoomInfo, keyed "iItemId~iRoomId". The sub item is stored but is not part of the
        /// key, so two rows with the same item and room make Add throw. That exception propagates
        /// to the caller; in Fill it makes Fill return false.
        /// </summary>
        private void Fill_lstRoomInfo()
        {
            _lstRoomInfo = new Dictionary<String, ST_RoomInfo>();
            string sSql = _mdb.SQLQuery("Misc");
            sSql = sSql.Split(new Char[] { Convert.ToChar("~") })[30];
            sSql = sSql.Replace("@iItemId", _Token.iItemId.ToString());
            DataSet ds = _mdb.ds(sSql);
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                DataRow dr = ds.Tables[0].Rows[i];
                ST_RoomInfo RoomInfo;
                RoomInfo = new ST_RoomInfo();
                RoomInfo.iItemId = Convert.ToInt16(dr["iItemId"]);
                RoomInfo.iSubItemId = Convert.ToInt32(dr["iSubItemId"]);
                RoomInfo.iRoomId = Convert.ToInt16(dr["iRoomId"]);
                RoomInfo.cPropertyOwnerPercent = Convert.ToDecimal(dr["cPropertyOwnerPercent"]);
                RoomInfo.cManagementFee = Convert.ToDecimal(dr["cManagementFee"]);
                RoomInfo.iPropertyOwnerId = Convert.ToInt32(dr["iPropertyOwnerId"]);
                RoomInfo.iRoomGroup = Convert.ToInt16(dr["iRoomGroup"]);
                RoomInfo.sRoomName = dr["sRoomName"].ToString();
                RoomInfo.sSIName = dr["sSubItemName"].ToString();
                _lstRoomInfo.Add(RoomInfo.iItemId.ToString() + "~" + RoomInfo.iRoomId.ToString(), RoomInfo);
            }
        }
    }
}
