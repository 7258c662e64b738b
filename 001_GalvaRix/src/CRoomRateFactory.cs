/*
 * Computes room charges for a reservation item from database-backed price lists, item parameters
 * and, for one price level, a remote price service. GetPrice_MultiRooms splits the guests over the
 * rooms with GroupRes_DevideGuestsToRooms and prices each distinct occupancy through the
 * GetPrice_OneRoom overloads, which supply an empty day-price list and a single-night flag before
 * the main overload runs. The main overload maps the price level through the rate configuration.
 * At INTERNET_PRICE_LEVEL it takes the service price and adjusts it for currency and VAT; at any
 * other level it walks the nights, reloading the price list per date and choosing midweek,
 * weekend, one-night, single, extra-guest or dorm rates. GetPrice_DayUse prices a timed stay from
 * a price list stored as text, and GetPrice_OneRoom_Delta breaks out per-night extra adult, child
 * and infant charges. All database access goes through the one interface given to the constructor.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace GalvaRix
{
  public class CRoomRateFactory
  {
    /// <summary>
    /// Room price level at which GetPrice_OneRoom takes prices from the internet price service
    /// instead of the stored price lists. It is a public static field and is not readonly, so any
    /// code can change it for every instance at once.
    /// </summary>
    public static int INTERNET_PRICE_LEVEL = 254;
    /// <summary>
    /// Source of parameters, price lists, sub-item records, holidays, exchange rates and the
    /// internet price call. It is set once in the constructor and used by every method.
    /// </summary>
    private EldeTro.BCDBInterface _DBInterface;

    public CRoomRateFactory(EldeTro.BCDBInterface DBInterface)
    {
      _DBInterface = DBInterface;
    }

    /// <summary>
    /// Returns the total room charge for iRooms rooms that share the given guest totals. The result
    /// is 0 when the item ignores price lists or iRooms is 0. One room goes straight to
    /// GetPrice_OneRoom, and more rooms have their guests split first. sRestrictionRemark is handed
    /// to every GetPrice_OneRoom call made here, so it ends with the remark of the last call that
    /// actually ran.
    /// </summary>
    public decimal GetPrice_MultiRooms(EldeTro.CItem ResItem,
                                       bool            bPriceWithNoVat,
                                       bool            bClientNoVat,
                                       EldeTro.eTariffType_t  eTariffType,
                                       EldeTro.eOthHu_t       eOTH_HU,
                                       int             iSubItemId,
                                       Int16           iPriceLevel,
                                       Int16           iCurrency,
                                       EldeTro.eBoardBase_t   eBoadrBase,
                                       DateTime        dtStart,
                                       Int16           iNights,
                                       Int16           iAdults,
                                       Int16           iChilds,
                                       Int16           iInfants,
                                       Int16           iRooms,
                                       Int32           iActiveWeekDays,
                                       ref string      sRestrictionRemark)
    {
      decimal l_cRetVal = 0;
      
      bool bIgnorePriceLists=false;
      try
      {
        // The parameter counts as set only when its text equals true.ToString(), which is "True".
        // Any other text, or an exception from the lookup, leaves the price lists in use.
        bIgnorePriceLists=_DBInterface.GetParam(ResItem.iItemId, "bIgnorePriceLists") == (true).ToString();
      }
      catch
      {
      }
      if (bIgnorePriceLists)
      {
        return 0;
      }

      // The configuration for this item and the requested level supplies the room price level that
      // replaces iPriceLevel. GetPrice_OneRoom loads the configuration again with the level that
      // was already replaced.
      CRateConfig l_oConfig = new CRateConfig(_DBInterface);
      l_oConfig.LoadFromDB(ResItem.iItemId, iPriceLevel);

      iPriceLevel = (Int16)l_oConfig.iPriceLevel_Rooms;


      // Zero rooms give 0. A negative count falls to the last branch, where Array.CreateInstance
      // throws for a negative length.
      if (iRooms == 0)
      {
        l_cRetVal = 0;
      }
      else if (iRooms == 1)
      {
        return GetPrice_OneRoom(ResItem,
                                bPriceWithNoVat,
                                bClientNoVat,
                                eTariffType,
                                eOTH_HU,
                                iSubItemId,
                                iPriceLevel,
                                iCurrency,
                                eBoadrBase,
                                dtStart,
                                iNights,
                                iAdults,
                                iChilds,
                                iInfants,
                                iActiveWeekDays,
                                ref sRestrictionRemark);
      }
      else
      {
        Array l_aAdults = null;
        Array l_aChilds = null;
        Array l_aInfants = null;
        // Room 0 always gets the largest share of each guest type it receives, because the
        // round-robin split starts there.
        GroupRes_DevideGuestsToRooms(ref l_aAdults, ref l_aChilds, ref l_aInfants, iAdults, iChilds, iInfants, iRooms);

        // Only the daily tariff prices every room separately. Any other tariff type returns the
        // price of room 0's occupancy on its own.
        if (eTariffType == EldeTro.eTariffType_t.Daily)
        {
          Dictionary<string, decimal> l_dicPrices = new Dictionary<string, decimal>();

          for (int iCntr_Rooms = 0; iCntr_Rooms < iRooms; iCntr_Rooms++)
          {
            decimal l_cTmpPrice = 0;
            // The cache key joins the sub-item and the three guest counts, so rooms with the same
            // occupancy are priced only once. With 5 adults in 3 rooms the occupancies are 2, 2
            // and 1: this makes two GetPrice_OneRoom calls, and the first result is added twice.
            string l_sKey = String.Format("{0}~{1}~{2}~{3}", iSubItemId, Convert.ToInt16(l_aAdults.GetValue(iCntr_Rooms)), Convert.ToInt16(l_aChilds.GetValue(iCntr_Rooms)), Convert.ToInt16(l_aInfants.GetValue(iCntr_Rooms)));

            if (l_dicPrices.ContainsKey(l_sKey))
            {
              l_cTmpPrice = l_dicPrices[l_sKey];
            }
            else
            {
              l_cTmpPrice = GetPrice_OneRoom(ResItem,
                                             bPriceWithNoVat,
                                             bClientNoVat,
                                             eTariffType,
                                             eOTH_HU,
                                             iSubItemId,
                                             iPriceLevel,
                                             iCurrency,
                                             eBoadrBase,
                                             dtStart,
                                             iNights,
                                             Convert.ToInt16(l_aAdults.GetValue(iCntr_Rooms)),
                                             Convert.ToInt16(l_aChilds.GetValue(iCntr_Rooms)),
                                             Convert.ToInt16(l_aInfants.GetValue(iCntr_Rooms)),
                                             iActiveWeekDays,
                                             ref sRestrictionRemark);

              l_dicPrices.Add(l_sKey, l_cTmpPrice);
            }


            // Each room's price is added to the total, whether it came from the cache or from a
            // new call.
            l_cRetVal += l_cTmpPrice;
          }
        }
        else
        {
          // Only room 0's occupancy is priced here, and the result is not multiplied by the room
          // count.
          l_cRetVal = GetPrice_OneRoom(ResItem,
                                       bPriceWithNoVat,
                                       bClientNoVat,
                                       eTariffType,
                                       eOTH_HU,
                                       iSubItemId,
                                       iPriceLevel,
                                       iCurrency,
                                       eBoadrBase,
                                       dtStart,
                                       iNights,
                                       Convert.ToInt16(l_aAdults.GetValue(0)),
                                       Convert.ToInt16(l_aChilds.GetValue(0)),
                                       Convert.ToInt16(l_aInfants.GetValue(0)),
                                       iActiveWeekDays,
                                       ref sRestrictionRemark);
        }
      }

      return l_cRetVal;
    }
    /// <summary>
    /// Fills three Int32 arrays of length iRooms with per-room counts, handing out guests one at a
    /// time. A single offset runs across all three categories, so children start in the room after
    /// the last adult and infants start after the last child. Example: 5 adults, 2 children and 3
    /// rooms give adults [2,2,1] and leave the offset at 2. Children then go to rooms 2 and 0,
    /// giving [1,0,1]. With iRooms 0 and any guest, GetValue(0) throws.
    /// </summary>
    public void GroupRes_DevideGuestsToRooms(ref Array aAdults, ref Array aChilds, ref Array aInfants,
                                     Int16 iAdults, Int16 iChilds, Int16 iInfants, Int16 iRooms)
    {
      Int32 l_iTmp;
      Int32 l_iTmp_Offset=0;

      // The counts are boxed Int32 values, reached through Array.GetValue and SetValue.
      // GetPrice_MultiRooms converts each one back to Int16.
      aAdults = Array.CreateInstance(typeof(Int32), iRooms);
      for (int iCntr_Rooms = 0; iCntr_Rooms < iRooms; iCntr_Rooms++)
      {
        aAdults.SetValue(0, iCntr_Rooms);
      }

      aChilds = Array.CreateInstance(typeof(Int32), iRooms);
      for (int iCntr_Rooms = 0; iCntr_Rooms < iRooms; iCntr_Rooms++)
      {
        aChilds.SetValue(0, iCntr_Rooms);
      }

      aInfants = Array.CreateInstance(typeof(Int32), iRooms);
      for (int iCntr_Rooms = 0; iCntr_Rooms < iRooms; iCntr_Rooms++)
      {
        aInfants.SetValue(0, iCntr_Rooms);
      }


      //Divide Adults
      l_iTmp = Convert.ToInt32(iAdults);
      // Each pass adds one adult to the room at the offset and wraps the offset back to 0 after
      // the last room.
      while (l_iTmp > 0)
      {
        aAdults.SetValue(Convert.ToInt32(aAdults.GetValue(l_iTmp_Offset)) + 1, l_iTmp_Offset);
        l_iTmp--;
        l_iTmp_Offset++;
        if (l_iTmp_Offset >= aAdults.Length)
        {
          l_iTmp_Offset = 0;
        }
      }

      //Divide Childs
      l_iTmp = Convert.ToInt32(iChilds);
      // The offset is not reset here, so children continue from the room after the last adult.
      while (l_iTmp > 0)
      {
        aChilds.SetValue(Convert.ToInt32(aChilds.GetValue(l_iTmp_Offset)) + 1, l_iTmp_Offset);
        l_iTmp--;
        l_iTmp_Offset++;
        if (l_iTmp_Offset >= aChilds.Length)
        {
          l_iTmp_Offset = 0;
        }
      }

      //Divide Infants
      l_iTmp = Convert.ToInt32(iInfants);
      // Infants likewise continue from where the children stopped.
      while (l_iTmp > 0)
      {
        aInfants.SetValue(Convert.ToInt32(aInfants.GetValue(l_iTmp_Offset)) + 1, l_iTmp_Offset);
        l_iTmp--;
        l_iTmp_Offset++;
        if (l_iTmp_Offset >= aInfants.Length)
        {
          l_iTmp_Offset = 0;
        }
      }

    }

    /// <summary>
    /// Prices a day-use stay between dtStart and dtEnd. The sub-item's node gives a base price that
    /// covers iMinutesInPrice minutes, and every further interval that starts before dtEnd adds
    /// cPriceEachInterval. Example: with 120 included minutes and 60-minute intervals, a 10:00 to
    /// 13:30 stay checks 12:00 and 13:00, both before the end, so two intervals are added. Ending
    /// at 12:00 adds none. A sub-item with no node gives 0.
    /// </summary>
    public decimal GetPrice_DayUse(EldeTro.CItem a_ResItem,
                              Int32 iSubItemId, Int16 iCurrency,
                              DateTime dtStart, DateTime dtEnd)
    {
      decimal l_cRetVal = 0;
      // The day-use price list is one text record per item, selected by the DayUsePriceList
      // reference type and reference id 1. It is parsed into nodes keyed by sub-item id.
      CtblTextLine l_oCfg = new CtblTextLine(_DBInterface);
      l_oCfg.iItemId = a_ResItem.iItemId;
      l_oCfg.etblTextRefType = EldeTro.etblTextRefType_t.DayUsePriceList;
      l_oCfg.iRefId = 1;
      l_oCfg.LoadFromDB();

      CDayUsePriceList l_oPriceList = new CDayUsePriceList();
      l_oPriceList.FromString(l_oCfg.sText);
      CDayUsePriceListNode l_oCurNode = l_oPriceList.GetNode(iSubItemId);

      if (l_oCurNode != null)
      {
        l_cRetVal = l_oCurNode.cPrice;

        // Interval counting starts at the end of the included time. A node whose
        // iMinutesExtraInterval is 0 or less charges only the base price.
        DateTime l_dtTmp = dtStart.AddMinutes(Convert.ToDouble(l_oCurNode.iMinutesInPrice));
        // With iMinutesExtraInterval of 0 or less, no extra intervals are added.
        while (l_dtTmp < dtEnd && l_oCurNode.iMinutesExtraInterval > 0)
        {
          l_cRetVal += l_oCurNode.cPriceEachInterval;

          l_dtTmp = l_dtTmp.AddMinutes(Convert.ToDouble(l_oCurNode.iMinutesExtraInterval));
        }
      }

      return l_cRetVal;
    }

    /// <summary>
    /// Overload that hands the chain a fresh list for the per-night prices and does not return that
    /// list to the caller.
    /// </summary>
    public decimal GetPrice_OneRoom(EldeTro.CItem a_ResItem,
                                     bool bPriceWithNoVat,
                                     bool bClientNoVat,
                                     EldeTro.eTariffType_t  eTariffType,
                                     EldeTro.eOthHu_t       eOTH_HU,
                                     Int32           iSubItemId,
                                     Int16           iPriceLevel,
                                     Int16           iCurrency,
                                     EldeTro.eBoardBase_t   eBoardBase,
                                     DateTime        dtStart,
                                     Int16           iNights,
                                     Int16           iAdults,
                                     Int16           iChilds,
                                     Int16           iInfants,
                                     Int32           iActiveWeekDays,
                                     ref string      sRestrictionRemark)
    {
      ArrayList l_lstDayPrice = new ArrayList();

      return GetPrice_OneRoom(a_ResItem,
                              bPriceWithNoVat,
                              bClientNoVat,
                              eTariffType,
                              eOTH_HU,
                              iSubItemId,
                              iPriceLevel,
                              iCurrency,
                              eBoardBase,
                              dtStart,
                              iNights,
                              iAdults,
                              iChilds,
                              iInfants,
                              iActiveWeekDays,
                              ref l_lstDayPrice,
                              ref sRestrictionRemark);
    }
    /// <summary>
    /// Passes bIsSingleNight as true exactly when iNights is 1, so one-night rates apply to
    /// one-night stays.
    /// </summary>
    public decimal GetPrice_OneRoom(EldeTro.CItem a_ResItem,
                                    bool bPriceWithNoVat,
                                    bool bClientNoVat,
                                    EldeTro.eTariffType_t  eTariffType,
                                    EldeTro.eOthHu_t       eOTH_HU,
                                    Int32           iSubItemId,
                                    Int16           iPriceLevel,
                                    Int16           iCurrency,
                                    EldeTro.eBoardBase_t   eBoardBase,
                                    DateTime        dtStart,
                                    Int16           iNights,
                                    Int16           iAdults,
                                    Int16           iChilds,
                                    Int16           iInfants,
                                    Int32           iActiveWeekDays,
                                    ref ArrayList   lstDayPrice,
                                    ref string      sRestrictionRemark)
    {
      return GetPrice_OneRoom(a_ResItem,
                              bPriceWithNoVat,
                              bClientNoVat,
                              eTariffType,
                              eOTH_HU,
                              iSubItemId,
                              iPriceLevel,
                              iCurrency,
                              eBoardBase,
                              dtStart,
                              iNights,
                              iAdults,
                              iChilds,
                              iInfants,
                              iActiveWeekDays,
                              ref lstDayPrice,
                              (iNights == 1),
                              ref sRestrictionRemark);
    }
    /// <summary>
    /// Main price calculation for one room and one occupancy. It returns the total charge and
    /// appends per-night prices to lstDayPrice without clearing it first. A mapped level equal to
    /// INTERNET_PRICE_LEVEL is priced by the internet service. Any other level is priced night by
    /// night from the stored lists, and a price-level override can then apply a percentage discount
    /// to both the total and the list.
    /// </summary>
    public decimal GetPrice_OneRoom   (EldeTro.CItem a_ResItem,
                                       bool            bPriceWithNoVat,
                                       bool            bClientNoVat,
                                       EldeTro.eTariffType_t  eTariffType,
                                       EldeTro.eOthHu_t       eOTH_HU,
                                       Int32           iSubItemId,
                                       Int16           iPriceLevel,
                                       Int16           iCurrency,
                                       EldeTro.eBoardBase_t   eBoardBase,
                                       DateTime        dtStart,
                                       Int16           iNights,
                                       Int16           iAdults,
                                       Int16           iChilds,
                                       Int16           iInfants,
                                       Int32           iActiveWeekDays,
                                       ref ArrayList   lstDayPrice,
                                       bool            bIsSingleNight,
                                       ref string      sRestrictionRemark)
    {
      CSIPrice l_SI = new CSIPrice();
      
      Int16 l_iMultiplyBy = 1;
      // Midweek and weekend night counters. They are reset for every night, so each holds 0 or 1
      // and each night is priced on its own.
      Int16 l_iEveryDayCntr = 0, l_iWeakEndsCntr = 0;

      decimal l_cTmpPrice = 0;
      decimal l_cRetVal = 0;

      // Set only when the price level record supplies an override below. It decides whether
      // cDiff_Rooms is applied at the end.
      Boolean l_bPriceLevel_Ovrd = false;
      CRateConfig l_oConfig = new CRateConfig(_DBInterface);
      l_oConfig.LoadFromDB(a_ResItem.iItemId, iPriceLevel);

      // From here on, iPriceLevel is the room level from the configuration, not the value the
      // caller passed.
      iPriceLevel = (Int16)l_oConfig.iPriceLevel_Rooms;

      if (iPriceLevel == INTERNET_PRICE_LEVEL)
      {
        #region Calc Internet price_level
        decimal l_cTmpPrice_new = 0;
        string l_sRestrictionRemark_new = string.Empty;
        // The array starts with iNights zeros but is replaced by the service's array, which can be
        // null or a different length. The code below checks both.
        decimal[] l_acDayPrice_new = new decimal[iNights];

        // As with the other flags here, this is true only when the parameter text equals "True".
        bool bUse_CountryCurrency = _DBInterface.GetParam(a_ResItem.iItemId, "bInternetPriceList_Use_CountryCurrency") == (true).ToString();

        Int16 iCountryCurrency = 0;
        decimal cCountryCurrency_Exch = 1;
        decimal cVat = 0;
        Int16 iCurrency_TO_SEND = iCurrency;
        bool bCurrencyUse_CountryCurrency = false;
        try
        {
          // A missing or unreadable country currency leaves 0.
          iCountryCurrency = Convert.ToInt16(_DBInterface.GetParam(a_ResItem.iItemId, "iCountryCurrency"));
        }
        catch
        { 
        }


        // When country-currency pricing is on and the requested currency differs, the service is
        // asked for prices in the country currency, and the result is converted back below.
        if (bUse_CountryCurrency && iCurrency != iCountryCurrency)
        {
          //We are asked to change currency. Use CtryCurrency
          iCurrency_TO_SEND = iCountryCurrency;
          bCurrencyUse_CountryCurrency = true;
          try
          {
            // The rate comes from the first row of today's exchange-rate table, in the column
            // "cExchangeRate_" followed by the requested currency. If this lookup fails, the rate
            // stays 1.
            cCountryCurrency_Exch = Convert.ToDecimal(_DBInterface.dsExchangeRates(DateTime.Today).Tables[0].Rows[0][string.Concat("cExchangeRate_", iCurrency.ToString())]);
          }
          catch
          {
          }
        }

        try
        {
          // VAT is a percentage read from the invoice item's parameters, not from the reservation
          // item's. A failed read leaves 0, so the VAT divisions then leave prices unchanged.
          cVat = Convert.ToDecimal(_DBInterface.GetParam(a_ResItem.iInvoiceItemId, "cVat"));
        }
        catch
        {
        }

        try
        {
          // The service returns the total, a restriction remark and the per-night prices for this
          // occupancy, board basis and stay, in the currency sent.
          RalteRia.Data.Response.wsSIPrice_Response l_SIPriceResp = _DBInterface.GetSIInternetPrice_2((int)a_ResItem.iItemId,
                                                                                                      iSubItemId,
                                                                                                      iAdults, iChilds, iInfants,
                                                                                                      (Int16)eBoardBase,
                                                                                                      dtStart, iNights,
                                                                                                      iCurrency_TO_SEND);
          l_cRetVal = l_SIPriceResp.cPrice;
          // The remark is kept in both variables, so the assignment after the region preserves it
          // when the call succeeds.
          sRestrictionRemark = l_sRestrictionRemark_new = l_SIPriceResp.sErrDesc;
          l_acDayPrice_new = l_SIPriceResp.acDayPrice;

          l_cTmpPrice_new = l_cRetVal;
          // A positive mask replaces the service total with the sum of the selected nights only.
          // Bit 1 + DayOfWeek marks a day: Sunday is 2, Monday 4, and so on up to Saturday 128. A
          // mask of 130 keeps only Saturdays and Sundays. Nights beyond the end of the returned
          // array add nothing.
          if (iActiveWeekDays > 0)
          {
            //The user asked to calclute only specific days of the week. Lets recalculate the price.
            l_cTmpPrice_new = 0;
            Int32 i = 0;
            for (DateTime dtCurDate = dtStart; dtCurDate < dtStart.AddDays(iNights); dtCurDate = dtCurDate.AddDays(1))
            {
              if (l_acDayPrice_new != null && i < l_acDayPrice_new.Length && (iActiveWeekDays & Convert.ToInt32(Math.Pow(2, 1 + (int)dtCurDate.DayOfWeek))) > 0)
              {
                l_cTmpPrice_new += l_acDayPrice_new[i];
              }

              i++;
            }
          }

          // The price came back in the country currency and is divided by the exchange rate of the
          // asked currency. A rate of 0 gives a price of 0. A rate of 1, also the default kept
          // when the rate lookup failed, leaves the value unconverted.
          if (bCurrencyUse_CountryCurrency)
          {
            if (cCountryCurrency_Exch != 0)
            {
              l_cTmpPrice_new = l_cTmpPrice_new / cCountryCurrency_Exch;
            }
            else
            {
              l_cTmpPrice_new = 0;
            }
          }

          // VAT is always removed when the price must exclude it. Otherwise it is removed only for
          // a client exempt from VAT. With cVat 17, 117 becomes 117 / 1.17 = 100.
          if (!bPriceWithNoVat)
          {
            if (bClientNoVat)
            {
              l_cTmpPrice_new = l_cTmpPrice_new / (1 + (cVat / 100));
            }
          }
          else
          {
            l_cTmpPrice_new = l_cTmpPrice_new / (1 + (cVat / 100));
          }

          l_cRetVal = l_cTmpPrice_new;

          // Every returned night is converted the same way as the total and then appended,
          // including nights the mask left out of the total. The list can therefore sum to more
          // than the returned value.
          if (l_acDayPrice_new != null)
          {
            for (int i = 0; i < l_acDayPrice_new.Length; i++)
            {
              try
              {
                // An entry that cannot be converted is recorded as 0, so the list keeps one item
                // per returned night.
                l_cTmpPrice_new = Convert.ToDecimal(l_acDayPrice_new.GetValue(i));
              }
              catch
              {
                l_cTmpPrice_new = 0;
              }

              if (bCurrencyUse_CountryCurrency)
              {
                if (cCountryCurrency_Exch != 0)
                {
                  l_cTmpPrice_new = l_cTmpPrice_new / cCountryCurrency_Exch;
                }
                else
                {
                  l_cTmpPrice_new = 0;
                }
              }

              if (!bPriceWithNoVat)
              {
                if (bClientNoVat)
                {
                  l_cTmpPrice_new = l_cTmpPrice_new / (1 + (cVat / 100));
                }
              }
              else
              {
                l_cTmpPrice_new = l_cTmpPrice_new / (1 + (cVat / 100));
              }

              lstDayPrice.Add(l_cTmpPrice_new);
            }
          }
        }
        catch
        {
          // On any failure the result keeps whatever l_cRetVal held when the exception was raised,
          // which is 0 if the service call itself failed.
          l_cTmpPrice_new = 0;
        }

        // If the call failed before the remark was read, the new remark is still empty and the
        // caller's remark is cleared.
        sRestrictionRemark = l_sRestrictionRemark_new;
        #endregion
      }
      else
      {
        try
        {
          // By default only Thursday and Friday nights count as weekend, and each parameter read
          // that succeeds overrides its default. If one read throws, the later flags keep their
          // defaults and holiday pricing stays off, because its read is nested after them.
          bool bWeekend_5 = true;
          bool bWeekend_6 = true;
          bool bWeekend_7 = false;
          bool bWeekend_1 = false;

          bool bHolidaysWeekendPrice = false;
          // Holidays are looked up only when holiday weekend pricing is enabled; otherwise no
          // night counts as a holiday.
          bool bIsHoliday = false;

          try
          {
            bWeekend_5 = Convert.ToBoolean(_DBInterface.GetParam(a_ResItem.iItemId, "bWeekend_5"));
            bWeekend_6 = Convert.ToBoolean(_DBInterface.GetParam(a_ResItem.iItemId, "bWeekend_6"));
            bWeekend_7 = Convert.ToBoolean(_DBInterface.GetParam(a_ResItem.iItemId, "bWeekend_7"));
            bWeekend_1 = Convert.ToBoolean(_DBInterface.GetParam(a_ResItem.iItemId, "bWeekend_1"));

            try
            {
              bHolidaysWeekendPrice = _DBInterface.GetParam(a_ResItem.iItemId, "bHolidaysWeekendPrice") == (true).ToString();
            }
            catch
            {
            }
          }
          catch
          {
          }

          RalteRia.Data.Cache.bxSubItems l_bxCurSubItem = _DBInterface.SubItems(a_ResItem.iItemId, iSubItemId);
          // A sub-item with a positive price mirror is priced from the mirror's price list. Its
          // own record still decides whether dorm pricing applies.
          Int32 l_iSubItemId_4_Price = l_bxCurSubItem.iSIPriceMirror > 0 ? l_bxCurSubItem.iSIPriceMirror : l_bxCurSubItem.iSubItemId;

          //Price Level Diff
          try
          {
            // The price level record is looked up under the parent item. If it is active and has
            // parameters, they are parsed over l_oConfig. A non-negative room level from them
            // replaces iPriceLevel and enables the cDiff_Rooms discount. Any failure leaves both
            // the level and the flag unchanged.
            EldeTro.Cache.bxPriceLevels l_bxPriceLevel = _DBInterface.PriceLevels(a_ResItem.iParentItemId, iPriceLevel);
            if (l_bxPriceLevel.bActive && !string.IsNullOrEmpty(l_bxPriceLevel.sParams))
            {
              l_oConfig.FromString(l_bxPriceLevel.sParams);
              if (l_oConfig.iPriceLevel_Rooms >= 0)
              {
                iPriceLevel = Convert.ToInt16(l_oConfig.iPriceLevel_Rooms);
                l_bPriceLevel_Ovrd = true;
              }
            }
          }
          catch
          {
          }

          //Read Price_List
          if (!(eTariffType == EldeTro.eTariffType_t.Compliment ||
                eOTH_HU != EldeTro.eOthHu_t.None))
          {
            // A foreign item reads its prices under its call-centre item id. This load at dtStart
            // serves the exact tariffs below, and the nightly loop reloads the list for each date.
            l_SI.LoadFromDB(_DBInterface, a_ResItem.bForeignItem ? a_ResItem.iCallCntrItemId : a_ResItem.iItemId, l_iSubItemId_4_Price, iPriceLevel, iCurrency, eBoardBase, dtStart, true);
          }

          // Complimentary tariffs and any eOTH_HU other than None cost 0. This return and the
          // exact-tariff returns add nothing to lstDayPrice and skip the override discount.
          if ((eTariffType == EldeTro.eTariffType_t.Compliment || eOTH_HU != EldeTro.eOthHu_t.None))
          {
            l_SI.Clear();
            return 0;

          }
          else if (eTariffType == EldeTro.eTariffType_t.ENExact)
          {
            return l_SI.cPersonRate;
          }
          else if (eTariffType == EldeTro.eTariffType_t.SIExact)
          {
            // For SIExact, a non-dorm room with exactly one adult takes the single daily rate.
            // Dorms and all other occupancies take cDailyRes.
            if (!l_bxCurSubItem.bDorm)
            {
              if (iAdults == 1)
              {
                return l_SI.cDailyRes_Single;
              }
              else
              {
                return l_SI.cDailyRes;
              }
            }
            else
            {
              return l_SI.cDailyRes;
            }
          }

          // Each night from dtStart up to, but not including, dtStart plus iNights is handled
          // once. Nights outside the mask still add an entry of 0 to lstDayPrice.
          for (DateTime dtCurDate = dtStart; dtCurDate < dtStart.AddDays(iNights); dtCurDate = dtCurDate.AddDays(1))
          {
            if (bHolidaysWeekendPrice)
            {
              // A night is a holiday when the parent item's holiday table for that date has any
              // row.
              bIsHoliday = _DBInterface.dsHolidays(a_ResItem.iParentItemId, dtCurDate).Tables[0].Rows.Count > 0;
            }

            // A mask of 0 selects every day. Otherwise the night's bit, 2 to the power of 1 +
            // DayOfWeek, must be set.
            if (iActiveWeekDays == 0 || (iActiveWeekDays & Convert.ToInt32(Math.Pow(2, 1 + (int)dtCurDate.DayOfWeek))) > 0)
            {
              l_iWeakEndsCntr = l_iEveryDayCntr = 0;
              bool l_bWeekendPriceSet = false;

              //Load Price_List
              l_SI.LoadFromDB(_DBInterface, a_ResItem.bForeignItem ? a_ResItem.iCallCntrItemId : a_ResItem.iItemId, l_iSubItemId_4_Price, iPriceLevel, iCurrency, eBoardBase, dtCurDate, true);

              // Non-dorm rooms are priced per room, with extra-guest charges added. Dorm rooms are
              // priced per person further down.
              if (!l_bxCurSubItem.bDorm)
              {
                // The single rates apply when the room holds exactly one guest of any kind.
                if ((iAdults + iChilds + iInfants) == 1)
                {
                  #region Single
                  // With one night, dtStart is the night being priced, so its weekday and holiday
                  // status decide the weekend rate. bIsSingleNight then picks the one-night
                  // variant.
                  if (iNights == 1)
                  {
                    if ((bHolidaysWeekendPrice && bIsHoliday)
                      || (dtStart.DayOfWeek == DayOfWeek.Thursday && bWeekend_5)
                      || (dtStart.DayOfWeek == DayOfWeek.Friday && bWeekend_6)
                      || (dtStart.DayOfWeek == DayOfWeek.Saturday && bWeekend_7)
                      || (dtStart.DayOfWeek == DayOfWeek.Sunday && bWeekend_1))
                    {
                      l_cTmpPrice = bIsSingleNight ? l_SI.cSingle_WeekEnd_OneNight : l_SI.cSingle_WeekEnd;
                      l_bWeekendPriceSet = true;
                    }
                  }
                  if (!l_bWeekendPriceSet)
                  {
                    if (iNights == 1)
                    {
                      l_iEveryDayCntr = 1;
                      l_cTmpPrice = bIsSingleNight ? l_SI.cSingle_MidWeek_OneNight : l_SI.cSingle_MidWeek;
                    }
                    else
                    {
                      if (iActiveWeekDays == 0 || (iActiveWeekDays & Convert.ToInt32(Math.Pow(2, 1 + (int)dtCurDate.DayOfWeek))) > 0)
                      {
                        if ((bHolidaysWeekendPrice && bIsHoliday)
                          || (dtCurDate.DayOfWeek == DayOfWeek.Thursday && bWeekend_5)
                          || (dtCurDate.DayOfWeek == DayOfWeek.Friday && bWeekend_6)
                          || (dtCurDate.DayOfWeek == DayOfWeek.Saturday && bWeekend_7)
                          || (dtCurDate.DayOfWeek == DayOfWeek.Sunday && bWeekend_1))
                        {
                          l_iWeakEndsCntr++;
                        }
                        else
                        {
                          l_iEveryDayCntr++;
                        }
                      }

                      // The single rate for the night's kind is charged. Example: a Friday with
                      // bWeekend_6 set counts as one weekend night and costs cSingle_WeekEnd. If
                      // both single rates give 0, the block below falls back to the double rates
                      // cMidWeek and cWeekEnd.
                      l_cTmpPrice = l_iEveryDayCntr * l_SI.cSingle_MidWeek + l_iWeakEndsCntr * l_SI.cSingle_WeekEnd;

                      // restrictions -->
                      if (l_cTmpPrice == 0)
                        l_cTmpPrice = l_iEveryDayCntr * l_SI.cMidWeek +
                                      l_iWeakEndsCntr * l_SI.cWeekEnd;
                      // <-- end
                    }
                  }
                  #endregion
                }
                else
                {
                  #region Couples (and above)
                  // For two or more guests, a one-night weekend stay sets the weekend counter, so
                  // the extra-guest charges below use weekend rates.
                  if (iNights == 1)
                  {
                    if ((bHolidaysWeekendPrice && bIsHoliday)
                      || (dtStart.DayOfWeek == DayOfWeek.Thursday && bWeekend_5)
                      || (dtStart.DayOfWeek == DayOfWeek.Friday && bWeekend_6)
                      || (dtStart.DayOfWeek == DayOfWeek.Saturday && bWeekend_7)
                      || (dtStart.DayOfWeek == DayOfWeek.Sunday && bWeekend_1))
                    {
                      l_iWeakEndsCntr = 1;
                      // With bIsSingleNight the one-night weekend rate is used, and if that rate
                      // is 0 the plain cWeekEnd applies.
                      l_cTmpPrice = bIsSingleNight ? l_SI.cOneNightWeekend : l_SI.cWeekEnd;
                      // restrictions -->

                      if (l_cTmpPrice == 0)
                        l_cTmpPrice = l_SI.cWeekEnd;
                      // <-- end
                      l_bWeekendPriceSet = true;
                    }
                  }
                  if (!l_bWeekendPriceSet)
                  {
                    if (iNights == 1)
                    {
                      l_iEveryDayCntr = 1;
                      // The same choice for a one-night midweek stay, with cMidWeek as the
                      // fallback when the one-night rate is 0.
                      l_cTmpPrice = bIsSingleNight ? l_SI.cOneNightMidWeek : l_SI.cMidWeek;

                      // restrictions -->
                      if (l_cTmpPrice == 0)
                        l_cTmpPrice = l_SI.cMidWeek;
                      // <-- end
                    }
                    else
                    {
                      if (iActiveWeekDays == 0 || (iActiveWeekDays & Convert.ToInt32(Math.Pow(2, 1 + (int)dtCurDate.DayOfWeek))) > 0)
                      {
                        if ((bHolidaysWeekendPrice && bIsHoliday)
                          || (dtCurDate.DayOfWeek == DayOfWeek.Thursday && bWeekend_5)
                          || (dtCurDate.DayOfWeek == DayOfWeek.Friday && bWeekend_6)
                          || (dtCurDate.DayOfWeek == DayOfWeek.Saturday && bWeekend_7)
                          || (dtCurDate.DayOfWeek == DayOfWeek.Sunday && bWeekend_1))
                        {
                          l_iWeakEndsCntr++;
                        }
                        else
                        {
                          l_iEveryDayCntr++;
                        }
                      }

                      // For several nights, the room rate for the night's kind applies: cMidWeek
                      // or cWeekEnd.
                      l_cTmpPrice = l_iEveryDayCntr * l_SI.cMidWeek +
                                    l_iWeakEndsCntr * l_SI.cWeekEnd;
                    }
                  }
                  #endregion
                }

                l_cTmpPrice = l_cTmpPrice * l_iMultiplyBy;

                if (l_iMultiplyBy == 1)
                {
                  //This arrangment is no adults or only 1
                  //How many adults to include in base price?
                  Int16 l_iAdultToInclude = l_SI.iAdultsIncInPrice;
                  // iAdultsIncInPrice covers guests in order: adults first, then children, then
                  // infants. Each loop takes from one category until either the allowance or the
                  // guests run out. Example: 2 included with 3 adults and 1 child leaves 1 extra
                  // adult and 1 extra child.
                  Int16 l_iTmpAdults = iAdults;
                  Int16 l_iTmpChilds = iChilds;
                  Int16 l_iTmpInfants = iInfants;

                  for (int iCntr_Tmp = 0; iCntr_Tmp < iAdults; iCntr_Tmp++)
                  {
                    if (l_iAdultToInclude > 0)
                    {
                      l_iAdultToInclude -= 1;
                      l_iTmpAdults -= 1;
                    }
                    else
                    {
                      break;
                    }
                  }

                  for (int iCntr_Tmp = 0; iCntr_Tmp < iChilds; iCntr_Tmp++)
                  {
                    if (l_iAdultToInclude > 0)
                    {
                      l_iAdultToInclude -= 1;
                      l_iTmpChilds -= 1;
                    }
                    else
                    {
                      break;
                    }
                  }

                  for (int iCntr_Tmp = 0; iCntr_Tmp < iInfants; iCntr_Tmp++)
                  {
                    if (l_iAdultToInclude > 0)
                    {
                      l_iAdultToInclude -= 1;
                      l_iTmpInfants -= 1;
                    }
                    else
                    {
                      break;
                    }
                  }

                  // The first extra adult costs cAddAdult or cAddAdult_Weekend. Each further extra
                  // adult costs the second-extra-adult rate for the night's kind. Example: 4
                  // adults with 2 included on a midweek night add cAddAdult plus one
                  // cSecondExtraAdult_MidWeek.
                  if (l_iTmpAdults > 0)
                  {
                    Int16 l_iTmpCntr;
                    l_iTmpCntr = l_iTmpAdults;

                    // cAddAdult	= base price for 2nd adult
                    // cAddAdult_Weekend	= base price for 2nd adult in weekend
                    // cChild	= base price for Child
                    // cChild_Weekend	= base price for Child in weekend

                    l_cTmpPrice += l_iWeakEndsCntr * l_SI.cAddAdult_Weekend +
                                   l_iEveryDayCntr * l_SI.cAddAdult;

                    l_iTmpCntr--;

                    l_cTmpPrice += (l_iWeakEndsCntr * (l_iTmpCntr)) * l_SI.cSecondExtraAdult_Weekend +
                                   (l_iEveryDayCntr * (l_iTmpCntr)) * l_SI.cSecondExtraAdult_MidWeek;
                  }
                  // Children beyond the allowance are charged per child, at the child rate for the
                  // night's kind.
                  if (l_iTmpChilds > 0)
                  {
                    l_cTmpPrice += (l_iWeakEndsCntr * l_iTmpChilds) * l_SI.cChild_Weekend +
                                   (l_iEveryDayCntr * l_iTmpChilds) * l_SI.cChild;
                  }

                  // Infants beyond the allowance cost cInfant each for every night this block
                  // runs, whether the night is midweek or weekend.
                  if (l_iTmpInfants > 0)
                  {
                    //Specific price for an infant.
                    l_cTmpPrice += l_iTmpInfants * l_SI.cInfant;
                  }
                }
                else
                {
                  // This branch charges adults beyond iAdultsIncInPrice times the multiplier. The
                  // daily tariff subtracts the scaled allowance, while other tariffs subtract the
                  // plain allowance and scale the charge.
                  if (iAdults > l_SI.iAdultsIncInPrice * l_iMultiplyBy)
                  {
                    if (!eTariffType.Equals(EldeTro.eTariffType_t.Daily))
                    {
                      l_cTmpPrice += (l_iEveryDayCntr * (iAdults - l_SI.iAdultsIncInPrice)) * l_SI.cAddAdult * l_iMultiplyBy +
                                     (l_iWeakEndsCntr * (iAdults - l_SI.iAdultsIncInPrice)) * l_SI.cAddAdult_Weekend * l_iMultiplyBy;
                    }
                    else
                    {
                      l_cTmpPrice += (l_iEveryDayCntr * (iAdults - l_SI.iAdultsIncInPrice * l_iMultiplyBy)) * l_SI.cAddAdult +
                                     (l_iWeakEndsCntr * (iAdults - l_SI.iAdultsIncInPrice * l_iMultiplyBy)) * l_SI.cAddAdult_Weekend;
                    }
                  }

                  // Here every child and infant is charged, with no allowance, once the multiplier
                  // is positive.
                  if (l_iMultiplyBy > 0)
                  {
                    if (iChilds > 0 ||
                        iInfants > 0)
                    {
                      l_cTmpPrice += (l_iEveryDayCntr * iChilds) * l_SI.cChild +
                                     (l_iWeakEndsCntr * iChilds) * l_SI.cChild_Weekend +
                                     (iInfants) * l_SI.cInfant;
                    }
                  }
                }
              }
              else
              {
                #region Dorm
                //Multi Columns
                if (iNights == 1)
                {
                  // A one-night weekend dorm stay charges each adult cOneNightWeekend and each
                  // child cSingle_WeekEnd_OneNight. bIsSingleNight is not consulted for dorms.
                  if ((bHolidaysWeekendPrice && bIsHoliday)
                    || (dtStart.DayOfWeek == DayOfWeek.Thursday && bWeekend_5)
                    || (dtStart.DayOfWeek == DayOfWeek.Friday && bWeekend_6)
                    || (dtStart.DayOfWeek == DayOfWeek.Saturday && bWeekend_7)
                    || (dtStart.DayOfWeek == DayOfWeek.Sunday && bWeekend_1))
                  {
                    l_cTmpPrice = iAdults * l_SI.cOneNightWeekend + iChilds * l_SI.cSingle_WeekEnd_OneNight;
                    l_bWeekendPriceSet = true;
                  }
                }
                if (!l_bWeekendPriceSet)
                {
                  if (iNights == 1)
                  {
                    // A one-night midweek dorm stay uses the one-night midweek rate for adults and
                    // the single one-night midweek rate for children.
                    l_cTmpPrice = iAdults * l_SI.cOneNightMidWeek + iChilds * l_SI.cSingle_MidWeek_OneNight;
                  }
                  else
                  {
                    if (iActiveWeekDays == 0 || (iActiveWeekDays & Convert.ToInt32(Math.Pow(2, 1 + (int)dtCurDate.DayOfWeek))) > 0)
                    {
                      if ((bHolidaysWeekendPrice && bIsHoliday)
                        || (dtCurDate.DayOfWeek == DayOfWeek.Thursday && bWeekend_5)
                        || (dtCurDate.DayOfWeek == DayOfWeek.Friday && bWeekend_6)
                        || (dtCurDate.DayOfWeek == DayOfWeek.Saturday && bWeekend_7)
                        || (dtCurDate.DayOfWeek == DayOfWeek.Sunday && bWeekend_1))
                      {
                        l_iWeakEndsCntr++;
                      }
                      else
                      {
                        l_iEveryDayCntr++;
                      }
                    }

                    // Each dorm night charges every adult cMidWeek or cWeekEnd, and every child
                    // cAddAdult midweek or cChild at the weekend. Infants are not charged in
                    // dorms.
                    l_cTmpPrice = iAdults * l_iEveryDayCntr * l_SI.cMidWeek +
                                  iAdults * l_iWeakEndsCntr * l_SI.cWeekEnd
                                  +
                                  iChilds * l_iEveryDayCntr * l_SI.cAddAdult +
                                  iChilds * l_iWeakEndsCntr * l_SI.cChild;
                  }
                }
                #endregion
              }
            }

            // Every night in the range adds one entry, including masked nights and nights priced
            // at 0. The night price is then reset for the next night.
            lstDayPrice.Add(l_cTmpPrice);
            l_cRetVal += l_cTmpPrice;
            l_cTmpPrice = 0;
          }
        }
        catch (Exception ex)
        {
          // A failure is logged, and the nights summed so far are returned, after any discount
          // below.
          EldeTro.CLogger.LogErr("CalcSIFullPrice", ex);
        }
      }

      // cDiff_Rooms is a percentage discount: 10 turns 200 into 180. Each day price is scaled the
      // same way. A value of zero or less changes nothing.
      if (l_bPriceLevel_Ovrd && l_oConfig.cDiff_Rooms >0)
      {
        //We have price_level difference. And it should be applied
        l_cRetVal = l_cRetVal * (1 - l_oConfig.cDiff_Rooms/100);

        decimal l_cTmpVal;
        for (int i = 0; lstDayPrice != null && i < lstDayPrice.Count; i++)
        {
          l_cTmpVal = 0;
          try
          {
            // An entry that cannot be converted is left as it was.
            l_cTmpVal = Convert.ToDecimal(lstDayPrice[i]);
            l_cTmpVal = l_cTmpVal * (1 - l_oConfig.cDiff_Rooms / 100);
            lstDayPrice[i] = l_cTmpVal;
          }
          catch
          {
          }
        }
      }

      return l_cRetVal;
    }

    /// <summary>
    /// Fills per-night price lists for an extra adult, child and infant, with one item per night
    /// and nights not in the mask left at 0. The total uses the non-dorm charges and the dorm
    /// formulas. It does not look at holidays, price mirroring or the price level override.
    /// </summary>
    public decimal GetPrice_OneRoom_Delta(EldeTro.CItem a_ResItem,
                                     EldeTro.eTariffType_t  eTariffType,
                                     EldeTro.eOthHu_t       eOTH_HU,
                                     Int32           iSubItemId,
                                     Int16           iPriceLevel,
                                     Int16           iCurrency,
                                     EldeTro.eBoardBase_t   eBoardBase,
                                     DateTime        dtStart,
                                     Int16           iNights,
                                     Int16           iAdults,
                                     Int16           iChilds,
                                     Int16           iInfants,
                                     Int32           iActiveWeekDays,
                                     ref ArrayList   lstDayAdultPrice,
                                     ref ArrayList   lstDayChildPrice,
                                     ref ArrayList   lstDayInfantPrice)
    {
      //Set Parameters
      if (lstDayAdultPrice == null)
      {
        // A null list is replaced by a new one, which the caller receives through ref. An existing
        // list is emptied so that earlier nights do not carry over.
        lstDayAdultPrice = new ArrayList();
      }
      else
      {
        lstDayAdultPrice.Clear();
      }

      if (lstDayChildPrice == null)
      {
        lstDayChildPrice = new ArrayList();
      }
      else
      {
        lstDayChildPrice.Clear();
      }

      if (lstDayInfantPrice == null)
      {
        lstDayInfantPrice = new ArrayList();
      }
      else
      {
        lstDayInfantPrice.Clear();
      }

      // Each list ends with exactly iNights entries, which start as boxed Int32 zeros. Nights that
      // are never priced keep those zeros, so readers should convert entries rather than cast them
      // to decimal.
      for (int iCntr_Nights=0; iCntr_Nights<iNights; iCntr_Nights++)
      {
        lstDayAdultPrice.Add(0);
        lstDayChildPrice.Add(0);
        lstDayInfantPrice.Add(0);
      }
      //Set Parameters Eof

      CSIPrice l_SI = new CSIPrice();

      Int16 l_iEveryDayCntr = 0, l_iWeakEndsCntr = 0;

      decimal l_cTmpPrice = 0;
      decimal l_cRetVal = 0;

      bool bWeekend_5 = true; //Thursday
      bool bWeekend_6 = true; //Friday
      bool bWeekend_7 = false; //Saturday
      bool bWeekend_1 = false; //Sunday

      try
      {
        // Each read that succeeds replaces its default. After a read fails, the later flags keep
        // their defaults.
        bWeekend_5 = Convert.ToBoolean(_DBInterface.GetParam(a_ResItem.iItemId, "bWeekend_5"));
        bWeekend_6 = Convert.ToBoolean(_DBInterface.GetParam(a_ResItem.iItemId, "bWeekend_6"));
        bWeekend_7 = Convert.ToBoolean(_DBInterface.GetParam(a_ResItem.iItemId, "bWeekend_7"));
        bWeekend_1 = Convert.ToBoolean(_DBInterface.GetParam(a_ResItem.iItemId, "bWeekend_1"));
      }
      catch
      {
      }

      // Complimentary tariffs, any eOTH_HU other than None and both exact tariffs all return 0,
      // with every list entry left at 0.
      if ((eTariffType == EldeTro.eTariffType_t.Compliment ||
            eOTH_HU != EldeTro.eOthHu_t.None))
      {
        l_SI.Clear();
        return 0;

      }
      else if ((eTariffType == EldeTro.eTariffType_t.ENExact ||
                eTariffType == EldeTro.eTariffType_t.SIExact))
      {
        //Do nothing - this is not rellevant for delta...
      }
      else
      {
        // iTmpIdx advances one step per night, so list entry n belongs to the night dtStart plus n
        // days, even when the mask skips that night.
        Int32 iTmpIdx = 0;
        for (DateTime dtCurDate = dtStart; dtCurDate < dtStart.AddDays(iNights); dtCurDate = dtCurDate.AddDays(1))
        {
          if (iActiveWeekDays == 0 || (iActiveWeekDays & Convert.ToInt32(Math.Pow(2, 1 + (int)dtCurDate.DayOfWeek))) > 0)
          {
            // Prices are loaded for the sub-item and price level exactly as passed, without the
            // room-level mapping that GetPrice_OneRoom applies.
            l_iWeakEndsCntr = l_iEveryDayCntr = 0;
            //Load Price_List
            l_SI.LoadFromDB(_DBInterface, a_ResItem.bForeignItem ? a_ResItem.iCallCntrItemId : a_ResItem.iItemId, iSubItemId, iPriceLevel, iCurrency, eBoardBase, dtCurDate, true);

            // The sub-item record is fetched again for every night to decide between room and dorm
            // pricing.
            RalteRia.Data.Cache.bxSubItems l_bxCurSubItem = _DBInterface.SubItems(a_ResItem.iItemId, iSubItemId);
            // For rooms, each list gets the charge for one extra guest of its kind on this night:
            // the extra-adult rate, the child rate and cInfant. The night total is the sum of
            // these three and is not multiplied by the guest counts. Example: midweek with
            // cAddAdult 50, cChild 30 and cInfant 10 records 50, 30 and 10 and adds 90.
            if (!l_bxCurSubItem.bDorm)
            {
              if (iActiveWeekDays == 0 || (iActiveWeekDays & Convert.ToInt32(Math.Pow(2, 1 + (int)dtCurDate.DayOfWeek))) > 0)
              {
                if ((dtCurDate.DayOfWeek == DayOfWeek.Thursday && bWeekend_5)
                  || (dtCurDate.DayOfWeek == DayOfWeek.Friday && bWeekend_6)
                  || (dtCurDate.DayOfWeek == DayOfWeek.Saturday && bWeekend_7)
                  || (dtCurDate.DayOfWeek == DayOfWeek.Sunday && bWeekend_1))
                {
                  l_iWeakEndsCntr++;
                }
                else
                {
                  l_iEveryDayCntr++;
                }
              }

              decimal l_cTmp = 0;
              l_cTmp = l_iWeakEndsCntr * l_SI.cAddAdult_Weekend +
                          l_iEveryDayCntr * l_SI.cAddAdult;
              lstDayAdultPrice[iTmpIdx] = l_cTmp;
              l_cTmpPrice += l_cTmp;

              l_cTmp = l_iWeakEndsCntr * l_SI.cChild_Weekend +
                          l_iEveryDayCntr * l_SI.cChild;
              lstDayChildPrice[iTmpIdx] = l_cTmp;
              l_cTmpPrice += l_cTmp;


              l_cTmp = (1) * l_SI.cInfant;
              lstDayInfantPrice[iTmpIdx] = l_cTmp;
              l_cTmpPrice += l_cTmp;
            }
            else
            {
              bool l_bWeekendPriceSet = false;
              // A one-night dorm weekend stay is priced at the one-night weekend rates, as in
              // GetPrice_OneRoom.
              if (iNights == 1)
              {
                if ((dtStart.DayOfWeek == DayOfWeek.Thursday && bWeekend_5)
                  || (dtStart.DayOfWeek == DayOfWeek.Friday && bWeekend_6)
                  || (dtStart.DayOfWeek == DayOfWeek.Saturday && bWeekend_7)
                  || (dtStart.DayOfWeek == DayOfWeek.Sunday && bWeekend_1))
                {
                  // In this branch the infant list keeps 0. The adult and child lists hold one
                  // guest's one-night weekend and weekend child rates, while the total covers all
                  // guests.
                  lstDayAdultPrice[iTmpIdx] = l_SI.cOneNightWeekend;
                  lstDayChildPrice[iTmpIdx] = l_SI.cChild_Weekend;
                  l_cTmpPrice = iAdults * l_SI.cOneNightWeekend + iChilds * l_SI.cSingle_WeekEnd_OneNight;
                  l_bWeekendPriceSet = true;
                }
              }
              if (!l_bWeekendPriceSet)
              {
                // A one-night midweek dorm stay also comes here and uses cMidWeek rather than a
                // one-night rate.
                if (iActiveWeekDays == 0 || (iActiveWeekDays & Convert.ToInt32(Math.Pow(2, 1 + (int)dtCurDate.DayOfWeek))) > 0)
                {
                  if ((dtCurDate.DayOfWeek == DayOfWeek.Thursday && bWeekend_5)
                    || (dtCurDate.DayOfWeek == DayOfWeek.Friday && bWeekend_6)
                    || (dtCurDate.DayOfWeek == DayOfWeek.Saturday && bWeekend_7)
                    || (dtCurDate.DayOfWeek == DayOfWeek.Sunday && bWeekend_1))
                  {
                    l_iWeakEndsCntr++;
                  }
                  else
                  {
                    l_iEveryDayCntr++;
                  }

                  // The dorm adult list holds one adult's charge for this night: cMidWeek or
                  // cWeekEnd.
                  lstDayAdultPrice[iTmpIdx] = l_iEveryDayCntr * l_SI.cMidWeek +
                                    l_iWeakEndsCntr * l_SI.cWeekEnd;
                  lstDayChildPrice[iTmpIdx] = l_iEveryDayCntr * l_SI.cChild +
                    l_iWeakEndsCntr * l_SI.cChild;
                }

                // The dorm total charges children at the single rates. This differs from the child
                // list above, which uses cChild.
                l_cTmpPrice = iAdults * l_iEveryDayCntr * l_SI.cMidWeek +
                              iAdults * l_iWeakEndsCntr * l_SI.cWeekEnd
                              +
                              iChilds * l_iEveryDayCntr * l_SI.cSingle_MidWeek +
                              iChilds * l_iWeakEndsCntr * l_SI.cSingle_WeekEnd;
              }
            }
          }

          // Nights skipped by the mask add 0, and the running night price is reset so each night
          // is counted only once.
          l_cRetVal += l_cTmpPrice;
          l_cTmpPrice = 0;

          iTmpIdx++;
        }
      }
      return l_cRetVal;
    }
  }
}
