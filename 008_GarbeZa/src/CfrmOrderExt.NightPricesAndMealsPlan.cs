/*
 * Handles the per-row night-price and meals-plan buttons of an order form shown in an embedded
 * WebBrowser, where each row's inputs are found by element ids ending in ";" plus the row index.
 * btNightPrice_Click reads the row's dates, occupancy, board and prices, then rebuilds or adjusts
 * the serialized per-night price list kept in the button's "value" attribute. It shows the
 * ResNightsPrice dialog, writes the edited list back and locks or unlocks the occupancy fields.
 * The FillByForm methods turn the stored strings back into sub-item objects, undoing the row
 * defaults that the click handler filled in. The IMealsPlan members give the meals-plan dialog
 * access to one row through the btMealsPlan_* properties.
 */
using GalvaRix;
using EZdb;
using GarbeZa.Forms;

using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace GarbeZa
{
    public partial class CfrmOrderExt:GalvaRix.RoomsBoard.IMealsPlan
    {
        /// <summary>
        /// Opens the per-night price editor for row iIndex, where sId is the id of the button
        /// holding the serialized night list. Only Reg, Daily and PersonPerNight tariffs are
        /// handled, and a row whose sub-item id is not positive does nothing. The first lookup uses
        /// the webBrowser1 parameter, but every later lookup goes through this.webBrowser1, the
        /// instance field.
        /// </summary>
        public void btNightPrice_Click(string sId, int iIndex, WebBrowser webBrowser1, frmOrder _frmOrder, Forms.Extras_FastInsert _frmExtras_FastInsert)
        {
            HtmlElement el;

            int iSubItemId;
            string sText = "";
            DateTime dDateStart, dDateEnd;
            Int16 iAdults, iChilds, iInfants, iDays;
            decimal cPrice,cUnitPrice;
            // Starts as the tariff-wide board and is replaced by the row's own board dropdown when
            // that parses.
            EldeTro.eBoardBase_t eBoardBase = _Params.eBoardBase;

            if (_Params.eTariffType == EldeTro.eTariffType_t.Reg || _Params.eTariffType == EldeTro.eTariffType_t.Daily || _Params.eTariffType == EldeTro.eTariffType_t.PersonPerNight)
            {
                // The sub-item dropdown has no fallback and no try, so it must exist for the row
                // and hold a numeric value.
                el = webBrowser1.Document.GetElementById("ddlSubItems;" + iIndex.ToString());
                iSubItemId = Convert.ToInt32(el.GetAttribute("value"));

                // A row-specific start field is used when it exists, otherwise the shared
                // "tbsDate" field. The end date below follows the same pattern with "tbdtEnd".
                el = this.webBrowser1.Document.GetElementById("tbsdtStart;" + iIndex.ToString());
                if (el == null)
                {
                    el = this.webBrowser1.Document.GetElementById("tbsDate");
                }
                dDateStart = Convert.ToDateTime(el.GetAttribute("value"));

                el = this.webBrowser1.Document.GetElementById("tbsdtEnd;" + iIndex.ToString());
                if (el == null)
                {
                    el = this.webBrowser1.Document.GetElementById("tbdtEnd");
                }
                dDateEnd = Convert.ToDateTime(el.GetAttribute("value"));

                // Nights are whole days between the dates, e.g. start on the 1st and end on the
                // 4th gives iDays = 3. This count is what the night list is trimmed or padded to.
                iDays = Convert.ToInt16((dDateEnd - dDateStart).Days);

                el = this.webBrowser1.Document.GetElementById("ddlAdults;" + iIndex.ToString());
                iAdults = Convert.ToInt16(el.GetAttribute("value"));

                el = this.webBrowser1.Document.GetElementById("ddlChilds;" + iIndex.ToString());
                iChilds = Convert.ToInt16(el.GetAttribute("value"));

                el = this.webBrowser1.Document.GetElementById("ddlInfants;" + iIndex.ToString());
                iInfants = Convert.ToInt16(el.GetAttribute("value"));

                el = this.webBrowser1.Document.GetElementById("cPrice;" + iIndex.ToString());
                // A missing or non-numeric total price counts as 0, and so does the unit price
                // below. A 0 total can never match a positive rate from the factory, so Reg then
                // splits the 0.
                try
                {
                    cPrice = Convert.ToDecimal(el.GetAttribute("value"));
                }
                catch
                {
                    cPrice = 0;
                }

                try
                {
                    el = this.webBrowser1.Document.GetElementById("cUnitPrice;" + iIndex.ToString());
                    cUnitPrice = Convert.ToDecimal(el.GetAttribute("value"));
                }
                catch
                {
                    cUnitPrice = 0;
                }
                // If the row has no board dropdown or its value does not parse, eBoardBase keeps
                // the tariff default.
                try
                {
                    el = this.webBrowser1.Document.GetElementById("ddliBoardBase;" + iIndex.ToString());
                    eBoardBase = (EldeTro.eBoardBase_t)Convert.ToInt32(el.GetAttribute("value"));
                }
                catch { }

                // The seats value comes from the row's button first, then from a shared "btSeats"
                // button. An empty value is used if neither has one.
                el = this.webBrowser1.Document.GetElementById("btSeats;" + iIndex.ToString());
                string sSeats = el == null ? "" : el.GetAttribute("sSeats");

                if (string.IsNullOrEmpty(sSeats)) 
                {
                    el = this.webBrowser1.Document.GetElementById("btSeats");
                    sSeats = el == null ? "" : el.GetAttribute("sSeats");
                }

                if (string.IsNullOrEmpty(sSeats))
                {
                    sSeats = "";
                }

                el = this.webBrowser1.Document.GetElementById(sId);
                sText = el.GetAttribute("value");

                // Sub-item ids of 0 or less mean no sub-item is chosen, so no dialog is shown.
                if (iSubItemId > 0)
                {
                    EldeTro.CResNightPriceList Nights = new EldeTro.CResNightPriceList(new CDBInterface(_mdb, _Service));

                    // Stored nights hold RoomOnly and empty seats as "same as the row", the form
                    // written by FillByForm_ResNightPrice. They are expanded here to the row's
                    // current board and seats before editing.
                    if (sText.Length > 0)
                    {
                        Nights.FromString(sText);
                        for (int j = 0; j < Nights.lst.Count; j++)
                        {
                            if (Nights.lst[j].eBoardBase == EldeTro.eBoardBase_t.RoomOnly)
                            {
                                Nights.lst[j].eBoardBase = eBoardBase;
                            }
                        }

                        for (int j = 0; j < Nights.lst.Count; j++)
                        {
                            if (Nights.lst[j].sSeats == "")
                            {
                                Nights.lst[j].sSeats = sSeats;
                            }
                        }
                    }

                    if (sText.Length > 0)
                    {
                        // Daily gives every stored night the unit price as is.
                        if (_Params.eTariffType == EldeTro.eTariffType_t.Daily)
                        {
                            int i = 0;
                            // The nights are walked by date, up to the end of the stored list. A
                            // stay lengthened since then gets its missing nights appended below.
                            for (DateTime d = dDateStart; d < dDateEnd && i < Nights.lst.Count; d = d.AddDays(1))
                            {
                                EldeTro.CResNightPrice p = Nights.lst[i];
                                p.cPrice = cUnitPrice;
                                i++;
                            }
                        }
                        else if (_Params.eTariffType == EldeTro.eTariffType_t.PersonPerNight)
                        {
                            int i = 0;
                            // PersonPerNight prices each stored night by its own head count,
                            // infants excluded, e.g. unit 50 with 2 adults and 1 child gives 150.
                            for (DateTime d = dDateStart; d < dDateEnd && i < Nights.lst.Count; d = d.AddDays(1))
                            {
                                EldeTro.CResNightPrice p = Nights.lst[i];
                                p.cPrice = cUnitPrice * (p.iAdults + p.iChilds);
                                i++;
                            }
                        }
                        else
                        {
                            // For Reg, a unit price that no longer matches the list's price throws
                            // away all stored nights. The list is then rebuilt from the rate
                            // factory further down.
                            if (cUnitPrice != Nights.cPrice)
                            {
                                Nights.lst.Clear();
                            }

                            if (Nights.lst.Count > 0)
                            {
                                el = this.webBrowser1.Document.GetElementById("ddlAdults;" + iIndex.ToString());
                                // Occupancy is copied onto every night only while the adults
                                // dropdown is not disabled, i.e. its "disabled" attribute reads
                                // "False". A disabled dropdown means the nights have differing
                                // occupancy, so they are kept.
                                if (el.GetAttribute("disabled") == false.ToString())
                                {
                                    for (int j = 0; j < Nights.lst.Count; j++)
                                    {
                                        EldeTro.CResNightPrice p = Nights.lst[j];

                                        p.iAdults = iAdults;
                                        p.iChilds = iChilds;
                                        p.iInfants = iInfants;
                                        if (p.eBoardBase==EldeTro.eBoardBase_t.RoomOnly)
                                        {
                                            p.eBoardBase = eBoardBase;
                                        }
                                    }
                                }
                            }
                        }

                        // Brings a non-empty list to iDays entries. Surplus nights are cut from
                        // the end when the stay got shorter, and new nights are appended when it
                        // got longer. An empty list is left for the full rebuild below.
                        if (iDays != Nights.lst.Count)
                        {
                            if (Nights.lst.Count > 0)
                            {
                                while (iDays < Nights.lst.Count)
                                {
                                    Nights.lst.RemoveAt(Nights.lst.Count - 1);
                                }
                                ArrayList lstApliedDates = null;
                                decimal cReturnedPrice = 0;

                                if (iDays > Nights.lst.Count)
                                {
                                    if (_Params.eTariffType == EldeTro.eTariffType_t.Reg)
                                    {
                                        lstApliedDates = new ArrayList();
                                        bool bHotelUseIsExtraBed = false;
                                        bool bEarlyCheckInOut = false;
                                        string sAppliedRuleFormula = "";

                                        // For Reg, the factory prices the whole stay and fills
                                        // lstApliedDates with one rate per night position. The new
                                        // nights take their rate from the same position.
                                        GalvaRix.CRoomRateFactory _RoomRateFactorv = new GalvaRix.CRoomRateFactory(_DBInterface);

                                        cReturnedPrice = _RoomRateFactorv.GetPrice_OneRoom(_Params.ResItem, bHotelUseIsExtraBed, bEarlyCheckInOut, _Params.eTariffType, _Params.eOTH_HU, iSubItemId, _Params.iPriceLevel, _Params.iCurrency, eBoardBase, dDateStart, iDays, iAdults, iChilds, iInfants, 0, ref lstApliedDates, ref sAppliedRuleFormula);

                                    }
                                    while (iDays > Nights.lst.Count)
                                    {
                                        EldeTro.CResNightPrice Price = new EldeTro.CResNightPrice();
                                        // Each appended night takes the next position, so indexes
                                        // stay 0..iDays-1 in order.
                                        Price.iIndex = Convert.ToInt16(Nights.lst.Count);

                                        Price.iAdults = iAdults;
                                        Price.iChilds = iChilds;
                                        Price.iInfants = iInfants;
                                        Price.eBoardBase = eBoardBase;

                                        // When the factory total differs from the row total, the
                                        // row total is split evenly, e.g. 300 over 3 nights gives
                                        // 100 each. Otherwise the factory's own rate for that
                                        // night is used.
                                        if (_Params.eTariffType == EldeTro.eTariffType_t.Reg)
                                        {
                                            if (cReturnedPrice != cPrice)
                                            {
                                                Price.cPrice = cPrice / iDays;
                                            }
                                            else
                                            {
                                                Price.cPrice = Convert.ToDecimal(lstApliedDates[Nights.lst.Count]);
                                            }
                                        }
                                        else
                                        {
                                            Price.cPrice = cUnitPrice;
                                        }

                                        Nights.lst.Add(Price);
                                    }
                                }
                            }
                        }
                    }

                    // Reached when there was no stored text or the Reg branch cleared the list.
                    // Every night of the stay is then built fresh, one per date from start up to
                    // but not including end.
                    if (Nights.lst == null || Nights.lst.Count == 0)
                    {
                        Nights.lst = new System.Collections.Generic.List<EldeTro.CResNightPrice>();

                        ArrayList lstApliedDates = new ArrayList();
                        bool bHotelUseIsExtraBed = false;
                        bool bEarlyCheckInOut = false;
                        string sAppliedRuleFormula = "";

                        GalvaRix.CRoomRateFactory _RoomRateFactor = new GalvaRix.CRoomRateFactory(_DBInterface);

                        // The factory total is computed once for the whole stay. It drives the
                        // same even-split-or-per-night-rate choice as for appended nights.
                        decimal cReturnedPrice = _RoomRateFactor.GetPrice_OneRoom(_Params.ResItem, bHotelUseIsExtraBed, bEarlyCheckInOut, _Params.eTariffType, _Params.eOTH_HU, iSubItemId, _Params.iPriceLevel, _Params.iCurrency, eBoardBase, dDateStart, iDays, iAdults, iChilds, iInfants, 0, ref lstApliedDates, ref sAppliedRuleFormula);

                        int i = 0;
                        for (DateTime d = dDateStart; d < dDateEnd; d = d.AddDays(1))
                        {
                            EldeTro.CResNightPrice Price = new EldeTro.CResNightPrice();

                            Price.iItemId = _Params.ResItem.iItemId;
                            Price.iOrderId = _Params.iOrderId;
                            Price.iIndex = Convert.ToInt16(i);

                            Price.iAdults = iAdults;
                            Price.iChilds = iChilds;
                            Price.iInfants = iInfants;
                            Price.eBoardBase = eBoardBase;

                            if (_Params.eTariffType == EldeTro.eTariffType_t.Reg)
                            {
                                if (cReturnedPrice != cPrice)
                                {
                                    Price.cPrice = cPrice / iDays;
                                }
                                else
                                {
                                    Price.cPrice = Convert.ToDecimal(lstApliedDates[i]);
                                }
                            }
                            else
                            {
                                Price.cPrice = cUnitPrice;
                            }
                            Nights.lst.Add(Price);
                            i++;
                        }
                    }

                    // The dialog may change prices unless the clerk is barred from changing sell
                    // prices.
                    bool bChangePrice = !_Params.bClerkNotChngSellPrice;

                    // The dialog gets the current list as its serialized string plus the row's
                    // keys for pricing. Its result comes back as a string in sResNightPriceList.
                    Forms.ResNightsPrice _frmResNightsPrice = new Forms.ResNightsPrice(_Token, _mdb, dDateStart, _Params.ResItem.iItemId, iSubItemId, _Params.iPriceLevel, _Params.iCurrency, eBoardBase, _Params.eTariffType, Nights.ToString(), bChangePrice);

                    _frmResNightsPrice.ShowDialog(_FrmParent);
                    if (_frmResNightsPrice.DialogResult == DialogResult.OK)
                    {
                        // On OK the edited list is stored in the button and parsed into Nig for
                        // the field updates below. The button icon switches to the orange variant
                        // to show that custom nights exist.
                        sText = _frmResNightsPrice.sResNightPriceList;
                        EldeTro.CResNightPriceList Nig = new EldeTro.CResNightPriceList(new CDBInterface(_mdb, _Service));
                        Nig.FromString(sText);

                        el = this.webBrowser1.Document.GetElementById(sId);
                        el.SetAttribute("value", sText);

                        el.SetAttribute("src", el.GetAttribute("src").Replace("btMore.png", "btMoreOrange.png"));

                        // The price fields are read again after the dialog, with unreadable values
                        // taken as 0.
                        try
                        {
                            el = this.webBrowser1.Document.GetElementById("cPrice;" + iIndex.ToString());
                            cPrice = Convert.ToDecimal(el.GetAttribute("value"));
                        }
                        catch
                        {
                            cPrice = 0;
                        }

                        try
                        {
                            el = this.webBrowser1.Document.GetElementById("cUnitPrice;" + iIndex.ToString());
                            cUnitPrice = Convert.ToDecimal(el.GetAttribute("value"));
                        }
                        catch
                        {
                            cUnitPrice = 0;
                        }

                        if (cUnitPrice != 0)
                        {
                            cPrice = cUnitPrice;
                        }

                        if (_Params.eTariffType == EldeTro.eTariffType_t.Reg)
                        {
                            // When nights differ in occupancy, the row's occupancy dropdowns are
                            // disabled, since no single value describes the stay. Otherwise the
                            // first night's occupancy is written back and the dropdowns are
                            // re-enabled.
                            if (!Nig.bAllSamePersons)
                            {
                                el = this.webBrowser1.Document.GetElementById("ddlAdults;" + iIndex.ToString());
                                el.SetAttribute("disabled", "disabled");

                                el = this.webBrowser1.Document.GetElementById("ddlChilds;" + iIndex.ToString());
                                el.SetAttribute("disabled", "disabled");

                                el = this.webBrowser1.Document.GetElementById("ddlInfants;" + iIndex.ToString());
                                el.SetAttribute("disabled", "disabled");

                                // A list price differing from the unit price locks the unit price
                                // field and overwrites it with the list price, formatted with two
                                // decimals.
                                if (cUnitPrice != Nig.cPrice)
                                {
                                    el = this.webBrowser1.Document.GetElementById("cUnitPrice;" + iIndex.ToString());
                                    el.SetAttribute("disabled", "disabled");
                                    el.SetAttribute("value", Nig.cPrice.ToString("N2"));
                                }
                            }
                            else
                            {
                                EldeTro.CResNightPrice Night = Nig.lst[0];

                                el = this.webBrowser1.Document.GetElementById("ddlAdults;" + iIndex.ToString());
                                el.SetAttribute("value", Night.iAdults.ToString());
                                el.SetAttribute("disabled", "");

                                el = this.webBrowser1.Document.GetElementById("ddlChilds;" + iIndex.ToString());
                                el.SetAttribute("value", Night.iChilds.ToString());
                                el.SetAttribute("disabled", "");

                                el = this.webBrowser1.Document.GetElementById("ddlInfants;" + iIndex.ToString());
                                el.SetAttribute("value", Night.iInfants.ToString());
                                el.SetAttribute("disabled", "");

                                if (cUnitPrice != Nig.cPrice)
                                {
                                    el = this.webBrowser1.Document.GetElementById("cUnitPrice;" + iIndex.ToString());
                                    el.SetAttribute("disabled", "disabled");
                                    el.SetAttribute("value", Nig.cPrice.ToString("N2"));
                                }
                            }
                        }
                        else if (_Params.eTariffType == EldeTro.eTariffType_t.Daily || _Params.eTariffType == EldeTro.eTariffType_t.PersonPerNight)
                        {
                            // Daily and PersonPerNight lock or restore occupancy the same way, but
                            // leave the unit price field alone.
                            if (!Nig.bAllSamePersons)
                            {
                                el = this.webBrowser1.Document.GetElementById("ddlAdults;" + iIndex.ToString());
                                el.SetAttribute("disabled", "disabled");

                                el = this.webBrowser1.Document.GetElementById("ddlChilds;" + iIndex.ToString());
                                el.SetAttribute("disabled", "disabled");

                                el = this.webBrowser1.Document.GetElementById("ddlInfants;" + iIndex.ToString());
                                el.SetAttribute("disabled", "disabled");
                            }
                            else
                            {
                                EldeTro.CResNightPrice Night = Nig.lst[0];

                                el = this.webBrowser1.Document.GetElementById("ddlAdults;" + iIndex.ToString());
                                el.SetAttribute("value", Night.iAdults.ToString());
                                el.SetAttribute("disabled", "");

                                el = this.webBrowser1.Document.GetElementById("ddlChilds;" + iIndex.ToString());
                                el.SetAttribute("value", Night.iChilds.ToString());
                                el.SetAttribute("disabled", "");

                                el = this.webBrowser1.Document.GetElementById("ddlInfants;" + iIndex.ToString());
                                el.SetAttribute("value", Night.iInfants.ToString());
                                el.SetAttribute("disabled", "");
                            }
                        }
                    }
                    else if (_frmResNightsPrice.DialogResult == DialogResult.Retry)
                    {
                        // On Retry, sText is still the value read before the dialog opened.
                        // Writing it back keeps the stored list and returns the icon to the plain
                        // btMore image.
                        el = this.webBrowser1.Document.GetElementById(sId);
                        el.SetAttribute("value", sText);

                        el.SetAttribute("src", el.GetAttribute("src").Replace("btMoreOrange.png", "btMore.png"));
                        el = this.webBrowser1.Document.GetElementById("ddlAdults;" + iIndex.ToString());

                        // All three occupancy dropdowns are re-enabled.
                        el.SetAttribute("disabled", "");
                        el = this.webBrowser1.Document.GetElementById("ddlChilds;" + iIndex.ToString());

                        el.SetAttribute("disabled", "");
                        el = this.webBrowser1.Document.GetElementById("ddlInfants;" + iIndex.ToString());

                        el.SetAttribute("disabled", "");

                        // Change handling is then run for the adults dropdown on frmOrder when one
                        // is given, otherwise on the fast-insert form.
                        el = this.webBrowser1.Document.GetElementById("ddlAdults;" + iIndex.ToString());
                        if (_frmOrder != null)
                            _frmOrder.ddl_Change(el.Id);
                        else
                            _frmExtras_FastInsert.ddl_Change(el.Id);
                    }
                }
            }
        }

        /// <summary>
        /// Copies the row's serialized meals plan from its "btMealsPlan;" button into the sub-item.
        /// An empty value leaves SI.MealsPlan untouched, and the i parameter is not read.
        /// </summary>
        public void FillByForm_MealsPlan(EldeTro.CSubItem SI, int iGuiIndex, int i)
        {
            string sText = webBrowser1.Document.GetElementById("btMealsPlan;" + iGuiIndex.ToString()).GetAttribute("value");

            if (sText.Length > 0)
            {
                EldeTro.CMealsPlan MealsPlan = new EldeTro.CMealsPlan(new CDBInterface(_mdb));
                MealsPlan.FromString(sText);
                SI.MealsPlan = MealsPlan;
            }
        }

        /// <summary>
        /// Rebuilds SI.ResNightPriceList from the row's "btNightsPrice;" button for every tariff
        /// except ALL_INCLUDED. It stores it in the compact form that btNightPrice_Click expands
        /// again on its next run.
        /// </summary>
        public void FillByForm_ResNightPrice(EldeTro.eTariffType_t eTariffType, EldeTro.CSubItem SI, int iGuiIndex, int i)
        {
            if (eTariffType != EldeTro.eTariffType_t.ALL_INCLUDED)
            {
                string sNightsPrice;
                sNightsPrice = webBrowser1.Document.GetElementById("btNightsPrice;" + iGuiIndex.ToString()).GetAttribute("value");

                try
                {
                    if (sNightsPrice == null || sNightsPrice == "")
                    {
                        sNightsPrice = "";
                    }

                    // Values of 10 characters or fewer, including empty, leave the sub-item's
                    // night list as it was.
                    if (sNightsPrice.Length > 10)
                    {
                        SI.ResNightPriceList = new EldeTro.CResNightPriceList(new CDBInterface(_mdb,_Service));
                        SI.ResNightPriceList.FromString(sNightsPrice);
                        // Daily forces every night to the sub-item's unit price, so a later change
                        // of the unit price overrides earlier per-night prices.
                        if (eTariffType == EldeTro.eTariffType_t.Daily)
                        {
                            decimal cUnitPrice = SI.cUnitPrice;
                            for (int j = 0; j < SI.ResNightPriceList.lst.Count; j++)
                            {
                                if (SI.ResNightPriceList.lst[j].cPrice != cUnitPrice)
                                {
                                    SI.ResNightPriceList.lst[j].cPrice = cUnitPrice;
                                }
                            }
                        }
                        else if (eTariffType == EldeTro.eTariffType_t.Reg)
                        {
                            decimal cPrice = SI.ResNightPriceList.cPrice;

                            // For Reg, a unit price that differs from the list's price zeroes
                            // every night's price.
                            if (SI.cUnitPrice != SI.ResNightPriceList.cPrice)
                            {
                                for (int j = 0; j < SI.ResNightPriceList.lst.Count; j++)
                                {
                                    SI.ResNightPriceList.lst[j].cPrice = 0;
                                }
                            }
                        }

                        // Nights whose board equals the sub-item's board are stored as RoomOnly,
                        // and seats equal to the sub-item's seats are stored empty.
                        // btNightPrice_Click treats these values as "use the row's current
                        // setting", so the nights follow later row changes.
                        for (int j = 0; j < SI.ResNightPriceList.lst.Count; j++)
                        {
                            if (SI.ResNightPriceList.lst[j].eBoardBase == SI.eBoardBase)
                            {
                                SI.ResNightPriceList.lst[j].eBoardBase = EldeTro.eBoardBase_t.RoomOnly;
                            }
                        }

                        for (int j = 0; j < SI.ResNightPriceList.lst.Count; j++)
                        {
                            if (SI.ResNightPriceList.lst[j].sSeats == SI.sSeats)
                            {
                                SI.ResNightPriceList.lst[j].sSeats = "";
                            }
                        }
                    }
                }
                catch
                {
                    // If parsing or adjusting throws, the sub-item gets an empty list in place of
                    // a partly filled one.
                    SI.ResNightPriceList = new EldeTro.CResNightPriceList(new CDBInterface(_mdb));
                }
            }
        }

        #region IMealsPlan Members
        /// <summary>
        /// The browser, row index and button id of the row whose meals plan is being edited. The
        /// IMealsPlan members below read them, so they need to be set before those members are
        /// used.
        /// </summary>
        private WebBrowser btMealsPlan_webBrowser { get; set; }
        private Int32 btMealsPlan_iIndex { get; set; }
        private string btMealsPlan_sId { get; set; }
        /// <summary>
        /// Line id taken from the "iLineId" attribute of the row's sub-item dropdown. Any failure
        /// to find or convert it yields 0.
        /// </summary>
        public Int32 ReservationsLineId
        {
            get
            {
                Int32 iLineId = 0;
                try
                {
                    iLineId = Convert.ToInt32(btMealsPlan_webBrowser.Document.GetElementById("ddlSubItems;" + btMealsPlan_iIndex.ToString()).GetAttribute("iLineId"));
                }
                catch
                {
                }

                return iLineId;
            }
        }

        /// <summary>
        /// Parses the row's night list on first use and caches it in _NightsPrice. An empty value
        /// leaves the cache null, so the button is read again on the next access.
        /// </summary>
        public EldeTro.CResNightPriceList NightsPrice
        {
            get
            {
                if (_NightsPrice == null)
                {
                    string sNightsPrice;
                    sNightsPrice = btMealsPlan_webBrowser.Document.GetElementById("btNightsPrice;" + btMealsPlan_iIndex.ToString()).GetAttribute("value");

                    if (sNightsPrice.Length > 0)
                    {
                        _NightsPrice = new EldeTro.CResNightPriceList(new CDBInterface(_mdb, _Service));
                        _NightsPrice.FromString(sNightsPrice);
                    }
                }
                return _NightsPrice;
            }
        }

        /// <summary>
        /// Row start date with the same fallback to the shared "tbsDate" field as the click
        /// handler, read through webBrowser1 and not btMealsPlan_webBrowser.
        /// </summary>
        public DateTime Start
        {
            get
            {
                HtmlElement el = webBrowser1.Document.GetElementById("tbsdtStart;" + btMealsPlan_iIndex.ToString());
                if (el == null)
                {
                    el = webBrowser1.Document.GetElementById("tbsDate");
                }
                return Convert.ToDateTime(el.GetAttribute("value"));
            }
        }

        /// <summary>
        /// Row end date, falling back to the shared "tbdtEnd" field.
        /// </summary>
        public DateTime Checkout
        {
            get
            {
                HtmlElement el = webBrowser1.Document.GetElementById("tbsdtEnd;" + btMealsPlan_iIndex.ToString());
                if (el == null)
                {
                    el = webBrowser1.Document.GetElementById("tbdtEnd");
                }
                return Convert.ToDateTime(el.GetAttribute("value"));
            }
        }

        /// <summary>
        /// Item id of the reservation item being edited.
        /// </summary>
        public Int16 ItemId
        {
            get { return _Params.ResItem.iItemId; }
        }

        /// <summary>
        /// Fills the caller's Plan object and returns it with a flag. The flag is 0 when the plan
        /// was parsed from the button's stored value, and 1 when it was started empty with the item
        /// and line ids set.
        /// </summary>
        public Tuple<EldeTro.CMealsPlan, Byte> MealsPlan(EldeTro.CMealsPlan Plan)
        {
            string sSubItemMealsPlan = webBrowser1.Document.GetElementById(btMealsPlan_sId).GetAttribute("value");

            if (sSubItemMealsPlan == null) { sSubItemMealsPlan = ""; }
            if (sSubItemMealsPlan.Length > 0)
            {
                Plan.FromString(sSubItemMealsPlan);
                return new Tuple<EldeTro.CMealsPlan, Byte>(Plan, 0);
            }
            else
            {
                // A new plan starts with no entries, tied to this item and reservation line.
                Plan.iItemId = _Params.ResItem.iItemId;
                Plan.iReservationsLineId = ReservationsLineId;
                Plan.lst = new ArrayList();
                return new Tuple<EldeTro.CMealsPlan, Byte>(Plan, 1);
            }
        }
        /// <summary>
        /// Set element Value
        /// </summary>
        public void SetValue(string Value)
        {
            // Stores a raw string in the meals-plan button's value without touching its icon,
            // unlike Update.
            HtmlElement Element = webBrowser1.Document.GetElementById(btMealsPlan_sId);
            Element.SetAttribute("value", Value);
        }
        /// <summary>
        /// Tariff-wide board, used as the default when the row has no board of its own.
        /// </summary>
        public EldeTro.eBoardBase_t Board
        {
            get { return _Params.eBoardBase; }
        }

        /// <summary>
        /// The incoming Board argument is replaced at once by the tariff board, so its value never
        /// affects the result. The row's board dropdown overrides it when present and numeric.
        /// </summary>
        public EldeTro.eBoardBase_t RoomBoard(EldeTro.eBoardBase_t Board)
        {
            Board = this.Board;
            HtmlElement el = btMealsPlan_webBrowser.Document.GetElementById("ddliBoardBase;" + btMealsPlan_iIndex.ToString());
            if (el != null)
            {
                try
                {
                    Board = (EldeTro.eBoardBase_t)Convert.ToInt32(el.GetAttribute("value"));
                }
                catch { }
            }
            return Board;
        }

        /// <summary>
        /// Language of the current session token.
        /// </summary>
        public EldeTro.eLang_t Lang
        {
            get
            {
                return _Token.eLang;
            }
        }
        /// <summary>
        /// Shows the meals-plan dialog for Plan modally over the parent form and returns true only
        /// when it closes with OK.
        /// </summary>
        public bool Select(GalvaRix.RoomsBoard.MealsPlan Plan)
        {
            Forms.RoomMealPlan frm = new Forms.RoomMealPlan(_Token, _mdb) { Plan = Plan };
            frm.ShowDialog(_FrmParent);

            return frm.DialogResult == DialogResult.OK;
        }

        /// <summary>
        /// Saves the serialized plan into the meals-plan button and marks its icon as having a
        /// plan.
        /// </summary>
        public void Update(EldeTro.CMealsPlan Plan)
        {
            HtmlElement Element = webBrowser1.Document.GetElementById(btMealsPlan_sId);
            Element.SetAttribute("value", Plan.ToString());
            // Stripping "Exists" first and adding it back makes the icon end in "Exists.png"
            // whether or not it already did. For example, "btMealsPlan.png" and
            // "btMealsPlanExists.png" both become "btMealsPlanExists.png".
            Element.SetAttribute("src", Element.GetAttribute("src").Replace("Exists.png", ".png").Replace(".png", "Exists.png"));
        }
        #endregion
    }

}
