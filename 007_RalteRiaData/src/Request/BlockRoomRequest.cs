/*
 * Asks to block a room on a reservation line, with numbered yes/no answers and a list of integer
 * infos. RedundantBlockRoomRequest wraps a BlockRoomRequest and adds a permission and a user id.
 * Each of its overrides forwards both reads and writes to the wrapped Request, so for those
 * members the wrapper and Request show the same values.
 */
using System.Collections.Generic;

namespace RalteRia.Data.Request
{
    public class BlockRoomRequest: BaseRequest
    {
        public virtual short Lang { get; set; }
        public virtual List<YesNo> YesNos{get;set;}
        public virtual int OrderId{get;set;}
        public virtual int ReservationsLineId{get;set;}
        public virtual short ResLineId{get;set;}
        public virtual int SubItemId{get;set;}
        public virtual short RoomId{get;set;}
        public virtual List<int> Infos { get; set; }
    }

    public class YesNo
    {
        public int Id { get; set; }
        public bool Answer { get; set; }
    }

    /// <summary>
    /// Jwt and ItemId are not virtual, so they stay on the wrapper and are neither copied to nor
    /// read from Request.
    /// </summary>
    public class RedundantBlockRoomRequest: BlockRoomRequest
    {
        /// <summary>
        /// Set this first in an object initializer: assigning or reading a forwarded property while
        /// Request is null throws NullReferenceException.
        /// </summary>
        public BlockRoomRequest Request { get; set; }
        public short Permission { get; set; }
        public int UserId { get; set; }

        public override short Lang
        {
            get => Request.Lang;
            set => Request.Lang = value;
        }

        public override List<YesNo> YesNos
        {
            get => Request.YesNos;
            set => Request.YesNos = value;
        }

        public override int OrderId
        {
            get => Request.OrderId;
            set => Request.OrderId = value;
        }

        public override int ReservationsLineId
        {
            get => Request.ReservationsLineId;
            set => Request.ReservationsLineId = value;
        }

        public override short ResLineId
        {
            get => Request.ResLineId;
            set => Request.ResLineId = value;
        }

        public override int SubItemId
        {
            get => Request.SubItemId;
            set => Request.SubItemId = value;
        }

        public override short RoomId
        {
            get => Request.RoomId;
            set => Request.RoomId = value;
        }

        public override List<int> Infos
        {
            get => Request.Infos;
            set => Request.Infos = value;
        }
    }
}
