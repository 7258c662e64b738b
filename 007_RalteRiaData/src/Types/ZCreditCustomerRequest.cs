/*
 * Customer block for a Z-Credit session request. It has top-level email, name and phone, plus a
 * nested attributes object that also holds the holder id.
 */
using Newtonsoft.Json;

namespace RalteRia.Data.Types
{
    public class ZCreditCustomerRequest
    {
        /// <summary>
        /// Every property here ignores nulls, so fields left unset are left out of the JSON rather
        /// than sent as null.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Email { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string PhoneNumber { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public ZCreditCustomerAttributesRequest CustomerAttributes { get; set; }
    }

    /// <summary>
    /// Serialized under CustomerAttributes. It repeats name, phone and email next to HolderId.
    /// </summary>
    public class ZCreditCustomerAttributesRequest
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string HolderId { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string PhoneNumber { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Email { get; set; }
    }
}
