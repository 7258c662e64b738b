/*
 * Uses power-of-two flags from 1 to 128 that combine bitwise, with Reg at 0 for no flag set. For
 * example, Qty | Date is 3.
 */
namespace RalteRia.Data.Types
{
    public enum eEngineExtraFlag_t
    {
        Reg = 0,
        Qty = 1,
        Date = 2,
        Time = 4,
        TreatType = 8,
        Therapist = 16,
        Duration = 32,
        MealSeats = 64,
        DynamicInventory = 128
    }
}
