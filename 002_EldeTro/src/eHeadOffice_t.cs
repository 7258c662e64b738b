namespace EldeTro
{
    /// <summary>
    /// Zero means no head-office relation.
    /// </summary>
    public enum eHeadOffice_t
    {
        None = 0,
        HeadSlaves = 1,
        HeadGroup = 2
    }
}
