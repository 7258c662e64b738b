/*
 * Seating request for a list of short extra ids between check-in and check-out strings, with an
 * order id and line id to ignore and a same-seats-for-all-rooms flag.
 */
using System.Collections.Generic;

namespace RalteRia.Data.Request
{
    public class ExtraSeatingsRequest : BaseRequest
    {
        public List<short> Extras { get; set; }

        public string Checkin { get; set; }
        public string Checkout { get; set; }

        public int IgnoreOrderId { get; set; }
        public int IgnoreLineId { get; set; }

        public bool SameSeatsForAllRooms { get; set; }
    }
}
