namespace EldeTro
{
    /// <summary>
    /// Nodes of the departments and extras tree that are not a department or an extra:
    /// Container_Catalog, the whole catalog (every active extra).
    /// </summary>
    public enum eTreeNodeId_t
    {
        Container_Catalog = -1
    }
}
