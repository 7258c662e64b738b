/*
 * Gathers a plain record struct and a set of enums that fix integer codes for options used across
 * the program. Every member has an explicit value, so a cast between an enum and an int always
 * gives the listed number, and adding or reordering members leaves existing numbers unchanged.
 */
namespace GarbeZa
{
    /// <summary>
    /// Being a struct, an instance is copied on assignment or when passed by value, and a default
    /// instance holds null strings and zeros. iQty and iSubDeptId are short, so they range from
    /// -32768 to 32767.
    /// </summary>
    public struct TBon_PrnSimple
    {
        public string sBusinessName;
        public string sBonNumber;
        public string sExtraDesc;
        public int iItemInternalKey;
        public short iQty;
        public short iSubDeptId;
    }

    /// <summary>
    /// The values are distinct powers of two, so a bitwise OR of several stays unique, e.g.
    /// HalfBoard | FullBoard = 12. The type has no Flags attribute, so ToString on such a sum
    /// prints the number.
    /// </summary>
    public enum eBoardBase2_t
    {
        RoomOnly = 1,
        BB = 2,
        HalfBoard = 4,
        FullBoard = 8,
    }

    public enum eBookKeepingExport_t
    {
        ByDate = 1,
        byLineId = 2,
    }

    public enum eCallerOrigion_t
    {
        AddToCart = 0,
        CashReg = 1,
        Restaurant = 2,
    }

    public enum eCashRegRibbonActionType_t
    {
        Open = 1,
        PaidOut = 2,
        Close = 3,
        BillLine = 4,
        SaleTotal = 5,
        Invoice = 6,
        InvoiceReceipt = 7,
    }

    public enum eClerkFieldLock_t
    {
        Locked = 0,
        NotLocked = 1,
        NotLocked_OnNewReservation = 2,
    }

    public enum eDisplayMode_t
    {
        byXml = 0,
        ByHtml = 1,
        ByDataSet = 2,
        byHtmlContent = 3,
    }

    public enum eItemsTreeMode_t
    {
        Select = 0,
        Edit = 1,
    }

    public enum eLastUserChanged_t
    {
        None = 0,
        dtStart = 1,
        dtEnd = 2,
        Nights = 3,
        Rooms = 4,
        SI = 5,
        RoomId = 6,
        Adults = 7,
        Childs = 8,
        Infants = 9,
        checkIn_or_Out_Time = 10,
        PriceLevel = 11,
        Currency = 12,
        BoardBase = 13,
        TarrifType = 14,
        Vat = 15,
    }

    public enum eListDataSourse_t
    {
        BysSQL = 0,
        byDataSet = 1,
    }

    /// <summary>
    /// This enum starts at 2 and uses powers of two, so default(eMeals_t) is 0, which names no
    /// member. Bitwise OR gives unique sums, e.g. Breakfast | Dinner = 10.
    /// </summary>
    public enum eMeals_t
    {
        Breakfast = 2,
        Lunch = 4,
        Dinner = 8,
    }


    public enum eResetNumeratorPeriod_t
    {
        NEVER = 0,
        DAY = 1,
        MONTH = 2,
        YEAR = 3,
    }

    public enum eRestCanceledDishReasonId_t
    {
        None = 0,
        Other = 1,
        Canceled = 2,
        Returns = 3,
        Discount = 4,
        BillSaparete = 5,
    }

    public enum eTopLevel_t
    {
        No = 0,
        Yes = 1,
    }
    /// <summary>What the income-detailed report (CData.Fill_tmpIncomeDetailed) is grouped or dated by.</summary>
    public enum RptIncomeDetailed_ByWhat_e { Income = 0, Occupancy = 1, Created = 2, ByDtStart = 3, ByDateOut = 4, ByReservationLine = 5 }
    /// <summary>When a specific cleaning (Cleanings.iTimingType) recurs: on chosen weekdays, or on one date.</summary>
    public enum TimingType { Day = 1, Date = 2 }
}
