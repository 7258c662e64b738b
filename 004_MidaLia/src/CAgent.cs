/*
 * Keeps a local database in step with a remote web service for the item id in the settings token,
 * and moves locally held clients and reservations up to the service. The constructor builds the
 * local store, the service proxy and a DB interface, and InitVars then loads the last replication
 * timestamps, the loop interval and a date from stored params. Repl and Repl(bool) wrap Replicate,
 * which gets the server time, can copy system tables, renews license data, probes the local store
 * and, in online mode, runs a CReplicator. TblRepl applies downloaded rows by filling @column
 * placeholders in a three-part SQL template, and DeleteRows applies server-listed deletions by
 * entity type. The public entry points set the flags _bWithSysTbls and _bDisplayProcess and the
 * row counters, and the private helpers read them, so these flags hold only for the call that set
 * them.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Data;
using EldeTro;
using EZdb;
using EZMisc;
using CalvoNix;
using GarbeZa;
using EZInvoice;

namespace MidaLia
{
    /// <summary>
    /// Replicate Agent by A human, Not Machine
    /// </summary>
    public class CAgent
    {
        #region Declaretion

        public enum RunStatus_t { IsRunning, IsNotRunning }
        /// <summary>
        /// Result of the last Repl run, readable through Status. It starts true, so Status reports
        /// success before any run has happened. Being volatile, a write by the replicating thread
        /// is seen by any thread that polls Status.
        /// </summary>
        private volatile bool _bStatus = true;
        /// <summary>
        /// Loaded by InitVars and reset by RunFirstTime. Replicate formats both into a "date HH:mm"
        /// string, and after a successful system-table pass it moves _dtLastSysTblsRepl to the
        /// server time in this field only.
        /// </summary>
        DateTime _dtLastRepl, _dtLastSysTblsRepl;
        /// <summary>
        /// Scratch date object reused by Replicate and ReplicateLicenseOnly to turn a DateTime into
        /// its sDate text; each call overwrites it, so its value only holds within one call.
        /// </summary>
        CDateTime m_cdtTmp;
        CMdb _mdb = null;
        /// <summary>
        /// Loaded by InitVars from the "iAgentLoopInterval" param, with a default of 300 and a
        /// floor of 120.
        /// </summary>
        int _iAgentLoopInterval = 0;
        /// <summary>
        /// Chooses whether the next Replicate run includes the system tables. Repl(bool) sets it
        /// and clears it only after a successful run, so a failed system-table run is also included
        /// in the next plain Repl().
        /// </summary>
        bool _bWithSysTbls = false;
        private CWebService Service = null;
        private CDBInterface _DBInterface = null;
        /// <summary>
        /// Owning form, used for the connection indicator and for progress messages in the
        /// row-level helpers.
        /// </summary>
        Form1 Frm = null;
        /// <summary>
        /// Exposed through Stop and volatile so another thread can set it while a run is in
        /// progress.
        /// </summary>
        private volatile bool _bStop = false;
        CSettings _Settings = null;
        /// <summary>
        /// Token taken from the settings at construction; the rest of the class reads
        /// _Settings.Token directly.
        /// </summary>
        CInfoToken _Token;
        /// <summary>
        /// Date loaded by InitVars from the "dtBlank_Mdb" param, with time dropped.
        /// </summary>
        CDateTime _sdtBlank_mdb;
        /// <summary>
        /// True only while Repl(bool) is running; it gates the per-row progress refreshes in
        /// TblRepl, ReplicateTable, ReplicateTable_Params and DeleteRows.
        /// </summary>
        bool _bDisplayProcess = false;
        /// <summary>
        /// Row count of the table being applied, reset by each ReplicateTable call before its rows
        /// are processed.
        /// </summary>
        int _iSumRows = 0;
        /// <summary>
        /// Running row index, zeroed per table by the ReplicateTable methods and increased once per
        /// row in TblRepl.
        /// </summary>
        int _iCurrRow = 0;

        #endregion

        #region Init
        /// <summary>
        /// The order of construction matters: the token comes first, a service only in online mode,
        /// then the local store, the DB interface that wraps both, and InitVars, which reads params
        /// through the store. At the end Service is built again for every mode. As a result
        /// _DBInterface keeps the first instance (null in other modes), while every later call on
        /// Service uses the new one.
        /// </summary>
        public CAgent(Form1 a_Frm, CSettings a_Settings)
        {
            m_cdtTmp = new CDateTime();
            Frm = a_Frm;
            _Settings = a_Settings;
            _Token = _Settings.Token;

            // If WinService
            if (_Token.eAppMode == AppMode.OnLine)
            {
                // Created only in online mode; in any other mode the DB interface below receives a
                // null service.
                Service = new CWebService(_Token);
            }
            // Must exist before InitVars, which reads and writes every param through it.
            _mdb = new CMdb(_Settings.Token, _Settings.sLogFilePath);

            _DBInterface = new CDBInterface(_mdb, Service);
            InitVars();

            // Replaces the reference for all modes, so bServiceOnLine, Replicate and the transfer
            // methods always have an instance to call.
            Service = new CWebService(_Settings.Token);
        }
        #endregion

        #region Properties Get/Set

        /// <summary>
        /// Stop flag that the owner can set to ask for a halt; reads and writes go straight to the
        /// volatile field.
        /// </summary>
        public bool Stop
        {
            get { return _bStop; }
            set { _bStop = value; }
        }

        /// <summary>
        /// Read-only view of the last Repl result.
        /// </summary>
        public bool Status
        {
            get { return _bStatus; }
        }

        #endregion

        #region Private

        /// <summary>
        /// Loads three groups of settings, each inside its own try, so a failure in one group still
        /// lets the next group run with its own fallback value.
        /// </summary>
        private void InitVars()
        {
            #region dtLastRepl

            // A failure anywhere in this block drops to the catch, which resets both replication
            // timestamps to the baseline date.
            try
            {
                // if first run
                if (_Settings.bFirstRun)
                {
                    // if first time
                    DateTime dtLastRepl;
                    // Baseline date used throughout the class. Because day and month are both 01,
                    // it parses the same under month-first and day-first cultures.
                    dtLastRepl = Convert.ToDateTime("01/01/2001");
                    try
                    {
                        // A read failure is ignored and the baseline value is kept, which leads
                        // into the reset below.
                        dtLastRepl = _mdb.GetdtParam(_Settings.Token.iItemId, "dtLastRepl");
                    }
                    catch { }

                    // When the stored date is at or before the baseline (for example never set, or
                    // unreadable), both params are written as the baseline, so the first run
                    // replicates from that date.
                    if (dtLastRepl <= Convert.ToDateTime("01/01/2001"))
                    {
                        _mdb.SetParam(_Settings.Token.iItemId, "dtLastRepl", Convert.ToDateTime("01/01/2001"));
                        _mdb.SetParam(_Settings.Token.iItemId, "dtLastSysTblsRepl", Convert.ToDateTime("01/01/2001"));
                    }

                    // Reads the values back from the store so the fields hold what was persisted,
                    // not the local variable.
                    _dtLastRepl = _mdb.GetdtParam(_Settings.Token.iItemId, "dtLastRepl");
                    _dtLastSysTblsRepl = _mdb.GetdtParam(_Settings.Token.iItemId, "dtLastSysTblsRepl");
                }
                else // not first time
                {
                    // Later runs trust the stored values; if either read throws, the catch resets
                    // both to the baseline.
                    _dtLastRepl = _mdb.GetdtParam(_Settings.Token.iItemId, "dtLastRepl");
                    _dtLastSysTblsRepl = _mdb.GetdtParam(_Settings.Token.iItemId, "dtLastSysTblsRepl");
                }

            }
            catch (Exception ex)
            {
                // Logs the error, writes both params as the baseline and reloads them, so the next
                // replication starts from the baseline date. If these calls throw too, the
                // exception leaves the constructor.
                CLogger.LogErr("CAgent.InitVars", ex);
                _mdb.SetParam(_Settings.Token.iItemId, "dtLastRepl", Convert.ToDateTime("01/01/2001"));
                _mdb.SetParam(_Settings.Token.iItemId, "dtLastSysTblsRepl", Convert.ToDateTime("01/01/2001"));
                _dtLastRepl = _mdb.GetdtParam(_Settings.Token.iItemId, "dtLastRepl");
                _dtLastSysTblsRepl = _mdb.GetdtParam(_Settings.Token.iItemId, "dtLastSysTblsRepl");
            }
            #endregion

            #region iAgentLoopInterval

            try
            {
                // The param is stored as text. A missing or non-numeric value makes Convert throw,
                // and the catch then uses 300.
                _iAgentLoopInterval = Convert.ToInt32(_mdb.GetParam("iAgentLoopInterval"));
            }
            catch
            {
                _iAgentLoopInterval = 300;
            }

            // Enforces a floor and writes it back: a stored 60 becomes 120 both in the field and
            // in the params, while 300 is left as it is.
            if (_iAgentLoopInterval < 120)
            {
                _iAgentLoopInterval = 120;
                _mdb.SetParam("iAgentLoopInterval", 120.ToString());
            }

            #endregion

            #region sdtBlank_mdb

            try
            {
                // Sending the date through an MM/dd/yyyy string keeps only the date part, so a
                // stored 03/15/2010 17:40 becomes 03/15/2010.
                _sdtBlank_mdb = new CDateTime();
                _sdtBlank_mdb.SetDate(_mdb.GetdtParam("dtBlank_Mdb").ToString("MM/dd/yyyy"));
            }
            catch
            {
                // Falls back to the baseline date when the param is missing or cannot be
                // converted.
                _sdtBlank_mdb.SetDate("01/01/2001");
            }

            #endregion

        }
        #endregion

        #region Public

        /// <summary>
        /// Shows the connecting state on the form, runs Replicate and stores its result in
        /// _bStatus. Any exception is logged and counts as failure. The finally block clears the
        /// indicator in every case and passes true as its second argument when the run failed.
        /// </summary>
        public void Repl()
        {
            try
            {
                Frm.DisplayConnectToServer(true, false);
                _bStatus = Replicate(Frm);
            }
            catch (Exception ex)
            {
                _bStatus = false;
                CLogger.LogErr("Repl Failed", ex);
            }
            finally
            {
                Frm.DisplayConnectToServer(false, !_bStatus);
            }
        }

        /// <summary>
        /// Runs one replication with progress display on, and with the system tables included when
        /// asked. Progress display is turned off again afterwards whatever the outcome, and the
        /// method returns the same value that Status now holds.
        /// </summary>
        public bool Repl(bool bWithSysTbls)
        {
            _bWithSysTbls = bWithSysTbls;
            _bDisplayProcess = true;
            Repl();
            // The system-table flag is cleared only on success; after a failure it stays set, so
            // the next plain Repl() tries the system tables again.
            if (_bStatus == true)
            {
                _bWithSysTbls = false;
            }
            _bDisplayProcess = false;
            return _bStatus;
        }

        /// <summary>
        /// Forces a full run: both stored timestamps go back to the baseline, the fields are
        /// reloaded from the store, and then Repl(true) runs with the system tables and progress
        /// display.
        /// </summary>
        public bool RunFirstTime()
        {
            _mdb.SetParam(_Settings.Token.iItemId, "dtLastRepl", Convert.ToDateTime("01/01/2001"));
            _mdb.SetParam(_Settings.Token.iItemId, "dtLastSysTblsRepl", Convert.ToDateTime("01/01/2001"));

            _dtLastRepl = _mdb.GetdtParam(_Settings.Token.iItemId, "dtLastRepl");
            _dtLastSysTblsRepl = _mdb.GetdtParam(_Settings.Token.iItemId, "dtLastSysTblsRepl");

            return Repl(true);
        }

        /// <summary>
        /// Reports on the service instance created at the end of the constructor.
        /// </summary>
        public bool bServiceOnLine
        {
            get { return Service.IsOnLine; }
        }

        public bool bIsConnectedToInternet
        {
            get { return Service.IsConnectedToInternet; }
        }

        #endregion

        #region Private
        /// <summary>
        /// Overload that passes no form to the worker below.
        /// </summary>
        bool Replicate()
        {
            return Replicate(null);
        }

        /// <summary>
        /// Runs the replication steps in a fixed order, each guarded by the running bStatus: server
        /// time, version, the system-table and license block, the local store probe, and the online
        /// CReplicator pass. It returns false when a guarded step fails or any exception is thrown.
        /// </summary>
        bool Replicate(MidaLia.Form1 Main)
        {
            // Placeholder server time that stays in place when both Service.Now calls fail.
            DateTime dtServer = Convert.ToDateTime("01/01/01");
            // Name of the step now in progress; each stage assigns it before it starts.
            string sCmd = "";
            try
            {
                if (File.Exists("C:\\DebugFlag.txt"))
                {
                }
            }
            catch { }

            string sLastRepl;
            bool bStatus = true;
            // Asks the service for its time and retries once. If the second try also fails,
            // bStatus stays false: every later guarded step is skipped, though the local store
            // probe still runs.
            bStatus = Service.Now(ref dtServer);

            if (!bStatus)
            {
                bStatus = Service.Now(ref dtServer);
            }
            if (bStatus == true)
            {
                try
                {
                    // Saving the server time is best effort; a failure here does not change the
                    // result.
                    _Settings.SetLastServerTime(_Settings.Token, dtServer);
                }
                catch { }
            }

            // Passes the current mode to the service before any other call goes out.
            Service.AppMode = _Settings.eAppMode;

            try
            {
                sCmd = "Set Version";
                // The client version is sent only when the server answered and the system tables
                // were asked for.
                if (bStatus == true & _bWithSysTbls == true)
                {
                    Service.SetVer(_Settings.Token.iVer);
                }
                if (bStatus == true)
                {
                    // Entered when the system tables were requested or the settings report a new
                    // version. With only bNewVer set, the system-table copy is skipped, but the
                    // XSL clearing and the license refresh still run.
                    if ((_bWithSysTbls == true) | _Settings.bNewVer)
                    {
                        sCmd = "_bWithSysTbls";
                        m_cdtTmp.SetDate(_dtLastSysTblsRepl);
                        // Builds "date HH:mm": sDate plus the first five characters of TimeOfDay.
                        // For example, a TimeOfDay of 14:05:30 gives "14:05".
                        sLastRepl = m_cdtTmp.sDate + " " + _dtLastSysTblsRepl.TimeOfDay.ToString().Substring(0, 5);
                        if (_bWithSysTbls == true)
                            bStatus = CDoRepl.ReplSysTblsOnDiferentThread(_Settings.Token);

                        if (bStatus == true)
                        {
                            // Done only on a new version or the first run. The steps that follow
                            // go ahead whatever ClearXsls returns, because bStatus is set back to
                            // true right after it.
                            if ((_Settings.bNewVer == true) | _Settings.bFirstRun)
                            {
                                sCmd = "CSpecialAgent.TranslateXslCssFiles";
                                // LogDebugStart and LogDebugEnd bracket the step in the debug log.
                                _Settings.LogDebugStart(sCmd);
                                bStatus = CSpecialAgent.ClearXsls(_Settings, _mdb);
                                bStatus = true;
                                _Settings.LogDebugEnd();
                            }
                        }
                        if (bStatus == true)
                        {
                            // Refreshes the license date, the mode and the license type in the
                            // settings and saves them to file; a false result here stops the steps
                            // below.
                            bStatus = RenewDtLicense(sLastRepl, _Settings.Token.iVer);
                        }
                        if ((bStatus == true) & (_bWithSysTbls == true))
                        {
                            // Only after a successful run with the system tables: this method
                            // moves the system-table timestamp to the server time in the field.
                            _dtLastSysTblsRepl = dtServer;
                            // The reminder time is the date part of dt.Now(), written out as a
                            // short date, with the time fixed at 08:00 and parsed back.
                            DateTime dtSysTblReplReminder  = Convert.ToDateTime(dt.Now().ToShortDateString() +" 08:00");
                            _mdb.SetParam("dtLastSysTblReplReminder", dtSysTblReplReminder);
                        }
                    } // if _bWithSysTbls == true
                }

                sCmd = "m_cdtTmp.SetDate(_dtLastRepl);";
                m_cdtTmp.SetDate(_dtLastRepl);
                // The general timestamp is formatted the same way as the system-table one above.
                sLastRepl = m_cdtTmp.sDate + " " + _dtLastRepl.TimeOfDay.ToString().Substring(0, 5);

                #region Check Data To db

                // Check Data To db
                try
                {
                    // Writing a dummy param serves as a probe of the local store. A false result
                    // or an exception is only logged and does not change bStatus.
                    if (_mdb.SetParam("Dummy", "1") == false)
                    {
                        CLogger.LogErr(string.Format("***** Agent.Replicate: try reinstall ASP.NET)"));
                    }
                }
                catch (Exception ex)
                {
                    CLogger.LogErr("Check Data To db", ex);
                }

                #endregion

                // The full table replication runs only when the earlier steps succeeded and the
                // settings are in online mode; the replicator's own status then becomes the
                // result.
                if (bStatus == true && _Settings.eAppMode == AppMode.OnLine)
                {
                    CReplicator Replicator = new CReplicator(_Settings.Token);
                    Replicator.Replicate();
                    bStatus = Replicator.bStatus;

                }

            }
            catch (Exception ex)
            {
                // Any exception in the steps above is logged and ends the run with false.
                CLogger.LogErr("Replicate.2", ex);
                bStatus = false;
            }
            return bStatus;
        }

        /// <summary>
        /// Sends the version and refreshes the license data without replicating any tables. The
        /// result of Service.Now is overwritten by the license result, so only RenewDtLicense and
        /// any exception decide what is returned.
        /// </summary>
        public bool ReplicateLicenseOnly()
        {
            DateTime dtServer = Convert.ToDateTime("01/01/01");
            string sLastRepl;
            bool bStatus = true;

            bStatus = Service.Now(ref dtServer);

            Service.AppMode = _Settings.eAppMode;

            try
            {
                Service.SetVer(_Settings.Token.iVer);
                m_cdtTmp.SetDate(_dtLastSysTblsRepl);
                // Unlike Replicate, the time part here comes from ToLongTimeString, so its format
                // follows the current culture and includes seconds.
                sLastRepl = m_cdtTmp.sDate + " " + _dtLastSysTblsRepl.ToLongTimeString();


                bStatus = RenewDtLicense(sLastRepl, _Settings.Token.iVer);
            }
            catch (Exception ex)
            {
                bStatus = false;
                CLogger.LogErr("ReplicateLicenseOnly", ex);
            }
            return bStatus;
        }

        /// <summary>
        /// Applies every row of the first table in ds to the local store. The named query is split
        /// on "~" into three SQL texts: part 0 is run as an existence probe, part 2 when the probe
        /// finds the row, and part 1 when it does not. A template with fewer than three parts
        /// throws here, and ReplicateTable's catch turns that into false.
        /// </summary>
        private bool TblRepl(string sQueryName, DataSet ds)
        {
            DataTableReader dtr = ds.CreateDataReader();

            string sSQL = _mdb.SQLQuery(sQueryName);
            // For these four queries, @dtRepl is filled in once, before the row loop, so every row
            // of one call gets the same yyyy-MM-dd HH:mm:ss stamp.
            if (sQueryName == "InsUpdOrders" || sQueryName == "InsUpdReservations" || sQueryName == "InsUpdAdds" || sQueryName == "InsUpdInvoiceHeader")
                sSQL = sSQL.Replace("@dtRepl", dt.Now().ToString("yyyy-MM-dd HH:mm:ss"));
            string[] sParts = sSQL.Split(Convert.ToChar("~"));
            string sInsert, sInsUpd, sUpdate;
            int iColVal;
            short sColVal;
            string sString, sColName;
            bool bColVal;
            decimal mColVal;
            byte yColVal;
            DateTime dtVal;
            double dblColVal;

            sInsert = sParts[0]; sInsUpd = sParts[1]; sUpdate = sParts[2];


            bool bStatus = true;
            // Row failures do not stop the loop: each failing statement is logged, the remaining
            // rows are still applied, and the result is false if any row failed.
            while (dtr.Read())
            {
                _iCurrRow++;
                if (_bDisplayProcess)
                {
                    Frm.DisplaySimpleProgressMsg("", true);
                    Frm.Refresh();
                }

                // Fresh copies of the templates for each row, so that every row starts with all
                // placeholders unfilled.
                string sInsert_ = sInsert;
                string sInsUpd_ = sInsUpd;
                string sUpdate_ = sUpdate;

                // For each column, "@" + Caption is replaced by the cell's text. Replace matches
                // raw text: with columns iOrder and then iOrderId, replacing @iOrder also rewrites
                // the start of @iOrderId. Types not listed below leave their placeholder as it is,
                // and a null cell makes the typed getter throw, which ends the whole table in the
                // caller's catch.
                for (int iCol = 0; iCol < ds.Tables[0].Columns.Count; iCol++)
                {
                    sColName = ds.Tables[0].Columns[iCol].Caption;
                    switch (ds.Tables[0].Columns[iCol].DataType.Name)
                    {
                        case "Int32":
                            iColVal = dtr.GetInt32(iCol);
                            sInsert_ = sInsert_.Replace("@" + sColName, iColVal.ToString());
                            sInsUpd_ = sInsUpd_.Replace("@" + sColName, iColVal.ToString());
                            sUpdate_ = sUpdate_.Replace("@" + sColName, iColVal.ToString());
                            break;

                        case "Int16":
                            sColVal = dtr.GetInt16(iCol);
                            sInsert_ = sInsert_.Replace("@" + sColName, sColVal.ToString());
                            sInsUpd_ = sInsUpd_.Replace("@" + sColName, sColVal.ToString());
                            sUpdate_ = sUpdate_.Replace("@" + sColName, sColVal.ToString());
                            break;

                        case "Decimal":
                            mColVal = dtr.GetDecimal(iCol);
                            // Decimal and Double use the current culture's ToString, so 12.5 comes
                            // out as "12,5" under a comma-decimal culture.
                            sInsert_ = sInsert_.Replace("@" + sColName, mColVal.ToString());
                            sInsUpd_ = sInsUpd_.Replace("@" + sColName, mColVal.ToString());
                            sUpdate_ = sUpdate_.Replace("@" + sColName, mColVal.ToString());
                            break;

                        case "Double":
                            dblColVal = dtr.GetDouble(iCol);
                            sInsert_ = sInsert_.Replace("@" + sColName, dblColVal.ToString());
                            sInsUpd_ = sInsUpd_.Replace("@" + sColName, dblColVal.ToString());
                            sUpdate_ = sUpdate_.Replace("@" + sColName, dblColVal.ToString());
                            break;

                        case "String":
                            // replace all ' with ''
                            sString = dtr.GetString(iCol);
                            // Doubling single quotes keeps a value such as it's (written as it''s)
                            // inside a quoted SQL literal.
                            sString = sString.Replace("'", "''");
                            sInsert_ = sInsert_.Replace("@" + sColName, sString);
                            sInsUpd_ = sInsUpd_.Replace("@" + sColName, sString);
                            sUpdate_ = sUpdate_.Replace("@" + sColName, sString);
                            break;

                        case "Boolean":
                            bColVal = dtr.GetBoolean(iCol);
                            // Boolean.ToString writes True or False.
                            sInsert_ = sInsert_.Replace("@" + sColName, bColVal.ToString());
                            sInsUpd_ = sInsUpd_.Replace("@" + sColName, bColVal.ToString());
                            sUpdate_ = sUpdate_.Replace("@" + sColName, bColVal.ToString());
                            break;

                        case "Byte":
                            yColVal = dtr.GetByte(iCol);
                            sInsert_ = sInsert_.Replace("@" + sColName, yColVal.ToString());
                            sInsUpd_ = sInsUpd_.Replace("@" + sColName, yColVal.ToString());
                            sUpdate_ = sUpdate_.Replace("@" + sColName, yColVal.ToString());
                            break;

                        case "DateTime":
                            dtVal = dtr.GetDateTime(iCol);
                            // Dates use a fixed yyyy-MM-dd HH:mm:ss layout, so the text does not
                            // depend on the culture.
                            sInsert_ = sInsert_.Replace("@" + sColName, dtVal.ToString("yyyy-MM-dd HH:mm:ss"));
                            sInsUpd_ = sInsUpd_.Replace("@" + sColName, dtVal.ToString("yyyy-MM-dd HH:mm:ss"));
                            sUpdate_ = sUpdate_.Replace("@" + sColName, dtVal.ToString("yyyy-MM-dd HH:mm:ss"));
                            break;
                    }
                }
                // Part 0 of the template, with this row's values filled in, decides between the
                // update text and the insert text.
                if (Exists(sInsert_))
                {
                    // NUL characters are removed from the statement before it is executed.
                    sUpdate_ = sUpdate_.Replace("\0", "");
                    if (_mdb.ExecuteSQL(sUpdate_) == false) {
                        bStatus = false;
                        CLogger.LogErr(sUpdate_);
                    }
                }
                else
                {
                    sInsUpd_ = sInsUpd_.Replace("\0", "");
                    if (_mdb.ExecuteSQL(sInsUpd_) == false) {
                        bStatus = false;
                        CLogger.LogErr(sInsUpd_);
                    }
                }
            }

            if (bStatus == false)
                return false;

            return true;
        }

        /// <summary>
        /// Downloads the rows of sTblName changed since sdtStart and applies them with the query
        /// "InsUpd" + sTblName, so "Clients" uses "InsUpdClients". A null DataSet (the download
        /// failed or threw) gives false. A DataSet with other than exactly one table, or with zero
        /// rows, gives true and nothing is applied.
        /// </summary>
        private bool ReplicateTable(string sTblName, string sdtStart, int iClientVer)
        {
            bool bStatus = true;
            try
            {
                DataSet ds = null;
                try
                {
                    ds = Service.dstblRepl(sTblName, sdtStart, iClientVer);
                }
                catch (Exception ex)
                {
                    CLogger.LogErr("Replicate Table.ds = Service.dstblRepl - Failed!: " + sTblName, ex);
                }
                if (ds == null)
                    bStatus = false;
                else
                {
                    if (ds.Tables.Count == 1)
                    {
                        // Resets the progress counters for this table before TblRepl starts
                        // counting rows.
                        _iSumRows = ds.Tables[0].Rows.Count;
                        _iCurrRow = 0;
                        if (_bDisplayProcess)
                        {
                            Frm.DisplaySimpleProgressMsg("", true);
                            Frm.Refresh();
                        }
                        if (_iSumRows > 0)
                        {
                            bStatus = TblRepl("InsUpd" + sTblName, ds);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CLogger.LogErr("Replicate Table: " + sTblName, ex);
                bStatus = false;
            }
            return bStatus;
        }

        /// <summary>
        /// Same flow as ReplicateTable, but the rows are selected on the server by a range from the
        /// previous to the current client version instead of by a start date.
        /// </summary>
        private bool ReplicateTable_Params(string sTblName, int iPrevClientVer, int iClientVer)
        {
            bool bStatus = true;
            try
            {
                DataSet ds = null;
                try
                {
                    ds = Service.dstblRepl_Params(sTblName, iPrevClientVer, iClientVer);
                }
                catch (Exception ex)
                {
                    CLogger.LogErr("Replicate Table.ds = Service.ReplicateTable_Params - Failed!: " + sTblName, ex);
                }
                if (ds == null)
                    bStatus = false;
                else
                {
                    if (ds.Tables.Count == 1)
                    {
                        _iSumRows = ds.Tables[0].Rows.Count;
                        _iCurrRow = 0;
                        if (_bDisplayProcess)
                        {
                            Frm.DisplaySimpleProgressMsg("", true);
                        }
                        if (_iSumRows > 0)
                        {
                            bStatus = TblRepl("InsUpd" + sTblName, ds);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CLogger.LogErr("Replicate Table: " + sTblName, ex);
                bStatus = false;
            }
            return bStatus;
        }

        /// <summary>
        /// The dtLicense table is always requested from the baseline date, whatever sdtStart holds.
        /// From its first row the method sets the license date and the online or offline mode, then
        /// rebuilds the per-item license list and combines types. An empty first table leaves the
        /// settings unchanged and returns true; a null DataSet gives false, and any exception,
        /// including a missing table, is logged and gives false.
        /// </summary>
        private bool RenewDtLicense(string sdtStart, int iClientVer)
        {
            try
            {
                DataSet ds = null;
                bool bStatus = true;
                DateTime dt;
                bool bOnLine;
                int iLicenseType, I_LicenseType;
                ds = Service.dstblRepl("dtLicense", "01/01/2001", iClientVer);
                if (ds == null)
                    bStatus = false;
                else
                {
                    DataTable dataTable = ds.Tables[0];
                    if (0 < dataTable.Rows.Count)
                    {
                        DataRow tableRow = dataTable.Rows[0];
                        bOnLine = Convert.ToBoolean(tableRow["bClientOnLine"]);
                        dt = Convert.ToDateTime(tableRow["dtLicense"]);
                        I_LicenseType = Convert.ToInt32(tableRow["iLicense"]);
                        _Settings.dtLicense = dt;
                        // The token's mode follows the server's bClientOnLine flag.
                        _Settings.Token.eAppMode = bOnLine == true ? AppMode.OnLine : AppMode.OffLine;

                        // The list is replaced before ItemLicense is downloaded, so if that
                        // download fails the list stays empty when CalcLicenseType runs.
                        _Settings.aLicenseLst = new ArrayList();
                        ds = Service.dstblRepl("ItemLicense", "01/01/2001", iClientVer);
                        if (ds != null && ds.Tables.Count > 0)
                        {
                            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                            {
                                tableRow = ds.Tables[0].Rows[i];
                                CLicense lic = new CLicense();
                                iLicenseType = Convert.ToInt32(tableRow["iLicenseType"]);
                                // The server integer is cast straight to the enum, without any
                                // range check.
                                lic.eLicenseType = (eLicenseType_t)iLicenseType;
                                lic.dtLicense = Convert.ToDateTime(tableRow["dtLicense"]);
                                _Settings.aLicenseLst.Add(lic);
                            }
                        }
                        // Calc new iCurLic from all licenses

                        int iCurLic = _Settings.CalcLicenseType();

                        // Bitwise OR of the computed and the server license types, for example 2 |
                        // 4 = 6 and 3 | 1 = 3.
                        _Settings.Token.iLicenseType = iCurLic | I_LicenseType;

                        // Save New LicenseDate To File
                        _Settings.SerializeToFile();

                    }
                }
                return bStatus;
            }
            catch (Exception ex)
            {
                CLogger.LogErr("RenewDtLicense", ex);
                return false;
            }
        }

        /// <summary>
        /// Compares the server's row counts with local counts, table by table in a fixed order, and
        /// stops at the first mismatch. On failure sTblName names the table that failed, and on
        /// success it is set to empty. For example, iOrders 10 on the server against 9 locally logs
        /// Server:10 Local:9, returns false with sTblName "Orders", and skips the other tables. A
        /// server result with no rows counts as a match.
        /// </summary>
        private bool CheckDbIntegrity(string sdtStart, int iClientVer, ref string sTblName)
        {
            try
            {
                DataSet ds = null;
                bool bStatus = true;
                ds = Service.dstblRepl("CheckDbIntegrity", sdtStart, iClientVer);
                if (ds == null)
                    bStatus = false;
                else
                {
                    int iOrders, iReservations, iAdds, iClients,
                        iInvoiceHeader, iInvoiceLines, iInvoiceTender, iInvoiceJoin;
                    DataTable dtblCheckDbIntegrity = ds.Tables[0];
                    if (0 < dtblCheckDbIntegrity.Rows.Count)
                    {
                        DataRow tableRow = dtblCheckDbIntegrity.Rows[0];
                        iOrders = Convert.ToInt32(tableRow["iOrders"]);
                        iReservations = Convert.ToInt32(tableRow["iReservations"]);
                        iAdds = Convert.ToInt32(tableRow["iAdds"]);
                        iClients = Convert.ToInt32(tableRow["iClients"]);
                        iInvoiceHeader = Convert.ToInt32(tableRow["iInvoiceHeader"]);
                        iInvoiceLines = Convert.ToInt32(tableRow["iInvoiceLines"]);
                        iInvoiceTender = Convert.ToInt32(tableRow["iInvoiceTender"]);
                        iInvoiceJoin = Convert.ToInt32(tableRow["iInvoiceJoin"]);
                        int iCount;

                        // Template count for a table filtered by the token's item id; @tblName is
                        // replaced for each table.
                        string sSelect = "select count(iItemId) from @tblName where iItemId = " + _Settings.Token.iItemId.ToString();

                        #region Orders

                        if (bStatus == true)
                        {
                            sTblName = "Orders";
                            string sSQL = sSelect.Replace("@tblName", sTblName);
                            iCount = Convert.ToInt32(_mdb.ExecuteScaler(sSQL));
                            bStatus = iOrders == iCount;
                            if (bStatus == false)
                                CLogger.LogErr("CheckDbIntegrity.Orders: Server:" + iOrders.ToString() + " Local:" + iCount.ToString());
                        }
                        #endregion

                        #region Reservations

                        if (bStatus == true)
                        {
                            sTblName = "Reservations";
                            // For Reservations, only the rows flagged bOnLine are counted, to
                            // match the server's figure.
                            string sSQL = "select count(iItemId) from Reservations where bOnLine = true and iItemId = " + _Settings.Token.iItemId.ToString();
                            iCount = Convert.ToInt32(_mdb.ExecuteScaler(sSQL));
                            bStatus = iReservations == iCount;
                            if (bStatus == false)
                                CLogger.LogErr("CheckDbIntegrity.Reservations: Server:" + iReservations.ToString() + " Local:" + iCount.ToString());
                        }
                        #endregion

                        #region Adds

                        if (bStatus == true)
                        {
                            sTblName = "Adds";
                            // For Adds, likewise only the rows flagged bOnLine are counted.
                            string sSQL = "select count(iItemId) from Adds where bOnLine = true and iItemId = " + _Settings.Token.iItemId.ToString();
                            iCount = Convert.ToInt32(_mdb.ExecuteScaler(sSQL));
                            bStatus = iAdds == iCount;
                            if (bStatus == false)
                                CLogger.LogErr("CheckDbIntegrity.Adds: Server:" + iAdds.ToString() + " Local:" + iCount.ToString());
                        }
                        #endregion

                        #region Clients
                        if (bStatus == true)
                        {
                            sTblName = "Clients";
                            string sSQL = sSelect.Replace("@tblName", sTblName);
                            iCount = Convert.ToInt32(_mdb.ExecuteScaler(sSQL));
                            bStatus = iClients == iCount;
                            if (bStatus == false)
                                CLogger.LogErr("CheckDbIntegrity.Clients: Server:" + iClients.ToString() + " Local:" + iCount.ToString());
                        }
                        #endregion

                        #region InvoiceHeader

                        if (bStatus == true)
                        {
                            sTblName = "InvoiceHeader";
                            string sSQL = sSelect.Replace("@tblName", sTblName);
                            iCount = Convert.ToInt32(_mdb.ExecuteScaler(sSQL));
                            bStatus = iInvoiceHeader == iCount;
                            if (bStatus == false)
                                CLogger.LogErr("CheckDbIntegrity.InvoiceHeader: Server:" + iInvoiceHeader.ToString() + " Local:" + iCount.ToString());
                        }
                        #endregion

                        #region InvoiceLines

                        if (bStatus == true)
                        {
                            sTblName = "InvoiceLines";
                            // Lines are joined to their invoice header on iInvoiceInternalKey
                            // before the item filter is applied.
                            string sSQL = "select count(iItemId) from @tblName as T1 inner join InvoiceHeader as IH on T1.iInvoiceInternalKey = IH.iInvoiceInternalKey where iItemId = " + _Settings.Token.iItemId.ToString();
                            sSQL = sSQL.Replace("@tblName", "InvoiceLines");
                            iCount = Convert.ToInt32(_mdb.ExecuteScaler(sSQL));
                            bStatus = iInvoiceLines == iCount;
                            if (bStatus == false)
                                CLogger.LogErr("CheckDbIntegrity.InvoiceLines: Server:" + iInvoiceLines.ToString() + " Local:" + iCount.ToString());
                        }
                        #endregion

                        #region InvoiceTender

                        if (bStatus == true)
                        {
                            sTblName = "InvoiceTender";
                            // Tender rows use the same join to InvoiceHeader as the invoice lines.
                            string sSQL = "select count(iItemId) from @tblName as T1 inner join InvoiceHeader as IH on T1.iInvoiceInternalKey = IH.iInvoiceInternalKey where iItemId = " + _Settings.Token.iItemId.ToString();
                            sSQL = sSQL.Replace("@tblName", "InvoiceTender");
                            iCount = Convert.ToInt32(_mdb.ExecuteScaler(sSQL));
                            bStatus = iInvoiceTender == iCount;
                            if (bStatus == false)
                                CLogger.LogErr("CheckDbIntegrity.InvoiceTender: Server:" + iInvoiceTender.ToString() + " Local:" + iCount.ToString());
                        }
                        #endregion

                        #region InvoiceJoin

                        if (bStatus == true)
                        {
                            sTblName = "InvoiceJoin";
                            string sSQL = sSelect.Replace("@tblName", sTblName);
                            iCount = Convert.ToInt32(_mdb.ExecuteScaler(sSQL));
                            bStatus = iInvoiceJoin == iCount;
                            if (bStatus == false)
                                CLogger.LogErr("CheckDbIntegrity.InvoiceJoin: Server:" + iInvoiceJoin.ToString() + " Local:" + iCount.ToString());
                        }
                        #endregion

                    }
                }
                // An empty name tells the caller that every table matched.
                if (bStatus == true)
                    sTblName = "";
                return bStatus;

            }
            catch (Exception ex)
            {
                CLogger.LogErr("CheckDbIntegrity", ex);
                return false;
            }
        }

        /// <summary>
        /// Runs sSQL as a scalar probe. "1" means true and "0" means false, any other non-null
        /// value (such as a count of 5 or an id) means true, and null or an exception means false.
        /// </summary>
        private bool Exists(string sSQL)
        {
            try
            {
                string sResult;
                sResult = _mdb.ExecuteScaler(sSQL);
                if (sResult == "1")
                    return true;
                if (sResult == "0")
                    return false;
                if (sResult != null)
                    return true;     // Return true because the record Does Exists.
            }
            catch (Exception ex)
            {
                CLogger.LogErr("CAgent.Exists", ex);
            }
            return false;    //Return false because the record Does Not Exists.
        }

        /// <summary>
        /// Pushes local data to the service. It first runs the other-tables and invoice transfers,
        /// whose results do not affect bStatus, then sends the clients, then sends the orders
        /// through one of three branches, chosen by whether active offline reservations exist and
        /// whether any online reservations exist locally. When it succeeds it stores the item id
        /// under the "TransferOffLineToOnLine" param.
        /// </summary>
        public bool TransferOffLineToOnLine()
        {
            TransferOffLineToOnLine_OtherTables();
            TransferOffLineToOnLine_Invoices();
            _mdb.FutureLocalReservationsCount(dt.Now().AddMonths(-120));

            int iOnLineOrderId = 0;
            int iOffLineOrderId = 0;
            int iNewOrderId = 0;
            int iRows = 0;

            bool bStatus = true;
            // Two reservation objects: OnLineRes creates the orders on the service, and OffLineRes
            // is reused to load each local order.
            CReservation OnLineRes = new COnLineReservation(_Settings.Token.iItemId, _Settings.Token, _mdb);
            CReservation OffLineRes = new COffLineReservation(_Settings.Token.iItemId, _Settings.Token, _mdb);
            EZdb.CClient Client = new EZdb.CClient(_mdb);
            // The payment coordination setting is on only when the stored param is exactly "1".
            bool bCoordinatePayments = (_mdb.GetParam(_Settings.Token.iItemId, "MnthlyPay_CoordinatePayments") == "1");

            // LogErr is also used here to trace progress, not only errors.
            CLogger.LogErr("TransferOffLineToOnLine");

            try
            {
                
                // The progress text is chosen by the token language, Hebrew or English.
                Frm.DisplaySimpleProgressMsg((_Settings.Token.eLang == eLang_t.Heb) ? "מוריד עדכונים לתוכנה. אנא המתן..." : "Update Software, Please wait…", false);

                // ++++++++++++ clients ++++++++++++ ;
                int iLoopCounter;
                iLoopCounter = 0;

                iRows = Convert.ToInt32(_mdb.ExecuteScaler("SELECT count(iClientId) FROM Clients WHERE iItemId = " + _Settings.Token.iItemId.ToString()));
                string sMinClientId = _mdb.ExecuteScaler("SELECT MIN(iClientId) FROM Clients WHERE iItemId = " + _Settings.Token.iItemId.ToString());
                // The walk starts at the smallest local client id; when the query yields no value
                // it starts at 0 and the loop below does not run.
                iOffLineOrderId = (sMinClientId == "") ? 0 : Convert.ToInt32(sMinClientId);

                // Walks the ids in ascending order, each step asking for the smallest id above the
                // current one: ids 3, 7, 12 go 3 → 7 → 12, and then no value, which gives 0 and
                // ends the loop. The first failure stops the walk.
                while ((0 < iOffLineOrderId) && bStatus == true)
                {
                    iLoopCounter = iLoopCounter + 1;
                    Frm.DisplaySimpleProgressMsg("", true);

                    // Loads the client into the shared Client object, which is overwritten on each
                    // pass.
                    bStatus = CMakeRes.FillClientDetails(_DBInterface, _Settings.Token.iItemId, iOffLineOrderId, ref Client);
                    if (bStatus == true)
                    {
                        // The service returns an int, and any positive value counts as success.
                        bStatus = (0 < Service.InsUpdClientDetails(Client.iItemId, Client));
                    }
                    if (bStatus == true)
                    {
                        string sNextClientId;
                        sNextClientId = _mdb.ExecuteScaler("SELECT MIN(iClientId) FROM Clients WHERE iClientId > " + iOffLineOrderId.ToString() + " AND iItemId = " + _Settings.Token.iItemId.ToString());
                        if (sNextClientId == "")
                        {
                            iOffLineOrderId = 0;
                        }
                        else
                        {
                            iOffLineOrderId = Convert.ToInt32(sNextClientId);
                        }
                    }
                }

                // On failure, the log names the id of the last client loaded.
                if (bStatus == false)
                    CLogger.LogErr("Transfer Of Clients Failed, ClientId: " + Client.iClientId.ToString());

                string sSQL;
                // ++++++++++++ Orders ++++++++++++ ;
                if (bStatus == true)
                {
                    Frm.DisplaySimpleProgressMsg("", true);

                    // Finds the smallest order id among active (iLineStatus 1), offline,
                    // line-type-0 reservations of this item whose dtEnd is later than 120 months
                    // before dt.Now().
                    sSQL = "SELECT MIN(iOrderId) FROM Reservations where iLineType = 0 and bOnline = 0 and dtEnd > '@dtDate' and iItemId = @iItemId and iLineStatus = 1";
                    sSQL = sSQL.Replace("@iItemId", _Settings.Token.iItemId.ToString());
                    sSQL = sSQL.Replace("@dtDate", dt.Now().AddMonths(-120).ToString("yyyy-MM-dd"));

                    try
                    {
                        // A result that cannot be converted counts as 0, which sends control to
                        // the branch that only resets the server's order id.
                        iOffLineOrderId = Convert.ToInt32(_mdb.ExecuteScaler(sSQL));
                    }
                    catch { iOffLineOrderId = 0; }

                    string sOnLineCountSql;

                    if (iOffLineOrderId > 0)
                    {
                        // test if there are any online reservations
                        string OnLineHaveInserted;
                        sOnLineCountSql = "SELECT count(iLineId) FROM Reservations WHERE iLineType = 0 and iItemId = " + _Settings.Token.iItemId.ToString() + " AND bOnline = true";
                        OnLineHaveInserted = _mdb.ExecuteScaler(sOnLineCountSql);
                        // Branch used when no local reservation is flagged online yet.
                        if (Convert.ToInt32(OnLineHaveInserted) == 0)
                        {
                            // Takes every line-type-0 order of the item with an id at or above the
                            // first offline one, in id order.
                            sSQL = "SELECT iLineType, iOrderId, iStatus from Orders where iItemId = @iItemId and iLineType = 0 AND iOrderId >= @iOrderId ORDER BY iOrderId";
                            sSQL = sSQL.Replace("@iItemId", _Settings.Token.iItemId.ToString());
                            sSQL = sSQL.Replace("@iOrderId", iOffLineOrderId.ToString());
                            DataSet ds = _mdb.ds(sSQL);
                            if (ds.Tables.Count > 0)
                            {
                                for (int i = 0; ((i <= (ds.Tables[0].Rows.Count - 1)) && (bStatus == true)); i++)
                                {
                                    DataRow tableRow = ds.Tables[0].Rows[i];
                                    iOffLineOrderId = Convert.ToInt32(tableRow["iOrderId"]);
                                    int iOrderStatus = Convert.ToInt32(tableRow["iStatus"]);
                                    CLogger.LogErr("Transfer Order:" + iOffLineOrderId.ToString() + " iStatus:" + iOrderStatus.ToString());

                                    if (i == 0)
                                    {
                                        // Only on the first order, the service is given that
                                        // order's id; any return value of zero or more counts as
                                        // success.
                                        bStatus = (Service.Init_iOrderId(_Settings.Token.iItemId, iOffLineOrderId) >= 0);
                                        if (bStatus == false)
                                            CLogger.LogErr("Faild Init_iOrderId " + iOffLineOrderId.ToString());
                                    }

                                    Frm.DisplaySimpleProgressMsg("", true);

                                    if (bStatus == true)
                                    {
                                        // Loads the local order into OffLineRes and gets
                                        // iNewOrderId back.
                                        bStatus = CMakeRes.FillReservation(_Settings.Token, _mdb, _Settings.Token.iItemId, iOffLineOrderId, eOrderLineType_t.Reservation, ref OffLineRes, ref iNewOrderId);
                                        // Clears the order id and every line id (sub-items, their
                                        // adds, and order-level adds) on the reused OffLineRes
                                        // before the online reservation is made.
                                        OffLineRes.iOrderId = 0;
                                        for (int Subitem = 0; Subitem < OffLineRes.lstSubItems.Count; Subitem++)
                                        {
                                            OffLineRes.lstSubItems[Subitem].iLineId = 0;
                                            for (int Add = 0; Add < OffLineRes.lstSubItems[Subitem].lstAdds.Count; Add++)
                                            {
                                                OffLineRes.lstSubItems[Subitem].lstAdds[Add].iLineId = 0;
                                            }
                                        }

                                        for (int Add = 0; Add < OffLineRes.lstAdds.Count; Add++)
                                        {
                                            OffLineRes.lstAdds[Add].iLineId = 0;
                                        }

                                        if (bStatus == false)
                                            CLogger.LogErr("Faild FillReservation " + iOffLineOrderId.ToString());

                                        if (bStatus == true)
                                        {
                                            // Creates the online order; a positive returned id
                                            // counts as success.
                                            iOnLineOrderId = OnLineRes.MakeReservation(iNewOrderId, OffLineRes.sRemark, false, bCoordinatePayments).iOrderId;
                                            bStatus = iOnLineOrderId > 0;
                                            if (bStatus == false)
                                                CLogger.LogErr("iOnLineOrderId:" + iOnLineOrderId.ToString());


                                            if (bStatus == true)
                                            {

                                                if (bStatus == true)
                                                {
                                                    // Sets iLineStatus to 0 rather than deleting the
                                                    // rows, which also takes the order out of the
                                                    // active-offline query at the top of this section on
                                                    // any later run.
                                                    bStatus = _mdb.ExecuteSQL("UPDATE Reservations SET iLineStatus = 0 WHERE iLineType = 0 and bOnLine = 0 AND iOrderId = " + iOffLineOrderId.ToString());
                                                    if (bStatus == false)
                                                        CLogger.LogErr("Failed DELETE from Reservations:" + iOffLineOrderId.ToString());
                                                }

                                                if (bStatus == true)
                                                {
                                                    bStatus = _mdb.ExecuteSQL("UPDATE Adds SET iLineStatus = 0 WHERE iLineType = 0 and bOnLine = 0 AND iOrderId = " + iOffLineOrderId.ToString());
                                                    if (bStatus == false)
                                                        CLogger.LogErr("Failed DELETE from Adds:" + iOffLineOrderId.ToString());
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Branch used when some reservations are already online: it takes the
                            // distinct ids of active offline orders. The date here goes through
                            // ToShortDateString, which follows the culture, while the query above
                            // used yyyy-MM-dd.
                            sSQL = "select distinct(iOrderId) from Reservations where iLineType = 0 and bOnline = 0 and iLineStatus = 1 and dtEnd > '@dtDate' and iItemId = @iItemId";
                            sSQL = sSQL.Replace("@iItemId", _Settings.Token.iItemId.ToString());
                            sSQL = sSQL.Replace("@dtDate", dt.Now().AddMonths(-120).ToShortDateString());

                            DataSet ds = _mdb.ds(sSQL);
                            if (ds.Tables.Count > 0)
                            {

                                #region Test Fix

                                try
                                {
                                    // Gives the service the local maximum order id plus one, for
                                    // example 41 when the largest is 40. An exception is swallowed
                                    // and leaves bStatus as it was.
                                    iOffLineOrderId = Convert.ToInt32(_mdb.ExecuteScaler("SELECT MAX(iOrderId) FROM Orders where iLineType = 0 and iItemId = " + _Settings.Token.iItemId.ToString()));
                                    bStatus = (Service.Init_iOrderId(_Settings.Token.iItemId, iOffLineOrderId + 1) >= 0);
                                    if (bStatus == false)
                                        CLogger.LogErr("Faild Init_iOrderId " + iOffLineOrderId.ToString());
                                }
                                catch { }

                                #endregion // Test Fix


                                for (int i = 0; ((i <= (ds.Tables[0].Rows.Count - 1)) && (bStatus == true)); i++)
                                {
                                    iOffLineOrderId = Convert.ToInt32(ds.Tables[0].Rows[i]["iOrderId"]);
                                    // Reads the order's status only for the trace line below.
                                    int iOrderStatus = Convert.ToInt32(_mdb.ExecuteScaler("SELECT iStatus FROM Orders WHERE iLineType = 0 and iOrderId = " + iOffLineOrderId.ToString()));
                                    CLogger.LogErr("FIX Transfer Order:" + iOffLineOrderId.ToString() + " iOrderStatus:" + iOrderStatus.ToString());

                                    Frm.DisplaySimpleProgressMsg("", true);

                                    if (bStatus == true)
                                    {
                                        bStatus = CMakeRes.FillReservation(_Settings.Token, _mdb, _Settings.Token.iItemId, iOffLineOrderId
                                            , eOrderLineType_t.Reservation, ref OffLineRes, ref iNewOrderId);
                                        OffLineRes.iOrderId = 0;
                                        for (int Subitem = 0; Subitem < OffLineRes.lstSubItems.Count; Subitem++)
                                        {
                                            OffLineRes.lstSubItems[Subitem].iLineId = 0;
                                            OffLineRes.lstSubItems[Subitem].iChangeLevel = 2; // added for new subitmes with amounts
                                            for (int Add = 0; Add < OffLineRes.lstSubItems[Subitem].lstAdds.Count; Add++)
                                            {
                                                OffLineRes.lstSubItems[Subitem].lstAdds[Add].iLineId = 0;
                                                OffLineRes.lstSubItems[Subitem].lstAdds[Add].iChangeLevel = 2; // added for new subitmes with amounts
                                            }
                                        }

                                        for (int Add = 0; Add < OffLineRes.lstAdds.Count; Add++)
                                        {
                                            OffLineRes.lstAdds[Add].iLineId = 0;
                                            OffLineRes.lstAdds[Add].iChangeLevel = 2; // added for new subitmes with amounts
                                        }

                                        if (bStatus == false)
                                            CLogger.LogErr("Faild FillReservation " + iOffLineOrderId.ToString());

                                        if (bStatus == true)
                                        {
                                            iOnLineOrderId = OnLineRes.MakeReservation(iNewOrderId, OffLineRes.sRemark, false, bCoordinatePayments).iOrderId;
                                            bStatus = iOnLineOrderId > 0;
                                            if (bStatus == false)
                                                CLogger.LogErr("iOnLineOrderId:" + iOnLineOrderId.ToString());

                                            if (bStatus == true)
                                            {
                                                if (bStatus == true)
                                                {
                                                    // After a successful online copy, the order and its
                                                    // reservations get iStatus 0 and the order's
                                                    // dtUpdate is set, and then the offline reservation
                                                    // and add lines are deactivated as in the first
                                                    // branch.
                                                    bStatus = _mdb.ExecuteSQL("UPDATE Orders SET iStatus = 0, dtUpdate = now WHERE iLineType = 0 and iOrderId = " + iOffLineOrderId.ToString());
                                                    if (bStatus == false)
                                                        CLogger.LogErr("UPDATE Orders SET iStatus = 0: " + iOffLineOrderId.ToString());
                                                }

                                                if (bStatus == true)
                                                {
                                                    bStatus = _mdb.ExecuteSQL("UPDATE Reservations SET iStatus = 0 WHERE iLineType = 0 and iOrderId = " + iOffLineOrderId.ToString());
                                                    if (bStatus == false)
                                                        CLogger.LogErr("UPDATE Reservations SET iStatus = 0: " + iOffLineOrderId.ToString());
                                                }

                                                if (bStatus == true)
                                                {
                                                    bStatus = _mdb.ExecuteSQL("UPDATE Reservations SET iLineStatus = 0 WHERE iLineType = 0 and bOnLine = false AND iOrderId = " + iOffLineOrderId.ToString());
                                                    if (bStatus == false)
                                                        CLogger.LogErr("Failed DELETE from Reservations:" + iOffLineOrderId.ToString());
                                                }

                                                if (bStatus == true)
                                                {
                                                    bStatus = _mdb.ExecuteSQL("UPDATE Adds SET iLineStatus = 0 WHERE iLineType = 0 and bOnLine = false AND iOrderId = " + iOffLineOrderId.ToString());
                                                    if (bStatus == false)
                                                        CLogger.LogErr("Failed DELETE from Adds:" + iOffLineOrderId.ToString());
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // No active offline reservations: only the service's order id is reset to
                        // the local maximum plus one, and its result becomes bStatus.
                        sSQL = "SELECT MAX(iOrderId) FROM Orders WHERE iLineType = 0 and iItemId = " + _Settings.Token.iItemId.ToString();
                        iOffLineOrderId = Convert.ToInt32(_mdb.ExecuteScaler(sSQL));
                        bStatus = (Service.Init_iOrderId(_Settings.Token.iItemId, iOffLineOrderId + 1) >= 0);
                    }

                } // if (bStatus == true)
                // Clears the progress message; this line is reached only when no exception was
                // thrown.
                Frm.DisplaySimpleProgressMsg("", false);

            }
            catch (Exception ex)
            {
                CLogger.LogErr("TransferOffLineToOnLine", ex);
                bStatus = false;
            }

            CLogger.LogErr("TransferOffLineToOnLine - " + (bStatus ? "SUCCESS" : "FAILED!!!"));

            // Stored only on success, with the item id as the value.
            if (bStatus == true)
                _mdb.SetParam("TransferOffLineToOnLine", _Settings.Token.iItemId.ToString());

            return bStatus;
        }

        public bool TransferOffLineToOnLine_OtherTables()
        {
            // ISO-style date text, so the default start date parses the same under every culture.
            return TransferOffLineToOnLine_OtherTables(Convert.ToDateTime("2000-01-01"));
        }

        public bool TransferOffLineToOnLine_OtherTables(DateTime dtDate)
        {
            // The whole transfer of the other tables is handed to CReplByLocal with the token, the
            // local store and the start date.
            return CReplByLocal.ReplByLocal_OtherTables(_Settings.Token, _mdb, dtDate);
        }

        public bool TransferOffLineToOnLine_Invoices()
        {

            bool bStatus = true;

            // Always returns true, so the call at the start of TransferOffLineToOnLine does
            // nothing to change its flow.
            return true;
        }

        public bool Spy(string sValue)
        {
            // Passes the value through to the service's Spy call and returns its result.
            return this.Service.Spy(sValue);
        }

        #endregion

        #region Chk Data Integrity

        /// <summary>
        /// Downloads a list of deletions and applies each row by entity type: 1 order, 2 client, 3
        /// notice, 4 extra price, 5 item price, 6 reservation line, 7 add line, 8 room name, 9
        /// expense. The result is that of the last statement executed. An empty or missing list
        /// gives true, but a list whose rows match no type, for example only type 10, gives false.
        /// </summary>
        private bool DeleteRows(string sTblName, string sdtStart, int iClientVer)
        {
            DataSet ds = null;
            DataRow dr;
            short iItemId, iEntityType;
            int iEntityId, iEntityId2 = 0;
            int iOrderId = 0, iClientId = 0, iNoticeId = 0;
            string s = "";
            bool bStatus = false;
            ds = Service.dstblRepl(sTblName, sdtStart, iClientVer);
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    if (_bDisplayProcess)
                    {
                        Frm.DisplaySimpleProgressMsg("", true);
                    }
                    dr = ds.Tables[0].Rows[i];
                    // The ids are reset for each row so that values from the previous row do not
                    // carry over.
                    iNoticeId = iClientId = iOrderId = 0;
                    iItemId = Convert.ToInt16(dr["iItemId"]);
                    iEntityType = Convert.ToInt16(dr["iEntityType"]);
                    iEntityId = Convert.ToInt32(dr["iEntityId"]);
                    try
                    {
                        // A missing or non-numeric iEntityId2 becomes 0; for orders this value is
                        // used as iLineType.
                        iEntityId2 = Convert.ToInt32(dr["iEntityId2"]);
                    }
                    catch
                    {
                        iEntityId2 = 0;
                    }
                    if (iEntityType == 1)
                        iOrderId = Convert.ToInt32(dr["iEntityId"]);
                    else if (iEntityType == 2)
                        iClientId = Convert.ToInt32(dr["iEntityId"]);
                    else if (iEntityType == 3)
                        iNoticeId = Convert.ToInt32(dr["iEntityId"]);
                    else if (iEntityType == 4)
                        iNoticeId = Convert.ToInt32(dr["iEntityId"]);

                    if (iEntityType == 1 && iOrderId > 0)
                    {
                        // The order header, its reservations and its adds are deleted for the
                        // given line type and item.
                        s = "DELETE * FROM Orders WHERE iLineType = " + iEntityId2.ToString() + " and iOrderId = " + iOrderId.ToString() + " AND iItemId = " + iItemId.ToString();
                        bStatus = _mdb.ExecuteSQL(s);
                        s = "DELETE * FROM Reservations WHERE iLineType = " + iEntityId2.ToString() + " and iOrderId = " + iOrderId.ToString() + " AND iItemId = " + iItemId.ToString();
                        bStatus = _mdb.ExecuteSQL(s);
                        s = "DELETE * FROM Adds WHERE iLineType = " + iEntityId2.ToString() + " and iOrderId = " + iOrderId.ToString() + " AND iItemId = " + iItemId.ToString();
                        bStatus = _mdb.ExecuteSQL(s);
                    }
                    else if (iEntityType == 2 && (iClientId > 0 | iClientId == -1))
                    {
                        s = "DELETE * FROM Clients WHERE iClientId = " + iClientId.ToString() + " AND iItemId = " + iItemId.ToString();
                        bStatus = _mdb.ExecuteSQL(s);

                        // The client's mail log is removed only when the row is for this
                        // installation's own item id.
                        if (_Settings.Token.iItemId == iItemId)
                        {
                            s = "DELETE FROM MailsLog where iClientId = " + iClientId.ToString();
                            bStatus = _mdb.ExecuteSQL(s);
                        }
                        continue;
                    }
                    else if (iEntityType == 3 && iNoticeId > 0)
                    {
                        s = "DELETE * FROM Notices WHERE iNoticeId = " + iNoticeId.ToString() + " AND iItemId = " + iItemId.ToString();
                        bStatus = _mdb.ExecuteSQL(s);
                    }
                    else if (iEntityType == 4 && iEntityId > 0)
                    {
                        // Extras, item prices and room names are deleted without any item id
                        // filter.
                        s = "DELETE * FROM ItemExtrasPriceList WHERE iExtraId = " + iEntityId.ToString();
                        bStatus = _mdb.ExecuteSQL(s);
                    }
                    else if (iEntityType == 5 && iEntityId > 0)
                    {
                        // Read again without a try, so a missing value throws out of the method
                        // instead of becoming 0.
                        iEntityId2 = Convert.ToInt32(dr["iEntityId2"]);
                        s = "DELETE * FROM ItemPrice WHERE iSubItemId = " + iEntityId.ToString() + " AND iPriceLevel = " + iEntityId2.ToString();
                        bStatus = _mdb.ExecuteSQL(s);
                    }
                    else if (iEntityType == 6 && iEntityId > 0)
                    {
                        // Types 6, 7 and 9 filter by the token's item id, not by the row's
                        // iItemId.
                        s = "DELETE * FROM Reservations WHERE iLineId = " + iEntityId.ToString() + " AND iItemId = " + _Settings.Token.iItemId.ToString();
                        bStatus = _mdb.ExecuteSQL(s);
                    }
                    else if (iEntityType == 7 && iEntityId > 0)
                    {
                        s = "DELETE * FROM Adds WHERE iLineId = " + iEntityId.ToString() + " AND iItemId = " + _Settings.Token.iItemId.ToString();
                        bStatus = _mdb.ExecuteSQL(s);
                    }
                    else if (iEntityType == 8 && iEntityId > 0 && iEntityId2 > 0)
                    {
                        s = "DELETE * FROM tblSIRoomsNames WHERE iSubItemId = " + iEntityId.ToString() + " AND iRoomId = " + iEntityId2.ToString();
                        bStatus = _mdb.ExecuteSQL(s);
                    }
                    else if (iEntityType == 9 && iEntityId > 0)
                    {
                        // Removes the expense line together with every line whose iParentLineId
                        // points to it.
                        s = "DELETE * FROM tblExpenses WHERE (iLineId = " + iEntityId.ToString() + " OR iParentLineId = " + iEntityId.ToString() + ") AND iItemId = " + _Settings.Token.iItemId.ToString();
                        bStatus = _mdb.ExecuteSQL(s);
                    }



                }
            }
            else
            {
                // Nothing to delete counts as success.
                bStatus = true;
            }

            return bStatus;
        }

        #endregion

    }
}
