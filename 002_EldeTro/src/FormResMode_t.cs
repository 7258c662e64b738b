namespace EldeTro
{
    /// <summary>
    /// None is 99 instead of zero, so default(FormResMode_t) is Quick.
    /// </summary>
    public enum FormResMode_t
    {
        None = 99,
        Quick = 0,
        ByRoom = 1,
        WithNoRoom = 7
    }
}
