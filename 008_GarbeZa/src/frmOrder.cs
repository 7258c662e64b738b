/*
 * Handles a field losing focus in the order page shown in webBrowser1, which passes the element id
 * and its value. The id is split on ';' into a field kind plus row, extra or sub-item indexes, and
 * the kind picks either a switch case or one of the if-chains after it. Most branches read DOM
 * values by composed ids, compute prices by tariff type, write them back as "N2" text and end with
 * CalcSetTotalPrice. Several branches call OnBlur again with built ids to reuse another branch,
 * and client and coupon branches query the database through _mdb. Exceptions are logged, not
 * rethrown.
 */
using System;
using System.Windows.Forms;
using EldeTro;
using EldeTro.Cache;
using RalteRia.Data;
using GarbeZa.MyClasses;
namespace GarbeZa
{
    public partial class frmOrder : Form
    {


        /// <summary>
        /// sId is the DOM element id, such as "cPrice;2" or "tbsAddsCouponNo;1;3"; sValue is only
        /// used by some branches, and other branches read the DOM directly.
        /// </summary>
        public void OnBlur(string sId, string sValue)
        {
            // Blur events can still arrive while the form is closing, so they are ignored once
            // _FormClosing is set. The check is wrapped so a failure here never blocks the
            // handler.
            try
            {
                if (_FormClosing)
                    return;
            }
            catch { }

            // Keeps the full, unsplit id, because bCheckCouponNoValid receives it after sId has
            // been cut down to its first segment.
            string sIdVendor;
            sIdVendor = sId;
            System.Windows.Forms.HtmlElement E;
            System.Windows.Forms.HtmlElement Eh;
            decimal cPrice, cTotal, cPriceDiscount, cResDiscount;
            string sqlCmd;
            int i2;
            // For "tbsCouponNo;4;1", ids is {"tbsCouponNo","4","1"} and sId becomes "tbsCouponNo".
            // Later branches index ids[1], ids[2] and so on, so a short id makes them throw into
            // the outer catch.
            string[] ids = sId.Split(Convert.ToChar(";"));
            sId = ids[0];
            try
            {
                // The switch handles its kinds first. The if-chains below it then run for every
                // call, so kinds not listed in the switch, such as "cPrice" or "tbcResDiscount",
                // fall through to them.
                switch (sId)
                {
                    case "tbsID":
                        // Client lookup by ID runs only while no client is chosen and once at
                        // least three characters are typed.
                        if (_Params.Client.iClientId == 0 && sValue.Length > 2)
                        {
                            E = webBrowser1.Document.GetElementById("tbsUserFullName");
                            // An empty full-name field is taken to mean the client part of the
                            // form has not been filled yet, so a typed name is never overwritten.
                            if (E.GetAttribute("value") == "")
                            {
                                int iParentItemId;
                                // Clients are looked up under the call-center item when the
                                // reservation item is foreign, and otherwise under the item
                                // itself.
                                iParentItemId = _Params.ResItem.bForeignItem ? _Params.ResItem.iCallCntrItemId : _Params.ResItem.iItemId;
                                // Single quotes in the typed ID are doubled so the value stays
                                // inside the SQL string literal.
                                sqlCmd = "SELECT count(iClientId) FROM Items as I inner join Clients as T on I.iParentItemId = T.iItemId where I.iItemId = " + iParentItemId + " AND T.sID = '" + sValue.Replace("'", "''") + "'";
                                // The client is loaded only when at least one match exists and the
                                // Yes/No message from _mdb.Msg returns DialogResult.OK.
                                if (Convert.ToInt32(_mdb.ExecuteScaler(sqlCmd)) > 0 && CalvoNix.CMsg.Show(_Token, _mdb.Msg(89, _Token.eLang), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.OK)
                                {
                                    // When several clients share the ID, min(iClientId) picks the
                                    // lowest client id among them.
                                    sqlCmd = "SELECT min(iClientId) FROM Items as I inner join Clients as T on I.iParentItemId = T.iItemId where I.iItemId = " + iParentItemId + " AND T.sID = '" + sValue.Replace("'", "''") + "'";
                                    int iClientId;
                                    iClientId = Convert.ToInt32(_mdb.ExecuteScaler(sqlCmd));
                                    // The client object is filled from the database first, and
                                    // FillFormByClient then copies it into the page.
                                    // After_Client_Selected runs last, once both are done.
                                    _Params.Client.Fill((BCDBInterface)_DBInterface, _Params.ResItem.iItemId, iClientId);
                                    MyClasses.ClientProcs.FillFormByClient(_Token, _mdb, _Params.Client, webBrowser1);
                                    After_Client_Selected();
                                }
                            }
                        }
                        break;
                    // Marks the advance payment as edited by hand, with the attribute stored as
                    // the text "True", and then re-runs the price chain for room 0.
                    case "tbsAdvancePayment":
                        E = webBrowser1.Document.GetElementById(sId);
                        E.SetAttribute("bManuallyChanged", true.ToString());
                        // The built id "cPrice;0" goes through the cPrice if-chain below with
                        // index 0, which ends in CalcSetTotalPrice.
                        OnBlur("cPrice;0", "");
                        break;
                    // Also reached from the tbcAdds_PackageLine case when its coupon box is
                    // checked, because that case re-blurs the last element it touched.
                    case "bAddsCoupon":
                        CalcSetTotalPrice();
                        break;
                    case "tbsTel":
                        // Same lookup as tbsID but matched on sTel1, and any non-empty value
                        // triggers it.
                        if (_Params.Client.iClientId == 0)
                        {
                            if (sValue != null && sValue.Length > 0)
                            {
                                int iParentItemId;
                                iParentItemId = _Params.ResItem.bForeignItem ? _Params.ResItem.iCallCntrItemId : _Params.ResItem.iItemId;
                                // Here the client must belong to the resolved parent item, and the
                                // typed phone is quote-doubled in the same way.
                                sqlCmd = "SELECT count(iClientId) FROM Items as I inner join Clients as T on I.iParentItemId = T.iItemId where I.iItemId = " + iParentItemId + " AND T.sTel1 = '" + sValue.Replace("'", "''") + "'";
                                if (Convert.ToInt32(_mdb.ExecuteScaler(sqlCmd)) > 0 && CalvoNix.CMsg.Show(_Token, _mdb.Msg(89, _Token.eLang), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.OK)
                                {
                                    sqlCmd = "SELECT min(iClientId) FROM Items as I inner join Clients as T on I.iParentItemId = T.iItemId where I.iItemId = " + iParentItemId + " AND T.sTel1 = '" + sValue.Replace("'", "''") + "'";
                                    int iClientId;
                                    iClientId = Convert.ToInt32(_mdb.ExecuteScaler(sqlCmd));
                                    _Params.Client.Fill((BCDBInterface)_DBInterface, (short)iParentItemId, iClientId);
                                    MyClasses.ClientProcs.FillFormByClient(_Token, _mdb, _Params.Client, webBrowser1);
                                    After_Client_Selected();
                                }
                            }
                        }
                        break;
                    // No action is taken for the email field.
                    case "tbsEmail":
                        break;
                    // A new exchange rate only needs a full recompute, which the synthetic
                    // "cPrice;0" blur provides.
                    case "tbcExchangeRate":
                        OnBlur("cPrice;0", "");
                        break;
                    case "tbcDiscountPrice":
                        // A discount amount that cannot be parsed leaves cPrice at 0, so no
                        // percentage is derived.
                        cPrice = 0;
                        E = webBrowser1.Document.GetElementById("tbcDiscountPrice");
                        try
                        {
                            cPrice = Convert.ToDecimal(E.GetAttribute("value"));
                        }
                        catch { }
                        // The amount and percentage discounts exclude each other: the percentage
                        // is cleared, and totals are recomputed before tbcTotal is read.
                        E = webBrowser1.Document.GetElementById("tbcResDiscount");
                        E.SetAttribute("value", "");
                        CalcSetTotalPrice();
                        // tbcTotal is read after the recalculation, so the percentage below is
                        // taken against the total computed with an empty percentage field.
                        cTotal = Convert.ToDecimal(webBrowser1.Document.GetElementById("tbcTotal").GetAttribute("value"));
                        if (cPrice > 0)
                        {
                            // For example, an amount of 50 against a total of 500 gives 50 * 100 /
                            // 500 = 10, shown as "10.00", and totals are then recomputed with that
                            // percentage.
                            cResDiscount = cPrice * 100 / cTotal;
                            E = webBrowser1.Document.GetElementById("tbcResDiscount");
                            E.SetAttribute("value", cResDiscount.ToString("N2"));
                            CalcSetTotalPrice();
                        }
                        break;
                    // Only looks up the name-list element; nothing is changed here.
                    case "tbsUserFullName":
                        E = webBrowser1.Document.GetElementById("divLstUserNames");
                        break;
                    // A typed coupon value is forwarded as a change of that room's coupon
                    // drop-down, with the same internal key and room id.
                    case "tbcCouponValue":
                        int iCouponInternalKey1 = Convert.ToInt32(ids[1]);
                        int iRoomId = Convert.ToInt32(ids[2]);
                        ddl_Change("ddliCouponId;" + iCouponInternalKey1 + ";" + iRoomId);
                        break;
                    // The id has either two parts (key) or three parts (extra id, key), and the
                    // forwarded drop-down id keeps the same shape.
                    case "tbcAddsCouponValue":
                        int iExtraId = -1;
                        int iExInternalKey1;
                        if (ids.Length == 3)
                        {
                            iExtraId = Convert.ToInt32(ids[1]);
                            iExInternalKey1 = Convert.ToInt32(ids[2]);
                        }
                        else
                        {
                            iExInternalKey1 = Convert.ToInt32(ids[1]);
                        }
                        if (ids.Length == 3)
                            On_ddl_Change("ddlAddsiCouponId;" + iExtraId + ";" + iExInternalKey1);
                        else
                            On_ddl_Change("ddlAddsiCouponId;" + iExInternalKey1);
                        break;
                    // Coupon number for a room line, with id "tbsCouponNo;key;room". It validates
                    // the number, loads the coupon value and applies it to the line's price
                    // fields.
                    case "tbsCouponNo":
                        int iCouponInternalKey2 = Convert.ToInt32(ids[1]);
                        int iRoomId2 = Convert.ToInt32(ids[2]);
                        // The show-coupon button is hidden first, so it stays hidden whenever
                        // validation below stops early.
                        E = webBrowser1.Document.GetElementById("btShowCoupon;" + iCouponInternalKey2 + ";" + iRoomId2);
                        if (E != null)
                            webBrowser1.Document.InvokeScript("Hide", new string[] { E.Id });
                        E = webBrowser1.Document.GetElementById("tbsCouponNo;" + iCouponInternalKey2 + ";" + iRoomId2);
                        string sCouponNo = "";
                        decimal cCouponValue = 0;
                        sCouponNo = E.GetAttribute("value");
                        // An empty coupon number ends the case with prices untouched.
                        if (sCouponNo == null || sCouponNo.Length <= 0)
                            break;
                        short iDocType = 0, iCouponId = 0;
                        E = webBrowser1.Document.GetElementById("ddliCouponId;" + iCouponInternalKey2 + ";" + iRoomId2);
                        try
                        {
                            // The drop-down value has the form "docType~couponId". A malformed
                            // value leaves both as 0, and the check below then stops the case.
                            string[] vals = E.GetAttribute("value").Split(Convert.ToChar("~"));
                            iDocType = Convert.ToInt16(vals[0]);
                            iCouponId = Convert.ToInt16(vals[1]);
                        }
                        catch { }
                        if (iCouponId <= 0)
                            break;
                        int iCouponCompany = 0;
                        try
                        {
                            // If the company lookup throws, iCouponCompany stays 0 and the number
                            // goes through the normal validity check.
                            iCouponCompany = CouponToCompany(iCouponId);
                        }
                        catch { }
                        bool bCouponNoValid;
                        // Coupons of company 10 or 11 skip the number check and are treated as
                        // valid.
                        if (iCouponCompany == 10 || iCouponCompany == 11)
                            bCouponNoValid = true;
                        else
                            bCouponNoValid = bCheckCouponNoValid(iDocType, iCouponId, sCouponNo, sIdVendor);
                        if (bCouponNoValid == false)
                            break;
                        bxCouponTypes ct;
                        // Only coupon types flagged bMyCoupon continue. The type's iCouponType
                        // also picks how the value is applied further down.
                        ct = ((BCDBInterface)_DBInterface).CouponType(iDocType, iCouponId);
                        if (ct.bMyCoupon == false)
                            break; //Kupon myCoupon degil
                        // Returns 0 for series that are not dynamic and the line's own cValue for
                        // dynamic series, for the matching item, coupon id and coupon number.
                        sqlCmd = "select case when H.bDynamicSeries is null or H.bDynamicSeries = 0 then " +
                                               "0 " +
                                               "else " +
                                               "L.cValue " +
                                      "end as cValue " +
                                "from CouponHeader as H inner join CouponLines as L on H.iItemId = L.iItemId and H.iSeriesId = L.iSeriesId " +
                                "where L.iItemId = @iItemId " +
                                  "and H.iCouponId = @iCouponId " +
                                  "and sCouponNo = '@sCouponNo'";
                        // The placeholders are replaced textually. @sCouponNo sits inside quotes
                        // in the SQL, so its value is quote-doubled first.
                        sqlCmd = sqlCmd.Replace("@iItemId", iDocType.ToString());
                        sqlCmd = sqlCmd.Replace("@iCouponId", iCouponId.ToString());
                        sqlCmd = sqlCmd.Replace("@sCouponNo", sCouponNo.Replace("'", "''"));
                        // -1 marks "no usable value". If the conversion throws, it stays -1 and
                        // the case stops.
                        cCouponValue = -1;
                        try
                        {
                            cCouponValue = Convert.ToDecimal(_mdb.ExecuteScaler(sqlCmd));
                        }
                        catch { }
                        if (cCouponValue <= -1)
                            break;
                        // Finds the coupon line's internal key with the same filter, which is
                        // later stored on the show-coupon button.
                        sqlCmd = "select L.iCouponInternalKey from CouponHeader as H inner join CouponLines as L on H.iItemId = L.iItemId and H.iSeriesId = L.iSeriesId " +
                                "where L.iItemId = @iItemId " +
                                 "and H.iCouponId = @iCouponId " +
                                 "and sCouponNo = '@sCouponNo'";
                        sqlCmd = sqlCmd.Replace("@iItemId", iDocType.ToString());
                        sqlCmd = sqlCmd.Replace("@iCouponId", iCouponId.ToString());
                        sqlCmd = sqlCmd.Replace("@sCouponNo", sCouponNo.Replace("'", "''"));
                        int iCouponInternalKey = 0;
                        iCouponInternalKey = _mdb.ExecuteIntScalar(sqlCmd);
                        RalteRia.Data.Types.eCouponType_t ct2 = (RalteRia.Data.Types.eCouponType_t)ct.iCouponType;
                        decimal cTmpCouponValue = 0;
                        // A positive value already typed in the coupon-value field takes priority
                        // over the value from the database.
                        E = webBrowser1.Document.GetElementById("tbcCouponValue;" + iCouponInternalKey2 + ";" + iRoomId2);
                        try
                        {
                            cTmpCouponValue = EZMisc.CMisc.ToDecimal(E.GetAttribute("value"));
                        }
                        catch { }
                        if (cTmpCouponValue > 0)
                            cCouponValue = cTmpCouponValue;
                        // Offsetting coupons go into the discount field, and the price becomes the
                        // stay cost minus that discount.
                        if (ct2 == RalteRia.Data.Types.eCouponType_t.Offsetting)
                        {
                            E = webBrowser1.Document.GetElementById("cDiscount;" + iCouponInternalKey2);
                            E.SetAttribute("value", cCouponValue.ToString("N2"));
                            E = webBrowser1.Document.GetElementById("cUnitPrice;" + iCouponInternalKey2);
                            decimal cUnitPrice = 0;
                            try
                            {
                                cUnitPrice = Convert.ToDecimal(E.GetAttribute("value"));
                            }
                            catch { }
                            // With no unit price on the line, the coupon value itself is used as
                            // the unit price.
                            if (cUnitPrice == 0)
                                cUnitPrice = cCouponValue;
                            E = webBrowser1.Document.GetElementById("cPrice;" + iCouponInternalKey2);
                            // For daily tariffs, a single-room order uses the order's nights and a
                            // multi-room order uses that room's nights drop-down.
                            if (_Params.eTariffType == eTariffType_t.Daily)
                            {
                                int iNights;
                                if (_Params.iRooms == 1)
                                    iNights = _Params.iNights;
                                else
                                    iNights = Convert.ToInt16(webBrowser1.Document.GetElementById("ddlNights;" + iCouponInternalKey2).GetAttribute("value"));
                                // For example, 3 nights at unit price 100 with coupon 50 gives 3 *
                                // 100 - 50 = 250.00.
                                E.SetAttribute("value", ((decimal)iNights * cUnitPrice - cCouponValue).ToString("N2"));
                            }
                            else
                                E.SetAttribute("value", (cUnitPrice - cCouponValue).ToString("N2"));
                        }
                        else if (ct2 == RalteRia.Data.Types.eCouponType_t.OffsettingPercentage)
                        {

                        }
                        else
                        {
                            // Other coupon types set the price to the coupon value and clear the
                            // discount. The coupon-value field is refreshed and the button is
                            // shown.
                            E = webBrowser1.Document.GetElementById("cPrice;" + iCouponInternalKey2);
                            E.SetAttribute("value", cCouponValue.ToString("N2"));
                            E = webBrowser1.Document.GetElementById("cDiscount;" + iCouponInternalKey2);
                            E.SetAttribute("value", "");
                            E = webBrowser1.Document.GetElementById("tbcCouponValue;" + iCouponInternalKey2 + ";" + iRoomId2);
                            if (E != null)
                                E.SetAttribute("value", cCouponValue.ToString());
                            // The button carries the coupon line key and item id as attributes, so
                            // later handling of the button can find the coupon line.
                            E = webBrowser1.Document.GetElementById("btShowCoupon;" + iCouponInternalKey2 + ";" + iRoomId2);
                            if (E != null)
                            {
                                webBrowser1.Document.InvokeScript("Show", new string[] { E.Id });
                                E.SetAttribute("iCouponInternalKey", iCouponInternalKey.ToString());
                                E.SetAttribute("iCouponItemId", iDocType.ToString());
                            }
                        }
                        break;
                    // Coupon number for an extra, with id "tbsAddsCouponNo;room;extra" or
                    // "tbsAddsCouponNo;extra". The same id shape is reused for every related
                    // element below.
                    case "tbsAddsCouponNo":
                        int iExInternalKey3 = -1;
                        int iExtraId2 = 0;
                        // With three parts the first index is the room and the second the extra;
                        // with two parts only the extra index is present.
                        if (ids.Length == 3)
                        {
                            iExInternalKey3 = Convert.ToInt32(ids[1]);
                            iExtraId2 = Convert.ToInt32(ids[2]);
                        }
                        else
                        {
                            iExtraId2 = Convert.ToInt32(ids[1]);
                        }
                        if (ids.Length == 3)
                            E = webBrowser1.Document.GetElementById("btAddsShowCoupon;" + iExInternalKey3 + ";" + iExtraId2);
                        else
                            E = webBrowser1.Document.GetElementById("btAddsShowCoupon;" + iExtraId2);
                        // This button lookup has no null check, so a missing button throws into
                        // the outer catch.
                        webBrowser1.Document.InvokeScript("Hide", new string[] { E.Id });
                        if (ids.Length == 3)
                            E = webBrowser1.Document.GetElementById("tbsAddsCouponNo;" + iExInternalKey3 + ";" + iExtraId2);
                        else
                            E = webBrowser1.Document.GetElementById("tbsAddsCouponNo;" + iExtraId2);
                        sCouponNo = "";
                        cCouponValue = 0;
                        sCouponNo = E.GetAttribute("value");
                        if (sCouponNo == null || sCouponNo.Length <= 0)
                            break;
                        // These locals are shared with the room-coupon case and are reset before
                        // reuse.
                        iDocType = 0; iCouponId = 0;
                        if (ids.Length == 3)
                            E = webBrowser1.Document.GetElementById("ddlAddsiCouponId;" + iExInternalKey3 + ";" + iExtraId2);
                        else
                            E = webBrowser1.Document.GetElementById("ddlAddsiCouponId;" + iExtraId2);
                        try
                        {
                            string[] vals = E.GetAttribute("value").Split(Convert.ToChar("~"));
                            iDocType = Convert.ToInt16(vals[0]);
                            iCouponId = Convert.ToInt16(vals[1]);
                        }
                        catch { }
                        if (iCouponId <= 0)
                            break;
                        iCouponCompany = 0;
                        try
                        {
                            iCouponCompany = CouponToCompany(iCouponId);
                        }
                        catch { }
                        // For extras, company 12 also skips the number check, alongside 10 and 11.
                        if (iCouponCompany == 10 || iCouponCompany == 11 || iCouponCompany == 12)
                            bCouponNoValid = true;
                        else
                            bCouponNoValid = bCheckCouponNoValid(iDocType, iCouponId, sCouponNo, sIdVendor);
                        if (bCouponNoValid == false)
                            break;
                        ct = ((BCDBInterface)_DBInterface).CouponType(iDocType, iCouponId);
                        if (ct.bMyCoupon == false)
                            break; //Kupon myCoupon degil
                        // Unlike the room query, series that are not dynamic yield -1 here, so
                        // only dynamic-series coupons pass the check below.
                        sqlCmd = "select case when H.bDynamicSeries is null or H.bDynamicSeries = 0 then " +
                                               "-1 " +
                                               "else " +
                                               "L.cValue " +
                                      "end as cValue " +
                                "from CouponHeader as H inner join CouponLines as L on H.iItemId = L.iItemId and H.iSeriesId = L.iSeriesId " +
                                "where L.iItemId = @iItemId " +
                                  "and H.iCouponId = @iCouponId " +
                                  "and sCouponNo = '@sCouponNo'";
                        sqlCmd = sqlCmd.Replace("@iItemId", iDocType.ToString());
                        sqlCmd = sqlCmd.Replace("@iCouponId", iCouponId.ToString());
                        sqlCmd = sqlCmd.Replace("@sCouponNo", sCouponNo.Replace("'", "''"));

                        // A dataset is used so that "no matching row" can be told apart: with no
                        // row, cCouponValue stays -1.
                        var dsCoupon = _mdb.ds(sqlCmd);
                        cCouponValue = -1;
                        if (dsCoupon.Tables[0].Rows.Count > 0)
                            cCouponValue = Convert.ToDecimal(dsCoupon.Tables[0].Rows[0]["cValue"]);

                        // Stops for no row or for series that are not dynamic.
                        if (cCouponValue <= -1)
                            break;
                        sqlCmd = "select L.iCouponInternalKey from CouponHeader as H inner join CouponLines as L on H.iItemId = L.iItemId and H.iSeriesId = L.iSeriesId " +
                                "where L.iItemId = @iItemId " +
                                 "and H.iCouponId = @iCouponId " +
                                 "and sCouponNo = '@sCouponNo'";
                        sqlCmd = sqlCmd.Replace("@iItemId", iDocType.ToString());
                        sqlCmd = sqlCmd.Replace("@iCouponId", iCouponId.ToString());
                        sqlCmd = sqlCmd.Replace("@sCouponNo", sCouponNo.Replace("'", "''"));

                        int iCouponInternalKeyAdds = 0;
                        iCouponInternalKeyAdds = _mdb.ExecuteIntScalar(sqlCmd);
                        // Prices are changed only when a coupon line key was found. The button
                        // below is shown in either case.
                        if (iCouponInternalKeyAdds > 0)
                        {
                            CGui_Extra guiExtra;
                            // A three-part id selects the room's extra, and a two-part id selects
                            // an order-level extra in FrmGui.Extras.
                            if (ids.Length > 2)
                                guiExtra = FrmGui.Rooms[iExInternalKey3].Extras[iExtraId2];
                            else
                                guiExtra = FrmGui.Extras[iExtraId2];

                            // For coupon types 1 and 2, the value goes into the extra's
                            // coupon-value field and ExtCode recalculates the extra with it.
                            if (ct.iCouponType == 1 || ct.iCouponType == 2)
                            {
                                if (ids.Length == 3)
                                    E = webBrowser1.Document.GetElementById("tbcAddsCouponValue;" + iExInternalKey3 + ";" + iExtraId2);
                                else
                                    E = webBrowser1.Document.GetElementById("tbcAddsCouponValue;" + iExtraId2);
                                E.SetAttribute("value", cCouponValue.ToString("N2"));
                                ExtCode.ReCalc_ExtraCoupon(guiExtra, cCouponValue);
                            }
                            else
                            {
                                // Other types replace the extra's price with the coupon value and
                                // zero its discount.
                                guiExtra.cPriceDiscount = 0;
                                guiExtra.cPrice = cCouponValue;
                            }
                        }
                        // The button is shown and tagged even when the key is 0, since that case
                        // still passed the value check.
                        if (ids.Length == 3)
                            E = webBrowser1.Document.GetElementById("btAddsShowCoupon;" + iExInternalKey3 + ";" + iExtraId2);
                        else
                            E = webBrowser1.Document.GetElementById("btAddsShowCoupon;" + iExtraId2);
                        webBrowser1.Document.InvokeScript("Show", new string[] { E.Id });
                        E.SetAttribute("iCouponInternalKey", iCouponInternalKeyAdds.ToString());
                        E.SetAttribute("iCouponItemId", iDocType.ToString());
                        break;
                    // Sums an extra's package-line prices into its tbcAdds field. Ids are
                    // "tbcAdds_PackageLine;extra;line" or "tbcAdds_PackageLine;room;extra;line".
                    case "tbcAdds_PackageLine":
                        int iRoomId3 = -1;
                        int iExtraId3 = 0;
                        // bIsRoomAdds is true for the three-part form. A four-part id carries both
                        // room and extra indexes.
                        bool bIsRoomAdds = ids.Length == 3;
                        if (ids.Length == 4)
                        {
                            iRoomId3 = Convert.ToInt32(ids[1]);
                            iExtraId3 = Convert.ToInt32(ids[2]);
                        }
                        else
                            iExtraId3 = Convert.ToInt32(ids[1]);
                        // While a reservation is being loaded (bFalseAlarm_LoadRes), the sum is
                        // not rebuilt.
                        if (_Params.bFalseAlarm_LoadRes)
                            break;
                        cPriceDiscount = 0;
                        if (bIsRoomAdds)
                        {
                            E = webBrowser1.Document.GetElementById("tbcAdds_PackageLine;" + iExtraId3 + ";0");
                            Int32 i_PackageLine = 0;
                            while (E != null)
                            {
                                E = webBrowser1.Document.GetElementById("tbcAdds_PackageLine;" + iExtraId3 + ";" + i_PackageLine);
                                if (E != null)
                                {
                                    try
                                    {
                                        cPriceDiscount += Convert.ToDecimal(E.GetAttribute("value"));
                                    }
                                    catch { }
                                }
                                i_PackageLine = i_PackageLine + 1;
                            }
                            E = webBrowser1.Document.GetElementById("bAddsCoupon;" + iExtraId3 + "");
                            // GetAttribute returns "False" for an unchecked box. Only then is the
                            // sum written, so a checked coupon box keeps the current tbcAdds
                            // value.
                            if (E.GetAttribute("checked") == false.ToString())
                            {
                                E = webBrowser1.Document.GetElementById("tbcAdds;" + iExtraId3 + "");
                                E.SetAttribute("value", cPriceDiscount.ToString("N2"));
                            }
                        }
                        else
                        {
                            // The four-part form walks "room;extra;line" ids the same way and then
                            // also adds the drop-down's cRoomPrice attribute.
                            E = webBrowser1.Document.GetElementById("tbcAdds_PackageLine;" + iRoomId3 + ";" + iExtraId3 + ";" + 0);
                            Int32 i2_PackageLine = 0;
                            while (E != null)
                            {
                                E = webBrowser1.Document.GetElementById("tbcAdds_PackageLine;" + iRoomId3 + ";" + iExtraId3 + ";" + i2_PackageLine);
                                if (E != null)
                                {
                                    try
                                    {
                                        cPriceDiscount += Convert.ToDecimal(E.GetAttribute("value"));
                                    }
                                    catch { }
                                }
                                i2_PackageLine = i2_PackageLine + 1;
                            }
                            E = webBrowser1.Document.GetElementById("ddlsAdds;" + iRoomId3 + ";" + iExtraId3 + "");
                            try
                            {
                                // A missing or non-numeric cRoomPrice adds nothing.
                                cPriceDiscount += Convert.ToDecimal(E.GetAttribute("cRoomPrice"));
                            }
                            catch { }
                            E = webBrowser1.Document.GetElementById("bAddsCoupon;" + iRoomId3 + ";" + iExtraId3 + "");
                            if (E.GetAttribute("checked") == false.ToString())
                            {
                                E = webBrowser1.Document.GetElementById("tbcAdds;" + iRoomId3 + ";" + iExtraId3 + "");
                                E.SetAttribute("value", cPriceDiscount.ToString("N2"));
                            }
                        }
                        // E is whichever element was set last: tbcAdds when unchecked, which runs
                        // the price chain, or bAddsCoupon when checked, which only recalculates
                        // totals.
                        OnBlur(E.Id, "0");
                        break;
                }
                // When the last extra row of a room gets a value, a new empty row is added after
                // it. No row is added if the next row already exists or the value is empty.
                if (sId == "tbsAdds")
                {
                    int iIndex = Convert.ToInt32(ids[1]);
                    int iRow = Convert.ToInt32(ids[2]);
                    Eh = webBrowser1.Document.GetElementById("tbsAdds;" + iIndex + ";" + (iRow + 1));
                    if (Eh == null)
                    {
                        sValue = webBrowser1.Document.GetElementById("tbsAdds;" + iIndex + ";" + iRow).GetAttribute("value");
                        if (sValue.Length > 0)
                        {
                            RoomAdds_AddRow(iIndex, iRow + 1);
                        }
                    }
                }
                // Price-related fields share this chain, which works out the room index and
                // package state, updates the affected line, and always ends in CalcSetTotalPrice.
                if (sId == "cPrice" || sId == "tbcAdds" || sId == "tbcAddsDiscount" || sId == "chkCoupon" || sId == "cUnitPrice" || sId == "tbiAddsQty" || sId == "tbcAddsUnitPrice" || sId == "cDiscount" || sId == "tbiAddsQty_Child" || sId == "tbcAddsUnitPrice_Child")
                {
                    int iRoomCount;
                    int iIndex;
                    bool bIsPackage = false;
                    decimal cUnitPrice;
                    CGui_Room Room = null;

                    try
                    {
                        // A missing or non-numeric room-count field counts as 0, and then iIndex
                        // is set to -1.
                        iRoomCount = Convert.ToInt32(webBrowser1.Document.GetElementById("ddlRoomCount").GetAttribute("value"));
                    }
                    catch
                    {
                        iRoomCount = 0;
                    }
                    if (iRoomCount > 0)
                    {
                        iIndex = Convert.ToInt32(ids[1]);
                        E = webBrowser1.Document.GetElementById("ddlResMode");
                        sValue = E.GetAttribute("value");
                        // Only in Quick mode is the room object taken from FrmGui.Rooms. Extras
                        // with a two-part id have no room, so Room stays null.
                        if (Convert.ToInt32(sValue) == (int)EldeTro.FormResMode_t.Quick)
                        {
                            if (sId.Contains("Adds"))
                            {
                                if (ids.Length == 3)
                                {
                                    Room = FrmGui.Rooms[iIndex];
                                    bIsPackage = Room.bCoupon;
                                }
                                else
                                {
                                    Room = null;
                                    bIsPackage = false;
                                }
                            }
                            else
                            {
                                Room = FrmGui.Rooms[iIndex];
                                bIsPackage = Room.bCoupon;
                            }
                        }
                        // If the room's own coupon flag is not set, the room counts as a package
                        // when ExtCode reports a package index above -1.
                        if (bIsPackage == false)
                            bIsPackage = ExtCode.bIsRoomPackage(iIndex) > -1;
                    }
                    else
                        iIndex = -1;
                    bool BisSubItem = false;
                    // chkCoupon needs a room, so it has an effect only in Quick mode.
                    if (sId == "chkCoupon" && Room != null)
                    {
                        if (bIsPackage)
                        {
                            E = webBrowser1.Document.GetElementById("cUnitPrice;" + iIndex);
                            E = webBrowser1.Document.GetElementById("cDiscount;" + iIndex);
                            E.SetAttribute("value", "");
                            E.SetAttribute("readonly", "readonly");
                            E = webBrowser1.Document.GetElementById("cPrice;" + iIndex);
                            E.SetAttribute("value", "");
                        }
                        else
                        {
                            if (Room.iSubItemId > 0)
                            {
                                BisSubItem = true;
                            }
                        }
                    }
                    // Room price fields recompute the line's price from unit price, discount,
                    // tariff type and stay length. Package rooms instead re-run their coupon
                    // value.
                    if (BisSubItem || sId == "cUnitPrice" || sId == "cDiscount" || sId == "chkCoupon")
                    {
                        iIndex = Convert.ToInt32(ids[1]);
                        if (!bIsPackage)
                        {
                            cUnitPrice = 0;
                            try
                            {
                                E = webBrowser1.Document.GetElementById("cUnitPrice;" + iIndex);
                                if (E != null)
                                {
                                    // The parsed unit price is also stored in the cValue
                                    // attribute. A value that cannot be parsed gives 0, which
                                    // still passes the check below.
                                    cUnitPrice = Convert.ToDecimal(E.GetAttribute("value"));
                                    E.SetAttribute("cValue", cUnitPrice.ToString("N2"));
                                }
                            }
                            catch
                            {
                                cUnitPrice = 0;
                            }
                            if (cUnitPrice >= 0) //Sýfýr olabilmesi için.
                            {
                                // Net unit price is the unit price minus the room's discount, when
                                // that discount is positive. For example, 120 - 20 = 100.
                                cPrice = cUnitPrice;

                                try
                                {
                                    cUnitPrice = Room != null ? Room.cDiscount : 0;
                                }
                                catch
                                {
                                    cUnitPrice = 0;
                                }
                                if (cUnitPrice > 0)
                                    cPrice -= cUnitPrice;
                                // Monthly tariffs charge whole months at the net price plus a
                                // pro-rata share for leftover days. SetiMonthiDays splits the stay
                                // into months and days.
                                if (_Params.eTariffType == eTariffType_t.Monthly)
                                {
                                    cPriceDiscount = cPrice;
                                    var dtEnd = ((_Params.cdtOrder.dtDate.AddDays(_Params.iNights - 1)) - _Params.cdtOrder.dtDate);
                                    int iMonth = 0;
                                    int iDay = 0;
                                    var tbsStart = webBrowser1.Document.GetElementById("tbsdtStart;" + iIndex);
                                    DateTime startDate;
                                    Int16 iNights;
                                    if (tbsStart != null)
                                    {
                                        startDate = Convert.ToDateTime(tbsStart.GetAttribute("value"));
                                        var ddlNights = webBrowser1.Document.GetElementById("ddlNights;" + iIndex);
                                        iNights = Convert.ToInt16(ddlNights.GetAttribute("value"));
                                    }
                                    else
                                    {
                                        startDate = _Params.cdtOrder.dtDate;
                                        iNights = _Params.iNights;
                                    }

                                    // The room's own start date and nights are used when the row
                                    // has a start field, and the order's values are used
                                    // otherwise.
                                    EldeTro.CMisc.SetiMonthiDays(startDate, iNights, ref iMonth, ref iDay);

                                    if (bIsPackage == false)
                                    {
                                        if (_Params.bMnthlyPay_CoordinatePayments == false)
                                        {
                                            EldeTro.CMisc.SetiMonthiDays(startDate, iNights, ref iMonth, ref iDay);
                                            // For example, net 300 with 2 months and 10 days, in a
                                            // 30-day month of the last night, gives 300 * 2 + 10 /
                                            // 30 * 300 = 700.
                                            cUnitPrice = cPriceDiscount * iMonth + Convert.ToDecimal(iDay) / Convert.ToDecimal(EZMisc.CMisc.iDaysOnMonth(startDate.AddDays(iNights - 1))) * cPriceDiscount;
                                        }
                                        else
                                        {
                                            // With coordinated payments, the split also returns
                                            // iPriceKey days. Days after the full months are
                                            // prorated by the month after them, and iPriceKey days
                                            // by the month of the last night.
                                            int iPriceKey = 0;
                                            CMisc.SetiMonthiDays(startDate, startDate.AddDays(iNights), ref iMonth, ref iDay, ref iPriceKey);
                                            cUnitPrice = cPriceDiscount * iMonth;
                                            decimal prorataNext = (Convert.ToDecimal(iDay) / Convert.ToDecimal(EZMisc.CMisc.iDaysOnMonth(startDate.AddMonths(iMonth))) * cPriceDiscount);
                                            decimal prorataFirst = (Convert.ToDecimal(iPriceKey) / Convert.ToDecimal(EZMisc.CMisc.iDaysOnMonth(startDate.AddDays(iNights - 1))) * cPriceDiscount);

                                            // For example, net 300, 1 month, iDay 15 and iPriceKey
                                            // 10 with 30-day months give 300 + 150 + 100 = 550.
                                            cUnitPrice = cUnitPrice + prorataNext + prorataFirst;
                                        }
                                        cPrice = cUnitPrice;
                                    }
                                    else
                                        cPriceDiscount = cPrice;
                                }
                                else if (_Params.eTariffType == eTariffType_t.Daily)
                                {
                                    // Daily tariffs multiply the net price by the room's nights,
                                    // or by the order's nights when the row has no start field.
                                    var tbsStart = webBrowser1.Document.GetElementById("tbsdtStart;" + iIndex);
                                    Int16 iNights;
                                    if (tbsStart != null)
                                    {
                                        var dtStart = Convert.ToDateTime(tbsStart.GetAttribute("value"));
                                        var ddlNights = webBrowser1.Document.GetElementById("ddlNights;" + iIndex);
                                        iNights = Convert.ToInt16(ddlNights.GetAttribute("value"));
                                    }
                                    else
                                    {
                                        var dtStart = _Params.cdtOrder.dtDate;
                                        iNights = _Params.iNights;
                                    }
                                    
                                    // For example, net 100 over 4 nights gives 400. Package rooms
                                    // keep the net price unmultiplied.
                                    if (bIsPackage == false)
                                        cPrice = Convert.ToDecimal(iNights) * cPrice;
                                }
                                else if (_Params.eTariffType == eTariffType_t.PersonPerNight)
                                {
                                    // Per-person-per-night tariffs multiply by adults plus
                                    // children, where values that cannot be parsed count as 0, and
                                    // by nights.
                                    Int16 iAdults = 0;
                                    Int16 iChilds = 0;
                                    E = webBrowser1.Document.GetElementById("ddlAdults;" + iIndex);
                                    try
                                    {
                                        iAdults = Convert.ToInt16(E.GetAttribute("value"));
                                    }
                                    catch { }
                                    E = webBrowser1.Document.GetElementById("ddlChilds;" + iIndex);
                                    try
                                    {
                                        iChilds = Convert.ToInt16(E.GetAttribute("value"));
                                    }
                                    catch { }

                                    var tbsStart = webBrowser1.Document.GetElementById("tbsdtStart;" + iIndex);
                                    Int16 iNights;
                                    if (tbsStart != null)
                                    {
                                        var dtStart = Convert.ToDateTime(tbsStart.GetAttribute("value"));
                                        var ddlNights = webBrowser1.Document.GetElementById("ddlNights;" + iIndex);
                                        iNights = Convert.ToInt16(ddlNights.GetAttribute("value"));
                                    }
                                    else
                                    {
                                        var dtStart = _Params.cdtOrder.dtDate;
                                        iNights = _Params.iNights;
                                    }

                                    // When iActiveDays is set, _iNights_Net replaces the nights
                                    // count. For example, 2 adults, 1 child, price 40 and 3 nights
                                    // give 40 * 3 * 3 = 360.
                                    if (bIsPackage == false)
                                        cPrice = cPrice * Convert.ToDecimal(iAdults + iChilds) * (_Params.iActiveDays > 0 ? _iNights_Net : iNights);
                                }
                                // The result is written only if the row has a price field.
                                E = webBrowser1.Document.GetElementById("cPrice;" + iIndex);
                                if (E != null)
                                    E.SetAttribute("value", cPrice.ToString("N2"));
                            }
                        }
                        else
                        {
                            // Package rooms re-blur the coupon-value field
                            // "tbcCouponValue;index;0", which forwards to the coupon drop-down
                            // change.
                            E = webBrowser1.Document.GetElementById("tbcCouponValue;" + iIndex + ";0");
                            if (E != null)
                                OnBlur(E.Id, "");
                        }
                    }
                    else if (sId == "tbiAddsQty" || sId == "tbcAddsDiscount" || sId == "tbcAddsUnitPrice" || sId == "tbiAddsQty_Child" || sId == "tbcAddsUnitPrice_Child")
                    {
                        // Extra quantity and price edits are recalculated by the extra object
                        // itself. A three-part id is a room's extra, and a two-part id an
                        // order-level extra.
                        CGui_Extra guiExtra = null;
                        if (ids.Length == 3)
                        {
                            iIndex = Convert.ToInt32(ids[1]);
                            int iExInternalKey = Convert.ToInt32(ids[2]);
                            guiExtra = FrmGui.Rooms[iIndex].Extras[iExInternalKey];
                        }
                        else
                        {
                            int iExInternalKey = Convert.ToInt32(ids[1]);
                            guiExtra = FrmGui.Extras[iExInternalKey];
                        }

                        guiExtra.After_Extra_Changed(_mdb, eRefresh_t.NOTHING);
                    }
                    else if (sId == "cPrice" && _Params.frmResMode == EldeTro.FormResMode_t.Quick)
                    {
                        // For Quick-mode price edits, the first sub-item drop-down is searched
                        // from this index upward and the search stops after index 200.
                        iIndex = Convert.ToInt32(ids[1]);
                        i2 = iIndex;
                        Eh = webBrowser1.Document.GetElementById("ddlSubItems;" + i2);
                        // i2 goes up one step per missing element, so the i2 < 201 check below
                        // tells whether any drop-down was found.
                        while (Eh == null && i2 < 201)
                            Eh = webBrowser1.Document.GetElementById("ddlSubItems;" + (i2 = i2 + 1));
                        if (i2 < 201)
                        {
                            var guiRoom = FrmGui.Rooms[i2];
                            cUnitPrice = guiRoom.cUnitPrice;
                            cPrice = guiRoom.cPrice;
                            cPriceDiscount = guiRoom.cDiscount;
                        }
                    }
                    // Rooms with a package re-run the package-line sum through the four-part id
                    // "tbcAdds_PackageLine;index;0;0", which treats the room index as the room and
                    // 0 as the extra.
                    if (sId == "cUnitPrice" || sId == "cDiscount" || sId == "cPrice")
                    {
                        iIndex = Convert.ToInt32(ids[1]);
                        var guiRoom = FrmGui.Rooms[iIndex];
                        if (guiRoom != null)
                        {
                            if (guiRoom.iPackageId > 0)
                            {
                                // That call reaches the tbcAdds_PackageLine case with iRoomId3 set
                                // to the room index and iExtraId3 set to 0.
                                Eh = webBrowser1.Document.GetElementById("tbcAdds_PackageLine;" + iIndex + ";" + 0.ToString() + ";0");
                                if (Eh != null)
                                {
                                    OnBlur(Eh.Id, "");
                                }
                            }
                        }
                    }
                    // Every field in this chain ends with a full total recalculation.
                    CalcSetTotalPrice();
                }
                else if (sId == "tbcResDiscount")
                {
                    // The reservation percentage discount is valid only above 0 and up to 100.
                    // Values over 100 or that cannot be parsed count as 0, and the field is then
                    // cleared.
                    E = webBrowser1.Document.GetElementById("tbcResDiscount");
                    cResDiscount = 0;
                    try
                    {
                        cResDiscount = Convert.ToDecimal(E.GetAttribute("value"));
                        if (cResDiscount > 100)
                            cResDiscount = 0;
                    }
                    catch
                    {
                    }
                    if (cResDiscount <= 0)
                        E.SetAttribute("value", "");
                    // The amount discount is cleared, which mirrors the tbcDiscountPrice case, so
                    // only one of the two discounts is in effect.
                    E = webBrowser1.Document.GetElementById("tbcDiscountPrice");
                    E.SetAttribute("value", "");
                    CalcSetTotalPrice();
                }
                else if (sId == "cDiscount_QuickComplex")
                {
                    // Quick-complex group rows are keyed by sub-item id and occurrence, taken from
                    // the last two id parts.
                    int iSubItemId = Convert.ToInt32(ids[1]);
                    int iOccurency = Convert.ToInt32(ids[2]);
                    decimal cNewPrice;
                    decimal cUnitPrice;
                    decimal cDiscount;
                    short iMaxQty;
                    // The group room is read from FrmGui.GroupRooms by the (sub-item, occurrence)
                    // pair, and a missing key throws into the outer catch.
                    var guiGrpRoom = FrmGui.GroupRooms[new Tuple<int,int>(iSubItemId, iOccurency)];
                    try
                    {
                        cUnitPrice = Convert.ToDecimal(webBrowser1.Document.GetElementById("cUnitPrice_QuickComplex;" + iSubItemId + ";" + iOccurency).GetAttribute("value"));
                    }
                    catch
                    {
                        cUnitPrice = 0;
                    }
                    try
                    {
                        cDiscount = guiGrpRoom.cDiscount;
                    }
                    catch
                    {
                        cDiscount = 0;
                    }
                    E = webBrowser1.Document.GetElementById("ddlSubItemQty_QuickComplex;" + iSubItemId + ";" + iOccurency);
                    // The row's quantity drop-down multiplies the price for the Monthly and Daily
                    // tariffs.
                    iMaxQty = Convert.ToInt16(E.GetAttribute("value"));
                    // Regular tariff: price = unit price - discount, for example 150 - 30 = 120.
                    // bSubItemsChanged is set so the sub-items are treated as modified.
                    if (_Params.eTariffType == eTariffType_t.Reg)
                    {
                        E = webBrowser1.Document.GetElementById("cPrice_QuickComplex;" + iSubItemId + ";" + iOccurency);
                        E.SetAttribute("value", (cUnitPrice - cDiscount).ToString("N2"));
                        _Params.bSubItemsChanged = true;
                    }
                    else if (_Params.eTariffType == eTariffType_t.Monthly)
                    {
                        // Monthly uses whole months plus a pro-rata share of days for the net
                        // price, then multiplies by quantity.
                        decimal cDiff = cUnitPrice - cDiscount;
                        var endDate = ((_Params.cdtOrder.dtDate.AddDays(_Params.iNights - 1)) - _Params.cdtOrder.dtDate);
                        int iMonth = 0;
                        int iDay = 0;
                        var _tbsCheckInTime_QuickComplex = webBrowser1.Document.GetElementById("tbsCheckInTime_QuickComplex;1");
                        // Per-row dates are read only when the first check-in-time field exists.
                        // Otherwise the order's date and nights are used.
                        bool bHasCheckInTime = _tbsCheckInTime_QuickComplex != null;
                        DateTime dtStart;
                        DateTime dtEnd;
                        dtStart = _Params.cdtOrder.dtDate;
                        dtEnd = _Params.cdtOrder.dtDate.AddDays(_Params.iNights - 1);
                        if (bHasCheckInTime)
                        {
                            _tbsCheckInTime_QuickComplex = webBrowser1.Document.GetElementById("tbsdtStart_QuickComplex;" + iSubItemId);
                            dtStart = Convert.ToDateTime(_tbsCheckInTime_QuickComplex.GetAttribute("value"));
                            _tbsCheckInTime_QuickComplex = webBrowser1.Document.GetElementById("tbsdtEnd_QuickComplex;" + iSubItemId);
                            // The end field holds the departure day, so one day is taken off to
                            // get the last night.
                            dtEnd = Convert.ToDateTime(_tbsCheckInTime_QuickComplex.GetAttribute("value")).AddDays(-1);
                        }
                        // For example, a start on day 1 and an end field on day 5 give a last
                        // night on day 4, so 3 + 1 = 4 nights.
                        short iNights = (short)((dtEnd - dtStart).Days + 1);

                        EldeTro.CMisc.SetiMonthiDays(dtStart, iNights, ref iMonth, ref iDay);
                        // The day share uses the length of the month holding the order's last
                        // night.
                        cNewPrice = cDiff * iMonth + Convert.ToDecimal(iDay) / Convert.ToDecimal(EZMisc.CMisc.iDaysOnMonth(_Params.cdtOrder.dtDate.AddDays(_Params.iNights - 1))) * cDiff;

                        E = webBrowser1.Document.GetElementById("cPrice_QuickComplex;" + iSubItemId + ";" + iOccurency);
                        // For example, a net 200 over 1 month and 15 days in a 30-day month is
                        // 300, and with quantity 2 the result is 600.
                        E.SetAttribute("value", (iMaxQty * cNewPrice).ToString("N2"));
                        _Params.bSubItemsChanged = true;
                    }
                    else if (_Params.eTariffType == eTariffType_t.Daily)
                    {
                        // Daily uses the net price times the nights from the same date rules, or
                        // times _iNights_Net when iActiveDays is set, then multiplies by quantity.
                        var _tbsCheckInTime_QuickComplex = webBrowser1.Document.GetElementById("tbsCheckInTime_QuickComplex;1");
                        bool bHasCheckInTime = _tbsCheckInTime_QuickComplex != null;
                        DateTime dtStart;
                        DateTime dtEnd;
                        dtStart = _Params.cdtOrder.dtDate;
                        dtEnd = _Params.cdtOrder.dtDate.AddDays(_Params.iNights - 1);
                        if (bHasCheckInTime)
                        {
                            _tbsCheckInTime_QuickComplex = webBrowser1.Document.GetElementById("tbsdtStart_QuickComplex;" + iSubItemId);
                            dtStart = Convert.ToDateTime(_tbsCheckInTime_QuickComplex.GetAttribute("value"));
                            _tbsCheckInTime_QuickComplex = webBrowser1.Document.GetElementById("tbsdtEnd_QuickComplex;" + iSubItemId);
                            dtEnd = Convert.ToDateTime(_tbsCheckInTime_QuickComplex.GetAttribute("value")).AddDays(-1);
                        }
                        short iNights = (short)((dtEnd - dtStart).Days + 1);
                        // For example, unit 120, discount 20 and 4 nights give 400, and quantity 2
                        // makes 800.
                        cNewPrice = (cUnitPrice - cDiscount) * (_Params.iActiveDays > 0 ? _iNights_Net : iNights);

                        E = webBrowser1.Document.GetElementById("cPrice_QuickComplex;" + iSubItemId + ";" + iOccurency);
                        E.SetAttribute("value", (iMaxQty * cNewPrice).ToString("N2"));
                        _Params.bSubItemsChanged = true;
                    }
                    else if (_Params.eTariffType == eTariffType_t.PersonPerNight)
                    {
                        int iAdults = 0;
                        int iChilds = 0;
                        E = webBrowser1.Document.GetElementById("ddlAdults_QuickComplex;" + iSubItemId + ";" + iOccurency);
                        try
                        {
                            iAdults = Convert.ToInt32(E.GetAttribute("value"));
                        }
                        catch { }
                        E = webBrowser1.Document.GetElementById("ddlChilds_QuickComplex;" + iSubItemId + ";" + iOccurency);
                        try
                        {
                            iChilds = Convert.ToInt32(E.GetAttribute("value"));
                        }
                        catch { }
                        cNewPrice = (cUnitPrice - cDiscount) * (iAdults + iChilds);
                        // Per-person pricing is not multiplied by quantity, but a quantity of 0
                        // sets the price to 0.
                        cNewPrice *= (iMaxQty == 0 ? 0 : 1);
                        var _tbsCheckInTime_QuickComplex = webBrowser1.Document.GetElementById("tbsCheckInTime_QuickComplex;1");
                        bool bHasCheckInTime = _tbsCheckInTime_QuickComplex != null;
                        DateTime dtStart;
                        DateTime dtEnd;
                        dtStart = _Params.cdtOrder.dtDate;
                        dtEnd = _Params.cdtOrder.dtDate.AddDays(_Params.iNights - 1);
                        if (bHasCheckInTime)
                        {
                            _tbsCheckInTime_QuickComplex = webBrowser1.Document.GetElementById("tbsdtStart_QuickComplex;" + iSubItemId);
                            dtStart = Convert.ToDateTime(_tbsCheckInTime_QuickComplex.GetAttribute("value"));
                            _tbsCheckInTime_QuickComplex = webBrowser1.Document.GetElementById("tbsdtEnd_QuickComplex;" + iSubItemId);
                            dtEnd = Convert.ToDateTime(_tbsCheckInTime_QuickComplex.GetAttribute("value")).AddDays(-1);
                        }
                        short iNights = (short)((dtEnd - dtStart).Days + 1);
                        // For example, net 50 for 3 people over 2 nights gives 50 * 3 * 2 = 300.
                        cNewPrice *= (_Params.iActiveDays > 0 ? _iNights_Net : iNights);
                        E = webBrowser1.Document.GetElementById("cPrice_QuickComplex;" + iSubItemId + ";" + iOccurency);
                        E.SetAttribute("value", (cNewPrice).ToString("N2"));
                        _Params.bSubItemsChanged = true;
                    }
                    CalcSetTotalPrice();
                }
                else if (sId == "cPrice_QuickComplex")
                {
                    // A typed group-row price becomes the group room's discount. This happens only
                    // for the regular tariff.
                    int iSubItemId = Convert.ToInt32(ids[1]);
                    int iOccurency = Convert.ToInt32(ids[2]);
                    decimal cUnitPrice;
                    decimal cQuickPrice;
                    var guiGrpRoom = FrmGui.GroupRooms[new Tuple<int, int>(iSubItemId, iOccurency)];
                    try
                    {
                        cUnitPrice = Convert.ToDecimal(webBrowser1.Document.GetElementById("cUnitPrice_QuickComplex;" + iSubItemId + ";" + iOccurency).GetAttribute("value"));
                    }
                    catch
                    {
                        cUnitPrice = 0;
                    }
                    try
                    {
                        cQuickPrice = Convert.ToDecimal(webBrowser1.Document.GetElementById("cPrice_QuickComplex;" + iSubItemId + ";" + iOccurency).GetAttribute("value"));
                    }
                    catch
                    {
                        cQuickPrice = 0;
                    }
                    E = webBrowser1.Document.GetElementById("cDiscount_QuickComplex;" + iSubItemId + ";" + iOccurency);
                    if (_Params.eTariffType == eTariffType_t.Reg)
                    {
                        // For example, unit 150 and a typed price of 120 store a discount of 30.
                        guiGrpRoom.cDiscount = (cUnitPrice - cQuickPrice);
                    }
                    // For the other tariffs the typed price is kept as it stands, and only the
                    // change flag and totals are updated.
                    _Params.bSubItemsChanged = true;
                    CalcSetTotalPrice();
                }
                else if ((sId == "tbiAddsQty_PackageLine" || sId == "tbiAddsQtyUnit_PackageLine" || sId == "tbcUnitPriceAdds_PackageLine"))
                {
                    // Package-line edits are recalculated on the line and then rolled up into its
                    // package header. Any failure here is swallowed.
                    int iIndex2 = 0;
                    try
                    {
                        int iExInternalKey;
                        int iExtraId;
                        CGui_PackageLine guiExtraLine;
                        // A three-part id is an order-level extra's line. A four-part id is a
                        // room's extra's line, with the room index first.
                        if (ids.Length == 3)
                        {
                            iExInternalKey = Convert.ToInt32(ids[1]);
                            iExtraId = Convert.ToInt32(ids[2]);
                            guiExtraLine = FrmGui.Extras[iExInternalKey].PackageLines[iExtraId];
                        }
                        else
                        {
                            iIndex2 = Convert.ToInt32(ids[1]);
                            iExInternalKey = Convert.ToInt32(ids[2]);
                            iExtraId = Convert.ToInt32(ids[3]);
                            guiExtraLine = FrmGui.Rooms[iIndex2].Extras[iExInternalKey].PackageLines[iExtraId];
                        }
                        // The line must be recalculated before UpdPackaheHeader, so the header
                        // sums the new line values.
                        guiExtraLine.After_Extra_Changed(_mdb, eRefresh_t.NOTHING);
                        guiExtraLine.UpdPackaheHeader(_mdb);
                    }
                    catch { }
                }
                else if ((sId == "cUnitPrice_QuickComplex"))
                {
                    // A unit-price change reuses the discount handler with the same sub-item and
                    // occurrence, which recomputes the row price.
                    int iIndex2 = Convert.ToInt32(ids[1]);
                    int iExtraId = Convert.ToInt32(ids[2]);
                    OnBlur("cDiscount_QuickComplex;" + iIndex2 + ";" + iExtraId, "");
                }
            }
            catch (Exception exc)
            {
                // Only the first id segment appears in the log text, because sId was shortened at
                // the start.
                CLogger.LogErr("frmOrder.OnBlur " + sId + " ", exc);
            }
        }

    }
}
