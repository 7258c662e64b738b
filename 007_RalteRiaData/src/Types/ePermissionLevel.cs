namespace RalteRia.Data.Types
{
    /// <summary>
    /// Who sends an order: agents book at net price, or without a receipt.
    /// </summary>
    public enum ePermissionLevel
    {
        AgentNet = 1,
        AgentNorec = 2
    }
}
