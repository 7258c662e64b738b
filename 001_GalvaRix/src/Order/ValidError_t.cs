namespace GalvaRix.Order
{
    /// <summary>
    /// Error codes of the pre-save checks in MoreValidation. They are plain int constants because
    /// the checks put them straight into UpsertOrderResponse.Error and pass them to
    /// UpsertOrderRequest.Approved, beside codes made from a message hash. They start at 101 so they
    /// never meet an UpsertOrderErrorTypes value.
    /// </summary>
    public static class ValidError_t
    {
        public const int Roming = 101;
        public const int ChangedRooms = 102;
        public const int StayPeriod = 103;
        public const int ZeroStayPeriod = 104;
        public const int WrongPackageStayPeriod = 105;
        public const int CouponIsMandatory = 106;
        public const int MaxDiscount = 107;
        public const int BEZbrain_Order_HasMealDateOutofRange = 108;
        public const int BEZbrain_Order_HasTimingDateOutofRange = 109;
        public const int BEZbrain_Order_Extra_HasMealDateOutofRange = 110;
        public const int BEZbrain_Order_Extra_HasTimingDateOutofRange = 111;
        public const int MealQtyDisabled = 112;
        public const int MealHasNotSeat = 113;
        public const int MealSeatsAllocated = 114;
    }
}
