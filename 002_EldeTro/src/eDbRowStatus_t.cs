namespace EldeTro
{
    /// <summary>
    /// iStatus / iLineStatus of a table row: 1 is active, 0 deleted.
    /// </summary>
    public enum eDbRowStatus_t
    {
        Deleted = 0,
        Active = 1
    }
}
