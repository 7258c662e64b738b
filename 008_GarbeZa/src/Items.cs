using EZdb;
using EZMisc;

namespace GarbeZa
{
    public enum eFontSize_t
    {
        Small = 4,
        Medium = 5,
        Large = 6
    }

    public enum eOverBooking_t
    {
        Default_Open_CloseForOverBooking = 0,
        Open = 1,
        Close = 2
    } // eOverBooking_t

    public enum eNoVat_t
    {
        /// <summary>
        /// Yes is 1, and NotSet is 0, so a default-initialized value means NotSet rather than No.
        /// </summary>
        No = 99,
        NotSet = 0,
        Yes = 1, 
    } // eNoVat_t

    public enum eResConfLineType_t
    {
        Reg = 0,
        DateTimeSaparated = 5
    }

    public enum eDinningRoomGroupBy_t
    {
        ByDate = 0,
        ByRoom = 1,
        ByRes = 2,
        ByRoomSingleMeal = 3,
    }

    /// <summary>
    /// Values are distinct bit values so several may be combined, but the type lacks [Flags], so
    /// combined values print as numbers.
    /// </summary>
    public enum eItemBranches_Flag_t
    {
        None = 0,
        UseParent_ResTerms = 2,
        UseParent_Logo = 4,
        UseParent_AttachFiles = 8,
        UseParent_WebSiteAddress = 16
    }

    public enum eResFormType_t
    {
        NotSet = 0,
        ForAgent = 1,
        ForAgentGuest = 2,
        ForPrivateGuest = 3
    }

    public enum eFlowType_t
    {
        Synchronous = 0,
        /// <summary>
        /// Takes the value 1 implicitly because it follows Synchronous = 0.
        /// </summary>
        NotSynchronous
    }

    public enum eOrderFlag
    {
        NotSet = 0,
        NeedSendConfirmLink = 1,
        ClientConfirmed = 2,
        MadeByCashRegister = 3,
        PayOnOtherSystem = 4,
    }

    /// <summary>
    /// Each field has its own bit, so a form's field set can be OR-ed together and tested with a
    /// mask; None = 0 marks an empty set.
    /// </summary>
    public enum eResFrmFields
    {
        None = 0,
        EMail = 2,
        Tel = 4,
        Address = 8,
        Country = 16,
        CCDetails = 32,
        SalesSegment = 64,
        Advertiser = 128,
        ID = 256,
        BoardBase = 512,
        CCDetails_ID = 1024,
        CCDetails_CVV = 2048,
        Tes_Additional = 4096
    }

    public enum eResFill_t
    {
        ResForm = 0,
        ResConfirmation = 1
    }

    public enum eRpt_t {
        Kitchen = 0,
        /// <summary>
        /// Takes the value 1 implicitly, following Kitchen = 0.
        /// </summary>
        DininigRoom
    }
}

namespace GarbeZa.Forms
{
    public enum ePriceListIncVat_e
    {
        ByContext = 0,
        IncVat = 1,
        NotIncVat = 2,
    } // ePriceListIncVat_e

    public enum eWorkerType_t
    {
        All = 0,
        Attendant = 1,
        Cleaners = 2,
        Waiters = 3,
        Resource = 9
    } // eWorkerType_t

}

namespace GarbeZa.MyClasses
{
    public enum eResTermsSettings_LineType_t
    {
        TermText = 1,
        BottomText = 2,
        AttachFiles = 3,
        DisplayName = 4,
        DisplayCityName = 5,
        HeaderPicture = 6,
        BottomPicture = 7,
        WebSiteAddress = 8,
        Logo = 9,
        ImgLink = 10,
    }

    public enum eResTermsSettings_Style_t
    {
        FFloat=1,
        BBlock=2,
        /// <summary>
        /// Takes the value 3 implicitly, following BBlock = 2.
        /// </summary>
        FFloatOposite
    }

}
