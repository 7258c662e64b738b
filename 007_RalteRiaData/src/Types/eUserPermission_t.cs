namespace RalteRia.Data.Types
{
    /// <summary>
    /// Gives permissions spaced values from ReadOnly 2 to Admin 99, then a separate block of 150 to
    /// 153. Values 0 and 1 are unassigned, so default(eUserPermission_t) matches no member.
    /// </summary>
    public enum eUserPermission_t
    {
        ReadOnly = 2,
        Waiter = 3,
        Clerk = 5,
        SeniorClerk = 10,
        RestaurantMgr = 15,
        Manager = 20,
        SeniorManager = 30,
        Admin = 99,
        RealizeOnly = 150,
        CleaningOnly = 151,
        Callcenter = 152,
        Cs = 153
    }
}
