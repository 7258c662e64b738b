/*
 * Report type selector numbered from 0, mixing date bases with expense views and revenue-counting
 * options.
 */
namespace EldeTro
{
    public enum cStat2_ReportType_e
    {
        ByDatesRange = 0,
        ByDtCreated = 1,
        ByDtStart = 2,
        eMesofRange_Sale_Consumption = 3,
        eMesofRange_Consumption = 4,
        eExpenses = 5,
        DoNotCountCouponUtilizationForRevenue = 6,
        ExpecteToday_EPP = 7
    }
}
