/*
 * Visual style choice, numbered 0 (BB) to 3 (eFlatStyle).
 */
namespace EldeTro
{
    public enum eCoatingStyle_t
    {
        BB = 0,
        Hotel = 1,
        ThreeD = 2,
        eFlatStyle = 3
    }
}
