namespace EldeTro
{
    /// <summary>
    /// Zero means the item type has not been chosen.
    /// </summary>
    public enum eItemType_t
    {
        NotSet = 0,
        Zimmer = 1,
        Hotel = 2
    }
}
