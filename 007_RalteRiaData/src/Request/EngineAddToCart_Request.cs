/*
 * Two booking engine requests that add to a cart. AddToCart_Room_Request adds a room stay:
 * sub-item, board base, start date, nights, guest counts, prices, sale id and a non-refundable
 * flag. AddToCart_Extra_Request adds an extra: price category, overall and child quantities, a
 * date and activity timing. Both carry the current bxCart and a hotel id beside the inherited
 * ItemId.
 */
using RalteRia.Data.Types;

namespace RalteRia.Data.Request
{
    public class AddToCart_Room_Request: BaseRequest
    {
        public int iHotelId
        {
            get; set;
        }


        public Types.bxCart Cart
        {
            get; set;
        }


        public int iSubItemId
        {
            get; set;
        }

        public int iBoardBase
        {
            get; set;
        }

        public string dtStart
        {
            get; set;
        }

        public int iNights
        {
            get; set;
        }

        /// <summary>
        /// Guest counts here are int, while CPax in this namespace holds the same three counts as
        /// short.
        /// </summary>
        public int iAdults
        {
            get; set;
        }

        public int iChilds
        {
            get; set;
        }


        public int iInfants
        {
            get; set;
        }

        public decimal cPrice
        {
            get; set;
        }

        public decimal cFullPrice
        {
            get; set;
        }

        public int iSaleId
        {
            get; set;
        }
        public bool bNonRef
        {
            get; set;
        }
    }

    public class AddToCart_Extra_Request: BaseRequest
    {
        public int iHotelId
        {
            get; set;
        }

        public Types.bxCart Cart
        {
            get; set;
        }


        public int iExtraId
        {
            get; set;
        }

        public short iPriceCategory
        {
            get; set;
        }

        public int iQty
        {
            get; set;
        }

        public int iQty_Childs
        {
            get; set;
        }

        public string dtDate
        {
            get; set;
        }

        public Types.bxCart_Extra_Activities ActivityTiming
        {
            get; set;
        }
    }
}
