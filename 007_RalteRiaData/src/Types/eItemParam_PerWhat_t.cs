/*
 * Numbers the levels from Item 1 to Station 5, with None as 0.
 */
namespace RalteRia.Data.Types
{
    public enum eItemParam_PerWhat_t
    {
        None = 0,
        Item = 1,
        Invoice = 2,
        Branch = 3,
        Chain = 4,
        Station = 5,
    }
}
