/*
 * Codes currencies 0 to 4, with OTHER covering any currency outside the four named.
 */
namespace RalteRia.Data.Types
{
    public enum eCurrency_t
    {
        ILS = 0,
        USD = 1,
        EUR = 2,
        GBP = 3,
        OTHER = 4,
    }
}
