/*
 * Loads invoice headers, lines, tenders, deposit lines and clients for one invoice item from the
 * database interface, and exposes them as filtered data views for concrete export formats that
 * implement the abstract fill and file methods. A caller creates the object, then calls one
 * StartParams overload to pick either a date range or an invoice-key range; a start date of
 * 2001-01-01 marks key-range mode. Each data set is loaded on first access and cached in a
 * double-underscore field. Loading the header set also loads lines and tenders so it can count
 * them per invoice, and it caches client details per client id for the clients table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RalteRia.Data.Types;
using EldeTro;
using TorteLin.External.Services.Hash;

namespace GalvaRix.HashExport
{
    public abstract class BCBookKeepingExport
    {
        #region  Params

        protected BCDBInterface _DBInterface;
        protected CItems _Items;
        protected short _iInvoiceItemId;
        protected CItem _InvoiceItem;
        /// <summary>
        /// Bounds of the invoice-key range used in key-range mode; the date-range StartParams sets
        /// both to 0.
        /// </summary>
        protected int _iLastHashExport_InvoiceInternalKey;
        protected int _iMax_InvoiceInternalKey;
        /// <summary>
        /// Deposit lines are read starting from the id after this one, up to the current maximum
        /// deposit id.
        /// </summary>
        protected int _iLastDepositExport_DepositId;

        /// <summary>
        /// ResultLines returns this same list instance, so callers see any rows added to it later.
        /// </summary>
        protected List<BCBookKeepingExport_MoveInLine> lstMoveInLines = new List<BCBookKeepingExport_MoveInLine>();

        /// <summary>
        /// Backing caches for the lazy data-set properties below; null means the set has not been
        /// loaded yet.
        /// </summary>
        protected DataSet __dsHeader;
        protected DataSet __dsLines;
        protected DataSet __dsTender;
        protected DataSet __dsDepositLines;
        protected DataSet __dsClients;
        /// <summary>
        /// Client cache keyed by client id, filled while header rows load so that each client is
        /// built once; _dsClients builds its table from it.
        /// </summary>
        protected Dictionary<int, CClientLight> _lstClients;

        /// <summary>
        /// Created on first need by either the lines getter or the deposit-lines getter, then
        /// shared by both.
        /// </summary>
        private CHash_InMemory_MetaData _InMemory_MetaData;
        /// <summary>
        /// Card reference number to deposit id; GetsCCDepositNo builds it once.
        /// </summary>
        private Dictionary<string, string> _dicCCDeposit;

        protected CBarcodesRepo _BarcodesRepo;
        protected CAccKupa _AccKupa;

        protected bool _bByLineId;

        /// <summary>
        /// 2001-01-01 is the no-date-range marker: the getters use value-date queries only when
        /// _dtStart is later than it.
        /// </summary>
        protected DateTime _dtStart = Convert.ToDateTime("2001-01-01");
        protected DateTime _dtEnd = Convert.ToDateTime("2001-01-01");

        protected DateTime _dtLastExport_End;

        /// <summary>
        /// Invoice internal key to its header row, used to add up line and tender counts; Add
        /// throws on a duplicate key.
        /// </summary>
        protected Dictionary<int, DataRow> _drHeader = new Dictionary<int, DataRow>();

        protected CBookKeepingExportParams _Params;

        #endregion Params

        #region NewConstructors

        /// <summary>
        /// Leaves every field unset; a StartParams overload must run before any data property is
        /// read, because those properties use _DBInterface and _Params.
        /// </summary>
        public BCBookKeepingExport()
        {
        }

        /// <summary>
        /// Date-range mode: a start later than 2001-01-01 makes the getters query by value date,
        /// and both key bounds are zeroed.
        /// </summary>
        public void StartParams(short a_iInvoiceItemId, DateTime a_dtStart, DateTime a_dtEnd, int a_iLastDepositExport_DepositId, BCDBInterface a_DBInterface, CBookKeepingExportParams a_Params)
        {
            _DBInterface = a_DBInterface;
            _Params = a_Params;
            _iInvoiceItemId = a_iInvoiceItemId;
            _InvoiceItem = new CItem(_DBInterface);
            _InvoiceItem.iItemId = _iInvoiceItemId;
            _Items = new CItems(_DBInterface, eLang_t.Heb);
            _dtStart = a_dtStart;
            _dtEnd = a_dtEnd;
            _iLastDepositExport_DepositId = a_iLastDepositExport_DepositId;

            _iLastHashExport_InvoiceInternalKey = _iMax_InvoiceInternalKey = 0;
        }

        /// <summary>
        /// Key-range mode: both dates are reset to the marker so the getters query by invoice
        /// internal key between the given bounds.
        /// </summary>
        public void StartParams(short a_iInvoiceItemId, int a_iLastHashExport_InvoiceInternalKey, int a_iMax_InvoiceInternalKey, int a_iLastDepositExport_DepositId, BCDBInterface a_DBInterface, CBookKeepingExportParams a_Params)
        {
            _DBInterface = a_DBInterface;
            _Params = a_Params;
            _iInvoiceItemId = a_iInvoiceItemId;
            _InvoiceItem = new CItem(_DBInterface);
            _InvoiceItem.iItemId = _iInvoiceItemId;
            _Items = new CItems(_DBInterface, eLang_t.Heb);
            _iLastHashExport_InvoiceInternalKey = a_iLastHashExport_InvoiceInternalKey;
            _iMax_InvoiceInternalKey = a_iMax_InvoiceInternalKey;
            _iLastDepositExport_DepositId = a_iLastDepositExport_DepositId;

            _dtStart = _dtEnd = Convert.ToDateTime("2001-01-01");
        }

        public List<BCBookKeepingExport_MoveInLine> ResultLines
        {
            get { return lstMoveInLines; }
        }

        #endregion NewConstructors

        #region Abstracts

        protected abstract bool FillLines(ref string sErrMsg);

        public abstract bool Fill(ref string sErrMsg);

        public abstract bool WriteToFile(string sDirPath);

        public abstract string[] FileLines();

        #endregion Abstracts

        #region Dataviews

        /// <summary>
        /// Each view getter reconfigures the table's shared DefaultView, so reading a property
        /// again resets RowFilter and Sort on any view already obtained from the same table.
        /// </summary>
        protected DataView _dvHeader
        {
            get
            {
                DataView dv = _dsHeader.Tables[0].DefaultView;
                // Keeps rows for the configured iHPIndex with a nonzero cAmount and a type below
                // 6; receipts (type 1) drop out only when bIgnoreReciepts is set.
                dv.RowFilter = "iInvoiceType < 6 and cAmount <> 0 and iHPIndex = " + _Params.iHPIndex.ToString();
                if (_Params.bIgnoreReciepts)
                {
                    dv.RowFilter += " and iInvoiceType <> 1";
                }
                dv.Sort = "iInvoiceInternalKey";
                return dv;
            }
        }

        protected DataView _dvLines
        {
            get
            {
                DataView dv = _dsLines.Tables[0].DefaultView;
                // The type-below-6 condition hides line rows that MultipleLinesReduction merged
                // and marked 99; rows whose IH_cAmount is zero are also dropped.
                dv.RowFilter = "iInvoiceType < 6 and IH_cAmount <> 0 and iHPIndex = " + _Params.iHPIndex.ToString();
                // Receipt-type lines are excluded here whatever bIgnoreReciepts says.
                dv.RowFilter += " and iInvoiceType <> 1";
                dv.Sort = "iInvoiceInternalKey";
                return dv;
            }
        }

        protected DataView _dvTender
        {
            get
            {
                DataView dv = _dsTender.Tables[0].DefaultView;
                // There is no amount condition here, so tenders appear even for rows the header
                // view drops for a zero cAmount.
                dv.RowFilter = "iInvoiceType < 6 and iHPIndex = " + _Params.iHPIndex.ToString();
                if (_Params.bIgnoreReciepts)
                {
                    dv.RowFilter += " and iInvoiceType <> 1";
                }
                dv.Sort = "iInvoiceInternalKey";
                return dv;
            }
        }

        public DataView dvClients
        {
            get
            {
                // Unfiltered; the first read builds the clients table, which in turn loads the
                // headers.
                return _dsClients.Tables[0].DefaultView;
            }
        }

        protected DataView _dvDepositsLines
        {
            get
            {
                return _dsDepositLines.Tables[0].DefaultView;
            }
        }

        #endregion Dataviews

        #region DataSets

        /// <summary>
        /// Loads the headers once, adds client name, hashed client id and line and tender counts to
        /// each row, and records each row by invoice key.
        /// </summary>
        protected DataSet _dsHeader
        {
            get
            {
                if (__dsHeader == null)
                {
                    DataSet _dsHeader;
                    // The marker date chooses between the value-date query and the key-range
                    // query.
                    if (_dtStart > Convert.ToDateTime("2001-01-01"))
                    {
                        _dsHeader = _DBInterface.dsInvoiceHeader_BydtValue(_iInvoiceItemId, _dtStart, _dtEnd, 0);
                    }
                    else
                    {
                        _dsHeader = _DBInterface.dsInvoiceHeader(_iInvoiceItemId, _iLastHashExport_InvoiceInternalKey, _iMax_InvoiceInternalKey, 0);
                    }
                    // Cached before the columns are added, so a failure in the loops below leaves
                    // a partly prepared set that later reads return as is.
                    __dsHeader = _dsHeader;
                    DataTable dt = _dsHeader.Tables[0];
                    dt.Columns.Add("sClientName", typeof(string));
                    dt.Columns.Add("sHashClientId", typeof(string));
                    dt.Columns.Add("iCount_ILines", typeof(int));
                    dt.Columns.Add("iCount_ITender", typeof(int));
                    if (_lstClients == null)
                    {
                        _lstClients = new Dictionary<int, CClientLight>();
                    }
                    int iClientId, iInvoiceInternalKey;
                    CClientLight lgtClient;
                    DataRow dr1;
                    foreach (DataRow dr in _dsHeader.Tables[0].Rows)
                    {
                        iClientId = Convert.ToInt32(dr["iClientId"]);
                        // Each client id is built once and reused for later invoices of the same
                        // client.
                        if (!_lstClients.ContainsKey(iClientId))
                        {
                            lgtClient = new CClientLight(_InvoiceItem.iParentItemId, _DBInterface);
                            lgtClient.iClientId = iClientId;
                            _lstClients.Add(iClientId, lgtClient);
                        }
                        lgtClient = _lstClients[iClientId];
                        dr["sClientName"] = lgtClient.sFullName;
                        dr["sHashClientId"] = lgtClient.sHashClientId;
                        dr["iCount_ILines"] = 0;
                        dr["iCount_ITender"] = 0;

                        iInvoiceInternalKey = Convert.ToInt32(dr["iInvoiceInternalKey"]);
                        // A duplicate iInvoiceInternalKey in the header set makes Add throw.
                        _drHeader.Add(iInvoiceInternalKey, dr);
                    }

                    // The local now holds the lines set, loading it if needed. Every line row is
                    // counted, including rows marked 99 by the reduction; for example, an invoice
                    // with three line rows ends with iCount_ILines 3. A line whose invoice key has
                    // no header row throws KeyNotFoundException.
                    _dsHeader = _dsLines;
                    foreach (DataRow dr in _dsHeader.Tables[0].Rows)
                    {
                        iInvoiceInternalKey = Convert.ToInt32(dr["iInvoiceInternalKey"]);
                        dr1 = _drHeader[iInvoiceInternalKey];
                        dr1["iCount_ILines"] = Convert.ToInt32(dr1["iCount_ILines"]) + 1;
                        _drHeader[iInvoiceInternalKey] = dr1;
                    }

                    // Tender rows are counted the same way into iCount_ITender.
                    _dsHeader = _dsTender;
                    foreach (DataRow dr in _dsHeader.Tables[0].Rows)
                    {
                        iInvoiceInternalKey = Convert.ToInt32(dr["iInvoiceInternalKey"]);
                        dr1 = _drHeader[iInvoiceInternalKey];
                        dr1["iCount_ITender"] = Convert.ToInt32(dr1["iCount_ITender"]) + 1;
                        _drHeader[iInvoiceInternalKey] = dr1;
                    }
                }
                return __dsHeader;
            }
        }

        /// <summary>
        /// Loads the lines once, resolves parent rooms for three bookkeeping targets, then either
        /// merges the lines or expands package lines.
        /// </summary>
        protected DataSet _dsLines
        {
            get
            {
                if (__dsLines == null)
                {
                    DataSet _dsLines;
                    if (_dtStart > Convert.ToDateTime("2001-01-01"))
                    {
                        _dsLines = _DBInterface.dsInvoiceHeaderLines_BydtValue(_iInvoiceItemId, _dtStart, _dtEnd, 0, 0);
                    }
                    else
                    {
                        _dsLines = _DBInterface.dsInvoiceHeaderLines(_iInvoiceItemId, _iLastHashExport_InvoiceInternalKey, _iMax_InvoiceInternalKey, 0, 0);
                    }
                    __dsLines = _dsLines;

                    // Only these three bookkeeping targets get the parent-room columns, with their
                    // values resolved.
                    if (_Params.eBookKeeperSoftware == eBookKeeperSoftware_t.Zoom ||
                        _Params.eBookKeeperSoftware == eBookKeeperSoftware_t.Hahsvshevet ||
                        _Params.eBookKeeperSoftware == eBookKeeperSoftware_t.Hahsvshevet_Dos
                        )
                    {
                        DataTable dt = _dsLines.Tables[0];
                        dt.Columns.Add("iParentRoom_SubItemId", typeof(int));
                        dt.Columns.Add("iParentRoom_RoomId", typeof(int));

                        // this._dsLines is the property; because __dsLines is already set, it
                        // returns the cached set rather than loading again.
                        _dsLines = this._dsLines;
                        foreach (DataRow drLine in _dsLines.Tables[0].Rows)
                        {
                            drLine["iParentRoom_SubItemId"] = 0;
                            drLine["iParentRoom_RoomId"] = 0;
                            if (Convert.ToInt32(drLine["iRefType"]) == (int)eRefType_t.AddsLine)
                            {
                                int iRefId = Convert.ToInt32(drLine["iRefId"]);
                                if (iRefId > 0)
                                {
                                    short iResItemId = Convert.ToInt16(drLine["iResItemId"]);

                                    DataSet ds = _DBInterface.dsAdds(iResItemId, iRefId);
                                    int iReservationLineId = 0;
                                    // A missing table or row leaves the id at 0, so the line keeps
                                    // 0 in both parent-room columns.
                                    try
                                    {
                                        iReservationLineId = Convert.ToInt32(ds.Tables[0].Rows[0]["iReservationLineId"]);
                                    }
                                    catch { }
                                    if (iReservationLineId > 0)
                                    {
                                        ds = _DBInterface.dsResLine(iResItemId, iReservationLineId);
                                        // Read failures are swallowed and leave the zeros; if only
                                        // the room read fails, the sub item is still set.
                                        try
                                        {
                                            drLine["iParentRoom_SubItemId"] = Convert.ToInt32(ds.Tables[0].Rows[0]["iSubItemId"]);
                                            drLine["iParentRoom_RoomId"] = Convert.ToInt32(ds.Tables[0].Rows[0]["iRoomId"]);
                                        }
                                        catch { }
                                    }
                                }
                            }
                        }
                    }

                    // The two branches are exclusive: either lines are merged per invoice,
                    // currency and VAT, or the metadata object expands package lines. The merge
                    // result is not checked here.
                    if (_Params.bHashOneInvLine)
                    {
                        MultipleLinesReduction(ref __dsLines);
                    }
                    else
                    {
                        if (_InMemory_MetaData == null)
                        {
                            _InMemory_MetaData = new CHash_InMemory_MetaData(_DBInterface, _InvoiceItem, _Items);
                        }
                        _InMemory_MetaData.FillUpPackageLines(ref __dsLines);
                    }
                }
                return __dsLines;
            }
        }

        /// <summary>
        /// Loads tender rows once, using the same mode choice as headers and lines.
        /// </summary>
        protected DataSet _dsTender
        {
            get
            {
                if (__dsTender == null)
                {
                    DataSet _dsTender;
                    if (_dtStart > Convert.ToDateTime("2001-01-01"))
                    {
                        _dsTender = _DBInterface.dsInvoiceHeaderTender_BydtValue(_iInvoiceItemId, _dtStart, _dtEnd);
                    }
                    else
                    {
                        _dsTender = _DBInterface.dsInvoiceHeaderTender(_iInvoiceItemId, _iLastHashExport_InvoiceInternalKey, _iMax_InvoiceInternalKey);
                    }
                    __dsTender = _dsTender;
                }
                return __dsTender;
            }
        }

        protected DataSet _dsDepositLines
        {
            get
            {
                if (__dsDepositLines == null)
                {
                    // With a last exported id of 10 and a maximum of 15, the query asks for
                    // deposits 11 through 15.
                    int iMaxDepositId = _DBInterface.dsDeposits_MaxDepositId(_iInvoiceItemId);
                    DataSet dsDepositsLines = _DBInterface.dsDepositsLines(_iInvoiceItemId, _iLastDepositExport_DepositId + 1, iMaxDepositId);
                    if (_InMemory_MetaData == null)
                    {
                        _InMemory_MetaData = new CHash_InMemory_MetaData(_DBInterface, _InvoiceItem, _Items);
                    }
                    __dsDepositLines = dsDepositsLines;

                    DataTable dt = __dsDepositLines.Tables[0];
                    // These columns are added empty so that FillUp_DepositDetails, which runs
                    // after them, can fill them in.
                    dt.Columns.Add("iTenderId", typeof(short));
                    dt.Columns.Add("iInvoiceInternalKey", typeof(int));
                    dt.Columns.Add("iCurrency", typeof(short));
                    dt.Columns.Add("cExchangeRate", typeof(decimal));
                    dt.Columns.Add("cLineAmount", typeof(decimal));
                    dt.Columns.Add("iInvoiceType", typeof(short));
                    dt.Columns.Add("iOrderId", typeof(int));
                    dt.Columns.Add("bClientNoVat", typeof(bool));
                    dt.Columns.Add("dtOrderCreated", typeof(DateTime));
                    dt.Columns.Add("iClientId", typeof(int));

                    _InMemory_MetaData.FillUp_DepositDetails(ref __dsDepositLines);
                }
                return __dsDepositLines;
            }
        }

        protected DataSet _dsClients
        {
            get
            {
                if (__dsClients == null)
                {
                    // Reading the header property first makes sure _lstClients holds every client
                    // of the loaded invoices; the local itself is not used.
                    DataSet _dsLines = this._dsHeader;
                    __dsClients = new DataSet();
                    DataTable dt = new DataTable();
                    __dsClients.Tables.Add(dt);
                    dt.Columns.Add("iClientId", typeof(int));
                    dt.Columns.Add("sHashClientId", typeof(string));
                    dt.Columns.Add("sFullName", typeof(string));
                    dt.Columns.Add("sTel1", typeof(string));
                    dt.Columns.Add("sID", typeof(string));
                    dt.Columns.Add("bNoVat", typeof(bool));

                    // One row per cached client. The table is built once, so clients cached later
                    // are not added.
                    foreach (CClientLight lgtClient in _lstClients.Values)
                    {
                        DataRow dr;
                        dr = dt.NewRow();
                        dr["iClientId"] = lgtClient.iClientId;
                        dr["sHashClientId"] = lgtClient.sHashClientId;
                        dr["sFullName"] = lgtClient.sFullName;
                        dr["sTel1"] = lgtClient.sTel1;
                        dr["sID"] = lgtClient.sID;
                        dr["bNoVat"] = lgtClient.bClientNoVat;
                        dt.Rows.Add(dr);
                    }
                }
                return __dsClients;
            }
        }

        #endregion DataSets

        /// <summary>
        /// Creates default params from the database when none were given. Returns false when either
        /// debit account is null, and true otherwise, even for empty strings.
        /// </summary>
        protected bool InitParams()
        {
            if (_Params == null)
            {
                _Params = new CBookKeepingExportParams(_DBInterface, _iInvoiceItemId);
            }

            if (_Params.sAccDebit1 == null ||
                _Params.sAccDebit2 == null
                )
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Merges line rows that share invoice key, currency and VAT into the first such row by
        /// adding up discount, line amount, quantity, amount and no-VAT amount, then marks each
        /// later row with type 99 so that the line view hides it. For example, two rows of invoice
        /// 100 in currency 1 at VAT 17, with cLineAmount 50 and 30, leave the first row at 80 and
        /// the second typed 99. A conversion error stops the loop and returns false, and merges
        /// already made stay.
        /// </summary>
        private bool MultipleLinesReduction(ref DataSet ds)
        {
            bool bRet = true;
            int iInvoiceInternalKey;
            short iCurrency;
            decimal cVat;
            string sKey;
            Dictionary<string, DataRow> dr = new Dictionary<string, DataRow>();

            try
            {
                foreach (DataRow drLine in ds.Tables[0].Rows)
                {
                    iInvoiceInternalKey = Convert.ToInt32(drLine["iInvoiceInternalKey"]);
                    iCurrency = Convert.ToInt16(drLine["iCurrency"]);
                    cVat = Convert.ToDecimal(drLine["cVat"]);
                    sKey = $"{iInvoiceInternalKey}~{iCurrency}~{cVat}";
                    if (!dr.ContainsKey(sKey))
                    {
                        dr.Add(sKey, drLine);
                    }
                    else
                    {
                        dr[sKey]["IL_cDiscount"] = Convert.ToDecimal(dr[sKey]["IL_cDiscount"]) + Convert.ToDecimal(drLine["IL_cDiscount"]);
                        dr[sKey]["cLineAmount"] = Convert.ToDecimal(dr[sKey]["cLineAmount"]) + Convert.ToDecimal(drLine["cLineAmount"]);
                        dr[sKey]["iQty"] = Convert.ToInt32(dr[sKey]["iQty"]) + Convert.ToInt32(drLine["iQty"]);
                        dr[sKey]["IL_cAmount"] = Convert.ToDecimal(dr[sKey]["IL_cAmount"]) + Convert.ToDecimal(drLine["IL_cAmount"]);
                        dr[sKey]["cLineAmount_NoVat"] = Convert.ToDecimal(dr[sKey]["cLineAmount_NoVat"]) + Convert.ToDecimal(drLine["cLineAmount_NoVat"]);
                        drLine["iInvoiceType"] = 99;
                    }
                }
            }
            catch
            {
                bRet = false;
            }
            return bRet;
        }

        /// <summary>
        /// Returns the card processor's deposit id for a transaction reference number, or an empty
        /// string when the reference is null, empty or unknown. The first call builds the whole
        /// lookup from a single transactions request; later calls only read it, even if that
        /// request failed or was skipped.
        /// </summary>
        protected String GetsCCDepositNo(string sZCreditRefNo)
        {
            string sRet = "";
            if (_dicCCDeposit == null)
            {
                _dicCCDeposit = new Dictionary<string, string>();
                string sZCredit_TermId = _DBInterface.GetParam(_iInvoiceItemId, "sEZCredit_TermId");
                string sZCredit_Pwd = _DBInterface.GetParam(_iInvoiceItemId, "sEZCredit_TermPwd");
                DateTime dtStart = Convert.ToDateTime("2001-01-01");
                DateTime dtEnd = Convert.ToDateTime("2001-01-01");
                // In key-range mode, the period starts on the creation day of the first header
                // returned for the keys from the last exported key to the next one, and ends
                // today. If that lookup throws, the marker date stays and no request is sent.
                if (_dtStart == Convert.ToDateTime("2001-01-01"))
                {
                    try
                    {
                        dtStart = Convert.ToDateTime(_DBInterface.dsInvoiceHeader(_iInvoiceItemId, _iLastHashExport_InvoiceInternalKey, _iLastHashExport_InvoiceInternalKey + 1, 0).Tables[0].Rows[0]["dtCreated"]).Date;
                        dtEnd = System.DateTime.Today;
                    }
                    catch
                    { }
                }
                else
                {
                    //from _dtStart : _dtEnd
                    dtStart = _dtStart;
                    dtEnd = _dtEnd;
                }
                // A request is sent only when the start is within the last six months and later
                // than the marker.
                if (dtStart >
                        DateTime.Today.AddMonths(-6) &&
                    dtStart > Convert.ToDateTime("2001-01-01")
                    )
                {
                    GalvaRix.CreditCard.CreditCard cc = new GalvaRix.CreditCard.CreditCard();
                    // Dates are sent as yyyy-MM-dd HH:mm:ss text, with credentials read from the
                    // invoice item's parameters.
                    ZCreditTransactionsResponse response = cc.RequestTransactions(new ZCreditTransactionsRequest()
                    {
                        TerminalNumber = sZCredit_TermId,
                        Password = sZCredit_Pwd,
                        FromDate = dtStart.ToString("yyyy-MM-dd HH:mm:ss"),
                        ToDate = dtEnd.ToString("yyyy-MM-dd HH:mm:ss"),
                        SearchType = null,
                        IncludeJ5 = false
                    }, new TimeSpan(0, 0, 20));
                    if (!response.HasError)
                    {
                        foreach (ZCreditTransaction trn in response.Transactions)
                        {
                            if (!trn.HasError)
                            {
                                // The indexer lets a repeated reference number keep the last
                                // deposit id instead of throwing; transactions with errors are
                                // skipped.
                                _dicCCDeposit[trn.ReferenceNumber] = trn.DepositID;
                            }
                        }
                    }
                }
            }
            // A null or empty reference skips the lookup and returns the empty string.
            if (!string.IsNullOrEmpty(sZCreditRefNo))
            {
                if (_dicCCDeposit.ContainsKey(sZCreditRefNo))
                {
                    sRet = _dicCCDeposit[sZCreditRefNo];
                }
            }
            return sRet;
        }
    }
}
