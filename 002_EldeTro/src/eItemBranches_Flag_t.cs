/*
 * Branch bit flags. _BranchName_IsNotKey takes bit 1 even though it is declared last, and the
 * UseParent_ flags take bits 2 through 16.
 */
using System;

namespace EldeTro
{
    [Flags]
    public enum eItemBranches_Flag_t
    {
        None = 0,
        UseParent_ResTerms = 2,
        UseParent_Logo = 4,
        UseParent_AttachFiles = 8,
        UseParent_WebSiteAddress = 16,
        _BranchName_IsNotKey = 1
    }
}
