namespace EldeTro
{
    /// <summary>
    /// Values are not sequential, so store the number itself rather than an index.
    /// </summary>
    public enum eBoardBase_t : int
    {
        NotSet_ByPriceLevel = 0,
        RoomOnly = 1,
        b_and_b = 3,
        lina_Breakfast_lunch = 7,
        HalfBoard = 11,
        FullBoard = 15,
        SpecialBoard = 20,
        // Single meal bits of the values below SpecialBoard: breakfast, lunch, dinner.
        BB = 2,
        HB = 4,
        BD = 8
    }
}
