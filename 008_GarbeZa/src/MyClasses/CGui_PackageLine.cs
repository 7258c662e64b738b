/*
 * Binds one line of a package to input elements in a browser-hosted order page, and works out its
 * quantity, unit quantity, date and price from the parent package extra. Each page element is
 * found by a fixed prefix plus sElementIdExt, a suffix built from the parent's reservation line
 * id, its iAdds and this line's index. After_Extra_Changed recomputes the line's values and then
 * calls ShowHideFields. UpdPackaheHeader sums the unit prices of the parent's lines into the
 * parent's prices and asks the parent to recompute.
 */
using System;
using System.Collections.Generic;

using EZdb;
using GalvaRix;
using EZMisc;
using EldeTro;
using System.Windows.Forms;
using CalvoNix;

namespace GarbeZa.MyClasses
{
    public class CGui_PackageLine : CGui_Extra
    {
        /// <summary>
        /// Position of this line within the parent's package lines; it is the last part of the
        /// element id suffix, so it must match the index used when the page elements were created.
        /// </summary>
        private int iIndex;
        /// <summary>
        /// The package extra that owns this line. Its iResLineId and iAdds form the element ids,
        /// its quantities drive this line's quantity, and its Extra flags (ticket, virtual,
        /// dynamic, with room) choose how this line is priced.
        /// </summary>
        private CGui_Extra _ParentExtra;

        /// <summary>
        /// Stores the shared form and browser and creates this line's own PackageLines collection,
        /// with this line as its owner.
        /// </summary>
        public CGui_PackageLine(eGuiExtraType_t a_eGuiExtraType, frmOrder a_frmOrder, WebBrowser a_webBrowser, CGui_Extra a_ParentExtra, int a_iIndex)
        {
            _eGuiExtraType = a_eGuiExtraType;
            _frmOrder = a_frmOrder;
            _ParentExtra = a_ParentExtra;
            iIndex = a_iIndex;
            _webBrowser = a_webBrowser;

            this.PackageLines = new CGui_PackageLines(_frmOrder, this, _webBrowser);
        }

        public CGui_Extra ParentExtra
        {
            get { return _ParentExtra; }
        }

        /// <summary>
        /// Example: parent iResLineId 5, iAdds 2, index 3 gives "_PackageLine;5;2;3". A negative
        /// iResLineId is left out, so the same line gives "_PackageLine;2;3".
        /// </summary>
        public override string sElementIdExt
        {
            get
            {
                string sElementExt = "";
                sElementExt += "_PackageLine;";
                if (_ParentExtra.iResLineId >= 0)
                {
                    sElementExt += _ParentExtra.iResLineId.ToString() + ";";
                }
                sElementExt += _ParentExtra.iAdds.ToString() + ";";
                sElementExt += iIndex.ToString();
                return sElementExt;
            }
        }
        /// <summary>
        /// Unit quantity kept only in the page input. A value of 0, text that does not parse, a
        /// value outside the Int16 range, or a missing element (GetAttribute then throws inside the
        /// try) all read as 1.
        /// </summary>
        public Int16 iQtyUnit
        {
            get
            {
                HtmlElement htmlElement = _webBrowser.Document.GetElementById("tbiAddsQtyUnit" + sElementIdExt);
                try
                {
                    Int16 iVal = Convert.ToInt16(htmlElement.GetAttribute("value"));
                    if (iVal == 0)
                    {
                        return Convert.ToInt16(1);
                    }
                    else
                    {
                        return Convert.ToInt16(iVal);
                    }
                }
                catch
                {
                    return 1;
                }
            }
            set
            {
                _webBrowser.Document.GetElementById("tbiAddsQtyUnit" + sElementIdExt).SetAttribute("value", value.ToString());
            }
        }
        /// <summary>
        /// Date kept in the page input. The value 2001-01-01 means "not set"; it is also the result
        /// when the text does not parse or the element is missing.
        /// </summary>
        public override DateTime dtValue
        {
            get
            {
                DateTime dtVal = Convert.ToDateTime("2001-01-01");
                HtmlElement htmlel = _webBrowser.Document.GetElementById("dtAdds" + sElementIdExt);
                try
                {
                    dtVal = Convert.ToDateTime(htmlel.GetAttribute("value"));
                }
                catch
                { }

                // if no date is set, and package is at room level, assign the room's dtStart as dtValue.
                if (dtVal == Convert.ToDateTime("2001-01-01"))
                {
                    if (_ParentRoom != null)
                    {
                        // This line's own _ParentRoom is used here, not the parent extra's room.
                        dtVal = _ParentRoom.dtStart;
                    }
                }
                return dtVal;
            }
            set
            {
                // Written as a short date string in the current culture; the getter parses it back
                // with Convert.ToDateTime.
                _webBrowser.Document.GetElementById("dtAdds" + sElementIdExt).SetAttribute("value", value.ToShortDateString());
            }
        }
        /// <summary>
        /// With eRefresh_t.ALL the date, unit quantity and prices are rebuilt from the extra and
        /// the parent. Any other value only recomputes iQty and cPrice from the unit quantity and
        /// unit price already stored. Fields are redrawn only for ALL and NOTHING.
        /// </summary>
        public override void After_Extra_Changed(CMdb _mdb, eRefresh_t eRefresh)
        {
            if (eRefresh == eRefresh_t.ALL)
            {
                if (iExtraId > 0)
                {
                    // Set default date.
                    if ((Extra.bIsActivity) && ((int)eLicenseType_t.Activities & _frmOrder._Token.iLicenseType) > 0)
                    {
                        // Both branches copy the parent's date, so the line starts on the same day
                        // as its package.
                        dtValue = _ParentExtra.dtValue;
                    }
                    else
                    {
                        dtValue = _ParentExtra.dtValue;
                    }

                    // A ticket package is counted once: one unit and a quantity of 1, whatever the
                    // persons or nights.
                    if (_ParentExtra.Extra.bPackageTicket)
                    {
                        int iUnits = 1;
                        short iNights = 1;
                        iQtyUnit = (Int16)iUnits;
                        iQty = iNights;
                    }
                    else if ((_ParentExtra.Extra.bPackageVirtual))
                    {
                        // For a virtual package the person and night counts come from the parent's
                        // room. Without a room, WithNoRoom mode uses 1 adult, 0 children and 1
                        // night; other modes use the form's room totals and the order's nights.
                        int iAdults;
                        int iChilds;
                        int iNights;
                        if (_ParentExtra._ParentRoom != null)
                        {
                            iAdults = _ParentExtra._ParentRoom.iAdults;
                            iChilds = _ParentExtra._ParentRoom.iChilds;
                            iNights = _ParentExtra._ParentRoom.iNights;
                        }
                        else
                        {
                            if (_frmOrder._Params.frmResMode == FormResMode_t.WithNoRoom)
                            {
                                iAdults = 1;
                                iChilds = 0;
                                iNights = 1;
                            }
                            else
                            {
                                iAdults = _frmOrder.FrmGui.iAdults_Rooms;
                                iChilds = _frmOrder.FrmGui.iChilds_Rooms;
                                iNights = _frmOrder._Params.iNights;
                            }
                        }
                        switch (Extra.eDebitType)
                        {
                            case (eDebitType_t.PerPerson):
                                // Integer division: units are the room's persons split across the
                                // parent's quantity, e.g. 2 adults + 1 child over parent quantity
                                // 2 gives 1 unit, not 1.5. A parent quantity of 0 counts as 1.
                                iQtyUnit = Convert.ToInt16((iAdults + iChilds) / Math.Max((int)_ParentExtra.iQty, 1));
                                break;
                            case (eDebitType_t.PerPersonEachNight):
                                // Integer division after the multiplication: 2 adults + 1 child
                                // over 3 nights with parent quantity 2 gives 3*3/2 = 4 units.
                                // Convert.ToInt16 throws OverflowException if the result is above
                                // 32767.
                                iQtyUnit = Convert.ToInt16((iAdults + iChilds) * iNights / Math.Max((int)_ParentExtra.iQty, 1));
                                break;
                            default:
                                // Any other debit type counts as one unit per package.
                                iQtyUnit = 1;
                                break;
                        }
                    }

                    // Only virtual and dynamic packages price their lines. iQty is raised from 0
                    // to 1 so that the price is not zero. The unit price is looked up for the
                    // line's date and the item's weekend days, and the original price is kept
                    // before VAT is adjusted for the client, the extra and the price list.
                    if (_ParentExtra.Extra.bPackageVirtual || _ParentExtra.Extra.bPackageDynamic)
                    {
                        if (iQty == 0)
                            iQty = 1;
                        decimal _cUnitPrice_Original = Extra.GetPrice(0, 0, dtValue, _frmOrder._Token.Item.iWeekendDays_Extras);
                        cUnitPrice_Original = _cUnitPrice_Original;
                        COrderProcs COP = new COrderProcs(_webBrowser, _frmOrder._Params);
                        decimal _cUnitPrice = COP.ManipulateVatPrice(_frmOrder._Params.ResItem.iItemId, _frmOrder._bClient_VatFree, _cUnitPrice_Original, Extra.bTuristNoVat, Extra.bVatFree, _frmOrder._Params.cVat, _frmOrder._Params.eExtrasPriceListIncVat);
                        cUnitPrice = _cUnitPrice;
                        cPrice = cUnitPrice * iQty;
                    }
                }
                else
                {
                    // Without a selected extra (id 0 or less), quantity and all prices are
                    // cleared, so the line adds nothing to the package sum.
                    iQty = 0;
                    cUnitPrice = 0.00M;
                    cPrice = 0.00M;
                    cUnitPrice_Original = 0.00M;
                }
            }
            else
            {
                // A ticket line stays at quantity 1. Otherwise, with iQtyUnit 2, parent iQty 3 and
                // iQty_Child 1, iQty is 2*(3+1) = 8 and cPrice is 8 times the unit price.
                if (_ParentExtra.Extra.bPackageTicket)
                    iQty = 1;
                else
                    iQty = Convert.ToInt16((iQtyUnit * (_ParentExtra.iQty + _ParentExtra.iQty_Child)));
                cPrice = iQty * cUnitPrice;
            }

            // Other refresh values leave the page fields as they are.
            if ((eRefresh == eRefresh_t.ALL) || (eRefresh == eRefresh_t.NOTHING))
            {
                ShowHideFields(_mdb, eRefresh);
            }
        }
        /// <summary>
        /// Loads the package header for the order's item and the parent's package id, and does
        /// nothing for ticket packages. For other packages it sets the parent's adult and child
        /// unit prices to the sum of unit price times unit quantity over the parent's lines that
        /// have an extra. For example, lines at 50 x 2 and 30 x 1 give 130.
        /// </summary>
        public void UpdPackaheHeader(CMdb _mdb)
        {
            CDBInterface CDBI = new CDBInterface(_mdb);
            EldeTro.Cache.bxPackageHeader oPackage = CDBI.PackageHeader(_frmOrder._Params.ResItem.iItemId, _ParentExtra.iPackageId);
            if (!oPackage.bTicket)
            {
                // This line's own price is refreshed first, from the quantity and unit price
                // already set.
                cPrice = Convert.ToInt16(iQty) * cUnitPrice;
                decimal cUnitPrice_tmp = 0.00M;

                CGui_PackageLine TempGui;
                // Iterates over the parent's collection, so a change on any one line re-totals
                // every line of the package.
                foreach (KeyValuePair<int, CGui_PackageLine> entry in _ParentExtra.PackageLines.lst)
                {
                    TempGui = entry.Value;
                    if (TempGui.iExtraId > 0)
                    {
                        cUnitPrice_tmp += TempGui.cUnitPrice * TempGui.iQtyUnit;
                    }
                }
                _ParentExtra.cUnitPrice = cUnitPrice_tmp;
                _ParentExtra.cUnitPrice_Child = cUnitPrice_tmp;

                if ((_ParentExtra.Extra.bPackageWithRoom) && (!_ParentExtra.Extra.bPackageVirtual))
                {
                    _ParentExtra.cPrice = cUnitPrice_tmp + (_ParentExtra.Extra.cBasePrice - _ParentExtra.Extra.cPrice_PackageLines);
                }

                // NOTHING makes the parent recompute from the new unit prices without a full
                // rebuild from its extra.
                _ParentExtra.After_Extra_Changed(_mdb, eRefresh_t.NOTHING);
            }
        }

        /// <summary>
        /// Resets the defaults first (date shown, edit button hidden, time fields hidden if
        /// present), then applies one type rule. The else-if order decides precedence: activity
        /// first, then meal, then per-night, then timing. The elements read without a null check
        /// (dtAdds, btEdtAdd, dtAddsEnd, tdiAddsQty) must exist in the page, or the method throws
        /// NullReferenceException.
        /// </summary>
        protected override void ShowHideFields(CMdb _mdb, eRefresh_t eRefresh_t)
        {
            HtmlElement htmlel;

            // default visible.

            htmlel = _webBrowser.Document.GetElementById("dtAdds" + sElementIdExt);
            _webBrowser.Document.InvokeScript("Show", new String[] { htmlel.Id });

            htmlel = _webBrowser.Document.GetElementById("btEdtAdd" + sElementIdExt);
            _webBrowser.Document.InvokeScript("Hide", new String[] { htmlel.Id });

            htmlel = _webBrowser.Document.GetElementById("dtTimeAdds" + sElementIdExt);
            if (htmlel != null)
            {
                _webBrowser.Document.InvokeScript("Hide", new String[] { htmlel.Id });
            }

            htmlel = _webBrowser.Document.GetElementById("dtTimeAdds2" + sElementIdExt);
            if (htmlel != null)
            {
                _webBrowser.Document.InvokeScript("Hide", new String[] { htmlel.Id });
            }

            // visibilities depending on extra's type.

            if ((Extra != null) && (Extra.bIsActivity))
            {
                // Activities replace the date input with the edit button.
                htmlel = _webBrowser.Document.GetElementById("dtAdds" + sElementIdExt);
                _webBrowser.Document.InvokeScript("Hide", new String[] { htmlel.Id });

                htmlel = _webBrowser.Document.GetElementById("btEdtAdd" + sElementIdExt);
                _webBrowser.Document.InvokeScript("Show", new String[] { htmlel.Id });
            }
            else if ((Extra != null) && (Extra.IsMeal))
            {
                htmlel = _webBrowser.Document.GetElementById("dtTimeAdds" + sElementIdExt);
                if (htmlel != null)
                    _webBrowser.Document.InvokeScript("Hide", new String[] { htmlel.Id });

                htmlel = _webBrowser.Document.GetElementById("dtTimeAdds2" + sElementIdExt);
                if (htmlel != null)
                    _webBrowser.Document.InvokeScript("Hide", new String[] { htmlel.Id });

                htmlel = _webBrowser.Document.GetElementById("dtTimeAdds" + sElementIdExt);
                if (htmlel != null)
                    _webBrowser.Document.InvokeScript("Hide", new String[] { htmlel.Id });

                htmlel = _webBrowser.Document.GetElementById("dtTimeAdds2" + sElementIdExt);
                if (htmlel != null)
                    _webBrowser.Document.InvokeScript("Hide", new String[] { htmlel.Id });

                htmlel = _webBrowser.Document.GetElementById("dtAdds" + sElementIdExt);
                _webBrowser.Document.InvokeScript("Hide", new String[] { htmlel.Id });

                htmlel = _webBrowser.Document.GetElementById("btEdtAdd" + sElementIdExt);
                _webBrowser.Document.InvokeScript("Show", new String[] { htmlel.Id });
                // The meal's edit button image is switched by renaming "btMeter." to "btClock." in
                // its src; if the name is already changed, Replace leaves it as it is.
                htmlel.SetAttribute("src", htmlel.GetAttribute("src").Replace("btMeter.", "btClock."));

                htmlel = _webBrowser.Document.GetElementById("tbiAddsQty" + sElementIdExt);
                // The quantity input is locked for meals.
                htmlel.SetAttribute("disabled", "disabled");
            }
            else if ((Extra != null) && ((Extra.eDebitType == eDebitType_t.eNight)))
            {
                // Per-night extras also show the end date input.
                htmlel = _webBrowser.Document.GetElementById("dtAddsEnd" + sElementIdExt);
                _webBrowser.Document.InvokeScript("Show", new String[] { htmlel.Id });
            }
            else if ((Extra != null) && ((Extra.bTiming)))
            {
                // The time fields are shown only for timing extras and are optional in the page.
                htmlel = _webBrowser.Document.GetElementById("dtTimeAdds" + sElementIdExt);
                if (htmlel != null)
                {
                    _webBrowser.Document.InvokeScript("Show", new String[] { htmlel.Id });
                }

                htmlel = _webBrowser.Document.GetElementById("dtTimeAdds2" + sElementIdExt);
                if (htmlel != null)
                {
                    _webBrowser.Document.InvokeScript("Show", new String[] { htmlel.Id });
                }
            }

            // readonly fields depending on package's type.

            htmlel = _webBrowser.Document.GetElementById("tdiAddsQty" + sElementIdExt);
            // The quantity cell is always locked, because iQty is derived from the unit quantity
            // and the parent's quantities.
            htmlel.SetAttribute("disabled", "disabled");

            // Virtual packages compute the unit quantity from persons and nights, so it is not
            // editable.
            if (_ParentExtra.Extra.bPackageVirtual)
            {
                htmlel = _webBrowser.Document.GetElementById("tdiAddsQtyUnit" + sElementIdExt);
                if (htmlel != null)
                    htmlel.SetAttribute("disabled", "disabled");
            }
            else if (_ParentExtra.Extra.bPackageTicket)
            {
                // Ticket packages lock the unit quantity at 1 and the unit price at 0, which
                // matches the ticket branch of After_Extra_Changed.
                htmlel = _webBrowser.Document.GetElementById("tdiAddsQtyUnit" + sElementIdExt);
                if (htmlel != null)
                    htmlel.SetAttribute("disabled", "disabled");
                if (htmlel != null)
                    htmlel.SetAttribute("value", "1");

                htmlel = _webBrowser.Document.GetElementById("tdcUnitPriceAdds" + sElementIdExt);
                if (htmlel != null)
                    htmlel.SetAttribute("disabled", "disabled");
                if (htmlel != null)
                    htmlel.SetAttribute("value", "0");
            }

        }
    }
}
