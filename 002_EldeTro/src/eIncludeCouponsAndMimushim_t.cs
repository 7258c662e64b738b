/*
 * Inclusion bit flags: Both (3) equals Coupons|Mimushim, and bit 4 adds ShowUtilisationButNotCost.
 */
using System;

namespace EldeTro
{
    [Flags]
    public enum eIncludeCouponsAndMimushim_t
    {
        No = 0,
        Coupons = 1,
        Mimushim = 2,
        Both = 3,
        ShowUtilisationButNotCost = 4
    }
}
