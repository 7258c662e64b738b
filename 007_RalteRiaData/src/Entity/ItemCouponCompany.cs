/*
 * Groups the coupon definitions that belong to one company, along with the company's id and name.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace RalteRia.Data.Entity
{
    public class ItemCouponCompany
    {
        public int CompanyId { get; set; }
        public string Name { get; set; }
        public List<ItemCoupon> Coupons { get; set; }
    }
}
