/*
 * Base class for the Icmega calls. Subclasses set Request.om to choose the operation and then call
 * Send. Send posts Request as JSON to the service URL and deserializes the reply into
 * IcmegaResponse. The URL comes from the "Icmega.Url" app setting when present and from a built-in
 * default otherwise.
 */
using System;
using System.Threading.Tasks;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;

namespace TorteLin.External.Services.Icmega
{
    public class Icmega
    {
        protected static string _ServiceUrl = System.Configuration.ConfigurationManager.AppSettings["Icmega.Url"] ?? "https://center.icmega.co.il/api/v2/kod";
        string _ResponseAsString;

        public IcmegaRequest Request { get; set; }
        /// <summary>
        /// Default value is 1m 40s
        /// </summary>
        public TimeSpan Timeout { get; set; }

        public Icmega()
        {
            // 1 minute plus 40 seconds is 100 seconds. The value is applied to HttpClient.Timeout
            // in Send.
            Timeout = new TimeSpan(0, 1, 40);//1m 40s
        }

        protected IcmegaResponse Send()
        {
            using (HttpClient httpClient = new HttpClient())
            {
                httpClient.Timeout = Timeout;
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;
                var response = httpClient.PostAsJsonAsync(_ServiceUrl, Request).Result;

                // The raw text is stored before deserializing, so ResponseAsString holds the reply
                // even when the JSON cannot be parsed. The HTTP status is not checked.
                _ResponseAsString = response.Content.ReadAsStringAsync().Result; // Task<string>

                return JsonConvert.DeserializeObject<IcmegaResponse>(_ResponseAsString);
            }
        }
        /// <summary>
        /// Response as a string
        /// </summary>
        public string ResponseAsString
        {
            get
            {
                return _ResponseAsString;
            }
        }
    }
}
