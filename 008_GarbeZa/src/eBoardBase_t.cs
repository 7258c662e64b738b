/*
 * Board-basis choices for a price request; the internet pricing call passes this value as a short.
 */
using EZMisc;

namespace GarbeZa
{
    public enum eBoardBase_t
    {
        NotSet_ByPriceLevel = 0,
        RoomOnly = 1,
        b_and_b = 3,
        lina_Breakfast_lunch = 7,
        HalfBoard = 11,
        FullBoard = 15,
        SpecialBoard = 20,
    }
}
