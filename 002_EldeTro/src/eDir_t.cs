/*
 * Text direction: rtl is 0 and ltr is 1, so the default is rtl.
 */
namespace EldeTro
{
    public enum eDir_t
    {
        rtl,
        ltr
    }
}
