/*
 * Checks data contracts without a database: a cart written to its text form and read back, how a
 * coupon is placed on a cart's rooms, how a coupon's week flags combine, and which fields a cache
 * update puts in its JSON. Cart() and Coupon() build fresh objects on each call, so a test can
 * change its copy without affecting another.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using RalteRia.Data.Cache;
using RalteRia.Data.Types;
using Xunit;

namespace Enterprise.Tests
{
    public class P007_Contracts
    {
        static CCart Cart()
        {
            // The first room has a board basis and one room extra (2 × 40 = 80). The second room
            // has only a price of 300.
            var room = new CCart_Room { iSubItemId = 7, iAdults = 2, cPrice = 500M, eBoardBase = eBoardBase_t.HB };
            room.aRoomExtras = new bxCart_Extra[] { new CCart_Extra { iExtraId = 3, iQty = 2, cUnitPrice = 40M, cPrice = 80M, sName = "Spa^1", dtStart = new DateTime(2030, 5, 1, 10, 30, 0) } };
            // A cart-level extra of 60 sits beside the rooms' own extras, so the round trip covers
            // both levels.
            return new CCart
            {
                iItemId = 12,
                dtStart = new DateTime(2030, 5, 1),
                iNights = 3,
                eCurrency = eCurrency_t.USD,
                aRooms = new bxCart_Room[] { room, new CCart_Room { iSubItemId = 8, cPrice = 300M } },
                aExtras = new bxCart_Extra[] { new CCart_Extra { iExtraId = 9, iQty = 1, cUnitPrice = 60M, cPrice = 60M, dtStart = new DateTime(2030, 5, 2) } }
            };
        }

        [Fact]
        public void Cart_text_form_reads_back_the_same_cart()
        {
            var src = Cart();
            // A coupon on the first room, plus text values containing '^', must survive the text
            // form unchanged.
            src.aRooms[0].CouponInfo.bCoupon = true;
            src.aRooms[0].CouponInfo.sCouponNo = "AB^12";
            var back = new CCart();
            back.FromString(src.ToString());

            // Writing the read-back cart again gives the same text, so the text form reads back to
            // an identical cart.
            Assert.Equal(src.ToString(), back.ToString());
            Assert.Equal(2, back.aRooms.Length);
            Assert.Equal(eBoardBase_t.HB, ((CCart_Room)back.aRooms[0]).eBoardBase);
            Assert.Equal("Spa^1", back.aRooms[0].aRoomExtras[0].sName);
            Assert.Equal("AB^12", back.aRooms[0].CouponInfo.sCouponNo);
            Assert.Equal(60M, back.aExtras[0].cPrice);
            // The cart-level bCoupon comes back true from the first room's coupon.
            Assert.True(back.bCoupon);
        }

        static CCouponType Coupon(eCouponType_t type, decimal value)
        {
            // Valid from yesterday to tomorrow, so today is always inside the range.
            var c = new CCouponType { iItemId = 12, iCouponId = 5, bActive = true, cCouponValue = value, eCouponType = type, dtStart = DateTime.Today.AddDays(-1), dtEnd = DateTime.Today.AddDays(1) };
            c.bLina = true;
            c.bAllWeek = true;
            return c;
        }

        [Fact]
        public void Cart_coupon_goes_to_the_first_room_it_fits()
        {
            var cart = Cart();
            Assert.True(cart.ApplyCoupon(Coupon(eCouponType_t.OffsettingPercentage, 10M), 0, null, new Dictionary<int, Tuple<DateTime, DateTime>>()));
            Assert.True(cart.aRooms[0].CouponInfo.bCoupon);
            Assert.False(cart.aRooms[1].CouponInfo.bCoupon);
            // The reported discount is 10, the coupon's value as given, not 10% of the 500 room.
            Assert.Equal(10M, cart.CouponDiscountValue);

            // A fixed coupon must be below the room price; 500 against a 500 room fits no room.
            var other = Cart();
            // Only the 500 room is left, so the refusal comes from that room alone.
            other.aRooms = new bxCart_Room[] { other.aRooms[0] };
            Assert.False(other.ApplyCoupon(Coupon(eCouponType_t.Offsetting, 500M), 0, null, new Dictionary<int, Tuple<DateTime, DateTime>>()));
            Assert.False(other.aRooms[0].CouponInfo.bCoupon);
        }

        [Fact]
        public void Coupon_weekend_set_on_an_all_week_coupon_makes_it_weekend_only()
        {
            var c = new CCouponType();
            c.bAllWeek = true;
            c.bWeekend = true;
            Assert.True(c.bWeekend);
            // iFlag holds only the Weekend bit, so setting bWeekend cleared the all-week one.
            Assert.Equal((int)eCouponType_Flag_t.Weekend, c.iFlag);
        }

        [Fact]
        public void Cache_update_sends_dates_as_text_only()
        {
            var upd = new EzCacheUpd { ItemId = 3, Table = "Dvp", Dvp = new List<DailyVacancyPrice> { new DailyVacancyPrice { SubItemId = 4, Date = new DateTime(2030, 1, 2), DateAsString = "2030-01-02", Vacancy = 5 } } };
            string json = JsonConvert.SerializeObject(upd);
            // The quoted name "Date" matches only a property named exactly Date, not DateAsString,
            // so this shows the DateTime field is left out.
            Assert.DoesNotContain("\"Date\"", json);

            var back = JsonConvert.DeserializeObject<EzCacheUpd>(json);
            Assert.Equal("2030-01-02", back.Dvp[0].DateAsString);
            // Vacancy is a byte and comes back as 5.
            Assert.Equal((byte)5, back.Dvp[0].Vacancy);
        }
    }
}
