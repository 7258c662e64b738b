/*
 * Posts the raw Body to Target under the online-reservation base address and returns true only on
 * HTTP 200. The reply text is kept in Result only on failure, so the error can be read after a
 * false return.
 */
using Newtonsoft.Json;
using System.Net;
using System.Net.Http;

namespace TorteLin.External.Services.MidaLia
{
    public class MidaLiaOnlineRes
    {
        /// <summary>
        /// The field is static, so the MidaLia.OnlineResUrl setting, or its default, is read once
        /// per process.
        /// </summary>
        private static readonly string Url = System.Configuration.ConfigurationManager.AppSettings["MidaLia.OnlineResUrl"] ?? "https://onlineres.example";
        public string Target { get; set; }
        public string Body { get; set; }
        public string Result { get; set; }

        public bool Post()
        {
            var url = string.Format("{0}/{1}", Url, Target);
            using (var request = new HttpRequestMessage(HttpMethod.Post, url))
            {
                using (var Http = new HttpClient())
                {
                    // StringContent with no media type is sent as text/plain in UTF-8.
                    var resp = Http.PostAsync(url, new StringContent(Body)).Result;
                    var Success = resp.StatusCode == HttpStatusCode.OK;
                    if (!Success)
                    {
                        Result = resp.Content.ReadAsStringAsync().Result;
                    }
                    return Success;
                }
            }
        }
    }
}
