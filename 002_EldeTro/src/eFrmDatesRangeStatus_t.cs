/*
 * Dates-range row action: NONE 0, UPSERT 1, DELETE 2.
 */
namespace EldeTro
{
    public enum eFrmDatesRangeStatus_t
    {
        NONE = 0,
        UPSERT = 1,
        DELETE = 2,
    }
}
