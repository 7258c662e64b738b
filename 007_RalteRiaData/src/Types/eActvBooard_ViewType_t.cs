/*
 * Offers two board views, by room (1) and by attendant (2), with 0 unassigned.
 */
namespace RalteRia.Data.Types
{
    public enum eActvBooard_ViewType_t
    {
        ByRoom = 1,
        ByAttendant = 2
    }
}
