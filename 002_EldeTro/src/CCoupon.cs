/*
 * Plain data holder for one coupon applied to a reservation line, with its value and coupon
 * number.
 */
namespace EldeTro
{
    public class CCoupon
    {
        public int iReservationLineId;
        public short iLineId;
        public short iCouponItemId;
        public short iCouponId;
        public decimal cValue;
        public string sCouponNo = "";
    }
}
