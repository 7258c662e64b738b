/*
 * Carries a whole reservation. The header holds dates, prices and taxes; agent, client, clerk,
 * contact and channel ids; remarks, status and payment flags. Beneath the header sit its rooms,
 * extras, seats and custom field ids. Members marked with ? can be null, which lets a caller tell
 * "not given" apart from zero or false. Plain value members always hold a value, which is zero or
 * false unless it is set.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace RalteRia.Data.Entity
{
    public class Order
    {
        /// <summary>
        /// Token is sent with the order, and MergeRoom, MoveRoom, SplitRoom, RoomStatus and
        /// TableRemark carry the same field.
        /// </summary>
        public string Token { get; set; }
        public bool RoomsDateChanged { get; set; }
        public bool NoRoomExtrasDateChanged { get; set; }
        public bool AllowOverbook { get; set; }
        public bool CoordinateMonthlyPayments { get; set; }

        public short ItemId { get; set; }
        /// <summary>
        /// PrevLineType is nullable while LineType is not, so an order can have no previous line
        /// type, but LineType is 0 when it is left unset.
        /// </summary>
        public byte? PrevLineType { get; set; }
        public byte LineType { get; set; }
        public string Created { get; set; }
        public string Updated { get; set; }
        public int OrderId { get; set; }
        /// <summary>
        /// Checkin, Checkout and the other dates are plain strings, so any code that reads them
        /// must parse and validate them itself.
        /// </summary>
        public string Checkin { get; set; }
        public string Checkout { get; set; }
        /// <summary>
        /// Amounts use decimal, so sums such as 0.1 + 0.2 come out as exactly 0.3. A null amount is
        /// different from 0.
        /// </summary>
        public decimal? Price { get; set; }
        public decimal? Vat { get; set; }
        public decimal? Commission { get; set; }
        public decimal? Discount { get; set; }
        public string Remark { get; set; }
        public string ChnlResId { get; set; }
        public short? PriceLevel { get; set; }
        public short? AgentId { get; set; }
        public short? ClerkId { get; set; }
        public decimal? AgentComm { get; set; }
        public int? PayerClientId { get; set; }
        public int? ClientId { get; set; }
        public short ReservationMode { get; set; }
        public short? Currency { get; set; }
        public decimal? ExchangeRate { get; set; }
        public bool? PriceWithNoVat { get; set; }
        public string PrivateRemark { get; set; }
        public string OwnerRemark { get; set; }
        public string KitchenRemark { get; set; }
        public short? AdvertiserId { get; set; }
        public string CheckInTime { get; set; }
        public string AgentOrderId { get; set; }
        public int? AgentContact { get; set; }
        public byte? OTH_HU { get; set; }
        public byte? TariffType { get; set; }
        public short? ActiveDays { get; set; }
        public int? ContactId { get; set; }
        public decimal? Tax_0 { get; set; }
        public decimal? Tax_1 { get; set; }
        public decimal? Tax_2 { get; set; }
        public short? MarketingLineId { get; set; }
        public byte? SalesSegment { get; set; }
        public byte? Board { get; set; }
        public decimal? PropertyOwnerFixed { get; set; }
        public decimal? AgentFixed { get; set; }
        public short? CallCntrItemId { get; set; }
        public int? CallCntrClientId { get; set; }
        public short? CallCntrClerkId { get; set; }
        public decimal? CPI { get; set; }
        public bool? NeedSendConfirmLink { get; set; }
        public bool? ClientConfirmed { get; set; }
        public bool? MadeByCashRegister { get; set; }
        public bool? PayOnOtherSystem { get; set; }
        public bool? NotRefundable { get; set; }
        public string GroupName { get; set; }
        public int? CompanyId { get; set; }
        public string CCardAsString { get; set; }
        public string ChnlRemark { get; set; }
        public string ChnlInfoExt { get; set; }
        public int? SaleId { get; set; }
        public int UserId { get; set; }
        public byte Status { get; set; }
        public bool Monthly { get; set; }
        public short ChnlMgrId { get; set; }
        public bool IsChnlMgr { get; set; }
        public short ChnlAgentId { get; set; }
        public bool? IsPaid { get; set; }
        /// <summary>
        /// Rooms, Extras, Seats and CustomFields are null until they are assigned, so code must
        /// check them before looping over them.
        /// </summary>
        public List<OrderRoom> Rooms { get; set; }
        public List<Extra> Extras { get; set; }
        public CallBox CallBox { get; set; }
        public int? UpdateBy { get; set; }
        public int? OtherClientId { get; set; }
        public List<short> CustomFields { get; set; }
        public List<OrderSeat> Seats { get; set; }
        public bool SaveHistory { get; set; }
    }

}
