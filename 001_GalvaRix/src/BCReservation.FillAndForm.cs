/*
 * Loads a reservation from database rows into this object's fields and turns it into an XML
 * reservation form. Fill_ResHeader copies the first header row into the header fields and decodes
 * the stored reservation mode. Fill_ResLines builds one CSubItem per line row, fetching its
 * coupons, clients, cleanings, bills, monthly payments, night prices and meal plan through
 * _DBInterface, and appends it to lstSubItems. xmlReservationForm calls Fill only when the
 * requested item, order or line type differs from what the object holds, then writes the root
 * flags and passes the document to ResHeader and ResLines_ByRoom. SortAddsList puts each package
 * header directly ahead of its package lines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Xml;

using GalvaRix;
using EldeTro;
using RalteRia.Data.Entity;


namespace GalvaRix {
    public abstract partial class BCReservation
    {
        #region "Class Methods"

        /// <summary>
        /// Appends one CSubItem per row of ds.Tables[0] to lstSubItems and its iResLineId to
        /// lstSIResLineId_Index, keeping both in step. Along the way it updates the shared header
        /// fields iBoardBase and bPaid. Any exception ends the loop and returns false, but lines
        /// already appended stay in both lists. bWithRoomingListDetails and bWithCPaid decide
        /// whether the bStaff, iNoVat and cPaid columns are read. eInvoiceType and
        /// bMnthlyPay_CoordinatePayments are used only for monthly payments, and iParentItemId only
        /// as the coupon item fallback.
        /// </summary>
        private bool Fill_ResLines(DataSet ds
            , ref ArrayList lstSIResLineId_Index
            , short iParentItemId
            , bool bWithRoomingListDetails
            , eInvoiceType_t eInvoiceType
            , bool bMnthlyPay_CoordinatePayments
            , bool bWithCPaid
            ) {

            DataRow dr;

            bool bOk = true;

            try
            {
                // Each row is one reservation line; every per-line lookup below is keyed by its
                // iLineId or iRoomId.
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++) {

                    dr = ds.Tables[0].Rows[i];

                    CSubItem l = new CSubItem();
                    l.iItemId = iItemId;

                #region " Rooms & Logging per room & Cleaning per room & Clients per room & Room Status "

                    // A non-positive iSubItemId marks a line with no sub item: it gets the name
                    // "Unknown" and, further down, bDorm and bMngByBed are forced to false rather
                    // than read.
                    l.iSubItemId = Convert.ToInt32(dr["iSubItemId"]);
                    if (l.iSubItemId > 0) {
                        l.sName = dr["sName"].ToString();
                        l.sAltName = dr["sSubItemAltName"].ToString();
                    }
                    else l.sName = l.sAltName = "Unknown";
                    l.iRooms = 100;

                    l.iMaxPersons = Convert.ToInt16(dr["iMaxPersons"]);

                    l.iAdults = Convert.ToInt16(dr["iAdults"]);
                    l.iChilds = Convert.ToInt16(dr["iChilds"]);
                    l.iInfants = Convert.ToInt16(dr["iInfants"]);
                    l.cPrice = Convert.ToDecimal(dr["cLinePrice"]);

                    l.dtStart = Convert.ToDateTime(dr["dtStart"]);
                    l.dtEnd = Convert.ToDateTime(dr["dtEnd"]);
                    l.sCheckInTime = dr["sCheckInTime"].ToString();
                    l.sCheckOutTime = dr["sCheckOutTime"].ToString();

                    l.iPackageId = Convert.ToInt16(dr["iPackageId"]);

                    l.eBoardBase = (eBoardBase_t)Convert.ToInt32(dr["iBoardBase"]);
                    // Keeps the header iBoardBase at the smallest positive board base seen so far.
                    // A header value of 0 takes the first line's value. With lines of 3 and then 2
                    // it goes 0 to 3 to 2, and a later line with 0 changes nothing.
                    if (iBoardBase == 0
                        || ((int)l.eBoardBase > 0 && iBoardBase > (int)l.eBoardBase)
                        ) {
                        iBoardBase = (short)l.eBoardBase;
                    }

                    // sSeats is optional; if the column is missing, the CSubItem keeps its
                    // default.
                    try { l.sSeats = dr["sSeats"].ToString(); } catch { }

                    l.bBlock = Convert.ToBoolean(dr["bBlock"]);

                    // A missing or non-numeric commission column gives 0 rather than failing the
                    // whole load.
                    try { l.cMidaliaCommission = Convert.ToDecimal(dr["cMidaliaCommission"]); } catch { l.cMidaliaCommission = 0M; }

                    l.bPaid = Convert.ToBoolean(dr["bPaid"]);
                    // cPaid is read only when the caller asks for it, so callers whose query lacks
                    // that column must pass false.
                    if (bWithCPaid) l.cPaid = Convert.ToDecimal(dr["cPaid"]);

                    if (bWithRoomingListDetails) {
                        l.bStaff = Convert.ToBoolean(dr["bStaff"]);
                    }

                    // bPaid becomes true as soon as any line is paid, and is never set back to
                    // false here.
                    if (l.bPaid) bPaid = true;

                    l.iLineId = Convert.ToInt32(dr["iLineId"]);
                    l.bCoupon = Convert.ToBoolean(dr["bCoupon"]);

                    // Smoking is a single bit of iFlag, tested with the eSmoking mask.
                    l.bSmoking = (Convert.ToInt32(dr["iFlag"]) & (int)eFlags_Room.eSmoking) > 0;

                    // Coupons are fetched per line; a null DataSet gives an empty list, because
                    // the loop condition checks it before each row.
                    DataSet ds_coupons = _DBInterface.dsReservationFormCoupons(iItemId, l.iLineId);
                    l.lstCoupons.Clear();
                    for (int j = 0; ds_coupons != null && j < ds_coupons.Tables[0].Rows.Count; j++) {
                        CCoupon c = new CCoupon();
                        c.iReservationLineId = l.iLineId;
                        c.iLineId = Convert.ToInt16(ds_coupons.Tables[0].Rows[j]["iLineId"]);
                        c.iCouponItemId = Convert.ToInt16(ds_coupons.Tables[0].Rows[j]["iCouponItemId"]);
                        // A coupon stored with item 0 is credited to the caller's iParentItemId.
                        if (c.iCouponItemId == 0) c.iCouponItemId = iParentItemId;
                        c.iCouponId = Convert.ToInt16(ds_coupons.Tables[0].Rows[j]["iCouponId"]);
                        c.sCouponNo = ds_coupons.Tables[0].Rows[j]["sCouponNo"].ToString();
                        // A coupon value that does not convert to decimal counts as 0.
                        try { c.cValue = Convert.ToDecimal(ds_coupons.Tables[0].Rows[j]["sValue2"]); } catch { c.cValue = 0; }

                        l.lstCoupons.Add(c);
                    }

                    l.iResLineId = Convert.ToInt16(dr["iResLineId"]);

                    l.iRoomId = Convert.ToInt16(dr["iRoomId"]);

                    l.iClientId = Convert.ToInt32(dr["iClientId"]);
                    // When the line has a client, every client joined to the line via
                    // ResLineClients is listed. The line's VAT flag is then set from the main
                    // client's bClientNoVat, to Yes or No.
                    if (l.iClientId > 0) {
                        DataView dv = _DBInterface.dvTblJoin_ByLeftId(l.iItemId, eJoinType_t.ResLineClients, l.iLineId);
                        for (int j = 0; j < dv.Count; j++) {// iClientId of each client in this reslineid
                            l.lstClientIds.Add(Convert.ToInt32(dv[j]["iRightId"]));
                        }

                        CClientLight client = new CClientLight(l.iItemId, _DBInterface);
                        client.iClientId = l.iClientId;
                        l.eNoVat = client.bClientNoVat == true ? eNoVat_t.Yes : eNoVat_t.No;

                    }

                    if (bWithRoomingListDetails) {
                        // Only a line still at Ignore takes the stored iNoVat, so a value set from
                        // the client above wins over the row.
                        if (l.eNoVat == eNoVat_t.Ignore) l.eNoVat = (eNoVat_t)Convert.ToInt32(dr["iNoVat"]);
                    }

                    l.sRemark = dr["sRemark"].ToString();

                    l.sOperationRemark = dr["sOperationRemark"].ToString();

                    // Unit price and discount fall back to 0 when the column is missing or not
                    // numeric.
                    try { l.cUnitPrice = Convert.ToDecimal(dr["cUnitPrice"]); } catch { l.cUnitPrice = 0M; }
                    try { l.cDiscount = Convert.ToDecimal(dr["cDiscount"]); } catch { l.cDiscount = 0M; }

                    l.iRoomStatus = Convert.ToInt16(dr["iRoomStatus"]);

                    if (l.iSubItemId > 0) {
                        l.bDorm = Convert.ToBoolean(dr["bDorm"]);
                        l.bMngByBed = Convert.ToBoolean(dr["bMngByBed"]);
                    }
                    else {
                        l.bDorm = l.bMngByBed = false;
                    }

                    // Cleanings are looked up by order, room and line; every one loaded is marked
                    // Active.
                    DataSet ds_cleanings = _DBInterface.dsRoomCleanings(iItemId, iOrderId, l.iRoomId, l.iLineId);
                    for (int j = 0; j < ds_cleanings.Tables[0].Rows.Count; j++) {
                        BCCleaningLine r = new BCCleaningLine();
                        r.iCleaningId = Convert.ToInt32(ds_cleanings.Tables[0].Rows[j]["iCleaningId"]);
                        r.iCleanId = Convert.ToInt16(ds_cleanings.Tables[0].Rows[j]["iCleanId"]);
                        r.iOrderId = iOrderId;
                        r.iRoomId = l.iRoomId;
                        r.iTimingType = Convert.ToInt32(ds_cleanings.Tables[0].Rows[j]["iTimingType"]);
                        r.iTimingTypeValue = Convert.ToInt32(ds_cleanings.Tables[0].Rows[j]["iTimingTypeValue"]);
                        r.dtDate = Convert.ToDateTime(ds_cleanings.Tables[0].Rows[j]["dtDate"]);
                        r.iLineStatus = (int)eDbRowStatus_t.Active;

                        l.lstCleanings.Add(r);
                    }

                    // Bills are looked up by order and room only, not by line, so two lines on the
                    // same room both receive that room's bills. Their amount comes from cOnHotel.
                    DataSet ds_orderbills = _DBInterface.dsOrderBills(iItemId, iOrderId, l.iRoomId);
                    for (int j = 0; j < ds_orderbills.Tables[0].Rows.Count; j++) {
                        BCOrderBillLine r = new BCOrderBillLine();
                        r.iLineId = Convert.ToInt32(ds_orderbills.Tables[0].Rows[j]["iLineId"]);
                        r.iBillId = Convert.ToInt16(ds_orderbills.Tables[0].Rows[j]["iBillId"]);
                        r.iOrderId = iOrderId;
                        r.iRoomId = l.iRoomId;
                        r.iWhoPays = Convert.ToInt16(ds_orderbills.Tables[0].Rows[j]["iWhoPays"]);
                        r.cAmount = Convert.ToDecimal(ds_orderbills.Tables[0].Rows[j]["cOnHotel"]);
                        r.iLineStatus = (int)eDbRowStatus_t.Active;

                        l.lstBills.Add(r);
                    }

                    //:monthly payment

                    if (bMonthly) {
                        // Runs only when bMonthly was set, normally by Fill_ResHeader; dsMP may be
                        // null, which yields no payments.
                        DataSet dsMP = _DBInterface.dsRoomMonthlyPayments(iItemId, l.iLineId, eInvoiceType);
                        for (int j = 0; dsMP != null && j < dsMP.Tables[0].Rows.Count; j++) {
                            CResMonthlyPaymentLine m = new CResMonthlyPaymentLine();
                            m.iPaymentIndex = Convert.ToInt32(dsMP.Tables[0].Rows[j]["iPaymentIndex"]);
                            String sValue = dsMP.Tables[0].Rows[j]["sValue"].ToString();
                            // 7/2 is 3.5, and formatting it as N2 gives "3.50" or "3,50" depending
                            // on the current culture. Character 1 is therefore the culture's
                            // decimal separator. Replacing "." with it lets Convert.ToDecimal,
                            // which uses the current culture, parse a value stored with a dot.
                            decimal dFormat = Convert.ToDecimal(7) / Convert.ToDecimal(2);
                            String sFormat = dFormat.ToString("N2").Substring(1, 1);
                            sValue = sValue.Replace(".", sFormat);
                            // If the value still does not parse, cAmount keeps its default and the
                            // line is still added.
                            try {
                                m.cAmount = Convert.ToDecimal(sValue);
                            }
                            catch {
                            }

                            decimal dPaid_ByClient = 0;
                            try {
                                dPaid_ByClient = Convert.ToDecimal(dsMP.Tables[0].Rows[j]["cPaid_ByClient"]);
                            }
                            catch {
                            }

                            // A positive client-paid amount wins: it is stored and the invoice key
                            // is set to 999999999. Otherwise the key comes from iInvoiceId when
                            // present, and a positive key counts the whole cAmount as paid by the
                            // client.
                            if (dPaid_ByClient > 0M) {
                                m.cPaid_ByClient = dPaid_ByClient;
                                m.iInvoiceInternalKey = 999999999;
                            }
                            else {
                                if (!dsMP.Tables[0].Rows[j].IsNull("iInvoiceId")) {
                                    m.iInvoiceInternalKey = Convert.ToInt32(dsMP.Tables[0].Rows[j]["iInvoiceId"]);
                                }
                                if (m.iInvoiceInternalKey > 0) {
                                    m.cPaid_ByClient = m.cAmount;
                                }
                            }

                            // Payment n falls due n months after the line's start. With
                            // coordination on, every payment after the first moves to day 1 of its
                            // month. For a start on day 15 and index 2, AddMonths gives day 15 two
                            // months on, and AddDays(-14) moves it to day 1. Index 0 keeps the
                            // start date.
                            m.dtDate = l.dtStart.AddMonths(m.iPaymentIndex);
                            if (bMnthlyPay_CoordinatePayments && m.iPaymentIndex > 0)
                                m.dtDate = m.dtDate.AddDays((-1 * m.dtDate.Day + 1));

                            l.lstMonthlyPayments.Add(m);
                        }
                    }


                #endregion " Rooms & Logging per room & Cleaning per room & Clients per room & Room Status "

                #region " night price "

                    // The night price list is created only when the first row arrives, so a line
                    // with no night prices keeps ResNightPriceList as it was.
                    DataView dvNP = _DBInterface.dvResNightPrice(iItemId, l.iLineId);
                    for (int j = 0; j < dvNP.Count; j++) {
                        CResNightPrice rn = new CResNightPrice();
                        rn.iItemId = Convert.ToInt16(dvNP[j]["iItemId"]);
                        rn.iReservationsLineId = Convert.ToInt32(dvNP[j]["iReservationsLineId"]);
                        rn.iIndex = Convert.ToInt16(dvNP[j]["iNightIndex"]);

                        rn.iAdults = Convert.ToInt16(dvNP[j]["iAdults"]);
                        rn.iChilds = Convert.ToInt16(dvNP[j]["iChilds"]);
                        rn.iInfants = Convert.ToInt16(dvNP[j]["iInfants"]);
                        // A board base that fails to convert becomes NotSet_ByPriceLevel instead
                        // of aborting the line.
                        try {
                            rn.eBoardBase = (eBoardBase_t)Convert.ToInt32(dvNP[j]["iBoardBase"]);
                        }
                        catch { rn.eBoardBase = eBoardBase_t.NotSet_ByPriceLevel; }
                        rn.cPrice = Convert.ToDecimal(dvNP[j]["cPrice"]);
                        try {
                            rn.sSeats = dvNP[j]["sSeats"].ToString();
                            if (rn.sSeats == null) rn.sSeats = "";
                        }
                        catch { }
                        if (l.ResNightPriceList == null) {
                            l.ResNightPriceList = new CResNightPriceList(_DBInterface);
                            l.ResNightPriceList.lst = new List<CResNightPrice>();
                        }

                        try {
                            // A missing sChnlRate column gives an empty string.
                            rn.sChnlRate = dvNP[j]["sChnlRate"].ToString();
                        }
                        catch {
                            rn.sChnlRate = "";
                        }

                        l.ResNightPriceList.lst.Add(rn);
                    }

                #endregion " night price "

                #region " meals "

                    // Meal rows are read in query order, and row j is meant to sit at list
                    // position j.
                    DataSet dsMP2 = _DBInterface.dsRoomMealsPlan(iItemId, l.iLineId);
                    for (int j = 0; j < dsMP2.Tables[0].Rows.Count; j++) {
                        CMealPlanLine rMP = new CMealPlanLine();
                        rMP.iItemId = Convert.ToInt16(dsMP2.Tables[0].Rows[j]["iItemId"]);
                        rMP.iReservationsLineId = Convert.ToInt32(dsMP2.Tables[0].Rows[j]["iReservationsLineId"]);
                        rMP.iIndex = Convert.ToInt16(dsMP2.Tables[0].Rows[j]["iIndex"]);
                        rMP.iMeals = Convert.ToInt16(dsMP2.Tables[0].Rows[j]["iMeals"]);

                        if (l.MealsPlan == null) {
                            l.MealsPlan = new CMealsPlan(_DBInterface);
                            l.MealsPlan.lst = new ArrayList();
                        }


                        // If the list holds fewer than j entries, blank meal lines with iIndex
                        // equal to their position fill the gap first. For example, with 1 entry at
                        // j = 3, blanks with iIndex 1 and 2 are added, and then the row lands at
                        // position 3.
                        while (j > l.MealsPlan.lst.Count) {
                            CMealPlanLine meal0 = new CMealPlanLine();
                            meal0.iItemId = Convert.ToInt16(dsMP2.Tables[0].Rows[j]["iItemId"]);
                            meal0.iReservationsLineId = Convert.ToInt32(dsMP2.Tables[0].Rows[j]["iReservationsLineId"]);
                            meal0.iIndex = Convert.ToInt16(l.MealsPlan.lst.Count);

                            l.MealsPlan.lst.Add(meal0);
                        }
                        l.MealsPlan.lst.Add(rMP);
                    }

                #endregion " meals "

                    // lstSubItems is created on first use and appended to, not cleared, so
                    // repeated calls keep adding lines.
                    if (lstSubItems == null)
                        lstSubItems = new List<CSubItem>();

                    lstSubItems.Add(l);

                    lstSIResLineId_Index.Add(l.iResLineId);
                }

            }
            catch {
                // Any failure, such as a missing required column, DBNull in a Convert call or a
                // null lookup result, ends up here.
                bOk = false;
            }

            return bOk;
        }

        private bool Fill_ResLines_GroupBy(DataSet ds
            ) {

            return true;
        }

        private bool Fill_ResExtras(DataSet ds
            ) {

            return true;
        }

        /// <summary>
        /// Reads only row 0 of ds.Tables[0]; an empty table throws and returns false. Most columns
        /// are read in their own try, so a missing column or a value that fails to convert leaves
        /// that field as it was. bCycleRes is set from iActiveDays for the caller.
        /// </summary>
        private bool Fill_ResHeader(DataSet ds, ref bool bCycleRes) {

            DataRow dr;
            bool bOk = true;

            try
            {
                dr = ds.Tables[0].Rows[0];
                iItemId = Convert.ToInt16(dr["iItemId"]);
                // When iClientId is missing or fails to convert, the client comes from
                // iItemClientId; if that also fails, the outer catch returns false.
                try { iClientId = Convert.ToInt32(dr["iClientId"]); } catch { iClientId = Convert.ToInt32(dr["iItemClientId"]); }
                try { iContactId = Convert.ToInt32(dr["iContactId"]); } catch { }

                // dtStart is required; sDate holds it in CDateTime's string form.
                DateTime dt = Convert.ToDateTime(dr["dtStart"]);
                CDateTime CDt = new CDateTime();
                CDt.SetDate(dt);
                sDate = CDt.sDate;

                try { dtCreated = Convert.ToDateTime(dr["dtCreated"]); } catch { }
                try { dtUpdate = Convert.ToDateTime(dr["dtUpdate"]); } catch { }

                try { cPrice = Convert.ToDecimal(dr["cPrice"]); } catch { }
                try { cVat = Convert.ToDecimal(dr["cVat"]); } catch { }
                try { cTax_0 = Convert.ToDecimal(dr["cTax_0"]); } catch { }
                try { cTax_1 = Convert.ToDecimal(dr["cTax_1"]); } catch { }
                try { cTax_2 = Convert.ToDecimal(dr["cTax_2"]); } catch { }
                try { cCommission = Convert.ToDecimal(dr["cCommission"]); } catch { }
                try { cDiscount = Convert.ToDecimal(dr["cDiscount"]); } catch { }
                try { cPaid = Convert.ToDecimal(dr["cPaid"]); } catch { }
                try { sRemark = dr["sRemark"].ToString(); } catch { }
                try { sRemark2 = dr["sRemark2"].ToString(); } catch { }
                try { sCCard = dr["sCCard"].ToString(); } catch { }
                try { sPrivateRemark = dr["sPrivateRemark"].ToString(); } catch { }
                try { sChnlRemark = dr["sChnlRemark"].ToString(); } catch { }
                try { iPriceLevel = Convert.ToInt16(dr["iPriceLevel"]); } catch { }
                // A stored price level of 255 is held in memory as -1.
                if (iPriceLevel == 255) iPriceLevel = -1;
                try { iAgentId = Convert.ToInt16(dr["iAgentId"]); } catch { }
                try { cAgent = Convert.ToDecimal(dr["cAgent"]); } catch { }

                try { iStatus = Convert.ToInt16(dr["iStatus"]); } catch { }

                try { iCompanyId = Convert.ToInt32(dr["iCompanyId"]); } catch { }

                try { sCheckinTime = dr["sCheckinTime"].ToString(); } catch { }

                // iResMode can carry more than the form mode; the switch below unpacks it into
                // eResMode plus tariff or OTH settings.
                int iResMode = 0;
                try {
                    iResMode = Convert.ToInt32(dr["iResMode"]);
                }
                catch { }

                try {
                    eOTH_HU = (eOthHu_t)Convert.ToInt16(dr["iOTH_HU"]);
                }
                catch {}

                try {
                    eTariffType = (eTariffType_t)Convert.ToInt16(dr["iTariffType"]);
                }
                catch { }

                // bMonthly is first derived from the stored tariff type; only the Regular_Monthly
                // case below can also turn it on.
                try {
                    bMonthly = (eTariffType == eTariffType_t.Monthly);
                } catch { }

                // Regular, LastMinute and Delete are kept as they are. Every other mode, including
                // unknown values, ends as Regular.
                switch (iResMode) {
                case (int)FormResMode_t.Regular:
                case (int)FormResMode_t.LastMinute:
                case (int)FormResMode_t.Delete:
                    eResMode = (FormResMode_t)iResMode;
                    break;

                // A cycle mode sets the tariff to Cycle and leaves bMonthly as computed above.
                case (int)FormResMode_t.Regular_Cycle:
                    eTariffType = eTariffType_t.Cycle;
                    eResMode = FormResMode_t.Regular;
                    break;

                case (int)FormResMode_t.OTH_FullSys_I:
                    eOTH_HU = eOthHu_t.FullSys_I;
                    eResMode = FormResMode_t.Regular;
                    break;

                case (int)FormResMode_t.OTH_FullSys_II:
                    eOTH_HU = eOthHu_t.FullSys_II;
                    eResMode = FormResMode_t.Regular;
                    break;

                // This mode forces a monthly tariff, which is what makes Fill_ResLines read
                // monthly payments.
                case (int)FormResMode_t.Regular_Monthly:
                    eTariffType = eTariffType_t.Monthly;
                    bMonthly = true;
                    eResMode = FormResMode_t.Regular;
                    break;

                default:
                    eResMode = FormResMode_t.Regular;
                    break;
                }

                try { iCurrency = Convert.ToInt16(dr["iCurrency"]); } catch { }
                try { cExchangeRate = Convert.ToDecimal(dr["cExchangeRate"]); } catch { }
                // A missing or zero exchange rate becomes 1, so amounts are never multiplied or
                // divided by 0 through it.
                if (cExchangeRate == 0M) cExchangeRate = 1M;

                try { iPayClientId = Convert.ToInt32(dr["iPayClientId"]); }
                catch { }

                try { bPriceWithNoVat = (Convert.ToInt16(dr["bPriceWithNoVat"]) == 1); } catch { }
                try { iClerkId = Convert.ToInt16(dr["iClerkId"]); } catch { }
                try { iAdvertiserId = Convert.ToInt16(dr["iAdvertiserId"]); } catch { }

                try { sAgentOrderId = dr["sAgentOrderId"].ToString(); } catch { }
                try { iAgentContact = Convert.ToInt32(dr["iAgentContact"]); } catch { }

                try { iActiveDays = Convert.ToInt32(dr["iActiveDays"]); } catch { }
                // The caller's flag is true only when iActiveDays is positive; a missing column
                // leaves iActiveDays at its prior value.
                bCycleRes = iActiveDays > 0;

                try { iMarketingLineId = Convert.ToInt16(dr["iMarketingLineId"]); } catch { }
                try { iSelfCustFld_0 = Convert.ToInt16(dr["iSelfCustFld_0"]); } catch { }
                try { iSelfCustFld_1 = Convert.ToInt16(dr["iSelfCustFld_1"]); } catch { }
                try { iSelfCustFld_2 = Convert.ToInt16(dr["iSelfCustFld_2"]); } catch { }

                try { iSalesSegment = Convert.ToInt16(dr["iSalesSegment"]); } catch { }

                try { iBoardBase = Convert.ToInt16(dr["iBoardBase"]); } catch { }

                try { sSeats = Convert.ToString(dr["sSeats"]); } catch { }

                try { cPropertyOwnerFixed = Convert.ToDecimal(dr["cPropertyOwnerFixed"]); } catch { }
                try { cAgentFixed = Convert.ToDecimal(dr["cAgentFixed"]); } catch { }

                try { iCallCntr_ItemId = Convert.ToInt16(dr["iCallCntr_ItemId"]); } catch { }
                try { iCallCntr_ClientId = Convert.ToInt32(dr["iCallCntr_ClientId"]); } catch { }
                try { iCallCntr_ClerkId = Convert.ToInt16(dr["iCallCntr_ClerkId"]); } catch { }

                try { cCPI = Convert.ToDecimal(dr["cCPI"]); } catch { }

                // The clerk of the last update is taken as the cancelling clerk only when the
                // status is 0.
                if (iStatus == 0) try { iCancelClerkId = Convert.ToInt16(dr["iUpdateBy"]); } catch { }

                int iflags = 0;
                try { iflags = Convert.ToInt32(dr["iFlag"]); } catch { }
                // Flags is rebuilt on every call; a missing iFlag column gives flags of 0.
                Flags = new ExtFlags(iflags);
                try {
                    sGroupName = Convert.ToString(dr["sAdds"]);
                }
                catch {
                }

                try {
                    iCompanyId = Convert.ToInt32(dr["iCompanyId"]);
                }
                catch {}

                // paid
                try {
                    bPaid = Convert.ToBoolean(dr["bPaid"]);
                }
                catch { 
                }

                ChannelInfoExtension ci = new ChannelInfoExtension();

                // This column is read outside a per-field try, so if it is missing the whole
                // method returns false, with the fields read so far already set.
                if (!string.IsNullOrEmpty(dr["sChnlInfoExt"].ToString()))
                {
                    EzSerializer<RalteRia.Data.Entity.a> serializer = new EzSerializer<RalteRia.Data.Entity.a>();

                    ci.Container = serializer.Deserialize(dr["sChnlInfoExt"].ToString()) as RalteRia.Data.Entity.a;

                    // When Creation is set, it gives the received time and TimeStamp gives the
                    // last update. Otherwise TimeStamp is used as the received time and
                    // dtLastUpdate is left untouched. A text that DateTime.Parse rejects makes the
                    // method return false.
                    if (!string.IsNullOrEmpty(ci.Creation))
                    {
                        dtReceived = DateTime.Parse(ci.Creation);
                        dtLastUpdate = DateTime.Parse(ci.TimeStamp);

                    }
                    else
                    {
                      dtReceived = DateTime.Parse(ci.TimeStamp);
                    }
                }
            }
            catch {
                bOk = false;
            }

            return bOk;
        }


        #region Others::
        /// <summary>
        /// Reorders lstAdds so that each package header is followed directly by its package lines.
        /// When no header exists, the list is left untouched.
        /// </summary>
        public void SortAddsList(ref List<CAdd> lstAdds) {
            //: sort lstAdds by package
            bool pack_found = false;
            List<int> lstPackageLineIds = new List<int>();

            try {

                // A null or empty list, or one with no package header, is left as it is.
                if (lstAdds != null && lstAdds.Count > 0) {
                    CAdd add, addN;
                    for (int i = 0; !pack_found && i < lstAdds.Count; i++) {
                        add = lstAdds[i];
                        if (add.bIsPackageHeader) pack_found = true;
                    }

                    if (pack_found) {
                        ArrayList lstIndex_tmp = new ArrayList();

                        // A non-package add keeps its relative place. A header is followed by
                        // every add whose iPackageParentLineId equals the header's iLineId, in
                        // list order. Package lines are skipped here and placed only through their
                        // header.
                        for (int i = 0; i < lstAdds.Count; i++) {
                            add = lstAdds[i];
                            // :no package:
                            if (!add.bIsPackageHeader && !add.bIsPackageLine) {
                                lstIndex_tmp.Add(i);
                            }
                            else
                                if (add.bIsPackageHeader) {
                                    lstIndex_tmp.Add(i);
                                    // Headers' line ids are collected so that lines pointing to a
                                    // header not in the list can be found below.
                                    lstPackageLineIds.Add(add.iLineId);
                                    // :packages lines:
                                    for (int j = 0; j < lstAdds.Count; j++) {
                                        addN = lstAdds[j];
                                        if (addN.bIsPackageLine && addN.iPackageParentLineId == add.iLineId) {
                                            lstIndex_tmp.Add(j);
                                        }
                                    }
                                }
                        }

                        // Package lines whose parent header is absent go to the end with their
                        // package link cleared. For example, [A, L1→5, H5, B, L2→9] becomes [A,
                        // H5, L1, B, L2], with L2's iPackageId and parent reset to 0.
                        for (int i = 0; i < lstAdds.Count; i++) {
                            add = lstAdds[i];
                            if (add.bIsPackageLine && !lstPackageLineIds.Contains(add.iPackageParentLineId)) {
                                add.iPackageId = 0; // reset
                                add.iPackageParentLineId = 0; // reset
                                lstIndex_tmp.Add(i);
                            }
                        }


                        // The new order is built as a new list and the ref argument is pointed at
                        // it; the caller's old list object keeps its original order.
                        List<CAdd> lstAdds2 = new List<CAdd>();
                        for (int i = 0; i < lstIndex_tmp.Count; i++) {
                            int index = Convert.ToInt32(lstIndex_tmp[i]);
                            add = lstAdds[index];
                            lstAdds2.Add(add);
                        }
                        // This is reached only if no exception occurred, so after a failure the
                        // caller keeps the original reference. Any orphan resets already made to
                        // shared CAdd objects stay in place.
                        lstAdds = lstAdds2;
                    }
                }
            }
            catch (Exception exp) {
            }
        }
        #endregion

        /// <summary>
        /// Returns the reservation form as XML text, or "" if an exception escapes before the
        /// document is serialised. A positive iReservationLineId restricts the form to one line
        /// (bOneRoomOnly) and can switch the addressee to that line's client.
        /// </summary>
        public string xmlReservationForm(
            short iItemId
            , int iOrderId
            , eOrderLineType_t eLineType
            , int iReservationLineId
            , bool bShowPaid
            , eResFormType_t eResFormType
            ) {

            bool bOk = true;

            try {
                CWhoAmI wai = _DBInterface.WhoAmI(iItemId);

                short iReservationItemLang = 0;

                DataSet ds = null;
                bool bMnthlyPay_CoordinatePayments = true;
                // Payment coordination is on unless the item parameter is exactly "0"; it is
                // passed to Fill and then reaches monthly payment dates.
                if (_DBInterface.GetParam(iItemId, "MnthlyPay_CoordinatePayments") == "0") {
                    bMnthlyPay_CoordinatePayments = false;
                }
                // Fill is called only when the item, order or line type differs from what this
                // object already holds; otherwise the fields already loaded are used as they are.
                if (iItemId != this.iItemId
                    || iOrderId != this.iOrderId
                    || eLineType != this.eLineType
                    ) {

                    // The order header is fetched first only to find its client, whose language is
                    // passed to Fill.
                    EldeTro.Cache.bxOrders __MIDALIAOrder = _DBInterface.ResHeader(iItemId, iOrderId, (short)eLineType);
                    EldeTro.Cache.bxClientLight clnt = _DBInterface.ClientLight(wai.iParentItemId, __MIDALIAOrder.iClientId);
                    short iClientItemId = wai.iClientsItemId;
                    bOk = Fill(iClientItemId
                        , iItemId
                        , eLineType
                        , iOrderId
                        , (short)clnt.eLang
                        , ref ds
                        , bMnthlyPay_CoordinatePayments
                        , iReservationLineId
                        , eResFill_t.WikiGood
                        );
                }

                // Extras are overlaid on rooms only after a successful fill.
                if (bOk) {
                    bOk = OverLoad_Extras_On_Rooms();
                }

                // GetCCard runs when no card text was loaded, and its result replaces bOk.
                if (String.IsNullOrEmpty(sCCard)) {
                    bOk = GetCCard();
                }

                // The branch language comes from the first sub item's iItemBranchId; if there are
                // no sub items or the lookup fails, it stays 0.
                short iBranchLang = 0;
                try {
                    if (lstSubItems != null && lstSubItems.Count > 0) {
                        CSubItem sIt = lstSubItems[0];
                        iBranchLang = Convert.ToInt16(_DBInterface.dsSubItems(iItemId, sIt.iSubItemId).Tables[0].Rows[0]["iItemBranchId"]);
                    }
                } catch { }

                ResConfirmationParams Params = new ResConfirmationParams();
                Params.Fill(_DBInterface, iItemId, iBranchLang);

                // By default the form is addressed to the reservation's client.
                int iDestinationClientId = iClientId;
                try {
                    // For a single-line form, the first sub item's client is used when it has one.
                    if (iReservationLineId > 0
                        && lstSubItems != null
                        && lstSubItems.Count > 0
                        && lstSubItems[0].iClientId > 0
                        ) {
                        iDestinationClientId = lstSubItems[0].iClientId;
                    }
                }
                catch { }


                CClient DestClnt = new CClient();
                DestClnt.Fill(_DBInterface, wai.iClientsItemId, iDestinationClientId);
                // iReservationItemLang is always 0 here, so extras are translated whenever the
                // addressee's language is not 0.
                if (iReservationItemLang != DestClnt.iLang) {
                    TranslateExtras();
                }

                XmlDocument myXmlDocument = new XmlDocument();
                myXmlDocument.CreateXmlDeclaration("1.0", "utf-8", null);
                XmlElement myXmlElement_xOrder = null;
                XmlElement root = myXmlDocument.CreateElement("root");
                myXmlDocument.AppendChild(root);

                // The font size parameter is copied into the XML as text, without checking it.
                String sPFS = _DBInterface.GetParam(iItemId, "ResFormFontSize");
                XmlElement myXmlElement_PFS = myXmlDocument.CreateElement("ResFormFontSize");
                XmlText xText_PFS = myXmlDocument.CreateTextNode(sPFS);
                myXmlElement_PFS.AppendChild(xText_PFS);
                root.AppendChild(myXmlElement_PFS);

                // Params writes its own elements under root, using the addressee's language and
                // the branch language.
                Params.Xml(ref myXmlDocument, ref root, DestClnt.iLang, iBranchLang);

                // Flags below are written as "1" or "0" text elements directly under root.
                myXmlElement_PFS = myXmlDocument.CreateElement("bOneRoomOnly");
                xText_PFS = myXmlDocument.CreateTextNode(iReservationLineId > 0 ? "1" : "0");
                myXmlElement_PFS.AppendChild(xText_PFS);
                root.AppendChild(myXmlElement_PFS);

                myXmlElement_PFS = myXmlDocument.CreateElement("iLineType");
                xText_PFS = myXmlDocument.CreateTextNode(((int)eLineType).ToString());
                myXmlElement_PFS.AppendChild(xText_PFS);
                root.AppendChild(myXmlElement_PFS);

                // Extended signature is on when Params enables it globally, or when the bit for
                // iSalesSegment is set in the by-segment mask. Segment 3 gives 2^3 = 8; with a
                // mask of 10 (binary 1010), 8 & 10 = 8, so it is on.
                bool bExtendedSignature = (Params.bExtendedSignature || ((Convert.ToInt32(Math.Pow(2, iSalesSegment))) & Params.iExtendedSignature_BySalesSegment) > 0);
                myXmlElement_PFS = myXmlDocument.CreateElement("bExtendedSignature");
                xText_PFS = myXmlDocument.CreateTextNode(bExtendedSignature ? "1" : "0");
                myXmlElement_PFS.AppendChild(xText_PFS);
                root.AppendChild(myXmlElement_PFS);

                // Language 0 uses the _0 alternative form and every other language uses _1; both
                // its length and its text are emitted.
                myXmlElement_PFS = myXmlDocument.CreateElement("isAltReservationForm_Len");
                xText_PFS = myXmlDocument.CreateTextNode(DestClnt.iLang == 0
                    ? Params.sAltReservationForm_0.Length.ToString() : Params.sAltReservationForm_1.Length.ToString());
                myXmlElement_PFS.AppendChild(xText_PFS);
                root.AppendChild(myXmlElement_PFS);

                myXmlElement_PFS = myXmlDocument.CreateElement("sAltReservationForm");
                xText_PFS = myXmlDocument.CreateTextNode(DestClnt.iLang == 0 ? Params.sAltReservationForm_0 : Params.sAltReservationForm_1);
                myXmlElement_PFS.AppendChild(xText_PFS);
                root.AppendChild(myXmlElement_PFS);

                myXmlElement_PFS = myXmlDocument.CreateElement("bIsAgent");
                xText_PFS = myXmlDocument.CreateTextNode(iAgentId > 0 ? "1" : "0");
                myXmlElement_PFS.AppendChild(xText_PFS);
                root.AppendChild(myXmlElement_PFS);

                myXmlElement_PFS = myXmlDocument.CreateElement("bHasHeaderClr");
                // bHasHeaderClr tells the form whether the HBK colour below is non-empty.
                xText_PFS = myXmlDocument.CreateTextNode(Params.sHeader_BK.Length > 0 ? "1" : "0");
                myXmlElement_PFS.AppendChild(xText_PFS);
                root.AppendChild(myXmlElement_PFS);

                myXmlElement_PFS = myXmlDocument.CreateElement("HBK");
                xText_PFS = myXmlDocument.CreateTextNode(Params.sHeader_BK);
                myXmlElement_PFS.AppendChild(xText_PFS);
                root.AppendChild(myXmlElement_PFS);

                myXmlElement_PFS = myXmlDocument.CreateElement("HFC");
                xText_PFS = myXmlDocument.CreateTextNode(Params.sHeader_FC);
                myXmlElement_PFS.AppendChild(xText_PFS);
                root.AppendChild(myXmlElement_PFS);

                myXmlElement_PFS = myXmlDocument.CreateElement("bHasDiscount");
                xText_PFS = myXmlDocument.CreateTextNode(HasDiscount() ? "1" : "0");
                myXmlElement_PFS.AppendChild(xText_PFS);
                root.AppendChild(myXmlElement_PFS);

                // bForGuest is written only for the two guest form types; other types omit the
                // element.
                if (eResFormType == eResFormType_t.Guest_ByReservation || eResFormType == eResFormType_t.Guest_ByOrder) {
                    myXmlElement_PFS = myXmlDocument.CreateElement("bForGuest");
                    xText_PFS = myXmlDocument.CreateTextNode("1");
                    myXmlElement_PFS.AppendChild(xText_PFS);
                    root.AppendChild(myXmlElement_PFS);
                }

                // Order is the container that ResHeader and ResLines_ByRoom write into.
                myXmlElement_xOrder = myXmlDocument.CreateElement("Order");
                root.AppendChild(myXmlElement_xOrder);

                // Header and lines are each wrapped in their own try, so a failure in one still
                // leaves the other's output and the document is returned anyway.
                try {
                    bOk = ResHeader(ref myXmlDocument
                        , ref myXmlElement_xOrder
                        , wai
                        , iBranchLang
                        , DestClnt.iLang
                        , this
                        , iReservationLineId
                        , Params
                        , eResFormType
                        );
                }
                catch { }

                try {
                    bOk = ResLines_ByRoom(ref myXmlDocument
                        , ref myXmlElement_xOrder
                        , wai
                        , (eLang_t)DestClnt.iLang
                        , this
                        , iReservationLineId
                        , Params
                        , bShowPaid
                        , eResFormType
                        );
                }
                catch {
                }

                // Only the serialised text is returned; bOk is not used to pick the result.
                return myXmlDocument.OuterXml;
            }
            catch (Exception e) {
                // Reached on failures outside the inner tries, such as WhoAmI, Fill's header
                // lookup or building Params; the method then returns "".
                bOk = false;
            }

            return "";
        }
        #endregion "Class Methods"
    }
}
