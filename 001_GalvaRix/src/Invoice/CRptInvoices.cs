/*
 * Builds an invoice report with one CRptInvoiceLine per invoice, summing the VAT split and
 * receipts of that invoice's line rows. The public Get overloads fill in defaults and all call
 * _Get: 0 means no order or client, and -1 means no invoice-type filter. _Get first sets the
 * report description, then loads line rows and header status rows, copies each invoice's status
 * onto its lines, and sets currency and foreign amounts. It then groups the rows by
 * iInvoiceInternalKey. Translations are cached per key in _lstDictionary for the life of the
 * instance, and sRptDesc holds the description from the latest call.
 */
using EldeTro;
using EldeTro.Cache;
using RalteRia.Data;
using RalteRia.Data.Request;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace GalvaRix.Invoice
{
    public class CRptInvoices
    {
        BCDBInterface _DBInterface;
        eLang_t _eLang;
        /// <summary>
        /// Cache of translated strings keyed by the untranslated key; Translate fills it, so each
        /// key reaches the database at most once per instance.
        /// </summary>
        Dictionary<string, string> _lstDictionary = new Dictionary<string, string>();

        /// <summary>
        /// Overwritten by every _Get call through __RptName; it stays empty until the first report
        /// is built.
        /// </summary>
        string _sRptDesc = "";

        public CRptInvoices(BCDBInterface DBInterface, eLang_t eLang)
        {
            _DBInterface = DBInterface;
            _eLang = eLang;
        }

        public string sRptDesc
        {
            get
            {
                return _sRptDesc;
            }
        }
        public string sRptName
        {
            get
            {
                return "RptInvoices";
            }
        }

        /// <summary>
        /// Passes -1 as invoice type, the same value the filtered overload uses when
        /// bFilterby_InvoiceType is false.
        /// </summary>
        public List<CRptInvoiceLine> Get(short iItemId, short iResItemId, DateTime dtStart, DateTime dtEnd, short iHPIndex, RalteRia.Data.Types.eRptInvoicesVat_t eRptInvoicesVat)
        {
            short iInvoiceType = -1;
            int iOrderId = 0;
            int iClientId = 0;
            return _Get(iItemId, iResItemId, dtStart, dtEnd, iHPIndex, iOrderId, iClientId, iInvoiceType, eRptInvoicesVat);
        }
        public List<CRptInvoiceLine> Get(short iItemId, short iResItemId, DateTime dtStart, DateTime dtEnd, short iHPIndex, bool bFilterby_InvoiceType, short iInvoiceType, RalteRia.Data.Types.eRptInvoicesVat_t eRptInvoicesVat)
        {
            int iOrderId = 0;
            int iClientId = 0;
            if (!bFilterby_InvoiceType)
            {
                iInvoiceType = -1;
            }
            return _Get(iItemId, iResItemId, dtStart, dtEnd, iHPIndex, iOrderId, iClientId, iInvoiceType, eRptInvoicesVat);
        }
        /// <summary>
        /// Uses HP index 0 and VAT mode 0; at the VAT filter in _Get, mode 0 keeps lines of every
        /// VAT kind.
        /// </summary>
        public List<CRptInvoiceLine> Get(short iItemId, short iResItemId, DateTime dtStart, DateTime dtEnd, int iClientId)
        {
            int iOrderId = 0;
            short iHPIndex = 0;
            RalteRia.Data.Types.eRptInvoicesVat_t eRptInvoicesVat_t = 0;
            short iInvoiceType = -1;

            return _Get(iItemId, iResItemId, dtStart, dtEnd, iHPIndex, iOrderId, iClientId, iInvoiceType, eRptInvoicesVat_t);
        }
        /// <summary>
        /// Lookup by order only: both dates are fixed at 2001-01-01, and client, HP index and VAT
        /// mode are 0.
        /// </summary>
        public List<CRptInvoiceLine> Get(short iItemId, short iResItemId, int iOrderId)
        {
            DateTime dtStart = Convert.ToDateTime("2001-01-01");
            DateTime dtEnd = Convert.ToDateTime("2001-01-01");
            int iClientId = 0;
            short iHPIndex = 0;
            RalteRia.Data.Types.eRptInvoicesVat_t eRptInvoicesVat_t = 0;
            short iInvoiceType = -1;

            return _Get(iItemId, iResItemId, dtStart, dtEnd, iHPIndex, iOrderId, iClientId, iInvoiceType, eRptInvoicesVat_t);
        }

        /// <summary>
        /// Picks an overload by priority: a positive client id wins over a positive order id. For
        /// example, a request with client 5 and order 9 runs the client overload and drops the
        /// order id.
        /// </summary>
        public List<CRptInvoiceLine> Get(RptInvoices_Request Request)
        {
            if (Request.iClientId > 0)
            {
                return Get(Request.iItemId, Request.iResItemId, Convert.ToDateTime(Request.dtStart), Convert.ToDateTime(Request.dtEnd), Request.iClientId);
            }
            if (Request.iOrderId > 0)
            {
                return Get(Request.iItemId, Request.iResItemId, Request.iOrderId);
            }
            return Get(Request.iItemId, Request.iResItemId, Convert.ToDateTime(Request.dtStart), Convert.ToDateTime(Request.dtEnd), Request.iHPIndex, Request.bFilterby_InvoiceType, Request.iInvoiceType, Request.eRptInvoicesVat);
        }

        private List<CRptInvoiceLine> _Get(short iItemId, short iResItemId, DateTime dtStart, DateTime dtEnd, short iHPIndex, int iOrderId, int iClientId, short iInvoiceType, RalteRia.Data.Types.eRptInvoicesVat_t eRptInvoicesVat)
        {
            try
            {
                // Translated once per call and used as the client name for every invoice whose
                // client id is not positive.
                string sWalkInCustomer = _DBInterface.Translate("WalkInCustomer", _eLang);

                _sRptDesc = __RptName(iItemId, iResItemId, dtStart, dtEnd, iHPIndex, iOrderId, iClientId, iInvoiceType, eRptInvoicesVat);
                // Both queries take the same filters; ds holds invoice line rows and ds2 holds one
                // status row per invoice header.
                DataSet ds = _DBInterface.dsInvoiceHeaderLinesRpt(iItemId, iResItemId, dtStart, dtEnd, iHPIndex, iClientId, iOrderId, iInvoiceType);
                DataSet ds2 = _DBInterface.dsInvoiceHeaderStatus(iItemId, iResItemId, dtStart, dtEnd, iHPIndex, iClientId, iOrderId, iInvoiceType);
                int iCnt = ds2.Tables[0].Rows.Count;
                DataView dv = ds.Tables[0].DefaultView;
                DataView dv2 = ds2.Tables[0].DefaultView;
                // Sorting both views by the same key lets the loop walk them in step, so ds2 must
                // hold exactly one row per distinct key in ds. For example, line keys 10, 10, 12
                // map to dv2[0] for key 10 and dv2[1] for key 12.
                dv.Sort = "iInvoiceInternalKey";
                dv2.Sort = "iInvoiceInternalKey";
                DataRowView dr;
                DataRowView drLast = null;
                Int32 iInvoiceInternalKeyLast = -1;
                Int32 iIndex = -1;

                for (int i = 0; i < dv.Count; i++)
                {
                    dr = dv[i];

                    if (iInvoiceInternalKeyLast != Convert.ToInt32(dr["iInvoiceInternalKey"]))
                    {
                        iInvoiceInternalKeyLast = Convert.ToInt32(dr["iInvoiceInternalKey"]);
                        iIndex += 1;
                        drLast = dv2[iIndex];
                    }

                    Int32 keyLast = Convert.ToInt32(drLast["iInvoiceInternalKey"]);

                    // Stamps each line row with its invoice's header status; the grouping loop
                    // later reads iStatus from these same rows.
                    dr["iStatus"] = drLast["iStatus"];
                }

                // Holds per-invoice currency ranges; it is filtered below to one item and invoice
                // at a time.
                DataView dvExchangeRates = _DBInterface.dsInvoicesRpt_ExchangeRates(iItemId, iResItemId, dtStart, dtEnd, iHPIndex, iClientId, iOrderId).Tables[0].DefaultView;
                for (int i = 0; i < dv.Count; i++)
                {
                    dr = dv[i];
                    Int32 iItemIdTmp = Convert.ToInt32(dr["iItemId"]);
                    iInvoiceInternalKeyLast = Convert.ToInt32(dr["iInvoiceInternalKey"]);

                    // Only receipt lines are adjusted here; other invoice types keep the currency
                    // and rate they were loaded with.
                    if (Convert.ToInt32(dr["iInvoiceType"]) == (short)eInvoiceType_t.Reciept)
                    {
                        dvExchangeRates.RowFilter = string.Format("iItemId={0} and iInvoiceInternalKey={1}", iItemIdTmp, iInvoiceInternalKeyLast);
                        // Applies only when the receipt uses a single currency (min equals max) at
                        // a rate other than 1. For example, min = max = 2 at rate 3.5 sets the
                        // line to currency 2 and rate 3.5; mixed currencies or a rate of 1 leave
                        // the line unchanged.
                        if (dvExchangeRates.Count > 0 &&
                            Convert.ToInt16(dvExchangeRates[0]["iMinCurrency"]) == Convert.ToInt16(dvExchangeRates[0]["iMaxCurrency"])
                            && Convert.ToDecimal(dvExchangeRates[0]["cMinExchangeRate"]) != 1
                            )
                        {
                            dr["iCurrency"] = dvExchangeRates[0]["iMinCurrency"];
                            dr["cExchangeRate"] = dvExchangeRates[0]["cMinExchangeRate"];
                        }
                    }

                }

                // Stays 0 if the item has no usable iCountryCurrency parameter, so any line with a
                // non-zero currency then counts as foreign.
                Int16 iCountryCurrency = 0;
                try
                {
                    iCountryCurrency = Convert.ToInt16(_DBInterface.GetParam(iItemId, "iCountryCurrency"));
                }
                catch { }

                try
                {
                    for (int i = 0; i < dv.Count; i++)
                    {
                        dr = dv[i];
                        // For a foreign-currency line, cAmount is divided by the rate and receipts
                        // are copied unchanged. For example, 350 at rate 3.5 gives 100. A missing
                        // or zero rate becomes 1, so the amount is copied as is. An exception
                        // anywhere in the loop stops it, and later rows get no foreign values.
                        if (Convert.ToInt16(dr["iCurrency"]) != iCountryCurrency)
                        {
                            decimal cExchengeRate = 1;
                            try
                            {
                                cExchengeRate = Convert.ToDecimal(dr["cExchangeRate"]);
                            }
                            catch { }
                            if (cExchengeRate == 0) cExchengeRate = 1;
                            decimal cAmount;
                            decimal cReciepts;
                            cAmount = cReciepts = 0;
                            try
                            {
                                cAmount = Convert.ToDecimal(dr["cAmount"]);
                            }
                            catch { }
                            try
                            {
                                cReciepts = Convert.ToDecimal(dr["cReciepts"]);
                            }
                            catch { }
                            dr["cAmount_Forign"] = cAmount / cExchengeRate;
                            dr["cReciepts_Forign"] = cReciepts;
                        }
                    }
                }
                catch (Exception ex)
                { }

                try
                {
                    Dictionary<Int16, Int32> lstCurrencys = new Dictionary<Int16, Int32>();
                    Int16 iPrimCurr = iCountryCurrency;
                    for (int i = 0; i < dv.Count; i++)
                    {
                        dr = dv[i];
                        if ((string.IsNullOrEmpty(dr["iCurrency"].ToString()) ? iCountryCurrency : Convert.ToInt16(dr["iCurrency"])) != iCountryCurrency)
                        {
                            iPrimCurr = Convert.ToInt16(dr["iCurrency"]);
                            if (!lstCurrencys.ContainsKey(iPrimCurr))
                            {
                                lstCurrencys.Add(iPrimCurr, 0);
                            }

                            lstCurrencys[iPrimCurr] += 1;
                        }
                    }
                    if (lstCurrencys.Count > 0)
                    {
                        Int32 iCnter = lstCurrencys.First().Value;
                        iPrimCurr = lstCurrencys.First().Key;
                        foreach (KeyValuePair<Int16, Int32> item in lstCurrencys)
                        {
                            if (item.Value > iCnter)
                            {
                                iCnter = item.Value;
                                iPrimCurr = item.Key;
                            }
                        }
                    }
                }
                catch (Exception ex)
                { }

                // Keyed by invoice internal key, so all line rows of one invoice fold into a
                // single report line.
                Dictionary<int, CRptInvoiceLine> lst = new Dictionary<int, CRptInvoiceLine>();

                // Fetched once per report; its parent item id is the item under which client names
                // are looked up.
                bxItemx Item = _DBInterface.Item(iItemId);
                foreach (DataRow dr2 in ds.Tables[0].Rows)
                {
                    // A null eVatForceFree counts as 0. A requested mode of 0 keeps every row; any
                    // other mode keeps only rows with exactly that value. For example, mode 2
                    // drops rows holding 0 or null.
                    RalteRia.Data.Types.eRptInvoicesVat_t eLineRptInvoicesVat = dr2.IsNull("eVatForceFree") ? 0 : (RalteRia.Data.Types.eRptInvoicesVat_t)Convert.ToInt32(dr2["eVatForceFree"]);
                    if (eRptInvoicesVat == 0 || eRptInvoicesVat == eLineRptInvoicesVat)
                    {
                        Int32 iInvoiceInternalKey = Convert.ToInt32(dr2["iInvoiceInternalKey"]);

                        // Header fields come from the first kept row of each invoice; later rows
                        // of the same invoice only add to the amounts below.
                        if (!lst.ContainsKey(iInvoiceInternalKey))
                        {
                            CRptInvoiceLine cData = new CRptInvoiceLine();
                            cData.iItemId = Convert.ToInt16(dr2["iItemId"]);
                            cData.iInvoiceInternalKey = iInvoiceInternalKey;
                            cData.iClientId = Convert.ToInt32(dr2["iClientId"]);
                            cData.iCashRegistrNo = Convert.ToInt32(dr2["iCashRegistrNo"]);
                            cData.iClerkId = Convert.ToInt32(dr2["iClerkId"]);
                            cData.iInvoiceId = Convert.ToInt32(dr2["iInvoiceId"]);
                            cData.iInvoiceType = Convert.ToInt16(dr2["iInvoiceType"]);
                            // Translates the enum member's name, so the translation table needs an
                            // entry for each invoice type name.
                            cData.sInvoiceType = Translate(((eInvoiceType_t)cData.iInvoiceType).ToString());
                            cData.iResItemId = Convert.ToInt16(dr2["iResItemId"]);
                            cData.iStatus = Convert.ToInt16(dr2["iStatus"]);
                            // Status codes 0, 1 and 2 map to translated open, closed and canceled
                            // labels; any other code gets an empty string.
                            if (cData.iStatus == 0)
                                cData.sStatus = Translate("open");
                            else
                                if (cData.iStatus == 1)
                                cData.sStatus = Translate("Close");
                            else
                                    if (cData.iStatus == 2)
                                cData.sStatus = Translate("Canceled");
                            else
                                cData.sStatus = "";

                            cData.sdtCreated = Convert.ToDateTime(dr2["dtCreated"]).ToString("yyyy-MM-dd HH:mm");


                            cData.iClientsItemId = Item.iParentItemId;
                            // If the client lookup throws, sClientName and sTel stay null and the
                            // invoice is still added.
                            try
                            {
                                if (cData.iClientId > 0)
                                {
                                    CClientLight cClient = new CClientLight(Item.iParentItemId, _DBInterface);
                                    cClient.iClientId = cData.iClientId;
                                    cData.sClientName = cClient.sFullName;
                                    cData.sTel = cClient.sTel1;
                                }
                                else
                                {
                                    cData.sClientName = sWalkInCustomer;
                                }
                            }
                            catch { }

                            lst.Add(cData.iInvoiceInternalKey, cData);
                        }

                        CRptInvoiceLine cDataNew = lst[iInvoiceInternalKey];
                        // Sums are kept per invoice, and null columns are skipped rather than
                        // counted as zero. The total including VAT is recomputed after each row;
                        // rows (100, 17) and (50, 8.5) give 150, 25.5 and 175.5.
                        try
                        {
                            if (!dr2.IsNull("cPriceBeforeVat"))
                            {
                                cDataNew.cAmount_NoVat += Convert.ToDecimal(dr2["cPriceBeforeVat"]);
                            }
                            if (!dr2.IsNull("cVatPrice"))
                            {
                                cDataNew.cVat += Convert.ToDecimal(dr2["cVatPrice"]);
                            }
                            cDataNew.cAmount_IncVat = cDataNew.cAmount_NoVat + cDataNew.cVat;
                        }
                        catch { }
                        try
                        {
                            // Receipts are summed in their own try, so a bad receipt value does
                            // not undo the amounts already added for that row.
                            if (!dr2.IsNull("cReciepts"))
                            {
                                cDataNew.cReciept += Convert.ToDecimal(dr2["cReciepts"]);
                            }
                        }
                        catch { }
                    }
                }

                // Only invoices with at least one row passing the VAT filter appear.
                return lst.Values.ToList();
            }
            catch (Exception ex)
            {
                // Any exception not caught above, including one from the description or the
                // queries, makes the whole report null rather than partial, so callers must check
                // for null.
                return null;
            }
        }
        private string Translate(string sKey)
        {
            if (!_lstDictionary.ContainsKey(sKey))
            {
                _lstDictionary.Add(sKey, _DBInterface.Translate(sKey, _eLang));
            }

            return _lstDictionary[sKey];
        }
        /// <summary>
        /// Returns the translated report title, then "|", then either the translated "Reservation"
        /// with the order id, or the client's full name (when a client id is given) followed by " -
        /// start - end" with dates as dd/MM/yyyy. With no order and no client, the part after "|"
        /// starts directly with " - ".
        /// </summary>
        private string __RptName(short iItemId, short iResItemId, DateTime dtStart, DateTime dtEnd, short iHPIndex, int iOrderId, int iClientId, short iInvoiceType, RalteRia.Data.Types.eRptInvoicesVat_t eRptInvoicesVat)
        {
            string sRptDesc = _DBInterface.Translate("RptInvoices", _eLang);
            sRptDesc += "|";

            if (iOrderId > 0)
            {
                sRptDesc += string.Format("{0} {1}", _DBInterface.Translate("Reservation", _eLang), iOrderId);
            }
            else
            {
                if (iClientId > 0)
                {
                    CClientLight cClient = new CClientLight(_DBInterface.Item(iItemId).iParentItemId, _DBInterface);
                    cClient.iClientId = iClientId;
                    sRptDesc += cClient.sFullName;
                }
                sRptDesc += " - ";
                sRptDesc += dtStart.ToString("dd/MM/yyyy");
                sRptDesc += " - ";
                sRptDesc += dtEnd.ToString("dd/MM/yyyy");
            }
            return sRptDesc;
        }
    }

    /// <summary>
    /// One report row per invoice. The amounts are sums over that invoice's line rows, sdtCreated
    /// is preformatted text, and iClientsItemId is the parent item of the report's item.
    /// </summary>
    public class CRptInvoiceLine
    {
        public Int16 iItemId;
        public Int16 iResItemId;
        public Int32 iInvoiceInternalKey;
        public Int32 iClientId;
        public Int16 iClientsItemId;
        public string sTel;
        public Int32 iInvoiceId;
        public Int16 iInvoiceType;
        public string sInvoiceType;
        public Int16 iStatus;
        public string sStatus;
        public decimal cAmount_NoVat;
        public decimal cVat;
        public decimal cAmount_IncVat;
        public decimal cReciept;
        public Int32 iClerkId;
        public Int32 iCashRegistrNo;
        public string sClientName;
        public string sdtCreated;
    }
}
