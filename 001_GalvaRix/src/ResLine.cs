/*
 * Holds one reservation row for a calendar view as settable properties layered on CalendarLine.
 * The only behavior is the constructor, which runs the base constructor and then sets Type to res
 * and NoRoom to 0.
 */
using System;
using EldeTro;

namespace GalvaRix
{
    public class ResLine : CalendarLine
    {
        public string Type { get; set; }
        public short ItemId { get; set; }
        public int OrderId { get; set; }
        public short LineType { get; set; }
        public short CheckinOut { get; set; }
        public short RoomStatus { get; set; }
        public short Agent { get; set; }
        public byte Coupon { get; set; }
        public byte CouponRecieved { get; set; }
        public string Name { get; set; }
        public short OTH_HU { get; set; }
        public short Night { get; set; }
        public short Nights { get; set; }
        public string RoomName { get; set; }
        public int ResLineId { get; set; }
        public int LineId { get; set; }
        public string Remark { get; set; }
        public int ClientId { get; set; }
        public byte ResMode { get; set; }
        public int Flag { get; set; }
        public byte NoRoom { get; set; }
        public byte Paid { get; set; }
        public short InvoiceStatus { get; set; }
        public short RoomId { get; set; }
        public string AgentName { get; set; }
        public byte Groups { get; set; }
        public byte Group { get; set; }
        /// <summary>
        /// Derived classes such as ReceptionResLine inherit Type res and NoRoom 0 unless they
        /// assign these themselves.
        /// </summary>
        public ResLine()
            : base()
        {
            Type = "res";
            NoRoom = 0;
        }
    }
}
