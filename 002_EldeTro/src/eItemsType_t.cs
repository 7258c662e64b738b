namespace EldeTro
{
    /// <summary>
    /// The value 1 is unused, so a cast from 1 gives no named member.
    /// </summary>
    public enum eItemsType_t
    {
        All = 0,
        SimpleOnly = 2,
        RestaurantOnly = 3,
        EditMode_All = 4,
        MenuItems = 5,
        ExtrasInner = 6,
        SpaItems = 7,
        SpaServices = 8
    }
}
