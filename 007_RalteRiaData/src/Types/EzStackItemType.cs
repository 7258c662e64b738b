/*
 * Numbers stack item kinds from 1 to 5, so 0 matches no member.
 */
namespace RalteRia.Data.Types
{
    public enum EzStackItemType
    {
        Dvp = 1,
        WubookChannel = 2,
        OtherChannel = 3,
        GoogleChannel = 4,
        PromotionChannel = 5,
    }
}
