/*
 * Response that returns the cart after an add-to-cart call, alongside Ok and Message.
 */
using RalteRia.Data.Types;

namespace RalteRia.Data.Response
{
    public class AddToCart_Response : BaseResponse
    {
        public bxCart Cart { get; set; }
    }
}
