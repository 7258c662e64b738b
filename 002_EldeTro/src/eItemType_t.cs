/*
 * Item type codes with aliases: RoomId_1 equals Zimmer (1) and Extra_2 equals Hotel (2). Because
 * of this, ToString on 1 or 2 may return either name.
 */
namespace EldeTro
{
    public enum eItemType_t
    {
        NotSet = 0,
        Zimmer = 1,
        Hotel = 2,
        CageRental = 3,
        Sites = 4,
        RoomId_1 = 1,
        Extra_2 = 2,
        ExtraType_10 = 10,
        SubDept_11 = 11,
        SalesSegment_20 = 20,
        Invoice_21 = 21
    }
}
