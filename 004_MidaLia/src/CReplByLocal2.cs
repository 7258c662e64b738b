/*
 * Pushes data entered while offline in the local database up to the server, then rewrites local
 * keys to match what the server assigned. ReplByLocal_Create_Upd_Orders works in two phases. It
 * first moves the keys of force-offline clients, orders, reservation lines, add lines and invoices
 * to values above the current local maxima, deleting status-0 forced reservation and add lines
 * instead. It then switches the token to online and replays clients, orders and invoices through
 * _Service, logging each old/new key pair with ReplicationLogEntity under one _iTransId. The
 * UpdNewKey_* helpers carry a key change through the dependent tables they list, each stopping at
 * its first failed statement. ReplByLocal_More_Tables hands further tables to CReplByLocal over
 * the same date window.
 */
using System;
using System.Linq;
using System.Collections;
using System.Data;
using EZMisc;
using GalvaRix.Invoice;
using GalvaRix;
using EldeTro;

namespace MidaLia
{
    /// <summary>
    /// Holds the state of one replication run: the token, the local database, an optional web
    /// service, and the start time that decides which local rows count as changed since going
    /// offline.
    /// </summary>
    class CReplByLocal2
    {
        CInfoToken _Token = null;
        EZdb.CMdb _mdb = null;
        /// <summary>
        /// Null when the constructor runs with the token offline; ReplByLocal_Create_Upd_Orders
        /// creates it before any Replicate_* call uses it.
        /// </summary>
        EZdb.CWebService _Service = null;
        /// <summary>
        /// Built once in the constructor from the _Service value at that moment; it is only handed
        /// to CClient.Fill in Replicate_Clients.
        /// </summary>
        EZdb.CDBInterface _DBInterface = null;
        /// <summary>
        /// Lower bound on dtRepl: local rows replicated at or after this moment are treated as
        /// changed while offline, and it is also written to the start and end log lines.
        /// </summary>
        DateTime _dtStart;
        /// <summary>
        /// Set by ReplByLocal_Create_Upd_Orders to one more than the highest iTransId in
        /// OffLineToOnLineLog, and passed to every ReplicationLogEntity so all key pairs logged in
        /// one run share the same transaction id.
        /// </summary>
        Int16 _iTransId = 0;
        ArrayList lstOffLineEntities = null;

        /// <summary>
        /// Stores the inputs and creates the web service only when the token is already online;
        /// otherwise _Service stays null until ReplByLocal_Create_Upd_Orders needs it.
        /// </summary>
        public CReplByLocal2(EZMisc.CInfoToken Token, EZdb.CMdb mdb, DateTime dtStart)
        {
            _Token = Token;
            _mdb = mdb;
            _dtStart = dtStart;
            _Service = null;
            if (_Token.eAppMode == EldeTro.AppMode.OnLine)
            {
                _Service = new EZdb.CWebService(_Token);
            }

            // CDBInterface receives the service reference current at this point; assigning a new
            // object to _Service later does not change what was passed here.
            _DBInterface = new EZdb.CDBInterface(_mdb, _Service);
        }

        /// <summary>
        /// Runs the whole offline-to-online pass and returns true only if every stage succeeded.
        /// The order matters: forced rows are first given temporary keys that cannot collide, then
        /// clients, orders and invoices are sent in that sequence, so each later stage reads rows
        /// already repointed by the earlier one. Any failure stops later stages and puts the token
        /// back into offline mode.
        /// </summary>
        public bool ReplByLocal_Create_Upd_Orders()
        {
            bool bRes = true;

            string sSql = string.Empty;
            lstOffLineEntities = new ArrayList();

            DataSet dsClients = null;
            DataSet dsOrders = null;
            DataSet dsInvoices = null;
            DataSet dsReservationsToDelete = null;
            DataSet dsAddsToDelete = null;

            DataRow drCurrRow;

            string sFunc = "";

            // The run's transaction id comes from the replication log; with a log holding a
            // highest value of 7, this run uses 8.
            sSql = "SELECT MAX(iTransId) FROM OffLineToOnLineLog";

            try
            {
                // If the scalar cannot be converted (for example an empty log yielding no value)
                // the catch falls back to 0, so the first run gets transaction id 1.
                _iTransId = Convert.ToInt16(_mdb.ExecuteIntScalar(sSql));
            }
            catch (Exception)
            {
                _iTransId = 0;
            }

            _iTransId ++;

            try
            {
                int iOldClientId = 0;
                Int16 iCurrItemId = 0;

                int iOldOrderId = 0;
                int iNewId = 0;
                Int16 iLineType = 0;

                // Marks the start of the run in the error log together with the window start, so a
                // later failure line can be matched to it.
                EldeTro.CLogger.LogErr("OFF_LINE to ON_LINE - " + _dtStart.ToString("yyyy-MM-dd HH:mm:ss"));

                sFunc = "CLIENTS - START";

                //Read all local clients that updated or forceoffline
                sSql = "SELECT iItemId, iClientId, case when bForceOffLine is null then 0 else bForceOffLine end as bForceOffLine, dtRepl FROM Clients WHERE (bForceOffLine = 1 OR dtRepl >= '@dtStart')";
                // The placeholder is replaced as plain text, and the quotes already around it in
                // the SQL make the formatted time a string literal for the comparison.
                sSql = sSql.Replace("@dtStart", _dtStart.ToString("yyyy-MM-dd HH:mm:ss"));

                dsClients = _mdb.ds(sSql);

                // The ceiling for temporary client keys is read from the same local Clients table
                // the rows come from.
                int iMaxClientIdInMainDB = _mdb.ExecuteIntScalar("select max(iClientId) from Clients");

                if (bRes && dsClients.Tables[0].Rows.Count > 0)
                    EldeTro.CLogger.LogErr(sFunc + ": " + dsClients.Tables[0].Rows.Count.ToString());

                #region UpdK Of iClientId iOrderId

                // Having bRes in the loop condition makes the loop stop at the first row whose key
                // change fails, leaving later rows untouched.
                for (int i = 0; bRes && i < dsClients.Tables[0].Rows.Count; i++)
                {
                    drCurrRow = dsClients.Tables[0].Rows[i];

                    // Only forced rows get a new key; clients that were merely updated after
                    // _dtStart keep their ids and are sent as updates later.
                    if (Convert.ToBoolean(drCurrRow["bForceOffLine"]))
                    {
                        // bForceOffLine = 1 -- with new iClientId - no override
                        iOldClientId = Convert.ToInt32(drCurrRow["iClientId"]);
                        iCurrItemId = Convert.ToInt16(drCurrRow["iItemId"]);

                        // The temporary key is the old key plus 1000, unless that still falls
                        // inside the existing range. For example, old key 40 with maximum 500
                        // gives 1040; with maximum 2000, 1040 is too low, so the key becomes 2000
                        // + 100 + i, which is 2103 for the fourth row (i = 3).
                        iNewId = iOldClientId + 1000;
                        if (iNewId <= iMaxClientIdInMainDB)
                        {
                            iNewId = iMaxClientIdInMainDB + 100 + i;
                        }
                        
                        // Moves the client and the Orders, Reservations and InvoiceHeader rows
                        // that point to it onto the temporary key.
                        bRes = UpdNewKey_ClientId(iCurrItemId, iOldClientId, iNewId);

                        EldeTro.CLogger.LogErr((bRes ? "Success - " : "Failed! - ") + string.Format("iCurrItemId: {0}, iOldKey: {1}, iNewKey: {2}", iCurrItemId, iOldClientId, iNewId));
                    }
                }

                // Clients are read again so the dataset holds the temporary keys just written.
                // This query has no CASE, so bForceOffLine may come back null; Replicate_Clients
                // reads it inside a try block for that reason.
                sSql = "SELECT iItemId, iClientId, bForceOffLine, dtRepl FROM Clients WHERE (bForceOffLine = 1 OR dtRepl >= '@dtStart')";
                sSql = sSql.Replace("@dtStart", _dtStart.ToString("yyyy-MM-dd HH:mm:ss"));

                dsClients = _mdb.ds(sSql);

                sFunc = "ORDERS - START";

                // Unlike the client query, an order must be both forced and changed inside the
                // window to get a temporary key.
                sSql = "SELECT iItemId, iOrderId, iLineType FROM Orders WHERE bForceOffLine = 1 and dtRepl >= '@dtStart'";
                sSql = sSql.Replace("@dtStart", _dtStart.ToString("yyyy-MM-dd HH:mm:ss"));

                dsOrders = _mdb.ds(sSql);

                // Ceiling for temporary order keys, read from the local Orders table; the offset
                // rule is the same as for clients (old + 1000, else max + 100 + i).
                int iMaxOrderIdInMainDB = _mdb.ExecuteIntScalar("select max(iOrderId) from Orders");

                if (bRes && dsOrders.Tables[0].Rows.Count > 0)
                    EldeTro.CLogger.LogErr(sFunc + ": " + dsOrders.Tables[0].Rows.Count.ToString());

                for (int i = 0; bRes && i < dsOrders.Tables[0].Rows.Count; i++)
                {
                    drCurrRow = dsOrders.Tables[0].Rows[i];
                    iOldOrderId = Convert.ToInt32(drCurrRow["iOrderId"]);
                    iCurrItemId = Convert.ToInt16(drCurrRow["iItemId"]);
                    iLineType = Convert.ToInt16(drCurrRow["iLineType"]);

                    iNewId = iOldOrderId + 1000;
                    if (iNewId <= iMaxOrderIdInMainDB)
                    {
                        iNewId = iMaxOrderIdInMainDB + 100 + i;
                    }

                    // True tells UpdNewKey_OrderId to also move the Orders, Reservations and Adds
                    // rows themselves, not only the invoice, join, notice and remark references.
                    bool bBefore_Insert_Order_ToServer = true;

                    bRes = UpdNewKey_OrderId(iCurrItemId, iOldOrderId, iNewId, iLineType, bBefore_Insert_Order_ToServer);

                    EldeTro.CLogger.LogErr((bRes ? "Success - " : "Failed! - ") + string.Format("iCurrItemId: {0}, iOldKey: {1}, iNewKey: {2}, iLineType: {3}", iCurrItemId, iOldOrderId, iNewId, iLineType));
                }

                #endregion UpdK:Of iClientId iOrderId

                // Orders are read again after the key change, now including non-forced orders
                // changed in the window. The CASE turns a null flag into 0 so Replicate_Orders can
                // convert it directly. This format drops the seconds, so rows from earlier in the
                // same minute as _dtStart also match.
                sSql = "SELECT iItemId, iOrderId, iLineType, case when bForceOffLine is null then 0 else bForceOffLine end as bForceOffLine FROM Orders WHERE (bForceOffLine = 1 or dtRepl >= '@dtStart')";
                sSql = sSql.Replace("@dtStart", _dtStart.ToString("yyyy-MM-dd HH:mm"));

                dsOrders = _mdb.ds(sSql);

                sFunc = "RES - START";

                // Forced reservation lines changed in the window are either deleted or moved to a
                // temporary line id before the orders are sent.
                sSql = "SELECT iItemId, iLineId, iLineStatus FROM Reservations WHERE dtRepl >= '@dtStart' and bForceOffLine = 1";
                sSql = sSql.Replace("@dtStart", _dtStart.ToString("yyyy-MM-dd HH:mm:ss"));

                dsReservationsToDelete = _mdb.ds(sSql);
                // Ceiling for temporary reservation line ids; iOldOrderId is reused below to hold
                // a line id, not an order id.
                int iMaxLineId = _mdb.ExecuteIntScalar("select max(iLineId) from Reservations");

                if (bRes && dsReservationsToDelete.Tables[0].Rows.Count > 0)
                    EldeTro.CLogger.LogErr(sFunc + ": " + dsReservationsToDelete.Tables[0].Rows.Count.ToString());

                for (int i = 0; bRes && i < dsReservationsToDelete.Tables[0].Rows.Count; i++)
                {
                    drCurrRow = dsReservationsToDelete.Tables[0].Rows[i];
                    iOldOrderId = Convert.ToInt32(drCurrRow["iLineId"]);
                    iCurrItemId = Convert.ToInt16(drCurrRow["iItemId"]);

                    // A forced line with status 0 is only removed locally and never sent; lines
                    // with any other status are kept and rekeyed.
                    if (Convert.ToInt16( drCurrRow["iLineStatus"]) == 0)
                    {
                        sSql = string.Format(@"delete from Reservations where iItemId = {0} and iLineId = {1} and bForceOffLine = 1",
                            iCurrItemId, iOldOrderId);
                        bRes = _mdb.ExecuteSQL(sSql);
                        EldeTro.CLogger.LogErr((bRes ? "DEL - Success" : "DEL - Failed!") + string.Format("iCurrItemId: {0}, iOldKey: {1}", iCurrItemId, iOldOrderId));
                    }
                    else
                    {
                        iNewId = iOldOrderId + 1000;
                        if (iNewId <= iMaxLineId)
                        {
                            iNewId = iMaxLineId + 1000 + i;
                        }

                        // Moves the reservation line and the cleaning, night-price, add, invoice
                        // and join rows that point to it.
                        bRes = UpdNewKey_ResLineId(iCurrItemId, iOldOrderId, iNewId);

                        EldeTro.CLogger.LogErr((bRes ? "Success - " : "Failed! - ") + string.Format("iCurrItemId: {0}, iOldKey: {1}, iNewKey: {2}", iCurrItemId, iOldOrderId, iNewId));
                    }
                }

                sFunc = "ADDS - START";

                // Adds lines get the same treatment as reservation lines: status 0 forced lines
                // are deleted locally, others move to a temporary line id.
                sSql = "SELECT iItemId, iLineId, iLineStatus FROM Adds WHERE dtRepl >= '@dtStart' and bForceOffLine = 1";
                sSql = sSql.Replace("@dtStart", _dtStart.ToString("yyyy-MM-dd HH:mm:ss"));

                dsAddsToDelete = _mdb.ds(sSql);
                // iMaxLineId is reused, now holding the highest line id in the Adds table.
                iMaxLineId = _mdb.ExecuteIntScalar("select max(iLineId) from Adds");

                if (bRes && dsAddsToDelete.Tables[0].Rows.Count > 0)
                    EldeTro.CLogger.LogErr(sFunc + ": " + dsAddsToDelete.Tables[0].Rows.Count.ToString());

                for (int i = 0; bRes && i < dsAddsToDelete.Tables[0].Rows.Count; i++)
                {
                    drCurrRow = dsAddsToDelete.Tables[0].Rows[i];
                    iOldOrderId = Convert.ToInt32(drCurrRow["iLineId"]);
                    iCurrItemId = Convert.ToInt16(drCurrRow["iItemId"]);

                    if (Convert.ToInt16(drCurrRow["iLineStatus"]) == 0)
                    {
                        sSql = string.Format(@"delete from Adds where iItemId = {0} and iLineId = {1} and bForceOffLine = 1",
                            iCurrItemId, iOldOrderId);
                        bRes = _mdb.ExecuteSQL(sSql);
                        EldeTro.CLogger.LogErr((bRes ? "DEL - Success" : "DEL - Failed!") + string.Format("iCurrItemId: {0}, iOldKey: {1}", iCurrItemId, iOldOrderId));
                    }
                    else
                    {
                        iNewId = iOldOrderId + 1000;
                        if (iNewId <= iMaxLineId)
                        {
                            iNewId = iMaxLineId + 1000 + i;
                        }

                        // Moves the add line together with package children, meal timings,
                        // activities, invoice lines and joins that reference it.
                        bRes = UpdNewKey_AddsLineId(iCurrItemId, iOldOrderId, iNewId);

                        EldeTro.CLogger.LogErr((bRes ? "Success - " : "Failed! - ") + string.Format("iCurrItemId: {0}, iOldKey: {1}, iNewKey: {2}", iCurrItemId, iOldOrderId, iNewId));
                    }
                }

                #region Invoices

                sFunc = "INVOICES - START";

                // Create new invoice make
                sSql = "SELECT iItemId, iInvoiceInternalKey FROM InvoiceHeader WHERE bForceOffLine = 1 and dtRepl >= '@dtStart'";
                sSql = sSql.Replace("@dtStart", _dtStart.ToString("yyyy-MM-dd HH:mm:ss"));

                dsInvoices = _mdb.ds(sSql);

                // Ceiling for temporary invoice internal keys; the fallback is max + 1000 + i, as
                // for lines.
                int iMaxInvoiceInternalKey = _mdb.ExecuteIntScalar("select max(iInvoiceInternalKey) from InvoiceHeader");

                if (bRes && dsInvoices.Tables[0].Rows.Count > 0)
                    EldeTro.CLogger.LogErr(sFunc + ":" + dsInvoices.Tables[0].Rows.Count.ToString());

                for (int i = 0; bRes && i < dsInvoices.Tables[0].Rows.Count; i++)
                {
                    drCurrRow = dsInvoices.Tables[0].Rows[i];
                    iOldOrderId = Convert.ToInt32(drCurrRow["iInvoiceInternalKey"]);
                    iCurrItemId = Convert.ToInt16(drCurrRow["iItemId"]);

                    iNewId = iOldOrderId + 1000;
                    if (iNewId <= iMaxInvoiceInternalKey)
                    {
                        iNewId = iMaxInvoiceInternalKey + 1000 + i;
                    }

                    // Moves the header, its lines, tenders and both sides of InvoiceJoin to the
                    // temporary internal key.
                    bRes = UpdNewKey_InvoiceInternalKey(iCurrItemId, iOldOrderId, iNewId);

                    EldeTro.CLogger.LogErr((bRes ? "Success - " : "Failed! - ") + string.Format("iCurrItemId: {0}, iOldKey: {1}, iNewKey: {2}", iCurrItemId, iOldOrderId, iNewId));
                }

                // Handle ReMake invoice
                sSql = "SELECT iItemId, iInvoiceInternalKey, iInvoiceId, iInvoiceType FROM InvoiceHeader WHERE bForceOffLine = 1 and dtRepl >= '@dtStart'";
                sSql = sSql.Replace("@dtStart", _dtStart.ToString("yyyy-MM-dd HH:mm:ss"));

                // Invoices are read again so the dataset carries the temporary internal keys;
                // Replicate_Invoices only reads iItemId and iInvoiceInternalKey from it.
                dsInvoices = _mdb.ds(sSql);

                #endregion Invoices

                #region Insert To Main DB

                // The token is switched to online and a service created only after all local key
                // moves succeeded, because every Replicate_* call below talks to the server
                // through _Service.
                if (bRes)
                {
                    // Maybe bad to do it
                    _Token.eAppMode = EldeTro.AppMode.OnLine;
                    if (_Service == null)
                    {
                        _Service = new EZdb.CWebService(_Token);
                    }
                }

                if (bRes)
                {
                    sFunc = "Replicate_Clients";
                    // Clients go first: their server ids are written back into local Orders,
                    // Reservations and InvoiceHeader rows, so orders sent next already carry
                    // server client keys.
                    bRes = Replicate_Clients(dsClients);

                    EldeTro.CLogger.LogErr((bRes ? "Success - " : "Failed! - ") + sFunc);
                }

                if (bRes)
                {
                    sFunc = "Replicate_Orders";
                    // Orders go before invoices because replicating an order rewrites local
                    // InvoiceHeader and InvoiceLines references to the new order id.
                    bRes = Replicate_Orders(dsOrders);

                    EldeTro.CLogger.LogErr((bRes ? "Success - " : "Failed! - ") + sFunc);
                }

                if (bRes)
                {
                    sFunc = "Replicate_Invoices";
                    // Uses the invoice dataset read at the end of the local key phase.
                    bRes = Replicate_Invoices(dsInvoices);

                    EldeTro.CLogger.LogErr((bRes ? "Success - " : "Failed! - ") + sFunc);
                }

                #endregion Insert To Main DB
            }
            catch (Exception ex)
            {
                // sFunc names the stage that was running, so the log shows which phase threw.
                EldeTro.CLogger.LogErr("ReplByLocal_Create_Upd_Orders " + sFunc, ex);
                bRes = false;
            }

            // Any failure, including one after the switch above, returns the token to offline mode
            // so the application keeps working locally.
            if (!bRes)
                _Token.eAppMode = EldeTro.AppMode.OffLine;

            EldeTro.CLogger.LogErr("OFF_LINE to ONL_INE - " + (bRes ? "SUCCESS" : "FAILED!") + _dtStart.ToString("yyyy-MM-dd HH:mm:ss"));

            return bRes;
        }

        /// <summary>
        /// Sends each client row to the server. A forced client is sent with id 0 so the server
        /// creates it, and the returned id then replaces the temporary local key. A non-forced
        /// client is sent as an update with its existing id. The loop has no bRes test, so every
        /// row is attempted even after a failure.
        /// </summary>
        private bool Replicate_Clients(DataSet dsClients)
        {
            Boolean bRes = true;

            try
            {
                DataRow drCurrRow;
                bool bForceOffLine;
                for (int i = 0; i < dsClients.Tables[0].Rows.Count; i++)
                {
                    drCurrRow = dsClients.Tables[0].Rows[i];

                    try
                    {
                        // A null or unreadable flag counts as not forced.
                        bForceOffLine = Convert.ToBoolean(drCurrRow["bForceOffLine"]);
                    }
                    catch
                    {
                        bForceOffLine = false;
                    }

                    Int16 iCurrItemId = Convert.ToInt16(drCurrRow["iItemId"]);
                    int iOldClientId = Convert.ToInt32(drCurrRow["iClientId"]);

                    // A new log entity is created per row, all sharing this run's transaction id.
                    ReplicationLogEntity oEntity = new ReplicationLogEntity(_mdb, _iTransId);

                    EldeTro.BCDBInterface DBI = _DBInterface;
                    EZdb.CClient LocalClient = new EZdb.CClient(_mdb);
                    // Loads the full local client by item id and the (possibly temporary) client
                    // key.
                    bRes = LocalClient.Fill(DBI, iCurrItemId, iOldClientId);
                    if (bRes)
                    {
                        if (bForceOffLine)
                        {
                            // Setting the id to 0 is what turns the server call into an insert;
                            // both branches then call TurnOnSetFlags before sending.
                            LocalClient.iClientId = 0;
                            LocalClient.TurnOnSetFlags();
                        }
                        else
                        {
                            LocalClient.TurnOnSetFlags();
                        }

                        // The server returns the client id it stored; any value of 0 or below
                        // counts as failure for this row.
                        int iClientId = _Service.InsUpdClientDetails(LocalClient.iItemId, LocalClient);
                        
                        if (iClientId > 0)
                        {
                            if (bForceOffLine)
                            {
                                // The logged old key is the local key minus 1000, which gives back
                                // the pre-shift key whenever the +1000 branch was used.
                                oEntity.LogLine(iCurrItemId, eReplEntityType_t.Client, (iOldClientId - 1000), iClientId, 0);

                                try
                                {
                                    // Replaces the temporary local key with the server id
                                    // everywhere UpdNewKey_ClientId covers; an exception here is
                                    // only logged, and bRes keeps its earlier value.
                                    bRes = UpdNewKey_ClientId(LocalClient.iItemId, iOldClientId, iClientId);
                                }
                                catch (Exception ex)
                                {
                                    EldeTro.CLogger.LogErr("UpdNewKey_ClientId: " + LocalClient.iItemId.ToString() + " " + iOldClientId.ToString() + ", " + iClientId.ToString(), ex);
                                }
                            }
                        }
                        else
                        {
                            bRes = false;
                        }
                    }
                    else
                    {
                        // A failed Fill leaves bRes false for this row but does not end the loop.
                        EldeTro.CLogger.LogErr("Replicate_Clients LocalClient.Fill FAILED!" +  iCurrItemId.ToString() + ";" + iOldClientId.ToString());
                    }
                }
            }
            catch (Exception)
            {
                bRes = false;
            }

            return bRes;
        }

        /// <summary>
        /// Carries a client key change through local tables. The Clients row is matched under the
        /// parent item id taken from the token, while Orders, Reservations and InvoiceHeader are
        /// matched under iItemId itself. Each dependent update runs only if every earlier step
        /// succeeded, and an exception returns false.
        /// </summary>
        private bool UpdNewKey_ClientId(Int16 iItemId, int iOldKey, int iNewKey)
        {
            bool bRes = true;

            try
            {
                string strSql = string.Format(@"UPDATE Clients set iClientId = {2} where iItemId = {0} and iClientId = {1}",
                    _Token.GetItem(iItemId).iParentItemId, iOldKey, iNewKey);
                bRes = _mdb.ExecuteSQL(strSql);

                // If the UPDATE reports failure, the row under the old key is deleted instead, and
                // the dependent rows are still repointed to the new key when that delete succeeds.
                if (!bRes)
                {
                    strSql = string.Format(@"DELETE FROM Clients where iItemId = {0} and iClientId = {1}",
                        _Token.GetItem(iItemId).iParentItemId, iOldKey);
                    bRes = _mdb.ExecuteSQL(strSql);
                }

                strSql = string.Format(@"UPDATE Orders set iClientId = {2} where iItemId = {0} and iClientId = {1}",
                    iItemId, iOldKey, iNewKey);
                if (bRes)
                {
                    bRes = _mdb.ExecuteSQL(strSql);
                }

                strSql = string.Format(@"UPDATE Reservations set iClientId = {2} where iItemId = {0} and iClientId = {1}",
                    iItemId, iOldKey, iNewKey);
                if (bRes)
                {
                    bRes = _mdb.ExecuteSQL(strSql);
                }

                strSql = string.Format(@"UPDATE InvoiceHeader set iClientId = {2} where iItemId = {0} and iClientId = {1}",
                    iItemId, iOldKey, iNewKey);
                if (bRes)
                {
                    bRes = _mdb.ExecuteSQL(strSql);
                }
            }
            catch (Exception ex)
            {
                EldeTro.CLogger.LogErr("FAILED!! UpdNewKey_ClientId", ex);
                bRes = false;
            }

            return bRes;
        }

        /// <summary>
        /// Carries an order key change through local tables. With bBefore_Insert_Order_ToServer
        /// true (the temporary-key phase) the Orders, Reservations and Adds rows themselves move.
        /// With false (after the server insert) they are left alone, because Replicate_Orders
        /// deletes them under the old key afterwards and only the references need the server key.
        /// </summary>
        private bool UpdNewKey_OrderId(Int16 iItemId, int iOldKey, int iNewKey, Int16 iLineType, bool bBefore_Insert_Order_ToServer)
        {
            bool bRes = true;

            try
            {
                string strSql;

                #region iOrderId

                if (bBefore_Insert_Order_ToServer)
                {
                    strSql = string.Format(@"UPDATE Orders set iOrderId = {2} where iItemId = {0} and iOrderId = {1} and iLineType = {3}",
                                        iItemId, iOldKey, iNewKey, iLineType);
                    if (bRes)
                    {
                        bRes = _mdb.ExecuteSQL(strSql);
                    }

                    strSql = string.Format(@"UPDATE Reservations set iOrderId = {2} where iItemId = {0} and iOrderId = {1} and iLineType = {3}",
                                        iItemId, iOldKey, iNewKey, iLineType);
                    if (bRes)
                    {
                        bRes = _mdb.ExecuteSQL(strSql);
                    }

                    strSql = string.Format(@"UPDATE Adds set iOrderId = {2} where iItemId = {0} and iOrderId = {1} and iLineType = {3}",
                                        iItemId, iOldKey, iNewKey, iLineType);
                    if (bRes)
                    {
                        bRes = _mdb.ExecuteSQL(strSql);
                    }

                }

                // Invoice rows are stored under the token's iInvoiceItemId for this item, with
                // iResItemId pointing back to the reservation item, so both values are needed to
                // find them.
                strSql = string.Format(@"UPDATE InvoiceHeader set iOrderId = {2} where iItemId = {0} and iResItemId = {3} and iOrderId = {1}",
                    _Token.GetItem(iItemId).iInvoiceItemId, iOldKey, iNewKey, iItemId);
                if (bRes)
                {
                    bRes = _mdb.ExecuteSQL(strSql);
                }

                // Only invoice lines whose iBaseDocType is 100 are repointed to the new order key.
                strSql = string.Format(@"UPDATE InvoiceLines set iBaseDocId = {2} where iItemId = {0} and iBaseDocType = 100 and iResItemId = {3} and iBaseDocId = {1}",
                    _Token.GetItem(iItemId).iInvoiceItemId, iOldKey, iNewKey, iItemId);
                if (bRes)
                {
                    bRes = _mdb.ExecuteSQL(strSql);
                }

                // Line type 0 keeps the order on the left side of a Payer_OrderId join and line
                // type 1 on the right side; any other line type updates neither.
                if (iLineType == 0)
                {
                    strSql = string.Format(@"UPDATE tblJoins set iLeftId = {2} where iItemId = {0} and iJoinType = {3} and iLeftId = {1}",
                    _Token.GetItem(iItemId).iInvoiceItemId, iOldKey, iNewKey, (Int16)eJoinType_t.Payer_OrderId);
                    if (bRes)
                    {
                        bRes = _mdb.ExecuteSQL(strSql);
                    }
                }
                if (iLineType == 1)
                {
                    strSql = string.Format(@"UPDATE tblJoins set iRightId = {2} where iItemId = {0} and iJoinType = {3} and iRightId = {1}",
                    _Token.GetItem(iItemId).iInvoiceItemId, iOldKey, iNewKey, (Int16)eJoinType_t.Payer_OrderId);
                    if (bRes)
                    {
                        bRes = _mdb.ExecuteSQL(strSql);
                    }
                }
                // The client-join, notice and remark updates run only for line type 0 and only if
                // everything before succeeded.
                if (bRes && iLineType == 0)
                {
                    strSql = string.Format(@"UPDATE tblJoins set iLeftId = {2} where iItemId = {0} and iJoinType = {3} and iLeftId = {1}",
                        _Token.GetItem(iItemId).iInvoiceItemId, iOldKey, iNewKey, (Int16)eJoinType_t.AccomAnClient);
                    if (bRes)
                    {
                        bRes = _mdb.ExecuteSQL(strSql);
                    }

                    strSql = string.Format(@"UPDATE tblJoins set iRightId = {2} where iItemId = {0} and iJoinType = {3} and iRightId = {1}",
                        _Token.GetItem(iItemId).iInvoiceItemId, iOldKey, iNewKey, (Int16)eJoinType_t.AccomAnClient);
                    if (bRes)
                    {
                        bRes = _mdb.ExecuteSQL(strSql);
                    }

                    strSql = string.Format(@"UPDATE Notices set iOrderId = {2} where iItemId = {0} and iOrderId = {1}",
                        iItemId, iOldKey, iNewKey);
                    if (bRes)
                    {
                        bRes = _mdb.ExecuteSQL(strSql);
                    }

                    // Resetting bRes here and after each remark update means a failed Notices or
                    // tblRemarks statement does not count, so once this block runs the method
                    // returns true unless an exception is thrown.
                    bRes = true; // tmp: Don't look if we havve Remarks
                    strSql = string.Format(@"UPDATE tblRemarks set iRefId = {2} where iItemId = {0} and iRefId = {1} and iRefType = {3}",
                        iItemId, iOldKey, iNewKey, (int)EldeTro.etblTextRefType_t.Client);
                    if (bRes)
                    {
                        bRes = _mdb.ExecuteSQL(strSql);
                    }

                    bRes = true; // tmp: Don't look if we havve Remarks
                    strSql = string.Format(@"UPDATE tblRemarks set iRefId = {2} where iItemId = {0} and iRefId = {1} and iRefType = {3}",
                        iItemId, iOldKey, iNewKey, (int)EldeTro.etblTextRefType_t.InvoiceHeader);
                    if (bRes)
                    {
                        bRes = _mdb.ExecuteSQL(strSql);
                    }

                    bRes = true; // tmp: Don't look if we havve Remarks
                    strSql = string.Format(@"UPDATE tblRemarks set iRefId = {2} where iItemId = {0} and iRefId = {1} and iRefType = {3}",
                        iItemId, iOldKey, iNewKey, (int)EldeTro.etblTextRefType_t.Orders);
                    if (bRes)
                    {
                        bRes = _mdb.ExecuteSQL(strSql);
                    }

                    bRes = true; // tmp: Don't look if we havve Remarks
                }

                #endregion
            }
            catch (Exception ex)
            {
                EldeTro.CLogger.LogErr("FAILED!! UpdNewKey_OrderId", ex);
                bRes = false;
            }

            return bRes;
        }

        /// <summary>
        /// Carries a reservation line id change through local tables. The Reservations row itself
        /// is renamed only when no row with the new id exists yet. In Replicate_Orders the server's
        /// row has just been fetched under the new id, so only the dependent rows move there.
        /// </summary>
        private bool UpdNewKey_ResLineId(Int16 iItemId, int iOldKey, int iNewKey)
        {
            bool bRes = true;

            try
            {
                string strSql;

                strSql = string.Format(@"select count(iItemId) from Reservations where iItemId = {0} and iLineId = {1}",
                    iItemId, iNewKey);

                if(_mdb.ExecuteIntScalar(strSql) == 0)
                {
                    strSql = string.Format(@"UPDATE Reservations set iLineId = {2} where iItemId = {0} and iLineId = {1}",
                        iItemId, iOldKey, iNewKey);
                    if (bRes)
                    {
                        bRes = _mdb.ExecuteSQL(strSql);
                    }
                }

                // The remaining updates repoint rows that reference the line and run one after
                // another, each only while bRes is still true.
                strSql = string.Format(@"UPDATE ResLinesLines set iReservationLineId = {2} where iItemId = {0} and iReservationLineId = {1}",
                    iItemId, iOldKey, iNewKey);
                if (bRes)
                {
                    bRes = _mdb.ExecuteSQL(strSql);
                }

                strSql = string.Format(@"UPDATE ResNightPrice set iReservationsLineId = {2} where iItemId = {0} and iReservationsLineId = {1}",
                    iItemId, iOldKey, iNewKey);
                if (bRes)
                {
                    bRes = _mdb.ExecuteSQL(strSql);
                }

                strSql = string.Format(@"UPDATE Adds set iReservationLineId = {2} where iItemId = {0} and iReservationLineId = {1}",
                    iItemId, iOldKey, iNewKey);
                if (bRes)
                {
                    bRes = _mdb.ExecuteSQL(strSql);
                }

                // Only cleaning lines with iRefType 0 refer to reservation lines, so other
                // cleaning references with the same number are left alone.
                strSql = string.Format(@"UPDATE CleaningsLines set iRefLineId = {2} where iItemId = {0} and iRefLineId = {1} and iRefType = 0",
                   iItemId, iOldKey, iNewKey);
                if (bRes)
                {
                    bRes = _mdb.ExecuteSQL(strSql);
                }

                // Invoice lines are matched by iRefType = 1 and by iRefId = old key.
                strSql = string.Format(@"UPDATE InvoiceLines set iRefId = {2} where iItemId = {0} and iRefType = 1 and iResItemId = {3} and iRefId = {1}",
                    _Token.GetItem(iItemId).iInvoiceItemId, iOldKey, iNewKey, iItemId);
                if (bRes)
                {
                    bRes = _mdb.ExecuteSQL(strSql);
                }

                // Join rows for invoice links are stored under the invoice item id, so iItemId is
                // swapped for the token's iInvoiceItemId here.
                strSql = string.Format(@"UPDATE tblJoins set iLeftId = {2} where iItemId = {0} and iJoinType = {3} and iLeftId = {1}",
                 _Token.GetItem(iItemId).iInvoiceItemId, iOldKey, iNewKey, (Int16)eJoinType_t.InvoiceLinesOnReservationLines);
                if (bRes)
                {
                    bRes = _mdb.ExecuteSQL(strSql);
                }

                strSql = string.Format(@"UPDATE tblJoins set iRightId = {2} where iItemId = {0} and iJoinType = {3} and iRightId = {1}",
                 _Token.GetItem(iItemId).iInvoiceItemId, iOldKey, iNewKey, (Int16)eJoinType_t.InvoiceLinesOnReservationLines);
                if (bRes)
                {
                    bRes = _mdb.ExecuteSQL(strSql);
                }

                // This join type is matched under iItemId itself, unlike the invoice joins around
                // it.
                strSql = string.Format(@"UPDATE tblJoins set iRightId = {2} where iItemId = {0} and iJoinType = {3} and iRightId = {1}",
                   iItemId, iOldKey, iNewKey, (int)EldeTro.eJoinType_t.ResLinesLinesOnResMealsDetails);
                if (bRes)
                {
                    bRes = _mdb.ExecuteSQL(strSql);
                }

                strSql = string.Format(@"UPDATE tblJoins set iLeftId = {2} where iItemId = {0} and iJoinType = {3} and iLeftId = {1}",
                _Token.GetItem(iItemId).iInvoiceItemId, iOldKey, iNewKey, (int)EldeTro.eJoinType_t.ResLinesLinesOnCleaningsLines);
                if (bRes)
                {
                    bRes = _mdb.ExecuteSQL(strSql);
                }

                strSql = string.Format(@"UPDATE tblJoins set iRightId = {2} where iItemId = {0} and iJoinType = {3} and iRightId = {1}",
                _Token.GetItem(iItemId).iInvoiceItemId, iOldKey, iNewKey, (int)EldeTro.eJoinType_t.ResLinesLinesOnCleaningsLines);
                if (bRes)
                {
                    bRes = _mdb.ExecuteSQL(strSql);
                }
            }
            catch (Exception ex)
            {
                EldeTro.CLogger.LogErr("FAILED!! UpdNewKey_ResLineId", ex);
                bRes = false;
            }

            return bRes;
        }

        /// <summary>
        /// Carries an add line id change through local tables. Unlike UpdNewKey_ResLineId it
        /// renames the Adds row without first checking whether the new id is taken. Each step runs
        /// only while the previous ones succeeded, and an exception returns false.
        /// </summary>
        private bool UpdNewKey_AddsLineId(Int16 iItemId, int iOldKey, int iNewKey)
        {
            bool bRes = true;

            try
            {
                string strSql;

                strSql = string.Format(@"UPDATE Adds set iLineId = {2} where iItemId = {0} and iLineId = {1}",
                   iItemId, iOldKey, iNewKey);
                if (bRes)
                {
                    bRes = _mdb.ExecuteSQL(strSql);
                }

                // Child adds of a package point at their parent through iPackageParentLineId, so
                // they are moved along with the parent line.
                strSql = string.Format(@"UPDATE Adds set iPackageParentLineId = {2} where iItemId = {0} and iPackageParentLineId = {1}",
                   iItemId, iOldKey, iNewKey);
                if (bRes)
                {
                    bRes = _mdb.ExecuteSQL(strSql);
                }

                // Only AddsLinesLines rows with iLineType 2 are repointed.
                strSql = string.Format(@"UPDATE AddsLinesLines set iAddsLineId = {2} where iItemId = {0} and iAddsLineId = {1} and iLineType = 2",
                   iItemId, iOldKey, iNewKey);
                if (bRes)
                {
                    bRes = _mdb.ExecuteSQL(strSql);
                }

                strSql = string.Format(@"UPDATE AddsMealsTiming set iAddsLineId = {2} where iItemId = {0} and iAddsLineId = {1}",
                   iItemId, iOldKey, iNewKey);
                if (bRes)
                {
                    bRes = _mdb.ExecuteSQL(strSql);
                }

                strSql = string.Format(@"UPDATE Activities set iAddsLineId = {2} where iItemId = {0} and iAddsLineId = {1}",
                   iItemId, iOldKey, iNewKey);
                if (bRes)
                {
                    bRes = _mdb.ExecuteSQL(strSql);
                }

                // Invoice lines are matched by iRefType = 2 and by iRefId = old key.
                strSql = string.Format(@"UPDATE InvoiceLines set iRefId = {2} where iItemId = {0} and iRefType = 2 and iResItemId = {3} and iRefId = {1}",
                    _Token.GetItem(iItemId).iInvoiceItemId, iOldKey, iNewKey, iItemId);
                if (bRes)
                {
                    bRes = _mdb.ExecuteSQL(strSql);
                }

                // Invoice-to-add and activity-to-invoice joins live under the invoice item id and
                // are moved on both their left and right sides.
                strSql = string.Format(@"UPDATE tblJoins set iLeftId = {2} where iItemId = {0} and iJoinType = {3} and iLeftId = {1}",
                _Token.GetItem(iItemId).iInvoiceItemId, iOldKey, iNewKey, (int)EldeTro.eJoinType_t.InvoiceLinesOnAdds);
                if (bRes)
                {
                    bRes = _mdb.ExecuteSQL(strSql);
                }

                strSql = string.Format(@"UPDATE tblJoins set iRightId = {2} where iItemId = {0} and iJoinType = {3} and iRightId = {1}",
                _Token.GetItem(iItemId).iInvoiceItemId, iOldKey, iNewKey, (int)EldeTro.eJoinType_t.InvoiceLinesOnAdds);
                if (bRes)
                {
                    bRes = _mdb.ExecuteSQL(strSql);
                }

                strSql = string.Format(@"UPDATE tblJoins set iLeftId = {2} where iItemId = {0} and iJoinType = {3} and iLeftId = {1}",
                _Token.GetItem(iItemId).iInvoiceItemId, iOldKey, iNewKey, (int)EldeTro.eJoinType_t.ActivityInvoiceLines);
                if (bRes)
                {
                    bRes = _mdb.ExecuteSQL(strSql);
                }

                strSql = string.Format(@"UPDATE tblJoins set iRightId = {2} where iItemId = {0} and iJoinType = {3} and iRightId = {1}",
                _Token.GetItem(iItemId).iInvoiceItemId, iOldKey, iNewKey, (int)EldeTro.eJoinType_t.ActivityInvoiceLines);
                if (bRes)
                {
                    bRes = _mdb.ExecuteSQL(strSql);
                }
            }
            catch (Exception ex)
            {
                EldeTro.CLogger.LogErr("FAILED!! UpdNewKey_AddsLineId", ex);
                bRes = false;
            }

            return bRes;
        }

        /// <summary>
        /// Moves an invoice internal key across the header, lines, tenders and both columns of
        /// InvoiceJoin, all under the same iItemId, stopping at the first failed statement.
        /// </summary>
        private bool UpdNewKey_InvoiceInternalKey(Int16 iItemId, int iOldKey, int iNewKey)
        {
            bool bRes = true;

            try
            {
                string strSql;

                #region iInvoiceInternalKey

                strSql = string.Format(@"UPDATE InvoiceHeader set iInvoiceInternalKey = {2} where iItemId = {0} and iInvoiceInternalKey = {1}",
                    iItemId, iOldKey, iNewKey);
                if (bRes)
                {
                    bRes = _mdb.ExecuteSQL(strSql);
                }

                strSql = string.Format(@"UPDATE InvoiceLines set iInvoiceInternalKey = {2} where iItemId = {0} and iInvoiceInternalKey = {1}",
                   iItemId, iOldKey, iNewKey);
                if (bRes)
                {
                    bRes = _mdb.ExecuteSQL(strSql);
                }

                strSql = string.Format(@"UPDATE InvoiceTender set iInvoiceInternalKey = {2} where iItemId = {0} and iInvoiceInternalKey = {1}",
                     iItemId, iOldKey, iNewKey);
                if (bRes)
                {
                    bRes = _mdb.ExecuteSQL(strSql);
                }

                strSql = string.Format(@"UPDATE InvoiceJoin set iBaseInvInternalKey = {2} where iItemId = {0} and iBaseInvInternalKey = {1}",
                    iItemId, iOldKey, iNewKey);
                if (bRes)
                {
                    bRes = _mdb.ExecuteSQL(strSql);
                }


                strSql = string.Format(@"UPDATE InvoiceJoin set iInvInternalKey = {2} where iItemId = {0} and iInvInternalKey = {1}",
                   iItemId, iOldKey, iNewKey);
                if (bRes)
                {
                    bRes = _mdb.ExecuteSQL(strSql);
                }

                #endregion
            }
            catch (Exception ex)
            {
                EldeTro.CLogger.LogErr("FAILED!! UpdNewKey_Invoices", ex);
                bRes = false;
            }

            return bRes;
        }

        private bool HandleOldClient(Int16 iItemId, int iOldKey, int iNewClientId)
        {
            Boolean bRes = true;

            return bRes;
        }

        /// <summary>
        /// Sends each order from the re-read order dataset to the server. A forced order is sent as
        /// a brand-new order, and the server's order and line ids then replace the local ones. A
        /// non-forced order is sent only if some of its lines changed, with changed lines marked
        /// for override and dropped lines listed for deletion. The loop stops at the first failure,
        /// and any exception returns false.
        /// </summary>
        private bool Replicate_Orders(DataSet dsOrders)
        {
            bool bRes = true;

            Int16 iItemId = 0;
            int iOldOrderId = 0;
            int iLineId = 0;
            Int16 iLineType = 0;
            int iNewOrderId = 0;

            bool bForceOffLine;

            try
            {
                ReplicationLogEntity oEntity = new ReplicationLogEntity(_mdb, _iTransId);
                DataSet dsReservationsToDel = null;
                string sSql;
                DataSet dsKeys;
                // The item parameter value "1" turns on coordinated payments, and the flag is
                // passed on to Fill, Copy and the service call.
                bool bCoordinationPayment = _mdb.GetParam(_Token.iItemId, "MnthlyPay_CoordinatePayments") == "1";

                for(int i = 0; bRes && i < dsOrders.Tables[0].Rows.Count; i++)
                {
                    if (_Token.iItemId == 5892 && DateTime.Now < Convert.ToDateTime("2018-08-01") && i >= 49)
                        continue;

                    DataRow drCurrRow = dsOrders.Tables[0].Rows[i];
                    iItemId = Convert.ToInt16(drCurrRow["iItemId"]);
                    iOldOrderId = Convert.ToInt32(drCurrRow["iOrderId"]);
                    iLineType = Convert.ToInt16(drCurrRow["iLineType"]);
                    // The dataset built with the CASE expression gives 0 for a null flag, so this
                    // conversion needs no guard.
                    bForceOffLine = Convert.ToBoolean(drCurrRow["bForceOffLine"]);

                    if (_Token.iItemId == 6531 && DateTime.Now < Convert.ToDateTime("2018-07-30"))
                    {
                        if (!bForceOffLine)
                            continue;
                    }

                    GarbeZa.COnLineEditReservation Order = new GarbeZa.COnLineEditReservation(iItemId, _Token, _mdb);

                    // If Fill fails, the failure is logged by the else branch below ("Replicate Orders Fill Failed"), but bRes stays false and
                    // the loop stops.
                    bRes = Order.Fill(_Token.GetItem(iItemId).iParentItemId, iItemId, (eOrderLineType_t)iLineType, iOldOrderId,
                                             Convert.ToInt16(eLang_t.Esh), ref dsReservationsToDel, bCoordinationPayment, EldeTro.eResFill_t.Full);
                    if(!bRes)
                    {
                        bRes = bRes;
                    }
                    if(bRes)
                    {
                        EldeTro.CSubItem subI;
                        EldeTro.CAdd currAdd;

                        bool bWasChanged = false;

                        if(bForceOffLine)
                        {
                            // Key 0 makes the server create the order. Each line's old key is put
                            // in front of its remark as "old;". This lets the Resevations and Adds
                            // regions below map the line ids the server assigns back to the local
                            // ones.
                            Order.iOrderId = 0;
                            for (int n2 = 0; n2 < Order.lstSubItems.Count; n2++)
                            {
                                subI = Order.lstSubItems[n2];
                                if (subI.sRemark == null) subI.sRemark = "";
                                subI.sRemark = subI.iLineId.ToString() + ";" + subI.sRemark;
                                subI.iLineId = 0;

                                for (int n3 = 0; n3 < subI.lstAdds.Count; n3++)
                                {
                                    currAdd = subI.lstAdds[n3];
                                    if (currAdd.sRemark == null) currAdd.sRemark = "";
                                    currAdd.sRemark = currAdd.iLineId.ToString() + ";" + currAdd.sRemark;
                                    currAdd.iLineId = 0;
                                    currAdd.iChangeLevel = 2; // Override
                                }
                            }
                            for (int n2 = 0; n2 < Order.lstAdds.Count; n2++)
                            {
                                currAdd = Order.lstAdds[n2];
                                if (currAdd.sRemark == null) currAdd.sRemark = "";
                                currAdd.sRemark = currAdd.iLineId.ToString() + ";" + currAdd.sRemark;
                                currAdd.iLineId = 0;
                                currAdd.iChangeLevel = 2; // Override
                            }

                            bWasChanged = true;
                        }
                        else
                        {
                            #region Reservations
                            // For a non-forced order, each local reservation line is checked to
                            // decide whether it overrides, adds to or removes from what the server
                            // holds.
                            sSql = string.Format(@"select iLineId, bForceOffLine, dtRepl, iLineStatus from Reservations where iItemId = {0} and iOrderId = {1} and iLineType = {2}", Order.iItemId, Order.iOrderId, (Int32)Order.eLineType);
                            dsKeys = _mdb.ds(sSql);
                            if(dsKeys == null)
                            {
                                bRes = bRes;
                            }

                            // bRes becomes false when the query returns no dataset.
                            bRes = dsKeys != null;

                            int iCurrOldLineId;
                            bool bCurrForceOffLine;
                            DateTime dtCurrRepl;
                            Int16 iCurrLineStatus;

                            for (int i2 = 0; i2 < dsKeys.Tables[0].Rows.Count; i2++)
                            {
                                iCurrOldLineId = Convert.ToInt32(dsKeys.Tables[0].Rows[i2]["iLineId"]);

                                try
                                {
                                    bCurrForceOffLine = Convert.ToBoolean(dsKeys.Tables[0].Rows[i2]["bForceOffLine"]);
                                }
                                catch
                                {
                                    bCurrForceOffLine = false;
                                }

                                dtCurrRepl = Convert.ToDateTime(dsKeys.Tables[0].Rows[i2]["dtRepl"]);
                                iCurrLineStatus = Convert.ToInt16(dsKeys.Tables[0].Rows[i2]["iLineStatus"]);

                                if (bCurrForceOffLine || dtCurrRepl >= _dtStart) // Ignore updates that was updated on server
                                {
                                    // Status 1 lines found in the loaded order are marked as
                                    // overrides; forced ones among them are also turned into new
                                    // lines, with their old id kept in the remark prefix.
                                    if(iCurrLineStatus == 1)
                                    {
                                        for (int n2 = 0; n2 < Order.lstSubItems.Count; n2++)
                                        {
                                            subI = Order.lstSubItems[n2];
                                            if (iCurrOldLineId == subI.iLineId)
                                            {
                                                if (bCurrForceOffLine)
                                                {
                                                    if (subI.sRemark == null) subI.sRemark = "";
                                                    subI.sRemark = subI.iLineId.ToString() + ";" + subI.sRemark;
                                                    subI.iLineId = 0;
                                                }

                                                subI.iChangeLevel = 2; // Override
                                                bWasChanged = true;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // A non-forced line with any other status already exists
                                        // on the server and is queued for deletion there. Forced
                                        // lines with status 0 were already deleted locally in
                                        // ReplByLocal_Create_Upd_Orders.
                                        if (!bCurrForceOffLine)
                                        {
                                            if (Order.lstLinesToDelete == null)
                                            {
                                                Order.lstLinesToDelete = new ArrayList();
                                            }

                                            // The deletion entry is a stub carrying only the item
                                            // id and line id.
                                            subI = new EldeTro.CSubItem();
                                            subI.iItemId = Order.iItemId;
                                            subI.iLineId = iCurrOldLineId;

                                            Order.lstLinesToDelete.Add(subI);
                                            bWasChanged = true;
                                        }
                                    }
                                }
                            }
                            #endregion Reservations

                            #region Adds
                            // Adds lines go through the same rules, but matches are searched both
                            // in each sub-item's adds and in the order-level adds list.
                            sSql = string.Format(@"select iLineId, bForceOffLine, dtRepl, iLineStatus from Adds where iItemId = {0} and iOrderId = {1} and iLineType = {2}", Order.iItemId, Order.iOrderId, (Int32)Order.eLineType);
                            dsKeys = _mdb.ds(sSql);

                            for (int i2 = 0; i2 < dsKeys.Tables[0].Rows.Count; i2++)
                            {
                                iCurrOldLineId = Convert.ToInt32(dsKeys.Tables[0].Rows[i2]["iLineId"]);

                                try
                                {
                                    bCurrForceOffLine = Convert.ToBoolean(dsKeys.Tables[0].Rows[i2]["bForceOffLine"]);
                                }
                                catch
                                {
                                    bCurrForceOffLine = false;
                                }

                                dtCurrRepl = Convert.ToDateTime(dsKeys.Tables[0].Rows[i2]["dtRepl"]);
                                iCurrLineStatus = Convert.ToInt16(dsKeys.Tables[0].Rows[i2]["iLineStatus"]);

                                if (bCurrForceOffLine || dtCurrRepl >= _dtStart) // Ignore updates that was updated on server
                                {
                                    if (iCurrLineStatus == 1)
                                    {
                                        for (int n2 = 0; n2 < Order.lstSubItems.Count; n2++)
                                        {
                                            subI = Order.lstSubItems[n2];
                                            for (int n3 = 0; n3 < subI.lstAdds.Count; n3++)
                                            {
                                                currAdd = subI.lstAdds[n3];
                                                if (iCurrOldLineId == currAdd.iLineId)
                                                {
                                                    if (bCurrForceOffLine)
                                                    {
                                                        if (currAdd.sRemark == null) currAdd.sRemark = "";
                                                        currAdd.sRemark = currAdd.iLineId.ToString() + ";" + currAdd.sRemark;
                                                        currAdd.iLineId = 0;
                                                    }
                                                    currAdd.iChangeLevel = 2; // Override
                                                    bWasChanged = true;
                                                }
                                            }
                                        }

                                        for (int n2 = 0; n2 < Order.lstAdds.Count; n2++)
                                        {
                                            currAdd = Order.lstAdds[n2];
                                            if (iCurrOldLineId == currAdd.iLineId)
                                            {
                                                if (bCurrForceOffLine)
                                                {
                                                    if (currAdd.sRemark == null) currAdd.sRemark = "";
                                                    currAdd.sRemark = currAdd.iLineId.ToString() + ";" + currAdd.sRemark;
                                                    currAdd.iLineId = 0;
                                                }
                                                currAdd.iChangeLevel = 2; // Override
                                                bWasChanged = true;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (!bCurrForceOffLine)
                                        {
                                            if (Order.lstExtrasToDelete == null)
                                            {
                                                Order.lstExtrasToDelete = new ArrayList();
                                            }

                                            currAdd = new EldeTro.CAdd();
                                            currAdd.iItemId = Order.iItemId;
                                            currAdd.iLineId = iCurrOldLineId;

                                            Order.lstExtrasToDelete.Add(currAdd);
                                            bWasChanged = true;
                                        }
                                    }
                                }
                            }
                            #endregion Adds
                        }

                        // Orders where nothing changed are not sent, and bRes stays true for them.
                        if(bWasChanged)
                        {
                            bool bEnableDRIonExtrasChanged = true; // Leave like this
                            // Builds the service request from the loaded order in insert mode.
                            RalteRia.Data.Response.wsCalrarexClientReservation Copy = GarbeZa.CMakeRes.Copy(Order, false, FormMode_t.InsertMode, bEnableDRIonExtrasChanged, bCoordinationPayment);
                            // A negative price level is raised to 0 before sending.
                            if (Copy.Header.iPriceLevel < 0)
                            {
                                Copy.Header.iPriceLevel = 0;
                            }
                            
                            RalteRia.Data.Response.wsInsUpdRes_response response = _Service.InsUpdRes_NewWay(Copy, false, bEnableDRIonExtrasChanged, bCoordinationPayment);
                            // Success is judged only by the server returning a positive order id.
                            bRes = response.iOrderId > 0;
                            iNewOrderId = response.iOrderId;
                            if(!bRes)
                            {
                                bRes = bRes;
                            }

                            if(bRes && iNewOrderId > 0 && bForceOffLine)
                            {
                                // The logged old key is the local key minus 1000. The result of
                                // LogLine is replaced by the UpdNewKey_OrderId call right after.
                                bRes = oEntity.LogLine(iItemId, eReplEntityType_t.Order, (iOldOrderId - 1000), iNewOrderId, iLineType);

                                // False leaves the old Orders, Reservations and Adds rows alone,
                                // since they are deleted below; only invoice, join, notice and
                                // remark references move to the server key.
                                bool bBefore_Insert_Order_ToServer = false;

                                bRes = UpdNewKey_OrderId(iItemId, iOldOrderId, iNewOrderId, iLineType, bBefore_Insert_Order_ToServer);
                                if (!bRes)
                                {
                                    bRes = bRes;
                                }

                                #region Resevations

                                // Called so that the query below can find local Reservations rows
                                // under the new order id carrying the server's line ids.
                                EZdb.CDoRepl.ReplOneTbl_OnDiferentThread_WithRowCount_WithPKEntity(_Token, "Reservations", DateTime.Now.AddDays(-2), 0, iNewOrderId);

                                sSql = string.Format(@"select iLineId, sRemark from Reservations where iItemId = {0} and iOrderId = {1} and iLineType = {2}", iItemId, iNewOrderId, iLineType);
                                dsKeys = _mdb.ds(sSql);
                                for (int i2 = 0; i2 < dsKeys.Tables[0].Rows.Count; i2++)
                                {
                                    iLineId = Convert.ToInt32(dsKeys.Tables[0].Rows[i2]["iLineId"]);

                                    int iOldLineId;

                                    try
                                    {
                                        // Recovers the old line id from the remark prefix:
                                        // "12;late" gives 12. A remark without a numeric prefix
                                        // throws, which the catch turns into 0, and that line is
                                        // skipped.
                                        iOldLineId = Convert.ToInt32(dsKeys.Tables[0].Rows[i2]["sRemark"].ToString().Split(Convert.ToChar(";"))[0]);
                                    }
                                    catch
                                    {
                                        iOldLineId = 0;
                                    }

                                    // A line whose id the server left unchanged, or whose remark
                                    // gave no old id, needs no move.
                                    if (iOldLineId > 0 && iOldLineId != iLineId)
                                    {
                                        bRes = UpdNewKey_ResLineId(iItemId, iOldLineId, iLineId);
                                    }

                                    if (!bRes)
                                    {
                                        bRes = bRes;
                                    }

                                }

                                #endregion Resevations

                                #region Adds

                                EZdb.CDoRepl.ReplOneTbl_OnDiferentThread_WithRowCount_WithPKEntity(_Token, "Adds", DateTime.Now.AddMonths(-1), 0, iNewOrderId);

                                sSql = string.Format(@"select iLineId, sRemark from Adds where iItemId = {0} and iOrderId = {1} and iLineType = {2}", iItemId, iNewOrderId, iLineType);
                                dsKeys = _mdb.ds(sSql);
                                // Unlike the reservation loop above, this loop stops at the first
                                // failed move.
                                for (int i2 = 0; bRes && i2 < dsKeys.Tables[0].Rows.Count; i2++)
                                {
                                    iLineId = Convert.ToInt32(dsKeys.Tables[0].Rows[i2]["iLineId"]);
                                    int iOldLineId;

                                    try
                                    {
                                        iOldLineId = Convert.ToInt32(dsKeys.Tables[0].Rows[i2]["sRemark"].ToString().Split(Convert.ToChar(";"))[0]);
                                    }
                                    catch
                                    {
                                        iOldLineId = 0;
                                    }

                                    if (iOldLineId > 0 && iOldLineId != iLineId)
                                        bRes = UpdNewKey_AddsLineId(iItemId, iOldLineId, iLineId);
                                    if (!bRes)
                                    {
                                        bRes = bRes;
                                    }

                                }

                                #endregion Extras

                                if (bRes)
                                {
                                    // With all references moved to the server key, the local order
                                    // header under the old key is deleted. Each placeholder is
                                    // replaced as text, so every occurrence of @iLineType gets the
                                    // same value.
                                    sSql = @"DELETE FROM orders WHERE iItemId = @iItemId AND iLineType = @iLineType AND iOrderId = @iOrderId and iLineType = @iLineType";
                                    sSql = sSql.Replace("@iOrderId", iOldOrderId.ToString());
                                    sSql = sSql.Replace("@iItemId", iItemId.ToString());
                                    sSql = sSql.Replace("@iLineType", iLineType.ToString());
                                    bRes = _mdb.ExecuteSQL(sSql);

                                    // Delete ResLinesLines On Add / Del Or Updtate On Reservations
                                    sSql = string.Format(@"SELECT iLineId from Reservations where iItemId = {0} AND iOrderId = {1} and iLineType = {2}", iItemId, iOldOrderId, iLineType);
                                    // Old reservation lines are listed first so their cleaning
                                    // lines and ResLinesLines rows can be deleted before the lines
                                    // themselves.
                                    dsKeys = _mdb.ds(sSql);
                                    for (int i2 = 0; bRes && i2 < dsKeys.Tables[0].Rows.Count; i2++)
                                    {
                                        int iCurrResLineId = Convert.ToInt32(dsKeys.Tables[0].Rows[i2]["iLineId"]);

                                        sSql = string.Format(@"DELETE FROM CleaningsLines WHERE iItemId = {0} and iRefLineId = {1} and iRefType = 0",
                                                iItemId, iCurrResLineId);
                                        bRes = _mdb.ExecuteSQL(sSql);

                                        // Delete ResLinesLines On Add / Del Or Updtate On Reservations
                                        sSql = string.Format(@"DELETE FROM ResLinesLines where iItemId = {0} and iReservationLineId = {1}",
                                           iItemId, iCurrResLineId);
                                        if (bRes)
                                        {
                                            bRes = _mdb.ExecuteSQL(sSql);
                                        }
                                    }

                                    if (bRes)
                                    {
                                        // The old reservation lines and then the old add lines are
                                        // removed only if every earlier delete succeeded.
                                        sSql = @"DELETE FROM reservations WHERE iItemId = @iItemId AND iOrderId = @iOrderId and iLineType = @iLineType";
                                        sSql = sSql.Replace("@iOrderId", iOldOrderId.ToString());
                                        sSql = sSql.Replace("@iItemId", iItemId.ToString());
                                        sSql = sSql.Replace("@iLineType", iLineType.ToString());
                                        bRes = _mdb.ExecuteSQL(sSql);
                                    }

                                    if (bRes)
                                    {
                                        sSql = @"DELETE FROM Adds WHERE iItemId = @iItemId AND iOrderId = @iOrderId and iLineType = @iLineType";
                                        sSql = sSql.Replace("@iOrderId", iOldOrderId.ToString());
                                        sSql = sSql.Replace("@iItemId", iItemId.ToString());
                                        sSql = sSql.Replace("@iLineType", iLineType.ToString());
                                        bRes = _mdb.ExecuteSQL(sSql);
                                    }
                                }
                            }
                            else if (bRes && iNewOrderId > 0 && !bForceOffLine) // Handle Change / Chain of Change On Server
                            {
                                // Del New Sub And Adds
                                sSql = @"DELETE FROM Reservations WHERE iItemId = @iItemId AND iOrderId = @iOrderId and iLineType = @iLineType and dtRepl >= '@dtRepl' and bForceOffLine = 1";
                                sSql = sSql.Replace("@iOrderId", iOldOrderId.ToString());
                                sSql = sSql.Replace("@iItemId", iItemId.ToString());
                                sSql = sSql.Replace("@iLineType", iLineType.ToString());
                                sSql = sSql.Replace("@dtRepl", _dtStart.ToString("yyyy-MM-dd HH:mm:ss"));
                                bRes = _mdb.ExecuteSQL(sSql);

                                if (bRes)
                                {
                                    sSql = @"DELETE FROM Adds WHERE iItemId = @iItemId AND iOrderId = @iOrderId and iLineType = @iLineType and dtRepl >= '@dtRepl' and bForceOffLine = 1";
                                    sSql = sSql.Replace("@iOrderId", iOldOrderId.ToString());
                                    sSql = sSql.Replace("@iItemId", iItemId.ToString());
                                    sSql = sSql.Replace("@iLineType", iLineType.ToString());
                                    sSql = sSql.Replace("@dtRepl", _dtStart.ToString("yyyy-MM-dd HH:mm:ss"));
                                    bRes = _mdb.ExecuteSQL(sSql);
                                }
                            }
                        }
                    }
                    else
                    {
                        EldeTro.CLogger.LogErr("Replicate Orders Fill Failed" + iItemId.ToString() + ";" + iOldOrderId.ToString() + ";" + iLineType.ToString());
                    }
                }
            }
            catch(Exception ex)
            {
                // The log carries the order key being processed when the exception happened.
                EldeTro.CLogger.LogErr("CReplByLocal2.Replicate_Orders, iOldOrderId:" + iOldOrderId.ToString(), ex);
                bRes = false;
            }

            return bRes;
        }

        /// <summary>
        /// Sends each invoice in the dataset to the server as a new invoice. After a successful
        /// insert it logs the old invoice id against the new internal key, points local InvoiceJoin
        /// rows at the new key, and deletes the local header, lines and tenders stored under the
        /// old key. The loop stops at the first failure.
        /// </summary>
        private bool Replicate_Invoices(DataSet dsInvoiceHeader)
        {
            bool bRes = true;

            Int16 iItemId = 0;
            int iOldIvnoiceInternalKey = 0;
            int iInvoiceId = 0;
            EldeTro.eInvoiceType_t eInvoiceType = EldeTro.eInvoiceType_t.Invoice;

            GarbeZa.BCInvoice Inv;

            // One log entity serves every invoice of the run, all under the same transaction id.
            ReplicationLogEntity oEntity = new ReplicationLogEntity(_mdb, _iTransId);

            try
            {
                for (int i = 0; bRes && i < dsInvoiceHeader.Tables[0].Rows.Count; i++)
                {
                    DataRow drCurrRow = dsInvoiceHeader.Tables[0].Rows[i];
                    iItemId = Convert.ToInt16(drCurrRow["iItemId"]);
                    iOldIvnoiceInternalKey = Convert.ToInt32(drCurrRow["iInvoiceInternalKey"]);

                    Inv = new GarbeZa.CInvoiceOnLine(_Token, _mdb);
                    ((GarbeZa.CInvoiceOnLine)Inv).Service = _Service; // To Use Fill It spagettii 

                    Inv.iItemId = iItemId;
                    Inv.iInvoiceInternalKey = iOldIvnoiceInternalKey;

                    // Fill receives Inv by reference and loads the invoice stored under the old
                    // internal key.
                    bRes = ((GarbeZa.CInvoice)Inv).Fill(iOldIvnoiceInternalKey, ref Inv);
                    if (bRes)
                    {
                        iInvoiceId = Inv.iInvoiceId;
                        eInvoiceType = Inv.InvoiceType;

                        // Both ids are cleared so DBInsert creates a new invoice; the id and type
                        // read from the loaded invoice are kept for the log entry.
                        Inv.iItemId = iItemId;
                        Inv.iInvoiceId = 0;
                        Inv.iInvoiceInternalKey = 0;
                        Inv.InvoiceType = eInvoiceType;

                        DataSet dsInsUpd = Inv.DBInsert(_Token.GetItem(iItemId));
                        try
                        {
                            // The new internal key is read from the first row of the insert
                            // result; a missing table or row, a null value, or a key of 0 all make
                            // bRes false.
                            Inv.iInvoiceInternalKey = Convert.ToInt32((dsInsUpd.Tables[0].Rows[0]["iInvoiceInternalKey"]));
                            bRes = Inv.iInvoiceInternalKey > 0;
                        }
                        catch
                        {
                            bRes = false;
                        }
                    }

                    #region Remove From Local

                    if (bRes)
                    {
                        // The old value written to the log is the invoice id, not the old internal
                        // key, together with the invoice type.
                        bRes = oEntity.LogLine(iItemId, eReplEntityType_t.Invoice, iInvoiceId, Inv.iInvoiceInternalKey, (Int16)eInvoiceType);

                        // InvoiceJoin references are moved to the server key before the old rows
                        // are deleted, so links between invoices survive the removal.
                        string sSql = string.Format(@"UPDATE InvoiceJoin set iBaseInvInternalKey = {2} where iItemId = {0} and iBaseInvInternalKey = {1}",
                                iItemId, iOldIvnoiceInternalKey, Inv.iInvoiceInternalKey);
                        if (bRes)
                        {
                            bRes = _mdb.ExecuteSQL(sSql);
                        }

                        sSql = string.Format(@"UPDATE InvoiceJoin set iInvInternalKey = {2} where iItemId = {0} and iInvInternalKey = {1}",
                            iItemId, iOldIvnoiceInternalKey, Inv.iInvoiceInternalKey);
                        if (bRes)
                        {
                            bRes = _mdb.ExecuteSQL(sSql);
                        }

                        // The header, lines and tenders under the old key are deleted in that
                        // order, each only while every earlier step succeeded.
                        sSql = string.Format(@"DELETE FROM InvoiceHeader where iItemId = {0} and iInvoiceInternalKey = {1}",
                            iItemId, iOldIvnoiceInternalKey);
                        if (bRes)
                        {
                            bRes = _mdb.ExecuteSQL(sSql);
                        }

                        sSql = string.Format(@"DELETE FROM InvoiceLines where iItemId = {0} and iInvoiceInternalKey = {1}",
                           iItemId, iOldIvnoiceInternalKey);
                        if (bRes)
                        {
                            bRes = _mdb.ExecuteSQL(sSql);
                        }

                        sSql = string.Format(@"DELETE FROM InvoiceTender where iItemId = {0} and iInvoiceInternalKey = {1}",
                            iItemId, iOldIvnoiceInternalKey);
                        if (bRes)
                        {
                            bRes = _mdb.ExecuteSQL(sSql);
                        }
                    }

                    #endregion Remove From Local
                }
            }
            catch (Exception ex)
            {
                EldeTro.CLogger.LogErr("Replicate_Invoices", ex);
                bRes = false;
            }

            return bRes;
        }

        /// <summary>
        /// Runs the CReplByLocal table routines one after another over a window from _dtStart to
        /// two years later, using the current _Service and local database. The chain stops at the
        /// first call that returns false, and an exception returns false. The result of the final
        /// call is not checked, so it does not affect the return value.
        /// </summary>
        public bool ReplByLocal_More_Tables()
        {
            bool bRes = true;

            #region More Tables Locally

            try
            {
                if (bRes)
                {
                    bRes = CReplByLocal.ReplByLocal_ResLinesLines(_Service, _mdb, _dtStart, _dtStart.AddYears(2));
                }

                if (bRes)
                {
                    bRes = CReplByLocal.ReplByLocal_ActivitiesTypes(_Service, _mdb, _dtStart, _dtStart.AddYears(2));
                }

                if (bRes)
                {
                    bRes = CReplByLocal.ReplByLocal_ActivitiesJoinExtras(_Service, _mdb, _dtStart, _dtStart.AddYears(2));
                }

                if (bRes)
                {
                    bRes = CReplByLocal.ReplByLocal_Activities(_Service, _mdb, _dtStart, _dtStart.AddYears(2));
                }

                if (bRes)
                {
                    bRes = CReplByLocal.ReplByLocal_ActvTreatTypes(_Service, _mdb, _dtStart, _dtStart.AddYears(2));
                }

                if (bRes)
                {
                    CReplByLocal.ReplByLocal_ServiceWorkers(_Service, _mdb, _dtStart, _dtStart.AddYears(2));
                }
            }
            catch
            {
                bRes = false;
            }

            #endregion More Tables Locally

            return bRes;
        }

        private bool FinishReplication()
        {
            bool bRes = true;

            return bRes;
        }
    }
}
