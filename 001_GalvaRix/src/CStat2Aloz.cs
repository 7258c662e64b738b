/*
 * Builds income statistics as DataSets. The chain of dsIncomeDetails overloads fills each omitted
 * argument with a default and ends in FillStatLines, whose result is turned into a DataSet by
 * dsListToDs. dsIncome_GroupBy then takes a view of detail rows and hands it to one of the private
 * dsRptBy* builders. Each builder creates one row per entity, adds money and quantity columns
 * through AddColumns_To_dsGroupBy, sums every detail row into its entity's row, and drops rows
 * that stay empty. dsIncome_GroupBy then fills the derived total and percentage columns. The
 * by-month grouping reads the _dtStart/_dtEnd fields, so these must hold the report range first,
 * either from the final dsIncomeDetails overload or from the dtStart/dtEnd setters.
 */
using System;
using System.Collections.Generic;
using System.Data;
using EldeTro;

namespace GalvaRix
{
    public partial class CStat2 {
        private eLang_t _eLang;

        /// <summary>
        /// Holds the statistic lines of this instance. lstDataAsIs returns this same list object,
        /// so callers see later changes to it, and Clear empties it in place.
        /// </summary>
        private List<CStatLine> lstStatLines;
        private DateTime _dtStart;
        private DateTime _dtEnd;
        private cStat2_EntityType_e eEntityType;
        private Dictionary<string, CCouponType> lstCouponTypes;
        private bool _bRptsWithNoVat;
        private Dictionary<short, decimal> _lstAgentsPercent;
        private BCDBInterface _DBInterface;
        private CExchangeRates _aExchangeRates;
        private CItems _Items;
        private Dictionary<string, bool> _lstClient_bClientNoVat = new Dictionary<string, bool>();

        /// <summary>
        /// These two properties write the same fields that the final dsIncomeDetails overload sets
        /// and that dsRptByMonth uses to build its month rows.
        /// </summary>
        public DateTime dtStart { get => _dtStart; set => _dtStart = value; }
        public DateTime dtEnd { get => _dtEnd; set => _dtEnd = value; }
        public List<CStatLine> lstDataAsIs { get => lstStatLines; }
        /// <summary>
        /// Keeps the list instance, so any reference obtained earlier through lstDataAsIs now sees
        /// an empty list.
        /// </summary>
        public void Clear() {
            if (lstStatLines != null) {
                lstStatLines.Clear();
            }
        }

        /// <summary>
        /// Grouping starts as ByItem until dsIncome_GroupBy sets it. The exchange rates object is
        /// built from the same database interface that the builders query.
        /// </summary>
        public CStat2(BCDBInterface a_DBInterface, eLang_t a_eLang) {
            _eLang = a_eLang;
            eEntityType = cStat2_EntityType_e.ByItem;
            lstStatLines = new List<CStatLine>();
            _DBInterface = a_DBInterface;
            _aExchangeRates = new CExchangeRates(_DBInterface);
        }

        /// <summary>
        /// Each overload in this chain adds one default (false flags, zero ids) and forwards the
        /// call to the next longer overload. All of them end in the fifteen-argument overload.
        /// </summary>
        public DataSet dsIncomeDetails(eFillSource_t eFillSource, short iItemId, short iItemBranchId, string sRptName, DateTime dtStart, DateTime dtEnd, cStat2_ReportType_e eReportType) {
            bool bRptPropOwner = false;
            return dsIncomeDetails(eFillSource, iItemId, iItemBranchId, sRptName, dtStart, dtEnd, eReportType, bRptPropOwner);
        }
        /// <summary>
        /// Takes a caller-supplied time point but sets every flag to false and the order, extra and
        /// agent ids to zero, then calls the final overload directly.
        /// </summary>
        public DataSet dsIncomeDetails_WithTimePoint(eFillSource_t eFillSource, short iItemId, short iItemBranchId, string sRptName, DateTime dtStart, DateTime dtEnd, DateTime dtTimePoint, cStat2_ReportType_e eReportType) {
            bool bRptPropOwner = false;
            bool bIgnoreProfitCenters = false;
            bool bIncludeCancelaed = false;
            bool bByPackages = false;
            int iOrderId = 0;
            short iExtraId = 0;
            short iAgentId = 0;
            return dsIncomeDetails(eFillSource, iItemId, iItemBranchId, sRptName, dtStart, dtEnd, dtTimePoint, eReportType, bRptPropOwner, bIgnoreProfitCenters, bIncludeCancelaed, bByPackages, iOrderId, iExtraId, iAgentId);
        }
        public DataSet dsIncomeDetails(eFillSource_t eFillSource, short iItemId, short iItemBranchId, string sRptName, DateTime dtStart, DateTime dtEnd, cStat2_ReportType_e eReportType, bool bRptPropOwner) {
            bool bIgnoreProfitCenters = false;
            return dsIncomeDetails(eFillSource, iItemId, iItemBranchId, sRptName, dtStart, dtEnd, eReportType, bRptPropOwner, bIgnoreProfitCenters);
        }
        public DataSet dsIncomeDetails(eFillSource_t eFillSource, short iItemId, short iItemBranchId, string sRptName, DateTime dtStart, DateTime dtEnd, cStat2_ReportType_e eReportType, bool bRptPropOwner, bool bIgnoreProfitCenters) {
            bool bIncludeCancelaed = false;
            return dsIncomeDetails(eFillSource, iItemId, iItemBranchId, sRptName, dtStart, dtEnd, eReportType, bRptPropOwner, bIgnoreProfitCenters, bIncludeCancelaed);
        }
        public DataSet dsIncomeDetails(eFillSource_t eFillSource, short iItemId, short iItemBranchId, string sRptName, DateTime dtStart, DateTime dtEnd, cStat2_ReportType_e eReportType, bool bRptPropOwner, bool bIgnoreProfitCenters, bool bIncludeCancelaed) {
            bool bByPackages = false;
            int iOrderId = 0;
            return dsIncomeDetails(eFillSource, iItemId, iItemBranchId, sRptName, dtStart, dtEnd, eReportType, bRptPropOwner, bIgnoreProfitCenters, bIncludeCancelaed, bByPackages, iOrderId);
        }
        public DataSet dsIncomeDetails(eFillSource_t eFillSource, short iItemId, short iItemBranchId, string sRptName, DateTime dtStart, DateTime dtEnd, cStat2_ReportType_e eReportType, bool bRptPropOwner, bool bIgnoreProfitCenters, bool bIncludeCancelaed, bool bByPackages) {
            int iOrderId = 0;
            return dsIncomeDetails(eFillSource, iItemId, iItemBranchId, sRptName, dtStart, dtEnd, eReportType, bRptPropOwner, bIgnoreProfitCenters, bIncludeCancelaed, bByPackages, iOrderId);
        }
        public DataSet dsIncomeDetails(eFillSource_t eFillSource, short iItemId, short iItemBranchId, string sRptName, DateTime dtStart, DateTime dtEnd, cStat2_ReportType_e eReportType, bool bRptPropOwner, bool bIgnoreProfitCenters, bool bIncludeCancelaed, bool bByPackages, int iOrderId) {
            short iExtraId = 0;
            return dsIncomeDetails(eFillSource, iItemId, iItemBranchId, sRptName, dtStart, dtEnd, eReportType, bRptPropOwner, bIgnoreProfitCenters, bIncludeCancelaed, bByPackages, iOrderId, iExtraId);
        }
        /// <summary>
        /// The overloads without a time point end here. This one passes a fixed time point constant
        /// and agent id zero.
        /// </summary>
        public DataSet dsIncomeDetails(eFillSource_t eFillSource, short iItemId, short iItemBranchId, string sRptName, DateTime dtStart, DateTime dtEnd, cStat2_ReportType_e eReportType, bool bRptPropOwner, bool bIgnoreProfitCenters, bool bIncludeCancelaed, bool bByPackages, int iOrderId, short iExtraId) {
            DateTime dtTimePoint = Convert.ToDateTime("2001-01-01");
            short iAgentId = 0;
            return dsIncomeDetails(eFillSource, iItemId, iItemBranchId, sRptName, dtStart, dtEnd, dtTimePoint, eReportType, bRptPropOwner, bIgnoreProfitCenters, bIncludeCancelaed, bByPackages, iOrderId, iExtraId, iAgentId);
        }
        /// <summary>
        /// Fills the statistic lines first and then builds the result. A false return from
        /// FillStatLines gives null rather than an empty DataSet, so callers must check for null.
        /// </summary>
        public DataSet dsIncomeDetails(eFillSource_t eFillSource, short iItemId, short iItemBranchId, string sRptName, DateTime dtStart, DateTime dtEnd, DateTime dtTimePoint, cStat2_ReportType_e eReportType, bool bRptPropOwner, bool bIgnoreProfitCenters, bool bIncludeCancelaed, bool bByPackages, int iOrderId, short iExtraId, short iAgentId) {
            bool bRet = FillStatLines(eFillSource, iItemId, iItemBranchId, dtStart, dtEnd, dtTimePoint, eReportType, bRptPropOwner, bIgnoreProfitCenters, bIncludeCancelaed, bByPackages, iOrderId, iExtraId, iAgentId);
            // The range is stored whether or not the fill succeeded, so a later ByMonth grouping
            // uses the dates of this call.
            _dtStart = dtStart;
            _dtEnd = dtEnd;
            if (!bRet) {
                return null;
            }
            return dsListToDs();
        }
        /// <summary>
        /// Passes -1 as the top-level department id, and only the ByDeptId branch uses that value.
        /// </summary>
        public DataSet dsIncome_GroupBy(CItem a_Item,bool bHeadOffice, short iItemId, DataView dv, cStat2_EntityType_e eByWhat) {
            short iTopLevelDeptId = -1;
            return dsIncome_GroupBy(a_Item, bHeadOffice, iItemId, dv, eByWhat, iTopLevelDeptId);
        }
        /// <summary>
        /// Records the grouping in eEntityType and sends the view to the matching builder. ByItem
        /// and ByRoomType share dsRptBySubItem, which uses eByWhat to choose its rows and key, and
        /// the two pay-client cases differ only in bAllClients. The loops after the switch then
        /// compute the derived columns for every row the builder kept.
        /// </summary>
        public DataSet dsIncome_GroupBy(CItem a_Item, bool bHeadOffice, short iItemId, DataView dv, cStat2_EntityType_e eByWhat, short iTopLevelDeptId) {
            eEntityType = eByWhat;
            DataSet ds = null;
            switch (eEntityType) {
                case cStat2_EntityType_e.ByItem: ds = dsRptBySubItem(a_Item, bHeadOffice, iItemId, dv, eByWhat); break;
                case cStat2_EntityType_e.ByRoomType: ds = dsRptBySubItem(a_Item, bHeadOffice, iItemId, dv, eByWhat); break;
                case cStat2_EntityType_e.ByRoomNum: ds = dsRptByRoomId(a_Item, bHeadOffice, iItemId, dv); break;
                case cStat2_EntityType_e.ByAgent: ds = dsRptByAgentId(a_Item, bHeadOffice, iItemId, dv); break;
                case cStat2_EntityType_e.BySalesSegment: ds = dsRptBySalesSegment(a_Item, bHeadOffice, iItemId, dv); break;
                case cStat2_EntityType_e.ByAdvertiserId: ds = dsRptByAdvertiser(a_Item, bHeadOffice, iItemId, dv); break;
                case cStat2_EntityType_e.ByDeptId: ds = dsRptByDeptId(a_Item, bHeadOffice, iItemId, dv, iTopLevelDeptId); break;
                case cStat2_EntityType_e.ByPayClientId:
                    {
                        bool bAllClients = false;
                        ds = dsRptByPayClient(a_Item, bHeadOffice, iItemId, dv, bAllClients);
                        break;
                    }
                case cStat2_EntityType_e.ByPayClientId_AllClients:
                    {
                        bool bAllClients = true;
                        ds = dsRptByPayClient(a_Item, bHeadOffice, iItemId, dv, bAllClients);
                     break;
                    }
                case cStat2_EntityType_e.ByOrder: ds = dsRptByOrderId(a_Item, bHeadOffice, iItemId, dv); break;
                case cStat2_EntityType_e.ByCustom1: ds = dsRptByCustom1(a_Item, bHeadOffice, iItemId, dv); break;
                case cStat2_EntityType_e.ByCompany: ds = dsRptByCompany(a_Item, bHeadOffice, iItemId, dv); break;
                case cStat2_EntityType_e.ByMonth: ds = dsRptByMonth(a_Item, bHeadOffice, iItemId, dv); break;
                case cStat2_EntityType_e.ByAgentOrAdvertiser: ds = dsRptByAgentOrAdvertiser(a_Item, bHeadOffice, iItemId, dv); break;
                case cStat2_EntityType_e.ByPriceLevel: ds = dsRptByPriceLevel(a_Item, bHeadOffice, iItemId, dv); break;
                case cStat2_EntityType_e.ByExtraId: ds = dsRptByExtraId(a_Item, bHeadOffice, iItemId, dv); break;
                case cStat2_EntityType_e.BySaleId: ds = dsRptBySaleId(a_Item, bHeadOffice, iItemId, dv, eByWhat); break;
                case cStat2_EntityType_e.ByGroups_Individuals: ds = dsRptByGroups_Individuals(a_Item,bHeadOffice, iItemId, dv); break;
            }

            // The first pass fills the per-row derived columns and sums cTotalLine across all
            // rows. Percentages need that grand total, so they are set in a second pass.
            DataView dvNew = ds.Tables[0].DefaultView;
            DataRowView drvNew;

            decimal cTotalAllLines = 0;

            for (int i=0;i<dvNew.Count;i++) 
            {
                drvNew = dvNew[i];

                try
                {
                    // A value that cannot be converted, such as DBNull, is caught here and sets
                    // cLina to zero. The cExtras and later sums have no such catch.
                    drvNew["cLina"] = Convert.ToDecimal(drvNew["cLina_NoCoupons"]) + Convert.ToDecimal(drvNew["cLina_CouponsOnly"]);
                }
                catch {
                    drvNew["cLina"] = 0;
                }
                drvNew["cExtras"] = Convert.ToDecimal(drvNew["cExtras_NoCoupons"]) + Convert.ToDecimal(drvNew["cExtras_CouponsOnly"]);
                drvNew["cTotalLine"] = Convert.ToDecimal(drvNew["cLina"]) + Convert.ToDecimal(drvNew["cExtras"]);
                drvNew["cTotalLine_Minus_cAgent"] = Convert.ToDecimal(drvNew["cTotalLine"])  - Convert.ToDecimal(drvNew["cAgent"]);
                // When the quantity is zero the division is skipped, so cIncomeDivQty keeps
                // whatever value the column already had. The same holds for cIncomeDivQtyBeds.
                if (Convert.ToDecimal(drvNew["iQty"]) != 0)
                {
                    drvNew["cIncomeDivQty"] = Convert.ToDecimal(drvNew["cTotalLine_Minus_cAgent"]) / Convert.ToDecimal(drvNew["iQty"]);
                }
                if (Convert.ToDecimal(drvNew["iQtyBeds"]) != 0)
                {
                    drvNew["cIncomeDivQtyBeds"] = Convert.ToDecimal(drvNew["cTotalLine_Minus_cAgent"]) / Convert.ToDecimal(drvNew["iQtyBeds"]);
                }
                // The total uses cTotalLine, which is before the agent amount is taken off, so the
                // percentages below are shares of gross line totals.
                cTotalAllLines += Convert.ToDecimal(drvNew["cTotalLine"]);
            }
            // For example, two rows with cTotalLine 300 and 100 give a total of 400, so their
            // cTotal_Percent values are 75 and 25. A zero total sets every row to 0 instead of
            // dividing.
            for (int i = 0; i < dvNew.Count; i++) {
                drvNew = dvNew[i];
                drvNew["cTotal_Percent"] = cTotalAllLines == 0 ? 0 : 100 * Convert.ToDecimal(drvNew["cTotalLine"]) / cTotalAllLines;
            }
            return ds;
        }
        /// <summary>
        /// Splits each detail row across the calendar months it spans and sums the parts into one
        /// row per month of the report range. Any exception inside the outer try is swallowed, and
        /// dsRet is returned as it stood at that point.
        /// </summary>
        private DataSet dsRptByMonth(CItem a_Item,bool bHeadOffice, short iItemId, DataView dv) {
            List<int> lstEntityIds = new List<int>();
            DataSet dsRet = new DataSet();
            DataTable dtRoomNum = new DataTable("MonthTable");
            int iEntityId = 0; 
            try
            {
                dsRet.Tables.Add(dtRoomNum);
                dtRoomNum.Columns.Add("iEntityId", typeof(int));
                dtRoomNum.Columns.Add("sEntityName", typeof(string));
                // Month rows run from the month of _dtStart up to the month that holds the day
                // before _dtEnd, so _dtEnd itself is exclusive. If _dtEnd is the first day of a
                // month, that month gets no row. The do-while always adds at least the first
                // month.
                DateTime dtTest = new DateTime(_dtStart.Year, _dtStart.Month, 1);
                DateTime dtLastDay = _dtEnd.AddDays(-1);
                do
                {
                    // The key is year times 100 plus month, so month 3 of a year Y is stored as
                    // Y*100+3. lstEntityIds keeps these keys in row order, so a key's list index
                    // is its row index.
                    iEntityId = (dtTest.Year) * 100 + (dtTest.Month);
                    DataRow newRow = dsRet.Tables[0].NewRow();
                    newRow["iEntityId"] = iEntityId;
                    newRow["sEntityName"] = String.Format("{0}/{1}", dtTest.Month, dtTest.Year);
                    dsRet.Tables[0].Rows.Add(newRow);
                    lstEntityIds.Add(iEntityId);        //copy of dsRet.Tables[0]
                    dtTest = dtTest.AddMonths(1);
                } while (dtTest <= dtLastDay);
                try
                {
                    // If adding the columns throws, the error is ignored here. The summing below
                    // then reads columns that are missing, and that error is caught by the outer
                    // catch.
                    dsRet = AddColumns_To_dsGroupBy(a_Item.iItemId, dsRet, cStat2_EntityType_e.ByMonth);
                }
                catch
                {

                }
                int i_Index = -1;
                iEntityId = 0;
                double dPartOf = 1;

                foreach (DataRowView drv in dv)  //SUM income data by rooms and time
                {
                    // Unlike the month list, each detail row's end date is inclusive. The loop
                    // below walks month by month from dtStart to dtEnd.
                    DateTime dtStart = Convert.ToDateTime(drv["dtStart"]);
                    DateTime dtEnd = Convert.ToDateTime(drv["dtEnd"]);
                    DateTime dtTestWork = dtStart;
                    // dtMonthEnd marks the end of the current slice. It starts as the last day of
                    // dtStart's month and later becomes either the next month's last day or dtEnd.
                    DateTime dtMonthEnd = new DateTime(dtStart.Year, dtStart.Month, DateTime.DaysInMonth(dtStart.Year, dtStart.Month));

                    int iOrderIdFloat = Convert.ToInt32(drv["iOrderId"]);

                    do
                    {
                        iEntityId = (dtTestWork.Year) * 100 + (dtTestWork.Month);
                        // IndexOf returns -1 for any month that has no row, whichever side of the
                        // range it lies on, so row 0 takes that slice.
                        i_Index = lstEntityIds.IndexOf(iEntityId);
                        if (i_Index < 0)     //Dates before the report range go to the first month
                        {
                            i_Index = 0;
                        }
                        DataRow dr = dsRet.Tables[0].Rows[i_Index];
                        double ItemQty = Convert.ToInt32(drv["iQty"]);
                        double ItemQtyBeds = Convert.ToInt32(drv["iQtyBeds"]);
                        int NightAmount = Convert.ToInt32(drv["iOrderId"]);
                        // Days in this slice count both ends, up to the earlier of dtEnd and the
                        // month's last day. For example, a row running from the 20th of a 30-day
                        // month to the 5th of the next gives 11 days (30-20+1) and then 5 days
                        // (5-1+1), 16 in all.
                        int iDaysInMonth = Convert.ToInt32((((dtEnd > dtMonthEnd) ? dtMonthEnd : dtEnd) - dtTestWork).Days) + 1;
                        short iLineSource = Convert.ToInt16(drv["iLineSource"]);
                        eDebitType_t eExtraDebitType = (eDebitType_t)Convert.ToInt32(drv["eExtraDebitType"]);

                        // dPartOf is the share of the row's amounts given to this month. ResExtra
                        // lines of StatClientPays_CouponPrice divide the slice days by iQty.
                        // ResExtra lines of ClientPays_CouponPrice or Agent_CouponPrice divide by
                        // iNightsInRange. Every other ResExtra line keeps the full amount in each
                        // month it touches.
                        if (iLineSource == Convert.ToInt16(eCStat3_LineSource_t.ResExtra)
                        && eExtraDebitType == eDebitType_t.StatClientPays_CouponPrice
                            )
                        {
                            dPartOf = iDaysInMonth / ItemQty;
                        }
                        else if (iLineSource == Convert.ToInt16(eCStat3_LineSource_t.ResExtra)
                            && (eExtraDebitType == eDebitType_t.ClientPays_CouponPrice
                                    || eExtraDebitType == eDebitType_t.Agent_CouponPrice)
                        ) {
                            // The cast to double keeps this division fractional. An integer
                            // division would round shares below one night down to zero.
                            int unitDuration = Convert.ToInt32( drv["iNightsInRange"] );

                            dPartOf = (double)iDaysInMonth / unitDuration;
                        }
                        else if (iLineSource == Convert.ToInt16(eCStat3_LineSource_t.ResExtra)
                            && eExtraDebitType == default(eDebitType_t)) {
                            dPartOf = 1;
                        }
                        else if (iLineSource == Convert.ToInt16(eCStat3_LineSource_t.ResExtra))
                        {
                            dPartOf = 1;
                        }
                        else if ( (iDaysInMonth < ItemQty) && ( iLineSource == Convert.ToInt16(eCStat3_LineSource_t.Room) ) )
                        {
                            dPartOf = iDaysInMonth / ItemQty;
                        }
                        else
                        {
                            dPartOf = 1;
                        }
                         // The month's quantity grows by the slice day count, not by the row's
                         // iQty, and this applies to extra lines as well as room lines.
                         dr["iQty"] = Convert.ToDouble(dr["iQty"]) + iDaysInMonth;
                        // Beds are spread per day at the row's beds-per-quantity rate. For
                        // example, 32 beds over iQty 16 gives 11*2 = 22 for an 11-day slice. A
                        // zero iQty adds nothing.
                        dr["iQtyBeds"] = (ItemQty == 0 ? 0 : iDaysInMonth * (ItemQtyBeds / ItemQty)) + Convert.ToDouble(dr["iQtyBeds"]);
                        decimal cLinaNoCoupons = Convert.ToDecimal(drv["cLina_NoCoupons"]);
                        // Each money column is scaled as a double and converted back to decimal,
                        // then added to the month's running sum.
                        dr["cLina_NoCoupons"] = Convert.ToDecimal(dr["cLina_NoCoupons"]) + Convert.ToDecimal(Convert.ToDouble(drv["cLina_NoCoupons"]) * dPartOf);
                        
                        dr["cLina_CouponsOnly"] = Convert.ToDecimal(dr["cLina_CouponsOnly"]) + Convert.ToDecimal(Convert.ToDouble(drv["cLina_CouponsOnly"]) * dPartOf);
                        decimal cExtras_NoCoupons = Convert.ToDecimal(drv["cExtras_NoCoupons"]);
                        dr["cExtras_NoCoupons"] = Convert.ToDecimal(dr["cExtras_NoCoupons"]) + Convert.ToDecimal(Convert.ToDouble(drv["cExtras_NoCoupons"]) * dPartOf);

                        dr["cExtras_CouponsOnly"] = Convert.ToDecimal(dr["cExtras_CouponsOnly"]) + Convert.ToDecimal(Convert.ToDouble(drv["cExtras_CouponsOnly"]) * dPartOf);
                        dr["cAgent"] = Convert.ToDecimal(dr["cAgent"]) + Convert.ToDecimal(Convert.ToDouble(drv["cAgent"]) * dPartOf);
                        dr["cLina_Turists"] = Convert.ToDecimal(dr["cLina_Turists"]) + Convert.ToDecimal(Convert.ToDouble(drv["cLina_Turists"]) * dPartOf);
                        dr["cExtras_Turists"] = Convert.ToDecimal(dr["cExtras_Turists"]) + Convert.ToDecimal(Convert.ToDouble(drv["cExtras_Turists"]) * dPartOf);
                        // The discount takes the same dPartOf share as the amounts.
                        dr["cDiscount"] = Convert.ToDecimal(dr["cDiscount"]) + Convert.ToDecimal(Convert.ToDouble(drv["cDiscount"]) * dPartOf);
                        
                        //For Next Month
                        dtTestWork = dtMonthEnd.AddDays(1);

                        // The next slice starts the day after the current month end. It ends at
                        // dtEnd when dtEnd falls in that month, otherwise at that month's last
                        // day. The loop stops once the start passes dtEnd.
                        dtMonthEnd =  dtEnd;
                        if (dtTestWork.Year != dtMonthEnd.Year || dtTestWork.Month != dtMonthEnd.Month)
                        {
                            dtMonthEnd =  new DateTime(dtTestWork.Year, dtTestWork.Month, DateTime.DaysInMonth(dtTestWork.Year, dtTestWork.Month));
                        }
                    } while (dtTestWork <= dtEnd);
                }
                int j = 0;
                // Rows are visited from last to first, so removing one does not shift rows that
                // are still to be checked. Removal runs only after all sums are done, so the
                // key-to-row mapping stays valid while summing.
                for (int ii = dsRet.Tables[0].Rows.Count; ii > 0; ii--)  //Remove empty rows
                {
                    j = ii - 1;
                    DataRow dr = dsRet.Tables[0].Rows[j];
                    // cAgent, cDiscount and iQtyBeds are not in this test, so a row that holds
                    // only agent, discount or bed values is removed.
                    if (Convert.ToDecimal(dr["iQty"])
                        + Convert.ToDecimal(dr["cLina_NoCoupons"] ) 
                        + Convert.ToDecimal(dr["cLina_CouponsOnly"]) 
                        + Convert.ToDecimal(dr["cExtras_CouponsOnly"]) 
                        + Convert.ToDecimal(dr["cExtras_NoCoupons"]) 
                        + Convert.ToDecimal(dr["cExtras_Turists"])
                        + Convert.ToDecimal(dr["cLina_Turists"])
                    == 0)
                    {
                        dsRet.Tables[0].Rows.Remove(dr);
                    }
                }
            }
            catch (System.Exception)
            {
            }

            return dsRet;
        }

        /// <summary>
        /// Groups by item when eByWhat is ByItem and by sub-item otherwise. It builds one row per
        /// entity from the database and then sums every view row into the row whose key matches.
        /// </summary>
        private DataSet dsRptBySubItem(CItem a_Item, bool bHeadOffice, short iItemId, DataView dv, cStat2_EntityType_e eByWhat) {
            DataRow dr, drw;
            DataSet dsRet = new DataSet();
            DataTable dtRoomNum = new DataTable();
            dsRet.Tables.Add(dtRoomNum);
            dtRoomNum.Columns.Add("iItemId", typeof(Int32));
            dtRoomNum.Columns.Add("iSubItemId", typeof(Int32));
            dtRoomNum.Columns.Add("sEntityName", typeof(String));
            List<int> lstEntityIds = new List<int>();
            DataSet dsItems = null;
            // In the ByItem case both id columns take the item's own id, because only the item id
            // serves as the key here.
            if (eByWhat == cStat2_EntityType_e.ByItem)
            {
                dsItems = _DBInterface.dsItems(iItemId);
                foreach (DataRow dr2 in dsItems.Tables[0].Rows)
                {
                    DataRow newRow = dsRet.Tables[0].NewRow();
                    newRow["iItemId"] = dr2["iItemId"];
                    newRow["iSubItemId"] = dr2["iItemId"];
                    newRow["sEntityName"] = dr2["sName"];
                    dsRet.Tables[0].Rows.Add(newRow);
                }
            }
            else  // Group by room type
            {
                List<short> lstItemIds = new List<short>();
                // At head office, the sub-items of every item returned for a_Item are listed,
                // except a_Item itself. Elsewhere only a_Item's sub-items are listed.
                if (bHeadOffice)
                {
                    dsItems = _DBInterface.dsItems(a_Item.iItemId);
                    foreach (DataRow dr2 in dsItems.Tables[0].Rows)
                    {
                        if (a_Item.iItemId != Convert.ToInt16(dr2["iItemId"]))
                        {
                            lstItemIds.Add(Convert.ToInt16(dr2["iItemId"]));
                        }
                    }
                }
                else
                {
                    lstItemIds.Add(a_Item.iItemId);
                }
                DataSet ds;
                foreach (short iItemId2 in lstItemIds)
                {
                    ds = _DBInterface.dsSubItems(iItemId2, 0);
                    foreach (DataRow dr2 in ds.Tables[0].Rows)
                    {
                        DataRow newRow = dsRet.Tables[0].NewRow();
                        newRow["iItemId"] = dr2["iItemId"];
                        newRow["iSubItemId"] = dr2["iSubItemId"];
                        newRow["sEntityName"] = dr2["sName"];
                        dsRet.Tables[0].Rows.Add(newRow);
                    }
                }
                // This extra row has sub-item id 0 and collects view rows with sub-item 0 under a
                // translated label. It is added only in the non-ByItem branch.
                dr = dsRet.Tables[0].NewRow();
                dr["iItemId"] = iItemId;
                dr["iSubItemId"] = 0;
                dr["sEntityName"] = _DBInterface.Translate("WithNoRoom", _eLang);
                dsRet.Tables[0].Rows.Add(dr);
            }
            // Keys are read from the table before AddColumns_To_dsGroupBy replaces dsRet. The
            // lookup by index therefore relies on the returned table keeping these rows in the
            // same order.
            for (int i = 0; i < dsRet.Tables[0].Rows.Count; i++)
            {
                lstEntityIds.Add(Convert.ToInt32(dsRet.Tables[0].Rows[i][(eByWhat == cStat2_EntityType_e.ByItem ? "iItemId" : "iSubItemId")]));
            }
            try {
                dsRet = AddColumns_To_dsGroupBy(a_Item.iItemId, dsRet, eByWhat);
            }
            catch {

            }
            int i_Index = -1;
            int iEntityId = 0;
            try
            {
                foreach (DataRowView drv in dv)  //SUM income data by subItems (rooms or room types)
                {
                    drw = drv.Row;
                    // IndexOf returns the first match, so if one sub-item id appears under two
                    // items, both sets of detail rows add to the earlier row.
                    iEntityId = (int)eByWhat == (int)cStat2_EntityType_e.ByItem ? Convert.ToInt16(drw["iItemId"]) : Convert.ToInt32(drw["iSubItemId"]);
                    i_Index = lstEntityIds.IndexOf(iEntityId);
                    // An id missing from the list gives index -1, and the resulting exception is
                    // caught by the catch below, which ends the summing with the rows filled so
                    // far.
                    dr = dsRet.Tables[0].Rows[i_Index];
                    // The row's item id is overwritten with the item id of each detail row summed
                    // into it, so the last one summed stays.
                    dr["iItemId"] = Convert.ToInt16(drw["iItemId"]);
                    dr["iQty"] = Convert.ToDouble(dr["iQty"]) + Convert.ToDouble(drw["iQty"]);
                    dr["iQtyBeds"] = Convert.ToDouble(dr["iQtyBeds"]) + Convert.ToDouble(drw["iQtyBeds"]);
                    dr["cLina_NoCoupons"] = Convert.ToDecimal(dr["cLina_NoCoupons"]) + Convert.ToDecimal(drw["cLina_NoCoupons"]);
                    dr["cLina_CouponsOnly"] = Convert.ToDecimal(dr["cLina_CouponsOnly"]) + Convert.ToDecimal(drw["cLina_CouponsOnly"]);
                    dr["cExtras_NoCoupons"] = Convert.ToDecimal(dr["cExtras_NoCoupons"]) + Convert.ToDecimal(drw["cExtras_NoCoupons"]);
                    dr["cExtras_CouponsOnly"] = Convert.ToDecimal(dr["cExtras_CouponsOnly"]) + Convert.ToDecimal(drw["cExtras_CouponsOnly"]);
                    dr["cAgent"] = Convert.ToDecimal(dr["cAgent"]) + Convert.ToDecimal(drw["cAgent"]);
                    dr["cLina_Turists"] = Convert.ToDecimal(dr["cLina_Turists"]) + Convert.ToDecimal(drw["cLina_Turists"]);
                    dr["cExtras_Turists"] = Convert.ToDecimal(dr["cExtras_Turists"]) + Convert.ToDecimal(drw["cExtras_Turists"]);
                    dr["cDiscount"] = Convert.ToDecimal(dr["cDiscount"]) + Convert.ToDecimal(drw["cDiscount"]);
                }
                int j = 0;
                // The empty-row test matches the by-month builder: cAgent, cDiscount and iQtyBeds
                // are not counted, and rows are visited backwards.
                for (int i = dsRet.Tables[0].Rows.Count; i > 0; i--)  //Remove empty rows
                {
                    j = i - 1;
                    dr = dsRet.Tables[0].Rows[j];
                    if (Convert.ToDecimal(dr["iQty"])
                        + Convert.ToDecimal(dr["cLina_NoCoupons"])
                        + Convert.ToDecimal(dr["cLina_CouponsOnly"])
                        + Convert.ToDecimal(dr["cExtras_CouponsOnly"])
                        + Convert.ToDecimal(dr["cExtras_NoCoupons"])
                        + Convert.ToDecimal(dr["cExtras_Turists"])
                        + Convert.ToDecimal(dr["cLina_Turists"])
                    == 0)
                    {
                        dsRet.Tables[0].Rows.Remove(dr);
                    }
                }
            }
            catch (Exception)
            {

            }
            return dsRet;
        }
        /// <summary>
        /// Groups the view by sale id, with one row per sale returned for iItemId plus a web-site
        /// row. Unlike the other two builders, neither the summing nor the row removal is inside a
        /// try, so conversion errors reach the caller.
        /// </summary>
        private DataSet dsRptBySaleId(CItem a_Item, bool bHeadOffice, short iItemId, DataView dv, cStat2_EntityType_e eByWhat)
        {
            DataRow dr, drv;
            DataSet dsRet = new DataSet();
            DataTable dtRoomNum = new DataTable();
            dsRet.Tables.Add(dtRoomNum);
            dtRoomNum.Columns.Add("iSaleId", typeof(Int32));
            dtRoomNum.Columns.Add("sEntityName", typeof(String));
            List<int> lstEntityIds = new List<int>();
            foreach (DataRow dr2 in _DBInterface.dsSales(iItemId).Tables[0].Rows)
            {
                DataRow newRow = dsRet.Tables[0].NewRow();
                newRow["iSaleId"] = dr2["iSaleId"];
                newRow["sEntityName"] = dr2["sDesc"];
                dsRet.Tables[0].Rows.Add(newRow);
            }
            // Int32.MaxValue serves as the key of the web-site row. The table therefore always has
            // at least this row, so the row-0 fallback below always finds a row.
            dr = dsRet.Tables[0].NewRow();
            dr["iSaleId"] = Int32.MaxValue;
            dr["sEntityName"] = _DBInterface.Translate("WebSite", _eLang);
            dsRet.Tables[0].Rows.Add(dr);
            try
            {
                // The columns are added for a_Item.iItemId, while the sale rows above come from
                // the iItemId parameter.
                dsRet = AddColumns_To_dsGroupBy(a_Item.iItemId, dsRet, cStat2_EntityType_e.BySaleId);
            }
            catch
            {

            }
            // Keys are read here, after AddColumns_To_dsGroupBy, from the table that the summing
            // indexes into.
            for (int i = 0; i < dsRet.Tables[0].Rows.Count; i++)
            {
                lstEntityIds.Add(Convert.ToInt32(dsRet.Tables[0].Rows[i]["iSaleId"]));
            }
            int i_Index = -1;
            int iEntityId = 0;
            foreach (DataRowView drw in dv)  //SUM income data by sale
            {
                drv = drw.Row;
                // Only rows with sale id 0 can be moved to the web-site row. Rows with other sale
                // ids keep their own id.
                iEntityId = Convert.ToInt16(drv["iSaleId"]);
                if (iEntityId == 0 && Convert.ToInt32(drv["iAgentId"])==254)   //254 is the agent id for web site incomes
                {
                    iEntityId = Int32.MaxValue;
                }

                // Any sale id not in the list falls to row 0. That row is the first sale returned,
                // or the web-site row when no sales were returned.
                i_Index = lstEntityIds.IndexOf(iEntityId);
                if (i_Index < 0) {
                    i_Index = 0;
                }
                dr = dsRet.Tables[0].Rows[i_Index];
                 dr["iQty"] = Convert.ToDouble(dr["iQty"]) + Convert.ToDouble(drv["iQty"]);
                dr["iQtyBeds"] = Convert.ToDouble(dr["iQtyBeds"]) + Convert.ToDouble(drv["iQtyBeds"]);
                dr["cLina_NoCoupons"] = Convert.ToDecimal(dr["cLina_NoCoupons"]) + Convert.ToDecimal(drv["cLina_NoCoupons"]);
                dr["cLina_CouponsOnly"] = Convert.ToDecimal(dr["cLina_CouponsOnly"]) + Convert.ToDecimal(drv["cLina_CouponsOnly"]);
                dr["cExtras_NoCoupons"] = Convert.ToDecimal(dr["cExtras_NoCoupons"]) + Convert.ToDecimal(drv["cExtras_NoCoupons"]);
                dr["cExtras_CouponsOnly"] = Convert.ToDecimal(dr["cExtras_CouponsOnly"]) + Convert.ToDecimal(drv["cExtras_CouponsOnly"]);
                dr["cAgent"] = Convert.ToDecimal(dr["cAgent"]) + Convert.ToDecimal(drv["cAgent"]);
                dr["cLina_Turists"] = Convert.ToDecimal(dr["cLina_Turists"]) + Convert.ToDecimal(drv["cLina_Turists"]);
                dr["cExtras_Turists"] = Convert.ToDecimal(dr["cExtras_Turists"]) + Convert.ToDecimal(drv["cExtras_Turists"]);
                dr["cDiscount"] = Convert.ToDecimal(dr["cDiscount"]) + Convert.ToDecimal(drv["cDiscount"]);
            }
            int j = 0;
            // Rows are visited backwards so that removal is safe, with the same columns in the
            // test as the other builders.
            for (int i = dsRet.Tables[0].Rows.Count; i > 0; i--)  //Remove empty rows
            {
                j = i - 1;
                dr = dsRet.Tables[0].Rows[j];
                if (Convert.ToDecimal(dr["iQty"])
                    + Convert.ToDecimal(dr["cLina_NoCoupons"])
                    + Convert.ToDecimal(dr["cLina_CouponsOnly"])
                    + Convert.ToDecimal(dr["cExtras_CouponsOnly"])
                    + Convert.ToDecimal(dr["cExtras_NoCoupons"])
                    + Convert.ToDecimal(dr["cExtras_Turists"])
                    + Convert.ToDecimal(dr["cLina_Turists"])
                == 0)
                {
                    dsRet.Tables[0].Rows.Remove(dr);
                }
            }
            return dsRet;
        }
    }
}
