/*
 * Order-report date criterion with explicit values, where By_dtEnd is 2 and By_dtCreated is 3.
 */
namespace EldeTro
{
    public enum RptOrders_ByWhat_e
    {
        By_dtStart = 1,
        By_dtCreated = 3,
        By_dtEnd = 2,
        By_ExistsOnDate = 4,
        By_dtRange = 5,
        By_dtUpdate = 6
    }
}
