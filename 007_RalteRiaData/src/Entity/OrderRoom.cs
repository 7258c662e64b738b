/*
 * Holds one room line within an order: the sub-item and room ids, dates and times as strings, and
 * guest counts. It also holds prices, commission and discount, status bytes and flags, board and
 * package. Under it sit the line's extras, coupons, guest ids, seats, nightly prices and meal
 * plans.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace RalteRia.Data.Entity
{
    public class OrderRoom
    {
        public int SubItemId { get; set; }
        public int LineId { get; set; }
        public string Checkin { get; set; }
        public string Checkout { get; set; }
        public byte Status { get; set; }
        /// <summary>
        /// Adults, Children and Infants are bytes here, which limits each count to 0–255, while
        /// NightPrice holds the same counts as shorts.
        /// </summary>
        public byte Adults { get; set; }
        public byte Children { get; set; }
        public byte Infants { get; set; }
        /// <summary>
        /// Price and UnitPrice are separate fields, and nothing in this class derives one from the
        /// other.
        /// </summary>
        public decimal Price { get; set; }
        public decimal MidaliaCommission { get; set; }
        public byte ResLineId { get; set; }
        public int ClientId { get; set; }
        public decimal UnitPrice { get; set; }
        public decimal Discount { get; set; }
        public string Remark { get; set; }
        public string OperationRemark { get; set; }
        public short RoomId { get; set; }
        public byte RoomStatus { get; set; }
        public string CheckinTime { get; set; }
        public string CheckoutTime { get; set; }
        public byte ChangeLevel { get; set; }
        public bool IsBlocked { get; set; }
        public bool IsPaid { get; set; }
        public int Flags { get; set; }
        public bool Smoknig { get; set; }
        public short Board { get; set; }
        public short PackageId { get; set; }
        /// <summary>
        /// Every list below is null until it is assigned, so code must check it before looping over
        /// it.
        /// </summary>
        public List<Extra> Extras { get; set; }
        public List<RoomCoupon> Coupons { get; set; }
        public bool Delete { get; set; }
        public List<int> Guests { get; set; }
        public List<OrderSeat> Seats { get; set; }
        public List<NightPrice> Nights { get; set; }
        public List<MealPlan> Meals { get; set; }
    }
}
