/*
 * Partial-class helpers for the order form that read and write reservation line values in the
 * hosted WebBrowser page by element id, using ids built from a name followed by
 * semicolon-separated row indexes. Get_A_iChangeLevel grades how far an extra line differs from
 * its previous copy and flags the new reservation in _Params as changed. SetQuickLinePrice reads a
 * quick-complex line's sub-item, quantities and dates, computes a price through CalcSIFullPrice,
 * and decides whether to overwrite the unit price field, asking the user when a hand-entered price
 * differs. GetLine_GetDt supplies the check-in and check-out date-times it uses.
 * btAddMultipleResAdds_Click fills extras rows from items picked in a CashRegister dialog.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using EZdb;
using EldeTro;
using EldeTro.ExtensionMethods;
using GarbeZa.MyClasses;
using GalvaRix;
using GarbeZa.Forms;
using GarbeZa.Properties;
using GalvaRix.RoomsBoard;
using CalvoNix;

namespace GarbeZa
{
    public partial class CfrmOrderExt
    {
        #region Methods & Functions
        #region Common
        /// <summary>
        /// Grades the difference between line A and its previous copy APrev into A.iChangeLevel and
        /// returns it: 1 for identity or remark-only changes, 2 for price, quantity, time,
        /// currency, package or coupon changes. The value starts from whatever A already holds and
        /// each check overwrites it, so later checks win. A room change followed by a price change
        /// ends at 2, while a remark change alone raises 0 to 1 and leaves 2 untouched.
        /// </summary>
        private short Get_A_iChangeLevel(CAdd A, CAdd APrev)
        {
            if (A.iResLineId != APrev.iResLineId) { A.iChangeLevel = 1; }
            if (A.iSubItemId != APrev.iSubItemId) { A.iChangeLevel = 1; }
            if (A.iRoomId != APrev.iRoomId) { A.iChangeLevel = 1; }
            if (A.cPrice.Round2() != APrev.cPrice.Round2()) { A.iChangeLevel = 2; }
            if (A.cDiscount.Round2() != APrev.cDiscount.Round2()) { A.iChangeLevel = 2; }
            if (A.iQty != APrev.iQty) { A.iChangeLevel = 2; }
            if (A.iQty_Adult != APrev.iQty_Adult) { A.iChangeLevel = 2; }
            if (A.iQty_Child != APrev.iQty_Child) { A.iChangeLevel = 2; }
            // Timed lines are compared by time and other lines by description; the field not used
            // is ignored.
            if (A.bTiming)
            {
                if (A.sdtTime != APrev.sdtTime) { A.iChangeLevel = 2; }
            }
            else
            {
                // Doubled single quotes in A's description are collapsed to one before comparing,
                // so text that differs only by that doubling counts as unchanged; the remark check
                // below does the same.
                if (A.sDesc.Replace("''", "'") != APrev.sDesc) { A.iChangeLevel = 2; }
            }
            if (A.sRemark.Replace("''", "'") != APrev.sRemark) { A.iChangeLevel = A.iChangeLevel == 0 ? (short)1 : A.iChangeLevel; }
            if (A.cUnitPrice.Round2() != APrev.cUnitPrice.Round2()) { A.iChangeLevel = 2; }
            if (A.cUnitPrice_Adult.Round2() != APrev.cUnitPrice_Adult.Round2()) { A.iChangeLevel = 2; }
            if (A.cUnitPrice_Child.Round2() != APrev.cUnitPrice_Child.Round2()) { A.iChangeLevel = 2; }
            if (A.iCurrency != APrev.iCurrency) { A.iChangeLevel = 2; }
            if (A.iPackageId != APrev.iPackageId) { A.iChangeLevel = 2; }
            if (A.bCoupon != APrev.bCoupon) { A.iChangeLevel = 2; }
            if (A.iCouponId != APrev.iCouponId) { A.iChangeLevel = 2; }
            if (A.iCouponItemId != APrev.iCouponItemId) { A.iChangeLevel = 2; }
            if (A.sCouponNo != APrev.sCouponNo) { A.iChangeLevel = 2; }

            CDateTime FrmArrivalTime = new CDateTime();
            FrmArrivalTime.SetDate(_Params.PrevRes.sDate);

            // The activity list is compared only while nothing else has changed. A line that was
            // not an activity before counts as level 1, and so does a list whose text differs or
            // whose ToString throws.
            if (A.iChangeLevel == 0 && A.bIsActivity)
            {
                if (!APrev.bIsActivity)
                {
                    A.iChangeLevel = 1;
                }
                else
                {
                    try
                    {
                        if (A.lstActivities.ToString() != APrev.lstActivities.ToString())
                        {
                            A.iChangeLevel = A.iChangeLevel == 0 ? (short)1 : A.iChangeLevel;
                        }
                    }
                    catch
                    {
                        A.iChangeLevel = A.iChangeLevel == 0 ? (short)1 : A.iChangeLevel;
                    }
                }
            }
            else
            {
                // Reached for non-activity lines or when a change was already found. A date of 1
                // Jan 2000 in A stands for no date and is replaced by the order date before
                // comparing, so an unset date matches a previous line saved with the order date.
                if ((A.dtValue == Convert.ToDateTime("01/01/2000") ? _Params.cdtOrder.dtDate : A.dtValue) != APrev.dtValue) { A.iChangeLevel = 2; }
            }

            // Any change on the line marks the new reservation itself as changed at level 1, but
            // only while it is still at 0, so a higher level already set there is kept.
            if (A.iChangeLevel > 0 && _Params.NewRes.iChangeLevel == 0) { ((BCReservation)_Params.NewRes).iChangeLevel = 1; }

            #region Code
            CMealTimingLine _line, _linePrev;
            ArrayList lstDel = new ArrayList();

            // Meal timing lines with no adults and no children are dropped from A before
            // comparing. Their indexes are collected first and removed from the highest down, so
            // earlier removals don't shift the ones still to go: for indexes 1 and 3, index 3 is
            // removed first, then 1.
            for (int i = 0; i < A.lstMealsTiming.Count; i++)
            {
                _line = (CMealTimingLine)A.lstMealsTiming[i];
                if (_line.iAdults + _line.iChilds == 0) { lstDel.Add(i); }
            }

            for (int i = lstDel.Count - 1; i >= 0; i--)
            {
                A.lstMealsTiming.RemoveAt(Convert.ToInt32(lstDel[i]));
            }

            // Meal timing is checked only while the level is below 2. A difference in count, in
            // first date, or in any line's adults, children or seat raises 0 to 1 and 1 to 2.
            // APrev's list is not filtered, so a previous copy that kept empty lines is compared
            // by its full count.
            if (A.iChangeLevel < 2)
            {
                // Change (MealTiming) Level ?
                if (A.lstMealsTiming.Count != APrev.lstMealsTiming.Count)
                {
                    A.iChangeLevel = A.iChangeLevel == 0 ? Convert.ToInt16(1) : Convert.ToInt16(2);
                }
                else
                {
                    if (A.lstMealsTiming.Count > 0)
                    {
                        // When both lists have the same length, lines are paired by position.
                        if (((CMealTimingLine)A.lstMealsTiming[0]).dtDate != ((CMealTimingLine)APrev.lstMealsTiming[0]).dtDate)
                        {
                            A.iChangeLevel = A.iChangeLevel == 0 ? Convert.ToInt16(1) : Convert.ToInt16(2);
                        }
                        else
                        {
                            // The loop stops at the first differing line.
                            for (int i = 0; i < A.lstMealsTiming.Count; i++)
                            {
                                _line = (CMealTimingLine)A.lstMealsTiming[i];
                                _linePrev = (CMealTimingLine)APrev.lstMealsTiming[i];
                                if (_line.iAdults != _linePrev.iAdults || _line.iChilds != _linePrev.iChilds || _line.iSeat != _linePrev.iSeat)
                                {
                                    A.iChangeLevel = A.iChangeLevel == 0 ? Convert.ToInt16(1) : Convert.ToInt16(2);
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            #endregion

            return A.iChangeLevel;
        }

        /// <summary>
        /// Recomputes the unit price of quick-complex line iLineIndex in room row i, with every
        /// field id built as name;i;iLineIndex. Nothing happens when no sub-item is chosen. Hourly
        /// tariffs fill both unit price and price and return. Other tariffs compare the computed
        /// total with the price already in the unit price field and write one of them back.
        /// </summary>
        public void SetQuickLinePrice(int i, int iLineIndex, WebBrowser _webBrowser1)
        {
            #region Local Members
            HtmlElement el;
            int iSItem;
            short iAdults, iChilds, iInfants, iQty;
            System.Decimal cTotalCost = 0;
            string sErrText = string.Empty;
            #endregion

            #region Calculate cUnitPrice & cPrice
            el = _webBrowser1.Document.GetElementById("ddlSubItems_QuickComplex;" + i.ToString() + ";" + iLineIndex.ToString());
            // A missing element or a non-numeric value leaves the sub-item at 0, which skips the
            // whole calculation; adults, children and infants below default to 0 the same way.
            try { iSItem = Convert.ToInt32(el.GetAttribute("value")); }
            catch { iSItem = 0; }

            if (iSItem > 0)
            {
                string sGetAttribute = _webBrowser1.Document.GetElementById("ddlSubItemQty_QuickComplex;" + i.ToString() + ";" + iLineIndex.ToString()).GetAttribute("value");
                // An empty quantity counts as 0.
                iQty = sGetAttribute.Length > 0 ? Convert.ToInt16(sGetAttribute) : Convert.ToInt16(0);

                el = _webBrowser1.Document.GetElementById("ddlAdults_QuickComplex;" + i.ToString() + ";" + iLineIndex.ToString());
                try { iAdults = Convert.ToInt16(el.GetAttribute("value")); }
                catch { iAdults = 0; }

                el = _webBrowser1.Document.GetElementById("ddlChilds_QuickComplex;" + i.ToString() + ";" + iLineIndex.ToString());
                try { iChilds = Convert.ToInt16(el.GetAttribute("value")); }
                catch { iChilds = 0; }

                el = _webBrowser1.Document.GetElementById("ddlInfants_QuickComplex;" + i.ToString() + ";" + iLineIndex.ToString());
                try { iInfants = Convert.ToInt16(el.GetAttribute("value")); }
                catch { iInfants = 0; }

                // The dates come from GetLine_GetDt, which reads the form's webBrowser1 field
                // rather than the browser passed here. Time of day is cut off by round-tripping
                // through the short date string, so nights are whole days: check-in 10 Mar 14:00
                // and check-out 12 Mar 11:00 become 10 and 12 Mar, giving 2 nights.
                DateTime dtCheckIn = GetLine_dtCheckIn(i);
                DateTime dtCheckOut = GetLine_dtCheckOut(i);

                dtCheckIn = Convert.ToDateTime(dtCheckIn.ToShortDateString());
                dtCheckOut = Convert.ToDateTime(dtCheckOut.ToShortDateString());

                // Get Total Price
                cTotalCost = CalcSIFullPrice(
                    _Params.bPriceWithNoVat,
                    _Params.Client.bNoVat,
                    iSItem,
                    _Params.iPriceLevel,
                    _Params.iCurrency,
                    _Params.eBoardBase,
                    dtCheckIn,
                    Convert.ToInt16(dtCheckOut.Subtract(dtCheckIn).Days),
                    iAdults,
                    iChilds,
                    iInfants,
                    iQty,
                    _Params.iActiveDays,
                    ref sErrText);

                if (_Params.eTariffType == eTariffType_t.PerHour)
                {
                    // When no hourly price is found, the price is rebuilt from the line's own
                    // fields: the amount in the quantity value, times the cValue of the price
                    // field, divided by the unit quantity in iValue. iValue 2, value 6 and cValue
                    // 40 give 6 × 40 / 2 = 120. Attributes that fail to parse keep their defaults
                    // of 1, 1 and 0.
                    if (cTotalCost == 0)
                    {
                        // Get Price with iUnitQty = 1 
                        int iUnitQty = 1, iTempAmount = 1;

                        try { iUnitQty = Convert.ToInt32(_webBrowser1.Document.GetElementById("ddlSubItemQty_QuickComplex;" + i.ToString() + ";" + iLineIndex.ToString()).GetAttribute("iValue")); }
                        catch { }

                        try { iTempAmount = Convert.ToInt32(_webBrowser1.Document.GetElementById("ddlSubItemQty_QuickComplex;" + i.ToString() + ";" + iLineIndex.ToString()).GetAttribute("value")); }
                        catch { }

                        try { cTotalCost = Convert.ToDecimal(_webBrowser1.Document.GetElementById("cPrice_QuickComplex;" + i.ToString() + ";" + iLineIndex.ToString()).GetAttribute("cValue")); }
                        catch { }

                        cTotalCost = (iTempAmount * cTotalCost) / iUnitQty;
                    }

                    decimal cDiscount = 0;
                    try { cDiscount = Convert.ToDecimal(_webBrowser1.Document.GetElementById("cDiscount_QuickComplex;" + i.ToString() + ";" + iLineIndex.ToString()).GetAttribute("value")); }
                    catch { cDiscount = 0; }

                    // The unit price shows the total and the price shows the total less the
                    // discount, each left blank when not positive. A total of 120 with discount 20
                    // writes 120.00 and 100.00; a discount of 130 leaves the price blank.
                    _webBrowser1.Document.GetElementById("cUnitPrice_QuickComplex;" + i.ToString() + ";" + iLineIndex.ToString())
                        .SetAttribute("value", cTotalCost > 0 ? cTotalCost.ToString("N2") : "");

                    _webBrowser1.Document.GetElementById("cPrice_QuickComplex;" + i.ToString() + ";" + iLineIndex.ToString())
                        .SetAttribute("value", cTotalCost - cDiscount > 0 ? (cTotalCost - cDiscount).ToString("N2") : "");
                    return;
                }

                // The unit price field holds either an earlier computed price or one typed by the
                // user; text that can't be read counts as 0.
                decimal cCustomPrice = 0;
                el = _webBrowser1.Document.GetElementById("cUnitPrice_QuickComplex;" + i.ToString() + ";" + iLineIndex.ToString());
                try { cCustomPrice = Convert.ToDecimal(el.GetAttribute("value")); }
                catch { }

                // When only one of the two prices is positive, that one is written back without
                // asking.
                if (cCustomPrice > 0 && cTotalCost == 0)
                {
                    el.SetAttribute("value", cCustomPrice.ToString("N2"));
                    return;
                }

                if (cCustomPrice == 0 && cTotalCost > 0)
                {
                    el.SetAttribute("value", cTotalCost.ToString("N2"));
                    return;
                }

                // Equal prices leave the field as it is. When they differ, insert mode or a
                // positive custom price go through a decision in which result 2 keeps the custom
                // price and any other result writes the computed total. Outside insert mode with
                // no positive custom price, the total is written directly.
                if (cTotalCost != cCustomPrice)
                {
                    bool bSetprice = false;

                    if (_Params.frmMode == FormMode_t.InsertMode || cCustomPrice > 0)
                    {
                        int eRes;
                        if (cCustomPrice == 0)
                        {
                            eRes = 1;
                        }
                        else
                        {
                            // A change to adults, children or infants forces the decision to No
                            // for this call, so the custom price is kept without a prompt. The
                            // stored decision is reset to None afterwards, so the next price
                            // change is decided afresh.
                            if (_Params.eLastUserChanged == eLastUserChanged_t.Adults || _Params.eLastUserChanged == eLastUserChanged_t.Childs || _Params.eLastUserChanged == eLastUserChanged_t.Infants)
                            {
                                _Params.eByPriceList = eUserDecision_t.No;
                            }

                            // None asks every time without remembering the answer. NeedAsk asks
                            // once and stores Yes when option 1 was chosen, otherwise No. Yes and
                            // No answer without a prompt.
                            switch (_Params.eByPriceList)
                            {
                                case eUserDecision_t.None:
                                    eRes = CMsg.ShowOptions(_FrmParent, _Token, _mdb.Msg(131, _Token.eLang), _mdb.Msg(132, _Token.eLang));

                                    break;
                                case eUserDecision_t.NeedAsk:
                                    eRes = CMsg.ShowOptions(_FrmParent, _Token, _mdb.Msg(131, _Token.eLang), _mdb.Msg(132, _Token.eLang));

                                    _Params.eByPriceList = eRes == 1 ? eUserDecision_t.Yes : eUserDecision_t.No;
                                    break;
                                case eUserDecision_t.No:
                                    eRes = 2;
                                    break;
                                case eUserDecision_t.Yes:
                                    eRes = 1;
                                    break;
                                default:
                                    eRes = 1;
                                    break;
                            }

                            if (_Params.eLastUserChanged == eLastUserChanged_t.Adults || _Params.eLastUserChanged == eLastUserChanged_t.Childs || _Params.eLastUserChanged == eLastUserChanged_t.Infants)
                            {
                                _Params.eByPriceList = eUserDecision_t.None;
                            }
                        }
                        bSetprice = eRes != 2 ? true : false;
                    }
                    else
                    {
                        bSetprice = true;
                    }

                    if (bSetprice)
                    {
                        el.SetAttribute("value", cTotalCost.ToString("N2"));
                        return;
                    }
                    else
                    {
                        el.SetAttribute("value", cCustomPrice.ToString("N2"));
                    }
                }
            }

            #endregion
        }

        public void AddNew_QuickComplex_Range(int iIndex, WebBrowser _webBrowser1)
        {
            HtmlElement el;
            if (iIndex == 0)
            {
                el = _webBrowser1.Document.GetElementById(iIndex.ToString());
            }
        }

        /// <summary>
        /// Passes its argument on to GetLine_GetDt as the row index.
        /// </summary>
        public DateTime GetLine_dtCheckIn(int iResLineId)
        {
            return GetLine_GetDt(true, iResLineId);
        }

        public DateTime GetLine_dtCheckOut(int iResLineId)
        {
            return GetLine_GetDt(false, iResLineId);
        }

        /// <summary>
        /// Builds the check-in or check-out date-time of row iIndex from a date field and a time
        /// field in webBrowser1. It falls back to page-level fields for both, and to the default
        /// check-in or check-out time in _Params when no time can be read.
        /// </summary>
        public DateTime GetLine_GetDt(bool bCheckIn, int iIndex)
        {
            DateTime dtGet;
            HtmlElement el;
            string sIdPrefix;

            if (bCheckIn)
            {
                // Checking (dtCheckIn)
                sIdPrefix = "tbsdtStart";

            }
            else
            {
                // Checking (dtCheckOut)
                sIdPrefix = "tbsdtEnd";
            }

            // In quick-complex mode the row date id becomes, for example,
            // tbsdtStart_QuickComplex;3; otherwise it is tbsdtStart;3.
            if (_Params.frmResMode == FormResMode_t.QuickComplex)
            {
                sIdPrefix += "_QuickComplex";
            }

            el = webBrowser1.Document.GetElementById(sIdPrefix + ";" + iIndex.ToString());
            if (el == null)
            {
                el = webBrowser1.Document.GetElementById(bCheckIn ? "tbsDate" : "tbdtEnd");
            }

            // An unreadable date, including one from a missing element, becomes 2001-01-01. That
            // value triggers a second read from the page-level tbsDate or tbdtEnd field; if that
            // read also fails, the date stays 2001-01-01.
            try { dtGet = Convert.ToDateTime(el.GetAttribute("value")); }
            catch
            {
                dtGet = Convert.ToDateTime("2001-01-01");
            }

            if (dtGet == Convert.ToDateTime("2001-01-01"))
            {
                el = webBrowser1.Document.GetElementById(bCheckIn ? "tbsDate" : "tbdtEnd");
                try { dtGet = Convert.ToDateTime(el.GetAttribute("value")); }
                catch { dtGet = Convert.ToDateTime("2001-01-01"); }
            }

            if (bCheckIn)
            {
                // Checking (dtCheckIn)
                sIdPrefix = "tbsCheckInTime";
            }
            else
            {
                // Checking (dtCheckOut)
                sIdPrefix = "tbsCheckOutTime";
            }

            // In quick-complex mode the page-level time field is used when the row's dates table
            // is missing or its style contains "none".
            if (_Params.frmResMode == FormResMode_t.QuickComplex)
            {
                el = webBrowser1.Document.GetElementById("tblResLineDates_QuickComplex;" + iIndex.ToString());
                if (el == null || el.Style.IndexOf("none") > -1)
                {
                    el = webBrowser1.Document.GetElementById(sIdPrefix);
                }
            }
            else
            {
                // Outside quick-complex mode the suffix never applies, so the id is just the time
                // prefix and the row index, as in tbsCheckInTime;3.
                el = webBrowser1.Document.GetElementById(sIdPrefix + (_Params.frmResMode == FormResMode_t.QuickComplex ? "_QuickComplex" : "") + ";" + iIndex.ToString());
            }

            if (el == null) { el = webBrowser1.Document.GetElementById(sIdPrefix); }

            string sValue = el.GetAttribute("value");

            try
            {
                // The date part is joined with the time text, and an empty or unparsable time uses
                // the default. For example, 10 Mar with an empty check-in field becomes 10 Mar at
                // _Params.sDefault_CheckInTime.
                dtGet = Convert.ToDateTime(dtGet.ToShortDateString() + " " + (sValue.Length == 0 ? (bCheckIn ? _Params.sDefault_CheckInTime : _Params.sDefault_CheckOutTime) : sValue));
            }
            catch
            {
                dtGet = Convert.ToDateTime(dtGet.ToShortDateString() + " " + (bCheckIn ? _Params.sDefault_CheckInTime : _Params.sDefault_CheckOutTime));
            }

            return dtGet;
        }
        #endregion

        #region MealsPlan
        /// <summary>
        /// Stores the browser, row index and id in form fields before running MealsPlan, and passes
        /// this form as its User, so those values already hold this click's data when Click runs.
        /// </summary>
        public void btMealsPlan_Click(string sId, int iIndex, WebBrowser webBrowser1)
        {
            btMealsPlan_webBrowser = webBrowser1;
            btMealsPlan_iIndex = iIndex;
            btMealsPlan_sId = sId;

            var m = new MealsPlan
            {
                Data = new CDBInterface(_mdb, _Service, _Token.Cache),
                User = this
            };
            m.Click();
        }
        #endregion

        #region sCashRegister_frmOrder

        /// <summary>
        /// Opens a CashRegister dialog for adding extras to the reservation's item. When it is
        /// confirmed with OK, each active chosen item is written into consecutive extras rows of
        /// room iRoomIndex, or of the order itself when iRoomIndex is -1. Row ids look like
        /// ddlsAdds;1;2 for room 1, row 2, and ddlsAdds;2 when there is no room.
        /// </summary>
        public void btAddMultipleResAdds_Click(int iRoomIndex, frmOrder _frmOrder, Forms.Extras_FastInsert _frmExtras_FastInsert, bool bClient_VatFree, short iPersons, short iNights, DateTime dtExtra)
        {
            HtmlElement el;

            var cashRegister = new Forms.CashRegister(_Token, _Params.ResItem.iItemId, _mdb, eCashRegisterForm_t.AddNewExtrasToExistingReservation, iPersons, iNights, dtExtra);
            {
                cashRegister.bAddNewExtrasToExistingReservation_PriceWithNoVat = _Params.bPriceWithNoVat;

                // The client's no-VAT flag is passed only for a client with a positive id. The
                // rate configuration, when present, supplies the extras price level and discount.
                if (_Params.Client != null && _Params.Client.iClientId > 0)
                {
                    cashRegister.bAddNewExtrasToExistingReservation_ClientNoVat = _Params.Client.bNoVat;
                }

                if (_Params.cRateConfig != null)
                {
                    cashRegister.iPriceLevel = _Params.cRateConfig.iPriceLevel_Extras.To_Int16();
                    cashRegister.iDiscount = _Params.cRateConfig.cDiff_Extras.To_Int16();
                }
            }
            cashRegister.ShowDialog(_FrmParent);

            if (cashRegister.DialogResult == DialogResult.OK)
            {
                System.Collections.Generic.List<CCashRegItem> ExtrasList = cashRegister.RetVal_ItemsList;

                int iIndex = 0;

                // Probes row ids from 0 upward until one is missing, then steps back one, so
                // filling starts at the last existing row. With rows 0 to 2 present, the probe
                // stops at 3 and iIndex becomes 2.
                el = webBrowser1.Document.GetElementById("ddlsAdds;" + (iRoomIndex > -1 ? iRoomIndex.ToString() + ";" : "") + iIndex.ToString());
                while (el != null) { el = webBrowser1.Document.GetElementById("ddlsAdds;" + (iRoomIndex > -1 ? iRoomIndex.ToString() + ";" : "") + (++iIndex).ToString()); }

                iIndex--;

                CGui_Extra objExtra = null;

                for (int iLstIndex = 0; iLstIndex < ExtrasList.Count; iLstIndex++)
                {
                    var item = ExtrasList[iLstIndex];
                    // With an order form, the values go into its GUI extra at iIndex, taken from
                    // the order's list or the room's. Without one, objExtra stays null and the
                    // page fields are set directly.
                    if (_frmOrder != null)
                    {
                        if (iRoomIndex == -1) { objExtra = _frmOrder.FrmGui.Extras[iIndex]; }
                        else { objExtra = _frmOrder.FrmGui.Rooms[iRoomIndex].Extras[iIndex]; }
                    }

                    // Inactive items are skipped and use no row; iIndex advances only after an
                    // active item has been written.
                    if (item.bActive)
                    {
                        if (objExtra != null)
                        {
                            objExtra.iExtraId = item.iExtraId;
                        }
                        else
                        {
                            el = webBrowser1.Document.GetElementById("ddlsAdds;" + (iRoomIndex > -1 ? iRoomIndex.ToString() + ";" : "") + iIndex.ToString());
                            el.SetAttribute("value", item.iExtraId.ToString());
                        }

                        el = webBrowser1.Document.GetElementById("ddlsAdds;" + (iRoomIndex > -1 ? iRoomIndex.ToString() + ";" : "") + iIndex.ToString()); ;

                        // The change handler of the order form or the fast-insert form runs after
                        // the extra id is set and before price, currency, quantity and price
                        // category are written.
                        if (_frmOrder != null) { _frmOrder.ddl_Change(el.Id); }
                        else { _frmExtras_FastInsert.ddl_Change(el.Id); }

                        var cPrice = item.cUnitPrice;
                        var objClExtra = _Token.CashRipo[_Params.ResItem.iItemId].ExtrasList.GetExtraBy_iExtraId(item.iExtraId);

                        // The discount amount is the quantity times the percentage of the unit
                        // price, so 3 units at 50.00 with 10% give 15.00. It is set only on the
                        // GUI extra.
                        if (objExtra != null) { objExtra.cPriceDiscount = item.iQty * (cPrice * item.cDiscountPercent / 100); }

                        if (objExtra != null) { objExtra.cUnitPrice = cPrice; }
                        else
                        {
                            el = webBrowser1.Document.GetElementById("tbcAddsUnitPrice;" + (iRoomIndex > -1 ? iRoomIndex.ToString() + ";" : "") + iIndex.ToString());
                            el.SetAttribute("value", cPrice.ToString("N2"));
                        }

                        // The currency is always the token's country currency.
                        if (objExtra != null) { objExtra.iCurrency = _Token.iCountryCurrency; }
                        else
                        {
                            el = webBrowser1.Document.GetElementById("ddliAddsCurrency;" + (iRoomIndex > -1 ? iRoomIndex.ToString() + ";" : "") + iIndex.ToString());
                            el.SetAttribute("value", _Token.iCountryCurrency.ToString());
                        }

                        if (objExtra != null) { objExtra.iQty = item.iQty; }
                        else
                        {
                            el = webBrowser1.Document.GetElementById("tbiAddsQty;" + (iRoomIndex > -1 ? iRoomIndex.ToString() + ";" : "") + iIndex.ToString());
                            el.SetAttribute("value", item.iQty.ToString());
                        }

                        if (objExtra != null) { objExtra.iPriceCategory = item.iPriceLevel; }
                        else
                        {
                            el = webBrowser1.Document.GetElementById("ddlsAdds;" + (iRoomIndex > -1 ? iRoomIndex.ToString() + ";" : "") + iIndex.ToString());
                            el.SetAttribute("iPriceCategory", item.iPriceLevel.ToString());
                        }

                        // The quantity field's blur handler runs last, with an empty value, for
                        // the row just filled.
                        el = webBrowser1.Document.GetElementById("tbiAddsQty;" + (iRoomIndex > -1 ? iRoomIndex.ToString() + ";" : "") + iIndex.ToString());

                        if (_frmOrder != null) { _frmOrder.OnBlur(el.Id, ""); }
                        else { _frmExtras_FastInsert.OnBlur(el.Id, ""); }
                        iIndex++;
                    }
                }
            }
        }

        #endregion

        #endregion
    }
}
