/*
 * Computes accommodation prices for a sub-item over a stay, either from stored rate records or,
 * for the internet price level, from a web-service call. CalcSIFullPrice resolves the price level
 * from the rate configuration, spreads guests across rooms with GroupRes_DevideGuestsToRooms and
 * calls CalcSIFullPrice_OneRoom once for each distinct occupancy. The OneRoom overloads all lead
 * to one worker that walks the nights, classes each one as weekend or midweek, and adds charges
 * for guests beyond those included. CalcSIFullPrice_DayUse prices time-based stays from the
 * encoded day-use list. CalcSIFullPrice_OneRoom_Delta fills three parallel per-night lists with
 * per-person add-on rates.
 */
using System;
using System.Collections.Generic;
using EZdb;
using System.Data;
using System.Xml.Schema;
using EZMisc;
using System.Collections;
using System.Windows.Forms;
using CalvoNix;
using Microsoft.PointOfService;
using Microsoft.Win32;
using EldeTro;
using GalvaRix;

namespace GarbeZa
{



    /// <summary>
    /// Stateless apart from INTERNET_PRICE_LEVEL; each method works only on its arguments and on
    /// the database and service objects passed in.
    /// </summary>
    public static class CCalcSIFullPrice
    {
        /// <summary>
        /// When iPriceLevel equals this value, CalcSIFullPrice_OneRoom takes prices from
        /// CWebService.GetSIInternetPrice instead of the stored rate records, and no rooms-level
        /// discount is applied to them.
        /// </summary>
        public static int INTERNET_PRICE_LEVEL = 254;

        public static decimal CalcSIFullPrice(CInfoToken _Token, CWebService _Service, CMdb _mdb, EldeTro.CItem ResItem, bool bPriceWithNoVat, bool bClientNoVat, eTariffType_t eTariffType, eOthHu_t eOTH_HU, int iSubItemId, short iPriceLevel, short iCurrency, eBoardBase_t eBoadrBase, DateTime dtStart, short iNights, short iAdults, short iChilds, short iInfants, short iRooms, int iActiveWeekDays, ref string sRestrictionRemark)
        {
            decimal cOneRoomPrice = (decimal)0;
            bool bIgnorePriceLists = false;
            try
            {
                // A missing or unreadable parameter leaves the flag false; when the flag is set,
                // the item is not priced at all and 0 is returned.
                bIgnorePriceLists = _mdb.GetParam(ResItem.iItemId, "bIgnorePriceLists") == true.ToString();
            }
            catch { }
            if (bIgnorePriceLists)
                return 0;

            // The level passed in is only the key for loading the rate configuration; from here
            // on, the configured rooms level is used for every room and is forwarded to
            // CalcSIFullPrice_OneRoom.
            CRateConfig oRateConfig = new CRateConfig(new CDBInterface(_mdb));
            oRateConfig.LoadFromDB(ResItem.iItemId, iPriceLevel);
            iPriceLevel = (short)oRateConfig.iPriceLevel_Rooms;

            // Zero rooms yields 0 and a single room is priced directly, so the guest split below
            // runs only for two or more rooms.
            if (iRooms == 0)
                cOneRoomPrice = 0;
            else if (iRooms == 1)
                return CalcSIFullPrice_OneRoom(_Token, _Service, _mdb, ResItem, bPriceWithNoVat, bClientNoVat, eTariffType, eOTH_HU, iSubItemId, iPriceLevel, iCurrency, eBoadrBase, dtStart, iNights, iAdults, iChilds, iInfants, iActiveWeekDays, ref sRestrictionRemark);
            else
            {
                Array aAdults = null, aChilds = null, aInfants = null;
                // Guests are dealt out one room at a time in turn. For example, 5 adults, 2
                // children and 2 rooms give adults [3,2] and children [1,1], because the children
                // start at the room after the last adult.
                GroupRes_DevideGuestsToRooms(ref aAdults, ref aChilds, ref aInfants, iAdults, iChilds, iInfants, iRooms);
                // Under the Reg tariff each room is priced with its own share of guests and the
                // results are summed. Identical occupancies are reused from dicPrices, keyed
                // "subItem~adults~children~infants", so three rooms of 2 adults cost one OneRoom
                // call and add that price three times. Other tariffs price a single room using the
                // first room's share of guests, and that result is not multiplied by the room
                // count.
                if (eTariffType == eTariffType_t.Reg)
                {
                    Dictionary<string, decimal> dicPrices = new Dictionary<string, decimal>();
                    for (int i = 0; i < iRooms; i++)
                    {
                        decimal cRoomPrice = (decimal)0;
                        string sKey = iSubItemId.ToString() + "~" + Convert.ToInt16(aAdults.GetValue(i)).ToString() + "~" + Convert.ToInt16(aChilds.GetValue(i)).ToString() + "~" + Convert.ToInt16(aInfants.GetValue(i)).ToString();
                        if (dicPrices.ContainsKey(sKey))
                        {
                            cRoomPrice = dicPrices[sKey];
                        }
                        else
                        {
                            // sRestrictionRemark is passed by ref on each cache miss, so after the
                            // loop it holds whatever the last uncached call wrote.
                            cRoomPrice = CalcSIFullPrice_OneRoom(_Token, _Service, _mdb, ResItem, bPriceWithNoVat, bClientNoVat, eTariffType, eOTH_HU, iSubItemId, iPriceLevel, iCurrency, eBoadrBase, dtStart, iNights, Convert.ToInt16(aAdults.GetValue(i)), Convert.ToInt16(aChilds.GetValue(i)), Convert.ToInt16(aInfants.GetValue(i)), iActiveWeekDays, ref sRestrictionRemark);
                            dicPrices.Add(sKey, cRoomPrice);
                        }
                        cOneRoomPrice += cRoomPrice;

                    }
                }
                else
                    cOneRoomPrice = CalcSIFullPrice_OneRoom(_Token, _Service, _mdb, ResItem, bPriceWithNoVat, bClientNoVat, eTariffType, eOTH_HU, iSubItemId, iPriceLevel, iCurrency, eBoadrBase, dtStart, iNights, Convert.ToInt16(aAdults.GetValue(0)), Convert.ToInt16(aChilds.GetValue(0)), Convert.ToInt16(aInfants.GetValue(0)), iActiveWeekDays, ref sRestrictionRemark);
            }
            return cOneRoomPrice;
        }

        public static void GroupRes_DevideGuestsToRooms(ref Array aAdults, ref Array aChilds, ref Array aInfants, short iAdults, short iChilds, short iInfants, short iRooms)
        {
            // Each array has one Int32 slot per room and is zeroed explicitly; callers read the
            // slots back with Convert.ToInt16.
            aAdults = Array.CreateInstance(typeof(Int32), iRooms);
            for (int i = 0; i < iRooms; i++)
                aAdults.SetValue(0, i);
            aChilds = Array.CreateInstance(typeof(Int32), iRooms);
            for (int i = 0; i < iRooms; i++)
                aChilds.SetValue(0, i);

            aInfants = Array.CreateInstance(typeof(Int32), iRooms);
            for (int i = 0; i < iRooms; i++)
                aInfants.SetValue(0, i);

            int SetCntr = Convert.ToInt32(iAdults);
            // iCurrDayInter is one cursor shared by all three loops. It wraps to room 0 after the
            // last room and is never reset between guest kinds, so children start after the last
            // adult and infants start after the last child. For example, 3 adults, 3 children and
            // 2 rooms give adults [2,1] and children [1,2].
            int iCurrDayInter = 0;
            while (SetCntr > 0)
            {
                aAdults.SetValue((Convert.ToInt32(aAdults.GetValue(iCurrDayInter)) + 1), iCurrDayInter);
                SetCntr--;
                iCurrDayInter++;
                if (iCurrDayInter >= aAdults.Length)
                    iCurrDayInter = 0;
            }

            SetCntr = Convert.ToInt32(iChilds);
            while (SetCntr > 0)
            {
                aChilds.SetValue((Convert.ToInt32(aChilds.GetValue(iCurrDayInter)) + 1), iCurrDayInter);
                SetCntr--;
                iCurrDayInter++;
                if (iCurrDayInter >= aChilds.Length)
                    iCurrDayInter = 0;
            }

            SetCntr = Convert.ToInt32(iInfants);
            while (SetCntr > 0)
            {
                aInfants.SetValue((Convert.ToInt32(aInfants.GetValue(iCurrDayInter)) + 1), iCurrDayInter);
                SetCntr--;
                iCurrDayInter++;
                if (iCurrDayInter >= aInfants.Length)
                    iCurrDayInter = 0;
            }
        }

        public static decimal CalcSIFullPrice_DayUse(CMdb _mdb, CItem a_ResItem, int iSubItemId, short iCurrency, DateTime dtStart, DateTime dtEnd)
        {
            decimal cFullPrice = 0;

            // The encoded day-use list is read from the item's text line of type BnbItemActivities
            // with reference id 1, and it must be in the "~"/"|" format that FromString parses.
            CtblTextLine oTblTextLine = new CtblTextLine(new CDBInterface(_mdb));
            oTblTextLine.iItemId = a_ResItem.iItemId;
            oTblTextLine.etblTextRefType = etblTextRefType_t.BnbItemActivities;
            oTblTextLine.iRefId = 1;
            oTblTextLine.LoadFromDB();
            CDayUsePriceList oDayUsePriceList = new CDayUsePriceList();
            oDayUsePriceList.FromString(oTblTextLine.sText);
            CDayUsePriceListNode oDayUsePriceListNode = oDayUsePriceList.GetNode(iSubItemId);
            // A sub-item with no entry in the list is priced at 0.
            if (oDayUsePriceListNode != null)
            {
                // The base price covers iMinutesInPrice from dtStart, and each further interval
                // that starts before dtEnd adds cPriceEachInterval, so a partly used interval is
                // charged in full. Example: 100 for 60 minutes plus 20 per 30 minutes, from 10:00
                // to 12:00, gives 100 + 20 (11:00) + 20 (11:30) = 140; ending at 11:05 gives 120.
                cFullPrice = oDayUsePriceListNode.cPrice;
                DateTime dtNow = dtStart.AddMinutes(oDayUsePriceListNode.iMinutesInPrice);
                while (dtNow < dtEnd)
                {
                    cFullPrice += oDayUsePriceListNode.cPriceEachInterval;
                    dtNow = dtNow.AddMinutes(oDayUsePriceListNode.iMinutesExtraInterval);
                }
            }
            return cFullPrice;
        }

        /// <summary>
        /// Collects the per-night prices into a throwaway list and, through the next overload,
        /// treats a one-night stay as a single-night booking.
        /// </summary>
        public static decimal CalcSIFullPrice_OneRoom(CInfoToken _Token, CWebService _Service, CMdb _mdb, CItem a_ResItem, bool bPriceWithNoVat, bool bClientNoVat, eTariffType_t eTariffType, eOthHu_t eOTH_HU, int iSubItemId, short iPriceLevel, short iCurrency, eBoardBase_t eBoardBase, DateTime dtStart, short iNights, short iAdults, short iChilds, short iInfants, int iActiveWeekDays, ref string sRestrictionRemark)
        {
            ArrayList lstDayPrice = new ArrayList();
            return CalcSIFullPrice_OneRoom(_Token, _Service, _mdb, a_ResItem, bPriceWithNoVat, bClientNoVat, eTariffType, eOTH_HU, iSubItemId, iPriceLevel, iCurrency, eBoardBase, dtStart, iNights, iAdults, iChilds, iInfants, iActiveWeekDays, ref lstDayPrice, ref sRestrictionRemark);
        }

        /// <summary>
        /// Sets bIsSingleNight from iNights == 1, so one-night stays use the one-night rate
        /// columns; calling the worker overload with false prices a single night at the regular
        /// nightly rates.
        /// </summary>
        public static decimal CalcSIFullPrice_OneRoom(CInfoToken _Token, CWebService _Service, CMdb _mdb, CItem a_ResItem, bool bPriceWithNoVat, bool bClientNoVat, eTariffType_t eTariffType, eOthHu_t eOTH_HU, int iSubItemId, short iPriceLevel, short iCurrency, eBoardBase_t eBoardBase, DateTime dtStart, short iNights, short iAdults, short iChilds, short iInfants, int iActiveWeekDays, ref ArrayList lstDayPrice, ref string sRestrictionRemark)
        {
            return CalcSIFullPrice_OneRoom(_Token, _Service, _mdb, a_ResItem, bPriceWithNoVat, bClientNoVat, eTariffType, eOTH_HU, iSubItemId, iPriceLevel, iCurrency, eBoardBase, dtStart, iNights, iAdults, iChilds, iInfants, iActiveWeekDays, ref lstDayPrice, (iNights == 1), ref sRestrictionRemark);
        }


        public static decimal CalcSIFullPrice_OneRoom(CInfoToken _Token, CWebService _Service, CMdb _mdb, CItem a_ResItem, bool bPriceWithNoVat, bool bClientNoVat, eTariffType_t eTariffType, eOthHu_t eOTH_HU, int iSubItemId, short iPriceLevel, short iCurrency, eBoardBase_t eBoardBase, DateTime dtStart, short iNights, short iAdults, short iChilds, short iInfants, int iActiveWeekDays, ref ArrayList lstDayPrice, bool bIsSingleNight, ref string sRestrictionRemark)
        {
            CSIPrice oSIPrice = new CSIPrice();

            short iRooms = 1;
            short iMidWeeks = 0;
            short iWeekEnds = 0;
            decimal cDayPrice = 0;
            decimal cOneRoomPrice = 0;
            // Set only when a virtual price level redirects to a rooms level; it controls whether
            // the cDiff_Rooms discount is applied after pricing.
            bool bInmPrRoomsPriceLevel_is_higher = false;
            string sParams = "";
            // Created before the branch split so that the discount check after both branches can
            // read cDiff_Rooms even when no configuration was loaded.
            CRateConfig oRateConfig = new CRateConfig(new CDBInterface(_mdb));


            // Internet
            if (iPriceLevel == INTERNET_PRICE_LEVEL)
            {
                decimal cDayPrice_EZBooking = 0;
                string sRestrictionRemark_EZBooking = string.Empty;
                // Sized to iNights and passed by ref to the service; each element is later
                // converted, adjusted and appended to lstDayPrice.
                decimal[] cOneNightPrices_EZBooking = new decimal[iNights];

                bool bInternetPriceList_Use_CountryCurrency = (_mdb.GetParam(a_ResItem.iItemId, "bInternetPriceList_Use_CountryCurrency") == true.ToString());
                decimal cExchangeRatesFactor = 1;
                decimal cVatPercent = 0;

                short iCurrencyStartPoint = iCurrency;
                bool bReverseCurrency = false;
                if (_Service == null)
                    _Service = new CWebService(_Token);
                // If the item keeps its internet price list in the country currency and another
                // currency is requested, the service is asked in the country currency and the
                // result is divided by an exchange factor. The factor comes from the token's rate
                // table indexed by currency id; if that value is 1, today's rates are fetched and
                // column cExchangeRate_<id> is read. Failures keep the factor at 1.
                if (bInternetPriceList_Use_CountryCurrency && iCurrency != _Token.iCountryCurrency)
                {
                    iCurrencyStartPoint = _Token.iCountryCurrency;
                    bReverseCurrency = true;
                    try
                    {
                        cExchangeRatesFactor = Convert.ToDecimal(_Token.aExchangeRates.GetValue(iCurrency));
                        if (cExchangeRatesFactor == 1)
                        {
                            DataSet oDataSet = _Service.GetExchangeRates(_Token.iCountryCurrency, DateTime.Today, 3);
                            cExchangeRatesFactor = Convert.ToDecimal(oDataSet.Tables[0].Rows[0]["cExchangeRate_" + iCurrency]);
                        }
                    }
                    catch { }
                }
                try
                {
                    // The VAT percent is read from the invoice item, not the room item; if the
                    // read fails it stays 0 and no VAT is removed.
                    cVatPercent = Convert.ToDecimal(_mdb.GetParam(a_ResItem.iInvoiceItemId, "cVat"));
                }
                catch { }

                // Only online mode calls the service; otherwise the price stays 0 and lstDayPrice
                // is not touched.
                if (_Token.eAppMode == AppMode.OnLine)
                {
                    try
                    {
                        _Service.GetSIInternetPrice(a_ResItem.iItemId, iSubItemId, iAdults, iChilds, iInfants, (short)eBoardBase, dtStart, iNights, iCurrencyStartPoint, out cDayPrice_EZBooking, out sRestrictionRemark_EZBooking, ref cOneNightPrices_EZBooking);

                        cDayPrice = cDayPrice_EZBooking;
                        // Example: 400 in the country currency with a factor of 4 gives 100. If
                        // the factor is still 1 after a reversed request, the price is set to 0
                        // rather than left unconverted.
                        if (bReverseCurrency)
                        {
                            if (cExchangeRatesFactor != 1)
                                cDayPrice = cDayPrice / cExchangeRatesFactor;
                            else
                                cDayPrice = 0;
                        }
                        // VAT is removed when prices are wanted without VAT, or when they include
                        // VAT but the client is exempt. For example, 117 with cVat 17 becomes 117
                        // / 1.17 = 100.
                        if (!bPriceWithNoVat)
                        {
                            if (bClientNoVat)
                                cDayPrice /= (1 + (cVatPercent / (decimal)100));
                        }
                        else
                            cDayPrice /= (1 + (cVatPercent / (decimal)100));
                        // The service's total becomes the room price; the per-night values below
                        // only feed lstDayPrice and do not change this total.
                        cOneRoomPrice = cDayPrice;


                        if (cOneNightPrices_EZBooking != null)
                        {
                            for (int i = 0; i < cOneNightPrices_EZBooking.Length; i++)
                            {
                                try
                                {
                                    // An element that cannot be converted counts as 0 but is still
                                    // added, so list position i stays night i.
                                    cDayPrice = System.Convert.ToDecimal(cOneNightPrices_EZBooking.GetValue(i));
                                }
                                catch
                                {
                                    cDayPrice = 0;
                                }
                                if (bReverseCurrency)
                                {
                                    if (cExchangeRatesFactor != 1)
                                        cDayPrice = cDayPrice / cExchangeRatesFactor;
                                    else
                                        cDayPrice = 0;
                                }
                                if (!bPriceWithNoVat)
                                {
                                    if (bClientNoVat)
                                        cDayPrice /= (1 + (cVatPercent / (decimal)100));
                                }
                                else
                                    cDayPrice /= (1 + (cVatPercent / (decimal)100));

                                lstDayPrice.Add(cDayPrice);
                            }
                        }
                    }
                    catch
                    {
                        // A failure here zeroes only cDayPrice; cOneRoomPrice keeps whatever was
                        // assigned before the failure.
                        cDayPrice = (decimal)0;
                    }
                }

                // The caller's remark is always overwritten; in offline mode it becomes empty.
                sRestrictionRemark = sRestrictionRemark_EZBooking;
            }
            // -- Internet
            else
            {
                try
                {
                    // Keeps one database connection open across the many parameter reads, scalar
                    // queries and rate loads below; the finally block resets it on every exit,
                    // including the early returns.
                    _mdb.bKeepConnOpen = true;


                    // By default Thursday and Friday nights are weekend nights; bWeekend_5, _6, _7
                    // and _1 map to Thursday, Friday, Saturday and Sunday in the checks below. The
                    // four reads share one try, so a failure keeps the default for that flag and
                    // for every later one, and bHolidaysWeekendPrice is read only if all four
                    // succeed.
                    bool bWeekend_5 = true,
                        bWeekend_6 = true,
                        bWeekend_7 = false,
                        bWeekend_1 = false;

                    bool bHolidaysWeekendPrice = false;

                    try
                    {
                        bWeekend_5 = System.Convert.ToBoolean(_mdb.GetParam(a_ResItem.iItemId, "bWeekend_5"));
                        bWeekend_6 = System.Convert.ToBoolean(_mdb.GetParam(a_ResItem.iItemId, "bWeekend_6"));
                        bWeekend_7 = System.Convert.ToBoolean(_mdb.GetParam(a_ResItem.iItemId, "bWeekend_7"));
                        bWeekend_1 = System.Convert.ToBoolean(_mdb.GetParam(a_ResItem.iItemId, "bWeekend_1"));
                        try
                        {
                            bHolidaysWeekendPrice = (_mdb.GetParam(a_ResItem.iItemId, "bHolidaysWeekendPrice") == true.ToString());
                        }
                        catch { }
                    }
                    catch
                    {
                    }

                    int iRatePlanMirrorSubItemId = 0;
                    try
                    {
                        // Rates are taken from the sub-item's iSIPriceMirror when it is set and
                        // non-zero, otherwise from the sub-item itself; if the query fails, 0 is
                        // passed to LoadFromDB. IsDorm still uses iSubItemId.
                        iRatePlanMirrorSubItemId = _mdb.ExecuteIntScalar("select case when iSIPriceMirror is null or iSIPriceMirror = 0 then iSubItemId else iSIPriceMirror end from SubItems Where iSubItemId = " + iSubItemId);
                    }
                    catch { }

                    // Room Config
                    try
                    {
                        // When the requested level is a virtual price level whose stored
                        // parameters name a rooms level of zero or more, rates load from that
                        // level and the configured percentage discount is applied at the end. Any
                        // failure leaves the requested level in place.
                        sParams = "select sParams FROM PriceLevels Where bVirtual = 1 and iPriceLevel = @iPriceLevel";
                        sParams = sParams.Replace("@iPriceLevel", iPriceLevel.ToString());
                        string sRetParams = "";
                        sRetParams = _mdb.ExecuteScaler(sParams, true);
                        if (sRetParams != null && sRetParams.Length > 0)
                        {
                            oRateConfig.FromString(sRetParams);
                            if (oRateConfig.iPriceLevel_Rooms >= 0)
                            {
                                iPriceLevel = Convert.ToInt16(oRateConfig.iPriceLevel_Rooms);
                                bInmPrRoomsPriceLevel_is_higher = true;
                            }
                        }
                    }
                    catch { }
                    // -- Room Config


                    if (eTariffType != eTariffType_t.BY_ROOM && eOTH_HU == eOthHu_t.None)
                        oSIPrice.LoadFromDB(new CDBInterface(_mdb), a_ResItem.bForeignItem ? a_ResItem.iCallCntrItemId : a_ResItem.iItemId, iRatePlanMirrorSubItemId, iPriceLevel, iCurrency, eBoardBase, dtStart, true);
                    // The load at dtStart above serves the flat-rate tariffs below, which return
                    // one stored figure without walking the nights. BY_ROOM tariffs and any
                    // eOTH_HU other than None price as 0. All of these early returns skip the
                    // cDiff_Rooms discount and leave lstDayPrice empty.
                    if (eTariffType == eTariffType_t.BY_ROOM || eOTH_HU != eOthHu_t.None)
                    {
                        oSIPrice.Clear();
                        return 0;
                    }

                    // Returns the person rate stored for dtStart as it is, without multiplying it
                    // by nights or guests.
                    if (eTariffType == eTariffType_t.PersonPerNight)
                    {
                        return (oSIPrice.cPersonRate);
                    }

                    // Full board returns the daily rate for dorm sub-items; for other sub-items it
                    // returns the single daily rate when there is exactly one adult and the
                    // standard daily rate otherwise.
                    if (eTariffType == eTariffType_t.FullBoard)
                    {
                        if (_mdb.IsDorm(iSubItemId))
                            return (oSIPrice.cDailyRes);
                        else
                        {
                            if (iAdults == 1)
                                return (oSIPrice.cDailyRes_Single);
                            else
                                return (oSIPrice.cDailyRes);
                        }
                    }

                    // Walks each night from dtStart. Every night, active or not, adds one entry to
                    // lstDayPrice, so entry i is night i, and nights skipped by the mask get 0.
                    for (DateTime dtNow = dtStart; dtNow < dtStart.AddDays(iNights); dtNow = dtNow.AddDays(1))
                    {
                        #region holidays on weekend
                        bool bDateIsHoliday = false;
                        if (bHolidaysWeekendPrice)
                        {
                            // Counts holiday ranges that cover this night and are either global
                            // (iItemId 0) or belong to the item's parent; a match makes the night
                            // a weekend night.
                            sParams = "select Count(iLineId) from Holidays where (iItemId = 0 or iItemId = @iItemId) and '@dtDate' between dtStart and dtEnd ";
                            sParams = sParams.Replace("@iItemId", a_ResItem.iParentItemId.ToString());
                            sParams = sParams.Replace("@dtDate", dtNow.ToString("yyyy-MM-dd"));
                            bDateIsHoliday = (_mdb.ExecuteIntScalar(sParams) > 0);
                        }
                        #endregion

                        // iActiveWeekDays is a bit mask using bit 1 + DayOfWeek, so Sunday is 2,
                        // Monday 4 and so on up to Saturday 128, and 0 means every day. For
                        // example, 130 prices only Saturday and Sunday nights.
                        if (iActiveWeekDays == 0 || ((iActiveWeekDays & (int)Math.Pow(2, (int)(1 + dtNow.DayOfWeek))) > 0))
                        {
                            // Both counters are reset each night, so in the multi-night branches
                            // exactly one becomes 1, which selects the weekend or midweek base
                            // rate and extras for this night.
                            iMidWeeks = 0;
                            iWeekEnds = 0;

                            // Reloads the rate record using this night's date.
                            oSIPrice.LoadFromDB(new CDBInterface(_mdb), a_ResItem.bForeignItem ? a_ResItem.iCallCntrItemId : a_ResItem.iItemId, iRatePlanMirrorSubItemId, iPriceLevel, iCurrency, eBoardBase, dtNow, true);

                            // bStartIsWeekend uses the arrival day and decides the one-night
                            // branches, while bNowIsWeekend uses the current night and decides
                            // longer stays; the holiday term always comes from the current night.
                            bool bStartIsWeekend = (bHolidaysWeekendPrice && bDateIsHoliday != false ||
                                dtStart.DayOfWeek == DayOfWeek.Thursday && bWeekend_5 != false ||
                                dtStart.DayOfWeek == DayOfWeek.Friday && bWeekend_6 != false ||
                                dtStart.DayOfWeek == DayOfWeek.Saturday && bWeekend_7 != false ||
                                dtStart.DayOfWeek == DayOfWeek.Sunday && bWeekend_1 != false);

                            bool bNowIsWeekend = (bHolidaysWeekendPrice && bDateIsHoliday != false ||
                                dtNow.DayOfWeek == DayOfWeek.Thursday && bWeekend_5 != false ||
                                dtNow.DayOfWeek == DayOfWeek.Friday && bWeekend_6 != false ||
                                dtNow.DayOfWeek == DayOfWeek.Saturday && bWeekend_7 != false ||
                                dtNow.DayOfWeek == DayOfWeek.Sunday && bWeekend_1 != false);

                            if (!_mdb.IsDorm(iSubItemId))
                            {
                                // A single occupant, whether adult, child or infant, is priced
                                // from the single-rate columns.
                                if (iAdults + iChilds + iInfants == 1)
                                {
                                    if (iNights == 1 && bStartIsWeekend)
                                    {
                                        // bIsSingleNight selects the dedicated one-night column;
                                        // when it is false, a one-night stay uses the regular
                                        // single weekend or midweek rate.
                                        cDayPrice = (bIsSingleNight ? oSIPrice.cSingle_WeekEnd_OneNight : oSIPrice.cSingle_WeekEnd);
                                    }
                                    else if (iNights == 1)
                                    {
                                        // Night not in weekend. turn iMidWeeks to be 1
                                        iMidWeeks = 1;
                                        cDayPrice = (bIsSingleNight ? oSIPrice.cSingle_MidWeek_OneNight : oSIPrice.cSingle_MidWeek);
                                    }
                                    else
                                    {
                                        if (bNowIsWeekend)
                                            iWeekEnds++;
                                        else
                                            iMidWeeks++;

                                        // Falls back to the standard rates when the single rates
                                        // for this day type are 0.
                                        cDayPrice = (iMidWeeks * oSIPrice.cSingle_MidWeek + iWeekEnds * oSIPrice.cSingle_WeekEnd);
                                        if (cDayPrice == 0)
                                            cDayPrice = (iMidWeeks * oSIPrice.cMidWeek + iWeekEnds * oSIPrice.cWeekEnd);
                                    }
                                }
                                else
                                {
                                    if (iNights == 1 && bStartIsWeekend)
                                    {
                                        iWeekEnds = 1;
                                        // If the one-night column is 0, the regular weekend rate
                                        // is used instead; the midweek case below does the same.
                                        cDayPrice = (bIsSingleNight ? oSIPrice.cOneNightWeekend : oSIPrice.cWeekEnd);
                                        if (cDayPrice == 0)
                                            cDayPrice = oSIPrice.cWeekEnd;
                                    }
                                    else if (iNights == 1)
                                    {
                                        iMidWeeks = 1;
                                        cDayPrice = (bIsSingleNight ? oSIPrice.cOneNightMidWeek : oSIPrice.cMidWeek);
                                        if (cDayPrice == 0)
                                            cDayPrice = oSIPrice.cMidWeek;
                                    }
                                    else
                                    {
                                        if (bNowIsWeekend)
                                            iWeekEnds++;
                                        else
                                            iMidWeeks++;

                                        cDayPrice = (iMidWeeks * oSIPrice.cMidWeek) + (iWeekEnds * oSIPrice.cWeekEnd);
                                    }
                                }

                                cDayPrice *= iRooms;

                                if (iRooms == 1)
                                {
                                    // Included places are used up by adults first, then children,
                                    // then infants, and only the remainder is charged. For
                                    // example, 2 included with 3 adults, 1 child and 1 infant
                                    // leaves one extra of each; 2 included with 1 adult and 2
                                    // children leaves one extra child.
                                    short iAdultsIncInPrice = oSIPrice.iAdultsIncInPrice;
                                    short iExtraAdults = iAdults;
                                    short iExtraChilds = iChilds;
                                    short iExtraInfants = iInfants;

                                    for (int j = 0; j < iAdults; j++)
                                    {
                                        if (iAdultsIncInPrice > 0)
                                        {
                                            iAdultsIncInPrice--;
                                            iExtraAdults--;
                                        }
                                    }
                                    for (int j = 0; j < iChilds; j++)
                                    {
                                        if (iAdultsIncInPrice > 0)
                                        {
                                            iAdultsIncInPrice--;
                                            iExtraChilds--;
                                        }
                                    }
                                    for (int j = 0; j < iInfants; j++)
                                    {
                                        if (iAdultsIncInPrice > 0)
                                        {
                                            iAdultsIncInPrice--;
                                            iExtraInfants--;
                                        }
                                    }

                                    if (iExtraAdults > 0)
                                    {
                                        // The first extra adult pays cAddAdult (or the weekend
                                        // rate) and each further extra adult pays the second-extra
                                        // rate. For example, 4 adults with 2 included on a midweek
                                        // night add cAddAdult + 1 × cSecondExtraAdult_MidWeek.
                                        int iSecondExtraAdults = iExtraAdults - 1;
                                        cDayPrice += iWeekEnds * oSIPrice.cAddAdult_Weekend + iMidWeeks * oSIPrice.cAddAdult;
                                        cDayPrice += (iWeekEnds * iSecondExtraAdults) * oSIPrice.cSecondExtraAdult_Weekend + (iMidWeeks * iSecondExtraAdults) * oSIPrice.cSecondExtraAdult_MidWeek;
                                    }
                                    if (iExtraChilds > 0)
                                        cDayPrice += (iWeekEnds * iExtraChilds) * oSIPrice.cChild_Weekend + (iMidWeeks * iExtraChilds) * oSIPrice.cChild;
                                    // Infants are charged cInfant each per night, with no weekend
                                    // or midweek counter involved.
                                    if (iExtraInfants > 0)
                                        cDayPrice += iExtraInfants * oSIPrice.cInfant;
                                }
                                else
                                {
                                    if (iAdults > oSIPrice.iAdultsIncInPrice * iRooms)
                                    {
                                        if (eTariffType != eTariffType_t.Reg)
                                        {
                                            cDayPrice += (iMidWeeks * (iAdults - oSIPrice.iAdultsIncInPrice)) * oSIPrice.cAddAdult * iRooms;
                                            cDayPrice += (iWeekEnds * (iAdults - oSIPrice.iAdultsIncInPrice)) * oSIPrice.cAddAdult_Weekend * iRooms;
                                        }
                                        else
                                        {
                                            cDayPrice += (iMidWeeks * (iAdults - oSIPrice.iAdultsIncInPrice * iRooms)) * oSIPrice.cAddAdult;
                                            cDayPrice += (iWeekEnds * (iAdults - oSIPrice.iAdultsIncInPrice * iRooms)) * oSIPrice.cAddAdult_Weekend;
                                        }
                                    }
                                    if (iRooms > 0 && (iChilds > 0 || iInfants > 0))
                                    {
                                        cDayPrice += (iMidWeeks * iChilds) * oSIPrice.cChild;
                                        cDayPrice += (iWeekEnds * iChilds) * oSIPrice.cChild_Weekend;
                                        cDayPrice += iInfants * oSIPrice.cInfant;
                                    }
                                }
                            }
                            else
                            {
                                // Dorm sub-items are priced per bed, and infants are not charged.
                                // A one-night weekend stay charges adults cOneNightWeekend and
                                // children cDailyRes; a one-night midweek stay charges
                                // cOneNightMidWeek and cDailyRes_Single. Longer stays charge
                                // adults cMidWeek or cWeekEnd and children the single weekend or
                                // midweek columns.
                                if (iNights == 1 && bStartIsWeekend)
                                {
                                    cDayPrice = iAdults * oSIPrice.cOneNightWeekend + iChilds * oSIPrice.cDailyRes;
                                }
                                else if (iNights == 1)
                                {
                                    cDayPrice = iAdults * oSIPrice.cOneNightMidWeek + iChilds * oSIPrice.cDailyRes_Single;
                                }
                                else
                                {
                                    if (bNowIsWeekend)
                                        iWeekEnds++;
                                    else
                                        iMidWeeks++;

                                    cDayPrice = (iAdults * iMidWeeks) * oSIPrice.cMidWeek + (iAdults * iWeekEnds) * oSIPrice.cWeekEnd +
                                                (iChilds * iMidWeeks) * oSIPrice.cSingle_MidWeek + (iChilds * iWeekEnds) * oSIPrice.cSingle_WeekEnd;
                                }
                            }
                        }

                        // cDayPrice is cleared after it is recorded, so a night skipped by the
                        // weekday mask adds 0.
                        lstDayPrice.Add(cDayPrice);
                        cOneRoomPrice += cDayPrice;
                        cDayPrice = 0;
                    }
                }
                catch (Exception ex)
                {
                    // Errors are logged and swallowed; nights priced before the failure stay in
                    // both the total and the list.
                    CLogger.LogErr("CalcSIFullPrice", ex);
                }
                finally
                {
                    _mdb.bKeepConnOpen = false;
                }
            }

            // Applies the rooms-level discount to the total and to every per-night entry; for
            // example, cDiff_Rooms 10 turns 500 into 450. Entries that fail conversion are left as
            // they are. Only the database branch can set the flag.
            if (bInmPrRoomsPriceLevel_is_higher && oRateConfig.cDiff_Rooms > 0)
            {
                cOneRoomPrice *= (1 - (oRateConfig.cDiff_Rooms / 100));
                for (int i = 0; lstDayPrice != null && i < lstDayPrice.Count; i++)
                {
                    decimal cTempP = (decimal)0;
                    try
                    {
                        cTempP = Convert.ToDecimal(lstDayPrice[i]);
                        cTempP = cTempP * (1 - (oRateConfig.cDiff_Rooms / 100));
                        lstDayPrice[i] = cTempP;
                    }
                    catch { }
                }
            }

            return cOneRoomPrice;
        }


        public static decimal CalcSIFullPrice_OneRoom_Delta(CMdb _mdb, CItem a_ResItem, eTariffType_t eTariffType, eOthHu_t eOTH_HU, int iSubItemId, short iPriceLevel, short iCurrency, eBoardBase_t eBoardBase, DateTime dtStart, short iNights, short iAdults, short iChilds, short iInfants, int iActiveWeekDays, ref ArrayList lstDayAdultPrice, ref ArrayList lstDayChildPrice, ref ArrayList lstDayInfantPrice)
        {
            // Each list is reset and pre-filled with one 0 per night so the loop can assign by
            // night index; after an early return the caller gets lists of zeros.
            if (lstDayAdultPrice == null)
                lstDayAdultPrice = new ArrayList();
            else
                lstDayAdultPrice.Clear();
            if (lstDayChildPrice == null)
                lstDayChildPrice = new ArrayList();
            else
                lstDayChildPrice.Clear();
            if (lstDayInfantPrice == null)
                lstDayInfantPrice = new ArrayList();
            else
                lstDayInfantPrice.Clear();
            for (int j = 0; j < iNights; j++)
            {
                lstDayAdultPrice.Add(0);
                lstDayChildPrice.Add(0);
                lstDayInfantPrice.Add(0);
            }

            CSIPrice oSIPrice = new CSIPrice();

            short iMidWeeks = 0;
            short iWeekEnds = 0;
            decimal cDayPrice = 0;
            decimal cOneRoomPrice = 0;

            bool bWeekend_5 = true,
                bWeekend_6 = true,
                bWeekend_7 = false,
                bWeekend_1 = false;
            try
            {
                bWeekend_5 = System.Convert.ToBoolean(_mdb.GetParam(a_ResItem.iItemId, "bWeekend_5"));
                bWeekend_6 = System.Convert.ToBoolean(_mdb.GetParam(a_ResItem.iItemId, "bWeekend_6"));
                bWeekend_7 = System.Convert.ToBoolean(_mdb.GetParam(a_ResItem.iItemId, "bWeekend_7"));
                bWeekend_1 = System.Convert.ToBoolean(_mdb.GetParam(a_ResItem.iItemId, "bWeekend_1"));
            }
            catch
            {
            }

            // BY_ROOM, person-per-night and full-board tariffs, and any eOTH_HU other than None,
            // have no per-person add-ons here and return 0.
            if (eTariffType == eTariffType_t.BY_ROOM || eOTH_HU != eOthHu_t.None)
            {
                oSIPrice.Clear();
                return 0;
            }

            if (eTariffType == eTariffType_t.PersonPerNight)
            {
                return 0;
            }

            if (eTariffType == eTariffType_t.FullBoard)
            {
                return 0;
            }

            // iIdx advances on every night, active or not, so list position i is night i from
            // dtStart.
            int iIdx = 0;
            for (DateTime dtNow = dtStart; dtNow < dtStart.AddDays(iNights); dtNow = dtNow.AddDays(1))
            {
                if (iActiveWeekDays == 0 || ((iActiveWeekDays & (int)Math.Pow(2, (int)(1 + dtNow.DayOfWeek))) > 0))
                {
                    iMidWeeks = 0;
                    iWeekEnds = 0;

                    // Unlike the full calculation, this loads rates for iSubItemId directly at the
                    // given price level, and holidays are not treated as weekend nights.
                    oSIPrice.LoadFromDB(new CDBInterface(_mdb), a_ResItem.bForeignItem ? a_ResItem.iCallCntrItemId : a_ResItem.iItemId, iSubItemId, iPriceLevel, iCurrency, eBoardBase, dtNow, true);

                    // Check if this date is weekend
                    if (!_mdb.IsDorm(iSubItemId))
                    {
                        if (iActiveWeekDays == 0 || ((iActiveWeekDays & (int)Math.Pow(2, (int)(1 + dtNow.DayOfWeek))) > 0))
                        {
                            if (dtNow.DayOfWeek == DayOfWeek.Thursday && bWeekend_5 != false ||
                                dtNow.DayOfWeek == DayOfWeek.Friday && bWeekend_6 != false ||
                                dtNow.DayOfWeek == DayOfWeek.Saturday && bWeekend_7 != false ||
                                dtNow.DayOfWeek == DayOfWeek.Sunday && bWeekend_1 != false)
                            {
                                iWeekEnds++;
                            }
                            else
                            {
                                iMidWeeks++;
                            }
                        }

                        // Records the add-on price of one extra adult, one child and one infant
                        // for this night. The return value sums these per night and does not
                        // depend on iAdults, iChilds or iInfants. For example, a midweek night
                        // with cAddAdult 50, cChild 30 and cInfant 10 stores 50, 30 and 10 and
                        // adds 90.
                        decimal cDayPrice2 = iWeekEnds * oSIPrice.cAddAdult_Weekend + iMidWeeks * oSIPrice.cAddAdult;
                        lstDayAdultPrice[iIdx] = cDayPrice2;
                        cDayPrice += cDayPrice2;

                        cDayPrice2 = iWeekEnds * oSIPrice.cChild_Weekend + iMidWeeks * oSIPrice.cChild;
                        lstDayChildPrice[iIdx] = cDayPrice2;
                        cDayPrice += cDayPrice2;

                        cDayPrice2 = 1 * oSIPrice.cInfant;
                        lstDayInfantPrice[iIdx] = cDayPrice2;
                        cDayPrice += cDayPrice2;
                    }
                    else
                    {
                        // A one-night stay that starts on a weekend stores the one-night weekend
                        // adult rate and the weekend child rate, while the total charges children
                        // cDailyRes. Otherwise the adult entry is the weekend or midweek bed rate
                        // and the child entry is cChild on either day type, while the total
                        // charges children the single-rate columns.
                        if (iNights == 1 &&
                            (dtStart.DayOfWeek == DayOfWeek.Thursday && bWeekend_5 != false ||
                            dtStart.DayOfWeek == DayOfWeek.Friday && bWeekend_6 != false ||
                            dtStart.DayOfWeek == DayOfWeek.Saturday && bWeekend_7 != false ||
                            dtStart.DayOfWeek == DayOfWeek.Sunday && bWeekend_1 != false))
                        {
                            lstDayAdultPrice[iIdx] = oSIPrice.cOneNightWeekend;
                            lstDayChildPrice[iIdx] = oSIPrice.cChild_Weekend;
                            cDayPrice = iAdults * oSIPrice.cOneNightWeekend + iChilds * oSIPrice.cDailyRes;
                        }
                        else
                        {
                            if (iActiveWeekDays == 0 || ((iActiveWeekDays & (int)Math.Pow(2, (int)(1 + dtNow.DayOfWeek))) > 0))
                            {
                                if (dtNow.DayOfWeek == DayOfWeek.Thursday && bWeekend_5 != false ||
                                    dtNow.DayOfWeek == DayOfWeek.Friday && bWeekend_6 != false ||
                                    dtNow.DayOfWeek == DayOfWeek.Saturday && bWeekend_7 != false ||
                                    dtNow.DayOfWeek == DayOfWeek.Sunday && bWeekend_1 != false)
                                {
                                    iWeekEnds++;
                                }
                                else
                                {
                                    iMidWeeks++;
                                }

                                lstDayAdultPrice[iIdx] = (iMidWeeks * oSIPrice.cMidWeek + iWeekEnds * oSIPrice.cWeekEnd);
                                lstDayChildPrice[iIdx] = (iMidWeeks * oSIPrice.cChild + iWeekEnds * oSIPrice.cChild);
                            }

                            cDayPrice = (iAdults * iMidWeeks) * oSIPrice.cMidWeek + (iAdults * iWeekEnds) * oSIPrice.cWeekEnd +
                                        (iChilds * iMidWeeks) * oSIPrice.cSingle_MidWeek + (iChilds * iWeekEnds) * oSIPrice.cSingle_WeekEnd;
                        }
                    }

                    // Night totals accumulate into the return value, and cDayPrice is cleared so
                    // the next night starts from 0.
                    cOneRoomPrice += cDayPrice;
                    cDayPrice = 0;
                }

                iIdx++;
            }

            return cOneRoomPrice;
        }

    }
}
