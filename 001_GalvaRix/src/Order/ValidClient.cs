/*
 * Rejects an order whose ClientId is explicitly 0 (Error 13) or that has no Price (Error 21), both
 * with the same fixed message; a null ClientId passes.
 */
using RalteRia.Data.Response;

namespace GalvaRix.Order
{
    public class ValidClient
    {
        public RalteRia.Data.Request.UpsertOrderRequest Request { get; set; }

        public UpsertOrderResponse Check()
        {
            if (Request.Order.ClientId != null)
            {
                if (Request.Order.ClientId == 0)
                {
                    return new UpsertOrderResponse { Ok = false, Message = "* שדה חובה", Error = 13 };
                }
            }
            if (!Request.Order.Price.HasValue)
            {
                return new UpsertOrderResponse { Ok = false, Message = "* שדה חובה", Error = 21 };
            }
            return new UpsertOrderResponse { Ok = true };
        }
    }
}
