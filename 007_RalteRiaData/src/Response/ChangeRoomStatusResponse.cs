/*
 * Room-status change result: an int echo, follow-up flags for checkout, guest card and refreshing
 * all rooms, and a final message.
 */
namespace RalteRia.Data.Response
{
    public class ChangeRoomStatusResponse : BaseResponse
    {
        public int Echo { get; set; }
        public bool Checkout { get; set; }
        public bool GuestCard { get; set; }
        public string FinalMessage { get; set; }
        public bool UpdateAllRooms { get; set; }
    }
}
