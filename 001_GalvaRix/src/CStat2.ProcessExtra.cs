/*
 * Builds one CStatLine for the statistics report from a single reservation line L. L can be a
 * room, an extra attached to a room, or a reservation-level extra. Both paths share the first
 * steps: copy identifiers, choose the currency and an exchange rate. The room path and the extras
 * path then work out how many nights fall in the report window, derive a VAT rate, and split the
 * money into coupon and non-coupon parts, agent commission and discount. Class state is read
 * throughout (_Items, _aExchangeRates, lstCouponTypes, _bRptsWithNoVat, _DBInterface), and two
 * instance caches, agent percentages and per-client no-VAT flags, are filled here and reused by
 * later calls. Room and room-extra amounts are prorated as amount ÷ total nights × nights in
 * range, so the night counts must be set before those amounts.
 */
using System;
using System.Collections.Generic;
using System.Data;
using EldeTro;
using RalteRia.Data.Types;
using CCouponType = EldeTro.CCouponType;

namespace GalvaRix
{
    public partial class CStat2
    {
        /// <summary>
        /// eLineSource picks the path: Room uses the room branch, RoomExtra and ResExtra use the
        /// extras branch. _dtStart and _dtEnd bound the report window, and outside the Mesof report
        /// types the last counted day is _dtEnd minus one. cProfitCenterPercent scales only extra
        /// quantities and prices. bRptPropOwner turns on the property-owner figures and skips the
        /// automatic exchange-rate fallback.
        /// </summary>
        private CStatLine Process_Extra(EldeTro.eCStat3_LineSource_t eLineSource,
                                CItem a_Item, Int16 _iItemId, DateTime _dtStart, DateTime _dtEnd, CStat2_AddsLine_AsIs L, Boolean bByPackage, Boolean bRptPropOwner,
                                Int16 iDeptId/*=stat2*/, Decimal cProfitCenterPercent, CExtra _Extra, EldeTro.cStat2_ReportType_e eReportType)
        {
            // Rooms test bit 0 of this value before adding a commission. Reservation extras add
            // their commission for any positive value.
            Int16 i_iChainStatus = (Int16)a_Item.iChainStatus;
            string sCacheNoVat_Key = "";
            // A missing extra is replaced by a placeholder with department 0, so the later reads
            // of _Extra always have an object.
            if (_Extra == null)
            {
                _Extra = new CExtra(_DBInterface);
                _Extra.iDeptId = 0;
                _Extra.iSubDeptId = 0;
                _Extra.sDesc = "Not Exists";
            }
            // Any field not set below keeps its CStatLine default, including the night counts that
            // the room-extra proration divides by.
            CStatLine aLine = new CStatLine();
            aLine.iItemId = L.iItemId;
            aLine.iStatus = L.iStatus;
            aLine.iOrderId = L.iOrderId;

            aLine.iLineSource = (Int16)eLineSource;
            aLine.iStatus = L.iStatus;
            aLine.iResMode = L.iResMode;
            aLine.iReservationLineId = L.iReservationLineId;

            // Only rooms and room extras carry a sub-item and room number.
            if (eLineSource == EldeTro.eCStat3_LineSource_t.Room || eLineSource == EldeTro.eCStat3_LineSource_t.RoomExtra)
            {
                aLine.iSubItemId = L.iSubItemId;
                aLine.iRoomId = L.iRoomId;
            }
            // A reservation extra counts as one night of one night, so its amounts stand for the
            // whole charge.
            if (eLineSource == EldeTro.eCStat3_LineSource_t.ResExtra)
            {
                aLine.iNightsInRange = 1;
                aLine.iTotalNights = 1;
            }

            if (eLineSource == EldeTro.eCStat3_LineSource_t.Room)
            {
                aLine.iCurrency = L.iOCurrency;
                // Heb and Esh get fixed text; every other language goes through Translate.
                aLine.sDeptDesc = (_eLang == EldeTro.eLang_t.Heb) ? ("חדר") : ((_eLang == EldeTro.eLang_t.Esh) ? ("Room") : (_DBInterface.Translate("Room", _eLang)));
                aLine.iAdults = L.iQty_Adult;
                aLine.iChilds = L.iQty_Child;
                aLine.iInfants = L.iInfants;
            }
            else
            {
                // Extras are priced in L.iACurrency, while rooms use L.iOCurrency.
                aLine.iCurrency = L.iACurrency;
            }

            aLine.bCoupon = L.bCoupon;

            // An exception from reading this value is ignored and the field keeps its default.
            try
            {
                aLine.iRoomStatus = L.iRoomStatus;
            }
            catch { }

            // Reservation extras take the O board base directly. The other sources prefer the R
            // board base and fall back to O only when R is 0.
            if (eLineSource == EldeTro.eCStat3_LineSource_t.ResExtra)
            {
                try
                {
                    aLine.iBoardBase = L.iO_BoardBase;
                }
                catch { }
            }
            else
            {
                try
                {
                    Int16 iTempBase = 0;
                    iTempBase = L.iR_BoardBase;
                    if (iTempBase == 0) { aLine.iBoardBase = L.iO_BoardBase; }
                    else { aLine.iBoardBase = iTempBase; }
                }
                catch { }
            }

            aLine.iAdvertiserId = L.iAdvertiserId;
            aLine.iSaleId = L.iSaleId;
            aLine.iSelfCustFld_0 = L.iSelfCustFld_0;
            aLine.iSelfCustFld_1 = L.iSelfCustFld_1;
            aLine.iSelfCustFld_2 = L.iSelfCustFld_2;
            aLine.iSalesSegment = L.iSalesSegment;
            aLine.iPriceLevel = L.iPriceLevel;
            aLine.iCompanyId = L.iCompanyId;
            Int16 i_iPackageId = L.iPackageId;
            aLine.iDeptId = iDeptId;
            aLine.dtCreated = L.dtCreated;
            aLine.dtUpdate = L.dtUpdate;
            aLine.bPaid = L.bPaid;

            Decimal dcExtraExchangeRate = 1;
            // When the line is already in the item's country currency the rate is 1. Otherwise a
            // stored rate of 0 or 1 counts as unset and the code tries other sources in turn.
            if (aLine.iCurrency != a_Item.iCountryCurrency)
            {
                dcExtraExchangeRate = L.cExchangeRate;
                // The property-owner report does not try the automatic stat rate and goes straight
                // to the table fallback.
                if (!bRptPropOwner)
                {
                    if (dcExtraExchangeRate == 0 || dcExtraExchangeRate == 1)
                    {
                        try
                        {
                            dcExtraExchangeRate = L.cExchangeRate_StatAuto;
                        }
                        catch { }
                    }
                }
                if (dcExtraExchangeRate == 0 || dcExtraExchangeRate == 1)
                {
                    // The last fallback reads _aExchangeRates by currency code: 1 uses the ILS
                    // slot, 2 uses the USD slot, and any other code keeps a rate of 1.
                    switch (aLine.iCurrency)
                    {
                        case 1:
                            dcExtraExchangeRate = _aExchangeRates[(Int16)RalteRia.Data.Types.eCurrency_t.ILS];
                            break;
                        case 2:
                            dcExtraExchangeRate = _aExchangeRates[(Int16)RalteRia.Data.Types.eCurrency_t.USD];
                            break;
                        default:
                            dcExtraExchangeRate = 1;
                            break;
                    }
                }
            }
            else
            {
                dcExtraExchangeRate = 1;
            }
            aLine.cExchangeRate = dcExtraExchangeRate;

            // The parent item keys both the agent list load and the client no-VAT cache.
            Int16 i_iParentItemId = a_Item.iParentItemId;

            aLine.iPayClientId = L.iPayClientId;
            aLine.iClientId = L.iClientId;
            if (eLineSource == EldeTro.eCStat3_LineSource_t.Room)
            {
                try
                {
                    aLine.iRoomClientId = L.R_iClientId;
                }
                catch { }

                // dcODiscount is a percentage off the price. dcRDiscount is used as the coupon
                // amount in the room figures below.
                Decimal dcDiscount = L.dcODiscount;
                Decimal cCouponAmount = L.dcRDiscount;
                // The coupon and coupon-item ids come from the first Coupon-type row for this
                // reservation line. If there are no rows, or the query or conversion fails, both
                // ids keep their defaults.
                if (aLine.bCoupon)
                {
                    try
                    {
                        System.Data.DataSet ds = _DBInterface.dsResLinesLines(aLine.iItemId, aLine.iReservationLineId, (short)EldeTro.eResLinesLines_LineType_t.Coupon);

                        if (ds.Tables[0].Rows.Count > 0)
                        {
                            aLine.iCouponId = Convert.ToInt16(ds.Tables[0].Rows[0]["iValue"]);
                            aLine.iCouponItemId = Convert.ToInt16(ds.Tables[0].Rows[0]["iCouponItemId"]);
                        }
                    }
                    catch { }
                }

                // dtStart and dtEnd are not declared in this method, so these assignments write
                // class members rather than locals.
                dtStart = L.R_dtStart;
                dtEnd = L.R_dtEnd;

                aLine.dtStart_AsIs = dtStart;
                aLine.dtEnd_AsIs = dtEnd;

                // A stay that ends before it starts is treated as one night on its start day.
                if (dtEnd < dtStart)
                {
                    aLine.iNightsInRange = 1;
                    aLine.dtStart = dtStart;
                    aLine.dtEnd = dtStart;
                }
                else
                {
                    // The two Mesof report types count the whole stay. Other types clip the stay
                    // to the window, counting both ends. For example, a stay from day 3 to day 8
                    // with a window from day 5 to day 7 gives 3 nights in range.
                    if (eReportType == EldeTro.cStat2_ReportType_e.eMesofRange_Sale_Consumption || eReportType == EldeTro.cStat2_ReportType_e.eMesofRange_Consumption)
                    {
                        aLine.dtStart = dtStart;
                        aLine.dtEnd = dtEnd;
                        aLine.iNightsInRange = Convert.ToInt16((dtEnd - dtStart).Days + 1);
                    }
                    else
                    {
                        DateTime dtStart2;
                        if (dtStart < _dtStart) { dtStart2 = _dtStart; } else { dtStart2 = dtStart; }
                        DateTime dtEnd2;
                        if (dtEnd > _dtEnd.AddDays(-1)) { dtEnd2 = _dtEnd.AddDays(-1); } else { dtEnd2 = dtEnd; }

                        aLine.iNightsInRange = Convert.ToInt16((dtEnd2 - dtStart2).Days + 1);
                        aLine.dtStart = dtStart2;
                        aLine.dtEnd =  dtEnd2;
                    }
                }

                // A stay that lies wholly outside the window gives zero or fewer days after
                // clipping, and is counted as 1 night.
                if (aLine.iNightsInRange <= 0) 
                { 
                    aLine.iNightsInRange = 1;
                }

                // Total nights count the full stay including both ends, so day 3 to day 8 gives 6.
                // A result of 0, which means the end is one day before the start, becomes 1.
                var span = dtEnd - dtStart;
                aLine.iTotalNights = Convert.ToInt16(span.Days + 1);

                if (aLine.iTotalNights == 0) { aLine.iTotalNights = 1; }

                // Beds are people times nights in range. For example, 2 adults and 1 child over 3
                // nights give 9.
                aLine.iQty = aLine.iNightsInRange;
                aLine.iQtyBeds = (L.iQty_Adult + L.iQty_Child) * aLine.iNightsInRange;
                Decimal cVat; Decimal cPrice; Decimal cPriceIlsWithVat;
                // When bOTH is set, all three price values are zero, so every room amount below
                // becomes 0 unless a coupon value is looked up.
                if (L.bOTH == false)
                {
                    cVat = L.dcOVat;
                    cPrice = L.dcOPrice;
                    cPriceIlsWithVat = L.dcRPrice;
                }
                else
                {
                    cPriceIlsWithVat = cPrice = cVat = 0;
                }
                Decimal cMidaliaCommission = 0;
                Int16 iMidaliaId = 0;

                // iMidaliaId is 0 here, so this test is never true and the commission added to rooms
                // is always 0.
                if ((i_iChainStatus & 0x1) > 0 && iMidaliaId > 0)
                {
                    cMidaliaCommission = L.cMidaliaCommission;
                }
                else
                {
                    cMidaliaCommission = 0;
                }

                // dcOVat is an amount here and is turned into a percentage. A zero price, or a
                // price equal to its VAT, would divide by zero in the else branch, so the rate
                // becomes 0. For a net price of 100 with VAT 17 the rate is 17. For a gross price
                // of 117 with VAT 17 it is 100·17/100, which is also 17.
                if (cPrice == 0 || (cPrice - cVat) == 0)
                {
                    cVat = 0;
                }
                else
                {
                    if (L.bPriceWithNoVat)
                    {
                        //add vat
                        cVat = (100 * cVat) / cPrice;
                    }
                    else
                    {
                        //extract vat
                        cVat = (100 * cVat) / (cPrice - cVat);
                    }
                }

                Decimal _Vat = cVat;

                // A non-OTH coupon line whose derived rate is 0 uses the item's default VAT rate
                // instead.
                if (L.bOTH == false && _Vat == 0 && L.bCoupon == true)
                {
                    _Vat = _Items[L.iItemId].cVat;
                }

                cPriceIlsWithVat += cMidaliaCommission;

                // The price before the discount is kept for the no-VAT coupon branch further down.
                Decimal cTempPriceIlsWithVat2 = cPriceIlsWithVat;

                // The percentage discount is applied. For example, 400 with a 10% discount gives
                // 360.
                cPriceIlsWithVat = cPriceIlsWithVat - (cPriceIlsWithVat * dcDiscount / 100);


                // When reports include VAT, a net price has VAT added: 360 at 17% gives 421.2. A
                // gross price is used as it is. A coupon line with no coupon amount puts nothing
                // here, because its value goes into the coupon-only figure.
                if (_bRptsWithNoVat == false)
                {
                    //מייזע (no Coupons or zero coupon-amount)
                    if (aLine.bCoupon && cCouponAmount == 0)
                        aLine.cLina_NoCoupons = 0;
                    else
                    {
                        if (L.bPriceWithNoVat == true) ///        ==== WITH VAT ========
                        {
                            aLine.cLina_NoCoupons = ((cPriceIlsWithVat) + ((cPriceIlsWithVat) * _Vat / 100));
                        }
                        else if (L.bPriceWithNoVat == false)    //        ==== WITHOUT VAT ========
                            aLine.cLina_NoCoupons = (cPriceIlsWithVat);
                    }
                    // The amount is converted by the rate, then prorated across nights. With a
                    // rate of 1, 421.2 over 6 total nights with 3 in range gives 210.6.
                    aLine.cLina_NoCoupons = aLine.cLina_NoCoupons * dcExtraExchangeRate;
                    aLine.cLina_NoCoupons = aLine.cLina_NoCoupons / aLine.iTotalNights * aLine.iNightsInRange;
                }
                else
                {
                    // For reports without VAT, a gross price is divided by 1 plus the rate, so 351
                    // at 17% gives 300. A net price is used as it is.
                    if (aLine.bCoupon && cCouponAmount == 0)
                        aLine.cLina_NoCoupons = 0;
                    else
                    {
                        if (L.bPriceWithNoVat == false) ///        ==== WITH VAT ========
                        {
                            aLine.cLina_NoCoupons = (cPriceIlsWithVat) / (1 + (_Vat / 100));
                        }
                        else if (L.bPriceWithNoVat == true)    //        ==== WITHOUT VAT ========
                            aLine.cLina_NoCoupons = cPriceIlsWithVat;
                    }
                    aLine.cLina_NoCoupons = aLine.cLina_NoCoupons * dcExtraExchangeRate;
                    aLine.cLina_NoCoupons = aLine.cLina_NoCoupons / aLine.iTotalNights * aLine.iNightsInRange;
                }

                //מייזע (coupons only!)
                if (_bRptsWithNoVat == false)
                {
                    // Non-coupon lines have no coupon-only amount. A coupon line with an amount
                    // uses that amount and adds VAT when the price is net. A coupon line without
                    // an amount falls back to the line price.
                    if (aLine.bCoupon == false)
                        aLine.cLina_CouponsOnly = 0;
                    else if (aLine.bCoupon == true && cCouponAmount > 0)
                    {
                        // As in the no-VAT branch, the coupon amount (with the commission) stays
                        // set: the foreign-currency total below is not zeroed, and the discount
                        // adds the amount.
                        cCouponAmount += cMidaliaCommission;
                        if (L.bPriceWithNoVat == true) ///        ==== WITH VAT ========
                        {
                            aLine.cLina_CouponsOnly = cCouponAmount + (cCouponAmount * _Vat / 100);
                        }
                        else //        ==== WITHOUT VAT ========
                            aLine.cLina_CouponsOnly = cCouponAmount;
                    }
                    else if (aLine.bCoupon == true && cCouponAmount == 0)
                    {
                        // When both the price and the coupon amount are 0, the coupon's face value
                        // is read from its coupon type. If no row is found, the value stays 0.
                        if (cPriceIlsWithVat == 0 && aLine.iCouponId > 0)
                        {
                            Decimal cCoupValue_ToSave;
                            cCoupValue_ToSave = 0;
                            DataSet dsCouponType = _DBInterface.dsCouponTypes(aLine.iCouponItemId, aLine.iCouponId);
                            try
                            {
                                cCoupValue_ToSave = Convert.ToDecimal(dsCouponType.Tables[0].Rows[0]["cCouponValue"]);
                            }
                            catch { }

                            // Because this replaces cPriceIlsWithVat, the later foreign-currency
                            // figure and the discount use the coupon value too.
                            cPriceIlsWithVat = cCoupValue_ToSave;
                        }

                        if (L.bPriceWithNoVat == true) ///        ==== WITH VAT ========
                        {
                            aLine.cLina_CouponsOnly = cPriceIlsWithVat + (cPriceIlsWithVat * _Vat / 100);
                        }
                        else //        ==== WITHOUT VAT ========
                            aLine.cLina_CouponsOnly = cPriceIlsWithVat;
                    }
                    aLine.cLina_CouponsOnly = aLine.cLina_CouponsOnly * dcExtraExchangeRate;
                    aLine.cLina_CouponsOnly = aLine.cLina_CouponsOnly / aLine.iTotalNights * aLine.iNightsInRange;
                }
                else
                {
                    //NoVat
                    if (aLine.bCoupon == false)
                        aLine.cLina_CouponsOnly = 0;
                    else if (aLine.bCoupon == true && cCouponAmount > 0)
                    {
                        // In the no-VAT branch, the discount percentage is taken off the coupon
                        // amount itself before any VAT is removed.
                        cCouponAmount += cMidaliaCommission;
                        if (L.bPriceWithNoVat == false) ///        ==== WITH VAT ========
                        {
                            aLine.cLina_CouponsOnly = (cCouponAmount - cCouponAmount * dcDiscount / 100) / (1 + (_Vat / 100));
                        }
                        else //        ==== WITHOUT VAT ========
                            aLine.cLina_CouponsOnly = cCouponAmount - cCouponAmount * dcDiscount / 100;
                    }
                    else if (aLine.bCoupon == true && cCouponAmount == 0)
                    {
                        // With no coupon amount, this branch works from the price as it was before
                        // the discount, which was saved earlier.
                        if (L.bPriceWithNoVat == false) //        ==== WITHOUT VAT ========
                        {
                            aLine.cLina_CouponsOnly = cTempPriceIlsWithVat2 / (1 + (_Vat / 100));
                        }
                        else //        ==== WITH VAT ======
                            aLine.cLina_CouponsOnly = cTempPriceIlsWithVat2 * dcDiscount / 100;
                    }
                    // Converted and prorated the same way as the non-coupon figure.
                    aLine.cLina_CouponsOnly = aLine.cLina_CouponsOnly * dcExtraExchangeRate;
                    aLine.cLina_CouponsOnly = aLine.cLina_CouponsOnly / aLine.iTotalNights * aLine.iNightsInRange;
                }


                //(מייזע (no Coupons or zero coupon-amount
                if (_bRptsWithNoVat == false)
                {
                    // The foreign-currency figure repeats the non-coupon calculation without the
                    // proration across nights.
                    if (aLine.bCoupon && cCouponAmount == 0)
                    {
                        aLine.cLina_NoCoupons_ForiegnCurrency = 0;
                    }
                    else
                    {
                        if (L.bPriceWithNoVat == true) ///        ==== WITH VAT ========
                        {
                            aLine.cLina_NoCoupons_ForiegnCurrency = ((cPriceIlsWithVat) + ((cPriceIlsWithVat) * _Vat / 100));
                        }
                        else if (L.bPriceWithNoVat == false)    //        ==== WITHOUT VAT ========
                            aLine.cLina_NoCoupons_ForiegnCurrency = (cPriceIlsWithVat);
                    }
                }
                else
                {
                    if (aLine.bCoupon && cCouponAmount == 0)
                    {
                        aLine.cLina_NoCoupons_ForiegnCurrency = 0;
                    }
                    else
                    {
                        if (L.bPriceWithNoVat == false) ///        ==== WITH VAT ========
                        {
                            aLine.cLina_NoCoupons_ForiegnCurrency = (cPriceIlsWithVat) / (1 + (_Vat / 100));
                        }
                        else if (L.bPriceWithNoVat == true)    //        ==== WITHOUT VAT ========
                            aLine.cLina_NoCoupons_ForiegnCurrency = cPriceIlsWithVat;
                    }
                    // Only the no-VAT branch multiplies this figure by the exchange rate.
                    aLine.cLina_NoCoupons_ForiegnCurrency = aLine.cLina_NoCoupons_ForiegnCurrency * dcExtraExchangeRate;
                }

                // Fixed property-owner and agent amounts are copied only for the property-owner
                // report.
                if (bRptPropOwner)
                {
                    aLine.cPropertyOwnerFixed = L.cPropertyOwnerFixed;
                    aLine.cAgentFixed = L.cAgentFixed;
                }
                aLine.iAgentId = L.iAgentId;
                Decimal cAgent = 0;
                if (aLine.iAgentId > 0)
                {
                    // The agent percentages are loaded once per instance, from the parent item of
                    // the first line that has an agent, and every later line reuses them. Only
                    // Percent agents, and Paying agents with a positive percentage, are kept. A
                    // repeated agent id in the rows would make Dictionary.Add throw.
                    if (_lstAgentsPercent == null)
                    {
                        _lstAgentsPercent = new Dictionary<short, Decimal>();
                        DataSet ds = _DBInterface.dsAgents(i_iParentItemId);
                        for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                        {
                            EldeTro.eAgentType_t eType = (EldeTro.eAgentType_t)(Convert.ToInt32(ds.Tables[0].Rows[i]["iAgentType"]));
                            Int16 iAgentId = Convert.ToInt16(ds.Tables[0].Rows[i]["iAgentId"]);
                            Decimal cPercent = Convert.ToDecimal(ds.Tables[0].Rows[i]["cAgent"]);
                            if (eType == EldeTro.eAgentType_t.Percent || (eType == EldeTro.eAgentType_t.Paying && cPercent > 0)) { _lstAgentsPercent.Add(iAgentId, cPercent); }
                        }
                    }
                    // An agent missing from the cache earns no commission.
                    if (_lstAgentsPercent.ContainsKey(Convert.ToInt16(aLine.iAgentId)))
                    {
                        cAgent = _lstAgentsPercent[Convert.ToInt16(aLine.iAgentId)];
                    }
                    else { cAgent = 0; }
                }
                else { cAgent = 0; }
                // Commission is the agent percentage of both room figures together. For example,
                // 210.6 plus 0 at 10% gives 21.06. Both commission fields get the same value.
                if (cAgent > 0)
                {
                    aLine.cAgent = (aLine.cLina_NoCoupons +
                                    aLine.cLina_CouponsOnly)
                                   * cAgent / Convert.ToDecimal(100);
                    aLine.cAgent_NoVat = (aLine.cLina_NoCoupons +
                                          aLine.cLina_CouponsOnly)
                                         * cAgent / Convert.ToDecimal(100);
                }

                //Discounts

                try
                {
                    if (dcDiscount > 0)
                    {
                        // The amount taken off is rebuilt from the discounted price. 360 after a
                        // 10% discount gives 360/90·10 = 40. A 100% discount divides by zero, and
                        // the catch then sets the whole discount to 0.
                        aLine.cDiscount = ((cPriceIlsWithVat) / (100 - dcDiscount)) * dcDiscount;
                    }
                    // The coupon amount adds to the discount. These are the unconverted,
                    // unprorated amounts.
                    aLine.cDiscount += cCouponAmount;
                }
                catch { aLine.cDiscount = 0; }

            }
            else
            {
                // Extras are dated by their value date. The room-extra and reservation-extra
                // blocks below clamp it to the window.
                aLine.dtStart = L.dtValue;

                // Quantities are scaled by the profit-center share. For example, 4 units at 50%
                // give 2.
                aLine.iQty = aLine.iQtyBeds = Convert.ToDouble(L.iQty) * Convert.ToDouble(cProfitCenterPercent / Convert.ToDecimal(100));
                aLine.iQty_Childs = Convert.ToDouble(L.iQty_Child) * Convert.ToDouble(cProfitCenterPercent / Convert.ToDecimal(100));
                // Only room extras carry a coupon amount. For reservation extras it stays 0.
                Decimal dcDiscount = L.dcODiscount;
                Decimal cCouponAmount = 0;
                if (eLineSource == EldeTro.eCStat3_LineSource_t.RoomExtra)
                {
                    cCouponAmount = L.dcRDiscount;
                }
                Decimal cVat = L.dcOVat;
                Decimal cPrice = L.dcOPrice;
                // The starting price is the add amount from the line.
                Decimal cPriceIlsWithVat = L.cAdds;

                if (aLine.bCoupon)
                {
                    try
                    {
                        // Package lines keep their own price. For other coupon lines the coupon
                        // type is found by the key "couponItem~coupon". A paying type with
                        // bMultiplyQty set and bMyCoupons unset prices the extra as quantity times
                        // coupon value. If the lookup fails, the price stays the add amount.
                        if (!L.bIsPackageLine)
                        {
                            aLine.iCouponId = L.iCouponId;
                            aLine.iCouponItemId = L.iCouponItemId;
                            CCouponType oTmp = lstCouponTypes[string.Format("{0}~{1}", aLine.iCouponItemId, aLine.iCouponId)];

                            if (oTmp.bMultiplyQty == true && oTmp.bMyCoupons == false &&
                                oTmp.eCouponType == eCouponType_t.Paying)
                            {
                                cPriceIlsWithVat = Convert.ToDecimal(L.iQty) * oTmp.cCouponValue;
                            }
                        }
                    }
                    catch { }
                }
                // From this point the price is the add amount, or the coupon price above, times the
                // profit-center share. For example, 200 at 50% gives 100.
                cPriceIlsWithVat = cPriceIlsWithVat * Convert.ToDecimal(cProfitCenterPercent / Convert.ToDecimal(100));
                // These fields identify the add line and are copied unchanged.
                aLine.iExtraId = L.iExtraId;
                aLine.iAddsLineId = L.iAddsLineId;
                aLine.sAddsRemark = L.sAddRemark;
                // The description comes from the extra. A department of 0 is reported as 98.
                if (_Extra != null)
                {
                    aLine.sDeptDesc = _Extra.sDesc;
                    if (aLine.iDeptId == 0)
                    {
                        aLine.iDeptId = 98;
                    }
                }

                if (eLineSource == EldeTro.eCStat3_LineSource_t.RoomExtra)
                {
                    aLine.dtStart = L.dtValue;
                    // A value date before the window moves to _dtStart. One after the last counted
                    // day moves to _dtEnd. The line then spans that single day until a per-night
                    // debit type below resets it.
                    if (aLine.dtStart < _dtStart) { aLine.dtStart = _dtStart; }
                    else if (aLine.dtStart > _dtEnd.AddDays(-1)) { aLine.dtStart = _dtEnd; }
                    aLine.dtEnd = aLine.dtStart;
                    // The debit type is read from _Extra before the null check below, which relies
                    // on the placeholder created at the top.
                    aLine.eExtraDebitType = _Extra.eDebitType;
                    if (_Extra != null)
                    {
                        var span = new TimeSpan();
                        // Only per-night debit types get night counts here. eHourNightBed spans
                        // iQty days from its value date. The other per-night types use the room's
                        // stay dates. Any other debit type keeps CStatLine's default night
                        // counts of 1, so the divisions by night count below depend on those defaults.
                        switch (_Extra.eDebitType)
                        {
                            case eDebitType_t.eNight:
                            case eDebitType_t.eNightTuristBed:
                            case eDebitType_t.eHourNightBed:
                                if (_Extra.eDebitType == eDebitType_t.eHourNightBed)
                                {
                                    // For eHourNightBed the span runs iQty days from the value
                                    // date. For example, value day 10 with iQty 4 ends on day 14,
                                    // which gives 5 total nights.
                                    dtStart = L.dtValue;
                                    dtEnd = dtStart.AddDays(L.iQty); 
                                }
                                else
                                {
                                    dtStart = L.R_dtStart;
                                    dtEnd = L.R_dtEnd;
                                }
                                // The night-counting rules match the room branch: an inverted span
                                // counts as one night, Mesof reports take the whole span, and
                                // other reports clip to the window.
                                if (dtEnd < dtStart)
                                {
                                    aLine.iNightsInRange = 1;
                                    aLine.dtStart = dtStart;
                                    aLine.dtEnd = dtStart;
                                }
                                else
                                {
                                    if (eReportType == EldeTro.cStat2_ReportType_e.eMesofRange_Sale_Consumption || eReportType == EldeTro.cStat2_ReportType_e.eMesofRange_Consumption)
                                    {
                                        aLine.dtStart = dtStart;
                                        aLine.dtEnd = dtEnd;
                                        aLine.iNightsInRange = Convert.ToInt16((dtEnd - dtStart).Days + 1);
                                    }
                                    else
                                    {
                                        DateTime dtStart2;
                                        if (dtStart < _dtStart) { dtStart2 = _dtStart; } else { dtStart2 = dtStart; }
                                        DateTime dtEnd2;
                                        if (dtEnd > _dtEnd.AddDays(-1)) { dtEnd2 = _dtEnd.AddDays(-1); } else { dtEnd2 = dtEnd; }
                                        aLine.iNightsInRange = Convert.ToInt16((dtEnd2 - dtStart2).Days + 1);
                                        // When clipping leaves no days, the count becomes 1 and
                                        // the dates stay at the clamped value date.
                                        if (aLine.iNightsInRange <= 0) { aLine.iNightsInRange = 1; }
                                        else
                                        {
                                            aLine.dtStart = dtStart2;
                                            aLine.dtEnd = dtEnd2;
                                        }
                                    }
                                }
                                //
                                if (aLine.iNightsInRange <= 0)
                                {
                                    aLine.iNightsInRange = 1;
                                }
                                //
                                span = dtEnd - dtStart;
                                // Total nights count both ends. A result of 0 becomes 1 so the
                                // proration below never divides by zero in that case.
                                aLine.iTotalNights = Convert.ToInt16(span.Days + 1);
                                if (aLine.iTotalNights == 0) { aLine.iTotalNights = 1; }
                                break;
                        }
                    }
                    // Quantities are prorated. A scaled quantity of 4 over 5 total nights with 3
                    // in range gives 2.4.
                    aLine.iQty = Convert.ToDouble(Convert.ToDouble(aLine.iQty) / Convert.ToDouble(aLine.iTotalNights)) * Convert.ToDouble(aLine.iNightsInRange);
                    aLine.iQtyBeds = Convert.ToDouble(Convert.ToDouble(aLine.iQtyBeds) / Convert.ToDouble(aLine.iTotalNights)) * Convert.ToDouble(aLine.iNightsInRange);
                }

                // This derives the VAT percentage from the amount in the same way as the room
                // branch, including the guard against a zero or VAT-only price.
                if (cPrice == 0 || (cPrice - cVat) == 0)
                {
                    cVat = 0;
                }
                else
                {
                    if (L.bPriceWithNoVat == true)
                    {                            //add vat
                        cVat = (100 * cVat) / cPrice;
                    }
                    else
                    {                                                        //extract vat
                        cVat = (100 * cVat) / (cPrice - cVat);
                    }
                }

                // When the derived rate is 0, the item's default VAT rate is used.
                if (cVat == 0)
                    cVat = _Items[L.iItemId].cVat;

                if (eLineSource == EldeTro.eCStat3_LineSource_t.ResExtra)
                {
                    Int16 iCallCenter = L.iCallCenter;
                    // The commission is scaled by the profit-center share before it is added to
                    // the price. The discount percentage is then taken off the total, commission
                    // included.
                    Decimal cMidaliaCommission = Convert.ToDecimal(L.cMidaliaCommission) * Convert.ToDecimal(cProfitCenterPercent / Convert.ToDecimal(100));
                    if (i_iChainStatus > 0)
                    {
                        cPriceIlsWithVat += cMidaliaCommission;
                    }
                    cPriceIlsWithVat = (cPriceIlsWithVat - (cPriceIlsWithVat * dcDiscount / Convert.ToDecimal(100)));
                }
                else
                {
                    cPriceIlsWithVat = cPriceIlsWithVat - (cPriceIlsWithVat * dcDiscount / Convert.ToDecimal(100));
                }

                // Coupon lines put nothing in the non-coupon figure and their whole amount in the
                // coupon-only figure, and other lines do the reverse. VAT is added to or removed
                // from the figure the same way as for rooms.
                if (_bRptsWithNoVat == false)
                {
                    //מייזע (no Coupons or zero coupon-amount)
                    if (aLine.bCoupon)
                        aLine.cExtras_NoCoupons = 0;
                    else
                    {
                        if (L.bPriceWithNoVat == true) ///        ==== WITH VAT ========
                        {
                            aLine.cExtras_NoCoupons = ((cPriceIlsWithVat) + ((cPriceIlsWithVat) * cVat / 100));
                        }
                        else if (L.bPriceWithNoVat == false)    //        ==== WITHOUT VAT ========
                            aLine.cExtras_NoCoupons = (cPriceIlsWithVat);
                    }
                    aLine.cExtras_NoCoupons = aLine.cExtras_NoCoupons * dcExtraExchangeRate;
                }
                else
                {
                    if (aLine.bCoupon)
                        aLine.cExtras_NoCoupons = 0;
                    else
                    {
                        if (L.bPriceWithNoVat == false) ///        ==== WITH VAT ========
                        {
                            aLine.cExtras_NoCoupons = (cPriceIlsWithVat) / (1 + (cVat / 100));
                        }
                        else if (L.bPriceWithNoVat == true)    //        ==== WITHOUT VAT ========
                            aLine.cExtras_NoCoupons = cPriceIlsWithVat;
                    }
                    aLine.cExtras_NoCoupons = aLine.cExtras_NoCoupons * dcExtraExchangeRate;
                }

                // Only room extras are prorated across nights. Reservation extras keep the whole
                // amount.
                if (eLineSource == EldeTro.eCStat3_LineSource_t.RoomExtra)
                {
                    aLine.cExtras_NoCoupons = aLine.cExtras_NoCoupons / aLine.iTotalNights * aLine.iNightsInRange;
                }

                //מייזע (coupons only!)
                if (_bRptsWithNoVat == false)
                {
                    // Same VAT handling as the non-coupon figure, applied only to coupon lines.
                    if (aLine.bCoupon == false)
                        aLine.cExtras_CouponsOnly = 0;
                    else
                    {
                        if (L.bPriceWithNoVat == true) ///        ==== WITH VAT ========
                        {
                            aLine.cExtras_CouponsOnly = ((cPriceIlsWithVat) + ((cPriceIlsWithVat) * cVat / 100));
                        }
                        else if (L.bPriceWithNoVat == false)    //        ==== WITHOUT VAT ========
                            aLine.cExtras_CouponsOnly = (cPriceIlsWithVat);
                    }
                    aLine.cExtras_CouponsOnly = aLine.cExtras_CouponsOnly * dcExtraExchangeRate;
                }
                else
                {
                    if (aLine.bCoupon == false)
                        aLine.cExtras_CouponsOnly = 0;
                    else
                    {
                        if (L.bPriceWithNoVat == false) ///        ==== WITH VAT ========
                        {
                            aLine.cExtras_CouponsOnly = (cPriceIlsWithVat) / (1 + (cVat / 100));
                        }
                        else if (L.bPriceWithNoVat == true)    //        ==== WITHOUT VAT ========
                            aLine.cExtras_CouponsOnly = cPriceIlsWithVat;
                    }
                    aLine.cExtras_CouponsOnly = aLine.cExtras_CouponsOnly * dcExtraExchangeRate;
                }
                if (eLineSource == EldeTro.eCStat3_LineSource_t.RoomExtra)
                {
                    aLine.cExtras_CouponsOnly = aLine.cExtras_CouponsOnly / aLine.iTotalNights * aLine.iNightsInRange;
                }

                // The tourist figure is always 0, so the conversion and proration leave it at 0.
                if (eLineSource == EldeTro.eCStat3_LineSource_t.RoomExtra)
                {
                    //turist_Extra
                    aLine.cExtras_Turists = 0;
                    aLine.cExtras_Turists = aLine.cExtras_Turists * dcExtraExchangeRate;
                    aLine.cExtras_Turists = aLine.cExtras_Turists / aLine.iTotalNights * aLine.iNightsInRange;
                }

                // The owner's share is the extra's cPropertyOwnerPercent of the line amount. For
                // example, 300 at 20% gives 60, before conversion and proration.
                if (bRptPropOwner)
                {
                    //מייזע (no Coupons or zero coupon-amount)
                    if (_bRptsWithNoVat == false)
                    {
                        if (aLine.bCoupon)
                            aLine.cExtras_PropertyOwner = 0;
                        else
                        {
                            if (L.bPriceWithNoVat == true) ///        ==== WITH VAT ========
                            {
                                aLine.cExtras_PropertyOwner = ((cPriceIlsWithVat) + ((cPriceIlsWithVat) * cVat / 100));
                            }
                            else if (L.bPriceWithNoVat == false)    //        ==== WITHOUT VAT ========
                                aLine.cExtras_PropertyOwner = (cPriceIlsWithVat);
                        }
                        aLine.cExtras_PropertyOwner = aLine.cExtras_PropertyOwner * (_Extra.cPropertyOwnerPercent / Convert.ToDecimal(100));
                        aLine.cExtras_PropertyOwner = aLine.cExtras_PropertyOwner * dcExtraExchangeRate;
                    }
                    else
                    {
                        if (aLine.bCoupon)
                            aLine.cExtras_PropertyOwner = 0;
                        else
                        {
                            if (L.bPriceWithNoVat == false) ///        ==== WITH VAT ========
                            {
                                aLine.cExtras_PropertyOwner = (cPriceIlsWithVat) / (1 + (cVat / 100));
                            }
                            else if (L.bPriceWithNoVat == true)    //        ==== WITHOUT VAT ========
                                aLine.cExtras_PropertyOwner = cPriceIlsWithVat;
                        }
                        aLine.cExtras_PropertyOwner = aLine.cExtras_PropertyOwner * (_Extra.cPropertyOwnerPercent / Convert.ToDecimal(100));
                        aLine.cExtras_PropertyOwner = aLine.cExtras_PropertyOwner * dcExtraExchangeRate;
                    }
                    if (eLineSource == EldeTro.eCStat3_LineSource_t.RoomExtra)
                    {
                        aLine.cExtras_PropertyOwner = aLine.cExtras_PropertyOwner / aLine.iTotalNights * aLine.iNightsInRange;
                    }
                }
                //
                if (eLineSource == EldeTro.eCStat3_LineSource_t.RoomExtra)
                {
                    // Room extras never carry agent commission.
                    aLine.cAgent = aLine.cAgent_NoVat = 0;
                }
                else
                {
                    // Uses the same shared agent cache and rules as the room branch. Commission is
                    // the agent percentage of both extra figures together.
                    aLine.iAgentId = L.iAgentId;
                    Decimal cAgent = 0;
                    if (aLine.iAgentId > 0)
                    {
                        if (_lstAgentsPercent == null)
                        {
                            _lstAgentsPercent = new Dictionary<short, Decimal>();
                            DataSet ds = _DBInterface.dsAgents(i_iParentItemId);
                            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                            {
                                EldeTro.eAgentType_t eType = (EldeTro.eAgentType_t)(Convert.ToInt16(ds.Tables[0].Rows[i]["iAgentType"]));
                                Int16 iAgentId = Convert.ToInt16(ds.Tables[0].Rows[i]["iAgentId"]);
                                Decimal cPercent = Convert.ToDecimal(ds.Tables[0].Rows[i]["cAgent"]);
                                if (eType == EldeTro.eAgentType_t.Percent || (eType == EldeTro.eAgentType_t.Paying && cPercent > 0)) { _lstAgentsPercent.Add(iAgentId, cPercent); }
                            }
                        }
                        if (_lstAgentsPercent.ContainsKey(Convert.ToInt16(aLine.iAgentId)))
                        {
                            cAgent = _lstAgentsPercent[Convert.ToInt16(aLine.iAgentId)];
                        }
                        else { cAgent = 0; }
                    }
                    else { cAgent = 0; }
                    if (cAgent > 0)
                    {
                        aLine.cAgent = (aLine.cExtras_NoCoupons + aLine.cExtras_CouponsOnly) * cAgent / Convert.ToDecimal(100);
                        aLine.cAgent_NoVat = (aLine.cExtras_NoCoupons + aLine.cExtras_CouponsOnly) * cAgent / Convert.ToDecimal(100);
                    }
                }


                
                // A reservation extra is dated on its clamped value date, with the end equal to
                // the start.
                if (eLineSource == EldeTro.eCStat3_LineSource_t.ResExtra)
                {
                    aLine.dtStart = L.dtValue;
                    if (aLine.dtStart < _dtStart) { aLine.dtStart = _dtStart; }
                    else if (aLine.dtStart > _dtEnd.AddDays(-1)) { aLine.dtStart = _dtEnd; }
                    aLine.dtEnd = aLine.dtStart;
                }

                //Discounts
                if (aLine.bCoupon == false)
                {
                    // For non-coupon extras, the discount first rebuilds the percentage discount
                    // from the discounted price, the same way as for rooms. A 100% discount throws
                    // here.
                    try
                    {
                        if (L.dcODiscount > 0)
                        {
                            aLine.cDiscount = cPriceIlsWithVat / (100 - L.dcODiscount) * L.dcODiscount;
                        }

                        decimal cRegular = 0;
                        // The regular price is read from the extra's price list for a fixed date
                        // rather than the line's date, and is then adjusted so its VAT basis
                        // matches the line price.
                        decimal cRegularWithNoVat = _Extra.GetPrice(0, 0, Convert.ToDateTime("2001-01-01"), a_Item.iWeekendDays_Extras);
                        CClientLight cClient = null;
                        bool bClientNoVat = false;
                        // The VAT basis is matched to the price list. When the line price is net
                        // and the list includes VAT, VAT is removed from the list price. When the
                        // line price is gross and the list excludes VAT, VAT is added, unless the
                        // client is VAT-exempt for a tourist extra.
                        if ((_Items[L.iItemId].eExtrasPriceListIncVat == eExtraPriceListIncVat_e.NotIncVat && L.bPriceWithNoVat == false) || (L.bPriceWithNoVat == true && _Items[L.iItemId].eExtrasPriceListIncVat == eExtraPriceListIncVat_e.IncVat))
                        {
                            if (L.bPriceWithNoVat == true)
                            {
                                cRegularWithNoVat = _Extra.GetPrice(0, 0, Convert.ToDateTime("2001-01-01"), a_Item.iWeekendDays_Extras) / (1 + (_Items[L.iItemId].cVat / 100));
                            }
                            else
                            {
                                bClientNoVat = false;
                                if (_Extra.bTuristNoVat && _Items[aLine.iItemId].bHotel_Gets_Turist_Vat == false)
                                {
                                    // The client's no-VAT flag is cached by "parentItem~client",
                                    // so each client is read once per instance through
                                    // CClientLight.
                                    sCacheNoVat_Key = string.Format("{0}~{1}", i_iParentItemId, aLine.iClientId);
                                    if (_lstClient_bClientNoVat.ContainsKey(sCacheNoVat_Key) == false)
                                    {
                                        if (cClient == null)
                                        {
                                            cClient = new CClientLight(i_iParentItemId, _DBInterface);
                                        }
                                        cClient.iClientId = aLine.iClientId;
                                        _lstClient_bClientNoVat.Add(sCacheNoVat_Key, cClient.bClientNoVat);
                                    }
                                    bClientNoVat = _lstClient_bClientNoVat[sCacheNoVat_Key];
                                }
                                if (bClientNoVat == false) // Dont continue vat
                                {
                                    cRegularWithNoVat = _Extra.GetPrice(0, 0, Convert.ToDateTime("2001-01-01"), a_Item.iWeekendDays_Extras) * (1 + (_Items[L.iItemId].cVat / 100));
                                }
                            }
                        }

                        // When a price list includes VAT or works by context, and a gross-priced
                        // tourist extra belongs to a VAT-exempt client, VAT is taken out of the
                        // list price.
                        if (_Items[L.iItemId].eExtrasPriceListIncVat == eExtraPriceListIncVat_e.IncVat || _Items[L.iItemId].eExtrasPriceListIncVat == eExtraPriceListIncVat_e.ByContext)
                        {
                            if (L.bPriceWithNoVat == false && _Extra.bTuristNoVat && _Items[L.iItemId].bHotel_Gets_Turist_Vat == false)
                            {
                                bClientNoVat = false;
                                sCacheNoVat_Key = string.Format("{0}~{1}", i_iParentItemId, aLine.iClientId);
                                if (_lstClient_bClientNoVat.ContainsKey(sCacheNoVat_Key) == false)
                                {
                                    if (cClient == null)
                                    {
                                        cClient = new CClientLight(i_iParentItemId, _DBInterface);
                                    }
                                    cClient.iClientId = aLine.iClientId;
                                    _lstClient_bClientNoVat.Add(sCacheNoVat_Key, cClient.bClientNoVat);
                                }
                                bClientNoVat = _lstClient_bClientNoVat[sCacheNoVat_Key];
                                if (bClientNoVat)
                                {
                                    cRegularWithNoVat = _Extra.GetPrice(0, 0, Convert.ToDateTime("2001-01-01"), a_Item.iWeekendDays_Extras) / (1 + (_Items[L.iItemId].cVat / 100));
                                }
                            }
                        }
                        // Per-bed types price adults at the adjusted list price and children at
                        // the child price. Hour-based beds get no regular price. Other types use
                        // list price times the quantity, which is already scaled and prorated
                        // above.
                        switch (_Extra.eDebitType)
                        {
                            case eDebitType_t.eNightBed:
                            case eDebitType_t.eNightTuristBed:
                                {
                                    Int16 iAdults = L.iQty_Adult;
                                    Int16 iChilds = L.iQty_Child;
                                    cRegular = cRegularWithNoVat * iAdults + _Extra.GetChildPrice(0, 0, Convert.ToDateTime("2001-01-01"), a_Item.iWeekendDays_Extras) * iChilds;
                                }
                                break;
                            case eDebitType_t.eHourNightBed:
                                cRegular = 0;
                                break;
                            default:
                                cRegular = cRegularWithNoVat * Convert.ToDecimal(aLine.iQty);
                                break;
                        }

                        // The regular price takes the line's discount percentage, then the
                        // profit-center share, and is then prorated across nights.
                        cRegular = cRegular - ((cRegular * L.dcODiscount) / 100);
                        if (cRegular > 0)
                        {
                            cRegular = cRegular * Convert.ToDecimal(Convert.ToDouble(cProfitCenterPercent) / 100);
                            cRegular = Convert.ToDecimal(Convert.ToDouble(cRegular) / Convert.ToDouble(aLine.iTotalNights) * Convert.ToDouble(aLine.iNightsInRange));

                            // Only a regular price above the charged price adds to the discount.
                            // For example, a regular price of 200 against 150 charged adds 50. Any
                            // exception in this block sets the whole discount to 0.
                            aLine.cDiscount += cRegular > cPriceIlsWithVat ? cRegular - cPriceIlsWithVat : 0;
                        }

                    }
                    catch { aLine.cDiscount = 0; }
                }
            }

            // The line is returned unconverted where a branch skipped the exchange rate. The
            // caller receives a new object on every call.
            return aLine;
        }


    }
}
