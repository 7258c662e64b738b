/*
 * Extends a cancellation with server-side caller data: token, user id, user type, permission and a
 * SaveHistory flag separate from the inherited SaveHistoryChecked.
 */
namespace RalteRia.Data.Request
{
    public class InternalCancelReservationRequest : CancelReservationRequest
    {
        public string Token { get; set; }
        public int UserId { get; set; }
        public string UserType { get; set; }
        public short Permission { get; set; }
        public bool SaveHistory { get; set; }
    }
}
