/*
 * Invoice status where None is -1, so the default value 0 means Open.
 */
namespace EldeTro
{
    public enum eInvoiceStatus_t
    {
        None = -1,
        Open = 0,
        Close = 1,
        Accepted = 2,
        issued = 3
    }
}
