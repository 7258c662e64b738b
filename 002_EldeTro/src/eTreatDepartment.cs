namespace EldeTro
{
    /// <summary>
    /// Treatment departments with a fixed id; treatments of no department (0) are the default list.
    /// </summary>
    public enum eTreatDepartment
    {
        DefaultDeptId = 0
    }
}
