/*
 * Line origin: Room 1, RoomExtra 2, ResExtra 3. There is no zero member, so default(T) has no
 * name.
 */
namespace EldeTro
{
    public enum eCStat3_LineSource_t
    {
        Room = 1,
        RoomExtra = 2,
        ResExtra = 3
    }
}
