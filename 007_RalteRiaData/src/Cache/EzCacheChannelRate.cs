/*
 * Holds one cached rate row per item, rate and channel manager id, with an amount difference and a
 * percent difference.
 */
namespace RalteRia.Data.Cache
{
    public class EzCacheChannelRate
    {
        public short ItemId { get; set; }

        public short RateId { get; set; }

        public decimal DiffAmount { get; set; }

        public decimal DiffPercent { get; set; }

        public int ChannelMgrId { get; set; }
    }
}
