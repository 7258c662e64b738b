

/*
 * Card-check request holding card input, expiry and timeout as strings plus a short language;
 * CreditCardSecureRequest extends it.
 */
namespace RalteRia.Data.Request
{
    public class CreditCardCheckRequest : BaseRequest
    {
        public short Lang { get; set; }
        public string PciToken { get; set; }
        public string CardNumber { get; set; }
        public string SwipeData { get; set; }
        public string ExpiryMMYY { get; set; }
        public string HolderId { get; set; }
        public string TimeoutMMSS { get; set; }
    }
}
