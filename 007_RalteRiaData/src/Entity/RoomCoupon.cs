/*
 * Holds a coupon applied to a room line: the coupon id, value, coupon item id and coupon number
 * text.
 */
using System.Xml.Serialization;
using System.Xml.Schema;

namespace RalteRia.Data.Entity
{
    public class RoomCoupon
    {
        public short CouponId { get; set; }
        public decimal Value { get; set; }
        public short CouponItemId { get; set; }
        public string CouponNo { get; set; }
    }
}
