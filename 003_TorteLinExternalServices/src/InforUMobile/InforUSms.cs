/*
 * Sends an SMS through the same HTTP API as InforUMail, using InforUMobile's token and base URL.
 * Send wraps Sms in a top-level "Data" object and posts it as JSON to the SMS endpoint. It stores
 * the parsed reply in Result and returns whether the status was 200. SmsData, Recipient and
 * Settings shape the request; Data and InforUMobileSmsResult shape the reply.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;

namespace TorteLin.External.Services.InforUMobile
{
    public class InforUSms : InforUMobile
    {
        /// <summary>
        /// The attribute matters only when the whole InforUSms object is serialized. Send
        /// serializes Sms on its own and adds the "Data" wrapper itself.
        /// </summary>
        [JsonProperty(PropertyName = "Data")]
        public SmsData Sms { get; set; }

        public InforUMobileSmsResult Result { get; set; }

        public bool Send()
        {
            using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, _Url + "/SMS/SendSms"))
            {
                var json = string.Format("{{\"Data\": {0}}}", JsonConvert.SerializeObject(Sms));
                request.Content = new StringContent(json, Encoding.UTF8, "application/json");
                request.Headers.Add("Authorization", _Token);

                using (HttpClient httpClient = new HttpClient())
                {
                    System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;
                    var response = httpClient.SendAsync(request).Result;
                    var responseAsString = response.Content.ReadAsStringAsync().Result; //blocking

                    // Result is filled whatever the status code is, so on a false return it still
                    // carries StatusDescription and DetailedDescription.
                    Result = JsonConvert.DeserializeObject<InforUMobileSmsResult>(responseAsString);

                    return response.StatusCode == System.Net.HttpStatusCode.OK;
                }
            }
        }


    }
    public class SmsData
    {
        public string Message { get; set; }
        public List<Recipient> Recipients { get; set; }
        public Settings Settings { get; set; }
    }

    public class Recipient
    {
        public string Phone { get; set; }
    }

    public class Settings
    {
        public string Sender { get; set; }
    }

    /// <summary>
    /// Reply detail. Recipients and Errors arrive as strings, not as lists.
    /// </summary>
    public class Data
    {
        public string Recipients { get; set; }
        public string Errors { get; set; }
    }

    public class InforUMobileSmsResult
    {
        public string StatusId { get; set; }
        public string StatusDescription { get; set; }
        public string DetailedDescription { get; set; }
        public string FunctionName { get; set; }
        public string RequestId { get; set; }
        public Data Data { get; set; }
    }
}
