/*
 * Chain-role bit flags with None as 0. Roles combine, for example ItemSlave|ChainInvoice gives 6.
 */
using System;

namespace EldeTro
{
    [Flags()]
    public enum eChainStatus_t
    {
        None = 0,
        HeadOffice = 1,
        ItemSlave = 2,
        ChainInvoice = 4,
        SelfInvoice = 8,
        SelfEMailAddOnSlave = 16,
        ForeignItem = 32
    }
}
