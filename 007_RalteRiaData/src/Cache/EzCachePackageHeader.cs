/*
 * Holds one cached package header: the item, the package id and a nullable Virtual flag.
 */
namespace RalteRia.Data.Cache
{
    public class EzCachePackageHeader
    {
        public short iItemId { get; set; }

        public bool? Virtual { get; set; }

        public int iPackageId { get; set; }
    }
}
