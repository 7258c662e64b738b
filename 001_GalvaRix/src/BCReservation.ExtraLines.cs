/*
 * Builds the display rows for a reservation form: seat start-time text for meals, the list of
 * ByRoomLine rows for one extras line (CAdd), and the XML payment schedule. SeatDesc and SeatsDesc
 * share the _Seat_Settings cache, which the first of them to run loads for breakfast, lunch and
 * dinner from iItemId; both later read from it. Process_Adds_Line calls SeatDesc for meal seats.
 * It otherwise relies on _DBInterface for price levels, coupons, clients, activities and
 * translations. Most lookups sit inside empty catch blocks, so a failed lookup drops or shortens a
 * row instead of throwing to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EldeTro;
using RalteRia.Data.Types;
using RalteRia.Data.Entity;
using eBoardBase_t = EldeTro.eBoardBase_t;
using CCouponType = EldeTro.CCouponType;

namespace GalvaRix
{
    public abstract partial class BCReservation
    {
        /// <summary>
        /// Returns the start time text of one seat for a breakfast, lunch or dinner extra, and ""
        /// for any other extra type; eLang does not affect the result.
        /// </summary>
        private string SeatDesc(eExtraType_t eExtraType, Int16 iSeat, eLang_t eLang)
        {
            string sRetVal = "";

            // Loads all three meal settings at once on first use and keeps them in the instance
            // field. Later calls, including SeatsDesc, skip the database, and the indexing below
            // relies on all three keys being present.
            if (_Seat_Settings == null)
            {
                GalvaRix.Reaturante_Seats.CResturante_Seats CResturante_Seats = new GalvaRix.Reaturante_Seats.CResturante_Seats(this._DBInterface);
                _Seat_Settings = new Dictionary<eExtraType_t, CResturante_Seat_Settings>();
                _Seat_Settings.Add(eExtraType_t.Breakfast, CResturante_Seats.GetSeatSettings(iItemId, eExtraType_t.Breakfast));
                _Seat_Settings.Add(eExtraType_t.Lunch, CResturante_Seats.GetSeatSettings(iItemId, eExtraType_t.Lunch));
                _Seat_Settings.Add(eExtraType_t.Dinner, CResturante_Seats.GetSeatSettings(iItemId, eExtraType_t.Dinner));
            }

            switch (eExtraType)
            {
                case eExtraType_t.Breakfast:
                    sRetVal = _Seat_Settings[eExtraType_t.Breakfast].GetSeatStartTime(iSeat);
                    break;
                case eExtraType_t.Lunch:
                    sRetVal = _Seat_Settings[eExtraType_t.Lunch].GetSeatStartTime(iSeat);
                    break;
                case eExtraType_t.Dinner:
                    sRetVal = _Seat_Settings[eExtraType_t.Dinner].GetSeatStartTime(iSeat);
                    break;
            }

            return sRetVal;
        }

        /// <summary>
        /// Turns a "breakfast;lunch;dinner" seat string into a bracketed text of seat start times,
        /// limited to the meals the board basis includes. For example, "2;0;1" on HalfBoard yields
        /// "(&lt;Breakfast&gt;: &lt;start of seat 2&gt;, &lt;Dinner&gt;: &lt;start of seat 1&gt;)",
        /// and when no meal qualifies it yields "()".
        /// </summary>
        private string SeatsDesc(eBoardBase_t eBoardBase, string sSeats, eLang_t eLang)
        {
            string sRetVal = "";

            Int16 iSeat_Br = 0;
            Int16 iSeat_Ln = 0;
            Int16 iSeat_Di = 0;

            string sSeat_Br = "";
            string sSeat_Ln = "";
            string sSeat_Di = "";

            // Seats are positional: index 0 is breakfast, 1 lunch, 2 dinner.
            string[] ssSeats = sSeats.Split(Convert.ToChar(";"));

            // A failure on any part zeroes all three seats, not only the bad one. A string with
            // only two parts, or a non-numeric part, therefore shows no seat times at all.
            try
            {
                iSeat_Br = Convert.ToInt16(ssSeats[0]);
                iSeat_Ln = Convert.ToInt16(ssSeats[1]);
                iSeat_Di = Convert.ToInt16(ssSeats[2]);
            }
            catch
            {
                iSeat_Di = iSeat_Ln = iSeat_Br = 0;
            }

            // Same lazy load as in SeatDesc, so whichever method runs first fills the shared
            // cache.
            if (_Seat_Settings == null)
            {
                GalvaRix.Reaturante_Seats.CResturante_Seats CResturante_Seats = new GalvaRix.Reaturante_Seats.CResturante_Seats(this._DBInterface);
                _Seat_Settings = new Dictionary<eExtraType_t, CResturante_Seat_Settings>();
                _Seat_Settings.Add(eExtraType_t.Breakfast, CResturante_Seats.GetSeatSettings(iItemId, eExtraType_t.Breakfast));
                _Seat_Settings.Add(eExtraType_t.Lunch, CResturante_Seats.GetSeatSettings(iItemId, eExtraType_t.Lunch));
                _Seat_Settings.Add(eExtraType_t.Dinner, CResturante_Seats.GetSeatSettings(iItemId, eExtraType_t.Dinner));
            }

            // Breakfast applies to b_and_b, HalfBoard and FullBoard, lunch only to FullBoard, and
            // dinner to HalfBoard and FullBoard. A meal's seat is shown only when its seat number
            // is positive and its settings define more than one seat.
            switch (eBoardBase)
            {
                case eBoardBase_t.b_and_b:
                case eBoardBase_t.HalfBoard:
                case eBoardBase_t.FullBoard:
                    if (iSeat_Br > 0 && _Seat_Settings[eExtraType_t.Breakfast].iSeats > 1)
                        sSeat_Br = _Seat_Settings[eExtraType_t.Breakfast].GetSeatStartTime(iSeat_Br);
                    break;
            }

            if (eBoardBase == eBoardBase_t.FullBoard)
                if (iSeat_Ln > 0 && _Seat_Settings[eExtraType_t.Lunch].iSeats > 1)
                    sSeat_Ln = _Seat_Settings[eExtraType_t.Lunch].GetSeatStartTime(iSeat_Ln);

            if (eBoardBase == eBoardBase_t.HalfBoard || eBoardBase == eBoardBase_t.FullBoard)
            {
                if (iSeat_Di > 0 && _Seat_Settings[eExtraType_t.Dinner].iSeats > 1)
                    sSeat_Di += _Seat_Settings[eExtraType_t.Dinner].GetSeatStartTime(iSeat_Di);
            }

            sRetVal += "(";

            // Meal names come from Translate using the enum name as the key.
            if (sSeat_Br.Length > 0)
                sRetVal += string.Format("{0}: {1}", _DBInterface.Translate(eExtraType_t.Breakfast.ToString(), eLang), sSeat_Br);

            if (sSeat_Ln.Length > 0)
            {
                // A length above 1 means something besides the opening "(" is already present, so
                // a comma separator is needed.
                if (sRetVal.Length > 1)
                    sRetVal += ", ";
                sRetVal += string.Format("{0}: {1}", _DBInterface.Translate(eExtraType_t.Lunch.ToString(), eLang), sSeat_Ln);
            }

            if (sSeat_Di.Length > 0)
            {
                if (sRetVal.Length > 1)
                    sRetVal += ", ";
                sRetVal += string.Format("{0}: {1}", _DBInterface.Translate(eExtraType_t.Dinner.ToString(), eLang), sSeat_Di);
            }

            sRetVal += ")";

            return sRetVal;
        }

        /// <summary>
        /// Expands one extras line into display rows. It may add a child-price row, then always
        /// adds the main row unless a hidden package line returns early. After that it can add a
        /// coupon number row, a coupon detail row, a client name row, activity schedule rows or
        /// per-date meal rows, and a realization code barcode row. Res supplies the order, client
        /// and date context, while lstAdds is searched only to find a package line's parent.
        /// </summary>
        private List<ByRoomLine> Process_Adds_Line(eExtrasSection_t eExtrasSection, CAdd A, List<CAdd> lstAdds, ResConfirmationParams Params, eResFormType_t eResFormType, eLang_t eLang, bool bHideLinePrice, eLineDiscountType_t eLineDiscountType, BCReservation Res)
        {
            List<ByRoomLine> lstRet = new List<ByRoomLine>();

            #region " Package Lines "

            try
            {
                // A package line looks up its parent's extra id by matching iPackageParentLineId
                // against the other lines' iLineId. If that parent extra hides package lines, the
                // method returns an empty list and no row is shown. When no parent matches, the id
                // stays 0 and Fill is still called with it.
                if (A.bIsPackageLine)
                {
                    int iPackageParentExtraId = 0;
                    for (int iAdds = 0; iPackageParentExtraId == 0 && iAdds < lstAdds.Count; iAdds++)
                        if (lstAdds[iAdds].iLineId == A.iPackageParentLineId)
                            iPackageParentExtraId = lstAdds[iAdds].iExtraId;

                    CExtra oExtra = new CExtra(_DBInterface);
                    oExtra.Fill(A.iItemId, (Int16)iPackageParentExtraId);
                    if (oExtra.bHidePackageLines)
                        return lstRet;
                }
            }
            catch
            {

            }

            #endregion

            #region " Add Line Info "

            bool IsAdult_Child_Diff = false;
            CCouponType oCoupon = null;

            ByRoomLine Line_Child = null;
            // The line is split into separate adult and child rows only when both quantities are
            // positive, the unit prices differ, it is not a coupon, and the split amounts add back
            // to the stored price.
            if (A.iQty_Child > 0 && A.iQty_Adult > 0 && A.cUnitPrice_Adult != A.cUnitPrice_Child && !A.bCoupon)
            {
                // Example: adults 2×100 and child 1×50 with a discount of 25 give 200+50−25 = 225,
                // which must equal cPrice for the split to happen.
                IsAdult_Child_Diff = A.cUnitPrice_Child * A.iQty_Child + A.cUnitPrice_Adult * A.iQty_Adult - A.cDiscount == A.cPrice;

                if (IsAdult_Child_Diff)
                {
                    Line_Child = new ByRoomLine();
                    Line_Child.sDesc = A.sDesc;
                    Line_Child.iQty = A.iQty_Child;
                    decimal cLine_Child_Discount = 0;
                    if (A.cDiscount > 0)
                    {
                        // Discount as a percent of the gross. Continuing the example, 100 −
                        // 225×100/250 = 10.
                        decimal cDiscount_Percent = 100 - ((A.cPrice * 100) / (A.cUnitPrice_Adult * A.iQty_Adult + A.cUnitPrice_Child * A.iQty_Child));
                        decimal cDiscount_Check = ((cDiscount_Percent * (A.cUnitPrice_Adult * A.iQty_Adult)) / (new decimal(100)));
                        cDiscount_Check += ((cDiscount_Percent * (A.cUnitPrice_Child * A.iQty_Child)) / (new decimal(100)));

                        // If applying that percent to each part reproduces the stored discount
                        // exactly (10% of 200 plus 10% of 50 = 25), the child share is the percent
                        // of the child gross: 50×10/100 = 5.
                        if (A.cDiscount == cDiscount_Check)
                        {
                            //# for better a + b % calculation - current %
                            cLine_Child_Discount = A.cUnitPrice_Child * A.iQty_Child * cDiscount_Percent / (new decimal(100));
                        }
                        else
                        {
                            // Otherwise the discount is divided in proportion to the child's share
                            // of the gross, for example 25 × 50/250 = 5.
                            cLine_Child_Discount = A.cDiscount * (A.cUnitPrice_Child * A.iQty_Child / (A.cUnitPrice_Child * A.iQty_Child + A.cUnitPrice_Adult * A.iQty_Adult));
                        }
                    }
                    Line_Child.cDiscount = Math.Round(cLine_Child_Discount, 2);
                    Line_Child.cUnitPrice = A.cUnitPrice_Child;
                    Line_Child.iCurrency = A.iCurrency;
                    // The child row's price is its gross minus its rounded discount share: 50 − 5
                    // = 45 in the example.
                    Line_Child.cPrice = A.iQty_Child * A.cUnitPrice_Child - Line_Child.cDiscount;
                    Line_Child.bLineDevider = true;
                    lstRet.Add(Line_Child);
                }
            }
            ByRoomLine Line = new ByRoomLine();
            // In a split, the child row already carries the divider and the main row keeps no
            // description, because the child row shows it. Package lines get no divider and use
            // the small font.
            Line.bLineDevider = !A.bIsPackageLine && !IsAdult_Child_Diff;
            Line.eFontSize = A.bIsPackageLine ? eFontSize_t.Small : eFontSize_t.Large;
            Line.sDesc = (IsAdult_Child_Diff ? "" : A.sDesc);

            // Appends the price level description from the first row of dsPriceLevels. An empty
            // result or a failed lookup adds nothing.
            if (A.iPriceCategory > 0)
            {
                string sCategoryDesc = "";

                try
                {
                    System.Data.DataSet ds = _DBInterface.dsPriceLevels(A.iItemId, A.iPriceCategory);
                    if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                        sCategoryDesc = ds.Tables[0].Rows[0]["sDesc"].ToString();
                }
                catch { }

                if (!String.IsNullOrEmpty(sCategoryDesc))
                    Line.sDesc += ", " + sCategoryDesc;
            }

            if (A.eDebitType == eDebitType_t.Deb_OneTime_By_Voucher_Code)
            {
                string sRealizeCode = "";
                // A purely numeric description longer than two characters is used as the
                // realization code itself. Otherwise a code is generated from the item, line and
                // order ids.
                if (A.sDesc.Length > 2 && EldeTro.CStr.IsNumber(A.sDesc))
                {
                    sRealizeCode = A.sDesc;
                }
                else
                {
                    sRealizeCode = CSmsFriendlyLinkParams.Encrypt_TicketCode(A.iItemId, A.iLineId, Res.iOrderId);
                }
                Line.sDesc += ", " + _DBInterface.Translate("realization code", eLang) + ": " + sRealizeCode;
            }

            // In a split, this row shows only the adult quantity, because the child quantity is on
            // its own row.
            Line.iQty = (IsAdult_Child_Diff ? A.iQty_Adult : A.iQty);

            if (A.bCoupon)
            {
                try
                {
                    // Takes the first coupon type returned. When there are none, when iCouponId is
                    // not positive, or when the lookup throws, oCoupon stays null.
                    if (A.iCouponId > 0)
                        oCoupon = _DBInterface.dicCouponTypes(A.iCouponItemId, A.iCouponId).First().Value;
                }
                catch
                {
                }
            }

            // Negative values placed in cPrice and cUnitPrice (-777, -888, -999) are markers
            // written in place of amounts. Which value is set depends on the coupon type and on
            // the form type.
            if (!A.bIsPackageLine)
            {
                if (A.bCoupon)
                {
                    if (oCoupon == null)
                    {
                        Line.cPrice = -888;
                    }
                    else
                    {
                        if (oCoupon.eCouponType == eCouponType_t.Paying)
                        {
                            Line.cPrice = -888;
                            if (Params.bResForm_Display_CouponName && oCoupon.sDesc.Length > 0)
                                Line.sDesc += ", " + _DBInterface.Translate("Coupon", eLang) + ": " + oCoupon.sDesc;
                        }
                        else
                        {
                            Line.cUnitPrice = -999;
                            Line.iCurrency = A.iCurrency;
                            // A non-paying coupon keeps its price: the adult part in a split, else
                            // the line price. Its unit price is always replaced by the -999
                            // marker.
                            Line.cPrice = IsAdult_Child_Diff ? A.iQty_Adult * A.cUnitPrice_Adult : A.cPrice;
                            if (bHideLinePrice)
                                Line.cUnitPrice = Line.cPrice = -999;
                        }
                    }
                }
                else if (eExtrasSection == eExtrasSection_t.ResExtras && eResFormType == eResFormType_t.Only_Names_Hide_Prices)
                {
                    Line.cPrice = -777;
                }
                else
                {
                    Line.cUnitPrice = (IsAdult_Child_Diff ? A.cUnitPrice_Adult : A.cUnitPrice);
                    Line.iCurrency = A.iCurrency;

                    decimal cLineDiscount = 0;
                    if (IsAdult_Child_Diff)
                    {
                        // The adult discount is whatever part of the total discount the child row
                        // did not take: 25 − 5 = 20, giving 2×100 − 20 = 180 in the example.
                        cLineDiscount = A.cDiscount - (Line_Child == null ? 0 : Line_Child.cDiscount);
                        Line.cPrice = A.iQty_Adult * A.cUnitPrice_Adult - cLineDiscount;
                    }
                    else
                    {
                        Line.cPrice = A.cPrice;
                        cLineDiscount = A.cDiscount;
                    }

                    // In Sum mode the discount is shown as an amount. Otherwise it is shown as a
                    // percent of A.cUnitPrice × A.iQty, for example 20 / (100×2) × 100 = 10, and a
                    // zero quantity or unit price gives 0 instead of dividing by zero.
                    if (eLineDiscountType == eLineDiscountType_t.Sum)
                    {
                        Line.cDiscount = cLineDiscount;
                    }
                    else
                    {
                        Line.cDiscount = A.iQty == 0 || A.cUnitPrice == 0 ? 0 : (cLineDiscount / (A.cUnitPrice * A.iQty) * 100);
                        Line.bDiscountPercent = true;
                    }

                    // Net unit price after discount, for example 180 / 2 = 90; a zero quantity
                    // gives 0.
                    Line.cUnitPrice_AfterDiscount = Line.iQty == 0 ? 0 : Line.cPrice / Line.iQty;

                    if (bHideLinePrice)
                        Line.cUnitPrice = Line.cPrice = -999;
                }
            }

            // Dates are set here only for plain extras: not activities, not meals, and not charged
            // each night. Activities and meals get their dates from their own sections below.
            if (!A.bIsActivity && !A.bIsMeal && A.eDebitType != eDebitType_t.PerPersonEachNight && A.eDebitType != eDebitType_t.PerRoomEachNight)
            {
                if (eExtrasSection == eExtrasSection_t.ResExtras)
                {
                    // The date stays blank for a standalone add-on on the reservation's own date.
                    // The match depends on Res.sDate being in "MM/dd/yyyy" form, because A.dtValue
                    // is formatted that way for the comparison.
                    if (Res.eLineType == eOrderLineType_t.Adds_Alone && A.dtValue.ToString("MM/dd/yyyy") == Res.sDate)
                    {
                        Line.sDate = "";
                    }
                    else
                    {
                        // Values before 2001-02-02 are replaced by the reservation date, parsed
                        // through CDateTime and shown as dd/MM/yyyy.
                        if (A.dtValue < Convert.ToDateTime("2001-02-02"))
                        {
                            CDateTime oDate = new CDateTime();
                            oDate.SetDate(Res.sDate);
                            Line.sDate = oDate.dtDate.ToString("dd/MM/yyyy");
                        }
                        else
                        {
                            Line.sDate = A.dtValue.ToString("dd/MM/yyyy");
                        }
                    }
                }
                else
                    Line.sDate = A.dtValue.ToString("dd/MM/yyyy");

                // A timed extra whose time text contains "~" gets that range placed in front of
                // the date, with "~" turned into "-", so "10:00~12:00" becomes "10:00-12:00
                // dd/MM/yyyy".
                if (A.bTiming && A.sdtTime.Length > 1 && A.sdtTime.Contains("~"))
                {
                    Line.eLineType = eResConfLineType_t.Adds_Time;
                    Line.sDate = A.sdtTime + " " + Line.sDate;
                    Line.sDate = Line.sDate.Replace("~", "-");
                }
            }

            // A meal with exactly one timing shows its date on the main row. With more than one
            // timing, each date gets its own row further down.
            if (A.bIsMeal && A.lstMealsTiming != null && A.lstMealsTiming.Count == 1)
            {
                // Outside Due_Out mode, breakfast is dated one day after the timing date; other
                // meals, and every meal in Due_Out mode, keep the timing date.
                if (Res.eResMode != FormResMode_t.Due_Out)
                    Line.sDate = A.lstMealsTiming[0].dtDate.AddDays(A.eExtraType == eExtraType_t.Breakfast ? 1 : 0).ToString("dd/MM/yyyy");
                else
                    Line.sDate = A.lstMealsTiming[0].dtDate.ToString("dd/MM/yyyy");

                if (A.lstMealsTiming.Count == 1 && A.lstMealsTiming[0].iSeat > 0)
                    Line.sDate += " " + SeatDesc(A.eExtraType, A.lstMealsTiming[0].iSeat, eLang);
            }

            // bAdd is true exactly when the line has no meal timings.
            Line.bAdd = (A.lstMealsTiming == null || A.lstMealsTiming.Count == 0);

            // Stores an untranslated phrase for the charging basis; debit types not listed here
            // leave sDescDate unset.
            switch (A.eAddsDebitType)
            {
                case eDebitType_t.PerPersonEachNight:
                    Line.sDescDate = "per person each night";
                    break;
                case eDebitType_t.PerPerson:
                    Line.sDescDate = "per person";
                    break;
                case eDebitType_t.PerRoomEachNight:
                    Line.sDescDate = "per night";
                    break;
                case eDebitType_t.PerRoom:
                    Line.sDescDate = "per stay";
                    break;
            }

            lstRet.Add(Line);

            #endregion

            #region " Share Coupon No "

            // Bit 8 (value 256) of the extra's price-list flag adds a row with the coupon number
            // from the first coupon line of this extras line. If there is no such row, the
            // exception is swallowed and nothing is added.
            EldeTro.Cache.bxItemExtrasPriceList oExtraPrice = _DBInterface.ItemExtrasPriceList(A.iItemId, A.iExtraId);
            if ((oExtraPrice.iFlag & Convert.ToInt32(Math.Pow(2, 8))) > 0)
            {
                try
                {
                    Line = new ByRoomLine();
                    Line.sDesc = _DBInterface.Translate("Coupon no.", eLang) + ": ";
                    string sCouponNo = _DBInterface.dsCouponLines_By_AddsLineId(A.iItemId, A.iLineId).Tables[0].Rows[0]["sCouponNo"].ToString();
                    Line.sDesc += sCouponNo;
                    Line.cPrice = -999;
                    Line.eFontSize = eFontSize_t.Small;
                    lstRet.Add(Line);
                }
                catch
                {
                }
            }

            #endregion

            #region " Coupon More Info "

            // Offsetting coupons add a detail row built from the coupon name, the coupon number in
            // brackets and, unless the coupon hides its value, the discount amount with the
            // currency symbol.
            if (A.bCoupon && oCoupon != null)
            {
                if (oCoupon.eCouponType == eCouponType_t.Offsetting || oCoupon.eCouponType == eCouponType_t.OffsettingPercentage)
                {
                    Line = new ByRoomLine();

                    string sValue = "";
                    if (oCoupon.sDesc.Length > 0)
                    {
                        string sDesc = _DBInterface.Translate("Coupon", eLang) + ": " + oCoupon.sDesc;
                        sValue += sDesc;
                    }

                    if (A.sCouponNo.Length > 0)
                        sValue += " (" + A.sCouponNo + ")";

                    if (sValue.Length > 0)
                        sValue += ", ";

                    // When the value is hidden, sDesc is never assigned, so the row is still added
                    // but carries no coupon text.
                    if (!oCoupon.bOrderConfirmationHideValue)
                    {
                        sValue += _DBInterface.Translate("Value", eLang) + ": " + A.cDiscount.ToString("N2") + _DBInterface.GetCurrencySymbol(A.iCurrency);

                        Line.sDesc = "+ " + sValue;
                    }

                    Line.cPrice = -888;
                    Line.eFontSize = eFontSize_t.Small;
                    lstRet.Add(Line);
                }
            }

            #endregion

            #region " Add Line - Client ID"

            // A line tied to a client adds a small name row. A child index takes the name from the
            // child record joined to that client. Otherwise the name is shown only when this
            // client differs from the reservation's client, and it is read through the item's
            // parent item.
            if (A.iClientId > 0)
            {
                try
                {
                    if (A.iChildIndex > 0)
                    {
                        Line = new ByRoomLine();
                        EldeTro.Cache.bxtblJoins oClientChildLine = _DBInterface.TblJoins(A.iItemId, eJoinType_t.LinesWithChild_ClientsChild, A.iClientId, A.iChildIndex);
                        CClientChild CLine = new CClientChild();
                        CLine.FromString(oClientChildLine.sText);
                        Line.sDesc = CLine.sFullName;
                        Line.cPrice = -999;
                        Line.eFontSize = eFontSize_t.Small;
                        lstRet.Add(Line);
                    }
                    else if (A.iClientId != Res.iClientId)
                    {
                        Line = new ByRoomLine();
                        EldeTro.Cache.bxClientLight oClientLine = _DBInterface.ClientLight(_DBInterface.Item(A.iItemId).iParentItemId, A.iClientId);
                        Line.sDesc = oClientLine.sFullName;
                        Line.cPrice = -999;
                        Line.eFontSize = eFontSize_t.Small;
                        lstRet.Add(Line);
                    }
                }
                catch
                {
                }
            }

            #endregion

            #region " Activity Lines Dates "

            // For activities on a reservation, the bookings are read sorted by start time and
            // treatment. Consecutive bookings with the same treatment, therapist gender, start and
            // end are merged into one row with their quantities summed. A new row starts at each
            // change.
            if (A.bIsActivity && A.iQty > 0 && Res.eLineType == eOrderLineType_t.Reservation)
            {
                System.Data.DataSet dsActivities = null;
                dsActivities = _DBInterface.dsActivities_ByAddsLine(Res.iItemId, A.iLineId);

                if (dsActivities != null && dsActivities.Tables[0].Rows.Count > 0)
                {
                    System.Data.DataView dtblVw = dsActivities.Tables[0].DefaultView;
                    dtblVw.Sort = "dtStart, iTreatId";
                    Line = new ByRoomLine();
                    Line.eFontSize = eFontSize_t.Small;

                    // 2001-01-01 is the fallback for any start or end that cannot be read.
                    DateTime dtStart = Convert.ToDateTime("2001-01-01");
                    DateTime dtEnd = Convert.ToDateTime("2001-01-01");

                    try
                    {
                        // Line.sDate holds the raw start as text and is parsed back with
                        // Convert.ToDateTime for each comparison and format below, so it must stay
                        // parseable until it is replaced by the final display text.
                        Line.sDate = dtblVw[0]["dtStart"].ToString();
                        dtStart = Convert.ToDateTime(dtblVw[0]["dtStart"].ToString());
                    }
                    catch { Line.sDate = "2001-01-01"; }

                    DateTime dtLineEnd = Convert.ToDateTime("2001-01-01");
                    try
                    {
                        dtLineEnd = dtEnd = Convert.ToDateTime(dtblVw[0]["dtEnd"].ToString());
                    }
                    catch { dtLineEnd = Convert.ToDateTime("2001-01-01"); }

                    DateTime dtPrevDate = Convert.ToDateTime(Line.sDate);


                    try { Line.iQty = Convert.ToInt16(dtblVw[0]["iQty"].ToString()); }
                    catch { Line.iQty = 0; }

                    Line.sDesc = " - " + _DBInterface.Translate("dtAndTime", eLang);

                    Int16 iPrevService = 0;
                    Int16 iPrevGender = 0;
                    Int16 iPrevWorker = 0;
                    Int64 iPrevTreat = 0;
                    string sPrevTreat = "";
                    string sGenderText = "";

                    iPrevTreat = 0;
                    try { iPrevTreat = Convert.ToInt64(dtblVw[0]["iTreatId"]); }
                    catch { }

                    try { iPrevService = Convert.ToInt16(dtblVw[0]["iActivityId"]); }
                    catch { }

                    // Gender is read only when the option is on and the first booking's activity
                    // type matches. A positive worker id replaces the row's gender with that
                    // worker's gender.
                    if (Params.bShow_TherapistGender)
                    {
                        try
                        {
                            if (_DBInterface.ActivitiesType(A.iItemId, iPrevService).iType == 7) //# iType = Spa
                            {
                                try { iPrevGender = Convert.ToInt16(dtblVw[0]["iGender"]); }
                                catch { iPrevGender = 0; }

                                try { iPrevWorker = Convert.ToInt16(dtblVw[0]["iWorkerId"]); }
                                catch { iPrevWorker = 0; }

                                if (iPrevWorker > 0)
                                    iPrevGender = _DBInterface.ServiceWorkers(A.iItemId, iPrevWorker).iGender;
                            }
                        }
                        catch
                        {

                        }
                    }

                    // The X variables hold the group currently being built, while the plain
                    // variables hold the row just read.
                    Int64 iPrevTreatX = iPrevTreat;
                    Int16 iPrevGenderX = iPrevGender;
                    DateTime dtStartX = dtStart;
                    DateTime dtLineEndX = dtEnd;

                    // Starts at 1 because row 0 opened the first group above. With a single
                    // booking the loop does not run, and the final block below prints row 0 from
                    // dtStart and dtEnd.
                    for (int iTreatment = 1; dsActivities != null && iTreatment < dtblVw.Count; iTreatment++)
                    {
                        dtStartX = Convert.ToDateTime("2001-01-01");
                        try
                        {
                            dtStartX = Convert.ToDateTime(dtblVw[iTreatment]["dtStart"]);
                        }
                        catch
                        {
                            dtStartX = Convert.ToDateTime("2001-01-01");
                        }

                        dtLineEndX = Convert.ToDateTime("2001-01-01");
                        try
                        {
                            dtLineEndX = Convert.ToDateTime(dtblVw[iTreatment]["dtEnd"]);
                        }
                        catch
                        {
                            dtLineEndX = Convert.ToDateTime("2001-01-01");
                        }

                        Int32 iQty = 0;
                        try
                        {
                            iQty = Convert.ToInt32(dtblVw[iTreatment]["iQty"]);
                        }
                        catch
                        {
                            iQty = 0;
                        }

                        iPrevTreat = 0;
                        try
                        {
                            iPrevTreat = Convert.ToInt64(dtblVw[iTreatment]["iTreatId"]);
                        }
                        catch
                        {
                            iPrevTreat = 0;
                        }

                        // Inside the loop, gender is read on every row whenever the option is on,
                        // without the activity type check made for row 0.
                        if (Params.bShow_TherapistGender)
                        {
                            try { iPrevGender = Convert.ToInt16(dtblVw[iTreatment]["iGender"]); }
                            catch { iPrevGender = 0; }

                            try { iPrevWorker = Convert.ToInt16(dtblVw[iTreatment]["iWorkerId"]); }
                            catch { iPrevWorker = 0; }

                            if (iPrevWorker > 0)
                                iPrevGender = _DBInterface.ServiceWorkers(A.iItemId, iPrevWorker).iGender;
                        }

                        // Same treatment, gender, start and end as the open group, so the row's
                        // quantity is added to it instead of starting a new row.
                        if (iPrevTreatX == iPrevTreat && iPrevGenderX == iPrevGender && Convert.ToDateTime(Line.sDate) == dtStartX && dtLineEnd == dtLineEndX)
                        {
                            Line.iQty += (Int16)iQty;
                        }
                        else
                        {
                            #region " NEW Date"

                            try
                            {
                                sPrevTreat = iPrevTreatX > 0 ? _DBInterface.ActvTreatTypes(A.iItemId, iPrevTreatX).sDesc : "";
                            }
                            catch
                            {
                                sPrevTreat = "";
                            }

                            // The closing group's description is the treatment name plus a
                            // translated male or female worker note, with a comma only when a
                            // treatment name exists.
                            sGenderText = iPrevGenderX > 0 ? ((sPrevTreat.Length > 0 ? "," : "") + " " + _DBInterface.Translate((iPrevGenderX == 1 ? "maleworker" : "femaleworker"), eLang)) : "";
                            Line.sDesc = sPrevTreat + sGenderText;

                            iPrevTreatX = iPrevTreat;
                            iPrevGenderX = iPrevGender;

                            dtPrevDate = Convert.ToDateTime(Line.sDate);
                            // Bit 13 (value 8192) of the price-list flag shows a start–end range:
                            // a time range on one date, or two full timestamps when the range
                            // crosses days. Without it only the start is shown, and the
                            // description gets the "dtAndTime" suffix. For Hebrew, the time is
                            // placed before the date.
                            if ((oExtraPrice.iFlag & Convert.ToInt32(Math.Pow(2, 13))) > 0)
                            {
                                if (dtPrevDate.Date == dtLineEnd.Date)
                                    Line.sDate = "  " + (eLang != eLang_t.Heb ? dtPrevDate.ToString("dd/MM/yyyy") + " " + dtPrevDate.ToShortTimeString() + "-" + dtLineEnd.ToShortTimeString() : dtPrevDate.ToString("HH:mm") + "-" + dtLineEnd.ToShortTimeString() + " " + dtPrevDate.ToString("dd/MM/yyyy"));
                                else
                                    Line.sDate = " " + dtPrevDate.ToString("dd/MM/yyyy HH:mm") + " - " + dtLineEnd.ToString("dd/MM/yyyy HH:mm");
                            }
                            else
                            {
                                Line.sDesc += " - " + _DBInterface.Translate("dtAndTime", eLang);
                                Line.sDate = "  " + (eLang != eLang_t.Heb ? dtPrevDate.ToString("dd/MM/yyyy") + " " + dtPrevDate.ToShortTimeString() : dtPrevDate.ToString("HH:mm") + " " + dtPrevDate.ToString("dd/MM/yyyy"));
                            }

                            lstRet.Add(Line);

                            // A new group opens from the current row. It starts with a full
                            // placeholder description, which is overwritten with the same
                            // formatting when this group is later closed or finished after the
                            // loop.
                            Line = new ByRoomLine();
                            Line.eFontSize = eFontSize_t.Small;
                            Line.iQty = (Int16)iQty;
                            Line.sDate = dtStartX.ToString();
                            dtLineEnd = dtLineEndX;

                            try
                            {
                                sPrevTreat = iPrevTreat > 0 ? _DBInterface.ActvTreatTypes(A.iItemId, iPrevTreat).sDesc : "";
                            }
                            catch
                            {
                                sPrevTreat = "";
                            }

                            sGenderText = iPrevGender > 0 ? ", " + _DBInterface.Translate((iPrevGender == 1 ? "maleworker" : "femaleworker"), eLang) : "";
                            Line.sDesc = sPrevTreat + sGenderText + " - " + _DBInterface.Translate("dtAndTime", eLang);

                            #endregion
                        }
                    }

                    // Finishes the last open group using the last row read, then formats it with
                    // the same bit 13 rules as in the loop.
                    try
                    {
                        sPrevTreat = iPrevTreat > 0 ? _DBInterface.ActvTreatTypes(A.iItemId, iPrevTreat).sDesc : "";
                    }
                    catch
                    {
                        sPrevTreat = "";
                    }

                    sGenderText = iPrevGender > 0 ? ((sPrevTreat.Length > 0 ? "," : "") + " " + _DBInterface.Translate((iPrevGender == 1 ? "maleworker" : "femaleworker"), eLang)) : "";
                    Line.sDesc = sPrevTreat + sGenderText;

                    // Here dtStartX and dtLineEndX are either the last row's values or, when the
                    // loop did not run, the first row's start and end.
                    dtStart = dtStartX;
                    dtLineEnd = dtLineEndX;

                    if ((oExtraPrice.iFlag & Convert.ToInt32(Math.Pow(2, 13))) > 0)
                    {
                        if (dtStart.Date == dtLineEnd.Date)
                            Line.sDate = "  " + (eLang != eLang_t.Heb ? dtStart.ToString("dd/MM/yyyy") + " " + dtStart.ToShortTimeString() + "-" + dtLineEnd.ToShortTimeString() : dtStart.ToString("HH:mm") + "-" + dtLineEnd.ToShortTimeString() + " " + dtStart.ToString("dd/MM/yyyy"));
                        else
                            Line.sDate = " " + dtStart.ToString("dd/MM/yyyy HH:mm") + " - " + dtLineEnd.ToString("dd/MM/yyyy HH:mm");
                    }
                    else
                    {
                        Line.sDesc += " - " + _DBInterface.Translate("dtAndTime", eLang);
                        Line.sDate = "  " + (eLang != eLang_t.Heb ? dtStart.ToString("dd/MM/yyyy") + " " + dtStart.ToShortTimeString() : dtStart.ToString("HH:mm") + " " + dtStart.ToString("dd/MM/yyyy"));
                    }


                    lstRet.Add(Line);
                }
            }
            else if (A.bIsMeal && A.iQty > 0 && A.lstMealsTiming != null && A.lstMealsTiming.Count > 1)
            {
                for (int iTime = 0; iTime < A.lstMealsTiming.Count; iTime++)
                {
                    Line = new ByRoomLine();

                    Line.sDesc = " - " + _DBInterface.Translate("date", eLang);

                    if (A.lstMealsTiming[0].iSeat > 0)
                        Line.sDesc += " " + SeatDesc(A.eExtraType, A.lstMealsTiming[iTime].iSeat, eLang);

                    Line.iQty = Convert.ToInt16(A.lstMealsTiming[iTime].iAdults + A.lstMealsTiming[iTime].iChilds);

                    Line.sDate = "  " + A.lstMealsTiming[iTime].dtDate.AddDays(A.eExtraType == eExtraType_t.Breakfast ? 1 : 0).ToString("dd/MM/yyyy");
                    lstRet.Add(Line);
                }
            }

            // Package headers are skipped. Other lines with a realization code get a row holding
            // the code and a barcode image that encodes the voucher URL with the code as its query
            // string.
            if (!string.IsNullOrEmpty(A.sRealizeCode) && !A.bIsPackageHeader)
            {
                Line = new ByRoomLine();
                if (eLang == eLang_t.Heb) // hebrew
                {
                    Line.sDesc = A.sRealizeCode;
                }
                else
                {
                    Line.sDesc = A.sRealizeCode;
                }

                // -999 in iQty is a marker value, as in the price columns above.
                Line.iQty = -999;
                Line.sDate = "";

                // If barcode creation fails, the row is still added with the code text but without
                // an image.
                try
                {
                    EzBarcode oEZBarcode = new EzBarcode();
                    string sEZSecure = "https://secure.example";
                    string sURL = sEZSecure + "/Secure/RealizeVoucher_2?" + A.sRealizeCode;
                    oEZBarcode.Generate(sURL);
                    Line.sImage = oEZBarcode.ImageAsString();
                    Line.bPic = true;
                }
                catch
                {
                }

                lstRet.Add(Line);
            }

            #endregion

            return lstRet;
        }

        /// <summary>
        /// Appends one Payment element to OrderNode for each row of ds.Tables[0], sorted by
        /// dtStart, with the due date in sdtStart and the amount in cAmount. Any exception ends the
        /// loop silently, leaving the elements already appended in place.
        /// </summary>
        private void xmlPaymentList(System.Data.DataSet ds, ref System.Xml.XmlDocument xmlDoc, ref System.Xml.XmlElement OrderNode, bool bMnthlyPay_CoordinatePayments)
        {
            try
            {
                System.Data.DataView dtblView_Payments = ds.Tables[0].DefaultView;

                dtblView_Payments.Sort = "dtStart";
                {
                    System.Xml.XmlElement mElemRef, ColsNodeRef;
                    System.Xml.XmlText mValueRef;
                    int c;

                    string sValue = "";
                    decimal cValue = 0;

                    int Index;
                    DateTime dtStart;

                    for (c = 0; c < dtblView_Payments.Count; c++)
                    {
                        ColsNodeRef = xmlDoc.CreateElement("Payment");
                        OrderNode.AppendChild(ColsNodeRef);

                        System.Data.DataRowView row = dtblView_Payments[c];
                        dtStart = Convert.ToDateTime(row["dtStart"]);
                        sValue = row["sValue"].ToString();

                        // Finds the current culture's decimal separator: 7/2 = 3.5, which formats
                        // as "3.50" or "3,50", and the character at index 1 is the separator. The
                        // stored value's "." is replaced with it so that Convert.ToDecimal parses
                        // it in the current culture.
                        var dotHebrew = Convert.ToDecimal(7) / Convert.ToDecimal(2);
                        var dotHebrewStr1 = dotHebrew.ToString("N2");
                        var dotHebrewStr2 = dotHebrewStr1.Substring(1, 1);
                        sValue = sValue.Replace(".", dotHebrewStr2);

                        // An amount that cannot be parsed is written as 0.00.
                        try
                        {
                            cValue = Convert.ToDecimal(sValue);
                        }
                        catch
                        {
                            cValue = 0;
                        }

                        // Each payment falls iPaymentIndex months after the start, so index 2 from
                        // the 15th of March gives the 15th of May.
                        Index = Convert.ToInt32(row["iPaymentIndex"]);
                        dtStart = dtStart.AddMonths(Index);

                        // With coordinated monthly payments, every payment after the first moves
                        // to the 1st of its month: the 15th of May minus 15 days plus 1 gives the
                        // 1st of May. The first payment keeps its own day.
                        if (bMnthlyPay_CoordinatePayments && Index > 0)
                        {
                            dtStart = dtStart.AddDays(-1 * dtStart.Day + 1);
                        }

                        mElemRef = xmlDoc.CreateElement("sdtStart");
                        // The date and amount are written in the current culture's short date and
                        // N2 number formats.
                        mValueRef = xmlDoc.CreateTextNode(dtStart.ToShortDateString());
                        mElemRef.AppendChild(mValueRef);
                        ColsNodeRef.AppendChild(mElemRef);

                        mElemRef = xmlDoc.CreateElement("cAmount");
                        mValueRef = xmlDoc.CreateTextNode(cValue.ToString("N2"));
                        mElemRef.AppendChild(mValueRef);
                        ColsNodeRef.AppendChild(mElemRef);
                    }
                }
            }
            catch (Exception)
            {

            }
        }
    }
}
