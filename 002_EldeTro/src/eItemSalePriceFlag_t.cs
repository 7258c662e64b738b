/*
 * Sale-price bit flags: Lina|Extras is 3, and zero has no name.
 */
using System;

namespace EldeTro
{
    [Flags]
    public enum eItemSalePriceFlag_t
    {
        Lina = 1,
        Extras = 2
    }
}
