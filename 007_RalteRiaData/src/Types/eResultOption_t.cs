/*
 * Result options take implicit values 0 to 3, with Specific as the default.
 */
namespace RalteRia.Data.Types
{
    public enum eResultOption_t
    {
        Specific, CheapestResult, AllCombination, moreThan_Eq
    }
}
