/*
 * Handles every drop-down change on the embedded booking page in one method, which reads and
 * writes page elements by id to reprice rooms, fill extras and coupon rows, and refresh totals.
 * The id prefix before the first ';' picks a branch, and the indexes after it address the room,
 * order or row whose elements are touched. Branches share state in _Params: FalseAlarm_UserChanged
 * marks changes made by this code, eLastUserChanged and sLastValue record the clerk's change and
 * its previous value, and eByPriceList carries the keep-or-replace answer between rooms. The
 * board-basis branch re-enters the guest branch, and most branches end with OnBlur on a price
 * field so totals are recalculated after the new values are written.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using GalvaRix;
using EldeTro;
using EZdb;
using EZMisc;
using CalvoNix;
using RalteRia.Data.Types;
using DataSet = System.Data.DataSet;

namespace GarbeZa.Forms
{
    public partial class Extras_FastInsert : Form
    {
        #region Events
        /// <summary>
        /// Handles a change in a drop-down of the embedded booking page. sId is the element id,
        /// made of a control prefix and then room, row or order indexes separated by ';', for
        /// example "ddlAdults;2" or "ddlsAdds;1;3". The prefix picks the branch, and an unknown
        /// prefix does nothing. Branches call back into this method and into OnBlur, so the shared
        /// _Params flags must be restored on every path.
        /// </summary>
        public void ddl_Change(string sId)
        {
            // SQL text for the room and package-header lookups. The '@' names in it are text
            // placeholders that string Replace swaps for values before the query runs. They are
            // not database parameters.
            string sSql;
            // Element variable shared by several branches and reassigned before each use. After
            // another lookup, a value it held from an earlier step no longer applies.
            HtmlElement elem;
            // Split on ';' gives the prefix in [0] and the indexes after it. Branches that read
            // [1] or [2] throw IndexOutOfRange when the id carries fewer parts.
            string[] sSplited = sId.Split(Convert.ToChar(";"));
            // sLit is compared again inside the guest-count branch, because three prefixes share
            // that case and each sets a different change marker and reloads a different list.
            string sLit = sSplited[0];
            // Every branch addresses elements by ids built from the same indexes as sId. An id
            // with no matching element makes GetElementById return null, and the next attribute
            // call throws unless a null check is shown.
            switch (sLit)
            {
                // Board-basis drop-down. The new basis is applied by repricing room 0 through the
                // guest branch, so other rooms keep their current prices here.
                case "ddliBoardBase":
                    {
                        // FalseAlarm_UserChanged is on while this code is itself changing
                        // controls. Only a change made by the clerk records which control changed
                        // and its previous value, so a nested call cannot overwrite the clerk's
                        // change.
                        if (!_Params.FalseAlarm_UserChanged.IsOn)
                        {
                            // BoardBase also makes the guest branch skip CalcAddsQty for the room,
                            // because board basis does not change extras quantities. The nested
                            // call cannot overwrite it, since the flag is raised before that call.
                            _Params.eLastUserChanged = eLastUserChanged_t.BoardBase;
                            elem = webBrowser1.Document.GetElementById(sId);
                            // The previous value comes from the element's "LastValue" attribute,
                            // which is then moved forward to the current value. Later price-delta
                            // and confirmation logic compares against _Params.sLastValue, so this
                            // must happen before the flag is raised.
                            _Params.sLastValue = elem.GetAttribute("LastValue");
                            // For example, a LastValue of "1" and a new value of "3" leave
                            // sLastValue = "1" and LastValue = "3". The next change by the clerk
                            // is then compared against 3.
                            elem.SetAttribute("LastValue", elem.GetAttribute("value"));
                        }
                        // Raised before the nested recalculation so that the ddlAdults branch
                        // treats its own run as a follow-up and keeps eLastUserChanged =
                        // BoardBase.
                        _Params.FalseAlarm_UserChanged.IsOn = true;
                        // Looked up again instead of reusing elem, because elem is only assigned
                        // on the path where the flag was off.
                        var elemTemp = webBrowser1.Document.GetElementById(sId);
                        // The board basis must be stored before the nested call, because the price
                        // calculation reads _Params.eBoardBase.
                        _Params.eBoardBase = (EldeTro.eBoardBase_t)(Convert.ToInt32(elemTemp.GetAttribute("value")));
                        // Reuses the guests branch to reprice room 0 with the new board basis. The
                        // eLastUserChanged value of BoardBase makes that branch ask
                        // keep-or-replace from the price under the old board basis.
                        ddl_Change("ddlAdults;0");
                        // The flag is cleared unconditionally, so the check on the next line is
                        // always true and the last-changed marker is always reset when this branch
                        // ends.
                        _Params.FalseAlarm_UserChanged.IsOn = false;
                        if (!_Params.FalseAlarm_UserChanged.IsOn)
                        {
                            // Resetting to None after the nested call clears the BoardBase marker.
                            // Without it, a later guest change would be priced as a board-basis
                            // change and would skip the extras recount.
                            _Params.eLastUserChanged = eLastUserChanged_t.None;
                        }
                        break;
                    }
                // Room-type drop-down for one room. Unlike the board-basis branch, the whole
                // recalculation runs inside try, so a DOM or conversion failure is logged rather
                // than thrown, and the flags are still cleared afterwards.
                case "ddlSubItems":
                    {
                        // step records how far the recalculation got. The catch writes it to the
                        // log, so the value locates which DOM read or conversion failed.
                        int step = 0;
                        if (!_Params.FalseAlarm_UserChanged.IsOn)
                        {
                            // SI marks a room-type change made by the clerk and stays set until
                            // the end of this branch. It is not a guest, board-basis or currency
                            // marker, so code that tests those markers does not treat this change
                            // as one of them.
                            _Params.eLastUserChanged = eLastUserChanged_t.SI;
                            elem = webBrowser1.Document.GetElementById(sId);
                            _Params.sLastValue = elem.GetAttribute("LastValue");
                            elem.SetAttribute("LastValue", elem.GetAttribute("value"));
                        }
                        // Raised even when it is already on, so any handler reached from here that
                        // checks the flag treats these edits as code-driven, including the nested
                        // ddl_Click and OnBlur calls.
                        _Params.FalseAlarm_UserChanged.IsOn = true;
                        try
                        {
                            // The room index comes from the id ("ddlSubItems;<room>"). Every
                            // element read below is addressed with this suffix.
                            int iRoomIndx = Convert.ToInt32(sSplited[1]);
                            // Step 1 means the room index was parsed. A failure logged with step 0
                            // therefore comes from an id with no numeric second part, or from the
                            // flag and LastValue bookkeeping above.
                            step = 1;
                            // cPrice holds the room total and cUnitPrice the unit price as shown
                            // before the change. Both start at 0, so a missing field reads as no
                            // price, and the decision logic below relies on that.
                            decimal cPrice = 0;
                            decimal cUnitPrice = 0;
                            decimal cDiscount = 0;
                            short iAdults = 0;
                            short iChilds = 0;
                            // Snapshot of the room's current unit price, total, discount and guest
                            // counts taken before ddlSubItems_Change rebuilds the row. A missing
                            // element or an unparsable value becomes 0 and does not abort.
                            var elemTemp = webBrowser1.Document.GetElementById("cUnitPrice;" + iRoomIndx);
                            // A null element is skipped and the default of 0 stays. The snapshot
                            // reads therefore never throw into the outer catch.
                            if (elemTemp != null)
                            {
                                try
                                {
                                    // Any exception from parsing is swallowed here, so one bad
                                    // field does not stop the remaining snapshot reads.
                                    cUnitPrice = EZMisc.CMisc.ToDecimal(elemTemp.GetAttribute("value"));
                                }
                                catch { cUnitPrice = 0; }
                            }
                            // The room total before the change. It is used when the clerk keeps
                            // the price and no unit price was shown.
                            elemTemp = webBrowser1.Document.GetElementById("cPrice;" + iRoomIndx);
                            if (elemTemp != null)
                            {
                                try
                                {
                                    cPrice = EZMisc.CMisc.ToDecimal(elemTemp.GetAttribute("value"));
                                }
                                catch { cPrice = 0; }
                            }
                            // Snapshot discount. It is written back to the row unless the
                            // zero-price fallback below replaces it with the stored original.
                            elemTemp = webBrowser1.Document.GetElementById("cDiscount;" + iRoomIndx);
                            if (elemTemp != null)
                            {
                                try
                                {
                                    cDiscount = EZMisc.CMisc.ToDecimal(elemTemp.GetAttribute("value"));
                                }
                                catch { cDiscount = 0; }
                            }
                            elemTemp = webBrowser1.Document.GetElementById("ddlAdults;" + iRoomIndx);
                            if (elemTemp != null)
                            {
                                try
                                {
                                    // A non-numeric guest value becomes 0. A value outside the
                                    // short range makes Convert.ToInt16 throw an overflow, which
                                    // this catch also turns into 0.
                                    iAdults = Convert.ToInt16(elemTemp.GetAttribute("value"));
                                }
                                catch { iAdults = 0; }
                            }
                            elemTemp = webBrowser1.Document.GetElementById("ddlChilds;" + iRoomIndx);
                            if (elemTemp != null)
                            {
                                try
                                {
                                    iChilds = Convert.ToInt16(elemTemp.GetAttribute("value"));
                                }
                                catch { iChilds = 0; }
                            }
                            // Step 2 means every snapshot read finished. A failure logged with
                            // step 2 comes from inside ddlSubItems_Change.
                            step = 2;
                            // Rebuilds the row for the newly chosen room type. The values read
                            // above are the ones shown before the rebuild and are restored or
                            // compared against afterwards.
                            ddlSubItems_Change(iRoomIndx);
                            // Step 3 means the row rebuild finished.
                            step = 3;
                            // The chosen room-type id is read back from the page after the
                            // rebuild, not taken from sId. Whatever ddlSubItems_Change left
                            // selected is what gets priced.
                            int iParentItemId;
                            try
                            {
                                // A missing element or a non-numeric value means no room type is
                                // chosen. That value is 0, and the pricing block below is then
                                // skipped.
                                iParentItemId = Convert.ToInt32(webBrowser1.Document.GetElementById("ddlSubItems;" + iRoomIndx).GetAttribute("value"));
                            }
                            catch
                            {
                                iParentItemId = 0;
                            }

                            try
                            {
                                int iPreviousParentItemId = Convert.ToInt32(webBrowser1.Document.GetElementById("ddlSubItems;" + iRoomIndx).GetAttribute("PrevValue"));
                            }
                            catch { }
                            // Step 4 means the chosen room type is known.
                            step = 4;
                            // Repricing runs only for a real room type. The final OnBlur total
                            // refresh also runs only inside this block.
                            if (iParentItemId > 0)
                            {
                                // A check-in or check-out time change does not reprice the room.
                                if (_Params.eLastUserChanged != eLastUserChanged_t.checkIn_or_Out_Time)
                                {
                                    step = 5;
                                    step = 8;
                                    // A null adult list here throws on elem.Id, and the outer
                                    // catch logs it with step 8.
                                    elem = webBrowser1.Document.GetElementById("ddlAdults;" + iRoomIndx);
                                    // Puts back the adult and child counts that the rebuild may
                                    // have reset, using the values read before it.
                                    SetDdl(elem.Id, iAdults, 0);
                                    step = 9;
                                    elem = webBrowser1.Document.GetElementById("ddlChilds;" + iRoomIndx);
                                    SetDdl(elem.Id, iChilds, 0);

                                    // A dorm, or a room managed by bed, is sold per bed. The
                                    // room-name list is disabled and emptied, and guest lists are
                                    // reduced to 0–1 adults and 0 children, marked "NeedFill" so
                                    // they are filled on their next click.
                                    if (iParentItemId > 0 && ExtProcs.IsDorm_Or_MngByBed(iParentItemId))
                                    {
                                        // A dorm row must have a room-name list, because its
                                        // lookup has no null check. A missing list throws and is
                                        // logged with step 9, the last step set.
                                        var elemRoomName = webBrowser1.Document.GetElementById("ddlRoomName;" + iRoomIndx);
                                        elemRoomName.SetAttribute("disabled", "disabled");
                                        // Page script AddOption is invoked with the list id and
                                        // two strings. The same call shape fills the guest lists
                                        // on the following lines.
                                        webBrowser1.Document.InvokeScript("AddOption", new string[] { elemRoomName.Id, "", "0" });
                                        elem = webBrowser1.Document.GetElementById("ddlAdults;" + iRoomIndx);
                                        webBrowser1.Document.InvokeScript("AddOption", new string[] { elem.Id, "0", "0" });
                                        webBrowser1.Document.InvokeScript("AddOption", new string[] { elem.Id, "1", "1" });
                                        // Value 1 is set right after the "1" entry is added. With
                                        // no guests in the snapshot, one adult and no children are
                                        // the counts read back at step 10.
                                        elem.SetAttribute("value", System.Convert.ToString(1));
                                        // Here NeedFill replaces the whole name attribute. The
                                        // guest branch instead appends it to a room-type list's
                                        // name.
                                        elem.SetAttribute("name", "NeedFill");
                                        elem = webBrowser1.Document.GetElementById("ddlChilds;" + iRoomIndx);
                                        webBrowser1.Document.InvokeScript("AddOption", new string[] { elem.Id, "0", "0" });
                                        elem.SetAttribute("value", System.Convert.ToString(0));
                                        elem.SetAttribute("name", "NeedFill");
                                        // When guests were already entered, the clerk's counts are
                                        // kept. ddl_Click fills the full option list first so the
                                        // old value can be selected again. If the browser rejects
                                        // the value and leaves it empty, the count falls back to
                                        // 1.
                                        if (iAdults + iChilds > 0)
                                        {
                                            // Reached only when the snapshot held guests. For a
                                            // dorm with 2 adults and 1 child before the change,
                                            // adults are set back to 2 and children to 1, each
                                            // after its list is filled.
                                            elem = webBrowser1.Document.GetElementById("ddlAdults;" + iRoomIndx);
                                            ddl_Click(elem.Id);
                                            elem.SetAttribute("value", System.Convert.ToString(iAdults));
                                            // An empty value after the set means the list had no
                                            // entry with that value. Adults then fall back to 1,
                                            // and the children restore in the else part is
                                            // skipped, so children stay at 0.
                                            if (elem.GetAttribute("value") == "")
                                                elem.SetAttribute("value", System.Convert.ToString(1));
                                            else
                                            {
                                                // Children are restored only when the adult count
                                                // was accepted, and only when the snapshot had
                                                // children.
                                                if (iChilds > 0)
                                                {
                                                    elem = webBrowser1.Document.GetElementById("ddlChilds;" + iRoomIndx);
                                                    ddl_Click(elem.Id);
                                                    elem.SetAttribute("value", System.Convert.ToString(iChilds));
                                                    // The fallback is 1 here too, so a rejected child
                                                    // count becomes one child, not zero.
                                                    if (elem.GetAttribute("value") == "")
                                                        elem.SetAttribute("value", System.Convert.ToString(1));
                                                }
                                            }
                                        }
                                    }

                                    step = 10;
                                    // Guest counts are re-read from the page after the restore
                                    // above. Convert.ToInt16 throws on an empty value, and the
                                    // outer catch logs that case with step 10.
                                    short iInAdults =
                                        Convert.ToInt16(
                                            webBrowser1.Document.GetElementById("ddlAdults;" + iRoomIndx)
                                                .GetAttribute("value"));
                                    // Infants are not snapshotted or restored. The infant count
                                    // left by the rebuild is the one priced.
                                    short iInChilds =
                                        Convert.ToInt16(
                                            webBrowser1.Document.GetElementById("ddlChilds;" + iRoomIndx)
                                                .GetAttribute("value"));
                                    short iInInfants =
                                        Convert.ToInt16(
                                            webBrowser1.Document.GetElementById("ddlInfants;" + iRoomIndx)
                                                .GetAttribute("value"));
                                    // Step 11 means the guest counts parsed. A failure logged with
                                    // step 11 comes from the start date or the nights.
                                    step = 11;

                                    decimal cUnitPricev = 0;
                                    // Convert.ToDateTime parses with the current culture. A
                                    // start-date field in another format throws, and the outer
                                    // catch logs it with step 11.
                                    DateTime dtStartv = Convert.ToDateTime(webBrowser1.Document.GetElementById("tbsdtStart;" + iRoomIndx)
                                            .GetAttribute("value"));
                                    short iNights =
                                        Convert.ToInt16(
                                            webBrowser1.Document.GetElementById("ddlNights;" + iRoomIndx)
                                                .GetAttribute("value"));
                                    // Step 12 means the dates were read. A failure inside
                                    // CalcSIFullPrice is logged with step 12.
                                    step = 12;
                                    decimal cPricev = 0;
                                    string sdescription = string.Empty;
                                    // List price for the whole stay, from the room type, price
                                    // level, currency, board basis, start date, nights and guests.
                                    // This branch passes _iCurrency, while the guests branch
                                    // passes _Params.iCurrency.
                                    cUnitPricev = ExtProcs.CalcSIFullPrice(_bPriceWithNoVat, _bClientNoVat, iParentItemId,
                                        _Params.iPriceLevel, _iCurrency,
                                        _Params.eBoardBase, dtStartv, iNights, iInAdults, iInChilds, iInInfants,
                                        _Params.iActiveDays, ref sdescription);
                                    // Step 13 means the list price was computed. A failure reading
                                    // the coupon box or the package state is logged with step 13.
                                    step = 13;
                                    // A room paid by coupon, or a room that is part of a package,
                                    // keeps its price fields out of list-price repricing.
                                    bool bCoupon = (Convert.ToBoolean(
                                        webBrowser1.Document.GetElementById("chkCoupon;" + iRoomIndx)
                                            .GetAttribute("checked")));
                                    // Any bIsRoomPackage result above -1 counts as a package room.
                                    bool isPckgRoom = (bIsRoomPackage(iRoomIndx) > -1);
                                    step = 14;
                                    // Step 14 covers everything from here on, including the
                                    // dialogs and the writes back to the row.
                                    if (!bCoupon && !isPckgRoom)
                                    {
                                        // Starts false. When the list price is 0 or equals the
                                        // shown unit price, no question is asked and the
                                        // kept-price path below runs.
                                        bool bRateChanged = false;
                                        int UserChanged;
                                        // The clerk is asked only when the list price is positive
                                        // and differs from the price shown. In edit mode a shown
                                        // price of 0 counts as "replace" without a prompt. In
                                        // new-booking mode with no shown price, the list price is
                                        // taken directly.
                                        if (cUnitPricev > 0 && cUnitPricev != cUnitPrice)
                                        {
                                            // For example, in new-booking mode with a shown unit
                                            // price of 0 and a list price of 480, this test fails
                                            // and bRateChanged becomes true, so 480 is written
                                            // without a prompt.
                                            if (_Params.frmMode == FormMode_t.EditMode || cUnitPrice > 0)
                                            {
                                                // In edit mode with a blank shown price, 1 means
                                                // replace, the same as the ShowOptions answer that
                                                // takes the list price.
                                                if (cUnitPrice == 0) UserChanged = 1;
                                                else
                                                {
                                                    // eByPriceList stores the clerk's answer for this
                                                    // round. Unspecified asks each time. Confirm asks
                                                    // once and then turns the answer into FullyConfirm
                                                    // or FullyRefuse for later rooms. The Fully values
                                                    // answer without a dialog. ShowOptions returning 2
                                                    // means keep the current price.
                                                    switch (_Params.eByPriceList)
                                                    {
                                                        // None asks every time and does not store the
                                                        // answer, so each room in the round asks again.
                                                        case eUserDecision_t.None:
                                                            UserChanged =
                                                                CalvoNix.CMsg.ShowOptions(this, _Token, _mdb.Msg(131, _Token.eLang),
                                                                    _mdb.Msg(132, _Token.eLang));
                                                            break;
                                                        // NeedAsk asks once and stores Yes for answer 1 or
                                                        // No for any other answer. Later rooms in the same
                                                        // round then answer without a dialog.
                                                        case eUserDecision_t.NeedAsk:
                                                            UserChanged =
                                                                CalvoNix.CMsg.ShowOptions(this, _Token, _mdb.Msg(131, _Token.eLang),
                                                                    _mdb.Msg(132, _Token.eLang));
                                                            _Params.eByPriceList = (UserChanged == 1)
                                                                ? eUserDecision_t.Yes
                                                                : eUserDecision_t.No;
                                                            break;
                                                        // No answers 2, which keeps the current price.
                                                        case eUserDecision_t.No:
                                                            UserChanged = 2;
                                                            break;
                                                        case eUserDecision_t.Yes:
                                                            UserChanged = 1;
                                                            break;
                                                        // Any other decision value replaces the price, as
                                                        // Yes does.
                                                        default:
                                                            UserChanged = 1;
                                                            break;
                                                    }
                                                }
                                                // Only answer 2 keeps the price. Any other value
                                                // returned by ShowOptions replaces it.
                                                bRateChanged = !(UserChanged == 2);
                                            }
                                            else bRateChanged = true;
                                        }
                                        // On replace, the list price becomes the total before
                                        // discount. It is also written to the unit-price field
                                        // below.
                                        if (bRateChanged)
                                        {
                                            cPrice = cUnitPricev;
                                        }
                                        else
                                        {
                                            // When the price is kept and only a total exists, that
                                            // total becomes the unit price. If both are 0, the
                                            // originals stored in the "cValue" attributes are used
                                            // so the row does not end up blank.
                                            if (cUnitPrice == 0 && cPrice > 0) cUnitPrice = cPrice;
                                            // For example, a shown unit price of 0 with a total of
                                            // 450 keeps 450 as both unit price and total. A shown
                                            // unit price of 500 keeps 500, whatever the total was.
                                            cPrice = cUnitPricev = cUnitPrice;
                                            // Reached only when both snapshot fields were 0 or
                                            // missing.
                                            if (cPrice == 0)
                                            {
                                                try
                                                {
                                                    // A missing or non-numeric cValue attribute is
                                                    // swallowed, and cUnitPricev keeps the 0 from the
                                                    // line above.
                                                    cUnitPricev =
                                                        EZMisc.CMisc.ToDecimal(
                                                            webBrowser1.Document.GetElementById("cUnitPrice;" + iRoomIndx)
                                                                .GetAttribute("cValue"));
                                                }
                                                catch { }
                                                // The total follows the restored unit price. With no
                                                // stored cValue both stay 0, and the fields are
                                                // shown blank.
                                                cPrice = cUnitPricev;
                                                try
                                                {
                                                    // The stored discount replaces the snapshot discount
                                                    // only in this fallback. A failed read keeps the
                                                    // snapshot value.
                                                    cDiscount =
                                                        EZMisc.CMisc.ToDecimal(
                                                            webBrowser1.Document.GetElementById("cDiscount;" + iRoomIndx)
                                                                .GetAttribute("cValue"));
                                                }
                                                catch { }
                                            }
                                        }

                                        // Zero or negative amounts are shown as an empty field
                                        // rather than "0.00".
                                        webBrowser1.Document.GetElementById("cDiscount;" + iRoomIndx)
                                            .SetAttribute("value",
                                                (cDiscount > 0) ? cDiscount.ToString("N2") : "");
                                        // The unit price is written before the tariff switch, so
                                        // the cUnitPrice blur handler called below runs with the
                                        // new value already on the page.
                                        webBrowser1.Document.GetElementById("cUnitPrice;" + iRoomIndx)
                                            .SetAttribute("value",
                                                (cUnitPricev > 0) ? cUnitPricev.ToString("N2") : "");
                                        // For package and day-rate tariffs, the total is derived
                                        // from the unit price by the cUnitPrice blur handler.
                                        // Other tariffs write total = unit price − discount here.
                                        // For example, 500.00 − 50.00 = 450.00, and a result of 0
                                        // or less is shown blank.
                                        switch (_Params.eTariffType)
                                        {
                                            // For these three tariffs the total is left to OnBlur.
                                            // sSplited[1] is the same room index as iRoomIndx, in
                                            // text form.
                                            case eTariffType_t.PkgTariff:
                                            case eTariffType_t.DayRate_Period:
                                            case eTariffType_t.DayRate_Forever:
                                                OnBlur("cUnitPrice;" + sSplited[1], "");
                                                break;
                                            default:
                                                // The discount is taken off the total, not off the
                                                // unit price. A discount of 600 on 500 gives −100,
                                                // which is shown as a blank total.
                                                webBrowser1.Document.GetElementById("cPrice;" + iRoomIndx)
                                                    .SetAttribute("value",
                                                        (cPrice - cDiscount > 0) ? (cPrice - cDiscount).ToString("N2") : "");
                                                break;
                                        }
                                    }
                                    else
                                            if (isPckgRoom)
                                    {
                                        // A package room's price comes from the package. The
                                        // coupon is cleared and locked, and the unit price and
                                        // discount are emptied and disabled.
                                        elemTemp = webBrowser1.Document.GetElementById("chkCoupon;" + iRoomIndx);
                                        // The coupon box may be absent. The two null checks let a
                                        // package row without one continue to the price fields,
                                        // which are required.
                                        if (elemTemp != null)
                                            elemTemp.SetAttribute("checked", "");
                                        if (elemTemp != null)
                                            elemTemp.SetAttribute("disabled", "disabled");
                                        // The total field is disabled but keeps its value, while
                                        // unit price and discount are also emptied.
                                        elemTemp = webBrowser1.Document.GetElementById("cPrice;" + iRoomIndx);
                                        elemTemp.SetAttribute("disabled", "disabled");
                                        elemTemp = webBrowser1.Document.GetElementById("cUnitPrice;" + iRoomIndx);
                                        elemTemp.SetAttribute("disabled", "disabled");
                                        elemTemp.SetAttribute("value", "");
                                        elemTemp = webBrowser1.Document.GetElementById("cDiscount;" + iRoomIndx);
                                        elemTemp.SetAttribute("disabled", "disabled");
                                        elemTemp.SetAttribute("value", "");
                                    }
                                }
                                // Refreshes the order totals through the blur handler of room 0's
                                // price field.
                                OnBlur("cPrice;" + 0, "");
                            }
                        }
                        catch (Exception ex)
                        {
                            // The log text names the branch and the step. The exception is not
                            // rethrown, so the clerk sees no error and the row may be left partly
                            // updated.
                            CLogger.LogErr("ddl_Change ddlSubItems + iStep:" + step, ex);
                        }
                        // Reached after both success and a logged exception, so the flags never
                        // stay raised after an error.
                        _Params.FalseAlarm_UserChanged.IsOn = false;
                        if (!_Params.FalseAlarm_UserChanged.IsOn)
                        {
                            _Params.eLastUserChanged = eLastUserChanged_t.None;
                        }

                        break;
                    }
                // Room picker of the extras-only mode. In every other form mode this case does
                // nothing.
                case "ddlRooms":
                    {
                        // Room selection applies only in the mode where extras are added to an
                        // existing room. The selected room id finds the reservation staying in
                        // that room on _dtDate.
                        if (_frmMode == eExtrasFastInsert_frmMode.NewExtras_WithSelectRoom)
                        {
                            // Stays empty when no room or no reservation is found, which blanks
                            // the guest label below.
                            string sGuestName = "";
                            var elemTemp = webBrowser1.Document.GetElementById(sId);
                            // A room id of 0 or less means no room is chosen. The order and line
                            // fields are reset, with -1 marking no reservation line.
                            _iRoomId = Convert.ToInt16(elemTemp.GetAttribute("value"));
                            // Convert.ToInt16 on the line above throws on an empty or non-numeric
                            // value. This branch has no catch, so the exception goes to the caller
                            // of ddl_Change.
                            if (_iRoomId > 0)
                            {
                                // The query returns order id, reservation line, line id and guest
                                // name. Orders and reservations are joined on item, order and line
                                // type.
                                sSql = "SELECT O.iOrderId, R.iResLineId, R.iLineId, ";
                                // The CASE takes the reservation client's name when the second
                                // client join matched, and otherwise the order client's name.
                                sSql += " case when C2.sFullName is null then C.sFullName else C2.sFullName end as sFullName";
                                // Both client joins require the client's iItemId to equal the
                                // item's iParentItemId, so clients are looked up under the parent
                                // item.
                                sSql += " FROM Orders as O inner join Reservations as R on O.iItemId = R.iItemId and O.iOrderId = R.iOrderId and O.iLineType = R.iLineType inner join Items as I on O.iItemId = I.iItemId left join Clients as C on I.iParentItemId = C.iItemId and O.iClientId = C.iClientId left join Clients as C2 on I.iParentItemId = C2.iItemId and R.iClientId = C2.iClientId";
                                // A reservation matches when _dtDate falls between its start and
                                // end, inclusive, and line type is 0. The guest name comes from
                                // the reservation's client when there is one, and otherwise from
                                // the order's client. With several matches, only the first row is
                                // used.
                                sSql +=
                                    " WHERE R.iItemId = @iItemId and R.iLineType = 0 and R.dtStart <= '@dtDate' and '@dtDate' <= R.dtEnd and R.iRoomId = @iRoomId";
                                // Values are inserted as text. The numeric ids need no quotes, and
                                // @dtDate already sits inside quotes in the query.
                                sSql =
                                    sSql.Replace("@iItemId", _Token.iItemId.ToString());
                                // Replace substitutes every occurrence, so both date comparisons
                                // get the same value in the fixed yyyy-MM-dd pattern.
                                sSql =
                                    sSql.Replace("@dtDate", _dtDate.ToString("yyyy-MM-dd"));
                                sSql =
                                    sSql.Replace("@iRoomId", _iRoomId.ToString());
                                // No matching reservation resets the order and line fields as for
                                // no room, and blanks the guest name.
                                DataSet dsTemp = _mdb.ds(sSql);

                                if (dsTemp.Tables[0].Rows.Count > 0)
                                {
                                    // The order id is read as Int32 and the two line ids as Int16.
                                    // A DBNull in any of them throws, because Convert cannot
                                    // change DBNull into a number.
                                    _iOrderId = Convert.ToInt32(dsTemp.Tables[0].Rows[0]["iOrderId"]);
                                    _iResLineId = Convert.ToInt16(dsTemp.Tables[0].Rows[0]["iResLineId"]);
                                    _iReservationLineId =
                                        Convert.ToInt16(dsTemp.Tables[0].Rows[0]["iLineId"]);
                                    // When both client joins miss, the name is DBNull, whose
                                    // ToString is empty, so the label is blanked.
                                    sGuestName = dsTemp.Tables[0].Rows[0]["sFullName"].ToString();
                                }
                                else
                                {
                                    _iOrderId = 0;
                                    _iResLineId = -1;
                                    _iReservationLineId = 0;
                                }
                            }
                            else
                            {
                                _iOrderId = 0;
                                _iResLineId = -1;
                                _iReservationLineId = 0;
                            }
                            // The label is written on every path, so choosing a room with no stay
                            // clears the previous guest's name.
                            elemTemp = webBrowser1.Document.GetElementById("lblClientName");
                            elemTemp.SetAttribute("value", sGuestName);

                            // Starts a fresh extras row 0 for room 0. The extras list is enabled
                            // only when a room is selected.
                            RoomAdds_AddRow(0, 0);
                            // Row 0's extras list is looked up after RoomAdds_AddRow(0, 0) and
                            // must exist, because the next line has no null check.
                            elemTemp = webBrowser1.Document.GetElementById("ddlsAdds;0;0");
                            // In this file an empty disabled attribute is how a field is enabled
                            // again.
                            elemTemp.SetAttribute("disabled", _iRoomId > 0 ? "" : "disabled");
                        }
                        break;
                    }
                // Each extras row is addressed by room and row index. The id must carry both, or
                // reading sSplited[2] throws, and this branch has no catch.
                case "ddlsAdds":
                    {
                        // Fills one extras row "ddlsAdds;<room>;<row>" from the price list: unit
                        // price, quantity, child price, child quantity and total. It then sets
                        // which editors are shown or enabled for the extra's debit type.
                        int iRoomIndx = 0;
                        // iAdds holds the selected extra id. It is reused at the end to test
                        // whether the last row now has a selection.
                        int iAdds = 0;
                        int iAddsIndx;
                        short iAdults = 0;
                        short iChilds = 0;
                        short iNights = 0;
                        // cAddsSellPrice is the adult unit price and cAddsPriceForResever the row
                        // total. cAddsBuyPrice starts at 0, so debit types with no child price
                        // show an empty child field.
                        decimal cAddsSellPrice, cAddsBuyPrice, cAddsPriceForResever;
                        cAddsBuyPrice = 0;
                        GalvaRix.CExtra clCExtra = null;
                        string sTemp;
                        HtmlElement elemTemp;
                        // iDays is the main quantity written to the row: adults, nights,
                        // guest-nights, the period's days, or 1, depending on the debit type.
                        short iDays = 0;
                        // iChilds1 is the child quantity. It stays 0 for debit types with no child
                        // count, and 0 is shown as an empty field.
                        short iChilds1 = 0;
                        bool bIsAddsWasRecalced = false;
                        iRoomIndx = Convert.ToInt32(sSplited[1]);
                        iAddsIndx = Convert.ToInt32(sSplited[2]);
                        // Agents paid by fee need a sub-client name on the room. Without one, a
                        // warning is shown, but the row is still filled.
                        if (_Params.iAgentId > 0 && _Params.eAgentType == eAgentType_t.Percent)
                        {
                            // When this agent condition holds, tbsSubItemClient must exist for the
                            // room, because its value is read without a null check.
                            elemTemp = webBrowser1.Document.GetElementById("tbsSubItemClient;" + iRoomIndx);
                            if (elemTemp.GetAttribute("value").Length == 0)
                            {
                                // The row goes on filling after the warning, whatever the clerk
                                // does with the message.
                                CMsg.Show(_Token, _mdb.Msg(140, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            }
                        }
                        elemTemp = webBrowser1.Document.GetElementById("ddlsAdds;" + iRoomIndx + ";" + iAddsIndx);
                        // Convert.ToInt32 throws on an empty value, so the list's no-selection
                        // entry must carry a number. Its price-list lookup below then decides the
                        // path.
                        iAdds = Convert.ToInt32(elemTemp.GetAttribute("value"));
                        elemTemp = webBrowser1.Document.GetElementById("bAddsCoupon;" + iRoomIndx + ";" + iAddsIndx);
                        // A checked coupon box on the row means the total was set by a coupon. The
                        // recalculated total is then not written over it.
                        bIsAddsWasRecalced = (elemTemp.GetAttribute("checked") == true.ToString());
                        // An id not in the price list gives null, which takes the else path that
                        // empties and disables the row.
                        clCExtra = _Params.AddsPriceList.GetExtraBy_iExtraId(iAdds);
                        if (clCExtra != null)
                        {
                            // Stores the debit type number in the coupon box's name attribute, for
                            // use by page-side or later handlers.
                            elemTemp.SetAttribute("name",
                                Convert.ToInt16(clCExtra.eDebitType).ToString());
                            // Every case assigns cAddsSellPrice and cAddsPriceForResever. C#
                            // definite assignment requires this, because both are read right after
                            // the switch.
                            switch (clCExtra.eDebitType)
                            {
                                // Priced per adult plus per child, with no nights. For example, 2
                                // adults × 30 + 1 child × 15 = 75. Here the child unit price is
                                // held in cAddsBuyPrice and shown in the child price field.
                                case eDebitType_t.PerPerson:
                                    {
                                        // Adults and children come from this row's own room, so
                                        // the extra follows that room's guest counts.
                                        sTemp = webBrowser1.Document.GetElementById("ddlAdults;" + iRoomIndx)
                                            .GetAttribute("value");
                                        iAdults = Convert.ToInt16(sTemp);
                                        sTemp = webBrowser1.Document.GetElementById("ddlChilds;" + iRoomIndx)
                                            .GetAttribute("value");
                                        iChilds = Convert.ToInt16(sTemp);
                                        // For PerPerson, the adult count becomes the quantity and
                                        // the child count the child quantity.
                                        iDays = iAdults;
                                        iChilds1 = iChilds;
                                        cAddsPriceForResever = clCExtra.GetPrice(0, 0) * iDays +
                                                               clCExtra.GetChildPrice(0, 0) * iChilds1;
                                        cAddsSellPrice = clCExtra.GetPrice(0, 0);
                                        cAddsBuyPrice = clCExtra.GetChildPrice(0, 0);
                                    }
                                    break;
                                // Priced per night. The nights come from the room's own ddlNights
                                // when the room row has a start-date field, and otherwise from the
                                // order's _Params.iNights.
                                case eDebitType_t.PerRoomEachNight:
                                    {
                                        // The room start-date field only serves as a presence test
                                        // here. Rows without it take _Params.iNights.
                                        elemTemp = webBrowser1.Document.GetElementById("tbsdtStart;" + iRoomIndx);
                                        if (elemTemp != null)
                                        {
                                            iNights =
                                                Convert.ToInt16(
                                                    webBrowser1.Document.GetElementById("ddlNights;" + iRoomIndx)
                                                        .GetAttribute("value"));
                                        }
                                        else
                                        {
                                            iNights = _Params.iNights;
                                        }

                                        // For example, 4 nights at 80 gives quantity 4 and a total
                                        // of 320. No child quantity is set.
                                        iDays = iNights;
                                        cAddsPriceForResever = clCExtra.GetPrice(0, 0) * iDays;
                                        cAddsSellPrice = clCExtra.GetPrice(0, 0);
                                    }
                                    break;
                                // Priced per guest per night. Guest counts and nights both come
                                // from the room row.
                                case eDebitType_t.PerPersonEachNight:
                                    {
                                        sTemp = webBrowser1.Document.GetElementById("ddlAdults;" + iRoomIndx)
                                            .GetAttribute("value");
                                        iAdults = Convert.ToInt16(sTemp);
                                        sTemp = webBrowser1.Document.GetElementById("ddlChilds;" + iRoomIndx)
                                            .GetAttribute("value");
                                        iChilds = Convert.ToInt16(sTemp);
                                        elemTemp = webBrowser1.Document.GetElementById("tbsdtStart;" + iRoomIndx);
                                        if (elemTemp != null)
                                        {
                                            iNights =
                                                Convert.ToInt16(
                                                    webBrowser1.Document.GetElementById("ddlNights;" + iRoomIndx)
                                                        .GetAttribute("value"));
                                        }
                                        else
                                        {
                                            iNights = _Params.iNights;
                                        }

                                        // Quantities are guest-nights. For example, 2 adults × 3
                                        // nights = 6 and 1 child × 3 = 3. The total is 3 × (2 × 30
                                        // + 1 × 15) = 225. Convert.ToInt16 throws if a product
                                        // exceeds 32767.
                                        iDays = Convert.ToInt16(iAdults * iNights);
                                        // The child quantity is also in guest-nights. For example,
                                        // 2 children × 3 nights = 6.
                                        iChilds1 = Convert.ToInt16(iChilds * iNights);
                                        cAddsPriceForResever = iNights * (clCExtra.GetPrice(0, 0) * iAdults +
                                                               clCExtra.GetChildPrice(0, 0) * iChilds);
                                        cAddsSellPrice = clCExtra.GetPrice(0, 0);
                                        cAddsBuyPrice = clCExtra.GetChildPrice(0, 0);
                                    }
                                    break;
                                // Monthly pricing. The period runs from the row's start date
                                // (dtAdds) to its end date (dtAddsEnd). Without a valid start,
                                // _dtStart is used. Without a valid end, _dtStart plus the room's
                                // nights is used.
                                case eDebitType_t.Monthly:
                                    {
                                        // Only the adult count is read here, and it does not enter
                                        // the monthly total.
                                        sTemp = webBrowser1.Document.GetElementById("ddlAdults;" + iRoomIndx)
                                            .GetAttribute("value");
                                        iAdults = Convert.ToInt16(sTemp);
                                        // The total starts as one month's price and is then scaled
                                        // by whole months and leftover days below.
                                        cAddsPriceForResever = cAddsSellPrice = clCExtra.GetPrice(0, 0);
                                        var ts = _dtStart.AddDays(_Params.iNights - 1) - _dtStart;

                                        int iMonths = 0;
                                        int iDaysFromLastCalc = 0;
                                        // A room row takes its nights from ddlNights, and a row
                                        // without the start field uses the order's nights. Either
                                        // way, the nights only set the default end date.
                                        elem = webBrowser1.Document.GetElementById("tbsdtStart;" + iRoomIndx);
                                        if (elem != null)
                                        {
                                            DateTime dtTemp = Convert.ToDateTime(elem.GetAttribute("value"));
                                            elemTemp = webBrowser1.Document.GetElementById("ddlNights;" + iRoomIndx);
                                            iNights = Convert.ToInt16(elemTemp.GetAttribute("value"));
                                        }
                                        else
                                        {
                                            iNights = _Params.iNights;
                                        }
                                        // dtAdds is the row's own start date. An empty or
                                        // unparsable value falls back to _dtStart.
                                        elemTemp = webBrowser1.Document.GetElementById("dtAdds;" + iRoomIndx + ";" + iAddsIndx);
                                        DateTime dtP;
                                        try
                                        {
                                            dtP = Convert.ToDateTime(elemTemp.GetAttribute("value"));
                                        }
                                        catch
                                        {
                                            dtP = _dtStart;
                                        }
                                        // Default end = order start + nights. For example, a start
                                        // on day 1 with 30 nights ends on day 31.
                                        DateTime dtD = _dtStart.AddDays((int)iNights);
                                        elemTemp = webBrowser1.Document.GetElementById("dtAddsEnd;" + iRoomIndx + ";" + iAddsIndx);
                                        DateTime dtE;
                                        try
                                        {
                                            dtE = Convert.ToDateTime(elemTemp.GetAttribute("value"));
                                        }
                                        catch
                                        {
                                            dtE = dtD;
                                        }
                                        // The period length in days. For example, a start on day 1
                                        // and an end on day 31 of the same month give 30.
                                        ts = dtE - dtP;
                                        // An end before the start gives a negative day count. A
                                        // count beyond the short range makes Convert.ToInt16
                                        // throw.
                                        iNights = Convert.ToInt16(ts.Days);
                                        // The period in days is split into whole months and
                                        // leftover days. Total = monthly price × months + monthly
                                        // price × leftover ÷ days in the month of the order's last
                                        // night. For example, 1000 × 2 + 1000 × 15 ÷ 30 = 2500.
                                        EldeTro.CMisc.SetiMonthiDays(dtP, iNights, ref iMonths, ref iDaysFromLastCalc);
                                        // The quantity shown is the period's length in days, not
                                        // the number of months.
                                        iDays = iNights;
                                        // Decimal division keeps the fraction. For example, 15
                                        // leftover days in a 31-day month on 1000 adds about
                                        // 483.87.
                                        cAddsPriceForResever = (cAddsPriceForResever * (iMonths)) +
                                            (EZMisc.CMisc.ToDecimal(iDaysFromLastCalc) /
                                            EZMisc.CMisc.ToDecimal(EZMisc.CMisc.iDaysOnMonth(_dtStart.AddDays(_Params.iNights - 1)))) * cAddsPriceForResever;
                                    }
                                    break;
                                default:
                                    // Every other debit type is charged once, with quantity 1.
                                    iDays = 1;
                                    // Quantity 1, so the total equals the unit price.
                                    cAddsPriceForResever = clCExtra.GetPrice(0, 0) * iDays;
                                    cAddsSellPrice = clCExtra.GetPrice(0, 0);
                                    break;
                            }
                            // Fetched before the Monthly test because the Monthly path hides this
                            // element first.
                            elemTemp = webBrowser1.Document.GetElementById("tbcAddsUnitPrice_Child;" + iRoomIndx + ";" + iAddsIndx);
                            // Monthly extras use an end date instead of child price and child
                            // quantity, so the editors are swapped.
                            if (clCExtra.eDebitType == eDebitType_t.Monthly)
                            {
                                // Hide and Show are page scripts called with the element id.
                                webBrowser1.Document.InvokeScript("Hide", new string[] { elemTemp.Id });
                                elemTemp = webBrowser1.Document.GetElementById("dtAddsEnd;" + iRoomIndx + ";" + iAddsIndx);
                                webBrowser1.Document.InvokeScript("Show", new string[] { elemTemp.Id });
                                elemTemp = webBrowser1.Document.GetElementById("tbiAddsQty_Child;" + iRoomIndx + ";" + iAddsIndx);
                                webBrowser1.Document.InvokeScript("Hide", new string[] { elemTemp.Id });
                            }
                            else
                            {
                                elemTemp = webBrowser1.Document.GetElementById("dtAddsEnd;" + iRoomIndx + ";" + iAddsIndx);
                                webBrowser1.Document.InvokeScript("Hide", new string[] { elemTemp.Id });
                                elemTemp = webBrowser1.Document.GetElementById("tbcAddsUnitPrice_Child;" + iRoomIndx + ";" + iAddsIndx);
                                webBrowser1.Document.InvokeScript("Show", new string[] { elemTemp.Id });
                                elemTemp = webBrowser1.Document.GetElementById("tbiAddsQty_Child;" + iRoomIndx + ";" + iAddsIndx);
                                webBrowser1.Document.InvokeScript("Show", new string[] { elemTemp.Id });
                            }
                            // The unit price is always written with two decimals, even at 0. The
                            // child price below is blanked at 0 instead.
                            webBrowser1.Document.GetElementById("tbcAddsUnitPrice;" + iRoomIndx + ";" + iAddsIndx)
                                .SetAttribute("value", cAddsSellPrice.ToString("N2"));
                            // The quantity is written as a plain integer string with no grouping.
                            webBrowser1.Document.GetElementById("tbiAddsQty;" + iRoomIndx + ";" + iAddsIndx)
                                .SetAttribute("value", Convert.ToInt16(iDays).ToString());
                            // A child price or child quantity of 0 is shown as empty.
                            webBrowser1.Document.GetElementById("tbcAddsUnitPrice_Child;" + iRoomIndx + ";" + iAddsIndx)
                                .SetAttribute("value",
                                    (cAddsBuyPrice != (decimal)0) ? cAddsBuyPrice.ToString("N2") : "");
                            webBrowser1.Document.GetElementById("tbiAddsQty_Child;" + iRoomIndx + ";" + iAddsIndx)
                                .SetAttribute("value",
                                    (iChilds1 != 0) ? iChilds1.ToString() : "");
                            // On a coupon row the unit and quantity fields are still refreshed,
                            // and only the total keeps its coupon value.
                            if (!bIsAddsWasRecalced)
                            {
                                webBrowser1.Document.GetElementById("tbcAdds;" + iRoomIndx + ";" + iAddsIndx)
                                .SetAttribute("value", cAddsPriceForResever.ToString("N2"));
                            }
                            // When bClerkNotChngSellPrice is true the unit price is disabled. The
                            // empty attribute enables it again when the same row switches to
                            // another extra.
                            elemTemp = webBrowser1.Document.GetElementById("tbcAddsUnitPrice;" + iRoomIndx + ";" + iAddsIndx);
                            // The sell-price field follows the permission that forbids clerks from
                            // changing sell prices. Quantity and total are re-enabled here and
                            // then narrowed for monthly, meal and package extras below.
                            elemTemp.SetAttribute("disabled", _Params.bClerkNotChngSellPrice ? "disabled" : "");
                            webBrowser1.Document.GetElementById("tbiAddsQty;" + iRoomIndx + ";" + iAddsIndx)
                                .SetAttribute("disabled", "");
                            webBrowser1.Document.GetElementById("tbcAdds;" + iRoomIndx + ";" + iAddsIndx)
                                .SetAttribute("disabled", "");
                            // HasChildPrice decides the child fields apart from the debit type. A
                            // per-room extra with a child price still gets enabled child fields.
                            if (clCExtra.HasChildPrice)
                            {
                                elemTemp = webBrowser1.Document.GetElementById("tbcAddsUnitPrice_Child;" + iRoomIndx + ";" + iAddsIndx);
                                elemTemp.SetAttribute("disabled", "");
                                // Appending to Style adds one more background-color each time. The
                                // later value wins, so repeated changes keep the last colour.
                                elemTemp.Style = elemTemp.Style + ";background-color:white";
                                elemTemp = webBrowser1.Document.GetElementById("tbiAddsQty_Child;" + iRoomIndx + ";" + iAddsIndx);
                                elemTemp.SetAttribute("disabled", "");
                                elemTemp.Style = elemTemp.Style + ";background-color:white";
                                // The child unit price is looked up again and the permission
                                // applied last. A clerk barred from sell prices therefore keeps it
                                // disabled, even though it was enabled a few lines up.
                                elemTemp = webBrowser1.Document.GetElementById("tbcAddsUnitPrice_Child;" + iRoomIndx + ";" + iAddsIndx);
                                elemTemp.SetAttribute("disabled", _Params.bClerkNotChngSellPrice ? "disabled" : "");
                            }
                            else
                            {
                                // With no child price, both child fields are disabled and greyed.
                                elemTemp = webBrowser1.Document.GetElementById("tbcAddsUnitPrice_Child;" + iRoomIndx + ";" + iAddsIndx);
                                elemTemp.SetAttribute("disabled", "disabled");
                                elemTemp.Style = elemTemp.Style + ";background-color:#EFEDEA";
                                elemTemp = webBrowser1.Document.GetElementById("tbiAddsQty_Child;" + iRoomIndx + ";" + iAddsIndx);
                                elemTemp.SetAttribute("disabled", "disabled");
                                elemTemp.Style = elemTemp.Style + ";background-color:#EFEDEA";
                            }
                            // Quantity editing is set for every extra here. Meal rows disable it
                            // again further down.
                            elemTemp = webBrowser1.Document.GetElementById("tbiAddsQty;" + iRoomIndx + ";" + iAddsIndx);
                            // The monthly quantity is computed from the dates, so it is locked.
                            // The monthly total is read-only rather than disabled.
                            if (clCExtra.eDebitType == eDebitType_t.Monthly)
                            {
                                elemTemp.SetAttribute("disabled", "disabled");
                                elemTemp.Style = elemTemp.Style + ";background-color:#EFEDEA";
                            }
                            else
                            {
                                elemTemp.SetAttribute("disabled", "");
                                elemTemp.Style = elemTemp.Style + ";background-color:white";
                            }
                            elemTemp = webBrowser1.Document.GetElementById("tbcAdds;" + iRoomIndx + ";" + iAddsIndx);
                            if (clCExtra.eDebitType == eDebitType_t.Monthly)
                            {
                                // Both paths write readonly explicitly, so a row switched from a
                                // monthly extra to another type becomes editable again.
                                elemTemp.SetAttribute("readonly", "readonly");
                                elemTemp.Style = elemTemp.Style + ";background-color:#EFEDEA";
                            }
                            else
                            {
                                elemTemp.SetAttribute("readonly", "");
                                elemTemp.Style = elemTemp.Style + ";background-color:white";
                            }
                            // Meals are spread over the stay through the meals editor (btEdtAdd)
                            // instead of a single date. The quantity is then set by that timing
                            // and locked.
                            if (EldeTro.CMisc.IsMeal(clCExtra.eExtraType))
                            {
                                // Meal rows hide the single date field and show the editor button
                                // instead.
                                elemTemp = webBrowser1.Document.GetElementById("dtAdds;" + iRoomIndx + ";" + iAddsIndx);
                                webBrowser1.Document.InvokeScript("Hide", new string[] { elemTemp.Id });
                                elemTemp = webBrowser1.Document.GetElementById("btEdtAdd;" + iRoomIndx + ";" + iAddsIndx);
                                webBrowser1.Document.InvokeScript("Show", new string[] { elemTemp.Id });
                                elemTemp = webBrowser1.Document.GetElementById("tbiAddsQty;" + iRoomIndx + ";" + iAddsIndx);
                                elemTemp.SetAttribute("disabled", "disabled");

                                elemTemp = webBrowser1.Document.GetElementById("tbiAddsQty_Child;" + iRoomIndx + ";" + iAddsIndx);
                                elemTemp.SetAttribute("disabled", "disabled");
                                // Nights are read again here because the default and PerPerson
                                // price cases did not set iNights.
                                elemTemp = webBrowser1.Document.GetElementById("tbsdtStart;" + iRoomIndx);
                                if (elemTemp != null)
                                {
                                    iNights =
                                        Convert.ToInt16(
                                            webBrowser1.Document.GetElementById("ddlNights;" + iRoomIndx)
                                                .GetAttribute("value"));
                                }
                                else
                                {
                                    iNights = _Params.iNights;
                                }

                                // Non-coupon meals get one more day than the nights, which covers
                                // the departure day.
                                if (clCExtra.eExtraType != eExtraType_t.Coupon)
                                    iNights++;
                                // The meal timing string is the extra type followed by one
                                // "adults;children;0" triple per day. For example, type 5 over 3
                                // days with 1 each day gives "5;1;0;0;1;0;0;1;0;0". One-off types
                                // put the quantity on the first day only. Meal2 per-night types
                                // drop the extra day.
                                sTemp = "";
                                // The debit type decides how servings are spread over the days in
                                // the string. iDays, iAdults and iChilds carry the values from the
                                // price switch above.
                                switch (clCExtra.eDebitType)
                                {
                                    // PerUnit falls to the price switch's default case, so iDays
                                    // is 1. With 2 nights plus the extra day, the string is
                                    // "<type>;1;0;0;0;0;0;0;0;0".
                                    case eDebitType_t.PerUnit:
                                        sTemp = sTemp + Convert.ToInt32(clCExtra.eExtraType).ToString();
                                        for (int i = 0; i < iNights; i++)
                                        {
                                            if (i == 0)
                                                sTemp = sTemp + ";" + Convert.ToString(iDays) + ";0;0";
                                            else
                                                sTemp += ";0;0;0";
                                        }

                                        break;
                                    // PerPerson puts this room's adults and children on the first
                                    // day only. For example, 2 adults and 1 child give ";2;1;0"
                                    // followed by zero triples.
                                    case eDebitType_t.PerPerson:
                                        sTemp = sTemp + Convert.ToInt32(clCExtra.eExtraType).ToString();
                                        for (int i = 0; i < iNights; i++)
                                        {
                                            if (i == 0)
                                                sTemp = sTemp + ";" + Convert.ToString(iAdults) + ";" + Convert.ToString(iChilds) + ";0";
                                            else
                                                sTemp += ";0;0;0";
                                        }

                                        break;
                                    // Every day gets one serving. Dinner loops iNights − 1 times,
                                    // so with 3 nights (4 after the increment) dinner gets 3
                                    // triples and other types 4.
                                    case eDebitType_t.PerRoomEachNight:
                                        sTemp = sTemp + Convert.ToInt32(clCExtra.eExtraType).ToString();
                                        if (clCExtra.eExtraType != eExtraType_t.Dinner)
                                        {
                                            for (int i = 0; i < iNights; i++)
                                            {
                                                sTemp = sTemp + ";1;0;0";
                                            }
                                        }
                                        else
                                        {
                                            for (int i = 0; i < iNights - 1; i++)
                                            {
                                                sTemp = sTemp + ";1;0;0";
                                            }
                                        }
                                        break;
                                    // The same day counts as the per-room case, with the room's
                                    // guest counts on every day instead of 1.
                                    case eDebitType_t.PerPersonEachNight:
                                        sTemp = sTemp + Convert.ToInt32(clCExtra.eExtraType).ToString();
                                        if (clCExtra.eExtraType != eExtraType_t.Dinner)
                                        {
                                            for (int i = 0; i < iNights; i++)
                                            {
                                                sTemp = sTemp + ";" + Convert.ToString(iAdults) + ";" + Convert.ToString(iChilds) + ";0";
                                            }
                                        }
                                        else
                                        {
                                            for (int i = 0; i < iNights - 1; i++)
                                            {
                                                sTemp = sTemp + ";" + Convert.ToString(iAdults) + ";" + Convert.ToString(iChilds) + ";0";
                                            }
                                        }
                                        break;
                                    // Other debit types read back the quantity written to the row
                                    // above. For a monthly meal that is the period's days.
                                    default:
                                        elemTemp = webBrowser1.Document.GetElementById("tbiAddsQty;" + iRoomIndx + ";" + iAddsIndx);
                                        try
                                        {
                                            // This reads the value written a few lines earlier, so
                                            // normally it equals iDays.
                                            iDays = Convert.ToInt16(elemTemp.GetAttribute("value"));
                                        }
                                        catch
                                        {
                                            iDays = 1;
                                        }
                                        // A missing or zero quantity is treated as 1, so a one-off
                                        // meal always has at least one serving on the first day.
                                        if (iDays == 0)
                                            iDays = 1;
                                        sTemp = sTemp + Convert.ToInt32(clCExtra.eExtraType).ToString();
                                        for (int i = 0; i < iNights; i++)
                                        {
                                            if (i == 0)
                                                sTemp = sTemp + ";" + Convert.ToString(iDays) + ";0;0";
                                            else
                                                sTemp += ";0;0;0";
                                        }

                                        break;
                                }
                                elemTemp = webBrowser1.Document.GetElementById("btEdtAdd;" + iRoomIndx + ";" + iAddsIndx);
                                // The same timing string is stored both in name and in
                                // sMealsTiming on the editor button.
                                elemTemp.SetAttribute("name", sTemp);
                                elemTemp.SetAttribute("sMealsTiming", sTemp);
                            }
                            else if (!clCExtra.bIsPackage && clCExtra.bIsActivity && ((_Token.iLicenseType & Convert.ToInt32(eLicenseType_t.CMSImpl)) > 0))
                            {
                                // Activities under the CMSImpl licence bit are scheduled through
                                // the editor button. Unlike meals, both quantities stay editable.
                                elemTemp = webBrowser1.Document.GetElementById("dtAdds;" + iRoomIndx + ";" + iAddsIndx);
                                webBrowser1.Document.InvokeScript("Hide", new string[] { elemTemp.Id });
                                elemTemp = webBrowser1.Document.GetElementById("btEdtAdd;" + iRoomIndx + ";" + iAddsIndx);
                                webBrowser1.Document.InvokeScript("Show", new string[] { elemTemp.Id });
                                elemTemp = webBrowser1.Document.GetElementById("tbiAddsQty;" + iRoomIndx + ";" + iAddsIndx);
                                elemTemp.SetAttribute("disabled", "");
                                elemTemp = webBrowser1.Document.GetElementById("tbiAddsQty_Child;" + iRoomIndx + ";" + iAddsIndx);
                                elemTemp.SetAttribute("disabled", "");
                            }
                            else if (clCExtra.eDebitType == eDebitType_t.Data)
                            {
                                // Data extras hide both time fields and show a date field and the
                                // print button, whose image changes from the printer icon to the
                                // meter icon.
                                elemTemp = webBrowser1.Document.GetElementById("dtTimeAdds;" + iRoomIndx + ";" + iAddsIndx);
                                webBrowser1.Document.InvokeScript("Hide", new string[] { elemTemp.Id });
                                elemTemp = webBrowser1.Document.GetElementById("dtTimeAdds2;" + iRoomIndx + ";" + iAddsIndx);
                                webBrowser1.Document.InvokeScript("Hide", new string[] { elemTemp.Id });
                                elemTemp = webBrowser1.Document.GetElementById("dtAdds;" + iRoomIndx + ";" + iAddsIndx);
                                // Starts from now. An unparsable room start date keeps this value,
                                // and a row without the start field uses _dtStart.
                                DateTime dtTempDate = EldeTro.dt.Now();
                                elem = webBrowser1.Document.GetElementById("tbsdtStart;" + iRoomIndx);
                                if (elem != null)
                                {
                                    try
                                    {
                                        dtTempDate = Convert.ToDateTime(elem.GetAttribute("value"));
                                    }
                                    catch
                                    {
                                    }
                                }
                                else
                                {
                                    dtTempDate = _dtStart;
                                }
                                // The default date is the room's start date, but never earlier
                                // than now. The same rule applies in the branch below.
                                if (dtTempDate > EldeTro.dt.Now())
                                {
                                    elemTemp.SetAttribute("value", dtTempDate.ToShortDateString());
                                }
                                else
                                    elemTemp.SetAttribute("value", EldeTro.dt.Now().ToShortDateString());
                                webBrowser1.Document.InvokeScript("Show", new string[] { elemTemp.Id });
                                elemTemp = webBrowser1.Document.GetElementById("btEdtAdd;" + iRoomIndx + ";" + iAddsIndx);
                                webBrowser1.Document.InvokeScript("Hide", new string[] { elemTemp.Id });
                                // The label cell is optional and shown only when present. The
                                // button cell and the button itself are required.
                                elemTemp = webBrowser1.Document.GetElementById("tdlblPrintBon;" + iRoomIndx + ";" + iAddsIndx);
                                if (elemTemp != null)
                                    webBrowser1.Document.InvokeScript("show", new string[] { elemTemp.Id });
                                elemTemp = webBrowser1.Document.GetElementById("tdbtPrintBon;" + iRoomIndx + ";" + iAddsIndx);
                                webBrowser1.Document.InvokeScript("show", new string[] { elemTemp.Id });
                                elemTemp = webBrowser1.Document.GetElementById("btPrintBon;" + iRoomIndx + ";" + iAddsIndx);
                                webBrowser1.Document.InvokeScript("show", new string[] { elemTemp.Id });
                                // Replace leaves src unchanged when it does not contain
                                // btPrinter.png, so selecting the extra again does not change the
                                // image further.
                                elemTemp.SetAttribute("src", elemTemp.GetAttribute("src").Replace("btPrinter.png", "btMeter.png"));
                                elemTemp = webBrowser1.Document.GetElementById("tbiAddsQty;" + iRoomIndx + ";" + iAddsIndx);
                                elemTemp.SetAttribute("disabled", "");
                                elemTemp = webBrowser1.Document.GetElementById("tbiAddsQty_Child;" + iRoomIndx + ";" + iAddsIndx);
                                elemTemp.SetAttribute("disabled", "");
                            }
                            else
                            {
                                // Plain extras use a single date field and hide the editor button.
                                elemTemp = webBrowser1.Document.GetElementById("btEdtAdd;" + iRoomIndx + ";" + iAddsIndx);
                                webBrowser1.Document.InvokeScript("Hide", new string[] { elemTemp.Id });
                                elemTemp = webBrowser1.Document.GetElementById("dtAdds;" + iRoomIndx + ";" + iAddsIndx);
                                DateTime dtTempDate = EldeTro.dt.Now();
                                elem = webBrowser1.Document.GetElementById("tbsdtStart;" + iRoomIndx);
                                if (elem != null)
                                {
                                    try
                                    {
                                        dtTempDate = Convert.ToDateTime(elem.GetAttribute("value"));
                                    }
                                    catch
                                    {
                                    }
                                }
                                else
                                {
                                    dtTempDate = _dtStart;
                                }
                                if (dtTempDate > EldeTro.dt.Now())
                                {
                                    elemTemp.SetAttribute("value", dtTempDate.ToShortDateString());
                                }
                                else
                                    elemTemp.SetAttribute("value", EldeTro.dt.Now().ToShortDateString());
                                webBrowser1.Document.InvokeScript("Show", new string[] { elemTemp.Id });
                                // Monthly extras also show the end-date field, set from the start
                                // date just written.
                                if (clCExtra.eDebitType == eDebitType_t.Monthly)
                                {

                                    elemTemp = webBrowser1.Document.GetElementById("dtAddsEnd;" + iRoomIndx + ";" + iAddsIndx);
                                    elem = webBrowser1.Document.GetElementById("dtAdds;" + iRoomIndx + ";" + iAddsIndx);
                                    try
                                    {
                                        // Reads back the start date just written with
                                        // ToShortDateString in the current culture. A failed parse
                                        // keeps dtTempDate as computed above.
                                        dtTempDate = Convert.ToDateTime(elem.GetAttribute("value"));
                                    }
                                    catch
                                    {
                                    }
                                    // A monthly extra's end date defaults to its start plus the
                                    // computed days.
                                    elemTemp.SetAttribute("value", dtTempDate.AddDays(iDays).ToShortDateString());
                                    webBrowser1.Document.InvokeScript("Show", new string[] { elemTemp.Id });
                                }
                            }
                            // Shown only for packages. Every other extra hides the package lines
                            // area, so a row switched away from a package hides its lines.
                            elemTemp = webBrowser1.Document.GetElementById("PackageLinesArea;" + iRoomIndx + ";" + iAddsIndx);
                            webBrowser1.Document.InvokeScript(clCExtra.bIsPackage ? "Show" : "Hide",
                                new string[] { elemTemp.Id });
                            // A package shows its lines and locks its own price, quantity and
                            // total to a single unit. The lines are added from the package
                            // definition.
                            if (clCExtra.bIsPackage)
                            {
                                // A package row hides both the date field and the editor button.
                                elemTemp = webBrowser1.Document.GetElementById("dtAdds;" + iRoomIndx + ";" + iAddsIndx);
                                webBrowser1.Document.InvokeScript("Hide", new string[] { elemTemp.Id });
                                elemTemp = webBrowser1.Document.GetElementById("btEdtAdd;" + iRoomIndx + ";" + iAddsIndx);
                                webBrowser1.Document.InvokeScript("Hide", new string[] { elemTemp.Id });
                                elemTemp = webBrowser1.Document.GetElementById("ddlsAdds;" + iRoomIndx + ";" +
                                                                               iAddsIndx);
                                // Called with the row's extras drop-down element after the
                                // scheduling controls are hidden.
                                AddPackageLines(elemTemp);
                                // clerkCanEdit is true for ResMngr and above. Controllers are
                                // included only when the "bClerckCanEdit_PackageLines" parameter
                                // is not set. When it is true, the room price fields are locked.
                                bool clerkCanEdit = _Token.eUserPermission <= EldeTro.eUserPermission_t.Manager &&
                                                    (_Token.eUserPermission != EldeTro.eUserPermission_t.Controller ||
                                                     !Convert.ToBoolean(_mdb.GetParam(_iItemId,
                                                         "bClerckCanEdit_PackageLines")));
                                // The package row's own price, quantity, total and child fields
                                // are disabled whatever clerkCanEdit says. clerkCanEdit only
                                // affects the room price fields below.
                                webBrowser1.Document.GetElementById("tbcAddsUnitPrice;" + iRoomIndx + ";" + iAddsIndx)
                                    .SetAttribute("disabled", "disabled");
                                webBrowser1.Document.GetElementById("tbiAddsQty;" + iRoomIndx + ";" + iAddsIndx)
                                    .SetAttribute("disabled", "disabled");
                                // Quantity is forced to 1, replacing the iDays written earlier.
                                webBrowser1.Document.GetElementById("tbiAddsQty;" + iRoomIndx + ";" + iAddsIndx)
                                    .SetAttribute("value", "1");
                                webBrowser1.Document.GetElementById("tbcAdds;" + iRoomIndx + ";" + iAddsIndx)
                                    .SetAttribute("disabled", "disabled");
                                webBrowser1.Document.GetElementById("tbcAddsUnitPrice_Child;" + iRoomIndx + ";" + iAddsIndx)
                                    .SetAttribute("disabled", "disabled");
                                webBrowser1.Document.GetElementById("tbiAddsQty_Child;" + iRoomIndx + ";" + iAddsIndx)
                                    .SetAttribute("disabled", "disabled");
                                // A package that includes the room sets the room total to the
                                // package's room price, formatted with no decimals, and clears the
                                // unit price and discount.
                                if (clCExtra.bPackageWithRoom)
                                {
                                    // The package header is looked up under _iItemId, while the
                                    // room coupon lookup uses _Params.ResItem.iItemId.
                                    sSql = "";
                                    sSql =
                                        "select cRoomPrice from PackageHeader where iItemId = @iItemId and iPackageId = @iPackageId";
                                    sSql = sSql.Replace("@iItemId", _iItemId.ToString());
                                    sSql =
                                        sSql.Replace("@iPackageId", clCExtra.iPackageId.ToString());
                                    // Convert.ToDecimal turns a null result into 0 but throws on
                                    // DBNull, and this branch has no catch.
                                    decimal cRoomPrice = Convert.ToDecimal(_mdb.ExecuteScaler(sSql));
                                    elemTemp = webBrowser1.Document.GetElementById("cPrice;" + iRoomIndx);
                                    // N0 rounds to a whole number for display. For example, 1234.6
                                    // becomes "1,235" in a culture with comma grouping.
                                    elemTemp.SetAttribute("value", cRoomPrice.ToString("N0"));
                                    // The total is disabled, while unit price and discount are
                                    // made readonly, so the two kinds of lock differ per field.
                                    elemTemp.SetAttribute("disabled", clerkCanEdit ? "disabled" : "");
                                    elemTemp = webBrowser1.Document.GetElementById("cUnitPrice;" + iRoomIndx);
                                    elemTemp.SetAttribute("value", "");
                                    elemTemp.SetAttribute("readonly", clerkCanEdit ? "readonly" : "");
                                    elemTemp = webBrowser1.Document.GetElementById("cDiscount;" + iRoomIndx);
                                    elemTemp.SetAttribute("value", "");
                                    elemTemp.SetAttribute("readonly", clerkCanEdit ? "readonly" : "");
                                }
                            }
                            else
                            {
                                // elemTemp here is the last element taken in the branches above,
                                // so the attribute lands on that element.
                                elemTemp.SetAttribute("bIsPackageHeader", (clCExtra.bIsPackage).ToString());
                            }
                        }
                        else
                        {
                            //Hide Edts
                            sTemp = "";
                            // No extra chosen: the row is emptied and disabled, and the coupon is
                            // cleared through its click handler so coupon totals update.
                            webBrowser1.Document.GetElementById("tbcAddsUnitPrice;" + iRoomIndx + ";" + iAddsIndx).
                                SetAttribute("value", sTemp);
                            elemTemp = webBrowser1.Document.GetElementById("btEdtAdd;" + iRoomIndx + ";" + iAddsIndx);
                            webBrowser1.Document.InvokeScript("Hide", new string[] { elemTemp.Id });
                            elemTemp = webBrowser1.Document.GetElementById("dtAdds;" + iRoomIndx + ";" + iAddsIndx);
                            webBrowser1.Document.InvokeScript("Hide", new string[] { elemTemp.Id });
                            // With no extra chosen, all five value fields are emptied. Three are
                            // then disabled, and the two child fields are disabled and greyed.
                            webBrowser1.Document.GetElementById("tbiAddsQty;" + iRoomIndx + ";" + iAddsIndx).
                                SetAttribute("value", sTemp);
                            webBrowser1.Document.GetElementById("tbcAddsUnitPrice_Child;" + iRoomIndx + ";" + iAddsIndx).
                                SetAttribute("value", sTemp);
                            webBrowser1.Document.GetElementById("tbiAddsQty_Child;" + iRoomIndx + ";" + iAddsIndx).
                                SetAttribute("value", sTemp);
                            webBrowser1.Document.GetElementById("tbcAdds;" + iRoomIndx + ";" + iAddsIndx).
                                SetAttribute("value", sTemp);
                            //Disable Item
                            webBrowser1.Document.GetElementById("tbcAddsUnitPrice;" + iRoomIndx + ";" + iAddsIndx).
                                SetAttribute("disabled", "disabled");
                            webBrowser1.Document.GetElementById("tbiAddsQty;" + iRoomIndx + ";" + iAddsIndx).
                                SetAttribute("disabled", "disabled");
                            webBrowser1.Document.GetElementById("tbcAdds;" + iRoomIndx + ";" + iAddsIndx).
                                SetAttribute("disabled", "disabled");
                            elemTemp = webBrowser1.Document.GetElementById("tbcAddsUnitPrice_Child;" + iRoomIndx + ";" + iAddsIndx);
                            elemTemp.SetAttribute("disabled", "disabled");
                            elemTemp.Style = elemTemp.Style + ";background-color:#EFEDEA";
                            elemTemp = webBrowser1.Document.GetElementById("tbiAddsQty_Child;" + iRoomIndx + ";" + iAddsIndx);
                            elemTemp.SetAttribute("disabled", "disabled");
                            elemTemp.Style = elemTemp.Style + ";background-color:#EFEDEA";
                            //Reset Coupon
                            elemTemp = webBrowser1.Document.GetElementById("bAddsCoupon;" + iRoomIndx + ";" + iAddsIndx);
                            // The box is unchecked before bt_Click runs, so the click handler sees
                            // the coupon as cleared.
                            elemTemp.SetAttribute("checked", "");
                            bt_Click(elemTemp.Id);
                            // The package area is hidden here as well, because the Show or Hide
                            // call above runs only when an extra is found.
                            elemTemp = webBrowser1.Document.GetElementById("PackageLinesArea;" + iRoomIndx + ";" + iAddsIndx);
                            webBrowser1.Document.InvokeScript("Hide", new string[] { elemTemp.Id });
                        }
                        // Refreshes the order totals after any extras change.
                        OnBlur("cPrice;" + 0, "");
                        // When this was the last row of the room and an extra is now chosen, a new
                        // empty row is added so there is always a free row to fill.
                        elemTemp = webBrowser1.Document.GetElementById("ddlsAdds;" + iRoomIndx + ";" + (iAddsIndx + 1));
                        // A missing next row means this row is the last one of the room.
                        if (elemTemp == null)
                        {

                            // Read again from the page after OnBlur and, for an emptied row,
                            // bt_Click have run. An empty value counts as no extra.
                            sTemp = webBrowser1.Document.GetElementById("ddlsAdds;" + iRoomIndx + ";" + iAddsIndx).GetAttribute("value");
                            iAdds = sTemp.Length > 0 ? Convert.ToInt32(sTemp) : 0;
                            if (iAdds > 0)
                            {
                                // A row is appended only once an extra is chosen on the last row,
                                // so clearing the last row does not add another.
                                RoomAdds_AddRow(iRoomIndx, iAddsIndx + 1);
                            }
                        }
                        break;
                    }
                // Both prefixes share one branch. The element ids used below come from frmResMode,
                // not from which prefix arrived.
                case "ddlNights":
                case "ddlNights_QuickComplex":
                    {
                        if (!_Params.FalseAlarm_UserChanged.IsOn)
                        {
                            _Params.eLastUserChanged = eLastUserChanged_t.Nights;
                            elem = webBrowser1.Document.GetElementById(sId);
                            _Params.sLastValue = elem.GetAttribute("LastValue");
                            elem.SetAttribute("LastValue", elem.GetAttribute("value"));
                        }
                        _Params.FalseAlarm_UserChanged.IsOn = true;
                        // Inside this branch, eLastUserChanged is Nights only for a change made by
                        // the clerk. That preset FullyRefuse keeps the current prices without
                        // prompting. A nested call instead presets FullyConfirm. The decision is
                        // reset to Unspecified after the dates are recomputed.
                        if (_Params.eLastUserChanged == eLastUserChanged_t.Nights)
                        {
                            // While No is set, any guest-branch pass during this change computes
                            // no list price, because it tests eByPriceList != No. The room-type
                            // decision table also answers keep.
                            _Params.eByPriceList = eUserDecision_t.No;
                        }
                        else
                        {
                            // Yes makes the decision tables replace prices with list prices
                            // without a dialog during this pass.
                            _Params.eByPriceList = eUserDecision_t.Yes;
                        }
                        int I = 0;
                        I = Convert.ToInt32(sSplited[1]);
                        int iNights;
                        var str = "ddlNights";
                        // Complex reservations use the "_QuickComplex" ids for nights and dates.
                        // The other mode uses the plain ids, whichever prefix triggered the call.
                        if (_Params.frmResMode == FormResMode_t.Complex)
                            str += "_QuickComplex";
                        var elemTemp = webBrowser1.Document.GetElementById(str + ";" + I);
                        // The current nights value is passed to Get_Load_DdlSet, which returns the
                        // count actually left selected.
                        int iOldNights = Convert.ToInt32(elemTemp.GetAttribute("value"));
                        // Get_Load_DdlSet returns the nights actually selected. The end date =
                        // start + nights, so a start of 1 May with 3 nights ends on 4 May.
                        iNights = Get_Load_DdlSet(elemTemp.Id, iOldNights, 1);
                        str = "tbsdtStart";
                        if (_Params.frmResMode == FormResMode_t.Complex)
                            str += "_QuickComplex";
                        elemTemp = webBrowser1.Document.GetElementById(str + ";" + I);
                        // The start date is parsed with the current culture, and this branch has
                        // no catch.
                        DateTime dtTempDate = Convert.ToDateTime(elemTemp.GetAttribute("value"));
                        str = "tbsdtEnd";
                        if (_Params.frmResMode == FormResMode_t.Complex)
                            str += "_QuickComplex";
                        elemTemp = webBrowser1.Document.GetElementById(str + ";" + I);
                        // Written with ToShortDateString, the same culture-dependent form in which
                        // the start date is read.
                        elemTemp.SetAttribute("value", dtTempDate.AddDays(iNights).ToShortDateString());
                        short iRoomIndx = -1;
                        // Propagates the new dates to the reservation line. iRoomIndx is filled by
                        // that call and not used here.
                        ComplexResLine_DatesChange(I, ref iRoomIndx);
                        _Params.eByPriceList = eUserDecision_t.None;
                        _Params.FalseAlarm_UserChanged.IsOn = false;
                        if (!_Params.FalseAlarm_UserChanged.IsOn)
                        {
                            _Params.eLastUserChanged = eLastUserChanged_t.None;
                        }
                        break;
                    }
                case "ddliCouponId":
                    {
                        // Id form "ddliCouponId;<order>;<row>". The selected value has the form
                        // "<number>~<coupon id>". Anything unparsable leaves the coupon id at 0,
                        // which clears the row.
                        short iOrderId = Convert.ToInt16(sSplited[1]);
                        // The second part is the coupon row. The first part also serves as the
                        // room index for cPrice, cDiscount and cUnitPrice below.
                        int iaIndex = Convert.ToInt32(sSplited[2]);
                        decimal cValue = 0, cSumValue = 0;
                        short iCouponId = 0;
                        HtmlElement elemTemp;
                        // Stays None when the lookup fails or finds no row. The summing loop then
                        // takes the type from another row's cached value.
                        RalteRia.Data.Types.eCouponType_t iCouponType = RalteRia.Data.Types.eCouponType_t.None;
                        elem = webBrowser1.Document.GetElementById(sId);
                        try
                        {
                            // For example, with "12~7" the part before '~' is only checked to be a
                            // number, and 7 becomes the coupon id.
                            string[] sCouponId = elem.GetAttribute("value").Split(Convert.ToChar("~"));
                            // The result is discarded. The call only makes a non-numeric first
                            // part throw, which leaves iCouponId at 0.
                            Convert.ToInt16(sCouponId[0]);
                            iCouponId = Convert.ToInt16(sCouponId[1]);
                        }
                        catch { }
                        if (iCouponId > 0)
                        {
                            // The coupon value and type come from the coupon types of the
                            // property's parent item. A missing row leaves value 0 and type
                            // unknown.
                            sSql = "SELECT case when T.cCouponValue is null then 0 else T.cCouponValue end as cCouponValue, case when T.iCouponType is null then 0 else T.iCouponType end as iCouponType FROM Items as I inner join CouponTypes as T on I.iParentItemId = T.iItemId where I.iItemId = @iItemId and T.iCouponId = " + iCouponId.ToString();
                            // Here the property item comes from _Params.ResItem, not from _Token
                            // or _iItemId.
                            sSql = sSql.Replace("@iItemId", _Params.ResItem.iItemId.ToString());
                            var dsTemp = _mdb.ds(sSql);
                            if (dsTemp.Tables[0].Rows.Count > 0)
                            {
                                try
                                {
                                    // The SQL CASE already turns a null value into 0, so the catch
                                    // only covers a value that cannot be parsed.
                                    cValue = EZMisc.CMisc.ToDecimal(dsTemp.Tables[0].Rows[0]["cCouponValue"].ToString());
                                }
                                catch { }
                                try
                                {
                                    iCouponType =
                                        (RalteRia.Data.Types.eCouponType_t)Convert.ToInt32(dsTemp.Tables[0].Rows[0]["iCouponType"]);
                                }
                                catch { }
                            }
                            decimal cTempValue = 0;
                            elemTemp = webBrowser1.Document.GetElementById("tbcCouponValue;" + iOrderId + ";" + iaIndex);
                            try
                            {
                                // Reads the amount the clerk typed in this coupon row. A blank or
                                // bad value stays 0.
                                cTempValue = EZMisc.CMisc.ToDecimal(elemTemp.GetAttribute("value"));
                            }
                            catch
                            { }
                            // For a fixed-price coupon, an amount the clerk typed in the row
                            // overrides the catalogue value.
                            if (iCouponType == RalteRia.Data.Types.eCouponType_t.Paying && cTempValue > 0)
                                cValue = cTempValue;

                            // Value and type are cached on the drop-down. The summing loop below
                            // reads them from there instead of querying again.
                            elem.SetAttribute("cCouponValue", cValue.ToString());
                            // Stored as the enum's integer so the summing loop can cast it back.
                            elem.SetAttribute("iCouponType", ((int)iCouponType).ToString());
                            elemTemp = webBrowser1.Document.GetElementById("tbcCouponValue;" + iOrderId + ";" + iaIndex);
                            // Written unformatted, unlike the N2 room fields below. A value of 0
                            // or less blanks the field.
                            elemTemp.SetAttribute("value", (cValue > 0) ? cValue.ToString() : "");
                            // A new coupon row is added when the one after this does not exist
                            // yet.
                            elemTemp = webBrowser1.Document.GetElementById("ddliCouponId;" + iOrderId + ";" + (iaIndex + 1));
                            // New rows are added only after a valid coupon is chosen, so an empty
                            // last row stays the only empty one.
                            if (elemTemp == null)
                            {
                                tblCoupon_AddRow(iOrderId, Convert.ToInt16(iaIndex + 1));
                            }
                            elemTemp = webBrowser1.Document.GetElementById("tbsCouponNo;" + iOrderId + ";" + iaIndex);
                            // The empty readonly attribute lets the clerk type the coupon number
                            // once a coupon type is chosen.
                            elemTemp.SetAttribute("readonly", "");
                        }
                        else
                        {
                            // Clearing the cached value on the drop-down makes this row add
                            // nothing in the sum below.
                            elem.SetAttribute("cCouponValue", 0.ToString());
                            elem = webBrowser1.Document.GetElementById("ddliCouponId;" + iOrderId + ";" + iaIndex);
                            elem = webBrowser1.Document.GetElementById("tbsCouponNo;" + iOrderId + ";" + iaIndex);
                            elem.SetAttribute("value", "");
                            elem.SetAttribute("iCouponType", 0.ToString());
                            elem.SetAttribute("readonly", "");
                            elem = webBrowser1.Document.GetElementById("tbcCouponValue;" + iOrderId + ";" + iaIndex);
                            elem.SetAttribute("value", "");
                        }
                        // Sums the cached values of all coupon rows of this order, stopping at the
                        // first missing index. The coupon type is taken from the first row that
                        // has one, unless the changed row already set it.
                        elemTemp = webBrowser1.Document.GetElementById("ddliCouponId;" + iOrderId + ";" + 0);
                        // If the order has no row 0, the sum stays 0, and a type other than Paying
                        // then sets the room total to 0.00.
                        int iChild = 0;
                        while (elemTemp != null)
                        {
                            elemTemp = webBrowser1.Document.GetElementById("ddliCouponId;" + iOrderId + ";" + iChild);
                            if (elemTemp != null)
                            {
                                try
                                {
                                    string[] sCouponId = elemTemp.GetAttribute("value").Split(Convert.ToChar("~"));
                                    Convert.ToInt16(sCouponId[0]);
                                    // A row whose value has no numeric second part counts as empty
                                    // and adds nothing.
                                    iCouponId = Convert.ToInt16(sCouponId[1]);
                                }
                                catch
                                {
                                    iCouponId = 0;
                                }
                                if (iCouponId > 0)
                                {
                                    try
                                    {
                                        // Uses the value cached when that row was chosen. The
                                        // database is not queried again.
                                        cValue = EZMisc.CMisc.ToDecimal(elemTemp.GetAttribute("cCouponValue"));
                                    }
                                    catch
                                    {
                                        cValue = 0;
                                    }
                                    // For example, rows cached at 100 and 50 give cSumValue 150.
                                    cSumValue += cValue;
                                    // iCouponType was already set by this change's own lookup, so
                                    // that row's type wins. A cleared row leaves None, and the
                                    // first summed row with a type decides.
                                    if (iCouponType == RalteRia.Data.Types.eCouponType_t.None)
                                    {
                                        try
                                        {
                                            iCouponType = (RalteRia.Data.Types.eCouponType_t)Convert.ToInt32(elemTemp.GetAttribute("iCouponType"));
                                        }
                                        catch { }
                                    }
                                }
                            }
                            iChild++;
                        }
                        // Value coupons make the room total equal to the coupon sum, with no
                        // discount. A fixed-price coupon puts the sum into the discount and sets
                        // total = unit price − sum. With no unit price, the sum is used, so the
                        // total becomes 0.
                        if (iCouponType != RalteRia.Data.Types.eCouponType_t.Paying)
                        {
                            // With a sum of 150 and a value coupon, the total shows "150.00" and
                            // the discount is blanked. Type None also takes this path.
                            elemTemp = webBrowser1.Document.GetElementById("cPrice;" + iOrderId);
                            elemTemp.SetAttribute("value", cSumValue.ToString("N2"));
                            elemTemp = webBrowser1.Document.GetElementById("cDiscount;" + iOrderId);
                            elemTemp.SetAttribute("value", "");
                        }
                        else
                        {
                            // For a fixed-price coupon with unit price 500 and sum 150, the
                            // discount shows 150.00 and the total 350.00.
                            elemTemp = webBrowser1.Document.GetElementById("cDiscount;" + iOrderId);
                            elemTemp.SetAttribute("value", cSumValue.ToString("N2"));
                            elemTemp = webBrowser1.Document.GetElementById("cUnitPrice;" + iOrderId);
                            decimal ctemp = 0;
                            try
                            {
                                // Convert.ToDecimal parses here. A blank or unparsable unit price
                                // leaves ctemp at 0.
                                ctemp = Convert.ToDecimal(elemTemp.GetAttribute("value"));
                            }
                            catch { }
                            // With no unit price, ctemp equals the sum, so the total is 0.00
                            // rather than negative.
                            if (ctemp == 0)
                                ctemp = cSumValue;
                            elemTemp = webBrowser1.Document.GetElementById("cPrice;" + iOrderId);
                            elemTemp.SetAttribute("value", (ctemp - cSumValue).ToString("N2"));
                        }
                        // The blur of the changed row's coupon number field runs last, after the
                        // room fields are written.
                        elemTemp = webBrowser1.Document.GetElementById("tbsCouponNo;" + iOrderId + ";" + iaIndex);
                        OnBlur(elemTemp.Id, "");
                        break;
                    }
                // Coupon for an extra. An id with order and row ("ddlAddsiCouponId;<order>;<row>")
                // belongs to a room. An id with only a row belongs to the general extras.
                case "ddlAddsiCouponId":
                    {
                        // For general extras it stays -1, which is the order part the summing loop
                        // below puts into its ids.
                        short iOrderId = -1;
                        int iAdds;
                        bool bIsGeneral = false;
                        HtmlElement elemTemp;
                        // More than two parts means a room row, with the row index in the third
                        // part.
                        if (sSplited.Length > 2)
                        {
                            iAdds = Convert.ToInt32(sSplited[2]);
                            iOrderId = Convert.ToInt16(sSplited[1]);
                        }
                        else
                        {
                            bIsGeneral = true;
                            iAdds = Convert.ToInt32(sSplited[1]);
                        }
                        decimal cValue = 0, cSumValue = 0;
                        short iCouponId = 0, iaCouponId = 0;
                        elem = webBrowser1.Document.GetElementById(sId);
                        try
                        {
                            string[] sCouponId = elem.GetAttribute("value").Split(Convert.ToChar("~"));
                            // Unlike the room coupon branch, the part before '~' is kept and used
                            // as the coupon type's iItemId.
                            iaCouponId = Convert.ToInt16(sCouponId[0]);
                            iCouponId = Convert.ToInt16(sCouponId[1]);
                        }
                        catch { }
                        // Here the part before '~' is the item id used to look up the coupon
                        // value. The value is written as the extra's total, then its blur handler
                        // recalculates.
                        if (iCouponId > 0)
                        {
                            // Both ids are numbers formatted into the SQL text by interpolation.
                            sSql =
                                $"SELECT case when T.cCouponValue is null then 0 else T.cCouponValue end as cCouponValue FROM CouponTypes as T where T.iItemId = {iaCouponId} and T.iCouponId =  {iCouponId}";

                            try
                            {
                                // Any exception leaves cValue at 0, which is then written as the
                                // extra's total.
                                cValue = EZMisc.CMisc.ToDecimal(_mdb.ExecuteScaler(sSql));
                            }
                            catch { }
                            if (!bIsGeneral)
                            {
                                elemTemp = webBrowser1.Document.GetElementById("tbsAddsCouponNo;" + iOrderId + ";" + iAdds);
                            }
                            else
                            {
                                elemTemp = webBrowser1.Document.GetElementById("tbsAddsCouponNo;" + iAdds);
                            }
                            // The coupon number field is made editable for room rows and general
                            // rows alike.
                            elemTemp.SetAttribute("readonly", "");
                            if (!bIsGeneral)
                            {
                                elemTemp = webBrowser1.Document.GetElementById("tbcAdds;" + iOrderId + ";" + iAdds);
                            }
                            else
                            {
                                elemTemp = webBrowser1.Document.GetElementById("tbcAdds;" + iAdds);
                            }
                            // Written unformatted, before the total's blur handler recalculates
                            // from it.
                            elemTemp.SetAttribute("value", cValue.ToString());
                            OnBlur(elemTemp.Id, "");
                        }
                        else
                        {
                            if (!bIsGeneral)
                            {
                                elemTemp = webBrowser1.Document.GetElementById("tbsAddsCouponNo;" + iOrderId + ";" + iAdds);
                            }
                            else
                            {
                                elemTemp = webBrowser1.Document.GetElementById("tbsAddsCouponNo;" + iAdds);
                            }
                            // Clearing only empties the coupon number. The extra's total is left
                            // as it was.
                            elemTemp.SetAttribute("value", "");
                            elemTemp.SetAttribute("readonly", "");
                        }
                        // Sums cached coupon values over this order's rows, stopping at the first
                        // missing index.
                        elemTemp = webBrowser1.Document.GetElementById("ddlAddsiCouponId;" + iOrderId + ";" + 0);
                        int iChild = 0;
                        while (elemTemp != null)
                        {
                            elemTemp = webBrowser1.Document.GetElementById("ddlAddsiCouponId;" + iOrderId + ";" + iChild);
                            if (elemTemp != null)
                            {
                                try
                                {
                                    cValue = EZMisc.CMisc.ToDecimal(elemTemp.GetAttribute("cCouponValue"));
                                }
                                catch
                                {
                                    cValue = 0;
                                }
                                cSumValue += cValue;
                            }
                            iChild++;
                        }
                        var elem1 = webBrowser1.Document.GetElementById("cPrice;" + iOrderId);
                        if (!bIsGeneral)
                        {

                            elemTemp = webBrowser1.Document.GetElementById("tbsAddsCouponNo;" + iOrderId + ";" + iAdds);
                        }
                        else
                        {
                            elemTemp = webBrowser1.Document.GetElementById("tbsAddsCouponNo;" + iAdds);
                        }
                        // The coupon number's blur runs on both paths. On the chosen path it
                        // follows the total's own blur.
                        OnBlur(elemTemp.Id, "");
                        break;
                    }
                // Package line drop-down. A 4-part id "<prefix>;<room>;<adults>;<children>"
                // belongs to a room package. A 3-part id has no room index, and the related ids
                // omit that part.
                case "ddlsAdds_PackageLine":
                    {
                        // isPckg is true when the id carried a room index.
                        bool isPckg = false;
                        string sId2;
                        int iIdx = -1;
                        int iAdults;
                        int iChilds;
                        HtmlElement elemTemp;
                        if (sSplited.Length == 4)
                        {
                            iIdx = Convert.ToInt32(sSplited[1]);
                            iAdults = Convert.ToInt32(sSplited[2]);
                            iChilds = Convert.ToInt32(sSplited[3]);
                            isPckg = true;
                        }
                        else
                        {
                            // With three parts, the second and third are used as the adults and
                            // children parts of the related ids.
                            iAdults = Convert.ToInt32(sSplited[1]);
                            iChilds = Convert.ToInt32(sSplited[2]);
                        }
                        elemTemp = webBrowser1.Document.GetElementById(sId);
                        // The selected extra of the package line. An empty value throws, and this
                        // branch has no catch.
                        int iAdds2 = Convert.ToInt32(elemTemp.GetAttribute("value"));
                        // Activities, under the CMSImpl licence bit, are scheduled with the editor
                        // button. Other lines get a date field defaulting to the room start, or to
                        // the order date, and never earlier than now.
                        if (_Params.AddsPriceList.GetExtraBy_iExtraId(iAdds2)?.bIsActivity == true &&
                            ((_Token.iLicenseType & Convert.ToInt32(eLicenseType_t.CMSImpl)) > 0))
                        {
                            // For example, room 2 with parts 1 and 0 gives
                            // "dtAdds_PackageLine;2;1;0". Without a room it gives
                            // "dtAdds_PackageLine;1;0".
                            sId2 = "dtAdds_PackageLine;" + (isPckg ? iIdx + ";" : "") + iAdults + ";" +
                                   iChilds;
                            elemTemp = webBrowser1.Document.GetElementById(sId2);
                            webBrowser1.Document.InvokeScript("Hide", new string[] { elemTemp.Id });
                            sId2 = "btEdtAdd_PackageLine;" + (isPckg ? iIdx + ";" : "") + iAdults + ";" +
                                   iChilds;
                            elemTemp = webBrowser1.Document.GetElementById(sId2);
                            webBrowser1.Document.InvokeScript("Show", new string[] { elemTemp.Id });
                        }
                        else
                        {
                            sId2 = "btEdtAdd_PackageLine;" + (isPckg ? iIdx + ";" : "") + iAdults + ";" +
                                   iChilds;
                            elemTemp = webBrowser1.Document.GetElementById(sId2);
                            webBrowser1.Document.InvokeScript("Hide", new string[] { elemTemp.Id });
                            sId2 = "dtAdds_PackageLine;" + (isPckg ? iIdx + ";" : "") + iAdults + ";" +
                                   iChilds;
                            elemTemp = webBrowser1.Document.GetElementById(sId2);
                            DateTime dtTempDate = EldeTro.dt.Now();
                            // With no room index iIdx is -1, so this looks up "tbsdtStart;-1".
                            // Unless such an element exists, the order date is used.
                            HtmlElement elem1 = webBrowser1.Document.GetElementById("tbsdtStart;" + iIdx);
                            if (elem1 != null)
                            {
                                try
                                {
                                    dtTempDate = Convert.ToDateTime(elem1.GetAttribute("value"));
                                }
                                catch
                                {
                                }
                            }
                            else
                            {
                                dtTempDate = _Params.cdtOrder.dtDate;
                            }
                            // A date on or before now is replaced by now, so a past start shows
                            // the current date.
                            if (dtTempDate > EldeTro.dt.Now())
                            {
                                elemTemp.SetAttribute("value", dtTempDate.ToShortDateString());
                            }
                            else
                                elemTemp.SetAttribute("value", EldeTro.dt.Now().ToShortDateString());
                            webBrowser1.Document.InvokeScript("Show", new string[] { elemTemp.Id });
                        }
                        break;
                    }
                // Three guest lists share one branch. sLit tells them apart for the change marker
                // and for which list is reloaded.
                case "ddlAdults":
                case "ddlChilds":
                case "ddlInfants":
                    {
                        // The kind of guest count changed and its previous value are recorded only
                        // for a change made by the clerk. The per-guest delta pricing below uses
                        // them.
                        if (!_Params.FalseAlarm_UserChanged.IsOn)
                        {
                            if (sLit == "ddlAdults")
                                _Params.eLastUserChanged = eLastUserChanged_t.Adults;
                            else if (sLit == "ddlChilds")
                                _Params.eLastUserChanged = eLastUserChanged_t.Childs;
                            else if (sLit == "ddlInfants")
                                _Params.eLastUserChanged = eLastUserChanged_t.Infants;
                            elem = webBrowser1.Document.GetElementById(sId);
                            _Params.sLastValue = elem.GetAttribute("LastValue");
                            elem.SetAttribute("LastValue", elem.GetAttribute("value"));
                        }
                        _Params.FalseAlarm_UserChanged.IsOn = true;
                        // Confirm here makes the following quantity recalculations of reservation
                        // extras proceed for this change. The value is reset to Unspecified at the
                        // end.
                        _Params.eReCalc_ResAdds.Value = eUserDecision_t.NeedAsk;
                        string sValue;
                        short iValue;
                        short iInAdults, iInChilds, iInInfants;
                        // When reached from the board-basis branch the index is 0, so only room 0
                        // is repriced.
                        int iRoomIndx = Convert.ToInt32(sSplited[1]);
                        int iParentItemId;
                        try
                        {
                            // With no room type chosen, the whole pricing block is skipped and
                            // only the flags are reset.
                            iParentItemId = Convert.ToInt32(webBrowser1.Document.GetElementById("ddlSubItems;" + iRoomIndx).GetAttribute("value"));
                        }
                        catch
                        {
                            iParentItemId = 0;
                        }
                        if (iParentItemId > 0)
                        {
                            // Ordinary rooms reload the changed list through Get_Load_DdlSet.
                            // Dorms and rooms managed by bed instead mark the other guest list and
                            // every other room's lists "NeedFill", so they are refilled from
                            // remaining beds on next open.
                            if (!ExtProcs.IsDorm_Or_MngByBed(iParentItemId))
                            {
                                // Each list's current value is parsed first. Only the list that
                                // changed goes through Get_Load_DdlSet, whose result replaces the
                                // value read.
                                elem = webBrowser1.Document.GetElementById("ddlAdults;" + iRoomIndx);
                                sValue = elem.GetAttribute("value");
                                iValue = Convert.ToInt16(sValue);
                                if (sLit == "ddlAdults")
                                    iInAdults = Get_Load_DdlSet(elem.Id, iValue, 0);
                                else
                                    iInAdults = Convert.ToInt16(sValue);
                                elem = webBrowser1.Document.GetElementById("ddlChilds;" + iRoomIndx);
                                sValue = elem.GetAttribute("value");
                                iValue = Convert.ToInt16(sValue);
                                if (sLit == "ddlChilds")
                                    iInChilds = Get_Load_DdlSet(elem.Id, iValue, 0);
                                else
                                    iInChilds = Convert.ToInt16(sValue);
                                elem = webBrowser1.Document.GetElementById("ddlInfants;" + iRoomIndx);
                                sValue = elem.GetAttribute("value");
                                iValue = Convert.ToInt16(sValue);
                                if (sLit == "ddlInfants")
                                    iInInfants = Get_Load_DdlSet(elem.Id, iValue, 0);
                                else
                                    iInInfants = Convert.ToInt16(sValue);
                            }
                            else if (sLit == "ddlAdults" || sLit == "ddlChilds")
                            {
                                // In a dorm, changing adults marks the children list and changing
                                // children marks the adults list. An infants change in a dorm
                                // marks nothing.
                                if (sLit == "ddlAdults")
                                {
                                    elem = webBrowser1.Document.GetElementById("ddlChilds;" + iRoomIndx);
                                    elem.SetAttribute("name", "NeedFill");
                                }
                                else
                                {
                                    elem = webBrowser1.Document.GetElementById("ddlAdults;" + iRoomIndx);
                                    elem.SetAttribute("name", "NeedFill");
                                }
                                int iRoom = 0;
                                int iIndx = 0;
                                // Walks _Params.iRooms rooms, skipping missing room indexes. The
                                // inner loop does not end if fewer room rows exist than iRooms.
                                while (iRoom < _Params.iRooms)
                                {
                                    // iIndx skips missing room indexes, so rooms numbered 0, 2 and
                                    // 3 are still visited as three rooms.
                                    elem = webBrowser1.Document.GetElementById("ddlSubItems;" + iIndx);
                                    while (elem == null)
                                    {
                                        iIndx++;
                                        elem = webBrowser1.Document.GetElementById("ddlSubItems;" + iIndx);
                                    }
                                    // The changed room is skipped here. Its other guest list was
                                    // already marked above.
                                    if (iIndx != iRoomIndx)
                                    {
                                        // For example, a name "A" becomes "A;NeedFill", and a name
                                        // that already holds NeedFill is left as it is.
                                        string sName = elem.GetAttribute("name");
                                        // "NeedFill" is appended once to any existing name,
                                        // separated by ';', so other flags in name are kept.
                                        if (sName.IndexOf("NeedFill") == -1)
                                        {
                                            if (sName.Length == 0)
                                                sName = "NeedFill";
                                            else
                                                sName += ";NeedFill";
                                        }
                                        elem.SetAttribute("name", sName);
                                        // Other rooms' guest lists have their whole name replaced,
                                        // unlike the room-type list above.
                                        elem = webBrowser1.Document.GetElementById("ddlAdults;" + iIndx);
                                        elem.SetAttribute("name", "NeedFill");
                                        elem = webBrowser1.Document.GetElementById("ddlChilds;" + iIndx);
                                        elem.SetAttribute("name", "NeedFill");
                                    }
                                    iRoom++;
                                    iIndx++;
                                }
                            }
                            // The counts are read again from the page for both room kinds,
                            // replacing the values from the first block after any reload.
                            elem = webBrowser1.Document.GetElementById("ddlAdults;" + iRoomIndx);
                            iInAdults = Convert.ToInt16(elem.GetAttribute("value"));
                            elem = webBrowser1.Document.GetElementById("ddlChilds;" + iRoomIndx);
                            iInChilds = Convert.ToInt16(elem.GetAttribute("value"));
                            elem = webBrowser1.Document.GetElementById("ddlInfants;" + iRoomIndx);
                            iInInfants = Convert.ToInt16(elem.GetAttribute("value"));
                            // Start date and nights come from the room's own fields. This branch
                            // has no try, so a bad value throws to the caller of ddl_Change.
                            DateTime dtStartv = Convert.ToDateTime(webBrowser1.Document.GetElementById("tbsdtStart;" + iRoomIndx)
                                    .GetAttribute("value"));
                            short iNights =
                                Convert.ToInt16(
                                    webBrowser1.Document.GetElementById("ddlNights;" + iRoomIndx)
                                        .GetAttribute("value"));
                            decimal cUnitPricev = 0;
                            // Once the clerk has refused list prices for this round, no list price
                            // is computed. cUnitPricev stays 0, which skips the repricing below.
                            if (_Params.eByPriceList != eUserDecision_t.No)
                            {
                                string sdescription = string.Empty;
                                // Priced under the current board basis and currency. For the
                                // board-basis call this is the new basis, stored before the nested
                                // call.
                                cUnitPricev = ExtProcs.CalcSIFullPrice(_bPriceWithNoVat, _bClientNoVat, iParentItemId,
                                    _Params.iPriceLevel, _Params.iCurrency,
                                    _Params.eBoardBase, dtStartv, iNights, iInAdults, iInChilds, iInInfants,
                                    _Params.iActiveDays, ref sdescription);
                            }
                            // For a checked coupon or a package room nothing is repriced, but the
                            // extras quantities and the totals below are still recalculated.
                            elem = webBrowser1.Document.GetElementById("chkCoupon;" + iRoomIndx);
                            bool isPckgRoom = (bIsRoomPackage(iRoomIndx) > -1);
                            // The checked attribute is compared with true.ToString(), the text
                            // "True".
                            if (!(elem.GetAttribute("checked") == true.ToString()) && !isPckgRoom)
                            {
                                // A list price of 0, including the refused case, leaves unit
                                // price, discount and total as they were.
                                if (cUnitPricev > 0)
                                {
                                    decimal cDiscount = 0;
                                    decimal cUnitPrice = 0;
                                    elem = webBrowser1.Document.GetElementById("cDiscount;" + iRoomIndx);
                                    if (elem != null)
                                    {
                                        try
                                        {
                                            cDiscount = EZMisc.CMisc.ToDecimal(elem.GetAttribute("value"));
                                        }
                                        catch { }
                                    }
                                    elem = webBrowser1.Document.GetElementById("cUnitPrice;" + iRoomIndx);
                                    if (elem != null)
                                    {
                                        try
                                        {
                                            cUnitPrice = EZMisc.CMisc.ToDecimal(elem.GetAttribute("value"));
                                        }
                                        catch { }
                                    }
                                    // The discount is written back in N2 form, or blanked at 0,
                                    // before the price comparison.
                                    elem = webBrowser1.Document.GetElementById("cDiscount;" + iRoomIndx);
                                    if (cDiscount == 0)
                                    {
                                        if (elem != null)
                                            elem.SetAttribute("value", "");
                                    }
                                    else if (elem != null)
                                        elem.SetAttribute("value", cDiscount.ToString("N2"));
                                    bool bRateChanged;
                                    int UserChanged;
                                    // Package and day-rate tariffs compare only the unit price and
                                    // let the blur handler derive the total. Other tariffs also
                                    // write the total.
                                    if (_Params.eTariffType == eTariffType_t.DayRate_Period ||
                                        _Params.eTariffType == eTariffType_t.DayRate_Forever ||
                                        _Params.eTariffType == eTariffType_t.PkgTariff)
                                    {
                                        // These tariffs compare only against a positive shown unit
                                        // price. A blank shown price takes the list price without
                                        // asking.
                                        elem = webBrowser1.Document.GetElementById("cUnitPrice;" + iRoomIndx);
                                        bRateChanged = false;
                                        // For example, shown 500 and list 480 asks, or uses the
                                        // stored decision. Shown 480 and list 480 writes 480
                                        // again.
                                        if (cUnitPrice > 0 && cUnitPrice != cUnitPricev)
                                        {
                                            // Same decision table as in the room-type branch: None
                                            // asks every time, NeedAsk asks once and stores Yes or
                                            // No, No keeps the price, and Yes or any other value
                                            // replaces it.
                                            switch (_Params.eByPriceList)
                                            {
                                                case eUserDecision_t.None:
                                                    UserChanged =
                                                        CalvoNix.CMsg.ShowOptions(this, _Token, _mdb.Msg(131, _Token.eLang),
                                                            _mdb.Msg(132, _Token.eLang));
                                                    break;
                                                case eUserDecision_t.NeedAsk:
                                                    UserChanged =
                                                        CalvoNix.CMsg.ShowOptions(this, _Token, _mdb.Msg(131, _Token.eLang),
                                                            _mdb.Msg(132, _Token.eLang));
                                                    _Params.eByPriceList = (UserChanged == 1)
                                                        ? eUserDecision_t.Yes
                                                        : eUserDecision_t.No;
                                                    break;
                                                case eUserDecision_t.No:
                                                    UserChanged = 2;
                                                    break;
                                                case eUserDecision_t.Yes:
                                                    UserChanged = 1;
                                                    break;
                                                default:
                                                    UserChanged = 1;
                                                    break;
                                            }
                                            bRateChanged = !(UserChanged == 2);
                                        }
                                        else bRateChanged = true;
                                        if (bRateChanged)
                                            elem.SetAttribute("value", (cUnitPricev > 0) ? cUnitPricev.ToString("N2") : "");
                                        else
                                            elem.SetAttribute("value", (cUnitPrice > 0) ? cUnitPrice.ToString("N2") : "");
                                        // The unit-price blur then derives the total for these
                                        // tariffs.
                                        OnBlur("cUnitPrice;" + iRoomIndx, "");
                                    }
                                    else
                                    {
                                        // cNewPrice is the shown unit price shifted by the guest
                                        // change. bKeepPrice skips all writes at the end.
                                        decimal cNewPrice = 0;
                                        bool bKeepPrice = false;
                                        // Other tariffs with a guest-count change: the expected
                                        // price = current unit price + difference in that guest
                                        // count × per-guest prices for each day of the stay. For
                                        // example, 2 → 3 adults at 100 and 110 a night gives 400 +
                                        // 1 × 210 = 610.
                                        if (_Params.eLastUserChanged == eLastUserChanged_t.Childs ||
                                            _Params.eLastUserChanged == eLastUserChanged_t.Adults ||
                                            _Params.eLastUserChanged == eLastUserChanged_t.Infants)
                                        {
                                            // The three lists are filled through ref by the delta
                                            // call. The loops below sum their entries times the
                                            // count difference.
                                            ArrayList alAdultsPrices = null;
                                            ArrayList alChildsPrices = null;
                                            ArrayList alInfantsPrices = null;
                                            // The delta call is made with 10 adults and 1 child as
                                            // counts, and only the returned per-guest lists are
                                            // used.
                                            short iChildsForDelta = 1;
                                            short iAdultsForDelta = 10;
                                            // A CRoomRateFactory is built on _DBInterface for this
                                            // one call.
                                            new CRoomRateFactory(_DBInterface).GetPrice_OneRoom_Delta(_Params.ResItem,
                                                _Params.eTariffType, _Params.eOTH_HU, iParentItemId, _Params.iPriceLevel,
                                                _Params.iCurrency, _Params.eBoardBase, dtStartv, iNights, iAdultsForDelta,
                                                iChildsForDelta, iInInfants, _Params.iActiveDays, ref alAdultsPrices,
                                                ref alChildsPrices, ref alInfantsPrices);
                                            short iAdultsDiff = 0;
                                            short iLastAdults = 0;
                                            short iChildsDiff = 0;
                                            short iLastChilds = 0;
                                            short iInfantsDiff = 0;
                                            short iLastInfants = 0;
                                            decimal cDelta = 0;
                                            // Only the list for the guest kind that changed is
                                            // used.
                                            if (_Params.eLastUserChanged == eLastUserChanged_t.Childs)
                                            {
                                                try
                                                {
                                                    // An unparsable previous value is read as 0, so the
                                                    // whole new count is treated as added.
                                                    iLastChilds = Convert.ToInt16(_Params.sLastValue);
                                                }
                                                catch { }
                                                // For example, going from 1 to 3 children at 40 a
                                                // night over 2 nights gives a difference of 2 and a
                                                // delta of 2 × (40 + 40) = 160. A decrease gives a
                                                // negative delta.
                                                iChildsDiff = Convert.ToInt16(iInChilds - iLastChilds);
                                                cDelta = 0;
                                                for (int i = 0; i < alChildsPrices.Count; i++)
                                                {
                                                    cDelta += iChildsDiff * Convert.ToDecimal(alChildsPrices[i]);
                                                }
                                            }
                                            else if (_Params.eLastUserChanged == eLastUserChanged_t.Adults)
                                            {
                                                try
                                                {
                                                    iLastAdults = Convert.ToInt16(_Params.sLastValue);
                                                }
                                                catch { }
                                                // sLastValue holds the previous adult count saved
                                                // when the clerk made the change.
                                                iAdultsDiff = Convert.ToInt16(iInAdults - iLastAdults);
                                                cDelta = 0;
                                                for (int i = 0; i < alAdultsPrices.Count; i++)
                                                {
                                                    cDelta += iAdultsDiff * Convert.ToDecimal(alAdultsPrices[i]);
                                                }
                                            }
                                            else if (_Params.eLastUserChanged == eLastUserChanged_t.Infants)
                                            {
                                                try
                                                {
                                                    iLastInfants = Convert.ToInt16(_Params.sLastValue);
                                                }
                                                catch { }
                                                // Infant deltas follow the same rule, using the
                                                // infant price list.
                                                iInfantsDiff = Convert.ToInt16(iInInfants - iLastInfants);
                                                cDelta = 0;
                                                for (int i = 0; i < alInfantsPrices.Count; i++)
                                                {
                                                    cDelta += iInfantsDiff * Convert.ToDecimal(alInfantsPrices[i]);
                                                }
                                            }
                                            // With no shown unit price, this is just the delta.
                                            cNewPrice = cUnitPrice + cDelta;
                                            // If the shifted price differs from the list price,
                                            // the clerk gets three options. 1 takes the list
                                            // price, 3 keeps the current price unchanged, and any
                                            // other answer uses the shifted price.
                                            if (cNewPrice != cUnitPricev)
                                            {
                                                // No stored decision is consulted here. A
                                                // guest-count change asks whenever the shifted price
                                                // and the list price differ, unless eByPriceList is
                                                // No.
                                                UserChanged = CalvoNix.CMsg.ShowOptions3(this, _Token,
                                                    _mdb.Msg(131, _Token.eLang), _mdb.Msg(311, _Token.eLang),
                                                    _mdb.Msg(132, _Token.eLang));
                                                bRateChanged = UserChanged == 1;
                                                bKeepPrice = UserChanged == 3;
                                                // For example, shown 400, delta 210 and list 600:
                                                // answer 1 writes 600, answer 3 writes nothing, and
                                                // any other answer writes 610.
                                                if (!bRateChanged)
                                                    cUnitPricev = cNewPrice;
                                            }
                                        }
                                        else if (_Params.eLastUserChanged == eLastUserChanged_t.BoardBase ||
                                                 _Params.eLastUserChanged == eLastUserChanged_t.Currency)
                                        {
                                            // A board basis or currency change reprices the
                                            // previous board basis or currency and compares it
                                            // with the shown unit price. If they match, or either
                                            // is 0, the shown price was the list price and is
                                            // replaced without asking.
                                            decimal cLastPrice = 0;
                                            decimal cCurPrice = 0;
                                            EldeTro.eBoardBase_t eLastBoardBase;
                                            short iLastCurrency = 0;
                                            string sdescription = string.Empty;
                                            // BoardBase reprices with the previous board basis
                                            // from sLastValue. Currency reprices with the previous
                                            // currency id.
                                            if (_Params.eLastUserChanged == eLastUserChanged_t.BoardBase)
                                            {
                                                try
                                                {
                                                    eLastBoardBase = (EldeTro.eBoardBase_t)Convert.ToInt32(_Params.sLastValue);
                                                }
                                                catch
                                                {
                                                    // An unparsable previous basis falls back to the
                                                    // enum's default, the value 0.
                                                    eLastBoardBase = default(EldeTro.eBoardBase_t);
                                                }
                                                cLastPrice = ExtProcs.CalcSIFullPrice(_bPriceWithNoVat, _bClientNoVat, iParentItemId,
                                                    _Params.iPriceLevel, _Params.iCurrency, eLastBoardBase, dtStartv, iNights,
                                                    iInAdults, iInChilds, iInInfants, _Params.iActiveDays, ref sdescription);
                                            }
                                            else
                                            {
                                                try
                                                {
                                                    iLastCurrency = Convert.ToInt16(_Params.sLastValue);
                                                    cLastPrice = ExtProcs.CalcSIFullPrice(_bPriceWithNoVat, _bClientNoVat, iParentItemId,
                                                        _Params.iPriceLevel, iLastCurrency, _Params.eBoardBase, dtStartv, iNights,
                                                        iInAdults, iInChilds, iInInfants, _Params.iActiveDays, ref sdescription);
                                                }
                                                catch
                                                {
                                                    // A failed currency repricing gives 0, which takes
                                                    // the list price without asking.
                                                    cLastPrice = 0;
                                                }
                                            }
                                            elem = webBrowser1.Document.GetElementById("cUnitPrice;" + iRoomIndx);
                                            try
                                            {
                                                // A blank shown field stays 0 and also skips the
                                                // dialog.
                                                cCurPrice = Convert.ToDecimal(elem.GetAttribute("value"));
                                            }
                                            catch { }
                                            // For example, an old-basis price of 400 equal to the
                                            // shown 400 means the price was not set by hand, so
                                            // the new list price replaces it.
                                            if (cLastPrice == cCurPrice || cLastPrice == 0 || cCurPrice == 0)
                                            {
                                                bKeepPrice = false;
                                            }
                                            else
                                            {
                                                // Same decision table as above. A stored No keeps
                                                // the shown price without a dialog.
                                                switch (_Params.eByPriceList)
                                                {
                                                    case eUserDecision_t.None:
                                                        UserChanged =
                                                            CalvoNix.CMsg.ShowOptions(this, _Token, _mdb.Msg(131, _Token.eLang),
                                                                _mdb.Msg(132, _Token.eLang));
                                                        break;
                                                    case eUserDecision_t.NeedAsk:
                                                        UserChanged =
                                                            CalvoNix.CMsg.ShowOptions(this, _Token, _mdb.Msg(131, _Token.eLang),
                                                                _mdb.Msg(132, _Token.eLang));
                                                        _Params.eByPriceList = (UserChanged == 1)
                                                            ? eUserDecision_t.Yes
                                                            : eUserDecision_t.No;
                                                        break;
                                                    case eUserDecision_t.No:
                                                        UserChanged = 2;
                                                        break;
                                                    case eUserDecision_t.Yes:
                                                        UserChanged = 1;
                                                        break;
                                                    default:
                                                        UserChanged = 1;
                                                        break;
                                                }
                                                bRateChanged = !(UserChanged == 2);
                                                // bKeepPrice follows the answer, so a refusal leaves
                                                // unit price and total as shown.
                                                bKeepPrice = !bRateChanged;
                                            }
                                        }
                                        // Unless the clerk chose to keep the price, unit price and
                                        // total (unit − discount) are written. A zero price is
                                        // shown blank.
                                        if (!bKeepPrice)
                                        {
                                            // Also reached for other markers, such as SI or None,
                                            // where no comparison is made and the list price is
                                            // written directly.
                                            elem = webBrowser1.Document.GetElementById("cUnitPrice;" + iRoomIndx);
                                            elem.SetAttribute("value", (cUnitPricev > 0) ? cUnitPricev.ToString("N2") : "");
                                            elem = webBrowser1.Document.GetElementById("cPrice;" + iRoomIndx);
                                            // For example, list 600 with a discount of 50 gives a
                                            // total of 550.00. The total is blanked only when the
                                            // unit price is 0.
                                            elem.SetAttribute("value",
                                                (cUnitPricev > 0) ? (cUnitPricev - cDiscount).ToString("N2") : "");
                                        }
                                    }
                                }
                                else if (_Params.eTariffType == eTariffType_t.PkgTariff ||
                                         _Params.eTariffType == eTariffType_t.DayRate_Forever)
                                {
                                    // For these two tariffs, a coupon or package room still gets
                                    // the unit-price blur recalculation, while DayRate_Period does
                                    // not.
                                    OnBlur("cUnitPrice;" + iRoomIndx, "");
                                }
                                // Extras quantities depend on guests and nights, not on board
                                // basis, currency or times. Those changes skip the room's extras
                                // quantities, while reservation-level extras are always recounted.
                                if (_Params.eLastUserChanged != eLastUserChanged_t.BoardBase &&
                                    _Params.eLastUserChanged != eLastUserChanged_t.Currency &&
                                    _Params.eLastUserChanged != eLastUserChanged_t.checkIn_or_Out_Time)
                                {
                                    // CalcAddsQty recounts this room's extras for the current
                                    // guests and nights.
                                    CalcAddsQty(iRoomIndx);
                                }
                                // CalcResAddsQtys runs for every marker while eReCalc_ResAdds is
                                // still NeedAsk.
                                CalcResAddsQtys();
                                // Totals are refreshed through room 0's price blur, as in the
                                // other branches.
                                OnBlur("cPrice;0", "");
                            }
                        }
                        // Resets the extras recalculation decision and both change markers, so the
                        // next change made by the clerk starts clean.
                        _Params.eReCalc_ResAdds.Value = eUserDecision_t.None;
                        _Params.FalseAlarm_UserChanged.IsOn = false;
                        if (!_Params.FalseAlarm_UserChanged.IsOn)
                        {
                            _Params.eLastUserChanged = eLastUserChanged_t.None;
                        }
                        break;
                    }
            }
        }
        #endregion

    }
}
