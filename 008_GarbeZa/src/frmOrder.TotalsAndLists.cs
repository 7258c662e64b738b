/*
 * Computes an order's price totals from the input values in the hosted web page, and fills the
 * page's drop-down lists. CalcSetTotalPrice reads room prices (or quick-complex lines when the
 * form has no rooms), per-room extras, order extras and group extras by building element ids. It
 * converts some extra amounts by the exchange rate, applies the percentage discount and adds the
 * taxes held in ExtCode._lstTaxs. It then writes the subtotal, discount, taxes, total, advance
 * payment and balance back into the page. LoadTaxs fills that shared tax list, so it must run
 * before taxes can appear in the totals. The Load* methods query the database or caches and add
 * options through the page's AddOption script.
 */
#region Usings

using EZdb;
using GalvaRix;
using EldeTro;
using EZMisc;
using GarbeZa.MyClasses;
using RalteRia.Data.Types;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Dynamic;
using System.Linq;
using System.Security.Permissions;
using System.Windows.Forms;
using System.Xml.Serialization;

#endregion

namespace GarbeZa
{
    public partial class frmOrder : Form
    {
        /// <summary>
        /// Recalculates every total shown on the page from its current inputs and stores the room
        /// and guest counts in _Params through the iTotal_* properties. Each sum goes into
        /// cSubTotal plus one bucket: cOrderRoomRate for prices, cOrderServicies and
        /// cGroupServicies for extras. The discount scales every bucket, taxes read the room-rate
        /// and services buckets, and the call-centre commission reads cOrderRoomRate and
        /// cGroupServicies.
        /// </summary>
        public void CalcSetTotalPrice()
        {
            decimal cSubTotal = 0;
            decimal cOrderRoomRate = 0;
            decimal cOrderServicies = 0;
            decimal cGroupRoomRate = 0;
            decimal cGroupServicies = 0;
            decimal c = 0;
            int iRooms = 0;
            int iAdults = 0;
            int iChilds = 0;
            int iInfants = 0;
            HtmlElement elm;
            // The currency drop-down is read without a guard. A value above zero turns on the
            // exchange-rate division of extras priced in the country currency.
            short iCurrency = Convert.ToInt16(webBrowser1.Document.GetElementById("ddliCurrency").GetAttribute("value"));
            decimal cOfficialExchangeRate = 1;
            try
            {
                // If the exchange-rate field is missing or not numeric, the rate stays 1. A zero
                // rate is replaced by 1 below, so the divisions by this rate never divide by zero.
                cOfficialExchangeRate = Convert.ToDecimal(webBrowser1.Document.GetElementById("tbcExchangeRate").GetAttribute("value"));
            }
            catch
            {
                // No actions
            }

            if (cOfficialExchangeRate == 0)
            {
                cOfficialExchangeRate = 1;
            }

            if (_Params.frmResMode != FormResMode_t.WithNoRoom)
            {
                iRooms = _Params.iRooms;
                int iCurIndx = 0;
                bool bIsPckCoupon;
                bool bIs_RoomPackageExtra;
                // Room lines may have gaps in their indices, for example after a room was removed.
                // iCurIndx therefore scans forward to the next existing "lblLine;" element.
                // Example: lines exist at 0 and 2, so i=0 uses 0 and i=1 scans past 1 to 2.
                for (int i = 0; i < _Params.iRooms; i++)
                {
                    try
                    {
                        // Moving to the next existing control
                        bIsPckCoupon = false;
                        bIs_RoomPackageExtra = false;
                        elm = webBrowser1.Document.GetElementById("lblLine;" + iCurIndx.ToString());
                        while ((elm == null) && (iCurIndx < 200))
                            elm = webBrowser1.Document.GetElementById("lblLine;" + ++iCurIndx);
                        // If no line is found below index 200, the method returns before any total
                        // or count is written to the page.
                        if (iCurIndx == 200) // Preventing an endess loop
                            return;

                        // Is this rooms item part of a package/coupon
                        elm = webBrowser1.Document.GetElementById("chkCoupon;" + iCurIndx.ToString());
                        // A ticked package/coupon line adds no price unless its cDiscount field
                        // holds a positive amount. Example: ticked with cDiscount 50, the flag is
                        // reset and the price is counted; ticked with an empty or zero cDiscount,
                        // the line adds 0.
                        if (elm != null)
                            bIsPckCoupon = Convert.ToBoolean(elm.GetAttribute("checked"));
                        if (bIsPckCoupon)
                        {
                            elm = webBrowser1.Document.GetElementById("cDiscount;" + iCurIndx.ToString());
                            decimal cFAmount = 0;
                            try
                            {
                                cFAmount = Convert.ToDecimal(elm.GetAttribute("value"));
                            }
                            catch
                            {
                                // No actions
                            }

                            if (cFAmount > 0)
                                bIsPckCoupon = false;
                        }
                        // A result above -1 from ExtCode.bIsRoomPackage marks the line as a room
                        // package extra, and such lines add zero to the room rate.
                        bIs_RoomPackageExtra = ExtCode.bIsRoomPackage(iCurIndx) > -1;

                        // Price
                        if (!bIsPckCoupon && !bIs_RoomPackageExtra && ExtCode.bIsRoomPackage(iCurIndx) <= -1)
                        {
                            string s = webBrowser1.Document.GetElementById("cPrice;" + iCurIndx.ToString()).GetAttribute("value");
                            // An empty price counts as 0. Any exception in this block, such as a
                            // missing cPrice element or non-numeric text, also makes the line's
                            // price 0.
                            c = s.Length > 0 ? Convert.ToDecimal(Convert.ToDecimal(s).ToString()) : 0;
                        }
                        else
                        {
                            c = 0;
                        }

                    }
                    catch
                    {
                        c = 0;
                    }

                    // Room prices go into both the subtotal and cOrderRoomRate. Room-rate taxes
                    // and the commission advance payment later use cOrderRoomRate.
                    cSubTotal += c;
                    cOrderRoomRate += c;

                    // Adults
                    try
                    {
                        elm = webBrowser1.Document.GetElementById("ddlAdults;" + iCurIndx.ToString());
                        iAdults += Convert.ToInt32(elm.GetAttribute("value"));

                        // Childs
                        elm = webBrowser1.Document.GetElementById("ddlChilds;" + iCurIndx.ToString());
                        iChilds += Convert.ToInt32(elm.GetAttribute("value"));

                        // Infants
                        elm = webBrowser1.Document.GetElementById("ddlInfants;" + iCurIndx.ToString());
                        iInfants += Convert.ToInt32(elm.GetAttribute("value"));
                    }
                    catch
                    {
                        // No actions
                    }


                    // Moves past the line just used, so the next room starts scanning at the
                    // following index.
                    iCurIndx++;
                }

                // Per-room extras are only counted for modes where IsByRoom is true.
                if (IsByRoom(_Params.frmResMode))
                {
                    CGui_Extra oExtra;
                    short iRateCode;
                    iCurIndx = 0;
                    for (int i = 0; i < _Params.iRooms; i++)
                    {

                        // Moving to the next existing control
                        elm = webBrowser1.Document.GetElementById("tbcAdds;" + iCurIndx.ToString() + ";0");
                        while ((elm == null) && (iCurIndx < 200))
                            elm = webBrowser1.Document.GetElementById("tbcAdds;" + ++iCurIndx + ";0");

                        // j stays one ahead of the extra being read. Inputs at j-1 are processed,
                        // then element j is fetched, and the loop ends at the first missing index.
                        int j = 1;
                        // calculate all the ADDS 
                        while (elm != null)
                        {
                            String myCoupon = webBrowser1.Document.GetElementById("bAddsCoupon;" + iCurIndx.ToString() + ";" + (j - 1)).GetAttribute("checked");
                            bool isCoupon = myCoupon == true.ToString();
                            // The page's extra at position j-1 is paired with the extra object at
                            // the same position in FrmGui.Rooms[i], so both lists must stay in the
                            // same order.
                            oExtra = (CGui_Extra)FrmGui.Rooms[i].Extras[j - 1];

                            // A ticked coupon extra is skipped unless the extra itself is a
                            // paying coupon; those are still charged.
                            if (!isCoupon || (oExtra.bCoupon && oExtra.eCouponType == eCouponType_t.Paying))
                            {
                                try
                                {
                                    string s = elm.GetAttribute("value");
                                    c = s.Length > 0 ? Convert.ToDecimal(s) : 0;
                                }
                                catch
                                {
                                    c = 0;
                                }

                                // Converting currency to local
                                if (iCurrency > 0)
                                {
                                    elm = webBrowser1.Document.GetElementById("ddliAddsCurrency;" + iCurIndx.ToString() + ";" + (j - 1).ToString());
                                    iRateCode = Convert.ToInt16(elm.GetAttribute("value"));
                                    if (iRateCode == _Token.iCountryCurrency)
                                        c = c / cOfficialExchangeRate;
                                }

                                // Extras add to both services buckets. cGroupServicies is later
                                // used for the commission advance payment.
                                cSubTotal += c;
                                cOrderServicies += c;
                                cGroupServicies += c;

                            }
                            elm = webBrowser1.Document.GetElementById("tbcAdds;" + iCurIndx.ToString() + ";" + j.ToString());
                            j++;
                        }

                        iCurIndx++;
                    }

                }
            }
            else
            {
                // Orders
                elm = webBrowser1.Document.GetElementById("cPrice_QuickComplex;0;0");
                int i = 0;
                int j;

                while (elm != null)
                {
                    elm = webBrowser1.Document.GetElementById("cPrice_QuickComplex;" + i.ToString() + ";0");
                    j = 0;
                    while (elm != null)
                    {
                        elm = webBrowser1.Document.GetElementById("cPrice_QuickComplex;" + i.ToString() + ";" + j.ToString());
                        if (elm != null)
                        {
                            string s = elm.GetAttribute("value");
                            c = s.Length > 0 ? Convert.ToDecimal(s) : 0;
                            cSubTotal += c;
                            cOrderRoomRate += c;


                            try
                            {
                                elm = webBrowser1.Document.GetElementById("ddlSubItemQty_QuickComplex;" + i.ToString() + ";" + j.ToString());
                                // Rooms are counted by the line's quantity. Guest counts are added
                                // once per line with a quantity above zero and are not multiplied
                                // by it.
                                if (Convert.ToInt32(elm.GetAttribute("value")) > 0)
                                {
                                    // Rooms
                                    iRooms += Convert.ToInt32(elm.GetAttribute("value"));

                                    // Adults
                                    elm = webBrowser1.Document.GetElementById("ddlAdults_QuickComplex;" + i.ToString() + ";" + j.ToString());
                                    iAdults += Convert.ToInt32(elm.GetAttribute("value"));

                                    // Childs
                                    elm = webBrowser1.Document.GetElementById("ddlChilds_QuickComplex;" + i.ToString() + ";" + j.ToString());
                                    iChilds += Convert.ToInt32(elm.GetAttribute("value"));

                                    // Infants
                                    elm = webBrowser1.Document.GetElementById("ddlInfants_QuickComplex;" + i.ToString() + ";" + j.ToString());
                                    iInfants += Convert.ToInt32(elm.GetAttribute("value"));
                                }
                            }
                            catch
                            {
                                // No actions
                            }
                        }
                        j++;
                    }
                    elm = webBrowser1.Document.GetElementById("cPrice_QuickComplex;" + (i + 1).ToString() + ";0");
                    i++;
                }
            }

            //-------------------------------------------------------
            //  Extras
            //-------------------------------------------------------
            elm = webBrowser1.Document.GetElementById("tbcAdds;0");
            // calculate all the ADDS 
            int k = 0;

            while (elm != null)
            {
                String myCoupon = webBrowser1.Document.GetElementById("bAddsCoupon;" + k.ToString()).GetAttribute("checked");
                bool isCoupon = myCoupon == true.ToString();
                CGui_Extra extra = FrmGui.Extras[k];

                // A ticked coupon is skipped unless the extra is a paying coupon, the same rule
                // used for room extras.
                if (!isCoupon || (extra.bCoupon && extra.eCouponType == eCouponType_t.Paying))
                {
                    elm = webBrowser1.Document.GetElementById("tbcAdds;" + k.ToString());
                    string s = elm.GetAttribute("value");
                    c = s.Length > 0 ? Convert.ToDecimal(s) : 0;

                    // Converting currency to local
                    if (iCurrency > 0)
                    {
                        short iRateCode;
                        try
                        {
                            iRateCode = Convert.ToInt16(webBrowser1.Document.GetElementById("ddliAddsCurrency;" + k.ToString()).GetAttribute("value"));
                        }
                        catch
                        {
                            // If the extra's currency drop-down is missing or unreadable, the
                            // order currency is assumed. The amount is then converted only when
                            // the order currency is the country currency.
                            iRateCode = iCurrency;
                        }

                        if (iRateCode == _Token.iCountryCurrency)
                            c /= cOfficialExchangeRate;
                    }

                    cSubTotal += c;
                    cOrderServicies += c;
                    cGroupServicies += c;
                }
                elm = webBrowser1.Document.GetElementById("tbcAdds;" + (k + 1).ToString());
                k++;
            }
            //-------------------------------------------------------
            //  Extras  (group)
            //-------------------------------------------------------
            elm = webBrowser1.Document.GetElementById("tbcAdds_Group;0");
            k = 0;

            while (elm != null)
            {
                String myCoupon = webBrowser1.Document.GetElementById("bAddsCoupon_Group;" + k.ToString()).GetAttribute("checked");
                bool isCoupon = myCoupon == true.ToString();

                if (!isCoupon)
                {
                    elm = webBrowser1.Document.GetElementById("tbcAdds_Group;" + k.ToString());
                    string s = elm.GetAttribute("value");
                    c = s.Length > 0 ? Convert.ToDecimal(s) : 0;

                    // Converting currency to local
                    if (iCurrency > 0)
                    {
                        elm = webBrowser1.Document.GetElementById("ddliAddsCurrency_Group;" + k.ToString());
                        short iRateCode = Convert.ToInt16(elm.GetAttribute("value"));
                        if (iRateCode == _Token.iCountryCurrency)
                            c /= cOfficialExchangeRate;
                    }

                    cSubTotal += c;
                    cOrderServicies += c;
                    cGroupServicies += c;
                }
                elm = webBrowser1.Document.GetElementById("tbcAdds_Group;" + (k + 1).ToString());
                k++;
            }
            // tbsPrice shows the subtotal before the discount, formatted with two decimals.
            webBrowser1.Document.GetElementById("tbsPrice").SetAttribute("value", cSubTotal.ToString("N2"));

            // Discount
            elm = webBrowser1.Document.GetElementById("tbcResDiscount");
            // The discount field is a percentage applied equally to the total and to every bucket.
            // Example: subtotal 1000 with discount 10 gives a total of 900, and tbcDiscountPrice
            // shows 100.
            decimal iDiscount = elm.GetAttribute("value").Length > 0 ? Convert.ToDecimal(elm.GetAttribute("value")) : 0;
            decimal cGrandTotal = cSubTotal - ((cSubTotal * iDiscount) / 100);
            cOrderRoomRate = cOrderRoomRate - ((cOrderRoomRate * iDiscount) / 100);
            cOrderServicies = cOrderServicies - ((cOrderServicies * iDiscount) / 100);
            cGroupRoomRate = cGroupRoomRate - ((cGroupRoomRate * iDiscount) / 100);
            cGroupServicies = cGroupServicies - ((cGroupServicies * iDiscount) / 100);
            webBrowser1.Document.GetElementById("tbcDiscountPrice").SetAttribute("value", (cSubTotal - cGrandTotal).ToString("N2"));

            // Taxs
            if (ExtCode._lstTaxs.Count > 0)
            {

                elm = webBrowser1.Document.GetElementById("cPriceBeforeTax");
                elm.SetAttribute("value", cGrandTotal.ToString("N2"));

                for (int q = 0; q < ExtCode._lstTaxs.Count; q++)
                {
                    decimal cTaxAmt = 0;
                    CTax oCTax = (CTax)ExtCode._lstTaxs[q];

                    if (oCTax.bRoomRate)
                        cTaxAmt += (oCTax.cPercent / Convert.ToDecimal(100) * cOrderRoomRate);
                    if (oCTax.bServicies)
                        cTaxAmt += (oCTax.cPercent / Convert.ToDecimal(100) * cOrderServicies);

                    cGrandTotal += cTaxAmt;

                    elm = webBrowser1.Document.GetElementById("tbsTax_" + q.ToString());
                    elm.SetAttribute("value", cTaxAmt.ToString("N2"));
                }
            }
            webBrowser1.Document.GetElementById("tbcTotal").SetAttribute("value", cGrandTotal.ToString("N2"));

            // AdvancePayment
            decimal cAdvancePayment = 0;
            // For a foreign item in insert mode, the advance payment is the call-centre commission
            // percent of the room rate plus the group services. Example: commission 10, room 600,
            // services 300 gives 90.
            if (_Params.ResItem.bForeignItem)
            {
                if (_Params.frmMode == FormMode_t.InsertMode)
                {
                    cAdvancePayment = ((_Params.ResItem.cCallCntr_Commission * cOrderRoomRate) / 100) + ((_Params.ResItem.cCallCntr_Commission * cGroupServicies) / 100);
                    elm = webBrowser1.Document.GetElementById("tbsAdvancePayment");
                    // A field whose bManuallyChanged attribute reads "True" keeps the user's
                    // value. A zero result clears the field.
                    if (elm.GetAttribute("bManuallyChanged") != true.ToString())
                        elm.SetAttribute("value", cAdvancePayment > 0 ? cAdvancePayment.ToString() : "");
                }
            }
            else if (_Params.PrevRes == null)
            {
                // For a new reservation, if the parent item's bDownPaymentOnOrder parameter is
                // "True", the advance payment is that percentage of the total including taxes. An
                // unreadable percentage counts as 0, which leaves the field blank.
                if (_mdb.GetParam(_Params.ResItem.iParentItemId, "bDownPaymentOnOrder") == true.ToString())
                {
                    decimal down = 0;

                    try
                    {
                        down = Convert.ToDecimal(_mdb.GetParam(_Params.ResItem.iItemId, "cDownPaymentOnOrder"));
                    }
                    catch
                    {
                        // No actions
                    }

                    cAdvancePayment = (cGrandTotal * down) / 100;
                    elm = webBrowser1.Document.GetElementById("tbsAdvancePayment");
                    if (elm.GetAttribute("bManuallyChanged") != true.ToString())
                        elm.SetAttribute("value", cAdvancePayment > 0 ? cAdvancePayment.ToString() : "");
                }
            }

            // Whatever the advance-payment field holds, computed or typed, is read back. An empty
            // or non-numeric value counts as 0, so the balance then equals the total.
            elm = webBrowser1.Document.GetElementById("tbsAdvancePayment");
            try
            {
                cAdvancePayment = Convert.ToDecimal(elm.GetAttribute("value"));
            }
            catch
            {
                cAdvancePayment = 0;
            }

            // Balance
            elm = webBrowser1.Document.GetElementById("tbcBalance");
            elm.SetAttribute("value", (cGrandTotal - cAdvancePayment).ToString("N2"));

            // These setters store the counts in _Params and also mirror them into the page.
            iTotal_Rooms = iRooms;
            iTotal_Adults = iAdults;
            iTotal_Childs = iChilds;
            iTotal_Infants = iInfants;
        }

        /// <summary>
        /// Each count lives in _Params. The setter also writes it to its page field when that
        /// element exists, and the getter reads only _Params.
        /// </summary>
        private int iTotal_Rooms { set { _Params.iTotal_Rooms = value; var elm = webBrowser1.Document.GetElementById("tbiSumRooms"); if (elm != null) elm.SetAttribute("value", value.ToString()); } get { return _Params.iTotal_Rooms; } }
        private int iTotal_Adults { set { _Params.iTotal_Adults = value; var elm = webBrowser1.Document.GetElementById("tbiSumAdults"); if (elm != null) elm.SetAttribute("value", value.ToString()); } get { return _Params.iTotal_Adults; } }
        private int iTotal_Childs { set { _Params.iTotal_Childs = value; var elm = webBrowser1.Document.GetElementById("tbiSumChilds"); if (elm != null) elm.SetAttribute("value", value.ToString()); } get { return _Params.iTotal_Childs; } }
        private int iTotal_Infants { set { _Params.iTotal_Infants = value; var elm = webBrowser1.Document.GetElementById("tbiSumInfants"); if (elm != null) elm.SetAttribute("value", value.ToString()); } get { return _Params.iTotal_Infants; } }

        /// <summary>
        /// Fills ddlPriceLevel with a "without" entry (-1), an Internet entry (254) and the item's
        /// active price levels sorted by description. It then selects the lowest level found. With
        /// no rows, 99 is selected, a value none of the options added here carries.
        /// </summary>
        public void LoadDdlPriceLevel()
        {
            int iMinPriceLevel = 99;

            string sSql = "SELECT iPriceLevel, sDesc FROM PriceLevels";
            // A foreign item takes its price levels from its call-centre item id instead of its
            // own.
            sSql += " WHERE bActive = 1 and iItemId = " + (_Params.ResItem.bForeignItem ? _Params.ResItem.iCallCntrItemId.ToString() : _Params.ResItem.iItemId.ToString());
            sSql += " ORDER BY sDesc, iPriceLevel";

            DataSet ds = _mdb.ds(sSql);

            // Without
            webBrowser1.Document.InvokeScript("AddOption", new[] { "ddlPriceLevel", _Token.Dictionary.Translate("without", _Token.eLang) + " " + _Token.Dictionary.Translate("PriceLevel", _Token.eLang), "-1" });

            // Internet
            webBrowser1.Document.InvokeScript("AddOption", new[] { "ddlPriceLevel", _Token.Dictionary.Translate("Internet"), "254" });


            DataRow row;
            // The guard in the loop condition also covers a null result or a result with no
            // tables, in which case only the two fixed options are added.
            for (int i = 0; (ds != null && ds.Tables.Count > 0 && i < ds.Tables[0].Rows.Count); i++)
            {
                row = ds.Tables[0].Rows[i];
                if (iMinPriceLevel > Convert.ToInt32(row["iPriceLevel"]))
                    iMinPriceLevel = Convert.ToInt32(row["iPriceLevel"]);
                webBrowser1.Document.InvokeScript("AddOption", new[] { "ddlPriceLevel", row["sDesc"].ToString(), row["iPriceLevel"].ToString() });
            }

            webBrowser1.Document.GetElementById("ddlPriceLevel").SetAttribute("value", iMinPriceLevel.ToString());
        }


        /// <summary>
        /// Overload that lists all special boards, not only active ones.
        /// </summary>
        public void LoadDdlBoardBase(string sId, eBoardDesc_t eDesc)
        {
            bool bActiveOnly = false;
            LoadDdlBoardBase(sId, eDesc, bActiveOnly);
        }
        /// <summary>
        /// Adds a "select" entry with value 0, then the standard board bases enabled in _Params in
        /// the fixed order RO, BB, HB, FB, then the item's special boards.
        /// </summary>
        public void LoadDdlBoardBase(string sId, eBoardDesc_t eDesc, bool bActiveOnly)
        {
            webBrowser1.Document.InvokeScript("AddOption", new[] { sId, _Token.Dictionary.Translate("select"), "0" });

            if (_Params.bBBase_RO)
                AddOption_BoardBase(sId, RalteRia.Data.Types.eBoardBase_t.RO);
            if (_Params.bBBase_BB)
                AddOption_BoardBase(sId, RalteRia.Data.Types.eBoardBase_t.BB);
            if (_Params.bBBase_HB)
                AddOption_BoardBase(sId, RalteRia.Data.Types.eBoardBase_t.HB);
            if (_Params.bBBase_FB)
                AddOption_BoardBase(sId, RalteRia.Data.Types.eBoardBase_t.FB);

            GalvaRix.CSpecialBoards sBoards = new GalvaRix.CSpecialBoards(_Params.ResItem.iItemId, _DBInterface);
            AddOptionToDdl(sBoards, webBrowser1, sId, eDesc, bActiveOnly);
        }

        /// <summary>
        /// Maps each standard board base to a fixed option value and a translated label. Other enum
        /// values add nothing.
        /// </summary>
        public void AddOption_BoardBase(string sId, RalteRia.Data.Types.eBoardBase_t eBoardBase)
        {
            switch (eBoardBase)
            {
                case RalteRia.Data.Types.eBoardBase_t.RO:
                    webBrowser1.Document.InvokeScript("AddOption", new[] { sId, "RO - " + _Token.Dictionary.Translate("RoomOnly"), "1" });
                    break;
                case RalteRia.Data.Types.eBoardBase_t.BB:
                    webBrowser1.Document.InvokeScript("AddOption", new[] { sId, "BB - " + _Token.Dictionary.Translate("b_and_b"), "3" });
                    break;
                case RalteRia.Data.Types.eBoardBase_t.HB:
                    webBrowser1.Document.InvokeScript("AddOption", new[] { sId, "HB - " + _Token.Dictionary.Translate("HalfBoard"), "11" });
                    break;
                case RalteRia.Data.Types.eBoardBase_t.FB:
                    webBrowser1.Document.InvokeScript("AddOption", new[] { sId, "FB - " + _Token.Dictionary.Translate("FullBoard"), "15" });
                    break;
            }
        }

        /// <summary>
        /// The webBrowser1 parameter hides the form's field of the same name. Any exception is
        /// swallowed, and options added before the failure remain.
        /// </summary>
        public void AddOptionToDdl(GalvaRix.CSpecialBoards sBoards, WebBrowser webBrowser1, string sId, eBoardDesc_t eDesc, bool bActiveOnly)
        {
            try
            {
                ArrayList alList = sBoards.GetBoardsListForDdl(eDesc, bActiveOnly);
                var ddl = webBrowser1.Document.GetElementById(sId);
                for (int i = 0; i < alList.Count; i++)
                {
                    CListItem item = (CListItem)alList[i];
                    webBrowser1.Document.InvokeScript("AddOption", new[] { ddl.Id, item.sText, item.sKey });
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Fills ddlAgents from the agent cache of the item's parent. Names come from the client
        /// cache because the query is slow, and agents are sorted by those names.
        /// </summary>
        public void LoadDdlAgents()
        {
            List<EldeTro.Cache.bxAgents> cachedObjects = _Token.Cache.Agents.Get(_Token.GetItem(_Params.ResItem.iItemId).iParentItemId);

            // Choose Agent
            webBrowser1.Document.InvokeScript("AddOption", new[] { "ddlAgents", _Token.Dictionary.Translate("Choose Agent", _Token.eLang), "0" });

            // It is needed to set the name of the Agent from the Clients Cache, because the query takes a lot of time  
            foreach (var item in cachedObjects)
            {
                EldeTro.Cache.bxClientLight oAgent = _Token.Cache.Clients.Get(_Token.GetItem(_Params.ResItem.iItemId).iParentItemId, item.iClientId);
                item.sName = oAgent.sFullName;
            }
            cachedObjects = cachedObjects.OrderBy(item => item.sName).ToList();

            // Agents
            foreach (var item in cachedObjects)
            {
                // Only agents with iLineStatus 1 are listed, plus the agent of the previous
                // reservation so an existing selection can still be shown.
                if ((item.iLineStatus) == 1 || (_Params.PrevRes != null && item.iAgentId == ((BCReservation)_Params.PrevRes).iAgentId))
                    webBrowser1.Document.InvokeScript("AddOption", new[] { "ddlAgents", item.sName, item.iAgentId.ToString() });
            }
        }
        /// <summary>
        /// Fills the clerk, advertiser and sales-segment drop-downs. A negative iUserId shows the
        /// fixed entries Clerk, ChnlMgr and ResEngine with that value selected and the list
        /// disabled. Otherwise the iLockClerkField parameter decides whether all active users or
        /// only the given user are listed. Any exception is logged, and the lists not yet reached
        /// stay empty.
        /// </summary>
        public void LoadDdlClerks(short iUserId)
        {
            try
            {
                //--------------------------------------
                // Clerks
                //--------------------------------------
                string sSql;
                var clerks = webBrowser1.Document.GetElementById("ddlClerks");

                eClerkFieldLock_t ClerkLock = eClerkFieldLock_t.Locked;
                try
                {
                    // If the lock parameter can't be read, the clerk field stays Locked.
                    ClerkLock = (eClerkFieldLock_t)Convert.ToInt32(_mdb.GetParam(_Params.ResItem.iParentItemId, "iLockClerkField"));
                }
                catch
                {
                    // Nothing to do
                }

                if (iUserId >= 0)
                {
                    short iRealItemId = _Params.ResItem.iRealParentItemId;
                    // User 0, or an unlocked field, lists every active user of the real parent
                    // item. A field that is unlocked only for new reservations does the same when
                    // there is no previous reservation. Any other case lists just the given user.
                    if (iUserId == 0 || ClerkLock == eClerkFieldLock_t.NotLocked)
                    {
                        sSql = "SELECT U.iUserId, U.sFullName FROM Users as U WHERE U.iItemId = " + iRealItemId.ToString() + " and U.bActive = 1 ORDER BY U.sFullName";
                    }
                    else if (ClerkLock == eClerkFieldLock_t.NotLocked_OnNewReservation && _Params.PrevRes == null)
                    {
                        sSql = "SELECT U.iUserId, U.sFullName FROM Users as U WHERE U.iItemId = " + iRealItemId.ToString() + " and U.bActive = 1 ORDER BY U.sFullName";
                    }
                    else
                    {
                        sSql = "SELECT U.iUserId, U.sFullName FROM Users as U WHERE U.iItemId = " + iRealItemId.ToString() + " and U.iUserId = " + iUserId.ToString();
                    }

                    DataSet ds;
                    DataRow row;
                    ds = _mdb.ds(sSql);
                    if (ds != null && ds.Tables.Count > 0)
                    {
                        if (ds.Tables[0].Rows.Count > 0)
                        {

                            if (iUserId == 0)
                            {
                                webBrowser1.Document.InvokeScript("AddOption", new[] { "ddlClerks", _Token.Dictionary.Translate("Clerk", _Token.eLang), "0" });
                            }

                            for (int i = 0; (ds != null && ds.Tables.Count > 0 && i < ds.Tables[0].Rows.Count); i++)
                            {
                                row = ds.Tables[0].Rows[i];
                                webBrowser1.Document.InvokeScript("AddOption", new[] { "ddlClerks", row["sFullName"].ToString(), row["iUserId"].ToString() });
                            }

                            if (ClerkLock == eClerkFieldLock_t.NotLocked)
                            {
                                clerks.SetAttribute("disabled", "");
                            }
                            else if (ClerkLock == eClerkFieldLock_t.NotLocked_OnNewReservation && _Params.PrevRes == null)
                            {
                                clerks.SetAttribute("disabled", "");
                            }
                            else
                            {
                                // In the locked case the list is enabled only when iUserId is 0,
                                // that is, when no clerk is set yet.
                                clerks.SetAttribute("disabled", iUserId == 0 ? "" : "disabled");
                            }
                            if (iUserId > 0)
                            {
                                clerks.SetAttribute("value", iUserId.ToString());
                            }
                        }
                        else
                        {
                            if (iUserId > 0)
                            {
                                // A positive user id that matched no row falls back to a call with
                                // 0, which lists all active users behind the Clerk placeholder.
                                LoadDdlClerks(0);
                            }
                        }
                    }
                }
                else
                {
                    webBrowser1.Document.InvokeScript("AddOption", new[] { "ddlClerks", _Token.Dictionary.Translate("Clerk", _Token.eLang), "0" });
                    webBrowser1.Document.InvokeScript("AddOption", new[] { "ddlClerks", _Token.Dictionary.Translate("ChnlMgr", _Token.eLang), "-2" });
                    webBrowser1.Document.InvokeScript("AddOption", new[] { "ddlClerks", _Token.Dictionary.Translate("ResEngine", _Token.eLang), "-3" });
                    clerks.SetAttribute("value", iUserId.ToString());
                    clerks.SetAttribute("disabled", "disabled");
                }

                //--------------------------------------
                // Advertisers
                //-------------------------------------- 
                sSql = "select A.iAdvertiserId, A.sDesc, case when A.bActive is null then 1 else A.bActive end as bActive FROM Items as I inner join Advertisers as A on I.iParentItemId = A.iItemId WHERE len(A.sDesc) > 1 AND I.iItemId = " + _Params.ResItem.iItemId + " ORDER BY A.sDesc";
                DataSet ds2;
                DataRow row2;
                ds2 = _mdb.ds(sSql);
                if (ds2 != null && ds2.Tables.Count > 0)
                {
                    webBrowser1.Document.InvokeScript("AddOption", new[] { "ddlAdvertisers", _Token.Dictionary.Translate("select", _Token.eLang), "0" });
                    if (ds2.Tables[0].Rows.Count > 0)
                    {
                        for (int i = 0; (ds2 != null && ds2.Tables.Count > 0 && i < ds2.Tables[0].Rows.Count); i++)
                        {
                            row2 = ds2.Tables[0].Rows[i];
                            if (Convert.ToBoolean(row2["bActive"]) || (_Params.PrevRes != null && ((BCReservation)_Params.PrevRes).iAdvertiserId == Convert.ToInt16(row2["iAdvertiserId"])))
                                webBrowser1.Document.InvokeScript("AddOption", new[] { "ddlAdvertisers", row2["sDesc"].ToString(), row2["iAdvertiserId"].ToString() });
                        }
                    }
                }

                //--------------------------------------
                // Sales Segment
                //-------------------------------------- 
                sSql = "select A.iStatusId, A.sDesc FROM tblStatus as A WHERE A.sTblName = 'SalesSegment' and A.iItemId = " + _Params.ResItem.iParentItemId + " ORDER BY A.sDesc";
                DataSet ds3;
                DataRow row3;
                ds3 = _mdb.ds(sSql);
                if (ds3 != null && ds3.Tables.Count > 0)
                {
                    webBrowser1.Document.InvokeScript("AddOption", new[] { "ddlSalesSegment", _Token.Dictionary.Translate("select", _Token.eLang), "0" });
                    if (ds3.Tables[0].Rows.Count > 0)
                    {
                        for (int i = 0; (ds3 != null && ds3.Tables.Count > 0 && i < ds3.Tables[0].Rows.Count); i++)
                        {
                            row3 = ds3.Tables[0].Rows[i];
                            webBrowser1.Document.InvokeScript("AddOption", new[] { "ddlSalesSegment", row3["sDesc"].ToString(), row3["iStatusId"].ToString() });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                EldeTro.CLogger.LogErr("LoadDdlClerks", ex);
            }
        }

        /// <summary>
        /// Appends the item's positive tax rates to ExtCode._lstTaxs in iLineId order, then shows
        /// one tax row per list entry. The list is not cleared here. The page must have "tblTax_i"
        /// and "lblTax_i" elements for every index in the list.
        /// </summary>
        public void LoadTaxs()
        {
            string sSql = "SELECT sDesc, cTax, bRoomRate, bServicies FROM TaxSettings where iItemId = @iItemId and cTax > 0 ORDER BY iLineId";
            sSql = sSql.Replace("@iItemId", _Params.ResItem.iItemId.ToString());
            DataSet ds = _mdb.ds(sSql);
            DataRow row;

            if ((ds != null) && (ds.Tables.Count > 0) & (ds.Tables[0].Rows.Count > 0))
            {
                for (int i = 0; (ds != null && ds.Tables.Count > 0 && i < ds.Tables[0].Rows.Count); i++)
                {
                    row = ds.Tables[0].Rows[i];
                    CTax oCTax = new CTax();
                    oCTax.sDesc = row["sDesc"].ToString();
                    oCTax.cPercent = Convert.ToDecimal(row["cTax"].ToString());
                    oCTax.bRoomRate = Convert.ToBoolean(row["bRoomRate"]);
                    oCTax.bServicies = Convert.ToBoolean(row["bServicies"]);
                    // Only positive percentages are kept, matching the cTax > 0 filter in the
                    // query.
                    if (oCTax.cPercent > 0)
                    {
                        ExtCode._lstTaxs.Add(oCTax);
                    }
                }
            }

            //------------------------------------
            // Showing Taxes
            //------------------------------------
            HtmlElement elm; CTax o;
            for (int i = 0; i < ExtCode._lstTaxs.Count; i++)
            {
                o = (CTax)ExtCode._lstTaxs[i];
                elm = webBrowser1.Document.GetElementById("tblTax_" + i.ToString());
                // The row is shown through the page's Show script. The label is then set both as a
                // value and as inner HTML, as description followed by the percent with two
                // decimals, for example "VAT (17.00)".
                webBrowser1.Document.InvokeScript("Show", new[] { elm.Id });

                elm = webBrowser1.Document.GetElementById("lblTax_" + i.ToString());
                elm.SetAttribute("value", o.sDesc + " (" + o.cPercent.ToString("N2") + ")");
                elm.InnerHtml = o.sDesc + " (" + o.cPercent.ToString("N2") + ")";
            }
        }
    }
}
