/*
 * Bundles the cached vacancy-price, board, price-line and room-type rows that belong to one
 * lookup.
 */
namespace RalteRia.Data.Cache
{
    public class EzCacheLookup
    {
        public EzCacheDvp Dvp { get; set; }

        public EzCacheItemBoard Itb { get; set; }

        public EzCacheItemPrice Itp { get; set; }

        public EzCacheRoomType Rmt { get; set; }
    }
}
