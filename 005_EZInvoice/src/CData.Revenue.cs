/*
 * Reads the invoice lines of one invoice item for revenue reports. The two shorter overloads pass
 * 0 for the item and extra filters and call the full one. The full overload builds a single SQL
 * statement and adds exclusions for coupon and utilisation lines according to eInclude. It then
 * fills a DataSet with parameters. The end date is taken as a whole day: dtEnd.Date plus one day
 * with "<", so an end of the 31st at 15:00 still includes all of the 31st.
 */
using System;
using System.Collections.Generic;
using System.Data;
using EldeTro;
using EZdb;
using EZMisc;

namespace EZInvoice
{
    public static partial class CData
    {
        public static DataSet dsRptRevenueByInv(CInfoToken Token, CMdb mdb, bool bHeadOffice, short iInvoiceItemId, string sRptName, DateTime dtStart, DateTime dtEnd,
            eIncludeCouponsAndMimushim_t eInclude, bool bSettledOnly)
        {
            return dsRptRevenueByInv(Token, mdb, bHeadOffice, iInvoiceItemId, sRptName, dtStart, dtEnd, eInclude, bSettledOnly, 0, 0);
        }

        /// <summary>
        /// Narrows the report to one reservation item; iExtraId 0 still keeps every extra.
        /// </summary>
        public static DataSet dsRptRevenueByInv(CInfoToken Token, CMdb mdb, bool bHeadOffice, short iInvoiceItemId, string sRptName, DateTime dtStart, DateTime dtEnd,
            eIncludeCouponsAndMimushim_t eInclude, bool bSettledOnly, short iResItemId)
        {
            return dsRptRevenueByInv(Token, mdb, bHeadOffice, iInvoiceItemId, sRptName, dtStart, dtEnd, eInclude, bSettledOnly, iResItemId, 0);
        }

        /// <summary>
        /// Revenue by invoice line between the dates: per line its item and reference
        /// (iResItemId, iRefType, iItemInternalKey = extra/room), the taxable and exempt amounts
        /// without VAT (cSumHayav, cSumPatur) and the VAT (cSumVat) in local currency, credits
        /// negative; bCashReg = 1 for documents of a cash register. Coupon and utilisation lines
        /// are left out unless eInclude takes them; bSettledOnly keeps paid documents only.
        /// iResItemId / iExtraId (0 = all) narrow it to one item / one extra.
        /// </summary>
        public static DataSet dsRptRevenueByInv(CInfoToken Token, CMdb mdb, bool bHeadOffice, short iInvoiceItemId, string sRptName, DateTime dtStart, DateTime dtEnd,
            eIncludeCouponsAndMimushim_t eInclude, bool bSettledOnly, short iResItemId, int iExtraId)
        {
            // A credit's amounts are multiplied by -1. For example, a credit line with cLineAmount
            // 117, cLineAmount_NoVat 100 and a non-zero cVat gives cSumHayav -100, cSumPatur 0 and
            // cSumVat -17. Orders is left-joined, so lines with no matching order stay, with
            // iPriceLevel and iAgentId 0. bSettledOnly depends on bHasTenderLines, which
            // Calc_bHasTenderLines sets.
            string sSql = "select L.iResItemId, L.iItemInternalKey, L.iRefType, L.iRefId, L.iQty, L.iCurrency, L.cExchangeRate, L.cDiscount, H.iInvoiceInternalKey, H.iInvoiceType,"
                + " H.iOrderId, H.iClientId, H.iCashRegistrNo, H.iSalesSegment, H.dtCreated as dtValue, ifnull(O.iPriceLevel, 0) as iPriceLevel, ifnull(O.iAgentId, 0) as iAgentId,"
                + " case when H.iCashRegistrNo > 0 then 1 else 0 end as bCashReg,"
                + " case when L.cVat <> 0 then L.cLineAmount_NoVat * (case when H.iInvoiceType = @iCredit then -1 else 1 end) else 0 end as cSumHayav,"
                + " case when L.cVat = 0 then L.cLineAmount_NoVat * (case when H.iInvoiceType = @iCredit then -1 else 1 end) else 0 end as cSumPatur,"
                + " (L.cLineAmount - L.cLineAmount_NoVat) * (case when H.iInvoiceType = @iCredit then -1 else 1 end) as cSumVat"
                + " from InvoiceLines L inner join InvoiceHeader H on H.iItemId = L.iItemId and H.iInvoiceInternalKey = L.iInvoiceInternalKey"
                + " left join Orders O on O.iItemId = H.iResItemId and O.iOrderId = H.iOrderId and O.iLineType = 0"
                + " where H.iItemId = @iItemId and H.iInvoiceType in (@iInvoice, @iInvoiceReciept, @iCredit) and H.dtCreated >= @dtStart and H.dtCreated < @dtEnd"
                + " and (@iResItemId = 0 or L.iResItemId = @iResItemId) and (@iExtraId = 0 or L.iItemInternalKey = @iExtraId)"
                + (bSettledOnly ? " and H.bHasTenderLines = 1" : "");
            // Coupon lines of all three coupon reference types are dropped unless eInclude is
            // Coupons or Both. The enum values are written into the SQL as integers.
            if (eInclude != eIncludeCouponsAndMimushim_t.Coupons && eInclude != eIncludeCouponsAndMimushim_t.Both)
                sSql += " and L.iRefType not in (" + (int)eRefType_t.Coupon + "," + (int)eRefType_t.ItemCoupon + "," + (int)eRefType_t.ChainCoupon + ")";
            // Utilisation lines are dropped unless eInclude is Mimushim or Both, so Both keeps
            // coupon and utilisation lines alike.
            if (eInclude != eIncludeCouponsAndMimushim_t.Mimushim && eInclude != eIncludeCouponsAndMimushim_t.Both)
                sSql += " and L.iRefType <> " + (int)eRefType_t.MimushExtraLine;

            // Documents that bring revenue, and the credits that take it back.
            return mdb.Fill(sSql, new[] {
                new EzSqlParam(SqlDbType.SmallInt, iInvoiceItemId, "@iItemId"), new EzSqlParam(SqlDbType.Int, (int)eInvoiceType_t.Invoice, "@iInvoice"),
                new EzSqlParam(SqlDbType.Int, (int)eInvoiceType_t.InvoiceReciept, "@iInvoiceReciept"), new EzSqlParam(SqlDbType.Int, (int)eInvoiceType_t.InvoiceCredit, "@iCredit"),
                new EzSqlParam(SqlDbType.DateTime, dtStart, "@dtStart"), new EzSqlParam(SqlDbType.DateTime, dtEnd.Date.AddDays(1), "@dtEnd"),
                new EzSqlParam(SqlDbType.SmallInt, iResItemId, "@iResItemId"), new EzSqlParam(SqlDbType.Int, iExtraId, "@iExtraId") });
        }
    }
}
