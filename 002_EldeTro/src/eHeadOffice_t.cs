/*
 * Head-office arrangement kinds, numbered 0 (None) to 6 (HeadMother).
 */
namespace EldeTro
{
    public enum eHeadOffice_t
    {
        None = 0,
        HeadSlaves = 1,
        HeadGroup = 2,
        HQ = 3,
        New_HQ = 4,
        InvoiceSide = 5,
        HeadMother = 6
    }
}
