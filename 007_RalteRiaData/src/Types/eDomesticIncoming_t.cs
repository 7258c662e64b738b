/*
 * Domestic is 0 and Incoming implicitly follows as 1.
 */
namespace RalteRia.Data.Types
{
    public enum eDomesticIncoming_t
    {
        Domestic = 0,
        Incoming
    }
}
