/*
 * Client bit flags. Male and Female are separate bits, and there is no zero member.
 */
using System;

namespace EldeTro
{
    [Flags]
    public enum eClientFlag
    {
        Male = 1,
        Female = 2,
        ClubMember = 4,
        ConfirmAdds = 8,
        RevokeAdds = 16
    }
}
