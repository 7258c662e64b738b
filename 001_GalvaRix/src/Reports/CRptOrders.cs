/*
 * Builds an orders or canceled-orders report as a list of CRptOrders_Line rows for one item, or
 * for each of its son items when it has any. Get first stores a report title in sRptDesc and loads
 * dataset rows into the shared _RetVal list. It then runs a fixed chain of Fill_ steps that add
 * names, room status, person counts, paid amounts and cancel reasons to those same rows in place.
 * A step that catches an exception returns false, so Get skips the later steps and returns null;
 * the exceptional-cancel step's result is not checked. Item data, the country currency and the
 * person-count mode are loaded lazily once per instance and reused by later calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using EldeTro;
using EldeTro.Cache;

namespace GalvaRix.Reports
{
    /// <summary>
    /// One instance is bound to the constructor's item and language. Get can be called repeatedly:
    /// each call replaces _RetVal and sRptDesc, while the lazy caches built from _iItemId stay for
    /// the life of the instance.
    /// </summary>
    public class CRptOrders
    {
        /// <summary>
        /// Source of every query, parameter and translation used below.
        /// </summary>
        private BCDBInterface _DBInterface;
        /// <summary>
        /// Rows of the current Get call. Every Fill_ method reads and changes this list in place,
        /// so Get must create it before any of them run.
        /// </summary>
        private List<CRptOrders_Line> _RetVal;
        /// <summary>
        /// Item given to the constructor. The lazy caches (_Items, _iCountryCurrency, the
        /// person-count mode) key on this value, not on the iItemId passed to Get.
        /// </summary>
        private short _iItemId;
        private string _sRptDesc = "";
        private eLang_t _eLang;
        /// <summary>
        /// The value -1 means the country currency has not been read yet; _iCountryCurrency
        /// replaces it on first use.
        /// </summary>
        private short __iCountryCurrency = -1;
        #region Constructors
        public CRptOrders(BCDBInterface DBInterface, short iItemId, eLang_t eLang)
        {
            _DBInterface = DBInterface;
            _iItemId = iItemId;
            _eLang = eLang;
        }
        #endregion Constructors
        /// <summary>
        /// Empty until Get has run once; after that it holds the title built by the latest call.
        /// </summary>
        public string sRptDesc
        {
            get
            {
                return _sRptDesc;
            }
        }
        /// <summary>
        /// Translated again on every read; nothing is cached.
        /// </summary>
        public string sRptName
        {
            get
            {
                return _DBInterface.Translate("RptOrders", _eLang);
            }
        }
        /// <summary>
        /// Returns null when a fill step fails. The iItemId passed here must be the constructor
        /// item or one of its direct sons, because _Items is indexed with it before any try block
        /// and a missing key throws to the caller.
        /// </summary>
        public List<CRptOrders_Line> Get(short iItemId,
                                    short iItemBranchId,
                                    RptOrders_ByWhat_e eByWhat,
                                    eOrderLineType_t eOrderLineType,
                                    DateTime dtStart,
                                    DateTime dtEnd,
                                    short iOrderStatus,
                                    int iClientId,
                                    int iOrderId,
                                    bool bDetails,
                                    bool bExceptionalOrders,
                                    List<int> lstOrderIds)
        {
            bool bg = true;
            // The title is built before any data is read, so sRptDesc changes even when this call
            // later returns null.
            _sRptDesc = __RptName(iItemId, iItemBranchId, eByWhat, dtStart, dtEnd, iOrderStatus, iClientId, iOrderId, bDetails, bExceptionalOrders, lstOrderIds);
            // A new list each call, so a list returned by an earlier call is not altered by later
            // ones.
            _RetVal = new List<CRptOrders_Line>();
            DataSet ds;
            bxItemx ip = _Items[iItemId];
            // For a parent item only its sons are queried, each appending to the same _RetVal; the
            // parent itself is queried only when it has no sons.
            if (ip.Sons != null && ip.Sons.Count > 0)
            {
                foreach (bxItemx bx in ip.Sons.Values)
                {
                    ds = _DBInterface.dsRptOrders(bx.iItemId, iItemBranchId, eByWhat, eOrderLineType, dtStart, dtEnd, iOrderStatus, iClientId, iOrderId, lstOrderIds);
                    bg = Fill_list_by_ds(ds);
                }
            }
            else
            {
                ds = _DBInterface.dsRptOrders(iItemId, iItemBranchId, eByWhat, eOrderLineType, dtStart, dtEnd, iOrderStatus, iClientId, iOrderId, lstOrderIds);
                bg = Fill_list_by_ds(ds);
            }
            // Order matters: each step runs only while the previous ones succeeded, and
            // Fill_Exceptional_Cancels runs after Fill_CancelReason so that its text replaces the
            // remark on flagged lines.
            if (bg)
                bg = Fill_ClientName();
            if (bg)
                bg = Fill_NoLinaStatus();
            if (bg)
                bg = Fill_NoLinaPersons();
            if (bg && bDetails)
                bg = Fill_cPaid();
            if (bg && (iOrderStatus == 0) && bDetails)
                bg = Fill_CancelReason();
            // Its return value is not assigned to bg, so a failure inside it still lets Get return
            // the list.
            if (bg && (iOrderStatus == 0) && bExceptionalOrders)
                Fill_Exceptional_Cancels(dtStart, dtEnd);

            if (bg)
            {
                // Only when iOrderStatus is 0 and bExceptionalOrders is set is the list filtered
                // to lines with a non-empty sExceptional, which Fill_Exceptional_Cancels sets
                // together with sCancelReason. A line whose sExceptional is null is left out.
                return (iOrderStatus == 0 && bExceptionalOrders) ? _RetVal.Where(t => !string.IsNullOrEmpty(t.sExceptional)).ToList() : _RetVal ;
            }
            else
                return null;
        }
        /// <summary>
        /// Produces "title|subtitle" with a pipe between the two parts. For order 42 the result is
        /// the translated report name, a pipe, then the translated "Reservation" word followed by
        /// 42. Otherwise the subtitle holds the date basis, an optional client name and the two
        /// dates.
        /// </summary>
        private string __RptName(short iItemId, short iItemBranchId, RptOrders_ByWhat_e eByWhat
                               , DateTime dtStart, DateTime dtEnd
                               , short iOrderStatus, int iClientId, int iOrderId, bool bDetails, bool bExceptionalOrders, List<int> lstOrderIds)
        {
            string sRetVal = "";
            if (iOrderId > 0)
            {
                sRetVal = _DBInterface.Translate("RptOrders", _eLang);
                sRetVal += "|";
                sRetVal += string.Format("{0} {1}", _DBInterface.Translate("Reservation", _eLang), iOrderId);
            }
            else
            {
                // Only iOrderStatus 1 gives the orders title; 0 and every other value give the
                // canceled-orders title.
                sRetVal = (iOrderStatus == 1) ? _DBInterface.Translate("RptOrders", _eLang) : _DBInterface.Translate("rptCanceledOrders", _eLang);
                sRetVal += "|";
                // An eByWhat outside these five cases adds nothing, so the subtitle then starts
                // directly with " - ".
                switch (eByWhat)
                {
                    case RptOrders_ByWhat_e.By_dtCreated:
                        sRetVal += _DBInterface.Translate("by", _eLang) + " " + _DBInterface.Translate("dtCreated", _eLang);
                        break;
                    case RptOrders_ByWhat_e.By_dtEnd:
                        sRetVal += _DBInterface.Translate("by", _eLang) + " " + _DBInterface.Translate("dtEnd", _eLang);
                        break;
                    case RptOrders_ByWhat_e.By_dtRange:
                        sRetVal += _DBInterface.Translate("by", _eLang) + " " + _DBInterface.Translate("Range", _eLang);
                        break;
                    case RptOrders_ByWhat_e.By_dtStart:
                        sRetVal += _DBInterface.Translate("by", _eLang) + " " + _DBInterface.Translate("dtStart", _eLang);
                        break;
                    case RptOrders_ByWhat_e.By_dtUpdate:
                        sRetVal += _DBInterface.Translate("by", _eLang) + " " + _DBInterface.Translate("dtUpdate", _eLang);
                        break;
                }
                // The client is resolved under the parent of iItemId, read through
                // _DBInterface.Item rather than the cached _Items.
                if (iClientId > 0)
                {
                    CClientLight cl = new CClientLight(_DBInterface.Item(iItemId).iParentItemId, _DBInterface);
                    cl.iClientId = iClientId;
                    sRetVal += " - " + cl.sFullName;
                }
                sRetVal += " - ";
                // Both dates use the dd/MM/yyyy pattern, so any time of day is dropped from the
                // title.
                sRetVal += dtStart.ToString("dd/MM/yyyy") + " - " + dtEnd.ToString("dd/MM/yyyy");
            }
            return sRetVal;
        }
        /// <summary>
        /// Marks a line with up to three reasons, each as its own bit in iEXC: 2 when iFlag bit 5
        /// is set, 4 when the line's start is within 5 days after the line's update date, and 8 when
        /// any night overlaps a holiday. The reasons are joined in that order, for example
        /// "NotRefundable, CloseTo CheckInDate". Only lines with at least one reason get
        /// sCancelReason overwritten and sExceptional set.
        /// </summary>
        private bool Fill_Exceptional_Cancels(DateTime dtStart, DateTime dtEnd)
        {
            // False only when something inside the loop throws. The holiday query above the try is
            // not covered, so an exception there reaches Get's caller.
            bool bg = true;
            // These three hold translations for this call and are filled on first use, so each
            // text is normally looked up once per call, not once per line.
            string sNotRefundable = "";
            string sCloseToCheckIn = "";
            string sHolidaysEvents = "";

            // Holidays are read for the parent of the constructor item, from the report start to
            // five years after today; nights outside that window never match.
            List<bxHolidays> lstHolidays = _DBInterface.Holidays(_Items[_iItemId].iParentItemId, dtStart, DateTime.Today.AddYears(5));
            try
            {
                foreach (var rline in _RetVal)
                {
                    int iEXC = 0;
                    bool bEXC = false;
                    // These strings were written as dd/MM/yyyy by Fill_list_by_ds and are parsed
                    // back with the current culture. A culture that reads the month first gives
                    // wrong dates or throws, and a throw stops the loop with the rest of the lines
                    // unmarked.
                    DateTime dtRStart = Convert.ToDateTime(rline.sdtStart);
                    // The check-out date is the exclusive end of the nights scanned for holidays.
                    DateTime dtRStartReal = Convert.ToDateTime(rline.dtCheckOut);
                    // The update date is the point the start date is measured from.
                    DateTime dtRCreated = Convert.ToDateTime(rline.dtUpdate);


                    // special rates
                    if ((rline.iFlag & Convert.ToInt32(Math.Pow(2, 5))) > 0)
                    {
                        bEXC = true;
                        iEXC += 2;
                    }
                    // The comparison uses the line's own start. An update 3 days before it gives
                    // 3, which is at most 5, so bit 4 is set. A later update gives a negative
                    // value, which does not count.
                    double dDaysToStart = (dtRStart.Date - dtRCreated.Date).TotalDays;
                    if (dDaysToStart >= 0 && dDaysToStart <= 5)
                    {
                        bEXC = true;
                        iEXC += 4;
                    }
                    // holidays events

                    bool bHolidays = false;
                    // Example: start on day 10 and check-out on day 13 test days 10, 11 and 12
                    // against each holiday's inclusive range. The first hit sets bHolidays and
                    // ends both loops, so 8 is added at most once. When check-out equals start, no
                    // day is tested.
                    for (int iHoly = 0; !bHolidays && iHoly < lstHolidays.Count; iHoly++)
                    {
                        bxHolidays hly = lstHolidays[iHoly];
                        for (var dt = dtRStart; !bHolidays && dt < dtRStartReal; dt = dt.AddDays(1))
                        {
                            if (hly.dtStart <= dt && dt <= hly.dtEnd)
                            {
                                bEXC = true;
                                iEXC += 8;
                                bHolidays = true;
                            }
                        }
                    }


                    // accumulate strings
                    if (bEXC)
                    {
                        // Example: iEXC 10 (2 + 8) gives the not-refundable text, a comma, then
                        // the holidays text; the close-to-check-in part is skipped.
                        string _sCancelReason = "";
                        if ((iEXC & 2) > 0)
                        {
                            if (sNotRefundable.Length == 0)
                                sNotRefundable = _DBInterface.Translate("NotRefundable", _eLang);
                            _sCancelReason += sNotRefundable;
                        }
                        if ((iEXC & 4) > 0)
                        {
                            if (sCloseToCheckIn.Length == 0)
                                sCloseToCheckIn = _DBInterface.Translate("CloseTo", _eLang) + " " + _DBInterface.Translate("CheckInDate", _eLang);
                            if (_sCancelReason.Length > 0)
                                _sCancelReason += ", ";
                            _sCancelReason += sCloseToCheckIn;
                        }
                        if ((iEXC & 8) > 0)
                        {
                            if (sHolidaysEvents.Length == 0)
                                sHolidaysEvents = _DBInterface.Translate("HolidaysEvents", _eLang);
                            if (_sCancelReason.Length > 0)
                                _sCancelReason += ", ";
                            _sCancelReason += sHolidaysEvents;
                        }
                        // This replaces any remark text that Fill_CancelReason stored earlier for
                        // the same line.
                        rline.sCancelReason = _sCancelReason.ToString();
                        rline.sExceptional = rline.sCancelReason;
                    }
                }
            }
            catch
            {
                bg = false;
            }
            return bg;
        }
        /// <summary>
        /// Only lines with iStatus 0 are touched; each gets the remark stored for its order. The
        /// inner catch leaves sCancelReason unchanged when no remark is returned. There is one
        /// lookup per canceled line, with no cache.
        /// </summary>
        private bool Fill_CancelReason()
        {
            bool bg = true;
            try
            {
                foreach (var rline in _RetVal)
                {
                    if (rline.iStatus == 0)
                    {
                        bxtblRemarks remarks = _DBInterface.tblRemarks((short)rline.iItemId, etblTextRefType_t.Orders, rline.iOrderId);
                        try
                        { rline.sCancelReason = remarks.sRemark; }
                        catch { }
                    }
                }
            }
            catch
            {
                bg = false;
            }
            return bg;
        }
        /// <summary>
        /// Runs in two passes over _RetVal: the first sets cPrice_CountryCurrency on every line,
        /// and the second sets cPaid on line type 0 only, using the converted price or summed
        /// invoice rows. Any exception ends both passes and returns false.
        /// </summary>
        private bool Fill_cPaid()
        {
            bool bg = true;
            // Built once and indexed by currency inside the loop whenever a line lacks a usable
            // stored rate.
            CExchangeRates rates = new CExchangeRates(_DBInterface);
            try
            {
                //Bring price with countrys' currency
                bool bCancel = false;
                decimal cExRate = 1;
                short iCurrency;
                foreach (var item in _RetVal)
                {
                    iCurrency = (short)item.iCurrency;
                    // Compared with the lazily read country currency; when that parameter could
                    // not be read it is 0.
                    if (iCurrency != _iCountryCurrency)
                    {
                        try { cExRate = item.cExchangeRate; } catch { cExRate = 1; }
                        // A stored rate of 0 or 1 is treated as missing and looked up in the rate
                        // table. Only a rate found there is written back to the line; without
                        // one the price stays unconverted.
                        if (cExRate == 1 || cExRate == 0)
                        {
                            try { cExRate = Convert.ToDecimal(rates[iCurrency]); } catch { }
                            if (cExRate != 1 && cExRate != 0)
                                item.cExchangeRate = cExRate;
                            else
                                cExRate = 1;
                        }

                        // Example: cPrice 200 at a rate of 3.5 gives 700. When no usable rate was
                        // found, cExRate is 1 and the price is copied unchanged.
                        item.cPrice_CountryCurrency = item.cPrice * cExRate;
                    }
                    else
                        item.cPrice_CountryCurrency = item.cPrice;
                }
                // The parameter must equal the exact text "True". When it does, tender data
                // replaces invoice lines and the VAT deduction below is skipped.
                bCancel = _DBInterface.GetParam(_Items[_iItemId].iInvoiceItemId, "bRecieptsOnly") == true.ToString();

                foreach (var item in _RetVal)
                {
                    // Lines of other types keep cPaid at its default of 0.
                    if (item.iLineType == 0)
                    {
                        // A line marked paid counts as fully paid at its converted price.
                        if (item.bPaid)
                            item.cPaid = item.cPrice_CountryCurrency;
                        else if (Convert.ToDateTime(item.dtCheckOut) > DateTime.Today.AddMonths(-2))
                        {
                            DataSet ds;
                            // The fixed, very wide date range lets the query return every invoice
                            // of the order regardless of date. Unpaid lines whose check-out is two
                            // months or more in the past skip this and keep cPaid at 0.
                            if (!bCancel)
                                ds = _DBInterface.dsInvoiceHeaderLinesRpt(_Items[(short)item.iItemId].iInvoiceItemId, (short)item.iItemId, Convert.ToDateTime("2001-01-01"), Convert.ToDateTime("2101-01-01"), 0, 0, item.iOrderId, -1);
                            else
                                ds = _DBInterface.dsInvoiceHeaderTender(_Items[(short)item.iItemId].iInvoiceItemId, (short)item.iItemId, item.iOrderId);
                            decimal cPaid = 0;
                            foreach (DataRow dr in ds.Tables[0].Rows)
                            {
                                decimal cAmount = 0;
                                decimal cVatPrice = 0;
                                // A null or empty cell counts as 0 rather than failing the
                                // conversion.
                                if (!dr.IsNull("cAmount") && !string.IsNullOrEmpty(dr["cAmount"].ToString()))
                                    cAmount = Convert.ToDecimal(dr["cAmount"]);
                                if (!dr.IsNull("cVatPrice") && !string.IsNullOrEmpty(dr["cVatPrice"].ToString()))
                                    cVatPrice = Convert.ToDecimal(dr["cVatPrice"]);
                                // Bring service invoices (1) in a wo vat value
                                if (!bCancel)
                                {
                                    if (item.bPriceWithNoVat)
                                    {
                                        // Example: an amount of 117 with cVatPrice 17 counts as
                                        // 100 when the line's price is kept without VAT.
                                        cAmount -= cVatPrice;
                                    }
                                }

                                // Example: a type 0 invoice of 500 and a type 3 refund of 200 give
                                // cPaid 300; a row of any other type adds nothing.
                                switch (Convert.ToInt32(dr["iInvoiceType"]))
                                {
                                    case 3: //Refund - Need to Return to original values
                                        cAmount *= (-1);
                                        break;
                                    case 0:
                                    case 2: //Credit
                                        cAmount *= 1;
                                        break;
                                    default:
                                        cAmount *= 0;        // others are not counted
                                        break;
                                }
                                cPaid += cAmount;
                            }
                            item.cPaid = cPaid;
                        }
                    }
                }
            }
            catch (Exception)
            {
                bg = false;
            }
            return bg;
        }
        /// <summary>
        /// Applies only to lines with iResMode 7. Their adult and child counts are replaced by the
        /// order-level result of GetOrderPersons, which queries the order's adds again for every
        /// such line.
        /// </summary>
        private bool Fill_NoLinaPersons()
        {
            bool bg = true;
            try
            {
                foreach (var item in _RetVal)
                {
                    if (item.iResMode == 7)
                    {
                        Tuple<short, short> tp = GetOrderPersons((short)item.iItemId, item.iOrderId, (short)item.iLineType);
                        item.iAdults = tp.Item1;
                        item.iChilds = tp.Item2;
                        item.iInfants = 0;
                        // Infants are zeroed, so the person count is adults plus children; for
                        // example 2 and 1 give 3.
                        item.iPersons = item.iAdults + item.iChilds;
                    }
                }
            }
            catch
            {
                bg = false;
            }
            return bg;
        }
        /// <summary>
        /// For iResMode 7 lines with no positive room status, takes the lowest iRoomStatus over all
        /// activities with a positive iStatus across the order's adds. Example: active activities
        /// with room statuses 3 and 1 give 1.
        /// </summary>
        private bool Fill_NoLinaStatus()
        {
            bool bg = true;
            try
            {
                foreach (var item in _RetVal)
                {
                    if (item.iResMode == 7 && item.iRoomStatus <= 0)
                    {
                        // 999 marks that no qualifying activity was found; in that case the line
                        // keeps its status.
                        int iRoomStstus = 999;
                        List<bxAdds> lstAdds = _DBInterface.Adds((short)item.iItemId, item.iOrderId, (short)item.iLineType);
                        foreach (var adds in lstAdds)
                        {
                            List<bxActivities> lstAct = _DBInterface.Activities(adds.iItemId, adds.iLineId);
                            foreach (var act in lstAct)
                            {
                                if (act.iStatus > 0 && act.iRoomStatus < iRoomStstus)
                                    iRoomStstus = act.iRoomStatus;
                            }
                        }
                        if (iRoomStstus < 999)
                            item.iRoomStatus = iRoomStstus;
                    }
                }
            }
            catch
            {
                bg = false;
            }
            return bg;
        }

        #region Private Methods, and funcs

        /// <summary>
        /// Read once from the invoice item of the constructor item. A failed read stores 0, so it
        /// is not retried and no line currency matches it unless a line's currency is 0.
        /// </summary>
        private short _iCountryCurrency
        {
            get
            {
                if (__iCountryCurrency == -1)
                {
                    try
                    {
                        __iCountryCurrency = Convert.ToInt16(_DBInterface.GetParam(_Items[_iItemId].iInvoiceItemId, "iCountryCurrency"));
                    }
                    catch { __iCountryCurrency = 0; }
                }
                return __iCountryCurrency;
            }
        }
        /// <summary>
        /// Backing cache for _Items; null until its first read.
        /// </summary>
        private Dictionary<short, bxItemx> __Items;
        /// <summary>
        /// Holds the constructor item and its direct sons, keyed by item id; deeper descendants are
        /// not added. Dictionary.Add throws if two of them share an id.
        /// </summary>
        private Dictionary<short, bxItemx> _Items
        {
            get
            {
                if (__Items == null)
                {
                    bxItemx ip = _DBInterface.Item(_iItemId);
                    __Items = new Dictionary<short, bxItemx>();
                    __Items.Add(ip.iItemId, ip);
                    if (ip.Sons != null && ip.Sons.Count > 0)
                    {
                        foreach (bxItemx bx in ip.Sons.Values)
                        {
                            __Items.Add(bx.iItemId, bx);
                        }
                    }
                }
                return __Items;
            }
        }
        /// <summary>
        /// Fills client, clerk, agent and item names. Lookups are cached in dictionaries that live
        /// only for this call, so each client, clerk or agent is queried once however many lines
        /// share it.
        /// </summary>
        private bool Fill_ClientName()
        {
            bool bg = true;
            try
            {
                Dictionary<string, bxClientLight> dicCls = new Dictionary<string, bxClientLight>();
                Dictionary<int, string> dicClerks = new Dictionary<int, string>();
                Dictionary<int, string> dicAgents = new Dictionary<int, string>();
                bxItemx iple = null;
                bxClientLight cls;
                DataSet dsAPI;
                bool bSons = false;
                foreach (var item in _RetVal)
                {
                    // The item is re-read only when it differs from the previous line's, so rows
                    // grouped by item need fewer queries.
                    if (iple == null || iple.iItemId != item.iItemId)
                        iple = _DBInterface.Item((short)item.iItemId);
                    bSons = iple.Sons != null && iple.Sons.Count > 0;


                    if (item.iClientId > 0)
                    {
                        // The key joins parent item and client id, so the same client id under two
                        // parents is cached separately.
                        string sClient = iple.iParentItemId.ToString() + "~" + item.iClientId.ToString();
                        if (!dicCls.ContainsKey(sClient))
                        {
                            cls = _DBInterface.ClientLight(iple.iParentItemId, item.iClientId);
                            dicCls.Add(sClient, cls);
                        }
                        cls = dicCls[sClient];
                        item.sFullName = cls.sFullName;
                    }
                    if (item.iClerkId > 0)
                    {
                        if (!dicClerks.ContainsKey(item.iClerkId))
                        {

                            dsAPI = _DBInterface.dsUsers(iple.iRealParentItemId, item.iClerkId);
                            string sClerkName = "";
                            // When the user query returns no row, an empty name is cached and used
                            // for every line with that clerk.
                            try { sClerkName = dsAPI.Tables[0].Rows[0]["sFullName"].ToString(); }
                            catch { }
                            dicClerks.Add(item.iClerkId, sClerkName);
                        }
                        item.sClerkName = dicClerks[item.iClerkId];

                    }
                    else
                        item.sClerkName = "";
                    if (item.iAgentId > 0)
                    {
                        if (!dicAgents.ContainsKey(item.iAgentId))
                        {

                            // The agent's name is the full name of its linked client, which shares
                            // dicCls with line clients; an agent without a client is shown by its
                            // numeric id.
                            bxAgents ag = _DBInterface.Agent(iple.iParentItemId, (short)item.iAgentId);
                            try
                            {
                                if (ag.iClientId > 0)
                                {
                                    string sClient = iple.iParentItemId.ToString() + "~" + ag.iClientId.ToString();
                                    if (!dicCls.ContainsKey(sClient))
                                    {
                                        cls = _DBInterface.ClientLight(iple.iParentItemId, ag.iClientId);
                                        dicCls.Add(sClient, cls);
                                    }
                                    cls = dicCls[sClient];
                                    dicAgents.Add(item.iAgentId, cls.sFullName);
                                }
                                else
                                    dicAgents.Add(item.iAgentId, item.iAgentId.ToString());
                            }
                            catch { }
                        }
                        item.sAgent = dicAgents[item.iAgentId];
                    }
                    else
                        item.sAgent = "";

                    // The item name is filled only for item 1002 or for an item that has sons;
                    // other lines get an empty string.
                    item.sItemName = "";
                    if (item.iItemId == 1002 | bSons)
                        item.sItemName = iple.sName;
                }
            }
            catch
            {
                bg = false;
            }
            return bg;
        }
        /// <summary>
        /// Appends one line per row of every table in the dataset, read through each table's
        /// DefaultView, so the view's sort order carries over. On an exception the rows already
        /// appended stay in _RetVal and the method returns false.
        /// </summary>
        private bool Fill_list_by_ds(DataSet ds)
        {
            bool bg = true;
            try
            {
                CRptOrders_Line ol;
                for (int i = 0; i < ds.Tables.Count; i++)
                {
                    foreach (DataRowView dr in ds.Tables[i].DefaultView)
                    {
                        ol = new CRptOrders_Line();
                        ol.bPaid = Convert.ToBoolean(dr["bPaid"]);
                        ol.cDownPayment = Convert.ToDecimal(dr["cDownPayment"]);
                        ol.cExchangeRate = Convert.ToDecimal(dr["cExchangeRate"]);
                        ol.cPrice = Convert.ToDecimal(dr["cPrice"]);
                        // Dates are stored as dd/MM/yyyy strings, dropping the time; later steps
                        // parse these strings back.
                        ol.dtCheckOut = Convert.ToDateTime(dr["dtCheckOut"]).ToString("dd/MM/yyyy");
                        ol.dtUpdate = Convert.ToDateTime(dr["dtUpdate"]).ToString("dd/MM/yyyy");
                        ol.iResMode = Convert.ToInt32(dr["iResMode"]);
                        // Set to 7 when iResMode is 7 and to 1 for every other mode.
                        ol.i1Lina7NoLina = (ol.iResMode == 7) ? 7 : 1;
                        ol.iAdults = Convert.ToInt32(dr["iAdults"]);
                        ol.iAdvertiserId = Convert.ToInt32(dr["iAdvertiserId"]);
                        ol.iAgentId = Convert.ToInt32(dr["iAgentId"]);
                        // The two board columns may be missing or null; either case sets both to
                        // 0. Every other column here must exist and be non-null, or the load
                        // fails.
                        try
                        {
                            ol.iBoardBase = Convert.ToInt32(dr["iBoardBase"]);
                            ol.iMaxBoardBase = Convert.ToInt32(dr["iMaxBoardBase"]);
                        }
                        catch
                        {
                            ol.iBoardBase = ol.iMaxBoardBase = 0;
                        }
                        ol.iChilds = Convert.ToInt32(dr["iChilds"]);
                        ol.iClerkId = Convert.ToInt32(dr["iClerkId"]);
                        ol.iClientId = Convert.ToInt32(dr["iClientId"]);
                        ol.iCurrency = Convert.ToInt32(dr["iCurrency"]);
                        ol.iFlag = Convert.ToInt32(dr["iFlag"]);
                        ol.iInfants = Convert.ToInt32(dr["iInfants"]);
                        ol.iItemId = Convert.ToInt32(dr["iItemId"]);
                        ol.iLineType = Convert.ToInt32(dr["iLineType"]);
                        ol.iOrderId = Convert.ToInt32(dr["iOrderId"]);
                        ol.iPersons = Convert.ToInt32(dr["iPersons"]);
                        ol.iRooms = Convert.ToInt32(dr["iRooms"]);
                        ol.iRoomStatus = Convert.ToInt32(dr["iRoomStatus"]);
                        ol.iSalesSegment = Convert.ToInt32(dr["iSalesSegment"]);
                        ol.iStatus = Convert.ToInt32(dr["iStatus"]);
                        ol.R_dtStart = Convert.ToDateTime(dr["R_dtStart"]).ToString("dd/MM/yyyy");
                        ol.sdtCreated = Convert.ToDateTime(dr["dtCreated"]).ToString("dd/MM/yyyy");
                        ol.sdtStart = Convert.ToDateTime(dr["dtStart"]).ToString("dd/MM/yyyy");
                        ol.bPriceWithNoVat = Convert.ToBoolean(dr["bPriceWithNoVat"]);
                        _RetVal.Add(ol);
                    }
                }
            }
            catch
            {
                bg = false;
            }
            return bg;
        }
        private eAttrBoard_CalcPersonsToOrderBy_t ___eAttrBoard_CalcPersonsToOrderBy;
        /// <summary>
        /// Read once per instance. RoomCategory is the default, and only the exact parameter value
        /// "1" selects ExtraType; a failed read keeps RoomCategory.
        /// </summary>
        private eAttrBoard_CalcPersonsToOrderBy_t _eAttrBoard_CalcPersonsToOrderBy
        {
            get
            {
                if (!b_eAttrBoard_CalcPersonsToOrderBy_Set)
                {
                    ___eAttrBoard_CalcPersonsToOrderBy = eAttrBoard_CalcPersonsToOrderBy_t.RoomCategory;
                    try
                    {
                        if (_DBInterface.GetParam(_Items[_iItemId].iParentItemId, "AttrBoard_CalcPersonsBy") == "1")
                            ___eAttrBoard_CalcPersonsToOrderBy = eAttrBoard_CalcPersonsToOrderBy_t.ExtraType;
                    }
                    catch { }
                    b_eAttrBoard_CalcPersonsToOrderBy_Set = true;
                }
                return ___eAttrBoard_CalcPersonsToOrderBy;
            }
        }
        /// <summary>
        /// Tracks whether the mode has been read, since the enum field has no unset value of its
        /// own.
        /// </summary>
        private bool b_eAttrBoard_CalcPersonsToOrderBy_Set = false;
        /// <summary>
        /// Returns (adults, children) for one order line from its adds. Package members first raise
        /// their header's counts, then only non-package lines and headers are counted, as a maximum
        /// per line or a maximum of per-extra-type sums depending on the mode. On any exception the
        /// counts reached so far are returned, at worst (0, 0).
        /// </summary>
        private Tuple<short, short> GetOrderPersons(short iItemId, int iOrderId, short iLineType)
        {
            eAttrBoard_CalcPersonsToOrderBy_t calcP = _eAttrBoard_CalcPersonsToOrderBy;
            List<bxAdds> lstAdds = _DBInterface.Adds(iItemId, iOrderId, iLineType);

            // Bring Package Header lines to the top
            lstAdds = lstAdds.OrderByDescending(t => t.bIsPackageHeader).ToList();

            // accumulate persons for packages
            Dictionary<int, Tuple<short, short>> dic = new Dictionary<int, Tuple<short, short>>();
            short iOrderAdults = 0;
            short iOrderChilds = 0;

            try
            {
                // Bring Maximum Persons Number to 'Package Header' Line
                // <Key=LineId, Value=index in list>
                try
                {
                    Dictionary<int, int> dic1 = new Dictionary<int, int>();
                    // Headers are sorted first, and the sort keeps the original order among
                    // equals, so each header's index is in dic1 before its members are reached; a
                    // member whose header is absent is ignored.
                    for (int i = 0; i < lstAdds.Count; i++)
                    {
                        var oAdd = lstAdds[i];

                        bool bIsPackageHeader = oAdd.bIsPackageHeader;
                        int iPackageId = oAdd.iPackageId;
                        short iPersons = oAdd.iQty;
                        short iAdults = oAdd.iQty_Adult;
                        short iChilds = oAdd.iQty_Child;
                        int iLineId = oAdd.iLineId;
                        int iPackageParentLineId = oAdd.iPackageParentLineId;

                        // A repeated header line id makes Add throw; the inner catch then stops
                        // the raising for the remaining lines but keeps the counting below.
                        if (bIsPackageHeader)
                            dic1.Add(iLineId, i);

                        else if (iPackageId > 0 && dic1.ContainsKey(iPackageParentLineId))
                        {
                            // Each header is raised to the largest member quantity. The adult and
                            // child checks compare against the member's own adult and child
                            // counts.
                            if (Convert.ToInt16(lstAdds[dic1[iPackageParentLineId]].iQty) < iPersons)
                                lstAdds[dic1[iPackageParentLineId]].iQty = iPersons;
                            if (Convert.ToInt16(lstAdds[dic1[iPackageParentLineId]].iQty_Adult) < iAdults)
                                lstAdds[dic1[iPackageParentLineId]].iQty_Adult = iAdults;
                            if (Convert.ToInt16(lstAdds[dic1[iPackageParentLineId]].iQty_Child) < iChilds)
                                lstAdds[dic1[iPackageParentLineId]].iQty_Child = iChilds;
                        }
                    }
                }
                catch (Exception) { }

                // Leave only rooms lines
                lstAdds = lstAdds.Where(t => t.iPackageId == 0 || (t.iPackageId > 0 && t.bIsPackageHeader)).ToList();

                for (int i = 0; i < lstAdds.Count; i++)
                {
                    var oAdd = lstAdds[i];
                    short iPersons = oAdd.iQty;

                    short iAdults = oAdd.iQty_Adult;
                    // A line without an adult count treats its whole quantity as adults; for
                    // example quantity 3 with 0 adults counts 3 adults.
                    if (iAdults == 0) iAdults = iPersons;
                    short iChilds = oAdd.iQty_Child;

                    // Example: two rooms of the same type with 2 and 3 adults give 3 adults by
                    // room category but 5 by extra type, since the extra-type mode sums lines that
                    // share a type.
                    if (calcP == eAttrBoard_CalcPersonsToOrderBy_t.RoomCategory)
                    {
                        if (iOrderAdults < iAdults)
                            iOrderAdults = iAdults;
                        if (iOrderChilds < iChilds)
                            iOrderChilds = iChilds;
                    }
                    else // by extra type
                    {
                        int iExtraId = oAdd.iExtraId;
                        bxItemExtrasPriceList bx = _DBInterface.ItemExtrasPriceList(oAdd.iItemId, iExtraId);

                        // Lines are grouped by extra type, falling back to the sub-department id
                        // when the extra type is not positive.
                        short wExtraType = (bx.iExtraType > 0) ? bx.iExtraType : bx.iSubDeptId;

                        if (dic.ContainsKey(wExtraType))
                        {
                            short _iAdults = 0;
                            short _iChilds = 0;
                            _iAdults = dic[wExtraType].Item1;
                            _iChilds = dic[wExtraType].Item2;

                            _iAdults += iAdults;
                            _iChilds += iChilds;
                            dic[wExtraType] = new Tuple<short, short>(_iAdults, _iChilds);
                        }
                        else
                        {
                            dic.Add(wExtraType, new Tuple<short, short>(iAdults, iChilds));
                        }

                        // The order totals become the largest running sum over all types seen so
                        // far, so they never decrease as lines are added.
                        foreach (var sh in dic.Values)
                        {
                            if (iOrderAdults < sh.Item1)
                                iOrderAdults = sh.Item1;
                            if (iOrderChilds < sh.Item2)
                                iOrderChilds = sh.Item2;
                        }
                    }
                }

            }
            catch
            {
            }
            return new Tuple<short, short>(iOrderAdults, iOrderChilds);
        }
        #endregion Private Methods, and funcs
    }
    /// <summary>
    /// One report row. CRptOrders fills it from a dataset row and then adds names, statuses, person
    /// counts and amounts in place; dates are held as dd/MM/yyyy strings.
    /// </summary>
    public class CRptOrders_Line
    {
        #region Public

        public int iItemId;
        public string sItemName;
        public int iLineType;
        public int iOrderId;
        public int iStatus;
        public string sStatus;
        public int iRoomStatus;
        public string sRoomStatus;
        /// <summary>
        /// Set only by the exceptional-cancel step, to the same text as sCancelReason; Get's
        /// exceptional filter keeps only rows where it is not empty.
        /// </summary>
        public string sExceptional;
        public int iRooms;
        public int iPersons;
        public int iClientId;
        public decimal cPrice;
        public decimal cDownPayment;
        public string sdtStart;
        public string sdtCreated;
        public string sFullName;
        public int iCurrency;
        public int iClerkId;
        public string sClerkName;
        public string dtUpdate;
        public string dtCheckOut;
        public int iNights;
        public bool bPaid;
        /// <summary>
        /// Set only for line type 0: the converted price when paid, otherwise the signed sum of
        /// qualifying invoice rows.
        /// </summary>
        public decimal cPaid;
        /// <summary>
        /// cPrice multiplied by the line's exchange rate, or cPrice itself when the line is already
        /// in the country currency.
        /// </summary>
        public decimal cPrice_CountryCurrency;
        public decimal cExchangeRate;
        public int iSalesSegment;
        public int iAdvertiserId;
        public int iResMode;
        /// <summary>
        /// 7 when iResMode is 7 and 1 otherwise, derived at load time.
        /// </summary>
        public int i1Lina7NoLina;
        public int iAgentId;
        public string sAgent;
        public int iAdults;
        public int iChilds;
        public int iInfants;
        public int iBoardBase;
        public int iMaxBoardBase;
        public int iFlag;
        public string R_dtStart;
        public string sCancelReason;
        public bool bPriceWithNoVat;
        #endregion Public
    }

    /// <summary>
    /// Plain holder of two amounts; the empty constructor leaves both at zero.
    /// </summary>
    public class COrderInv
    {
        public decimal cAmount;
        public decimal cAmountIncVat;
        public COrderInv()
        {
        }
    }

    /// <summary>
    /// Plain holder of two flags; the empty constructor leaves both false.
    /// </summary>
    public class COrderCoupon
    {
        public bool bCoupon;
        public bool bCouponRecieved;
        public COrderCoupon()
        {
        }
    }

}
