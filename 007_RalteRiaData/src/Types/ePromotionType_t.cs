/*
 * Splits promotions into value 0 for everyone and value 1 for a specific population.
 */
namespace RalteRia.Data.Types
{
    public enum ePromotionType_t
    {
        ForEveryOne = 0,
        FroSpecificPopulation_See_Remarks2Agent = 1
    }
}
