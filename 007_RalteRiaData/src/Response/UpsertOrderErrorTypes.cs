/*
 * Enumerates order upsert error kinds with values running without gaps from 1 to 45. Most values
 * are explicit, so they stay fixed if members are reordered.
 */
namespace RalteRia.Data.Response
{
    public enum UpsertOrderErrorTypes
    {
        Unexpected = 1,
        NoRooms = 2,
        NoSubItem = 3,
        NoVacancy = 4,
        /// <summary>
        /// OrderIsMatured and NoLicense have no explicit value and take 5 and 6 from the preceding
        /// 4. A member added above them would shift them to 6 and 7, and NoLicense would then clash
        /// with InvalidRoomId.
        /// </summary>
        OrderIsMatured,
        NoLicense,
        InvalidRoomId = 7,
        MissingClientEmail = 8,
        MissingClientTel = 9,
        MissingClientTel2 = 10,
        MissingClientAddress = 11,
        MissingClientCountry = 12,
        MissingClientID = 13,
        MissingSalesSegment = 14,
        MissingAdvertiser = 15,
        MissingBoardBase = 16,
        MissingCreditCard = 17,
        MissingMandatoryCustField_0 = 18,
        MissingMandatoryCustField_1 = 19,
        MissingMandatoryCustField_2 = 20,
        MissingPrice = 21,
        MissingPrevLineType = 22,
        MissingRoomId = 23,
        CheckinCheckout = 24,
        DayUseRoom =25,
        OrderDiscount = 26,
        SubItemPacakgeConflict=27,
        MandatoryCouponType=28,
        NotAllMealsAreAllocated=29,
        MissingExchangeRate=30,
        MissingRooms=31,
        SamePriceForDifferentNightsOrRooms=32,
        MissingPackageLines=33,
        MissingSeats=34,
        MissingMealTimings=35,
        RoomMealsExceedQty=36,
        ExtraMealsExceedQty=37,
        RoomTimingsExceedQty=38,
        ExtraTimingsExceedQty=39,
        DynamicInventoryNoSaleOnThisDate = 40,
        DynamicInventoryLeftForSale = 41,
        PleaseSelectRoomType = 42,
        MissingFields = 43,
        RoomTypesNotMatch = 44,
        RoomingList_Only_CountryCurrency_Extras = 45

    }
}
