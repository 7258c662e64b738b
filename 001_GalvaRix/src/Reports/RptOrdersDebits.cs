/*
 * Builds the orders-debits report: for each order it sums what was booked and what was invoiced or
 * credited, then decides whether the order counts as paid. The public Get overloads cover either a
 * date range with no order, or one order with both dates set to 2001-01-01. The private Get fans a
 * head-office item out over its child items. _Get calls _GetRes twice, once for regular and once
 * for monthly reservations, to fill the shared _dicResList. It then adds invoice amounts from
 * OrdersInv, coupon flags from OrdersCoupon and opening credits, and finally sets bPaid. Any
 * exception in _Get yields null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using RalteRia.Data.Response;
using EldeTro;

namespace GalvaRix.Reports
{
    public class RptOrdersDebits
    {
        private BCDBInterface _DBInterface;
        /// <summary>
        /// Keyed by item id and order id. _Get reassigns it on every call and OrdersInv reads it,
        /// so two calls overlapping on one instance would mix each other's results.
        /// </summary>
        Dictionary<EldeTro.COrderKey, CRptOrdersDebits> _dicResList;

        public RptOrdersDebits(BCDBInterface DBInterface)
        {
            _DBInterface = DBInterface;
        }

        /// <summary>
        /// Order id 0 means every order of the item within the range.
        /// </summary>
        public List<CRptOrdersDebits> Get(eRptOrdersDebits_Source_t eSource, Int16 iInvoiceItemId, Int16 iItemId, DateTime dtStart, DateTime dtEnd)
        {
            int iOrderId = 0;

            return Get(eSource, iInvoiceItemId, iItemId, dtStart, dtEnd, iOrderId);
        }

        public List<CRptOrdersDebits> Get(eRptOrdersDebits_Source_t eSource, Int16 iInvoiceItemId, Int16 iItemId, int iOrderId)
        {
            DateTime dtStart = Convert.ToDateTime("2001-01-01");
            DateTime dtEnd = Convert.ToDateTime("2001-01-01");

            return Get(eSource, iInvoiceItemId, iItemId, dtStart, dtEnd, iOrderId);
        }

        /// <summary>
        /// A head office with no order id is reported as the concatenation of its child items, each
        /// queried with its own invoice item id. A null from any child aborts the whole result,
        /// discarding rows already gathered. With an order id, even a head office is queried
        /// directly.
        /// </summary>
        private List<CRptOrdersDebits> Get(eRptOrdersDebits_Source_t eSource, Int16 iInvoiceItemId, Int16 iItemId, DateTime dtStart, DateTime dtEnd, int iOrderId)
        {
            CWhoAmI WhoAmIRow = _DBInterface.WhoAmI(iItemId);
            if (    
                    (iOrderId == 0) &&
                    (WhoAmIRow.bHeadOffice)
            )
            {
                EldeTro.Cache.bxItemx ItemRow = _DBInterface.Item(iItemId);
                List<CRptOrdersDebits> res = new List<CRptOrdersDebits>();
                foreach (var son in ItemRow.Sons.Values.ToList())
                {
                    List<CRptOrdersDebits> sonRes = _Get(eSource, son.iInvoiceItemId, son.iItemId, dtStart, dtEnd, iOrderId);
                    if (sonRes == null)
                    {
                        return null;
                    }
                    foreach (CRptOrdersDebits row in sonRes)
                    {
                        res.Add(row);
                    }
                }

                return res;
            }
            else
            {
                return _Get(eSource, iInvoiceItemId, iItemId, dtStart, dtEnd, iOrderId);
            }
        }

        /// <summary>
        /// Returns one row per order for a single item. OrdersInv relies on _dicResList already
        /// holding the reservations, which is why each pass calls _GetRes before it.
        /// </summary>
        private List<CRptOrdersDebits> _Get(eRptOrdersDebits_Source_t eSource, Int16 iInvoiceItemId, Int16 iItemId, DateTime dtStart, DateTime dtEnd, int iOrderId)
        {
            List<CRptOrdersDebits> resList;

            try
            {
                bool bPaymentOnCheckIn = false;
                bool bRecieptsOnly = false;
                bool bCouponCompany = false;
                decimal cVat = new decimal(0);
                CWhoAmI WhoAmIRow = _DBInterface.WhoAmI(iItemId);
                bool bMonthly = false;
                short iCurrencySILS = 0;

                // A missing or non-numeric parameter leaves cVat or iCurrencySILS at 0 instead of
                // failing the report.
                try
                {
                    cVat = Convert.ToDecimal(_DBInterface.GetParam(iInvoiceItemId, "cVat"));
                }
                catch { }
                try
                {
                    iCurrencySILS = Convert.ToInt16(_DBInterface.GetParam(iInvoiceItemId, "iCountryCurrency"));
                }
                catch { }


                // The Board source always counts as payment on check-in; other sources read the
                // item parameter, which must be exactly "1".
                if (eSource == eRptOrdersDebits_Source_t.Board)
                {
                    bPaymentOnCheckIn = true;
                }
                else
                {
                    bPaymentOnCheckIn = (_DBInterface.GetParam(iItemId, "bPaymentOnCheckIn") == "1");
                }

                // Compared with true.ToString(), i.e. "True", unlike the "1" test above.
                bRecieptsOnly = (_DBInterface.GetParam(iInvoiceItemId, "bRecieptsOnly") == true.ToString());

                // Pass 0 handles regular reservations and pass 1 handles monthly ones.
                for (int i = 0; i < 2; i++)
                {
                    bMonthly = (i == 1);

                    Dictionary<COrderKey, CRptOrdersDebits> dicResList;

                    dicResList = _GetRes(bMonthly, iItemId, WhoAmIRow.iParentItemId, WhoAmIRow.iClientsItemId, dtStart, dtEnd, bPaymentOnCheckIn, iOrderId, cVat);

                    // The first pass replaces the shared dictionary. The second pass only adds
                    // orders not already present, so an order found in both keeps its regular
                    // entry with bMonthlyReservations false.
                    if (i == 0)
                    {
                        _dicResList = dicResList;
                    }
                    else
                    {
                        foreach (var item in dicResList)
                        {
                            if (!_dicResList.ContainsKey(item.Key))
                            {
                                _dicResList.Add(item.Key, item.Value);
                            }
                        }
                    }

                    var dicOrdersInv = OrdersInv(bMonthly, bRecieptsOnly, iInvoiceItemId, iItemId, dtStart, dtEnd, bPaymentOnCheckIn, iOrderId);
                    foreach (var item in dicOrdersInv)
                    {
                        // Invoices apply only when the entry's monthly flag matches the current
                        // pass. Each order's invoices are therefore counted once, even though
                        // OrdersInv runs on both passes.
                        if ((_dicResList.ContainsKey(item.Key)) && (_dicResList[item.Key].bMonthlyReservations == bMonthly))
                        {
                            CRptOrdersDebits curRes = _dicResList[item.Key];
                            // Orders priced without VAT, or reports in receipts-only mode, compare
                            // against the net amount; all others use the amount including VAT.
                            if (curRes.bPriceWithNoVat_O | bRecieptsOnly)
                            {
                                curRes.cInv += item.Value.cAmount;
                            }
                            else
                            {
                                curRes.cInv += item.Value.cAmountIncVat;
                            }
                        }
                    }
                }

                // Coupon flags are copied only when a coupon is present, and only for orders
                // already in the report; anything else is ignored.
                foreach (var item in OrdersCoupon(iInvoiceItemId, iItemId, dtStart, dtEnd, bPaymentOnCheckIn, iOrderId))
                {
                    if (_dicResList.ContainsKey(item.Key))
                    {
                        CRptOrdersDebits curRes = _dicResList[item.Key];
                        if (item.Value.bCoupon)
                        {
                            curRes.bCoupon = item.Value.bCoupon;
                            curRes.bCouponRecieved = item.Value.bCouponRecieved;
                        }
                    }
                }

                // Opening credits are added whatever the entry's monthly flag.
                foreach (var item in OrdersOpeningCredits(iInvoiceItemId, bRecieptsOnly, iItemId, dtStart, dtEnd, bPaymentOnCheckIn, iOrderId))
                {
                    if (_dicResList.ContainsKey(item.Key))
                    {
                        _dicResList[item.Key].cInv += item.Value.cAmount;
                    }
                }

                foreach (CRptOrdersDebits curRes in _dicResList.Values)
                {
                    if (!curRes.bMonthlyReservations)
                    {
                        // A regular order is paid when it has no coupon or its coupon was
                        // received, and the booked amount matches the invoiced amount within 3.5%
                        // of the invoiced amount. For example, cRes 1000 with cInv 970 differs by
                        // 30, which is at most 33.95, so the order is paid; with cInv 960 the
                        // difference of 40 exceeds 33.60. When cInv is 0 or negative, only an
                        // exact match passes.
                        curRes.bPaid = ((!curRes.bCoupon) || curRes.bCouponRecieved) &&
                                       (
                                           (curRes.cRes == curRes.cInv) ||
                                           (Math.Abs(curRes.cRes - curRes.cInv) <= curRes.cInv * Convert.ToDecimal(0.035))
                                       );
                        // A foreign-currency order whose exchange rate is 1 (including a rate
                        // turned from 0 into 1 in _GetRes) and whose booked amount is positive is
                        // set back to unpaid.
                        if (curRes.bPaid &&
                            (curRes.iCurrency != iCurrencySILS) &&
                            (curRes.cExchangeRate == new decimal(1)) &&
                            (curRes.cRes > new decimal(0)))
                        {
                            curRes.bPaid = false;
                        }
                        if (!curRes.bPaid)
                        {
                            // Whatever the amounts, an order whose flag has bit value 16 set
                            // counts as paid.
                            curRes.bPaid = ((curRes.iOrderFlag & Convert.ToInt32(Math.Pow(2, 4))) != 0);
                        }
                    }
                    else
                    {
                        // Monthly orders use an absolute tolerance of 80% of one unit price; for
                        // example, unit price 500 allows a difference of up to 400.
                        curRes.bPaid = (Math.Abs(curRes.cRes - curRes.cInv) <= curRes.cUnitPrice * Convert.ToDecimal(0.8));
                    }
                }

                resList = _dicResList.Values.ToList();

                bCouponCompany = (_DBInterface.GetParam(iInvoiceItemId, "bRptOrdersDebits_CouponCompany") == true.ToString());
                // Coupon-company rows are appended only for range reports and only after bPaid has
                // been computed, so these rows keep whatever bPaid they were created with and
                // carry cInv 0.
                if ((iOrderId == 0) & bCouponCompany)
                {
                    foreach (CRptOrdersDebits row in _GetCouponCompany(iItemId, dtStart, dtEnd))
                    {
                        resList.Add(row);
                    }
                }
            }
            catch
            {
                // An exception in any helper lands here, clears the shared dictionary and returns
                // null, which the head-office loop in Get passes on.
                _dicResList = null;
                resList = null;
            }

            return resList;
        }

        /// <summary>
        /// Sums cAmount per order and adds the same value to both the net and the VAT-inclusive
        /// totals. Every key uses the iItemId passed in, not an item id from the row.
        /// </summary>
        private Dictionary<COrderKey, COrderInv> OrdersOpeningCredits(Int16 iInvoiceItemId, bool bRecieptsOnly, Int16 iItemId, DateTime dtStart, DateTime dtEnd, bool bPaymentOnCheckIn, int iOrderId)
        {
            Dictionary<COrderKey, COrderInv> dicOrdersOpeningCredits = new Dictionary<COrderKey, COrderInv>();

            DataSet ds = _DBInterface.dsRptOrdersDebits_OpeningCredits(
                                                            bRecieptsOnly,
                                                            iItemId, dtStart, dtEnd, bPaymentOnCheckIn, iOrderId);
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                COrderKey pk = new COrderKey(iItemId, Convert.ToInt32(dr["iOrderId"]));
                if (!dicOrdersOpeningCredits.ContainsKey(pk))
                {
                    dicOrdersOpeningCredits.Add(pk, new COrderInv());
                }
                dicOrdersOpeningCredits[pk].cAmount += Convert.ToDecimal(dr["cAmount"]);
                dicOrdersOpeningCredits[pk].cAmountIncVat += Convert.ToDecimal(dr["cAmount"]);
            }

            return dicOrdersOpeningCredits;
        }

        /// <summary>
        /// Coupon rows come from two sets, Item2 first and then Item1, and only rows with bCoupon
        /// set are used. Rows whose coupon type carries the asBuy flag are skipped; a failed type
        /// lookup keeps the row. Per order, bCouponRecieved stays true only while every row says
        /// received, so rows reading true, false, true end as false.
        /// </summary>
        private Dictionary<COrderKey, COrderCoupon> OrdersCoupon(Int16 iInvoiceItemId, Int16 iItemId, DateTime dtStart, DateTime dtEnd, bool bPaymentOnCheckIn, int iOrderId)
        {
            Dictionary<COrderKey, COrderCoupon> dicOrdersInv = new Dictionary<COrderKey, COrderCoupon>();

            var dsMerageI = _DBInterface.dsRptOrdersDebits_Coupons_2(iItemId, dtStart, dtEnd, bPaymentOnCheckIn, iOrderId);
            DataSet dsI_1 = dsMerageI.Item1;
            DataSet dsI_2 = dsMerageI.Item2;

            foreach (DataRow dr in dsI_2.Tables[0].Rows)
            {
                Int16 iCouponId = Convert.ToInt16(dr["iCouponId"]);
                if (Convert.ToBoolean(dr["bCoupon"]))
                {
                    try
                    {
                        if ((_DBInterface.CouponType(iItemId, iCouponId).iFlag & (Int16)RalteRia.Data.Types.eCouponType_Flag_t.asBuy) > 0)
                        {
                            continue;
                        }
                    }
                    catch
                    {
                    }

                    COrderKey ck = new COrderKey(iItemId, Convert.ToInt32(dr["iOrderId"]));
                    if (!dicOrdersInv.ContainsKey(ck))
                    {
                        dicOrdersInv.Add(ck, new COrderCoupon());
                        dicOrdersInv[ck].bCoupon = Convert.ToBoolean(dr["bCoupon"]);
                        dicOrdersInv[ck].bCouponRecieved = Convert.ToBoolean(dr["bCouponRecieved"]);
                    }
                    else
                    {
                        if (Convert.ToBoolean(dr["bCoupon"]))
                        {
                            dicOrdersInv[ck].bCoupon = true;
                            if (dicOrdersInv[ck].bCouponRecieved)
                            {
                                dicOrdersInv[ck].bCouponRecieved = Convert.ToBoolean(dr["bCouponRecieved"]);
                            }
                        }
                    }
                }
            }


            foreach (DataRow dr in dsI_1.Tables[0].Rows)
            {
                if (Convert.ToBoolean(dr["bCoupon"]))
                {
                    Int16 iCouponId = Convert.ToInt16(dr["iCouponId"]);
                    bool bCouponRecieved = Convert.ToBoolean(dr["bCouponRecieved"]);
                    try
                    {
                        if ((_DBInterface.CouponType(iItemId, iCouponId).iFlag & (Int16)RalteRia.Data.Types.eCouponType_Flag_t.asBuy) > 0)
                        {
                            continue;
                        }
                    }
                    catch
                    {
                    }

                    COrderKey ck = new COrderKey(iItemId, Convert.ToInt32(dr["iOrderId"]));
                    if (!dicOrdersInv.ContainsKey(ck))
                    {
                        dicOrdersInv.Add(ck, new COrderCoupon());
                        dicOrdersInv[ck].bCoupon = Convert.ToBoolean(dr["bCoupon"]);
                        dicOrdersInv[ck].bCouponRecieved = Convert.ToBoolean(dr["bCouponRecieved"]);
                    }
                    else
                    {
                        if (Convert.ToBoolean(dr["bCoupon"]))
                        {
                            dicOrdersInv[ck].bCoupon = true;
                            if (dicOrdersInv[ck].bCouponRecieved)
                            {
                                dicOrdersInv[ck].bCouponRecieved = Convert.ToBoolean(dr["bCouponRecieved"]);
                            }
                        }
                    }
                }
            }

            return dicOrdersInv;
        }
        /// <summary>
        /// Collects invoiced amounts per order from two sources: the item's own invoices, and
        /// invoices matched from a second query filtered against _dicResList.
        /// </summary>
        private Dictionary<COrderKey, COrderInv> OrdersInv(bool bMonthly, bool bRecieptsOnly, Int16 iInvoiceItemId, Int16 iItemId, DateTime dtStart, DateTime dtEnd, bool bPaymentOnCheckIn, int iOrderId)
        {
            Dictionary<COrderKey, COrderInv> dicOrdersInv = new Dictionary<COrderKey, COrderInv>();

            // OperatorsInv
            foreach (DataRow dr in _DBInterface.dsRptOrdersDebits_Inv(
                                                            bMonthly, bRecieptsOnly,
                                                            iItemId, dtStart, dtEnd, bPaymentOnCheckIn, iOrderId).Tables[0].Rows)
            {
                COrderKey pk = new COrderKey(iItemId, Convert.ToInt32(dr["iOrderId"]));
                if (!dicOrdersInv.ContainsKey(pk))
                {
                    dicOrdersInv.Add(pk, new COrderInv());
                }
                dicOrdersInv[pk].cAmount += Convert.ToDecimal(dr["cAmount"]);
                // In receipts-only mode the VAT-inclusive total takes the net amount as well.
                dicOrdersInv[pk].cAmountIncVat += bRecieptsOnly ? Convert.ToDecimal(dr["cAmount"]) : Convert.ToDecimal(dr["cAmountIncVat"]);
            }

            // OrdersInvMerakez
            DataSet dsR = _DBInterface.dsRptOrdersDebits_InvMerakez(iItemId, dtStart.AddYears(-2), dtEnd.AddYears(1), bPaymentOnCheckIn, iOrderId);
            // The query above widens the window to two years before dtStart and one year after
            // dtEnd; a null DataSet skips this part.
            if (dsR != null)
            {
                foreach (DataRow drR in dsR.Tables[0].Rows)
                {
                    // These rows are keyed by iResItemId from the row, which may differ from
                    // iItemId.
                    short iResItemId = Convert.ToInt16(drR["iResItemId"]);
                    int iOrderId_2 = Convert.ToInt32(drR["iOrderId"]);

                    int iInvoiceInternalKey = Convert.ToInt32(drR["iInvoiceInternalKey"]);

                    // Only orders already in _dicResList are looked up, so this depends on _GetRes
                    // having filled it in the same pass.
                    if (_dicResList.ContainsKey(new COrderKey(iResItemId, iOrderId_2)))
                    {
                        foreach (DataRow drI in _DBInterface.dsRptOrdersDebits_OneInvMerakez(iInvoiceItemId, iResItemId, iInvoiceInternalKey, iOrderId_2).Tables[0].Rows)
                        {
                            decimal cAmount = 0;
                            decimal cAmountIncVat = 0;
                            Int16 iRefType = Convert.ToInt16(drI["iRefType"]);
                            int iRefId = Convert.ToInt32(drI["iRefId"]);
                            cAmount = Convert.ToDecimal(drI["cAmount"]);
                            cAmountIncVat = Convert.ToDecimal(drI["cAmountIncVat"]);
                            // A line with a cAmount of 0 is dropped even if its VAT-inclusive
                            // amount is not 0.
                            if (cAmount != 0)
                            {
                                // Add-on and reservation lines paid by coupon contribute zero,
                                // unless the coupon type is 1 or 2, in which case the amount
                                // counts normally.
                                if ((iRefType == (int)EldeTro.eRefType_t.AddsLine) || (iRefType == (int)EldeTro.eRefType_t.ReservationLine))
                                {
                                    bool bIsCoupon = false;
                                    if (iRefType == (int)EldeTro.eRefType_t.ReservationLine)
                                    {
                                        bIsCoupon = _DBInterface.ResLine(iResItemId, iRefId).bCoupon;
                                        if (bIsCoupon)
                                        {
                                            // The coupon details come from the first row of the
                                            // reservation line's sub-lines of kind 1. If that row
                                            // is absent or the type lookup throws, the catch
                                            // leaves bIsCoupon true, so the amount is zeroed.
                                            List<EldeTro.Cache.bxResLinesLines> tblResLines = _DBInterface.ResLinesLines(iResItemId, iRefId, (Int16)1);
                                            try
                                            {
                                                int iValue = 0;
                                                Int16 iCouponItemId = 0;
                                                iValue = tblResLines[0].iValue;
                                                iCouponItemId = tblResLines[0].iCouponItemId;

                                                EldeTro.Cache.bxCouponTypes ct = _DBInterface.CouponType(iCouponItemId, (Int16)iValue);
                                                if (
                                                        (ct.iCouponType == 2) ||
                                                        (ct.iCouponType == 1)
                                                )
                                                {
                                                    bIsCoupon = false;
                                                }
                                            }
                                            catch
                                            {
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // This branch has no local catch, so a failing lookup ends
                                        // the whole report through _Get's catch.
                                        EldeTro.Cache.bxAdds a = _DBInterface.Adds(iResItemId, iRefId);
                                        bIsCoupon = a.bCoupon;
                                        if (bIsCoupon)
                                        {
                                            EldeTro.Cache.bxCouponTypes ct = _DBInterface.CouponType(iResItemId, a.iCouponId);
                                            if (
                                                    (ct.iCouponType == 2) ||
                                                    (ct.iCouponType == 1)
                                            )
                                            {
                                                bIsCoupon = false;
                                            }
                                        }
                                    }
                                    if (bIsCoupon)
                                    {
                                        cAmountIncVat = new decimal(0);
                                        cAmount = cAmountIncVat;
                                    }
                                }


                                COrderKey pk = new COrderKey(iResItemId, iOrderId_2);
                                if (!dicOrdersInv.ContainsKey(pk))
                                {
                                    dicOrdersInv.Add(pk, new COrderInv());
                                }
                                dicOrdersInv[pk].cAmount += cAmount;
                                dicOrdersInv[pk].cAmountIncVat += cAmountIncVat;
                            }
                        }
                    }
                }
            }

            return dicOrdersInv;
        }

        /// <summary>
        /// Builds one entry per reservation row, keyed by item id and order id, with cRes set from
        /// the row. Add-on amounts are then summed into cRes for orders already present. Add throws
        /// on a duplicate key, which _Get turns into a null result.
        /// </summary>
        private Dictionary<EldeTro.COrderKey, CRptOrdersDebits> _GetRes(bool bMonthly, Int16 iItemId, Int16 iParentItemId, Int16 iClientsItemId, DateTime dtStart, DateTime dtEnd, bool bPaymentOnCheckIn, int iOrderId, decimal cVat)
        {
            Dictionary<EldeTro.COrderKey, CRptOrdersDebits> dicRes = new Dictionary<COrderKey, CRptOrdersDebits>();

            DataSet ds = _DBInterface.dsRptOrdersDebits_Res(bMonthly, iItemId, dtStart, dtEnd, bPaymentOnCheckIn, iOrderId);
            DataSet dsRes_Adds = _DBInterface.dsRptOrdersDebits_Adds(bMonthly, iItemId, dtStart, dtEnd, bPaymentOnCheckIn, iOrderId);

            CRptOrdersDebits lastRow;
            decimal cAmount1;
            COrderKey pk;


            try
            {
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    // When another client pays and the price is without VAT, the payer is checked.
                    // If the payer is VAT-exempt but the reservation's own client is not, the
                    // row's amount is grossed up in place before the loop below reads it; for
                    // example, cVat 17 turns 1000 into 1170. An exception stops the remaining rows
                    // from being adjusted, but the report goes on.
                    if ((Convert.ToInt32(dr["iPayClientId"]) > 0) &&
                        (Convert.ToInt32(dr["iPayClientId"]) != Convert.ToInt32(dr["iClientId"])) &&
                        (Convert.ToBoolean(dr["bPriceWithNoVat"]))
                    )
                    {
                        CClientLight ol = new CClientLight(iClientsItemId, _DBInterface);
                        int iClientId = Convert.ToInt32(dr["iPayClientId"]);
                        ol.iClientId = iClientId;

                        if (ol.bClientNoVat)
                        {
                            iClientId = Convert.ToInt32(dr["iClientId"]);
                            ol.iClientId = iClientId;
                            if (!ol.bClientNoVat)
                            {
                                dr["cAmount"] = Convert.ToDecimal(dr["cAmount"]) * ((new decimal(1) + (cVat / new decimal(100))));
                            }
                        }

                    }
                }
            }
            catch { }


                lastRow = null;
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    lastRow = new CRptOrdersDebits();
                    lastRow.iItemId = Convert.ToInt16(ds.Tables[0].Rows[i]["iItemId"]);
                    lastRow.iOrderId = Convert.ToInt32(ds.Tables[0].Rows[i]["iOrderId"]);
                    lastRow.iClientId = Convert.ToInt32(ds.Tables[0].Rows[i]["iPayClientId"]);
                    // A payer id of 0 falls back to the reservation's own client.
                    if (lastRow.iClientId == 0)
                    {
                        lastRow.iClientId = Convert.ToInt32(ds.Tables[0].Rows[i]["iClientId"]);
                    }
                    lastRow.sClientName = _DBInterface.ClientLight(iClientsItemId, lastRow.iClientId).sFullName;
                    lastRow.iOrderFlag = Convert.ToInt32(ds.Tables[0].Rows[i]["iFlag"]);
                    lastRow.iCurrency = Convert.ToInt16(ds.Tables[0].Rows[i]["iCurrency"]);
                    lastRow.cExchangeRate = Convert.ToDecimal(ds.Tables[0].Rows[i]["cExchangeRate"]);
                    // An exchange rate of 0 is stored as 1; this also affects the foreign-currency
                    // check in _Get.
                    if (lastRow.cExchangeRate == new decimal(0))
                    {
                        lastRow.cExchangeRate = new decimal(1.0);
                    }
                    lastRow.dtStart = Convert.ToDateTime(ds.Tables[0].Rows[i]["dtStart"]);
                    lastRow.dtEnd = Convert.ToDateTime(ds.Tables[0].Rows[i]["dtEnd"]);
                    cAmount1 = Convert.ToDecimal(ds.Tables[0].Rows[i]["cAmount"]);

                    short iAgentId = 0;
                    // A missing, null or non-numeric agent id counts as no agent.
                    try
                    {
                        iAgentId = Convert.ToInt16(ds.Tables[0].Rows[i]["iAgentId"]);
                    }
                    catch { }
                    if (iAgentId > 0)
                    {
                        EldeTro.Cache.bxAgents curAgent = _DBInterface.Agent(iParentItemId, iAgentId);
                        // Only agents of type 1 with a positive percentage have their commission
                        // deducted; for example, 1000 with cAgent 10 becomes 900.
                        if ((curAgent.iAgentType == 1) &&
                            (curAgent.cAgent > 0))
                        {
                            cAmount1 = cAmount1 - (cAmount1 * curAgent.cAgent / new decimal(100));
                        }
                    }
                    lastRow.cRes += cAmount1;
                    lastRow.bPriceWithNoVat_O = Convert.ToBoolean(ds.Tables[0].Rows[i]["bPriceWithNoVat"]);
                    // The unit prices used by the monthly paid test are set only on the monthly
                    // pass.
                    if (bMonthly)
                    {
                        lastRow.bMonthlyReservations = bMonthly;
                        lastRow.cUnitPrice = Convert.ToDecimal(ds.Tables[0].Rows[i]["cUnitPrice"]);
                        lastRow.cUnitPrice_1 = Convert.ToDecimal(ds.Tables[0].Rows[i]["cUnitPrice_1"]);
                    }
                    dicRes.Add(new COrderKey(lastRow.iItemId, lastRow.iOrderId), lastRow);
                }
                // Add-on amounts are added as they are, without the agent deduction or the VAT
                // gross-up applied above.
                foreach (DataRow dr in dsRes_Adds.Tables[0].Rows)
                {
                    pk = new COrderKey(Convert.ToInt16(dr["iItemId"]), Convert.ToInt32(dr["iOrderId"]));
                    cAmount1 = Convert.ToDecimal(dr["cAmount"]);
                    if (dicRes.ContainsKey(pk))
                    {
                        dicRes[pk].cRes += cAmount1;
                    }
                }

            return dicRes;
        }

        /// <summary>
        /// Returns one row per coupon-company line. The coupon id is stored in iClientId, the
        /// coupon type's description serves as the name, and the booked amount comes from cPrice.
        /// Currency and order flag are not set, and cInv is 0.
        /// </summary>
        private List<CRptOrdersDebits> _GetCouponCompany(Int16 iItemId, DateTime dtStart, DateTime dtEnd)
        {
            List<CRptOrdersDebits> resList = new List<CRptOrdersDebits>();

            DataSet ds = _DBInterface.dsRptOrdersDebits_CouponCompany(iItemId, dtStart, dtEnd);
            CRptOrdersDebits lastRow = null;
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                lastRow = new CRptOrdersDebits();
                lastRow.iItemId = Convert.ToInt16(ds.Tables[0].Rows[i]["iItemId"]);
                lastRow.iOrderId = Convert.ToInt32(ds.Tables[0].Rows[i]["iOrderId"]);
                lastRow.iClientId = Convert.ToInt32(ds.Tables[0].Rows[i]["iCouponId"]);
                lastRow.sClientName = _DBInterface.CouponType(lastRow.iItemId, (Int16)lastRow.iClientId).sDesc;
                if (lastRow.cExchangeRate == new decimal(0))
                {
                    lastRow.cExchangeRate = new decimal(1.0);
                }
                lastRow.dtStart = Convert.ToDateTime(ds.Tables[0].Rows[i]["dtStart"]);
                lastRow.dtEnd = Convert.ToDateTime(ds.Tables[0].Rows[i]["dtEnd"]);
                lastRow.cRes = Convert.ToDecimal(ds.Tables[0].Rows[i]["cPrice"]);
                lastRow.cInv = 0;
                resList.Add(lastRow);
            }


            return resList;
        }


    }
}
