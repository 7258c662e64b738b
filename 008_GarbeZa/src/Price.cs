/*
 * Combines two CSIPriceLine objects into one price: a default line found by item, sub-item, price
 * level, currency and board base, and a line for one date taken from date-range price lists or, on
 * holidays, a holiday list. Each rate property returns the date line's value when it is above
 * zero, else the default line's. LoadFromDB creates both lines, so it must run before any property
 * is read. It remembers the keys and date of the last fill, reloading the default line only when a
 * key changes and the date line when a key or the date changes. CCoupon is a plain data holder.
 */
using System;
namespace GarbeZa
{
    public class CSIPrice
    {
        public int iLineId;
        public int iLineId_BetweenDates;
        /// <summary>
        /// Loaded by keys alone; supplies every rate the date line leaves at zero.
        /// </summary>
        private CSIPriceLine DefPriceLine;
        /// <summary>
        /// Loaded for the requested date; its nonzero rates override the default line.
        /// </summary>
        private CSIPriceLine BetweenDates_PriceLine;

        private short iItemId;
        /// <summary>
        /// The _LastFilled fields hold the arguments of the last reload; iPriceLevel_LastFilled
        /// keeps the requested level, not the lower one the fallback may have found.
        /// </summary>
        private short iItemId_LastFilled;
        private short iPriceLevel;
        private short iPriceLevel_LastFilled;
        private short iCurrency;
        private short iCurrency_LastFilled;
        private eBoardBase_t eBoadrdBase;
        private eBoardBase_t eBoardBase_LastFilled;
        private int iSubItemId;
        private int iSubItemId_LastFilled;
        private DateTime dtDate_LastFilled;
        /// <summary>
        /// With a date-line midweek rate of 120 and a default of 100 the result is 120; when the
        /// date line has 0 the result is 100. Every simple rate below follows this rule.
        /// </summary>
        public decimal cWeekEnd { get { return BetweenDates_PriceLine.cWeekEnd > 0 ? BetweenDates_PriceLine.cWeekEnd : DefPriceLine.cWeekEnd; } }
        public decimal cMidWeek { get { return BetweenDates_PriceLine.cMidWeek > 0 ? BetweenDates_PriceLine.cMidWeek : DefPriceLine.cMidWeek; } }
        public decimal cAddAdult { get { return BetweenDates_PriceLine.cAddAdult > 0 ? BetweenDates_PriceLine.cAddAdult : DefPriceLine.cAddAdult; } }
        public decimal cAddAdult_Weekend { get { return BetweenDates_PriceLine.cAddAdult_Weekend > 0 ? BetweenDates_PriceLine.cAddAdult_Weekend : DefPriceLine.cAddAdult_Weekend; } }
        public decimal cChild { get { return BetweenDates_PriceLine.cChild > 0 ? BetweenDates_PriceLine.cChild : DefPriceLine.cChild; } }
        public decimal cChild_Weekend { get { return BetweenDates_PriceLine.cChild_Weekend > 0 ? BetweenDates_PriceLine.cChild_Weekend : DefPriceLine.cChild_Weekend; } }
        public decimal cInfant { get { return BetweenDates_PriceLine.cInfant > 0 ? BetweenDates_PriceLine.cInfant : DefPriceLine.cInfant; } }
        public decimal cOneNightMidWeek { get { return BetweenDates_PriceLine.cOneNightMidWeek > 0 ? BetweenDates_PriceLine.cOneNightMidWeek : DefPriceLine.cOneNightMidWeek; } }
        public decimal cOneNightWeekend { get { return BetweenDates_PriceLine.cOneNightWeekend > 0 ? BetweenDates_PriceLine.cOneNightWeekend : DefPriceLine.cOneNightWeekend; } }
        public decimal cSingle_MidWeek { get { return BetweenDates_PriceLine.cSingle_MidWeek > 0 ? BetweenDates_PriceLine.cSingle_MidWeek : DefPriceLine.cSingle_MidWeek; } }
        public decimal cSingle_MidWeek_OneNight { get { return BetweenDates_PriceLine.cSingle_MidWeek_OneNight > 0 ? BetweenDates_PriceLine.cSingle_MidWeek_OneNight : DefPriceLine.cSingle_MidWeek_OneNight; } }
        public decimal cSingle_WeekEnd { get { return BetweenDates_PriceLine.cSingle_WeekEnd > 0 ? BetweenDates_PriceLine.cSingle_WeekEnd : DefPriceLine.cSingle_WeekEnd; } }
        public decimal cSingle_WeekEnd_OneNight { get { return BetweenDates_PriceLine.cSingle_WeekEnd_OneNight > 0 ? BetweenDates_PriceLine.cSingle_WeekEnd_OneNight : DefPriceLine.cSingle_WeekEnd_OneNight; } }
        public decimal cDailyRes_Single { get { return BetweenDates_PriceLine.cDailyRes_Single > 0 ? BetweenDates_PriceLine.cDailyRes_Single : DefPriceLine.cDailyRes_Single; } }
        public decimal cDailyRes { get { return BetweenDates_PriceLine.cDailyRes > 0 ? BetweenDates_PriceLine.cDailyRes : DefPriceLine.cDailyRes; } }
        public decimal cMonthlyRate { get { return BetweenDates_PriceLine.cMonthlyRate > 0 ? BetweenDates_PriceLine.cMonthlyRate : DefPriceLine.cMonthlyRate; } }
        public decimal cPersonRate { get { return BetweenDates_PriceLine.cPersonRate > 0 ? BetweenDates_PriceLine.cPersonRate : DefPriceLine.cPersonRate; } }

        /// <summary>
        /// The same override rule applied to the number of adults included in the price.
        /// </summary>
        public short iAdultsIncInPrice { get { return BetweenDates_PriceLine.iAdultsIncInPrice > 0 ? BetweenDates_PriceLine.iAdultsIncInPrice : DefPriceLine.iAdultsIncInPrice; } }


        /// <summary>
        /// Tries four sources in order and takes the first above zero: date-line second adult,
        /// default second adult, date-line extra adult, then default extra adult. With only a
        /// default extra adult of 30 set, the result is 30.
        /// </summary>
        public decimal cSecondExtraAdult_MidWeek
        {
            get
            {
                decimal dTemp = 0;
                if (BetweenDates_PriceLine.cSecondExtraAdult_MidWeek > 0)
                    dTemp = BetweenDates_PriceLine.cSecondExtraAdult_MidWeek;
                if (dTemp == 0 && DefPriceLine.cSecondExtraAdult_MidWeek > 0)
                    dTemp = DefPriceLine.cSecondExtraAdult_MidWeek;
                if (dTemp == 0 && BetweenDates_PriceLine.cAddAdult > 0)
                    dTemp = BetweenDates_PriceLine.cAddAdult;
                if (dTemp == 0)
                    dTemp = DefPriceLine.cAddAdult;
                return dTemp;
            }
        }
        public decimal cSaparateRoom_3Childs { get { return BetweenDates_PriceLine.cSaparateRoom_3Childs > 0 ? BetweenDates_PriceLine.cSaparateRoom_3Childs : DefPriceLine.cSaparateRoom_3Childs; } }

        /// <summary>
        /// Weekend counterpart, using the same order of four sources with the weekend rates.
        /// </summary>
        public decimal cSecondExtraAdult_Weekend
        {
            get
            {
                decimal dTemp = 0;
                if (BetweenDates_PriceLine.cSecondExtraAdult_Weekend > 0)
                    dTemp = BetweenDates_PriceLine.cSecondExtraAdult_Weekend;
                if (dTemp == 0 && DefPriceLine.cSecondExtraAdult_Weekend > 0)
                    dTemp = DefPriceLine.cSecondExtraAdult_Weekend;
                if (dTemp == 0 && BetweenDates_PriceLine.cAddAdult_Weekend > 0)
                    dTemp = BetweenDates_PriceLine.cAddAdult_Weekend;
                if (dTemp == 0)
                    dTemp = DefPriceLine.cAddAdult_Weekend;
                return dTemp;
            }
        }
        public decimal cSaparateRoom_3Childs_Weekend { get { return BetweenDates_PriceLine.cSaparateRoom_3Childs_Weekend > 0 ? BetweenDates_PriceLine.cSaparateRoom_3Childs_Weekend : DefPriceLine.cSaparateRoom_3Childs_Weekend; } }

        /// <summary>
        /// SQL pieces from the "ItemPrice" query; this class uses index 1 for the default line, 6
        /// for date ranges and 8 for holidays. They are loaded only when the default line is
        /// reloaded.
        /// </summary>
        private string[] _sSQLs;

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
        public void LoadFromDB(short a_iItemId, int a_iSubItemId, short a_iPriceLevel, short a_iCurrency,
            eBoardBase_t a_eBoardBase, DateTime a_dtDate, EZdb.CMdb _mdb, bool bGetPriceFromLowerLevelWhenNeed)
        {
            // Level 254 is stored and compared as -1, and since the fallback loop needs a level
            // above zero it never runs for it.
            if (a_iPriceLevel == 254)
                a_iPriceLevel = -1;
            if (DefPriceLine == null)
                DefPriceLine = new CSIPriceLine();
            if (BetweenDates_PriceLine == null)
                BetweenDates_PriceLine = new CSIPriceLine();
            string sSQL;
            bool bLoadDef = false;
            bool bLoadBetweenDates = false;
            // Any changed key forces both lines to reload; with the same keys and a new date only
            // the date line reloads, and with nothing changed neither line is queried.
            if (iItemId_LastFilled != a_iItemId || iSubItemId_LastFilled != a_iSubItemId || iPriceLevel_LastFilled != a_iPriceLevel || iCurrency_LastFilled != a_iCurrency || eBoardBase_LastFilled != a_eBoardBase)
                bLoadDef = bLoadBetweenDates = true;
            if (!bLoadBetweenDates)
                bLoadBetweenDates = dtDate_LastFilled != a_dtDate;
            if (bLoadDef)
                DefPriceLine.Clear();
            if (bLoadBetweenDates)
                BetweenDates_PriceLine.Clear();

            if (bLoadDef)
            {
                BetweenDates_PriceLine.Clear();
                if (_sSQLs == null || _sSQLs.Length == 0)
                {
                    sSQL = _mdb.SQLQuery("ItemPrice");
                    _sSQLs = sSQL.Split(Convert.ToChar("~"));
                }
                // The local iLineId hides the public field, which this method leaves as it is.
                int iLineId = 0;
                iItemId = a_iItemId;
                iSubItemId = a_iSubItemId;
                iPriceLevel = a_iPriceLevel;
                iCurrency = a_iCurrency;
                eBoadrdBase = a_eBoardBase;

                sSQL = _sSQLs[1];
                sSQL = sSQL.Replace("iLineId", "count(iLineId)");
                sSQL = sSQL.Replace("@iItemId", iItemId.ToString());
                sSQL = sSQL.Replace("@iSubItemId", iSubItemId.ToString());
                sSQL = sSQL.Replace("@iPriceLevel", iPriceLevel.ToString());
                sSQL = sSQL.Replace("@iCurrency", iCurrency.ToString());
                sSQL = sSQL.Replace("@iBoardBase", ((int)eBoadrdBase).ToString());
                // A count of zero skips the id query, leaving iLineId 0 for the fallback loop.
                int i = Convert.ToInt32(_mdb.ExecuteScaler(sSQL));

                if (i > 0)
                {
                    sSQL = _sSQLs[1];
                    sSQL = sSQL.Replace("@iItemId", iItemId.ToString());
                    sSQL = sSQL.Replace("@iSubItemId", iSubItemId.ToString());
                    sSQL = sSQL.Replace("@iPriceLevel", iPriceLevel.ToString());
                    sSQL = sSQL.Replace("@iCurrency", iCurrency.ToString());
                    sSQL = sSQL.Replace("@iBoardBase", ((int)eBoadrdBase).ToString());
                    try
                    {
                        iLineId = Convert.ToInt32(_mdb.ExecuteScaler(sSQL));
                    }
                    catch
                    {
                        iLineId = 0;
                    }
                }

                // Walks down one level at a time until a line is found or level 0 is tried; asked
                // for level 2 with a line only at level 0, it queries 1 and then 0.
                while (bGetPriceFromLowerLevelWhenNeed && iLineId == 0 && iPriceLevel > 0)
                {
                    iPriceLevel--;
                    sSQL = _sSQLs[1];
                    sSQL = sSQL.Replace("@iItemId", iItemId.ToString());
                    sSQL = sSQL.Replace("@iSubItemId", iSubItemId.ToString());
                    sSQL = sSQL.Replace("@iPriceLevel", iPriceLevel.ToString());
                    sSQL = sSQL.Replace("@iCurrency", iCurrency.ToString());
                    sSQL = sSQL.Replace("@iBoardBase", ((int)eBoadrdBase).ToString());

                    try
                    {
                        iLineId = Convert.ToInt32(_mdb.ExecuteScaler(sSQL));
                    }
                    catch
                    {
                        iLineId = 0;
                    }

                }
                // With no line found the default line stays cleared, so the properties return the
                // date line's rates or zero.
                if (iLineId > 0)
                    DefPriceLine.LoadByLineId(iItemId, iLineId, _mdb, false);
                // The keys are recorded even when no line was found, so a repeat call with the
                // same keys does not query again.
                iItemId_LastFilled = a_iItemId;
                iSubItemId_LastFilled = a_iSubItemId;
                iPriceLevel_LastFilled = a_iPriceLevel;
                iCurrency_LastFilled = a_iCurrency;
                eBoardBase_LastFilled = a_eBoardBase;
            }
            if (bLoadBetweenDates)
            {
                // A date counts as a holiday when it falls inside any start-to-end range in the
                // Holidays table.
                sSQL = "select count(iLineId) from Holidays where '@dtDate' between dtStart and dtEnd";
                sSQL = sSQL.Replace("@dtDate", a_dtDate.ToString("yyyy-MM-dd"));
                bool bHoliday = Convert.ToInt16(_mdb.ExecuteScaler(sSQL)) > 0;
                // The field iItemId set by the last default reload is passed; it equals a_iItemId
                // whenever that reload ran on this call.
                LoadBetweenDates(iItemId, a_iSubItemId, a_iPriceLevel, a_iCurrency, a_eBoardBase, a_dtDate, _mdb, bHoliday);
                dtDate_LastFilled = a_dtDate;
            }
        }

        /// <summary>
        /// Line id last loaded into the date line, used to skip reloading the same line.
        /// </summary>
        private int iLastLineIdFilled;
        /// <summary>
        /// Picks the date line id from active date-range lists for the date, or, on a holiday with
        /// no such list, from the holiday list, then loads it or clears the date line.
        /// </summary>
        private void LoadBetweenDates(short iItemId, int iSubItemId, short iPriceLevel, short iCurrency,
            eBoardBase_t eBoardBase, DateTime dtDate, EZdb.CMdb _mdb, bool bHoliday)
        {
            int i = 0;
            string sSQL;
            if (i == 0)
            {
                sSQL = _sSQLs[6];
                sSQL = sSQL.Replace("iLineId", "count(iLineId)");
                sSQL = sSQL.Replace("@iItemId", iItemId.ToString());
                sSQL = sSQL.Replace("@iSubItemId", iSubItemId.ToString());
                sSQL = sSQL.Replace("@iPriceLevel", iPriceLevel.ToString());
                sSQL = sSQL.Replace("@iCurrency", iCurrency.ToString());
                sSQL = sSQL.Replace("@iBoardBase", ((int)eBoardBase).ToString());
                sSQL = sSQL.Replace("@dtDate", dtDate.ToString("yyyy-MM-dd"));
                // The first query only counts active matching lines, so the id query runs only
                // when one exists.
                sSQL += " AND bActive = 1";
                int iTemp = Convert.ToInt32(_mdb.ExecuteScaler(sSQL));
                if (iTemp > 0)
                {
                    sSQL = _sSQLs[6];
                    sSQL = sSQL.Replace("@iItemId", iItemId.ToString());
                    sSQL = sSQL.Replace("@iSubItemId", iSubItemId.ToString());
                    sSQL = sSQL.Replace("@iPriceLevel", iPriceLevel.ToString());
                    sSQL = sSQL.Replace("@iCurrency", iCurrency.ToString());
                    sSQL = sSQL.Replace("@iBoardBase", ((int)eBoardBase).ToString());
                    sSQL = sSQL.Replace("@dtDate", dtDate.ToString("yyyy-MM-dd"));
                    // Sorting by the length of the date range puts the shortest matching range
                    // first.
                    sSQL += " AND bActive = 1 ORDER BY datediff(d, dtStart, dtEnd)";
                    try
                    {
                        i = Convert.ToInt32(_mdb.ExecuteScaler(sSQL));
                    }
                    catch
                    {
                        i = 0;
                    }
                }
            }

            // Holiday prices are used only when no date-range line matched the date.
            if (bHoliday && i == 0)
            {
                sSQL = _sSQLs[8];
                sSQL = sSQL.Replace("iLineId", "count(iLineId)");
                sSQL = sSQL.Replace("@iItemId", iItemId.ToString());
                sSQL = sSQL.Replace("@iSubItemId", iSubItemId.ToString());
                sSQL = sSQL.Replace("@iPriceLevel", iPriceLevel.ToString());
                sSQL = sSQL.Replace("@iCurrency", iCurrency.ToString());
                sSQL = sSQL.Replace("@iBoardBase", ((int)eBoardBase).ToString());
                int iTemp = Convert.ToInt32(_mdb.ExecuteScaler(sSQL));
                if (iTemp > 0)
                {
                    sSQL = _sSQLs[8];
                    sSQL = sSQL.Replace("@iItemId", iItemId.ToString());
                    sSQL = sSQL.Replace("@iSubItemId", iSubItemId.ToString());
                    sSQL = sSQL.Replace("@iPriceLevel", iPriceLevel.ToString());
                    sSQL = sSQL.Replace("@iCurrency", iCurrency.ToString());
                    sSQL = sSQL.Replace("@iBoardBase", ((int)eBoardBase).ToString());
                    try
                    {
                        i = Convert.ToInt32(_mdb.ExecuteScaler(sSQL));
                    }
                    catch
                    {
                        i = 0;
                    }
                }
            }

            if (i > 0)
            {
                // A same-id reload still happens when cMidWeek is 0, which is the case after
                // LoadFromDB cleared the line because a key or the date changed.
                if (i != iLastLineIdFilled || BetweenDates_PriceLine.cMidWeek == 0)
                {
                    // Loaded with bNoDefaults set, so LoadByLineId uses SQL piece 7.
                    BetweenDates_PriceLine.LoadByLineId(iItemId, i, _mdb, true);
                    iLastLineIdFilled = i;
                }
            }
            else
            {
                // With no matching line the date line is zeroed, so every property falls back to
                // the default line.
                BetweenDates_PriceLine.Clear();
                iLastLineIdFilled = 0;
            }
        }
    }

    /// <summary>
    /// Plain data holder for one coupon on a reservation line, with its value and coupon number.
    /// </summary>
    public class CCoupon
    {
        public int iReservationLineId;
        public short iLineId;
        public short iCouponItemId;
        public short iCouponId;
        public decimal cValue;
        public string sCouponNo = "";
    }

}
