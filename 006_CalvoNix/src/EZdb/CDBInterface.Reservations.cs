/*
 * Answers the reservation, cleaning, activity, meal and client reads of CDBInterface with
 * parameterised SQL over the local tables. Each write goes to _Service when bOnLine is set, and
 * otherwise to those same local tables. Most filters take the form "(@x = 0 or col = @x)", so 0,
 * or a negative value where a query tests below 0, means no filter on that column. Local writes
 * usually delete the row by its key and insert it again, or set bActive or iStatus to 0 instead of
 * deleting, and each one stamps dtRepl with the current time. Most day ranges have an included
 * lower bound and an excluded upper bound.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

using EldeTro;
using RalteRia.Data.Types;

namespace EZdb
{
    /// <summary>
    /// CDBInterface: the members of BCDBInterface.cs from cPaidSoFar to dsMealsPlan.
    /// </summary>
    public partial class CDBInterface
    {
        public override Decimal cPaidSoFar(Int16 iItemId, Int32 iOrderId, Int32 iReservationLineId)
        {
            return C("select ifnull(sum(IL.cAmount), 0) from InvoiceHeader IH inner join InvoiceLines IL on IL.iItemId = IH.iItemId and IL.iInvoiceInternalKey = IH.iInvoiceInternalKey "
                + "where IH.iResItemId = @iItemId and IH.iOrderId = @iOrderId and IH.bStatus = 1 and (@iLineId = 0 or (IL.iRefType = 1 and IL.iRefId = @iLineId))",
                "@iItemId", iItemId, "@iOrderId", iOrderId, "@iLineId", iReservationLineId);
        }

        /// <summary>
        /// Only headers with bStatus 1 and one of the four receipt invoice types count. A missing
        /// currency reads as 0 and a missing exchange rate as 1, and rows come in invoice key
        /// order, then line order.
        /// </summary>
        public override DataSet dsRoomsPaid(Int16 iInvoiceItemId, Int16 iItemId, Int32 iOrderId)
        {
            // The payments of the order (receipt lines), each with the room line it paid (0 for the
            // order); bCoupon and bMarkUsed start at 0 for the caller to mark.
            return Q("select IL.iLineId, IL.iInvoiceInternalKey, case when IL.iRefType = 1 then IL.iRefId else 0 end as iReservationsLineId, ifnull(IL.cAmount, 0) as cInvoices, "
                + "ifnull(IH.iCurrency, 0) as iCurrency, ifnull(IH.cExchangeRate, 1) as cExchangeRate, 0 as bCoupon, 0 as bMarkUsed from InvoiceHeader IH "
                + "inner join InvoiceLines IL on IL.iItemId = IH.iItemId and IL.iInvoiceInternalKey = IH.iInvoiceInternalKey "
                + "where IH.iItemId = @iInvItemId and IH.iResItemId = @iItemId and IH.iOrderId = @iOrderId and IH.bStatus = 1 and IH.iInvoiceType in (@r, @ir, @ipr, @rc) order by IL.iInvoiceInternalKey, IL.iLineId",
                "@iInvItemId", iInvoiceItemId, "@iItemId", iItemId, "@iOrderId", iOrderId, "@r", (Int16)eInvoiceType_t.Reciept, "@ir", (Int16)eInvoiceType_t.InvoiceReciept,
                "@ipr", (Int16)eInvoiceType_t.Invoice_Plus_Reciept, "@rc", (Int16)eInvoiceType_t.RecieptCredit);
        }

        /// <summary>
        /// Unlike cPaidSoFar, this returns headers of every bStatus, with bStatus among the
        /// columns. A 0 for iAttribution, iRefType or iRefId drops that filter.
        /// </summary>
        public override DataSet dsOrder_InvoiceLines(Int16 iInvoiceItemId, Int16 iItemId, Int32 iOrderId, Int32 iAttribution, Int16 iRefType, Int32 iRefId)
        {
            return Q("select IL.*, IH.iInvoiceId, IH.iInvoiceType, IH.iAttribution, IH.dtCreated, IH.bStatus from InvoiceHeader IH inner join InvoiceLines IL on IL.iItemId = IH.iItemId and IL.iInvoiceInternalKey = IH.iInvoiceInternalKey "
                + "where IH.iItemId = @iInvItemId and IH.iResItemId = @iItemId and IH.iOrderId = @iOrderId and (@iAttribution = 0 or IH.iAttribution = @iAttribution) "
                + "and (@iRefType = 0 or IL.iRefType = @iRefType) and (@iRefId = 0 or IL.iRefId = @iRefId) order by IH.iInvoiceInternalKey, IL.iLineId",
                "@iInvItemId", iInvoiceItemId, "@iItemId", iItemId, "@iOrderId", iOrderId, "@iAttribution", iAttribution, "@iRefType", iRefType, "@iRefId", iRefId);
        }

        /// <summary>
        /// Any info type other than SALES_SEGMENT is used as the tblStatus table name itself. The
        /// left join keeps the order even when no status name matches.
        /// </summary>
        public override DataSet dsOrder_SubInfo(String sInfoType, Int16 iItemId, Int32 iOrderId, Int16 iLineType)
        {
            // SALES_SEGMENT: the order's sales segment and its name.
            return Q("select O.iOrderId, O.iSalesSegment, S.sDesc from Orders O left join tblStatus S on S.iItemId = O.iItemId and S.sTblName = @sTbl and S.iStatusId = O.iSalesSegment "
                + "where O.iItemId = @iItemId and O.iOrderId = @iOrderId and O.iLineType = @iLineType",
                "@iItemId", iItemId, "@iOrderId", iOrderId, "@iLineType", iLineType, "@sTbl", sInfoType == "SALES_SEGMENT" ? "SalesSegment" : sInfoType);
        }

        /// <summary>
        /// Returns the meal plan line's iIndex on success and -1 on failure; online, success is any
        /// positive answer from _Service.
        /// </summary>
        public override Int16 InsUpdMealsPlan(Int16 iItemId, CMealPlanLine MealPlanLine)
        {
            if (bOnLine)
                return _Service.InsUpdMealsPlan(iItemId, MealPlanLine.iReservationsLineId, MealPlanLine.iIndex, MealPlanLine.iMeals, MealPlanLine.bActive) > 0 ? MealPlanLine.iIndex : (Int16)(-1);
            object[] a = { "@iItemId", iItemId, "@iLineId", MealPlanLine.iReservationsLineId, "@iIndex", MealPlanLine.iIndex, "@iMeals", MealPlanLine.iMeals, "@bActive", MealPlanLine.bActive, "@dtNow", DateTime.Now };
            // One name/value list serves both statements. Deleting first lets the insert act as an
            // update of that index.
            X("delete from MealsPlan where iItemId = @iItemId and iReservationsLineId = @iLineId and iIndex = @iIndex", a);
            return X("insert into MealsPlan (iItemId, iReservationsLineId, iIndex, iMeals, bActive, dtRepl) values (@iItemId, @iLineId, @iIndex, @iMeals, @bActive, @dtNow)", a) ? MealPlanLine.iIndex : (Int16)(-1);
        }

        public override DataView dvResNightPrice(Int16 iItemId, Int32 iReservationsLineId)
        {
            // Takes the first table of dsResNightPrice, so it shares that filter: active nights
            // only, in night order.
            return dsResNightPrice(iItemId, iReservationsLineId).Tables[0].DefaultView;
        }

        public override DataSet dsResNightPrice(Int16 iItemId, Int32 iReservationsLineId)
        {
            // Keyed is given iReservationsLineId and iNightIndex, the pair that marks one night of
            // one line.
            return Keyed(Q("select * from ResNightPrice where iItemId = @iItemId and iReservationsLineId = @iLineId and bActive = 1 order by iNightIndex", "@iItemId", iItemId, "@iLineId", iReservationsLineId), "iReservationsLineId", typeof(Int32), "iNightIndex", typeof(Int16));
        }

        /// <summary>
        /// SQLite's two-argument max takes the later of dtEnd and dtStart, so a line whose end is
        /// before its start is judged by its start.
        /// </summary>
        public override DataSet dsResNightPrice_FirstTime(Int16 iItemId)
        {
            // The night prices of the lines that the cache loads first: from the start of this month on.
            return Keyed(Q("select N.* from ResNightPrice N inner join Reservations R on R.iItemId = N.iItemId and R.iLineId = N.iReservationsLineId where N.iItemId = @iItemId and N.bActive = 1 and max(R.dtEnd, R.dtStart) >= @dtStart order by N.iReservationsLineId, N.iNightIndex",
                "@iItemId", iItemId, "@dtStart", CMisc.StartOfMonth(DateTime.Today)), "iReservationsLineId", typeof(Int32), "iNightIndex", typeof(Int16));
        }

        public override bool InsUpd_ResNightPrice(Int16 iItemId, Int32 iReservationsLineId, Int32 iOrderId, Int16 iResLineId, ArrayList aNightPriceList)
        {
            if (bOnLine)
            {
                // The nights go as one text, "~" between nights; no night sends an inactive night 0,
                // so the server clears the line's nights.
                List<String> lst = new List<String>();
                foreach (CResNightPrice n in aNightPriceList)
                {
                    // Each night is stamped with the line's keys before it is turned into text, so
                    // the caller's CResNightPrice objects change too.
                    n.iItemId = iItemId; n.iReservationsLineId = iReservationsLineId; n.iOrderId = iOrderId; n.iResLineId = iResLineId;
                    lst.Add(n.ToString());
                }
                if (lst.Count == 0)
                    lst.Add(new CResNightPrice { bActive = false, iItemId = iItemId, iReservationsLineId = iReservationsLineId, iOrderId = iOrderId }.ToString());
                // Success means a positive answer from _Service.
                return _Service.InsUpd_ResNightPrice(iItemId, String.Join("~", lst)) > 0;
            }
            object[] a = { "@iItemId", iItemId, "@iLineId", iReservationsLineId, "@dtNow", DateTime.Now };
            // Locally, every night of the line is first set inactive; then each listed night is
            // deleted and inserted again as active. Nights missing from the list therefore stay
            // inactive: a line with nights 0, 1 and 2 that is given nights 0 and 1 ends with night
            // 2 inactive. An empty list leaves all nights inactive.
            bool b = X("update ResNightPrice set bActive = 0, dtRepl = @dtNow where iItemId = @iItemId and iReservationsLineId = @iLineId", a);
            foreach (CResNightPrice n in aNightPriceList)
            {
                X("delete from ResNightPrice where iItemId = @iItemId and iReservationsLineId = @iLineId and iNightIndex = @iIndex", "@iItemId", iItemId, "@iLineId", iReservationsLineId, "@iIndex", n.iIndex);
                // n.iIndex fills both iNightIndex and iIndex. A null channel rate or seat list is
                // written as empty text.
                b &= X("insert into ResNightPrice (iItemId, iReservationsLineId, iNightIndex, iIndex, iAdults, iChilds, iInfants, iBoardBase, cPrice, sChnlRate, sSeats, bActive, dtRepl) values (@iItemId, @iLineId, @iIndex, @iIndex, @iAdults, @iChilds, @iInfants, @iBoardBase, @cPrice, @sChnlRate, @sSeats, 1, @dtNow)",
                    "@iItemId", iItemId, "@iLineId", iReservationsLineId, "@iIndex", n.iIndex, "@iAdults", n.iAdults, "@iChilds", n.iChilds, "@iInfants", n.iInfants, "@iBoardBase", (Int16)n.eBoardBase,
                    "@cPrice", n.cPrice, "@sChnlRate", n.sChnlRate ?? "", "@sSeats", n.sSeats ?? "", "@dtNow", DateTime.Now);
            }
            // True only when the first update and every insert reported success; the results of
            // the deletes are not counted.
            return b;
        }

        /// <summary>
        /// Lists the order's active lines (iLineStatus 1) of the given line type, or a single line
        /// when iReservationsLineId is above 0. The name comes from the item's language row, else
        /// from the sub item, else empty text. cPaid sums only lines with iRefType 1 under headers
        /// with bStatus 1 of the requested invoice type.
        /// </summary>
        public override DataSet dsReservationFormLines(Int16 iItemId, eOrderLineType_t eLineType, Int32 iOrderId, Int16 iLang, Int32 iReservationsLineId, bool bWithCPaid, eInvoiceType_t eInvoiceType, bool bWithRoomingListDetails)
        {
            return Q("select R.*, ifnull(R.cPrice, 0) as cLinePrice, ifnull(L.sName, ifnull(S.sName, '')) as sName, ifnull(S.sResFormName, '') as sSubItemAltName, ifnull(S.iMaxPersons, 0) as iMaxPersons, "
                + "ifnull(S.bDorm, 0) as bDorm, ifnull(S.bMngByBed, 0) as bMngByBed, ifnull(RL.bStaff, 0) as bStaff, ifnull(RL.iNoVat, 0) as iNoVat, ifnull(RL.sClientName, '') as sClientName, "
                + "(select ifnull(sum(IL.cAmount), 0) from InvoiceLines IL inner join InvoiceHeader IH on IH.iItemId = IL.iItemId and IH.iInvoiceInternalKey = IL.iInvoiceInternalKey where IL.iRefType = 1 and IL.iRefId = R.iLineId and IH.bStatus = 1 and IH.iInvoiceType = @iInvoiceType) as cPaid "
                + "from Reservations R left join SubItems S on S.iItemId = R.iItemId and S.iSubItemId = R.iSubItemId left join SubItemsLang L on L.iItemId = R.iItemId and L.iSubItemId = R.iSubItemId and L.iLang = @iLang "
                + "left join RoomingList RL on RL.iItemId = R.iItemId and RL.iReservationsLineId = R.iLineId "
                + "where R.iItemId = @iItemId and R.iOrderId = @iOrderId and R.iLineType = @iLineType and R.iLineStatus = 1 and (@iLineId <= 0 or R.iLineId = @iLineId) order by R.iResLineId, R.dtStart",
                "@iItemId", iItemId, "@iOrderId", iOrderId, "@iLineType", (Int16)eLineType, "@iLang", iLang, "@iLineId", iReservationsLineId, "@iInvoiceType", (Int16)eInvoiceType);
        }

        /// <summary>
        /// bCycleRes leaves the dates out of the grouping, so one room type with the same persons
        /// over several stays forms a single row, running from the earliest start to the latest
        /// end. Otherwise each stay gets its own row. cLinePrice sums the group's prices, and
        /// bMaxbCoupon differs from bMinbCoupon when only some of the rooms carry a coupon.
        /// </summary>
        public override DataSet dsReservationFormLines_GroupBy(Int16 iItemId, eOrderLineType_t eLineType, Int32 iOrderId, Int16 iLang, bool bCycleRes, eResFill_t eResFillType)
        {
            // One row per room type and stay: how many rooms, the persons and the price of one room.
            return Q("select R.iSubItemId, ifnull(S.bDorm, 0) as bDorm, ifnull(S.bMngByBed, 0) as bMngByBed, count(*) as iRooms, min(R.dtStart) as dtStart, max(R.dtEnd) as dtEnd, "
                + "ifnull(R.iAdults, 0) as iAdults, ifnull(R.iChilds, 0) as iChilds, ifnull(R.iInfants, 0) as iInfants, max(ifnull(R.sCheckInTime, '')) as sCheckInTime, max(ifnull(R.sCheckOutTime, '')) as sCheckOutTime, "
                + "ifnull(sum(R.cPrice), 0) as cLinePrice, ifnull(max(R.cUnitPrice), 0) as cUnitPrice, ifnull(max(R.cDiscount), 0) as cDiscount, max(ifnull(R.bCoupon, 0)) as bMaxbCoupon, min(ifnull(R.bCoupon, 0)) as bMinbCoupon "
                + "from Reservations R left join SubItems S on S.iItemId = R.iItemId and S.iSubItemId = R.iSubItemId "
                + "where R.iItemId = @iItemId and R.iOrderId = @iOrderId and R.iLineType = @iLineType and R.iLineStatus = 1 "
                + "group by R.iSubItemId, S.bDorm, S.bMngByBed, R.iAdults, R.iChilds, R.iInfants" + (bCycleRes ? "" : ", R.dtStart, R.dtEnd") + " order by min(R.iResLineId)",
                "@iItemId", iItemId, "@iOrderId", iOrderId, "@iLineType", (Int16)eLineType);
        }

        public override DataView dvReservationFormAdds(Int16 iItemId, eOrderLineType_t eLineType, Int32 iOrderId, Int32 iReservationLineId, bool bIsConfirmation, bool bWithCPaid, eInvoiceType_t eInvoiceType)
        {
            // Each active extra of the order takes its description from the price list, or its own
            // sAdds when it has no price list row. cPaid counts invoice lines with iRefType 2. An
            // iReservationLineId of 0 or less lists every extra of the order, ordered by value
            // date.
            return V("select A.*, ifnull(E.sDesc, A.sAdds) as sDesc, ifnull(E.iExtraType, 0) as iExtraType, ifnull(E.bTiming, 0) as bTiming, ifnull(E.bIsActivity, 0) as bIsActivity, ifnull(E.iDeptId, 0) as iDeptId, "
                + "A.iDebitType as iAddsDebitType, E.sDesc as sExtraDesc, ifnull(E.bTuristNoVat, 0) as bTuristNoVat, "
                + "(select ifnull(sum(IL.cAmount), 0) from InvoiceLines IL inner join InvoiceHeader IH on IH.iItemId = IL.iItemId and IH.iInvoiceInternalKey = IL.iInvoiceInternalKey where IL.iRefType = 2 and IL.iRefId = A.iLineId and IH.bStatus = 1 and IH.iInvoiceType = @iInvoiceType) as cPaid "
                + "from Adds A left join ItemExtrasPriceList E on E.iItemId = A.iItemId and E.iExtraId = A.iExtraId "
                + "where A.iItemId = @iItemId and A.iOrderId = @iOrderId and A.iLineType = @iLineType and A.iLineStatus = 1 and (@iLineId <= 0 or A.iReservationLineId = @iLineId) order by A.dtValue, A.iLineId",
                "@iItemId", iItemId, "@iOrderId", iOrderId, "@iLineType", (Int16)eLineType, "@iLineId", iReservationLineId, "@iInvoiceType", (Int16)eInvoiceType);
        }

        public override DataSet dsReservationFormHeader(Int16 iItemId, eOrderLineType_t eLineType, Int32 iOrderId, Int16 iLang)
        {
            // Clients are looked up under the parent item, or under the item itself when its
            // iParentItemId is 0. An order with no client row still comes back, with NULL client
            // columns.
            return Q("select O.*, C.sFullName, C.sTel1, C.sTel2, C.sEmailAdd, C.sAddress, C.sID from Orders O left join Clients C on C.iItemId = @iParentItemId and C.iClientId = O.iClientId "
                + "where O.iItemId = @iItemId and O.iOrderId = @iOrderId and O.iLineType = @iLineType",
                "@iItemId", iItemId, "@iParentItemId", Item(iItemId).iParentItemId == 0 ? iItemId : Item(iItemId).iParentItemId, "@iOrderId", iOrderId, "@iLineType", (Int16)eLineType);
        }

        public override DataSet dsReservationFormCoupons(Int16 iItemId, Int32 iReservationsLineId)
        {
            // The coupons of a reservation line are its ResLinesLines rows whose iLineType is the
            // Coupon value.
            return Q("select * from ResLinesLines where iItemId = @iItemId and iReservationLineId = @iLineId and iLineType = @iCoupon order by iLineId",
                "@iItemId", iItemId, "@iLineId", iReservationsLineId, "@iCoupon", (Int16)eResLinesLines_LineType_t.Coupon);
        }

        public override DataSet dsClientDetails(Int16 iItemId, Int32 iClientId)
        {
            return Q("select * from Clients where iItemId = @iItemId and iClientId = @iClientId", "@iItemId", iItemId, "@iClientId", iClientId);
        }

        public override DataSet dsClientStatistics(Int16 iItemId, Int32 iClientId)
        {
            // Counts orders of status 1 as reservations and orders of other statuses as
            // cancellations, over the item and every item whose parent it is. With no orders, the
            // sums and the last date are NULL.
            return Q("select sum(case when iStatus = 1 then 1 else 0 end) as iReservations, sum(case when iStatus <> 1 then 1 else 0 end) as iCancelations, max(dtStart) as dtLastReservation "
                + "from Orders where iClientId = @iClientId and iItemId in (select iItemId from Items where iItemId = @iItemId or iParentItemId = @iItemId)",
                "@iItemId", iItemId, "@iClientId", iClientId);
        }

        public override DataSet dsClientLight(Int16 iItemId, Int32 iClientId)
        {
            // An iClientId of -1 returns every client of the item, keyed by iClientId.
            return Keyed(Q("select * from Clients where iItemId = @iItemId and (@iClientId = -1 or iClientId = @iClientId)", "@iItemId", iItemId, "@iClientId", iClientId), "iClientId", typeof(Int32));
        }

        public override DataSet dsClientLight_FirstTime(Int16 iItemId)
        {
            // The clients of the orders from the start of last month on: the ones the boards show first.
            return Keyed(Q("select * from Clients C where C.iItemId = @iItemId and exists (select 1 from Orders O where O.iClientId = C.iClientId and O.dtStart >= @dtStart)",
                "@iItemId", iItemId, "@dtStart", CMisc.StartOfMonth(DateTime.Today).AddMonths(-1)), "iClientId", typeof(Int32));
        }

        public override DataSet dsReservationFormAddsTiming(Int16 iItemId, Int32 iAddsLineId)
        {
            // bIsPackageHeader is 1 for an extra that has a package id but no parent line. Rows
            // come in date order.
            return Q("select T.*, A.iSubItemId, A.iRoomId, A.iReservationLineId, A.iPackageId, A.iPackageParentLineId, A.bBonPrinted, A.iPriceCategory, ifnull(E.bIsActivity, 0) as bIsActivity, "
                + "case when ifnull(A.iPackageId, 0) > 0 and ifnull(A.iPackageParentLineId, 0) = 0 then 1 else 0 end as bIsPackageHeader, ifnull(E.bTuristNoVat, 0) as bTuristNoVat "
                + "from AddsMealsTiming T inner join Adds A on A.iItemId = T.iItemId and A.iLineId = T.iAddsLineId left join ItemExtrasPriceList E on E.iItemId = A.iItemId and E.iExtraId = A.iExtraId "
                + "where T.iItemId = @iItemId and T.iAddsLineId = @iAddsLineId order by T.dtDate",
                "@iItemId", iItemId, "@iAddsLineId", iAddsLineId);
        }

        /// <summary>
        /// The shared start of the join queries; each caller appends its own filter and ordering.
        /// </summary>
        private const String sJoins = "select * from tblJoins where iItemId = @iItemId and iJoinType = @iJoinType";

        public override DataSet dsTblJoin_ByLeftId(Int16 iItemId, eJoinType_t eJoinType, Int32 iLeftId)
        {
            // Active joins only, in line order.
            return Q(sJoins + " and iLeftId = @iLeftId and bActive = 1 order by iLineId", "@iItemId", iItemId, "@iJoinType", (Int32)eJoinType, "@iLeftId", iLeftId);
        }

        public override DataView dvTblJoin_ByLeftId(Int16 iItemId, eJoinType_t eJoinType, Int32 iLeftId)
        {
            return dsTblJoin_ByLeftId(iItemId, eJoinType, iLeftId).Tables[0].DefaultView;
        }

        public override DataView dvTblJoin_ByLeftId(Int16 iItemId, eJoinType_t eJoinType, Int32 iLeftId, DateTime dtRepl)
        {
            // This overload ignores bActive and returns the joins changed at or after dtRepl. A
            // row with a NULL dtRepl compares as equal to it, so it is always included.
            return V(sJoins + " and iLeftId = @iLeftId and ifnull(dtRepl, @dtRepl) >= @dtRepl order by iLineId", "@iItemId", iItemId, "@iJoinType", (Int32)eJoinType, "@iLeftId", iLeftId, "@dtRepl", dtRepl);
        }

        public override DataSet dsTblJoin_ByRightId(Int16 iItemId, eJoinType_t eJoinType, Int32 iRightId)
        {
            return Q(sJoins + " and iRightId = @iRightId and bActive = 1 order by iLineId", "@iItemId", iItemId, "@iJoinType", (Int32)eJoinType, "@iRightId", iRightId);
        }

        public override DataView dvTblJoin_ByRightId(Int16 iItemId, eJoinType_t eJoinType, Int32 iRightId)
        {
            return dsTblJoin_ByRightId(iItemId, eJoinType, iRightId).Tables[0].DefaultView;
        }

        public override DataSet dsTblJoin_ByLeftId_n_RightId(Int16 iItemId, eJoinType_t eJoinType, Int32 iLeftId, Int32 iRightId)
        {
            // A 0 on either side drops that side's filter; 0 on both sides gives every active join
            // of the type.
            return Q(sJoins + " and (@iLeftId = 0 or iLeftId = @iLeftId) and (@iRightId = 0 or iRightId = @iRightId) and bActive = 1 order by iLineId",
                "@iItemId", iItemId, "@iJoinType", (Int32)eJoinType, "@iLeftId", iLeftId, "@iRightId", iRightId);
        }

        public override DataView dvTblJoin_ByLeftId_n_RightId(Int16 iItemId, eJoinType_t eJoinType, Int32 iLeftId, Int32 iRightId)
        {
            return dsTblJoin_ByLeftId_n_RightId(iItemId, eJoinType, iLeftId, iRightId).Tables[0].DefaultView;
        }

        /// <summary>
        /// Locally, the row is kept and only marked inactive with a new dtRepl, so
        /// dvTblJoin_ByLeftId with a dtRepl still returns it.
        /// </summary>
        public override bool tblJoinLine_Del(Int16 iItemId, eJoinType_t eJoinType, Int32 iLeftId, Int32 iRightId, String sText)
        {
            if (bOnLine)
                return _Service.tblJoinLine_Del(iItemId, eJoinType, iLeftId, iRightId, sText);
            return X("update tblJoins set bActive = 0, dtRepl = @dtNow where iItemId = @iItemId and iJoinType = @iJoinType and iLeftId = @iLeftId and iRightId = @iRightId",
                "@dtNow", DateTime.Now, "@iItemId", iItemId, "@iJoinType", (Int32)eJoinType, "@iLeftId", iLeftId, "@iRightId", iRightId);
        }

        public override bool tblJoinLine_InsUpd(Int16 iItemId, eJoinType_t eJoinType, Int32 iLeftId, Int32 iRightId, String sText, bool bActive)
        {
            if (bOnLine)
                return _Service.tblJoinLine_InsUpd(iItemId, eJoinType, iLeftId, iRightId, sText, bActive);
            // An id is taken from NextId before the existence check, but only the insert uses it.
            object[] a = { "@iItemId", iItemId, "@iJoinType", (Int32)eJoinType, "@iLeftId", iLeftId, "@iRightId", iRightId, "@sText", sText, "@bActive", bActive, "@dtNow", DateTime.Now, "@iLineId", NextId("tblJoins", "iLineId", iItemId) };
            // A row with the same join type and pair of ids gets the new text and active flag and
            // keeps its line id; otherwise a new row is inserted.
            if (I("select count(*) from tblJoins where iItemId = @iItemId and iJoinType = @iJoinType and iLeftId = @iLeftId and iRightId = @iRightId", a) > 0)
                return X("update tblJoins set sText = @sText, bActive = @bActive, dtRepl = @dtNow where iItemId = @iItemId and iJoinType = @iJoinType and iLeftId = @iLeftId and iRightId = @iRightId", a);
            return X("insert into tblJoins (iItemId, iLineId, iJoinType, iLeftId, iRightId, sText, bActive, dtRepl) values (@iItemId, @iLineId, @iJoinType, @iLeftId, @iRightId, @sText, @bActive, @dtNow)", a);
        }

        public override DataSet dsRoomCleanings(Int16 iItemId, Int32 iOrderId, Int16 iRoomId, Int32 iRefLineId)
        {
            // A 0 for the room or the reference line takes all of the order's cleanings; only
            // status 1 lines are returned, by date.
            return Q("select * from Cleanings where iItemId = @iItemId and iOrderId = @iOrderId and (@iRoomId = 0 or iRoomId = @iRoomId) and (@iRefLineId = 0 or iRefLineId = @iRefLineId) and iLineStatus = 1 order by dtDate",
                "@iItemId", iItemId, "@iOrderId", iOrderId, "@iRoomId", iRoomId, "@iRefLineId", iRefLineId);
        }

        public override DataSet dsOrderBills(Int16 iItemId, Int32 iOrderId, Int16 iRoomId)
        {
            // A room id of 0 takes the bills of every room of the order.
            return Q("select * from OrderBills where iItemId = @iItemId and iOrderId = @iOrderId and (@iRoomId = 0 or iRoomId = @iRoomId) and iLineStatus = 1 order by iLineId",
                "@iItemId", iItemId, "@iOrderId", iOrderId, "@iRoomId", iRoomId);
        }

        public override DataSet dsRoomMealsPlan(Int16 iItemId, Int32 iReservationsLineId)
        {
            // Returns the same rows as dsMealsPlan.
            return dsMealsPlan(iItemId, iReservationsLineId);
        }

        // Monthly payments are lines of ResLinesLines / AddsLinesLines: iValue the payment index, sValue the amount.
        private DataSet MonthlyPayments(String sTbl, String sKey, Int32 iLineId, Int16 iLineType, Int16 iItemId, eInvoiceType_t eInvoiceType)
        {
            // sTbl and sKey go into the SQL text as they are, so they must be a table name and a
            // column name like those the callers below pass. iValue is returned as iPaymentIndex,
            // and rows come in that order.
            return Q("select M.iValue as iPaymentIndex, M.sValue, M.iInvoiceId, ifnull(M.cPaid_ByClient, 0) as cPaid_ByClient from " + sTbl + " M "
                + "left join InvoiceHeader IH on IH.iItemId = M.iItemId and IH.iInvoiceInternalKey = M.iInvoiceId and IH.iInvoiceType = @iInvoiceType "
                + "where M.iItemId = @iItemId and M." + sKey + " = @iLineId and M.iLineType = @iLineType order by M.iValue",
                "@iItemId", iItemId, "@iLineId", iLineId, "@iLineType", iLineType, "@iInvoiceType", (Int16)eInvoiceType);
        }

        public override DataSet dsRoomMonthlyPayments(Int16 iItemId, Int32 iReservationsLineId, eInvoiceType_t eInvoiceType)
        {
            return MonthlyPayments("ResLinesLines", "iReservationLineId", iReservationsLineId, (Int16)eRefType_t.Reservations_MonthlyPaiment, iItemId, eInvoiceType);
        }

        public override DataSet dsRoomMonthlyPayments_RoomExtras(Int16 iItemId, int iAddsLineId, eInvoiceType_t eInvoiceType)
        {
            // The room-extras and reservation-extras forms read the same AddsLinesLines rows, both
            // with the Extra_MonthlyPayment line type.
            return MonthlyPayments("AddsLinesLines", "iAddsLineId", iAddsLineId, (Int16)eRefType_t.Extra_MonthlyPayment, iItemId, eInvoiceType);
        }

        public override DataSet dsRoomMonthlyPayments_ResExtras(Int16 iItemId, int iAddsLineId, eInvoiceType_t eInvoiceType)
        {
            return MonthlyPayments("AddsLinesLines", "iAddsLineId", iAddsLineId, (Int16)eRefType_t.Extra_MonthlyPayment, iItemId, eInvoiceType);
        }

        public override int iActvQty(Int16 iActivityItemId, Int16 iActivityId)
        {
            // A NULL quantity reads as 0.
            return I("select ifnull(iQty, 0) from ActivitiesTypes where iItemId = @iItemId and iActivityId = @iActivityId", "@iItemId", iActivityItemId, "@iActivityId", iActivityId);
        }

        public override int iActvVacancyCheck(Int16 iItemId, Int16 iActivityItemId, Int16 iActivityId, Int32 iAddsLineId, Int32 iIgnore_AddsLineId, DateTime dtDate)
        {
            // An index of -1 makes the check leave out every slot of the ignored extra line.
            return iActvVacancyCheck(iItemId, iActivityItemId, iActivityId, iAddsLineId, iIgnore_AddsLineId, (Int16)(-1), dtDate);
        }

        /// <summary>
        /// A slot holds places when it started at or before dtDate and ends after it. A quantity of
        /// 10 with running slots of 3 and 4 leaves 3; the result goes below 0 when more places are
        /// taken than the quantity.
        /// </summary>
        public override int iActvVacancyCheck(Int16 iItemId, Int16 iActivityItemId, Int16 iActivityId, Int32 iAddsLineId, Int32 iIgnore_AddsLineId, Int16 iIgnore_Index, DateTime dtDate)
        {
            // Places left in the activity at that time: its quantity less the places taken by the
            // activities running then (the ignored line/index left out).
            return iActvQty(iActivityItemId, iActivityId) - I("select ifnull(sum(iQty), 0) from Activities where iActivityItemId = @iActItemId and iActivityId = @iActivityId and iStatus = 1 "
                + "and dtStart <= @dtDate and dtEnd > @dtDate and not (iAddsLineId = @iIgnore and (@iIgnoreIndex < 0 or iIndex = @iIgnoreIndex))",
                "@iActItemId", iActivityItemId, "@iActivityId", iActivityId, "@dtDate", dtDate, "@iIgnore", iIgnore_AddsLineId, "@iIgnoreIndex", iIgnore_Index);
        }

        public override int iServiceWorkersCount_ByTreat(Int16 iActivityItemId, Int16 iWorkerId, int iTreatId)
        {
            // iTreats is read as a bit mask, and a worker counts when it shares a bit with
            // iTreatId: iTreats 6 matches treat 4 but not treat 1. An iWorkerId of 0 counts every
            // active worker.
            return I("select count(*) from ServiceWorkers where iItemId = @iItemId and bActive = 1 and (@iWorkerId = 0 or iWorkerId = @iWorkerId) and (ifnull(iTreats, 0) & @iTreat) > 0",
                "@iItemId", iActivityItemId, "@iWorkerId", iWorkerId, "@iTreat", iTreatId);
        }

        public override DataSet dsActivityTiming_WorkerVacancy(Int16 iActivityItemId, Int32 iAddsLineId, Int32 iIgnore_AddsLineId, Int16 iIndex, Int16 iWorkerId, DateTime dtDate)
        {
            // -1 as the ignored index leaves out every slot of the ignored line.
            return dsActivityTiming_WorkerVacancy(iActivityItemId, iAddsLineId, iIgnore_AddsLineId, (Int16)(-1), iIndex, iWorkerId, dtDate);
        }

        /// <summary>
        /// Besides the ignored line, the slot being placed (iAddsLineId with iIndex) is also left
        /// out, so it does not clash with itself.
        /// </summary>
        public override DataSet dsActivityTiming_WorkerVacancy(Int16 iActivityItemId, Int32 iAddsLineId, Int32 iIgnore_AddsLineId, Int16 iIgnore_Index, Int16 iIndex, Int16 iWorkerId, DateTime dtDate)
        {
            // The worker's other activities of that day: the times he is taken.
            return Q("select * from Activities where iActivityItemId = @iActItemId and iWorkerId = @iWorkerId and iStatus = 1 and dtStart >= @dtStart and dtStart < @dtEnd "
                + "and not (iAddsLineId = @iIgnore and (@iIgnoreIndex < 0 or iIndex = @iIgnoreIndex)) and not (iAddsLineId = @iAddsLineId and iIndex = @iIndex) order by dtStart",
                "@iActItemId", iActivityItemId, "@iWorkerId", iWorkerId, "@dtStart", D0(dtDate), "@dtEnd", D1(dtDate), "@iIgnore", iIgnore_AddsLineId, "@iIgnoreIndex", iIgnore_Index, "@iAddsLineId", iAddsLineId, "@iIndex", iIndex);
        }

        /// <summary>
        /// Uses the same exclusions as the worker check above.
        /// </summary>
        public override DataSet dsActivityTiming_GuideVacancy(Int16 iActivityItemId, Int16 iActivityId, Int32 iAddsLineId, Int32 iIgnore_AddsLineId, Int16 iIgnore_Index, Int16 iIndex, Int16 iWorkerId, DateTime dtDate)
        {
            // The guide's activities of that day other than this activity type.
            return Q("select * from Activities where iActivityItemId = @iActItemId and iWorkerId = @iWorkerId and iActivityId <> @iActivityId and iStatus = 1 and dtStart >= @dtStart and dtStart < @dtEnd "
                + "and not (iAddsLineId = @iIgnore and (@iIgnoreIndex < 0 or iIndex = @iIgnoreIndex)) and not (iAddsLineId = @iAddsLineId and iIndex = @iIndex) order by dtStart",
                "@iActItemId", iActivityItemId, "@iWorkerId", iWorkerId, "@iActivityId", iActivityId, "@dtStart", D0(dtDate), "@dtEnd", D1(dtDate), "@iIgnore", iIgnore_AddsLineId, "@iIgnoreIndex", iIgnore_Index, "@iAddsLineId", iAddsLineId, "@iIndex", iIndex);
        }

        public override DataSet dsWorkersScheduler_byRange(Int16 iActivityItemId, Int16 iWorkerId, DateTime dtStart, DateTime dtEnd)
        {
            return dsWorkersScheduler(iActivityItemId, iWorkerId, dtStart, dtEnd);
        }

        /// <summary>
        /// The shared start of the activity reads: slots of status 1 only.
        /// </summary>
        private const String sActivities = "select * from Activities where iItemId = @iItemId and iStatus = 1";

        public override DataSet dsActivities_ByAddsLine(Int16 iItemId, Int32 iAddsLineId, Int16 iIndex)
        {
            // A negative iIndex returns every slot of the extra line, with that line's reservation
            // line and an extra id of 0 when the Adds row is missing.
            return Q("select Act.*, A.iReservationLineId, ifnull(A.iExtraId, 0) as iExtraId from Activities Act left join Adds A on A.iItemId = Act.iItemId and A.iLineId = Act.iAddsLineId where Act.iItemId = @iItemId and Act.iAddsLineId = @iAddsLineId and Act.iStatus = 1 and (@iIndex < 0 or Act.iIndex = @iIndex) order by Act.iIndex",
                "@iItemId", iItemId, "@iAddsLineId", iAddsLineId, "@iIndex", iIndex);
        }

        public override DataSet dsActivities(Int16 iItemId, Int32 iAddsLineId, Int16 iIndex)
        {
            // Matches the exact index, whatever the status.
            return Q("select * from Activities where iItemId = @iItemId and iAddsLineId = @iAddsLineId and iIndex = @iIndex", "@iItemId", iItemId, "@iAddsLineId", iAddsLineId, "@iIndex", iIndex);
        }

        public override DataSet dsActivitiesTypes(Int16 iItemId, Int16 iActivityId)
        {
            // An iActivityId of 0 lists all types, sorted by iSort, then description.
            return Keyed(Q("select * from ActivitiesTypes where iItemId = @iItemId and (@iActivityId = 0 or iActivityId = @iActivityId) order by iSort, sDesc", "@iItemId", iItemId, "@iActivityId", iActivityId), "iActivityId", typeof(Int16));
        }

        public override DataSet dsActvTreatTypes(Int16 iItemId, Int64 iTreatId)
        {
            return Keyed(Q("select * from ActvTreatTypes where iItemId = @iItemId and (@iTreatId = 0 or iTreatId = @iTreatId) order by sDesc", "@iItemId", iItemId, "@iTreatId", iTreatId), "iTreatId", typeof(Int64));
        }

        public override DataSet dsCleanTypes(Int16 iItemId)
        {
            return dsCleanTypes(iItemId, 0);
        }

        public override DataSet dsCleanTypes(Int16 iItemId, Int16 iCleanId)
        {
            // A 0 for iCleanId lists every cleaning type of the item.
            return Keyed(Q("select * from CleanTypes where iItemId = @iItemId and (@iCleanId = 0 or iCleanId = @iCleanId) order by iCleanId", "@iItemId", iItemId, "@iCleanId", iCleanId), "iCleanId", typeof(Int16));
        }

        public override DataSet dsRoomReceptionInfo(Int16 iItemId)
        {
            return Keyed(Q("select * from RoomReceptionInfo where iItemId = @iItemId", "@iItemId", iItemId), "iRoomId", typeof(Int16));
        }

        public override DataSet dsRoomReceptionInfo(Int16 iItemId, Int16 iRoomId)
        {
            // The one-room overload reads dsReceptionStatus instead of RoomReceptionInfo.
            return dsReceptionStatus(iItemId, iRoomId);
        }

        public override DataSet dsRoomsCleanTime(Int16 iItemId)
        {
            return dsRoomsCleanTime(iItemId, 0);
        }

        public override DataSet dsRoomsCleanTime(Int16 iItemId, Int32 iLineId)
        {
            // The default cleaning comes from the activity type only for rows with iRefType 1,
            // where iRoomId holds an activity id; other rows get 0.
            return Keyed(Q("select T.*, ifnull(A.iDefaultCleanId, 0) as iDefaultCleanId from RoomsCleanTime T left join ActivitiesTypes A on A.iItemId = T.iItemId and T.iRefType = 1 and A.iActivityId = T.iRoomId "
                + "where T.iItemId = @iItemId and (@iLineId = 0 or T.iLineId = @iLineId)", "@iItemId", iItemId, "@iLineId", iLineId), "iLineId", typeof(Int32));
        }

        public override DataSet dsCleaningsLines(Int16 iItemId)
        {
            // Cleanings with iLineStatus above 0, from today's date on.
            return Keyed(Q("select * from CleaningsLines where iItemId = @iItemId and iLineStatus > 0 and dtDate >= @dtStart order by dtDate", "@iItemId", iItemId, "@dtStart", DateTime.Today), "iLineId", typeof(Int32));
        }

        public override DataSet dsCleaningsLines(Int16 iItemId, DateTime dtDate)
        {
            // The day's cleanings with iLineStatus above 0, ordered by room.
            return Keyed(Q("select * from CleaningsLines where iItemId = @iItemId and iLineStatus > 0 and dtDate >= @dtStart and dtDate < @dtEnd order by iRoomId", "@iItemId", iItemId, "@dtStart", D0(dtDate), "@dtEnd", D1(dtDate)), "iLineId", typeof(Int32));
        }

        public override DataSet dsCleaningsReservations(Int16 iItemId, DateTime Start)
        {
            // The rooms occupied on that day, with what cleaning is scheduled for them.
            return Q("select R.*, CL.iLineId as iCleaningsLines_LineId, CL.iCleanId, CL.iServiceWorker, case when CL.iLineStatus = 2 then 1 else 0 end as bIsClean from Reservations R "
                + "left join CleaningsLines CL on CL.iItemId = R.iItemId and CL.iRefLineId = R.iLineId and CL.iLineStatus > 0 and CL.dtDate >= @dtStart and CL.dtDate < @dtEnd "
                + "where R.iItemId = @iItemId and R.iLineStatus = 1 and R.iStatus = 1 and R.iRoomId > 0 and R.dtStart < @dtEnd and R.dtEnd >= @dtStart1 order by R.iRoomId",
                "@iItemId", iItemId, "@dtStart", D0(Start), "@dtEnd", D1(Start), "@dtStart1", D0(Start).AddDays(-1));
        }

        public override DataSet dsCheckouts(Int16 iItemId, DateTime Date)
        {
            // The lines whose last night is the day before: they check out that day.
            return Q("select * from Reservations where iItemId = @iItemId and iLineStatus = 1 and iStatus = 1 and dtEnd >= @dtStart and dtEnd < @dtEnd order by iRoomId",
                "@iItemId", iItemId, "@dtStart", D0(Date).AddDays(-1), "@dtEnd", D0(Date));
        }

        // Lines with their order's columns; room blocks (negative order ids) have no order.
        private const String sResOrders = "select R.*, ifnull(R.sRemark, '') as sRoomRemark, O.iOTH_HU, O.iStatus as iOrderStatus, O.iClientId as iOrderClientId, 1 as iQty, ifnull(R.iAdults, 0) + ifnull(R.iChilds, 0) as iBeds "
            + "from Reservations R left join Orders O on O.iItemId = R.iItemId and O.iOrderId = R.iOrderId and O.iLineType = R.iLineType ";

        /// <summary>
        /// With bHeadOffice set, the lines of every item whose parent is iItemId are included too;
        /// only line type 0 is read.
        /// </summary>
        public override DataSet dsReservations(bool bHeadOffice, Int16 iItemId, DateTime dtStart, DateTime dtEnd)
        {
            // The lines of the range and those checking out on its first day (last night the day before).
            return Q(sResOrders + "where (R.iItemId = @iItemId or (@bHO = 1 and R.iItemId in (select iItemId from Items where iParentItemId = @iItemId))) and R.iLineType = 0 and R.iLineStatus = 1 and R.iStatus = 1 "
                + "and R.dtStart < @dtEnd and max(R.dtEnd, R.dtStart) >= @dtStart order by R.dtStart", "@iItemId", iItemId, "@bHO", bHeadOffice, "@dtStart", D0(dtStart).AddDays(-1), "@dtEnd", D1(dtEnd));
        }

        /// <summary>
        /// An iItemBranchId of 0 takes all branches, including lines whose sub item row is missing.
        /// </summary>
        public override DataSet dsReservations_2(Int16 iItemId, Int16 iItemBranchId, DateTime dtStart, DateTime dtEnd)
        {
            // Active lines of real reservations with the order's status (cancelled orders count as cancellations).
            return Q("select R.iItemId, R.iOrderId, R.iLineId, R.iSubItemId, R.iRoomId, R.dtStart, R.dtEnd, O.iStatus, ifnull(O.iOTH_HU, 0) as iOTH_HU, 1 as iQty, ifnull(R.iAdults, 0) + ifnull(R.iChilds, 0) as iBeds "
                + "from Reservations R inner join Orders O on O.iItemId = R.iItemId and O.iOrderId = R.iOrderId and O.iLineType = R.iLineType "
                + "left join SubItems S on S.iItemId = R.iItemId and S.iSubItemId = R.iSubItemId "
                + "where R.iItemId = @iItemId and R.iLineType = 0 and R.iLineStatus = 1 and (@iBranch = 0 or S.iItemBranchId = @iBranch) and R.dtStart < @dtEnd and max(R.dtEnd, R.dtStart) >= @dtStart order by R.dtStart",
                "@iItemId", iItemId, "@iBranch", iItemBranchId, "@dtStart", D0(dtStart), "@dtEnd", D1(dtEnd));
        }

        public override DataSet dsReservations_3(bool bHeadOffice, Int16 iItemId, DateTime dtStart, DateTime dtEnd)
        {
            // iResNightPrice counts the line's active night prices, so 0 means the line has none.
            return Q("select R.*, (select count(*) from ResNightPrice N where N.iItemId = R.iItemId and N.iReservationsLineId = R.iLineId and N.bActive = 1) as iResNightPrice "
                + "from Reservations R where (R.iItemId = @iItemId or (@bHO = 1 and R.iItemId in (select iItemId from Items where iParentItemId = @iItemId))) and R.iLineType = 0 and R.iLineStatus = 1 and R.iStatus = 1 "
                + "and R.dtStart < @dtEnd and max(R.dtEnd, R.dtStart) >= @dtStart order by R.dtStart", "@iItemId", iItemId, "@bHO", bHeadOffice, "@dtStart", D0(dtStart), "@dtEnd", D1(dtEnd));
        }

        /// <summary>
        /// The night index is the number of whole days from the line's start date to that day: a
        /// line starting on the 10th has index 2 on the 12th. When no active night has that index,
        /// the line's own persons and board are used.
        /// </summary>
        public override DataSet dsNightPrice(Int16 iItemId, DateTime dtDate)
        {
            // Persons per occupied room that night: the night price of that night, else the line's.
            return Q("select R.iItemId, R.iLineId as iReservationsLineId, R.iRoomId, R.iSubItemId, ifnull(N.iAdults, ifnull(R.iAdults, 0)) as iAdults, ifnull(N.iChilds, ifnull(R.iChilds, 0)) as iChilds, "
                + "ifnull(N.iInfants, ifnull(R.iInfants, 0)) as iInfants, ifnull(N.iBoardBase, R.iBoardBase) as iBoardBase from Reservations R "
                + "left join ResNightPrice N on N.iItemId = R.iItemId and N.iReservationsLineId = R.iLineId and N.bActive = 1 and N.iNightIndex = cast(julianday(@dtStart) - julianday(date(R.dtStart)) as integer) "
                + "where R.iItemId = @iItemId and R.iLineType = 0 and R.iLineStatus = 1 and R.iStatus = 1 and R.dtStart < @dtEnd and max(R.dtEnd, R.dtStart) >= @dtStart",
                "@iItemId", iItemId, "@dtStart", D0(dtDate), "@dtEnd", D1(dtDate));
        }

        /// <summary>
        /// The column list shared by the cleaning reads. It ends with a comma, and each caller adds
        /// its last column (iSubItemId) and the FROM part.
        /// </summary>
        private const String sCleanLines = "select CL.iItemId, CL.iRoomId, CL.dtDate, CL.iCleanId, CL.iRefType, CL.iRefLineId as iReservationsLineId, CL.iLineId as iCleaningsLines_LineId, ifnull(CL.iServiceWorker, 0) as iServiceWorker, "
            + "case when CL.iLineStatus = 2 then 1 else 0 end as bIsClean, ifnull(CL.sRemark, '') as sCleaningRemark, ";

        public override DataSet dsRoomsAutoCleanings(Int16 iItemId, DateTime dtStart, DateTime dtEnd)
        {
            // Automatic room cleanings are those with iRefType 0 and bManualSched 0; the sub item
            // comes from the reservation line, or 0 when there is none.
            return Q(sCleanLines + "ifnull(R.iSubItemId, 0) as iSubItemId from CleaningsLines CL left join Reservations R on R.iItemId = CL.iItemId and R.iLineId = CL.iRefLineId "
                + "where CL.iItemId = @iItemId and CL.iRefType = 0 and CL.bManualSched = 0 and CL.iLineStatus > 0 and CL.dtDate >= @dtStart and CL.dtDate < @dtEnd order by CL.dtDate",
                "@iItemId", iItemId, "@dtStart", D0(dtStart), "@dtEnd", D1(dtEnd));
        }

        /// <summary>
        /// distinct makes one row per activity room and day, even when several slots use that room;
        /// only types with a default cleaning above 0 are included.
        /// </summary>
        public override DataSet dsActvAutoCleanings(Int16 iItemId, DateTime dtStart, DateTime dtEnd)
        {
            // Activity rooms are cleaned by their activity type's default cleaning on each day they are used.
            return Q("select distinct Act.iItemId, A.iDefaultCleanId as iCleanId, Act.iActivityId as iRoomId, Act.iActivityId, date(Act.dtStart) as dtDate, 1 as iRefType, 0 as iSubItemId, "
                + "0 as iCleaningsLines_LineId, 0 as iServiceWorker, 0 as bIsClean from Activities Act inner join ActivitiesTypes A on A.iItemId = Act.iActivityItemId and A.iActivityId = Act.iActivityId "
                + "where Act.iItemId = @iItemId and Act.iStatus = 1 and ifnull(A.iDefaultCleanId, 0) > 0 and Act.dtStart >= @dtStart and Act.dtStart < @dtEnd",
                "@iItemId", iItemId, "@dtStart", D0(dtStart), "@dtEnd", D1(dtEnd));
        }

        public override DataSet dsRoomsManualCleanings(Int16 iItemId, DateTime dtStart, DateTime dtEnd)
        {
            // Manual cleanings of any reference type; the sub item comes from the room name row.
            return Q(sCleanLines + "ifnull(N.iSubItemId, 0) as iSubItemId from CleaningsLines CL left join tblSIRoomsNames N on N.iItemId = CL.iItemId and N.iRoomId = CL.iRoomId "
                + "where CL.iItemId = @iItemId and CL.bManualSched = 1 and CL.iLineStatus > 0 and CL.dtDate >= @dtStart and CL.dtDate < @dtEnd order by CL.dtDate",
                "@iItemId", iItemId, "@dtStart", D0(dtStart), "@dtEnd", D1(dtEnd));
        }

        public override DataSet dsHolidays(Int16 iParentItemId, DateTime dtStart, DateTime dtEnd)
        {
            // Returns the holidays that overlap the range.
            return Q("select * from Holidays where iItemId = @iItemId and dtStart < @dtEnd and dtEnd >= @dtStart order by dtStart", "@iItemId", iParentItemId, "@dtStart", D0(dtStart), "@dtEnd", D1(dtEnd));
        }

        public override DataSet dsHolidays(Int16 iParentItemId, DateTime dtDate)
        {
            // Uses the same day as both start and end.
            return dsHolidays(iParentItemId, dtDate, dtDate);
        }

        public override DataSet dsRoomNames(Int16 iItemId, Int16 iItemBranchId)
        {
            return dsRooms(iItemId, iItemBranchId, 0, 0);
        }

        public override DataSet dstblSIRoomsNames(Int16 iItemId, Int16 iRoomId)
        {
            // A 0 for iRoomId takes all rooms, sorted by iSort, then id.
            return Keyed(Q("select * from tblSIRoomsNames where iItemId = @iItemId and (@iRoomId = 0 or iRoomId = @iRoomId) order by iSort, iRoomId", "@iItemId", iItemId, "@iRoomId", iRoomId), "iRoomId", typeof(Int16));
        }

        public override DataSet dsCleaningRooms(Int16 iItemId, Int16 iItemBranchId)
        {
            // The inner join drops rooms without a sub item row. An iItemBranchId of 0 takes all
            // branches, and rooms with no reception info get NULL mark-clean columns.
            return Q("select N.*, S.sName, I.dtMarkClean, I.iLastAction from tblSIRoomsNames N inner join SubItems S on S.iItemId = N.iItemId and S.iSubItemId = N.iSubItemId "
                + "left join RoomReceptionInfo I on I.iItemId = N.iItemId and I.iRoomId = N.iRoomId where N.iItemId = @iItemId and (@iBranch = 0 or S.iItemBranchId = @iBranch) order by N.iSort, N.iRoomId",
                "@iItemId", iItemId, "@iBranch", iItemBranchId);
        }

        public override DataSet dsReservationsToday(Int16 iItemId, DateTime dtDate)
        {
            // Unlike dsReservations, any line type is read, limited to lines that touch that day
            // and ordered by room.
            return Q(sResOrders + "where R.iItemId = @iItemId and R.iLineStatus = 1 and R.iStatus = 1 and R.dtStart < @dtEnd and max(R.dtEnd, R.dtStart) >= @dtStart order by R.iRoomId",
                "@iItemId", iItemId, "@dtStart", D0(dtDate), "@dtEnd", D1(dtDate));
        }

        public override DataSet dsServiceWorkers(Int16 iItemId, Int32 iWorkerType, Int32 iActive)
        {
            // An iWorkerType of 0 takes all types, and a negative iActive takes both active and
            // inactive workers.
            return Q("select * from ServiceWorkers where iItemId = @iItemId and (@iWorkerType = 0 or iWorkerType = @iWorkerType) and (@iActive < 0 or bActive = @iActive) order by sName",
                "@iItemId", iItemId, "@iWorkerType", iWorkerType, "@iActive", iActive);
        }

        public override DataSet dsServiceWorkers(Int16 iItemId)
        {
            // The Int16 cast picks the worker-id overload below, so this returns all workers keyed
            // by iWorkerId rather than applying the type and active filter.
            return dsServiceWorkers(iItemId, (Int16)0);
        }

        public override DataSet dsServiceWorkers(Int16 iItemId, Int16 iWorkerId)
        {
            return Keyed(Q("select * from ServiceWorkers where iItemId = @iItemId and (@iWorkerId = 0 or iWorkerId = @iWorkerId) order by sName", "@iItemId", iItemId, "@iWorkerId", iWorkerId), "iWorkerId", typeof(Int16));
        }

        public override DataSet dstblRemarks(Int16 iItemId, etblTextRefType_t etblTextRefType, Int32 iRefId)
        {
            return Keyed(Q("select * from tblRemarks where iItemId = @iItemId and iRefType = @iRefType and iRefId = @iRefId", "@iItemId", iItemId, "@iRefType", (Int16)etblTextRefType, "@iRefId", iRefId), "iRefType", typeof(Int16), "iRefId", typeof(Int32));
        }

        public override bool InsUpdtblRemarks(Int16 iItemId, etblTextRefType_t etblTextRefType, Int32 iRefId, String sRemark)
        {
            if (bOnLine)
                return _Service.InsUpdtblRemarks(iItemId, etblTextRefType, iRefId, sRemark);
            // Locally, the remark replaces any row for the same reference by delete then insert;
            // the result is the insert's.
            object[] a = { "@iItemId", iItemId, "@iRefType", (Int16)etblTextRefType, "@iRefId", iRefId, "@s", sRemark, "@dtNow", DateTime.Now };
            X("delete from tblRemarks where iItemId = @iItemId and iRefType = @iRefType and iRefId = @iRefId", a);
            return X("insert into tblRemarks (iItemId, iRefType, iRefId, sRemark, dtRepl) values (@iItemId, @iRefType, @iRefId, @s, @dtNow)", a);
        }

        public override DataSet dstblTexts(Int16 iItemId, etblTextRefType_t etblTextRefType, Int32 iRefId)
        {
            return Q("select * from tblTexts where iItemId = @iItemId and iRefType = @iRefType and iRefId = @iRefId", "@iItemId", iItemId, "@iRefType", (Int16)etblTextRefType, "@iRefId", iRefId);
        }

        public override bool InsUpdtblTexts(Int16 iItemId, etblTextRefType_t etblTextRefType, Int32 iRefId, String sText)
        {
            if (bOnLine)
                return _Service.InsUpdtblTexts(iItemId, etblTextRefType, iRefId, sText);
            // Follows the same replace pattern as the remarks.
            object[] a = { "@iItemId", iItemId, "@iRefType", (Int16)etblTextRefType, "@iRefId", iRefId, "@s", sText, "@dtNow", DateTime.Now };
            X("delete from tblTexts where iItemId = @iItemId and iRefType = @iRefType and iRefId = @iRefId", a);
            return X("insert into tblTexts (iItemId, iRefType, iRefId, sText, dtRepl) values (@iItemId, @iRefType, @iRefId, @s, @dtNow)", a);
        }

        public override DataView MarketingHeader(Int16 iItemId, Int32 iMarketingLineId)
        {
            // Returns the header of one marketing line, found through its iHeaderLineId.
            return V("select H.* from MarketingHeader H inner join MarketingLines L on L.iItemId = H.iItemId and L.iHeaderLineId = H.iLineId where L.iItemId = @iItemId and L.iLineId = @iLineId",
                "@iItemId", iItemId, "@iLineId", iMarketingLineId);
        }

        public override DataSet dsWorkersScheduler(Int16 iItemId, Int32 iLineId)
        {
            return Q("select * from WorkersScheduler where iItemId = @iItemId and iLineId = @iLineId", "@iItemId", iItemId, "@iLineId", iLineId);
        }

        public override DataSet dsWorkersScheduler(Int16 iItemId, Int16 iWorkerId, DateTime dtStart, DateTime dtEnd)
        {
            // Active schedules that overlap the range; an iWorkerId of 0 takes all workers.
            return Q("select * from WorkersScheduler where iItemId = @iItemId and bActive = 1 and (@iWorkerId = 0 or iWorkerId = @iWorkerId) and dtStart < @dtEnd and dtEnd >= @dtStart order by dtStart",
                "@iItemId", iItemId, "@iWorkerId", iWorkerId, "@dtStart", D0(dtStart), "@dtEnd", D1(dtEnd));
        }

        public override Int32 InsUpdWorkersScheduler(BCWorkerSchudelerLine Line)
        {
            if (bOnLine)
                return _Service.InsUpdWorkersScheduler(Line);
            // A line id of 0 or less gets a new id from NextId. The id is returned on success and
            // 0 on failure, while online the server's answer is returned as it is.
            Int32 iLineId = Line.iLineId > 0 ? Line.iLineId : NextId("WorkersScheduler", "iLineId", Line.iItemId);
            object[] a = { "@iItemId", Line.iItemId, "@iLineId", iLineId, "@iWorkerId", Line.iWorkerId, "@dtStart", Line.dtStart, "@dtEnd", Line.dtEnd, "@bActive", Line.bActive, "@dtNow", DateTime.Now };
            // Deleting first makes the insert rewrite an existing line.
            X("delete from WorkersScheduler where iItemId = @iItemId and iLineId = @iLineId", a);
            return X("insert into WorkersScheduler (iItemId, iLineId, iWorkerId, dtStart, dtEnd, bActive, dtRepl) values (@iItemId, @iLineId, @iWorkerId, @dtStart, @dtEnd, @bActive, @dtNow)", a) ? iLineId : 0;
        }

        public override DataSet dsWorkersScheduler(Int16 iItemId, DateTime dtDate)
        {
            // Uses a single day as both ends, for all workers.
            return dsWorkersScheduler(iItemId, (Int16)0, dtDate, dtDate);
        }

        public override DataSet dsWorkersScheduler(Int16 iItemId, DateTime dtStart, DateTime dtEnd)
        {
            return dsWorkersScheduler(iItemId, (Int16)0, dtStart, dtEnd);
        }

        public override DataSet dsActivities(Int16 iItemId)
        {
            // Slots from today's date on, for any worker.
            return Q(sActivities + " and dtStart >= @dtStart order by dtStart", "@iItemId", iItemId, "@dtStart", DateTime.Today);
        }

        public override DataSet dsActivities(Int16 iItemId, DateTime dtDate)
        {
            return dsActivities(iItemId, (Int16)0, dtDate, dtDate);
        }

        public override DataSet dsActivities(Int16 iItemId, Int16 iWorkerId, DateTime dtDate)
        {
            return dsActivities(iItemId, iWorkerId, dtDate, dtDate);
        }

        public override DataSet dsActivities(Int16 iItemId, DateTime dtStart, DateTime dtEnd)
        {
            return dsActivities(iItemId, (Int16)0, dtStart, dtEnd);
        }

        public override DataSet dsActivities(Int16 iItemId, Int16 iWorkerId, DateTime dtStart, DateTime dtEnd)
        {
            // Slots that start within the range; an iWorkerId of 0 takes all workers.
            return Q(sActivities + " and (@iWorkerId = 0 or iWorkerId = @iWorkerId) and dtStart >= @dtStart and dtStart < @dtEnd order by dtStart",
                "@iItemId", iItemId, "@iWorkerId", iWorkerId, "@dtStart", D0(dtStart), "@dtEnd", D1(dtEnd));
        }

        public override DataSet dsMeals_InPrice(Int16 iItemId)
        {
            // Meals included in the price are the active breakfast, lunch and dinner extras whose
            // price is 0 or missing.
            return Q("select * from ItemExtrasPriceList where iItemId = @iItemId and bActive = 1 and iExtraType in (@b, @l, @d) and ifnull(cPrice, 0) = 0 order by iExtraType",
                "@iItemId", iItemId, "@b", (Int16)eExtraType_t.Breakfast, "@l", (Int16)eExtraType_t.Lunch, "@d", (Int16)eExtraType_t.Dinner);
        }

        public override DataSet dsMeals_NotInPrice(Int16 iItemId)
        {
            // Meals not included in the price are those with a price above 0.
            return Q("select * from ItemExtrasPriceList where iItemId = @iItemId and bActive = 1 and iExtraType in (@b, @l, @d) and ifnull(cPrice, 0) > 0 order by iExtraType",
                "@iItemId", iItemId, "@b", (Int16)eExtraType_t.Breakfast, "@l", (Int16)eExtraType_t.Lunch, "@d", (Int16)eExtraType_t.Dinner);
        }

        public override DataSet dsMealsCode(Int16 iItemId)
        {
            // The meal code is the extra type itself, whether the extra is active or not.
            return Q("select iExtraId, iExtraType as iMealCode from ItemExtrasPriceList where iItemId = @iItemId and iExtraType in (@b, @l, @d)",
                "@iItemId", iItemId, "@b", (Int16)eExtraType_t.Breakfast, "@l", (Int16)eExtraType_t.Lunch, "@d", (Int16)eExtraType_t.Dinner);
        }

        public override DataSet dsMealsRpt_Step(Int16 iItemId, eMealsRpt_Fill_t eMealsRpt_Fill, DateTime dtDate, Int32 iOrderId, Int32 iReservationsLineId)
        {
            // The meals report never asks for the next day's breakfast.
            return dsKitchenRpt_Step(iItemId, eMealsRpt_Fill, dtDate, false, iOrderId, iReservationsLineId, "MealsRpt");
        }

        public override DataSet dsKitchenRpt_Step(Int16 iItemId, eMealsRpt_Fill_t eMealsRpt_Fill, DateTime dtDate, bool bBreakFastOfTommorow, Int32 iOrderId, Int32 iReservationsLineId, String sCaller)
        {
            // The meals timed for that day (breakfast of the next day when asked), with the persons and the meal kind.
            DateTime dt = bBreakFastOfTommorow ? dtDate.AddDays(1) : dtDate;
            // The flag moves the whole day read one day ahead, and every meal kind of that day
            // comes back with its iExtraType. A 0 for the order or line id drops that filter, and
            // only active extra lines count.
            return Q("select T.*, A.iOrderId, A.iReservationLineId, A.iExtraId, E.iExtraType, E.sDesc from AddsMealsTiming T inner join Adds A on A.iItemId = T.iItemId and A.iLineId = T.iAddsLineId "
                + "inner join ItemExtrasPriceList E on E.iItemId = A.iItemId and E.iExtraId = A.iExtraId where T.iItemId = @iItemId and A.iLineStatus = 1 and T.dtDate >= @dtStart and T.dtDate < @dtEnd "
                + "and (@iOrderId = 0 or A.iOrderId = @iOrderId) and (@iLineId = 0 or A.iReservationLineId = @iLineId) order by T.dtDate",
                "@iItemId", iItemId, "@dtStart", D0(dt), "@dtEnd", D1(dt), "@iOrderId", iOrderId, "@iLineId", iReservationsLineId);
        }

        public override DataSet dsKitchenRemarks(Int16 iItemId, DateTime dtStart, DateTime dtEnd)
        {
            // Lists each order of status 1 that has a meal remark and overlaps the range. Its end
            // is the latest dtEnd of its active lines, and the client name comes from the parent
            // item's clients.
            return Q("select O.iOrderId, O.iClientId, O.dtStart, R.dtEnd, C.sFullName, M.sRemark from Orders O inner join tblRemarks M on M.iItemId = O.iItemId and M.iRefId = O.iOrderId and M.iRefType = @iRefType "
                + "inner join (select iItemId, iOrderId, max(dtEnd) as dtEnd from Reservations where iLineStatus = 1 group by iItemId, iOrderId) R on R.iItemId = O.iItemId and R.iOrderId = O.iOrderId "
                + "left join Clients C on C.iClientId = O.iClientId and C.iItemId = @iParentItemId where O.iItemId = @iItemId and O.iStatus = 1 and O.dtStart < @dtEnd and R.dtEnd >= @dtStart",
                "@iItemId", iItemId, "@iParentItemId", Item(iItemId).iParentItemId == 0 ? iItemId : Item(iItemId).iParentItemId, "@iRefType", (Int16)etblTextRefType_t.MealRemark, "@dtStart", D0(dtStart), "@dtEnd", D1(dtEnd));
        }

        /// <summary>
        /// Returns 1 when the slot was written locally and 0 when its insert failed; online, it
        /// returns the server's answer.
        /// </summary>
        public override Int32 InsUpdActivity(Int16 iItemId, Int32 iAddsLineId, Int16 iIndex, Int16 iActivityItemId, Int16 iActivityId, DateTime dtStart, DateTime dtEnd, Int16 iQty, Int64 iTreatId, Int16 iWorkerId, String sRemark, String sGuestName, Byte iGender)
        {
            // A slot of no length, quantity or activity is kept cancelled (iStatus 0).
            Int16 iStatus = (Int16)(dtStart == dtEnd || iQty == 0 || iActivityId == 0 ? 0 : 1);
            if (bOnLine)
                return _Service.InsUpdActivity(iItemId, iAddsLineId, iIndex, iActivityItemId, iActivityId, dtStart, dtEnd, iQty, iStatus, iTreatId, iWorkerId, sRemark);
            // Index -1 starts the extra's activities anew: the old ones are cancelled and this one is index 0.
            object[] a = { "@iItemId", iItemId, "@iAddsLineId", iAddsLineId, "@iIndex", (Int16)Math.Max(iIndex, (short)0), "@iActItemId", iActivityItemId, "@iActivityId", iActivityId, "@dtStart", dtStart, "@dtEnd", dtEnd,
                "@iQty", iQty, "@iTreatId", iTreatId, "@iWorkerId", iWorkerId, "@sRemark", sRemark ?? "", "@sGuestName", sGuestName ?? "", "@iGender", (Int16)iGender, "@dtNow", DateTime.Now,
                "@iStatus", iStatus, "@dtValue", dtStart.Date };
            if (iIndex == -1)
                X("update Activities set iStatus = 0, dtRepl = @dtNow where iItemId = @iItemId and iAddsLineId = @iAddsLineId", a);
            // The slot at iIndex (0 when iIndex is -1) is replaced by delete then insert, with the
            // status set above and iRoomStatus 0. With -1, all older slots get status 0 and a new
            // slot 0 is written.
            X("delete from Activities where iItemId = @iItemId and iAddsLineId = @iAddsLineId and iIndex = @iIndex", a);
            if (!X("insert into Activities (iItemId, iAddsLineId, iIndex, iActivityItemId, iActivityId, dtStart, dtEnd, iQty, iTreatId, iWorkerId, sRemark, sGuestName, iGender, iStatus, iRoomStatus, dtRepl) "
                + "values (@iItemId, @iAddsLineId, @iIndex, @iActItemId, @iActivityId, @dtStart, @dtEnd, @iQty, @iTreatId, @iWorkerId, @sRemark, @sGuestName, @iGender, @iStatus, 0, @dtNow)", a))
                return 0;
            // The extra's date is its (last written) activity's day.
            X("update Adds set dtValue = @dtValue, dtRepl = @dtNow, bForceOffLine = 1 where iItemId = @iItemId and iLineId = @iAddsLineId", a);
            // The result does not depend on the Adds update.
            return 1;
        }

        public override bool UpdActivity_RoomStatus(Int16 iItemId, Int32 iAddsLineId, Int16 iIndex, Int16 iRoomStatus)
        {
            if (bOnLine)
                return _Service.UpdActivity_RoomStatus(iItemId, iAddsLineId, iIndex, iRoomStatus);
            // Changes only the room status of one slot.
            return X("update Activities set iRoomStatus = @iRoomStatus, dtRepl = @dtNow where iItemId = @iItemId and iAddsLineId = @iAddsLineId and iIndex = @iIndex",
                "@iRoomStatus", iRoomStatus, "@dtNow", DateTime.Now, "@iItemId", iItemId, "@iAddsLineId", iAddsLineId, "@iIndex", iIndex);
        }

        public override bool InsUpdAddsMealsTiming(BCMealTimingLine MealTimingLine, Int32 iIndexOnList)
        {
            if (bOnLine)
                return _Service.InsUpdAddsMealsTiming(MealTimingLine, iIndexOnList);
            object[] a = { "@iItemId", MealTimingLine.iItemId, "@iAddsLineId", MealTimingLine.iAddsLineId, "@dtDate", MealTimingLine.dtDate, "@iAdults", MealTimingLine.iAdults, "@iChilds", MealTimingLine.iChilds,
                "@iSeat", MealTimingLine.iSeat, "@iExtraType", (Int16)MealTimingLine.eExtraType, "@dtNow", DateTime.Now };
            // The first line of the list replaces the timing of the extra; the next ones are added to it.
            if (iIndexOnList == 0)
                X("delete from AddsMealsTiming where iItemId = @iItemId and iAddsLineId = @iAddsLineId", a);
            // A new list must start with iIndexOnList 0: sending three days as 0, 1 and 2 leaves
            // exactly those three rows, while a list that starts at 1 adds to the old timing.
            return X("insert into AddsMealsTiming (iItemId, iAddsLineId, dtDate, iAdults, iChilds, iSeat, iExtraType, dtRepl) values (@iItemId, @iAddsLineId, @dtDate, @iAdults, @iChilds, @iSeat, @iExtraType, @dtNow)", a);
        }

        public override DataSet dsAddsMealsTiming_PlusExtraType(Int16 iItemId, DateTime dtStart, DateTime dtEnd)
        {
            // Only active extra lines are read; the inner join to the price list drops extras that
            // have no price list row.
            return Q("select T.*, E.iExtraType, A.iReservationLineId as iReservationsLineId from AddsMealsTiming T inner join Adds A on A.iItemId = T.iItemId and A.iLineId = T.iAddsLineId "
                + "inner join ItemExtrasPriceList E on E.iItemId = A.iItemId and E.iExtraId = A.iExtraId where T.iItemId = @iItemId and A.iLineStatus = 1 and T.dtDate >= @dtStart and T.dtDate < @dtEnd order by T.dtDate",
                "@iItemId", iItemId, "@dtStart", D0(dtStart), "@dtEnd", D1(dtEnd));
        }

        /// <summary>
        /// The left join keeps extras that are missing from the price list, giving them an
        /// iExtraType of 0.
        /// </summary>
        private const String sMealsTiming = "select T.*, A.iExtraId, A.iOrderId, A.iLineType, A.iResLineId, A.iReservationLineId as iReservationsLineId, A.iLineStatus, A.iStatus, A.sRemark, ifnull(E.iExtraType, 0) as iExtraType "
            + "from AddsMealsTiming T inner join Adds A on A.iItemId = T.iItemId and A.iLineId = T.iAddsLineId left join ItemExtrasPriceList E on E.iItemId = A.iItemId and E.iExtraId = A.iExtraId where T.iItemId = @iItemId";

        public override DataSet dsAddsMealsTiming(Int16 iItemId, DateTime dtStart, DateTime dtEnd)
        {
            return Keyed(Q(sMealsTiming + " and T.dtDate >= @dtStart and T.dtDate < @dtEnd order by T.dtDate", "@iItemId", iItemId, "@dtStart", D0(dtStart), "@dtEnd", D1(dtEnd)), "iAddsLineId", typeof(Int32), "dtDate", typeof(DateTime));
        }

        public override DataSet dsAddsMealsTiming(Int16 iItemId, Int32 iAddsLineId)
        {
            return Keyed(Q(sMealsTiming + " and T.iAddsLineId = @iAddsLineId order by T.dtDate", "@iItemId", iItemId, "@iAddsLineId", iAddsLineId), "iAddsLineId", typeof(Int32), "dtDate", typeof(DateTime));
        }

        public override DataSet dsSales(Int16 iItemId)
        {
            return Q("select * from Sales where iItemId = @iItemId order by sDesc", "@iItemId", iItemId);
        }

        public override DataSet dsOpeningCredits(Int16 iItemId, Int32 iClientId, Int32 iOrderId)
        {
            // A 0 for the client or the order takes all of them.
            return Q("select * from ClientOpeningCredits where iItemId = @iItemId and (@iClientId = 0 or iClientId = @iClientId) and (@iOrderId = 0 or iOrderId = @iOrderId)",
                "@iItemId", iItemId, "@iClientId", iClientId, "@iOrderId", iOrderId);
        }

        public override DataSet dsMealsPlan(Int16 iItemId, Int32 iReservationsLineId)
        {
            // Active plan lines only, keyed by line and index, as InsUpdMealsPlan writes them.
            return Keyed(Q("select * from MealsPlan where iItemId = @iItemId and iReservationsLineId = @iLineId and bActive = 1 order by iIndex", "@iItemId", iItemId, "@iLineId", iReservationsLineId), "iReservationsLineId", typeof(Int32), "iIndex", typeof(Int16));
        }
    }
}
