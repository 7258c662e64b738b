/*
 * Loads one reservation from the database into this abstract base object, then derives totals and
 * distinct extras from what was loaded. Every query goes through the BCDBInterface held in
 * _DBInterface, so DBInterface must be assigned before Fill is called. Each Fill overload supplies
 * defaults and ends in the longest one. That overload reads the header, then the room lines, then
 * the grouped line summaries, then the extras. Each extra is attached to a matching room line in
 * lstSubItems or added to the reservation-level lstAdds, and remarks, terms texts and a quotation
 * price list are loaded afterwards. cTotal and lstDistinctExtras read those lists, and Clear
 * empties them for reuse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Collections;
using EldeTro;
using RalteRia.Data.Types;
using RalteRia.Data.Entity;

namespace GalvaRix
{
    public abstract partial class BCReservation
    {

        #region Members
        /// <summary>
        /// Gateway for every query in Fill, and handed to the helper objects Fill creates (activity
        /// lists, remark and text lines). It stays null until DBInterface is assigned; calling Fill
        /// before that fails on the first query, which the outer catch turns into a false result.
        /// </summary>
        protected BCDBInterface _DBInterface;
        /// <summary>
        /// Setter only: there is no getter, so derived classes reach the interface through the
        /// protected field.
        /// </summary>
        public BCDBInterface DBInterface
        {
            set
            {
                _DBInterface = value;
            }

        }


        protected Dictionary<eExtraType_t, CResturante_Seat_Settings> _Seat_Settings;

        public short iItemId = 0;
        public int iUserId = 0;
        public DateTime dtCreated;
        public DateTime dtUpdate;
        /// <summary>
        /// Reservation start date as text, parsed and rewritten through CDateTime. Fill moves it to
        /// the earliest start among the loaded room lines.
        /// </summary>
        public string sDate = "";
        /// <summary>
        /// Derived in Fill as the day span from sDate to the latest line end, plus one.
        /// </summary>
        public short iNights = 0;
        /// <summary>
        /// Set by Fill to the number of entries in lstSubItems.
        /// </summary>
        public short iRooms = 0;
        public decimal cPrice = 0;

        /// <summary>
        /// Net total in the reservation currency, rebuilt on every read from the current lists.
        /// Room-line prices are reduced by cDiscount percent and never converted. Adds are reduced
        /// by the same percent and divided by cExchangeRate when their currency differs from
        /// iCurrency.
        /// </summary>
        public decimal cTotal
        {
            get
            {
                decimal result = 0;
                if (lstSubItems != null)
                {
                    foreach (CSubItem oItem in lstSubItems)
                    {

                        result += oItem.cPrice - oItem.cPrice * cDiscount / 100;
                        // Expects each room line to have a non-null lstAdds; only the outer lists
                        // are null-checked here.
                        foreach (CAdd msAdd in oItem.lstAdds)
                        {
                            // Example: a room line of 200 with cDiscount 10 contributes 180. An
                            // add of 50 in another currency, at rate 4, contributes 45 / 4 =
                            // 11.25, so the total is 191.25. An add in iCurrency is divided by 1
                            // and keeps its value.
                            result += (msAdd.cPrice - msAdd.cPrice * cDiscount / 100) / (msAdd.iCurrency == iCurrency ? 1 : cExchangeRate);
                        }
                    }
                }

                if (lstAdds != null)
                {
                    foreach (CAdd oAdd in lstAdds)
                    {
                        result += (oAdd.cPrice - oAdd.cPrice * cDiscount / 100) / (oAdd.iCurrency == iCurrency ? 1 : cExchangeRate);
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Collects each iExtraId once, from room-line adds and from reservation adds. The
        /// dictionary maps each id to itself and serves only to drop duplicates. For example, adds
        /// with ids 5, 7 and 5 give a list holding 5 and 7 once each. Null lists are skipped by the
        /// loop conditions, so a reservation with no lines yields an empty list.
        /// </summary>
        public List<int> lstDistinctExtras
        {
            get
            {
                Dictionary<int, int> dicExtras = new Dictionary<int, int>();
                for (int i = 0; (lstSubItems != null) && (i < lstSubItems.Count); i++)
                {
                    CSubItem oItem = lstSubItems[i];
                    for (int j = 0; (oItem.lstAdds != null) && (j < oItem.lstAdds.Count); j++)
                    {
                        CAdd oAdd = oItem.lstAdds[j];
                        if (!dicExtras.ContainsKey(oAdd.iExtraId)) dicExtras.Add(oAdd.iExtraId, oAdd.iExtraId);
                    }
                }

                for (int i = 0; (lstAdds != null) && (i < lstAdds.Count); i++)
                {
                    CAdd oAdd = lstAdds[i];
                    if (!dicExtras.ContainsKey(oAdd.iExtraId)) dicExtras.Add(oAdd.iExtraId, oAdd.iExtraId);
                }
                return dicExtras.Values.ToList();
            }
        }

        public decimal cVat = 0;
        public decimal cCPI = 0;
        public decimal cTax_0 = 0;
        public decimal cTax_1 = 0;
        public decimal cTax_2 = 0;

        /// <summary>
        /// Divisor cTotal applies to adds whose iCurrency differs from the reservation's iCurrency;
        /// the default of 1 leaves such amounts unchanged.
        /// </summary>
        public decimal cExchangeRate = 1;
        public short iCurrency = 0;
        /// <summary>
        /// When set, Fill loads a monthly payment schedule for every add it reads.
        /// </summary>
        public bool bMonthly = false;
        public decimal cCommission = 0;
        /// <summary>
        /// Percentage that cTotal takes off every line and add; 0 means no reduction.
        /// </summary>
        public decimal cDiscount = 0;
        public decimal cPaid = 0;
        public int iOrderId = 0;
        public bool bVacancy = false;
        public bool bSalePrice = false;
        public short iChangeLevel = 0;
        public short iPriceLevel = 0;
        /// <summary>
        /// Fill changes Query to New once the order has lines, and sets Normal when active-day
        /// periods turn out to have unequal line counts.
        /// </summary>
        public FormResMode_t eResMode = FormResMode_t.New;
        public string sSaleDesc = "";
        public string sRemark = "";
        public string sRemark2 = "";

        public string sCCard = "";

        public bool bDatesChanged = true;
        public string sPrivateRemark = "";
        public string sChnlRemark = "";

        public ExtFlags Flags = new ExtFlags();

        /// <summary>
        /// Null until filled. cTotal, lstDistinctExtras and Clear check it for null; Fill's extras
        /// step indexes it directly and expects at least one entry.
        /// </summary>
        public List<CSubItem> lstSubItems = null;
        /// <summary>
        /// Adds not tied to a room line. It is created in the constructor, so Fill can append to it
        /// without a null check.
        /// </summary>
        public List<CAdd> lstAdds = null;
        /// <summary>
        /// One entry per row of the grouped line query. Fill creates it on first use and only
        /// appends to it; Clear empties it.
        /// </summary>
        public List<CSubItem> lstSubItems_GroupBy = null;
        public Int16 iStatus = 1;

        #region Added 06/07/2013

        public bool bPaid = false;
        public Int16 iAgentId = 0;
        public decimal cAgent = 0;
        public Int32 iPayClientId = 0;
        public Int32 iClientId = 0;
        public Int32 iSecondClientId = 0;
        public Int32 iContactId = 0;
        public bool bPriceWithNoVat = false;
        public String sCheckinTime = "";
        public Int16 iClerkId = 0;
        public Int16 iCancelClerkId = 0;
        public eOrderLineType_t eLineType = eOrderLineType_t.BGW;
        public Int16 iAdvertiserId = 0;
        public Int32 iAgentContact = 0;
        public eOthHu_t eOTH_HU = eOthHu_t.None;
        public eTariffType_t eTariffType = eTariffType_t.Reg;
        /// <summary>
        /// When above zero, Fill checks that every date range of the order has the same number of
        /// lines, and resets this to 0 if they differ.
        /// </summary>
        public int iActiveDays = 0;
        public String sAgentOrderId = "";
        public short iMarketingLineId = 0;
        public short iSelfCustFld_0 = 0;
        public short iSelfCustFld_1 = 0;
        public short iSelfCustFld_2 = 0;
        public short iSalesSegment = 0;
        public String sSeats = "";

        public Int16 iBoardBase = 0;
        #endregion

        public decimal cPropertyOwnerFixed = 0;

        public decimal cAgentFixed = 0;

        public Int16 iCallCntr_ItemId = 0;
        public Int32 iCallCntr_ClientId = 0;
        public Int16 iCallCntr_ClerkId = 0;

        /// <summary>
        /// Built by Fill only when a stored quotation text exists; otherwise it keeps its current
        /// value, which is null by default.
        /// </summary>
        public CManualResPrice_List QutationPriceList = null;
        /// <summary>
        /// Set by Fill only for BGW lines, and only when the stored remark is non-empty; otherwise
        /// the previous value stays.
        /// </summary>
        public String sPropertyOwnerRemark = "";

        public String sKitchenRemark = "";

        /// <summary>
        /// Header and body are loaded in agent, client or internal variants according to eLineType
        /// (BGW, Customer, anything else).
        /// </summary>
        public String sAdditionalReservationTerms_Header = "";
        public String sAdditionalReservationTerms_Body = "";

        public int iCompanyId = 0;
        public String sGroupName = "";

        #endregion

        /// <summary>
        /// Only lstAdds is created here. lstSubItems stays null until it is filled, which is why
        /// the readers above test it for null.
        /// </summary>
        protected BCReservation()
        {

            lstAdds = new List<CAdd>();
        }

        /// <summary>
        /// Resets the counters, prices, change level, tariff and OTH values, and empties the three
        /// lists in place rather than replacing them, so any other reference to a list sees it
        /// empty. Fields such as sDate, cDiscount, iItemId and the remarks keep their values.
        /// </summary>
        public void Clear()
        {
            iUserId = iAgentContact = iActiveDays = 0;
            iRooms = iNights = 0; cVat = cPrice = cCommission = 0;
            iChangeLevel = 0; eTariffType = eTariffType_t.Reg; eOTH_HU = eOthHu_t.None;
            if (lstSubItems != null) lstSubItems.Clear();
            if (lstAdds != null) lstAdds.Clear();
            if (lstSubItems_GroupBy != null) lstSubItems_GroupBy.Clear();
        }

        public DateTime dtReceived;

        public DateTime dtLastUpdate;

        public bool bSignature = false;

        public string sSignaturePath;


        /// <summary>
        /// Forwards with these defaults: bWithCPaid false, invoice type Invoice, no rooming-list
        /// details and reservation line id 0, which means every line of the order.
        /// </summary>
        public bool Fill(
            Int16 iParentItemId,
            Int16 iItemId,
            eOrderLineType_t eLineType,
            int iOrderId,
            Int16 iLang,
            ref DataSet dsReservationFormLines,
            bool bMnthlyPay_CoordinatePayments,
            eResFill_t eResFillType
            )
        {
            return Fill(iParentItemId, iItemId, eLineType, iOrderId, iLang, ref dsReservationFormLines, false, eInvoiceType_t.Invoice, false, bMnthlyPay_CoordinatePayments, 0,eResFillType);
        }
        /// <summary>
        /// Same defaults as above, but a reservation line id above zero limits the grouped lines
        /// and extras to that line.
        /// </summary>
        public bool Fill(
            Int16 iParentItemId,
            Int16 iItemId,
            eOrderLineType_t eLineType,
            int iOrderId,
            Int16 iLang,
            ref DataSet dsReservationFormLines,
            bool bMnthlyPay_CoordinatePayments,
                Int32 iReservationsLineId,
                eResFill_t eResFillType
            )
        {
            return Fill(iParentItemId, iItemId, eLineType, iOrderId, iLang, ref dsReservationFormLines, false, eInvoiceType_t.Invoice, false, bMnthlyPay_CoordinatePayments, iReservationsLineId,eResFillType);
        }

        /// <summary>
        /// Passes the caller's paid, invoice and rooming-list options through, with line id 0 so
        /// that every line is loaded.
        /// </summary>
        public bool Fill(
            Int16 iParentItemId,
            Int16 iItemId,
            eOrderLineType_t eLineType,
            int iOrderId,
            Int16 iLang,
            ref DataSet dsReservationFormLines,
            bool bWithCPaid,
            eInvoiceType_t eInvoiceType,
            bool bWithRoomingListDetails,
            bool bMnthlyPay_CoordinatePayments
            , eResFill_t eResFillType
            )
        {
            return Fill(iParentItemId, iItemId, eLineType, iOrderId, iLang, ref dsReservationFormLines, bWithCPaid,
                eInvoiceType, bWithRoomingListDetails, bMnthlyPay_CoordinatePayments, 0, eResFillType);
        }
        /// <summary>
        /// Adds bForceNotCycled as false and forwards to the full overload.
        /// </summary>
        public bool Fill(
            Int16 iParentItemId,
            Int16 iItemId,
            eOrderLineType_t eLineType,
            int iOrderId,
            Int16 iLang,
            ref DataSet dsReservationFormLines,
            bool bWithCPaid,
            eInvoiceType_t eInvoiceType,
            bool bWithRoomingListDetails,
            bool bMnthlyPay_CoordinatePayments,
                Int32 iReservationsLineId,
                eResFill_t eResFillType
            )
        {
            return Fill(iParentItemId, iItemId, eLineType, iOrderId, iLang, ref dsReservationFormLines, bWithCPaid,
                eInvoiceType, bWithRoomingListDetails, bMnthlyPay_CoordinatePayments, iReservationsLineId, eResFillType, false);
        }
        /// <summary>
        /// Returns false when the header or line parsing reports failure, when the extras loop
        /// throws, or when any other step throws. After a failed parse or extras loop the later
        /// steps still run, so partly filled data can remain on the object. The raw lines DataSet
        /// reaches the caller through dsReservationFormLines even when parsing those lines is
        /// skipped.
        /// </summary>
        public bool Fill(
            Int16 iParentItemId,
            Int16 iItemId,
            eOrderLineType_t eLineType,
            int iOrderId,
            Int16 iLang,
            ref DataSet dsReservationFormLines,
            bool bWithCPaid,
            eInvoiceType_t eInvoiceType,
            bool bWithRoomingListDetails,
            bool bMnthlyPay_CoordinatePayments,
                Int32 iReservationsLineId,
                eResFill_t eResFillType,
                bool bForceNotCycled
            )
        {
            bool bRes = true;
            // Stored first because the grouped sub items built below copy this item id.
            this.iItemId = iItemId;
            this.iOrderId = iOrderId;
            this.eLineType = eLineType;
            // Filled by Fill_ResLines. The extras step treats position n in alsub as matching
            // lstSubItems[n] when it looks up a room line by iResLineId.
            ArrayList alsub = new ArrayList();
            // Set by Fill_ResHeader. It then selects the grouped query and decides whether grouped
            // lines receive dates.
            bool bCycled = false;
            // Holds the index of the extras row currently being processed.
            string sErrRemark = "";

            try
            {

                DataSet ds = _DBInterface.dsResHeader(iItemId, iOrderId, (Int16)eLineType);

                // The header is parsed first because its success gates line parsing and its
                // bCycled output feeds the grouped query.
                bRes = this.Fill_ResHeader(ds, ref bCycled);

                // A reservation line id of 0 or less is sent as -1, which requests every line of
                // the order.
                ds = _DBInterface.dsReservationFormLines(iItemId, eLineType, iOrderId, iLang, iReservationsLineId >0 ? iReservationsLineId : -1, bWithCPaid, eInvoiceType, bWithRoomingListDetails);

                dsReservationFormLines = ds;

                // Lines are parsed only when the header succeeded. Otherwise bRes stays false, and
                // nothing later sets it back to true.
                if (bRes) bRes = this.Fill_ResLines(ds, ref alsub, iParentItemId, bWithRoomingListDetails, eInvoiceType, bMnthlyPay_CoordinatePayments, bWithCPaid);

                if (lstSubItems != null && lstSubItems.Count > 0)
                {
                    CDateTime dt = new CDateTime();
                    // Seed values: the max search starts far in the past and the min search far in
                    // the future, so any real line date replaces them.
                    DateTime dtMaxCheckOut = new DateTime(2001, 1, 1);
                    DateTime dtMinCheckIn = new DateTime(2101, 1, 1);
                    dt.SetDate(sDate);
                    foreach (CSubItem oRes in lstSubItems)
                    {

                        if (oRes.dtStart < dtMinCheckIn) dtMinCheckIn = oRes.dtStart;
                    }
                    // Example: if sDate is the 12th and the lines start on the 10th and 11th, this
                    // check leaves sDate alone and the next loop moves it back to the 10th. If
                    // sDate were the 8th, this check moves it forward to the 10th. Either way
                    // sDate ends on the earliest line start.
                    if (dtMinCheckIn > dt.dtDate)
                    {
                        dt.SetDate(dtMinCheckIn);
                        this.sDate = dt.sDate;
                    }
                    foreach (CSubItem oRes in lstSubItems)
                    {
                        if (oRes.dtStart < dt.dtDate)
                        {
                            dt.SetDate(oRes.dtStart);
                            this.sDate = dt.sDate;
                        }
                        if (oRes.dtEnd > dtMaxCheckOut) dtMaxCheckOut = oRes.dtEnd;
                    }

                    // Both ends are counted. An earliest start on the 10th and a latest end on the
                    // 13th give 3 days + 1 = 4 nights. A span outside short range makes
                    // Convert.ToInt16 throw, which lands in the outer catch.
                    this.iNights = Convert.ToInt16((dtMaxCheckOut - dt.dtDate).Days + 1);
                    this.iRooms = Convert.ToInt16(lstSubItems.Count);
                }
                // A query form becomes a new form as soon as the order has any lines.
                if (eResMode == FormResMode_t.Query && ds.Tables[0].Rows.Count > 0) this.eResMode = FormResMode_t.New;

                ds = _DBInterface.dsReservationFormLines_GroupBy(iItemId, eLineType, iOrderId, iLang, bCycled, eResFillType);

                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    DataRow dRow = ds.Tables[0].Rows[i];

                    int iRes_iSubItemId = Convert.ToInt32(dRow["iSubItemId"]);
                    bool includeThisRecord = true;
                    // In single-line mode, only grouped rows for the sub item of the first loaded
                    // line are kept, so lstSubItems must hold at least one entry here.
                    if (iReservationsLineId > 0)
                    {
                        includeThisRecord = iRes_iSubItemId == lstSubItems[0].iSubItemId;
                    }

                    if (includeThisRecord)
                    {
                        CSubItem oSubItem = new CSubItem();
                        oSubItem.iItemId = this.iItemId;
                        oSubItem.iSubItemId = Convert.ToInt32(dRow["iSubItemId"]);
                        oSubItem.bDorm = Convert.ToBoolean(dRow["bDorm"]);
                        oSubItem.bMngByBed = Convert.ToBoolean(dRow["bMngByBed"]);
                        oSubItem.iRooms = Convert.ToInt16(dRow["iRooms"]);
                        // For a cycled reservation filled for the reservation form, dates are not
                        // copied, and dtStart and dtEnd keep the values a new CSubItem starts
                        // with.
                        if ((!bCycled) || (eResFillType != eResFill_t.ResForm))
                        {
                            oSubItem.dtStart = Convert.ToDateTime(dRow["dtStart"]);
                            oSubItem.dtEnd = Convert.ToDateTime(dRow["dtEnd"]);
                        }
                        oSubItem.iAdults = Convert.ToInt16(dRow["iAdults"]);
                        oSubItem.iChilds = Convert.ToInt16(dRow["iChilds"]);
                        oSubItem.iInfants = Convert.ToInt16(dRow["iInfants"]);
                        oSubItem.sCheckInTime = dRow["sCheckInTime"].ToString();
                        oSubItem.sCheckOutTime = dRow["sCheckOutTime"].ToString();
                        oSubItem.cPrice = Convert.ToDecimal(dRow["cLinePrice"]);
                        // A missing or unconvertible column falls back to 0, here and for the
                        // discount below.
                        try
                        {
                            oSubItem.cUnitPrice = Convert.ToDecimal(dRow["cUnitPrice"]);
                        }
                        catch
                        {
                            oSubItem.cUnitPrice = 0;
                        }

                        try
                        {
                            oSubItem.cDiscount = Convert.ToDecimal(dRow["cDiscount"]);
                        }
                        catch
                        {
                            oSubItem.cDiscount = 0;
                        }

                        try
                        {
                            // The coupon flag is set only when the max and min coupon columns
                            // agree. Mixed values, or missing columns, leave the flag a new
                            // CSubItem starts with.
                            if (Convert.ToBoolean(dRow["bMaxbCoupon"]) == Convert.ToBoolean(dRow["bMinbCoupon"]))
                                oSubItem.bCoupon = Convert.ToBoolean(dRow["bMaxbCoupon"]);
                        }
                        catch
                        {
                        }

                        if (lstSubItems_GroupBy == null)
                        {
                            lstSubItems_GroupBy = new List<CSubItem>();
                        }

                        lstSubItems_GroupBy.Add(oSubItem);

                    }
                }


                DataView dv = null;


                // One line's adds are requested by its iLineId; 0 requests the adds of the whole
                // order.
                if (iReservationsLineId > 0)
                {
                    dv = _DBInterface.dvReservationFormAdds(iItemId, eLineType, iOrderId, this.lstSubItems[0].iLineId, false, bWithCPaid, eInvoiceType);

                }
                else
                {
                    dv = _DBInterface.dvReservationFormAdds(iItemId, eLineType, iOrderId, 0, false, bWithCPaid, eInvoiceType);
                }


                bool bTiming = false;

                // An extra column on the view's table that serves only as the sort key. Plain adds
                // use dtValue; timed adds combine the date of dtValue with the time text held in
                // sAdds.
                dv.Table.Columns.Add("dtFullValue", Type.GetType("System.DateTime"));


                for (int i_dsAdds = 0; i_dsAdds < dv.Count; i_dsAdds++)
                {
                    DataRowView dRow = dv[i_dsAdds];
                    bTiming = false;
                    // Fallback date: any row whose dates cannot be read sorts ahead of the others.
                    DateTime dtValue_Date = Convert.ToDateTime("2001-01-01");


                    try
                    {
                        bTiming = Convert.ToBoolean(dRow["bTiming"]);
                    }
                    catch
                    {
                    }

                    try
                    {
                        dtValue_Date = Convert.ToDateTime(dRow["dtValue"]);


                        if (!bTiming)
                        {
                            dRow["dtFullValue"] = dtValue_Date;
                        }
                        else
                        {
                            try
                            {
                                // Example: a timed add with sAdds "19:30~2" gets its dtValue date
                                // at 19:30. Text that does not parse as a time drops to the
                                // fallback date.
                                string[] sHH_MM = dRow["sAdds"].ToString().Split(Convert.ToChar("~"));
                                if (sHH_MM.Length > 0)
                                {
                                    dRow["dtFullValue"] = Convert.ToDateTime(dtValue_Date.ToShortDateString() + " " + sHH_MM[0]);
                                }
                            }
                            catch
                            {
                                dRow["dtFullValue"] = Convert.ToDateTime("2001-01-01");
                            }
                        }
                    }
                    catch
                    {
                        dRow["dtFullValue"] = Convert.ToDateTime("2001-01-01");
                    }


                }

                // Read once per Fill. Only the text "true", in any letter case, turns realize
                // codes on.
                string sDisplay_RealizeCode = _DBInterface.GetParam(iItemId, "bDisplay_RealizeCode");

                // Sorting by dtFullValue makes the loop below visit adds in date and time order,
                // so each list receives its adds in that order.
                dv.Sort = "dtFullValue";

                // A conversion error in any row ends the loop for the remaining rows and sets bRes
                // to false; adds already attached stay attached.
                try
                {
                    for (int i_dsAdds = 0; i_dsAdds < dv.Count; i_dsAdds++)
                    {
                        sErrRemark = i_dsAdds.ToString();
                        CAdd oCAdd = new CAdd();
                        DataRowView dRow = dv[i_dsAdds];
                        oCAdd.iItemId = Convert.ToInt16(dRow["iItemId"]);
                        oCAdd.iExtraId = Convert.ToInt16(dRow["iExtraId"]);
                        oCAdd.iCurrency = Convert.ToInt16(dRow["iCurrency"]);
                        oCAdd.cPrice = Convert.ToDecimal(dRow["cAdds"]);
                        oCAdd.cMidaliaCommission = Convert.ToDecimal(dRow["cMidaliaCommission"]);

                        // bPaid and bCoupon are read from integer columns, and only 1 counts as
                        // true.
                        oCAdd.bPaid = (Convert.ToInt32(dRow["bPaid"]) == 1);
                        // cPaid is read only when the query was asked to include it.
                        if (bWithCPaid) oCAdd.cPaid = Convert.ToDecimal(dRow["cPaid"]);
                        oCAdd.iLineId = Convert.ToInt32(dRow["iLineId"]);
                        oCAdd.iResLineId = Convert.ToInt16(dRow["iResLineId"]);
                        oCAdd.iQty = Convert.ToInt16(dRow["iQty"]);
                        oCAdd.cUnitPrice = Convert.ToDecimal(dRow["cUnitPrice"]);

                        try
                        {
                            // A zero unit price is derived from the line price and the absolute
                            // quantity, with 0 treated as 1. A price of 90 with quantity -3 gives
                            // 30; with quantity 0 it gives 90.
                            if (oCAdd.cUnitPrice == 0)
                                oCAdd.cUnitPrice = oCAdd.cPrice / Math.Abs((oCAdd.iQty == 0 ? 1 : oCAdd.iQty));
                        }
                        catch
                        {
                        }

                        oCAdd.cDiscount = Convert.ToDecimal(dRow["cDiscount"]);

                        oCAdd.iQty_Adult = Convert.ToInt16(dRow["iQty_Adult"]);
                        oCAdd.cUnitPrice_Adult = Convert.ToDecimal(dRow["cUnitPrice_Adult"]);
                        oCAdd.iQty_Child = Convert.ToInt16(dRow["iQty_Child"]);

                        // When no adult/child split is stored but the quantity is positive, the
                        // whole quantity counts as adults at the unit price. For example, iQty 4
                        // with both splits 0 becomes 4 adults.
                        if ((oCAdd.iQty_Adult + oCAdd.iQty_Child == 0) && oCAdd.iQty > 0)
                        {
                            oCAdd.iQty_Adult = oCAdd.iQty;
                            oCAdd.cUnitPrice_Adult = oCAdd.cUnitPrice;
                        }

                        oCAdd.cUnitPrice_Child = Convert.ToDecimal(dRow["cUnitPrice_Child"]);
                        oCAdd.eExtraType = (RalteRia.Data.Types.eExtraType_t)Convert.ToInt16(dRow["iExtraType"]);
                        oCAdd.eDebitType = (eDebitType_t)Convert.ToInt32(dRow["iDebitType"]);
                        oCAdd.eAddsDebitType = (eDebitType_t)Convert.ToInt32(dRow["iAddsDebitType"]);

                        // On the reservation form these adds show sAdds as stored. Elsewhere the
                        // description is sExtraDesc, followed by " - first-second" when sAdds
                        // splits on ';' into at least two parts and the second part is non-empty.
                        // For example, sExtraDesc "Dinner" with sAdds "A;B" gives "Dinner - A-B".
                        if ((oCAdd.eDebitType == eDebitType_t.InvLMeal) || (oCAdd.eDebitType == eDebitType_t.SpaCenter))
                        {
                            if (eResFillType == eResFill_t.ResForm)
                            {
                                oCAdd.sDesc = Convert.ToString(dRow["sAdds"]);
                            }
                            else
                            {

                                string sRest = "";
                                string sSpa = "";
                                try
                                {
                                    string sAdds = Convert.ToString(dRow["sAdds"]);
                                    if ((sAdds != null) && (sAdds.Length > 0))
                                    {
                                        string[] asAdds = sAdds.Split(Convert.ToChar(";"));
                                        if (asAdds.Length > 1)
                                        {
                                            sRest = asAdds[0];
                                            sSpa = asAdds[1];
                                        }
                                    }
                                }
                                catch
                                {
                                }

                                oCAdd.sDesc = Convert.ToString(dRow["sExtraDesc"]) + ((sSpa.Length > 0) ? " - " + sRest + "-" + sSpa : "");

                            }
                        }
                        else if ((oCAdd.eDebitType == eDebitType_t.SpaCenter_Noc) || (oCAdd.eDebitType == eDebitType_t.RestaurantMealingAdds))
                        {
                            // These types show sAdds as stored on the reservation form, and
                            // otherwise use the same language-based description as the general
                            // case below.
                            if (eResFillType == eResFill_t.ResForm)
                            {

                                oCAdd.sDesc = Convert.ToString(dRow["sAdds"]);
                            }
                            else
                            {
                                try
                                {
                                    oCAdd.sDesc = ((iLang > 0) && (!string.IsNullOrEmpty(Convert.ToString(dRow["sExtraDesc_1"]))))
                                        ? Convert.ToString(dRow["sExtraDesc_1"]) : Convert.ToString(dRow["sExtraDesc"]);
                                }
                                catch
                                {
                                    oCAdd.sDesc = Convert.ToString(dRow["sExtraDesc"]);
                                }
                            }
                        }
                        else
                        {
                            try
                            {
                                // When the language is above 0, the second-language description is
                                // used if it is non-empty. A missing sExtraDesc_1 column falls
                                // back to sExtraDesc.
                                oCAdd.sDesc = ((iLang > 0) && (!string.IsNullOrEmpty(Convert.ToString(dRow["sExtraDesc_1"]))))
                                    ? Convert.ToString(dRow["sExtraDesc_1"]) : Convert.ToString(dRow["sExtraDesc"]);
                            }
                            catch
                            {
                                oCAdd.sDesc = Convert.ToString(dRow["sExtraDesc"]);
                            }
                        }

                        // The realize code is built from the creation second and the line id. The
                        // two-digit second is both the code's prefix and the value passed to
                        // SoftlyEncryptDigits with the plain text.
                        if ((!string.IsNullOrEmpty(sDisplay_RealizeCode)) && (sDisplay_RealizeCode.ToLower() == "true"))
                        {
                            string sItemId = dRow["iItemId"].ToString();
                            string sLineId = dRow["iLineId"].ToString();
                            DateTime dtCreate = Convert.ToDateTime(dRow["dtCreated"]);

                            // Example: a row created at second 7 with line id 345 gives plain text
                            // "107345", and its code is "07" followed by the encrypted digits.
                            string sPlainStr = string.Format("{0}{1}{2}", 1, dtCreate.Second.ToString("00"), sLineId);
                            EzEncryptor oEzE = new EzEncryptor();
                            int iSeconds = dtCreate.Second;
                            string sEnDigist = string.Format("{0}{1}", iSeconds.ToString("00"), oEzE.SoftlyEncryptDigits(sPlainStr, iSeconds));
                            oCAdd.sRealizeCode = sEnDigist;
                        }

                        oCAdd.dtValue = Convert.ToDateTime(dRow["dtValue"]);
                        oCAdd.sRemark = Convert.ToString(dRow["sRemark"]);
                        oCAdd.bCoupon = (Convert.ToInt32(dRow["bCoupon"]) == 1);
                        if (oCAdd.bCoupon)
                        {
                            oCAdd.iCouponItemId = Convert.ToInt16(dRow["iCouponItemId"]);
                            // A coupon without its own item id takes iParentItemId.
                            if (oCAdd.iCouponItemId == 0) oCAdd.iCouponItemId = iParentItemId;
                            oCAdd.iCouponId = Convert.ToInt16(dRow["iCouponId"]);
                            oCAdd.sCouponNo = dRow["sCouponNo"].ToString();
                        }

                        // Meal-type extras get one timing line per row of their timing query, each
                        // carrying date, adult and child counts, and seat.
                        if (CMisc.IsMeal(oCAdd.eExtraType))
                        {
                            DataSet ds_Timing = _DBInterface.dsReservationFormAddsTiming(iItemId, oCAdd.iLineId);
                            oCAdd.lstMealsTiming.Clear();
                            for (int i_ds_Timing = 0; i_ds_Timing < ds_Timing.Tables[0].Rows.Count; i_ds_Timing++)
                            {
                                BCMealTimingLine oMT = new CMealTimingLine();
                                oMT.iItemId = iItemId;
                                oMT.iAddsLineId = oCAdd.iLineId;
                                oMT.dtDate = Convert.ToDateTime(ds_Timing.Tables[0].Rows[i_ds_Timing]["dtDate"]);
                                oMT.iAdults = Convert.ToInt16(ds_Timing.Tables[0].Rows[i_ds_Timing]["iAdults"]);
                                oMT.iChilds = Convert.ToInt16(ds_Timing.Tables[0].Rows[i_ds_Timing]["iChilds"]);
                                oMT.iSeat = Convert.ToInt16(ds_Timing.Tables[0].Rows[i_ds_Timing]["iSeat"]);
                                oCAdd.lstMealsTiming.Add(oMT);
                            }
                        }


                        if (Convert.ToBoolean(dRow["bIsActivity"]))
                        {
                            // The activity list is created on first use and then loaded by this
                            // add's item id and line id.
                            if (oCAdd.lstActivities == null) oCAdd.lstActivities = new ClstActivities(this._DBInterface);
                            oCAdd.lstActivities.LoadFromDB(oCAdd.iItemId, oCAdd.iLineId);
                        }

                        oCAdd.bIsPackageHeader = Convert.ToBoolean(dRow["bIsPackageHeader"]);
                        oCAdd.iPackageId = Convert.ToInt16(dRow["iPackageId"]);
                        oCAdd.iPackageParentLineId = Convert.ToInt32(dRow["iPackageParentLineId"]);
                        oCAdd.bBonPrinted = Convert.ToBoolean(dRow["bBonPrinted"]);

                        oCAdd.iSubItemId = Convert.ToInt32(dRow["iSubItemId"]);
                        oCAdd.iRoomId = Convert.ToInt16(dRow["iRoomId"]);
                        oCAdd.iReservationLineId = Convert.ToInt32(dRow["iReservationLineId"]);

                        oCAdd.bTuristNoVat = Convert.ToBoolean(dRow["bTuristNoVat"]);

                        oCAdd.iPriceCategory = Convert.ToInt16(dRow["iPriceCategory"]);


                        try
                        {
                            oCAdd.iClientId = Convert.ToInt32(dRow["iClientId"]);
                        }
                        catch
                        {
                        }

                        try
                        {
                            oCAdd.iChildIndex = Convert.ToInt16(dRow["iChildIndex"]);
                        }
                        catch
                        {
                        }

                        // bTiming is read again for this row because the first pass stored only
                        // the sort key and not the flag.
                        bTiming = false;
                        try
                        {
                            bTiming = Convert.ToBoolean(dRow["bTiming"]);
                        }
                        catch
                        {
                        }


                        if (bTiming)
                        {
                            // Timed adds keep sAdds unchanged as their time text.
                            oCAdd.sdtTime = Convert.ToString(dRow["sAdds"]);
                        }

                        // Monthly schedule: adds tied to a room line (iReservationLineId above 0)
                        // and reservation-level adds use different queries. A null DataSet yields
                        // no payment lines.
                        if (bMonthly)
                        {
                            DataSet ds_Payments;
                            if (oCAdd.iReservationLineId > 0)
                                ds_Payments = _DBInterface.dsRoomMonthlyPayments_RoomExtras(iItemId, oCAdd.iLineId, eInvoiceType);
                            else
                                ds_Payments = _DBInterface.dsRoomMonthlyPayments_ResExtras(iItemId, oCAdd.iLineId, eInvoiceType);

                            for (int i_Payments = 0; (ds_Payments != null) && (i_Payments < ds_Payments.Tables[0].Rows.Count); i_Payments++)
                            {
                                CResMonthlyPaymentLine oMPL = new CResMonthlyPaymentLine();
                                oMPL.iPaymentIndex = Convert.ToInt32(ds_Payments.Tables[0].Rows[i_Payments]["iPaymentIndex"]);

                                try
                                {
                                    // The amount is parsed from the sValue text; a value that
                                    // cannot be read leaves the line's default amount.
                                    oMPL.cAmount = Convert.ToDecimal(ds_Payments.Tables[0].Rows[i_Payments]["sValue"]);
                                }
                                catch
                                {
                                }

                                Decimal cPaid_ByClient = 0;
                                try
                                {
                                    cPaid_ByClient = Convert.ToDecimal(ds_Payments.Tables[0].Rows[i_Payments]["cPaid_ByClient"]);
                                }
                                catch
                                {
                                }

                                // A positive client payment is stored, and the invoice key is set
                                // to the fixed value shown. Otherwise an invoice id, when present
                                // and above 0, marks the full amount as paid.
                                if (cPaid_ByClient > 0)
                                {
                                    oMPL.cPaid_ByClient = cPaid_ByClient;
                                    oMPL.iInvoiceInternalKey = 999999999;
                                }
                                else
                                {
                                    if (!ds_Payments.Tables[0].Rows[i_Payments].IsNull("iInvoiceId"))
                                        oMPL.iInvoiceInternalKey = Convert.ToInt32(ds_Payments.Tables[0].Rows[i_Payments]["iInvoiceId"]);


                                    if (oMPL.iInvoiceInternalKey > 0)
                                        oMPL.cPaid_ByClient = oMPL.cAmount;
                                }
                                // Payment n falls n months after the add's dtValue. With
                                // coordination, every payment after the first moves to the 1st of
                                // its month. Example: dtValue on the 15th with index 2 gives the
                                // 15th two months later, and AddDays(-15 + 1) moves it to the 1st.
                                // Index 0 always keeps dtValue.
                                oMPL.dtDate = oCAdd.dtValue.AddMonths(oMPL.iPaymentIndex);

                                if ((bMnthlyPay_CoordinatePayments) && (oMPL.iPaymentIndex > 0))
                                {
                                    oMPL.dtDate = oMPL.dtDate.AddDays(-1 * oMPL.dtDate.Day + 1);
                                }

                                if (oCAdd.lstMonthlyPayments == null)
                                    oCAdd.lstMonthlyPayments = new List<CResMonthlyPaymentLine>();

                                oCAdd.lstMonthlyPayments.Add((oMPL));
                            }
                        }

                        // An iResLineId below 99 ties the add to a room line; any other value
                        // sends it to the reservation-level lstAdds.
                        if (oCAdd.iResLineId < 99)
                        {
                            // Takes the first sub item with this iResLineId. If that sub item's
                            // iLineId differs from the add's iReservationLineId, only one further
                            // occurrence is tried.
                            int ix = alsub.IndexOf(oCAdd.iResLineId);
                            CSubItem oSubItem = null;
                            if (ix >= 0) oSubItem = this.lstSubItems[ix];
                            if (oSubItem != null && oSubItem.iLineId != oCAdd.iReservationLineId)
                            {
                                oSubItem = null;
                                // test second
                                ix = alsub.IndexOf(oCAdd.iResLineId, ix + 1);
                                if (ix >= 0) oSubItem = this.lstSubItems[ix];
                            }
                            if (ix >= 0 && oSubItem != null && oSubItem.iLineId == oCAdd.iReservationLineId)
                            {
                                // In single-line mode, adds belonging to other lines are skipped.
                                if (iReservationsLineId > 0)
                                    if (oSubItem.iLineId != iReservationsLineId) continue;

                                this.lstSubItems[ix].lstAdds.Add(oCAdd);
                            }
                            else
                            {
                                // With no matching line, the add goes to the last sub item, so
                                // this branch expects lstSubItems to hold at least one entry.
                                this.lstSubItems[this.lstSubItems.Count - 1].lstAdds.Add(oCAdd);
                            }
                        }
                        else
                        {
                            this.lstAdds.Add(oCAdd);
                        }
                    }
                }
                catch (Exception ex)
                {
                    bRes = false;
                }


                try
                {
                    // Each list is re-sorted by SortAddsList. Any error is ignored, and the lists
                    // then keep the date order from the view.
                    for (int i = 0; (lstSubItems != null) && (i < lstSubItems.Count); i++)
                    {
                        SortAddsList(ref lstSubItems[i].lstAdds);
                    }
                    SortAddsList(ref lstAdds);
                }
                catch (Exception ex)
                {
                }

                if (iActiveDays > 0)
                {
                    bool bSameDates = true;
                    // Expects at least one grouped line.
                    Int16 iRooms = lstSubItems_GroupBy[0].iRooms;
                    ArrayList alDatesFrom = null; ArrayList alDatesTo = null;
                    CDateTime oDT = new CDateTime();
                    oDT.SetDate(sDate);
                    DateTime dtFrom = oDT.dtDate;
                    // The period runs from sDate over iNights days and is split by
                    // FillActiveDaysPeriods into the two lists.
                    DateTime dtTo = dtFrom.AddDays(iNights - 1);
                    CMisc.FillActiveDaysPeriods(dtFrom, dtTo, iActiveDays, ref alDatesFrom, ref alDatesTo);
                    try
                    {
                        // Counts lines per exact start~end range, using the line query overload
                        // without line or paid options. Example: two ranges with 2 lines each keep
                        // active-days mode; counts of 2 and 1 do not.
                        DataView dvRes = this._DBInterface.dsReservationFormLines(iItemId, eLineType, iOrderId, iLang).Tables[0].DefaultView;
                        Dictionary<string, int> dtRangesCntr = new Dictionary<string, int>();
                        foreach (DataRowView ro in dvRes)
                        {
                            string sRange = string.Format("{0}~{1}", Convert.ToDateTime(ro["dtStart"]).ToShortDateString(), Convert.ToDateTime(ro["dtEnd"]).ToShortDateString());
                            if (!dtRangesCntr.ContainsKey(sRange)) dtRangesCntr.Add(sRange, 0);
                            dtRangesCntr[sRange] = Convert.ToInt32(dtRangesCntr[sRange]) + 1;
                        }

                        int iCntr = 0;
                        foreach (var pair in dtRangesCntr)
                        {
                            // The first counter seeds the comparison. Counts start at 1, so only
                            // the first pair sees iCntr as 0, and any later difference clears
                            // bSameDates whatever the enumeration order.
                            if (iCntr == 0) iCntr = pair.Value;
                            if (pair.Value != iCntr)
                            {
                                bSameDates = false;
                            }
                        }
                    }
                    catch
                    {
                        bSameDates = false;
                    }

                    // Unequal counts, or any failure while reading them, turn active days off and
                    // force Normal mode.
                    if (!bSameDates)
                    {
                        eResMode = FormResMode_t.Normal;
                        iActiveDays = 0;
                    }
                }

                if (eLineType == eOrderLineType_t.BGW)
                {
                    // Owner and kitchen remarks are looked up by item id and order id, and each
                    // overwrites its field only when the stored text is non-empty.
                    CtblRemarkLine sLine = new CtblRemarkLine(this._DBInterface);
                    sLine.etblTextRefType = etblTextRefType_t.Client;
                    sLine.iItemId = iItemId;
                    sLine.iRefId = iOrderId;
                    sLine.LoadFromDB();
                    if ((sLine.sRemark != null) && (sLine.sRemark.Length > 0))
                    {
                        this.sPropertyOwnerRemark = sLine.sRemark;
                    }

                    sLine = new CtblRemarkLine(this._DBInterface);
                    sLine.etblTextRefType = etblTextRefType_t.ResKitchenRemark;
                    sLine.iItemId = iItemId;
                    sLine.iRefId = iOrderId;
                    sLine.LoadFromDB();
                    if ((sLine.sRemark != null) && (sLine.sRemark.Length > 0))
                    {
                        this.sKitchenRemark = sLine.sRemark;
                    }



                }

                #region Additional Reservation Terms
                {

                    // The header text comes from a remark line and the body from a text line, both
                    // keyed by item and order. Each field changes only when its stored text is
                    // non-empty.
                    CtblRemarkLine oremark = new CtblRemarkLine(this._DBInterface);
                    if (eLineType == eOrderLineType_t.BGW) oremark.etblTextRefType = etblTextRefType_t.Additional_ReservationTerms_Header_Agent;
                    else if (eLineType == eOrderLineType_t.Customer) oremark.etblTextRefType = etblTextRefType_t.Additional_ReservationTerms_Header_Client;
                    else oremark.etblTextRefType = etblTextRefType_t.Additional_ReservationTerms_Header_INTERNAL;
                    oremark.iItemId = iItemId;
                    oremark.iRefId = iOrderId;
                    oremark.LoadFromDB();
                    if ((oremark.sRemark != null) && (oremark.sRemark.Length > 0))
                    {
                        this.sAdditionalReservationTerms_Header = oremark.sRemark;
                    }

                    CtblTextLine oText = new CtblTextLine(this._DBInterface);
                    if (eLineType == eOrderLineType_t.BGW) oText.etblTextRefType = etblTextRefType_t.Additional_ReservationTerms_Body_Agent;
                    else if (eLineType == eOrderLineType_t.Customer) oText.etblTextRefType = etblTextRefType_t.Additional_ReservationTerms_Body_Client;
                    else oText.etblTextRefType = etblTextRefType_t.Additional_ReservationTerms_Body_INTERNAL;
                    oText.iItemId = iItemId;
                    oText.iRefId = iOrderId;
                    oText.LoadFromDB();
                    if ((oText.sText != null) && (oText.sText.Length > 0))
                    {
                        this.sAdditionalReservationTerms_Body = oText.sText;
                    }

                }
                #endregion
                {
                    // A stored quotation text is parsed by FromString into a fresh price list with
                    // an empty ArrayList; with no text, the previous list stays.
                    CtblTextLine oText = new CtblTextLine(this._DBInterface);
                    oText.etblTextRefType = etblTextRefType_t.QutationResPriceList;
                    oText.iItemId = iItemId;
                    oText.iRefId = iOrderId;
                    oText.LoadFromDB();
                    if ((oText.sText != null) && (oText.sText.Length > 0))
                    {
                        this.QutationPriceList = new CManualResPrice_List();
                        this.QutationPriceList.lst = new ArrayList();
                        this.QutationPriceList.FromString(oText.sText);
                    }

                }

                return bRes;
            }
            catch (Exception ex)
            {
                // Any exception from an earlier step ends Fill here with false, leaving whatever
                // was filled so far on the object.
                bRes = false;
            }

            return bRes;

        }




    }
}
