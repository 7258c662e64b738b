/*
 * Declares the integer-backed enumerations of the EldeTro namespace, with no logic and no shared
 * state. Nearly every member has an explicit number, so the stored value does not depend on
 * declaration order. Some enums use single-bit values that can be OR-combined, while others are
 * plain sequential codes, so a value has to be tested the way its enum was numbered. An unassigned
 * field of any of these types holds 0, and a few enums give 0 no name.
 */
namespace EldeTro
{
    /*-------------------------------------------------
     *          Enums
    ---------------------------------------------------
     */
    public enum eNoVat_t {  No =99, NotSet = 0, Yes=1, Ignore = 2}
    /// <summary>
    /// Values run 0 to 6 without gaps, so Reg is what an uninitialised field holds.
    /// </summary>
    public enum eLineType_t { Reg=0, ItemsList = 1, ItemsListHeader = 2, TotalList = 3, TwoColumns = 4, DescColonValue = 5, Service = 6 }
    /// <summary>
    /// The values 1 through 4 have no name, so casting one of them gives an unnamed value that
    /// Enum.IsDefined rejects.
    /// </summary>
    public enum eResConfLineType_t { Reg = 0, DateTimeSaparated = 5, Adds_Time = 6 }
    /// <summary>
    /// Values run 0 to 17 without gaps, so Monthly is the default.
    /// </summary>
    public enum ePeriod_t { Monthly = 0, Weekly = 1, Daily = 2, Monthly_Totals = 3, TwoWeeks = 4, ThreeWeeks = 5, Year = 6, Days = 7, WeekPerDay = 8, GuestView = 9, Day_Across_Rooms = 10, TimeLine = 11, Roll = 12, NetRes = 13, WeeklyPivot = 14, DailyPivot = 15, MonthSummary = 16, TwoDaysBefeorToEndDate = 17}
    public enum eSaleType_t {PerNight=0,  PerRes=1, PerDay=2, EarlyCheckInSale = 3, ReservationSale = 4, DiscountSale = 5, NWNightOffSale = 6}
    public enum eTariffType_t { Reg = 0, Daily=1, Monthly =2, PersonPerNight=3, PerHour=4, Cycle = 5, ConfirmOnPayment = 6, DayUse = 7, Housing = 8, OnGoing = 9, Compliment = 10, ENExact = 11, SIExact = 12, BY_ROOM = 13, OUTSIDE_ORDER = 14, FullBoard = 15, Server_Occupancy_Special = 16, ALL_INCLUDED = 17, PkgTariff = 18, DayRate_Period = 19, DayRate_Forever = 20}
    /// <summary>
    /// Resource = 9 sits mid-list, but its explicit number decides its value. The numbers 7 and 8
    /// have no name.
    /// </summary>
    public enum eWorkerType_t { All =0, Attendant=1, Cleaner=2, Waiter=3, Guide=4,Resource=9, Individual = 5, ActivitiesInstructor = 6}

    public enum eLineDiscountType_t {Amount=0, Percent=1, Regular = 2, Sum = 3, Policy = 4, Item = 5}

    /// <summary>
    /// Numbering starts at 1, so default(etblTextMiscType_t) is 0, which matches no member.
    /// </summary>
    public enum etblTextMiscType_t { DayUsePriceList = 1, CashRegister_TablesList=2 }
    
    /// <summary>
    /// Values are not in declaration order, so &lt; and &gt; follow the numbers. For example,
    /// Invoice (35) is greater than InvoiceReciept (32) even though it is declared first.
    /// </summary>
    public enum eTaxBaseDocType_t
    {
        None = 0,
        Reservation = 100,
        Invoice = 35,
        InvoiceReciept=32, Reciept=40, InvoiceCredit =33,
        InvoiceDelivery    = 200,
        InvoiceCashRegister = 300,
        NonDeductableTax = 400

    }
    /// <summary>
    /// ServiceAndSale = 3 equals Service | Sale numerically (1 | 2).
    /// </summary>
    public enum eTaxDealType_t { NoTax = 0, Service = 1, Sale = 2, ServiceAndSale = 3, eHome = 4 }

    /// <summary>
    /// The numbers 3 and 4 are unused, and InvoiceHeader = 58 is declared after InvoiceLine = 59.
    /// C# accepts duplicate enum values without error, so a new member needs a number not already
    /// taken or two names will share one value.
    /// </summary>
    public enum etblTextRefType_t
    {
        Reservation = 0, Quatation = 1, WaitingList = 2, DayRemark=5
        , ResCancelReason=6
        , MealRemark = 7,ExpenseRemark=8, PropertyOwnerRemark =9
        , ByeByeGreet_RoomTypeRemark_Lng0=10, ByeByeGreet_RoomTypeRemark_Lng1 = 11
        , WelcomeGreet_AgentRemark_Lng0 = 12, WelcomeGreet_AgentRemark_Lng1 = 13
        , Reservation_ResTerm=14, Quatation_ResTerm=15, WaitingList_ResTerm=16
        , Extra =17, QutationResPriceList=18, ForeignItemDetails=19
        , Cleaning =20
        , ResKitchenRemark = 21
        , PropertyOwner_Month_Remark = 22
        , Misc = 23
        , RestaurantReturnDish = 24
        , ProfitCenters = 25
        , PipeValue = 26
        , CashRegBon_DeptTerms = 27
        , BookingCondition = 28
        , HotelCondition = 29
        , Survey = 30
        , DayAttractionRemark= 31
        , CouponRemark = 32
        , ExtraByHourPriceList = 33
        , DynamicActvPossibleDurations = 34
        , ResPolicies = 35
        , Client = 36
        , Additional_ReservationTerms_Header_Agent = 37
        , Additional_ReservationTerms_Header_Client = 38
        , Additional_ReservationTerms_Header_INTERNAL = 39
        , Additional_ReservationTerms_Body_Agent = 40
        , Additional_ReservationTerms_Body_Client = 41
        , Additional_ReservationTerms_Body_INTERNAL = 42
        , DayUsePriceList = 43
        , Orders = 44
        , ReservationLineDesc = 45
        , ResInitQutationPrice = 46
        , ResAdditional_RTermsHdr = 47
        , ResAdditional_OReqTermsHdr = 48
        , ResAdditional_QTermsHdr = 49
        , ResAdditional_RTermsBody = 50
        , ResAdditional_OReqTermsBody = 51
        , ResAdditional_QTermsBody = 52
        , LoadFromOsBooking = 53
        , BnbItemActivities = 54
        , eDynamicLine = 55
        , POSAddresses = 56
        , Restaurant = 57
        , InvoiceLine = 59
        , InvoiceHeader = 58
    }

    // Detailed on the resform
    public enum eResFill_t { ResForm =0, ResConfirmation=1, WikiGood = 2, Full = 3, OnlyPrices = 4 }
    /// <summary>
    /// NotSet = 0 is what an unassigned field holds.
    /// </summary>
    public enum eResFormType_t {  NotSet = 0, ForAgent=1, ForAgentGuest=2, ForPrivateGuest=3, Guest_ByReservation = 4, Guest_ByOrder = 5, AgentReseller = 6, VouchersForBookings = 7, TariffForm = 8, EventForm = 9, Only_Names_Hide_Prices = 10}

    /// <summary>
    /// Members are single bits from 2 to 4096, and none uses 1, so they combine with OR. For
    /// example, EMail | Tel | Country = 2 + 4 + 16 = 22, and a test such as (v &amp;
    /// eResFrmFields.Tel) != 0 reads one field back. Without a [Flags] attribute, ToString of 22
    /// prints "22".
    /// </summary>
    public enum eResFrmFields { 
        None =0, 
        EMail=2, 
        Tel=4, 
        Address=8,
        Country = 16, 
        CCDetails=32, 
        SalesSegment=64, 
        Advertiser=128, 
        ID=256,
        BoardBase=512,
        CCDetails_ID = 1024,
        CCDetails_CVV = 2048,
        Tes_Additional=4096
    }

    /// <summary>
    /// Each Mark member is one below its UnMark counterpart (80/81, 90/91).
    /// </summary>
    public enum eRoomReceptionStatus_t { CheckIn = 8, CheckOut=9
    , MarkClean = 90, UnMarkClean=91 ,MarkReception=80, UnMarkReception=81}
    /// <summary>
    /// Values rise with declaration order, so numeric comparisons follow the listed sequence from
    /// Reserved (0) to Checkedout (9).
    /// </summary>
    public enum eRoomStatus_t {Reserved=0, Approved=1, Checkedin=5, Checkedout=9}
    public enum eMealsRpt_Fill_t { MealsIncInPrice =0 , CheckOut_and_MealPlan =1 , RoomExtras =2 , DayUse_Breakfast=3, ResExtras=4, NoLina=5}
    /// <summary>
    /// None = 0 is the default, and 22 is unused between Shiruchen and Spa_Plus.
    /// </summary>
    public enum eMP_ChannelMgr_t { None =0 , Instant =19, B_com = 20, Shiruchen=21, Spa_Plus = 23, Google=24 }
    /// <summary>
    /// Values run 0 to 22 without gaps.
    /// </summary>
    public enum eMailType_t { Welcome=0, ByeBye=1, BirthDay=2, Roshhashana=3, Passover=4, FreeText=5, Marriage = 6
    , ActvityReminder = 7
    , Unknown=8
    , ReservationConfirmation = 9
    , ContactUs = 10
    , SimpleText_NoHtmlBody =11
    , Quotation=12, WaitingList =13, Invoice=14
    , TestMail2 =15
    , editUserLicense = 16, ForgotPassword = 17, ConfirmPax = 18
    , Done = 19, FreeTextNewUsers = 20, POD2erp = 21, POD2erp_client = 22}
    public enum eVacancy_t {  NotSet =0, No=1, Yes=2 }
    
    public enum eRoomCalMode_t { Regular = 0, Cleaning = 1, DinningRoom = 2, CleaningTotalRpt=3, DpAns = 4, CleaningByTime = 5, Days = 6, Assignment = 7, Rooming = 8, SubItems = 9}
    public enum eOthHu_t { None = 0, OTH = 1 , HU=2, OOO=3, FullSys_I = 4, FullSys_II = 5 }
    public enum eOverBooking_t { Default_Open_CloseForOverBooking=0, Open=1, Close=2, NoBookingNoOverBooking = 3, BookingOnNoOverBooking = 4, BookingOnOverBookingOn = 5, OK = 6, NEGATIVE_INVENTORY = 7, CloseAvailability = 8, Unavailable = 9, AutoApproveOverbooking = 10}

    /// <summary>
    /// Members are single bits and can be combined, for example RoomId | RoomStatus = 6 or SubItem
    /// | Dates = 9.
    /// </summary>
    public enum eResLineChangeType_t {None = 0 , SubItem = 1, RoomId=2, RoomStatus=4, Dates=8 }
    /// <summary>
    /// Only 2 and 4 are named, so bit 1 has no member.
    /// </summary>
    public enum eSubItem_Flag {None = 0 ,  bAllowTreatInRoom = 2 , Next =4 }
    /// <summary>
    /// OK = 0 is the default, and the numbers 2, 7 and 8 have no name.
    /// </summary>
    public enum eVacancyEngine_RetVal_t
    { 
        OK = 0 , NO_ROOM = 1, 
        TREAT_WORKER_NOT_COMPITABLE = 3 , WORKER_NOT_FREE = 4,
        TREAT_ACTV_NOT_COMPITABLE = 5  ,       
        NO_TREAT = 6 , 
        OTHER = 9,
        OverrideByBlackRoom = 10,
        MaximumQuantity = 11,
        CannotGoBackBefore = 12,
        NotOverlapByItem = 13
    }
    public enum eResTermsSettings_LineType_t { TermText = 1, BottomText = 2 , AttachFiles=3, DisplayName=4, DisplayCityName=5
    , HeaderPicture=6, BottomPicture=7, WebSiteAddress=8, Logo =9, ImgLink =10, SMS=11 , Survey =12}
    public enum eResTermsSettings_Style_t { FFloat = 1 , BBlock = 2 , FFloatOposite = 3}
    public enum eResLinesLines_LineType_t { None = 0 , Coupon = 1, Open = 2 }
    /// <summary>
    /// The number 3 has no member.
    /// </summary>
    public enum eLang_t { Heb =0 , Esh=1 , Russian = 2 , French =4, Spanish =5 , Lang6 = 6 } // Based on fields order at tblText
    public enum eOrderType2_t { ResWithLina = 1, ResWithNoLina = 2, HaveCoupon=3
    , NotHaveCoupon=4, NotAgent = 5, Agent = 6, ResEngine=7, NotResEngine = 8}
    /// <summary>
    /// All = -1 is below Reservation = 0, so an unassigned value is Reservation, not All.
    /// </summary>
    public enum eOrderLineType_t { All = -1 , Reservation = 0, Quotation = 1 , WaitingList = 2, OnRequest = 3, Adds_Alone = 4, CoupnOrder = 5, CoupnOrderForGiveaway = 6, BGW = 7, Customer = 8}

    /// <summary>
    /// Values are sequential rather than single bits, so OR-ing two flags yields a third member.
    /// For example, NeedSendConfirmLink | ClientConfirmed = 3 = MadeByCashRegister, so a value has
    /// to be compared with == .
    /// </summary>
    public enum eOrderFlag
    {
        NotSet = 0,
        NeedSendConfirmLink = 1,
        ClientConfirmed = 2,
        MadeByCashRegister = 3,
        PayOnOtherSystem = 4,
        NotRefundable =5,
        CallBoxUpdate=6,
        ClientConfirmed_Arrival =7,
        SurveyFilled=8,
        Engine=9,
        ChnlMgr = 10,
        DirectChnlMgr = 11,
        PrePayment = 12
    }
    public enum ePrnSlipType_t { CC = 1, Invoice = 2, Receipt = 3, InvoiceReceipt = 4 , KitchenBon = 5 , ExtraBon = 6 ,ServiceInvoice = 7, RefundInvoice = 8}

    /// <summary>
    /// Zimmer = 0, so (v &amp; Zimmer) is always 0 and HasFlag(Zimmer) is always true. Every other
    /// member is one bit from 0x1 to 0x10000000, with 0x80 unused. For example, Invoice | Hotel |
    /// CashRegister = 0x103, and the highest bit still fits in an int.
    /// </summary>
    public enum eLicenseType_t
    {
        Zimmer = 0 ,
        Invoice = 1 , Hotel=2 ,
        InvoiceDemo = 4 , EZCredit = 8 ,
        OnlineReservations = 0x10 , DataBackup= 0x20 , Activities = 0x40
        , CashRegister =0x100
        , Inventory = 0x200
        , DigitalSignature = 0x400
        , VOICEMAIL = 0x800
        , BACK_OFFICE = 0x1000
        , Marketing_Inquiries =0x2000
        , DigitalHandSignature = 0x4000
        , Disclaimers = 0x8000
        , DiningRoomSeats = 0x10000
        , MailSending = 0x20000
        , MailGreetsSending = 0x40000
        , CELL_SUPPLIER_MAIL_VOUCHER = 0x80000
        , CELL_SUPPLIER_MAIL_REQUEST = 0x100000
        , PMS = 0x200000
        , IS_ERP_LITE = 0x400000
        , ResSurvey = 0x800000
        , Production = 0x1000000
        , Basic = 0x2000000
        , TEST = 0x4000000
        , iJournalVoucher = 0x8000000
        , CMSImpl = 0x10000000

    }

    /// <summary>
    /// The numbers 4 to 6 are unused, and Coupon (7) is declared after AgentOrderId (9).
    /// </summary>
    public enum eSearchEntity_t { None = 0,  ReservauionId =1 , ClientId = 2, dtStart=3, AgentOrderId =9, Coupon=7, Price =8 }
    /// <summary>
    /// The trailing comma is legal C# and adds no member.
    /// </summary>
    public enum eSendMailVia_t { SelfSMTP = 0, MidaliaSMTP = 1 ,  }
    public enum eSendMailStatus_t { Success =0, Failed=1, WrongEMailAddress=2, AttachFileNotFind=3, ePartialyOk=4, eFailCertificate=5 }
    public enum eRefType_t { None = 0, ReservationLine = 1 , AddsLine = 2 , PreSaleCoupon =3 , ManagementFee = 4
    , Maint =5, Expense = 6, Reservations_MonthlyPaiment = 7 , Extra_MonthlyPayment = 8
    , Department =9, Coupon =10, MimushExtraLine = 11, ItemCoupon = 12, ChainCoupon = 13
    , MonthlyPayAgentPackage = 14
    , ePOS = 15
    , eExtraRoom = 16
    , Climate = 17
    , Package = 18
    , Meal = 19
    , AdditionalService = 20
    , BreakFast_TMP = 21
    , Accountenvelope = 22
    , PrePaidExecuted = 23
    , MenuCateg = 24
    , Extra = 25
    , InvoiceLine = 26
    }
    /// <summary>
    /// Names 0 to 2 match eRefType_t, but this is a separate type, so converting needs a cast
    /// through the number. Casting InvoiceInternalKey (3) to eRefType_t gives PreSaleCoupon.
    /// </summary>
    public enum eRefType_t2 { None = 0 , ReservationLine =1 , AddsLine =2 , InvoiceInternalKey = 3 }
    public enum eUserDecision_t { None =0 , NeedAsk =1 , Yes=2, No=3}

    /// <summary>
    /// Members are single bits up to 4194304 (2^22), so several tables can be combined. For
    /// example, Orders | Reservations = 12.
    /// </summary>
    public enum eTblName_t // Should Ad for new table if necessary
    {
        None = 0, tbls = 1, OtherTbls = 2
        , Orders =4, Reservations = 8 , Adds = 16, Notices = 32 , Clients = 64, Invoices = 128
        , Params = 256, Cleanings = 512, Cleanings_AdHock =1024, OrderBills = 2048, DeleteRows = 4096
        , RoomMaint = 8192, RoomInfo = 16384 , Deposits = 32768, Prices = 65536, Items = 131072
        , SmallTbls = 262144
        , AddsMealsTiming = 524288
        , tblExpenses =1048576
        , Activity = 2097152
        , Inventory = 4194304
    }

    /// <summary>
    /// LocalDB = 0 is the default.
    /// </summary>
    public enum eWhichDB_t { LocalDB = 0 , MSSQL =1, MtxB2C = 2 }

    /// <summary>
    /// Thin_CashReg_Plus_Clients = 15 lies numerically between Smart_CashReg (10) and Thin_CashReg
    /// (20), despite where it is declared.
    /// </summary>
    public enum eStationMode_t
    {
        Reg = 0 ,
        Smart_CashReg=10, Thin_CashReg =20 ,
        Thin_CashReg_Plus_Clients = 15,
        Kitchen = 30,
        Deployment = 40,
        Enterprise = 50
    }

    /// <summary>
    /// Only the first two members have explicit numbers, so eSimpleHtml_Print through Printing take
    /// 2 to 7 in order. Inserting a member in the middle renumbers every member after it.
    /// </summary>
    public enum eSimpleHtml_t
    {
        Unknown = 0,
        Rpt = 1,
        eSimpleHtml_Print,
        Invoice,
        Server_Printer,
        Choose,
        Fax,
        Printing
    }

    /// <summary>
    /// The numbering differs from eLineDiscountType_t, where Amount = 0 and Percent = 1. Casting
    /// eLineDiscountType_t.Percent (1) here gives Discount_Amount.
    /// </summary>
    public enum eSaleType_DiscountType {
        Discount_Percent = 0 ,
        Discount_Amount = 1 ,
        AtPriceOf = 2
    }

    /// <summary>
    /// Numbering starts at 1, so 0 has no name. CashorCheck = 6 is not Cash | Check, because 1 | 2
    /// = 3, which is CreditCard.
    /// </summary>
    public enum eTenderType_t {
        Cash =1, Check=2 , CreditCard = 3 , BankTrans = 4
        , Vauchers = 5
        , CashorCheck = 6
        , NIKUY = 7
        , BackforDelivery = 8
    }
}
