/*
 * Basis for counting persons on the board, numbered 0 (Reservation) to 3 (ExtraType).
 */
namespace EldeTro
{
    public enum eAttrBoard_CalcPersonsToOrderBy_t
    {
        Reservation = 0,
        Dept = 1,
        RoomCategory = 2,
        ExtraType = 3
    }
}
