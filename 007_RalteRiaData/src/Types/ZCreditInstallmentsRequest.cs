using Newtonsoft.Json;

namespace RalteRia.Data.Types
{
    /// <summary>
    /// Range of installments offered on the payment page. Each field is omitted from the JSON when
    /// null.
    /// </summary>
    public class ZCreditInstallmentsRequest
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Type { get; set; }  //   Type – “payments” or “charge” – represents the type of the buyer, if he is a payment buyer or credit buyer
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string MinQuantity { get; set; } // – minimum installments
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string MaxQuantity { get; set; } // – maximum installments
    }
}
