using System.Collections.Generic;

namespace RalteRia.Data.Entity
{
    /// <summary>
    /// One booked extra of an order or of a room line; Extras holds the lines of a package extra.
    /// Date is "dd/MM/yyyy".
    /// </summary>
    public class Extra
    {
        public int LineId { get; set; }
        public short ExtraId { get; set; }
        public string Date { get; set; }
        public short Qty { get; set; }
        public byte Adults { get; set; }
        public byte Children { get; set; }
        public decimal UnitPrice { get; set; }
        public decimal Price { get; set; }
        public decimal Discount { get; set; }
        public short Currency { get; set; }
        public bool HasCoupon { get; set; }
        public short CouponId { get; set; }
        public string CouponNo { get; set; }
        public bool IsPackageHeader { get; set; }
        public bool PackageWithRoom { get; set; }
        public List<Extra> Extras { get; set; }
        public List<MealTiming> Meals { get; set; }
        public List<InsUpdTiming> Timings { get; set; }
    }
}
