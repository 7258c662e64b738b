/*
 * Board orientation: Horizontal is 0, Vertical is 1.
 */
namespace EldeTro
{
    public enum eActvBoardDisplay_t
    {
        Horizontal = 0,
        Vertical = 1
    }
}
