using EldeTro;

namespace CalvoNix
{
    /// <summary>A list entry as the touch-screen picker hands it back.</summary>
    public class CListItemPlusDefValue : CListItem
    {
    }
}
