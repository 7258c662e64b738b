/*
 * Loads named SQL texts through CMdb.SQLQuery and cuts them at '~' into sections. Each section
 * becomes runnable SQL in two steps: first the edits its caller would make, then one shared table
 * of marker values. The result runs on the database that Shared.LocalDb returns for a token whose
 * data folder is a fresh temporary one. One broad test runs every entry of Used and gathers the
 * failing ones, so a single run reports them all. The other tests write a small stay through
 * WriteStay and check the rows and columns that single sections return.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using EZdb;
using EZMisc;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>
    /// The named queries of 004_MidaLia/Queries (CMdb.SQLQuery) on a fresh local database: every section
    /// the code uses runs with its markers replaced as its caller replaces them, and each family returns
    /// the columns its caller reads from rows the test writes.
    /// </summary>
    public class P004_NamedQueries : IDisposable
    {
        /// <summary>
        /// A GUID makes the folder unique per instance, and xUnit makes a new instance for each
        /// test, so no two tests write into the same folder. The path ends with a directory
        /// separator.
        /// </summary>
        readonly string _sDir = Path.Combine(Path.GetTempPath(), "P004_NamedQueries_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
        readonly CInfoToken _Token = new CInfoToken();
        readonly CMdb _mdb;

        public P004_NamedQueries()
        {
            // Both folders are set on the token before Shared.LocalDb receives it.
            _Token.sDataDir = _sDir;
            _Token.sQueriesDir = Shared.RepoDir("Queries");
            _mdb = Shared.LocalDb(_Token);
        }
        public void Dispose()
        {
            // _mdb is disposed before the folder is deleted. A failing delete is swallowed, so
            // cleanup never turns a passed test into a failed one.
            _mdb.Dispose();
            try { Directory.Delete(_sDir, true); } catch { }
        }

        /// <summary>The values the callers put for the markers they all share (longest names first when replaced).</summary>
        static readonly string[] Defaults =
        {
            "@bHeadOfficeStation", "0", "@bHeadOffice", "0", "@iItemId", "1", "@iParentItemId", "1", "@iInvoiceItemId", "1", "@iResItemId", "1",
            "@iItemBranchId", "0", "@iSubItemId", "0", "@iOrderId2", "0", "@iOrderId", "2", "@OrderId", "2", "@iLineType", "0", "@iLineId", "1",
            "@iClientId", "0", "@iInvoiceId", "0", "@iInvoiceType", "-1", "@iInvoiceStatus", "1", "@iInvoiceInternalKey", "1", "@iHPIndex", "0",
            "@iLang", "1", "@iDeptId", "0", "@iWalkInCustomer", "0", "@iAddsLineId", "1", "@iExtraId", "1", "@iIndex", "-1", "@iWorkerId", "0",
            "@iClerkId", "0", "@iCallCntr_ItemId", "0", "@bAllResLinesToMainClerk", "1", "@iReservationsLineId", "0", "@iReservationLineId", "0",
            "@iRoomId", "0", "@bByStatus", "1", "@bStatus", "0", "@iOrderType", "0", "@iCouponId", "0", "@iDepositId", "1", "@iStatus", "1",
            "@iRefId", "1", "@iMonthIndex", "0", "@iPriceLevel", "1", "@iCurrency", "0", "@iBoardBase", "1", "@iCountryCurrency", "0",
            "@cExchangeRate_1", "3.5", "@cExchangeRate_2", "4.1", "@cExchangeRate_3", "1", "@cVat", "17", "@bByInvoices", "0", "@bAnnual", "1",
            "@eFixedFieldLina", "0", "@bPayOnCheckOut", "1", "@bPayOnCheckIn", "0", "@bUseMail", "1", "@bUseSMS", "1", "@iUpdateBy", "3", "@iCreatedBy", "3",
            "@iDaysTerm_0_Esh", "3", "@iSMSDaysTerm_0_Esh", "3", "@iDaysTerm_", "5", "@iSMSDaysTerm_", "5", "@sRoomsList", "1, 2",
            "@FirstDayOfMonth", "2024-01-01", "@LastDayOfMonth", "2024-01-31", "@dtStartAct", "2024-01-05 10:00", "@dtACTDate", "2024-01-05 10:00",
            "@dtRepl", "2024-01-01 00:00:00", "@dtNow", "2024-01-10", "@dtToday", "2024-01-05", "@dtDate", "2024-01-05", "@dtStart", "2024-01-01",
            "@dtEnd", "2024-01-31", "@dtCheckOut", "2024-02-01", "@dtCreated", "2024-01-01 10:00:00", "@dtUpdate", "2024-01-01 10:00:00",
            "@iPackageId", "1", "@bWithLina", "0", "@cRoomPrice", "0", "@bActive", "1", "@bDynamic", "0", "@bVirtual", "0", "@bTicket", "0", "@iQty", "1", "@cPrice", "0",
        };

        /// <summary>name, section (-1: the whole text), the caller's own edits (pairs; "+" appends, "^" prepends), parts separator or "".</summary>
        static readonly object[][] Used =
        {
            Q("Misc", 4), Q("Misc", 12), Q("Misc", 13, "GROUP BY", " and O.dtCreated <= '2023-01-01' GROUP BY "), Q("Misc", 16), Q("Misc", 18), Q("Misc", 20), Q("Misc", 23),
            Q("Misc", 24), Q("Misc", 25), Q("Misc", 26, "/*PoliceRpt", "", "PoliceRpt*/", ""), Q("Misc", 30), Q("Misc", 31), Q("Misc", 33, "+", " and iItemId > 0"), Q("Misc", 34),
            Q("Misc", 38), Q("Misc", 40, "and O.iOrderId > 0", "and O.iOrderId > 0 and O.iStatus > 0", "/*Filter_ItemBranch", "", "Filter_ItemBranch*/", ""),
            Q("Misc", 42, "/*ByDtStart", "", "ByDtStart*/", ""), Q("Misc", 45), Q("Misc", 46, "and IH.iInvoiceType = @iInvoiceType", "and IH.iInvoiceType IN (@iInvoiceType)", "@iInvoiceType", "20, 22"),
            Q("ActivityMgr", 0), Q("ActivityMgr", 2), Q("ActivityMgr", 6, "+", " and ACT.iWorkerId = 2", "@dtDate", "2024-01-05 10:00"), Q("ActivityMgr", 7, "+", " ORDER BY ACT.dtStart"),
            Q("ActivityMgr", 8), Q("ActivityMgr", 10), Q("ActivityMgr", 12, "/*ForBoardOnly", "", "ForBoardOnly*/", "", "O.iLineType = 0", "(O.iLineType = 0 or O.iLineType = 1)"),
            Q("ActivityMgr", 13), Q("ActivityMgr", 16), Q("ActivityMgr", 20, "/*@dtToday_1*/", " and ACT.dtEnd >= '@dtToday' and A.iLineStatus = 1"),
            Q("ActivityMgr", 21, "/*bFirstTime", "", "bFirstTime*/", "", "0 as bPaid", "case when O.cPrice = 0 or O.bPaid = 1 then 1 else 0 end as bPaid"), Q("ActivityMgr", 27),
            Q("ClientList_Like", 0), Q("ClientList_Like", 3, "@sName", "ab"), Q("ClientList_Like", 4, "@sName1", "a", "@sName2", "b"), Q("ClientList_Like", 7, "WHERE", "WHERE bActive = 1 and "),
            Q("ClientList_Like", 11), Q("ClientList_Like", 14),
            Q("ClientSMSList", 1), Q("ClientSMSList", 2), Q("ClientSMSList", 3), Q("ClientSMSList", 4), Q("ClientSMSList", 5), Q("ClientSMSList", 6), Q("ClientSMSList", 7), Q("ClientSMSList", 8),
            Q("WorkerSchedulerBoard", 1), Q("WorkerSchedulerBoard", 3), Q("WorkerSchedulerBoard", 4), Q("WorkerSchedulerBoard", 5),
            Q("CheckOutList", 0), Q("CheckOutList", 1), Q("CheckOutList", 2), Q("CheckOutList", 3), Q("CheckOutList", 4), Q("CheckOutList", 5), Q("CheckOutList", 6),
            Q("CheckOutList", 7), Q("CheckOutList", 8), Q("CheckOutList", 9), Q("CheckOutList", 10),
            Q("RoomsBoard", 0, "/*Daily", "", "Daily*/", "", "/*RoomId_bt_0", "", "RoomId_bt_0*/", ""), Q("RoomsBoard", 1), Q("RoomsBoard", 3), Q("RoomsBoard", 4),
            Q("KitchenRpt", 2, "WHERE", "WHERE MT.bUsed = 0 AND "), Q("KitchenRpt", 3), Q("KitchenRpt", 4), Q("KitchenRpt", 5), Q("KitchenRpt", 8), Q("KitchenRpt", 10),
            Q("KitchenRpt", 9, "(R.iLineId is not null and '@dtStart' <= R.dtStart and R.dtStart <= '@dtEnd')", "(R.iLineId is not null and '@dtStart' between R.dtStart and R.dtEnd)",
                "(O.iResMode = 7 and '@dtStart' <= O.dtStart and O.dtStart <= '@dtEnd')", "(O.iResMode = 7 and '@dtStart' = O.dtStart)"),
            Q("DailyStatus", 1), Q("DailyStatus", 4), Q("DailyStatus", 5),
            Q("Income_Detailed", 0, "^", Ins), Q("Income_Detailed", 11, "^", Ins, "R.dtStart between", "O.dtCreated between"), Q("Income_Detailed", 1), Q("Income_Detailed", 2), Q("Income_Detailed", 3),
            Q("Income_Detailed", 12, "R.dtStart", "O.dtCreated", "/*By_dtCreated", "", "By_dtCreated*/", ""), Q("Income_Detailed", 13, "R.dtStart", "R.dtCreated"), Q("Income_Detailed", 14),
            QP("Income_Detailed", 4, ";", "/*GroupByRoomId", "", "GroupByRoomId*/", "", "/*bSHowClients", "", "bSHowClients*/", "", "T.cLina_NoCoupons", "T.cLina_NoCoupons_NoVat"),
            Q("Income_Detailed", 5), Q("Income_Detailed", 15, "min(R.dtStart)", "min(R.dtXXXStart)", "R.dtStart", "O.dtCreated", "min(R.dtXXXStart)", "min(R.dtStart)"),
            Q("Income_Detailed", 21, "WHERE", "WHERE J3_POwner.iLeftId = 4 and "),
            Q("RptOrderInvoices", 0, "/*OneRoomOnly", "", "OneRoomOnly*/", ""), Q("RptOrderInvoices", 1), Q("RptOrderInvoices", 2), Q("RptOrderInvoices", 3), Q("ResLines_Paid", 11),
            Q("Invoices", 0, "WHERE", "WHERE IT.sDetails like '%1%' AND "), Q("Invoices", 2, "^", "insert into tmpInvoices (iItemId, iInvoiceInternalKey, iStatus)"),
            Q("RptClientsDebits", 0), Q("RptClientsDebits", 1), Q("RptResInvoices", 0), Q("RptResInvoices", 1), Q("RptMaam", -1), Q("RptExpenses", -1), Q("RptExpensesGroupBy", 0),
            Q("RptExpensesGroupByRoom", 0), Q("RptExpensesGroupByRoom", 1), Q("RptYearExpenses", 0), Q("RptYearExpenses", 1), Q("RoomsIncome_InvoiceLines", 0),
            Q("Deposit", 0), Q("Deposit", 8), Q("KupaRpt", 1), Q("RptCoupons", 0), Q("RptVendorPayments", 0),
            QP("RptOrdersDebits", 3, "!"), Q("RptOrdersDebits", 1), Q("RptOrdersDebits", 2), Q("RptOrdersDebits", 11), Q("RptOrdersDebits", 13), Q("RptOrdersDebits", 14), Q("RptOrdersDebits", 16),
            Q("RoomMaintenance", 3), Q("RoomMaintenance", 4), Q("RoomMaintenance", 5),
            Q("PropertyOwnerRpt2", 0), Q("PropertyOwnerRpt2", 1, "WHERE", "WHERE R.iRoomId = 4 and "), Q("PropertyOwnerRpt2", 2), Q("PropertyOwnerRpt2", 3), Q("PropertyOwnerRpt2", 4),
            Q("PropertyOwnerRpt2", 5), Q("PropertyOwnerRpt2", 6), Q("PropertyOwnerRpt2", 7), Q("PropertyOwnerRpt2", 8), Q("PropertyOwnerRpt2", 9, "WHERE", "WHERE J3_POwner.iLeftId = 4 and "),
            Q("PropertyOwnerRpt2", 10),
            Q("ReservationList", 0, "WHERE", " WHERE SI.iSubItemId = 3 AND "), Q("ReservationList", 1), Q("ReservationList", 2, "/*For_RptDaily", "", "For_RptDaily*/", ""), Q("ReservationList", 6),
            Q("ReservationForm", 4, "SELECT", "SELECT CONVERT(nvarchar(30), R.dtStart, 103) as sdtStart, datediff(d, R.dtStart, R.dtEnd) + 1 as iNights, ", "GROUP BY", "GROUP BY R.dtStart, R.dtEnd, "),
            Q("ReservationForm", 8), Q("ReservationForm", 9), Q("NoticesLst", 0), Q("NoticesLst", 1), Q("NoticesLst", 3),
            Q("ClientList", 1), Q("ClientList", 2), Q("ClientList", 3), Q("ClientList", 4), Q("ClientList", 5), Q("ClientList", 10), Q("Statistics", 4),
            Q("Statistics2", 1, "SELECT", "SELECT R.iSubItemId, ", "+", " GROUP BY R.iSubItemId"),
            QP("Marketing", 2, "^"), Q("Marketing", 6), Q("Marketing", 9), Q("ClerkProduction", 0, "<= O.dtCreated AND O.dtCreated <", "<= R.dtStart AND R.dtStart <", "<= R.dtCreated AND R.dtCreated <", "<= O.dtStart AND O.dtStart <"),
            Q("Restaurant", 0), Q("Restaurant", 1), Q("Restaurant", 5), Q("ItemPrice", 0), Q("ItemPrice", 1, "iLineId", "count(iLineId)"), Q("ItemPrice", 6), Q("ItemPrice", 7), Q("ItemPrice", 8),
            Q("UpdReservation", 4), Q("UpdReservation", 5), Q("CancelReservation", 0), Q("CancelReservation", 1), Q("CancelReservation", 2), Q("CancelReservation", 3),
            Q("CancelReservation", 4), Q("CancelReservation", 5), Q("CSIVacancy", 0, "R.iItemId = @iItemId", "(@bHeadOffice = 1 OR (@bHeadOffice = 0 and R.iItemId = @iItemId))"),
            Q("AttractionsBoard", 2), Q("AttractionsBoard", 3), Q("RptResSummary", 0), Q("RptResSummary", 1), Q("RptResSummary", 2),
            Q("RptKremmer", 6, "SELECT", "SELECT R.iSubItemId, ", "+", " GROUP BY R.iSubItemId"), Q("RptKremmer", 7, "SELECT", "SELECT R.iSubItemId, ", "GROUP BY", "GROUP BY R.iSubItemId, "),
            Q("RptCosts", 0), Q("RptCosts", 1), Q("RptCosts", 2), Q("RptCosts", 3), Q("RptClientsSegmentation", 0), Q("RptClientsSegmentation", 1), Q("RptClientsSegmentation", 2),
            Q("ReplByLOcal", 0), Q("ItemBarcodes", 0), Q("ItemBarcodes", 1), Q("ItemBarcodes", 2), Q("Invoice_AllColumns", 0, "WHERE", "WHERE IH.dtRepl between '@dtStart' and '@dtEnd' AND "),
            Q("Invoice_AllColumns", 1), Q("Invoice_AllColumns", 2), Q("FillCleanings", 0), Q("FillCleanings", 1), Q("CouponRecieving", 1), Q("CleaningLst", 0),
            Q("Packages", 1), Q("Packages", 2), Q("Packages", 3), Q("Packages", 4), Q("Packages", 5),
        };
        /// <summary>
        /// The column list of tmpIncomeDetailed. It is prepended ("^") to Income_Detailed sections,
        /// which turns their select into an insert. Being a const, Used can refer to it though it
        /// is declared later.
        /// </summary>
        const string Ins = "INSERT INTO tmpIncomeDetailed (iItemId, iSubItemId, iOrderId, iResLineId, iReservationLineId, iNightsInRange, iTotalNights, cLina_NoCoupons, cLina_NoCoupons_NoVat, cLina_NoCoupons_ForiegnCurrency, cLina_NoCoupons_ForiegnCurrency_NoVat, iCurrency, cLina_CouponsOnly, cLina_CouponsOnly_NoVat, cExtras_NoCoupons, cExtras_NoCoupons_NoVat, cExtras_CouponsOnly, cExtras_CouponsOnly_NoVat, cAgentPercent, cLina_Turists, cExtras_Turists, cExtras_PropertyOwner, cExtras_PropertyOwner_NoVat)";
        /// <summary>
        /// Builds one Used entry as {name, section, parts separator, edits}. Q leaves the separator
        /// empty, so the broad test runs the section as one batch.
        /// </summary>
        static object[] Q(string sName, int iSection, params string[] aEdits) { return new object[] { sName, iSection, "", aEdits }; }
        /// <summary>
        /// Only the first character of sParts is used, for example '^' for Marketing 2 and '!' for
        /// RptOrdersDebits 3. The edits are still applied before the text is split.
        /// </summary>
        static object[] QP(string sName, int iSection, string sParts, params string[] aEdits) { return new object[] { sName, iSection, sParts, aEdits }; }

        /// <summary>
        /// Returns SQLQuery's text cut at '~' and indexed by iSection (-1 keeps it whole), then
        /// with the caller's edits and then Defaults. An empty text fails the assertion with the
        /// query's file name. An index past the last section throws, which fails the whole test
        /// instead of being listed.
        /// </summary>
        string Section(string sName, int iSection, params string[] aEdits)
        {
            string s = _mdb.SQLQuery(sName);
            Assert.False(string.IsNullOrEmpty(s), sName + ".sql");
            if (iSection >= 0) s = s.Split('~')[iSection];
            // Pairs apply in order, and each sees the result of the earlier ones. In
            // Income_Detailed 15, "min(R.dtStart)" is parked as "min(R.dtXXXStart)", then
            // "R.dtStart" becomes "O.dtCreated", then the parked text is put back untouched. Edits
            // may also bring in markers for Defaults to fill: ActivityMgr 20 appends '@dtToday',
            // which becomes 2024-01-05.
            for (int i = 0; i < aEdits.Length; i += 2)
                s = aEdits[i] == "+" ? s + aEdits[i + 1] : aEdits[i] == "^" ? aEdits[i + 1] + s : s.Replace(aEdits[i], aEdits[i + 1]);
            // This is a plain Replace over the whole text, so a marker that begins a longer one
            // must come after it. For example, "@iOrderId2" would otherwise become "22".
            // "@iDaysTerm_" only replaces that prefix, so a leftover "@iDaysTerm_2" turns into
            // "52". A marker the caller already edited is gone by now, so the edit wins.
            for (int i = 0; i < Defaults.Length; i += 2)
                s = s.Replace(Defaults[i], Defaults[i + 1]);
            return s;
        }

        DataSet Run(string sql)
        {
            // Text that does not start with "select" (any case), after RemoveRemarks and leading
            // white space, goes to ExecuteSQL. It gives an empty DataSet on success and null on
            // failure, and callers read null as failure. A select is filled with @sFindWord bound
            // to "%", so a LIKE on it matches any text.
            if (!_mdb.RemoveRemarks(sql).TrimStart().StartsWith("select", StringComparison.OrdinalIgnoreCase))
                return _mdb.ExecuteSQL(sql) ? new DataSet() : null;
            return _mdb.Fill(sql, new[] { new EzSqlParam(SqlDbType.NVarChar, "%", "@sFindWord") });
        }

        [Fact]
        public void EveryUsedSection_RunsOnTheSchema_WithItsCallersMarkers()
        {
            // TMP_RPT exists before the loop so that sections referring to it find the table. If
            // creating it fails, the test fails at once rather than listing an entry.
            Assert.True(_mdb.ExecuteSQL("CREATE TABLE TMP_RPT (Orders1_CashRegister2 tinyint, iStatus tinyint, iItemId smallint, iOrderId int, iExtraId int, iCurrency tinyint, iSalesSegment smallint, iAdvertiserId int, iSelfCustFld_0 int, iSelfCustFld_1 int, iSelfCustFld_2 int, iClientId int, iAgentId smallint, iDeptId smallint, iSubDeptId smallint, cCost money, iQty int, iQty_Childs int, cExtras money, iCompanyId smallint, cExchangeRate money, cDiscount money, dtValue datetime, iPriceLevel smallint, iCashRegistrNo smallint)"));
            List<string> aFailed = new List<string>();
            // Failures are gathered as name[section] instead of asserted one at a time. With a
            // separator each part runs alone. An empty part counts as a failure, so a separator at
            // the very end, or two in a row, fails the entry.
            foreach (object[] c in Used)
            {
                string sql = Section((string)c[0], (int)c[1], (string[])c[3]);
                string[] aParts = ((string)c[2]).Length > 0 ? sql.Split(((string)c[2])[0]) : new[] { sql };
                foreach (string sPart in aParts)
                    if (sPart.Trim().Length == 0 || Run(sPart) == null) aFailed.Add(c[0] + "[" + c[1] + "]");
            }
            // Misc 43 and 44 carry string.Format slots, filled after Section with item 1 and the
            // January 2024 range. Misc 43 also gets 0 and "False" as {3} and {4}.
            foreach (string sMisc in new[] { string.Format(Section("Misc", 43), 1, "2024-01-01", "2024-01-31", 0, "False"), string.Format(Section("Misc", 44), 1, "2024-01-01", "2024-01-31") })
                if (Run(sMisc) == null) aFailed.Add("Misc[43/44]");
            // ActivityMgr 7 is cut at UNION so its first two branches each get a client-5 filter
            // before being joined again with ORDER BY.
            string[] a7 = Section("ActivityMgr", 7).Replace("UNION", "~").Split('~');
            if (Run(a7[0] + " and case when R.iClientId = 0 then O.iClientId else R.iClientId end = 5 UNION " + a7[1] + "and O.iClientId = 5 ORDER BY ACT.dtStart") == null) aFailed.Add("ActivityMgr[7] by client");
            // Each UNION branch of ClientGreetingsList 1 to 7 is inserted into tmpMailingList on
            // its own. A section is listed once per failing branch.
            for (int i = 1; i <= 7; i++)
                foreach (string sBranch in Section("ClientGreetingsList", i).Replace("UNION", "~").Split('~'))
                    if (!_mdb.ExecuteSQL("INSERT INTO tmpMailingList (iItemId, iId, sFullName, sEmailAdd, iLang, iEmailType, iSubItemId, iAgentId) " + sBranch)) aFailed.Add("ClientGreetingsList[" + i + "]");
            Assert.Empty(aFailed);
        }
            /// <summary>
            /// Asserts that the statement succeeds, with the SQL itself as the failure message.
            /// </summary>
            void Exec(string sql) { Assert.True(_mdb.ExecuteSQL(sql), sql); }

        /// <summary>Item 1 with client 5 (through CClient), order 2 from 2024-01-04 to 2024-01-06 in room 7 of sub item 3.</summary>
        void WriteStay()
        {
            Exec("insert into Items (iItemId, iParentItemId, sName) values (1, 1, 'Hotel')");
            Exec("insert into SubItems (iItemId, iSubItemId, sName, iQty, iSort) values (1, 3, 'Suite', 2, 1)");
            Exec("insert into TblSIRoomsNames (iItemId, iLineId, iSubItemId, iRoomId, sRoomName, iSort) values (1, 1, 3, 7, '107', 1)");
            // The client id is not fixed: InsUpdClient assigns it, and the order row below takes
            // oClient.iClientId.
            CClient oClient = new CClient(_mdb) { iItemId = 1, sFullName = "Dana Levi", sTel1 = "050-1", bActive = true };
            Assert.True(oClient.InsUpdClient(_Token, _mdb, null));
            // Order 2 runs from 2024-01-04 to 2024-01-06, two nights, for 300. Its end date is
            // what CheckOutList matches, and the night counts are what Income_Detailed reports.
            Exec("insert into Orders (iItemId, iOrderId, iLineType, iParentItemId, iClientId, iStatus, iCurrency, dtCreated, dtStart, dtEnd, cPrice, iBoardBase) values (1, 2, 0, 1, "
                + oClient.iClientId + ", 1, 0, '2023-12-30', '2024-01-04', '2024-01-06', 300, 2)");
            Exec("insert into Reservations (iItemId, iLineId, iOrderId, iLineType, iResLineId, iSubItemId, iRoomId, dtStart, dtEnd, iAdults, iChilds, iInfants, cPrice, iLineStatus, iStatus) "
                + "values (1, 11, 2, 0, 1, 3, 7, '2024-01-04', '2024-01-05', 2, 1, 0, 300, 1, 1)");
        }

        [Fact]
        public void RoomLines_BoardCheckOutAndDailyStatus_ReturnTheColumnsTheirCallersRead()
        {
            WriteStay();
            DataRow dr = Run(Section("RoomsBoard", 0)).Tables[0].Rows[0];
            Assert.Equal(7, Convert.ToInt16(dr["i_RoomId"]));
            Assert.Equal(new DateTime(2024, 1, 4), Convert.ToDateTime(dr["dt_Start"]));
            Assert.Equal("Dana Levi", dr["sClientName"].ToString());
            Assert.Equal(2, Convert.ToInt32(dr["iBoardBase"]));
            Assert.Equal(0, Convert.ToInt32(dr["bPaid"]));

            DataTable tOut = Run(Section("CheckOutList", 0, "@dtDate", "2024-01-06")).Tables[0];
            Assert.Equal(11, Convert.ToInt32(tOut.Rows[0]["iReservationsLineId"]));
            Assert.Empty(Run(Section("CheckOutList", 0)).Tables[0].Rows);
            Assert.Equal(300m, Convert.ToDecimal(Run(Section("CheckOutList", 1)).Tables[0].Rows[0]["cPrice"]));

            // DailyStatus 4 and Misc 12 take their day from Defaults (2024-01-05), the stay's
            // second day.
            DataRow drDaily = Run(Section("DailyStatus", 4)).Tables[0].Rows[0];
            Assert.Equal("Dana Levi", drDaily["sOrderClientName"].ToString());
            Assert.Equal(1, Convert.ToInt16(drDaily["iResLineId"]));
            Assert.Equal(3, Convert.ToInt32(Run(Section("Misc", 12)).Tables[0].Rows[0]["iBeds"]));
        }

        [Fact]
        public void ActivityBoard_ReturnsTheActivityWithItsOrderTreatmentAndWorker()
        {
            WriteStay();
            Exec("insert into Adds (iItemId, iLineId, iOrderId, iLineType, iExtraId, iQty, cAdds, iLineStatus) values (1, 40, 2, 0, 9, 2, 120, 1)");
            Exec("insert into ActvTreatTypes (iItemId, iTreatId, sDesc, sColor) values (1, 4, 'Massage', 'red')");
            Exec("insert into ServiceWorkers (iItemId, iWorkerId, sName) values (1, 6, 'Noa')");
            Exec("insert into Activities (iItemId, iAddsLineId, iIndex, iActivityItemId, iActivityId, iTreatId, iWorkerId, iQty, dtStart, dtEnd, iStatus) values (1, 40, 1, 1, 1, 4, 6, 1, '2024-01-05 10:00:00', '2024-01-05 11:00:00', 1)");
            DataRow dr = Run(Section("ActivityMgr", 12, "@dtStart", "2024-01-05", "@dtEnd", "2024-01-06")).Tables[0].Rows[0];
            Assert.Equal(2, Convert.ToInt16(dr["iAddsQty"]));
            Assert.Equal("Massage", dr["sTreatDesc"].ToString());
            Assert.Equal("Noa", dr["sWorkerName"].ToString());
            Assert.Equal("Dana Levi", dr["sClientName"].ToString());
            Assert.Equal(new DateTime(2024, 1, 5, 10, 0, 0), Convert.ToDateTime(dr["dtStart"]));
            // At 10:30, inside the 10:00 to 11:00 activity, the vacancy is 0. At 11:00 the section
            // returns no row, so an activity does not count at its own end time.
            Assert.Equal(0, Convert.ToInt32(Run(Section("ActivityMgr", 6, "@dtDate", "2024-01-05 10:30")).Tables[0].Rows[0]["iVacancy"]));
            Assert.Empty(Run(Section("ActivityMgr", 6, "@dtDate", "2024-01-05 11:00")).Tables[0].Rows);
        }

        [Fact]
        public void Greetings_WelcomeListsTheOrderStartingInItsTerm_AndFillsTheMailingList()
        {
            WriteStay();
            // Sets the address and language on every client, and WriteStay wrote just one.
            Exec("update Clients set sEMailAdd = 'dana@example.org', iLang = 1");
            // With a 4-day term and @dtDate 2023-12-31, the day four days on is 2024-01-04, the
            // order's start, so it gets bWelcomeMail 1. "@iDaysTerm_0_Esh" is edited before
            // "@iDaysTerm_0"; the other order would leave "4_Esh".
            DataTable t = Run(Section("ClientSMSList", 1, "@iDaysTerm_0_Esh", "4", "@iSMSDaysTerm_0_Esh", "4", "@iDaysTerm_0", "4", "@iSMSDaysTerm_0", "4", "@dtDate", "2023-12-31")).Tables[0];
            Assert.Equal("1", t.Rows[0]["bWelcomeMail"].ToString());
            Assert.Equal("050-1", t.Rows[0]["sTel1"].ToString());
            Assert.Equal(1, Convert.ToInt32(t.Rows[0]["iParentItemId"]));
            // On 2023-12-20, with the default 3-day terms, the start is 15 days away, so there is
            // no row.
            Assert.Empty(Run(Section("ClientSMSList", 1, "@dtDate", "2023-12-20")).Tables[0].Rows);
            // Only the first UNION branch is inserted. The row of mail type 0 then carries the
            // address set above.
            Exec("INSERT INTO tmpMailingList (iItemId, iId, sFullName, sEmailAdd, iLang, iEmailType, iSubItemId, iAgentId) "
                + Section("ClientGreetingsList", 1, "@iDaysTerm_0_Esh", "4", "@iDaysTerm_0", "4", "@dtDate", "2023-12-31").Replace("UNION", "~").Split('~')[0]);
            Assert.Equal("dana@example.org", _mdb.ExecuteScaler("select sEmailAdd from tmpMailingList where iEmailType = 0"));
        }

        [Fact]
        public void Invoices_PaidOfAnOrder_AndTheInvoiceList()
        {
            WriteStay();
            // Invoice 501 on order 2 for 200 is paid by two tenders of 150 and 50, which add up to
            // the header amount. Only the first has details "4580".
            Exec("insert into InvoiceHeader (iItemId, iInvoiceInternalKey, iInvoiceId, iInvoiceType, iOrderId, iResItemId, iClientId, cAmount, bStatus, dtValue) values (1, 1, 501, 2, 2, 1, 1, 200, 1, '2024-01-05')");
            Exec("insert into InvoiceTender (iItemId, iInvoiceInternalKey, iLineId, iTenderId, iCurrency, cAmount, cExchangeRate, sDetails) values (1, 1, 1, 1, 0, 150, 1, '4580'), (1, 1, 2, 1, 0, 50, 1, '')");
            Assert.Equal(200m, Convert.ToDecimal(_mdb.ExecuteScaler(Section("RptOrderInvoices", 1))));
            DataRow dr = Run(Section("ResLines_Paid", 11)).Tables[0].Rows[0];
            Assert.Equal(0, Convert.ToInt16(dr["iMinCurrency"]));
            Assert.Equal(200m, Convert.ToDecimal(dr["cAmount_1"]));
            // The caller's WHERE edit filters on tender details: '%458%' matches "4580". The row
            // brings back invoice 501 and the client's name.
            DataTable t = Run(Section("Invoices", 0, "WHERE", "WHERE IT.sDetails like '%458%' AND ")).Tables[0];
            Assert.Equal(501, Convert.ToInt32(t.Rows[0]["iInvoiceId"]));
            Assert.Equal("Dana Levi", t.Rows[0]["sClientName"].ToString());
        }

        [Fact]
        public void HolidaysOfTheBoard_FilterByDayAsTheBoardDoes()
        {
            // A holiday from 2024-01-03 to 2024-01-05, read through Misc 33 with the same appended
            // filter that Used gives it.
            Exec("insert into Holidays (iItemId, iLineId, dtStart, dtEnd, sDesc, iType) values (1, 1, '2024-01-03', '2024-01-05', 'Festival', 2)");
            DataView dv = Run(Section("Misc", 33, "+", " and iItemId > 0")).Tables[0].DefaultView;
            // The day test is done by the DataView, not the SQL. 2024-01-04 falls inside the range
            // and keeps the one row; 2024-01-06 is after it, so none remain.
            dv.RowFilter = "dtStart <= '2024-01-04' and '2024-01-04' <= dtEnd";
            Assert.Single(dv.Cast<DataRowView>());
            Assert.True(Convert.ToBoolean(dv[0]["bHoliday"]));
            Assert.Equal("Festival", dv[0]["sDesc"].ToString());
            dv.RowFilter = "dtStart <= '2024-01-06' and '2024-01-06' <= dtEnd";
            Assert.Empty(dv.Cast<DataRowView>());
        }

        [Fact]
        public void IncomeDetailed_FillsTheTempTable_AndReportsItByOrder()
        {
            WriteStay();
            // Ins turns the select into an insert into tmpIncomeDetailed. The range is narrowed to
            // the single day 2024-01-05.
            Exec(Ins + Section("Income_Detailed", 0, "@dtStart", "2024-01-05", "@dtEnd", "2024-01-05"));
            // The fourth ';'-separated statement of Income_Detailed 4 is the report. One of the
            // order's two nights falls in the range, and cLina_NoCoupons is 150, half of its 300.
            DataRow dr = Run(Section("Income_Detailed", 4).Split(';')[3]).Tables[0].Rows[0];
            Assert.Equal(2, Convert.ToInt32(dr["iOrderId"]));
            Assert.Equal(1, Convert.ToInt32(dr["iNightsInRange"]));
            Assert.Equal(2, Convert.ToInt32(dr["iTotalNights"]));
            Assert.Equal(150m, Convert.ToDecimal(dr["cLina_NoCoupons"]));
            // The assignment checks that the row has a writable cPaid column that takes a decimal.
            // DataRow throws on a missing or read-only column.
            dr["cPaid"] = 12.5m;
        }

        [Fact]
        public void ReplicationTemplate_InsertsThenUpdates_AsTheAgentAppliesIt()
        {
            // InsUpdOrders is read whole, not through Section, so Defaults never touch it and only
            // @dtRepl is set. Its three parts are a check returning "0" or "1", an insert and an
            // update, run here in that order.
            string[] aParts = _mdb.SQLQuery("InsUpdOrders").Replace("@dtRepl", "2024-01-01 10:00:00").Split('~');
            Assert.Equal(3, aParts.Length);
            // Fills one order row's markers. The remark uses a doubled quote, as a SQL literal
            // needs, and reads back as O'Neil.
            Func<string, string> Row = s => s.Replace("@iItemId", "1").Replace("@iOrderId", "9").Replace("@iLineType", "0").Replace("@sRemark", "O''Neil").Replace("@bPaid", "True")
                .Replace("@dtStart", "2024-01-04 00:00:00").Replace("@cPrice", "99.5");
            Assert.Equal("0", _mdb.ExecuteScaler(Row(aParts[0])));
            // Any marker Row left, with its surrounding quotes if present, becomes NULL. So '@sX'
            // turns into NULL rather than the text @sX.
            string sRemoved = System.Text.RegularExpressions.Regex.Replace(Row(aParts[1]), @"'?@\w+'?", "NULL");
            Exec(sRemoved);
            Assert.Equal("1", _mdb.ExecuteScaler(Row(aParts[0])));
            // The update uses the same row with the price changed from 99.5 to 120, which the
            // read-back then finds.
            Exec(System.Text.RegularExpressions.Regex.Replace(Row(aParts[2]).Replace("99.5", "120"), @"'?@\w+'?", "NULL"));
            DataRow dr = _mdb.ds("select sRemark, bPaid, cPrice, dtStart from Orders where iOrderId = 9").Tables[0].Rows[0];
            Assert.Equal("O'Neil", dr["sRemark"]);
            Assert.True(Convert.ToBoolean(dr["bPaid"]));
            Assert.Equal(120m, Convert.ToDecimal(dr["cPrice"]));
        }

        [Fact]
        public void CancelThenRevive_ChangesTheOrderAndItsLines()
        {
            WriteStay();
            // Split whole on '~'. Parts 0 and 1 cancel and parts 4 and 5 revive; parts 2 and 3 are
            // not run here. The Defaults @iOrderId of 2 aims them at the stay's order.
            string[] aCancel = Section("CancelReservation", -1).Split('~');
            Exec(aCancel[0]);
            Exec(aCancel[1]);
            Assert.Equal(0, _mdb.ExecuteIntScalar("select iStatus from Orders where iOrderId = 2"));
            Assert.Equal(0, _mdb.ExecuteIntScalar("select iLineStatus from Reservations where iLineId = 11"));
            Assert.Empty(Run(Section("RoomsBoard", 0)).Tables[0].Rows);
            Exec(aCancel[4]);
            Exec(aCancel[5]);
            Assert.Equal(1, _mdb.ExecuteIntScalar("select iLineStatus from Reservations where iLineId = 11"));
            Assert.Single(Run(Section("RoomsBoard", 0)).Tables[0].Rows.Cast<DataRow>());
        }

        [Fact]
        public void ClientFind_ListsByThePartOfTheNameTheListBinds_IdFirst()
        {
            WriteStay();
            // @sFindWord is bound here with its own wildcards instead of Run's "%". "%Lev%"
            // matches Dana Levi, and the first column is iClientId.
            DataTable t = _mdb.Fill(Section("ClientList_Like", 0), new[] { new EzSqlParam(SqlDbType.NVarChar, "%Lev%", "@sFindWord") }).Tables[0];
            Assert.Equal("iClientId", t.Columns[0].ColumnName);
            Assert.Equal("Dana Levi", t.Rows[0]["sFullName"].ToString());
            Assert.Empty(_mdb.Fill(Section("ClientList_Like", 0), new[] { new EzSqlParam(SqlDbType.NVarChar, "%Cohen%", "@sFindWord") }).Tables[0].Rows);
        }
    }
}
