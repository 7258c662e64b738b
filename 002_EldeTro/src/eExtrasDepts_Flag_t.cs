/*
 * Department bit flags. NotSet is 0, and NextNext is written in hex as 4.
 */
using System;

namespace EldeTro
{
    [Flags]
    public enum eExtrasDepts_Flag_t
    {
        NotSet = 0,
        bCashRegisterOnly = 1,
        EngineDisplay = 2,
        NextNext = 0x4
    }
}
