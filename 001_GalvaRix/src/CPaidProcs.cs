/*
 * Decides whether the reservation lines of an order count as paid and records the result through
 * BCDBInterface.Res_Mark_Paid. Static entry points work out which reservations an invoice touches
 * and pass each one to the instance Upd_Paid_Marks. For some change types that method only clears
 * marks. For the others it compares what the order needs (rooms plus extras, with VAT and
 * travel-agent adjustments) against what was invoiced or receipted. A whole-order match marks the
 * reservation paid; otherwise amounts are summed per reservation line in an in-memory table and
 * only matching lines are marked, with exceptions in that method turned into false.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EldeTro;
using RalteRia.Data;
using System.Data.SqlClient;


namespace GalvaRix
{
    /// <summary>
    /// The only state is the database interface given to the constructor; the static overloads
    /// build a new instance around the caller's interface for each call.
    /// </summary>
    public class CPaidProcs
    {
        /// <summary>
        /// Every query and paid-mark update in this class goes through this interface.
        /// </summary>
        BCDBInterface _DBInterface;

        public CPaidProcs(BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
        }

        /// <summary>
        /// Pass-through to the database interface; the returned DataSet is not processed here.
        /// </summary>
        public DataSet dsPaidPerOrder(short iItemId, int iOrderId)
        {
            return _DBInterface.dsPaidPerOrder(iItemId, iOrderId);
        }

        public DataSet dsReservationAmount_ToPay(short iItemId, int iOrderId)
        {
            return _DBInterface.dsReservationAmount_ToPay(iItemId, iOrderId);
        }

        /// <summary>
        /// Applies paid marks for each reservation an invoice refers to. When the invoice header
        /// has both a reservation item and an order, only that reservation is updated. Otherwise
        /// the invoice lines whose base document is a reservation are collected and each distinct
        /// one is updated. In every update the invoice's own iItemId is passed as the item whose
        /// parameters are read.
        /// </summary>
        public static bool Upd_Paid_Marks(BCDBInterface Data, BBCInvoice Invoice, eResPaidMark_WhatChanged_t eResPaidMark_WhatChanged)
        {
            bool bInvoiceSuccedded = false;
            // Relies on the enum's numeric order: values below CREDIT100 are processed, while
            // CREDIT100 and anything after it go to the else branch and succeed without touching
            // the database.
            if (Invoice.eInvoiceType < eInvoiceType_t.CREDIT100)
            {
                bInvoiceSuccedded = true;
                if (Invoice.iResItemId > 0 && Invoice.iOrderId > 0)
                {
                    bInvoiceSuccedded = CPaidProcs.Upd_Paid_Marks(Data, Invoice.iItemId, Invoice.iResItemId,
                        Invoice.iOrderId, eResPaidMark_WhatChanged, 0);
                }
                else
                {
                    // Keyed by "resItemId~baseDocId", so a reservation that appears on several
                    // invoice lines is updated once; key and value are the same string. Example:
                    // two lines for item 3 doc 500 and one for item 3 doc 501 give two entries,
                    // 3~500 and 3~501.
                    Dictionary<string, string> dicResDocIds = new Dictionary<string, string>();
                    for (int i = 0; i < Invoice.lstInvoiceLines.Count; i++)
                    {                        
                        GalvaRix.Invoice.CInvoiceLine objLine = Invoice.lstInvoiceLines[i];
                        if (objLine.eTaxBaseDocType == eTaxBaseDocType_t.Reservation &&
                            !dicResDocIds.ContainsKey(objLine.iResItemId.ToString() + "~" + objLine.iBaseDocId.ToString()))
                        {
                            dicResDocIds.Add(objLine.iResItemId.ToString() + "~" + objLine.iBaseDocId.ToString(),
                                objLine.iResItemId.ToString() + "~" + objLine.iBaseDocId.ToString());
                        }
                    }

                    foreach (KeyValuePair<string, string> pr in dicResDocIds)
                    {
                        // Splits the stored value back into the reservation item id and the order
                        // id used for the update.
                        string[] sParams = pr.Value.Split(Convert.ToChar("~"));
                        // Once one reservation fails, the remaining ones are skipped and false is
                        // returned; if there are no reservation lines at all, the result stays
                        // true.
                        if (bInvoiceSuccedded)
                        {
                            bInvoiceSuccedded = CPaidProcs.Upd_Paid_Marks(Data, Invoice.iItemId, Convert.ToInt16(sParams[0]),
                                Convert.ToInt32(sParams[1]), eResPaidMark_WhatChanged, 0);
                        }
                    }
                }
            }
            else
            {
                    bInvoiceSuccedded = true;
            }

            return bInvoiceSuccedded;
        }
        /// <summary>
        /// Convenience overloads pass 0 for iReservationsLineId; the static ones wrap Data in a new
        /// CPaidProcs and run the same instance logic.
        /// </summary>
        public bool Upd_Paid_Marks(short iInvoiceItemId, short iItemId, int iOrderId, eResPaidMark_WhatChanged_t eResPaidMark_WhatChanged)
        {
            return Upd_Paid_Marks(iInvoiceItemId, iItemId, iOrderId, eResPaidMark_WhatChanged, 0);
        }
        public static bool Upd_Paid_Marks(BCDBInterface Data, short iInvoiceItemId, short iItemId, int iOrderId, eResPaidMark_WhatChanged_t eResPaidMark_WhatChanged)
        {
            return Upd_Paid_Marks(Data, iInvoiceItemId, iItemId, iOrderId, eResPaidMark_WhatChanged, 0);
        }

        public static bool Upd_Paid_Marks(BCDBInterface Data, short iInvoiceItemId, short iItemId, int iOrderId, eResPaidMark_WhatChanged_t eResPaidMark_WhatChanged, int iReservationsLineId)
        {
            CPaidProcs objPaidProcs = new CPaidProcs(Data);
            return objPaidProcs.Upd_Paid_Marks(iInvoiceItemId, iItemId, iOrderId, eResPaidMark_WhatChanged, iReservationsLineId);
        }
        /// <summary>
        /// Change types that invalidate payment state only clear marks, through a named
        /// Res_Mark_Paid mode with an empty id array. All other change types take the default
        /// branch and recompute from the database.
        /// </summary>
        public bool Upd_Paid_Marks(short iInvoiceItemId, short iItemId, int iOrderId, eResPaidMark_WhatChanged_t eResPaidMark_WhatChanged, int iReservationsLineId)
        {
            // Column 0 of the dsInvRes, dsInvAdds, dsRes and dsAdds rows holds the reservation
            // line id that is matched against dsResLines.iResLineId.
            const int iLineIdCol = 0;
            int iLineId99;
            decimal cInv = 0;
            decimal cNeed = 0;
            decimal cIncVat, cDiscount = 0;
            DataSet ds, dsResLines, dsInvRes, dsInvAdds, dsRes, dsAdds;
            bool bInvoiceSuccedded = true;
            bool bLinesPriceWithNoVat = false;
            bool bInvoiceEqualOrLess = false;
            bool bPaidFound = false;
            bool bFind99 = false;
            bool bFind0 = false;
            int iPos99 = -1;
            int iPos0 = -1;

            // Stays empty except in the partial-payment branch, where it collects the line ids
            // sent with the BY_ARRAY mode.
            List<int> arrayResLineId = new List<int>();
            try
            {
                switch (eResPaidMark_WhatChanged)
                {
                    case eResPaidMark_WhatChanged_t.RoomExtrasAdded:
                    case eResPaidMark_WhatChanged_t.DebitRoom:
                        bInvoiceSuccedded = _DBInterface.Res_Mark_Paid(iItemId, "Zero_ROOM", iOrderId, iReservationsLineId, arrayResLineId.ToArray());
                        break;

                    case eResPaidMark_WhatChanged_t.Before_Create_Invoice_Credit:
                    case eResPaidMark_WhatChanged_t.Before_Res_Changed:
                        bInvoiceSuccedded = _DBInterface.Res_Mark_Paid(iItemId, "Zero_ALL_ROOMS", iOrderId, iReservationsLineId, arrayResLineId.ToArray());
                        break;

                    case eResPaidMark_WhatChanged_t.ResExtrasAdded:
                    case eResPaidMark_WhatChanged_t.DebitRes:
                        bInvoiceSuccedded = _DBInterface.Res_Mark_Paid(iItemId, "Zero_RES", iOrderId, iReservationsLineId, arrayResLineId.ToArray());
                        break;

                    // Every change type not listed above comes here for the full recalculation.
                    default:
                        #region Next case
                        // Receipts-only is read from the invoice item's parameters, not the
                        // reservation item's. It counts only when the stored text equals "True"
                        // exactly, the form bool.ToString produces; any other text, lowercase
                        // included, means invoices are used.
                        string sRecieptsOnly = _DBInterface.GetParam(iInvoiceItemId, "bRecieptsOnly");
                        bool bRecieptsOnly = sRecieptsOnly == true.ToString();

                        short iCurrency = 0;
                        try
                        {
                            // Country currency of the reservation item, left at 0 when the
                            // parameter is missing or not a short; rows in this currency count as
                            // base-currency amounts below.
                            iCurrency = Convert.ToInt16(_DBInterface.GetParam(iItemId, "iCountryCurrency"));
                        }
                        catch { }

                        DataSet dsResHeader = _DBInterface.dsResHeader(iItemId, iOrderId, 0);
                        // A missing header row or value leaves the discount at 0; the discount is
                        // passed to every dsResLines_Paid query.
                        try { cDiscount = Convert.ToDecimal(dsResHeader.Tables[0].Rows[0]["cDiscount"]); }
                        catch { }                        

                        #region Vat Issues of Clients
                        int iClientId = 0;
                        int iPayClientId = 0;
                        bool bCalcVat = false;
                        bool bPriceWithNoVat = false;
                        decimal cVat = 0;

                        try
                        {
                            // These are read in order inside one try: if bPriceWithNoVat fails,
                            // both client ids stay 0, and the VAT adjustment below then stays off.
                            bPriceWithNoVat = Convert.ToBoolean(dsResHeader.Tables[0].Rows[0]["bPriceWithNoVat"]);
                            iClientId = Convert.ToInt32(dsResHeader.Tables[0].Rows[0]["iClientId"]);
                            iPayClientId = Convert.ToInt32(dsResHeader.Tables[0].Rows[0]["iPayClientId"]);
                        }
                        catch { }

                        #region Calc if is No Vat
                        try
                        {
                            // VAT is added back only when all of these hold: the reservation is
                            // priced without VAT, a separate paying client is set, that paying
                            // client is flagged bClientNoVat and the booking client is not. Any
                            // exception while loading a client leaves bCalcVat false.
                            if (bPriceWithNoVat)
                            {
                                if (iPayClientId > 0 && iPayClientId != iClientId)
                                {
                                    if (new CClientLight(iItemId, _DBInterface) { iClientId = iPayClientId }.bClientNoVat)
                                    {
                                        if (!new CClientLight(iItemId, _DBInterface) { iClientId = iClientId }.bClientNoVat)
                                        {
                                            bCalcVat = true;
                                        }
                                    }
                                }
                            }
                        }catch { }
                        #endregion

                        if (bCalcVat)
                        {
                            try
                            {
                                // The VAT rate comes from the invoice item's parameters. If it
                                // cannot be read it stays 0, so every (1 + cVat / 100) factor
                                // below becomes 1.
                                cVat = Convert.ToDecimal(_DBInterface.GetParam(iInvoiceItemId, "cVat"));
                            }catch { }

                        }

                        short iAgentId = 0;
                        try
                        {
                            iAgentId = Convert.ToInt16(dsResHeader.Tables[0].Rows[0]["iAgentId"]);
                        }
                        catch { }
                        // The agent object is always built, but it only gets the header's agent id
                        // when that id is positive; the travel-agent percentage checks below read
                        // objAgent.iAgentId.
                        CAgentLignt objAgent = new CAgentLignt(_DBInterface, iItemId);
                        if (iAgentId > 0)
                        {
                            objAgent.iAgentId = iAgentId;
                        }
                        #endregion

#region Calculate str_Paid_Per_Order and str_Paid_Per_Order_byReciept Columns -> Calculate base tax curruncy possition
                        //CurrencyId of Invoice                        
                        bool bBaseCurrencyPayment = true;
                        // Needed amount for extras. It starts as the adds query's cAmount and is
                        // replaced by room extras plus reservation extras when both of those
                        // columns can be read.
                        decimal cAmountRetails = 0;



                        // Working table of the order's reservation lines. Its bPaid, cInv and
                        // cNeed columns are filled in memory below and decide which lines get
                        // marked paid.
                        dsResLines = _DBInterface.dsResLines_Paid("Order_iResLineId_List", iItemId, iOrderId, iCurrency, cDiscount);
                        DataSet dsNeedPerOrderRooms = _DBInterface.dsResLines_Paid("Need_Per_Order_Rooms", iItemId, iOrderId, iCurrency, cDiscount);

                        cNeed = 0;
                        // Only the first row's flag and amount feed cNeed, but every row is
                        // checked for currency. Example: cAmount 100 with cVat 17 and bCalcVat set
                        // gives 117, and a travel agent at 10% then brings it to 105.3.
                        if (dsNeedPerOrderRooms.Tables[0].Rows.Count > 0)
                        {
                            bLinesPriceWithNoVat = Convert.ToBoolean(dsNeedPerOrderRooms.Tables[0].Rows[0]["bPriceWithNoVat"]);
                            cNeed = Convert.ToDecimal(dsNeedPerOrderRooms.Tables[0].Rows[0]["cAmount"]);
                            if (bLinesPriceWithNoVat && bCalcVat)
                            {
                                cNeed = cNeed * (1 + cVat / 100);
                                dsNeedPerOrderRooms.Tables[0].Rows[0]["cAmount"] = cNeed; 
                            }
                            if (objAgent.iAgentId > 0 && objAgent.eAgentType == eAgentType_t.TravelAgnet &&
                                objAgent.cAgentPercent > 0)
                            {
                                cNeed = cNeed - (cNeed * objAgent.cAgentPercent / 100);
                            }

                            for (int iPass = 0; iPass < dsNeedPerOrderRooms.Tables[0].Rows.Count; iPass++)
                            {
                                // Once any row's currency differs from the country currency, the
                                // flag stays false for the rest of the calculation.
                                if (bBaseCurrencyPayment) bBaseCurrencyPayment = iCurrency == Convert.ToInt16(dsNeedPerOrderRooms.Tables[0].Rows[iPass]["iCurrency"]);
                            }
                        }


                        DataSet dsNeedPerOrderAdds = _DBInterface.dsResLines_Paid("Need_Per_Order_Adds", iItemId, iOrderId, iCurrency, cDiscount);
                        decimal cAmount_RoomsExtras = 0;
                        decimal cAmount_ResExtras = 0;
                        cAmount_ResExtras = 0;
                        if (dsNeedPerOrderAdds.Tables[0].Rows.Count > 0)
                        {
                            // When extras exist, their bPriceWithNoVat flag replaces the one read
                            // for rooms. This final flag decides which paid column, no-VAT or
                            // inc-VAT, is read later.
                            bLinesPriceWithNoVat = Convert.ToBoolean(dsNeedPerOrderAdds.Tables[0].Rows[0]["bPriceWithNoVat"]);
                            cAmountRetails = Convert.ToDecimal(dsNeedPerOrderAdds.Tables[0].Rows[0]["cAmount"]);
                            if (bLinesPriceWithNoVat && bCalcVat)
                            {
                                // The VAT-adjusted extras amount is written back into the row
                                // because the try block below reads cAmount_ResExtras from the row
                                // again.
                                cAmount_ResExtras = Convert.ToDecimal(dsNeedPerOrderAdds.Tables[0].Rows[0]["cAmount_ResExtras"]);
                                cAmount_ResExtras = cAmount_ResExtras * (1 + cVat / 100);
                                dsNeedPerOrderAdds.Tables[0].Rows[0]["cAmount_ResExtras"] = cAmount_ResExtras;
                            }
                            try
                            {
                                cAmount_RoomsExtras = Convert.ToDecimal(dsNeedPerOrderAdds.Tables[0].Rows[0]["cAmount_RoomsExtras"]);
                                cAmount_ResExtras = Convert.ToDecimal(dsNeedPerOrderAdds.Tables[0].Rows[0]["cAmount_ResExtras"]);
                                if (objAgent.iAgentId > 0 && objAgent.eAgentType == eAgentType_t.TravelAgnet &&
                                    objAgent.cAgentPercent > 0)
                                {
                                    // The agent percentage reduces reservation extras only; room
                                    // extras are taken at face value.
                                    cAmount_ResExtras = cAmount_ResExtras - (cAmount_ResExtras * objAgent.cAgentPercent / 100);
                                }
                                // Reached only if both extras columns convert; otherwise
                                // cAmountRetails keeps the plain cAmount read above.
                                cAmountRetails = cAmount_RoomsExtras + cAmount_ResExtras;
                            }
                            catch { }

                            // This loop checks the extras set against the country currency.
                            for (int iPass = 0; iPass < dsNeedPerOrderAdds.Tables[0].Rows.Count; iPass++)
                            {
                                if (bBaseCurrencyPayment) bBaseCurrencyPayment = iCurrency == Convert.ToInt16(dsNeedPerOrderAdds.Tables[0].Rows[iPass]["iCurrency"]);
                            }
                        }

                        // Paid total for the order comes from invoices when not receipts-only,
                        // with the column picked by bLinesPriceWithNoVat, and from receipts
                        // otherwise. Both branches need at least one row, because an empty result
                        // throws and the outer catch returns false.
                        cIncVat = 0;
                        #region Not Reciepts Only
                        if (!bRecieptsOnly)
                        {
                            ds = _DBInterface.dsResLines_Paid("Paid_Per_Order", iItemId, iOrderId, iCurrency, cDiscount);
                            if (bLinesPriceWithNoVat)
                            {
                                cIncVat = Convert.ToDecimal(ds.Tables[0].Rows[0]["cAmountNoVat"]);
                            }
                            else
                            {
                                cIncVat = Convert.ToDecimal(ds.Tables[0].Rows[0]["cAmountIncVat"]);
                            }
                        }
                        #endregion
                        #region Reciepts Only
                        else
                        {
                            ds = _DBInterface.dsResLines_Paid("Paid_Per_Order_by_Reciepts", iItemId, iOrderId, iCurrency, cDiscount);
                            cIncVat = Convert.ToDecimal(ds.Tables[0].Rows[0]["cAmount"]);
                        }
                        #endregion


                        try
                        {
                            // Each paid row must be in a single currency (iMinCurrency equal to
                            // iMaxCurrency) for the payment to count as base-currency; a read
                            // failure leaves the flag unchanged.
                            for (int iPass = 0; iPass < ds.Tables[0].Rows.Count; iPass++)
                            {
                                if (bBaseCurrencyPayment) bBaseCurrencyPayment = Convert.ToInt16(ds.Tables[0].Rows[iPass]["iMinCurrency"]) ==
                                        Convert.ToInt16(ds.Tables[0].Rows[iPass]["iMaxCurrency"]);
                            }
                        }
                        catch { }

                        // The relative tolerance is tighter for a single-currency payment than for
                        // a mixed one.
                        decimal _delta_Permitted_Base_Currency = bBaseCurrencyPayment ? Convert.ToDecimal(0.00001) : Convert.ToDecimal(0.00025);
                        // The absolute tolerance never drops below 2. Example: paid 1000 gives
                        // 0.01 or 0.25, both raised to 2, while paid 20000 in mixed currency gives
                        // 5.
                        decimal _Permitted_Error = Math.Max(2, cIncVat * _delta_Permitted_Base_Currency);
                        // The order counts as fully paid when need plus extras lies within the
                        // tolerance of the paid amount in either direction. Example: need 900,
                        // extras 100 and paid 1001.5 pass with a tolerance of 2.
                        bInvoiceEqualOrLess = Math.Abs((cNeed + cAmountRetails) - cIncVat) <= _Permitted_Error;
                        #region Different Currency Option

                        // Second chance, for mixed-currency orders only: if the gap is within a
                        // tenth of the paid amount (paid 1000 allows up to 100), need and paid are
                        // summed again per currency bucket.
                        if (!bBaseCurrencyPayment)
                        {
                            if (!bInvoiceEqualOrLess)
                            {
                                if (Math.Abs((cNeed + cAmountRetails) - cIncVat) <= (cIncVat / 10))
                                {                                    
                                    try
                                    {
                                        DataSet dsPaid_Per_Order_Group_by_Currency = _DBInterface.dsResLines_Paid("Paid_Per_Order_Group_by_Currency",
                                            iItemId, iOrderId, iCurrency, cDiscount);
                                        
                                        DataSet dsNeed_Per_Order_Group_by_Currency = _DBInterface.dsResLines_Paid("Need_Per_Order_Group_by_Currency",
                                            iItemId, iOrderId, iCurrency, cDiscount);
                                        DataSet dsAdds_Group_by_Currency = _DBInterface.dsResLines_Paid("Adds_Group_by_Currency",
                                            iItemId, iOrderId, iCurrency, cDiscount);

                                        decimal cSumPaidInBaseCurr = 0;
                                        decimal cSumPaidInForgCurr = 0;
                                        decimal cSumNeedInBaseCurr = 0;
                                        decimal cSumNeedInForgCurr = 0;

                                        for (int iCounter = 0; iCounter < dsPaid_Per_Order_Group_by_Currency.Tables[0].Rows.Count; iCounter++)
                                        {
                                            DataRow drPaid = dsPaid_Per_Order_Group_by_Currency.Tables[0].Rows[iCounter];
                                            short iCur = Convert.ToInt16(drPaid["iCurrency"]);
                                            decimal cAmountPerCurr = Convert.ToDecimal(drPaid["cAmount"]);

                                            // Amounts in the country currency go to the base
                                            // bucket; every other currency is pooled into one
                                            // foreign bucket.
                                            if (iCur == iCurrency)  cSumPaidInBaseCurr += cAmountPerCurr;
                                            else cSumPaidInForgCurr += cAmountPerCurr;
                                        }

                                        for (int iCounter = 0; iCounter < dsNeed_Per_Order_Group_by_Currency.Tables[0].Rows.Count; iCounter++)
                                        {
                                            DataRow drNeed = dsNeed_Per_Order_Group_by_Currency.Tables[0].Rows[iCounter];
                                            short iCur = Convert.ToInt16(drNeed["iCurrency"]);
                                            decimal cAmountPerCurr = Convert.ToDecimal(drNeed["cAmount"]);

                                            if (iCur == iCurrency) cSumNeedInBaseCurr += cAmountPerCurr;
                                            else cSumNeedInForgCurr += cAmountPerCurr;
                                        }

                                        for (int iCounter = 0; iCounter < dsAdds_Group_by_Currency.Tables[0].Rows.Count; iCounter++)
                                        {
                                            DataRow drAdds = dsAdds_Group_by_Currency.Tables[0].Rows[iCounter];
                                            short iCur = Convert.ToInt16(drAdds["iCurrency"]);
                                            decimal cAmountPerCurr = Convert.ToDecimal(drAdds["cAmount"]);

                                            // Extras are counted in the needed sums alongside room
                                            // needs.
                                            if (iCur == iCurrency) cSumNeedInBaseCurr += cAmountPerCurr;
                                            else cSumNeedInForgCurr += cAmountPerCurr;
                                        }


                                        _Permitted_Error = Math.Max(2, cIncVat * _delta_Permitted_Base_Currency);
                                        // Both buckets must match separately within the tolerance.
                                        // If any of these queries fails, the earlier false result
                                        // stands.
                                        bInvoiceEqualOrLess = Math.Abs(cSumNeedInBaseCurr - cSumPaidInBaseCurr) <= _Permitted_Error &&
                                                    Math.Abs(cSumNeedInForgCurr - cSumPaidInForgCurr) <= _Permitted_Error;

                                    }
                                    catch (Exception ex)
                                    {

                                    }
                                }
                            }
                        }
                        #endregion
#endregion

                        // Whole order matched, so every working line is flagged paid in memory;
                        // the reservation itself is marked below with SET_PAID_RES.
                        if (bInvoiceEqualOrLess)
                        {
                            for (int iPass = 0; iPass < dsResLines.Tables[0].Rows.Count; iPass++)
                            {
                                dsResLines.Tables[0].Rows[iPass]["bPaid"] = 1;
                            }
                        }
                        else
                        {
                            // No whole-order match, so per-line paid amounts are fetched from
                            // receipts or invoices, following the earlier choice, along with
                            // per-line needs for rooms and extras.
                            if (bRecieptsOnly)
                            {
                                dsInvRes = _DBInterface.dsResLines_Paid("PaidPerRoom_by_Reciepts", iItemId, iOrderId, iCurrency, cDiscount);
                                dsInvAdds = _DBInterface.dsResLines_Paid("Paid_Per_Adds_by_Reciepts", iItemId, iOrderId, iCurrency, cDiscount);
                            }
                            else
                            {
                                dsInvRes = _DBInterface.dsResLines_Paid("dsInvRes", iItemId, iOrderId, iCurrency, cDiscount);
                                dsInvAdds = _DBInterface.dsResLines_Paid("dsInvAdds", iItemId, iOrderId, iCurrency, cDiscount);
                            }
                            dsRes = _DBInterface.dsResLines_Paid("dsRes", iItemId, iOrderId, iCurrency, cDiscount);

                            //adding cVat for reservations that have Reservations.bPriceWithNoVat = true
                            //          is multiplying by (1 + cVat/100)
                            if (bCalcVat && dsRes != null && dsRes.Tables.Count > 0)
                            {
                                // Room needs get the VAT rate added under the same bCalcVat rule
                                // as the order totals; a row that fails to convert keeps its
                                // amount.
                                foreach (DataRow rRes in dsRes.Tables[0].Rows)
                                {
                                    try
                                    {
                                        rRes["cAmount"] = Convert.ToDecimal(rRes["cAmount"]) * (1 + cVat / 100);
                                    }catch { }
                                    
                                }
                            }
                            
                            dsAdds = _DBInterface.dsResLines_Paid("dsAdds", iItemId, iOrderId, iCurrency, cDiscount);
                            // Adds each invoiced room amount to cInv of the working line with the
                            // same id. Several invoice rows for one line add up, and ids with no
                            // working line are dropped.
                            for (int iPass = 0; iPass < dsInvRes.Tables[0].Rows.Count; iPass++)
                            {
                                iLineId99 = Convert.ToInt32(dsInvRes.Tables[0].Rows[iPass][iLineIdCol]);
                                if (bLinesPriceWithNoVat)
                                {
                                    cInv = Convert.ToDecimal(dsInvRes.Tables[0].Rows[iPass]["cAmountNoVat"]);
                                }
                                else
                                {
                                    cInv = Convert.ToDecimal(dsInvRes.Tables[0].Rows[iPass]["cAmountIncVat"]);
                                }
                                bFind0 = false;
                                iPos0 = 0;
                                // The counter moves on once more after the matching row before the
                                // loop stops, so it ends one past the match and is decremented
                                // below. Example: a match at row 2 leaves iPos0 at 3, which is
                                // corrected to 2.
                                for (int iPass0 = 0; !bFind0 && iPass0 < dsResLines.Tables[0].Rows.Count; iPass0++)
                                {

                                    bFind0 = Convert.ToInt32(dsResLines.Tables[0].Rows[iPass0]["iResLineId"]) == iLineId99;
                                    iPos0++;
                                }
                                if (bFind0)
                                {
                                    iPos0 = iPos0 - 1;
                                    dsResLines.Tables[0].Rows[iPos0]["cInv"] = Convert.ToDecimal(dsResLines.Tables[0].Rows[iPos0]["cInv"]) + cInv;
                                }
                            }

                            // The same matching for invoiced extras, also into cInv, so a line's
                            // invoiced total covers both rooms and extras.
                            for (int iPass = 0; iPass < dsInvAdds.Tables[0].Rows.Count; iPass++)
                            {
                                iLineId99 = Convert.ToInt32(dsInvAdds.Tables[0].Rows[iPass][iLineIdCol]);
                                if (bLinesPriceWithNoVat)
                                {
                                    cInv = Convert.ToDecimal(dsInvAdds.Tables[0].Rows[iPass]["cAmountNoVat"]);
                                }
                                else
                                {
                                    cInv = Convert.ToDecimal(dsInvAdds.Tables[0].Rows[iPass]["cAmountIncVat"]);
                                }
                                bFind0 = false;
                                iPos0 = 0;
                                for (int iPass0 = 0; !bFind0 && iPass0 < dsResLines.Tables[0].Rows.Count; iPass0++)
                                {

                                    bFind0 = Convert.ToInt32(dsResLines.Tables[0].Rows[iPass0]["iResLineId"]) == iLineId99;
                                    iPos0++;
                                }
                                if (bFind0)
                                {
                                    iPos0 = iPos0 - 1;
                                    dsResLines.Tables[0].Rows[iPos0]["cInv"] = Convert.ToDecimal(dsResLines.Tables[0].Rows[iPos0]["cInv"]) + cInv;
                                }
                            }

                            // Needs are summed into cNeed the same way, taking the amount from
                            // column 1 of the dsRes and then the dsAdds rows.
                            for (int iPass = 0; iPass < dsRes.Tables[0].Rows.Count; iPass++)
                            {
                                iLineId99 = Convert.ToInt32(dsRes.Tables[0].Rows[iPass][iLineIdCol]);
                                cNeed = Convert.ToDecimal(dsRes.Tables[0].Rows[iPass][1]);
                                bFind0 = false;
                                iPos0 = 0;
                                for (int iPass0 = 0; !bFind0 && iPass0 < dsResLines.Tables[0].Rows.Count; iPass0++)
                                {

                                    bFind0 = Convert.ToInt32(dsResLines.Tables[0].Rows[iPass0]["iResLineId"]) == iLineId99;
                                    iPos0++;
                                }
                                if (bFind0)
                                {
                                    iPos0 = iPos0 - 1;
                                    dsResLines.Tables[0].Rows[iPos0]["cNeed"] = Convert.ToDecimal(dsResLines.Tables[0].Rows[iPos0]["cNeed"]) + cNeed;
                                }
                            }

                            for (int iPass = 0; iPass < dsAdds.Tables[0].Rows.Count; iPass++)
                            {
                                iLineId99 = Convert.ToInt32(dsAdds.Tables[0].Rows[iPass][iLineIdCol]);
                                cNeed = Convert.ToDecimal(dsAdds.Tables[0].Rows[iPass][1]);
                                bFind0 = false;
                                iPos0 = 0;
                                for (int iPass0 = 0; !bFind0 && iPass0 < dsResLines.Tables[0].Rows.Count; iPass0++)
                                {

                                    bFind0 = Convert.ToInt32(dsResLines.Tables[0].Rows[iPass0]["iResLineId"]) == iLineId99;
                                    iPos0++;
                                }
                                if (bFind0)
                                {
                                    iPos0 = iPos0 - 1;
                                    dsResLines.Tables[0].Rows[iPos0]["cNeed"] = Convert.ToDecimal(dsResLines.Tables[0].Rows[iPos0]["cNeed"]) + cNeed;
                                }
                            }

                            //---------------------+
                            //If 0 > 99 Than 0+=99 +
                            //---------------------+
                            #region if 0 > 99 Than 0+=99
                            bFind99 = false;
                            // When rows with line id 0 and line id 99 both exist, the 99 row's
                            // cInv and cNeed are added to the 0 row and only its cInv is cleared.
                            // If an id occurs more than once, its last occurrence is used.
                            bFind0 = false;
                            iPos0 = -1;
                            iPos99 = -1;

                            for (int iPass = 0; iPass < dsResLines.Tables[0].Rows.Count; iPass++)
                            {
                                if (Convert.ToInt32(dsResLines.Tables[0].Rows[iPass]["iResLineId"]) == 0)
                                {
                                    bFind0 = true;
                                    iPos0 = iPass;
                                }
                                if (Convert.ToInt32(dsResLines.Tables[0].Rows[iPass]["iResLineId"]) == 99)
                                {
                                    bFind99 = true;
                                    iPos99 = iPass;
                                }
                            }

                            if (bFind0 && bFind99)
                            {
                                dsResLines.Tables[0].Rows[iPos0]["cInv"] = Convert.ToDecimal(dsResLines.Tables[0].Rows[iPos0]["cInv"]) +
                                    Convert.ToDecimal(dsResLines.Tables[0].Rows[iPos99]["cInv"]);
                                dsResLines.Tables[0].Rows[iPos0]["cNeed"] = Convert.ToDecimal(dsResLines.Tables[0].Rows[iPos0]["cNeed"]) +
                                    Convert.ToDecimal(dsResLines.Tables[0].Rows[iPos99]["cNeed"]);
                                dsResLines.Tables[0].Rows[iPos99]["cInv"] = 0;

                            }
                            #endregion
                            #region for (int iPass = 0; iPass < dsResLines.Tables[0].Rows.Count; iPass++)
                            // The per-line test is strict and has no floor of 2: |cNeed − cInv| <
                            // cInv × tolerance fraction. Example: cInv 1000 in base currency
                            // allows a gap under 0.01, and with cInv 0 or below no line can match.
                            for (int iPass = 0; iPass < dsResLines.Tables[0].Rows.Count; iPass++)
                            {
                                cInv = Convert.ToDecimal(dsResLines.Tables[0].Rows[iPass]["cInv"]);
                                cNeed = Convert.ToDecimal(dsResLines.Tables[0].Rows[iPass]["cNeed"]);

                                if (Math.Abs(cNeed - cInv) < (cInv * _delta_Permitted_Base_Currency))
                                {
                                    dsResLines.Tables[0].Rows[iPass]["bPaid"] = 1;
                                    bPaidFound = true;
                                }
                            }
                            #endregion
                        }

                        // There are three outcomes. A full match marks the reservation paid. No
                        // full match and no matching line clears all rooms. Otherwise only the
                        // matched lines are sent.
                        if (bInvoiceEqualOrLess)
                        {
                                #region and Invoice = base currency Than not_Paid -> Paid
                                bInvoiceSuccedded = _DBInterface.Res_Mark_Paid(iItemId, "SET_PAID_RES", iOrderId, iReservationsLineId, arrayResLineId.ToArray());
                                #endregion
                        }
                        else if (!bInvoiceEqualOrLess && !bPaidFound)
                        {
                                #region and Can Not Find Match Rooms to Paid Than All Rooms Marked not_Paid
                                bInvoiceSuccedded = _DBInterface.Res_Mark_Paid(iItemId, "Zero_ALL_ROOMS", iOrderId, iReservationsLineId, arrayResLineId.ToArray());
                                #endregion
                        }
                        if (!bInvoiceEqualOrLess & bPaidFound) //Payment Failed and Payment Done Partially - Set Remains To Done { and the Same to Extras }
                        {
                                // The ids sent come from the iLineId column of the rows flagged
                                // bPaid and go out with mode BY_ARRAY.
                                for (int iPass = 0; iPass < dsResLines.Tables[0].Rows.Count; iPass++)
                                {
                                    int iResLineId = Convert.ToInt32(dsResLines.Tables[0].Rows[iPass]["iLineId"]);
                                    int iLineId = Convert.ToInt32(dsResLines.Tables[0].Rows[iPass]["iResLineId"]);
                                    if (Convert.ToInt32(dsResLines.Tables[0].Rows[iPass]["bPaid"]) == 1) arrayResLineId.Add(iResLineId);
                                }
                                bInvoiceSuccedded = _DBInterface.Res_Mark_Paid(iItemId, "BY_ARRAY", iOrderId, iReservationsLineId, arrayResLineId.ToArray());
                        }
                        break;
                        #endregion
                }

            }
            catch (Exception ex)
            {
                // Any exception in the queries, conversions or mark calls ends up here and is
                // reported as false.
                bInvoiceSuccedded = false;
            }
            return bInvoiceSuccedded;
        }


        /// <summary>
        /// Pass-through to the database interface, with both the invoice item and the reservation
        /// item id.
        /// </summary>
        public DataSet dsPaidPerOrderByLine(short iInvoiceItemId, short iItemId, int iOrderId)
        {
            return _DBInterface.dsPaidPerOrderByLine(iInvoiceItemId, iItemId, iOrderId); ;
        }
    }

}
