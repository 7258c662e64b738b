/*
 * Plain data holders for housekeeping: rows for room cleaning state, cleaning times, reservations,
 * room names and reception timestamps. None of them has any behavior of its own, and CleanType and
 * CleanWorker have no members.
 */
using System;

namespace GalvaRix.Model
    {
    public class CleanLine
        {
        /// <summary>
        /// RoomId is a short here but an int in CleanRoom and Reservation, so copying an id from
        /// those types into this one needs an explicit conversion.
        /// </summary>
        public short RoomId { get; set; }
        public DateTime Date { get; set; }
        public byte LineStatus { get; set; }
        public short CleanId { get; set; }
        }
    public class CleanRoom
        {
        public int SubItemId { get; set; }
        public string SubItemName { get; set; }
        public bool Dorm { get; set; }
        public int RoomId { get; set; }
        public string RoomName { get; set; }
        public short Sort { get; set; }
        public DateTime CleanDate { get; set; }
        public DateTime MarkClean { get; set; }
        public DateTime CheckIn { get; set; }
        public DateTime CheckOut { get; set; }
        /// <summary>
        /// Nullable, so an unknown cleaning state can be told apart from false.
        /// </summary>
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
    public class CleanTime
        {
        public Byte RefType { get; set; }
        public short RoomId { get; set; }
        public short CleanId { get; set; }
        /// <summary>
        /// A decimal, so fractional time values are kept exactly.
        /// </summary>
        public decimal Time { get; set; }
        }
    public class CleanType
        {
        }
    public class Reservation
        {
        public short ItemId { get; set; }
        public int SubItemId { get; set; }
        public int RoomId { get; set; }
        public byte Status { get; set; }
        public short LineStatus { get; set; }
        public int OrderId { get; set; }
        }
    public class RoomName
        {
        public int SubItemId { get; set; }
        public short RoomId { get; set; }
        public DateTime CleanDate { get; set; }
        /// <summary>
        /// Both CleanId and Clean are nullable here, unlike the non-nullable CleanId in CleanLine
        /// and CleanRoom.
        /// </summary>
        public short? CleanId { get; set; } 
        public bool? Clean { get; set; }
        public string Name { get; set; }
        public short Sort { get; set; }
        }
    public class RoomReceptionInfo
        {
        public byte LastAction { get; set; }
        public DateTime MarkClean { get; set; }
        public DateTime CheckIn { get; set; }
        public DateTime CheckOut { get; set; }
        public short RoomId { get; set; }
        }
    public class CleanWorker
        {
        }
    }
