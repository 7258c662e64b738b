namespace EldeTro
{
    /// <summary>
    /// Kind of a tblJoins row (tblJoins.iJoinType). The values are stored, so each member keeps its
    /// number; a name et_NN_... has the value NN. One kind of row has one name here: the coupon
    /// type's extras are et_26_Coupon_Extras, a client's children LinesWithChild_ClientsChild,
    /// a reservation's card ResCreditCardNo, an extra's meal code MealTypeMealCode.
    /// </summary>
    public enum eJoinType_t
    {
        AccessKeyNumber = 1,
        AccessLookerNumber = 2,
        AccomAnClient = 3,
        ActivityInvoiceLines = 4,
        Activity_Extras_Treatment = 5,
        Adds_ReservationLine = 6,
        BoardAllowedTreatsForExtra = 7,
        CoumpoundCompany = 9,
        CouponCCard = 10,
        CouponForGiveawayCCard = 12,
        CouponTypeCouponCardCodeName = 14,
        Coupon_Coupon = 15,
        CustomerMenu_Skins_ByCoupon = 16,
        DeptSpaTreats_ByExtra = 17,
        InvoiceLinesOnAdds = 18,
        InvoiceLinesOnReservationLines = 19,
        LinesWithChild_ClientsChild = 21,
        MealTypeMealCode = 22,
        Menu_ByCoupon = 23,
        Menu_ByCoupons = 24,
        Menu_PriceCategory_ByItApaExtras = 25,
        et_26_Coupon_Extras = 26,
        et_27_Coupon_Extras_ToUse = 27,
        Menu_ProfitCenters_ByExtra = 28,
        Menu_Treats_ByExtra = 29,
        OTADynamicScreenshotFromOTA = 30,
        Owner_Room = 31,
        PackageSubItems = 32,
        Payer_OrderId = 33,
        QuotCreditCardNo = 34,
        ROOM_CLIENT = 35,
        ResCreditCardNo = 36,
        ResLineClients = 37,
        ResLine_ReservationLine = 38,
        ResLinesLinesOnCleaningsLines = 39,
        ResLinesLinesOnResMealsDetails = 40,
        et_42_LinaCoupon_Variant = 42,
        ReservationFromQuotation = 43,
        Room_ReservationLine = 44,
        RoomsGroup_Room = 45,
        WaitCreditCardNo = 46,
        eByTag = 48,
        eDynamicInventory = 49,
        eExtraProfitCntr = 50,
        eJMultRightTreats = 51,
        ePackagesRooms = 52,
        ePropertyOwnerPlus = 53,
        ePropertyOwnerPlusExtras = 54,
        eResToPropertyOwner = 55
    }
}
