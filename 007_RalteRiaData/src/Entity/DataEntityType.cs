/*
 * Enumerates entity kinds from WubookStack to PackageLines. Values are implicit and numbered from
 * 0, so adding a member mid-list renumbers every later one.
 */
namespace RalteRia.Data.Entity
{
    public enum DataEntityType
    {
        WubookStack,
        Clients,
        Orders,
        Reservations,
        Activities,
        Adds,
        Agents,
        Advertisers,
        Coupons,
        Currencies,
        PriceLevels,
        SubItems,
        Extras,
        StatusTypes,
        Packages,
        SalesSegment,
        Clerks,
        Params,
        RoomStatus,
        AddDepartments,
        RoomNames,
        Branches,
        WorkerSchedule,
        PackageLines
    }
}
