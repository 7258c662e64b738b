/*
 * Holds one cached row that links an item's package and extra to a board-bases value and a
 * description.
 */
namespace RalteRia.Data.Cache
{
    public class EzCacheBoardPackage
    {
        public short ItemId { get; set; }

        public int ValidBoardBases { get; set; }

        public int PackageId { get; set; }

        public short ExtraId { get; set; }

        public string Desc { get; set; }
    }
}
