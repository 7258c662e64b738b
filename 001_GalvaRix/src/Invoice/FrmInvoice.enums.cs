using EldeTro;

namespace GalvaRix.Invoice
{
    /// <summary>
    /// NotSet is 0, so the default value of a field of this type means no action was chosen.
    /// </summary>
    public enum ePropMng_Inv_action_t
    {
        NotSet,
        /// <summary>
        /// הפק קבלה על הכל
        /// </summary>
        RecieptOnAll,
        /// <summary>
        /// הפק חשבונית על דמי תפעול וספקים
        /// </summary>
        InvOnOperationAgentExtras,
        ActRegular
    }

    /// <summary>
    /// The values have no explicit numbers, so reordering them changes any stored ordinal.
    /// </summary>
    public enum eFrmInvoice_SecondaryLoadingType_t
    {
        /// <summary>
        /// לא הוגדרה
        /// </summary>
        NotSet,
        RES,
        RES_MONTHLY,
        ROOM,
        ROOMS,
        MERAKEZET
    }

    /// <summary>
    /// NotSet is the zero default; the other options widen the pay range from the whole ledger down
    /// to the current month.
    /// </summary>
    public enum eMonthlyPayOption_t
    {
        NotSet,
        /// <summary>
        /// כל הכרטסת
        /// </summary>
        All,
        /// <summary>
        /// החודש
        /// </summary>
        ThisMonth,
        /// <summary>
        /// החודש והבא
        /// </summary>
        ThisAndNextMonth
    }

    /// <summary>
    /// Starts at 1, so a zero value matches no entity type.
    /// </summary>
    public enum eBarcodeEntityType_t
    {
        Room = 1,
        Extra = 2,
        Coupon = 3

    }

    public enum eQuestions_t
    {
        YesNo,
        Select,
        Notice
    }



    /// <summary>
    /// A three-state flag where the default Null means unknown, not False.
    /// </summary>
    public enum eBoolean_t
    {
        Null,
        True,
        False
    }

}
