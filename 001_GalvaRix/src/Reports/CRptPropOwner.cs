/*
 * Builds the rows of a property owner statement for one item and date range by turning the four
 * tables returned by dsRptPropOwner into CRptPropOwner_Line_2 entries. The tables give rent lines,
 * extras, expenses and room maintenance, and Fill adds one management fee line per item, room and
 * report month where a fee applies. Get calls Fill, which reads item parameters, preloads join and
 * remark lookups, then walks the tables in order and appends every line to the shared _lstLines
 * list. Room, owner and agent data come from caches (Item, dicAgents, lstRoomInfo) that are filled
 * on first use and kept for the life of the instance. An exception anywhere in Fill stops the run,
 * and Get then returns null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EldeTro;
using RalteRia.Data;
using RalteRia.Data.Cache;

namespace GalvaRix.Reports
{
    /// <summary>
    /// One instance serves one item id, and every result line is appended to a list the instance
    /// owns, so a second Get call on the same instance adds to the lines from the first.
    /// </summary>
    public class CRptPropOwner
    {
        BCDBInterface _DBInterface;
        short _iItemId;
        /// <summary>
        /// Receives every line Fill creates, in creation order: all rent and fee lines first, then
        /// extras, expenses and maintenance; Get hands out this same list instance.
        /// </summary>
        List<CRptPropOwner_Line_2> _lstLines = new List<CRptPropOwner_Line_2>();
        Dictionary<short, CExtrasList> _lstItems_lstExtras = new Dictionary<short, CExtrasList>();
        /// <summary>
        /// Only stores its arguments; no database call happens until Get runs and a lazy property
        /// is first read.
        /// </summary>
        public CRptPropOwner(BCDBInterface DBInterface, short iItemId)
        {
            _iItemId = iItemId;
            _DBInterface = DBInterface;
        }
        EldeTro.Cache.bxItemx _Item;
        /// <summary>
        /// Loads the item record on first access and reuses it afterwards; its iInvoiceItemId and
        /// iParentItemId select where parameters, invoices, agents and client names are read.
        /// </summary>
        private EldeTro.Cache.bxItemx Item
        {
            get
            {
                if (_Item == null)
                {
                    _Item = _DBInterface.Item(_iItemId);
                }

                return _Item;
            }
        }
        Dictionary<int, EldeTro.Cache.bxAgents> _dicAgents;
        /// <summary>
        /// Agents are loaded once from the parent item of this item and keyed by agent id; rent
        /// lines look up agent commission and agent client id here.
        /// </summary>
        private Dictionary<int, EldeTro.Cache.bxAgents> dicAgents
        {
            get
            {
                if (_dicAgents == null)
                {
                    _dicAgents = _DBInterface.Agents_dic(Item.iParentItemId);
                }
                return _dicAgents;
            }
        }

        /// <summary>
        /// Returns null when Fill hit any exception; otherwise it returns the internal line list
        /// itself, including lines from earlier calls on this instance.
        /// </summary>
        public List<CRptPropOwner_Line_2> Get(DateTime dtStart, DateTime dtEnd, int iPropertyOwnerId,
            decimal cExchangeRates_1,
            decimal cExchangeRates_2,
            short iLang)
        {

            if (Fill(dtStart, dtEnd,
                iPropertyOwnerId, cExchangeRates_1, cExchangeRates_2
                , iLang) == false)
            {
                return null;
            }
            return _lstLines;
        }
        /// <summary>
        /// Every failure inside the outer try, such as a missing column, a failed conversion, a
        /// room key that is not cached or a division by a zero exchange rate, sets the result to
        /// false; lines added before the failure stay in _lstLines.
        /// </summary>
        bool Fill(DateTime dtStart, DateTime dtEnd, int iPropertyOwnerId,
            decimal cExchangeRates_1, decimal cExchangeRates_2
            , short iLang)
        {
            bool bRet = true;
            // Used only as a set of management fee keys, so each item, room and month gets at most
            // one fee line per run.
            Dictionary<string, string> lst = new Dictionary<string, string>();
            // Caches owner names by owner id so ClientLight is called once per owner across all
            // four sections.
            Dictionary<int, string> dicClients = new Dictionary<int, string>();
            int iSegment = 0;
            decimal cAmountForHomes;
            cAmountForHomes = 0;

            try
            {

                try
                {
                    if (_DBInterface.GetParam(_iItemId, "bRptsWithNoVat") == true.ToString())
                    {

                    }
                }
                catch { }

                // The default mode treats a row's fixed owner value as the owner's amount;
                // parameter value 1 switches to Lina_amount mode, where the fixed value rescales
                // the rent amount instead.
                eFixedField_t eFixedField = eFixedField_t.PropOwner_Amount;
                {
                    if (_DBInterface.GetParam(_iItemId, "iPropMng_FixedAmountType") == 1.ToString())
                    {
                        eFixedField = eFixedField_t.Lina_amount;
                    }
                }
                // When set to 1, monthly rent windows are moved to start on the first day of their
                // month.
                bool bCoordinatePayments = _DBInterface.GetParam(_iItemId, "MnthlyPay_CoordinatePayments") == 1.ToString();

                decimal cActualAmount = 0;
                decimal cRoomPercent = 0;
                decimal cAgentPercent = 0;
                decimal cLocalPercent = 0;
                decimal cAgentFixed = 0;
                decimal cExchangeRate = 0;

                decimal cAgent_First_Rate = 0;

                Int16 iMonthIndex = 0;
                Int16 iRoomId = 0;
                int iOrderId = 0;

                decimal cManagementFee = 0;

                // 7 divided by 2 is 3.5, and formatting it with "N2" gives text such as "3.50" or
                // "3,50" under the current culture, so the character at index 1 is that culture's
                // decimal separator.
                decimal Dot = System.Convert.ToDecimal((Convert.ToDecimal(7) / System.Convert.ToDecimal(2)));
                string DotStr = Dot.ToString("N2").Substring(1, 1);

                // Read from the invoice item, not this item; it decides which invoice types count
                // toward what the client paid for extras.
                bool bRecieptsOnly = _DBInterface.GetParam(Item.iInvoiceItemId, "bRecieptsOnly") == true.ToString();



                // Stays 0 when the parameter is missing or not a number; rent lines in this
                // currency skip the mixed-currency calculation.
                Int16 iCountryCurrency = 0;
                try
                {
                    iCountryCurrency = Convert.ToInt16(_DBInterface.GetParam(_iItemId, "iCountryCurrency"));
                }
                catch
                {
                }

                // Falls back to 0 when the invoice item has no parseable VAT parameter; the value
                // is only passed on to the data query.
                var cVat = 0m;
                try
                {
                    cVat = Convert.ToDecimal(_DBInterface.GetParam(Item.iInvoiceItemId, "cVat"));
                }
                catch
                {

                }
                // The returned set is read by position: table 0 rent lines, 1 extras, 2 expenses,
                // 3 maintenance.
                var ds = _DBInterface.dsRptPropOwner(_iItemId, dtStart, dtEnd, iPropertyOwnerId,
                    iCountryCurrency,
                    cVat,
                    cExchangeRates_1,
                    cExchangeRates_2);

                // Both sets use a value of 1 only as a marker; lookups use ContainsKey on
                // composite keys joined with "~".
                Dictionary<string, Int16> lst_line_joints = new Dictionary<string, Int16>();
                Dictionary<string, Int16> line_joints = new Dictionary<string, Int16>();
                {
                    // Joins are fetched with a cutoff two years before today, so only joins the
                    // query returns for that window can mark a rent line as paid.
                    DataSet dstblJoins = _DBInterface.dstblJoins_BydtRepl(_iItemId, eJoinType_t.ResLine_ReservationLine, DateTime.Today.AddYears(-2));
                    for (int i = 0; i < dstblJoins.Tables[0].Rows.Count; i++)
                    {
                        DataRow dr = dstblJoins.Tables[0].Rows[i];
                        try
                        {
                            // Dictionary.Add throws on a repeated key, and the empty catch drops
                            // that row, so the first join with a given item, left and right id
                            // wins.
                            lst_line_joints.Add(dr["iItemId"].ToString() + "~" + dr["ileftId"].ToString() + "~" + dr["iRightId"].ToString(), Convert.ToInt16(1));
                        }
                        catch { }
                    }
                    // Extra lines are joined by item and left id only, without the right id.
                    dstblJoins = _DBInterface.dstblJoins_BydtRepl(_iItemId, eJoinType_t.Adds_ReservationLine, DateTime.Today.AddYears(-2));
                    for (int i = 0; i < dstblJoins.Tables[0].Rows.Count; i++)
                    {
                        DataRow dr = dstblJoins.Tables[0].Rows[i];
                        try
                        {
                            line_joints.Add(dr["iItemId"].ToString() + "~" + dr["ileftId"].ToString(), Convert.ToInt16(1));
                        }
                        catch { }
                    }
                }
                // Remarks are keyed by item and iRefId; rent lines look them up with their order
                // id.
                Dictionary<string, string> dstblRemarks = new Dictionary<string, string>();
                {
                    DataSet ds_dstblRemarks = _DBInterface.dstblRemarks_BydtRepl(_iItemId, etblTextRefType_t.ReservationLineDesc, DateTime.Today.AddYears(-2));
                    for (int i = 0; i < ds_dstblRemarks.Tables[0].Rows.Count; i++)
                    {
                        DataRow dr = ds_dstblRemarks.Tables[0].Rows[i];
                        try
                        {
                            // A duplicate item and ref id pair keeps the first remark, since the
                            // ArgumentException from Add is swallowed.
                            dstblRemarks.Add(dr["iItemId"].ToString() + "~" + dr["iRefId"].ToString(), dr["sRemark"].ToString());
                        }
                        catch { }
                    }
                }
                iSegment = 0;
                // Table 0 holds the rent lines; iSegment is advanced and reused as a counter but
                // is not read when choosing tables.
                DataTable dt = ds.Tables[iSegment++];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    iSegment = i;

                    DataRow dr = dt.Rows[i];
                    // Converted outside any inner try, so a null or non-numeric status aborts the
                    // whole report.
                    Int16 iStatus = Convert.ToInt16(dr["iStatus"]);
                    try
                    {
                        // An order id that cannot be converted becomes 0, which is what the status
                        // 0 invoice check below is queried with.
                        iOrderId = Convert.ToInt32(dr["iOrderId"]);
                    }
                    catch
                    {
                        iOrderId = 0;
                    }
                    // Rows with status 0 are kept only when the item's invoice header lines for
                    // the order include at least one with iInvoiceType of 3 or less; otherwise the
                    // row is skipped before a line is created.
                    if (iStatus == 0)
                    {
                        Int16 iItemId = Convert.ToInt16(dr["iItemId"]);
                        DataView dv = _DBInterface.dsInvoiceHeaderLines(Item.iInvoiceItemId, Item.iItemId, iOrderId).Tables[0].DefaultView;
                        dv.RowFilter = "iInvoiceType <= 3";
                        if (dv.Count <= 0)
                        {
                            continue;
                        }
                    }
                    // The line is added to the list before its fields are filled, so a later
                    // exception leaves it half filled in _lstLines.
                    CRptPropOwner_Line_2 current = new CRptPropOwner_Line_2();
                    current.eRptPropOwnerLineType = eRptPropOwnerLineType_t.Lina;
                    current.sRptPropOwnerLineType = _DBInterface.Translate("Rent", iLang);

                    _lstLines.Add(current);
                    // These running values are shared across rows, so each is reset here; without
                    // it a value read for the previous row would leak into this one whenever the
                    // current row's conversion fails.
                    iRoomId = 0;
                    iMonthIndex = -1;
                    iOrderId = 0;
                    cLocalPercent = 0;
                    cAgentFixed = 0;
                    cAgentPercent = 0;
                    cExchangeRate = 0;
                    cManagementFee = 0;
                    cRoomPercent = 0;
                    cActualAmount = 0;
                    cAmountForHomes = 0;
                    current.iItemId = Convert.ToInt16(dr["iItemId"]);
                    current.iStatus = Convert.ToInt16(dr["iStatus"]);

                    current.iSubItemId = Convert.ToInt32(dr["iSubItemId"]);
                    current.iReservationLineId = Convert.ToInt32(dr["iReservationLineId"]);
                    current.iOrderId = Convert.ToInt32(dr["iOrderId"]);
                    current.bMonthly = Convert.ToBoolean(dr["bMonthly"]);

                    current.iCurrency = Convert.ToInt16(dr["iCurrency"]);
                    current.iAgentId = Convert.ToInt16(dr["iAgentId"]);
                    current.iClientId = Convert.ToInt16(dr["iClientId"]);
                    // Agent id 0 means no agent, leaving the commission percent at 0.
                    if (current.iAgentId > 0)
                    {
                        try
                        {
                            // An agent id that is not in the cache throws KeyNotFoundException,
                            // which is caught and gives a 0 percent and no agent client.
                            cAgentPercent = dicAgents[(int)current.iAgentId].cAgent;
                            current.iAgentClientId = dicAgents[(int)current.iAgentId].iClientId;
                        }
                        catch
                        {
                            cAgentPercent = 0;
                            current.iAgentClientId = 0;
                        }
                    }

                    current.dtStart = Convert.ToDateTime(dr["dtStart"]);
                    current.dtEnd = Convert.ToDateTime(dr["dtEnd"]);


                    // A missing or null month index leaves -1, which marks a line that covers the
                    // whole stay instead of one month.
                    try
                    {
                        iMonthIndex = Convert.ToInt16(dr["iMonthIndex"]);
                    }
                    catch
                    {
                    }
                    decimal cPaid = 0;
                    // Sums invoice lines for this reservation line that have the monthly payment
                    // ref type and whose iRefId2 equals the month index, with month 0 used for
                    // whole-stay lines.
                    foreach (System.Data.DataRow drPaid in _DBInterface.dsInvoiceHeaderLines_ByRefTypeId(Item.iInvoiceItemId, Item.iItemId, (Int16)eRefType_t.ReservationLine, current.iReservationLineId).Tables[0].Rows)
                    {
                        if (Convert.ToInt32(drPaid["iRefType"]) == (int)eRefType_t.Reservations_MonthlyPaiment)
                        {
                            if (Convert.ToInt32(drPaid["iRefId2"]) == (iMonthIndex == -1 ? 0 : iMonthIndex))
                            {
                                Int16 iInvoiceType = Convert.ToInt16(drPaid["iInvoiceType"]);
                                try
                                {
                                    // Credit invoices subtract: a 300 invoice and a 100 credit
                                    // give a paid sum of 200; rows with an unconvertible amount
                                    // are skipped.
                                    cPaid += (decimal)(iInvoiceType == (int)eInvoiceType_t.InvoiceCredit ? -1 : 1) * Convert.ToDecimal(drPaid["IL_cAmount"]);
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                    // A zero or negative total leaves cPaid at its default; the raw total is still
                    // used for the paid-by-client test below.
                    if (cPaid > 0)
                    {
                        current.cPaid = cPaid;
                    }
                    decimal cPaidByClient = cPaid;
                    try
                    {
                        // Each of these optional columns keeps its reset value of 0 when null or
                        // not convertible.
                        cExchangeRate = Convert.ToDecimal(dr["cExchangeRate"]);
                    }
                    catch
                    {

                    }
                    try
                    {
                        cAgentFixed = Convert.ToDecimal(dr["cAgentFixed"]);
                    }
                    catch { }

                    try
                    {
                        cActualAmount = Convert.ToDecimal(dr["cLina_1"]);
                    }
                    catch { }

                    try
                    {
                        cLocalPercent = Convert.ToDecimal(dr["cPropertyOwnerFixed"]);
                    }
                    catch
                    {

                    }

                    // Fixed owner and agent amounts belong to the whole order, so they are divided
                    // across its lines that are not canceled: 300 fixed over 3 such lines gives
                    // 100 per line.
                    if (cLocalPercent > 0 || cAgentFixed > 0)
                    {
                        int iLines = 0;
                        foreach (EldeTro.Cache.bxReservations bx in _DBInterface.ResLines(current.iItemId, current.iOrderId, (short)0))
                        {
                            if (bx.iLineStatus == (int)RalteRia.Data.eResLineStatus.Line_Not_Canceled)
                            {
                                iLines++;
                            }
                        }
                        // An order with no uncanceled lines is treated as one line, which leaves
                        // the amounts undivided and avoids a division by zero.
                        if (iLines == 0)
                        {
                            iLines = 1;
                        }
                        if (iLines > 1)
                        {

                            cLocalPercent = cLocalPercent / iLines;
                            cAgentFixed = cAgentFixed / iLines;
                        }
                    }

                    try
                    {
                        iRoomId = Convert.ToInt16(dr["iRoomId"]);
                    }
                    catch
                    {

                    }

                    if (iRoomId > 0)
                    {
                        current.iRoomId = iRoomId;
                        // The indexer throws when the item and room pair is not in lstRoomInfo,
                        // and that aborts the whole report.
                        ST_RoomInfo Room = this.lstRoomInfo[current.iItemId.ToString() + "~" + current.iRoomId.ToString()];

                        current.iPropOwnerId = Room.iPropertyOwnerId;
                        if (!dicClients.ContainsKey(current.iPropOwnerId))
                        {
                            string sPropOwnerName = _DBInterface.ClientLight(Item.iParentItemId, current.iPropOwnerId).sFullName;
                            dicClients.Add(current.iPropOwnerId, sPropOwnerName);
                        }
                        current.sPropOwnerName = dicClients[current.iPropOwnerId];
                        // The room's owner percent and fee replace any earlier value; the fee is
                        // only taken for monthly lines, so non-monthly rent lines get no fee line.
                        cRoomPercent = Room.cPropertyOwnerPercent;
                        current.iRoomsGroup = Room.iRoomGroup;

                        current.sDesc = _DBInterface.Translate("Rent", iLang);

                        current.sRoomName = Room.sRoomName;

                        if (current.bMonthly)
                        {
                            cManagementFee = Room.cManagementFee;
                        }
                        if (current.eRptPropOwnerLineType == eRptPropOwnerLineType_t.Lina)
                        {
                            // Marks the line as paid when a ResLine_ReservationLine join with this
                            // item, the row's RLL_iLineId and the reservation line id was loaded
                            // above.
                            Int32 iReservationsLineId = Convert.ToInt32(dr["RLL_iLineId"]);
                            {
                                current.bPaid = lst_line_joints.ContainsKey(current.iItemId.ToString() + "~" + iReservationsLineId + "~" + current.iReservationLineId.ToString());
                            }
                        }
                        else
                        {
                            current.bPaid = line_joints.ContainsKey(current.iItemId.ToString() + "~" + current.iAddsLineId.ToString());
                        }
                        {
                            // Remarks are matched by order id, so every line of the same order
                            // shows the same remark.
                            if (dstblRemarks.ContainsKey(current.iItemId.ToString() + "~" + current.iOrderId.ToString()))
                            {
                                current.sRemark = dstblRemarks[current.iItemId.ToString() + "~" + current.iOrderId.ToString()];
                            }
                        }
                    }
                    else
                    {
                        // Lines without a room get no owner, no owner percent and a translated
                        // block-room name.
                        current.iPropOwnerId = 0;
                        cRoomPercent = 0;
                        current.iRoomsGroup = 0;

                        current.sDesc = "";
                        current.sRoomName = _DBInterface.Translate("Block", iLang) + " " + _DBInterface.Translate("Room", iLang);

                    }

                    // A month index of 2 on a stay starting on the 15th of a month gives a report
                    // start on the 15th two months later.
                    current.dtStart_ForRpt = current.dtStart.AddMonths(iMonthIndex == -1 ? 0 : iMonthIndex);
                    if (iMonthIndex != -1)
                    {
                        if (bCoordinatePayments)
                        {
                            // Moves the start to day 1 of its month: subtracting (day minus 1)
                            // days, so the 15th goes back 14 days.
                            current.dtStart_ForRpt = current.dtStart_ForRpt.AddDays(-1 * current.dtStart_ForRpt.Day + 1);
                        }
                    }

                    // Whole-stay lines keep the stay's own end date.
                    if (iMonthIndex == -1)
                    {
                        current.dtEnd_ForRpt = current.dtEnd;
                    }
                    else
                    {
                        // Monthly lines end one month after their report start, clamped to the
                        // stay end; the start is clamped to the stay start, which matters when
                        // coordinating moved month 0 before the first night.
                        current.dtEnd_ForRpt = current.dtStart_ForRpt.AddMonths(1);

                        if (current.dtEnd_ForRpt > current.dtEnd)
                        {
                            current.dtEnd_ForRpt = current.dtEnd;
                        }
                        if (current.dtStart_ForRpt < current.dtStart)
                        {
                            current.dtStart_ForRpt = current.dtStart;
                        }
                    }
                    // In Lina_amount mode the fixed value scales the row amount by quantity: fixed
                    // 50, amount 400 and unit price 100 give 50 times 4, which is 200.
                    if (cLocalPercent > 0 && eFixedField == eFixedField_t.Lina_amount)
                    {
                        decimal cUnitPrice = Convert.ToDecimal(dr["cUnitPrice"]);
                        if (cUnitPrice == decimal.Zero)
                        {
                            cActualAmount = 0;
                        }
                        else
                        {
                            cActualAmount = cLocalPercent * (cActualAmount / cUnitPrice);
                        }
                        // Cleared so the fixed-owner branch below does not also apply; the line is
                        // then handled through the room percent.
                        cLocalPercent = 0;
                    }
                    // Base price converted with the row's exchange rate; stored later as cPrice_0.
                    cAmountForHomes = cActualAmount * cExchangeRate;
                    decimal cAgent = 0;
                    // A fixed agent amount takes precedence; otherwise the commission is a percent
                    // of the amount, so 1000 at 10 percent gives 100.
                    if (cAgentFixed > 0)
                    {
                        cAgent = cAgentFixed;
                    }
                    else
                    {
                        cAgent = cActualAmount * (cAgentPercent / Convert.ToDecimal(100));
                    }
                    decimal cLocalAmount = 0;
                    // When the line is already in the country currency, the net of amount minus
                    // agent is multiplied by the row rate.
                    if (current.iCurrency == iCountryCurrency)
                    {
                        cLocalAmount = cExchangeRate * (cActualAmount - cAgent);
                    }
                    else
                    {
                        decimal cAmountInMixedCurrencies;
                        cAmountInMixedCurrencies = 0;

                        decimal cAmount_In_Account_Currency;
                        cAmount_In_Account_Currency = 0;

                        // For foreign-currency lines the local amount is rebuilt from the order's
                        // invoice lines and tenders so their recorded rates are used.
                        DataSet lstInvoiceLines =
                            _DBInterface.dsInvoiceHeaderLines(Item.iInvoiceItemId, current.iItemId, current.iOrderId);
                        DataSet dsTender =
                            _DBInterface.dsInvoiceHeaderTender
                            (Item.iInvoiceItemId, current.iItemId, current.iOrderId);
                        // Stays -1 until first needed, then holds the count of uncanceled lines in
                        // the order, computed at most once per rent line.
                        int iReservationsLines = -1;
                        // Starts at the row rate; the first invoice rate other than 1 replaces it,
                        // after which only lower rates replace it.
                        decimal cRate = cExchangeRate;
                        bool bUseInputed = false;

                        bool bJustOne = true;
                        List<KeyValuePair<decimal, decimal>> lst_4_average_rates = new List<KeyValuePair<decimal, decimal>>();


                        foreach (DataRow drL in lstInvoiceLines.Tables[0].Rows)
                        {

                            Convert.ToInt32(drL["iInvoiceInternalKey"]);
                            Int16 iInvoiceType = Convert.ToInt16(drL["iInvoiceType"]);
                            Int16 iLineCurrency = Convert.ToInt16(drL["iCurrency"]);
                            Int16 iRefType = Convert.ToInt16(drL["iRefType"]);
                            Int32 iRefId = Convert.ToInt32(drL["iRefId"]);
                            // Only invoice lines in the line's own currency count, and only when
                            // that currency differs from the country currency.
                            if (iLineCurrency != iCountryCurrency && iLineCurrency == current.iCurrency)
                            {

                                // The order's line count is needed only when an invoice line
                                // refers to something other than this reservation line.
                                if (iRefType != (int)eRefType_t.ReservationLine || iRefId != current.iReservationLineId)
                                {
                                    if (iReservationsLines == -1)
                                    {
                                        iReservationsLines = 0;
                                        foreach (EldeTro.Cache.bxReservations bx in _DBInterface.ResLines(current.iItemId, current.iOrderId, (short)0))
                                        {
                                            if (bx.iLineStatus == (int)RalteRia.Data.eResLineStatus.Line_Not_Canceled)
                                            {
                                                iReservationsLines++;
                                            }
                                        }
                                    }

                                }

                                decimal LocalRate = decimal.One;
                                if (iRefType == (int)eRefType_t.ReservationLine)
                                {
                                    // Reservation-line invoices are attributed to this line when
                                    // they name it directly, or to any line when the order has
                                    // exactly one uncanceled line.
                                    if (iReservationsLines == 1 || iRefId == current.iReservationLineId)
                                    {
                                        decimal cAmountInCurrency = Convert.ToDecimal(iInvoiceType == (int)eInvoiceType_t.InvoiceCredit ?
                                                                        -1 : 1) *
                                                        Convert.ToDecimal(drL["IL_cAmount"]);
                                        // Each attributed invoice adds its signed amount in the
                                        // foreign currency and that amount converted at its own
                                        // rate, and is kept for the weighted average.
                                        LocalRate = Convert.ToDecimal(drL["cExchangeRate"]);
                                        cAmountInMixedCurrencies += cAmountInCurrency * LocalRate;
                                        cAmount_In_Account_Currency += cAmountInCurrency;

                                        lst_4_average_rates.Add(new KeyValuePair<decimal, decimal>(cAmountInCurrency, LocalRate));
                                    }
                                }
                                bJustOne = true;
                                // LocalRate is still 1 for invoice lines that were not attributed,
                                // so those cannot start the rate override, though their own rate
                                // still takes part in the minimum below.
                                if (!bUseInputed && LocalRate != decimal.One)
                                {
                                    cRate = LocalRate;
                                    bUseInputed = true;
                                }
                                // Keeps the lowest rate seen, so cRate is the minimum of the
                                // adopted rate and all matching invoice line rates.
                                if (Convert.ToDecimal(drL["cExchangeRate"]) < cRate)
                                {
                                    cRate = Convert.ToDecimal(drL["cExchangeRate"]);
                                }
                            }
                        }
                        // Tender rates take part the same way, except rates of 1 or 0 are ignored
                        // and rows that fail to convert are skipped.
                        foreach (DataRow dr_Line in dsTender.Tables[0].Rows)
                        {
                            try
                            {
                                decimal LocalRate = Convert.ToDecimal(dr_Line["cExchangeRate"]);
                                if (LocalRate != decimal.One && LocalRate != decimal.Zero)
                                {
                                    if (!bUseInputed)
                                    {
                                        cRate = LocalRate;
                                        bUseInputed = true;
                                    }
                                    if (LocalRate < cRate)
                                    {
                                        cRate = LocalRate;
                                    }
                                }
                            }
                            catch
                            {

                            }
                        }

                        // When the invoices cover the whole net amount, one weighted average rate
                        // is used; the divisor equals cAmount_In_Account_Currency, which this test
                        // requires to be positive.
                        if (cAmount_In_Account_Currency > decimal.Zero && cActualAmount - cAgent <= cAmount_In_Account_Currency && lst_4_average_rates.Count > 0)
                        {
                            decimal divide = decimal.Zero;
                            decimal mul = decimal.Zero;

                            decimal average_rate;

                            foreach (KeyValuePair<decimal, decimal> KEY_PAIR in lst_4_average_rates)
                            {
                                mul += KEY_PAIR.Key * KEY_PAIR.Value;
                                divide += KEY_PAIR.Key;
                            }

                            // Invoices of 300 at 3.5 and 100 at 3.7 give (1050 plus 370) divided
                            // by 400, an average of 3.55, so a net of 350 becomes 1242.5.
                            average_rate = mul / divide;
                            cLocalAmount = (cActualAmount - cAgent) * average_rate;
                        }
                        else
                        {
                            // Otherwise invoiced parts keep their own rates and the uninvoiced
                            // rest uses cRate, since bJustOne is true here: 200 invoiced at 3.6
                            // gives 720, and a net of 350 adds 150 times cRate.
                            cLocalAmount = cAmountInMixedCurrencies;
                            cLocalAmount += (bJustOne ? cRate : cExchangeRate) * (cActualAmount - cAgent - cAmount_In_Account_Currency);
                        }
                    }
                    // Owner share as a percent of the local amount: 1242.5 at 70 percent gives
                    // 869.75.
                    cAgent_First_Rate = Convert.ToDecimal(cLocalAmount) * Convert.ToDecimal(((cRoomPercent) / 100));

                    decimal dRoomPercent = 0;
                    bool bPercent = false;
                    // A fixed owner amount in PropOwner_Amount mode replaces the percent share and
                    // the fee, and -1 marks the line as fixed.
                    if (cLocalPercent > 0)
                    {
                        if (eFixedField == eFixedField_t.PropOwner_Amount)
                        {
                            cAgent_First_Rate = cLocalPercent;
                            cManagementFee = 0;
                            dRoomPercent = (decimal)0;
                            cRoomPercent = (decimal)(-1);
                        }
                    }
                    else if (cRoomPercent == (decimal)100)
                    {
                        cManagementFee = cManagementFee;
                    }
                    else
                    {

                        // The tariff is the rest of the percent: an owner percent of 70 leaves 30;
                        // at exactly 100 no tariff is set.
                        dRoomPercent = (decimal)100 - cRoomPercent;
                        bPercent = true;
                    }

                    current.cPrice_0 = cAmountForHomes;
                    current.cPrice_1 = cActualAmount;
                    current.cPropertyOwnerFixed = cLocalPercent;
                    current.cPropertyOwner = cAgent_First_Rate;
                    // Owner amount back in the line currency; a zero exchange rate throws here and
                    // the report fails.
                    current.cPropertyOwner_1 = current.cPropertyOwner / cExchangeRate;
                    current.cAgent_0 = (cExchangeRate * cAgent);
                    current.cAgent_1 = cAgent;
                    current.cLocalAmount = cLocalAmount;
                    bool bPaid = false;
                    // A tolerance of 1 plus 2 percent is allowed: the line counts as paid by the
                    // client when its paid sum reaches the local amount.
                    bPaid = (cPaidByClient + 1 + (cPaidByClient * (Convert.ToDecimal(0.02)))) >= cLocalAmount;
                    // Paid 100 gives 100 plus 1 plus 2, which is 103, so a local amount of 103
                    // still counts as paid and 104 does not.
                    current.bPaidByClient = bPaid;

                    current.cLineTarrif = bPercent ? dRoomPercent : dRoomPercent;
                    current.cManagementFee = cManagementFee;

                    current.bLineTarrifPercent = bPercent;
                    // -1 appears only when a fixed owner value survived to this point, which never
                    // happens in Lina_amount mode because that value was cleared.
                    current.cPropertyOwnerPercent = cLocalPercent > 0 ? -1 : cRoomPercent;
                    // The fee key uses the report start month, so monthly lines of one room in the
                    // same month share a single fee line.
                    if (cManagementFee > 0)
                    {
                        // The key joins item, room, year and month with "~", for example item 3,
                        // room 12, month 5 of a year gives "3~12~" followed by the year and "~5".
                        string sManagementFeeKey = current.iItemId.ToString() + "~" + current.iRoomId.ToString() + "~" +
                             current.dtStart_ForRpt.Year.ToString() + "~" + current.dtStart_ForRpt.Month.ToString();
                        // The first rent line to reach a key creates the fee line; later lines
                        // with the same key add nothing.
                        if (!lst.ContainsKey(sManagementFeeKey))
                        {
                            lst.Add(sManagementFeeKey, sManagementFeeKey);
                            CRptPropOwner_Line_2 clone = new CRptPropOwner_Line_2();

                            clone.eRptPropOwnerLineType = eRptPropOwnerLineType_t.MngFee;
                            clone.sRptPropOwnerLineType = _DBInterface.Translate("ManagementFee", iLang);

                            // The fee line is appended right after its rent line, so it sits in
                            // the rent section of the output.
                            _lstLines.Add(clone);

                            clone.iItemId = current.iItemId;
                            clone.bMonthly = current.bMonthly;
                            clone.bPaid = current.bPaid;
                            clone.cLocalAmount = cManagementFee;
                            clone.cManagementFee = cManagementFee;
                            clone.cPrice_0 = 0;
                            // The fee is charged to the owner as a negative amount, and divided by
                            // the rent line's exchange rate for the line-currency value.
                            clone.cPropertyOwner = -1 * cManagementFee;
                            clone.cPropertyOwner_1 = -1 * cManagementFee / cExchangeRate;
                            clone.cPropertyOwnerPercent = (decimal)100;
                            clone.dtStart_ForRpt = current.dtStart_ForRpt;
                            clone.dtEnd_ForRpt = current.dtEnd_ForRpt;
                            clone.iMonthIndex = current.iMonthIndex;
                            clone.iOrderId = current.iOrderId;
                            clone.iPropOwnerId = current.iPropOwnerId;
                            clone.sPropOwnerName = current.sPropOwnerName;

                            clone.iReservationLineId = current.iReservationLineId;
                            clone.iRoomId = current.iRoomId;
                            clone.iRoomsGroup = current.iRoomsGroup;
                            clone.iSubItemId = current.iSubItemId;
                            clone.sRoomName = current.sRoomName;

                            clone.sDesc = _DBInterface.Translate("ManagementFee ", iLang);

                            clone.cPaid = current.cPaid;
                            clone.iClientId = current.iClientId;
                        }
                    }

                }

                // Table 1 holds extras; only rows whose dtValue lies from dtStart up to but not
                // including dtEnd become lines.
                iSegment = 1;
                DataTable dtPhoneCalls = ds.Tables[iSegment++];
                decimal cInvoiceAmount = 0;
                decimal cCreditAmount = 0;
                for (int i = 0; i < dtPhoneCalls.Rows.Count; i++)
                {
                    DataRow dr = dtPhoneCalls.Rows[i];
                    DateTime dtHeaderDate = Convert.ToDateTime(dr["dtValue"]);
                    bool bPaidHeader = Convert.ToBoolean(dr["bPaid"]);
                    if (dtHeaderDate >= dtStart && dtHeaderDate < dtEnd)
                    {
                        CRptPropOwner_Line_2 current = new CRptPropOwner_Line_2();
                        current.eRptPropOwnerLineType = eRptPropOwnerLineType_t.Extra;
                        current.sRptPropOwnerLineType = _DBInterface.Translate("Service", iLang);



                        _lstLines.Add(current);
                        // Per-row values are reset so an earlier row cannot affect this one;
                        // iMonthIndex stays -1 for the whole extras section.
                        iRoomId = 0;
                        iOrderId = 0;
                        iMonthIndex = -1;
                        cAmountForHomes = 0;
                        cActualAmount = 0;
                        cAgentPercent = 0;
                        cAgentFixed = 0;
                        cExchangeRate = 0;
                        cLocalPercent = 0;
                        cManagementFee = 0;
                        cRoomPercent = 0;
                        decimal cDiscount = 0;
                        decimal cAmount = 0;
                        cAmountForHomes = 0;
                        decimal cEX = 0;
                        decimal cVAT = 0;
                        bool bCoupon = false;
                        bool bPriceWithNoVat = false;



                        // Replacing "." with the culture separator lets Convert.ToDecimal parse
                        // "12.50" under a culture that writes "12,50"; a null or unparsable value
                        // aborts the report.
                        cDiscount = Convert.ToDecimal(dr["cDiscount"].ToString().Replace(".", DotStr));
                        cAmount = Convert.ToDecimal(dr["cAdds"].ToString().Replace(".", DotStr));
                        cEX = Convert.ToDecimal(dr["cExchangeRate"].ToString().Replace(".", DotStr));
                        cVAT = Convert.ToDecimal(dr["cVat"].ToString().Replace(".", DotStr));
                        bCoupon = Convert.ToBoolean(dr["bCoupon"]);
                        bPriceWithNoVat = Convert.ToBoolean(dr["bPriceWithNoVat"]);

                        try
                        {
                            iOrderId = Convert.ToInt32(dr["iOrderId"]);
                        }
                        catch
                        {

                        }
                        current.iItemId = Convert.ToInt16(dr["iItemId"]);
                        current.iStatus = Convert.ToInt16(dr["iStatus"]);

                        current.iSubItemId = Convert.ToInt32(dr["iSubItemId"]);
                        current.iRoomId = Convert.ToInt16(dr["iRoomId"]);
                        current.iClientId = Convert.ToInt32(dr["iClientId"]);


                        // A room that is not cached throws here and aborts the report; roomless
                        // extras get no owner and an empty room name.
                        if (current.iRoomId > 0)
                        {
                            ST_RoomInfo Room = this.lstRoomInfo[current.iItemId.ToString() + "~" + current.iRoomId.ToString()];


                            current.iPropOwnerId = Room.iPropertyOwnerId;
                            if (!dicClients.ContainsKey(current.iPropOwnerId))
                            {
                                string sPropOwnerName = _DBInterface.ClientLight(Item.iParentItemId, current.iPropOwnerId).sFullName;
                                dicClients.Add(current.iPropOwnerId, sPropOwnerName);
                            }
                            current.sPropOwnerName = dicClients[current.iPropOwnerId];

                            cRoomPercent = Room.cPropertyOwnerPercent;
                            current.iRoomsGroup = Room.iRoomGroup;
                            current.sRoomName = Room.sRoomName;

                        }
                        else
                        {
                            current.iPropOwnerId = 0;
                            cRoomPercent = 0;
                            current.iRoomsGroup = 0;

                            current.sRoomName = "";
                        }
                        current.iAddsLineId = Convert.ToInt32(dr["iAddsLineId"]);
                        current.iOrderId = Convert.ToInt32(dr["iOrderId"]);
                        current.iCurrency = Convert.ToInt16(dr["iCurrency"]);
                        // Extras are single-date items: start, end and both report dates all equal
                        // dtValue.
                        current.dtStart_ForRpt = (current.dtStart = Convert.ToDateTime(dr["dtValue"]));
                        current.dtEnd_ForRpt = (current.dtEnd = current.dtStart);
                        current.sDesc += dr["sExtraDesc"].ToString();

                        // The room is looked up again; the fee read here is only taken when
                        // bMonthly is set on the line.
                        if (current.iRoomId > 0)
                        {
                            ST_RoomInfo Room = this.lstRoomInfo[current.iItemId.ToString() + "~" + current.iRoomId.ToString()];

                            current.iPropOwnerId = Room.iPropertyOwnerId;
                            current.iRoomsGroup = Room.iRoomGroup;
                            if (current.bMonthly)
                            {
                                cManagementFee = Room.cManagementFee;
                            }

                            List<EldeTro.Cache.bxtblJoins> lstJoins;
                            // Extras carry the Extra type, so the Adds_ReservationLine joins for
                            // the adds line are what decide bPaid here.
                            if (current.eRptPropOwnerLineType == eRptPropOwnerLineType_t.Lina)
                            {
                                lstJoins = _DBInterface.TblJoins(current.iItemId, eJoinType_t.Room_ReservationLine,
                                    current.iReservationLineId);
                            }
                            else
                            {
                                lstJoins = _DBInterface.TblJoins(current.iItemId, eJoinType_t.Adds_ReservationLine,
                                         current.iAddsLineId);
                            }
                            current.bPaid = lstJoins.Count > 0;
                            if (current.eRptPropOwnerLineType == eRptPropOwnerLineType_t.Lina)
                            {
                                // Only rent-type lines fetch a remark here; a failed read leaves
                                // the remark unset.
                                DataSet ds_dstblRemarks = _DBInterface.dstblRemarks(current.iItemId, etblTextRefType_t.ReservationLineDesc, current.iOrderId);
                                try
                                {
                                    current.sRemark = ds_dstblRemarks.Tables[0].Rows[0]["sRemark"].ToString();
                                    if (current.sRemark == null)
                                    {
                                        current.sRemark = "";
                                    }
                                }
                                catch { }
                            }
                        }
                        else
                        {
                            current.iPropOwnerId = 0;
                            current.iRoomsGroup = 0;
                        }

                        // Totals what the client was invoiced or paid for this adds line, with
                        // credits negative.
                        decimal cInPropertyCurrency_WithVat_In_This_InvoiceLines = 0;

                        var dtInvoiceLines = _DBInterface.dsInvoiceHeaderLines_ByRefTypeId(Item.iInvoiceItemId, Item.iItemId, (Int16)eRefType_t.AddsLine,
                            Convert.ToInt32(dtPhoneCalls.Rows[i]["iAddsLineId"]));
                        foreach (DataRow drInvoice_Line in dtInvoiceLines.Tables[0].Rows)
                        {
                            // With iMonthIndex at -1, every invoice line of the adds line is
                            // counted.
                            if (iMonthIndex == -1 || (iMonthIndex >= 0 && iMonthIndex == Convert.ToInt32(drInvoice_Line["iRefId2"])))
                            {

                                Int16 iInvoiceType = Convert.ToInt16(drInvoice_Line["iInvoiceType"]);
                                decimal cAmountOfThisLine = Convert.ToDecimal(drInvoice_Line["IL_cAmount"]);
                                cAmountOfThisLine = cAmountOfThisLine * (iInvoiceType == (int)eInvoiceType_t.InvoiceCredit ?
                                                -1 : 1);

                                // Without the receipts-only setting, Dept, Adds and InvoiceCredit
                                // types are counted; the continue in the default case skips the
                                // rest of this invoice line and moves to the next.
                                if (!bRecieptsOnly)
                                {
                                    switch (iInvoiceType)
                                    {
                                        case (int)eInvoiceType_t.Dept:
                                        case (int)eInvoiceType_t.Adds:

                                        case (int)eInvoiceType_t.InvoiceCredit:
                                            break;
                                        default:
                                            continue;
                                    }
                                    {
                                        cInPropertyCurrency_WithVat_In_This_InvoiceLines += cAmountOfThisLine;
                                    }
                                }
                                else
                                {
                                    // In receipts-only mode, Reciept, Adds and InvoiceCredit types
                                    // are counted instead of Dept.
                                    if (iInvoiceType == (int)eInvoiceType_t.Reciept ||
                                        iInvoiceType == (int)eInvoiceType_t.Adds || iInvoiceType == (int)eInvoiceType_t.InvoiceCredit)
                                    {
                                        cInPropertyCurrency_WithVat_In_This_InvoiceLines += cAmountOfThisLine;
                                    }
                                }
                            }
                        }
                        // The row's own owner percent replaces the one taken from the room.
                        cRoomPercent = Convert.ToDecimal(dr["cPropertyOwnerPercent"].ToString().Replace(".", DotStr));
                        // Coupon extras are worth nothing to the owner; others take the discounted
                        // amount, with VAT added when the price excluded it.
                        if (bCoupon)
                        {
                            cAmountForHomes = 0;
                        }
                        else
                        {
                            // 200 with a 10 percent discount gives 180; with prices excluding VAT
                            // at 17 percent this becomes 210.6.
                            cAmountForHomes = cAmount - (cAmount * (cDiscount) / (decimal)100);
                            if (bPriceWithNoVat)
                            {
                                cAmountForHomes = cAmountForHomes * (Convert.ToDecimal((decimal)1 + (cVAT / (decimal)100)));
                            }
                        }
                        current.cPrice_1 = cAmountForHomes;

                        cAmountForHomes = cAmountForHomes * (cRoomPercent) / (decimal)100;
                        if (bCoupon)
                        {
                            cAmountForHomes = 0;
                        }
                        else
                        {
                            // The discounted, VAT-adjusted amount is computed again and then
                            // converted by the row rate.
                            cAmountForHomes = cAmount - (cAmount * (cDiscount) / (decimal)100);
                            if (bPriceWithNoVat)
                            {
                                cAmountForHomes = cAmountForHomes * (Convert.ToDecimal((decimal)1 + (cVAT / (decimal)100)));
                            }
                        }
                        // Continuing the example, 210.6 at a rate of 3.5 gives a local amount of
                        // 737.1.
                        cAmountForHomes = cAmountForHomes * cEX;

                        // The local amount is both the line's price and the basis of the owner
                        // share; 737.1 at 80 percent gives 589.68.
                        current.cLocalAmount = current.cPrice_0 = cAmountForHomes;
                        cAmountForHomes = cAmountForHomes * (cRoomPercent) / (decimal)100;
                        current.cPropertyOwner = cAmountForHomes;
                        // Back in the extra's own currency; a zero row rate throws here and the
                        // report fails.
                        current.cPropertyOwner_1 = cAmountForHomes / cEX;

                        // Compares the invoiced and paid total with the extra's local amount using
                        // the same tolerance as for rent lines.
                        cCreditAmount = cInPropertyCurrency_WithVat_In_This_InvoiceLines;
                        cInvoiceAmount = current.cLocalAmount;
                        // The paid total, with a tolerance of 1 plus 2 percent, is compared with
                        // the extra's local amount.
                        bool bPaid = (cCreditAmount + 1 + (cCreditAmount * (Convert.ToDecimal(0.02)))) >= cInvoiceAmount;

                        current.bPaidByClient = bPaid;
                        current.cPaid_ByClient = cInPropertyCurrency_WithVat_In_This_InvoiceLines;
                        current.cPropertyOwnerPercent = cRoomPercent;
                    }
                }
                // Table 2 holds expenses charged against rooms, always in the country currency.
                iSegment = 2;
                DataTable dtClientCodes = ds.Tables[iSegment++];
                for (int i = 0; i < dtClientCodes.Rows.Count; i++)
                {
                    iSegment = i;
                    DataRow dr = dtClientCodes.Rows[i];
                    DateTime dtHeaderDate = Convert.ToDateTime(dr["dtValue"]);
                    bool bPaidHeader = Convert.ToBoolean(dr["bPaid"]);
                    // Keeps rows dated from dtStart up to but not including dtEnd; the paid flag
                    // does not change that result.
                    if (dtHeaderDate >= dtStart || (dtHeaderDate >= dtStart.AddMonths(0) && bPaidHeader == false))
                    {
                        if (dtHeaderDate < dtEnd)
                        {

                            CRptPropOwner_Line_2 current = new CRptPropOwner_Line_2();
                            current.eRptPropOwnerLineType = eRptPropOwnerLineType_t.Expense;
                            current.sRptPropOwnerLineType = _DBInterface.Translate("Expense", iLang);

                            _lstLines.Add(current);
                            current.iItemId = Convert.ToInt16(dr["iItemId"]);
                            current.iSubItemId = Convert.ToInt32(dr["iSubItemId"]);
                            current.iRoomId = Convert.ToInt16(dr["iRoomId"]);
                            current.iReservationLineId = Convert.ToInt32(dr["iLineId"]);
                            current.iCurrency = iCountryCurrency;
                            current.dtStart_ForRpt = (current.dtStart = Convert.ToDateTime(dr["dtValue"]));
                            current.dtEnd_ForRpt = (current.dtEnd = current.dtStart);
                            current.sDesc = dr["sDesc"].ToString();
                            if (current.iRoomId > 0)
                            {
                                // Unlike the other sections, a missing room here is caught,
                                // leaving the expense without owner, group or room name.
                                try
                                {

                                    ST_RoomInfo Room = this.lstRoomInfo[current.iItemId.ToString() + "~" + current.iRoomId.ToString()];

                                    current.iPropOwnerId = Room.iPropertyOwnerId;
                                    current.iRoomsGroup = Room.iRoomGroup;
                                    current.sRoomName = Room.sRoomName;

                                    if (!dicClients.ContainsKey(current.iPropOwnerId))
                                    {
                                        string sPropOwnerName = _DBInterface.ClientLight(Item.iParentItemId, current.iPropOwnerId).sFullName;
                                        dicClients.Add(current.iPropOwnerId, sPropOwnerName);
                                    }
                                    current.sPropOwnerName = dicClients[current.iPropOwnerId];
                                }
                                catch (Exception)
                                {

                                }
                            }

                            // Expenses are stored as negative amounts, so an input of 500 becomes
                            // -500.
                            current.cLocalAmount = current.cPrice_0 = current.cPrice_1 = decimal.MinusOne * Convert.ToDecimal(dr["cInputAmount"]);

                            current.cPropertyOwner = current.cLocalAmount;
                            try
                            {
                                // When the owner percent column cannot be read, the owner bears
                                // the full expense.
                                current.cPropertyOwnerPercent = Convert.ToDecimal(dr["cPropOwner"]);
                            }
                            catch
                            {
                                current.cPropertyOwnerPercent = (decimal)100;
                            }
                            // The owner share replaces the full amount set above: -500 at 50
                            // percent gives -250.
                            cAmountForHomes = current.cLocalAmount * current.cPropertyOwnerPercent / (decimal)100;
                            current.cPropertyOwner = cAmountForHomes;
                            current.bPaid = Convert.ToBoolean(dr["bPaid"]);
                            current.cPaid = Convert.ToDecimal(dr["cPaid"]);
                        }
                    }
                }
                // Table 3 holds room maintenance, filtered by date the same way as expenses.
                iSegment = 3;
                DataTable dtMaintenance = ds.Tables[iSegment++];
                for (int i = 0; i < dtMaintenance.Rows.Count; i++)
                {
                    DataRow dr = dtMaintenance.Rows[i];
                    DateTime dtHeaderDate = Convert.ToDateTime(dr["dtValue"]);
                    bool bPaidHeader = Convert.ToBoolean(dr["bPaid"]);
                    if (dtHeaderDate >= dtStart || (dtHeaderDate >= dtStart.AddMonths(0) && bPaidHeader == false))
                    {
                        if (dtHeaderDate < dtEnd)
                        {

                            CRptPropOwner_Line_2 current = new CRptPropOwner_Line_2();
                            current.eRptPropOwnerLineType = eRptPropOwnerLineType_t.Maint;
                            current.sRptPropOwnerLineType = _DBInterface.Translate("RoomMaintenance", iLang);

                            _lstLines.Add(current);
                            current.iItemId = Convert.ToInt16(dr["iItemId"]);
                            current.iSubItemId = Convert.ToInt32(dr["iSubItemId"]);
                            current.iRoomId = Convert.ToInt16(dr["iRoomId"]);
                            current.iReservationLineId = Convert.ToInt32(dr["iLineId"]);
                            current.iCurrency = iCountryCurrency;
                            current.dtStart_ForRpt = (current.dtStart = Convert.ToDateTime(dr["dtValue"]));
                            current.dtEnd_ForRpt = (current.dtEnd = current.dtStart);
                            current.sDesc = dr["sDesc"].ToString();
                            if (current.iRoomId > 0)
                            {
                                // No try here, so a maintenance row whose room is not cached
                                // aborts the report.
                                ST_RoomInfo Room = this.lstRoomInfo[current.iItemId.ToString() + "~" + current.iRoomId.ToString()];
                                current.iPropOwnerId = Room.iPropertyOwnerId;
                                current.iRoomsGroup = Room.iRoomGroup;
                                current.sRoomName = Room.sRoomName;

                                if (!dicClients.ContainsKey(current.iPropOwnerId))
                                {
                                    string sPropOwnerName = _DBInterface.ClientLight(Item.iParentItemId, current.iPropOwnerId).sFullName;
                                    dicClients.Add(current.iPropOwnerId, sPropOwnerName);
                                }
                                current.sPropOwnerName = dicClients[current.iPropOwnerId];


                            }

                            // Costs are negated and charged to the owner in full at 100 percent.
                            current.cLocalAmount = current.cPrice_0 = current.cPrice_1 = decimal.MinusOne * Convert.ToDecimal(dr["cCost"]);

                            current.cPropertyOwner = current.cLocalAmount;
                            current.cPropertyOwnerPercent = (decimal)100;
                            current.bPaid = Convert.ToBoolean(dr["bPaid"]);
                            current.cPaid = Convert.ToDecimal(dr["cPaid"]);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // The exception is swallowed; the caller only sees null from Get.
                bRet = false;
            }
            return bRet;
        }
        Dictionary<string, ST_RoomInfo> __lstRoomInfo;
        /// <summary>
        /// Built once per instance from this item's room names, keyed by item id and room id joined
        /// with "~", which is the key every section uses to look rooms up.
        /// </summary>
        Dictionary<string, ST_RoomInfo> lstRoomInfo
        {
            get
            {
                if (__lstRoomInfo == null)
                {
                    __lstRoomInfo = new Dictionary<string, ST_RoomInfo>();

                    // Both join maps are indexed by room id below, and the left id of the matching
                    // join gives the room group or the owner.
                    Dictionary<int, EldeTro.Cache.bxtblJoins> lst_Room_ReservationLine = _DBInterface.TblJoins_dic_byRight(_iItemId, eJoinType_t.RoomsGroup_Room);
                    Dictionary<int, EldeTro.Cache.bxtblJoins> lst_Owner_Room = _DBInterface.TblJoins_dic_byRight(_iItemId, eJoinType_t.Owner_Room);
                    Dictionary<int, bxSubItems> dicSIs = _DBInterface.SubItems(_iItemId);
                    // Each room name record supplies the owner percent and management fee that the
                    // rent and extras sections use.
                    foreach (EldeTro.Cache.bxtblSIRoomsNames res_line in _DBInterface.tblSIRoomsNames(_iItemId, 0).Values)
                    {
                        ST_RoomInfo current = new ST_RoomInfo();

                        current.iItemId = res_line.iItemId;
                        current.iSubItemId = res_line.iSubItemId;
                        current.iRoomId = res_line.iRoomId;

                        current.cPropertyOwnerPercent = res_line.cPropertyOwnerPercent;
                        current.cManagementFee = res_line.cManagementFee;

                        // Rooms without an Owner_Room join keep owner id 0.
                        if (lst_Owner_Room.ContainsKey(res_line.iRoomId))
                        {
                            current.iPropertyOwnerId = lst_Owner_Room[res_line.iRoomId].iLeftId;
                        }
                        // Rooms without a RoomsGroup_Room join keep group 0; the left id is
                        // narrowed to Int16.
                        if (lst_Room_ReservationLine.ContainsKey(res_line.iRoomId))
                        {
                            current.iRoomGroup = (Int16)lst_Room_ReservationLine[res_line.iRoomId].iLeftId;
                        }


                        current.sRoomName = res_line.sRoomName;

                        if (dicSIs.ContainsKey(res_line.iSubItemId))
                        {
                            current.sSIName = dicSIs[res_line.iSubItemId].sName;
                        }

                        // Add throws on a repeated item and room pair; since the first read
                        // happens inside Fill, that makes the report fail.
                        __lstRoomInfo.Add(current.iItemId.ToString() + "~" + current.iRoomId.ToString(), current);
                    }
                }
                return __lstRoomInfo;
            }
        }
    }
}
