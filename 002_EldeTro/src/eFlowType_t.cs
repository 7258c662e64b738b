/*
 * Flow kinds numbered 0 to 5, from Synchronous to GO1.
 */
namespace EldeTro
{
    public enum eFlowType_t
    {
        Synchronous = 0,
        NotSynchronous = 1,
        eGoMenuButton = 2,
        HOME = 3,
        FOH = 4,
        GO1 = 5
    }
}
