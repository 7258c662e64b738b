/*
 * Item listing filter numbered 0 (All) to 8 (SpaServices), so an unset value means All.
 */
namespace EldeTro
{
    /// <summary>
    /// The value 1 is Room_item.
    /// </summary>
    public enum eItemsType_t
    {
        All = 0,
        Room_item = 1,
        SimpleOnly = 2,
        RestaurantOnly = 3,
        EditMode_All = 4,
        MenuItems = 5,
        ExtrasInner = 6,
        SpaItems = 7,
        SpaServices = 8
    }
}
