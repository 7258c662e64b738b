namespace RalteRia.Data.Types
{
    /// <summary>
    /// Type of an extra; None is 0.
    /// </summary>
    public enum eExtraType_t
    {
        None = 0,
        Breakfast = 1,
        Lunch = 2,
        Dinner = 3,
        OtherMeal = 4,
        Spa = 5,
        Restaurant = 6
    }
}
