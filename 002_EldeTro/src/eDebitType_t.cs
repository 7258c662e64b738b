namespace EldeTro
{
    /// <summary>
    /// There is no member for 7, so the numbering jumps from Monthly (6) to Meter (8).
    /// </summary>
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
        MemberShip_Tab = 10
    }
}
