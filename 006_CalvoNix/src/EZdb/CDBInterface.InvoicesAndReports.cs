/*
 * Answers invoice, debit, coupon, income and order reports, lockers, room moves and cleaning
 * schedules from the local database by building SQL text with named parameters. Many write methods
 * send the work to the central server (_Service) instead whenever bOnLine is set. Many queries
 * share constant SQL fragments (sDebitsOrders, sIHL, sIHT, sIH, sIHRpt, sCouponRpt, sIncomeOrder)
 * that calls extend with their own conditions, and small builders (DebitsArgs, RptArgs,
 * IncomeArgs) return the matching alternating name/value argument lists, so a fragment and its
 * builder must change together. Offline writes mostly replace a row by deleting and inserting it
 * under the same key, or update it in place, stamping dtRepl with the current time. Work that
 * exists only on the server either throws through PriceServer or returns 0 when no server was
 * given.
 */
using System;
using System.Collections.Generic;
using System.Data;

using EldeTro;

namespace EZdb
{
    /// <summary>
    /// CDBInterface: the members of BCDBInterface.cs from dsItemPrice to the end.
    /// </summary>
    public partial class CDBInterface
    {
        /// <summary>
        /// Rows of ItemPrice for one item, sorted by room type and then by start. An iLineId of -1
        /// returns every line of the item; any other value returns only that line. The result goes
        /// to Keyed with the iLineId column and its Int32 type.
        /// </summary>
        public override DataSet dsItemPrice(Int16 iItemId, Int32 iLineId)
        {
            return Keyed(Q("select * from ItemPrice where iItemId = @iItemId and (@iLineId = -1 or iLineId = @iLineId) order by iSubItemId, dtStart", "@iItemId", iItemId, "@iLineId", iLineId), "iLineId", typeof(Int32));
        }

        /// <summary>The internet price of a room type and the agency channels search are answered by the central server.</summary>
        private CWebService PriceServer
        {
            // Returns _Service when one was given. With none, the getter throws an EzException
            // instead of returning null, so its callers fail with that message rather than on a
            // null reference.
            get
            {
                if (_Service == null)
                    throw new EzException("CDBInterface: this asks the central server, and none was given");
                return _Service;
            }
        }

        /// <summary>
        /// Reduces the full response of GetSIInternetPrice_2 to its total and its error text; the
        /// per-night prices are dropped.
        /// </summary>
        public override Tuple<Decimal, String> GetSIInternetPrice(Int32 iItemId, Int32 iSubItemId, Int16 iAdults, Int16 iChilds, Int16 iInfants, Int16 iBoardBase, DateTime dtStart, Int32 iNights, Int16 iCurrency)
        {
            RalteRia.Data.Response.wsSIPrice_Response r = GetSIInternetPrice_2(iItemId, iSubItemId, iAdults, iChilds, iInfants, iBoardBase, dtStart, iNights, iCurrency);
            return new Tuple<Decimal, String>(r.cPrice, r.sErrDesc);
        }

        public override RalteRia.Data.Response.wsSIPrice_Response GetSIInternetPrice_2(Int32 iItemId, Int32 iSubItemId, Int16 iAdults, Int16 iChilds, Int16 iInfants, Int16 iBoardBase, DateTime dtStart, Int32 iNights, Int16 iCurrency)
        {
            // acDayPrice is sized to iNights before the call because the server fills it through
            // ref. A 3-night stay gives three slots, one per night.
            RalteRia.Data.Response.wsSIPrice_Response r = new RalteRia.Data.Response.wsSIPrice_Response { acDayPrice = new Decimal[iNights] };
            // iItemId and iNights are narrowed to Int16 for the server call; cPrice and sErrDesc
            // are written straight into the response's own fields.
            PriceServer.GetSIInternetPrice((Int16)iItemId, iSubItemId, iAdults, iChilds, iInfants, iBoardBase, dtStart, (Int16)iNights, iCurrency, out r.cPrice, out r.sErrDesc, ref r.acDayPrice);
            // The server returns a single total, so cFullPrice is set to that same value.
            r.cFullPrice = r.cPrice;
            return r;
        }

        public override DataSet dsRoomMaintenance(Int16 iItemId, DateTime dtDate)
        {
            // Maintenance of rooms that are not deleted (a null bDeleted counts as not deleted)
            // whose period overlaps the given day: it starts before @dtEnd and ends on or after
            // @dtStart.
            return Q("select * from RoomMaintenance where iItemId = @iItemId and ifnull(bDeleted, 0) = 0 and dtStart < @dtEnd and dtEnd >= @dtStart order by iRoomId",
                "@iItemId", iItemId, "@dtStart", D0(dtDate), "@dtEnd", D1(dtDate));
        }

        #region orders debits report

        // An order is in the report when its stay starts in the range (pay on check-in) or ends in it.
        private const String sDebitsOrders = " and O.iStatus = 1 and (@iOrderId = 0 or O.iOrderId = @iOrderId) and ifnull(O.bMonthly, 0) = @bMonthly "
            + "and ((@bPayOnCheckIn = 1 and O.dtStart >= @dtStart and O.dtStart < @dtEnd) or (@bPayOnCheckIn = 0 and exists (select 1 from Reservations R2 where R2.iItemId = O.iItemId and R2.iOrderId = O.iOrderId "
            + "and R2.iLineType = O.iLineType and R2.iLineStatus = 1 group by R2.iOrderId having max(R2.dtEnd) >= @dtStart1 and max(R2.dtEnd) < @dtEnd1)))";

        private object[] DebitsArgs(bool bMonthly, Int16 iItemId, DateTime dtStart, DateTime dtEnd, bool bPayOnCheckIn, Int32 iOrderId)
        {
            return new object[] { "@iItemId", iItemId, "@bMonthly", bMonthly, "@bPayOnCheckIn", bPayOnCheckIn, "@iOrderId", iOrderId, "@dtStart", D0(dtStart), "@dtEnd", D1(dtEnd),
                "@dtStart1", D0(dtStart).AddDays(-1), "@dtEnd1", D1(dtEnd).AddDays(-1) };
        }

        public override DataSet dsRptOrdersDebits_Res(bool bMonthly, Int16 iItemId, DateTime dtStart, DateTime dtEnd, bool bPayOnCheckIn, Int32 iOrderId)
        {
            // One row per active order of the item (iLineType 0), with the total of its active
            // reservation lines less the order's percent discount. Lines of 600 and 400 with
            // cDiscount 10 give 1000 × 0.9 = 900. cDiscount is in the group by because it is used
            // outside the sum.
            return Q("select O.iItemId, O.iOrderId, O.iClientId, O.iPayClientId, O.iCurrency, O.bPriceWithNoVat, O.dtStart, ifnull(sum(R.cPrice), 0) * (1 - ifnull(O.cDiscount, 0) / 100) as cAmount "
                + "from Orders O inner join Reservations R on R.iItemId = O.iItemId and R.iOrderId = O.iOrderId and R.iLineType = O.iLineType and R.iLineStatus = 1 where O.iItemId = @iItemId and O.iLineType = 0" + sDebitsOrders
                + " group by O.iItemId, O.iOrderId, O.iClientId, O.iPayClientId, O.iCurrency, O.bPriceWithNoVat, O.dtStart, O.cDiscount", DebitsArgs(bMonthly, iItemId, dtStart, dtEnd, bPayOnCheckIn, iOrderId));
        }

        public override DataSet dsRptOrdersDebits_Adds(bool bMonthly, Int16 iItemId, DateTime dtStart, DateTime dtEnd, bool bPayOnCheckIn, Int32 iOrderId)
        {
            // Same orders and filters as dsRptOrdersDebits_Res, but the sum is over the order's
            // active extras lines (cAdds), with no discount factor in the expression.
            return Q("select O.iItemId, O.iOrderId, O.iClientId, O.iPayClientId, O.iCurrency, O.bPriceWithNoVat, O.dtStart, ifnull(sum(A.cAdds), 0) as cAmount "
                + "from Orders O inner join Adds A on A.iItemId = O.iItemId and A.iOrderId = O.iOrderId and A.iLineType = O.iLineType and A.iLineStatus = 1 where O.iItemId = @iItemId and O.iLineType = 0" + sDebitsOrders
                + " group by O.iItemId, O.iOrderId, O.iClientId, O.iPayClientId, O.iCurrency, O.bPriceWithNoVat, O.dtStart", DebitsArgs(bMonthly, iItemId, dtStart, dtEnd, bPayOnCheckIn, iOrderId));
        }

        /// <summary>
        /// Shared start of the invoice-line queries of the debits report. cAmountIncVat adds VAT
        /// only to invoices whose prices were entered without it: a line of 100 with cVat 17 and
        /// bPriceWithNoVat 1 gives 117, while any other invoice keeps the amount as it is. A null
        /// cVat counts as 0.
        /// </summary>
        private const String sInvLines = "select IH.iResItemId, IH.iOrderId, IH.iInvoiceInternalKey, IL.iRefType, IL.iRefId, IL.cAmount, IL.cAmount * (case when IH.bPriceWithNoVat = 1 then 1 + ifnull(IH.cVat, 0) / 100 else 1 end) as cAmountIncVat "
            + "from InvoiceHeader IH inner join InvoiceLines IL on IL.iItemId = IH.iItemId and IL.iInvoiceInternalKey = IH.iInvoiceInternalKey ";

        /// <summary>
        /// Active invoices (bStatus 1) of the report's orders, linked through the invoice's
        /// iResItemId and iOrderId, while sDebitsOrders still filters those orders by status,
        /// monthly flag and dates. With bRecieptsOnly, the receipt type's number is written into
        /// the SQL text, so only receipts come back.
        /// </summary>
        public override DataSet dsRptOrdersDebits_Inv(bool bMonthly, bool bRecieptsOnly, Int16 iItemId, DateTime dtStart, DateTime dtEnd, bool bPayOnCheckIn, Int32 iOrderId)
        {
            object[] a = DebitsArgs(bMonthly, iItemId, dtStart, dtEnd, bPayOnCheckIn, iOrderId);
            return Q(sInvLines + "inner join Orders O on O.iItemId = IH.iResItemId and O.iOrderId = IH.iOrderId and O.iLineType = 0 where IH.iResItemId = @iItemId and IH.bStatus = 1 "
                + (bRecieptsOnly ? "and IH.iInvoiceType = " + (Int16)eInvoiceType_t.Reciept + " " : "") + sDebitsOrders, a);
        }

        /// <summary>
        /// Unlike dsRptOrdersDebits_Inv, the invoice's own iItemId must differ from the order's
        /// item, and the monthly flag is fixed to false.
        /// </summary>
        public override DataSet dsRptOrdersDebits_InvMerakez(Int16 iItemId, DateTime dtStart, DateTime dtEnd, bool bPayOnCheckIn, Int32 iOrderId)
        {
            // Invoices issued by the head office (another item) for this item's orders.
            return Q(sInvLines + "inner join Orders O on O.iItemId = IH.iResItemId and O.iOrderId = IH.iOrderId and O.iLineType = 0 where IH.iResItemId = @iItemId and IH.iItemId <> @iItemId and IH.bStatus = 1 " + sDebitsOrders,
                DebitsArgs(false, iItemId, dtStart, dtEnd, bPayOnCheckIn, iOrderId));
        }

        /// <summary>
        /// The lines of one invoice issued by item iItemId for item iResItemId. An iOrderId of 0
        /// returns them whatever order they name. No date or status filter is applied.
        /// </summary>
        public override DataSet dsRptOrdersDebits_OneInvMerakez(Int16 iItemId, Int16 iResItemId, Int32 iInvoiceInternalKey, Int32 iOrderId)
        {
            return Q(sInvLines + "where IH.iItemId = @iItemId and IH.iResItemId = @iResItemId and IH.iInvoiceInternalKey = @iKey and (@iOrderId = 0 or IH.iOrderId = @iOrderId)",
                "@iItemId", iItemId, "@iResItemId", iResItemId, "@iKey", iInvoiceInternalKey, "@iOrderId", iOrderId);
        }

        public override DataSet dsRptOrdersDebits_Coupons(Int16 iItemId, DateTime dtStart, DateTime dtEnd, bool bPayOnCheckIn, Int32 iOrderId)
        {
            // Returns only the room coupons (Item1) of dsRptOrdersDebits_Coupons_2; the extras set
            // is built there and dropped here.
            return dsRptOrdersDebits_Coupons_2(iItemId, dtStart, dtEnd, bPayOnCheckIn, iOrderId).Item1;
        }

        public override Tuple<DataSet, DataSet> dsRptOrdersDebits_Coupons_2(Int16 iItemId, DateTime dtStart, DateTime dtEnd, bool bPayOnCheckIn, Int32 iOrderId)
        {
            // The coupons paying for rooms, and those paying for extras, of the orders of the report.
            object[] a = DebitsArgs(false, iItemId, dtStart, dtEnd, bPayOnCheckIn, iOrderId);
            // Room lines paid by coupon, with their coupon line of ResLinesLines (iLineType 1)
            // left-joined. A room without such a line still comes back, with its coupon id and
            // received flag read as 0.
            DataSet dsRooms = Q("select R.iOrderId, R.iLineId, R.bCoupon, ifnull(RLL.bCouponRecieved, 0) as bCouponRecieved, ifnull(RLL.iCouponId, 0) as iCouponId, R.cPrice as cAmount from Reservations R inner join Orders O on O.iItemId = R.iItemId and O.iOrderId = R.iOrderId and O.iLineType = R.iLineType "
                + "left join ResLinesLines RLL on RLL.iItemId = R.iItemId and RLL.iReservationLineId = R.iLineId and RLL.iLineType = 1 where R.iItemId = @iItemId and R.iLineStatus = 1 and R.bCoupon = 1 and O.iLineType = 0" + sDebitsOrders, a);
            // Extras carry their coupon fields on the Adds row itself, so no extra join is needed.
            // cAdds is renamed cAmount, giving both sets the same amount column name.
            DataSet dsAdds = Q("select A.iOrderId, A.iLineId, A.bCoupon, ifnull(A.bCouponRecieved, 0) as bCouponRecieved, ifnull(A.iCouponId, 0) as iCouponId, A.cAdds as cAmount from Adds A inner join Orders O on O.iItemId = A.iItemId and O.iOrderId = A.iOrderId and O.iLineType = A.iLineType "
                + "where A.iItemId = @iItemId and A.iLineStatus = 1 and A.bCoupon = 1 and O.iLineType = 0" + sDebitsOrders, a);
            return new Tuple<DataSet, DataSet>(dsRooms, dsAdds);
        }

        public override DataSet dsRptOrdersDebits_OpeningCredits(bool bRecieptsOnly, Int16 iItemId, DateTime dtStart, DateTime dtEnd, bool bPayOnCheckIn, Int32 iOrderId)
        {
            // With bRecieptsOnly, only the receipt part of an opening credit counts. Otherwise the
            // invoice and receipt parts are added, with nulls as 0, so 200 invoiced and 300
            // received give 500. iCouponId and bCoupon come back as constant 0 columns.
            return Q("select C.iOrderId, C.iClientId, " + (bRecieptsOnly ? "ifnull(C.cReciept, 0)" : "ifnull(C.cInvoice, 0) + ifnull(C.cReciept, 0)") + " as cAmount, 0 as iCouponId, 0 as bCoupon "
                + "from ClientOpeningCredits C inner join Orders O on O.iItemId = C.iItemId and O.iOrderId = C.iOrderId and O.iLineType = 0 where C.iItemId = @iItemId" + sDebitsOrders,
                DebitsArgs(false, iItemId, dtStart, dtEnd, bPayOnCheckIn, iOrderId));
        }

        public override DataSet dsRptOrdersDebits_CouponCompany(Int16 iItemId, DateTime dtStart, DateTime dtEnd)
        {
            // Coupon-paid room lines that overlap the range, read without any order-status filter.
            // max(R.dtEnd, R.dtStart) takes the later of the two dates as the line's end in the
            // overlap test.
            return Q("select R.iItemId, R.iOrderId, RLL.iCouponId, R.dtStart, R.dtEnd, R.cPrice from Reservations R inner join ResLinesLines RLL on RLL.iItemId = R.iItemId and RLL.iReservationLineId = R.iLineId and RLL.iLineType = 1 "
                + "where R.iItemId = @iItemId and R.iLineStatus = 1 and R.bCoupon = 1 and R.dtStart < @dtEnd and max(R.dtEnd, R.dtStart) >= @dtStart order by R.dtStart",
                "@iItemId", iItemId, "@dtStart", D0(dtStart), "@dtEnd", D1(dtEnd));
        }

        #endregion orders debits report

        /// <summary>
        /// Passes the single-value query to S and turns a null or DBNull answer into an empty
        /// string, so the name lookups below never return null.
        /// </summary>
        private String NameOf(String sql, params object[] a)
        {
            object o = S(sql, a);
            return o == null || o is DBNull ? "" : o.ToString();
        }

        public override String ItemName(Int16 iItemId, eLang_t eLang)
        {
            // The item's name in the given language from ItemsLang. It falls back to Items.sName
            // when that language has no row or a null name.
            return NameOf("select ifnull(L.sName, I.sName) from Items I left join ItemsLang L on L.iItemId = I.iItemId and L.iLang = @iLang where I.iItemId = @iItemId", "@iItemId", iItemId, "@iLang", (Int16)eLang);
        }

        public override String ItemBranchName(Int16 iItemId, Int16 iItemBranchId, eLang_t eLang)
        {
            // Only language 1 has its own column: sItemName_1 is used when it is neither null nor
            // empty. Any other language, or an empty sItemName_1, gives sName.
            return NameOf("select case when @iLang = 1 and ifnull(sItemName_1, '') <> '' then sItemName_1 else sName end from ItemBranches where iItemId = @iItemId and iItemBranchId = @iBranch",
                "@iItemId", iItemId, "@iBranch", iItemBranchId, "@iLang", (Int16)eLang);
        }

        public override String ItemBranchCityName(Int16 iItemId, Int16 iItemBranchId, eLang_t eLang)
        {
            // The branch's sCityName, or an empty string when the branch has no row or the value
            // is null.
            return NameOf("select sCityName from ItemBranches where iItemId = @iItemId and iItemBranchId = @iBranch", "@iItemId", iItemId, "@iBranch", iItemBranchId);
        }

        public override DataSet dsUnPaidOrders(Int16 iItemId, Int32 iClientId, DateTime dtMinInvoiceCreated)
        {
            // Active, unpaid orders of the client (a null bPaid counts as unpaid), at the item
            // itself or at any item whose iParentItemId is this item. Only orders starting on or
            // after dtMinInvoiceCreated are taken, earliest first.
            return Q("select O.* from Orders O where O.iClientId = @iClientId and O.iStatus = 1 and ifnull(O.bPaid, 0) = 0 and O.iLineType = 0 and O.iItemId in (select iItemId from Items where iItemId = @iItemId or iParentItemId = @iItemId) "
                + "and O.dtStart >= @dtMin order by O.dtStart", "@iItemId", iItemId, "@iClientId", iClientId, "@dtMin", dtMinInvoiceCreated);
        }

        public override bool InsUpd_CashRegisterHistory(Int16 iResItemId, int iLineId, Int16 iCashRegisterNo, Int16 iActionType, Int32 iUpdateBy, DateTime dtCreated, String sValue)
        {
            // Online, the server does the write and any answer above 0 counts as done; offline,
            // the row is written locally below.
            if (bOnLine)
                return _Service.InsUpd_CashRegisterHistory(iResItemId, iLineId, iCashRegisterNo, iActionType, iUpdateBy, dtCreated, sValue) > 0;
            // A line id of 0 or below means a new entry, and NextId supplies the id used for it in
            // CashRegisterHistory.
            if (iLineId <= 0)
                iLineId = NextId("CashRegisterHistory", "iLineId", iResItemId);
            object[] a = { "@iItemId", iResItemId, "@iLineId", iLineId, "@iNo", iCashRegisterNo, "@iActionType", iActionType, "@iUpdateBy", iUpdateBy, "@dtCreated", dtCreated, "@sValue", sValue, "@dtNow", DateTime.Now };
            // Deleting before inserting makes the write a replace: two calls with the same iLineId
            // leave one row holding the last values.
            X("delete from CashRegisterHistory where iItemId = @iItemId and iLineId = @iLineId", a);
            return X("insert into CashRegisterHistory (iItemId, iLineId, iCashRegisterNo, iActionType, iUpdateBy, dtCreated, sValue, dtRepl) values (@iItemId, @iLineId, @iNo, @iActionType, @iUpdateBy, @dtCreated, @sValue, @dtNow)", a);
        }

        public override DataSet dsRegActions(Int16 iItemId, Int16 iCashRegNo, int iActionType)
        {
            // Actions of one type on one cash register, newest first.
            return Q("select * from CashRegisterHistory where iItemId = @iItemId and iCashRegisterNo = @iNo and iActionType = @iActionType order by dtCreated desc", "@iItemId", iItemId, "@iNo", iCashRegNo, "@iActionType", iActionType);
        }

        public override DataSet dsRegAction(Int16 iItemId, int iLineId)
        {
            // One action by its line id, whatever its register or type.
            return Q("select * from CashRegisterHistory where iItemId = @iItemId and iLineId = @iLineId", "@iItemId", iItemId, "@iLineId", iLineId);
        }

        public override DataSet dsRegActions(Int16 iItemId, Int16 iCashRegNo)
        {
            // Every action of the register, of any type, newest first.
            return Q("select * from CashRegisterHistory where iItemId = @iItemId and iCashRegisterNo = @iNo order by dtCreated desc", "@iItemId", iItemId, "@iNo", iCashRegNo);
        }

        public override RalteRia.Data.Response.wsSearchHorels_Response AgencyChannels_SearchHotels(RalteRia.Data.Request.wsSearchHorels_Request Request)
        {
            // Only the central server answers this; without one, PriceServer throws.
            return PriceServer.AgencyChannels_SearchHotels(Request);
        }

        /// <summary>
        /// iFree subtracts from the room type's iQty the number of distinct active lines (line and
        /// order status 1) that overlap the stay at all. With iQty 10 and three lines each touching
        /// any night of the stay, iFree is 7. The stay runs from dtStart to dtStart plus iNights,
        /// tested against the later of each line's dtEnd and dtStart. A branch of 0 takes every
        /// branch, while hidden room types and types with no rooms are left out.
        /// </summary>
        public override DataSet ResEngine(Int16 iItemId, Int16 iItemBranchId, String sAction, DateTime dtStart, Int16 iNights, Int16 iCurrency)
        {
            // The room types offered on line with how many rooms are free on every night of the stay.
            return Q("select S.*, S.iSubItemId as iPriceSubItemId, S.iMaxPersons as iDisplayMaxPersons, S.iStandardPersons as iAdultsIncInPrice, "
                + "S.iQty - (select count(distinct R.iLineId) from Reservations R where R.iItemId = S.iItemId and R.iSubItemId = S.iSubItemId and R.iLineStatus = 1 and R.iStatus = 1 and R.dtStart < @dtEnd and max(R.dtEnd, R.dtStart) >= @dtStart) as iFree "
                + "from SubItems S where S.iItemId = @iItemId and ifnull(S.bHide, 0) = 0 and S.iQty > 0 and (@iBranch = 0 or S.iItemBranchId = @iBranch) order by S.iSort",
                "@iItemId", iItemId, "@iBranch", iItemBranchId, "@dtStart", D0(dtStart), "@dtEnd", D0(dtStart).AddDays(iNights));
        }

        public override DataSet dsIIExt(Int16 iItemId, Int16 iItemBranchId)
        {
            // The item's own Items row.
            return Q("select * from Items where iItemId = @iItemId", "@iItemId", iItemId);
        }

        #region invoices

        /// <summary>
        /// Invoice tables have a twin named with a tmp prefix: InvoiceTender becomes
        /// tmpInvoiceTender when bTemp is true.
        /// </summary>
        private static String InvTbl(String sTbl, bool bTemp) { return bTemp ? "tmp" + sTbl : sTbl; }

        public override DataSet dsInvoiceTender(Int16 iItemId, Int32 iInvoiceInternalKey)
        {
            // Reads the saved tender table, not the tmp one.
            return dsInvoiceTender(iItemId, iInvoiceInternalKey, false);
        }

        public override DataSet dsInvoiceTender(Int16 iItemId, Int32 iInvoiceInternalKey, bool bTempInvoice)
        {
            // Tender lines of one invoice in line order, taken from the tmp table when
            // bTempInvoice is set.
            return Q("select * from " + InvTbl("InvoiceTender", bTempInvoice) + " where iItemId = @iItemId and iInvoiceInternalKey = @iKey order by iLineId", "@iItemId", iItemId, "@iKey", iInvoiceInternalKey);
        }

        private const String sIHL = "select IL.iCurrency, IL.cExchangeRate, IL.cVat, IL.cDiscount, IH.*, IL.iLineId, IL.iRefType, IL.iRefId, IL.iRefId2, IL.iRefRoomId, IL.iItemInternalKey, IL.iQty, IL.cUnitPrice, IL.cDiscount as IL_cDiscount, IL.sDesc as sLineDesc, IL.cAmount as IL_cAmount, IH.cAmount as IH_cAmount, IL.cLineAmount, IL.cLineAmount_NoVat, IL.iBaseDocType, IL.iBaseDocId, "
            + "IL.iResItemId as IL_iResItemId, R.iSubItemId, R.iRoomId, R.iLineId as iReservationLineId "
            + "from InvoiceHeader IH inner join InvoiceLines IL on IL.iItemId = IH.iItemId and IL.iInvoiceInternalKey = IH.iInvoiceInternalKey "
            + "left join Reservations R on IL.iRefType = 1 and R.iItemId = IH.iResItemId and R.iLineId = IL.iRefId "
            + "where IH.iItemId = @iItemId and (@iResItemId = 0 or IH.iResItemId = @iResItemId) ";

        public override DataSet dsInvoiceHeaderLines(Int16 iItemId, DateTime dtStart, DateTime dtEnd, Int16 iResItemId, Int16 iExtraId)
        {
            // Invoices whose dtCreated lies from @dtStart up to, but not including, @dtEnd, in key
            // order and then line order.
            return Q(sIHL + "and IH.dtCreated >= @dtStart and IH.dtCreated < @dtEnd order by IH.iInvoiceInternalKey, IL.iLineId", "@iItemId", iItemId, "@iResItemId", iResItemId, "@dtStart", D0(dtStart), "@dtEnd", D1(dtEnd));
        }

        public override DataSet dsInvoiceHeaderLines_BydtValue(Int16 iItemId, DateTime dtStart, DateTime dtEnd, Int16 iResItemId, Int16 iExtraId)
        {
            // As the creation-date version, but the range tests the invoice's value date dtValue.
            return Q(sIHL + "and IH.dtValue >= @dtStart and IH.dtValue < @dtEnd order by IH.iInvoiceInternalKey, IL.iLineId", "@iItemId", iItemId, "@iResItemId", iResItemId, "@dtStart", D0(dtStart), "@dtEnd", D1(dtEnd));
        }

        public override DataSet dsInvoiceHeaderLines(Int16 iItemId, Int32 iMinInvoiceInternalKey, Int32 iMaxInvoiceInternalKey, Int16 iResItemId, Int16 iExtraId)
        {
            // Invoice keys from iMin to iMax, both ends included by between.
            return Q(sIHL + "and IH.iInvoiceInternalKey between @iMin and @iMax order by IH.iInvoiceInternalKey, IL.iLineId", "@iItemId", iItemId, "@iResItemId", iResItemId, "@iMin", iMinInvoiceInternalKey, "@iMax", iMaxInvoiceInternalKey);
        }

        public override DataSet dsInvoiceHeaderLines(Int16 iItemId, Int16 iResItemId, Int32 iOrderId)
        {
            // Every invoice of the order, whatever its status.
            return Q(sIHL + "and IH.iOrderId = @iOrderId order by IH.iInvoiceInternalKey, IL.iLineId", "@iItemId", iItemId, "@iResItemId", iResItemId, "@iOrderId", iOrderId);
        }

        public override DataSet dsInvoiceHeaderLines_ByRefTypeId(Int16 iItemId, Int16 iResItemId, Int16 iRefType, Int32 iRefId)
        {
            // Lines that refer to one row through iRefType and iRefId. For example, iRefType 1
            // with a line id returns every invoice line billing that reservation line, which is
            // also the case sIHL joins to Reservations.
            return Q(sIHL + "and IL.iRefType = @iRefType and IL.iRefId = @iRefId order by IH.iInvoiceInternalKey, IL.iLineId", "@iItemId", iItemId, "@iResItemId", iResItemId, "@iRefType", iRefType, "@iRefId", iRefId);
        }

        /// <summary>
        /// Shared head of the header-and-tender queries: one row per payment line. The tender's
        /// amount becomes cLineAmount, and its currency and rate are renamed so they do not clash
        /// with the header's.
        /// </summary>
        private const String sIHT = "select IH.*, IT.iLineId as iTenderLineId, IT.iTenderId, IT.cAmount as cLineAmount, IT.iCurrency as iTenderCurrency, IT.cExchangeRate as cTenderExchangeRate, IT.sDetails, IT.iDepositId "
            + "from InvoiceHeader IH inner join InvoiceTender IT on IT.iItemId = IH.iItemId and IT.iInvoiceInternalKey = IH.iInvoiceInternalKey where IH.iItemId = @iItemId ";

        public override DataSet dsInvoiceHeaderTender(Int16 iItemId, DateTime dtStart, DateTime dtEnd)
        {
            // Tender rows of invoices created within the range.
            return Q(sIHT + "and IH.dtCreated >= @dtStart and IH.dtCreated < @dtEnd order by IH.iInvoiceInternalKey", "@iItemId", iItemId, "@dtStart", D0(dtStart), "@dtEnd", D1(dtEnd));
        }

        public override DataSet dsInvoiceHeaderTender_BydtValue(Int16 iItemId, DateTime dtStart, DateTime dtEnd)
        {
            // Tender rows by the invoice's value date instead of its creation time.
            return Q(sIHT + "and IH.dtValue >= @dtStart and IH.dtValue < @dtEnd order by IH.iInvoiceInternalKey", "@iItemId", iItemId, "@dtStart", D0(dtStart), "@dtEnd", D1(dtEnd));
        }

        public override DataSet dsInvoiceHeaderTender(Int16 iItemId, Int32 iMinInvoiceInternalKey, Int32 iMaxInvoiceInternalKey)
        {
            // Tender rows of invoice keys from iMin to iMax inclusive.
            return Q(sIHT + "and IH.iInvoiceInternalKey between @iMin and @iMax order by IH.iInvoiceInternalKey", "@iItemId", iItemId, "@iMin", iMinInvoiceInternalKey, "@iMax", iMaxInvoiceInternalKey);
        }

        public override DataSet dsInvoiceHeaderTender(Int16 iItemId, Int32 iTenderLineId)
        {
            // A single tender line with its invoice header, found by the tender's iLineId within
            // the item.
            return Q(sIHT + "and IT.iLineId = @iLineId", "@iItemId", iItemId, "@iLineId", iTenderLineId);
        }

        public override DataSet dsInvoiceHeaderTender(Int16 iItemId, Int16 iResItemId, Int32 iOrderId)
        {
            // Tender rows of every invoice of one order of the reserving item.
            return Q(sIHT + "and IH.iResItemId = @iResItemId and IH.iOrderId = @iOrderId order by IH.iInvoiceInternalKey", "@iItemId", iItemId, "@iResItemId", iResItemId, "@iOrderId", iOrderId);
        }

        /// <summary>
        /// Shared head of the header queries, with the client's name and phones left-joined from
        /// the same item. An invoice without a matching client still comes back, with null names.
        /// </summary>
        private const String sIH = "select IH.*, C.sFullName, C.sTel1, C.sTel2 from InvoiceHeader IH left join Clients C on C.iItemId = IH.iItemId and C.iClientId = IH.iClientId "
            + "where IH.iItemId = @iItemId and (@iResItemId = 0 or IH.iResItemId = @iResItemId) ";

        public override DataSet dsInvoiceHeader(Int16 iItemId, DateTime dtStart, DateTime dtEnd, Int16 iResItemId)
        {
            // Headers of invoices created within the range.
            return Q(sIH + "and IH.dtCreated >= @dtStart and IH.dtCreated < @dtEnd order by IH.iInvoiceInternalKey", "@iItemId", iItemId, "@iResItemId", iResItemId, "@dtStart", D0(dtStart), "@dtEnd", D1(dtEnd));
        }

        public override DataSet dsInvoiceHeader_BydtValue(Int16 iItemId, DateTime dtStart, DateTime dtEnd, Int16 iResItemId)
        {
            // Headers by value date instead of creation time.
            return Q(sIH + "and IH.dtValue >= @dtStart and IH.dtValue < @dtEnd order by IH.iInvoiceInternalKey", "@iItemId", iItemId, "@iResItemId", iResItemId, "@dtStart", D0(dtStart), "@dtEnd", D1(dtEnd));
        }

        public override DataSet dsInvoiceHeader(Int16 iItemId, Int32 iMinInvoiceInternalKey, Int32 iMaxInvoiceInternalKey, Int16 iResItemId)
        {
            // Headers whose key lies from iMin to iMax inclusive.
            return Q(sIH + "and IH.iInvoiceInternalKey between @iMin and @iMax order by IH.iInvoiceInternalKey", "@iItemId", iItemId, "@iResItemId", iResItemId, "@iMin", iMinInvoiceInternalKey, "@iMax", iMaxInvoiceInternalKey);
        }

        public override DataSet dsInvoiceHeader(Int16 iItemId, Int32 iInvoiceInternalKey)
        {
            // Reads the saved header table, not the tmp one.
            return dsInvoiceHeader(iItemId, iInvoiceInternalKey, false);
        }

        /// <summary>
        /// Report filters shared by the header, line and exchange-rate reports. Each argument of 0
        /// switches its own filter off, so iClientId 0 keeps every client. The creation-date range
        /// always applies.
        /// </summary>
        private const String sIHRpt = " and IH.dtCreated >= @dtStart and IH.dtCreated < @dtEnd and (@iHPIndex = 0 or IH.iHPIndex = @iHPIndex) and (@iClientId = 0 or IH.iClientId = @iClientId) "
            + "and (@iOrderId = 0 or IH.iOrderId = @iOrderId) and (@iInvoiceType = 0 or IH.iInvoiceType = @iInvoiceType)";

        private object[] RptArgs(Int16 iItemId, Int16 iResItemId, DateTime dtStart, DateTime dtEnd, Int16 iHPIndex, Int32 iClientId, Int32 iOrderId, Int16 iInvoiceType)
        {
            return new object[] { "@iItemId", iItemId, "@iResItemId", iResItemId, "@dtStart", D0(dtStart), "@dtEnd", D1(dtEnd), "@iHPIndex", iHPIndex, "@iClientId", iClientId, "@iOrderId", iOrderId, "@iInvoiceType", iInvoiceType };
        }

        public override DataSet dsInvoiceHeaderStatus(Int16 iItemId, Int16 iResItemId, DateTime dtStart, DateTime dtEnd, Int16 iHPIndex, Int32 iClientId, Int32 iOrderId, Int16 iInvoiceType)
        {
            // iStatus is 1 for active invoices and 0 for any other bStatus. cVatPrice is the VAT
            // inside a gross amount: 117 with cVat 17 gives 117 × 17 / 117 = 17.
            return Q("select IH.*, case when IH.bStatus = 1 then 1 else 0 end as iStatus, IH.cAmount * ifnull(IH.cVat, 0) / (100 + ifnull(IH.cVat, 0)) as cVatPrice from InvoiceHeader IH where IH.iItemId = @iItemId and (@iResItemId = 0 or IH.iResItemId = @iResItemId)" + sIHRpt
                + " order by IH.iInvoiceInternalKey", RptArgs(iItemId, iResItemId, dtStart, dtEnd, iHPIndex, iClientId, iOrderId, iInvoiceType));
        }

        public override DataSet dsInvoiceHeaderLinesRpt(Int16 iItemId, Int16 iResItemId, DateTime dtStart, DateTime dtEnd, Int16 iHPIndex, Int32 iClientId, Int32 iOrderId, Int16 iInvoiceType)
        {
            // sIHL and sIHRpt chained, so the report filters apply to every line row.
            return Q(sIHL + sIHRpt + " order by IH.iInvoiceInternalKey, IL.iLineId", RptArgs(iItemId, iResItemId, dtStart, dtEnd, iHPIndex, iClientId, iOrderId, iInvoiceType));
        }

        public override DataSet dsInvoicesRpt_ExchangeRates(Int16 iItemId, Int16 iResItemId, DateTime dtStart, DateTime dtEnd, Int16 iHPIndex, Int32 iClientId, Int32 iOrderId)
        {
            // One row per invoice, with the lowest and highest tender currency and the lowest
            // tender rate. When iMinCurrency differs from iMaxCurrency, the invoice was paid in
            // more than one currency. Invoices without tenders still come back, with nulls. The
            // invoice-type filter is switched off by passing 0.
            return Q("select IH.iItemId, IH.iInvoiceInternalKey, IH.iInvoiceType, IH.iCurrency, IH.cExchangeRate, min(IT.iCurrency) as iMinCurrency, max(IT.iCurrency) as iMaxCurrency, min(IT.cExchangeRate) as cMinExchangeRate "
                + "from InvoiceHeader IH left join InvoiceTender IT on IT.iItemId = IH.iItemId and IT.iInvoiceInternalKey = IH.iInvoiceInternalKey where IH.iItemId = @iItemId and (@iResItemId = 0 or IH.iResItemId = @iResItemId)" + sIHRpt
                + " group by IH.iItemId, IH.iInvoiceInternalKey, IH.iInvoiceType, IH.iCurrency, IH.cExchangeRate", RptArgs(iItemId, iResItemId, dtStart, dtEnd, iHPIndex, iClientId, iOrderId, 0));
        }

        public override DataSet dsInvoiceHeader(Int16 iItemId, Int32 iInvoiceInternalKey, bool bTempInvoice)
        {
            // One invoice header, from the tmp table when asked, with the client's name returned
            // under two column names, sFullName and sClientName.
            return Q("select IH.*, C.sFullName, C.sFullName as sClientName, C.sTel1, C.sTel2 from " + InvTbl("InvoiceHeader", bTempInvoice) + " IH left join Clients C on C.iItemId = IH.iItemId and C.iClientId = IH.iClientId "
                + "where IH.iItemId = @iItemId and IH.iInvoiceInternalKey = @iKey", "@iItemId", iItemId, "@iKey", iInvoiceInternalKey);
        }

        public override bool Upd_InvoiceHeader_bPrint(Int16 iItemId, Int32 iInvoiceInternalKey)
        {
            // Online, the server records the print. Offline, bPrint is set locally together with
            // bForceOffLine 1 and a fresh dtRepl.
            if (bOnLine)
                return _Service.InvoiceSetPrint(iItemId, iInvoiceInternalKey);
            return X("update InvoiceHeader set bPrint = 1, dtRepl = @dtNow, bForceOffLine = 1 where iItemId = @iItemId and iInvoiceInternalKey = @iKey", "@dtNow", DateTime.Now, "@iItemId", iItemId, "@iKey", iInvoiceInternalKey);
        }

        public override DataSet dsInvoiceLines(Int16 iItemId, Int32 iInvoiceInternalKey)
        {
            // Reads the saved line table, not the tmp one.
            return dsInvoiceLines(iItemId, iInvoiceInternalKey, false);
        }

        public override DataSet dsInvoiceLines(Int16 iItemId, Int32 iInvoiceInternalKey, bool bTempInvoice)
        {
            // Adds sLineDesc and cLinePrice as copies of sDesc and cAmount alongside all the other
            // columns.
            return Q("select *, sDesc as sLineDesc, cAmount as cLinePrice from " + InvTbl("InvoiceLines", bTempInvoice) + " where iItemId = @iItemId and iInvoiceInternalKey = @iKey order by iLineId", "@iItemId", iItemId, "@iKey", iInvoiceInternalKey);
        }

        /// <summary>
        /// Shared head of the join queries: InvoiceJoin lines with the header of the document
        /// linked through iInvInternalKey. A line whose key has no header, such as 0, still
        /// returns, with null header columns.
        /// </summary>
        private const String sIJ = "select J.*, IH.iInvoiceId, IH.iInvoiceType, IH.iInvoiceInternalKey from InvoiceJoin J left join InvoiceHeader IH on IH.iItemId = J.iItemId and IH.iInvoiceInternalKey = J.iInvInternalKey where J.iItemId = @iItemId ";

        public override DataSet dsInvoiceJoin(Int16 iItemId, Int32 iBaseInvInternalKey, Int16 iLineStatus)
        {
            // Join lines of one base invoice that have the given line status.
            return Q(sIJ + "and J.iBaseInvInternalKey = @iKey and J.iLineStatus = @iLineStatus order by J.iLineId", "@iItemId", iItemId, "@iKey", iBaseInvInternalKey, "@iLineStatus", iLineStatus);
        }

        public override DataSet dsInvoiceJoin(Int16 iItemId)
        {
            // Every active join line of the item.
            return Q(sIJ + "and J.iLineStatus = 1 order by J.iLineId", "@iItemId", iItemId);
        }

        public override DataSet dsInvoiceJoin(Int16 iItemId, Int32 iMinBaseInvInternalKey, Int32 iMaxBaseInvInternalKey)
        {
            // Join lines whose base invoice key lies in the range, of any status.
            return Q(sIJ + "and J.iBaseInvInternalKey between @iMin and @iMax order by J.iLineId", "@iItemId", iItemId, "@iMin", iMinBaseInvInternalKey, "@iMax", iMaxBaseInvInternalKey);
        }

        /// <summary>
        /// Reverses the link of sIJ: it filters by the paying document's key and joins the header
        /// through iBaseInvInternalKey, the invoice that was paid.
        /// </summary>
        public override DataSet dsInvoiceJoin_2(Int16 iItemId, Int32 iInvInternalKey)
        {
            // The invoices that a receipt paid.
            return Q("select J.*, IH.iInvoiceId, IH.iInvoiceType from InvoiceJoin J left join InvoiceHeader IH on IH.iItemId = J.iItemId and IH.iInvoiceInternalKey = J.iBaseInvInternalKey "
                + "where J.iItemId = @iItemId and J.iInvInternalKey = @iKey and J.iLineStatus = 1 order by J.iLineId", "@iItemId", iItemId, "@iKey", iInvInternalKey);
        }

        public override bool InvoiceJoin_InsUpdLine(Int16 iItemId, Int32 iLineId, Int32 iBaseInvInternalKey, Int32 iInvInternalKey, Decimal cAmount)
        {
            // Online, the server writes the line; offline, it is written here.
            if (bOnLine)
                return _Service.InvoiceJoin_InsUpdLine(iItemId, iLineId, iBaseInvInternalKey, iInvInternalKey, cAmount);
            // A line id of 0 or below gets a new one from NextId. The line is then replaced and
            // always stored active (iLineStatus 1).
            object[] a = { "@iItemId", iItemId, "@iLineId", iLineId > 0 ? iLineId : NextId("InvoiceJoin", "iLineId", iItemId), "@iBase", iBaseInvInternalKey, "@iInv", iInvInternalKey, "@cAmount", cAmount, "@dtNow", DateTime.Now };
            // The delete makes the insert below a replace for an existing iLineId.
            X("delete from InvoiceJoin where iItemId = @iItemId and iLineId = @iLineId", a);
            return X("insert into InvoiceJoin (iItemId, iLineId, iBaseInvInternalKey, iInvInternalKey, cAmount, iLineStatus, dtRepl) values (@iItemId, @iLineId, @iBase, @iInv, @cAmount, 1, @dtNow)", a);
        }

        /// <summary>
        /// Online, the server handles it. Offline, every join line whose base invoice is this one
        /// becomes inactive; the lines are kept, not deleted.
        /// </summary>
        public override bool UpdAfterInvoiceCanceled(Int16 iItemId, Int32 iBaseInvInternalKey)
        {
            if (bOnLine)
                return _Service.InvoiceJoin_UpdAfterInvoiceCanceled(iItemId, iBaseInvInternalKey);
            return X("update InvoiceJoin set iLineStatus = 0, dtRepl = @dtNow where iItemId = @iItemId and iBaseInvInternalKey = @iKey", "@dtNow", DateTime.Now, "@iItemId", iItemId, "@iKey", iBaseInvInternalKey);
        }

        /// <summary>
        /// As UpdAfterInvoiceCanceled, but keyed by the paying document: every join line of the
        /// cancelled receipt becomes inactive.
        /// </summary>
        public override bool UpdAfterRecieptCanceled(Int16 iItemId, Int32 iInvInternalKey)
        {
            if (bOnLine)
                return _Service.InvoiceJoin_UpdAfterRecieptCanceled(iItemId, iInvInternalKey);
            return X("update InvoiceJoin set iLineStatus = 0, dtRepl = @dtNow where iItemId = @iItemId and iInvInternalKey = @iKey", "@dtNow", DateTime.Now, "@iItemId", iItemId, "@iKey", iInvInternalKey);
        }

        /// <summary>
        /// Sets a single join line inactive by its line id.
        /// </summary>
        public override bool InvoiceJoin_UpdLine(Int16 iItemId, Int32 iLineId)
        {
            if (bOnLine)
                return _Service.InvoiceJoin_UpdLine(iItemId, iLineId);
            return X("update InvoiceJoin set iLineStatus = 0, dtRepl = @dtNow where iItemId = @iItemId and iLineId = @iLineId", "@dtNow", DateTime.Now, "@iItemId", iItemId, "@iLineId", iLineId);
        }

        /// <summary>
        /// Offline, every active line of the item that still has no key at that moment gets this
        /// key, whichever receipt it was saved for.
        /// </summary>
        public override bool InvoiceJoin_UpdKey(Int16 iItemId, Int32 iInvInternalKey)
        {
            if (bOnLine)
                return _Service.InvoiceJoin_UpdKey(iItemId, iInvInternalKey);
            // A join saved before its receipt had a key (0) gets the receipt's key.
            return X("update InvoiceJoin set iInvInternalKey = @iKey, dtRepl = @dtNow where iItemId = @iItemId and ifnull(iInvInternalKey, 0) = 0 and iLineStatus = 1", "@dtNow", DateTime.Now, "@iItemId", iItemId, "@iKey", iInvInternalKey);
        }

        #endregion invoices

        public override DataSet dsCharts(Int16 iItemId, Int16 iItemBranchId, Int16 iChartType, DateTime dtStart, DateTime dtEnd)
        {
            // Chart values of one branch and chart type for days from @dtStart up to @dtEnd, in
            // date order.
            return Q("select * from tblCharts where iItemId = @iItemId and iItemBranchId = @iBranch and iChartType = @iChartType and dtDate >= @dtStart and dtDate < @dtEnd order by dtDate",
                "@iItemId", iItemId, "@iBranch", iItemBranchId, "@iChartType", iChartType, "@dtStart", D0(dtStart), "@dtEnd", D1(dtEnd));
        }

        /// <summary>
        /// The only column names Upsert_tblCharts accepts. The chosen name goes into the SQL text
        /// itself rather than into a parameter.
        /// </summary>
        private static readonly String[] aChartColumns = { "cValue", "cValue_1", "cValue_2", "cValue_3", "cValue_4", "cValue_5" };

        public override bool Upsert_tblCharts(Int16 iItemId, Int16 iItemBranchId, Int16 iChartType, DateTime dtDate, String sColumn, Decimal cValue)
        {
            // Any other name returns false before a query runs.
            if (Array.IndexOf(aChartColumns, sColumn) < 0)
                return false;
            // The date is cut to its day, so all values of one day land on the same row.
            object[] a = { "@iItemId", iItemId, "@iBranch", iItemBranchId, "@iChartType", iChartType, "@dtDate", dtDate.Date, "@c", cValue };
            // A missing day row is first created with only its keys, so the update below always
            // has a row to change. The first value of a day costs one insert and one update.
            if (I("select count(*) from tblCharts where iItemId = @iItemId and iItemBranchId = @iBranch and iChartType = @iChartType and dtDate = @dtDate", a) == 0)
                X("insert into tblCharts (iItemId, iItemBranchId, iChartType, dtDate) values (@iItemId, @iBranch, @iChartType, @dtDate)", a);
            // Only the named column changes; the other value columns of the day keep what they
            // held. The update's result is returned.
            return X("update tblCharts set " + sColumn + " = @c where iItemId = @iItemId and iItemBranchId = @iBranch and iChartType = @iChartType and dtDate = @dtDate", a);
        }

        public override DataSet dsDeposits(Int16 iItemId, DateTime dtStart, DateTime dtEnd)
        {
            // Deposits dated within the range, in id order.
            return Q("select * from Deposits where iItemId = @iItemId and dtDate >= @dtStart and dtDate < @dtEnd order by iDepositId", "@iItemId", iItemId, "@dtStart", D0(dtStart), "@dtEnd", D1(dtEnd));
        }

        public override DataSet dsDeposits(Int16 iItemId, Int32 iMinDepositId, Int32 iMaxDepositId)
        {
            // Deposits with ids from iMin to iMax inclusive.
            return Q("select * from Deposits where iItemId = @iItemId and iDepositId between @iMin and @iMax order by iDepositId", "@iItemId", iItemId, "@iMin", iMinDepositId, "@iMax", iMaxDepositId);
        }

        public override Int32 dsDeposits_MaxDepositId(Int16 iItemId)
        {
            // The highest deposit id of the item, or 0 when it has none.
            return I("select ifnull(max(iDepositId), 0) from Deposits where iItemId = @iItemId", "@iItemId", iItemId);
        }

        public override DataSet dsDepositsLines(Int16 iItemId, DateTime dtStart, DateTime dtEnd)
        {
            // Deposit lines whose deposit's dtDate falls in the range, with that date added to
            // each line.
            return Q("select L.*, D.dtDate from DepositsLines L inner join Deposits D on D.iItemId = L.iItemId and D.iDepositId = L.iDepositId where L.iItemId = @iItemId and D.dtDate >= @dtStart and D.dtDate < @dtEnd order by L.iDepositId",
                "@iItemId", iItemId, "@dtStart", D0(dtStart), "@dtEnd", D1(dtEnd));
        }

        public override DataSet dsDepositsLines(Int16 iItemId, Int32 iMinDepositId, Int32 iMaxDepositId)
        {
            // Deposit lines by deposit id range; unlike the date version, these rows carry no
            // deposit date.
            return Q("select * from DepositsLines where iItemId = @iItemId and iDepositId between @iMin and @iMax order by iDepositId", "@iItemId", iItemId, "@iMin", iMinDepositId, "@iMax", iMaxDepositId);
        }

        public override DataSet dstblBarcodes(Int16 iItemId)
        {
            return Q("select * from tblBarcodes where iItemId = @iItemId", "@iItemId", iItemId);
        }

        // The columns CCache_AddsMnged.FillFirstTime reads: the add's own (its line as iAddsLineId, its date also as A_dtValue) and its order's.
        private const String sAttractions = "select A.iItemId, A.iLineId as iAddsLineId, A.iExtraId, A.iLineStatus, A.iLineType, A.iOrderId, A.iQty, A.iReservationLineId, A.sAdds, A.bCoupon, A.iResLineId, A.bIsPackageHeader, A.iPackageId, "
            + "A.dtValue, A.dtValue as A_dtValue, O.iClientId, ifnull(O.bPaid, 0) as bPaid, ifnull(O.iFlag, 0) as iFlag, ifnull(O.iAgentId, 0) as iAgentId, ifnull(O.iRoomStatus, 0) as iRoomStatus from Adds A inner join ItemExtrasPriceList E on E.iItemId = A.iItemId and E.iExtraId = A.iExtraId "
            + "inner join Orders O on O.iItemId = A.iItemId and O.iOrderId = A.iOrderId and O.iLineType = A.iLineType left join Reservations R on R.iItemId = A.iItemId and R.iLineId = A.iReservationLineId "
            + "where A.iItemId = @iItemId and A.iLineStatus = 1 and O.iStatus = 1 and A.dtValue >= @dtStart and A.dtValue < @dtEnd and ifnull(E.bIsActivity, 0) = 1 ";

        /// <summary>
        /// Activity extras tied to a room line, that is, iReservationLineId above 0.
        /// </summary>
        public override DataSet dsAttractionsBoard_RoomExtras(Int16 iItemId, DateTime dtStart, DateTime dtEnd)
        {
            return Q(sAttractions + "and A.iReservationLineId > 0 order by A.dtValue", "@iItemId", iItemId, "@dtStart", D0(dtStart), "@dtEnd", D1(dtEnd));
        }

        public override DataSet dsAttractionsBoard_ResExtras(Int16 iItemId, DateTime dtStart, DateTime dtEnd)
        {
            // Activity extras of the order with no room line; a null and a 0 iReservationLineId
            // both count as none.
            return Q(sAttractions + "and ifnull(A.iReservationLineId, 0) = 0 order by A.dtValue", "@iItemId", iItemId, "@dtStart", D0(dtStart), "@dtEnd", D1(dtEnd));
        }

        public override DataSet dsItemBranches(Int16 iItemId, Int16 iItemBranchId)
        {
            // An iItemBranchId of 0 returns every branch of the item; the result goes to Keyed on
            // iItemBranchId.
            return Keyed(Q("select * from ItemBranches where iItemId = @iItemId and (@iBranch = 0 or iItemBranchId = @iBranch) order by iItemBranchId", "@iItemId", iItemId, "@iBranch", iItemBranchId), "iItemBranchId", typeof(Int16));
        }

        public override DataSet dsExtrasDepartments(Int16 iItemId, Int16 iDeptId)
        {
            // An iDeptId of 0 returns every department of the item, ordered by iSort and then by
            // description; the result goes to Keyed on iDeptId.
            return Keyed(Q("select * from ExtrasDepartments where iItemId = @iItemId and (@iDeptId = 0 or iDeptId = @iDeptId) order by iSort, sDesc", "@iItemId", iItemId, "@iDeptId", iDeptId), "iDeptId", typeof(Int16));
        }

        public override DataSet dsActivitiesJoinExtras(Int16 iItemId, Int16 iExtraId)
        {
            // Filters on iExtraItemId, the item of the extra; the table is not filtered by an
            // iItemId column.
            return Q("select * from ActivitiesJoinExtras where iExtraItemId = @iItemId and (@iExtraId = 0 or iExtraId = @iExtraId)", "@iItemId", iItemId, "@iExtraId", iExtraId);
        }

        public override DataSet dsItemOverBooking(Int16 iItemId, DateTime dtDate)
        {
            // From the date on; the latest row read is the date asked for when it has one.
            return Keyed(Q("select * from ItemOverBooking where iItemId = @iItemId and dtDate >= @dtDate order by dtDate desc", "@iItemId", iItemId, "@dtDate", D0(dtDate)), "dtDate", typeof(DateTime));
        }

        /// <summary>
        /// Overbooking rows dated within the range, earliest first, passed to Keyed on dtDate.
        /// </summary>
        public override DataSet dsItemOverBooking(Int16 iItemId, DateTime dtStart, DateTime dtEnd)
        {
            return Keyed(Q("select * from ItemOverBooking where iItemId = @iItemId and dtDate >= @dtStart and dtDate < @dtEnd order by dtDate", "@iItemId", iItemId, "@dtStart", D0(dtStart), "@dtEnd", D1(dtEnd)), "dtDate", typeof(DateTime));
        }

        public override DataSet dsSurveyHeader(Int16 iItemId, Int16 iSurveyId)
        {
            // An iSurveyId of 0 returns every survey header of the item.
            return Q("select * from SurveyHeader where iItemId = @iItemId and (@iSurveyId = 0 or iSurveyId = @iSurveyId)", "@iItemId", iItemId, "@iSurveyId", iSurveyId);
        }

        public override bool InsUpdRoomingListLine(CRoomingListLine Line, int LicenseType, EldeTro.eOrderLineType_t eLineType, Int32 iOrderId, Int32 CurrUserId, IRoomingListLine User)
        {
            // The reservation line and the rooming list line are each written when marked changed.
            bool b = true;
            // Online, the license's Hotel bit sets the flag passed to UpdResLine, and any answer
            // above 0 counts as success. In both branches the rooming list step runs only when the
            // reservation step succeeded or was not needed.
            if (bOnLine)
            {
                if (Line.bResNeedUpdate)
                    b = _Service.UpdResLine(CurrUserId, Line.iItemId, 1, (LicenseType & (int)eLicenseType_t.Hotel) > 0, iOrderId, eLineType, Line.iLineStatus, Line.iSubItemId, Line.iReservationsLineId,
                        Line.dtStart, Line.dtEnd, Line.iAdults, Line.iChilds, Line.iInfants, Line.cPrice, 0m, Line.bCoupon, Line.iResLineId, Line.iClientId, Line.cUnitPrice, Line.cDiscount,
                        Line.sRemark, Line.iRoomId, Line.iRoomStatus, Line.sCheckInTime, Line.sCheckOutTime, true, Line.sOperationRemark) > 0;
                if (b && Line.bRoomingListNeedUpdate)
                    b = _Service.InsUpdRoomingList(Line.iItemId, Line.iReservationsLineId, Line.sClientName, Line.bStaff, (Int16)Line.eNoVat) > 0;
                return b;
            }

            // Null texts are written as empty strings, and enums go in as their Int16 numbers.
            object[] a = { "@iItemId", Line.iItemId, "@iLineId", Line.iReservationsLineId, "@sClientName", Line.sClientName ?? "", "@iNoVat", (Int16)Line.eNoVat, "@bStaff", Line.bStaff, "@dtNow", DateTime.Now,
                "@iAdults", Line.iAdults, "@iChilds", Line.iChilds, "@iInfants", Line.iInfants, "@cPrice", Line.cPrice, "@cUnitPrice", Line.cUnitPrice, "@cDiscount", Line.cDiscount, "@sRemark", Line.sRemark ?? "",
                "@sOperationRemark", Line.sOperationRemark ?? "", "@iRoomId", Line.iRoomId, "@iSubItemId", Line.iSubItemId, "@bBlock", Line.bBlock, "@bCoupon", Line.bCoupon, "@sSeats", Line.sSeats ?? "",
                "@sCheckInTime", Line.sCheckInTime ?? "", "@sCheckOutTime", Line.sCheckOutTime ?? "", "@iLineStatus", Line.iLineStatus, "@iRoomStatus", Line.iRoomStatus, "@iClientId", Line.iClientId,
                "@iBoardBase", (Int16)Line.eBoardBase, "@dtStart", Line.dtStart, "@dtEnd", Line.dtEnd, "@iUpdateBy", CurrUserId };
            // The offline update rewrites every listed reservation column at once and marks the
            // row with bForceOffLine 1.
            if (Line.bResNeedUpdate)
                b = X("update Reservations set iAdults = @iAdults, iChilds = @iChilds, iInfants = @iInfants, cPrice = @cPrice, cUnitPrice = @cUnitPrice, cDiscount = @cDiscount, sRemark = @sRemark, "
                    + "sOperationRemark = @sOperationRemark, iRoomId = @iRoomId, iSubItemId = @iSubItemId, bBlock = @bBlock, bCoupon = @bCoupon, sSeats = @sSeats, sCheckInTime = @sCheckInTime, "
                    + "sCheckOutTime = @sCheckOutTime, iLineStatus = @iLineStatus, iRoomStatus = @iRoomStatus, iClientId = @iClientId, iBoardBase = @iBoardBase, dtStart = @dtStart, dtEnd = @dtEnd, "
                    + "iUpdateBy = @iUpdateBy, dtUpdate = @dtNow, dtRepl = @dtNow, bForceOffLine = 1 where iItemId = @iItemId and iLineId = @iLineId", a);
            if (b && Line.bRoomingListNeedUpdate)
            {
                // The rooming list row is replaced: deleted, then inserted with the new name, VAT
                // mode and staff flag.
                X("delete from RoomingList where iItemId = @iItemId and iReservationsLineId = @iLineId", a);
                b = X("insert into RoomingList (iItemId, iReservationsLineId, sClientName, iNoVat, bStaff, dtRepl) values (@iItemId, @iLineId, @sClientName, @iNoVat, @bStaff, @dtNow)", a);
            }
            return b;
        }

        public override DataSet dsRoomingListHeader(Int16 iItemId, Int32 iOrderId, EldeTro.eOrderLineType_t eLineType)
        {
            // The client is looked up under the parent item when the item has one (iParentItemId
            // not 0), and under the item itself otherwise. Its name comes back as both sClientName
            // and sGroupName, and a null bNoVat reads as 0.
            return Q("select O.*, C.sFullName as sClientName, C.sFullName as sGroupName, ifnull(C.bNoVat, 0) as bNoVat from Orders O left join Clients C on C.iItemId = @iParentItemId and C.iClientId = O.iClientId "
                + "where O.iItemId = @iItemId and O.iOrderId = @iOrderId and O.iLineType = @iLineType",
                "@iItemId", iItemId, "@iParentItemId", Item(iItemId).iParentItemId == 0 ? iItemId : Item(iItemId).iParentItemId, "@iOrderId", iOrderId, "@iLineType", (Int16)eLineType);
        }

        public override DataSet dsRoomingList(Int16 iItemId, Int32 iOrderId, EldeTro.eOrderLineType_t eLineType)
        {
            // Active lines of the order in iResLineId order. Each carries its rooming list name,
            // room type name and room name (empty when missing), and iNightPrice, the count of its
            // active nightly price rows.
            return Q("select R.*, ifnull(RL.sClientName, '') as sClientName, ifnull(RL.bStaff, 0) as bStaff, ifnull(RL.iNoVat, 0) as iNoVat, ifnull(S.sName, '') as sSubItemName, ifnull(N.sRoomName, '') as sRoomName, ifnull(S.iSort, 0) as iSort2, ifnull(N.iBlockSort, 0) as iBlockSort, "
                + "(select count(*) from ResNightPrice P where P.iItemId = R.iItemId and P.iReservationsLineId = R.iLineId and P.bActive = 1) as iNightPrice from Reservations R "
                + "left join RoomingList RL on RL.iItemId = R.iItemId and RL.iReservationsLineId = R.iLineId left join SubItems S on S.iItemId = R.iItemId and S.iSubItemId = R.iSubItemId "
                + "left join tblSIRoomsNames N on N.iItemId = R.iItemId and N.iRoomId = R.iRoomId where R.iItemId = @iItemId and R.iOrderId = @iOrderId and R.iLineType = @iLineType and R.iLineStatus = 1 order by R.iResLineId",
                "@iItemId", iItemId, "@iOrderId", iOrderId, "@iLineType", (Int16)eLineType);
        }

        #region lockers

        // A locker is held or assigned by a tblJoins line whose sText is "kind,id,checkout date";
        // it is free again after 20:00 of its checkout day.
        private List<int> OccupiedLockers(CtblJoinLine Line)
        {
            List<int> lst = new List<int>();
            // The locker number is the left id when set and the right id otherwise, so hold lines
            // (left side) and assigned lines (right side) are read alike.
            foreach (DataRow dr in Q("select sText, case when iLeftId > 0 then iLeftId else iRightId end as iLocker from tblJoins where iItemId = @iItemId and bActive = 1 and iJoinType = @iJoinType",
                "@iItemId", Line.iItemId, "@iJoinType", (Int32)Line.eJoinType).Tables[0].Rows)
            {
                try
                {
                    // The third comma-separated field is parsed as dd/MM/yyyy and 20 hours are
                    // added, so a checkout on day 15 keeps the locker taken until 20:00 that day.
                    // A row with fewer than three fields, or a date in another format, throws, is
                    // passed over by the empty catch, and never counts as taken.
                    DateTime dtCO = DateTime.ParseExact(dr["sText"].ToString().Split(',')[2], "dd/MM/yyyy", null).AddHours(20);
                    if (dtCO >= DateTime.Now)
                        lst.Add(Convert.ToInt32(dr["iLocker"]));
                }
                catch { }
            }
            return lst;
        }

        public override int Locker_Hold(String RangeDesc, DateTime dtCheckout, CtblJoinLine Line)
        {
            // Online, the server picks and holds the locker; offline, the choice is made from
            // tblJoins below.
            if (bOnLine)
                return _Service.Locker_Hold(Line.iItemId, Line.iLeftId, RangeDesc, dtCheckout);

            List<int> lstOccupied = OccupiedLockers(Line);
            // A requested locker (iLeftId above 0) is held only if it is free; no other locker is
            // tried.
            if (Line.iLeftId > 0)
            {
                if (lstOccupied.Contains(Line.iLeftId))
                    return 0;
            }
            else
            {
                // RangeDesc is a comma list of ranges such as "1-5,10-12". A plain number such as
                // "7" is a range of one, because r[0] and r[r.Length - 1] are then the same. The
                // loop condition stops at the first free number: with lockers 1 and 2 taken, "1-5"
                // gives 3.
                foreach (String sRange in RangeDesc.Split(','))
                {
                    String[] r = sRange.Split('-');
                    for (int i = Convert.ToInt32(r[0]); Line.iLeftId == 0 && i <= Convert.ToInt32(r[r.Length - 1]); i++)
                        if (!lstOccupied.Contains(i))
                            Line.iLeftId = i;
                    if (Line.iLeftId > 0)
                        break;
                }
                if (Line.iLeftId == 0)
                    return 0;
            }
            // The first two fields of the text are fixed letters; only the third, the checkout
            // date in dd/MM/yyyy, is read back by OccupiedLockers.
            Line.sText = "X,Y," + dtCheckout.ToString("dd/MM/yyyy");
            // Returns the held locker number, or 0 when the write fails.
            return tblJoinLine_InsUpd(Line.iItemId, Line.eJoinType, Line.iLeftId, Line.iRightId, Line.sText, Line.bActive) ? Line.iLeftId : 0;
        }

        public override int Locker_Assign(Int32 iOrderId, Int32 iReservationsLineId, DateTime dtCheckout, CtblJoinLine Line)
        {
            if (bOnLine)
                return _Service.Locker_Assign(Line.iItemId, Line.iLeftId, Line.iRightId, iOrderId, iReservationsLineId, dtCheckout);

            // The text names the order (O) when no reservation line is given and the line (R)
            // otherwise, followed by the checkout date in the format OccupiedLockers parses.
            Line.sText = (iReservationsLineId == 0 ? "O," + iOrderId : "R," + iReservationsLineId) + "," + dtCheckout.ToString("dd/MM/yyyy");
            // The assignment is written first; if that write fails, the hold line is left as it
            // was and 0 is returned.
            if (!tblJoinLine_InsUpd(Line.iItemId, Line.eJoinType, Line.iLeftId, Line.iRightId, Line.sText, Line.bActive))
                return 0;
            // The hold line is closed: the locker now stands on the right side.
            Line.iRightId = Line.iLeftId;
            Line.iLeftId = 0;
            Line.bActive = false;
            Line.sText = String.Empty;
            // Returns the locker number only when this second write also succeeds.
            return tblJoinLine_InsUpd(Line.iItemId, Line.eJoinType, Line.iLeftId, Line.iRightId, Line.sText, Line.bActive) ? Line.iRightId : 0;
        }

        public override int Locker_Release(CtblJoinLine Line)
        {
            if (bOnLine)
                return _Service.Locker_Release(Line.iItemId, Line.iLeftId, Line.iRightId);
            // Offline, the line is written with the values the caller set on it; 1 when written, 0
            // when not.
            return tblJoinLine_InsUpd(Line.iItemId, Line.eJoinType, Line.iLeftId, Line.iRightId, Line.sText, Line.bActive) ? 1 : 0;
        }

        #endregion lockers

        /// <summary>
        /// cPriceInCountryCurrency converts by the order's currency: currency 1 uses
        /// cExchangeRate_1, currency 2 uses cExchangeRate_2, and any other keeps the price, so 100
        /// in currency 1 at rate 3.5 gives 350. An iPropertyOwnerId of 0 takes every owner. Only
        /// active Owner_Room joins and active lines of active orders count.
        /// </summary>
        public override DataSet dsRptPropOwner(Int16 iItemId, DateTime dtStart, DateTime dtEnd, Int32 iPropertyOwnerId, Int16 iCountryCurrency, Decimal cVat, Decimal cExchangeRate_1, Decimal cExchangeRate_2)
        {
            // The rooms of the owner (joined to him) with their nights and income in the range.
            return Q("select J.iItemId, J.iLeftId as ileftId, J.iRightId, R.iOrderId, R.iLineId, R.iRoomId, R.iSubItemId, R.dtStart, R.dtEnd, R.cPrice, O.iCurrency, O.bPriceWithNoVat, "
                + "case O.iCurrency when 1 then R.cPrice * @c1 when 2 then R.cPrice * @c2 else R.cPrice end as cPriceInCountryCurrency, N.cPropertyOwnerPercent "
                + "from tblJoins J inner join Reservations R on R.iItemId = J.iItemId and R.iRoomId = J.iRightId inner join Orders O on O.iItemId = R.iItemId and O.iOrderId = R.iOrderId and O.iLineType = R.iLineType "
                + "left join tblSIRoomsNames N on N.iItemId = R.iItemId and N.iRoomId = R.iRoomId "
                + "where J.iItemId = @iItemId and J.iJoinType = @iJoinType and J.bActive = 1 and (@iOwner = 0 or J.iLeftId = @iOwner) and R.iLineType = 0 and R.iLineStatus = 1 and O.iStatus = 1 and R.dtStart < @dtEnd and max(R.dtEnd, R.dtStart) >= @dtStart",
                "@iItemId", iItemId, "@iJoinType", (Int32)eJoinType_t.Owner_Room, "@iOwner", iPropertyOwnerId, "@c1", cExchangeRate_1, "@c2", cExchangeRate_2, "@dtStart", D0(dtStart), "@dtEnd", D1(dtEnd));
        }

        public override DataSet dstblJoins_BydtRepl(Int16 iItemId, eJoinType_t eJoinType, DateTime dtRepl)
        {
            // Rows changed at or after dtRepl. A row with a null dtRepl is always returned,
            // because ifnull puts the cutoff itself in its place.
            return Q("select * from tblJoins where iItemId = @iItemId and iJoinType = @iJoinType and ifnull(dtRepl, @dtRepl) >= @dtRepl order by iLineId", "@iItemId", iItemId, "@iJoinType", (Int32)eJoinType, "@dtRepl", dtRepl);
        }

        public override DataSet dstblRemarks_BydtRepl(Int16 iItemId, etblTextRefType_t etblTextRefType, DateTime dtRepl)
        {
            // Same cutoff rule as dstblJoins_BydtRepl, rows with a null dtRepl included.
            return Q("select * from tblRemarks where iItemId = @iItemId and iRefType = @iRefType and ifnull(dtRepl, @dtRepl) >= @dtRepl", "@iItemId", iItemId, "@iRefType", (Int16)etblTextRefType, "@dtRepl", dtRepl);
        }

        /// <summary>
        /// Orders with an agent (iAgentId above 0), one row each, with their last night as dtEnd,
        /// check-out one day later and their summed adults. A bByCheckOut of 0 filters by the
        /// order's start within the range; any other value filters by the last night within the
        /// range moved one day earlier, as DebitsArgs does.
        /// </summary>
        public override DataSet dsRptAgents(Int16 iItemId, DateTime dtStart, DateTime dtEnd, Int16 bByCheckOut, int iIndex)
        {
            // The agents' orders whose stay starts (or, by check out, ends) in the range.
            return Q("select O.*, max(R.dtEnd) as dtEnd, date(max(R.dtEnd), '+1 day') as dtCheckOut, sum(ifnull(R.iAdults, 0)) as iAdults, ifnull(O.iBoardBase, 0) as iBoardBase "
                + "from Orders O inner join Reservations R on R.iItemId = O.iItemId and R.iOrderId = O.iOrderId and R.iLineType = O.iLineType and R.iLineStatus = 1 "
                + "where O.iItemId = @iItemId and O.iLineType = 0 and O.iStatus = 1 and O.iAgentId > 0 group by O.iItemId, O.iOrderId, O.iLineType "
                + "having (@bByCheckOut = 0 and O.dtStart >= @dtStart and O.dtStart < @dtEnd) or (@bByCheckOut <> 0 and max(R.dtEnd) >= @dtStart1 and max(R.dtEnd) < @dtEnd1) order by O.dtStart",
                "@iItemId", iItemId, "@bByCheckOut", bByCheckOut, "@dtStart", D0(dtStart), "@dtEnd", D1(dtEnd), "@dtStart1", D0(dtStart).AddDays(-1), "@dtEnd1", D1(dtEnd).AddDays(-1));
        }

        public override bool InsUpdItemOverBooking(Int16 iResItemId, DateTime dtDate, Int16 iStatus)
        {
            // Online, the server stores the status; offline, it is stored locally below.
            if (bOnLine)
                return _Service.InsUpdItemOverBooking(iResItemId, dtDate, iStatus);
            // The date is cut to its day before the replace, so two calls on the same day at
            // different hours leave one row.
            object[] a = { "@iItemId", iResItemId, "@dtDate", dtDate.Date, "@iStatus", iStatus, "@dtNow", DateTime.Now };
            X("delete from ItemOverBooking where iItemId = @iItemId and dtDate = @dtDate", a);
            return X("insert into ItemOverBooking (iItemId, dtDate, iStatus, dtRepl) values (@iItemId, @dtDate, @iStatus, @dtNow)", a);
        }

        #region room moves

        private const String sResUpd = ", iUpdateBy = 0, dtUpdate = @dtNow, dtRepl = @dtNow, bForceOffLine = 1 where iItemId = @iItemId and iLineId = @iLineId";

        /// <summary>Copies a reservation line under a new line id; returns the new id.</summary>
        private Int32 CopyResLine(Int16 iItemId, Int32 iLineId)
        {
            Int32 iNewLineId = NextId("Reservations", "iLineId", iItemId);
            DataTable t = dsResLine(iItemId, iLineId).Tables[0];
            // When the line is not found, 0 is returned and nothing is inserted.
            if (t.Rows.Count == 0)
                return 0;
            List<String> cols = new List<String>();
            List<object> a = new List<object>();
            // Every column of the row read is copied under a parameter of its own name, with only
            // iLineId taking the new id, so all columns that dsResLine returns are copied.
            foreach (DataColumn c in t.Columns)
            {
                cols.Add(c.ColumnName);
                a.Add("@" + c.ColumnName);
                a.Add(c.ColumnName == "iLineId" ? iNewLineId : t.Rows[0][c]);
            }
            // The column list and the value list are built from the same names in the same order:
            // "iLineId, iRoomId" becomes values "@iLineId, @iRoomId".
            return X("insert into Reservations (" + String.Join(", ", cols) + ") values (@" + String.Join(", @", cols) + ")", a.ToArray()) ? iNewLineId : 0;
        }

        /// <summary>
        /// dtEnd holds the last night, so it is dtStart_New plus iNights minus one: 3 nights from
        /// day 10 end on day 12, while 0 or 1 night ends on the start day. Only the room type, room
        /// and dates of the line change.
        /// </summary>
        public override int MoveRoom_OffLine(Int16 iItemId, int iReservationsLineId, int iOrderId, Int32 iSubItemId_Source, Int32 iResLineId_Source, DateTime dtStart_Source, Int32 iSubItemId_New, Int16 iRoomId_New, DateTime dtStart_New, Int16 iNights, bool bSaveHistory)
        {
            // The line moves to the new room from dtStart_New for iNights nights.
            bool b = X("update Reservations set iSubItemId = @iSubItemId, iRoomId = @iRoomId, dtStart = @dtStart, dtEnd = @dtEnd" + sResUpd,
                "@iSubItemId", iSubItemId_New, "@iRoomId", iRoomId_New, "@dtStart", dtStart_New.Date, "@dtEnd", dtStart_New.Date.AddDays(Math.Max(iNights - 1, 0)), "@dtNow", DateTime.Now, "@iItemId", iItemId, "@iLineId", iReservationsLineId);
            return b ? iReservationsLineId : 0;
        }

        public override Int32 MoveRoom_OnLine(Int16 iResItemId, Int32 iUserId, Int32 iLineId, Int32 iSubItemId_New, Int16 iRoomId_New, DateTime dtStart_New, Int16 iNights, bool bSaveHistory)
        {
            // Without a server, the move returns 0 and nothing changes.
            return _Service == null ? 0 : _Service.MoveRoom(iResItemId, iUserId, iLineId, iSubItemId_New, iRoomId_New, dtStart_New, iNights, bSaveHistory);
        }

        public override Int32 SplitRoom_OffLine(Int16 iItemId, Int32 iOrderId, Int32 iSubItemId, Int32 iResLineId, DateTime dtStart, Int16 iNights, Int16 iRoomId, DateTime dtSplit)
        {
            // The line of that room and stay ends the night before dtSplit; a copy of it covers dtSplit on.
            Int32 iLineId = I("select iLineId from Reservations where iItemId = @iItemId and iOrderId = @iOrderId and iResLineId = @iResLineId and iSubItemId = @iSubItemId and iLineStatus = 1 and dtStart <= @dtSplit and dtEnd >= @dtSplit",
                "@iItemId", iItemId, "@iOrderId", iOrderId, "@iResLineId", iResLineId, "@iSubItemId", iSubItemId, "@dtSplit", dtSplit.Date);
            // No covering line, or a split on or before the stay's start, gives 0; splitting a
            // stay that starts on day 10 at day 10 leaves nothing to split off.
            if (iLineId == 0 || dtSplit.Date <= dtStart.Date)
                return 0;
            // The copy is made before either date changes, so both lines begin as the same stay
            // and are then cut at dtSplit: days 10 to 14 split on day 12 become days 10 to 11 and
            // days 12 to 14.
            Int32 iNewLineId = CopyResLine(iItemId, iLineId);
            if (iNewLineId == 0)
                return 0;
            X("update Reservations set dtEnd = @dtEnd" + sResUpd, "@dtEnd", dtSplit.Date.AddDays(-1), "@dtNow", DateTime.Now, "@iItemId", iItemId, "@iLineId", iLineId);
            X("update Reservations set dtStart = @dtStart" + sResUpd, "@dtStart", dtSplit.Date, "@dtNow", DateTime.Now, "@iItemId", iItemId, "@iLineId", iNewLineId);
            return iNewLineId;
        }

        public override Int32 SplitRoom_OnLine(Int16 iResItemId, Int32 iReservationsLineId, Int32 iUserId, Int16 iLineType, Int32 iOrderId, Int32 iSubItemId, Int16 iResLineId, DateTime dtStart, Int16 iRoomId, Int16 iNights, DateTime dtSplit)
        {
            // Without a server, the split returns 0.
            return _Service == null ? 0 : _Service.SplitRoom(iResItemId, iReservationsLineId, iUserId, iLineType, iOrderId, iSubItemId, iResLineId, dtStart, iRoomId, iNights, dtSplit);
        }

        public override int MoveDayUseRoom_OffLine(Int16 iItemId, int iReservationLineId, int iSubItemId_New, Int16 iRoomId_New)
        {
            // Only the room type and the room change; the line's dates stay as they are.
            return X("update Reservations set iSubItemId = @iSubItemId, iRoomId = @iRoomId" + sResUpd, "@iSubItemId", iSubItemId_New, "@iRoomId", iRoomId_New, "@dtNow", DateTime.Now, "@iItemId", iItemId, "@iLineId", iReservationLineId)
                ? iReservationLineId : 0;
        }

        public override int MoveDayUseRoom_RoomOnly_OnLine(Int16 iResItemId, int iReservationLineId, int iSubItemId_New, Int16 iRoomId_New, bool bSaveHistory, int iUserId)
        {
            // Without a server, the move returns 0.
            return _Service == null ? 0 : _Service.MoveDayUseRoom_RoomOnly(iResItemId, iReservationLineId, iSubItemId_New, iRoomId_New, bSaveHistory, iUserId);
        }

        public override int RemRoomBlock_OnLine(Int16 iResItemId, int iUserId, Int32 iLineId, bool bSaveHistory)
        {
            // Without a server, the block is not removed and 0 is returned.
            return _Service == null ? 0 : _Service.RemRoomBlock(iResItemId, iUserId, iLineId, bSaveHistory);
        }

        public override int MoveRoom_ByLineId2_OnLine(Int16 iResItemId, Int32 iUserId, Int32 iLineId, Int32 iSubItemId_New, Int16 iRoomId_New, DateTime dtCheckIn_New, DateTime dtCheckOut_New, bool bSaveHistory)
        {
            // Without a server, the move returns 0.
            return _Service == null ? 0 : _Service.MoveRoom_ByLineId2(iResItemId, iUserId, iLineId, iSubItemId_New, iRoomId_New, dtCheckIn_New, dtCheckOut_New, bSaveHistory);
        }

        public override Int32 UpdReservation_TryMergeRoom_OnLine(Int16 iResItemId, Int32 iUserId, Int16 iLineType, Int32 iLineId)
        {
            // Without a server, the merge returns 0.
            return _Service == null ? 0 : _Service.UpdReservation_TryMergeRoom(iResItemId, iUserId, iLineType, iLineId);
        }

        public override int TryMergeRoom_OffLine(Int16 iItemId, Int32 iLineId)
        {
            // A line that starts the day after another line of the same order, room and persons ends
            // is merged into it; the merged line's id is returned (0 when nothing merged).
            DataTable t = dsResLine(iItemId, iLineId).Tables[0];
            if (t.Rows.Count == 0)
                return 0;
            DataRow r = t.Rows[0];
            // @dtPrevEnd is the night before this line's start: a line starting on day 10 looks
            // for a line of the same order, line type, room and room type whose last night is day
            // 9.
            object[] a = { "@iItemId", iItemId, "@iLineId", iLineId, "@iOrderId", r["iOrderId"], "@iLineType", r["iLineType"], "@iRoomId", r["iRoomId"], "@iSubItemId", r["iSubItemId"],
                "@dtPrevEnd", Convert.ToDateTime(r["dtStart"]).Date.AddDays(-1), "@dtEnd", r["dtEnd"], "@dtNow", DateTime.Now };
            Int32 iPrev = I("select iLineId from Reservations where iItemId = @iItemId and iOrderId = @iOrderId and iLineType = @iLineType and iRoomId = @iRoomId and iSubItemId = @iSubItemId "
                + "and iLineStatus = 1 and iLineId <> @iLineId and date(dtEnd) = date(@dtPrevEnd)", a);
            if (iPrev == 0)
                return 0;
            // The earlier line takes this line's end and the sum of both prices, nulls as 0, so
            // 300 and 200 become 500. Its id is written into the SQL text directly.
            X("update Reservations set dtEnd = @dtEnd, cPrice = ifnull(cPrice, 0) + (select ifnull(cPrice, 0) from Reservations where iItemId = @iItemId and iLineId = @iLineId), dtUpdate = @dtNow, dtRepl = @dtNow, bForceOffLine = 1 "
                + "where iItemId = @iItemId and iLineId = " + iPrev, a);
            // This line is then set inactive rather than deleted.
            X("update Reservations set iLineStatus = 0, dtUpdate = @dtNow, dtRepl = @dtNow, bForceOffLine = 1 where iItemId = @iItemId and iLineId = @iLineId", a);
            return iPrev;
        }

        #endregion room moves

        /// <summary>
        /// sDate picks the date the range tests: creation time, the last night (By_dtEnd), or the
        /// order's start for any other choice.
        /// </summary>
        public override DataSet dsRptOrders(Int16 iItemId, Int16 iItemBranchId, RptOrders_ByWhat_e eByWhat, EldeTro.eOrderLineType_t eOrderLineType, DateTime dtStart, DateTime dtEnd, Int16 iOrderStatus, Int32 iClientId, Int32 iOrderId, List<int> lstOrderIds)
        {
            // One row per order: its columns, its lines' stay and persons, and what its receipts paid.
            String sDate = eByWhat == RptOrders_ByWhat_e.By_dtCreated ? "O.dtCreated" : eByWhat == RptOrders_ByWhat_e.By_dtEnd ? "R.dtLastNight" : "O.dtStart";
            // A list of order ids, or a single iOrderId above 0, replaces the date filter; with
            // neither, sDate must fall within the range. The ids go into the SQL as a comma list,
            // such as (5,8,13).
            String sIds = lstOrderIds == null || lstOrderIds.Count == 0 ? "" : " and O.iOrderId in (" + String.Join(",", lstOrderIds) + ")";
            // cDownPayment sums the order's active documents of the three receipt types. R is a
            // per-order summary of its active lines (first start, last night, persons, highest
            // board base), so an order with no active line still comes back with its own start and
            // zero persons. An iOrderStatus below 0 keeps every status.
            return Q("select O.iItemId, O.iOrderId, O.iLineType, O.iStatus, ifnull(O.iClientId, 0) as iClientId, ifnull(O.iAgentId, 0) as iAgentId, ifnull(O.iAdvertiserId, 0) as iAdvertiserId, "
                + "ifnull(O.iClerkId, 0) as iClerkId, ifnull(O.iCurrency, 0) as iCurrency, ifnull(O.iFlag, 0) as iFlag, ifnull(O.iResMode, 0) as iResMode, ifnull(O.iRooms, 0) as iRooms, "
                + "ifnull(O.iRoomStatus, 0) as iRoomStatus, ifnull(O.iSalesSegment, 0) as iSalesSegment, ifnull(O.iBoardBase, 0) as iBoardBase, ifnull(O.bPaid, 0) as bPaid, "
                + "ifnull(O.bPriceWithNoVat, 0) as bPriceWithNoVat, ifnull(O.cExchangeRate, 1) as cExchangeRate, ifnull(O.cPrice, 0) as cPrice, O.dtCreated, O.dtStart, ifnull(O.dtUpdate, O.dtCreated) as dtUpdate, "
                + "ifnull(R.R_dtStart, O.dtStart) as R_dtStart, date(ifnull(R.dtLastNight, O.dtStart), '+1 day') as dtCheckOut, ifnull(R.iAdults, 0) as iAdults, ifnull(R.iChilds, 0) as iChilds, "
                + "ifnull(R.iInfants, 0) as iInfants, ifnull(R.iAdults, 0) + ifnull(R.iChilds, 0) as iPersons, ifnull(R.iMaxBoardBase, 0) as iMaxBoardBase, "
                + "(select ifnull(sum(IH.cAmount), 0) from InvoiceHeader IH where IH.iResItemId = O.iItemId and IH.iOrderId = O.iOrderId and IH.bStatus = 1 and IH.iInvoiceType in (@r, @ir, @ipr)) as cDownPayment, C.sFullName "
                + "from Orders O left join (select iItemId, iOrderId, iLineType, min(dtStart) as R_dtStart, max(dtEnd) as dtLastNight, sum(ifnull(iAdults, 0)) as iAdults, sum(ifnull(iChilds, 0)) as iChilds, "
                + "sum(ifnull(iInfants, 0)) as iInfants, max(ifnull(iBoardBase, 0)) as iMaxBoardBase from Reservations where iLineStatus = 1 group by iItemId, iOrderId, iLineType) R "
                + "on R.iItemId = O.iItemId and R.iOrderId = O.iOrderId and R.iLineType = O.iLineType left join Clients C on C.iClientId = O.iClientId and C.iItemId = @iParentItemId "
                + "where O.iItemId = @iItemId and O.iLineType = @iLineType and (@iStatus < 0 or O.iStatus = @iStatus) and (@iClientId = 0 or O.iClientId = @iClientId) and (@iOrderId = 0 or O.iOrderId = @iOrderId)"
                + (sIds.Length > 0 || iOrderId > 0 ? "" : " and " + sDate + " >= @dtStart and " + sDate + " < @dtEnd") + sIds + " order by O.dtStart",
                "@iItemId", iItemId, "@iParentItemId", Item(iItemId).iParentItemId == 0 ? iItemId : Item(iItemId).iParentItemId, "@iLineType", (Int16)eOrderLineType, "@iStatus", iOrderStatus,
                "@iClientId", iClientId, "@iOrderId", iOrderId, "@dtStart", D0(dtStart), "@dtEnd", D1(dtEnd), "@r", (Int16)eInvoiceType_t.Reciept, "@ir", (Int16)eInvoiceType_t.InvoiceReciept,
                "@ipr", (Int16)eInvoiceType_t.Invoice_Plus_Reciept);
        }

        public override DataSet dsRoomStatus(Int16 iItemId)
        {
            // Room statuses of the item in id order.
            return Q("select * from RoomStatus where iItemId = @iItemId order by iStatusId", "@iItemId", iItemId);
        }

        public override bool SchedAutoRoomCleanings_OffLine(Int16 iItemId, Int32 a_iRefLineId)
        {
            // The clean types of the item give a cleaning on check-in day, every night after it and on
            // check-out day; the pending automatic cleanings of the line from today on are rescheduled.
            DataTable tRes = dsResLine(iItemId, a_iRefLineId).Tables[0];
            if (tRes.Rows.Count == 0)
                return false;
            DateTime dtStart = Convert.ToDateTime(tRes.Rows[0]["dtStart"]).Date, dtEnd = Convert.ToDateTime(tRes.Rows[0]["dtEnd"]).Date, dtToday = DateTime.Today;
            Int16 iRoomId = Convert.ToInt16(tRes.Rows[0]["iRoomId"]);
            bool bActive = Convert.ToInt16(tRes.Rows[0]["iLineStatus"]) == 1;

            // Pending automatic lines (bManualSched 0, status 1) from today on are set to status 0
            // first; past and manual cleanings stay as they are.
            X("update CleaningsLines set iLineStatus = 0, dtRepl = @dtNow where iItemId = @iItemId and iRefLineId = @iRefLineId and iRefType = 0 and bManualSched = 0 and iLineStatus = 1 and dtDate >= @dtToday",
                "@dtNow", DateTime.Now, "@iItemId", iItemId, "@iRefLineId", a_iRefLineId, "@dtToday", dtToday);
            // An inactive line, or one with no room, keeps only that cancelling step and still
            // counts as success.
            if (!bActive || iRoomId == 0)
                return true;

            bool b = true;
            foreach (DataRow dr in dsCleanTypes(iItemId).Tables[0].Rows)
            {
                Int16 iCleanId = Convert.ToInt16(dr["iCleanId"]);
                List<DateTime> lst = new List<DateTime>();
                // A clean type gives dates by the first of its flags that is set, in the order
                // check-in, check-out, daily. For a stay from day 10 with its last night on day
                // 12, check-in gives day 10, check-out gives day 13, and daily gives days 11 and
                // 12.
                if (Convert.ToBoolean(dr["bCheckIn"]))
                    lst.Add(dtStart);
                else if (Convert.ToBoolean(dr["bCheckOut"]))
                    lst.Add(dtEnd.AddDays(1));
                else if (Convert.ToBoolean(dr["bDaily"]))
                    for (DateTime d = dtStart.AddDays(1); d <= dtEnd; d = d.AddDays(1))
                        lst.Add(d);
                foreach (DateTime d in lst)
                {
                    // Dates before today are not scheduled.
                    if (d < dtToday)
                        continue;
                    object[] a = { "@iItemId", iItemId, "@iRefLineId", a_iRefLineId, "@dtDate", d, "@iCleanId", iCleanId, "@iRoomId", iRoomId, "@dtNow", DateTime.Now, "@iLineId", 0 };
                    // A matching automatic line for that day with a status below 2, including one
                    // just set to 0 above, is reused and reactivated instead of adding a second
                    // line.
                    Int32 iLineId = I("select iLineId from CleaningsLines where iItemId = @iItemId and iRefLineId = @iRefLineId and iRefType = 0 and date(dtDate) = date(@dtDate) and bManualSched = 0 and iLineStatus < 2", a);
                    if (iLineId > 0)
                        b &= X("update CleaningsLines set iCleanId = @iCleanId, iRoomId = @iRoomId, iLineStatus = 1, dtRepl = @dtNow where iItemId = @iItemId and iLineId = " + iLineId, a);
                    else
                    {
                        // The last argument slot, @iLineId, takes the new id from NextId for the
                        // insert.
                        a[a.Length - 1] = NextId("CleaningsLines", "iLineId", iItemId);
                        b &= X("insert into CleaningsLines (iLineId, iItemId, iRefType, bManualSched, iRoomId, iRefLineId, dtDate, iCleanId, iServiceWorker, iLineStatus, dtRepl) "
                            + "values (@iLineId, @iItemId, 0, 0, @iRoomId, @iRefLineId, @dtDate, @iCleanId, 0, 1, @dtNow)", a);
                    }
                }
            }
            // False when any single update or insert failed; the remaining writes still ran.
            return b;
        }

        #region coupons

        // The three parts of the coupons report are appended to each other column by column, so they
        // share one column list: where the coupon stands, what it paid for, and the coupon itself.
        private const String sCouponRpt = "select {0}.iItemId, {0}.iOrderId, {1} as iRefType, {2} as iTblLineId, {3} as iTblIndex, {4} as iReservationLineId, {5} as iSubItemId, {6} as iRoomId, "
            + "{7} as iExtraId, {8} as iPackageId, {9} as iQty, {10} as dtStart, {11} as cPrice, ifnull({12}.iCouponItemId, 0) as iCouponItemId, ifnull({12}.iCouponId, 0) as iCouponId, "
            + "ifnull({12}.sCouponNo, '') as sCouponNo, {14} as iCouponInvoiceId, {15} as bCouponRecieved, ifnull(O.iClientId, 0) as iClientId, "
            + "ifnull(O.iAgentId, 0) as iAgentId, {13} as iInvoiceInternalKey, 0 as iInvoiceId, 0 as iInvoiceType, CT.sDesc as sCouponDesc, ifnull(CT.iCouponCompanyId, 0) as iCouponCompanyId, "
            + "'' as sCouponCompany, ifnull(CT.bMyCoupon, 0) as bMyCoupon, ifnull(CT.iCouponType, 0) as iCouponType, ifnull(S.sName, '') as sSIName ";

        /// <summary>
        /// Joins the coupon type through the table named by {0}, whose iCouponItemId and iCouponId
        /// are read, and the room type through the column named by {1}. With "0", no room type
        /// matches and sSIName is empty.
        /// </summary>
        private const String sCouponRptJoins = "left join CouponTypes CT on CT.iItemId = {0}.iCouponItemId and CT.iCouponId = {0}.iCouponId left join SubItems S on S.iItemId = @iItemId and S.iSubItemId = {1} ";

        /// <summary>
        /// Rooms fill the format slots with table R, iRefType 1, the coupon line id as iTblLineId,
        /// one unit per line and R.dtStart as the date. The coupon fields come from the
        /// ResLinesLines coupon line (iLineType 1).
        /// </summary>
        public override DataSet dsRptCoupons_Rooms(Int16 iItemId, Int16 iInvoiceItemId, DateTime dtStart, DateTime dtEnd)
        {
            return Q(String.Format(sCouponRpt, "R", 1, "RLL.iLineId", 0, "R.iLineId", "R.iSubItemId", "R.iRoomId", 0, "ifnull(R.iPackageId, 0)", 1, "R.dtStart", "ifnull(R.cPrice, 0)", "RLL", 0, "ifnull(RLL.iCouponInvoiceId, 0)", "ifnull(RLL.bCouponRecieved, 0)")
                + "from Reservations R inner join ResLinesLines RLL on RLL.iItemId = R.iItemId and RLL.iReservationLineId = R.iLineId and RLL.iLineType = 1 "
                + "inner join Orders O on O.iItemId = R.iItemId and O.iOrderId = R.iOrderId and O.iLineType = R.iLineType " + String.Format(sCouponRptJoins, "RLL", "R.iSubItemId")
                + "where R.iItemId = @iItemId and R.iLineStatus = 1 and R.dtStart < @dtEnd and max(R.dtEnd, R.dtStart) >= @dtStart order by R.dtStart", "@iItemId", iItemId, "@dtStart", D0(dtStart), "@dtEnd", D1(dtEnd));
        }

        public override DataSet dsRptCoupons_Adds(Int16 iItemId, Int16 iInvoiceItemId, DateTime dtStart, DateTime dtEnd)
        {
            // Extras fill the slots with iRefType 2, their own line id, quantity, date and amount,
            // and only lines marked bCoupon are taken; their coupon columns come from the Adds row
            // itself.
            return Q(String.Format(sCouponRpt, "A", 2, "A.iLineId", 0, "ifnull(A.iReservationLineId, 0)", "ifnull(A.iSubItemId, 0)", "ifnull(A.iRoomId, 0)", "A.iExtraId", "ifnull(A.iPackageId, 0)", "ifnull(A.iQty, 0)", "A.dtValue", "ifnull(A.cAdds, 0)", "A", 0, "ifnull(A.iCouponInvoiceId, 0)", "ifnull(A.bCouponRecieved, 0)")
                + "from Adds A inner join Orders O on O.iItemId = A.iItemId and O.iOrderId = A.iOrderId and O.iLineType = A.iLineType " + String.Format(sCouponRptJoins, "A", "A.iSubItemId")
                + "where A.iItemId = @iItemId and A.iLineStatus = 1 and A.bCoupon = 1 and A.dtValue >= @dtStart and A.dtValue < @dtEnd order by A.dtValue", "@iItemId", iItemId, "@dtStart", D0(dtStart), "@dtEnd", D1(dtEnd));
        }

        /// <summary>
        /// Uses iRefType 3. The invoice key fills both iInvoiceInternalKey and iCouponInvoiceId,
        /// and bCouponRecieved is a constant 1. Only invoices issued by iInvoiceItemId for this
        /// item with a null or 0 order id are taken.
        /// </summary>
        public override DataSet dsRptCoupons_CashRegistr(Int16 iItemId, Int16 iInvoiceItemId, DateTime dtStart, DateTime dtEnd)
        {
            // Coupons sold or used at the cash register: invoice lines that name a coupon.
            return Q(String.Format(sCouponRpt, "IH", 3, "IL.iLineId", 0, 0, 0, 0, "ifnull(IL.iRefId, 0)", 0, "ifnull(IL.iQty, 0)", "IH.dtCreated", "ifnull(IL.cAmount, 0)", "IL", "IH.iInvoiceInternalKey", "IH.iInvoiceInternalKey", 1)
                + "from InvoiceHeader IH inner join InvoiceLines IL on IL.iItemId = IH.iItemId and IL.iInvoiceInternalKey = IH.iInvoiceInternalKey left join Orders O on O.iItemId = IH.iResItemId and O.iOrderId = IH.iOrderId and O.iLineType = 0 "
                + String.Format(sCouponRptJoins, "IL", "0") + "where IH.iItemId = @iInvItemId and IH.iResItemId = @iItemId and ifnull(IL.iCouponId, 0) > 0 and ifnull(IH.iOrderId, 0) = 0 and IH.dtCreated >= @dtStart and IH.dtCreated < @dtEnd",
                "@iItemId", iItemId, "@iInvItemId", iInvoiceItemId, "@dtStart", D0(dtStart), "@dtEnd", D1(dtEnd));
        }

        public override DataSet dsInvoiceLines_By_iBaseDocType_dtCreated(Int16 iInvoiceItemId, Int16 iBaseDocType, DateTime dtCreated)
        {
            // Active invoice lines of one base document type created at or after dtCreated, with
            // iRefId also returned as iTblLineId.
            return Q("select IL.*, IL.iRefId as iTblLineId from InvoiceLines IL inner join InvoiceHeader IH on IH.iItemId = IL.iItemId and IH.iInvoiceInternalKey = IL.iInvoiceInternalKey "
                + "where IL.iItemId = @iItemId and IL.iBaseDocType = @iBaseDocType and IH.dtCreated >= @dtCreated and IH.bStatus = 1", "@iItemId", iInvoiceItemId, "@iBaseDocType", iBaseDocType, "@dtCreated", dtCreated);
        }

        public override DataSet dsAddsFormCoupon(Int16 ItemId, Int16 CouponId, String CouponNo)
        {
            // Returns the same rows as dsCouponLines for these arguments.
            return dsCouponLines(ItemId, CouponId, CouponNo);
        }

        public override DataSet dsCouponHeader(Int16 ItemId, Int16 CouponId)
        {
            // An iCouponId of 0 returns every coupon header of the item.
            return Q("select * from CouponHeader where iItemId = @iItemId and (@iCouponId = 0 or iCouponId = @iCouponId)", "@iItemId", ItemId, "@iCouponId", CouponId);
        }

        public override bool UpdResLinesLines_iCouponInvoiceId(Int16 ItemId, Int16 iCouponType, Int32 iTblLineId, Int16 iTblIndex, Int32 iInvoiceInternalKey)
        {
            // Online, the server records the invoice key; offline, it is written locally below.
            if (bOnLine)
                return _Service.UpdResLinesLines_iCouponInvoiceId(ItemId, iCouponType, iTblLineId, iTblIndex, iInvoiceInternalKey);
            // A room's coupon is line iTblIndex of the room line's coupons; an extra's coupon stands on the extra itself.
            if (iCouponType == (Int16)eRefType_t.AddsLine)
                return X("update Adds set iCouponInvoiceId = @iKey, dtRepl = @dtNow, bForceOffLine = 1 where iItemId = @iItemId and iLineId = @iLineId", "@iKey", iInvoiceInternalKey, "@dtNow", DateTime.Now, "@iItemId", ItemId, "@iLineId", iTblLineId);
            return X("update ResLinesLines set iCouponInvoiceId = @iKey, dtRepl = @dtNow where iItemId = @iItemId and iReservationLineId = @iLineId and iLineType = @iCoupon and iLineId = @iIndex",
                "@iKey", iInvoiceInternalKey, "@dtNow", DateTime.Now, "@iItemId", ItemId, "@iLineId", iTblLineId, "@iCoupon", (Int16)eResLinesLines_LineType_t.Coupon, "@iIndex", iTblIndex);
        }

        #endregion coupons

        public override DataSet dsItemSalePrice(Int16 iItemId, bool bNextYear, int iFlag)
        {
            // The window is the current calendar year, or the next one with bNextYear, and takes
            // price rows overlapping it. An iFlag of 0 keeps every row; otherwise a row needs at
            // least one bit in common, so iFlag 4 keeps a row flagged 6 but not one flagged 1.
            Int32 iYear = DateTime.Today.Year + (bNextYear ? 1 : 0);
            return Q("select * from ItemPrice where iItemId = @iItemId and dtStart < @dtEnd and dtEnd >= @dtStart and (@iFlag = 0 or (ifnull(iFlag, 0) & @iFlag) > 0) order by iSubItemId, dtStart",
                "@iItemId", iItemId, "@dtStart", new DateTime(iYear, 1, 1), "@dtEnd", new DateTime(iYear + 1, 1, 1), "@iFlag", iFlag);
        }

        public override DataSet IIGeneral(Int16 iItemId, Int16 iItemBranchId, Int16 iLang)
        {
            // Returns dsResItemInfo for the same item, branch and language.
            return dsResItemInfo(iItemId, iItemBranchId, iLang);
        }

        public override DataSet dsActvRistrictions(Int16 iItemId, DateTime dtStart, Int16 iExtraId)
        {
            // Restrictions in force on dtStart, both ends included; an iExtraId of 0 takes every
            // extra.
            return Q("select * from ActvRistrictions where iItemId = @iItemId and (@iExtraId = 0 or iExtraId = @iExtraId) and dtStart <= @dtStart and dtEnd >= @dtStart",
                "@iItemId", iItemId, "@iExtraId", iExtraId, "@dtStart", dtStart);
        }

        public override DataSet Proc_Calendar(Int16 iItemId, String sToken, Int16 iMonth, Int16 iYear, Int16 iChnlMgrRoomType, Int32 iSubItemId, List<int> lstSubItems, bool bWithLasyDayOfPrevMonth, Int16 iItemBranchId)
        {
            // Per room type and day of the month: rooms, and rooms taken that night.
            DateTime dtStart = new DateTime(iYear, iMonth, 1);
            // With bWithLasyDayOfPrevMonth, the days start one day before the 1st, so a 30-day
            // month yields 31 day rows per room type.
            if (bWithLasyDayOfPrevMonth)
                dtStart = dtStart.AddDays(-1);
            // dtEnd is the 1st of the next month and is excluded, so the day loop stops on the
            // month's last day.
            DateTime dtEnd = new DateTime(iYear, iMonth, 1).AddMonths(1);
            String sIds = lstSubItems == null || lstSubItems.Count == 0 ? "" : " and S.iSubItemId in (" + String.Join(",", lstSubItems) + ")";
            DataSet ds = Q("select S.iSubItemId, S.sName, S.iQty from SubItems S where S.iItemId = @iItemId and (@iSubItemId = 0 or S.iSubItemId = @iSubItemId) and (@iBranch = 0 or S.iItemBranchId = @iBranch)" + sIds + " order by S.iSort",
                "@iItemId", iItemId, "@iSubItemId", iSubItemId, "@iBranch", iItemBranchId);
            DataTable t = new DataTable("Days");
            t.Columns.Add("iSubItemId", typeof(Int32));
            t.Columns.Add("dtDate", typeof(DateTime));
            t.Columns.Add("iQty", typeof(Int32));
            t.Columns.Add("iTaken", typeof(Int32));
            // Lines are read once for the whole span; the day before dtEnd, the last day shown, is
            // passed as the end.
            DataTable tRes = dsResLines(iItemId, 0, dtStart, dtEnd.AddDays(-1)).Tables[0];
            // Each day row counts the active lines of the room type with dtStart on or before that
            // day and dtEnd on or after it. Dates go into the DataTable filter as #MM/dd/yyyy#,
            // the literal form DataTable.Select reads whatever the machine's culture.
            foreach (DataRow s in ds.Tables[0].Rows)
                for (DateTime d = dtStart; d < dtEnd; d = d.AddDays(1))
                    t.Rows.Add(s["iSubItemId"], d, s["iQty"], tRes.Select("iLineStatus = 1 and iSubItemId = " + s["iSubItemId"] + " and dtStart <= #" + d.ToString("MM/dd/yyyy") + "# and dtEnd >= #" + d.ToString("MM/dd/yyyy") + "#").Length);
            // The day table is added to the room types' set, so the result holds two tables: the
            // SubItems rows and Days.
            ds.Tables.Add(t);
            return ds;
        }

        public override DataSet dsSearch_Orders(Int16 iItemId, eSearchEntity_t eSearchEntity, String sValue)
        {
            String sWhere;
            // Each search kind chooses one condition on the order; ids and the price are cast to
            // text and compared with the search text.
            switch (eSearchEntity)
            {
                case eSearchEntity_t.ReservauionId: sWhere = "cast(O.iOrderId as text) = @s"; break;
                case eSearchEntity_t.ClientId: sWhere = "cast(O.iClientId as text) = @s"; break;
                case eSearchEntity_t.dtStart: sWhere = "date(O.dtStart) = date(@s)"; break;
                case eSearchEntity_t.AgentOrderId: sWhere = "O.sAgentOrderId = @s"; break;
                case eSearchEntity_t.Price: sWhere = "cast(O.cPrice as text) = @s"; break;
                // A coupon number matches when any coupon line of any of the order's reservation
                // lines carries it.
                case eSearchEntity_t.Coupon: sWhere = "exists (select 1 from ResLinesLines RLL inner join Reservations R on R.iItemId = RLL.iItemId and R.iLineId = RLL.iReservationLineId where R.iItemId = O.iItemId and R.iOrderId = O.iOrderId and RLL.sCouponNo = @s)"; break;
                // Any other kind searches for the text anywhere in the client's full name.
                default: sWhere = "C.sFullName like '%' || @s || '%'"; break;
            }
            // Clients are read under the parent item when there is one; the newest start comes
            // first.
            return Q("select O.*, C.sFullName from Orders O left join Clients C on C.iClientId = O.iClientId and C.iItemId = @iParentItemId where O.iItemId = @iItemId and " + sWhere + " order by O.dtStart desc",
                "@iItemId", iItemId, "@iParentItemId", Item(iItemId).iParentItemId == 0 ? iItemId : Item(iItemId).iParentItemId, "@s", sValue ?? "");
        }

        public override DataSet dsMealsSeatsRestrictions(Int16 iItemId, DateTime dtDate, Int16 iMealType)
        {
            // Persons (adults and children) already booked per seat for active extras of that meal
            // type on the given day.
            return Q("select T.iSeat, sum(ifnull(T.iAdults, 0) + ifnull(T.iChilds, 0)) as iPersons from AddsMealsTiming T inner join Adds A on A.iItemId = T.iItemId and A.iLineId = T.iAddsLineId "
                + "inner join ItemExtrasPriceList E on E.iItemId = A.iItemId and E.iExtraId = A.iExtraId where T.iItemId = @iItemId and A.iLineStatus = 1 and E.iExtraType = @iMealType and T.dtDate >= @dtStart and T.dtDate < @dtEnd group by T.iSeat",
                "@iItemId", iItemId, "@iMealType", iMealType, "@dtStart", D0(dtDate), "@dtEnd", D1(dtDate));
        }

        #region income report

        // Columns of one income line: the order (O), the reservation line (R) and, for extras, the extra line (A).
        private const String sIncomeOrder = "O.iItemId, O.iStatus, O.iOrderId, O.iLineType, ifnull(O.iResMode, 0) as iResMode, ifnull(O.bPriceWithNoVat, 0) as bPriceWithNoVat, ifnull(O.cDiscount, 0) as dcODiscount, "
            + "ifnull(O.cPrice, 0) as dcOPrice, ifnull(O.cVat, 0) as dcOVat, ifnull(O.cExchangeRate, 1) as cExchangeRate, ifnull(O.cExchangeRate, 1) as cExchangeRate_StatAuto, ifnull(O.iClientId, 0) as iClientId, "
            + "ifnull(O.iAgentId, 0) as iAgentId, ifnull(O.iAdvertiserId, 0) as iAdvertiserId, ifnull(O.iSelfCustFld_0, 0) as iSelfCustFld_0, ifnull(O.iSelfCustFld_1, 0) as iSelfCustFld_1, ifnull(O.iSelfCustFld_2, 0) as iSelfCustFld_2, "
            + "ifnull(O.iPayClientId, 0) as iPayClientId, ifnull(O.iCompanyId, 0) as iCompanyId, ifnull(O.iSalesSegment, 0) as iSalesSegment, ifnull(O.iClerkId, 0) as iClerkId, ifnull(O.iPriceLevel, 0) as iPriceLevel, "
            + "0 as iCallCenter, 0 as iOSaleId, ifnull(O.iBoardBase, 0) as iO_BoardBase, ifnull(O.iOTH_HU, 0) as iOTH_HU, ifnull(O.bPaid, 0) as bPaid, O.dtCreated, ifnull(O.dtUpdate, O.dtCreated) as dtUpdate, "
            + "ifnull(O.cPropertyOwnerFixed, 0) as cPropertyOwnerFixed, ifnull(O.cAgentFixed, 0) as cAgentFixed, ifnull(O.iCurrency, 0) as iOCurrency, ";

        /// <summary>
        /// Reservation columns of an income line. For extras with no room line, the left join finds
        /// no reservation, and these columns read 0 or null.
        /// </summary>
        private const String sIncomeRes = "ifnull(R.iResLineId, 0) as iResLineId, ifnull(R.iSubItemId, 0) as iSubItemId, ifnull(R.iRoomId, 0) as iRoomId, ifnull(R.iRoomStatus, 0) as iRoomStatus, "
            + "ifnull(R.cDiscount, 0) as dcRDiscount, ifnull(R.iBoardBase, 0) as iR_BoardBase, 0 as iRSaleId, R.dtStart as R_dtStart, R.dtEnd as R_dtEnd ";

        private String IncomeWhere(cStat2_ReportType_e eReportType, bool bIncludeCancelaed, String sRange)
        {
            String sDate = eReportType == cStat2_ReportType_e.ByDtCreated ? "O.dtCreated >= @dtStart and O.dtCreated < @dtEnd"
                : eReportType == cStat2_ReportType_e.ByDtStart ? "O.dtStart >= @dtStart and O.dtStart < @dtEnd" : sRange;
            return " and (O.iItemId = @iItemId or (@bHO = 1 and O.iItemId in (select iItemId from Items where iParentItemId = @iItemId))) and (@iOrderId = 0 or O.iOrderId = @iOrderId) "
                + (bIncludeCancelaed ? "" : "and O.iStatus = 1 ") + "and " + sDate;
        }

        /// <summary>
        /// Name/value pairs for IncomeWhere and the extra filter; the room-line and extras queries
        /// pass the same set.
        /// </summary>
        private object[] IncomeArgs(Int16 iItemId, bool bHeadOffice, DateTime dtStart, DateTime dtEnd, Int16 iExtraId, Int32 iOrderId)
        {
            return new object[] { "@iItemId", iItemId, "@bHO", bHeadOffice, "@dtStart", D0(dtStart), "@dtEnd", D1(dtEnd), "@iExtraId", iExtraId, "@iOrderId", iOrderId };
        }

        public override DataSet dsRptIncome_Lina(Int16 iItemId, bool bHeadOffice, cStat2_ReportType_e eReportType, DateTime dtStart, DateTime dtEnd, DateTime dtTimePoint, bool bByPackages, bool bIncludeCancelaed, bool bIgnoreProfitCenters, Int16 iExtraId, Int32 iOrderId)
        {
            // One row per room line; the extras columns are those of the room's package header, if any.
            return Q("select " + sIncomeOrder + sIncomeRes + ", R.dtStart, R.dtEnd, R.iLineId as iReservationLineId, ifnull(R.cPrice, 0) as dcRPrice, ifnull(R.cMidaliaCommission, 0) as cMidaliaCommission, "
                + "ifnull(R.iAdults, 0) as iAdults, ifnull(R.iChilds, 0) as iChilds, ifnull(R.iInfants, 0) as iInfants, ifnull(R.iClientId, 0) as R_iClientId, ifnull(R.bCoupon, 0) as bCoupon, ifnull(O.iCurrency, 0) as iCurrency, "
                + "0 as iAddsLineId, '' as sAddsRemark, ifnull(R.iPackageId, 0) as A_iPackageId, 0 as A_bIsPackageHeader, 0 as iPackageParentLineId, 0 as iExtraId, ifnull(O.iCurrency, 0) as iACurrency, 0 as cAdds, 0 as iQty, 0 as iCouponId, 0 as iCouponItemId "
                + "from Reservations R inner join Orders O on O.iItemId = R.iItemId and O.iOrderId = R.iOrderId and O.iLineType = R.iLineType where R.iLineType = 0 and R.iLineStatus = 1"
                + IncomeWhere(eReportType, bIncludeCancelaed, "R.dtStart < @dtEnd and max(R.dtEnd, R.dtStart) >= @dtStart"), IncomeArgs(iItemId, bHeadOffice, dtStart, dtEnd, iExtraId, iOrderId));
        }

        private DataSet IncomeExtras(bool bRoomExtras, Int16 iItemId, bool bHeadOffice, cStat2_ReportType_e eReportType, DateTime dtStart, DateTime dtEnd, bool bIncludeCancelaed, Int16 iExtraId, Int32 iOrderId)
        {
            return Q("select " + sIncomeOrder + sIncomeRes + ", A.iLineId as iAddsLineId, ifnull(A.sRemark, '') as sAddsRemark, ifnull(A.iPackageId, 0) as A_iPackageId, ifnull(A.bIsPackageHeader, 0) as A_bIsPackageHeader, "
                + "ifnull(A.iPackageParentLineId, 0) as iPackageParentLineId, A.iExtraId, ifnull(A.iCurrency, ifnull(O.iCurrency, 0)) as iACurrency, ifnull(A.iCurrency, ifnull(O.iCurrency, 0)) as iCurrency, ifnull(A.cAdds, 0) as cAdds, ifnull(A.iQty, 0) as iQty, "
                + "ifnull(A.iCouponId, 0) as iCouponId, ifnull(A.iCouponItemId, 0) as iCouponItemId, ifnull(A.iReservationLineId, 0) as iReservationLineId, 0 as dcRPrice, ifnull(A.cMidaliaCommission, 0) as cMidaliaCommission, "
                + "ifnull(A.iQty_Adult, 0) as iAdults, ifnull(A.iQty_Child, 0) as iChilds, 0 as iInfants, 0 as R_iClientId, ifnull(A.bCoupon, 0) as bCoupon, A.dtValue "
                + "from Adds A inner join Orders O on O.iItemId = A.iItemId and O.iOrderId = A.iOrderId and O.iLineType = A.iLineType left join Reservations R on R.iItemId = A.iItemId and R.iLineId = A.iReservationLineId "
                + "where A.iLineStatus = 1 and (@iExtraId <= 0 or A.iExtraId = @iExtraId) and " + (bRoomExtras ? "A.iReservationLineId > 0" : "ifnull(A.iReservationLineId, 0) = 0")
                + IncomeWhere(eReportType, bIncludeCancelaed, "A.dtValue >= @dtStart and A.dtValue < @dtEnd"), IncomeArgs(iItemId, bHeadOffice, dtStart, dtEnd, iExtraId, iOrderId));
        }

        public override DataSet dsRptIncome_RoomExtras(Int16 iItemId, bool bHeadOffice, cStat2_ReportType_e eReportType, DateTime dtStart, DateTime dtEnd, DateTime dtTimePoint, bool bByPackages, bool bIncludeCancelaed, bool bIgnoreProfitCenters, Int16 iExtraId, Int32 iOrderId)
        {
            // Extras tied to a room line.
            return IncomeExtras(true, iItemId, bHeadOffice, eReportType, dtStart, dtEnd, bIncludeCancelaed, iExtraId, iOrderId);
        }

        public override DataSet dsRptIncome_ResExtras(Int16 iItemId, bool bHeadOffice, cStat2_ReportType_e eReportType, DateTime dtStart, DateTime dtEnd, DateTime dtTimePoint, bool bByPackages, bool bIncludeCancelaed, bool bIgnoreProfitCenters, Int16 iExtraId, Int32 iOrderId)
        {
            // Extras of the order with no room line.
            return IncomeExtras(false, iItemId, bHeadOffice, eReportType, dtStart, dtEnd, bIncludeCancelaed, iExtraId, iOrderId);
        }

        #endregion income report
    }
}
