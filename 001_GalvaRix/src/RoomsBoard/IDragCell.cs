/*
 * Declares what drag-and-drop on the rooms board needs from its host. The host maps cell and
 * source element ids to properties; checks vacancy, overbooking, meals, activities and edit
 * permission; then moves, splits, parks, merges or exchanges room assignments. Most operations
 * have overloads keyed either by order data (OrderId, SubItemId, ResLineId, Start, Nights) or by a
 * reservations LineId. Results come back as ints, bools or Tuples whose fields are read by
 * position.
 */
using EldeTro;
using RalteRia.Data.Entity;
using RalteRia.Data.Types;
using RalteRia.Data;
using System;
using eUserPermission_t = EldeTro.eUserPermission_t;

namespace GalvaRix.RoomsBoard
{
    public interface IDragCell
    {
        /// <summary>
        /// Resolves to EldeTro.eUserPermission_t through the using alias at the top, whereas
        /// IChangeRoomStatus uses the RalteRia.Data.Types type of the same name.
        /// </summary>
        eUserPermission_t UserPermission { get; }
        void Inform(string Information);

        bool Confirm(string Confirmation);

        void Note(string Notation);

        //dragndrop.js implementation

        bool IsCellParking(string Id);

        /// <summary>
        /// Maps a cell's string id to two shorts, a date and two ints. SourceProps does the same
        /// for the dragged source with seven fields.
        /// </summary>
        Tuple<short, short, DateTime, int, int> CellProps(string Id);

        bool HasEdtPermission(short ItemId, int OrderId);

        Tuple<short, int, int, DateTime, short, short, int> SourceProps(string Id);

        Tuple<short, int, short, int, bool> CellInfo(int SubItemId, short RoomId, DateTime Start);

        /// <summary>
        /// Both overloads return the same six-field shape: one is keyed by ReservationsLineId, the
        /// other by OrderId and ResLineId.
        /// </summary>
        Tuple<int, DateTime, DateTime, bool, DateTime, DateTime> RoomStartDates(short ItemId, int ReservationsLineId);

        Tuple<int, DateTime, DateTime, bool, DateTime, DateTime> RoomStartDates(short ItemId, int OrderId, int ResLineId);

        bool IsDormatory(int SubItemId);

        string Translate(string Text);

        string Translate(int Msg);

        bool HasMeals(short ItemId, int OrderId, short ResLineId, bool InResOnly);

        bool HasActivities(short ItemId, int OrderId, short ResLineId, bool InRoomOnly, bool InResOnly);

        bool IsOffline { get; }

        /// <summary>
        /// The local, integrity and plain split variants share most arguments, but only the last
        /// two also take ResItemId and ReservationsLineId. SplitRoomLocal takes Nights before
        /// RoomId while the other two take RoomId before Nights, so argument order must be checked
        /// at each call.
        /// </summary>
        int SplitRoomLocal(short ItemId, int OrderId, int SubItemId, short ResLineId, DateTime Start, short Nights, short RoomId, DateTime Split);

        int IntegritySplitRoom(short ResItemId, int ReservationsLineId, int OrderId, int SubItemId, short ResLineId, DateTime Start, short RoomId, short Nights, DateTime Split);

        int SplitRoom(short ResItemId, int ReservationsLineId, int OrderId, int SubItemId, short ResLineId, DateTime Start, short RoomId, short Nights, DateTime Split);

        /// <summary>
        /// The two overloads differ in ResLineId and date naming, and each returns a short and an
        /// int.
        /// </summary>
        Tuple<short, int> MoveRoom(short ItemId, int LineId, int OrderId, int SubItemId1, DateTime DragStart1, int SubItemId2, short RoomId, DateTime DropStart2, short Nights);

        Tuple<short, int> MoveRoom(short ItemId, int LineId, int OrderId, int SubItemId1, short ResLineId, DateTime Start1, int SubItemId2, short RoomId, DateTime Start2, short Nights);

        int ParkRoomLocal(short ItemId, int LineId);

        /// <summary>
        /// לאחר פינוי חדר ניקיון פנים בית ויצירת מנוי תהליך משימות תקפל
        /// </summary>
        /// <param name="ItemId"></param>
        /// <param name="LineId"></param>
        void SchedAutoRoomCleanings(short ItemId, int LineId);



        bool ResIntegrityOk(short ItemId);
        Tuple<int, bool> MoveRoomByLineId(short ItemId, int LineId, int SubItemId, short RoomId, DateTime CheckIn, DateTime CheckOut);

        void ReplOnDiferentThread();

        int ParkRoom(short ItemId, int LineId);

        BCDBInterface Data { get; }

        void DynamicCheckInOutDayUseHandle(short ItemId, int LineId, short RoomStatus, bool UpdCalendar);

        eOverBooking_t OverBookingStatus(short ItemId, DateTime Start, short Nights);

        CSubItem SubItem(short ItemId, int LineId, int OrderId, DateTime DropStart, short Nights, int SubItemId);

        CRoom GetRoom(short ItemId, int SubItemId, short RoomId);
        /// <summary>
        /// נסה לאחד הזמנות
        /// </summary>
        /// <param name="ItemId"></param>
        /// <param name="LineId"></param>
        /// <returns></returns>
        int TryMergeRoom(short ItemId, int LineId);

        void UpdReservationTryMergeRoom(short ItemId, int LineId, bool Repl);

        void InMemoryParkRoom(short ItemId, int ReservationsLineId);
        /// <summary>
        /// Three ExchangeBetweenRooms overloads plus ExchangeBetweenRoomsByLineId. The first passes
        /// full order data for both sides under one ItemId; the next gives each side its own ItemId
        /// and no second ResLineId; the last two take just a pair of line ids.
        /// </summary>
        int ExchangeBetweenRooms(short ItemId, int OrderId1, int SubItemId1, short ResLineId1, DateTime Start1, short Nights1, short RoomId1, int OrderId2, int SubItemId2, short ResLineId2, DateTime Start2, short Nights2, short RoomId2);

        int ExchangeBetweenRooms(short ItemId1, short ItemId2, int LineId, int OrderId1, int SubItemId1, short ResLineId1, DateTime Start1, short Nights1, short RoomId1, int OrderId2, int SubItemId2, DateTime Start2, short Nights2, short RoomId2);
        int ExchangeBetweenRooms(short ItemId, int LineId1, int LineId2);
        int ExchangeBetweenRoomsByLineId(short ItemId, int LineId1, int LineId2);

        void OnReplBroughtData();

        /// <summary>
        /// Three overloads check by two line ids and an order, by a single line id, or with two
        /// start dates.
        /// </summary>
        bool IsVavcant(short ItemId, int LineId1, int SubItemId, DateTime Start, int Nights, int OrderId, int LineId2, int RoomId);

        bool IsVavcant(short ItemId, int LineId, int SubItemId, DateTime Start, int Nights, int RoomId);

        bool IsVavcant(short ItemId, int LineId1, int SubItemId, DateTime Start1, DateTime Start2, int Nights, int OrderId, int LineId2, int RoomId);
    }
}
