/*
 * Expense kind: Full 0, Partial 1, Deprece 2.
 */
namespace EldeTro
{
    public enum eExpenseType_t
    {
        Full = 0,
        Partial = 1,
        Deprece = 2
    }
}
