namespace EldeTro
{
    /// <summary>
    /// Gender of a guest or worker; Male and Female have the values of eClientFlag.
    /// </summary>
    public enum eGender_t
    {
        Unknown = 0,
        Male = 1,
        Female = 2
    }
}
