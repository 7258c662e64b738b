/*
 * Builds the mail queue, notice lists, invoice datasets, and occupation and order reports of CMdb
 * by running SQL on the local tables, returning DataSets or hand-built XML strings. The
 * mailing-list methods share tmpMailingList: GetNextEmailDetailsBulk drains it in batches by
 * setting bSend, while HasGreetings and IsSomeGreetingFlagsOf only count rows still at bSend = 0.
 * Many queries take a head-office flag that, when set, drops the item filter so rows of every item
 * match. XmlField formats values for MergeHeaderLines, xmlItemCalendarMonths and xmlVacancyRpt,
 * and RptXml adds the titles to the order report XML.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text;
using System.Xml;
using EldeTro;
using EZMisc;

namespace EZdb
{
    /// <summary>Mails, notices, invoices and the reports built straight from the local tables.</summary>
    public partial class CMdb
    {
        #region Mails and notices
        /// <summary>The free-text mail of the item (long params FreeTextMail_Subject/_Text/_AttachFile/_Other).</summary>
        public void FreeTextMail(short iItemId, ref string sSubject, ref string sText, ref string sAttachFile, ref string sOther)
        {
            sSubject = GetParamLong(iItemId, "FreeTextMail_Subject");
            sText = GetParamLong(iItemId, "FreeTextMail_Text");
            sAttachFile = GetParamLong(iItemId, "FreeTextMail_AttachFile");
            sOther = GetParamLong(iItemId, "FreeTextMail_Other");
        }
        /// <summary>The next batch of unsent mails of the mailing list: the rows of the first unsent row's mail type and language.
        /// The rows taken leave the queue (bSend = 1), so the next call takes the next batch.</summary>
        public DataSet GetNextEmailDetailsBulk(short iItemId)
        {
            // The two subqueries pick the mail type and language of the unsent row with the lowest
            // iId, and the outer query takes at most 50 unsent rows that match both. E.g. with
            // unsent rows iId 1 (type 2, lang 1), 2 (type 3, lang 1) and 3 (type 2, lang 1), the
            // first call returns rows 1 and 3 and the next call returns row 2. When nothing is
            // unsent, the subqueries yield null, which equals nothing, so no rows come back.
            DataSet ds = Q("select * from tmpMailingList where iItemId = @iItemId and bSend = 0 and iEmailType = (select iEmailType from tmpMailingList where iItemId = @iItemId and bSend = 0 order by iId limit 1)"
                + " and iLang = (select iLang from tmpMailingList where iItemId = @iItemId and bSend = 0 order by iId limit 1) order by iId limit 50", I("@iItemId", iItemId));
            // Each returned row is marked sent by its own update. The ds != null test skips the
            // loop when the query failed, and that null then goes back to the caller.
            for (int i = 0; ds != null && i < ds.Tables[0].Rows.Count; i++)
                ExecuteSQL("update tmpMailingList set bSend = 1 where iItemId = @iItemId and iId = @iId and iEmailType = @iEmailType and iLang = @iLang",
                    new[] { I("@iItemId", iItemId), I("@iId", Convert.ToInt32(ds.Tables[0].Rows[i]["iId"])),
                        I("@iEmailType", Convert.ToInt32(ds.Tables[0].Rows[i]["iEmailType"])), I("@iLang", Convert.ToInt32(ds.Tables[0].Rows[i]["iLang"])) });
            return ds;
        }
        /// <summary>True when the mailing list still has mails to send.</summary>
        public bool HasGreetings(bool bHeadOfficeStation, short iItemId, DateTime dtDate)
        {
            // With bHeadOfficeStation the @bAll term is true and unsent rows of every item count;
            // otherwise only the given item's rows count.
            return Int("select count(*) from tmpMailingList where bSend = 0 and (@bAll = 1 or iItemId = @iItemId)", I("@bAll", bHeadOfficeStation ? 1 : 0), I("@iItemId", iItemId)) > 0;
        }
        /// <summary>True when mails of an earlier mailing list are still waiting.</summary>
        public bool IsSomeGreetingFlagsOf()
        {
            // There is no item filter, so an unsent row of any item makes this true.
            return Int("select count(*) from tmpMailingList where bSend = 0") > 0;
        }
        /// <summary>With bCancel, the clients marked for the free-text mail are unmarked, so it is not sent.</summary>
        public bool UpdFreeTextMailFlag(bool bCancel)
        {
            // Without bCancel nothing runs and the result is true; with it, the result is false
            // only when the update fails.
            return !bCancel || ExecuteSQL("update Clients set bFreeTextMail = 0 where bFreeTextMail = 1");
        }
        /// <summary>
        /// Writes one MailsLog row stamped with the token's current user and the local time.
        /// Execute returns -1 only when the insert throws, so the result is true even when zero
        /// rows change.
        /// </summary>
        public bool LogMailSend(CInfoToken Token, short iItemId, int iClientId, string sEmailTo, eMailType_t eMailType, int iInternalKey, eSendMailStatus_t eStatus, bool bIsMailGroup = false)
        {
            return Execute("insert into MailsLog (iItemId, iClientId, sEmailAdd, iEmailType, iInternalKey, iStatus, bIsMailGroup, iUserId, dtCreated) values (@iItemId, @iClientId, @sEmailAdd, @iEmailType, @iInternalKey, @iStatus, @bIsMailGroup, @iUserId, @dtNow)",
                new[] { I("@iItemId", iItemId), I("@iClientId", iClientId), P("@sEmailAdd", sEmailTo), I("@iEmailType", (int)eMailType), I("@iInternalKey", iInternalKey),
                    I("@iStatus", (int)eStatus), I("@bIsMailGroup", bIsMailGroup ? 1 : 0), I("@iUserId", Token.iCurrUserId), P("@dtNow", DateTime.Now) }) >= 0;
        }
        /// <summary>The notices that pop up by dtUntil and are not done.</summary>
        public DataSet dsJumpingNotice(bool bHeadOfficeStation, short iItemId, DateTime dtUntil)
        {
            // Only pop-up notices that are not done and are timed at or before dtUntil are
            // returned, oldest first.
            return Q("select * from Notices where bJumping = 1 and bDone = 0 and dtNotice <= @dtUntil and (@bAll = 1 or iItemId = @iItemId) order by dtNotice",
                I("@bAll", bHeadOfficeStation ? 1 : 0), I("@iItemId", iItemId), P("@dtUntil", dtUntil));
        }
        public bool bHasJumpingNotice(bool bHeadOfficeStation, short iItemId, DateTime dtUntil)
        {
            DataSet oDs = dsJumpingNotice(bHeadOfficeStation, iItemId, dtUntil);
            // A failed query and an empty result both give false.
            return oDs != null && oDs.Tables[0].Rows.Count > 0;
        }
        #endregion

        #region Misc
        /// <summary>The captions of the page (">key<", keys from the Dictionary starting with sPrefix) in the language.</summary>
        public string TranslateSpecialButtons(string sPrefix, string sHtml, eLang_t eLang)
        {
            // The trailing % makes this a prefix match on sKey, limited to the chosen language.
            DataSet oDs = Q("select sKey, sTranslation from Dictionary where iLang = @iLang and sKey like @sPrefix", I("@iLang", (int)eLang), P("@sPrefix", sPrefix + "%"));
            // When the query fails, the page comes back untranslated.
            if (oDs == null) return sHtml;
            foreach (DataRow dr in oDs.Tables[0].Rows)
            {
                // Only a key standing alone between '>' and '<' is replaced, e.g. ">btnSave<"
                // becomes ">Save<" for a translation of Save. The same key inside an attribute, or
                // with spaces around it, is left as is.
                sHtml = sHtml.Replace(">" + dr["sKey"] + "<", ">" + dr["sTranslation"] + "<");
            }
            return sHtml;
        }
        /// <summary>
        /// After a local reservation change: the calendar is computed from the Reservations table
        /// (dsItemCalendar), so what remains is to have the calendar boards rebuild their pages.
        /// </summary>
        public void Upd_tblCalendar()
        {
            // Only the two boards' refresh flags are set; no table is written.
            _Token.MyPages.CalendarRooms.bNeedRefreshDisply = true;
            _Token.MyPages.Reservations.bNeedRefreshDisply = true;
        }
        /// <summary>Makes the cached room names of the current item reload.</summary>
        public void Refresh_tmpTblSIRoomsNames()
        {
            // Only the current item's entry is cleared, and nothing happens when there is no cache
            // or no room-name table.
            if (_Token.Cache != null && _Token.Cache.tblSIRoomsNames != null) _Token.Cache.tblSIRoomsNames.Clear(_Token.iItemId);
        }
        /// <summary>Keeps the exchange rates (params cExchangeRate_n) and the time they were fetched.</summary>
        public void SaveExchangeRates(Array aRates)
        {
            for (int i = 0; i < aRates.Length; i++)
            {
                // Rate i is stored as param cExchangeRate_i, written with the invariant culture so
                // 3.5 stays "3.5" whatever the locale's decimal separator. An element that cannot
                // convert to decimal throws: the earlier rates stay saved and the time stamp is
                // not written.
                SetParam("cExchangeRate_" + i.ToString(), Convert.ToDecimal(aRates.GetValue(i)).ToString(CultureInfo.InvariantCulture));
            }
            // The fetch time is written only after the loop has saved every rate.
            SetParam("dtLastBankIsraelRates", DateTime.Now);
        }
        /// <summary>The header rows, each with its lines (rows of dsLines with the same key columns) inside, as XML rows.</summary>
        public string MergeHeaderLines(DataSet dsHeader, DataSet dsLines)
        {
            StringBuilder sb = new StringBuilder();
            // Only the first table of each DataSet is read.
            DataTable tH = dsHeader.Tables[0], tL = dsLines.Tables[0];
            List<string> lstKeys = new List<string>();
            foreach (DataColumn c in tH.Columns)
            {
                // A key is a header column that the lines also have and whose name starts with "i"
                // and ends with "Id". For example, iItemId and iOrderId qualify, but
                // iInvoiceInternalKey does not.
                if (tL.Columns.Contains(c.ColumnName) && c.ColumnName.StartsWith("i") && c.ColumnName.EndsWith("Id")) lstKeys.Add(c.ColumnName);
            }
            foreach (DataRow drH in tH.Rows)
            {
                // Each header row becomes one <Table> element, so the result is a run of <Table>
                // elements with no enclosing root.
                sb.Append("<Table>");
                foreach (DataColumn c in tH.Columns) sb.Append(XmlField(c.ColumnName, drH[c]));
                foreach (DataRow drL in tL.Rows)
                {
                    // Keys are compared as text. With no key columns, TrueForAll on the empty list
                    // is true, so every line nests under every header.
                    if (!lstKeys.TrueForAll(k => drH[k].ToString() == drL[k].ToString())) continue;
                    sb.Append("<Lines>");
                    foreach (DataColumn c in tL.Columns) sb.Append(XmlField(c.ColumnName, drL[c]));
                    sb.Append("</Lines>");
                }
                sb.Append("</Table>");
            }
            return sb.ToString();
        }
        /// <summary>
        /// Dates are written as yyyy-MM-ddTHH:mm:ss with no fraction or offset. Other values use
        /// the invariant culture, so 1.5 stays "1.5", and DBNull becomes an empty element. The
        /// value is escaped; the element name is used as given.
        /// </summary>
        private static string XmlField(string sName, object o)
        {
            string s = o is DateTime ? ((DateTime)o).ToString("yyyy-MM-ddTHH:mm:ss") : Convert.ToString(o, CultureInfo.InvariantCulture);
            return "<" + sName + ">" + System.Security.SecurityElement.Escape(s) + "</" + sName + ">";
        }
        #endregion

        #region Invoices
        /// <summary>
        /// The invoice is found by its internal key, and without bHeadOffice it must also belong to
        /// iItemId. cPriceBeforeVat is the amount minus the header VAT (117 - 17 = 100), and cTotal
        /// repeats cAmount. sClerkName is the updating user's name among the users of the item's
        /// parent item, or '' when there is none.
        /// </summary>
        public DataSet dsInvoiceHeader(short iItemId, int iInvoiceInternalKey, bool bHeadOffice)
        {
            // As the POS print reads it (GarbeZa.CPosPrn_Invoice): cVatPrice the VAT amount, cVat the lines' VAT rate.
            return Q("select IH.iItemId, IH.iInvoiceInternalKey, IH.iInvoiceId, IH.iInvoiceType, IH.iResItemId, IH.iHPIndex, IH.iClientId, IH.iOrderId, IH.cAmount, IH.cDiscount, " +
                "IH.cExchangeRate, IH.cNikuyMasBaMakor, IH.iCurrency, IH.iTenderCurrency, IH.bClientNoVat, IH.bPriceWithNoVat, IH.bLocationHeadOffice, IH.iCashRegistrNo, IH.iAttribution, " +
                "IH.sRemark, IH.sInvFixedDetails, IH.dtCreated, IH.dtValue, IH.bPrint, IH.bStatus, IH.cVat as cVatPrice, IH.cAmount - IH.cVat as cPriceBeforeVat, IH.cAdvance, IH.iUpdateBy as iClerkId, " +
                "ifnull((select U.sFullName from Users U inner join Items I on I.iItemId = IH.iItemId where U.iItemId = I.iParentItemId and U.iUserId = IH.iUpdateBy), '') as sClerkName, " +
                "IH.cAmount as cTotal, IH.dtPayment, ifnull((select max(IL.cVat) from InvoiceLines IL where IL.iItemId = IH.iItemId and IL.iInvoiceInternalKey = IH.iInvoiceInternalKey), 0) as cVat " +
                "from InvoiceHeader IH where (@bHeadOffice = 1 or IH.iItemId = @iItemId) and IH.iInvoiceInternalKey = @iKey", I("@bHeadOffice", bHeadOffice ? 1 : 0), I("@iItemId", iItemId), I("@iKey", iInvoiceInternalKey));
        }
        public DataSet dsInvoiceLines(short iItemId, int iInvoiceInternalKey, bool bHeadOffice)
        {
            // cDiscountPercent compares the line amount with unit price times quantity: unit price
            // 50.0, quantity 2 and amount 90.0 give (1 - 90/100) * 100 = 10. A zero gross gives 0
            // instead of a division by zero. Lines come in iLineId order.
            return Q("select *, sDesc as sLinedesc, cAmount as cLinePrice, case when cUnitPrice * iQty <> 0 then (1 - cAmount / (cUnitPrice * iQty)) * 100 else 0 end as cDiscountPercent " +
                "from InvoiceLines where (@bHeadOffice = 1 or iItemId = @iItemId) and iInvoiceInternalKey = @iKey order by iLineId", I("@bHeadOffice", bHeadOffice ? 1 : 0), I("@iItemId", iItemId), I("@iKey", iInvoiceInternalKey));
        }
        /// <summary>
        /// A rate of zero or below counts as 1: an amount of 100 at rate 3.5 gives a cTenderPrice
        /// of 350, and at rate 0 it gives 100.
        /// </summary>
        public DataSet dsInvoiceTender(short iItemId, int iInvoiceInternalKey, bool bHeadOffice)
        {
            // cTenderPrice in the country's currency, cTenderForignPrice in the tender's.
            return Q("select *, cAmount * case when cExchangeRate > 0 then cExchangeRate else 1 end as cTenderPrice, cAmount as cTenderForignPrice " +
                "from InvoiceTender where (@bHeadOffice = 1 or iItemId = @iItemId) and iInvoiceInternalKey = @iKey", I("@bHeadOffice", bHeadOffice ? 1 : 0), I("@iItemId", iItemId), I("@iKey", iInvoiceInternalKey));
        }
        /// <summary>The invoice's paid total in the country's currency (cTenderPriceTotal).</summary>
        public DataSet dsInvoiceTenderTotal(short iItemId, int iInvoiceInternalKey, bool bHeadOffice)
        {
            // Uses the same conversion as dsInvoiceTender, summed over the invoice's tenders. The
            // ifnull makes an invoice with no tenders total 0 instead of null.
            return Q("select ifnull(sum(cAmount * case when cExchangeRate > 0 then cExchangeRate else 1 end), 0) as cTenderPriceTotal from InvoiceTender where (@bHeadOffice = 1 or iItemId = @iItemId) and iInvoiceInternalKey = @iKey",
                I("@bHeadOffice", bHeadOffice ? 1 : 0), I("@iItemId", iItemId), I("@iKey", iInvoiceInternalKey));
        }
        #endregion

        #region Occupation and orders
        /// <summary>The rooms of the item (iRooms) and the days of the period (iMonthDays).</summary>
        public DataSet dsOccupation(bool bHeadOffice, short iItemId, short iItemBranchId, DateTime dtStart, DateTime dtEnd, int iSubItemId)
        {
            // For the head office, 0 is passed to RoomQty in place of the item id. iMonthDays
            // counts both end days with the times dropped: dtStart on a 1st and dtEnd on a 31st
            // give 30 + 1 = 31.
            return Q("select @iRooms as iRooms, @iDays as iMonthDays", I("@iRooms", RoomQty(bHeadOffice ? (short)0 : iItemId, iItemBranchId)), I("@iDays", (int)(dtEnd.Date - dtStart.Date).TotalDays + 1));
        }
        /// <summary>Per day of the month of dtDate: the rooms taken (iRooms) and free (iFree) of iRoomQty.</summary>
        public DataSet dsItemCalendar(bool bHeadOffice, int iItemId, DateTime dtDate, int iRoomQty, int iFirstDayOfWeek, short iItemBranchId, int iSubItemId)
        {
            // The loop starts from the 1st and stops when the month changes, giving one row per
            // day of dtDate's month, 28 to 31 rows in all.
            DateTime dtFirst = new DateTime(dtDate.Year, dtDate.Month, 1);
            DataTable t = new DataTable("Table");
            t.Columns.Add("dtDate", typeof(DateTime));
            t.Columns.Add("iDay", typeof(int));
            t.Columns.Add("iDayOfWeek", typeof(int));
            t.Columns.Add("iRooms", typeof(int));
            t.Columns.Add("iFree", typeof(int));
            for (DateTime d = dtFirst; d.Month == dtFirst.Month; d = d.AddDays(1))
            {
                // A reservation takes a room on day d when dtStart <= d < dtEnd, so the departure
                // day counts as free: a stay from the 3rd to the 5th with no times counts on the
                // 3rd and 4th. Only rows with iLineType 0 and iLineStatus 1 count. A branch or sub
                // item of 0 means no filter on it.
                int iTaken = Int("select count(*) from Reservations R join SubItems S on S.iItemId = R.iItemId and S.iSubItemId = R.iSubItemId where R.iLineType = 0 and R.iLineStatus = 1 and R.dtStart <= @d and R.dtEnd > @d"
                    + " and (@bHeadOffice = 1 or R.iItemId = @iItemId) and (@iItemBranchId = 0 or S.iItemBranchId = @iItemBranchId) and (@iSubItemId = 0 or R.iSubItemId = @iSubItemId)",
                    P("@d", d), I("@bHeadOffice", bHeadOffice ? 1 : 0), I("@iItemId", iItemId), I("@iItemBranchId", iItemBranchId), I("@iSubItemId", iSubItemId));
                // Days of the week are numbered 1 to 7 from iFirstDayOfWeek. With iFirstDayOfWeek
                // 1, a Sunday (DayOfWeek 0) gives (0 - 1 + 8) % 7 + 1 = 1. With 2, a Monday gives
                // 1 and a Sunday gives 7. The +8 keeps the sum positive for iFirstDayOfWeek values
                // up to 7. iFree stops at 0 when more rooms are taken than iRoomQty.
                t.Rows.Add(d, d.Day, ((int)d.DayOfWeek - iFirstDayOfWeek + 8) % 7 + 1, iTaken, Math.Max(0, iRoomQty - iTaken));
            }
            DataSet oDs = new DataSet();
            oDs.Tables.Add(t);
            return oDs;
        }
        /// <summary>Twelve months from dtDate's month, for the months strip of the calendar.</summary>
        public string xmlItemCalendarMonths(DateTime dtDate)
        {
            StringBuilder sb = new StringBuilder("<root>");
            // Starting from the 1st keeps AddMonths from clamping. From a 31st, adding a month
            // would land on an earlier day, and later months would drift.
            DateTime d = new DateTime(dtDate.Year, dtDate.Month, 1);
            for (int i = 0; i < 12; i++, d = d.AddMonths(1))
            {
                string sDesc = Text("select sDesc from Months where iMonth = @iMonth and iLang = @iLang", I("@iMonth", d.Month), I("@iLang", (int)_Token.eLang));
                // An empty description in the Months table falls back to the current culture's
                // month name.
                if (sDesc.Length == 0) sDesc = CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(d.Month);
                sb.Append("<Month>" + XmlField("dtDate", d) + XmlField("iMonth", d.Month) + XmlField("iYear", d.Year) + XmlField("sDesc", sDesc) + "</Month>");
            }
            return sb.Append("</root>").ToString();
        }
        /// <summary>Per day and room type: rooms, taken and free.</summary>
        public string xmlVacancyRpt(bool bHeadOffice, short iItemId, DateTime dtStart, DateTime dtEnd)
        {
            StringBuilder sb = new StringBuilder("<root>");
            // One count query runs for each day and sub item, so a long range over many sub items
            // means many queries.
            DataSet dsSI = dsSubItemList(bHeadOffice, iItemId);
            for (DateTime d = dtStart.Date; d <= dtEnd.Date; d = d.AddDays(1))
            {
                foreach (DataRow dr in dsSI.Tables[0].Rows)
                {
                    // A null room quantity counts as 0. iVacant is not clamped, so more
                    // reservations than rooms shows as a negative number, unlike iFree in
                    // dsItemCalendar.
                    int iQty = dr["iQty"] is DBNull ? 0 : Convert.ToInt32(dr["iQty"]);
                    int iTaken = Int("select count(*) from Reservations where iItemId = @iItemId and iSubItemId = @iSubItemId and iLineType = 0 and iLineStatus = 1 and dtStart <= @d and dtEnd > @d",
                        I("@iItemId", Convert.ToInt32(dr["iItemId"])), I("@iSubItemId", Convert.ToInt32(dr["iSubItemId"])), P("@d", d));
                    sb.Append("<Day>" + XmlField("dtDate", d) + XmlField("iItemId", dr["iItemId"]) + XmlField("iSubItemId", dr["iSubItemId"]) + XmlField("sName", dr["sName"])
                        + XmlField("iQty", iQty) + XmlField("iTaken", iTaken) + XmlField("iVacant", iQty - iTaken) + "</Day>");
                }
            }
            return sb.Append("</root>").ToString();
        }
        /// <summary>The check-out list of the day: section 0 of the named query CheckOutList.</summary>
        public DataSet dsDailyRpt_CheckOutList(bool bHeadOffice, short iItemId, short iItemBranchId, DateTime dtDate)
        {
            // Only the text before the first '~' is used. The values are substituted into the SQL
            // as literal text, the date as yyyy-MM-dd, and ds returns null when the statement
            // fails.
            string sql = SQLQuery("CheckOutList").Split('~')[0];
            sql = sql.Replace("@bHeadOffice", bHeadOffice ? "1" : "0").Replace("@iItemId", iItemId.ToString())
                .Replace("@iItemBranchId", iItemBranchId.ToString()).Replace("@dtDate", dtDate.ToString("yyyy-MM-dd"));
            return ds(sql);
        }

        /// <summary>
        /// The client is looked up under the parent item when the order's item has one
        /// (iParentItemId &gt; 0), and under the order's own item otherwise. The left join keeps
        /// orders with no such client, with their client columns null.
        /// </summary>
        private const string sOrdersRptSql = "select O.*, C.sFullName as sClientName, C.sTel1, C.sEmailAdd from Orders O left join Clients C on C.iItemId = (select case when I.iParentItemId > 0 then I.iParentItemId else I.iItemId end from Items I where I.iItemId = O.iItemId) and C.iClientId = O.iClientId";

        /// <summary>The orders of the period, by start date or by creation date.</summary>
        public DataSet dsOrdersRpt(bool bHeadOffice, short iItemId, short iItemBranchId, string sRptName, string sRptTitle, int iStatus,
            DateTime dtStart, DateTime dtEnd, int iClientId, int iAgentId, int iOrderId, RptOrders_ByWhat_e eByWhat, eOrderLineType_t eLineType, string sFilter, string sOrderBy)
        {
            // The column comes from three fixed names: By_dtCreated filters and sorts by creation
            // date, By_dtEnd by end date, and any other value by start date.
            string sDateCol = eByWhat == RptOrders_ByWhat_e.By_dtCreated ? "O.dtCreated" : eByWhat == RptOrders_ByWhat_e.By_dtEnd ? "O.dtEnd" : "O.dtStart";
            // -1 for line type or status, and 0 for client, agent or order, mean no filter. The
            // upper bound is midnight after dtEnd with a strict <, so all of dtEnd's day is
            // included, e.g. an order at 15:00 on the 31st falls before midnight that ends the
            // 31st.
            DataSet oDs = Q(sOrdersRptSql + " where (@bHeadOffice = 1 or O.iItemId = @iItemId) and (@iLineType = -1 or O.iLineType = @iLineType) and (@iStatus = -1 or O.iStatus = @iStatus)"
                + " and " + sDateCol + " >= @dtStart and " + sDateCol + " < @dtEnd and (@iClientId = 0 or O.iClientId = @iClientId) and (@iAgentId = 0 or O.iAgentId = @iAgentId) and (@iOrderId = 0 or O.iOrderId = @iOrderId)"
                + " order by " + sDateCol + ", O.iOrderId",
                I("@bHeadOffice", bHeadOffice ? 1 : 0), I("@iItemId", iItemId), I("@iLineType", (int)eLineType), I("@iStatus", iStatus), P("@dtStart", dtStart.Date), P("@dtEnd", dtEnd.Date.AddDays(1)),
                I("@iClientId", iClientId), I("@iAgentId", iAgentId), I("@iOrderId", iOrderId));
            // The DataSet takes the report name; a failed query returns null.
            if (oDs != null) oDs.DataSetName = sRptName;
            return oDs;
        }
        /// <summary>One order (iOrderId of item iOrderItemId) as report XML.</summary>
        public string xmlOrdersRpt(bool bHeadOffice, short iItemId, string sRptName, string sRptInput, short iLang, short iOrderItemId, string sOrderId)
        {
            int iOrderId;
            // An unparsable sOrderId leaves iOrderId at 0.
            int.TryParse(sOrderId, out iOrderId);
            DataSet oDs = Q(sOrdersRptSql + " where O.iItemId = @iItemId and O.iOrderId = @iOrderId", I("@iItemId", iOrderItemId), I("@iOrderId", iOrderId));
            return RptXml(oDs, sRptName, sRptInput);
        }
        /// <summary>The client's orders of a line type as report XML.</summary>
        public string xmlOrdersRpt(bool bHeadOffice, short iItemId, short iItemBranchId, string sRptTitle, string sRptTitleView, int iClientId, eOrderLineType_t eLineType)
        {
            // A client of 0 means every client. Orders come newest start date first.
            DataSet oDs = Q(sOrdersRptSql + " where (@bHeadOffice = 1 or O.iItemId = @iItemId) and (@iClientId = 0 or O.iClientId = @iClientId) and O.iLineType = @iLineType order by O.dtStart desc",
                I("@bHeadOffice", bHeadOffice ? 1 : 0), I("@iItemId", iItemId), I("@iClientId", iClientId), I("@iLineType", (int)eLineType));
            return RptXml(oDs, sRptTitle, sRptTitleView);
        }
        private static string RptXml(DataSet oDs, string sTitle, string sTitleView)
        {
            // A null dataset becomes an empty one, so the titles are still returned.
            if (oDs == null) oDs = new DataSet();
            // Renaming the DataSet fixes the root element name that the string checks below look
            // for.
            oDs.DataSetName = "NewDataSet";
            string sXml = oDs.GetXml();
            string sHead = "<sRptTitle>" + System.Security.SecurityElement.Escape(sTitle) + "</sRptTitle><sRptTitleView>" + System.Security.SecurityElement.Escape(sTitleView) + "</sRptTitleView>";
            // An empty dataset serializes as the self-closing "<NewDataSet />", so the root is
            // rebuilt around the titles. Otherwise the titles are inserted right after the opening
            // tag, before the rows.
            return sXml.EndsWith("<NewDataSet />") ? "<NewDataSet>" + sHead + "</NewDataSet>" : sXml.Replace("<NewDataSet>", "<NewDataSet>" + sHead);
        }
        #endregion
    }
}
