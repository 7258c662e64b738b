/*
 * Names user permission levels as explicit integer values, with None at zero and gaps between most
 * of the lower levels.
 */
namespace EldeTro
{
    public enum eUserPermission_t
    {
        None = 0,
        ReadOnly = 2,
        Waiter = 3,	
        CanAddTables = 4,
        Clerk=5,
        SeniorClerk = 10,
        RestaurantMgr = 15,
        Manager = 20,
        Controller = 25,
        SeniorManager = 30,
        Admin = 99,
        /// <summary>
        /// These four values sit above Admin, starting at 150 and numbered consecutively.
        /// </summary>
        RealizeOnly = 150,
        CleaningOnly = 151,
        Callcenter = 152,
        Cs = 153
    }
}
