/*
 * Lists order upsert warning kinds with explicit values 1 to 8, leaving 0 unassigned.
 */
namespace RalteRia.Data.Response
{
    public enum UpsertOrderWarningTypes
    {
        Unexpected = 1,
        ClientsInRooms = 2,
        OwnerRemark = 3,
        KitchenRemark = 4,
        CnacelPreviosReservation = 5,
        CnacelPreviosReservationLink = 6,
        UpdateOtherClient = 7,
        UpdatePaid = 8,
    }
}
