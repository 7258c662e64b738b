/*
 * Resolves prices for one sub-item, price level, currency and board basis on a given date by
 * holding two price lines: a default line, keyed by the 2001-01-01 start date, and a line chosen
 * for the date itself. LoadFromDB compares its arguments with those of the previous load to decide
 * which lines to reload, and fills them through CSIPriceLine. Each public price property returns
 * the date line's value when it is positive and otherwise falls back to the default line. Both
 * lines are created inside LoadFromDB, so it has to run before any property is read.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using EldeTro;
using EldeTro.Cache;

namespace GalvaRix
{
    public class CSIPrice
    {
        /// <summary>
        /// Both lines stay null until the first LoadFromDB call, so reading a property before that
        /// throws a NullReferenceException.
        /// </summary>
        private CSIPriceLine DefPriceLine;          // Filling from db when needed
        private CSIPriceLine BetweenDates_PriceLine;// Filling from db when needed
        private short iItemId              = 0;
        /// <summary>
        /// The _LastFilled fields record the arguments of the last default load; a mismatch on any
        /// of them reloads both lines.
        /// </summary>
        private short iItemId_LastFilled   = 0;
        private short iPriceLevel            = 0;
        private short iPriceLevel_LastFilled = 0;
        private short iCurrency            = 0;
        private short iCurrency_LastFilled = 0;
        private eBoardBase_t eBoardBase;
        private eBoardBase_t eBoardBase_LastFilled;
        private int iSubItemId             = 0;
        private int iSubItemId_LastFilled  = 0;
        /// <summary>
        /// A change of date on its own reloads only the date line.
        /// </summary>
        private DateTime dtDate_LastFilled;
        public int iLineId = 0;
        public int iLineId_BetweenDates = 0;
        private string[] _sSQLs = null;
        private int iLastLineIdFilled = 0;

        //Depend on specific date. NEED inital before use :(

        //       PUBLIC PROPERTIES:
        //       From Between dates - query: 
        //       from "ItemPrice" where dtStart <= @dtStart and @dtStart <= dtEnd and iItemId = @iItemId and iSubItemId = @iSubItemId and iPriceLevel = @iPriceLevel and 
        //                         iCurrency = @iCurrency and iBoardBase = @iBoardBase and bActive = 1
        //       Eitherwise, from default:
        //       from "ItemPrice" where dtStart = '2001-01-01' and iItemId = @iItemId and iSubItemId = @iSubItemId and iPriceLevel = @iPriceLevel and 
        //                         iCurrency = @iCurrency and iBoardBase = @iBoardBase and bActive = 1
        public decimal cWeekEnd              
        { 
            get 
            {
                // A zero or negative value on the date line counts as unset, so the default line's
                // value is used instead; the price properties below follow this same rule.
                if (BetweenDates_PriceLine.cWeekEnd > 0) 
                    return BetweenDates_PriceLine.cWeekEnd; 
                else
                    return DefPriceLine.cWeekEnd; 
            } 
        }
        public decimal cMidWeek
        {
            get
            {
                if (BetweenDates_PriceLine.cMidWeek > 0) 
                    return 
                    BetweenDates_PriceLine.cMidWeek; 
                else
                    return DefPriceLine.cMidWeek; 
            }

        }
        public decimal cAddAdult
        {
            get
            {
                if (BetweenDates_PriceLine.cAddAdult > 0) 
                    return 
                    BetweenDates_PriceLine.cAddAdult; 
                else
                    return DefPriceLine.cAddAdult; 
            }
        }
        public decimal cAddAdult_Weekend
        {
            get
            {
                if (BetweenDates_PriceLine.cAddAdult_Weekend > 0) 
                    return 
                    BetweenDates_PriceLine.cAddAdult_Weekend; 
                else
                    return DefPriceLine.cAddAdult_Weekend; 
            }
        }
        public decimal cChild
        {
            get
            {
                if (BetweenDates_PriceLine.cChild > 0) 
                    return 
                    BetweenDates_PriceLine.cChild; 
                else
                    return DefPriceLine.cChild; 
            }
        }
        public decimal cChild_Weekend
        {
            get
            {
                if (BetweenDates_PriceLine.cChild_Weekend > 0) 
                    return 
                    BetweenDates_PriceLine.cChild_Weekend; 
                else
                    return DefPriceLine.cChild_Weekend; 
            }
        }
        public decimal cInfant
        {
            get
            {
                if (BetweenDates_PriceLine.cInfant > 0) 
                    return 
                    BetweenDates_PriceLine.cInfant; 
                else
                    return DefPriceLine.cInfant; 
            }
        }
        public decimal cOneNightMidWeek
        {
            get
            {
                if (BetweenDates_PriceLine.cOneNightMidWeek > 0) 
                    return 
                    BetweenDates_PriceLine.cOneNightMidWeek; 
                else
                    return DefPriceLine.cOneNightMidWeek; 
            }
        }
        public decimal cOneNightWeekend
        {
            get
            {
                if (BetweenDates_PriceLine.cOneNightWeekend > 0) 
                    return 
                    BetweenDates_PriceLine.cOneNightWeekend; 
                else
                    return DefPriceLine.cOneNightWeekend; 
            }
        }
        public decimal cSingle_MidWeek
        {
            get
            {
                if (BetweenDates_PriceLine.cSingle_MidWeek > 0) 
                    return 
                    BetweenDates_PriceLine.cSingle_MidWeek; 
                else
                    return DefPriceLine.cSingle_MidWeek; 
            }
        }
        public decimal cSingle_MidWeek_OneNight
        {
            get
            {
                if (BetweenDates_PriceLine.cSingle_MidWeek_OneNight > 0) 
                    return 
                    BetweenDates_PriceLine.cSingle_MidWeek_OneNight; 
                else
                    return DefPriceLine.cSingle_MidWeek_OneNight; 
            }
        }
        public decimal cSingle_WeekEnd
        {
            get
            {
                if (BetweenDates_PriceLine.cSingle_WeekEnd > 0) 
                    return 
                    BetweenDates_PriceLine.cSingle_WeekEnd; 
                else
                    return DefPriceLine.cSingle_WeekEnd; 
            }
        }
        public decimal cSingle_WeekEnd_OneNight
        {
            get
            {
                if (BetweenDates_PriceLine.cSingle_WeekEnd_OneNight > 0) 
                    return 
                    BetweenDates_PriceLine.cSingle_WeekEnd_OneNight; 
                else
                    return DefPriceLine.cSingle_WeekEnd_OneNight; 
            }
        }
        public decimal cDailyRes_Single
        {
            get
            {
                if (BetweenDates_PriceLine.cDailyRes_Single > 0) 
                    return 
                    BetweenDates_PriceLine.cDailyRes_Single; 
                else
                    return DefPriceLine.cDailyRes_Single; 
            }
        }
        public decimal cDailyRes
        {
            get
            {
                if (BetweenDates_PriceLine.cDailyRes > 0) 
                    return 
                    BetweenDates_PriceLine.cDailyRes; 
                else
                    return DefPriceLine.cDailyRes; 
            }
        }
        public decimal cMonthlyRate
        {
            get
            {
                if (BetweenDates_PriceLine.cMonthlyRate > 0) 
                    return 
                    BetweenDates_PriceLine.cMonthlyRate; 
                else
                    return DefPriceLine.cMonthlyRate; 
            }
        }
        public decimal cPersonRate
        {
            get
            {
                if (BetweenDates_PriceLine.cPersonRate > 0) 
                    return 
                    BetweenDates_PriceLine.cPersonRate; 
                else
                    return DefPriceLine.cPersonRate; 
            }
        }
        public short iAdultsIncInPrice
        {
            get
            {
                if (BetweenDates_PriceLine.iAdultsIncInPrice > 0) 
                    return 
                    BetweenDates_PriceLine.iAdultsIncInPrice; 
                else
                    return DefPriceLine.iAdultsIncInPrice; 
            }
        }
        public decimal cSecondExtraAdult_MidWeek
        {
            get
            {
                // Falls back through four sources in order: the date line's second extra adult
                // price, then the default line's, then the date line's extra adult price, then the
                // default line's. For example, with both second extra adult prices at 0, a
                // date-line cAddAdult of 0 and a default cAddAdult of 80, the result is 80.
                decimal cVal = 0;
                if(BetweenDates_PriceLine.cSecondExtraAdult_MidWeek > 0)
                    cVal = BetweenDates_PriceLine.cSecondExtraAdult_MidWeek;
                if(cVal == 0 && DefPriceLine.cSecondExtraAdult_MidWeek > 0)
                    cVal = DefPriceLine.cSecondExtraAdult_MidWeek;
                if (cVal == 0 && BetweenDates_PriceLine.cAddAdult > 0)
                    cVal = BetweenDates_PriceLine.cAddAdult;
                if (cVal == 0)
                    cVal = DefPriceLine.cAddAdult;
                return cVal;
            }
        }
        public decimal cSaparateRoom_3Childs
        {
            get
            {
                if(BetweenDates_PriceLine.cSaparateRoom_3Childs > 0) 
                    return 
                    BetweenDates_PriceLine.cSaparateRoom_3Childs; 
                else
                    return DefPriceLine.cSaparateRoom_3Childs; 
            }
        }
        public decimal cSecondExtraAdult_Weekend
        {
            get
            {
                // Uses the same four-step fallback as cSecondExtraAdult_MidWeek, applied to the
                // weekend fields.
                decimal cVal = 0;
                if (BetweenDates_PriceLine.cSecondExtraAdult_Weekend > 0)
                    cVal = BetweenDates_PriceLine.cSecondExtraAdult_Weekend;
                if (cVal == 0 && DefPriceLine.cSecondExtraAdult_Weekend > 0)
                    cVal = DefPriceLine.cSecondExtraAdult_Weekend;
                if (cVal == 0 && BetweenDates_PriceLine.cAddAdult_Weekend > 0)
                    cVal = BetweenDates_PriceLine.cAddAdult_Weekend;
                if (cVal == 0)
                    cVal = DefPriceLine.cAddAdult_Weekend;
                return cVal;
            }
        }

        public decimal cSaparateRoom_3Childs_Weekend
        {
            get
            {
                if (BetweenDates_PriceLine.cSaparateRoom_3Childs_Weekend > 0) 
                    return 
                    BetweenDates_PriceLine.cSaparateRoom_3Childs_Weekend; 
                else
                    return DefPriceLine.cSaparateRoom_3Childs_Weekend; 
            }
        }

        /// <summary>
        /// Resetting iItemId_LastFilled makes the next LoadFromDB with a nonzero item id reload
        /// both lines.
        /// </summary>
        public void Clear()
        {
            DefPriceLine.Clear();
            BetweenDates_PriceLine.Clear();
            iItemId_LastFilled = 0;
        }

        public void LoadFromDB(BCDBInterface _DBInterface, short a_iItemId, int a_iSubItemId, short a_iPriceLevel, short a_iCurrency, eBoardBase_t a_eBoardBase, DateTime a_dtDate, bool bGetPriceFromLowerLevelWhenNeed)
        {

            // Price level 254 is treated as level -1 for all lookups, and the lower-level fallback
            // below never runs for it because -1 is not above 0.
            if (a_iPriceLevel == 254)
                a_iPriceLevel = -1;
            if (DefPriceLine == null)
                DefPriceLine = new CSIPriceLine(_DBInterface);
            if (BetweenDates_PriceLine == null)
                BetweenDates_PriceLine =  new CSIPriceLine(_DBInterface);
            bool bFill_Default = false;
            bool bFill_BetweenDates = false;
            
            //Fill default
            if (iItemId_LastFilled != a_iItemId || iSubItemId_LastFilled != a_iSubItemId 
                                                || iPriceLevel_LastFilled != a_iPriceLevel || iCurrency_LastFilled != a_iCurrency || eBoardBase_LastFilled != a_eBoardBase)
            {
                // Reloading the default line also forces the date line to reload, because the date
                // line is chosen by the same key.
                bFill_Default = bFill_BetweenDates = true;
                DefPriceLine.Clear();
            }

            //Fill betweendates
            if (!bFill_BetweenDates)
                bFill_BetweenDates = dtDate_LastFilled != a_dtDate;
            if (bFill_BetweenDates)
                BetweenDates_PriceLine.Clear();

            // Fill Def
            if (bFill_Default)
            {
                BetweenDates_PriceLine.Clear();
                int iDefLineId = 0;
                // The key fields are kept on the object, and iPriceLevel may be lowered by the
                // fallback below.
                iItemId = a_iItemId;
                iSubItemId = a_iSubItemId; 
                iPriceLevel = a_iPriceLevel;
                iCurrency = a_iCurrency;
                eBoardBase = a_eBoardBase;

                var lstPrices = _DBInterface.ItemPrice(iItemId);
                // Default lines are the active rows with the 2001-01-01 start date that match the
                // whole key; the first match in the returned order wins.
                List<bxItemPrice> lst = lstPrices.Where(t => t.dtStart == Convert.ToDateTime("2001-01-01") && t.iSubItemId == iSubItemId && t.iPriceLevel == iPriceLevel
                                                    && t.iCurrency == iCurrency && t.iBoardBase == (int)eBoardBase && t.bActive).ToList();
                
                if (lst.Count > 0) iDefLineId = lst[0].iLineId;
                // Steps the level down one at a time until a default line is found or level 0 has
                // been tried. For example, a request at level 3 with default lines only at level 1
                // tries 3, then 2, then 1, and loads the level-1 line.
                if( bGetPriceFromLowerLevelWhenNeed )
                    while (iDefLineId == 0 && iPriceLevel > 0)
                    {
                        iPriceLevel--;
                        lst = lstPrices.Where(t => t.dtStart == Convert.ToDateTime("2001-01-01") && t.iSubItemId == iSubItemId && t.iPriceLevel == iPriceLevel
                                                 && t.iCurrency == iCurrency && t.iBoardBase == (int)eBoardBase && t.bActive).ToList();
                        if (lst.Count > 0) iDefLineId = lst[0].iLineId;
                    }

                // Without a match, the default line stays as it was cleared above.
                if (iDefLineId > 0)
                    DefPriceLine.LoadByLineId(iItemId, iDefLineId, false);

                iItemId_LastFilled = a_iItemId;
                iSubItemId_LastFilled = a_iSubItemId;
                // The requested level is stored, not the lowered one, so the next call with the
                // same request counts as unchanged.
                iPriceLevel_LastFilled = a_iPriceLevel;
                iCurrency_LastFilled = a_iCurrency;
                eBoardBase_LastFilled = a_eBoardBase;

            }

            // Fill BetweenDates_PriceLine
            if (bFill_BetweenDates)
            {
                //Check if is holiday
                bool bHoliday = (_DBInterface.dsHolidays(a_iItemId, a_dtDate).Tables[0].Rows.Count > 0);
                // The date line is looked up at the requested price level, not at a level lowered
                // by the fallback above.
                LoadBetweenDates(_DBInterface, iItemId, a_iSubItemId, a_iPriceLevel, a_iCurrency, a_eBoardBase, a_dtDate, bHoliday);
                dtDate_LastFilled = a_dtDate;
            }
        }

        /// <summary>
        /// Picks the date line. First it looks for an active line whose dtStart to dtEnd range
        /// includes the date, with both ends inclusive. Only if none exists and the date is a
        /// holiday does it take any active holiday line for the same key, whatever its dates.
        /// Without either match, the date line is cleared so the properties use the default line.
        /// </summary>
        private void LoadBetweenDates(BCDBInterface _DBInterface, short iItemId, int iSubItemId, short iPriceLevel, short iCurrency, eBoardBase_t eBoardBase, DateTime dtDate, bool bHoliday)
        {
            int iLineId_BetweenDates = 0;

            //query by dates
            if (iLineId_BetweenDates == 0)
            {
                // The item's price rows are fetched again for each of the queries in this method.
                List<bxItemPrice> lstBetweenDates = _DBInterface.ItemPrice(iItemId).Where(t => t.dtStart <= dtDate && dtDate <= t.dtEnd && t.iSubItemId == iSubItemId && t.iPriceLevel == iPriceLevel
                                                && t.iCurrency == iCurrency && t.iBoardBase == (int)eBoardBase && t.bActive).ToList();
                if (lstBetweenDates.Count > 0) iLineId_BetweenDates = lstBetweenDates[0].iLineId;
            }
            //query holiday
            if (bHoliday && iLineId_BetweenDates == 0)
            {
                List<bxItemPrice> lstHoliday = _DBInterface.ItemPrice(iItemId).Where(t => t.bHolidayPriceList && t.bActive && t.iSubItemId == iSubItemId && t.iPriceLevel == iPriceLevel
                                                && t.iCurrency == iCurrency && t.iBoardBase == (int)eBoardBase && t.bActive).ToList();
                if (lstHoliday.Count > 0) iLineId_BetweenDates = lstHoliday[0].iLineId;
            }


            if (iLineId_BetweenDates > 0)
            {
                // Reloads when the chosen line differs from the last one loaded or when the held
                // line has no midweek price.
                if (iLineId_BetweenDates != iLastLineIdFilled || BetweenDates_PriceLine.cMidWeek == 0)
                {
                    // Passing true for bNoDefaults keeps the weekend adult and child prices at 0
                    // when the row has none. The properties then fall back to the default line
                    // instead of using copies of the date line's weekday values.
                    this.BetweenDates_PriceLine.LoadByLineId(iItemId, iLineId_BetweenDates, true);
                    this.iLastLineIdFilled = iLineId_BetweenDates;
                }
            }
            else
            {
                // Clearing here and resetting iLastLineIdFilled means the next matching line
                // always loads.
                BetweenDates_PriceLine.Clear();
                this.iLastLineIdFilled = 0;
            }
        }
    }
}
