/*
 * Meal-seat request for a hotel, a date string, a short meal type and a quantity.
 */
namespace RalteRia.Data.Request
{
    public class MealSeats_Request: BaseRequest
    {
        public int iHotelId { get; set; }

        public string dtDate { get; set; }
        public short iMealType { get; set; }
        public int iQty { get; set; }
    }
}
