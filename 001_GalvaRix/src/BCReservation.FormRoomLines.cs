/*
 * Builds the room part of a reservation form as XML under OrderNode. It first prepares the list of
 * room lines: for single-line and paid views it merges bed-managed rows, and for a regular form it
 * localizes and groups Res.lstSubItems_GroupBy. For each line it appends a SubItem element with
 * name, dates, meals and guests, then a series of ByRoomLine rows written through ByRoomLine.Xsl,
 * the room extras from Process_Adds_Line and, when bShowPaid is set, payments read from
 * dsRoomsPaid. Running sums (cGrand, cTotal_NIS, cTotal_Other, cLinesVat, cLinesTotal_NoVat,
 * cTaxes, iRoomsNum) carry across the line loop and the reservation-extras loop into a ResTotal
 * element with VAT, discount, taxes, deposit and balance. The order of steps matters: coupon
 * payments are flagged before the line loop, and the line loop sets bMarkUsed on the rows it
 * consumes, so the reservation-level payment pass picks up only what is left.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Data;
using System.Xml;
using EldeTro;
using RalteRia.Data;
using RalteRia.Data.Types;
using eBoardBase_t = EldeTro.eBoardBase_t;
using CCouponType = EldeTro.CCouponType;

namespace GalvaRix
{
    /// <summary>
    /// Class filling Reservation Class and adding supporting functions   all XSL readable
    /// </summary>
    public abstract partial class BCReservation
    {
        /// <summary>
        /// Appends the room lines of Res under OrderNode in xmlDoc and returns true, or false when
        /// any step throws. With iReservationLineId above zero, Res.lstSubItems is used as it is
        /// and each line prints its own totals with paid-so-far from cPaidSoFar; the reservation
        /// extras and the ResTotal block are skipped. Item supplies the invoice item id for
        /// parameters and payments and the parent item id for client lookups. When bShowPaid is
        /// set, Res.eResMode is changed from Regular to ModifiedLinesAfter, and the caller sees
        /// that change after return.
        /// </summary>
        private bool ResLines_ByRoom(ref XmlDocument xmlDoc, ref XmlElement OrderNode, CWhoAmI Item, EldeTro.eLang_t eLang, BCReservation Res, int iReservationLineId, ResConfirmationParams Params, bool bShowPaid, EldeTro.eResFormType_t eResFormType)
        {
            // Stays true unless the outer catch runs. Failures swallowed by the many inner empty
            // catch blocks do not change it.
            bool bResult = true;
            // Coupon description shared by the coupon handling. It is reset before each lookup, so
            // a failed lookup leaves empty text rather than the previous coupon's name.
            string sDescCoupon = "";
            try
            {
                CSubItem SI;
                CAdd Add = null;
                ByRoomLine BRL;
                XmlElement fieldElemId, SubItemsNode, ExtrasNode;
                XmlText fieldText;
                DataRow dw;
                // cGrand accumulates totals across room lines and reservation extras. cDepo is
                // reused for each line's paid amount and later for the overall deposit. cTaxes
                // collects every paid amount shown, so it can serve as the deposit when the
                // reservation has no commission.
                decimal cGrand = 0, cDepo = 0, cTaxes = 0, cInvoices = 0;
                // Per-line accumulators, reset at the top of each line: cTemp_NIS holds amounts in
                // the country currency, cInv_NIS amounts in any other currency, and cTemp_Other
                // everything converted to the reservation currency.
                decimal cTemp_NIS, cInv_NIS, cTemp_Other;
                // Reservation-wide sums of cTemp_NIS and cInv_NIS. The ResTotal block prints two
                // currency subtotals only when both are above zero.
                decimal cTotal_NIS = 0, cTotal_Other = 0;
                List<CSubItem> lstSubItems = null;
                Boolean bShowVatOnResForm;
                // cVat is the rate used for extras and cVatRooms the rate used for rooms.
                // cVatRooms falls back to cVat when its parameter is zero or missing.
                Decimal cVat = 0, cVatRooms = 0;
                // cLinesVat sums extra prices that carry VAT. cLinesTotal_NoVat sums room prices
                // of lines whose client is not VAT-exempt. Both feed the VAT split in the ResTotal
                // block.
                Decimal cLinesVat = 0, cLinesTotal_NoVat = 0;
                Boolean bClientNoVat, bNoVat;
                // Count of rooms, or beds for bed-managed lines, set as the quantity on the grand
                // total row. While it stays zero, no quantity is set.
                Int32 iRoomsNum = 0;
                DataSet dsRoomsPaid = null;
                DataView dvInvRows = null;
                CClient Client = null;
                String sCheckOutTimeDef;
                String sCheckInTimeDef;
                Int16 iCountryCurrency;
                Boolean bDoNotDisplayTriffTotals;

                eLineDiscountType_t eLineDiscountType;

                // Zero remains when the parameter is missing or not a number, because the
                // conversion failure is swallowed. With zero, a currency matches the country
                // currency only if it is also zero.
                iCountryCurrency = 0;
                try
                {
                    // Country currency number. Line prices and payments are split into
                    // country-currency and other-currency sums by comparing against it.
                    iCountryCurrency = Convert.ToInt16(_DBInterface.GetParam(iItemId, "iCountryCurrency"));
                }
                catch { }

                // Default check-in and check-out times. They fill in for lines without their own
                // time and serve as the comparison point for the late check-out note.
                sCheckOutTimeDef = _DBInterface.sCheckOutTime_Default(iItemId);
                sCheckInTimeDef = _DBInterface.sCheckInTime_Default(iItemId);
                bDoNotDisplayTriffTotals = false;

                // Line prices are hidden only for a group form on a Regular reservation shown
                // without paid amounts. When this is true, room rows do not get SI.cPrice copied
                // into BRL.cPrice, and Process_Adds_Line receives the same flag.
                bDoNotDisplayTriffTotals = Params.bGroupResForm_HideLinePrice && !bShowPaid && Res.eResMode == FormResMode_t.Regular;

                // Falls back to Regular when the parameter is missing. Any other value makes room
                // lines show their discount as a percentage of the unit price.
                eLineDiscountType = eLineDiscountType_t.Regular;
                try
                {
                    // Cast from the stored integer. A value that matches no named member still
                    // selects the percentage path, since only Regular is tested.
                    eLineDiscountType = (eLineDiscountType_t)Convert.ToInt32(_DBInterface.GetParam(Res.iItemId, "eResFrmLineDiscountType"));
                }
                catch { }

                bShowVatOnResForm = false;

                try
                {
                    // The comparison is against the text form of true, so only a stored value
                    // equal to "True" turns VAT display on. A failed read leaves it off.
                    bShowVatOnResForm = _DBInterface.GetParam(Item.iInvoiceItemId, "bShowVatOnResConf") == true.ToString();
                }
                catch { }

                if (bShowVatOnResForm)
                {
                    cVat = 0;
                    cVatRooms = 0;

                    try
                    {
                        // Rates are percentages, for example 17 for seventeen percent. A missing
                        // or non-numeric value leaves zero.
                        cVat = Convert.ToDecimal(_DBInterface.GetParam(Item.iInvoiceItemId, "cVat"));
                    }
                    catch { }
                    try
                    {
                        cVatRooms = Convert.ToDecimal(_DBInterface.GetParam(Item.iInvoiceItemId, "cVatRooms"));
                    }
                    catch { }

                    // For example cVat 17 with no room rate set gives both rates 17.
                    if (cVatRooms == 0)
                        cVatRooms = cVat;
                }

                // The reservation's client. Its bNoVat flag is the default VAT exemption for lines
                // that have no client of their own.
                CClient ResClient = new CClient();
                // Item.iParentItemId scopes this client lookup and every later CClient.Fill in
                // this method.
                ResClient.Fill(_DBInterface, Item.iParentItemId, Res.iClientId);
                bClientNoVat = ResClient.bNoVat;

                // Showing paid amounts forces the per-line path below. The change is written back
                // to Res, so later mode checks here and in the caller see ModifiedLinesAfter.
                if (bShowPaid && Res.eResMode == EldeTro.FormResMode_t.Regular)
                    Res.eResMode = EldeTro.FormResMode_t.ModifiedLinesAfter;

                // There are two ways to build lstSubItems. This branch, also taken for a Regular
                // mode when iReservationLineId is above zero, works on Res.lstSubItems. The
                // Regular branch below localizes and groups Res.lstSubItems_GroupBy. Any other
                // mode leaves lstSubItems null, so no SubItem elements are written.
                if (Res.eResMode == EldeTro.FormResMode_t.ModifiedLinesAfter || iReservationLineId > 0)
                {
                    #region filter rooms managed by bed

                    // The scan runs only for a whole reservation. With iReservationLineId above
                    // zero, bFoundBedMng stays false and the list is used as it is.
                    Boolean bFoundBedMng = false;
                    for (Int32 i = 0; iReservationLineId == 0 && i < Res.lstSubItems.Count && !bFoundBedMng; i++)
                        bFoundBedMng = Res.lstSubItems[i].bMngByBed;

                    // Without bed-managed rows, the list object of Res is used directly rather
                    // than a copy.
                    if (!bFoundBedMng)
                        lstSubItems = Res.lstSubItems;
                    else
                    {
                        // Rows not managed by bed pass through unchanged. Bed-managed rows with
                        // the same subitem, start date, nights and board base collapse into the
                        // first such row.
                        lstSubItems = new List<CSubItem>();
                        for (Int32 i = 0; i < Res.lstSubItems.Count; i++)
                        {
                            if (!Res.lstSubItems[i].bMngByBed)
                                lstSubItems.Add(Res.lstSubItems[i]);
                            else
                            {
                                Boolean bFound = false;
                                Int32 iIndex = 0;
                                // For example, two bed rows of the same subitem and start with 3
                                // nights and the same board, holding 2 and 1 adults at prices 300
                                // and 150, become one row with 3 adults and price 450.
                                for (Int32 j = 0; !bFound && j < lstSubItems.Count; j++)
                                {
                                    if (Res.lstSubItems[i].iSubItemId == lstSubItems[j].iSubItemId &&
                                        Res.lstSubItems[i].dtStart == lstSubItems[j].dtStart &&
                                        Res.lstSubItems[i].iNights == lstSubItems[j].iNights &&
                                        Res.lstSubItems[i].eBoardBase == lstSubItems[j].eBoardBase)
                                    {
                                        iIndex = j;
                                        bFound = true;
                                    }
                                }
                                if (!bFound)
                                    lstSubItems.Add(Res.lstSubItems[i]);
                                else
                                {
                                    // The first matching row is the same CSubItem object held in
                                    // Res.lstSubItems, so these sums also change that reservation
                                    // row.
                                    lstSubItems[iIndex].iAdults += Res.lstSubItems[i].iAdults;
                                    lstSubItems[iIndex].iChilds += Res.lstSubItems[i].iChilds;
                                    lstSubItems[iIndex].cPrice += Res.lstSubItems[i].cPrice;
                                    lstSubItems[iIndex].cPaid += Res.lstSubItems[i].cPaid;
                                    // The null check skips source rows whose lstAdds is null.
                                    // Their extras are appended to the first row's list.
                                    for (Int32 j = 0; Res.lstSubItems[i].lstAdds != null && j < Res.lstSubItems[i].lstAdds.Count; j++)
                                        lstSubItems[iIndex].lstAdds.Add(Res.lstSubItems[i].lstAdds[j]);
                                }
                            }
                        }
                    }
                    #endregion
                }
                else if (Res.eResMode == EldeTro.FormResMode_t.Regular)
                {
                    #region Localizing lines

                    // The localizing pass sets sName and sAltName on each grouped row from the
                    // subitem record. The grouping step below then compares the localized
                    // sAltName.
                    for (Int32 i = 0; i < Res.lstSubItems_GroupBy.Count; i++)
                    {
                        SI = Res.lstSubItems_GroupBy[i];

                        // Reads the first row of the subitem's record. An empty table throws into
                        // the outer catch and ends the whole method with false.
                        dw = _DBInterface.dsSubItems(iItemId, SI.iSubItemId).Tables[0].Rows[0];

                        // For Esh, both names come from sName_1. The try blocks turn a missing
                        // column into an empty name, which the fallbacks below replace with sName.
                        if (eLang == EldeTro.eLang_t.Esh)
                        {
                            try
                            {
                                SI.sName = dw["sName_1"].ToString();
                            }
                            catch
                            {
                                SI.sName = "";
                            }

                            try
                            {
                                SI.sAltName = dw["sName_1"].ToString();
                            }
                            catch
                            {
                                SI.sAltName = "";
                            }
                        }
                        else
                        {
                            // Other languages take sName directly and take sAltName from
                            // sResFormName when that column exists.
                            SI.sName = dw["sName"].ToString();

                            try
                            {
                                SI.sAltName = dw["sResFormName"].ToString();
                            }
                            catch
                            {
                                SI.sAltName = "";
                            }
                        }

                        // Empty or null names fall back to the base sName column, so after this
                        // pass both names are set whenever that column has a value.
                        if (SI.sName == null || SI.sName.Length == 0)
                            SI.sName = dw["sName"].ToString();

                        if (SI.sAltName == null || SI.sAltName.Length == 0)
                            SI.sAltName = dw["sName"].ToString();
                    }
                    #endregion

                    #region Grouping lines

                    // The grouping pass adds a row to an earlier line that has the same sAltName,
                    // check-in, check-out, unit price and discount. Otherwise the row is added as
                    // a new line.
                    lstSubItems = new List<CSubItem>();

                    for (Int32 i = 0; i < Res.lstSubItems_GroupBy.Count; i++)
                    {
                        CSubItem SI1 = Res.lstSubItems_GroupBy[i];

                        Boolean bFound = false;
                        // SI is left pointing at the matching line when the search ends, because
                        // the loop stops as soon as bFound is set.
                        SI = null;

                        for (Int32 j = 0; !bFound && j < lstSubItems.Count; j++)
                        {
                            SI = lstSubItems[j];

                            // Rows are compared only with lines already in the new list, so the
                            // first row of each group keeps its own ids, client and remark.
                            if (SI1.sAltName == SI.sAltName &&
                                SI1.dtCheckIn == SI.dtCheckIn &&
                                SI1.dtCheckOut == SI.dtCheckOut &&
                                SI1.cUnitPrice == SI.cUnitPrice &&
                                SI1.cDiscount == SI.cDiscount)
                                bFound = true;
                        }

                        // Two rows with equal name, dates and prices, each at price 400 with
                        // iRooms 1, become one line with price 800 and iRooms 2. The first row's
                        // object is changed in place.
                        if (bFound)
                        {
                            SI.cPrice += SI1.cPrice;
                            SI.iAdults += SI1.iAdults;
                            SI.iChilds += SI1.iChilds;
                            SI.iInfants += SI1.iInfants;
                            SI.iRooms += SI1.iRooms;
                        }
                        else lstSubItems.Add(SI1);
                    }
                    #endregion
                }

                #region Paid So Far

                // Paid data, first part. It loads the order's paid invoice rows, then sets bCoupon
                // to 1 on the rows that belong to coupon lines. The per-line and reservation-level
                // sums below filter on bCoupon = 0 and so leave those rows out.
                if (bShowPaid)
                {
                    // The invoice rows of this order are read once here and then filtered
                    // repeatedly below and inside the line loop.
                    dsRoomsPaid = _DBInterface.dsRoomsPaid(Item.iInvoiceItemId, Res.iItemId, Res.iOrderId);
                    // Every RowFilter set on this DefaultView replaces the previous one, so each
                    // lookup below narrows the view afresh.
                    DataView dvRoomsPaid = dsRoomsPaid.Tables[0].DefaultView;

                    DataView dvCouponLines = null;
                    try
                    {
                        dvCouponLines = _DBInterface.dsResLines(Res.iItemId, Res.iOrderId, (Int16)Res.eLineType).Tables[0].DefaultView;
                        // Only active coupon lines are checked. If the query fails, dvCouponLines
                        // stays null and the loop does nothing.
                        dvCouponLines.RowFilter = "iLineStatus = 1 and bCoupon = 1";
                    }
                    catch { }

                    for (Int32 i = 0; dvCouponLines != null && i < dvCouponLines.Count; i++)
                    {
                        // Each active coupon line's id selects its invoice lines with reference
                        // type Coupon.
                        Int32 iReservationsLineId = Convert.ToInt32(dvCouponLines[i]["iLineId"]);

                        DataView dvDetailLines = null;

                        // A failed lookup leaves dvDetailLines null, and that coupon line is
                        // skipped.
                        try
                        {
                            dvDetailLines = _DBInterface.dsOrder_InvoiceLines(Item.iInvoiceItemId, Res.iItemId, Res.iOrderId, 3, (Int16)eRefType_t.Coupon, iReservationsLineId).Tables[0].DefaultView;
                        }
                        catch { }

                        for (Int32 j = 0; dvDetailLines != null && j < dvDetailLines.Count; j++)
                        {
                            Int32 iLineId = Convert.ToInt32(dvDetailLines[j]["iLineId"]);
                            // Narrows the paid view to the row with this invoice line id. When no
                            // row has that id, nothing is flagged.
                            dvRoomsPaid.RowFilter = String.Format("iLineId = {0}", iLineId);

                            if (dvRoomsPaid.Count > 0)
                                dvRoomsPaid[0]["bCoupon"] = 1;
                        }
                    }

                    // The second round does the same for reservation extras that carry a coupon,
                    // using invoice lines with reference type AddsLine.
                    dvCouponLines = null;

                    try
                    {
                        // A failed call leaves the view null, and the loop below does nothing.
                        dvCouponLines = _DBInterface.dvReservationFormAdds(Res.iItemId, Res.eLineType, Res.iOrderId, true);
                        dvCouponLines.RowFilter = "bCoupon = 1";
                    }
                    catch { }

                    for (Int32 i = 0; dvCouponLines != null && i < dvCouponLines.Count; i++)
                    {
                        Int32 iReservationsLineId = Convert.ToInt32(dvCouponLines[i]["iLineId"]);

                        DataView dvDetailLines = null;

                        try
                        {
                            dvDetailLines = _DBInterface.dsOrder_InvoiceLines(Item.iInvoiceItemId, Res.iItemId, Res.iOrderId, 0, (Int16)eRefType_t.AddsLine, iReservationsLineId).Tables[0].DefaultView;
                        }
                        catch { }

                        for (Int32 j = 0; dvDetailLines != null && j < dvDetailLines.Count; j++)
                        {
                            Int32 iLineId = Convert.ToInt32(dvDetailLines[j]["iLineId"]);
                            dvRoomsPaid.RowFilter = String.Format("iLineId = {0}", iLineId);

                            if (dvRoomsPaid.Count > 0)
                                dvRoomsPaid[0]["bCoupon"] = 1;
                        }
                    }
                }

                #endregion

                #region Results Per Line

                // Set from each coupon line's discount further down. It stays None until a coupon
                // line is met.
                eCouponType_t ResCouponsType = eCouponType_t.None;
                // bNoVat starts from the reservation client and is changed per line when that line
                // has its own client.
                bNoVat = bClientNoVat;

                // lstSubItems is null when the mode matched neither branch above. The loop then
                // runs zero times, and only the extras and totals follow.
                for (Int32 i = 0; lstSubItems != null && i < lstSubItems.Count; i++)
                {
                    // Resets the per-line sums. cDepo is cleared too, so each line shows only its
                    // own payments.
                    cInv_NIS = 0;
                    cTemp_NIS = cInv_NIS;
                    cDepo = cInv_NIS;
                    cTemp_Other = cInv_NIS;

                    SI = lstSubItems[i];

                    // Each line gets its own SubItem element. The fields below are appended to it
                    // in this order, and the ByRoomLine rows receive it as their target node.
                    SubItemsNode = xmlDoc.CreateElement("SubItem");
                    OrderNode.AppendChild(SubItemsNode);

                    #region Room Name

                    fieldElemId = xmlDoc.CreateElement("sRoomName");
                    // The first '|' part of sRemark goes in parentheses before the name. For
                    // example, remark "A12|7" and name "Suite" give "(A12) Suite". With no remark,
                    // the text starts with "() ".
                    fieldText = xmlDoc.CreateTextNode(string.Format("({0}) {1}", (String.IsNullOrEmpty(SI.sRemark) ? String.Empty : SI.sRemark.Split('|')[0]), SI.sName));
                    fieldElemId.AppendChild(fieldText);
                    SubItemsNode.AppendChild(fieldElemId);

                    // sRoomName_2 holds the plain name without the remark prefix.
                    fieldElemId = xmlDoc.CreateElement("sRoomName_2");
                    fieldText = xmlDoc.CreateTextNode(SI.sName);
                    fieldElemId.AppendChild(fieldText);
                    SubItemsNode.AppendChild(fieldElemId);
                    #endregion

                    // The shown line total adds every extra's price to the room price without any
                    // currency conversion. It is display text only and is not part of the running
                    // sums.
                    Decimal v = SI.cPrice;

                    foreach (CAdd Add2 in SI.lstAdds)
                        v += Add2.cPrice;

                    fieldElemId = xmlDoc.CreateElement("sTotal");
                    // N2 gives two decimals with the thread culture's separators, followed by the
                    // reservation currency symbol.
                    fieldText = xmlDoc.CreateTextNode(string.Format("{0} {1}", v.ToString("N2"), _DBInterface.GetCurrencySymbol(Res.iCurrency)));
                    fieldElemId.AppendChild(fieldText);
                    SubItemsNode.AppendChild(fieldElemId);

                    #region Stay Period
                    fieldElemId = xmlDoc.CreateElement("sFrom");
                    // The en-US culture makes the day and month names English whatever the thread
                    // culture is.
                    fieldText = xmlDoc.CreateTextNode(SI.dtCheckIn.ToString("ddd dd MMM yyyy",
                                                      new System.Globalization.CultureInfo("en-US")));
                    fieldElemId.AppendChild(fieldText);
                    SubItemsNode.AppendChild(fieldElemId);

                    fieldElemId = xmlDoc.CreateElement("sTo");
                    fieldText = xmlDoc.CreateTextNode(SI.dtCheckOut.ToString("ddd dd MMM yyyy",
                                                      new System.Globalization.CultureInfo("en-US")));
                    fieldElemId.AppendChild(fieldText);
                    SubItemsNode.AppendChild(fieldElemId);

                    fieldElemId = xmlDoc.CreateElement("sFrom_2");
                    // The short forms use the thread culture's date separator in place of '/' and
                    // a two-digit year.
                    fieldText = xmlDoc.CreateTextNode(SI.dtCheckIn.ToString("dd/MM/yy"));
                    fieldElemId.AppendChild(fieldText);
                    SubItemsNode.AppendChild(fieldElemId);

                    fieldElemId = xmlDoc.CreateElement("sTo_2");
                    fieldText = xmlDoc.CreateTextNode(SI.dtCheckOut.ToString("dd/MM/yy"));
                    fieldElemId.AppendChild(fieldText);
                    SubItemsNode.AppendChild(fieldElemId);

                    fieldElemId = xmlDoc.CreateElement("iNights");
                    fieldText = xmlDoc.CreateTextNode(SI.iNights.ToString());
                    fieldElemId.AppendChild(fieldText);
                    SubItemsNode.AppendChild(fieldElemId);

                    fieldElemId = xmlDoc.CreateElement("sFromWD");
                    // DayOfWeek is zero for Sunday, so the keys run from DayName_1 for Sunday to
                    // DayName_7 for Saturday.
                    fieldText = xmlDoc.CreateTextNode(_DBInterface.Translate("DayName_" + (1 + (Int32)SI.dtCheckIn.DayOfWeek), eLang));
                    fieldElemId.AppendChild(fieldText);
                    SubItemsNode.AppendChild(fieldElemId);

                    fieldElemId = xmlDoc.CreateElement("sToWD");
                    fieldText = xmlDoc.CreateTextNode(_DBInterface.Translate("DayName_" + (1 + (Int32)SI.dtCheckOut.DayOfWeek), eLang));
                    fieldElemId.AppendChild(fieldText);
                    SubItemsNode.AppendChild(fieldElemId);
                    #endregion

                    #region Guest Prefs

                    String sMeals = null;

                    // Room-only lines list the meal extras they carry, joined with " + "; for
                    // example, extras described "Breakfast" and "Dinner" give "Breakfast +
                    // Dinner", and no meal extras give "No meals". Board bases with meals included
                    // get fixed text, and any other board base leaves sMeals null.
                    if (SI.eBoardBase == eBoardBase_t.RoomOnly)
                    {
                        foreach (CAdd MealsAdd in SI.lstAdds)
                        {
                            switch (MealsAdd.eExtraType)
                            {
                                case eExtraType_t.Breakfast:
                                case eExtraType_t.Lunch:
                                case eExtraType_t.Dinner:

                                    if (String.IsNullOrEmpty(sMeals))
                                    {
                                        sMeals = MealsAdd.sDesc;
                                    }
                                    else
                                    {
                                        sMeals = String.Format("{0} + {1}", sMeals, MealsAdd.sDesc);
                                    }
                                    break;
                            }
                        }

                        if (String.IsNullOrEmpty(sMeals))
                        {
                            sMeals = "No meals";
                        }
                    }
                    else if (SI.eBoardBase == eBoardBase_t.b_and_b)
                    {
                        sMeals = "Breakfast (included in rate)";
                    }
                    else if (SI.eBoardBase == eBoardBase_t.HalfBoard)
                    {
                        sMeals = "Breakfast + dinner (included in rate)";
                    }
                    else if (SI.eBoardBase == eBoardBase_t.FullBoard)
                    {
                        sMeals = "Breakfast, lunch and dinner (included in rate)";
                    }

                    fieldElemId = xmlDoc.CreateElement("sMeals");
                    fieldText = xmlDoc.CreateTextNode(sMeals);
                    fieldElemId.AppendChild(fieldText);
                    SubItemsNode.AppendChild(fieldElemId);


                    {
                        fieldElemId = xmlDoc.CreateElement("sSmoking");
                        // Fixed English text, not passed through Translate like the labels further
                        // down.
                        fieldText = xmlDoc.CreateTextNode(SI.bSmoking ? "Smoking" : "Non smoking");
                        fieldElemId.AppendChild(fieldText);
                        SubItemsNode.AppendChild(fieldElemId);
                    }
                    {
                        // Lines without their own client show "Not specified". Otherwise the
                        // client is loaded into Client, which later code in this method also
                        // reads.
                        String sGuest = "Not specified";

                        if (SI.iClientId > 0)
                        {
                            Client = new CClient();
                            Client.Fill(_DBInterface, Item.iParentItemId, SI.iClientId);
                            sGuest = Client.sFullName;
                        }

                        fieldElemId = xmlDoc.CreateElement("sGuest");
                        fieldText = xmlDoc.CreateTextNode(sGuest);
                        fieldElemId.AppendChild(fieldText);
                        SubItemsNode.AppendChild(fieldElemId);
                    }

                    // Builds text such as "2 adults 1 child". Each non-zero count adds a part with
                    // a singular or plural noun, separated by a space. With all counts zero,
                    // sGuests stays null.
                    String sGuests = null;
                    if (SI.iAdults > 0)
                    {
                        sGuests = String.Format("{0} {1}", SI.iAdults, (SI.iAdults == 1 ? "adult" : "adults"));
                    }
                    if (SI.iChilds > 0)
                    {
                        if (!String.IsNullOrEmpty(sGuests)) sGuests += " ";
                        sGuests += String.Format("{0} {1}", SI.iChilds, (SI.iChilds == 1 ? "child" : "children"));
                    }
                    if (SI.iInfants > 0)
                    {
                        if (!String.IsNullOrEmpty(sGuests)) sGuests += " ";
                        sGuests += String.Format("{0} {1}", SI.iInfants, (SI.iInfants == 1 ? "infant" : "infants"));
                    }

                    // Policy nodes are added only for agent 251, with an agent order id longer
                    // than four characters and a non-empty remark. The second '|' part of the
                    // remark is the id of the text to load.
                    if (!String.IsNullOrEmpty(Res.sAgentOrderId) && Res.sAgentOrderId.Length > 4 &&
                        Res.iAgentId == 251 && !String.IsNullOrEmpty(SI.sRemark))
                    {
                        String[] asRemarks = SI.sRemark.Split('|');
                        if (asRemarks.Length > 1)
                        {
                            // A missing text row or a non-numeric id throws and ends the method
                            // through the outer catch.
                            String sPolicies = _DBInterface.dstblTexts(Res.iItemId, etblTextRefType_t.ResPolicies, Convert.ToInt32(asRemarks[1])).Tables[0].Rows[0]["sText"].ToString();
                            if (!String.IsNullOrEmpty(sPolicies))
                            {
                                // The policies text is split on '|' into entries and each entry on
                                // ':' into name and value, so "Pets:No|Parking:Yes" gives two
                                // Policy nodes. An entry without ':' throws on a2[1] and ends the
                                // method through the outer catch.
                                String[] a = sPolicies.Split('|');
                                if (a != null)
                                {
                                    foreach (String s in a)
                                    {
                                        XmlElement PolicyNode = xmlDoc.CreateElement("Policy");
                                        SubItemsNode.AppendChild(PolicyNode);

                                        String[] a2 = s.Split(':');

                                        fieldElemId = xmlDoc.CreateElement("Name");
                                        fieldText = xmlDoc.CreateTextNode(a2[0]);
                                        fieldElemId.AppendChild(fieldText);
                                        PolicyNode.AppendChild(fieldElemId);

                                        fieldElemId = xmlDoc.CreateElement("Value");
                                        fieldText = xmlDoc.CreateTextNode(a2[1]);
                                        fieldElemId.AppendChild(fieldText);
                                        PolicyNode.AppendChild(fieldElemId);

                                    }
                                }
                            }
                        }
                    }

                    // Written after any Policy nodes, so inside SubItem the guests field follows
                    // the policies.
                    fieldElemId = xmlDoc.CreateElement("sGuests");
                    fieldText = xmlDoc.CreateTextNode(sGuests);
                    fieldElemId.AppendChild(fieldText);
                    SubItemsNode.AppendChild(fieldElemId);
                    #endregion

                    #region Stau Info

                    fieldElemId = xmlDoc.CreateElement("iMaxOcc");
                    // iMaxOcc is the larger of the configured maximum and the actual guest count.
                    // For example, 3 guests in a room for 2 prints 3, and 1 guest in a room for 2
                    // prints 2.
                    fieldText = xmlDoc.CreateTextNode((SI.iAdults + SI.iChilds + SI.iInfants) <= SI.iMaxPersons ?
                        SI.iMaxPersons.ToString() : (SI.iAdults + SI.iChilds + SI.iInfants).ToString());
                    fieldElemId.AppendChild(fieldText);
                    SubItemsNode.AppendChild(fieldElemId);
                    #endregion

                    #region By-Room Details

                    #region Subitem & Room Details

                    // The first ByRoomLine of the line is a divider row. Its description collects
                    // the subitem name, room name and stay period, and it carries the line price.
                    BRL = new ByRoomLine();
                    BRL.bLineDevider = true;

                    #region  60-subitem

                    String sSIName = "", sRoomName = "";
                    // The name comes from one of three sources, in order: a configured alternate
                    // name when subitem names are hidden; a name read from the database when there
                    // is no alt name or the language is not Heb; otherwise sAltName.
                    if (Params.bDoNotDisplaySIName)
                    {
                        try
                        {
                            // Read with the line's own item id, unlike the subitem lookups, which
                            // use iItemId.
                            sSIName = _DBInterface.GetParam(SI.iItemId, "sResConf_AlternateSIName");
                        }
                        catch { }

                        // A failed or null parameter leaves an empty name, so the description then
                        // starts with the separator added before the room name or the dates.
                        if (sSIName == null) sSIName = "";
                    }
                    else if (SI.sAltName.Length == 0 || eLang != EldeTro.eLang_t.Heb)
                    {
                        DataSet dsSubItem = _DBInterface.dsSubItems(iItemId, SI.iSubItemId);
                        try
                        {
                            // Heb uses sName. Other languages use sName_1, falling back to sName.
                            // A failed read leaves sSIName empty.
                            if (eLang == EldeTro.eLang_t.Heb)
                            {
                                sSIName = dsSubItem.Tables[0].Rows[0]["sName"].ToString();
                            }
                            else
                            {
                                sSIName = dsSubItem.Tables[0].Rows[0]["sName_1"].ToString();
                                if (string.IsNullOrEmpty(sSIName))
                                    sSIName = dsSubItem.Tables[0].Rows[0]["sName"].ToString();
                            }
                        }
                        catch { }
                    }
                    else sSIName = SI.sAltName;

                    // From here on, BRL.sDesc only grows by appending.
                    BRL.sDesc = sSIName;
                    #endregion

                    #region 10-room

                    // The room name is appended for lines with an assigned room that are not
                    // day-use, unless room names are hidden. A failed lookup still appends " - ",
                    // followed by an empty name.
                    if (!Params.bDoNotDisplayRoomsName && SI.iRoomId > 0 && !SI.bDayUse)
                    {
                        try
                        {
                            sRoomName = _DBInterface.dsRooms_Room(iItemId, SI.iRoomId).Tables[0].Rows[0]["sRoomName"].ToString();
                        }
                        catch { sRoomName = ""; }

                        BRL.sDesc += " - " + sRoomName;
                    }
                    #endregion
                    #endregion

                    #region Stay period

                    // Day-use lines on a day-use tariff show only the start date. All others show
                    // a start and an end, where the end is dtEnd plus one day, so a stay whose
                    // dtStart and dtEnd fall on the same day ends on the next day.
                    if (!(SI.bDayUse && (Res.eTariffType == eTariffType_t.DayUse)))
                    {

                        String sDtStart = SI.dtStart.ToString("dd/MM/yyyy");
                        // Every language branch below shows the day after dtEnd as the end.
                        String sDtEnd = SI.dtEnd.AddDays(1).ToString("dd/MM/yyyy");

                        if (eLang == eLang_t.Esh)
                        {                   // Anglo 
                            // The thread culture is switched to en-US only to format long dates.
                            // The finally block restores it even if formatting throws, so code
                            // after this point keeps the original culture.
                            CultureInfo ci = System.Threading.Thread.CurrentThread.CurrentCulture;
                            sDtStart = SI.dtStart.ToShortDateString();
                            try
                            {
                                System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
                                sDtStart = SI.dtStart.ToLongDateString();
                                sDtEnd = SI.dtEnd.AddDays(1).ToLongDateString();
                            }
                            catch { }
                            finally { System.Threading.Thread.CurrentThread.CurrentCulture = ci; }
                        }
                        else if (eLang == eLang_t.Heb)
                        {              // Hebrew
                            // Same pattern with he-IL: the culture's day name is put before the
                            // numeric date, and the original culture is restored in finally.
                            CultureInfo ci = System.Threading.Thread.CurrentThread.CurrentCulture;
                            sDtStart = SI.dtStart.ToString("dd/MM/yyyy");
                            sDtEnd = SI.dtEnd.AddDays(1).ToString("dd/MM/yyyy");
                            try
                            {
                                System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("he-IL");
                                sDtStart = SI.dtStart.ToString("dddd") + ", " + SI.dtStart.ToString("dd/MM/yyyy");
                                sDtEnd = SI.dtEnd.AddDays(1).ToString("dddd") + ", " + SI.dtEnd.AddDays(1).ToString("dd/MM/yyyy");
                            }
                            catch { }
                            finally { System.Threading.Thread.CurrentThread.CurrentCulture = ci; }
                        }
                        else
                        {                                               // not specified
                            sDtStart = SI.dtStart.ToString("dd/MM/yyyy");
                            sDtEnd = SI.dtEnd.AddDays(1).ToString("dd/MM/yyyy");
                        }

                        // A comma is added only when a name is already there, so a line with no
                        // name starts directly with the start date.
                        BRL.sDesc += (BRL.sDesc.Length > 0 ? ", " : "") + sDtStart;
                        BRL.bRoom = true;

                        // Item 3084 gets only the start date. The same item also skips the nights
                        // count further down.
                        if (Res.iItemId != 3084)
                        {
                            BRL.sDesc += " - " + sDtEnd;
                        }
                    }
                    else
                        BRL.sDesc += ", " + SI.dtStart.ToString("dd/MM/yyyy");

                    #endregion

                    #region Discount
                    // A coupon line with a zero discount is taken as Paying, and one with a
                    // discount as Offsetting. Offsetting lines later get one extra row per coupon.
                    if (SI.bCoupon)
                    {
                        if (SI.cDiscount == 0)
                            ResCouponsType = eCouponType_t.Paying;
                        else ResCouponsType = eCouponType_t.Offsetting;
                    }
                    // Paying coupon lines set cPrice to -888 and add nothing to the line sums.
                    // Only the first entry of lstCoupons supplies the name, and an empty list
                    // throws inside the try and leaves the name empty.
                    if (SI.bCoupon && ResCouponsType == eCouponType_t.Paying)
                    {
                        sDescCoupon = "";
                        try
                        {
                            KeyValuePair<String, CCouponType> pairx = _DBInterface.dicCouponTypes(((CCoupon)SI.lstCoupons[0]).iCouponItemId, ((CCoupon)SI.lstCoupons[0]).iCouponId).First();
                            sDescCoupon = pairx.Value.sDesc;
                        }
                        catch { }
                        if (sDescCoupon == null) sDescCoupon = "";

                        BRL.cPrice = -888;
                        // The coupon name is appended only when that display option is on and a
                        // name was found.
                        if (Params.bResForm_Display_CouponName && sDescCoupon.Length > 0)
                            BRL.sDesc += ", " + _DBInterface.Translate("Coupon", eLang) + ": " + sDescCoupon;
                    }
                    else if (!SI.bIsPackageLine || _DBInterface.IsVirtualPackage(SI.iItemId, SI.iPackageId))
                    {
                        // Tariff forms set cPrice to -777 and add nothing to the line sums.
                        if (eResFormType == EldeTro.eResFormType_t.TariffForm)
                            BRL.cPrice = -777;
                        else
                        {
                            // The Regular discount type copies the unit price and the discount
                            // amount unchanged. Housing and OnGoing tariffs also set iQty to -998.
                            if (eLineDiscountType == eLineDiscountType_t.Regular)
                            {
                                if (Res.eTariffType == eTariffType_t.Housing)
                                {
                                    BRL.cUnitPrice = SI.cUnitPrice;
                                    BRL.cDiscount = SI.cDiscount;
                                    BRL.iQty = -998;
                                }
                                else if (Res.eTariffType == eTariffType_t.OnGoing)
                                {
                                    BRL.cUnitPrice = SI.cUnitPrice;
                                    BRL.cDiscount = SI.cDiscount;
                                    BRL.iQty = -998;
                                }
                                else
                                {
                                    BRL.cUnitPrice = SI.cUnitPrice;
                                    BRL.cDiscount = SI.cDiscount;
                                }
                            }
                            else
                            {

                                // The percentage path applies only to lines with a positive price.
                                // Lines with zero or negative prices keep no unit price or
                                // discount on the row, though their price is still set and summed
                                // below.
                                if (SI.cPrice > 0)
                                {
                                    if (Res.eTariffType == eTariffType_t.Housing)
                                    {
                                        // For Housing coupon lines, the unit price shown is cut by
                                        // the discount: a discount above zero is spread over the
                                        // nights. For example, unit 500 with discount 300 over 3
                                        // nights shows 400. Zero nights throws inside the try and
                                        // leaves the unit price unset.
                                        Boolean bCouponFlat = false;

                                        try
                                        {
                                            if (SI.bCoupon)
                                            {
                                                bCouponFlat = SI.cDiscount > 0;
                                                BRL.cUnitPrice = SI.cUnitPrice - SI.cDiscount / (!bCouponFlat ? 1 : SI.iNights);
                                            }
                                        }
                                        catch { }
                                        if (!SI.bCoupon)
                                        {
                                            BRL.iQty = 1;
                                            BRL.cUnitPrice = SI.cUnitPrice;
                                            try
                                            {
                                                // The discount becomes a percentage of the unit
                                                // price; for example, unit 400 with discount 40
                                                // gives 10 and sets bDiscountPercent. A zero unit
                                                // price gives 0.
                                                BRL.cDiscount = SI.cUnitPrice == 0 ? 0 : SI.cDiscount / SI.cUnitPrice * 100;
                                            }
                                            catch { }
                                            BRL.bDiscountPercent = true;
                                        }

                                    }
                                    else if (Res.eTariffType == eTariffType_t.OnGoing)
                                    {
                                        BRL.cUnitPrice = SI.cUnitPrice;
                                        // Same percentage rule as for Housing lines, with iQty set
                                        // to -998 as in the Regular path.
                                        BRL.cDiscount = SI.cUnitPrice == 0 ? 0 : (SI.cDiscount / SI.cUnitPrice) * 1 * 100;
                                        BRL.iQty = -998;
                                        BRL.bDiscountPercent = true;
                                    }
                                    else    // Flat
                                    {
                                        BRL.cUnitPrice = SI.cUnitPrice;
                                        try
                                        {
                                            BRL.cDiscount = SI.cUnitPrice == 0 ? 0 : (SI.cDiscount / SI.cUnitPrice) * 1 * 100;
                                        }
                                        catch { }
                                        BRL.bDiscountPercent = true;
                                    }
                                }

                            }

                            // The row shows the line in the reservation currency.
                            BRL.iCurrency = Res.iCurrency;

                            // When prices are hidden, the row gets no price, but the sums below
                            // still include the line.
                            if (!bDoNotDisplayTriffTotals)
                                BRL.cPrice = SI.cPrice;

                            cTemp_Other += SI.cPrice;

                            // The line price counts toward cTemp_Other in every case here, and
                            // toward either the country-currency or the other-currency sum
                            // depending on BRL.iCurrency.
                            if (BRL.iCurrency == iCountryCurrency)
                                cTemp_NIS += SI.cPrice;
                            else
                                cInv_NIS += SI.cPrice;

                            // VAT exemption follows the line's client when it has one, with a
                            // client loaded only if Client is still null. Otherwise it follows the
                            // reservation client.
                            if (SI.iClientId > 0)
                            {
                                if (Client == null)
                                {
                                    Client = new CClient();
                                    Client.Fill(_DBInterface, Item.iParentItemId, SI.iClientId);
                                }

                                bNoVat = Client.bNoVat;
                            }
                            else
                                bNoVat = bClientNoVat;

                            // Only prices of non-exempt lines go into cLinesTotal_NoVat, which is
                            // the base for the room VAT.
                            if (!bNoVat)
                                cLinesTotal_NoVat += SI.cPrice;
                        }
                    }

                    #endregion

                    // On a regular whole-reservation form, the row quantity is beds (adults plus
                    // children) for bed-managed lines and rooms otherwise, and the same count is
                    // added to iRoomsNum. Other modes count each line as one.
                    if (Res.eResMode == EldeTro.FormResMode_t.Regular && iReservationLineId == 0)
                    {
                        BRL.iQty = SI.bMngByBed ? Convert.ToInt16(SI.iAdults + SI.iChilds) : SI.iRooms;
                        iRoomsNum += SI.bMngByBed ? SI.iAdults + SI.iChilds : SI.iRooms;
                    }
                    else iRoomsNum++;

                    // Writes the main row. Rows written after it for this line follow it in the
                    // output.
                    BRL.Xsl(ref xmlDoc, ref SubItemsNode, _DBInterface, eLang, ref OrderNode);

                    // Offsetting coupons get one indented row per coupon, showing its type name,
                    // number and value. The value ends with % for percentage coupons and with the
                    // currency symbol otherwise; for example, value 50 gives "Value: 50.00"
                    // followed by the symbol.
                    if (ResCouponsType == eCouponType_t.Offsetting)
                    {
                        for (Int32 j = 0; j < SI.lstCoupons.Count; j++)
                        {
                            // A new row object per coupon, so settings from the main row do not
                            // carry over.
                            BRL = new ByRoomLine();
                            string sCoupon = "";
                            CCouponType CT2 = null;
                            sDescCoupon = "";
                            try
                            {
                                KeyValuePair<String, CCouponType> pair2 = _DBInterface.dicCouponTypes(((CCoupon)SI.lstCoupons[j]).iCouponItemId, ((CCoupon)SI.lstCoupons[j]).iCouponId).First();
                                CT2 = pair2.Value;
                                sDescCoupon = CT2.sDesc;
                            }
                            catch { }

                            if (sDescCoupon == null)
                                sDescCoupon = "";

                            if (sDescCoupon.Length > 0)
                            {
                                sDescCoupon = _DBInterface.Translate("Coupon", eLang) + ": " + sDescCoupon;
                                sCoupon += sDescCoupon;
                            }

                            // sCouponNo is read without a null check, so a null number throws into
                            // the outer catch.
                            if (((CCoupon)SI.lstCoupons[j]).sCouponNo.Length > 0)
                                sCoupon += " (" + ((CCoupon)SI.lstCoupons[j]).sCouponNo + ")";

                            if (sCoupon.Length > 0)
                                sCoupon += ", ";

                            sCoupon += _DBInterface.Translate("Value", eLang) + ": " + ((CCoupon)SI.lstCoupons[j]).cValue.ToString("N2") + ((CT2 != null && CT2.eCouponType == eCouponType_t.OffsettingPercentage) ? "%" : _DBInterface.GetCurrencySymbol(Res.iCurrency));

                            // These rows set cPrice to -888 and add nothing to the line sums.
                            BRL.sDesc = "+ " + sCoupon;
                            BRL.cPrice = -888;
                            BRL.eFontSize = EldeTro.eFontSize_t.Adds;

                            BRL.Xsl(ref xmlDoc, ref SubItemsNode, _DBInterface, eLang, ref OrderNode);
                        }
                    }
                    #endregion
                    #region NoTotalRooms

                    // Starts true. It is turned off when the board-base rows have already listed
                    // persons per night, or for subitem 8140, so the persons rows below are not
                    // repeated.
                    Boolean AddPersonsPrefix = true;

                    if (!(SI.bDayUse && (Res.eTariffType == eTariffType_t.DayUse)))
                    {


                        #region Additional details lines


                        // The details row collects the nights count and the board base, separated
                        // by commas, in the smaller Adds font.
                        BRL = new ByRoomLine();
                        BRL.eFontSize = eFontSize_t.Adds;
                        BRL.sDesc = "";

                        // Nights are counted from the dates inclusively: dtStart and dtEnd on
                        // consecutive days give 2 nights, consistent with the end date shown as
                        // dtEnd plus one day.
                        if (Res.iItemId != 3084 && !Params.bDonNotDisplayNightCount)
                            BRL.sDesc += (SI.dtEnd - SI.dtStart).Days + 1 + " " + _DBInterface.Translate("Nights", eLang);

                        // The board base is shown only when the option is on and either the line
                        // or the reservation has a board base above zero.
                        Boolean bDisplay_BoardBase = Params.bDisplay_BoardBase && (SI.eBoardBase > 0 || Res.iBoardBase > 0);

                        // When nights have different board bases, the nights row is written first,
                        // then one row per night with its date and board base, adding persons when
                        // they vary between nights.
                        if (bDisplay_BoardBase && SI.ResNightPriceList != null && SI.ResNightPriceList.lst.Count > 1 && !SI.ResNightPriceList.bAllSameBoardBase)
                        {
                            if (!String.IsNullOrEmpty(BRL.sDesc))
                                BRL.Xsl(ref xmlDoc, ref SubItemsNode, _DBInterface, eLang, ref OrderNode);

                            for (Int32 j = 0; j < SI.ResNightPriceList.lst.Count; j++)
                            {
                                CResNightPrice bn = SI.ResNightPriceList.lst[j];

                                BRL = new ByRoomLine();
                                BRL.eFontSize = eFontSize_t.Adds;
                                BRL.sDesc = "";
                                // Night j is dated dtStart plus j days, using the thread culture's
                                // short date.
                                BRL.sDesc += SI.dtStart.AddDays(j).ToShortDateString() + ": " + _DBInterface.Translate(bn.eBoardBase.ToString(), eLang);

                                if (AddPersonsPrefix && !SI.ResNightPriceList.bAllSamePersons)
                                {
                                    BRL.sDesc += ", " + _DBInterface.Translate("Adults", eLang) + ": " + bn.iAdults.ToString();

                                    if (bn.iChilds > 0)
                                        BRL.sDesc += ", " + _DBInterface.Translate("Childs", eLang) + ": " + bn.iChilds.ToString();

                                    if (bn.iInfants > 0)
                                        BRL.sDesc += ", " + _DBInterface.Translate("Infants", eLang) + ": " + bn.iInfants.ToString();
                                }

                                BRL.Xsl(ref xmlDoc, ref SubItemsNode, _DBInterface, eLang, ref OrderNode);
                            }

                            // Persons were listed per night above, so the separate persons rows
                            // below are skipped.
                            if (!SI.ResNightPriceList.bAllSamePersons)
                                AddPersonsPrefix = false;
                        }
                        else if (bDisplay_BoardBase)
                        {
                            // NotSet_ByPriceLevel takes the reservation's board base instead.
                            eBoardBase_t eBB = SI.eBoardBase;
                            if (eBB == eBoardBase_t.NotSet_ByPriceLevel)
                                eBB = (eBoardBase_t)Res.iBoardBase;

                            // Board bases below SpecialBoard are translated by their enum name,
                            // with seat details from the line or else from the reservation. Others
                            // are looked up as special boards by number, giving empty text on
                            // failure.
                            if (Convert.ToInt32(eBB) < Convert.ToInt32(eBoardBase_t.SpecialBoard))
                            {
                                if (!String.IsNullOrEmpty(BRL.sDesc)) BRL.sDesc += ", ";
                                BRL.sDesc += _DBInterface.Translate(eBB.ToString(), eLang);

                                if (!String.IsNullOrEmpty(SI.sSeats) || !String.IsNullOrEmpty(Res.sSeats))
                                    BRL.sDesc += " " + this.SeatsDesc(eBB, !String.IsNullOrEmpty(SI.sSeats) ? SI.sSeats : Res.sSeats, eLang);
                            }
                            else
                            {
                                String sBBUS = "";
                                BCSpecialBoards bl = new BCSpecialBoards(_DBInterface, iItemId);
                                try { sBBUS = bl.GetBoard(Convert.ToInt16(eBB)).sBoardShortDesc; }
                                catch { }
                                if (!String.IsNullOrEmpty(BRL.sDesc)) BRL.sDesc += ", ";
                                BRL.sDesc += sBBUS;
                            }

                            BRL.Xsl(ref xmlDoc, ref SubItemsNode, _DBInterface, eLang, ref OrderNode);
                        }
                        else
                        {
                            // Without board-base display, the row is written only when it holds a
                            // nights count.
                            if (!String.IsNullOrEmpty(BRL.sDesc))
                                BRL.Xsl(ref xmlDoc, ref SubItemsNode, _DBInterface, eLang, ref OrderNode);
                        }
                    }

                    if (AddPersonsPrefix)
                        AddPersonsPrefix = !(SI.iSubItemId == 8140);

                    // Per-night persons rows are written when counts differ between nights;
                    // otherwise one set of counts is written.
                    if (AddPersonsPrefix && SI.ResNightPriceList != null && SI.ResNightPriceList.lst.Count > 1 && !SI.ResNightPriceList.bAllSamePersons)
                    {
                        for (Int32 j = 0; j < SI.ResNightPriceList.lst.Count; j++)
                        {
                            CResNightPrice bn = SI.ResNightPriceList.lst[j];

                            BRL = new ByRoomLine();
                            BRL.eFontSize = eFontSize_t.Adds;
                            BRL.sDesc = "";
                            BRL.sDesc += SI.dtStart.AddDays(j).ToShortDateString() + ": ";

                            BRL.sDesc += _DBInterface.Translate("Adults", eLang) + ": " + bn.iAdults.ToString();

                            if (bn.iChilds > 0)
                                BRL.sDesc += ", " + _DBInterface.Translate("Childs", eLang) + ": " + bn.iChilds.ToString();

                            if (bn.iInfants > 0)
                                BRL.sDesc += ", " + _DBInterface.Translate("Infants", eLang) + ": " + bn.iInfants.ToString();

                            BRL.Xsl(ref xmlDoc, ref SubItemsNode, _DBInterface, eLang, ref OrderNode);
                        }
                    }
                    else if (AddPersonsPrefix)
                    {
                        // bMenageByBeds is true whenever Res.lstSubItems has any entry. In that
                        // case the counts go into one row. Otherwise adults, children and infants
                        // each get their own row, reusing one ByRoomLine object with new text
                        // before each Xsl call.
                        Boolean bMenageByBeds = (Res.lstSubItems.Count > 0);
                        BRL = new ByRoomLine();
                        BRL.sDesc = _DBInterface.Translate("Adults", eLang) + ": " + SI.iAdults.ToString();
                        BRL.eFontSize = EldeTro.eFontSize_t.Adds;

                        if (bMenageByBeds)
                        {
                            if (SI.iChilds > 0)
                                BRL.sDesc += ", " + _DBInterface.Translate("Childs", eLang) + ": " + SI.iChilds.ToString();

                            if (SI.iInfants > 0)
                                BRL.sDesc += ", " + _DBInterface.Translate("Infants", eLang) + ": " + SI.iInfants.ToString();

                            BRL.Xsl(ref xmlDoc, ref SubItemsNode, _DBInterface, eLang, ref OrderNode);
                        }
                        else
                        {
                            BRL.Xsl(ref xmlDoc, ref SubItemsNode, _DBInterface, eLang, ref OrderNode);

                            if (SI.iChilds > 0)
                            {
                                BRL.sDesc = _DBInterface.Translate("Childs", eLang) + ": " + SI.iChilds.ToString();
                                BRL.eFontSize = EldeTro.eFontSize_t.Adds;
                                BRL.Xsl(ref xmlDoc, ref SubItemsNode, _DBInterface, eLang, ref OrderNode);
                            }

                            if (SI.iInfants > 0)
                            {
                                BRL.sDesc = _DBInterface.Translate("Infant", eLang) + ": " + SI.iInfants.ToString();
                                BRL.eFontSize = EldeTro.eFontSize_t.Adds;
                                BRL.Xsl(ref xmlDoc, ref SubItemsNode, _DBInterface, eLang, ref OrderNode);
                            }
                        }
                    }

                    // The remarks row joins the client name, the whole remark including any '|'
                    // parts, and check-in/out times or a late check-out note with commas. It is
                    // written only when not empty.
                    String sDisc = "";

                    if (SI.iClientId > 0)
                    {
                        if (Client == null)
                        {
                            Client = new CClient();
                            Client.Fill(_DBInterface, Item.iParentItemId, SI.iClientId);
                        }

                        sDisc += Client.sFullName;
                    }

                    if (SI.sRemark.Length > 0)
                    {
                        if (sDisc.Length > 0)
                            sDisc += ", ";

                        sDisc += SI.sRemark;
                    }

                    // Setting 1 prints times only when the line has its own check-in or check-out
                    // time; 2 or more prints them always. A missing time uses the default, and any
                    // error clears the time text.
                    if (Params.iShowCheckInOutTime_1YesWhenDifffromDefault_2YesAllways > 0)
                    {
                        String sTimeDetails = "";

                        try
                        {
                            if (Params.iShowCheckInOutTime_1YesWhenDifffromDefault_2YesAllways == 1)
                            {
                                if (SI.sCheckInTime.Length > 0 || SI.sCheckOutTime.Length > 0)
                                {
                                    // The leading comma is added only when sDisc already has text,
                                    // since sTimeDetails is appended to it.
                                    if (sDisc.Length > 0)
                                        sTimeDetails += ", ";

                                    sTimeDetails += _DBInterface.Translate("CheckInTime", eLang) + ": " + (SI.sCheckInTime.Length > 0 ? SI.sCheckInTime : sCheckInTimeDef);
                                    sTimeDetails += ", " + _DBInterface.Translate("CheckoutTime", eLang) + ": " + (SI.sCheckOutTime.Length > 0 ? SI.sCheckOutTime : sCheckOutTimeDef);
                                }
                            }
                            else
                            {
                                if (sDisc.Length > 0)
                                    sTimeDetails += ", ";

                                sTimeDetails += _DBInterface.Translate("CheckInTime", eLang) + ": " + (SI.sCheckInTime.Length > 0 ? SI.sCheckInTime : sCheckInTimeDef);
                                sTimeDetails += ", " + _DBInterface.Translate("CheckoutTime", eLang) + ": " + (SI.sCheckOutTime.Length > 0 ? SI.sCheckOutTime : sCheckOutTimeDef);
                            }
                        }
                        catch
                        {
                            sTimeDetails = "";
                        }

                        sDisc += sTimeDetails;
                    }
                    else if (SI.sCheckOutTime.Length > 0 && !SI.bDayUse)
                    {
                        try
                        {
                            DateTime dt1 = Convert.ToDateTime("2001-01-01 " + sCheckOutTimeDef);
                            if (Convert.ToDateTime("2001-01-01 " + SI.sCheckOutTime) > dt1)
                            {
                                if (sDisc.Length > 0)
                                    sDisc += ", ";

                                sDisc += _DBInterface.Translate("LateCheckOut", eLang);
                            }
                        }
                        catch { }
                    }


                    if (sDisc.Length > 0)
                    {
                        BRL = new ByRoomLine();
                        BRL.sDesc = sDisc;

                        BRL.Xsl(ref xmlDoc, ref SubItemsNode, _DBInterface, eLang, ref OrderNode);
                    }
                    #endregion

                    // Event forms leave out room extras, so those extras are neither shown nor
                    // counted.
                    if (eResFormType != eResFormType_t.EventForm)
                    {
                        #region Room Extras

                        for (Int32 j = 0; j < SI.lstAdds.Count; j++)
                        {
                            Add = SI.lstAdds[j];

                            // Process_Adds_Line can return several rows per extra. Rows priced
                            // -888 or -999 are written but not counted.
                            foreach (ByRoomLine byrl in Process_Adds_Line(eExtrasSection_t.RoomExtras, Add, SI.lstAdds,
                                Params, eResFormType, eLang, bDoNotDisplayTriffTotals, eLineDiscountType, Res))
                            {
                                if (byrl.cPrice != -888 && byrl.cPrice != -999)
                                {
                                    // Prices in a currency other than the reservation's are
                                    // divided by Res.cExchangeRate, or by 1 when the rate is zero;
                                    // for example, 350 at rate 3.5 adds 100. The country and
                                    // other-currency sums take the price unconverted.
                                    cTemp_Other += byrl.cPrice / (Res.iCurrency == Add.iCurrency ? 1 : Res.cExchangeRate == 0 ? 1 : Res.cExchangeRate);

                                    if (Add.iCurrency == iCountryCurrency)
                                        cTemp_NIS += byrl.cPrice;
                                    else
                                        cInv_NIS += byrl.cPrice;

                                    // An extra counts toward VAT unless the client is exempt and
                                    // the extra is marked bTuristNoVat.
                                    if (!(bNoVat && Add.bTuristNoVat))
                                        cLinesVat += byrl.cPrice / (Res.iCurrency == Add.iCurrency ? 1 : Res.cExchangeRate == 0 ? 1 : Res.cExchangeRate);
                                }

                                byrl.Xsl(ref xmlDoc, ref SubItemsNode, _DBInterface, eLang, ref OrderNode);
                            }
                        }
                        #endregion
                    }

                    #region Paid SO Far
                    // Payments for this line are rows not flagged as coupons whose
                    // iReservationsLineId equals the line's id. Each one is marked bMarkUsed so
                    // that the reservation-level pass below skips it.
                    if (bShowPaid)
                    {
                        dvInvRows = dsRoomsPaid.Tables[0].DefaultView;
                        dvInvRows.RowFilter = String.Format("bCoupon = 0 and iReservationsLineId = {0}", SI.iLineId);

                        for (Int32 j = 0; j < dvInvRows.Count; j++)
                        {
                            cInvoices = Convert.ToDecimal(dvInvRows[j]["cInvoices"]);
                            Int16 iCurrency = Convert.ToInt16(dvInvRows[j]["iCurrency"]);
                            decimal cExchangeRate = Convert.ToDecimal(dvInvRows[j]["cExchangeRate"]);

                            // A country-currency payment stored with rate 1 takes the
                            // reservation's rate instead. For example, 350 paid in the country
                            // currency with a reservation rate of 3.5 and a foreign reservation
                            // currency adds 100. A zero rate throws into the outer catch.
                            if (iCurrency == iCountryCurrency && cExchangeRate == 1)
                                cExchangeRate = Res.cExchangeRate;

                            if (Res.iCurrency != iCountryCurrency)
                                cDepo += cInvoices / cExchangeRate;
                            else
                                cDepo += cInvoices;

                            dvInvRows[j]["bMarkUsed"] = 1;
                        }
                    }
                    else if (iReservationLineId > 0)
                    {
                        cDepo = 0;

                        try
                        {
                            cDepo = _DBInterface.cPaidSoFar(Res.iItemId, Res.iOrderId, iReservationLineId);
                        }
                        catch { }
                    }
                    #endregion

                    // Per-line total rows appear only in single-line and paid views. Otherwise the
                    // line sums feed the reservation-wide sums used by ResTotal, and cGrand grows
                    // in both cases.
                    if (iReservationLineId > 0 | bShowPaid)
                    {
                        // Two currency subtotals are written when the line has amounts in both the
                        // country currency and another currency.
                        if (cTemp_NIS > 0 && cInv_NIS > 0)
                        {
                            BRL = new ByRoomLine();
                            BRL.sDesc = _DBInterface.Translate("subtotal", eLang) + " " + _DBInterface.GetCurrencySymbol(iCountryCurrency);
                            BRL.bTotal = true;
                            BRL.cPrice = cTemp_NIS;
                            BRL.iCurrency = iCountryCurrency;

                            BRL.Xsl(ref xmlDoc, ref SubItemsNode, _DBInterface, eLang, ref OrderNode);

                            BRL = new ByRoomLine();
                            BRL.sDesc = _DBInterface.Translate("subtotal", eLang) + " " + _DBInterface.GetCurrencySymbol(Res.iCurrency);
                            BRL.bTotal = false;
                            BRL.cPrice = cInv_NIS;
                            BRL.iCurrency = Res.iCurrency;

                            BRL.Xsl(ref xmlDoc, ref SubItemsNode, _DBInterface, eLang, ref OrderNode);
                        }

                        BRL = new ByRoomLine();
                        BRL.sDesc = _DBInterface.Translate("total", eLang);

                        // The "without VAT" suffix applies only when prices exclude VAT and the
                        // first tax is zero.
                        if (Res.bPriceWithNoVat && Res.cTax_0 == 0)
                            BRL.sDesc += " - " + _DBInterface.Translate("WithNoVat", eLang);

                        BRL.bTotal = true;
                        BRL.cPrice = cTemp_Other;
                        BRL.iCurrency = Res.iCurrency;

                        cGrand += cTemp_Other;

                        BRL.Xsl(ref xmlDoc, ref SubItemsNode, _DBInterface, eLang, ref OrderNode);

                        // The line balance is total minus discount minus paid; for example, total
                        // 1000 at 10% gives a discount of 100, and with 300 paid the balance is
                        // 600.
                        Decimal cSIDiscount = 0;

                        if (Res.cDiscount > 0)
                        {
                            BRL = new ByRoomLine();
                            BRL.sDesc = _DBInterface.Translate("Discount", eLang) + " " + Res.cDiscount.ToString() + "%";
                            BRL.bBold = true;
                            BRL.iCurrency = Res.iCurrency;
                            BRL.cPrice = cSIDiscount = cTemp_Other * Res.cDiscount / 100;
                            BRL.Xsl(ref xmlDoc, ref SubItemsNode, _DBInterface, eLang, ref OrderNode);
                        }

                        if (cDepo > 0)
                        {
                            BRL = new ByRoomLine();
                            BRL.sDesc = _DBInterface.Translate("Deposit", eLang);
                            BRL.bBold = true;
                            BRL.iCurrency = Res.iCurrency;
                            BRL.cPrice = cDepo;
                            // Paid amounts shown per line also build cTaxes, which later serves as
                            // the deposit.
                            cTaxes += cDepo;

                            BRL.Xsl(ref xmlDoc, ref SubItemsNode, _DBInterface, eLang, ref OrderNode);
                        }

                        // A balance row is written only when a discount or a payment changes the
                        // total.
                        if (cSIDiscount > 0 || cDepo > 0)
                        {
                            BRL = new ByRoomLine();
                            BRL.sDesc = _DBInterface.Translate("Balance", eLang);
                            BRL.bBold = true;
                            BRL.iCurrency = Res.iCurrency;
                            BRL.cPrice = cTemp_Other - cSIDiscount - cDepo;

                            BRL.Xsl(ref xmlDoc, ref SubItemsNode, _DBInterface, eLang, ref OrderNode);
                        }
                    }
                    else
                    {
                        cGrand += cTemp_Other;
                        cTotal_NIS += cTemp_NIS;
                        cTotal_Other += cInv_NIS;
                    }
                    #region Night By Night Price in Extra Node

                    {
                        // ByNightRooms returns the node to continue with and a subtotal.
                        // SubItemsNode is replaced by the returned node before sSubTotal is
                        // appended, with two decimals.
                        Tuple<XmlElement, decimal> t = ByNightRooms(xmlDoc, SubItemsNode, SI, _DBInterface.GetCurrencySymbol(Res.iCurrency));
                        SubItemsNode = t.Item1;

                        fieldElemId = xmlDoc.CreateElement("sSubTotal");
                        fieldText = xmlDoc.CreateTextNode(string.Format("{0} {1}", t.Item2.ToString("0.00"), _DBInterface.GetCurrencySymbol(Res.iCurrency)).ToString());
                        fieldElemId.AppendChild(fieldText);
                        SubItemsNode.AppendChild(fieldElemId);
                    }
                    #endregion

                    #endregion
                }
                #endregion

                // Resets the line sums so the reservation extras can reuse them.
                cInv_NIS = 0;
                cTemp_NIS = cInv_NIS;
                cTemp_Other = cTemp_NIS;

                // Reservation extras appear only on whole-reservation forms. Their sums are added
                // to the reservation-wide ones after the loop.
                if (Res.lstAdds.Count > 0 && iReservationLineId == 0)
                {
                    ExtrasNode = xmlDoc.CreateElement("ResExtras");
                    OrderNode.AppendChild(ExtrasNode);

                    for (Int32 i = 0; i < Res.lstAdds.Count; i++)
                    {
                        sDescCoupon = "";
                        ResCouponsType = eCouponType_t.None;

                        // A heading row goes before the first extra, except in UpdatedAdds mode.
                        if (i == 0 && Res.eResMode != FormResMode_t.UpdatedAdds)
                        {
                            BRL = new ByRoomLine();
                            BRL.bLineDevider = true;
                            BRL.sDesc = _DBInterface.Translate("Extras", eLang) + " " + _DBInterface.Translate("to", eLang) + " " + _DBInterface.Translate("Reservation", eLang) + ":";
                            BRL.bBold = true;

                            BRL.Xsl(ref xmlDoc, ref ExtrasNode, _DBInterface, eLang, ref OrderNode);
                        }

                        Add = Res.lstAdds[i];

                        foreach (ByRoomLine Byrl in Process_Adds_Line(eExtrasSection_t.ResExtras, Add, Res.lstAdds,
                            Params, eResFormType, eLang, bDoNotDisplayTriffTotals, eLineDiscountType, Res))
                        {
                            // Rows priced -888, -999 or -777 are written but not counted.
                            // Conversion and VAT follow the same rules as for room extras.
                            if (Byrl.cPrice != -888 && Byrl.cPrice != -999 && Byrl.cPrice != -777)
                            {
                                cTemp_Other += Byrl.cPrice / (Res.iCurrency == Add.iCurrency ? 1 : Res.cExchangeRate == 0 ? 1 : Res.cExchangeRate);

                                if (Add.iCurrency == iCountryCurrency)
                                    cTemp_NIS += Byrl.cPrice;
                                else
                                    cInv_NIS += Byrl.cPrice;

                                if (!(bNoVat && Add.bTuristNoVat))
                                    cLinesVat += Byrl.cPrice / (Res.iCurrency == Add.iCurrency ? 1 : Res.cExchangeRate == 0 ? 1 : Res.cExchangeRate);
                            }

                            Byrl.Xsl(ref xmlDoc, ref ExtrasNode, _DBInterface, eLang, ref OrderNode);
                        }
                    }
                    cGrand += cTemp_Other;
                    cTotal_NIS += cTemp_NIS;
                    cTotal_Other += cInv_NIS;
                }
                #region Paid So Far - Adds

                // Payments not tied to a room line, or tied to one that was not marked used above,
                // form the reservation deposit; coupon payments stay out. This sum is also added
                // to cTaxes.
                if (bShowPaid)
                {
                    cDepo = 0;

                    dvInvRows = dsRoomsPaid.Tables[0].DefaultView;
                    dvInvRows.RowFilter = "bCoupon = 0 and (iReservationsLineId = 0 or iReservationsLineId is null or bMarkUsed = 0)";


                    for (Int32 j = 0; j < dvInvRows.Count; j++)
                    {
                        cInvoices = Convert.ToDecimal(dvInvRows[j]["cInvoices"]);
                        Int16 iCurrency = Convert.ToInt16(dvInvRows[j]["iCurrency"]);
                        decimal cExchangeRate = Convert.ToDecimal(dvInvRows[j]["cExchangeRate"]);

                        if (iCurrency == iCountryCurrency && cExchangeRate == 1)
                            cExchangeRate = Res.cExchangeRate;

                        if (Res.iCurrency != iCountryCurrency)
                            cDepo += cInvoices / cExchangeRate;
                        else
                            cDepo += cInvoices;
                    }

                    // cTaxes now holds every paid amount counted in this method.
                    cTaxes += cDepo;
                }

                #endregion
                #region Results in Total node
                Boolean bShowPriceWithNoVat = false;
                // ResTotal is written only for the whole reservation, and not for quotations when
                // quotation totals are turned off.
                if (iReservationLineId == 0)
                {
                    Boolean bNoNeed = (Res.eLineType == eOrderLineType_t.Quotation && Params.bNoTotals_Quotation);

                    if (!bNoNeed)
                    {
                        ExtrasNode = xmlDoc.CreateElement("ResTotal");
                        OrderNode.AppendChild(ExtrasNode);


                        Decimal cRoomsVat = 0, cAddsVat = 0;

                        // Two currency subtotals are written when the reservation has amounts in
                        // both the country currency and another currency.
                        if (cTotal_NIS > 0 && cTotal_Other > 0)
                        {
                            BRL = new ByRoomLine();
                            BRL.bLineDevider = true;
                            BRL.sDesc = _DBInterface.Translate("subtotal", eLang) + " " + _DBInterface.GetCurrencySymbol(iCountryCurrency);
                            BRL.bBold = false;
                            BRL.bTotal = false;
                            BRL.iCurrency = iCountryCurrency;
                            if (!Res.bPriceWithNoVat)
                                BRL.cPrice = cTotal_NIS;
                            else
                                BRL.cPrice = cTotal_NIS + cRoomsVat + cAddsVat;

                            BRL.Xsl(ref xmlDoc, ref ExtrasNode, _DBInterface, eLang, ref OrderNode);

                            BRL = new ByRoomLine();
                            BRL.sDesc = _DBInterface.Translate("subtotal", eLang) + " " + _DBInterface.GetCurrencySymbol(Res.iCurrency);
                            BRL.bGrandTotal = false;
                            BRL.iCurrency = Res.iCurrency;
                            if (!Res.bPriceWithNoVat)
                                BRL.cPrice = cTotal_Other;
                            else
                                BRL.cPrice = cTotal_Other + cRoomsVat + cAddsVat;

                            BRL.Xsl(ref xmlDoc, ref ExtrasNode, _DBInterface, eLang, ref OrderNode);
                        }

                        // VAT split: with a reservation discount, both bases first shrink by that
                        // percentage. Prices without VAT add the rate on top, and prices with VAT
                        // have it extracted. For example, 1170 including 17% gives 1170 -
                        // 1170/1.17 = 170, and 1000 without VAT at 17% gives 170.
                        if (bShowVatOnResForm)
                        {
                            if (Res.cDiscount > 0)
                            {
                                cLinesTotal_NoVat = cLinesTotal_NoVat - cLinesTotal_NoVat * Res.cDiscount / 100;
                                cLinesVat = cLinesVat - cLinesVat * Res.cDiscount / 100;
                            }

                            if (Res.bPriceWithNoVat)
                            {
                                cRoomsVat = cLinesTotal_NoVat * cVatRooms / Convert.ToDecimal(100);
                                cAddsVat = cLinesVat * cVat / Convert.ToDecimal(100);
                            }
                            else
                            {
                                cRoomsVat = cLinesTotal_NoVat - cLinesTotal_NoVat / (1 + cVatRooms / 100);
                                cAddsVat = cLinesVat - cLinesVat / (1 + cVat / 100);
                            }
                            // Without a reservation discount, a total row and a VAT row are
                            // written here. With a discount, they come after the discount row
                            // instead.
                            if (Res.cDiscount == 0)
                            {
                                BRL = new ByRoomLine();
                                BRL.sDesc = _DBInterface.Translate("total", eLang);
                                if (Res.bPriceWithNoVat)
                                {
                                    BRL.sDesc += " " + (Res.bPriceWithNoVat ? _DBInterface.Translate("WithNoVat", eLang) : "");
                                    bShowPriceWithNoVat = true;
                                }
                                BRL.bBold = true;
                                BRL.bGrandTotal = true;
                                BRL.iCurrency = Res.iCurrency;
                                if (!Res.bPriceWithNoVat)
                                    BRL.cPrice = cGrand - (cGrand * Res.cDiscount / 100) - cRoomsVat - cAddsVat;
                                else
                                    BRL.cPrice = cGrand;

                                BRL.Xsl(ref xmlDoc, ref ExtrasNode, _DBInterface, eLang, ref OrderNode);

                                BRL = new ByRoomLine();
                                BRL.sDesc = _DBInterface.Translate("vat", eLang);
                                BRL.bBold = true;
                                BRL.bGrandTotal = true;
                                BRL.iCurrency = Res.iCurrency;
                                BRL.cPrice = cRoomsVat + cAddsVat;

                                BRL.Xsl(ref xmlDoc, ref ExtrasNode, _DBInterface, eLang, ref OrderNode);
                            }
                        }

                        // The grand total row shows cGrand, plus both VAT amounts when prices
                        // exclude VAT, with the room or bed count as quantity when any was
                        // counted. The suffix says whether VAT is excluded or included, is written
                        // at most once, and is left out for exempt clients or when the first tax
                        // is set.
                        BRL = new ByRoomLine();
                        BRL.bLineDevider = true;
                        BRL.sDesc = _DBInterface.Translate("total", eLang);
                        if (Res.bPriceWithNoVat && Res.cTax_0 == 0 && !bClientNoVat && !bShowPriceWithNoVat)
                        {
                            BRL.sDesc += " - " + _DBInterface.Translate("WithNoVat", eLang);
                            bShowPriceWithNoVat = true;
                        }
                        else if (!Res.bPriceWithNoVat && Res.cTax_0 == 0 && !bClientNoVat && !bShowPriceWithNoVat && cRoomsVat > 0)
                        {
                            BRL.sDesc += " - " + _DBInterface.Translate("inc VAT", eLang);
                            bShowPriceWithNoVat = true;
                        }
                        BRL.bBold = true;
                        BRL.bGrandTotal = true;
                        BRL.iCurrency = Res.iCurrency;
                        if (!Res.bPriceWithNoVat)
                            BRL.cPrice = cGrand;
                        else BRL.cPrice = cGrand + cRoomsVat + cAddsVat;

                        if (iRoomsNum > 0)
                            BRL.iQty = Convert.ToInt16(iRoomsNum);

                        BRL.Xsl(ref xmlDoc, ref ExtrasNode, _DBInterface, eLang, ref OrderNode);

                        Decimal cDiscount = 0;

                        // The reservation discount is cGrand times the percentage; for example,
                        // 2000 at 5% gives 100.
                        if (Res.cDiscount > 0)
                        {
                            BRL = new ByRoomLine();
                            BRL.sDesc = _DBInterface.Translate("Discount", eLang) + " " + Res.cDiscount.ToString() + "%";
                            BRL.bBold = true;
                            BRL.iCurrency = Res.iCurrency;
                            BRL.cPrice = cDiscount = cGrand * Res.cDiscount / 100;
                            BRL.Xsl(ref xmlDoc, ref ExtrasNode, _DBInterface, eLang, ref OrderNode);

                            // With VAT display on, the net total and VAT rows follow the discount
                            // row.
                            if (bShowVatOnResForm)
                            {
                                BRL = new ByRoomLine();
                                BRL.sDesc = _DBInterface.Translate("total", eLang) + " " +
                                    _DBInterface.Translate("WithNoVat", eLang);
                                BRL.bBold = true;
                                BRL.bGrandTotal = true;
                                BRL.iCurrency = Res.iCurrency;
                                BRL.cPrice = cGrand - cGrand * Res.cDiscount / 100 - cRoomsVat - cAddsVat;

                                BRL.Xsl(ref xmlDoc, ref ExtrasNode, _DBInterface, eLang, ref OrderNode);

                                BRL = new ByRoomLine();
                                BRL.sDesc = _DBInterface.Translate("vat", eLang);
                                BRL.bBold = true;
                                BRL.bGrandTotal = true;
                                BRL.iCurrency = Res.iCurrency;

                                BRL.cPrice = cRoomsVat + cAddsVat;
                                BRL.Xsl(ref xmlDoc, ref ExtrasNode, _DBInterface, eLang, ref OrderNode);
                            }
                        }

                        {
                            // Up to three taxes, each described by tax settings row 1, 2 or 3. A
                            // missing settings row throws into the outer catch.
                            if (Res.cTax_0 > 0)
                            {
                                BRL = new ByRoomLine();
                                BRL.sDesc = _DBInterface.dsTaxSettings(iItemId, 1).Tables[0].Rows[0]["sDesc"].ToString();
                                BRL.bBold = true;
                                BRL.iCurrency = Res.iCurrency;
                                BRL.cPrice = Res.cTax_0;

                                BRL.Xsl(ref xmlDoc, ref ExtrasNode, _DBInterface, eLang, ref OrderNode);
                            }

                            if (Res.cTax_1 > 0)
                            {
                                BRL = new ByRoomLine();
                                BRL.sDesc = _DBInterface.dsTaxSettings(iItemId, 2).Tables[0].Rows[0]["sDesc"].ToString();
                                BRL.bBold = true;
                                BRL.iCurrency = Res.iCurrency;
                                BRL.cPrice = Res.cTax_1;

                                BRL.Xsl(ref xmlDoc, ref ExtrasNode, _DBInterface, eLang, ref OrderNode);
                            }

                            if (Res.cTax_2 > 0)
                            {
                                BRL = new ByRoomLine();
                                BRL.sDesc = _DBInterface.dsTaxSettings(iItemId, 3).Tables[0].Rows[0]["sDesc"].ToString();
                                BRL.bBold = true;
                                BRL.iCurrency = Res.iCurrency;
                                BRL.cPrice = Res.cTax_2;

                                BRL.Xsl(ref xmlDoc, ref ExtrasNode, _DBInterface, eLang, ref OrderNode);
                            }
                        }

                        // The deposit is the commission when one is set. With no commission and
                        // paid data shown, it is the paid sum collected in cTaxes.
                        cDepo = Res.cCommission;

                        if (Res.cCommission == 0 & bShowPaid)
                            cDepo = cTaxes;         // depo sum

                        if (cDepo > 0)
                        {
                            // A total after discount and taxes comes before the deposit when there
                            // is a discount.
                            if (cDiscount > 0)
                            {
                                BRL = new ByRoomLine();
                                BRL.sDesc = _DBInterface.Translate("total", eLang);
                                BRL.bBold = true;
                                BRL.iCurrency = Res.iCurrency;
                                BRL.cPrice = cGrand - cDiscount + Res.cTax_0 + Res.cTax_1 + Res.cTax_2;

                                BRL.Xsl(ref xmlDoc, ref ExtrasNode, _DBInterface, eLang, ref OrderNode);
                            }

                            BRL = new ByRoomLine();
                            BRL.sDesc = _DBInterface.Translate("Deposit", eLang);
                            BRL.bBold = true;
                            BRL.iCurrency = Res.iCurrency;
                            BRL.cPrice = cDepo;

                            BRL.Xsl(ref xmlDoc, ref ExtrasNode, _DBInterface, eLang, ref OrderNode);
                        }

                        {
                            // The balance is cGrand minus discount minus deposit plus the three
                            // taxes; for example, 2000 - 100 - 500 + 50 = 1450.
                            if (cDiscount > 0 || cDepo > 0 || Res.cTax_0 > 0)
                            {
                                BRL = new ByRoomLine();
                                BRL.sDesc = _DBInterface.Translate("Balance", eLang);
                                if (Res.bPriceWithNoVat && Res.cTax_0 == 0 && !bClientNoVat)
                                    BRL.sDesc += " - " + _DBInterface.Translate("WithNoVat", eLang);

                                BRL.bGrandTotal = true;
                                BRL.bBold = true;
                                BRL.iCurrency = Res.iCurrency;
                                BRL.cPrice = cGrand - cDiscount - cDepo + Res.cTax_0 + Res.cTax_1 + Res.cTax_2;

                                BRL.Xsl(ref xmlDoc, ref ExtrasNode, _DBInterface, eLang, ref OrderNode);
                            }
                        }
                    }
                }
                #endregion
                #region Event Extras

                // Quotations with events and conferences get one Adds element per extra, with each
                // column copied as a child element named after the column.
                if (Res.eLineType == eOrderLineType_t.Quotation && Params.bEventsNConferences)
                {
                    DataView dvAdds = _DBInterface.dvReservationFormAdds(Res.iItemId, Res.eLineType, Res.iOrderId, -1, true);

                    if (dvAdds != null)
                    {
                        Boolean bWithPrice = false, bZeroPrice = false;
                        for (Int32 i = 0; i < dvAdds.Count; i++)
                        {
                            ExtrasNode = xmlDoc.CreateElement("Adds");
                            OrderNode.AppendChild(ExtrasNode);

                            for (Int32 j = 0; j < dvAdds.Table.Columns.Count; j++)
                            {
                                if (dvAdds.Table.Columns[j].ColumnName == "cAdds")
                                {
                                    // Price checks stop once both a priced and an unpriced extra
                                    // have been seen. A non-numeric cAdds counts as a zero price.
                                    if (!(bWithPrice && bZeroPrice))
                                    {
                                        decimal c = 0;
                                        try
                                        {
                                            c = Convert.ToDecimal(dvAdds.Table.Rows[i][j]);
                                        }
                                        catch { }

                                        if (c > 0)
                                            bWithPrice = true;
                                        else bZeroPrice = true;
                                    }
                                }
                                fieldElemId = xmlDoc.CreateElement(dvAdds.Table.Columns[j].ColumnName);
                                fieldText = xmlDoc.CreateTextNode(dvAdds.Table.Rows[i][j].ToString());
                                fieldElemId.AppendChild(fieldText);
                                ExtrasNode.AppendChild(fieldElemId);
                            }
                        }

                        Int32 iAdds;

                        try
                        {
                            iAdds = dvAdds.Count;
                        }
                        catch { iAdds = 0; }


                        // The count and the two price flags go directly under OrderNode, after all
                        // Adds elements.
                        fieldElemId = xmlDoc.CreateElement("iAdds");
                        fieldText = xmlDoc.CreateTextNode(iAdds.ToString());
                        fieldElemId.AppendChild(fieldText);
                        OrderNode.AppendChild(fieldElemId);

                        fieldElemId = xmlDoc.CreateElement("iAdds_WithPrice");
                        fieldText = xmlDoc.CreateTextNode(bWithPrice ? "1" : "0");
                        fieldElemId.AppendChild(fieldText);
                        OrderNode.AppendChild(fieldElemId);

                        fieldElemId = xmlDoc.CreateElement("iAdds_ZeroPrice");
                        fieldText = xmlDoc.CreateTextNode(bZeroPrice ? "1" : "0");
                        fieldElemId.AppendChild(fieldText);
                        OrderNode.AppendChild(fieldElemId);
                    }
                }
                #endregion
            }
            catch (Exception)
            {
                bResult = false;

            }

            return bResult;
        }
    }
}
