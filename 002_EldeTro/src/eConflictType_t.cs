namespace EldeTro
{
    /// <summary>
    /// Why a timing cannot be placed on the spa board; the board hands a list of these to the page.
    /// </summary>
    public enum eConflictType_t
    {
        Taken = 1,
        TakenAfter = 2,
        Treat = 3,
        NotInRoster = 4,
        OutOfStock = 5,
        Qty = 6,
        FaultDate = 7,
        WorkerGenderOutOfStock = 8
    }
}
