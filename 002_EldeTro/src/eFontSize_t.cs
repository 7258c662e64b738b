/*
 * Font size codes from Small 4 to Adds 7. Values 0 to 3 have no name.
 */
namespace EldeTro
{
    public enum eFontSize_t
    {
        Small = 4,
        Medium = 5,
        Large = 6,
        Adds = 7
    }
}
