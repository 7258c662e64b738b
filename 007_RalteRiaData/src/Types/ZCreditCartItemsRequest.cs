using Newtonsoft.Json;

namespace RalteRia.Data.Types
{
    /// <summary>
    /// One cart line. Description and Image are omitted from the JSON when null; the other fields
    /// are always sent.
    /// </summary>
    public class ZCreditCartItemsRequest
    {
        public string Amount { get; set; }  // number - Price
        public string Currency { get; set; }  // string (“ILS”,”EUR”,”USD”,”GBP”,”AUD”,”CAD”,”JPY”,”CHF”) Currency of the item
        public string Name { get; set; }  // string - Name of the item
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Description { get; set; }  // string - description of the item
        public string Quantity { get; set; }  // number – quantity of the item
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Image { get; set; }  // string(uri) - URL of an image that represent item
    }
}
