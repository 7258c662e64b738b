/*
 * Uses 0 for Success and 1 to 5 for failure kinds, so any non-zero value is an error.
 */
namespace RalteRia.Data.Response
{
    public enum eUpdResError_t
    {
        Success = 0,
        NoRoom = 1,
        UnknownError = 2,
        PermmissionDenid = 3,
        OrderIsMature = 4,
        NoLicense = 5,
    }
}
