/*
 * Holds one coupon definition: its id, description, active flag, a byte type and a decimal value.
 */
using System;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace RalteRia.Data.Entity
{
    public class ItemCoupon
    {
        public short CouponId { get; set; }
        public string Desc { get; set; }
        public bool Active { get; set; }
        public byte Type { get; set; }
        public decimal Value { get; set; }
    }
}
