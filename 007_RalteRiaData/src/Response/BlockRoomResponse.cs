using System.Collections.Generic;
using RalteRia.Data.Entity;

namespace RalteRia.Data.Response
{
    /// <summary>
    /// Result of blocking rooms. When YesNo is set, the client must send it back unchanged with its
    /// answer to retry.
    /// </summary>
    public class BlockRoomResponse : BaseResponse
    {
        /// <summary>
        /// This fild hold encrypted data
        /// that client must hold and resend as
        /// he re-trys after halting UI for yes\no.
        /// </summary>
        public YesNo YesNo { get; set; }
        public List<RoomType> Rooms { get; set; }
        public int Info { get; set; }

        /// <summary>
        /// after search and block rooms
        /// the client is send to checkout
        /// </summary>
        public bool DoCheckout { get; set; }
    }

    /// <summary>
    /// A question to show to the user, with the Id to return alongside the answer.
    /// </summary>
    public class YesNo
    {
        public string Question { get; set; }
        public int Id { get; set; }
    }
}
