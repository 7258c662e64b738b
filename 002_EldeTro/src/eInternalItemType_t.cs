/*
 * Internal item kinds: None 0, SubItem 1, Extra 2, PreSaleCoupon 3.
 */
namespace EldeTro
{
    public enum eInternalItemType_t
    {
        None = 0,
        SubItem = 1,
        Extra = 2,
        PreSaleCoupon = 3
    }
}
