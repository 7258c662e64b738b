/*
 * Orders line types by position: Reservation is 0, Quotation is 1 and WaitingList is 2.
 */
namespace RalteRia.Data.Response
{
    public enum eOrderLineType_t
    {
        Reservation, Quotation, WaitingList
    }
}
