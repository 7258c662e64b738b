/*
 * Lists extra types with sequential explicit values 0 to 16. These are plain codes, not bit flags,
 * so they cannot be combined. None is 0 and All is 14.
 */
namespace RalteRia.Data.Types
{
    public enum eExtraType_t
    {
        None = 0,
        Breakfast = 1,
        Lunch = 2,
        Dinner = 3,
        OtherMeal = 4,
        Spa = 5,
        Restaurant = 6,
        PopMenu = 7,
        PopUp = 8,
        ExtraButton = 9,
        Checkbox = 10,
        UnForced = 11,
        IncludedInLinePrice = 12,
        BFRe = 13,
        All = 14,
        DayIn = 15,
        Coupon = 16
    }
}
