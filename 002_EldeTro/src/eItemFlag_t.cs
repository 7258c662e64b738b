/*
 * Item bit flags with NotSet as 0. The values 1, 2 and 4 can be combined freely.
 */
using System;

namespace EldeTro
{
    [Flags]
    public enum eItemFlag_t
    {
        NotSet = 0,
        Unknown = 1,
        IgnoreSysHolidays = 2,
        Allow_WebService_UpdTablaPrices = 4
    }
}
