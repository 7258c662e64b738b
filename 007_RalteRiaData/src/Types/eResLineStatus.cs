namespace RalteRia.Data
{
    /// <summary>
    /// Reservations.iLineStatus: 1 for a line in force (the queries read iLineStatus = 1).
    /// </summary>
    public enum eResLineStatus
    {
        Line_Not_Canceled = 1
    }
}
