/*
 * Asks for a room's status to change from CurrentRoomStatus to NewRoomStatus for a given order,
 * sub-item, room and reservation line, with a flag to update all rooms.
 * InternalChangeRoomStatusRequest wraps one of these in Internal and adds a user id and a
 * permission. Its members hide the base ones with new rather than override them, because the base
 * properties are not virtual.
 */
using System.Collections.Generic;

namespace RalteRia.Data.Request
{
    public class ChangeRoomStatusRequest : BaseRequest
    {
        public short Lang { get; set; }

        public List<int> Echos { get; set; }
        /// <summary>
        /// The Room new Status
        /// </summary>
        public short NewRoomStatus { get; set; }

        public int SubItemId { get; set; }

        public int OrderId { get; set; }

        /// <summary>
        /// Date in format yyyy-MM-dd HH:mm:ss
        /// </summary>
        public string Date { get; set; }

        public short RoomId { get; set; }

        public int RoomResLineId { get; set; }
        public bool RoomPaid { get; set; }
        public short CurrentRoomStatus { get; set; }
        public int RoomReservationsLineId { get; set; }
        public bool UpdateAllRooms { get; set; }
    }

    /// <summary>
    /// With new instead of override, the value read depends on the variable's type: through this
    /// type it comes from Internal, through a ChangeRoomStatusRequest reference it comes from this
    /// object's own fields, which Internal does not fill. Internal must be non-null before any
    /// hidden member is read.
    /// </summary>
    public class InternalChangeRoomStatusRequest : ChangeRoomStatusRequest
    {
        public ChangeRoomStatusRequest Internal { get; set; }
        public new short ItemId { get => Internal.ItemId; }
        public new short Lang { get => Internal.Lang; }
        public new List<int> Echos { get => Internal.Echos; }
        /// <summary>
        /// The Room new Status
        /// </summary>
        public new short NewRoomStatus { get => Internal.NewRoomStatus; }
        public new int SubItemId { get => Internal.SubItemId; }
        public new int OrderId { get => Internal.OrderId; }
        /// <summary>
        /// Date in format yyyy-MM-dd HH:mm:ss
        /// </summary>
        public new string Date { get => Internal.Date; }
        public new short RoomId { get => Internal.RoomId; }
        public new int RoomResLineId { get => Internal.RoomResLineId; }

        public new bool RoomPaid { get => Internal.RoomPaid; }
        public new short CurrentRoomStatus { get => Internal.CurrentRoomStatus; }
        public new int RoomReservationsLineId { get => Internal.RoomReservationsLineId; }
        public new bool UpdateAllRooms { get => Internal.UpdateAllRooms; }

        /// <summary>
        /// UserId and Permission live only on the wrapper and are not taken from Internal.
        /// </summary>
        public int UserId { get; set; }
        public short Permission { get; set; }
    }
}
