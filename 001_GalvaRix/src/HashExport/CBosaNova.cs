/*
 * Turns the invoice headers, goods rows and tender rows held in the base class views _dvHeader,
 * _dvLines and _dvTender into CBosaNova_MoveInLine records, then renders them as text or appends
 * them to a file. Fill sets up the income-account repository and the cash-account lookup, loads
 * parameters through InitParams and then runs FillLines. FileLines and WriteToFile only read
 * lstBosaNovaLines, which nothing here ever clears, so a second Fill on the same instance adds
 * more records. For each invoice, FillLines writes a credit per goods row and a debit per tender,
 * plus one balancing line for each group.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using EldeTro;

namespace GalvaRix.HashExport
{
    /// <summary>
    /// Export format built on BCBookKeepingExport, which supplies the database interface, the data
    /// views, _Params and the overridable Fill, FileLines, WriteToFile and FillLines hooks.
    /// </summary>
    public class CBosaNova : GalvaRix.HashExport.BCBookKeepingExport
    {
        #region Hash Filling
        /// <summary>
        /// FillLines calls GetIncomeAcc and GetAccKupa, so both lookups must exist before it runs.
        /// _BarcodesRepo is rebuilt on every call, while an existing _AccKupa is kept. Any
        /// exception returns false without a message, and sErrMsg is only set by FillLines.
        /// </summary>
        public override bool Fill(ref string sErrMsg)
        {
            bool _bRes = true;
            try
            {
                _BarcodesRepo = new CBarcodesRepo(_DBInterface, _Items, 0, _iInvoiceItemId);
                if (this._AccKupa == null)
                    this._AccKupa = new CAccKupa(base._DBInterface);
                // InitParams as shown always returns true, so FillLines is skipped only if
                // InitParams throws, and that ends in the catch.
                _bRes = InitParams();
                if (_bRes)
                    _bRes = FillLines(ref sErrMsg);
            }
            catch (Exception)
            { _bRes = false; }
            return _bRes;
        }

        /// <summary>
        /// Gives one string per record, in the order FillLines added them, each produced by
        /// CBosaNova_MoveInLine.ToString. The array is empty when nothing has been filled.
        /// </summary>
        public override string[] FileLines()
        {
            ArrayList _lst = new ArrayList();
            for (int i = 0; i < lstBosaNovaLines.Count; i++)
            {
                CBosaNova_MoveInLine _line = lstBosaNovaLines[i];
                _lst.Add(_line.ToString());
            }
            return (string[])_lst.ToArray(typeof(string));
        }

        /// <summary>
        /// The output directory falls back to C:\Hash if the given one cannot be created. Lines are
        /// appended to LRec256.txt, not overwritten. Write errors are swallowed and return
        /// false.
        /// </summary>
        public override bool WriteToFile(string sDirPath)
        {
            bool _bRes = true;
            CBosaNova_MoveInLine _line = null;
            // Errors from creating the directory are swallowed, and the Directory.Exists check
            // that follows decides whether to fall back.
            if (!Directory.Exists(sDirPath))
            {
                try
                {
                    Directory.CreateDirectory(sDirPath);
                }
                catch
                {
                    ;
                }
            }
            if (!Directory.Exists(sDirPath))
                sDirPath = @"C:\Hash";
            // If even the fallback cannot be created, the StreamWriter below throws and the method
            // returns false.
            if (!Directory.Exists(sDirPath))
            {
                try
                {
                    Directory.CreateDirectory(sDirPath);
                }
                catch
                {
                    ;
                }
            }
            string s = sDirPath + "\\LRec256.txt";
            try
            {
                // The encoding name comes from _Params.sEncoding, and the second argument true
                // opens the file for appending.
                using (StreamWriter file = new StreamWriter(s, true, Encoding.GetEncoding(_Params.sEncoding)))
                {
                    // _bRes is not changed inside this loop, so every record is written unless
                    // WriteLine throws.
                    for (int i = 0; (_bRes && i < lstBosaNovaLines.Count); i++)
                    {
                        _line = lstBosaNovaLines[i];
                        file.WriteLine(_line.ToString());
                    }
                    file.Flush();
                    file.Close();
                }
            }
            catch (Exception)
            {
                _bRes = false;
            }

            return _bRes;
        }

        /// <summary>
        /// Processes invoices in view order and tracks _iLineIndex across all of them, so line
        /// numbers keep rising from one invoice to the next. Per invoice, it writes goods lines,
        /// then a client debit that closes them, then tender lines, then a client credit that
        /// closes those. Only a missing cash account sets _bRes to false, and that stops both the
        /// tender loop and the invoice loop.
        /// </summary>
        protected override bool FillLines(ref string sErrMsg)
        {
            bool          _bRes = true;
            bool          _bCredit;
            bool          _bVatClientAccount;
            bool          _bCurrencyCustomerAccount;
            DataRowView   _dwHeader;
            DataRowView   _dwLine;
            DataRowView   _dwTender;
            int           _iLinesCount;
            int           _iTenderCount;
            string        _sClientTenderAccount;

            int           _iLineIndex;
            bool          _bDirectInternal;
            decimal       _decimal;
            ArrayList     _lstGoods = new ArrayList();
            ArrayList     _lstTender = new ArrayList();
            int _sc;
            bool          _bMixCurrencies;
            bool          _bMixCurrencies_Tender;
            string        _sCurrentFileKey;
            CBosaNova_MoveInLine _line;
            // Nothing in this method assigns _lineEOL, so every reconciliation term taken from it
            // below evaluates to 0.
            CBosaNova_MoveInLine _lineEOL = null;
            try
            {
                _iLineIndex = 0;
                // Records added for earlier invoices stay in lstBosaNovaLines even when a later
                // invoice fails.
                for (int i = 0; (_bRes && i < _dvHeader.Count); i++)   // invoices loop
                {
                    _sCurrentFileKey = "";
                    _decimal = 0;
                    _bCurrencyCustomerAccount = false;

                    _lstGoods.Clear();
                    _lstTender.Clear();
                    _dwHeader = _dvHeader[i];
                    Int16 _iInvoiceType = Convert.ToInt16(_dwHeader["iInvoiceType"]);
                    // Invoice type 3 negates the amounts, VAT and foreign amounts of its goods and
                    // closing lines. Type 1 changes how the VAT flag is read.
                    _bCredit = (_iInvoiceType == 3);
                    _bDirectInternal = (_iInvoiceType == 1);
                    // A missing or unconvertible count becomes 0, and a zero count suppresses the
                    // matching closing line further down.
                    try { _iLinesCount = Convert.ToInt32(_dwHeader["iCount_ILines"]); } catch { _iLinesCount = 0; }
                    try { _iTenderCount = Convert.ToInt32(_dwHeader["iCount_ITender"]); } catch { _iTenderCount = 0; }
                    _sClientTenderAccount = _dwHeader["sHashClientId"].ToString();
                    // For types other than 1 the client counts as VAT-free when the header cVat is
                    // exactly 0. Type 1 reads the flag directly from bClientNoVat.
                    if (!_bDirectInternal)
                        _bVatClientAccount = (Convert.ToDecimal(_dwHeader["cVat"]) == 0);
                    else
                        _bVatClientAccount = Convert.ToBoolean(_dwHeader["bClientNoVat"]);

                    Convert.ToBoolean(_dwHeader["bPriceWithNoVat"]);
                    // An empty header client id falls back to one of two parameter accounts,
                    // chosen by the VAT flag.
                    if (_sClientTenderAccount.Length == 0)
                        _sClientTenderAccount = (_bVatClientAccount ? _Params.sAccClient_NoNeedVat : _Params.sAccClient_MustVat);

                    int iInvoiceId = Convert.ToInt32(_dwHeader["iInvoiceId"]);

                    // The filter is rebuilt for each invoice. It keeps rows with type below 6, a
                    // nonzero IH_cAmount, the configured iHPIndex and this invoice's internal key.
                    _dvLines.RowFilter = "iInvoiceType < 6" +
                                         " and IH_cAmount <> 0" +
                                         " and iHPIndex = " + _Params.iHPIndex.ToString();

                    // Added unconditionally, so goods rows of type 1 never take part, whatever the
                    // parameters say.
                    _dvLines.RowFilter += " and iInvoiceType <> 1";

                    _dvLines.RowFilter += " and iInvoiceInternalKey = " + _dwHeader["iInvoiceInternalKey"].ToString();


                    _dvTender.RowFilter = "iInvoiceType < 6" +
                                          " and iHPIndex = " + _Params.iHPIndex.ToString();
                    // Tender rows of type 1 are dropped only when bIgnoreReciepts is set.
                    if (_Params.bIgnoreReciepts)
                        _dvTender.RowFilter += " and iInvoiceType <> 1";
                    _dvTender.RowFilter += " and iInvoiceInternalKey = " + _dwHeader["iInvoiceInternalKey"].ToString();



                    Int16 _iInvoiceCurrency = 0;
                    decimal _cInvoiceExchangRate = 1;
                    // Takes the first nonzero iCurrency among the goods rows, together with that
                    // row's rate. For example, currencies 0, 2, 5 give currency 2 and the second
                    // row's cExchangeRate.
                    for (_sc = 0; ((_iInvoiceCurrency == 0) && (_sc < _dvLines.Count)); _sc++)
                    {        // find (only) invoice currency from gooods view
                        _dwLine = _dvLines[_sc];
                        _iInvoiceCurrency = Convert.ToInt16(_dwLine["iCurrency"]);
                        if (_iInvoiceCurrency > 0)
                            _cInvoiceExchangRate = Convert.ToDecimal(_dwLine["cExchangeRate"]);
                    }                                                                                   // find (only) invoice currency from gooods view
                    // Only when no goods row carries a currency are the tender rows searched the
                    // same way. If nothing is found, the currency stays 0 and the rate stays 1.
                    if (_iInvoiceCurrency == 0)
                    {
                        for (_sc = 0; ((_iInvoiceCurrency == 0) && (_sc < _dvTender.Count)); _sc++)
                        {    // find (only) invoice currency from tender view
                            _dwTender = _dvTender[_sc];
                            _iInvoiceCurrency = Convert.ToInt16(_dwTender["iCurrency"]);
                            if (_iInvoiceCurrency > 0)
                                _cInvoiceExchangRate = Convert.ToDecimal(_dwTender["cExchangeRate"]);
                        }

                    }
                    _bMixCurrencies = _bMixCurrencies_Tender = false;
                    _bCurrencyCustomerAccount = false;
                    Int16 _iLastCurrency = -1;
                    Int16 _iLastCurrency_Tender = -1;
                    if (_dvLines.Count > 0)
                    {
                        _dwLine = _dvLines[0];
                        _iLastCurrency = Convert.ToInt16(_dwLine["iCurrency"]);
                        // Each row is compared with the first row's currency, so currencies 2, 2,
                        // 0 count as mixed, while 2, 2, 2 do not.
                        for (_sc = 0; ((!_bMixCurrencies) && (_sc < _dvLines.Count)); _sc++)
                        {
                            _dwLine = _dvLines[_sc];
                            if (_iLastCurrency != Convert.ToInt16(_dwLine["iCurrency"]))
                                _bMixCurrencies = true;
                        }
                    }
                    if (_dvTender.Count > 0)
                    {
                        _dwTender = _dvTender[0];
                        _iLastCurrency_Tender = Convert.ToInt16(_dwTender["iCurrency"]);
                        for (_sc = 0; ((!_bMixCurrencies_Tender) && (_sc < _dvTender.Count)); _sc++)
                        {
                            _dwTender = _dvTender[_sc];
                            if (_iLastCurrency_Tender != Convert.ToInt16(_dwTender["iCurrency"]))
                                _bMixCurrencies_Tender = true;
                        }
                    }
                    // When both goods and tenders exist, customer-account mode is on if either
                    // side is mixed or the two sides' first currencies differ. For example, goods
                    // all 0 and tenders all 2 turn it on. With goods only, it follows goods
                    // mixing. With no goods, it stays false.
                    if (_dvLines.Count > 0 && _dvTender.Count > 0)
                    {
                        if (_bMixCurrencies || _bMixCurrencies_Tender)
                            _bCurrencyCustomerAccount = true;
                        else
                        {
                            _bCurrencyCustomerAccount = (_iLastCurrency != _iLastCurrency_Tender);
                        }
                    }
                    else if (_dvLines.Count > 0)
                        _bCurrencyCustomerAccount = _bMixCurrencies;
                    // One credit line per filtered goods row. Each record is also kept in
                    // _lstGoods so the closing line can be reconciled against them.
                    for (int g = 0; g < _dvLines.Count; g++)     // Lines
                    {
                        _dwLine = _dvLines[g];
                        _line = new CBosaNova_MoveInLine(_Params);
                        _line.sUsr = sUsr;
                        _line.sFactory = sFactory;
                        _lstGoods.Add(_line);
                        _line.iInvoiceId = Convert.ToInt32(_dwHeader["iInvoiceId"]);
                        _line.iInvoiceType = Convert.ToInt16(_dwHeader["iInvoiceType"]);
                        _line.iLineIndex = ++_iLineIndex;
                        _line.sRef1 = _line.iInvoiceId.ToString();
                        _line.sRef2 = Convert.ToInt32(_dwHeader["iOrderId"]).ToString();
                        _line.dtCreated = Convert.ToDateTime(_dwHeader["dtCreated"]);
                        _line.dtValue = Convert.ToDateTime(_dwHeader["dtValue"]);

                        int _iItemKey = Convert.ToInt32(_dwLine["iItemInternalKey"]);
                        Int16 _iRefType = Convert.ToInt16(_dwLine["iRefType"]);
                        Int16 _iRefRoomId = Convert.ToInt16(_dwLine["iRefRoomId"]);
                        // The income account comes from the repository using the item, sales
                        // segment, room, ref type and VAT flag. An empty result falls back to a
                        // parameter income account.
                        _line.sAcc = _BarcodesRepo.GetIncomeAcc(_iInvoiceItemId, Convert.ToInt16(_dwLine["iResItemId"]),
                                                                Convert.ToInt16(_dwHeader["iSalesSegment"]), _iRefRoomId, 
                                                                _iRefType, _iItemKey, _bVatClientAccount);
                        if (_line.sAcc.Length == 0)
                            _line.sAcc = (_bVatClientAccount ? _Params.sAccIncome_NoNeedVat : _Params.sAccIncome_MustVat);
                        _line.sAccOposit = _sClientTenderAccount;
                        _line.iCurrency = Convert.ToInt16(_dwLine["iCurrency"]);
                        _line.cAmount = Convert.ToDecimal(_dwLine["cLineAmount_NoVat"]);

                        // VAT is the gap between the gross and net line amounts. For example,
                        // cLineAmount 117 and cLineAmount_NoVat 100 give cVat 17 and cAmount 100.
                        decimal cVat = Convert.ToDecimal(_dwLine["cLineAmount"]) -
                                       Convert.ToDecimal(_dwLine["cLineAmount_NoVat"]);
                        // A row whose cVat column is 100 moves its whole net amount into VAT, so
                        // 117/100 becomes cVat 117 and cAmount 0.
                        if (Convert.ToDecimal(_dwLine["cVat"]) == 100)
                        {
                            cVat += _line.cAmount;
                            _line.cAmount = 0;
                        }
                        // In customer-account mode every foreign line is restated in local money
                        // with currency 0. For example, 100 at rate 3.5 becomes 350, rounded to 4
                        // places, and VAT is scaled the same way.
                        if (_bCurrencyCustomerAccount)
                        {
                            if (_line.iCurrency != 0)
                            {
                                _line.iCurrency = 0;
                                _line.cAmount = _line.cAmount *
                                                Convert.ToDecimal(_dwLine["cExchangeRate"]);
                                _line.cAmount = Math.Round(_line.cAmount, 4);
                                cVat = cVat * Convert.ToDecimal(_dwLine["cExchangeRate"]);
                                cVat = Math.Round(cVat, 4);
                            }
                        }
                        else
                        {
                            // Otherwise a foreign line keeps its original figure as the foreign
                            // amount and gets a local amount equal to foreign amount times rate.
                            // For example, 100 at 3.5 gives 350.
                            if (_line.iCurrency > 0)
                            {
                                _line.iCurrencyForiegn = _line.iCurrency;
                                _line.cAmountForiegn = _line.cAmount;
                                _line.cExchangeRate = Convert.ToDecimal(_dwLine["cExchangeRate"]);
                                _line.cAmount = _line.cAmountForiegn * _line.cExchangeRate;
                                _line.cAmount = Math.Round(_line.cAmount, 4);
                            }
                            else
                            {
                                // A local line on an invoice that has a currency gets a foreign
                                // equivalent at the invoice rate. For example, 350 / 3.5 gives
                                // 100.
                                if (_iInvoiceCurrency > 0)
                                {
                                    _line.iCurrencyForiegn = _iInvoiceCurrency;
                                    _line.cAmountForiegn = _line.cAmount / _cInvoiceExchangRate;
                                    _line.cAmountForiegn = Math.Round(_line.cAmountForiegn, 4);
                                    _line.cExchangeRate = _cInvoiceExchangRate;
                                }
                            }
                            // Only lines that carry their own currency have VAT converted. VAT on
                            // local lines stays as computed.
                            if (_line.iCurrency > 0)
                            {
                                cVat = cVat * _line.cExchangeRate;
                                cVat = Math.Round(cVat, 4);
                            }
                        }
                        _line.cVat = cVat;

                        _line.eDeditCredit = eDeditCredit_t.Credit;
                        if (_bCredit)
                        {
                            _line.cAmount = -_line.cAmount;
                            _line.cVat = -_line.cVat;
                            _line.cAmountForiegn = -_line.cAmountForiegn;
                        }

                        // The choice uses the unsigned local cVat, and negation cannot change
                        // whether it is zero.
                        _line.sVatCode = (cVat == 0 ? sHash_sVatCode0 : sHash_sVatCode1);
                        _line.sYaadTamhiri = "87406";
                        _line.sRemark = _line.sDetails = _dwHeader["sClientName"].ToString();
                        _line.iQty = Convert.ToInt16(_dwLine["iQty"]);
                        lstBosaNovaLines.Add(_line);
                    }

                    // Runs on the header's iCount_ILines, not on the number of filtered rows, so a
                    // closing line can be written even when the filter kept no goods rows.
                    if (_bRes && _iLinesCount > 0)
                    {
                        _line = new CBosaNova_MoveInLine(_Params);
                        _line.sUsr = sUsr;
                        _line.sFactory = sFactory;
                        _line.iInvoiceId = Convert.ToInt32(_dwHeader["iInvoiceId"]);
                        _line.iInvoiceType = Convert.ToInt16(_dwHeader["iInvoiceType"]);
                        _line.iLineIndex = ++_iLineIndex;
                        _line.sRef1 = _line.iInvoiceId.ToString();
                        _line.sRef2 = Convert.ToInt32(_dwHeader["iOrderId"]).ToString();
                        _line.dtCreated = Convert.ToDateTime(_dwHeader["dtCreated"]);
                        _line.dtValue = Convert.ToDateTime(_dwHeader["dtValue"]);

                        // Debits the client account with the header's total amount and currency,
                        // against the parameter income account chosen by the VAT flag.
                        _line.sAcc = _sClientTenderAccount;
                        _line.iCurrency = Convert.ToInt16(_dwHeader["iCurrency"]);
                        _line.cAmount = Convert.ToDecimal(_dwHeader["cAmount"]);

                        // In customer-account mode the header amount is taken as local money and
                        // the currency is cleared.
                        if (_bCurrencyCustomerAccount)
                            _line.iCurrency = 0;
                        else
                        {
                            // A local header on an invoice whose rows carry a currency takes that
                            // currency and rate and derives the foreign amount by division.
                            if (_line.iCurrency == 0 && _iInvoiceCurrency > 0)
                            {
                                _line.iCurrency = _iInvoiceCurrency;
                                _line.cExchangeRate = _cInvoiceExchangRate;
                                _line.cAmountForiegn = _line.cAmount / _line.cExchangeRate;
                                _line.cAmountForiegn = Math.Round(_line.cAmountForiegn, 4);
                            }
                            else
                            {
                                // A header with its own currency uses the header rate. For
                                // example, 350 at 3.5 gives a foreign amount of 100.
                                if (_line.iCurrency > 0)
                                {
                                    _line.cExchangeRate = Convert.ToDecimal(_dwHeader["cExchangeRate"]);
                                    _line.cAmountForiegn = _line.cAmount / _line.cExchangeRate;
                                    _line.cAmountForiegn = Math.Round(_line.cAmountForiegn, 4);
                                }
                            }
                        }
                        _line.sAccOposit = (_bVatClientAccount ? _Params.sAccIncome_NoNeedVat : _Params.sAccIncome_MustVat);
                        _line.eDeditCredit = eDeditCredit_t.Debit;
                        if (_bCredit)
                        {
                            _line.cAmount = -_line.cAmount;
                            _line.cVat = -_line.cVat;
                            _line.cAmountForiegn = -_line.cAmountForiegn;
                        }
                        _line.sRemark = _line.sDetails = _dwHeader["sClientName"].ToString();
                        lstBosaNovaLines.Add(_line);

                        decimal _d;
                        _d = 0;

                        // Small rounding gaps are absorbed. If the closing foreign amount differs
                        // from the goods sum by less than 1, it is replaced by the sum. For
                        // example, three lines of 33.3333 against 100 leave the closing line at
                        // 99.9999. Gaps of 1 or more are left as they are.
                        for (int x = 0; x < _lstGoods.Count; x++)
                        {
                            _d += ((CBosaNova_MoveInLine)_lstGoods[x]).cAmountForiegn;
                        }

                        decimal _d1;
                        decimal _d2;
                        _d1 = (_lineEOL == null ? 0 : (
                               (_line.eDeditCredit == _lineEOL.eDeditCredit) ? _lineEOL.cAmountForiegn : 0));
                        _d2 = (_lineEOL == null ? 0 : (
                               (_line.eDeditCredit != _lineEOL.eDeditCredit) ? _lineEOL.cAmountForiegn : 0));
                        if (_line.cAmountForiegn + _d1 != _d + _d2)
                        {
                            if (Math.Abs(_line.cAmountForiegn + _d1 - (_d + _d2)) < 1)
                            {
                                _line.cAmountForiegn = _d + _d2 - _d1;
                            }
                        }
                        _d = 0;
                        // The same check is applied to local amounts. Both sides are negated
                        // together for type 3, so the signed comparison still holds.
                        for (int x = 0; x < _lstGoods.Count; x++)
                        {
                            _d += ((CBosaNova_MoveInLine)_lstGoods[x]).cAmount;
                        }
                        _d1 = (_lineEOL == null ? 0 : (
                               (_line.eDeditCredit == _lineEOL.eDeditCredit) ? _lineEOL.cAmount : 0));
                        _d2 = (_lineEOL == null ? 0 : (
                               (_line.eDeditCredit != _lineEOL.eDeditCredit) ? _lineEOL.cAmount : 0));
                        if (_line.cAmount + _d1 != _d + _d2)
                        {
                            if (Math.Abs(_line.cAmount + _d1 - (_d + _d2)) < 1)
                            {
                                _line.cAmount = _d + _d2 - _d1;
                            }
                        }

                    }

                    // _sCurrentFileKey and _decimal track the account of the largest tender. That
                    // account becomes the opposite account of the closing tender line.
                    _sCurrentFileKey = "";
                    _decimal = 0;

                    // Stops at the first tender with no cash account, so the remaining tenders of
                    // that invoice are not written.
                    for (int t = 0; (_bRes && t < _dvTender.Count); t++)
                    {   // tender loop


                        _dwTender = _dvTender[t];
                        _line = new CBosaNova_MoveInLine(_Params);
                        _line.sUsr = sUsr;
                        _line.sFactory = sFactory;
                        _lstTender.Add(_line);
                        _line.iInvoiceId = Convert.ToInt32(_dwHeader["iInvoiceId"]);
                        _line.iInvoiceType = Convert.ToInt16(_dwHeader["iInvoiceType"]);
                        _line.iLineIndex = ++_iLineIndex;
                        _line.sRef1 = _line.iInvoiceId.ToString();
                        _line.sRef2 = "";
                        _line.iTenderId = Convert.ToInt16(_dwTender["iTenderId"]);
                        // The reference and check fields are filled from sDetails only when
                        // bRef2_sCheckNo is set. Otherwise sRef2 stays empty.
                        if (_Params.bRef2_sCheckNo)
                        {
                            Int16 _iTenderId;
                            string _sDetails = "", s0 = "";
                            try { _sDetails = _dwTender["sDetails"].ToString(); }
                            catch { ; }
                            _iTenderId = Convert.ToInt16(_dwTender["iTenderId"]);
                            // Tender 2 reads ';'-separated fields and keeps trailing characters.
                            // For example, a first field of "12345678" gives sRef2 "45678" and
                            // sCheckNo "345678". A short array throws into the catch, leaving any
                            // fields already set.
                            if (_iTenderId == 2)
                            {
                                try
                                {
                                    string[] _arr = _sDetails.Split(Convert.ToChar(";"));
                                    s0 = _arr[0];
                                    if (s0.Length > 5) s0 = s0.Substring(s0.Length - 5);
                                    _line.sRef2 = s0;
                                    s0 = _arr[0];
                                    if (s0.Length > 6) s0 = s0.Substring(s0.Length - 6);
                                    _line.sCheckNo = s0; // check no
                                    s0 = _arr[1];
                                    if (s0.Length > 2) s0 = s0.Substring(s0.Length - 2);
                                    _line.sCheckBank = s0; // bank
                                    s0 = _arr[2];
                                    if (s0.Length > 3) s0 = s0.Substring(s0.Length - 3);
                                    _line.sCheckBranch = s0; // branch 
                                    s0 = _arr[3];
                                    if (s0.Length > 9) s0 = s0.Substring(s0.Length - 9);
                                    _line.sCheckAcc = s0; // acc no 
                                }
                                catch
                                { ; }
                            }
                            else if (_iTenderId == 3)
                            {
                                try
                                {
                                    string[] _arr = _sDetails.Split(Convert.ToChar(";"));
                                    try { s0 = _arr[5]; } // card no
                                    catch { s0 = ""; }
                                    if (s0.Length > 4) s0 = s0.Substring(s0.Length - 4);
                                    _line.sRef2 = s0;
                                    try
                                    {
                                        _line.iCCType = Convert.ToInt16(_arr[0]);
                                    }
                                    catch
                                    { ; }
                                }
                                catch
                                { ; }
                            }
                            else if (_iTenderId == 4)
                            {
                                try
                                {
                                    string[] _arr = _sDetails.Split(Convert.ToChar(";"));
                                    try { s0 = _line.sBankTrans = _arr[1]; } // trans no
                                    catch { s0 = ""; }
                                    if (s0.Length > 5) s0 = s0.Substring(s0.Length - 5);
                                    _line.sRef2 = s0;
                                }
                                catch
                                { ; }
                            }
                        }
                        _line.dtCreated = Convert.ToDateTime(_dwHeader["dtCreated"]);
                        _line.dtValue = Convert.ToDateTime(_dwHeader["dtValue"]);
                        Int16 _iCCInstallments = 0;
                        Int16 _iCCPayments = 1;
                        string[] _arrCC_Installments = null;
                        Int16 _iTender_iTenderId = Convert.ToInt16(_dwTender["iTenderId"]);
                        // For card tenders the installment kind is the first character of
                        // sDetails, 1 if it does not convert. The payment count is field 2, left
                        // at 1 if missing. For example, "2;x;3;..." gives kind 2 and 3 payments.
                        if (_iTender_iTenderId == 3)
                        {
                            string _sDetailsC = _dwTender["sDetails"].ToString();
                            try
                            {
                                _iCCInstallments = Convert.ToInt16(_sDetailsC.Substring(0, 1));
                            }
                            catch
                            {
                                _iCCInstallments = 1;
                            }
                            _arrCC_Installments = _sDetailsC.Split(Convert.ToChar(";"));
                            try
                            {
                                _iCCPayments = Convert.ToInt16(_arrCC_Installments[2]);
                            }
                            catch
                            { ; }
                        }
                        _line.iCurrency = Convert.ToInt16(_dwTender["iCurrency"]);
                        Int16 _iCashDrawer = 0;
                        // The cash account is looked up by item, cash drawer 0, tender id,
                        // currency and installment kind.
                        _line.sAcc = _AccKupa.GetAccKupa(_iInvoiceItemId,
                                                            _iCashDrawer, // cash drawer no
                                                            _iTender_iTenderId,// טיפוס מודול 
                                                            _line.iCurrency, // טיפוס מטח
                                                            _iCCInstallments);
                        // A missing account fails the run and sets sErrMsg to the invoice id plus
                        // labels chosen by tender id and by whether the currency is local. This
                        // line is still added below with an empty account, and then the loop ends.
                        if (_line.sAcc.Length == 0)
                        {
                            _bRes = false;
                            string _s = "";
                            switch (_iTender_iTenderId)
                            {
                                case 1: { _s += "מזומן"; } break;
                                case 2: { _s += "שיקים"; } break;
                                case 3: { _s += "כ. אשראי"; } break;
                                case 4: { _s += "העבר בנקאית"; } break;
                                default: { _s += "סוג תשלום לא ידוע"; } break;
                            }
                            ;
                            if (_line.iCurrency == 0)
                                _s += " שקלי";
                            else
                                _s += " מטבע חוץ";
                            ;
                            sErrMsg = _line.iInvoiceId.ToString() + ": חשבון קופה אינו מוגדר" + "\n" + _s;
                        }
                        ;
                        _line.sAccOposit = _sClientTenderAccount;
                        // A single debit is written unless this is a card tender with more than
                        // one payment and bSapareateValueDate_OnCCPayments is set.
                        if (!(_iTender_iTenderId == 3 && _iCCPayments > 1 && _Params.bSapareateValueDate_OnCCPayments))
                        {

                            _line.cAmount = Convert.ToDecimal(_dwTender["cAmount"]);
                            if (_line.iCurrency > 0)
                            {
                                _line.cExchangeRate = Convert.ToDecimal(_dwTender["cExchangeRate"]);
                                _line.cAmountForiegn = _line.cAmount / _line.cExchangeRate;
                                _line.cAmountForiegn = Math.Round(_line.cAmountForiegn, 4);
                            }
                            // The first tender always sets the key. After that, only a strictly
                            // larger signed amount replaces it.
                            if (_sCurrentFileKey.Length == 0 || _line.cAmount > _decimal)
                            {
                                _sCurrentFileKey = _line.sAcc;
                                // The stored figure is the tender amount, which is already in
                                // local money.
                                _decimal = _line.cAmount;
                            }
                            ;
                            _line.eDeditCredit = eDeditCredit_t.Debit;

                            _line.sRemark =_line.sDetails = _dwHeader["sClientName"].ToString();
                            lstBosaNovaLines.Add(_line);
                        }
                        else
                        {
                            // Field 3 is the first payment and field 4 is each later payment. Both
                            // take the sign of the tender amount. For example, a tender of -300
                            // with fields 100 and 100 over 3 payments writes -100 three times.
                            decimal _d1 = Convert.ToDecimal(_arrCC_Installments[3]);
                            decimal _d2 = Convert.ToDecimal(_arrCC_Installments[4]);
                            decimal _d = Convert.ToDecimal(_dwTender["cAmount"]);
                            DateTime _dt = Convert.ToDateTime(_dwHeader["dtCreated"]);
                            // The template is copied before the first payment changes _line, so
                            // every later payment starts from the unmodified tender data. Only the
                            // first payment's object is in _lstTender.
                            CBosaNova_MoveInLine _line1 = new CBosaNova_MoveInLine(_Params);
                            _line1.Dup(_line);
                            for (int tt = 0; tt < _iCCPayments; tt++)
                            {
                                if (tt > 0)
                                {
                                    _line = new CBosaNova_MoveInLine(_Params);
                                    _line.Dup(_line1);
                                }
                                decimal _dtt = (tt == 0 ? _d1 : _d2) * (_d < 0 ? -1 : 1);
                                _line.cAmount = _dtt;
                                // Payment tt gets a value date tt months after the invoice
                                // creation date.
                                _line.dtValue = _dt.AddMonths(tt);
                                if (_line.iCurrency > 0)
                                {
                                    _line.cExchangeRate = Convert.ToDecimal(_dwTender["cExchangeRate"]);
                                    _line.cAmountForiegn = _dtt / _line.cExchangeRate;
                                    _line.cAmountForiegn = Math.Round(_line.cAmountForiegn, 4);
                                }
                                // Payments are compared by absolute value, and the stored figure
                                // is scaled by the rate when the rate is above 1. For example, 100
                                // at 3.5 stores 350.
                                if (_sCurrentFileKey.Length == 0 || Math.Abs(_dtt) > Math.Abs(_decimal))
                                {
                                    _sCurrentFileKey = _line.sAcc;
                                    _decimal = _dtt * (_line.cExchangeRate > 1 ? _line.cExchangeRate : 1);
                                }
                                ;
                                _line.eDeditCredit = eDeditCredit_t.Debit;

                                _line.sRemark = _line.sDetails = _dwHeader["sClientName"].ToString();
                                lstBosaNovaLines.Add(_line);

                            }
                        }

                    }   // tender loop

                    // Requires the header's iCount_ITender to be above 0 and no earlier failure.
                    // It credits the client against the account of the largest tender.
                    if (_bRes && _iTenderCount > 0)
                    {
                        _line = new CBosaNova_MoveInLine(_Params);
                        _line.sUsr = sUsr;
                        _line.sFactory = sFactory;
                        _line.iInvoiceId = Convert.ToInt32(_dwHeader["iInvoiceId"]);
                        _line.iInvoiceType = Convert.ToInt16(_dwHeader["iInvoiceType"]);
                        _line.iLineIndex = ++_iLineIndex;
                        _line.sRef1 = _line.iInvoiceId.ToString();
                        _line.sRef2 = "";
                        _line.dtCreated = Convert.ToDateTime(_dwHeader["dtCreated"]);
                        _line.dtValue = Convert.ToDateTime(_dwHeader["dtValue"]);
                        _line.sAcc = _sClientTenderAccount;
                        // Unmixed tenders use their shared currency. With no tender rows that
                        // value is still -1, which no foreign branch below treats as a currency.
                        if (!_bMixCurrencies_Tender)
                            _line.iCurrency = _iLastCurrency_Tender;
                        else
                            _line.iCurrency = Convert.ToInt16(_dwHeader["iCurrency"]);
                        _line.cAmount = Convert.ToDecimal(_dwHeader["cAmount"]);
                        if (_line.iCurrency > 0)
                        {
                            _line.cExchangeRate = Convert.ToDecimal(_dwHeader["cExchangeRate"]);
                            _line.cAmountForiegn = _line.cAmount / _line.cExchangeRate;
                            _line.cAmountForiegn = Math.Round(_line.cAmountForiegn, 4);
                        }
                        // Stays empty if no tender row set a key for this invoice.
                        _line.sAccOposit = _sCurrentFileKey;
                        _line.eDeditCredit = eDeditCredit_t.Credit;
                        if (_bCredit)
                        {
                            _line.cAmount = -_line.cAmount;
                            _line.cVat = -_line.cVat;
                            _line.cAmountForiegn = -_line.cAmountForiegn;
                        }
                        _line.sRemark = _line.sDetails = _dwHeader["sClientName"].ToString();
                        lstBosaNovaLines.Add(_line);
                        decimal z;
                        z = 0;
                        for (int x = 0; x < _lstTender.Count; x++)
                        {
                            z += ((CBosaNova_MoveInLine)_lstTender[x]).cAmountForiegn;
                        }
                        // The comparison uses the absolute tender sum, but the replacement uses
                        // the signed sum when it is within 1. For example, tenders of 50.004 and
                        // 49.998 against 100 set the line to 100.002.
                        if (_line.cAmountForiegn != Math.Abs(z))
                        {
                            if (Math.Abs(_line.cAmountForiegn - z) < 1)
                            {
                                _line.cAmountForiegn = z;
                            }
                        }
                        z = 0;
                        for (int x = 0; x < _lstTender.Count; x++)
                        {
                            z += ((CBosaNova_MoveInLine)_lstTender[x]).cAmount;
                        }
                        // The same reconciliation is applied to local amounts. For split card
                        // payments only the first payment is counted, because the later copies are
                        // not in _lstTender.
                        if (_line.cAmount != Math.Abs(z))
                        {
                            if (Math.Abs(_line.cAmount - z) < 1)
                            {
                                _line.cAmount = z;
                            }
                        }
                    }
                }       // invoices loop
                
            }
            catch (Exception)
            {
                // Any conversion or indexing error on any invoice ends the whole run as a failure,
                // without setting sErrMsg.
                _bRes = false;
            }
            return _bRes;
        }

        /// <summary>
        /// Reads four settings for _iInvoiceItemId and keeps a built-in value for any setting that
        /// is null or empty. It always reports success.
        /// </summary>
        protected bool InitParams()
        {
            base.InitParams();
            sUsr = _DBInterface.GetParam(_iInvoiceItemId, "sHash_sUsrName");
            if (String.IsNullOrEmpty(sUsr))
                sUsr = "315";
            sFactory = _DBInterface.GetParam(_iInvoiceItemId, "sHash_sFactory");
            if (String.IsNullOrEmpty(sFactory))
                sFactory = "03";
            sHash_sVatCode1 = _DBInterface.GetParam(_iInvoiceItemId, "sHash_sVatCode1");
            if (String.IsNullOrEmpty(sHash_sVatCode1))
                sHash_sVatCode1 = "ב1";
            sHash_sVatCode0 = _DBInterface.GetParam(_iInvoiceItemId, "sHash_sVatCode0");
            if (String.IsNullOrEmpty(sHash_sVatCode0))
                sHash_sVatCode0 = "נ0";
            return true;
        }

        /// <summary>
        /// Collects every record FillLines produces, in output order. It is only ever appended to.
        /// </summary>
        List<CBosaNova_MoveInLine>   lstBosaNovaLines = new List<CBosaNova_MoveInLine>();

        #region Hash things
        /// <summary>
        /// These starting values match the fallbacks in InitParams, so they apply even before
        /// InitParams runs.
        /// </summary>
        string                      sUsr = "315";
        string                      sFactory = "03";
        string                      sHash_sVatCode1 = "ב1";
        string                      sHash_sVatCode0 = "נ0";
        #endregion Hash things
        #endregion Hash Filling

    }
}
