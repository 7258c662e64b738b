/*
 * Sends rows from a local database to a remote web service, one table at a time, each field
 * converted and passed to a matching service call, with a positive return taken as success.
 * ReplByLocal is the entry point for transactional data: it switches the token to offline mode,
 * builds one CWebService and calls the senders in a fixed order (orders, reservations and their
 * sub-lines, extras, clients, per-item invoices and invoice joins, then activity and worker
 * tables), each gated on the result before it. Most senders pick rows whose dtRepl (for some
 * tables also dtUpdate) falls in the dtStart–dtEnd window. ReplByLocal_OtherTables is a separate
 * entry point for reference and settings tables scoped to the token's item and its parents; it
 * raises dtStart to a floor and, when dtStart is at or before a fixed cutoff, also resends whole
 * tables. SQL is built by replacing @-placeholders with literal text, not by bound parameters.
 */
using RalteRia.Data;
using System.Collections.Generic;
using GalvaRix;
using EldeTro;
using EZdb;
using EZMisc;
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace MidaLia
{
    /// <summary>
    /// Holds only static methods and no fields; every call receives its token, database wrapper and
    /// service, or builds a service from the token, so nothing is shared between calls apart from
    /// what those objects carry.
    /// </summary>
    public static class CReplByLocal
    {
        /// <summary>
        /// Runs the transactional senders in order and returns true only when every gated step
        /// succeeded. The token's eAppMode is set to OffLine before any sender runs and is set back
        /// to OnLine only on failure, so after a successful run the caller is left in OffLine mode.
        /// Any exception from a sender without its own catch is logged and turned into false, which
        /// also restores OnLine.
        /// </summary>
        public static bool ReplByLocal(CInfoToken _Token, CMdb _mdb, DateTime dtStart, DateTime dtEnd)
        {
            // The item list is read before the try, so an exception from this query reaches the
            // caller directly, with eAppMode still untouched; each item id found here later drives
            // one invoice transfer pass.
            string sSql = "select iItemId from Items";
            DataSet ds = _mdb.ds(sSql);
            short iItemId;
            bool bSucc = true;
            // ws starts null and is assigned only inside the try; every sender below receives this
            // one instance for the whole run.
            CWebService ws = null;
            try
            {
                // The mode is changed before the CWebService is created from the same token; the
                // failure path after the catch undoes it.
                _Token.eAppMode = AppMode.OffLine;
                ws = new CWebService(_Token);
                // Orders come first; reservations, extras, clients and invoices are sent only when
                // the order pass returned true, so a rejected order row stops everything after it.
                bSucc = ReplByLocal_Orders(_Token, ws, _mdb, dtStart, dtEnd);
                if (bSucc)
                {
                    // Reservations run only after every order row went through; an exception
                    // inside them is handled by their own catch and comes back as false.
                    bSucc = ReplByLocal_Reservations(ws, _mdb, dtStart, dtEnd);
                    if (bSucc)
                    {
                        if (bSucc)
                        {
                            // Runs only after the reservation pass returned true; it reselects the
                            // same reservation window through a join, so it covers the sub-lines
                            // of the reservations just sent.
                            bSucc = ReplByLocal_ResLinesLines(ws, _mdb, dtStart, dtEnd);
                            if (bSucc)
                            {
                                // Adds rows are sent next; the meal timing rows of each Adds row
                                // are written inside that same call, keyed by the id the service
                                // returns.
                                bSucc = ReplByLocal_Adds(ws, _mdb, dtStart, dtEnd);
                                if (bSucc)
                                {
                                    // AddsLinesLines runs only when Adds succeeded; its window is
                                    // Adds.dtUpdate after dtStart rather than the dtStart–dtEnd
                                    // range.
                                    bSucc = ReplByLocal_AddsLinesLines(ws, _mdb, dtStart, dtEnd);
                                }
                                if (bSucc)
                                {
                                    // Clients are sent once the extras passes succeed; the clients
                                    // result gates the invoice loop through that loop's condition,
                                    // so a failed client pass skips every invoice.
                                    bSucc = ReplByLocal_Clients(_Token, ws, _mdb, dtStart, dtEnd);
                                    // Walks every local item id; the condition stops at the first
                                    // item whose invoice or invoice-join transfer returned false.
                                    // With an empty Items table the body never runs and bSucc
                                    // keeps the clients result.
                                    for (int i = 0; bSucc && i < ds.Tables[0].Rows.Count; ++i)
                                    {
                                        // Convert.ToInt16 throws for a null or out-of-range item
                                        // id, which lands in the catch and fails the whole run.
                                        iItemId = Convert.ToInt16(ds.Tables[0].Rows[i]["iItemId"]);
                                        // This block shifts keys only for the item id in its WHERE
                                        // clauses, and it runs only when the outer item id equals
                                        // 222. The two updates on each key add 1085 and then
                                        // subtract 1000, a net shift of 85. For example, key 11800
                                        // becomes 12885 and then 11885. The second update still
                                        // matches because the shifted key stays above 11784. A
                                        // param marks the shift as done, so later runs skip it.
                                        if (iItemId == 222 && _mdb.GetParam("bInvKeysShifted_8547") != true.ToString())
                                        {
                                            // The invoice number column is shifted by 85 in one
                                            // step and only for rows of iInvoiceType 2, while the
                                            // internal key updates below touch every invoice type.
                                            // Because this statement runs before the key updates,
                                            // its filter on iInvoiceInternalKey above 11784 still
                                            // sees the unshifted keys.
                                            sSql = "update InvoiceHeader set iInvoiceId = iInvoiceId + 85 " +
                                                " where iItemId = 8547 and iInvoiceInternalKey > 11784 and iInvoiceType = 2";
                                            // Each ExecuteSQL result is stored in bSucc and then
                                            // replaced by the next statement, and the invoice
                                            // transfer below assigns bSucc again, so these results
                                            // don't decide whether the loop continues.
                                            bSucc = _mdb.ExecuteSQL(sSql);
                                            sSql = "update InvoiceHeader set iInvoiceInternalKey = iInvoiceInternalKey + 1085 where iItemId = 8547 and iInvoiceInternalKey > 11784";
                                            bSucc = _mdb.ExecuteSQL(sSql);
                                            sSql = "update InvoiceHeader set iInvoiceInternalKey = iInvoiceInternalKey - 1000 where iItemId = 8547 and iInvoiceInternalKey > 11784";
                                            bSucc = _mdb.ExecuteSQL(sSql);

                                            // InvoiceLines gets the same +1085 then −1000 pair as
                                            // the header, so lines keep matching their header: a
                                            // header at key 11790 and its lines both end at 11875.
                                            sSql = "update InvoiceLines set iInvoiceInternalKey = iInvoiceInternalKey + 1085 where iItemId = 8547 and iInvoiceInternalKey > 11784";
                                            bSucc = _mdb.ExecuteSQL(sSql);
                                            sSql = "update InvoiceLines set iInvoiceInternalKey = iInvoiceInternalKey - 1000 where iItemId = 8547 and iInvoiceInternalKey > 11784";
                                            bSucc = _mdb.ExecuteSQL(sSql);

                                            // Tender rows follow the same pair of updates, so they
                                            // also stay attached to the shifted header key.
                                            sSql = "update InvoiceTender set iInvoiceInternalKey = iInvoiceInternalKey + 1085 where iItemId = 8547 and iInvoiceInternalKey > 11784";
                                            bSucc = _mdb.ExecuteSQL(sSql);
                                            sSql = "update InvoiceTender set iInvoiceInternalKey = iInvoiceInternalKey - 1000 where iItemId = 8547 and iInvoiceInternalKey > 11784";
                                            bSucc = _mdb.ExecuteSQL(sSql);


                                            // InvoiceJoin holds two key columns and each gets its
                                            // own pair of updates, filtered on that same column,
                                            // so a row whose base key is above the limit but whose
                                            // other key is not has only the base key shifted.
                                            sSql = "update InvoiceJoin set iBaseInvInternalKey = iBaseInvInternalKey + 1085 where iItemId = 8547 and iBaseInvInternalKey > 11784";
                                            bSucc = _mdb.ExecuteSQL(sSql);
                                            sSql = "update InvoiceJoin set iBaseInvInternalKey = iBaseInvInternalKey - 1000 where iItemId = 8547 and iBaseInvInternalKey > 11784";
                                            bSucc = _mdb.ExecuteSQL(sSql);
                                            sSql = "update InvoiceJoin set iInvInternalKey = iInvInternalKey + 1085 where iItemId = 8547 and iInvInternalKey > 11784";
                                            bSucc = _mdb.ExecuteSQL(sSql);
                                            sSql = "update InvoiceJoin set iInvInternalKey = iInvInternalKey - 1000 where iItemId = 8547 and iInvInternalKey > 11784";
                                            bSucc = _mdb.ExecuteSQL(sSql);
                                            // The param is written after the updates whatever they
                                            // returned, as the string form of true, which is the
                                            // same text the guard compares against, so later runs
                                            // skip the block.
                                            _mdb.SetParam("bInvKeysShifted_8547", true.ToString());
                                        }
                                        // The invoice transfer runs for every item and its result
                                        // replaces bSucc; the join transfer for that item follows
                                        // only when its invoices went through.
                                        bSucc = TransferOffLineToOnLine_Invoices(_Token, ws, _mdb, iItemId, dtStart, dtEnd);
                                        if (bSucc)
                                        {
                                            bSucc = TransferOffLineToOnLine_InvoiceJoin(_Token, ws, _mdb, iItemId, dtStart, dtEnd);
                                        }
                                    }
                                }
                                if (bSucc)
                                {
                                    // Activity types, join extras, activities and treatment types
                                    // follow, each run only when everything before it returned
                                    // true.
                                    bSucc = ReplByLocal_ActivitiesTypes(ws, _mdb, dtStart, dtEnd);
                                }
                                if (bSucc)
                                {
                                    bSucc = ReplByLocal_ActivitiesJoinExtras(ws, _mdb, dtStart, dtEnd);
                                }
                                if (bSucc)
                                {
                                    bSucc = ReplByLocal_Activities(ws, _mdb, dtStart, dtEnd);
                                }
                                if (bSucc)
                                {
                                    bSucc = ReplByLocal_ActvTreatTypes(ws, _mdb, dtStart, dtEnd);
                                }
                                if (bSucc)
                                {
                                    // The service workers result is not stored, so a failure in
                                    // this last step leaves bSucc true and the token stays in
                                    // OffLine mode.
                                    ReplByLocal_ServiceWorkers(ws, _mdb, dtStart, dtEnd);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ee)
            {
                // Exceptions from senders that have no catch of their own, for example the orders,
                // reservation sub-lines, Adds, activity types and join extras senders, are logged
                // here under the ReplByLocal label.
                CLogger.LogErr("ReplByLocal", ee);
                bSucc = false;
            }
            if (!bSucc)
            {
                // Only a failed run returns the token to OnLine; nothing here switches it back
                // after success.
                _Token.eAppMode = AppMode.OnLine;
            }
            return bSucc;
        }
        private static bool ReplByLocal_Orders(CInfoToken _Token, CWebService _Service, CMdb _mdb, DateTime dtStart, DateTime dtEnd)
        {
            bool bSucc = true;

            string sSql = _mdb.SQLQuery("ReplByLOcal");
            // Split('~')[0] keeps the first segment: stored text 'A ~ B' yields 'A '. Text with no
            // '~' is used whole.
            sSql = sSql.Split('~')[0];
            // Date-only formatting drops the time of day, so a dtStart of 14:30 and one of 08:00
            // on the same day produce the same literal in the query.
            sSql = sSql.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd"));
            sSql = sSql.Replace("@dtEnd", dtEnd.ToString("yyyy-MM-dd"));
            // Tables[0] is read below without a null check, so a null DataSet throws
            // NullReferenceException, which reaches ReplByLocal's catch.
            DataSet ds = _mdb.ds(sSql);
            // The row count is logged through LogErr with the start's date and time before any row
            // is sent, so a log entry exists even when the pass later stops.
            CLogger.LogErr("ReplByLocal_Orders " + dtStart.ToShortDateString() + " " + dtStart.ToShortTimeString() + " Lines To Update:" + ds.Tables[0].Rows.Count.ToString());
            DataRow dr;
            int iRet;
            // bSucc in the condition ends the scan right after the first failed row.
            for (int i = 0; bSucc && i < ds.Tables[0].Rows.Count; ++i)
            {
                dr = ds.Tables[0].Rows[i];
                short iItemId1 = Convert.ToInt16(dr["iItemId"]);
                // The token's own item id is checked first; other ids are sent only when GetItem
                // returns an object for them. A row for any other item is skipped and bSucc stays
                // true.
                if (iItemId1 == _Token.iItemId || _Token.GetItem(iItemId1) != null)
                {
                    // The whole DataRow is handed to the service, so the stored query's column set
                    // decides what gets sent.
                    iRet = _Service.ReplByLocal_Orders(dr);
                    // The service returns an int; zero or negative fails the pass and the loop
                    // condition then ends the scan, so later rows are not sent.
                    if (iRet <= 0)
                    {
                        // A -99 result additionally shows message 290 from _mdb.Msg in the token's
                        // language, with an OK button and hand icon, before the pass is marked
                        // failed.
                        if (iRet == -99)
                        {
                            CalvoNix.CMsg.Show(_Token, _mdb.Msg(290, _Token.eLang), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                        }
                        bSucc = false;
                    }
                }

            }
            // The outcome is logged at the end in both cases, again through LogErr.
            CLogger.LogErr("ReplByLocal_Orders " + (bSucc ? "Success" : "Failed!!"));
            return bSucc;
        }
        /// <summary>
        /// Sends Reservations rows whose dtRepl or dtUpdate lies in the window, ordered by iLineId.
        /// Columns that may be null are mapped to 0 or '' in SQL so the Convert calls don't fail;
        /// columns without that mapping must be non-null, since Convert on DBNull throws and the
        /// catch turns the whole pass into false.
        /// </summary>
        private static bool ReplByLocal_Reservations(CWebService _Service, CMdb _mdb, DateTime dtStart, DateTime dtEnd)
        {
            // bSucc starts true, so an empty window returns true without any service call; the
            // same holds for every sender below.
            bool bSucc = true;
            try
            {
                string sSql;
                DataSet ds;
                DataRow dr;

                string sTableName = "Reservations";
                // These dtStart and dtEnd columns are the row's own values and are unrelated to
                // the method's parameters; the @-placeholders appear only in the WHERE clause, so
                // Replace doesn't touch the column names.
                sSql = "SELECT iLineId, iItemId, iSubItemId, dtStart as dtStart, dtEnd as dtEnd, \r\n";
                sSql += "iOrderId, iLineType, iStatus, iAdults, iChilds, iInfants, cPrice\r\n";
                sSql += ", case when cMidaliaCommission is null then 0 else cMidaliaCommission end cMidaliaCommission\r\n";
                sSql += ", bCoupon, iLineStatus, iResLineId, iClientId, sRemark, cUnitPrice, cDiscount, \r\n";
                sSql += "iRoomId, iRoomStatus, dtCreated, iCreatedBy, dtUpdate, iUpdateBy\r\n";
                sSql += ", case when sCheckInTime is null then '' else sCheckInTime end as sCheckInTime\r\n";
                sSql += ", case when sCheckOutTime is null then '' else sCheckOutTime end as sCheckOutTime\r\n";
                sSql += ", case when iPackageId is null then 0 else iPackageId end as iPackageId\r\n";
                sSql += ", case when bBlock is null then 0 else bBlock end as bBlock\r\n";
                sSql += ", case when iBoardBase is null then 0 else iBoardBase end as iBoardBase\r\n";
                sSql += ", case when sSeats is null then '' else sSeats end as sSeats \r\n";
                sSql += " FROM " + sTableName + " as T";
                // The two conditions are ORed, so a row updated in the window is sent even if its
                // dtRepl lies outside it, and the other way round.
                sSql += " WHERE T.dtRepl between '@dtStart' and '@dtEnd' or T.dtUpdate between '@dtStart' and '@dtEnd'";
                sSql = sSql.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd"));
                sSql = sSql.Replace("@dtEnd", dtEnd.ToString("yyyy-MM-dd"));
                // ORDER BY is appended after the Replace calls; placement doesn't matter since it
                // has no placeholders.
                sSql += " ORDER BY T.iLineId";
                ds = _mdb.ds(sSql);
                // Tables[0] is read without a null check, so a null DataSet throws and the catch
                // returns false.
                for (int i = 0; bSucc && i < ds.Tables[0].Rows.Count; ++i)
                {
                    dr = ds.Tables[0].Rows[i];
                    int iLineId = Convert.ToInt32(dr["iLineId"]);
                    // The call receives 26 converted values in positional order. A result of zero
                    // or less marks failure, which also skips the extension update below for this
                    // row and stops the loop before the next one.
                    if (_Service.ReplByLocal_Reservations(
                    Convert.ToInt16(dr["iItemId"])
                    , Convert.ToInt32(dr["iLineId"])
                    , Convert.ToInt32(dr["iOrderId"])
                    , Convert.ToInt16(dr["iLineType"])
                    , Convert.ToInt16(dr["iStatus"])
                    , Convert.ToInt32(dr["iSubItemId"])
                    , Convert.ToDateTime(dr["dtStart"])
                    , Convert.ToDateTime(dr["dtEnd"])
                    , Convert.ToInt16(dr["iAdults"])
                    , Convert.ToInt16(dr["iChilds"])
                    , Convert.ToInt16(dr["iInfants"])
                    , Convert.ToDecimal(dr["cPrice"])
                    , Convert.ToDecimal(dr["cMidaliaCommission"])
                    , Convert.ToBoolean(dr["bCoupon"])
                    , Convert.ToInt16(dr["iResLineId"])
                    , Convert.ToInt32(dr["iClientId"])
                    , Convert.ToDecimal(dr["cUnitPrice"])
                    , Convert.ToDecimal(dr["cDiscount"])
                    , dr["sRemark"].ToString()
                    , Convert.ToInt16(dr["iRoomId"])
                    , Convert.ToInt16(dr["iRoomStatus"])
                    , Convert.ToInt16(dr["iUpdateBy"])
                    , Convert.ToInt16(dr["iLineStatus"])
                    , Convert.ToDateTime(dr["dtCreated"])
                    , dr["sCheckInTime"].ToString()
                    , dr["sCheckOutTime"].ToString()) <= 0)
                    {
                        bSucc = false;
                    }
                    if (bSucc)
                    {
                        // The extension fields (package, block flag, board base, seats) go through
                        // a second call only after the main row succeeded; its return value is not
                        // checked, so a failure there doesn't stop the pass.
                        _Service.UpdReservationLinesExt(
                            Convert.ToInt16(dr["iItemId"])
                            , Convert.ToInt32(dr["iLineId"])
                            , Convert.ToInt32(dr["iOrderId"])
                            , Convert.ToInt16(dr["iLineType"])
                            , Convert.ToInt16(dr["iResLineId"])
                            , Convert.ToInt16(dr["iPackageId"])
                            , Convert.ToBoolean(dr["bBlock"])
                            , Convert.ToInt16(dr["iBoardBase"])
                            , dr["sSeats"].ToString());
                    }
                }
            }
            catch (Exception ee)
            {
                // Conversion errors, such as a null in a column without a CASE default, end here
                // and make the pass return false.
                CLogger.LogErr("ReplByLocal_Reservations", ee);
                bSucc = false;
            }
            return bSucc;
        }
        /// <summary>
        /// Sends ResLinesLines rows belonging to reservations whose dtRepl or dtUpdate is in the
        /// window, so a changed reservation resends all its sub-lines. Unlike most senders the loop
        /// has no bSucc test: every row is tried and the result is false if any row failed. It has
        /// no try block, so exceptions reach the caller.
        /// </summary>
        public static bool ReplByLocal_ResLinesLines(CWebService _Service, CMdb _mdb, DateTime dtStart, DateTime dtEnd)
        {
            bool bSucc = true;

            string sSql;
            DataSet ds;
            DataRow dr;

            string sTableName = "ResLinesLines";

            sSql = "SELECT T.iItemId, T.iReservationLineId, T.iLineType, T.iLineId, T.iValue, T.sValue\r\n";
            // Coupon flag, receiver, invoice id and second value default to 0 or '' so every row
            // converts.
            sSql += ", case when bCouponRecieved is null then 0 else bCouponRecieved end as bCouponRecieved\r\n";
            sSql += ", case when iCouponRecievedBy is null then 0 else iCouponRecievedBy end as iCouponRecievedBy\r\n";
            // A null coupon date becomes a fixed date literal so Convert.ToDateTime can read every
            // row.
            sSql += ", case when dtCouponRecieved is null then '2011-01-01' else dtCouponRecieved end as dtCouponRecieved\r\n";
            sSql += ", case when T.iCouponInvoiceId is null then 0 else T.iCouponInvoiceId end as iCouponInvoiceId\r\n";
            sSql += ", case when T.sValue2 is null then '' else T.sValue2 end as sValue2";
            sSql += " FROM Reservations as R inner join " + sTableName + " as T";
            // The join matches on both iItemId and the reservation line, so sub-lines of another
            // item that share a line number are not picked up.
            sSql += " on R.iItemId = T.iItemId and R.iLineId = T.iReservationLineId";
            sSql += " WHERE R.dtRepl between '@dtStart' and '@dtEnd' or R.dtUpdate between '@dtStart' and '@dtEnd'";
            // Rows are sent grouped by reservation line.
            sSql += " ORDER BY T.iReservationLineId";
            sSql = sSql.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd"));
            sSql = sSql.Replace("@dtEnd", dtEnd.ToString("yyyy-MM-dd"));
            ds = _mdb.ds(sSql);
            for (int i = 0; i < ds.Tables[0].Rows.Count; ++i)
            {
                dr = ds.Tables[0].Rows[i];
                if (_Service.ReplByLocal_ResLinesLines(
                Convert.ToInt16(dr["iItemId"])
            , Convert.ToInt32(dr["iReservationLineId"])
            , 0
            , Convert.ToInt16(dr["iLineType"])
            , Convert.ToInt16(dr["iLineId"])
            , Convert.ToInt32(dr["iValue"])
            , dr["sValue"].ToString()
            , Convert.ToBoolean(dr["bCouponRecieved"])
            , Convert.ToInt32(dr["iCouponRecievedBy"])
            , Convert.ToDateTime(dr["dtCouponRecieved"])
            , Convert.ToInt32(dr["iCouponInvoiceId"])
            , dr["sValue2"].ToString()) <= 0)
                {
                    // A failed row sets bSucc but the loop keeps going; once false, later
                    // successes don't reset it.
                    bSucc = false;
                }
            }
            return bSucc;
        }

        /// <summary>
        /// Sends Adds rows whose dtRepl is in the window, ordered by iLineId, and after each
        /// successful row sends that row's meal timing entries. The service returns a line id; a
        /// positive id is success and that id, not the local iLineId, is used to look up
        /// AddsMealsTiming. The loop stops at the first failed row or failed last meal write. There
        /// is no try block, so exceptions reach ReplByLocal.
        /// </summary>
        private static bool ReplByLocal_Adds(CWebService _Service, CMdb _mdb, DateTime dtStart, DateTime dtEnd)
        {
            // DBI ties the local database and this service together and is handed to each meal
            // timing write.
            BCDBInterface DBI = new CDBInterface(_mdb, _Service);
            bool bSucc = true;

            string sSql;
            DataSet ds;
            DataRow dr;
            int iLineId;

            string sTableName = "Adds";

            // A null iReservationLineId is sent as 0; the quantity, price and discount columns
            // have no such default and need values.
            sSql = "SELECT iLineId, iItemId, iOrderId, iLineType, iResLineId, case when iReservationLineId is null then 0 else ";
            sSql += " iReservationLineId end as iReservationLineId, sAdds, cAdds, \r\n";
            sSql += " case when T.cMidaliaCommission is null then 0 else T.cMidaliaCommission end as cMidaliaCommission,  \r\n";
            sSql += " T.iQty_Adult, T.cUnitPrice_Adult, T.iQty_Child, T.cUnitPrice_Child, T.iQty, T.cUnitPrice, T.cDiscount, iLineStatus, T.iDebitType\r\n";
            sSql += ", T.iExtraId";
            sSql += ", T.iCurrency, T.dtValue \r\n";
            sSql += ", T.sRemark \r\n";
            sSql += ", T.dtCreated, T.iCreatedBy, T.dtUpdate, T.iUpdateBy\r\n";
            sSql += ", case when T.bCouponRecieved is null then 0 else T.bCouponRecieved end as bCouponRecieved\r\n";
            sSql += ", case when bCoupon is null then 0 else bCoupon end as bCoupon\r\n";
            sSql += ", case when iCouponId is null then 0 else iCouponId end as iCouponId\r\n";
            // sCouponNo is a constant here, so each Adds row is sent with an empty coupon number
            // regardless of the table's contents.
            sSql += ", '' as sCouponNo\r\n";
            sSql += ", case when iCouponRecievedBy is null then 0 else iCouponRecievedBy end as iCouponRecievedBy\r\n";
            sSql += ", '2011-01-01' as dtCouponRecieved\r\n";
            sSql += ", T.dtRepl as dtRepl";
            sSql += ", case when T.iCouponInvoiceId is null then 0 else T.iCouponInvoiceId end as iCouponInvoiceId\r\n";
            sSql += " FROM " + sTableName + " as T";
            // Only dtRepl is checked; unlike Reservations, an Adds row with a recent dtUpdate but
            // an older dtRepl is not sent.
            sSql += " WHERE T.dtRepl between '@dtStart' and '@dtEnd'";
            sSql += " ORDER BY T.iLineId";
            sSql = sSql.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd"));
            sSql = sSql.Replace("@dtEnd", dtEnd.ToString("yyyy-MM-dd"));
            ds = _mdb.ds(sSql);
            // bSucc in the condition ends the scan at the first failed row or failed last meal
            // write.
            for (int i = 0; bSucc && i < ds.Tables[0].Rows.Count; ++i)
            {
                dr = ds.Tables[0].Rows[i];
                int iOrderId = Convert.ToInt32(dr["iOrderId"]);
                Int16 iQty = Convert.ToInt16(dr["iQty"]);
                Int16 iQty_Adult = Convert.ToInt16(dr["iQty_Adult"]);
                // The call returns a line id rather than a count, and takes 27 values in
                // positional order; iCouponId is narrowed to short even though its column defaults
                // through CASE.
                iLineId = _Service.ReplByLocal_Extras(
                   Convert.ToInt16(dr["iItemId"])
                 , Convert.ToInt32(dr["iOrderId"])
                 , Convert.ToInt16(dr["iLineType"])
                 , Convert.ToInt16(dr["iResLineId"])
                 , Convert.ToInt32(dr["iReservationLineId"])
                 , Convert.ToInt16(dr["iExtraId"])
                 , Convert.ToInt32(dr["iLineId"])
                 , dr["sAdds"].ToString()
                 , Convert.ToDecimal(dr["cAdds"])
                 , Convert.ToDecimal(dr["cMidaliaCommission"])
                 , Convert.ToInt16(dr["iQty"])
                 , Convert.ToDecimal(dr["cUnitPrice"])
                 , Convert.ToDecimal(dr["cDiscount"])
                 , Convert.ToInt16(dr["iLineStatus"])
                 , Convert.ToInt16(dr["iQty_Adult"])
                 , Convert.ToDecimal(dr["cUnitPrice_Adult"])
                 , Convert.ToInt16(dr["iQty_Child"])
                 , Convert.ToDecimal(dr["cUnitPrice_Child"])
                 , Convert.ToInt16(dr["iDebitType"])
                 , Convert.ToInt16(dr["iCurrency"])
                 , Convert.ToDateTime(dr["dtValue"])
                 , dr["sRemark"].ToString()
                 , Convert.ToInt32(dr["iUpdateBy"])
                 , Convert.ToBoolean(dr["bCoupon"])
                 , Convert.ToInt16(dr["iCouponId"])
                 , dr["sCouponNo"].ToString()
                 , Convert.ToInt32(dr["iCouponInvoiceId"])
                    );
                // A returned id of zero or less stops the pass and skips the meal timing lookup
                // for this row.
                bSucc = iLineId > 0;
                if (bSucc)
                {
                    // The service's returned id keys the meal timing query: if the service returns
                    // 57 for a local row with iLineId 40, the local AddsMealsTiming rows are read
                    // with iAddsLineId 57, so only rows stored under 57 are sent.
                    int iAddsLineId = iLineId;
                    Int16 iItemId = Convert.ToInt16(dr["iItemId"]);

                    sSql = "SELECT iItemId, iAddsLineId, dtDate, iAdults, iChilds, case when iSeat is null then 0 else iSeat end as iSeat from AddsMealsTiming WHERE iItemId = @iItemId and iAddsLineId = @iAddsLineId";
                    sSql = sSql.Replace("@iItemId", iItemId.ToString());
                    sSql = sSql.Replace("@iAddsLineId", iAddsLineId.ToString());
                    DataSet ds1 = _mdb.ds(sSql);
                    // The count check only guards a loop that would run zero times anyway; with no
                    // timing rows bSucc keeps the true from the Extras call.
                    if (ds1.Tables[0].Rows.Count > 0)
                    {
                        // The inner loop has no bSucc test: each timing row is written, bSucc ends
                        // up holding the last write's result, and that value alone decides whether
                        // the outer loop goes on. Example: writes returning false, true, true
                        // leave bSucc true.
                        for (int j = 0; j < ds1.Tables[0].Rows.Count; j++)
                        {
                            // A new CMealTimingLine per timing row carries the service line id and
                            // the row's date, adult and child counts and seat.
                            CMealTimingLine TML = new CMealTimingLine();
                            TML.iItemId = iItemId;
                            TML.iAddsLineId = iAddsLineId;
                            TML.dtDate = Convert.ToDateTime(ds1.Tables[0].Rows[j]["dtDate"]);
                            TML.iAdults = Convert.ToInt16(ds1.Tables[0].Rows[j]["iAdults"]);
                            TML.iChilds = Convert.ToInt16(ds1.Tables[0].Rows[j]["iChilds"]);
                            TML.iSeat = Convert.ToInt16(ds1.Tables[0].Rows[j]["iSeat"]);
                            // j is passed with each write as the row's position within this Adds
                            // line, starting at 0.
                            bSucc = TML.InsUpd(DBI, j);
                        }
                    }

                }

            }
            return bSucc;
        }
        /// <summary>
        /// Sends AddsLinesLines rows whose parent Adds row has dtUpdate after dtStart, to minute
        /// precision; dtEnd is not used. The loop checks the DataSet for null and for rows before
        /// each pass and stops at the first rejected row. Exceptions are logged and return false.
        /// </summary>
        private static bool ReplByLocal_AddsLinesLines(CWebService _Service, CMdb _mdb, DateTime dtStart, DateTime dtEnd)
        {
            bool bSucc = true;

            try
            {

                string sSql;
                DataSet ds;
                DataRow dr;

                // A null iInvoiceId is sent as 0; the alias ALL2 is the sub-line table and A the
                // parent Adds.
                sSql = "select ALL2.iItemId, ALL2.iAddsLineId, ALL2.iLineType, ALL2.iLineId, ALL2.iValue, ALL2.sValue, case when ALL2.iInvoiceId is null then 0 else ALL2.iInvoiceId end as iInvoiceId from AddsLinesLines as ALL2 ";
                sSql += " inner join Adds as A on ALL2.iItemId = A.iItemId and ALL2.iAddsLineId = A.iLineId where A.dtUpdate > '@dtRepl'";
                // Minute formatting drops seconds: a dtStart of 09:05:40 becomes 09:05, so a
                // parent updated at 09:05:10 still qualifies.
                sSql = sSql.Replace("@dtRepl", dtStart.ToString("yyyy-MM-dd HH:mm"));
                ds = _mdb.ds(sSql);
                // The condition re-checks the DataSet on every pass; with a null DataSet or no
                // rows the loop is skipped and the method returns true.
                for (int i = 0; bSucc && ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && i < ds.Tables[0].Rows.Count; ++i)
                {
                    dr = ds.Tables[0].Rows[i];
                    // A result of zero or less becomes false and ends the loop.
                    bSucc = _Service.InsUpd_AddsLinesLines(
                        Convert.ToInt16(dr["iItemId"])
                ,Convert.ToInt32(dr["iAddsLineId"])
                ,Convert.ToInt16(dr["iLineType"])
                ,Convert.ToInt16(dr["iLineId"])
                ,Convert.ToInt32(dr["iValue"])
                ,dr["sValue"].ToString()
                   ,Convert.ToInt32(dr["iInvoiceId"])
                        ) > 0;
                }
            }
            catch (Exception ee)
            {
                CLogger.LogErr("ReplByLocal_AddsLinesLines", ee);
                bSucc = false;
            }
            return bSucc;
        }
        /// <summary>
        /// Sends the details of each client referenced by an order (as client or paying client), a
        /// reservation or an invoice with dtRepl in the window. Rows are filtered to the token's
        /// items and to iItemId above 0, details are loaded locally into one reused CClient, and
        /// the upload is tried twice before the pass fails.
        /// </summary>
        private static bool ReplByLocal_Clients(CInfoToken _Token, CWebService _Service, CMdb _mdb, DateTime dtStart, DateTime dtEnd)
        {
            bool bSucc = true;

            string sSql;
            DataSet ds;
            DataRow dr;
            short iItemId;
            int iClientId;
            // The CClient is built once on the local database and refilled for every client row.
            EZdb.CClient Client = new EZdb.CClient(_mdb);
            try
            {
                sSql = "";

                sSql = "select C.iItemId, C.iClientId from Clients as C inner join Orders as O on C.iClientId = O.iClientId where O.dtRepl between '@dtStart' and '@dtEnd'";
                // UNION removes duplicate (iItemId, iClientId) pairs, so a client that appears
                // both on an order and an invoice is sent once.
                sSql += " union";
                sSql += " select C.iItemId, C.iClientId from Clients as C inner join Orders as O on C.iClientId = O.iPayClientId where O.dtRepl between '@dtStart' and '@dtEnd'";
                sSql += " union";
                sSql += " select C.iItemId, C.iClientId from Clients as C inner join Reservations as R on C.iClientId = R.iClientId where R.dtRepl between '@dtStart' and '@dtEnd'";
                sSql += " union";
                sSql += " select C.iItemId, C.iClientId from Clients as C inner join InvoiceHeader as IH on C.iClientId = IH.iClientId where IH.dtRepl between '@dtStart' and '@dtEnd'";
                sSql += " ORDER BY C.iClientId";
                sSql = sSql.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd"));
                sSql = sSql.Replace("@dtEnd", dtEnd.ToString("yyyy-MM-dd"));
                ds = _mdb.ds(sSql);
                // bSucc in the condition ends the scan once a client fails both upload attempts.
                for (int i = 0; bSucc && i < ds.Tables[0].Rows.Count; ++i)
                {
                    dr = ds.Tables[0].Rows[i];
                    iItemId = Convert.ToInt16(dr["iItemId"]);
                    // Same item rule as the order pass: the token's own item or any item GetItem
                    // returns an object for.
                    if (iItemId == _Token.iItemId || _Token.GetItem(iItemId) != null)
                    {
                        // Rows with item id 0 or below are skipped even when they pass the token
                        // check.
                        if (iItemId > 0)
                        {
                            iClientId = Convert.ToInt32(dr["iClientId"]);
                            // The fill result is overwritten by the upload result on the next
                            // line, so only the upload decides; Client is passed by ref and reused
                            // for every row.
                            bSucc = GarbeZa.CMakeRes.FillClientDetails(new CDBInterface(_mdb), iItemId, iClientId, ref Client);
                            // Client.iItemId, as left by the fill, is used as the target item
                            // rather than the row's iItemId.
                            bSucc = 0 < _Service.InsUpdClientDetails(Client.iItemId, Client);
                            if (!bSucc)
                            {
                                // A rejected upload is retried once with the same data; a second
                                // rejection ends the loop with false.
                                bSucc = 0 < _Service.InsUpdClientDetails(Client.iItemId, Client);
                            }
                        }
                    }
                }
            }
            catch (Exception ee)
            {
                bSucc = false;
                CLogger.LogErr("ReplByLocal_Clients", ee);
            }
            return bSucc;
        }
        /// <summary>
        /// Sends one item's invoices with dtRepl in the window, each as header, lines and tenders,
        /// then a closing call that passes the line and tender counts. It returns true immediately
        /// when the item has no local invoice with bStatus 1, without contacting the service. The
        /// stored query Invoice_AllColumns must hold at least three '~'-separated parts: header,
        /// lines and tenders. The first rejected invoice stops the loop.
        /// </summary>
        public static bool TransferOffLineToOnLine_Invoices(CInfoToken _Token, CWebService _Service, CMdb _mdb, short iItemId, DateTime dtStart, DateTime dtEnd)
        {
            bool bSucc = true;

            // Placeholders are filled by plain text replacement, so item 7 gives iItemId = 7 AND
            // bStatus = 1.
            string sSql = "SELECT COUNT(iInvoiceInternalKey) FROM InvoiceHeader WHERE iItemId = @iItemId AND bStatus = 1";
            sSql = sSql.Replace("@iItemId", iItemId.ToString());
            // The count uses bStatus = 1 only as a gate; the transfer below adds only a dtRepl
            // condition to the stored header query.
            int iOnLineCount = Convert.ToInt32(_mdb.ExecuteScaler(sSql));

            if (iOnLineCount == 0)
            {
                // Returning here skips the service calls and the try block.
                return true;
            }

            // InvoiceCount is called before the try, so an exception from it reaches ReplByLocal
            // instead of this method's catch.
            int iRecordsCount = _Service.InvoiceCount(iItemId);

            try
            {
                sSql = "select max(iInvoiceInternalKey) from InvoiceHeader where iItemId = @iItemId";
                sSql = sSql.Replace("@iItemId", iItemId.ToString());
                int iMax = _mdb.ExecuteIntScalar(sSql);


                // Part 0 is the header query, parts 1 and 2 the per-invoice lines and tenders;
                // @iItemId is replaced in the whole text before splitting, and parts 1 and 2 are
                // filled per invoice inside the loop.
                sSql = _mdb.SQLQuery("Invoice_AllColumns");
                sSql = sSql.Replace("@iItemId", iItemId.ToString());
                // A stored text with fewer than three parts throws IndexOutOfRangeException at the
                // first part that is missing, which the catch turns into false.
                string[] arrSql = sSql.Split('~');
                sSql = arrSql[0];
                // Replace changes every occurrence of the exact text WHERE. Example: '... WHERE
                // IH.iItemId = 5' becomes '... WHERE IH.dtRepl between '@dtStart' and '@dtEnd' AND
                // IH.iItemId = 5'. This needs the alias IH in scope and an uppercase WHERE in part
                // 0; without one the window filter is not added.
                sSql = sSql.Replace("WHERE", "WHERE IH.dtRepl between '@dtStart' and '@dtEnd' AND ");
                sSql = sSql.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd"));
                sSql = sSql.Replace("@dtEnd", dtEnd.ToString("yyyy-MM-dd"));
                DataSet dsH = _mdb.ds(sSql);
                // A null DataSet makes the method return false without sending anything.
                if (dsH != null)
                {


                    string sRemk;
                    decimal cLineAmount;
                    int iInvoiceInternalKey;
                    Int16 iResItemId;
                    int iHeaderRows;
                    // The loop re-tests the header DataSet each pass and stops at the first
                    // rejected header, line, tender or closing call.
                    for (int i = 0; bSucc && dsH != null && dsH.Tables.Count > 0 && dsH.Tables[0].Rows.Count > 0 && i < dsH.Tables[0].Rows.Count; ++i)
                    {
                        // The local internal key is kept to select this invoice's lines and
                        // tenders; the header call's return value is what the later calls use.
                        iInvoiceInternalKey = Convert.ToInt32(dsH.Tables[0].Rows[i]["iInvoiceInternalKey"]);

                        iResItemId = Convert.ToInt16(dsH.Tables[0].Rows[i]["iResItemId"]);
                        // The header call returns an int that serves both as the success test
                        // (above 0) and as the reference passed to the line, tender and closing
                        // calls. Example: a return of 812 makes every line and tender of this
                        // invoice go out with 812.
                        iHeaderRows = _Service.InsInvoiceHeader(
                        Convert.ToInt16(dsH.Tables[0].Rows[i]["iItemId"])
                         , iResItemId
                         , Convert.ToInt16(dsH.Tables[0].Rows[i]["iHPIndex"])
                         , Convert.ToInt16(dsH.Tables[0].Rows[i]["iInvoiceType"])
                         , Convert.ToInt32(dsH.Tables[0].Rows[i]["iClientId"])
                         , Convert.ToDecimal(dsH.Tables[0].Rows[i]["cAmount"])
                         , Convert.ToDecimal(dsH.Tables[0].Rows[i]["cVat"])
                         , Convert.ToDecimal(dsH.Tables[0].Rows[i]["cDiscount"])
                         , Convert.ToDecimal(dsH.Tables[0].Rows[i]["cAdvance"])
                         , Convert.ToInt32(dsH.Tables[0].Rows[i]["iOrderId"])
                         , Convert.ToInt16(dsH.Tables[0].Rows[i]["iRoomId"])
                         , Convert.ToString(dsH.Tables[0].Rows[i]["sRemark"])
                         , Convert.ToInt16(dsH.Tables[0].Rows[i]["iCurrency"])
                         , Convert.ToDecimal(dsH.Tables[0].Rows[i]["cExchangeRate"])
                         , Convert.ToInt16(dsH.Tables[0].Rows[i]["iTenderCurrency"])
                         , Convert.ToBoolean(dsH.Tables[0].Rows[i]["bClientNoVat"])
                         , Convert.ToDateTime(dsH.Tables[0].Rows[i]["dtCreated"])
                         , Convert.ToBoolean(dsH.Tables[0].Rows[i]["bPriceWithNoVat"])
                         , Convert.ToBoolean(dsH.Tables[0].Rows[i]["bLocationHeadOffice"])
                         , Convert.ToDecimal(dsH.Tables[0].Rows[i]["cNikuyMasBaMakor"])
                         , Convert.ToDateTime(dsH.Tables[0].Rows[i]["dtPayment"])
                         , Convert.ToDateTime(dsH.Tables[0].Rows[i]["dtValue"])
                         , Convert.ToString(dsH.Tables[0].Rows[i]["sInvFixedDetails"])
                         , Convert.ToInt32(dsH.Tables[0].Rows[i]["iReservationsLineId"])
                         , Convert.ToInt16(dsH.Tables[0].Rows[i]["iCashRegistrNo"])
                         , Convert.ToInt16(dsH.Tables[0].Rows[i]["iAttribution"]));
                        bSucc = iHeaderRows > 0;


                        // The line and tender reads run even when the header failed, but their
                        // loops test bSucc first, so nothing is sent and the closing call is
                        // skipped.
                        sSql = arrSql[1];
                        sSql = sSql.Replace("@iItemId", iItemId.ToString());
                        sSql = sSql.Replace("@iInvoiceInternalKey", iInvoiceInternalKey.ToString());
                        DataSet dsL = _mdb.ds(sSql);
                        // dsL.Tables[0] is read without a null check; its row count also goes to
                        // the closing call.
                        for (int j = 0; bSucc && j < dsL.Tables[0].Rows.Count; ++j)
                        {
                            sRemk = Convert.ToString(dsL.Tables[0].Rows[j]["sDesc"]);
                            cLineAmount = Convert.ToDecimal(dsL.Tables[0].Rows[j]["cAmount"]);
                            // Each line is sent with its position j from 0, the item id passed
                            // into the method and the header's iResItemId. The first rejected line
                            // ends the loop, which also skips the tenders.
                            bSucc = _Service.InsInvoiceLines(iItemId, iResItemId, iHeaderRows, j
                               , sRemk
                               , cLineAmount
                               , Convert.ToInt16(dsL.Tables[0].Rows[j]["iQty"])
                               , Convert.ToDecimal(dsL.Tables[0].Rows[j]["cUnitPrice"])
                               , Convert.ToDecimal(dsL.Tables[0].Rows[j]["cDiscount"])
                               , Convert.ToInt32(dsL.Tables[0].Rows[j]["iRefId"])
                               , Convert.ToInt32(dsL.Tables[0].Rows[j]["iRefId2"])
                               , Convert.ToInt16(dsL.Tables[0].Rows[j]["iRefType"])
                               , Convert.ToInt16(dsL.Tables[0].Rows[j]["iBaseDocType"])
                               , Convert.ToInt32(dsL.Tables[0].Rows[j]["iBaseDocId"])
                               , Convert.ToInt16(dsL.Tables[0].Rows[j]["iTaxDealType"])
                               , Convert.ToInt16(dsL.Tables[0].Rows[j]["iRefRoomId"])
                               , Convert.ToInt32(dsL.Tables[0].Rows[j]["iItemInternalKey"])
                               , Convert.ToInt16(dsL.Tables[0].Rows[j]["iCurrency"])
                               , Convert.ToDecimal(dsL.Tables[0].Rows[j]["cExchangeRate"])
                               , Convert.ToDecimal(dsL.Tables[0].Rows[j]["cVat"]));
                        }

                        sSql = arrSql[2];
                        sSql = sSql.Replace("@iItemId", iItemId.ToString());
                        sSql = sSql.Replace("@iInvoiceInternalKey", iInvoiceInternalKey.ToString());
                        DataSet dsT = _mdb.ds(sSql);
                        // A rejected tender ends the loop and skips the closing call.
                        for (int j = 0; bSucc && j < dsT.Tables[0].Rows.Count; ++j)
                        {
                            Int16 iTenderId = Convert.ToInt16(dsT.Tables[0].Rows[j]["iTenderId"]);
                            cLineAmount = Convert.ToDecimal(dsT.Tables[0].Rows[j]["cAmount"]);
                            string sDetails = Convert.ToString(dsT.Tables[0].Rows[j]["sDetails"]);
                            Int16 iCurrency = Convert.ToInt16(dsT.Tables[0].Rows[j]["iCurrency"]);
                            decimal cExchangeRate = Convert.ToDecimal(dsT.Tables[0].Rows[j]["cExchangeRate"]);

                            // Tenders are numbered by their position j from 0, just as the lines
                            // are, and keyed by the header's returned value.
                            bSucc = _Service.InsInvoiceTender(iItemId, iHeaderRows, j
                               , Convert.ToInt16(dsT.Tables[0].Rows[j]["iTenderId"])
                               , Convert.ToDecimal(dsT.Tables[0].Rows[j]["cAmount"])
                               , Convert.ToString(dsT.Tables[0].Rows[j]["sDetails"])
                               , Convert.ToInt16(dsT.Tables[0].Rows[j]["iCurrency"])
                               , Convert.ToDecimal(dsT.Tables[0].Rows[j]["cExchangeRate"]));
                        }

                        // Only an invoice whose header, every line and every tender went through
                        // reaches the closing call.
                        if (bSucc)
                        {
                            // The closing call gets the local invoice id, internal key, status and
                            // print flags, the header reference and the numbers of local line and
                            // tender rows; both counts are narrowed to short, so more than 32767
                            // rows would throw and the catch would return false.
                            bSucc = _Service.InsInvoice_OffLineToOnLine(
                              iItemId
                            , Convert.ToInt16(dsH.Tables[0].Rows[i]["iInvoiceType"])
                             , Convert.ToInt32(dsH.Tables[0].Rows[i]["iInvoiceId"])
                             , Convert.ToInt32(dsH.Tables[0].Rows[i]["iInvoiceInternalKey"])
                             , Convert.ToBoolean(dsH.Tables[0].Rows[i]["bStatus"])
                             , Convert.ToBoolean(dsH.Tables[0].Rows[i]["bPrint"])
                             , iHeaderRows
                             , Convert.ToInt16(dsL.Tables[0].Rows.Count)
                             , Convert.ToInt16(dsT.Tables[0].Rows.Count)) > 0;
                            // A result of zero or less is logged with the local internal key, then
                            // the outer loop stops through its bSucc test.
                            if (!bSucc)
                            {
                                CLogger.LogErr("InsInvoice_OffLineToOnLine Failed! return -99, Not same Invoice" + dsH.Tables[0].Rows[i]["iInvoiceInternalKey"].ToString());
                            }
                        }
                    }
                }
                else
                {
                    bSucc = false;
                }
            }
            catch (Exception ee)
            {
                CLogger.LogErr("TransferOffLineToOnLine_Invoices", ee);
                bSucc = false;
            }
            return bSucc;
        }
        /// <summary>
        /// Sends one item's InvoiceJoin rows with dtRepl on or after dtStart, ordered by iLineId;
        /// dtEnd is not used, so there is no upper bound. The service returns a bool directly. The
        /// first rejected row stops the loop; exceptions are logged and return false.
        /// </summary>
        public static bool TransferOffLineToOnLine_InvoiceJoin(CInfoToken _Token, CWebService _Service, CMdb _mdb, short iItemId, DateTime dtStart, DateTime dtEnd)
        {
            bool bSucc = true;
            try
            {

                string sSql;
                DataSet ds;
                DataRow dr;

                // cInvAmount is aliased to cAmount so the read below uses that name.
                sSql = "SELECT iLineId, iBaseInvInternalKey, iInvInternalKey, cInvAmount as cAmount FROM InvoiceJoin WHERE iItemId = @iItemId and dtRepl >= '@dtStart' order by iLineId";
                sSql = sSql.Replace("@iItemId", iItemId.ToString());
                sSql = sSql.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd"));
                ds = _mdb.ds(sSql);
                // Tables[0] is read without a null check; a null DataSet throws into the catch.
                for (int i = 0; bSucc && i < ds.Tables[0].Rows.Count; ++i)
                {
                    dr = ds.Tables[0].Rows[i];
                    bSucc = _Service.InvoiceJoin_InsUpdLine(
                    iItemId
                ,Convert.ToInt32(dr["iLineId"])
                ,Convert.ToInt32(dr["iBaseInvInternalKey"])
                ,Convert.ToInt32(dr["iInvInternalKey"])
                ,Convert.ToDecimal(dr["cAmount"]));
                }
            }
            catch (Exception ee)
            {
                CLogger.LogErr("TransferOffLineToOnLine_InvoiceJoin", ee);
                bSucc = false;
            }
            return bSucc;
        }
        /// <summary>
        /// Sends ActivitiesTypes rows with dtRepl in the window, compared to the minute. The loop
        /// stops at the first row the service rejects. There is no try block, so a null in a column
        /// without a CASE default throws into ReplByLocal's catch.
        /// </summary>
        public static bool ReplByLocal_ActivitiesTypes(CWebService _Service, CMdb _mdb, DateTime dtStart, DateTime dtEnd)
        {
            bool bSucc = true;

            string sSql;
            DataSet ds;
            DataRow dr;

            string sTableName = "ActivitiesTypes";

            sSql = "SELECT iItemId, iActivityId, sDesc, iDeptId, bActive, iType, iQty, iSort\r\n";
            sSql += ", case when iDefaultCleanId is null then 0 else iDefaultCleanId end as iDefaultCleanId";
            sSql += " FROM " + sTableName + " as T";
            sSql += " WHERE T.dtRepl between '@dtStart' and '@dtEnd'";
            // Here and in the activity senders that follow the window keeps hours and minutes,
            // unlike the date-only window used for orders, reservations and clients.
            sSql = sSql.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd HH:mm"));
            sSql = sSql.Replace("@dtEnd", dtEnd.ToString("yyyy-MM-dd HH:mm"));
            ds = _mdb.ds(sSql);
            for (int i = 0; bSucc && i < ds.Tables[0].Rows.Count; ++i)
            {
                dr = ds.Tables[0].Rows[i];

                // Nulls are handled only for iDefaultCleanId; the other columns need values.
                bSucc = _Service.InsUpdActivityType(
                    Convert.ToInt16(dr["iItemId"])
                    , Convert.ToInt16(dr["iActivityId"])
                    , dr["sDesc"].ToString()
                    , Convert.ToInt16(dr["iDeptId"])
                   , Convert.ToBoolean(dr["bActive"])
                   , Convert.ToInt16(dr["iType"])
                   , Convert.ToInt16(dr["iQty"])
                   , Convert.ToInt16(dr["iSort"])
                   , Convert.ToInt16(dr["iDefaultCleanId"])
                    ) > 0;
            }

            return bSucc;
        }
        /// <summary>
        /// Sends ActivitiesJoinExtras rows with dtRepl in the window, to the minute; no try block,
        /// so exceptions reach ReplByLocal.
        /// </summary>
        public static bool ReplByLocal_ActivitiesJoinExtras(CWebService _Service, CMdb _mdb, DateTime dtStart, DateTime dtEnd)
        {
            bool bSucc = true;

            string sSql;
            DataSet ds;
            DataRow dr;

            string sTableName = "ActivitiesJoinExtras";

            sSql = "SELECT iActivityItemId, iActivityId, iExtraItemId, iExtraId, bStatus";
            sSql += " FROM " + sTableName + " as T";
            sSql += " WHERE T.dtRepl between '@dtStart' and '@dtEnd'";
            sSql = sSql.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd HH:mm"));
            sSql = sSql.Replace("@dtEnd", dtEnd.ToString("yyyy-MM-dd HH:mm"));
            ds = _mdb.ds(sSql);
            for (int i = 0; bSucc && i < ds.Tables[0].Rows.Count; ++i)
            {
                dr = ds.Tables[0].Rows[i];

                bSucc = _Service.InsUpdActivitiesJoinExtras(
                    Convert.ToInt16(dr["iActivityItemId"])
                   , Convert.ToInt16(dr["iActivityItemId"])
                   , Convert.ToInt16(dr["iActivityId"])
                   , Convert.ToInt16(dr["iExtraItemId"])
                   , Convert.ToInt16(dr["iExtraId"])
                   , Convert.ToBoolean(dr["bStatus"])) > 0;

            }

            return bSucc;
        }
        /// <summary>
        /// Sends Activities rows with dtRepl in the window to ReplByLocal_Activity. The first
        /// rejected row stops the loop and exceptions return false.
        /// </summary>
        public static bool ReplByLocal_Activities(CWebService _Service, CMdb _mdb, DateTime dtStart, DateTime dtEnd)
        {
            bool bSucc = true;
            try
            {

                string sSql;
                DataSet ds;
                DataRow dr;

                string sTableName = "Activities";

                sSql = "SELECT iItemId, iAddsLineId, iIndex, iActivityItemId, iActivityId, dtStart, dtEnd, iQty, iStatus, iTreatId, iWorkerId\r\n";
                // A null iRoomStatus is sent as 0.
                sSql += ", case when iRoomStatus is null then 0 else iRoomStatus end as iRoomStatus";
                sSql += " FROM " + sTableName + " as T";
                sSql += " WHERE T.dtRepl between '@dtStart' and '@dtEnd'";
                sSql = sSql.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd HH:mm"));
                sSql = sSql.Replace("@dtEnd", dtEnd.ToString("yyyy-MM-dd HH:mm"));
                ds = _mdb.ds(sSql);
                for (int i = 0; bSucc && i < ds.Tables[0].Rows.Count; ++i)
                {
                    dr = ds.Tables[0].Rows[i];

                    // Twelve values are sent in order, with iTreatId read as a 64-bit value; a
                    // result of zero or less ends the loop.
                    bSucc = _Service.ReplByLocal_Activity(
                       Convert.ToInt16(dr["iItemId"])
            , Convert.ToInt32(dr["iAddsLineId"])
            , Convert.ToInt16(dr["iIndex"])
            , Convert.ToInt16(dr["iActivityItemId"])
            , Convert.ToInt16(dr["iActivityId"])
            , Convert.ToDateTime(dr["dtStart"])
            , Convert.ToDateTime(dr["dtEnd"])
            , Convert.ToInt16(dr["iQty"])
            , Convert.ToInt16(dr["iStatus"])
            , Convert.ToInt64(dr["iTreatId"])
            , Convert.ToInt16(dr["iWorkerId"])
                         , Convert.ToInt16(dr["iRoomStatus"])
                        ) > 0;
                }
            }
            catch (Exception ee)
            {
                bSucc = false;
                CLogger.LogErr("ReplByLocal_Activities", ee);
            }
            return bSucc;
        }

        /// <summary>
        /// Sends ActvTreatTypes rows with dtRepl in the window, to the minute; exceptions are
        /// logged and return false.
        /// </summary>
        public static bool ReplByLocal_ActvTreatTypes(CWebService _Service, CMdb _mdb, DateTime dtStart, DateTime dtEnd)
        {
            bool bSucc = true;
            try
            {

                string sSql;
                DataSet ds;
                DataRow dr;
                string sColor;

                string sTableName = "ActvTreatTypes";

                sSql = "SELECT iItemId, iTreatId, iDeptId, sDesc, bActive, sColor";
                sSql += " FROM " + sTableName + " as T";
                sSql += " WHERE T.dtRepl between '@dtStart' and '@dtEnd'";
                sSql = sSql.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd HH:mm"));
                sSql = sSql.Replace("@dtEnd", dtEnd.ToString("yyyy-MM-dd HH:mm"));
                ds = _mdb.ds(sSql);
                for (int i = 0; bSucc && i < ds.Tables[0].Rows.Count; ++i)
                {
                    dr = ds.Tables[0].Rows[i];
                    // sColor is read in its own try: a null value gives '' through
                    // DBNull.ToString, and a failed read also falls back to '', so the color never
                    // stops the row.
                    try
                    {
                        sColor = dr["sColor"].ToString();
                    }
                    catch
                    {
                        sColor = "";
                    }
                    // iTreatId is read as a 64-bit value; a zero or negative result ends the loop.
                    bSucc = _Service.InsUpdActvTreatTypes(
                        Convert.ToInt16(dr["iItemId"])
             , Convert.ToInt64(dr["iTreatId"])
             , Convert.ToInt16(dr["iDeptId"])
             , dr["sDesc"].ToString()
             , Convert.ToBoolean(dr["bActive"])
             , sColor) > 0;
                }
            }
            catch (Exception ee)
            {
                bSucc = false;
                CLogger.LogErr("ReplByLocal_ActvTreatTypes", ee);
            }
            return bSucc;
        }
        /// <summary>
        /// Sends ServiceWorkers rows with dtRepl in the window. Null phone, color and barcode
        /// become '' in SQL; iGender is converted to a byte, so a null or a value above 255 throws
        /// and the pass returns false. ReplByLocal does not use this method's result.
        /// </summary>
        public static bool ReplByLocal_ServiceWorkers(CWebService _Service, CMdb _mdb, DateTime dtStart, DateTime dtEnd)
        {
            bool bSucc = true;
            try
            {

                string sSql;
                DataSet ds;
                DataRow dr;

                string sTableName = "ServiceWorkers";

                sSql = "SELECT iItemId, iWorkerId, sName, iWorkerType, iTreats, bActive, sEMailAdd\r\n";
                sSql += ", case when sTel1 is null then '' else sTel1 end as sTel1\r\n";
                sSql += ", case when sColor is null then '' else sColor end as sColor\r\n";
                sSql += ", case when sUniqeBarcode is null then '' else sUniqeBarcode end as sUniqeBarcode\r\n";
                sSql += ", iGender";

                sSql += " FROM " + sTableName + " as T";
                sSql += " WHERE T.dtRepl between '@dtStart' and '@dtEnd'";
                sSql = sSql.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd HH:mm"));
                sSql = sSql.Replace("@dtEnd", dtEnd.ToString("yyyy-MM-dd HH:mm"));
                ds = _mdb.ds(sSql);
                for (int i = 0; bSucc && i < ds.Tables[0].Rows.Count; ++i)
                {
                    dr = ds.Tables[0].Rows[i];
                    // Eleven values go to InsUpdServiceWorkers, iTreats as 64-bit and iGender as a
                    // byte.
                    bSucc = _Service.InsUpdServiceWorkers(
                        Convert.ToInt16(dr["iItemId"])
               , Convert.ToInt16(dr["iWorkerId"])
               , dr["sName"].ToString()
               , dr["sEMailAdd"].ToString()
               , dr["sTel1"].ToString()
               , Convert.ToInt16(dr["iWorkerType"])
               , Convert.ToInt64(dr["iTreats"])
               , Convert.ToBoolean(dr["bActive"])
            , dr["sColor"].ToString()
            , dr["sUniqeBarcode"].ToString()
            , Convert.ToByte(dr["iGender"])
               ) > 0;
                }
            }
            catch (Exception ee)
            {
                bSucc = false;
                CLogger.LogErr("ReplByLocal_ServiceWorkers", ee);
            }
            return bSucc;
        }
        /// <summary>
        /// Sends reference and settings tables for the token's item in a fixed order, each block in
        /// its own try that logs under TransferOffLineToOnLine_OtherTables plus a table name. After
        /// each block a false bSucc returns at once, so later tables are not sent. Most blocks
        /// select rows with dtRepl at or after dtStart for the token's item, parent item and real
        /// parent item; blocks guarded by the fixed cutoff resend whole tables. It builds its own
        /// CWebService and does not change eAppMode.
        /// </summary>
        public static bool ReplByLocal_OtherTables(CInfoToken _Token, CMdb _mdb, DateTime dtStart)
        {
            CDBInterface DBI;
            CWebService _Service = new CWebService(_Token);
            // DBI wraps the local database with the same service instance and is shared by the
            // price, extras and remarks blocks; other blocks build their own CDBInterface.
            DBI = new CDBInterface(_mdb, _Service);
            // A start earlier than the fixed floor is raised to it, so a default DateTime still
            // gives a usable literal. Because the floor lies before the later cutoff checked
            // below, a raised start also turns on every full-resend block.
            if (dtStart < Convert.ToDateTime("2000-01-01"))
            {
                dtStart = Convert.ToDateTime("2000-01-01");
            }

            bool bSucc = true;

            string sSql;
            DataSet ds;
            DataRow dr;
            short iItemId, iResItemId;

            try
            {
                // One tblJoinLine is reused: every field it sends is reassigned per row before
                // InsUpd.
                CtblJoinLine tblJoinLine = new CtblJoinLine(new CDBInterface(_mdb, _Service));

                sSql = "SELECT * FROM tblJoins where dtRepl >= '@dtStart'";
                sSql = sSql.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd HH:mm"));
                // The scope filter names three ids. Example: token item 12 with parent 3 and real
                // parent 3 gives iItemId = 12 or iItemId = 3 or iItemId = 3, so the parent's rows
                // are sent too.
                sSql += " AND (iItemId = @iItemId or iItemId = @iParentItemId or iItemId = @iRealParentItemId)";
                sSql = sSql.Replace("@iItemId", _Token.iItemId.ToString());
                sSql = sSql.Replace("@iParentItemId", _Token.iParentItemId.ToString());
                sSql = sSql.Replace("@iRealParentItemId", _Token.iRealParentItemId.ToString());
                ds = _mdb.ds(sSql);
                for (int i = 0; bSucc && i < ds.Tables[0].Rows.Count; ++i)
                {
                    dr = ds.Tables[0].Rows[i];
                    // Item id, join type, both side ids and the active flag are copied each row;
                    // iJoinType is cast to eJoinType_t without a range check.
                    tblJoinLine.iItemId = Convert.ToInt16(dr["iItemId"]);
                    tblJoinLine.eJoinType = (eJoinType_t)Convert.ToInt32(dr["iJoinType"]);
                    tblJoinLine.iLeftId = Convert.ToInt32(dr["iLeftId"]);
                    tblJoinLine.iRightId = Convert.ToInt32(dr["iRightId"]);
                    tblJoinLine.bActive = Convert.ToBoolean(dr["bActive"]);
                    // Rows with iItemId 0 or below are skipped and leave bSucc unchanged.
                    if (tblJoinLine.iItemId > 0)
                    {
                        bSucc = tblJoinLine.InsUpd();
                    }
                }
            }
            catch (Exception ee)
            {
                CLogger.LogErr("TransferOffLineToOnLine_OtherTables.tblJoins", ee);
                bSucc = false;
            }
            // Every block below is followed by this same early return.
            if (!bSucc) { return bSucc; }

            try
            {
                // SIPrice loads each price line from the local database by item and line id before
                // sending; the selected row supplies only the key.
                CSIPriceLine SIPrice = new CSIPriceLine(DBI);

                sSql = "SELECT iItemId, iLineId FROM ItemPrice where dtRepl >= '@dtStart'";
                sSql += " AND (iItemId = @iItemId or iItemId = @iParentItemId or iItemId = @iRealParentItemId)";
                sSql = sSql.Replace("@iItemId", _Token.iItemId.ToString());
                sSql = sSql.Replace("@iParentItemId", _Token.iParentItemId.ToString());
                sSql = sSql.Replace("@iRealParentItemId", _Token.iRealParentItemId.ToString());
                sSql = sSql.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd HH:mm"));
                ds = _mdb.ds(sSql);
                for (int i = 0; bSucc && i < ds.Tables[0].Rows.Count; ++i)
                {
                    dr = ds.Tables[0].Rows[i];
                    Int16 iItemId1 = Convert.ToInt16(dr["iItemId"]);
                    if (iItemId1 > 0)
                    {
                        Int32 iSubItemPriceId = Convert.ToInt32(dr["iLineId"]);
                        // The loaded values, not the selected row, feed the service call; false is
                        // passed to LoadByLineId as given.
                        SIPrice.LoadByLineId(iItemId1, iSubItemPriceId, false);
                        // Lines with cMidWeek of 0 or below, or without a sub item, are skipped
                        // and count as success.
                        if (SIPrice.cMidWeek > 0 && SIPrice.iSubItemId > 0)
                        {
                            // The loaded price line is sent field by field, with eBoardBase cast
                            // to short.
                            bSucc = _Service.InsUpdItemPrice(iItemId1, SIPrice.iLineId, SIPrice.iSubItemId, SIPrice.iPriceLevel
                            , SIPrice.cWeekEnd, SIPrice.cMidWeek, SIPrice.cOneNightMidWeek, SIPrice.cOneNightWeekend, SIPrice.iAdultsIncInPrice
                            , SIPrice.cAddAdult, SIPrice.cAddAdult_Weekend, SIPrice.cChild, SIPrice.cChild_Weekend, SIPrice.cInfant, SIPrice.cSingle_MidWeek, SIPrice.cSingle_WeekEnd
                            , SIPrice.cSingle_MidWeek_OneNight, SIPrice.cSingle_WeekEnd_OneNight, SIPrice.cDailyRes_Single, SIPrice.cDailyRes, SIPrice.iUpdateBy, SIPrice.dtStart, SIPrice.dtEnd
                            , SIPrice.bActive, SIPrice.bHolidayPriceList, SIPrice.iCurrency, (Int16)SIPrice.eBoardBase, SIPrice.cSecondExtraAdult_MidWeek, SIPrice.cSecondExtraAdult_Weekend
                            , SIPrice.cSaparateRoom_3Childs, SIPrice.cSaparateRoom_3Childs_Weekend) > 0;
                        }
                    }
                }
            }
            catch (Exception ee)
            {
                CLogger.LogErr("TransferOffLineToOnLine_OtherTables.ItemPrice", ee);
                bSucc = false;
            }
            if (!bSucc) { return bSucc; }

            try
            {
                CExtra Extra;

                // CASE defaults cover the optional columns; cPrice, cChildPrice, iExtraType,
                // iDebitType and sDesc have none, so a null there throws and ends the block with
                // false.
                sSql = "SELECT iItemId, iExtraId, iExtraType, sDesc, iDebitType, cPrice, cChildPrice, case when bActive is null then 0 else bActive end as bActive";
                sSql = sSql + ", case when cCost is null then 0 else cCost end as cCost ";
                sSql = sSql + ", case when bCostOnly is null then 0 else bCostOnly end as bCostOnly";
                sSql = sSql + ", case when cPropertyOwnerPercent is null then 0 else cPropertyOwnerPercent end as cPropertyOwnerPercent";
                sSql += " , case when iActivityDefaultDuiration is null then 0 else iActivityDefaultDuiration end as iActivityDefaultDuiration";
                sSql += " , case when bCPI is null then 0 else bCPI end as bCPI";
                sSql += " , case when bTuristNoVat is null then 0 else bTuristNoVat end as bTuristNoVat";
                sSql += " , case when sCookOptions is null then '' else sCookOptions end as sCookOptions";
                sSql += " FROM ItemExtrasPriceList WHERE iItemId > 0 and dtRepl >= '@dtStart'";
                sSql += " AND (iItemId = @iItemId or iItemId = @iParentItemId or iItemId = @iRealParentItemId)";
                sSql = sSql.Replace("@iItemId", _Token.iItemId.ToString());
                sSql = sSql.Replace("@iParentItemId", _Token.iParentItemId.ToString());
                sSql = sSql.Replace("@iRealParentItemId", _Token.iRealParentItemId.ToString());
                sSql = sSql.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd HH:mm"));
                ds = _mdb.ds(sSql);
                for (int i = 0; bSucc && i < ds.Tables[0].Rows.Count; ++i)
                {
                    dr = ds.Tables[0].Rows[i];
                    // A new CExtra is built per row, so no value carries over from the previous
                    // row.
                    Extra = new CExtra(DBI);
                    Extra.iItemId = Convert.ToInt16(dr["iItemId"]);
                    Extra.cChildPrice = Convert.ToDecimal(dr["cChildPrice"]);
                    Extra.cPrice = Convert.ToDecimal(dr["cPrice"]);
                    Extra.eExtraType = (RalteRia.Data.Types.eExtraType_t)Convert.ToInt32(dr["iExtraType"]);
                    Extra.eDebitType = (eDebitType_t)Convert.ToInt32(dr["iDebitType"]);
                    Extra.iExtraId = Convert.ToInt16(dr["iExtraId"]);
                    Extra.sDesc = dr["sDesc"].ToString();
                    Extra.bActive = Convert.ToBoolean(dr["bActive"]);
                    Extra.cCost = Convert.ToDecimal(dr["cCost"]);
                    Extra.bCostOnly = Convert.ToBoolean(dr["bCostOnly"]);
                    // cPropertyOwnerPercent is sent in its own field, apart from cCost.
                    Extra.cPropertyOwnerPercent = Convert.ToDecimal(dr["cPropertyOwnerPercent"]);
                    Extra.iActivityDefaultDuiration = Convert.ToInt16(dr["iActivityDefaultDuiration"]);
                    Extra.bCPI = Convert.ToBoolean(dr["bCPI"]);
                    Extra.bTuristNoVat = Convert.ToBoolean(dr["bTuristNoVat"]);
                    Extra.sBonCookOptions = dr["sCookOptions"].ToString();
                    // A zero or negative InsUpd result ends the loop and the block returns false.
                    bSucc = Extra.InsUpd() > 0;
                }
            }
            catch (Exception ee)
            {
                CLogger.LogErr("TransferOffLineToOnLine_OtherTables.Extras", ee);
                bSucc = false;
            }

            if (!bSucc) { return bSucc; }
            //PriceLevels
            try
            {
                // Rows never stamped get dtRepl set to dtStart first, so the select below, which
                // needs dtRepl at or after dtStart, picks them up. The update's result is not
                // checked.
                sSql = "update PriceLevels set dtRepl = '@dtStart' where iItemId > 0 and dtRepl is null";
                sSql += " AND (iItemId = @iItemId or iItemId = @iParentItemId or iItemId = @iRealParentItemId)";
                sSql = sSql.Replace("@iItemId", _Token.iItemId.ToString());
                sSql = sSql.Replace("@iParentItemId", _Token.iParentItemId.ToString());
                sSql = sSql.Replace("@iRealParentItemId", _Token.iRealParentItemId.ToString());
                sSql = sSql.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd HH:mm"));
                _mdb.ExecuteSQL(sSql);
                // Unlike the update, this select is limited to the token's own item, not its
                // parents; bActive is always sent as 1.
                sSql = "SELECT iItemId, iPriceLevel, 1 as bActive, sDesc, bBreakFastInclude, bLunchInclude, bDinnerInclude, case when iBoardBases is null then 0 else iBoardBases end as iBoardBases, case when bVirtual is null then 0 else bVirtual end as bVirtual, case when sParams is null then '' else sParams end as sParams FROM PriceLevels where  iItemId > 0 and dtRepl >= '@dtStart' and iItemId = @iItemId ORDER BY iPriceLevel";
                sSql = sSql.Replace("@iItemId", _Token.iItemId.ToString());
                sSql = sSql.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd HH:mm"));
                ds = _mdb.ds(sSql);
                for (int i = 0; bSucc && i < ds.Tables[0].Rows.Count; ++i)
                {
                    dr = ds.Tables[0].Rows[i];
                    // Ten values per price level, with iBoardBases sent as an int.
                    bSucc = _Service.InsUpdPriceLevels(Convert.ToInt16(dr["iItemId"])
                    , Convert.ToInt16(dr["iPriceLevel"])
                    , Convert.ToBoolean(dr["bActive"])
                    , dr["sDesc"].ToString()
                    , Convert.ToBoolean(dr["bBreakFastInclude"])
                    , Convert.ToBoolean(dr["bLunchInclude"])
                    , Convert.ToBoolean(dr["bDinnerInclude"])
                    , Convert.ToInt32(dr["iBoardBases"])
                    , Convert.ToBoolean(dr["bVirtual"])
                    , Convert.ToString(dr["sParams"])) > 0;
                }
            }
            catch (Exception ee)
            {
                CLogger.LogErr("TransferOffLineToOnLine_OtherTables.PriceLevel", ee);
                bSucc = false;
            }

            if (!bSucc) { return bSucc; }

            try
            {
                // A null iAgentType is sent as 2, null client and price level as 0.
                sSql = "SELECT iItemId, iAgentId, sName, cAgent, case when iAgentType is null then 2 else iAgentType end as iAgentType";
                sSql = sSql + ", case When iClientId is null then 0 else iClientId end as iClientId";
                sSql = sSql + ", case when iPriceLevel is null then 0 else iPriceLevel end as iPriceLevel";
                sSql = sSql + " FROM Agents WHERE  iItemId > 0 and dtRepl >= '@dtStart'";
                sSql += " AND (iItemId = @iItemId or iItemId = @iParentItemId or iItemId = @iRealParentItemId)";
                sSql = sSql.Replace("@iItemId", _Token.iItemId.ToString());
                sSql = sSql.Replace("@iParentItemId", _Token.iParentItemId.ToString());
                sSql = sSql.Replace("@iRealParentItemId", _Token.iRealParentItemId.ToString());
                sSql = sSql.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd HH:mm"));
                ds = _mdb.ds(sSql);
                for (int i = 0; bSucc && i < ds.Tables[0].Rows.Count; ++i)
                {
                    dr = ds.Tables[0].Rows[i];
                    bSucc = _Service.InsUpdAgents(
                        Convert.ToInt16(dr["iItemId"])
                    , Convert.ToInt16(dr["iAgentId"])
                    , Convert.ToInt16(dr["iAgentType"])
                    ,Convert.ToInt32(dr["iClientId"])
                    , Convert.ToDecimal(dr["cAgent"])
                    , Convert.ToInt16(dr["iPriceLevel"])) > 0;
                }
            }
            catch (Exception ee)
            {
                CLogger.LogErr("TransferOffLineToOnLine_OtherTables.Agents", ee);
                bSucc = false;
            }

            if (!bSucc) { return bSucc; }

            // The blocks inside this guard resend whole tables, several without any dtRepl filter,
            // and run only when dtStart is at or before the fixed cutoff, for example when the
            // caller passes a default start that was raised to the floor above.
            if (dtStart <= Convert.ToDateTime("2010-01-01"))
            {
                CSIRoomsList objSIsRoomsList = null;
                CSIRooms oSIRoom = null;

                try
                {
                    // One CSIRoomOnLine is filled from each room of each sub-item list and sent
                    // under the token's item.
                    CSIRoomOnLine oSIRoomOnLine = new EZdb.CSIRoomOnLine(_Service, _Token.iItemId);
                    objSIsRoomsList = new CSIRoomsList(_mdb);
                    // The room lists are loaded from the local database for the token's item;
                    // false is passed as given.
                    objSIsRoomsList.LoadFromDB(false, _mdb, _Token.iItemId);
                    for (int i = 0; bSucc && i < objSIsRoomsList.lstSIsRooms.Count; i++)
                    {
                        oSIRoom = (CSIRooms)objSIsRoomsList.lstSIsRooms[i];
                        // The inner room loop doesn't test bSucc while the outer one does, so all
                        // rooms of a list are sent and the last room's result decides whether the
                        // next list is processed.
                        for (int j = 0; j < oSIRoom.lstRooms.Count; ++j)
                        {
                            oSIRoomOnLine.iRoomId = ((CSIRoom)oSIRoom.lstRooms[j]).iRoomId;
                            oSIRoomOnLine.iSubItemId = ((CSIRoom)oSIRoom.lstRooms[j]).iSubItemId;
                            oSIRoomOnLine.sRoomName = ((CSIRoom)oSIRoom.lstRooms[j]).sRoomName;
                            oSIRoomOnLine.iSort = ((CSIRoom)oSIRoom.lstRooms[j]).iSort;
                            oSIRoomOnLine.iBlockSort = ((CSIRoom)oSIRoom.lstRooms[j]).iBlockSort;
                            oSIRoomOnLine.cPropertyOwnerPercent = ((CSIRoom)oSIRoom.lstRooms[j]).cPropertyOwnerPercent;
                            oSIRoomOnLine.cManagementFee = ((CSIRoom)oSIRoom.lstRooms[j]).cManagementFee;
                            oSIRoomOnLine.dtCreated = ((CSIRoom)oSIRoom.lstRooms[j]).dtCreated;
                            oSIRoomOnLine.dtEnd = ((CSIRoom)oSIRoom.lstRooms[j]).dtEnd;
                            bSucc = oSIRoomOnLine.InsUpd(_Token.iItemId);
                        }
                    }
                }
                catch (Exception ee)
                {
                    CLogger.LogErr("TransferOffLineToOnLine_OtherTables.SIRoomsNames", ee);
                    bSucc = false;
                }
                if (!bSucc) { return bSucc; }

                try
                {
                    GarbeZa.MyClasses.CResTermsSettings ResTermsSettings = new GarbeZa.MyClasses.CResTermsSettings(_Token, _mdb, _Service);
                    ResTermsSettings.Fill(_Token.iItemId);
                    // Upsert runs only when SetAllNeedUpdate returns false, and its result then
                    // becomes bSucc.
                    bSucc = ResTermsSettings.SetAllNeedUpdate();
                    if (!bSucc)
                    {
                        bSucc = ResTermsSettings.Upsert();
                    }
                }
                catch (Exception ee)
                {
                    EldeTro.CLogger.LogErr("TransferOffLineToOnLine_OtherTables.ResTermsSettings", ee);
                    bSucc = false;
                }
                if (!bSucc) { return bSucc; }

                try
                {
                    string sLine;
                    // Ten header keys, suffixed 0 to 9, are each read twice: once in the default
                    // language and sent under the token's iLang, once for eLang_t.Heb. Keys that
                    // are null or empty are skipped.
                    for (int i = 0; i < 10; ++i)
                    {
                        sLine = _mdb.GetParamLong(_Token.iItemId, "ResForm_sTermHeader_" + i.ToString());
                        if (sLine != null && sLine.Length > 0)
                        {
                            // bSucc is overwritten by every send in this block, so only the last
                            // send that actually runs decides. Example: if header 3 fails and
                            // every later send succeeds, the block still counts as success.
                            bSucc = _Service.InsUpdItemParamLong(_Token.iItemId, Convert.ToInt16(_Token.iLang), "ResForm_sTermHeader_" + i.ToString(), sLine);
                        }
                        sLine = _mdb.GetParamLong(_Token.iItemId, "ResForm_sTermHeader_" + i.ToString(), eLang_t.Heb);
                        if (sLine != null && sLine.Length > 0)
                        {
                            bSucc = _Service.InsUpdItemParamLong(_Token.iItemId, Convert.ToInt16(eLang_t.Heb), "ResForm_sTermHeader_" + i.ToString(), sLine);
                        }
                    }
                    // The term lines use the same ten suffixes and the same two-language pattern
                    // as the headers.
                    for (int i = 0; i < 10; ++i)
                    {
                        sLine = _mdb.GetParamLong(_Token.iItemId, "ResForm_sTermLines_" + i.ToString());
                        if (sLine != null && sLine.Length > 0)
                        {
                            bSucc = _Service.InsUpdItemParamLong(_Token.iItemId, Convert.ToInt16(_Token.iLang), "ResForm_sTermLines_" + i.ToString(), sLine);
                        }
                        sLine = _mdb.GetParamLong(_Token.iItemId, "ResForm_sTermLines_" + i.ToString(), eLang_t.Heb);
                        if (sLine != null && sLine.Length > 0)
                        {
                            bSucc = _Service.InsUpdItemParamLong(_Token.iItemId, Convert.ToInt16(eLang_t.Heb), "ResForm_sTermLines_" + i.ToString(), sLine);
                        }
                    }
                    // The bottom line is only checked for null, so an empty string is still sent,
                    // unlike the other keys.
                    sLine = _mdb.GetParamLong(_Token.iItemId, "ResForm_BottomLine");
                    if (sLine != null)
                    {
                        bSucc = _Service.InsUpdItemParamLong(_Token.iItemId, Convert.ToInt16(_Token.iLang), "ResForm_BottomLine", sLine);
                    }
                    sLine = _mdb.GetParamLong(_Token.iItemId, "ResForm_BottomLine", eLang_t.Heb);
                    if (sLine != null)
                    {
                        bSucc = _Service.InsUpdItemParamLong(_Token.iItemId, Convert.ToInt16(eLang_t.Heb), "ResForm_BottomLine", sLine);
                    }

                    // Three attachment keys are built with a semicolon: sAttachFile;0,
                    // sAttachFile;1 and sAttachFile;2.
                    for (int i = 0; i < 3; ++i)
                    {
                        sLine = _mdb.GetParamLong(_Token.iItemId, "sAttachFile;" + i.ToString());
                        if (sLine != null && sLine.Length > 0)
                        {
                            bSucc = _Service.InsUpdItemParamLong(_Token.iItemId, Convert.ToInt16(_Token.iLang), "sAttachFile;" + i.ToString(), sLine);
                        }
                        sLine = _mdb.GetParamLong(_Token.iItemId, "sAttachFile;" + i.ToString(), eLang_t.Heb);
                        if (sLine != null && sLine.Length > 0)
                        {
                            bSucc = _Service.InsUpdItemParamLong(_Token.iItemId, Convert.ToInt16(eLang_t.Heb), "sAttachFile;" + i.ToString(), sLine);
                        }
                    }
                    // The logo path is sent only in the token's language.
                    sLine = _mdb.GetParamLong(_Token.iItemId, "sLogoPath");
                    if (sLine != null && sLine.Length > 0)
                    {
                        bSucc = _Service.InsUpdItemParamLong(_Token.iItemId, Convert.ToInt16(_Token.iLang), "sLogoPath", sLine);
                    }
                    // WebSite comes from GetParam without an item id, yet is stored under the
                    // token's item.
                    sLine = _mdb.GetParam("WebSite");
                    if (sLine != null && sLine.Length > 0)
                    {
                        bSucc = _Service.InsUpdItemParamLong(_Token.iItemId, Convert.ToInt16(_Token.iLang), "WebSite", sLine);
                    }
                }
                catch (Exception ee)
                {
                    CLogger.LogErr("TransferOffLineToOnLine_OtherTables.ResPolicy", ee);
                    bSucc = false;
                }
                if (!bSucc) { return bSucc; }
                try
                {
                    string sParam, sPValue;
                    // Invoice settings are read from iInvoiceItemId but written under iItemId.
                    // Each InsUpdItemParam overwrites bSucc, so only the last one,
                    // FirstInvoiceType_3, decides the block's result; values are passed on without
                    // a null or empty check.
                    sParam = "sHPNumber"; sPValue = _mdb.GetParam(_Token.iInvoiceItemId, sParam);
                    bSucc = _Service.InsUpdItemParam(_Token.iItemId, sParam, sPValue);

                    sParam = "EveryTwoMonth"; sPValue = _mdb.GetParam(_Token.iInvoiceItemId, sParam);
                    bSucc = _Service.InsUpdItemParam(_Token.iItemId, sParam, sPValue);

                    sParam = "InvoiceBusinessName"; sPValue = _mdb.GetParam(_Token.iInvoiceItemId, sParam);
                    bSucc = _Service.InsUpdItemParam(_Token.iItemId, sParam, sPValue);
                    sParam = "InvoiceSelfAddress"; sPValue = _mdb.GetParam(_Token.iInvoiceItemId, sParam);
                    bSucc = _Service.InsUpdItemParam(_Token.iItemId, sParam, sPValue);
                    sParam = "cVat"; sPValue = _mdb.GetParam(_Token.iInvoiceItemId, sParam);
                    bSucc = _Service.InsUpdItemParam(_Token.iItemId, sParam, sPValue);
                    sParam = "bForceBarcode"; sPValue = _mdb.GetParam(_Token.iInvoiceItemId, sParam);
                    bSucc = _Service.InsUpdItemParam(_Token.iItemId, sParam, sPValue);

                    sParam = "FirstInvoiceType_2"; sPValue = _mdb.GetParam(_Token.iInvoiceItemId, sParam);
                    bSucc = _Service.InsUpdItemParam(_Token.iItemId, sParam, sPValue);
                    sParam = "FirstInvoiceType_0"; sPValue = _mdb.GetParam(_Token.iInvoiceItemId, sParam);
                    bSucc = _Service.InsUpdItemParam(_Token.iItemId, sParam, sPValue);
                    sParam = "FirstInvoiceType_1"; sPValue = _mdb.GetParam(_Token.iInvoiceItemId, sParam);
                    bSucc = _Service.InsUpdItemParam(_Token.iItemId, sParam, sPValue);
                    sParam = "FirstInvoiceType_3"; sPValue = _mdb.GetParam(_Token.iInvoiceItemId, sParam);
                    bSucc = _Service.InsUpdItemParam(_Token.iItemId, sParam, sPValue);
                }
                catch (Exception ee)
                {
                    CLogger.LogErr("TransferOffLineToOnLine_OtherTables.InvoiceBookParams", ee);
                    bSucc = false;
                }
                if (!bSucc) { return bSucc; }

                try
                {
                    // The stored ItemBarcodes query must hold at least three '~'-separated parts;
                    // each is run as-is, with no item or date filter added.
                    sSql = _mdb.SQLQuery("ItemBarcodes");
                    string[] arrBarcodes = sSql.Split('~');
                    // One barcode object bound to the service is reused; its item id is always the
                    // token's item, whatever the query returns.
                    CItemBarcodeLineOnLine objItemBarcodeLineOnLine = new CItemBarcodeLineOnLine();
                    objItemBarcodeLineOnLine.Service = _Service;
                    for (int i = 0; i < 3; i++)
                    {
                        ds = _mdb.ds(arrBarcodes[i]);
                        for (int j = 0; ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && j < ds.Tables[0].Rows.Count; ++j)
                        {
                            dr = ds.Tables[0].Rows[j];
                            objItemBarcodeLineOnLine.iItemId = _Token.iItemId;
                            // The internal code joins item type and key with a dash and adds the
                            // room id only when it is above 0. Example: type 3, key 45 and room 0
                            // give 3-45; room 7 gives 3-45-7.
                            objItemBarcodeLineOnLine.sItemInternalCode = dr["iItemType"].ToString() + "-" + dr["iItemInternalKey"].ToString() + (Convert.ToInt32(dr["iRoomId"]) > 0 ? "-" + dr["iRoomId"].ToString() : "");
                            objItemBarcodeLineOnLine.sCode = dr["sBarcode"].ToString();
                            objItemBarcodeLineOnLine.sCode2 = dr["sBarcode2"].ToString();
                            // Neither loop tests bSucc, so every barcode of all three queries is
                            // sent and only the last result decides the block.
                            bSucc = objItemBarcodeLineOnLine.InsUpd();
                        }
                    }
                }
                catch (Exception ee)
                {
                    CLogger.LogErr("TransferOffLineToOnLine_OtherTables.Barcodes", ee);
                    bSucc = false;
                }
                if (!bSucc) { return bSucc; }
            }

            try
            {
                // The dtRepl filter applies here without the cutoff guard, so maintenance rows
                // changed since dtStart are always sent.
                sSql = "SELECT iItemId,iLineId,iRoomId,sDesc,iOrderId,dtCreated,dtStart,dtEnd,	bStatus, bDeleted FROM RoomMaintenance WHERE  iItemId > 0 and dtRepl >= '@dtStart'";
                sSql += " AND (iItemId = @iItemId or iItemId = @iParentItemId or iItemId = @iRealParentItemId)";
                sSql = sSql.Replace("@iItemId", _Token.iItemId.ToString());
                sSql = sSql.Replace("@iParentItemId", _Token.iParentItemId.ToString());
                sSql = sSql.Replace("@iRealParentItemId", _Token.iRealParentItemId.ToString());
                sSql = sSql.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd HH:mm"));
                CRoomMaintenanceLine lineRoomMaintenance = new CRoomMaintenanceLine();
                ds = _mdb.ds(sSql);
                // The loop stops at the first rejected row.
                for (int i = 0; bSucc && ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && i < ds.Tables[0].Rows.Count; ++i)
                {
                    dr = ds.Tables[0].Rows[i];
                    lineRoomMaintenance.iItemId = Convert.ToInt16(dr["iItemId"]);
                    // iLineId is set to 0 for every row rather than taken from the local row.
                    lineRoomMaintenance.iLineId = 0;
                    lineRoomMaintenance.iRoomId = Convert.ToInt16(dr["iRoomId"]);
                    lineRoomMaintenance.sDesc = dr["sDesc"].ToString();
                    lineRoomMaintenance.iOrderId = Convert.ToInt32(dr["iOrderId"]);
                    lineRoomMaintenance.dtStart = Convert.ToDateTime(dr["dtStart"]);
                    lineRoomMaintenance.dtEnd = Convert.ToDateTime(dr["dtEnd"]);
                    lineRoomMaintenance.dtCreated = Convert.ToDateTime(dr["dtCreated"]);
                    lineRoomMaintenance.bStatus = Convert.ToBoolean(dr["bStatus"]);
                    lineRoomMaintenance.bDeleted = Convert.ToBoolean(dr["bDeleted"]);
                    lineRoomMaintenance.Service = _Service;
                    bSucc = lineRoomMaintenance.InsUpd() > 0;
                }
            }
            catch (Exception ee)
            {
                CLogger.LogErr("TransferOffLineToOnLine_OtherTables.RoomMaintenance", ee);
                bSucc = false;
            }
            if (!bSucc) { return bSucc; }
            if (dtStart <= Convert.ToDateTime("2010-01-01"))
            {
                try
                {
                    // RoomInfo rows are read for the token's item with no dtRepl filter; deleted
                    // rows are sent too, with their bDeleted flag.
                    sSql = "select iLineId, iRoomId, iLineType, sValue, bBold, bDeleted from RoomInfo where iItemId = @iItemId ORDER BY iLineId";
                    sSql = sSql.Replace("@iItemId", _Token.iItemId.ToString());
                    CRoomInfoLine infoRoomMaintenance = new CRoomInfoLine();
                    ds = _mdb.ds(sSql);
                    // No bSucc test: every row is sent and the last result decides the block.
                    for (int i = 0; ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && i < ds.Tables[0].Rows.Count; ++i)
                    {
                        dr = ds.Tables[0].Rows[i];
                        infoRoomMaintenance.iItemId = _Token.iItemId;
                        // iLineId 0 is sent for every row, and the token's item replaces the row's
                        // item.
                        infoRoomMaintenance.iLineId = 0;
                        infoRoomMaintenance.iRoomId = Convert.ToInt16(dr["iRoomId"]);
                        infoRoomMaintenance.iLineType = Convert.ToInt16(dr["iLineType"]);
                        infoRoomMaintenance.sValue = dr["sValue"].ToString();
                        infoRoomMaintenance.bBold = Convert.ToBoolean(dr["bBold"]);
                        infoRoomMaintenance.bDeleted = Convert.ToBoolean(dr["bDeleted"]);
                        infoRoomMaintenance.Service = _Service;
                        bSucc = infoRoomMaintenance.InsUpd() > 0;
                    }
                }
                catch (Exception ee)
                {
                    CLogger.LogErr("TransferOffLineToOnLine_OtherTables.RoomInfo", ee);
                    bSucc = false;
                }
                if (!bSucc) { return bSucc; }
                try
                {
                    // Names are read for the item scope without a dtRepl filter; null names and
                    // cities become ''.
                    sSql = "select iItemId, iLang, isnull(sName, '') as sName, isnull(sCityName, '') as sCityName from ItemsLang where  iItemId > 0";
                    sSql += " AND (iItemId = @iItemId or iItemId = @iParentItemId or iItemId = @iRealParentItemId)";
                    sSql = sSql.Replace("@iItemId", _Token.iItemId.ToString());
                    sSql = sSql.Replace("@iParentItemId", _Token.iParentItemId.ToString());
                    sSql = sSql.Replace("@iRealParentItemId", _Token.iRealParentItemId.ToString());
                    ds = _mdb.ds(sSql);
                    for (int i = 0; ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && i < ds.Tables[0].Rows.Count; ++i)
                    {
                        dr = ds.Tables[0].Rows[i];
                        // Each row produces two names, the item's own name and its city, both with
                        // the item id as reference; the second result overwrites the first, so
                        // only the city call decides.
                        bSucc = _Service.SetLangName(Convert.ToInt16(dr["iItemId"]), Convert.ToInt16(eLangSubType_t.ci_Self), Convert.ToInt16(dr["iLang"]), Convert.ToInt32(dr["iItemId"]), dr["sName"].ToString()) > 0;
                        bSucc = _Service.SetLangName(Convert.ToInt16(dr["iItemId"]), Convert.ToInt16(eLangSubType_t.ci_Location), Convert.ToInt16(dr["iLang"]), Convert.ToInt32(dr["iItemId"]), dr["sCityName"].ToString()) > 0;
                    }
                }
                catch (Exception ee)
                {
                    CLogger.LogErr("TransferOffLineToOnLine_OtherTables.ItemsLang", ee);
                    bSucc = false;
                }
                if (!bSucc) { return bSucc; }

                try
                {
                    sSql = sSql = "select iItemId, iSubItemId, iLang, isnull(sName, '') as sName from SubItemsLang where  iItemId > 0";
                    sSql += " AND (iItemId = @iItemId or iItemId = @iParentItemId or iItemId = @iRealParentItemId)";
                    sSql = sSql.Replace("@iItemId", _Token.iItemId.ToString());
                    sSql = sSql.Replace("@iParentItemId", _Token.iParentItemId.ToString());
                    sSql = sSql.Replace("@iRealParentItemId", _Token.iRealParentItemId.ToString());
                    ds = _mdb.ds(sSql);
                    for (int i = 0; ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && i < ds.Tables[0].Rows.Count; ++i)
                    {
                        dr = ds.Tables[0].Rows[i];
                        // Sub-item names use iSubItemId as the reference; every row is tried and
                        // the last result decides.
                        bSucc = _Service.SetLangName(Convert.ToInt16(dr["iItemId"]), Convert.ToInt16(eLangSubType_t.si_BookingItems), Convert.ToInt16(dr["iLang"]), Convert.ToInt32(dr["iSubItemId"]), dr["sName"].ToString()) > 0;
                    }
                }
                catch (Exception ee)
                {
                    CLogger.LogErr("TransferOffLineToOnLine_OtherTables.ItemsLang", ee);
                    bSucc = false;
                }
                if (!bSucc) { return bSucc; }

                try
                {
                    // Clean types and the per-room clean times below are resent whole for the
                    // token's item; both reuse one line object and try every row.
                    sSql = "select iCleanId, sDesc, sShortDesc, bCheckIn, bCheckOut, bDaily from CleanTypes where iItemId = @iItemId order by iCleanId";
                    sSql = sSql.Replace("@iItemId", _Token.iItemId.ToString());
                    CCleanTypeLine lineCleanTypes = new CCleanTypeLine();
                    ds = _mdb.ds(sSql);

                    for (int i = 0; ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && i < ds.Tables[0].Rows.Count; ++i)
                    {
                        dr = ds.Tables[0].Rows[i];
                        lineCleanTypes.iCleanId = Convert.ToInt32(ds.Tables[0].Rows[i]["iCleanId"]);
                        lineCleanTypes.sDesc = ds.Tables[0].Rows[i]["sDesc"].ToString();
                        lineCleanTypes.sShortDesc = ds.Tables[0].Rows[i]["sShortDesc"].ToString();
                        lineCleanTypes.bCheckIn = Convert.ToBoolean(ds.Tables[0].Rows[i]["bCheckIn"]);
                        lineCleanTypes.bCheckOut = Convert.ToBoolean(ds.Tables[0].Rows[i]["bCheckOut"]);
                        lineCleanTypes.bDaily = Convert.ToBoolean(ds.Tables[0].Rows[i]["bDaily"]);
                        lineCleanTypes.Service = _Service;
                        bSucc = lineCleanTypes.InsUpd(_Token.iItemId) > 0;
                    }
                }
                catch (Exception ee)
                {
                    CLogger.LogErr("TransferOffLineToOnLine_OtherTables.CleanTypes", ee);
                    bSucc = false;
                }
                if (!bSucc) { return bSucc; }

                try
                {
                    // A null iRefType becomes 0.
                    sSql = "select iLineId, iItemId, case when iRefType is null then 0 else iRefType end as iRefType, iSubItemId, iRoomId, iCleanId, dTime from RoomsCleanTime where iItemId = @iItemId";
                    sSql = sSql.Replace("@iItemId", _Token.iItemId.ToString());
                    CRoomsCleanLine lineRoomsCleanTime = new CRoomsCleanLine();
                    ds = _mdb.ds(sSql);

                    for (int i = 0; ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && i < ds.Tables[0].Rows.Count; ++i)
                    {
                        dr = ds.Tables[0].Rows[i];
                        lineRoomsCleanTime.iRefType = Convert.ToInt16(ds.Tables[0].Rows[i]["iRefType"]);
                        lineRoomsCleanTime.iSubItemId = Convert.ToInt32(ds.Tables[0].Rows[i]["iSubItemId"]);
                        lineRoomsCleanTime.iRoomId = Convert.ToInt16(ds.Tables[0].Rows[i]["iRoomId"]);
                        lineRoomsCleanTime.iCleanId = Convert.ToInt32(ds.Tables[0].Rows[i]["iCleanId"]);
                        lineRoomsCleanTime.dTime = Convert.ToDecimal(ds.Tables[0].Rows[i]["dTime"]);
                        lineRoomsCleanTime.Service = _Service;
                        // The token's item is passed to InsUpd; only the last row's result decides
                        // the block.
                        bSucc = lineRoomsCleanTime.InsUpd(_Token.iItemId) > 0;
                    }
                }
                catch (Exception ee)
                {
                    CLogger.LogErr("TransferOffLineToOnLine_OtherTables.RoomsCleanTime", ee);
                    bSucc = false;
                }
                if (!bSucc) { return bSucc; }
            }
            //Cleanings
            try
            {
                // Only active cleanings (iLineStatus 1) dated after a moment six months before now
                // are sent, on top of the dtRepl and scope filters.
                sSql = "select * from Cleanings where iLineStatus = 1 and  iItemId > 0 and dtRepl >= '@dtStart' and dtDate > '@dtDate'";
                sSql += " AND (iItemId = @iItemId or iItemId = @iParentItemId or iItemId = @iRealParentItemId)";
                sSql = sSql.Replace("@iItemId", _Token.iItemId.ToString());
                sSql = sSql.Replace("@iParentItemId", _Token.iParentItemId.ToString());
                sSql = sSql.Replace("@iRealParentItemId", _Token.iRealParentItemId.ToString());
                sSql = sSql.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd HH:mm"));
                // The six-month bound uses the local clock when the query is built: a run at noon
                // uses noon on the same calendar day six months earlier, independent of dtStart.
                sSql = sSql.Replace("@dtDate", DateTime.Now.AddMonths(-6).ToString("yyyy-MM-dd HH:mm"));
                ds = _mdb.ds(sSql);
                for (int i = 0; bSucc && ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && i < ds.Tables[0].Rows.Count; ++i)
                {
                    dr = ds.Tables[0].Rows[i];
                    Int16 iCleanTypeId = Convert.ToInt16(ds.Tables[0].Rows[i]["iCleanId"]);
                    // A new CCleaningLine is built per row from the clean type, token and
                    // database; its status is then forced to 1.
                    CCleaningLine Cleaning = new CCleaningLine(iCleanTypeId, _Token, _mdb);
                    Cleaning.iCleaningId = Convert.ToInt32(ds.Tables[0].Rows[i]["iCleaningId"]);
                    Cleaning.iCleanId = Convert.ToInt16(ds.Tables[0].Rows[i]["iCleanId"]);
                    Cleaning.iOrderId = Convert.ToInt32(ds.Tables[0].Rows[i]["iOrderId"]);
                    Cleaning.iRoomId = Convert.ToInt16(ds.Tables[0].Rows[i]["iRoomId"]);
                    Cleaning.iTimingType = Convert.ToInt32(ds.Tables[0].Rows[i]["iTimingType"]);
                    Cleaning.iTimingTypeValue = Convert.ToInt32(ds.Tables[0].Rows[i]["iTimingTypeValue"]);
                    Cleaning.dtDate = Convert.ToDateTime(ds.Tables[0].Rows[i]["dtDate"]);
                    Cleaning.iLineStatus = 1;
                    bSucc = Cleaning.InsUpd();
                }
            }
            catch (Exception ee)
            {
                CLogger.LogErr("TransferOffLineToOnLine_OtherTables.Cleanings", ee);
                bSucc = false;
            }
            if (!bSucc) { return bSucc; }


            //CleaningsLines
            try
            {
                // CleaningsLines rows are sent for the token's item only, not its parents.
                sSql = "select * from CleaningsLines where iItemId = @iItemId and dtRepl >= '@dtStart'";
                sSql = sSql.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd HH:mm"));
                sSql = sSql.Replace("@iItemId", _Token.iItemId.ToString());
                GarbeZa.CSchedCleaningLines myObj = new GarbeZa.CSchedCleaningLines(_mdb);
                myObj.Service = _Service;
                ds = _mdb.ds(sSql);
                for (int i = 0; ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && i < ds.Tables[0].Rows.Count; ++i)
                {
                    dr = ds.Tables[0].Rows[i];
                    int iLineId = Convert.ToInt32(ds.Tables[0].Rows[i]["iLineId"]);
                    Int16 iRefType = Convert.ToInt16(ds.Tables[0].Rows[i]["iRefType"]);
                    bool bManualSched = Convert.ToBoolean(ds.Tables[0].Rows[i]["bManualSched"]);
                    Int16 iRoomId = Convert.ToInt16(ds.Tables[0].Rows[i]["iRoomId"]);
                    int iRefLineId = Convert.ToInt32(ds.Tables[0].Rows[i]["iRefLineId"]);
                    DateTime dtDate = Convert.ToDateTime(ds.Tables[0].Rows[i]["dtDate"]);
                    Int16 iCleanId = Convert.ToInt16(ds.Tables[0].Rows[i]["iCleanId"]);
                    int iServiceWorker = Convert.ToInt32(ds.Tables[0].Rows[i]["iServiceWorker"]);
                    Int16 iLineStatus = Convert.ToInt16(ds.Tables[0].Rows[i]["iLineStatus"]);
                    // The service call's return value is dropped, so only an exception makes this
                    // block fail.
                    _Service.ReplByLocalCleaningsLines(_Token.iItemId, iLineId, iRefType, bManualSched, iRoomId,
                        iRefLineId, dtDate, iCleanId, iServiceWorker, iLineStatus);
                }
            }
            catch (Exception ee)
            {
                CLogger.LogErr("TransferOffLineToOnLine_OtherTables.CleaningsLines", ee);
                bSucc = false;
            }
            if (!bSucc) { return bSucc; }
            //Deposits
            try
            {
                sSql = "select * from Deposits where  iItemId > 0 and dtRepl >= '@dtStart'";
                sSql += " AND (iItemId = @iItemId or iItemId = @iParentItemId or iItemId = @iRealParentItemId)";
                sSql = sSql.Replace("@iItemId", _Token.iItemId.ToString());
                sSql = sSql.Replace("@iParentItemId", _Token.iParentItemId.ToString());
                sSql = sSql.Replace("@iRealParentItemId", _Token.iRealParentItemId.ToString());
                sSql = sSql.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd HH:mm"));
                // One deposit header object is reused; every field it sends is set per row.
                CDepositHeaderLine DepositLine = new CDepositHeaderLine(_Token, _mdb);
                ds = _mdb.ds(sSql);
                for (int i = 0; bSucc && ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && i < ds.Tables[0].Rows.Count; ++i)
                {
                    dr = ds.Tables[0].Rows[i];
                    DepositLine.iDepositId = Convert.ToInt16(ds.Tables[0].Rows[i]["iDepositId"]);
                    DepositLine.iLineStatus = Convert.ToInt16(ds.Tables[0].Rows[i]["iLineStatus"]);
                    DepositLine.dtDate = Convert.ToDateTime(ds.Tables[0].Rows[i]["dtDate"]);
                    DepositLine.iUpdateBy = Convert.ToInt32(ds.Tables[0].Rows[i]["iUpdateBy"]);
                    // iHPIndex is optional: a null or missing value falls back to 0 instead of
                    // failing the row.
                    try
                    {
                        DepositLine.iHPIndex = Convert.ToInt16(ds.Tables[0].Rows[i]["iHPIndex"]);
                    }
                    catch
                    {
                        DepositLine.iHPIndex = 0;
                    }
                    DepositLine.Service = _Service;
                    iItemId = Convert.ToInt16(ds.Tables[0].Rows[i]["iItemId"]);
                    iResItemId = Convert.ToInt16(ds.Tables[0].Rows[i]["iResItemId"]);
                    // The row's own item and res item ids go into InsDeposit together with the
                    // iHPIndex just set on the object.
                    bSucc = DepositLine.InsDeposit(iItemId, iResItemId, DepositLine.iHPIndex) > 0;
                }
            }
            catch (Exception ee)
            {
                CLogger.LogErr("TransferOffLineToOnLine_OtherTables.Deposits", ee);
                bSucc = false;
            }
            if (!bSucc) { return bSucc; }

            try
            {
                // Deposit lines are picked through their header: a line is sent when its deposit's
                // dtRepl is in range, whatever the line's own dtRepl.
                sSql = "select L.* from Deposits as H inner join DepositsLines as L on H.iItemId = L.iItemId and H.iDepositId = L.iDepositId where H.iItemId > 0 and H.dtRepl >= '@dtStart'";
                sSql += " AND (H.iItemId = @iItemId or H.iItemId = @iParentItemId or H.iItemId = @iRealParentItemId)";
                sSql = sSql.Replace("@iItemId", _Token.iItemId.ToString());
                sSql = sSql.Replace("@iParentItemId", _Token.iParentItemId.ToString());
                sSql = sSql.Replace("@iRealParentItemId", _Token.iRealParentItemId.ToString());
                sSql = sSql.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd HH:mm"));
                CDepositLinesLine DepositLine = new CDepositLinesLine(_Token, _mdb);
                ds = _mdb.ds(sSql);
                for (int i = 0; bSucc && ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && i < ds.Tables[0].Rows.Count; ++i)
                {
                    dr = ds.Tables[0].Rows[i];
                    // iDepositId is read as short, the tender line and line ids as int.
                    DepositLine.iDepositId = Convert.ToInt16(ds.Tables[0].Rows[i]["iDepositId"]);
                    DepositLine.iInvoiceTenderLineId = Convert.ToInt32(ds.Tables[0].Rows[i]["iInvoiceTenderLineId"]);
                    DepositLine.iLineId = Convert.ToInt32(ds.Tables[0].Rows[i]["iLineId"]);
                    DepositLine.Service = _Service;
                    DepositLine.iItemId = Convert.ToInt16(ds.Tables[0].Rows[i]["iItemId"]);
                    bSucc = DepositLine.Upd();
                }
            }
            catch (Exception ee)
            {
                CLogger.LogErr("TransferOffLineToOnLine_OtherTables.Deposits", ee);
                bSucc = false;
            }
            if (!bSucc) { return bSucc; }
            //InvoiceTender

            try
            {
                // Only tenders tied to a deposit (iDepositId above 0, null counting as 0) are
                // used; each updates a deposit line keyed by the tender's item, deposit and line
                // id.
                sSql = "select * from InvoiceTender where iItemId > 0 and dtRepl >= '@dtStart' and case when iDepositId is null then 0 else iDepositId end > 0";
                sSql += " AND (iItemId = @iItemId or iItemId = @iParentItemId or iItemId = @iRealParentItemId)";
                sSql = sSql.Replace("@iItemId", _Token.iItemId.ToString());
                sSql = sSql.Replace("@iParentItemId", _Token.iParentItemId.ToString());
                sSql = sSql.Replace("@iRealParentItemId", _Token.iRealParentItemId.ToString());
                sSql = sSql.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd HH:mm"));
                CDepositLinesLine DepositLine = new CDepositLinesLine(_Token, _mdb);
                ds = _mdb.ds(sSql);
                for (int i = 0; bSucc && ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && i < ds.Tables[0].Rows.Count; ++i)
                {
                    dr = ds.Tables[0].Rows[i];
                    DepositLine.iItemId = Convert.ToInt16(ds.Tables[0].Rows[i]["iItemId"]);
                    DepositLine.iDepositId = Convert.ToInt16(ds.Tables[0].Rows[i]["iDepositId"]);
                    // The tender's iLineId is narrowed to short here, while the previous block
                    // reads deposit line ids as int; a tender line id above 32767 throws and ends
                    // the block with false.
                    DepositLine.iLineId = Convert.ToInt16(ds.Tables[0].Rows[i]["iLineId"]);
                    DepositLine.Service = _Service;
                    bSucc = DepositLine.Upd();
                }
            }
            catch (Exception ee)
            {
                CLogger.LogErr("TransferOffLineToOnLine_OtherTables.InvoiceTender", ee);
                bSucc = false;
            }
            if (!bSucc) { return bSucc; }

            if (dtStart <= Convert.ToDateTime("2010-01-01"))
            {
                //Holidays
                try
                {
                    // Holidays with iLineId below 1000000 are selected, but the id is converted to
                    // short, so only ids up to 32767 go through; a larger one throws and fails the
                    // block.
                    sSql = "select * from Holidays where iItemId = @iItemId and iLineId < 1000000";
                    sSql = sSql.Replace("@iItemId", _Token.iItemId.ToString());
                    CHolidayLine holiday = new CHolidayLine();
                    ds = _mdb.ds(sSql);
                    for (int i = 0; bSucc && ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && i < ds.Tables[0].Rows.Count; ++i)
                    {
                        dr = ds.Tables[0].Rows[i];
                        holiday.iLineId = Convert.ToInt16(ds.Tables[0].Rows[i]["iLineId"]);
                        holiday.sDesc = Convert.ToString(ds.Tables[0].Rows[i]["sDesc"]);
                        holiday.dtStart = Convert.ToDateTime(ds.Tables[0].Rows[i]["dtStart"]);
                        holiday.dtEnd = Convert.ToDateTime(ds.Tables[0].Rows[i]["dtEnd"]);
                        holiday.Service = _Service;
                        // Holidays go under the token's item; the first rejected one ends the
                        // loop.
                        bSucc = holiday.InsUpd(_Token.iItemId) > 0;
                    }
                }
                catch (Exception ee)
                {
                    CLogger.LogErr("TransferOffLineToOnLine_OtherTables.Holidays", ee);
                    bSucc = false;
                }
                if (!bSucc) { return bSucc; }
                //Coupons
                try
                {
                    // Coupon types are read with select *, and most optional columns have their
                    // own try with a default, so a missing or null column doesn't stop the row.
                    sSql = "select * from CouponTypes where iItemId = @iItemId";
                    sSql = sSql.Replace("@iItemId", _Token.iItemId.ToString());
                    Int16 iCouponId;
                    int iCouponCompanyId;

                    string sDesc;
                    decimal cCouponValue;
                    bool bMyCoupon = false;
                    Int16 iCouponType;
                    int iFlag = 0;
                    ds = _mdb.ds(sSql);
                    for (int i = 0; bSucc && ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && i < ds.Tables[0].Rows.Count; ++i)
                    {
                        dr = ds.Tables[0].Rows[i];
                        // iCouponId, sDesc and cCouponValue have no fallback, so a null there
                        // throws into the block's catch and fails it.
                        iCouponId = Convert.ToInt16(ds.Tables[0].Rows[i]["iCouponId"]);
                        try
                        {
                            iCouponCompanyId = Convert.ToInt32(ds.Tables[0].Rows[i]["iCouponCompanyId"]);
                        }
                        catch
                        {
                            iCouponCompanyId = 0;
                        }
                        sDesc = ds.Tables[0].Rows[i]["sDesc"].ToString();
                        cCouponValue = Convert.ToDecimal(ds.Tables[0].Rows[i]["cCouponValue"]);
                        try
                        {
                            bMyCoupon = Convert.ToBoolean(ds.Tables[0].Rows[i]["bMyCoupon"]);
                        }
                        catch
                        {
                            bMyCoupon = false;
                        }
                        try
                        {
                            // A null iCouponType is tested explicitly and becomes 0; the catch
                            // also covers a missing column.
                            if (ds.Tables[0].Rows[i].IsNull("iCouponType"))
                            {
                                iCouponType = 0;
                            }
                            else
                            {
                                iCouponType = Convert.ToInt16(ds.Tables[0].Rows[i]["iCouponType"]);
                            }
                        }
                        catch
                        {
                            iCouponType = 0;
                        }
                        try
                        {
                            iFlag = Convert.ToInt32(ds.Tables[0].Rows[i]["iFlag"]);
                        }
                        catch
                        {
                            iFlag = 0;
                        }
                        // bActive defaults to true and sCouponCode to empty; their empty catches
                        // keep those defaults when a read fails.
                        bool bActive = true;
                        try
                        {
                            bActive = Convert.ToBoolean(ds.Tables[0].Rows[i]["bActive"]);
                        }
                        catch { ; }
                        string sCouponCode = "";
                        try
                        {
                            sCouponCode = Convert.ToString(ds.Tables[0].Rows[i]["sCouponCode"]);
                        }
                        catch { ; }
                        // Both dates start at a fixed default; if dtStart converts but dtEnd
                        // fails, the start keeps its value and the end stays at the default.
                        var dtStartTemp = new DateTime(2001, 1, 1);
                        var dtEndTemp = new DateTime(2001, 1, 1);
                        try
                        {
                            dtStartTemp = Convert.ToDateTime(ds.Tables[0].Rows[i]["dtStart"]);
                            dtEndTemp = Convert.ToDateTime(ds.Tables[0].Rows[i]["dtEnd"]);
                        }
                        catch { }

                        // sBenefitId starts empty; a null value reads as '' through ToString.
                        String sBenefitId = String.Empty;
                        try
                        {
                            sBenefitId = ds.Tables[0].Rows[i]["sBenefitId"].ToString();
                        }
                        catch { }


                        // Coupon types are sent under the token's iParentItemId, while they were
                        // read for iItemId.
                        bSucc = _Service.InsUpdCouponTypes(_Token.iParentItemId, iCouponId,
                            iCouponCompanyId, sDesc, cCouponValue, bMyCoupon, bActive, iCouponType, iFlag, sCouponCode, dtStartTemp, dtEndTemp, sBenefitId) > 0;
                    }
                }
                catch (Exception ee)
                {
                    CLogger.LogErr("TransferOffLineToOnLine_OtherTables.CuponTypes", ee);
                    bSucc = false;
                }
                if (!bSucc) { return bSucc; }

                //Users
                try
                {
                    // Users are resent whole for the token's item with one reused line object;
                    // name, user name, permission, active flag and branch are copied per row.
                    sSql = "select * from Users where iItemId = @iItemId";
                    sSql = sSql.Replace("@iItemId", _Token.iItemId.ToString());
                    CUsersLine line = new CUsersLine();
                    line.Service = _Service;
                    ds = _mdb.ds(sSql);
                    for (int i = 0; bSucc && ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && i < ds.Tables[0].Rows.Count; ++i)
                    {
                        dr = ds.Tables[0].Rows[i];
                        line.iUserId = Convert.ToInt16(ds.Tables[0].Rows[i]["iUserId"]);
                        line.sFullName = ds.Tables[0].Rows[i]["sFullName"].ToString();
                        line.sUserName = ds.Tables[0].Rows[i]["sUserName"].ToString();
                        line.sUserPwd = "<DEFAULT_PASSWORD>";
                        line.ePermission = (RalteRia.Data.Types.eUserPermission_t)Convert.ToInt32(ds.Tables[0].Rows[i]["iPermission"]);
                        line.bActive = Convert.ToBoolean(ds.Tables[0].Rows[i]["bActive"]);
                        line.iBranchItemId = Convert.ToInt16(ds.Tables[0].Rows[i]["iBranchItemId"]);
                        // Users go under the token's item; the first rejected one ends the loop.
                        bSucc = line.InsUpd(_Token.iItemId) > 0;
                    }
                }
                catch (Exception ee)
                {
                    CLogger.LogErr("TransferOffLineToOnLine_OtherTables.Users", ee);
                    bSucc = false;
                }
                if (!bSucc) { return bSucc; }

                //ExpensesTypes
                try
                {
                    sSql = "select iItemId, iExpenseId, sDesc , iExpenseType , cPartiality , cDepreciation , cVatPartiality from ExpensesTypes where iItemId = @iItemId";
                    sSql = sSql.Replace("@iItemId", _Token.iItemId.ToString());
                    // One CExpenseType bound to the service is reused for all rows; iExpenseType
                    // is cast to eExpenseType_t.
                    CExpenseType line = new CExpenseType(_Service);
                    ds = _mdb.ds(sSql);
                    for (int i = 0; bSucc && ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && i < ds.Tables[0].Rows.Count; ++i)
                    {
                        dr = ds.Tables[0].Rows[i];
                        line.iItemId = Convert.ToInt16(ds.Tables[0].Rows[i]["iItemId"]);
                        line.iExpenseId = Convert.ToInt16(ds.Tables[0].Rows[i]["iExpenseId"]);
                        line.sDesc = Convert.ToString(ds.Tables[0].Rows[i]["sDesc"]);
                        line.eExpenseType = (eExpenseType_t)Convert.ToInt32(ds.Tables[0].Rows[i]["iExpenseType"]);
                        // The three ratio columns each fall back to 0 when null or missing.
                        try
                        {
                            line.cPartiality = Convert.ToDecimal(ds.Tables[0].Rows[i]["cPartiality"]);
                        }
                        catch
                        {
                            line.cPartiality = 0;
                        }
                        try
                        {
                            line.cDepreciation = Convert.ToDecimal(ds.Tables[0].Rows[i]["cDepreciation"]);
                        }
                        catch
                        {
                            line.cDepreciation = 0;
                        }
                        try
                        {
                            line.cVatPartiality = Convert.ToDecimal(ds.Tables[0].Rows[i]["cVatPartiality"]);
                        }
                        catch
                        {
                            line.cVatPartiality = 0;
                        }
                        bSucc = line.InsUpd();
                    }
                }
                catch (Exception ee)
                {
                    CLogger.LogErr("TransferOffLineToOnLine_OtherTables.ExpensesTypes", ee);
                    bSucc = false;
                }
                if (!bSucc) { return bSucc; }
            }
            //Expenses
            try
            {
                // Expenses with dtRepl in range are sent for the item scope, with null sub item
                // and room mapped to 0; this block is outside the cutoff guard.
                sSql = "select iItemId, iLineId, case when E.iSubItemId is null then 0 else E.iSubItemId end  as iSubItemId, case when E.iRoomId is null then 0 else E.iRoomId end as iRoomId, iParentLineId, bHasChilds, iExpenseId, dtCreated, dtValue, cInputAmount, cAmountNoVat, cVat, cAmount from tblExpenses as E where  iItemId > 0 and dtRepl >= '@dtStart'";
                sSql += " AND (iItemId = @iItemId or iItemId = @iParentItemId or iItemId = @iRealParentItemId)";
                sSql = sSql.Replace("@iItemId", _Token.iItemId.ToString());
                sSql = sSql.Replace("@iParentItemId", _Token.iParentItemId.ToString());
                sSql = sSql.Replace("@iRealParentItemId", _Token.iRealParentItemId.ToString());
                sSql = sSql.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd HH:mm"));
                EZInvoice.CExpenseLine line = new EZInvoice.CExpenseLine(_Service);
                line.Service = _Service;
                ds = _mdb.ds(sSql);
                for (int i = 0; bSucc && ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && i < ds.Tables[0].Rows.Count; ++i)
                {
                    dr = ds.Tables[0].Rows[i];
                    line.iItemId = Convert.ToInt16(ds.Tables[0].Rows[i]["iItemId"]);
                    line.iLineId = Convert.ToInt32(ds.Tables[0].Rows[i]["iLineId"]);
                    line.iSubItemId = Convert.ToInt32(ds.Tables[0].Rows[i]["iSubItemId"]);
                    line.iRoomId = Convert.ToInt16(ds.Tables[0].Rows[i]["iRoomId"]);
                    line.iParentLineId = Convert.ToInt32(ds.Tables[0].Rows[i]["iParentLineId"]);
                    line.bHasChild = Convert.ToBoolean(ds.Tables[0].Rows[i]["bHasChilds"]);
                    // iExpenseId goes through ToString before the conversion, so a null becomes an
                    // empty string and Convert.ToInt16 throws a FormatException.
                    line.iExpenseId = Convert.ToInt16(ds.Tables[0].Rows[i]["iExpenseId"].ToString());
                    line.dtCreated = Convert.ToDateTime(ds.Tables[0].Rows[i]["dtCreated"]);
                    line.dtValue = Convert.ToDateTime(ds.Tables[0].Rows[i]["dtValue"]);
                    line.cInputAmount = Convert.ToDecimal(ds.Tables[0].Rows[i]["cInputAmount"]);
                    line.cAmountNoVat = Convert.ToDecimal(ds.Tables[0].Rows[i]["cAmountNoVat"]);
                    line.cVat = Convert.ToDecimal(ds.Tables[0].Rows[i]["cVat"]);
                    line.cAmount = Convert.ToDecimal(ds.Tables[0].Rows[i]["cAmount"]);
                    bSucc = line.InsUpd();
                }
                // The failure return sits inside the try here. An exception instead sets bSucc
                // false in the catch without returning, but every following loop tests bSucc, so
                // nothing more is sent and the next check returns false.
                if (!bSucc) { return bSucc; }
            }
            catch (Exception ee)
            {
                CLogger.LogErr("TransferOffLineToOnLine_OtherTables.tblExpenses", ee);
                bSucc = false;
            }
            // Client status types are the last full-resend block; they go under the token's item.
            if (dtStart <= Convert.ToDateTime("2010-01-01"))
            {
                try
                {
                    sSql = "select iStatusId, sDesc from ClientStatusTypes where iItemId = @iItemId order by iStatusId";
                    sSql = sSql.Replace("@iItemId", _Token.iItemId.ToString());
                    CalvoNix.CClientStatusTypeLine line = new CalvoNix.CClientStatusTypeLine();
                    ds = _mdb.ds(sSql);
                    for (int i = 0; bSucc && ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && i < ds.Tables[0].Rows.Count; ++i)
                    {
                        dr = ds.Tables[0].Rows[i];
                        line.iStatusId = Convert.ToInt16(ds.Tables[0].Rows[i]["iStatusId"]);
                        line.sDesc = ds.Tables[0].Rows[i]["sDesc"].ToString();
                        line.Service = _Service;
                        bSucc = line.InsUpd(_Token.iItemId) > 0;
                    }
                }
                catch (Exception ee)
                {
                    CLogger.LogErr("TransferOffLineToOnLine_OtherTables.ClientStatusTypes", ee);
                    bSucc = false;
                }
                if (!bSucc) { return bSucc; }
            }
            try
            {
                // From here on the filter is dtRepl strictly after dtStart, so a row whose dtRepl
                // equals the formatted start is not sent, while earlier blocks using >= include
                // it.
                sSql = "select * from tblStatus where iItemId = @iItemId and dtRepl > '@dtRepl'";
                sSql = sSql.Replace("@iItemId", _Token.iItemId.ToString());
                sSql = sSql.Replace("@dtRepl", dtStart.ToString("yyyy-MM-dd HH:mm"));
                ds = _mdb.ds(sSql);
                for (int i = 0; bSucc && ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && i < ds.Tables[0].Rows.Count; ++i)
                {
                    dr = ds.Tables[0].Rows[i];
                    // A new status line is built per row from its table name.
                    CalvoNix.CTblStatusLine line = new CalvoNix.CTblStatusLine(ds.Tables[0].Rows[i]["sTblName"].ToString());
                    line.sTblName = ds.Tables[0].Rows[i]["sTblName"].ToString();
                    line.iStatusId = Convert.ToInt16(ds.Tables[0].Rows[i]["iStatusId"]);
                    line.sDesc = ds.Tables[0].Rows[i]["sDesc"].ToString();
                    line.Service = _Service;
                    bSucc = line.InsUpd(_Token.iItemId) > 0;
                }
            }
            catch (Exception ee)
            {
                CLogger.LogErr("TransferOffLineToOnLine_OtherTables.tblStatus", ee);
                bSucc = false;
            }
            if (!bSucc) { return bSucc; }

            //Marketing
            try
            {
                // Marketing headers and lines are sent for the token's item only.
                sSql = "select * from MarketingHeader where iItemId = @iItemId and dtRepl > '@dtRepl'";
                sSql = sSql.Replace("@iItemId", _Token.iItemId.ToString());
                sSql = sSql.Replace("@dtRepl", dtStart.ToString("yyyy-MM-dd HH:mm"));
                GarbeZa.CMarketingHeader line = new GarbeZa.CMarketingHeader(_mdb);
                ds = _mdb.ds(sSql);
                for (int i = 0; bSucc && ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && i < ds.Tables[0].Rows.Count; ++i)
                {
                    dr = ds.Tables[0].Rows[i];
                    line.iItemId = Convert.ToInt16(ds.Tables[0].Rows[i]["iItemId"]);
                    line.iLineId = Convert.ToInt32(ds.Tables[0].Rows[i]["iLineId"]);
                    line.bDeleted = Convert.ToBoolean(ds.Tables[0].Rows[i]["bDeleted"]);
                    line.iAdvertiserId = Convert.ToInt16(ds.Tables[0].Rows[i]["iAdvertiserId"]);
                    line.iClientId = Convert.ToInt32(ds.Tables[0].Rows[i]["iClientId"]);
                    line.iContactId = Convert.ToInt32(ds.Tables[0].Rows[i]["iContactId"]);
                    line.iMarketingStatus = Convert.ToInt16(ds.Tables[0].Rows[i]["iMarketingStatus"]);
                    line.sDesc = ds.Tables[0].Rows[i]["sDesc"].ToString();
                    // iClerkId falls back to 0 when null or missing; iAdvertiserId is read as
                    // short and iContactId as int.
                    try
                    {
                        line.iClerkId = Convert.ToInt16(ds.Tables[0].Rows[i]["iClerkId"]);
                    }
                    catch
                    {
                        line.iClerkId = 0;
                    }
                    line.Service = _Service;
                    bSucc = line.InsUpd() > 0;
                }
            }
            catch (Exception ee)
            {
                CLogger.LogErr("TransferOffLineToOnLine_OtherTables.MarketingHeader", ee);
                bSucc = false;
            }
            if (!bSucc) { return bSucc; }

            try
            {
                sSql = "select * from MarketingLines where iItemId = @iItemId and dtRepl > '@dtRepl'";
                sSql = sSql.Replace("@iItemId", _Token.iItemId.ToString());
                sSql = sSql.Replace("@dtRepl", dtStart.ToString("yyyy-MM-dd HH:mm"));
                GarbeZa.CMarketingLines line = new GarbeZa.CMarketingLines(_mdb);
                ds = _mdb.ds(sSql);
                for (int i = 0; bSucc && ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && i < ds.Tables[0].Rows.Count; ++i)
                {
                    dr = ds.Tables[0].Rows[i];
                    line.iLineId = Convert.ToInt32(ds.Tables[0].Rows[i]["iLineId"]);
                    line.iHeaderLineId = Convert.ToInt32(ds.Tables[0].Rows[i]["iHeaderLineId"]);
                    // In lines iClerkId has no fallback, unlike the header, while iLineType below
                    // falls back to 0.
                    line.iClerkId = Convert.ToInt32(ds.Tables[0].Rows[i]["iClerkId"]);
                    line.iItemId = Convert.ToInt16(ds.Tables[0].Rows[i]["iItemId"]);
                    line.iStatus = Convert.ToInt16(ds.Tables[0].Rows[i]["iStatus"]);
                    line.iNextStatus = Convert.ToInt16(ds.Tables[0].Rows[i]["iNextStatus"]);
                    line.sSummary = ds.Tables[0].Rows[i]["sSummary"].ToString();
                    line.dtStatus = Convert.ToDateTime(ds.Tables[0].Rows[i]["dtStatus"]);
                    line.dtNextStatus = Convert.ToDateTime(ds.Tables[0].Rows[i]["dtNextStatus"]);
                    try
                    {
                        line.iLineType = Convert.ToInt16(ds.Tables[0].Rows[i]["iLineType"]);
                    }
                    catch
                    {
                        line.iLineType = 0;
                    }
                    line.Service = _Service;
                    bSucc = line.InsUpd() > 0;
                }
            }
            catch (Exception ee)
            {
                CLogger.LogErr("TransferOffLineToOnLine_OtherTables.MarketingLines", ee);
                bSucc = false;
            }
            if (!bSucc) { return bSucc; }
            //TaxSettings
            try
            {
                sSql = "select * from TaxSettings where iItemId = @iItemId and dtRepl > '@dtRepl'";
                sSql = sSql.Replace("@iItemId", _Token.iItemId.ToString());
                sSql = sSql.Replace("@dtRepl", dtStart.ToString("yyyy-MM-dd HH:mm"));
                GarbeZa.CMarketingLines line = new GarbeZa.CMarketingLines(_mdb);
                ds = _mdb.ds(sSql);
                for (int i = 0; bSucc && ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && i < ds.Tables[0].Rows.Count; ++i)
                {
                    dr = ds.Tables[0].Rows[i];
                    // Tax settings are sent under iInvoiceItemId with iLineId narrowed to short.
                    bSucc = _Service.InsUpdTaxSettings(
                    _Token.iInvoiceItemId
                ,Convert.ToInt16(ds.Tables[0].Rows[i]["iLineId"])
                 , ds.Tables[0].Rows[i]["sDesc"].ToString()
                 , Convert.ToDecimal(ds.Tables[0].Rows[i]["cTax"])
                 , Convert.ToBoolean(ds.Tables[0].Rows[i]["bIncInPrice"])
                 , Convert.ToBoolean(ds.Tables[0].Rows[i]["bRoomRate"])
                 , Convert.ToBoolean(ds.Tables[0].Rows[i]["bServicies"])
                        ) > 0;
                }
            }
            catch (Exception ee)
            {
                CLogger.LogErr("TransferOffLineToOnLine_OtherTables.TaxSettings", ee);
                bSucc = false;
            }

            if (!bSucc) { return bSucc; }
            //Currencies
            try
            {
                sSql = "select * from Currencies where iItemId = @iItemId and dtRepl > '@dtRepl'";
                sSql = sSql.Replace("@iItemId", _Token.iItemId.ToString());
                sSql = sSql.Replace("@dtRepl", dtStart.ToString("yyyy-MM-dd HH:mm"));
                CCurrency line = new CCurrency();
                line._mdb = _mdb;

                ds = _mdb.ds(sSql);
                for (int i = 0; bSucc && ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && i < ds.Tables[0].Rows.Count; ++i)
                {
                    dr = ds.Tables[0].Rows[i];
                    // Currencies are also stored under iInvoiceItemId; one CCurrency is reused
                    // with _mdb and _Service set.
                    line.iItemId = _Token.iInvoiceItemId;
                    line.iCurrencyId = Convert.ToInt16(ds.Tables[0].Rows[i]["iCurrencyId"]);
                    line.sShortDesc = ds.Tables[0].Rows[i]["sShortDesc"].ToString();
                    line.sCountryName = ds.Tables[0].Rows[i]["sCountryName"].ToString();
                    line.sCurrencySymbol = ds.Tables[0].Rows[i]["sCurrencySymbol"].ToString();
                    line._Service = _Service;
                    bSucc = line.InsUpd();
                }
            }
            catch (Exception ee)
            {
                CLogger.LogErr("TransferOffLineToOnLine_OtherTables.Currencies", ee);
                bSucc = false;
            }

            if (!bSucc) { return bSucc; }
            //tblTexts
            try
            {
                sSql = "select * from tblTexts where iItemId = @iItemId and dtRepl > '@dtRepl'";
                sSql = sSql.Replace("@iItemId", _Token.iItemId.ToString());
                sSql = sSql.Replace("@dtRepl", dtStart.ToString("yyyy-MM-dd HH:mm"));
                // Texts use a new CDBInterface of the same database and service, while remarks
                // below use the shared DBI.
                CtblTextLine line = new CtblTextLine(new CDBInterface(_mdb, _Service));
                ds = _mdb.ds(sSql);
                for (int i = 0; bSucc && ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && i < ds.Tables[0].Rows.Count; ++i)
                {
                    dr = ds.Tables[0].Rows[i];
                    line.iItemId = Convert.ToInt16(ds.Tables[0].Rows[i]["iItemId"]);
                    line.etblTextRefType = (etblTextRefType_t)Convert.ToInt32(ds.Tables[0].Rows[i]["iRefType"]);
                    // iRefId is read as short for texts and as int for remarks.
                    line.iRefId = Convert.ToInt16(ds.Tables[0].Rows[i]["iRefId"]);
                    line.sText = ds.Tables[0].Rows[i]["sText"].ToString();
                    bSucc = line.InsUpd();
                }
            }
            catch (Exception ee)
            {
                CLogger.LogErr("TransferOffLineToOnLine_OtherTables.tblTexts", ee);
                bSucc = false;
            }

            if (!bSucc) { return bSucc; }

            //tblRemarks
            try
            {
                sSql = "select * from tblRemarks where iItemId = @iItemId and dtRepl > '@dtRepl'";
                sSql = sSql.Replace("@iItemId", _Token.iItemId.ToString());
                sSql = sSql.Replace("@dtRepl", dtStart.ToString("yyyy-MM-dd HH:mm"));
                CtblRemarkLine line = new CtblRemarkLine(DBI);
                ds = _mdb.ds(sSql);
                for (int i = 0; bSucc && ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && i < ds.Tables[0].Rows.Count; ++i)
                {
                    dr = ds.Tables[0].Rows[i];
                    line.iItemId = Convert.ToInt16(ds.Tables[0].Rows[i]["iItemId"]);
                    line.etblTextRefType = (etblTextRefType_t)Convert.ToInt32(ds.Tables[0].Rows[i]["iRefType"]);
                    line.iRefId = Convert.ToInt32(ds.Tables[0].Rows[i]["iRefId"]);
                    line.sRemark = ds.Tables[0].Rows[i]["sRemark"].ToString();
                    bSucc = line.InsUpd();
                }
            }
            catch (Exception ee)
            {
                CLogger.LogErr("TransferOffLineToOnLine_OtherTables.tblRemarks", ee);
                bSucc = false;
            }
            if (!bSucc) { return bSucc; }
            try
            {
                sSql = "select * from PriceLevels_BetweenDates where iItemId = @iItemId and dtRepl > '@dtRepl'";
                sSql = sSql.Replace("@iItemId", _Token.iItemId.ToString());
                sSql = sSql.Replace("@dtRepl", dtStart.ToString("yyyy-MM-dd HH:mm"));
                CPriceLevels_BetweenDates line = new CPriceLevels_BetweenDates();
                line._mdb = _mdb;
                line._Service = _Service;
                ds = _mdb.ds(sSql);
                for (int i = 0; bSucc && ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && i < ds.Tables[0].Rows.Count; ++i)
                {
                    dr = ds.Tables[0].Rows[i];
                    line.iItemId = Convert.ToInt16(ds.Tables[0].Rows[i]["iItemId"]);
                    line.iLineId = Convert.ToInt32(ds.Tables[0].Rows[i]["iLineId"]);
                    line.iPriceLevel = Convert.ToInt16(ds.Tables[0].Rows[i]["iPriceLevel"]);
                    // Dates go through ToString and back through Convert.ToDateTime, which relies
                    // on the current culture reading its own output.
                    line.dtStart = Convert.ToDateTime(ds.Tables[0].Rows[i]["dtStart"].ToString());
                    line.dtEnd = Convert.ToDateTime(ds.Tables[0].Rows[i]["dtEnd"].ToString());
                    line.bActive = Convert.ToBoolean(ds.Tables[0].Rows[i]["bActive"]);
                    bSucc = line.InsUpd() > 0;
                }
            }
            catch (Exception ee)
            {
                CLogger.LogErr("TransferOffLineToOnLine_OtherTables.PriceLevels_BetweenDates", ee);
                bSucc = false;
            }
            if (!bSucc) { return bSucc; }
            try
            {
                sSql = "select * from WorkersScheduler where iItemId = @iItemId and dtRepl > '@dtRepl'";
                sSql = sSql.Replace("@iItemId", _Token.iItemId.ToString());
                // Seconds are kept here and for package headers and the rooming list, while other
                // blocks stop at minutes: a dtStart of 10:15:30 gives 10:15:30 here but 10:15
                // elsewhere, so a row stamped 10:15:10 is sent by a minute-based block and skipped
                // here.
                sSql = sSql.Replace("@dtRepl", dtStart.ToString("yyyy-MM-dd HH:mm:ss"));
                CWorkerSchudelerLine line = new CWorkerSchudelerLine(new CDBInterface(_mdb, _Service));
                ds = _mdb.ds(sSql);
                for (int i = 0; bSucc && ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && i < ds.Tables[0].Rows.Count; ++i)
                {
                    dr = ds.Tables[0].Rows[i];
                    line.iItemId = Convert.ToInt16(ds.Tables[0].Rows[i]["iItemId"]);
                    line.iLineId = Convert.ToInt32(ds.Tables[0].Rows[i]["iLineId"]);
                    line.iWorkerId = Convert.ToInt16(ds.Tables[0].Rows[i]["iWorkerId"]);
                    line.dtStart = Convert.ToDateTime(ds.Tables[0].Rows[i]["dtStart"].ToString());
                    line.dtEnd = Convert.ToDateTime(ds.Tables[0].Rows[i]["dtEnd"].ToString());
                    line.bActive = Convert.ToBoolean(ds.Tables[0].Rows[i]["bActive"]);
                    bSucc = line.InsUpd() > 0;
                }
            }
            catch (Exception ee)
            {
                CLogger.LogErr("TransferOffLineToOnLine_OtherTables.WorkersScheduler", ee);
                bSucc = false;
            }
            if (!bSucc) { return bSucc; }
            //Packages
            try
            {
                sSql = "select iItemId, iPackageId, iExtraId, bWithLina, bActive, case when cRoomPrice is null then 0 else cRoomPrice end as cRoomPrice, bDynamic, bVirtual, bTicket from PackageHeader where iItemId = @iItemId and dtRepl > '@dtRepl'";
                sSql = sSql.Replace("@iItemId", _Token.iItemId.ToString());
                sSql = sSql.Replace("@dtRepl", dtStart.ToString("yyyy-MM-dd HH:mm:ss"));
                ds = _mdb.ds(sSql);
                for (int i = 0; bSucc && ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && i < ds.Tables[0].Rows.Count; ++i)
                {
                    dr = ds.Tables[0].Rows[i];
                    // A null cRoomPrice is sent as 0; the other flags need values.
                    bSucc = _Service.InsUpdPackageHeader(Convert.ToInt16(dr["iItemId"])
                    , Convert.ToInt16(dr["iPackageId"])
                    , Convert.ToInt16(dr["iExtraId"])
                    , Convert.ToBoolean(dr["bWithLina"])
                    , Convert.ToBoolean(dr["bActive"])
                    , Convert.ToDecimal(dr["cRoomPrice"])
                    , Convert.ToBoolean(dr["bDynamic"])
                    , Convert.ToBoolean(dr["bVirtual"])
                    , Convert.ToBoolean(dr["bTicket"])) > 0;
                }
            }
            catch (Exception ee)
            {
                CLogger.LogErr("TransferOffLineToOnLine_OtherTables.PackageHeader", ee);
                bSucc = false;
            }
            if (!bSucc) { return bSucc; }

            try
            {
                sSql = "select iItemId, iPackageId, iIndex, iExtraId, iQty, cPrice, bActive from PackageLines where iItemId = @iItemId and dtRepl > '@dtRepl'";
                sSql = sSql.Replace("@iItemId", _Token.iItemId.ToString());
                // Package lines use a minute-precision bound, unlike the header's seconds.
                sSql = sSql.Replace("@dtRepl", dtStart.ToString("yyyy-MM-dd HH:mm"));
                ds = _mdb.ds(sSql);
                for (int i = 0; bSucc && ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && i < ds.Tables[0].Rows.Count; ++i)
                {
                    dr = ds.Tables[0].Rows[i];
                    bSucc = _Service.InsUpdPackageLine(Convert.ToInt16(dr["iItemId"])
                    , Convert.ToInt16(dr["iPackageId"])
                    , Convert.ToInt16(dr["iIndex"])
                    , Convert.ToInt16(dr["iExtraId"])
                    , Convert.ToInt16(dr["iQty"])
                    , Convert.ToDecimal(dr["cPrice"])
                    , Convert.ToBoolean(dr["bActive"])) > 0;
                }
            }
            catch (Exception ee)
            {
                CLogger.LogErr("TransferOffLineToOnLine_OtherTables.PackageLines", ee);
                bSucc = false;
            }
            if (!bSucc) { return bSucc; }

            //Rooming List
            try
            {
                sSql = "select iItemId, iReservationsLineId, sClientName, bStaff, case when iNoVat is null then 0 else iNoVat end as iNoVat from RoomingList where iItemId = @iItemId and dtRepl > '@dtRepl'";
                sSql = sSql.Replace("@iItemId", _Token.iItemId.ToString());
                sSql = sSql.Replace("@dtRepl", dtStart.ToString("yyyy-MM-dd HH:mm:ss"));
                ds = _mdb.ds(sSql);
                for (int i = 0; bSucc && ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && i < ds.Tables[0].Rows.Count; ++i)
                {
                    dr = ds.Tables[0].Rows[i];
                    // A null iNoVat is sent as 0 and narrowed to short.
                    bSucc = _Service.InsUpdRoomingList(Convert.ToInt16(dr["iItemId"])
                    , Convert.ToInt32(dr["iReservationsLineId"])
                    , dr["sClientName"].ToString()
                    , Convert.ToBoolean(dr["bStaff"])
                    , Convert.ToInt16(dr["iNoVat"])
                    ) > 0;
                }
            }
            catch (Exception ee)
            {
                CLogger.LogErr("TransferOffLineToOnLine_OtherTables.RoomingList", ee);
                bSucc = false;
            }
            if (!bSucc) { return bSucc; }
            //RestaurantTblsStatus
            try
            {
                sSql = "select iItemId, iTableId, sValue from RestaurantTblsStatus where iItemId = @iItemId and dtRepl > '@dtRepl'";
                sSql = sSql.Replace("@iItemId", _Token.iItemId.ToString());
                sSql = sSql.Replace("@dtRepl", dtStart.ToString("yyyy-MM-dd HH:mm"));
                ds = _mdb.ds(sSql);
                for (int i = 0; bSucc && ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && i < ds.Tables[0].Rows.Count; ++i)
                {
                    dr = ds.Tables[0].Rows[i];
                    // A new CRestTable is built per row from token, database and service, with the
                    // item and table ids set in its initializer.
                    GarbeZa.CRestTable RestTable =
                        new GarbeZa.CRestTable(_Token, _mdb, _Service)
                        {
                            iItemId = Convert.ToInt16(dr["iItemId"]),
                            iTableId = Convert.ToInt16(dr["iTableId"])
                        };
                    // Table_Info is filled from the stored sValue text before InsUpd sends the
                    // table.
                    RestTable.Table_Info.FromString(dr["sValue"].ToString());
                    bSucc = RestTable.InsUpd();
                }
            }
            catch (Exception ee)
            {
                CLogger.LogErr("TransferOffLineToOnLine_OtherTables.RoomingList", ee);
                bSucc = false;
            }
            // Reaching here means every block before returned true, and bSucc holds the restaurant
            // table result.
            return bSucc;
        }
    }
}
