/*
 * How an extra is charged, from per unit to credit. The values are explicit and skip 7, so Meter
 * is 8 rather than following Monthly (6). A stored 7 casts to a value with no name, so compare
 * codes by value.
 */
namespace EldeTro
{
    public enum eDebitType_t
    {
        PerUnit = 0,
        PerReservation = 1,
        PerRoom = 2,
        PerPerson = 3,
        PerRoomEachNight = 4,
        PerPersonEachNight = 5,
        Monthly = 6,
        Meter = 8,
        MemberShip_Monthly = 9,
        MemberShip_Tab = 10,
        Deb_OneTime_By_Voucher_Code = 11,
        PersonAdultsPerDay = 12,
        PersonAdultsPerStay = 13,
        InvLMeal = 14,
        SpaCenter = 15,
        SpaCenter_Noc = 16,
        RestaurantMealingAdds = 17,
        Coupon = 18,
        eNight = 19,
        eNightTuristBed = 20,
        eHourNightBed = 21,
        eNightBed = 22,
        StatClientPays_CouponPrice = 23,
        ClientPays_CouponPrice = 24,
        Agent_CouponPrice = 25,
        CheckOut = 26,
        PerPersonPerNight_ByDateTiming = 27,
        Data = 28,
        ClientAccount = 29,
        Credit = 30
    }
}
