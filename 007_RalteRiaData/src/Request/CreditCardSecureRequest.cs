
/*
 * Extends the card-check request with a byte currency, a CVV string and a decimal amount.
 */
namespace RalteRia.Data.Request
{
    public class CreditCardSecureRequest : CreditCardCheckRequest
    {
        public byte Currency { get; set; }
        public string CVV { get; set; }
        public decimal Amount { get; set; }
    }
}
