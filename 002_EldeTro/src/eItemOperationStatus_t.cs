/*
 * Item operation status, from Non 0 to SEND_RES_Copy_To_PropertyOwner 2.
 */
namespace EldeTro
{
    public enum eItemOperationStatus_t
    {
        Non = 0,
        RESERVATION_CENTER = 1,
        SEND_RES_Copy_To_PropertyOwner = 2
    }
}
