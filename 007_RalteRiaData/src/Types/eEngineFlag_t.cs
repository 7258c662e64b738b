/*
 * Defines combinable bit flags. Value 1 is unassigned, so flags start at 2 and 4.
 */
namespace RalteRia.Data.Types
{
    public enum eEngineFlag_t
    {
        None = 0,
        b100PercentOnShowCase = 2,
        EngineContractStart_Sep22 = 4
    }
}
