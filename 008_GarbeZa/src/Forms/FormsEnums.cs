/*
 * Declares the enums the forms use for dialog modes, payment choices, coupon vendors and
 * calculator operations, each member with an explicit integer value.
 */
namespace GarbeZa.Forms
{
    /// <summary>
    /// The values start at 10, so default(CouponCompanyType) is 0 and matches no member. Any check
    /// against the listed names must handle that case.
    /// </summary>
    public enum CouponCompanyType
    {
        DTS = 10,
        ICMEGA = 11,
        MULTIPASS = 12,
    }

    public enum RealizeType
    {
        NOT_MIMUSH = 0,
        IS_MIMUSH = 1,
        IS_COUPON = 2,
    }

    public enum eCashRegisterForm_t
    {
        None = 0,
        AddNewExtrasToExistingReservation = 1,
        WalkInCustomer = 2,
        LobbyBar = 3,
        Resturante = 4,
        ItemSelection_NoNeedPrice = 5,
    }

    public enum eCashRegister_PayDlg_t
    {
        Reg = 0,
        CreditCardDetails = 1,
        CheckDetails = 2,
        VouchersDetails = 3,
    }

    public enum eDlgDigits_t
    {
        Integer = 0,
        Decimal = 1,
        Calculator = 2,
    }

    public enum eExtrasFastInsert_frmMode
    {
        NewExtras_Room = 0,
        NewExtras_WithSelectRoom = 1,
        RoomExtras = 2,
        RoomInfo = 3,
    }

    /// <summary>
    /// NotSet = 0 is the default, so a new field of this type reads as no operation chosen until
    /// one is assigned.
    /// </summary>
    public enum eMathOperation_t
    {
        NotSet = 0,
        Plus = 1,
        minus = 2,
        Multiple = 3,
        Devide = 4,
        Equal = 5,
    }

    public enum ePayMathod_e
    {
        REG = 0,
        COUPON = 1,
    }

    /// <summary>
    /// Pay = 0 is the default value, so an unassigned field of this type means Pay.
    /// </summary>
    public enum ePayMode_t
    {
        Pay = 0,
        ChargeRoom = 1,
        ChargeRoom_And_Pay = 2,
        Pay_Credit_Delivery = 3,
        Skip_Pay = 4,
    }

    public enum ePaymentType_t
    {
        RegularPayment = 0,
        RoomCharge = 1,
        PayLater_Hakafa = 2,
    }

    /// <summary>
    /// The mode chosen in the ddlResMode list of Extras_FastInsert; Booking opens the activity
    /// timing board to book the activity.
    /// </summary>
    public enum eResMode_t
    {
        Reg = 0,
        Booking = 1,
    }

    public enum eWorkerGender_t
    {
        None = 0,
        Male = 1,
        Female = 2,
    }
}
