/*
 * Holds one cached price line for a sub item, with nullable amounts for an added adult, a first
 * child and an infant.
 */
namespace RalteRia.Data.Cache
{
    public class EzCacheItemPrice
    {
        public int LineId { get; set; }

        public int SubItemId { get; set; }

        public byte? AdultsIncInPrice { get; set; }

        public decimal? AddAdult { get; set; }

        public decimal? FirstChild { get; set; }

        public decimal? Infant { get; set; }
    }
}
