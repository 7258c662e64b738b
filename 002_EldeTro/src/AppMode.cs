/*
 * Two-value mode switch: OffLine is 0, OnLine is 1.
 */
namespace EldeTro
{
    public enum AppMode
    {
        OffLine = 0,
        OnLine = 1
    }
}
