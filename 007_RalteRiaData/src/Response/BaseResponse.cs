using Newtonsoft.Json;

namespace RalteRia.Data.Response
{
    /// <summary>
    /// Base of all replies. Message is omitted from the JSON when null.
    /// </summary>
    public abstract class BaseResponse
    {
        /// <summary>
        /// true = success
        /// false = failure with reason in 'Message'
        /// </summary>
        public bool Ok { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Message { get; set; }
    }
}
