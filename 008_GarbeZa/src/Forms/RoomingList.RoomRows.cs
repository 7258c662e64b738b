using System;
using System.Collections;
using static System.Convert;
using System.ComponentModel;
using System.Windows.Forms;
using EldeTro;
using CalvoNix;
using EZdb;
using GalvaRix;


namespace GarbeZa.Forms
{
    public partial class RoomingList : Form
    {
        /// <summary>
        /// Prices the row at iBulk and iLineIndex and writes the result into its page inputs.
        /// iDialogResult is passed by ref: -1 means no answer yet, and once the Reg tariff asks,
        /// the answer (1 for yes) is stored there and reused by later calls that share the same
        /// variable. bDoNotAsk is only read in the Reg tariff, where it accepts the new rate
        /// without asking.
        /// </summary>
        private void ResCalcLinePrice(int iBulk, int iLineIndex, bool bDoNotAsk, ref int iDialogResult)
        {
            int iSubItemId;
            // A missing element or a value that is not a whole number gives 0, which sends the row
            // to the clearing branch at the end.
            try { iSubItemId = System.Convert.ToInt32(webBrowser1.Document.GetElementById("ddlSubItemId;" + iBulk.ToString() + ";" + iLineIndex.ToString()).GetAttribute("value")); }
            catch { iSubItemId = 0; }
            int iSubItemId_Prev;
            // The PrevValue attribute is read as the row's earlier sub-item. It is used only in
            // the Reg tariff, to price the old selections for comparison, and is 0 when absent or
            // unreadable.
            try { iSubItemId_Prev = System.Convert.ToInt32(webBrowser1.Document.GetElementById("ddlSubItemId;" + iBulk.ToString() + ";" + iLineIndex.ToString()).GetAttribute("PrevValue")); }
            catch { iSubItemId_Prev = 0; }


            // Without a chosen sub-item the row has nothing to price, and the else branch empties
            // its price inputs when prices are shown.
            if (iSubItemId > 0)
            {
                // Both dates come from the bulk header rather than the row, so every line in one
                // bulk is priced over the same stay.
                DateTime dtStart = System.Convert.ToDateTime(webBrowser1.Document.GetElementById("BulkHeader;" + iBulk.ToString()).GetAttribute("dtStart"));
                DateTime dtEnd = System.Convert.ToDateTime(webBrowser1.Document.GetElementById("BulkHeader;" + iBulk.ToString()).GetAttribute("dtCheckOut"));

                // The attribute text is compared with true.ToString(), that is "True", so any
                // other text, including a missing attribute, counts as not staff.
                bool bStaff = webBrowser1.Document.GetElementById("bStaff;" + iBulk.ToString() + ";" + iLineIndex.ToString()).GetAttribute("checked") == true.ToString();

                // Each occupancy count stays 0 when its input is empty or is not a whole number
                // that fits in a short; the previous counts fall back to 0 the same way.
                short iAdults = 0;
                try { iAdults = System.Convert.ToInt16(webBrowser1.Document.GetElementById("ddlAdults;" + iBulk.ToString() + ";" + iLineIndex.ToString()).GetAttribute("value")); } catch { }
                short iAdults_Prev;
                try { iAdults_Prev = System.Convert.ToInt16(webBrowser1.Document.GetElementById("ddlAdults;" + iBulk.ToString() + ";" + iLineIndex.ToString()).GetAttribute("PrevValue")); }
                catch { iAdults_Prev = 0; }
                short iChilds = 0;
                try { iChilds = System.Convert.ToInt16(webBrowser1.Document.GetElementById("ddlChilds;" + iBulk.ToString() + ";" + iLineIndex.ToString()).GetAttribute("value")); } catch { }
                short iChilds_Prev;
                try { iChilds_Prev = System.Convert.ToInt16(webBrowser1.Document.GetElementById("ddlChilds;" + iBulk.ToString() + ";" + iLineIndex.ToString()).GetAttribute("PrevValue")); }
                catch { iChilds_Prev = 0; }
                short iInfants = 0;
                try { iInfants = System.Convert.ToInt16(webBrowser1.Document.GetElementById("ddlInfants;" + iBulk.ToString() + ";" + iLineIndex.ToString()).GetAttribute("value")); } catch { }
                short iInfants_Prev;
                try { iInfants_Prev = System.Convert.ToInt16(webBrowser1.Document.GetElementById("ddlInfants;" + iBulk.ToString() + ";" + iLineIndex.ToString()).GetAttribute("PrevValue")); }
                catch { iInfants_Prev = 0; }

                eBoardBase_t eBoardBase = _RoomingList.eBoardBase;
                // A board that can't be read falls back to the list default. When the current
                // board reads but its PrevValue does not (a new row), only the previous board
                // stays at the default.
                eBoardBase_t eBoardBase_Prev = _RoomingList.eBoardBase;
                try
                {
                    eBoardBase = (eBoardBase_t)System.Convert.ToInt32(webBrowser1.Document.GetElementById("ddliBoardBase;" + iBulk.ToString() + ";" + iLineIndex.ToString()).GetAttribute("value"));
                    eBoardBase_Prev = (eBoardBase_t)System.Convert.ToInt32(webBrowser1.Document.GetElementById("ddliBoardBase;" + iBulk.ToString() + ";" + iLineIndex.ToString()).GetAttribute("PrevValue"));
                }
                catch { }
                {
                    // With prices hidden, nothing more is read or written for a row that has a
                    // sub-item.
                    if (_bShowPrices)
                    {
                        HtmlElement eDiscount = webBrowser1.Document.GetElementById("tbcDiscount;" + iBulk.ToString() + ";" + iLineIndex.ToString());
                        decimal cDiscount = 0;
                        // An empty discount input counts as 0, and a non-numeric one also leaves
                        // 0.
                        if (eDiscount.GetAttribute("value").Length > 0)
                        {
                            try { cDiscount = System.Convert.ToDecimal(eDiscount.GetAttribute("value")); }
                            catch { ; }
                        }
                        HtmlElement eUnitPrice = webBrowser1.Document.GetElementById("tbcUnitPrice;" + iBulk.ToString() + ";" + iLineIndex.ToString());
                        decimal cUnitPrice_Prev;
                        // This is the unit price the page held before the edit. The Reg tariff
                        // compares it with the rate for the old selections; when they are equal,
                        // the new rate is applied without asking.
                        try { cUnitPrice_Prev = System.Convert.ToDecimal(eUnitPrice.GetAttribute("PrevValue")); } catch { cUnitPrice_Prev = 0; }

                        bool bYes = false;
                        ArrayList lstErrorMessages = null;
                        decimal cNewUnitPrice = 0;
                        decimal cOldUnitPrice = 0;
                        // The item is fetched once here and shared by both Reg rate calls below.
                        CItem oItem = _Token.GetItem(_iItemId);
                        eOthHu_t eBrkType = eOthHu_t.None;
                        // Nights are whole days between the bulk's start and check-out, so a
                        // 3rd-to-6th stay gives 3. The same dates give 0 and every Daily
                        // total becomes 0.
                        short iNights = ToInt16((dtEnd - dtStart).Days);
                        string sNightPrice;
                        try
                        {
                            // btNightPrice holds the row's serialized per-night list. A missing
                            // element or attribute is treated like an empty list, and pricing then
                            // goes through the tariff switch.
                            sNightPrice = webBrowser1.Document.GetElementById("btNightPrice;" + iBulk.ToString() + ";" + iLineIndex.ToString()).GetAttribute("value");
                            if (sNightPrice == null)
                            { sNightPrice = ""; }
                        }
                        catch
                        {
                            sNightPrice = "";
                        }
                        // Once per-night prices exist they take over. The tariff type is not
                        // consulted, and the method returns at the end of this block.
                        if (sNightPrice.Length > 0)
                        {
                            // FromString parses the page text into lst, and ToString below writes
                            // the updated list back in the same form.
                            CResNightPriceList oPriceList = new CResNightPriceList(new CDBInterface(_mdb));
                            oPriceList.FromString(sNightPrice);

                            cNewUnitPrice = 0;
                            for (int i = 0; i < oPriceList.lst.Count; i++)
                            {
                                CResNightPrice oNight = oPriceList.lst[i];
                                ArrayList _lstDetails = new ArrayList();
                                string sProduct = "";
                                // Each night is priced alone, one night at a time, on the night's
                                // own board and occupancy. The date is counted from this bulk's
                                // dtStart by position in the list.
                                decimal Price_OneRoom = new CRoomRateFactory(_DBInterface).GetPrice_OneRoom(_Token.GetItem(_iItemId), _RoomingList.bPriceWithNoVat, _RoomingList.bClientNoVat, _RoomingList.eTariffType, eOthHu_t.None, iSubItemId, _RoomingList.iPriceLevel, _RoomingList.iCurrency, oNight.eBoardBase, dtStart.AddDays(i), Convert.ToInt16(1), oNight.iAdults, oNight.iChilds, oNight.iInfants, 0, ref _lstDetails, oPriceList.lst.Count == 1, ref sProduct);
                                // A zero rate keeps the night's stored price, so a night with no
                                // rate still adds its earlier amount. For example, stored 80 and
                                // 90 with rates 0 and 95 give 80 + 95 = 175 as the new unit price.
                                if (Price_OneRoom == 0)
                                {
                                    Price_OneRoom = oNight.cPrice;
                                }
                                oNight.cPrice = Price_OneRoom;
                                cNewUnitPrice += Price_OneRoom;

                                // The night is copied out, changed and stored back in its slot, so
                                // the list holds the new price whether CResNightPrice is a class
                                // or a struct.
                                oPriceList.lst[i] = oNight;
                            }
                            HtmlElement eNightPrice;
                            eNightPrice = webBrowser1.Document.GetElementById("btNightPrice;" + iBulk.ToString() + ";" + iLineIndex.ToString());
                            eNightPrice.SetAttribute("value", oPriceList.ToString());
                            HtmlElement eNewUnitPrice;
                            eNewUnitPrice = webBrowser1.Document.GetElementById("tbcUnitPrice;" + iBulk.ToString() + ";" + iLineIndex.ToString());
                            // N2 writes two decimals with the current culture's separators, and
                            // the rest of this code reads the value back with Convert.ToDecimal.
                            eNewUnitPrice.SetAttribute("value", cNewUnitPrice.ToString("N2"));


                            // A staff row replaces any typed discount with the staff percentage of
                            // the new unit price. With _cStaffDiscountPercent at 10, a 175 unit
                            // price gives 17.50, and the total becomes 157.50.
                            if (bStaff == true)
                            {
                                cDiscount = cNewUnitPrice * _cStaffDiscountPercent / 100;
                                HtmlElement eDisPrice;
                                eDisPrice = webBrowser1.Document.GetElementById("tbcDiscount;" + iBulk.ToString() + ";" + iLineIndex.ToString());
                                eDisPrice.SetAttribute("value", cDiscount.ToString("N2"));
                            }

                            decimal dTotalPrice = cNewUnitPrice - cDiscount;

                            eNewUnitPrice = webBrowser1.Document.GetElementById("tbcPrice;" + iBulk.ToString() + ";" + iLineIndex.ToString());

                            // A total of zero or less is not written, so tbcPrice keeps its
                            // earlier text when the discount reaches the unit price.
                            if (dTotalPrice > 0)
                            {
                                eNewUnitPrice.SetAttribute("value", dTotalPrice.ToString("N2"));
                            }
                            return;
                        }

                        // Only Reg, Daily and PersonPerNight are handled here; any other tariff
                        // type leaves every price input as it is.
                        switch (_RoomingList.eTariffType)
                        {
                            case eTariffType_t.Reg:
                                {
                                    lstErrorMessages = new ArrayList();
                                    string sProduct = "";
                                    CRoomRateFactory oRateFactory = new CRoomRateFactory(_DBInterface);
                                    // The old rate uses the previous sub-item, board and
                                    // occupancy, and the new rate uses the current ones. Both
                                    // share the item, start date, nights, active days and list
                                    // settings, and both append to the same error list.
                                    cOldUnitPrice = oRateFactory.GetPrice_OneRoom(oItem, _RoomingList.bPriceWithNoVat, _RoomingList.bClientNoVat, _RoomingList.eTariffType, eBrkType, iSubItemId_Prev, _RoomingList.iPriceLevel, _RoomingList.iCurrency, eBoardBase_Prev, dtStart, iNights, iAdults_Prev, iChilds_Prev, iInfants_Prev, _iActiveDays, ref lstErrorMessages, ref sProduct);
                                    cNewUnitPrice = oRateFactory.GetPrice_OneRoom(oItem, _RoomingList.bPriceWithNoVat, _RoomingList.bClientNoVat, _RoomingList.eTariffType, eBrkType, iSubItemId, _RoomingList.iPriceLevel, _RoomingList.iCurrency, eBoardBase, dtStart, iNights, iAdults, iChilds, iInfants, _iActiveDays, ref lstErrorMessages, ref sProduct);

                                    // The new rate is taken without asking when the screen's
                                    // earlier unit price equals the old rate, when bDoNotAsk is
                                    // set, or when either rate is 0. For example, old rate 200
                                    // with 200 on screen and new rate 240 applies 240 silently;
                                    // had the screen shown 180, the user would be asked.
                                    if ((cUnitPrice_Prev == cOldUnitPrice) || bDoNotAsk || (cNewUnitPrice == 0) || (cOldUnitPrice == 0))
                                    {
                                        bYes = true;
                                    }
                                    else
                                    {
                                        // The question is shown only while iDialogResult is still
                                        // -1, so one answer covers every later row that shares the
                                        // same variable.
                                        if (iDialogResult == -1)
                                        {
                                            // Whatever ShowOptions returns is stored, and only 1
                                            // counts as yes.
                                            iDialogResult = CMsg.ShowOptions(this, _Token, _mdb.Msg(131, _Token.eLang), _mdb.Msg(132, _Token.eLang));
                                        }
                                        bYes = (iDialogResult == 1);
                                    }
                                    // The new rate is written only if it is accepted, positive,
                                    // and the list's iPriceLevel is above -1. Otherwise the else
                                    // branch keeps the unit price on screen and refreshes only the
                                    // total.
                                    if ((bYes) && (_RoomingList.iPriceLevel > -1) && (cNewUnitPrice > 0))
                                    {

                                        HtmlElement eNewUnitPrice;
                                        eNewUnitPrice = webBrowser1.Document.GetElementById("tbcUnitPrice;" + iBulk.ToString() + ";" + iLineIndex.ToString());
                                        eNewUnitPrice.SetAttribute("value", cNewUnitPrice.ToString("N2"));

                                        if (bStaff == true)
                                        {
                                            cDiscount = cNewUnitPrice * _cStaffDiscountPercent / 100;
                                            HtmlElement eDisPrice;
                                            eDisPrice = webBrowser1.Document.GetElementById("tbcDiscount;" + iBulk.ToString() + ";" + iLineIndex.ToString());
                                            eDisPrice.SetAttribute("value", cDiscount.ToString("N2"));
                                        }

                                        // As in the per-night branch, a total of zero or less is
                                        // not written and tbcPrice keeps its earlier text.
                                        decimal dTotalPrice = cNewUnitPrice - cDiscount;
                                        eNewUnitPrice = webBrowser1.Document.GetElementById("tbcPrice;" + iBulk.ToString() + ";" + iLineIndex.ToString());
                                        if (dTotalPrice > 0)
                                        {
                                            eNewUnitPrice.SetAttribute("value", dTotalPrice.ToString("N2"));
                                        }
                                    }
                                    else
                                    {
                                        // The screen's unit price is read again here; a
                                        // non-numeric value gives 0, and the total is then not
                                        // written unless the discount is negative.
                                        try { cNewUnitPrice = System.Convert.ToDecimal(webBrowser1.Document.GetElementById("tbcUnitPrice;" + iBulk.ToString() + ";" + iLineIndex.ToString()).GetAttribute("value")); }
                                        catch { cNewUnitPrice = 0; }

                                        // This branch uses the discount read from the page, with
                                        // no staff recalculation, so a staff row keeps its earlier
                                        // discount.
                                        decimal dTotalPrice = cNewUnitPrice - cDiscount;
                                        HtmlElement eNewUnitPrice;
                                        eNewUnitPrice = webBrowser1.Document.GetElementById("tbcPrice;" + iBulk.ToString() + ";" + iLineIndex.ToString());
                                        if (dTotalPrice > 0)
                                        {
                                            eNewUnitPrice.SetAttribute("value", dTotalPrice.ToString("N2"));
                                        }
                                    }
                                    break;
                                }
                            // Both tariff types take the unit price from the screen rather than
                            // the rate tables. Daily gives (unit - discount) * nights;
                            // PersonPerNight also multiplies by adults + children, with infants left out.
                            // For example, 50 - 5 over 3 nights with 2 adults and 1 child gives
                            // 405.00.
                            case eTariffType_t.Daily:
                            case eTariffType_t.PersonPerNight:
                                {
                                    decimal Price_OneRoom;
                                    decimal cUnitPrice;
                                    // The unit price on screen is the only rate source for these
                                    // two types; a non-numeric value gives 0.
                                    try { cUnitPrice = System.Convert.ToDecimal(webBrowser1.Document.GetElementById("tbcUnitPrice;" + iBulk.ToString() + ";" + iLineIndex.ToString()).GetAttribute("value")); }
                                    catch { cUnitPrice = 0; }

                                    // A staff row's discount is recomputed from the screen's unit
                                    // price and written back before the total is formed.
                                    if (bStaff == true)
                                    {
                                        cDiscount = cUnitPrice * _cStaffDiscountPercent / 100;
                                        HtmlElement eDisPrice;
                                        eDisPrice = webBrowser1.Document.GetElementById("tbcDiscount;" + iBulk.ToString() + ";" + iLineIndex.ToString());
                                        eDisPrice.SetAttribute("value", cDiscount.ToString("N2"));
                                    }

                                    Price_OneRoom = (cUnitPrice - cDiscount) * iNights;
                                    if (_RoomingList.eTariffType == eTariffType_t.PersonPerNight) Price_OneRoom = Price_OneRoom * (iAdults + iChilds);
                                    // Unlike the Reg and per-night paths, the total is written
                                    // even when it is zero or negative.
                                    webBrowser1.Document.GetElementById("tbcPrice;" + iBulk.ToString() + ";" + iLineIndex.ToString()).SetAttribute("value", Price_OneRoom.ToString("N2"));
                                    break;
                                }
                        }
                    }
                }

            }
            else
            {

                // Clearing sets the three price inputs to empty text, and btNightPrice is left as
                // it is.
                if (_bShowPrices)
                {
                    HtmlElement eUnitPrice = webBrowser1.Document.GetElementById("tbcUnitPrice;" + iBulk.ToString() + ";" + iLineIndex.ToString());
                    eUnitPrice.SetAttribute("value", "");
                    HtmlElement eDiscount = webBrowser1.Document.GetElementById("tbcDiscount;" + iBulk.ToString() + ";" + iLineIndex.ToString());
                    eDiscount.SetAttribute("value", "");
                    HtmlElement ePrice = webBrowser1.Document.GetElementById("tbcPrice;" + iBulk.ToString() + ";" + iLineIndex.ToString());
                    ePrice.SetAttribute("value", "");
                }
            }
        }
        /// <summary>
        /// Copies a row's typed total into its per-night list so that btNightPrice agrees with
        /// tbcPrice. Nothing changes when tbcPrice is missing or not a number, when btNightPrice is
        /// empty, or when the list's cPrice already equals the total.
        /// </summary>
        private void SetbtNightPrice(int iBulk, int iLineIndex)
        {
            HtmlElement eTotalPrice;
            eTotalPrice = webBrowser1.Document.GetElementById("tbcPrice;" + iBulk.ToString() + ";" + iLineIndex.ToString());
            // The tariff type is read from the page's ddliTariffType select, converted to a short
            // and cast, rather than taken from _RoomingList.
            eTariffType_t eTariffType = (eTariffType_t)System.Convert.ToInt16(webBrowser1.Document.GetElementById("ddliTariffType").GetAttribute("value"));
            decimal cTotalPrice = 0;
            if (eTotalPrice != null)
            {
                // An empty or non-numeric tbcPrice leaves the nights as they are.
                try { cTotalPrice = System.Convert.ToDecimal(eTotalPrice.GetAttribute("value")); }
                catch { return; }
                HtmlElement eNightPrice;
                eNightPrice = webBrowser1.Document.GetElementById("btNightPrice;" + iBulk.ToString() + ";" + iLineIndex.ToString());
                string sNightPrice;
                try
                {
                    sNightPrice = eNightPrice.GetAttribute("value");
                    if (sNightPrice == null)
                    { sNightPrice = ""; }
                }
                catch
                {
                    sNightPrice = "";
                }
                if (sNightPrice.Length > 0)
                {
                    CResNightPriceList oPriceList = new CResNightPriceList(new CDBInterface(_mdb));
                    oPriceList.FromString(sNightPrice);

                    // When the list's cPrice already equals the typed total, the list is not
                    // rewritten, so night prices set earlier survive an unchanged total.
                    if (oPriceList.cPrice != cTotalPrice)
                    {
                        for (int i = 0; i < oPriceList.lst.Count; i++)
                        {
                            CResNightPrice oNight = oPriceList.lst[i];

                            switch (eTariffType)
                            {
                                case eTariffType_t.Reg:
                                    // Reg divides the total evenly, so 300 over 3 nights
                                    // gives 100 each. A total that does not divide evenly keeps
                                    // the full decimal remainder, for example 100 over 3 gives
                                    // 33.333...
                                    oNight.cPrice = cTotalPrice / oPriceList.lst.Count;
                                    break;
                                case eTariffType_t.PersonPerNight:
                                    // PersonPerNight puts the whole total on every night. Other tariff
                                    // types leave the nights unchanged.
                                    oNight.cPrice = cTotalPrice;
                                    break;
                            }

                            // Storing the night back keeps the new price in lst whether
                            // CResNightPrice is a class or a struct.
                            oPriceList.lst[i] = oNight;
                        }
                        eNightPrice = webBrowser1.Document.GetElementById("btNightPrice;" + iBulk.ToString() + ";" + iLineIndex.ToString());
                        // The list is written back only when cPrice differed, using the same text
                        // form that FromString reads.
                        eNightPrice.SetAttribute("value", oPriceList.ToString());
                    }
                }
            }
        }
        /// <summary>
        /// Adds a row to bulk iBulk. The page script makes the row, the model gets a new
        /// CRoomingListLine, and the row's cells are filled with controls copied from the sample
        /// row. A negative iLineIndex runs only the script and adds no model line or controls.
        /// </summary>
        private void AddRow_Room(int iBulk, int iLineIndex)
        {
            string sName;
            bool bPrices = true;
            HtmlElement eCheck;
            eCheck = webBrowser1.Document.GetElementById("rdPrices_1");
            // The rdPrices_1 radio decides whether price controls are built, and the same flag is
            // passed to the script as "1" or "0".
            bPrices = (eCheck.GetAttribute("checked") == true.ToString());
            // The td cells looked up below by "td" plus name and indexes are fetched right after
            // this call, so they must be on the page by then.
            webBrowser1.Document.InvokeScript("AddRow_Room", new String[] { iBulk.ToString(), iLineIndex.ToString(), bPrices ? "1" : "0" });

            if (iLineIndex >= 0)
            {
                CRoomingListLine oNewLine;
                CRoomingList_BulkLine oBulk;

                short iLastResLineId = 0;
                for (int iBulk_Loop = 0; iBulk_Loop < _RoomingList.lstBulks.Count; iBulk_Loop++)
                {
                    oBulk = _RoomingList.lstBulks[iBulk_Loop];
                    for (int iLine_Loop = 0; iLine_Loop < oBulk.lstLines.Count; iLine_Loop++)
                    {
                        oNewLine = oBulk.lstLines[iLine_Loop];
                        if (oNewLine.iResLineId > iLastResLineId)
                        {
                            iLastResLineId = oNewLine.iResLineId;
                        }
                    }
                }

                // The new line takes the list's item and the bulk's dates. It is appended at the
                // end of lstLines, while iLineIndex is used only in element ids and the label.
                oBulk = _RoomingList.lstBulks[iBulk];
                oNewLine = new CRoomingListLine();
                oNewLine.iItemId = _RoomingList.iItemId;
                oNewLine.dtStart = oBulk.dtStart;
                oNewLine.dtEnd = oBulk.dtEnd;
                // The increment is on a short, so in an unchecked context a highest id of 32767
                // would wrap to -32768.
                oNewLine.iResLineId = ++iLastResLineId;
                oNewLine.iReservationsLineId = -99;

                oBulk.lstLines.Add(oNewLine);

                sName = "lbl";
                var eRow = webBrowser1.Document.GetElementById("td" + sName + ";" + iBulk.ToString() + ";" + iLineIndex.ToString());
                HtmlElement eNew = webBrowser1.Document.CreateElement("SPAN");
                eNew.SetAttribute("id", sName + ";" + iBulk.ToString() + ";" + iLineIndex.ToString());
                HtmlElement eSample = webBrowser1.Document.GetElementById(sName + ";0;0");
                eNew.SetAttribute("classname", eSample.GetAttribute("classname"));
                eNew.Style = eSample.Style;
                eNew.SetAttribute("style", eSample.GetAttribute("style"));
                eNew.SetAttribute("size", eSample.GetAttribute("size"));
                eRow.AppendChild(eNew);
                // The label shows a 1-based number, so line index 2 is shown as "3.".
                eNew.InnerHtml = (iLineIndex + 1).ToString() + ".";

                sName = "ddlSubItemId";
                eRow = webBrowser1.Document.GetElementById("td" + sName + ";" + iBulk.ToString() + ";" + iLineIndex.ToString());
                eNew = webBrowser1.Document.CreateElement("SELECT");
                eNew.SetAttribute("id", sName + ";" + iBulk.ToString() + ";" + iLineIndex.ToString());
                eSample = webBrowser1.Document.GetElementById(sName + ";0;0");
                eNew.Style = eSample.Style;
                // The selects are created empty. They are tagged with the name NeedFill and wired
                // to eNew_ddlClick, which shared handlers can use to tell them apart.
                eNew.Click += new HtmlElementEventHandler(eNew_ddlClick);
                eRow.AppendChild(eNew);
                eNew.SetAttribute("name", "NeedFill");

                sName = "ddlRoomId";
                eRow = webBrowser1.Document.GetElementById("td" + sName + ";" + iBulk.ToString() + ";" + iLineIndex.ToString());
                eNew = webBrowser1.Document.CreateElement("SELECT");
                eNew.SetAttribute("id", sName + ";" + iBulk.ToString() + ";" + iLineIndex.ToString());
                eSample = webBrowser1.Document.GetElementById(sName + ";0;0");
                eNew.Style = eSample.Style;
                eNew.Click += new HtmlElementEventHandler(eNew_ddlClick);
                eRow.AppendChild(eNew);
                eNew.SetAttribute("name", "NeedFill");

                sName = "bBlock";
                eRow = webBrowser1.Document.GetElementById("td" + sName + ";" + iBulk.ToString() + ";" + iLineIndex.ToString());
                eNew = webBrowser1.Document.CreateElement("INPUT");
                eNew.SetAttribute("type", "checkbox");
                eNew.SetAttribute("id", sName + ";" + iBulk.ToString() + ";" + iLineIndex.ToString());
                eSample = webBrowser1.Document.GetElementById(sName + ";0;0");
                eNew.Style = eSample.Style;

                // All checkboxes and remark images in the row share eNew_Click, which tells them
                // apart by the element it is given.
                eNew.Click += new HtmlElementEventHandler(eNew_Click);
                eRow.AppendChild(eNew);

                sName = "tbsClientName";
                eRow = webBrowser1.Document.GetElementById("td" + sName + ";" + iBulk.ToString() + ";" + iLineIndex.ToString());
                eNew = webBrowser1.Document.CreateElement("INPUT");
                eNew.SetAttribute("type", "text");
                eNew.SetAttribute("id", sName + ";" + iBulk.ToString() + ";" + iLineIndex.ToString());
                eSample = webBrowser1.Document.GetElementById(sName + ";0;0");
                eNew.Style = eSample.Style;
                // Text inputs report LostFocus to one shared handler; the occupancy and price
                // inputs also send KeyPress.
                eNew.LostFocus += new HtmlElementEventHandler(eNew_LostFocus);
                eRow.AppendChild(eNew);

                sName = "bStaff";
                eRow = webBrowser1.Document.GetElementById("td" + sName + ";" + iBulk.ToString() + ";" + iLineIndex.ToString());
                eNew = webBrowser1.Document.CreateElement("INPUT");
                eNew.SetAttribute("type", "checkbox");
                eNew.SetAttribute("id", sName + ";" + iBulk.ToString() + ";" + iLineIndex.ToString());
                eSample = webBrowser1.Document.GetElementById(sName + ";0;0");
                eNew.Style = eSample.Style;
                eNew.Click += new HtmlElementEventHandler(eNew_Click);
                eRow.AppendChild(eNew);

                sName = "ddlAdults";
                eRow = webBrowser1.Document.GetElementById("td" + sName + ";" + iBulk.ToString() + ";" + iLineIndex.ToString());
                eNew = webBrowser1.Document.CreateElement("INPUT");
                eNew.SetAttribute("type", "text");
                eNew.SetAttribute("id", sName + ";" + iBulk.ToString() + ";" + iLineIndex.ToString());
                eSample = webBrowser1.Document.GetElementById(sName + ";0;0");
                eNew.Style = eSample.Style;
                eNew.LostFocus += new HtmlElementEventHandler(eNew_LostFocus);
                // The occupancy inputs are text boxes even though their ids start with ddl, and
                // ResCalcLinePrice reads their value the same way in either case.
                eNew.KeyPress += new HtmlElementEventHandler(eNew_KeyPress);

                eRow.AppendChild(eNew);
                sName = "ddlChilds";
                eRow = webBrowser1.Document.GetElementById("td" + sName + ";" + iBulk.ToString() + ";" + iLineIndex.ToString());
                eNew = webBrowser1.Document.CreateElement("INPUT");
                eNew.SetAttribute("type", "text");
                eNew.SetAttribute("id", sName + ";" + iBulk.ToString() + ";" + iLineIndex.ToString());
                eSample = webBrowser1.Document.GetElementById(sName + ";0;0");
                eNew.Style = eSample.Style;
                eNew.LostFocus += new HtmlElementEventHandler(eNew_LostFocus);
                eNew.KeyPress += new HtmlElementEventHandler(eNew_KeyPress);

                eRow.AppendChild(eNew);
                sName = "ddlInfants";
                eRow = webBrowser1.Document.GetElementById("td" + sName + ";" + iBulk.ToString() + ";" + iLineIndex.ToString());
                eNew = webBrowser1.Document.CreateElement("INPUT");
                eNew.SetAttribute("type", "text");
                eNew.SetAttribute("id", sName + ";" + iBulk.ToString() + ";" + iLineIndex.ToString());
                eSample = webBrowser1.Document.GetElementById(sName + ";0;0");
                eNew.Style = eSample.Style;
                eNew.LostFocus += new HtmlElementEventHandler(eNew_LostFocus);
                eNew.KeyPress += new HtmlElementEventHandler(eNew_KeyPress);

                eRow.AppendChild(eNew);

                sName = "btRemark";
                eRow = webBrowser1.Document.GetElementById("td" + sName + ";" + iBulk.ToString() + ";" + iLineIndex.ToString());
                // The remark cells are centered, and each image takes its src from the sample so
                // the new icon matches the first row.
                eRow.SetAttribute("align", "center");
                eNew = webBrowser1.Document.CreateElement("IMG");
                eNew.SetAttribute("id", sName + ";" + iBulk.ToString() + ";" + iLineIndex.ToString());
                eSample = webBrowser1.Document.GetElementById(sName + ";0;0");
                eNew.Style = eSample.Style;
                eNew.SetAttribute("src", eSample.GetAttribute("src"));
                eNew.Click += new HtmlElementEventHandler(eNew_Click);

                eRow.AppendChild(eNew);
                sName = "btOperationRemark";
                eRow = webBrowser1.Document.GetElementById("td" + sName + ";" + iBulk.ToString() + ";" + iLineIndex.ToString());
                eRow.SetAttribute("align", "center");
                eNew = webBrowser1.Document.CreateElement("IMG");
                eNew.SetAttribute("id", sName + ";" + iBulk.ToString() + ";" + iLineIndex.ToString());
                eSample = webBrowser1.Document.GetElementById(sName + ";0;0");
                eNew.Style = eSample.Style;
                eNew.SetAttribute("src", eSample.GetAttribute("src"));
                eNew.Click += new HtmlElementEventHandler(eNew_Click);
                eRow.AppendChild(eNew);

                sName = "bNoVat";
                eRow = webBrowser1.Document.GetElementById("td" + sName + ";" + iBulk.ToString() + ";" + iLineIndex.ToString());
                eNew = webBrowser1.Document.CreateElement("INPUT");
                eNew.SetAttribute("type", "checkbox");
                eNew.SetAttribute("id", sName + ";" + iBulk.ToString() + ";" + iLineIndex.ToString());
                eSample = webBrowser1.Document.GetElementById(sName + ";0;0");
                eNew.Style = eSample.Style;
                eNew.Click += new HtmlElementEventHandler(eNew_Click);
                eRow.AppendChild(eNew);

                // Board and price controls exist only when prices are shown. ResCalcLinePrice
                // falls back to defaults or zeros when the board element is missing.
                if (bPrices)
                {
                    sName = "ddliBoardBase";
                    eRow = webBrowser1.Document.GetElementById("td" + sName + ";" + iBulk.ToString() + ";" + iLineIndex.ToString());
                    eNew = webBrowser1.Document.CreateElement("SELECT");
                    eNew.SetAttribute("id", sName + ";" + iBulk.ToString() + ";" + iLineIndex.ToString());
                    eSample = webBrowser1.Document.GetElementById(sName + ";0;0");
                    eNew.Style = eSample.Style;
                    eNew.Click += new HtmlElementEventHandler(eNew_ddlClick);
                    eRow.AppendChild(eNew);
                    // Five fixed board options come first, the first with empty text and value 0.
                    // ResCalcLinePrice later casts the chosen value straight to eBoardBase_t.
                    webBrowser1.Document.InvokeScript("AddOption", new String[] { eNew.Id, "", "0" });
                    webBrowser1.Document.InvokeScript("AddOption", new String[] { eNew.Id, "RO", "1" });
                    webBrowser1.Document.InvokeScript("AddOption", new String[] { eNew.Id, "BB", "3" });
                    webBrowser1.Document.InvokeScript("AddOption", new String[] { eNew.Id, "HB", "11" });
                    webBrowser1.Document.InvokeScript("AddOption", new String[] { eNew.Id, "FB", "15" });

                    GalvaRix.CSpecialBoards oSpecialBoards = new GalvaRix.CSpecialBoards(_iItemId, _DBInterface);
                    bool bVatSign = false;
                    // Any failure while loading the item's special boards is swallowed, which
                    // leaves only the fixed options.
                    try
                    {
                        ArrayList lstBoards = oSpecialBoards.GetBoardsListForDdl(eBoardDesc_t.LongDesc, bVatSign);

                        // The select is fetched again by id so its options are added through the
                        // page script on the element now in the document.
                        eRow = webBrowser1.Document.GetElementById(eNew.Id);
                        for (int i = 0; i < lstBoards.Count; i++)
                        {
                            CListItem oListItem = (CListItem)lstBoards[i];
                            webBrowser1.Document.InvokeScript("AddOption", new String[] { eRow.Id, oListItem.sText, oListItem.sKey });
                        }
                    }
                    catch (Exception)
                    {
                        ;
                    }
                    // The unit price, discount and total inputs are what ResCalcLinePrice and
                    // SetbtNightPrice read and write for this row.
                    sName = "tbcUnitPrice";
                    eRow = webBrowser1.Document.GetElementById("td" + sName + ";" + iBulk.ToString() + ";" + iLineIndex.ToString());
                    eNew = webBrowser1.Document.CreateElement("INPUT");
                    eNew.SetAttribute("type", "text");
                    eNew.SetAttribute("id", sName + ";" + iBulk.ToString() + ";" + iLineIndex.ToString());
                    eSample = webBrowser1.Document.GetElementById(sName + ";0;0");
                    eNew.Style = eSample.Style;
                    eNew.LostFocus += new HtmlElementEventHandler(eNew_LostFocus);
                    eNew.KeyPress += new HtmlElementEventHandler(eNew_KeyPress);

                    eRow.AppendChild(eNew);

                    sName = "tbcDiscount";
                    eRow = webBrowser1.Document.GetElementById("td" + sName + ";" + iBulk.ToString() + ";" + iLineIndex.ToString());
                    eNew = webBrowser1.Document.CreateElement("INPUT");
                    eNew.SetAttribute("type", "text");
                    eNew.SetAttribute("id", sName + ";" + iBulk.ToString() + ";" + iLineIndex.ToString());
                    eSample = webBrowser1.Document.GetElementById(sName + ";0;0");
                    eNew.Style = eSample.Style;
                    eNew.LostFocus += new HtmlElementEventHandler(eNew_LostFocus);
                    eNew.KeyPress += new HtmlElementEventHandler(eNew_KeyPress);

                    eRow.AppendChild(eNew);
                    sName = "tbcPrice";
                    eRow = webBrowser1.Document.GetElementById("td" + sName + ";" + iBulk.ToString() + ";" + iLineIndex.ToString());
                    eNew = webBrowser1.Document.CreateElement("INPUT");
                    eNew.SetAttribute("type", "text");
                    eNew.SetAttribute("id", sName + ";" + iBulk.ToString() + ";" + iLineIndex.ToString());
                    eSample = webBrowser1.Document.GetElementById(sName + ";0;0");
                    eNew.Style = eSample.Style;
                    eNew.LostFocus += new HtmlElementEventHandler(eNew_LostFocus);
                    eNew.KeyPress += new HtmlElementEventHandler(eNew_KeyPress);

                    eRow.AppendChild(eNew);
                }
            }
        }

        /// <summary>
        /// The handler is empty, so e.Cancel is not changed here.
        /// </summary>
        private void contextMenuStrip1_Opening(object sender, CancelEventArgs e)
        {

        }

        /// <summary>
        /// The body is empty, and a click on the menu has no effect in this handler.
        /// </summary>
        private void contextMenuStrip1_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// The body is empty, and clicking this menu item does nothing here.
        /// </summary>
        private void toolStripMenuItem1_Click(object sender, EventArgs e)
        {

        }
    }
}
