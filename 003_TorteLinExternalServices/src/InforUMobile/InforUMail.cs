/*
 * Sends an e-mail campaign through an HTTP API. InforUMobile supplies a shared static
 * authorization value and a base URL, taken from the "InforU.Url" app setting or a built-in
 * default. Send wraps Data in a top-level "Data" object, posts it with the Authorization header
 * and deserializes the reply into Result. It returns true only for HTTP 200. The remaining types
 * mirror the request and reply JSON.
 */
using System.Collections.Generic;
using System.Net.Http;
using Newtonsoft.Json;

namespace TorteLin.External.Services.InforUMobile
{
    public class InforUMail : InforUMobile
    {
        public InforUData Data { get; set; }
        /// <summary>
        /// Null until Send has parsed a reply.
        /// </summary>
        InforUResult _Result;

        public bool Send()
        {
            using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, _Url + "/Umail/Message/Send"))
            {
                // The wrapper is added by hand. For example, serialized Data {"Subject":"Hi"} is
                // sent as {"Data": {"Subject":"Hi"}}.
                var json = string.Format("{{\"Data\": {0}}}", JsonConvert.SerializeObject(Data));
                // No media type is passed, so StringContent's default text/plain with UTF-8 is
                // used.
                request.Content = new StringContent(json);
                request.Headers.Add("Authorization", _Token);

                using (HttpClient httpClient = new HttpClient())
                {
                    System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;

                    var response = httpClient.SendAsync(request).Result;
                    var responseAsString = response.Content.ReadAsStringAsync().Result; //blocking

                    // Result is set before the status check, so it holds the service's error
                    // details even when Send returns false. A body that is not JSON throws here.
                    _Result = JsonConvert.DeserializeObject<InforUResult>(responseAsString);

                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        public InforUResult Result
        {
            get
            {
                return _Result;
            }
        }



    }

    public class InforUData
    {
        public string CampaignName { get; set; }
        public string FromAddress { get; set; }
        public string ReplyAddress { get; set; }
        public string FromName { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public List<Contact> IncludeContacts { get; set; }
    }

    public class Contact
    {
        public string Email { get; set; }
    }

    public class InforUResult
    {
        public string StatusId { get; set; }
        public string StatusDescription { get; set; }
        public string DetailedDescription { get; set; }
        public string FunctionName { get; set; }
        public string RequestId { get; set; }
        public ResultData Data { get; set; }
    }

    public class ResultData
    {
        public string Recipients { get; set; }
        public string CampaignId { get; set; }
        public string token { get; set; }
    }

    /// <summary>
    /// Shared by InforUMail and InforUSms. Both fields are static, so every instance uses the same
    /// credentials and base URL.
    /// </summary>
    public class InforUMobile
    {
        protected static string _Token = "Basic <inforu-credentials>";
        protected static string _Url = System.Configuration.ConfigurationManager.AppSettings["InforU.Url"] ?? "https://capi.inforu.co.il/api/v2";
    }
}
