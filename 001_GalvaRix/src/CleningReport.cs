/*
 * Plain data types for a room-cleaning report. A report object holds the clean type and cleaner
 * lists, the days shown and a Rooms collection. Rooms looks up Room entries by a RoomKey made of a
 * sub-item id and a room id. RoomKey supplies value equality and a matching hash, so two
 * separately built keys with the same ids find the same dictionary entry. The remaining classes
 * only carry fields and hold no logic.
 */
using System.Collections.Generic;

namespace GalvaRix
{
    public class CleningReport
    {
        public bool ShowRoomCleanIcon { get; set; }
        public List<System.Tuple<short, string>> CleanTypes { get; set; }
        public List<System.Tuple<short, string>> Cleaners { get; set; }
        public List<CleningDay> Days { get; set; }
        public Rooms Rooms { get; set; }
    }

    public class Rooms
    {
        /// <summary>
        /// Keyed by RoomKey, whose Equals and GetHashCode compare the two ids by value rather than
        /// by reference, so a freshly built key with the same ids finds an existing entry.
        /// </summary>
        public Dictionary<RoomKey, Room> ListOfRooms { get; set; }
        /// <summary>
        /// Returns null instead of throwing when the key is absent. Because the catch takes every
        /// exception, a null ListOfRooms or a null key also yields null, so callers must check the
        /// result rather than expect an exception.
        /// </summary>
        public Room this[RoomKey Key]
        {
            get
            {
                try { return ListOfRooms[Key]; } catch { }
                return null;
            }
        }
    }

    /// <summary>
    /// Both ids are fixed in the constructor, so the hash cannot change while the key sits in a
    /// dictionary.
    /// </summary>
    public class RoomKey
    {
        private readonly int _SubItemId;
        private readonly int _RoomId;

        public RoomKey(int SubItemId, int RoomId)
        {
            _SubItemId = SubItemId;
            _RoomId = RoomId;
        }
        public int SubItemId
        {
            get { return _SubItemId; }
        }

        public int RoomId
        {
            get { return _RoomId; }
        }

        /// <summary>
        /// Two keys are equal only when both SubItemId and RoomId match. Obj must be a non-null
        /// RoomKey: another type makes the cast throw, and null makes the first member read throw.
        /// </summary>
        public override bool Equals(object Obj)
        {
            RoomKey other = (RoomKey)Obj;
            if (other.SubItemId != this.SubItemId)
                return false;
            if (other.RoomId != this.RoomId)
                return false;
            return true;
        }

        /// <summary>
        /// Combines both ids with a multiply-by-31-and-add scheme starting from 23, so equal keys
        /// give equal hashes and the order of the ids matters. Example: SubItemId 2 and RoomId 5
        /// give 23*31+2 = 715, then 715*31+5 = 22170, while SubItemId 5 and RoomId 2 give 22260.
        /// unchecked lets large ids wrap instead of throwing.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 23;
                hash = hash * 31 + (int)this.SubItemId;
                hash = hash * 31 + (int)this.RoomId;
                return hash;
            }
        }
    }

    public class CleningDay
    {
        public System.DateTime Date { get; set; }
    }

    public class Room
    {
        public eCleanRoomType_t Type { get; set; }
        public int RoomId { get; set; }
        public string SubItemName { get; set; }
        public string RoomName { get; set; }
        public List<RoomDate> Dates { get; set; }
        public int SubItemId { get; set; }
        ///<Summary>Check in</Summary>
        public bool? Arrive { get; set; }
        ///<Summary>Stay over night</Summary>
        public bool? Stay { get; set; }
        ///<Summary>Check out</Summary>
        public bool? Leave { get; set; }
        ///<Summary>Reservation line ID</Summary>
        public int ReservationLineId { get; set; }
        public short Adults { get; set; }
        public short Children { get; set; }
        public short Infants { get; set; }
        public string Remark { get; set; }
        public short Cleaner { get; set; }
        public short Sort { get; set; }
        public string CheckinTime { get; set; }
        public bool EarlyCheckin { get; set; }
        public string CheckoutTime { get; set; }
        public bool LateCheckout { get; set; }
    }

    public class RoomDate
    {
        public string Date { get; set; }
        public short CleanId { get; set; }
        public int CleaningsLinesLineId { get; set; }
        /// <summary>
        /// Nullable, so a date can hold no clean state at all, apart from true and false.
        /// </summary>
        public bool? Clean { get; set; }
        public double CleanTime { get; set; }
        public bool? IsMarkedClean { get; set; }
    }

    public class CleaningRoom
    {
        public int SubItemId { get; set; }
        public string SubItemName { get; set; }
        public bool Dorm { get; set; }
        public int RoomId { get; set; }
        public string RoomName { get; set; }
        public short Sort { get; set; }
        public System.DateTime CleanDate { get; set; }
        public System.DateTime MarkClean { get; set; }
        public System.DateTime CheckIn { get; set; }
        public System.DateTime CheckOut { get; set; }
        public bool? Clean { get; set; }
        public byte LastAction { get; set; }
        public bool MarkedClean { get; set; }
        public bool Stay { get; set; }
        public bool Arrive { get; set; }
        public bool Depart { get; set; }
        public int ReservationLineId { get; set; }
        public short Night { get; set; }
        public short OfNights { get; set; }
        public short Adults { get; set; }
        public short Children { get; set; }
        public short Infants { get; set; }
        public string Remark { get; set; }
        public short CleanId { get; set; }
    }

    public class CleanLine
    {
        public short RoomId { get; set; }
        public System.DateTime Date { get; set; }
        public byte LineStatus { get; set; }
        public short CleanId { get; set; }
    }

    public class RoomName
    {
        public int SubItemId { get; set; }
        public short RoomId { get; set; }
        public System.DateTime CleanDate { get; set; }
        public short? CleanId { get; set; }
        public bool? Clean { get; set; }
        public string Name { get; set; }
        public byte Sort { get; set; }
    }

    public class SubItem
    {
        public int SubItemId { get; set; }
        public string SubItemName { get; set; }
        public bool Dorm { get; set; }
    }

    public class RoomReceptionInfo
    {
        public byte LastAction { get; set; }
        public System.DateTime MarkClean { get; set; }
        public System.DateTime CheckIn { get; set; }
        public System.DateTime CheckOut { get; set; }
        public short RoomId { get; set; }
    }

    public class Reservation
    {
        public short ItemId { get; set; }
        public short SubItemId { get; set; }
        public int RoomId { get; set; }
        public byte Status { get; set; }
        public byte LineStatus { get; set; }
        public int OrderId { get; set; }
    }

    public class CleanTime
    {
        public byte RefType { get; set; }
        public short RoomId { get; set; }
        public short CleanId { get; set; }
        public double Time { get; set; }
    }
}
