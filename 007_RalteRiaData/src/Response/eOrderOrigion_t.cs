/*
 * Gives order origins the explicit values 0 to 5, with Unknown as the zero default.
 */
namespace RalteRia.Data.Response
{
    public enum eOrderOrigion_t
    {
        Unknown = 0,
        User = 1,
        Two = 2,
        ChnlMgr = 3,
        Agent = 4,
        HotelWebSite = 5
    }
}
