namespace GalvaRix.Order
{
    /// <summary>
    /// Values of UpsertOrderRequest.Order.ReservationMode (a short). Reservation, 0, books given
    /// rooms; the other modes book by room type. Constants, not an enum, because the checks compare
    /// them with the short field both with and without a cast.
    /// </summary>
    public static class eReservationMode_t
    {
        public const short Reservation = 0;
        public const short QuickReservation = 1;
        public const short Guided = 2;
        public const short Roming = 3;
        public const short NonSpecificRoom = 4;
    }
}
