/*
 * Fills one price line from an item's price rows, fetched through the database interface.
 * LoadFromDB and LoadFromDB_PriceList only choose a line id by filtering those rows. LoadByLineId
 * then fetches that single row, copies its fields into the inherited properties and derives
 * missing prices from related ones. The filters use the currency and board basis the object
 * already holds, because neither loader sets them.
 */
using EldeTro;
using EldeTro.Cache;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace GalvaRix
{
    public class CSIPriceLine : BCSIPriceLine
    {
        private BCDBInterface _DBInterface;
        private string[] _sSQLs = null;
        public CSIPriceLine(BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
        }
        /// <summary>
        /// Tries three sources in order: a dated line covering the date, then the default line at
        /// the requested level, then, if allowed, default lines at each lower level down to 0. Only
        /// the date part of a_dtDate is compared.
        /// </summary>
        public void LoadFromDB(short a_iItemId, int a_iSubItemId, short a_iPriceLevel, DateTime a_dtDate, bool bGetPriceFromLowerLevelWhenNeed)
        {
            //       By priority:
            //       1. from "ItemPrice" where dtStart <= @dtStart and @dtStart <= dtEnd and iItemId = @iItemId and iSubItemId = @iSubItemId and iPriceLevel = @iPriceLevel and 
            //                              iCurrency = @iCurrency and iBoardBase = @iBoardBase and bActive = 1
            //       2. from "ItemPrice" where dtStart = '2001-01-01' and iItemId = @iItemId and iSubItemId = @iSubItemId and iPriceLevel = @iPriceLevel and 
            //                              iCurrency = @iCurrency and iBoardBase = @iBoardBase and bActive = 1


            int iDefLineId = 0;
            iItemId = a_iItemId;
            iSubItemId = a_iSubItemId;
            iPriceLevel = a_iPriceLevel;

            var lstPrices = _DBInterface.ItemPrice(iItemId);
            // Rows starting on 2001-01-01 are excluded here because that start date marks the
            // default line.
            List<bxItemPrice> lst = lstPrices.Where(t => t.dtStart != Convert.ToDateTime("2001-01-01") && t.dtStart <= a_dtDate.Date && a_dtDate.Date <= t.dtEnd
                                                 && t.iSubItemId == iSubItemId && t.iPriceLevel == iPriceLevel
                                                 && t.iCurrency == iCurrency && t.iBoardBase == (int)eBoardBase).ToList();
            if (lst.Count > 0) iDefLineId = lst[0].iLineId;

            if (iDefLineId == 0)
                lst = lstPrices.Where(t => t.dtStart == Convert.ToDateTime("2001-01-01") && t.iSubItemId == iSubItemId && t.iPriceLevel == iPriceLevel
                                                 && t.iCurrency == iCurrency && t.iBoardBase == (int)eBoardBase).ToList();

            // If the dated query matched, lst still holds its result and this line assigns the
            // same id again.
            if (lst.Count > 0) iDefLineId = lst[0].iLineId;
            
            if (bGetPriceFromLowerLevelWhenNeed)
                while (iDefLineId == 0 && iPriceLevel > 0)
                {
                    // iPriceLevel is lowered in place; when a line is found, LoadByLineId
                    // overwrites it with the row's level.
                    iPriceLevel--;
                    lst = lstPrices.Where(t => t.dtStart == Convert.ToDateTime("2001-01-01") && t.iSubItemId == iSubItemId && t.iPriceLevel == iPriceLevel
                                             && t.iCurrency == iCurrency && t.iBoardBase == (int)eBoardBase).ToList();
                    if (lst.Count > 0) iDefLineId = lst[0].iLineId;
                }

            if (iDefLineId > 0)
                LoadByLineId(iItemId, iDefLineId, false);

        }
        
        /// <summary>
        /// Matches only a line whose start and end dates equal the date parts of the given dates;
        /// without an exact match nothing is loaded and the object keeps its earlier values.
        /// </summary>
        public void LoadFromDB_PriceList(short a_iItemId, int a_iSubItemId, short a_iPriceLevel, DateTime a_dtStart, DateTime a_dtEnd)
        {
            int iDefLineId = 0;
            iItemId = a_iItemId;
            iSubItemId = a_iSubItemId;
            iPriceLevel = a_iPriceLevel;

            var lstPrices = _DBInterface.ItemPrice(iItemId);
            List<bxItemPrice> lst = lstPrices.Where(t => t.dtStart == a_dtStart.Date && t.dtEnd == a_dtEnd.Date && t.iSubItemId == iSubItemId && t.iPriceLevel == iPriceLevel
                                                 && t.iCurrency == iCurrency && t.iBoardBase == (int)eBoardBase).ToList();

            if (lst.Count > 0) iDefLineId = lst[0].iLineId;

            if (iDefLineId > 0)
                LoadByLineId(iItemId, iDefLineId, false);
        }

        public void LoadByLineId(short a_iItemId, int a_iLineId, bool bNoDefaults)
        {
            try
            {
                // Clearing first means a zero id or a failed fetch leaves an empty line; any
                // exception is logged and not rethrown.
                Clear();
                //filling self properties
                if (a_iLineId > 0)
                {
                    {
                        bxItemPrice lst = _DBInterface.ItemPrice(a_iItemId, a_iLineId);

                        iItemId = lst.iItemId;
                        iLineId = lst.iLineId;
                        
                        iSubItemId = lst.iSubItemId;
                        iPriceLevel = lst.iPriceLevel;
                        iCurrency = lst.iCurrency;
                        eBoardBase = (eBoardBase_t)lst.iBoardBase;
                        dtStart = lst.dtStart;
                        dtEnd = lst.dtEnd;
                        bActive = lst.bActive;
                        bHolidayPriceList = lst.bHolidayPriceList;
                       
                        cWeekEnd = lst.cWeekEnd;
                        cMidWeek = lst.cMidWeek;
                        // Derived prices depend on earlier ones, so the order of these steps
                        // matters: cWeekEnd gets its default before cOneNightWeekend,
                        // cSingle_WeekEnd and cDailyRes read it. For example, a row with cMidWeek
                        // 100 and every other price 0 ends with the weekend, one-night, single,
                        // daily-res and single one-night prices all at 100.
                        if (this.cWeekEnd == 0) this.cWeekEnd = this.cMidWeek;
                        cAddAdult = lst.cAddAdult;
                        
                        cAddAdult_Weekend = lst.cAddAdult_Weekend;
                        // bNoDefaults affects only the weekend adult and child prices; the other
                        // defaults always apply.
                        if (!bNoDefaults && this.cAddAdult_Weekend == 0) this.cAddAdult_Weekend = this.cAddAdult;
                        cChild = lst.cChild;
                        cChild_Weekend = lst.cChild_Weekend;
                        if (!bNoDefaults && this.cChild_Weekend == 0) this.cChild_Weekend = this.cChild;
                        cInfant = lst.cInfant;
                        cOneNightMidWeek = lst.cOneNightMidWeek;
                        if (this.cOneNightMidWeek == 0) this.cOneNightMidWeek = this.cMidWeek;
                        cOneNightWeekend = lst.cOneNightWeekend;
                        if (this.cOneNightWeekend == 0) this.cOneNightWeekend = this.cWeekEnd;
                        iAdultsIncInPrice = lst.iAdultsIncInPrice;
                        cSingle_MidWeek = lst.cSingle_MidWeek;
                        if (this.cSingle_MidWeek == 0) this.cSingle_MidWeek = this.cMidWeek;
                        cSingle_WeekEnd = lst.cSingle_WeekEnd;
                        if (this.cSingle_WeekEnd == 0) this.cSingle_WeekEnd = this.cWeekEnd;
                        cDailyRes_Single = lst.cDailyRes_Single;
                        if (this.cDailyRes_Single == 0) this.cDailyRes_Single = this.cSingle_MidWeek;
                        cDailyRes = lst.cDailyRes;
                        if (this.cDailyRes == 0) this.cDailyRes = this.cWeekEnd;
                        
                        cSingle_MidWeek_OneNight = lst.cSingle_MidWeek_OneNight;
                        if (this.cSingle_MidWeek_OneNight == 0) this.cSingle_MidWeek_OneNight = this.cSingle_MidWeek;
                        cSingle_WeekEnd_OneNight = lst.cSingle_WeekEnd_OneNight;
                        if (this.cSingle_WeekEnd_OneNight == 0) this.cSingle_WeekEnd_OneNight = this.cSingle_WeekEnd;

                        // The second extra adult prices are read from the row's two-child separate
                        // room columns.
                        this.cSecondExtraAdult_MidWeek = lst.cSaparateRoom_2Childs;
                        this.cSaparateRoom_3Childs = lst.cSaparateRoom_3Childs;
                        this.cSecondExtraAdult_Weekend = lst.cSaparateRoom_2Childs_Weekend;
                        this.cSaparateRoom_3Childs_Weekend = lst.cSaparateRoom_3Childs_Weekend;
                    }

                }
            }
            catch (Exception ex)
            {
                CLogger.LogErr("LoadByLineId", ex);
            }
        }

    }
}
