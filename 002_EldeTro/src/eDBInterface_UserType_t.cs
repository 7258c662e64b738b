/*
 * Kind of database client: Desktop is 0, WebSite is 1.
 */
namespace EldeTro
{
    public enum eDBInterface_UserType_t
    {
        Desktop,
        WebSite
    }
}
