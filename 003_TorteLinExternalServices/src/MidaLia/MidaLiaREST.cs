/*
 * Posts JSON to the address in Uri, and each call creates and disposes its own HttpClient. Only
 * the first Post returns the reply text and updates Ok. The other calls either wait with a time
 * limit, run without being awaited, or return the raw response task. ToJson and FromJson wrap
 * Newtonsoft.
 */
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace TorteLin.External.Services.MidaLia
{
    public class MidaLiaREST
    {
        private bool _Ok;

        public string Uri { get; set; }

        public string Post(string JsonContent)
        {
            using (var Http = new System.Net.Http.HttpClient())
            {
                var resp = Http.PostAsync(Uri, new StringContent(JsonContent, Encoding.UTF8, "application/json")).Result;
                _Ok = resp.StatusCode == HttpStatusCode.OK;
                // The reply text is returned whatever the status, so Ok is what tells a success
                // from an error body.
                return resp.Content.ReadAsStringAsync().Result;
            }
        }

        public void Post(string JsonContent, TimeSpan Timeout)
        {
            using (var Http = new System.Net.Http.HttpClient())
            {
                Http.Timeout = Timeout;
                // Blocks until the reply is read; a timeout surfaces as an exception, and Ok is
                // not touched.
                _ = Http.PostAsync(Uri, new StringContent(JsonContent, Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result;
            }
        }

        /// <summary>
        /// This is async void, so callers cannot await it, and every exception, a timeout included,
        /// is swallowed.
        /// </summary>
        public async void PostAsync(string JsonContent, TimeSpan Timeout)
        {
            try
            {
                using (var Http = new System.Net.Http.HttpClient())
                {
                    Http.Timeout = Timeout;
                    await Http.PostAsync(Uri, new StringContent(JsonContent, Encoding.UTF8, "application/json"));
                }
            }
            catch { }
        }

        public async void PostAsync(string JsonContent, System.Threading.CancellationToken CancelToken, TimeSpan Timeout)
        {
            try
            {
                using (var Http = new System.Net.Http.HttpClient())
                {
                    Http.Timeout = Timeout;
                    await Http.PostAsync(Uri, new StringContent(JsonContent, Encoding.UTF8, "application/json"), CancelToken);
                }
            }
            catch { }
        }

        /// <summary>
        /// The response goes back undisposed for the caller to read, and the client is disposed
        /// after the await.
        /// </summary>
        public async Task<HttpResponseMessage> PostAsync(string JsonContent)
        {
            using (var Http = new System.Net.Http.HttpClient())
            {
                return await Http.PostAsync(Uri, new StringContent(JsonContent, Encoding.UTF8, "application/json"));
            }
        }

        public bool Ok => _Ok;

        public static string ToJson(object Param)
        {
            return JsonConvert.SerializeObject(Param);
        }

        public static object FromJson(string Json)
        {
            // With no target type, Newtonsoft returns a JToken such as JObject, or a primitive for
            // plain values.
            return JsonConvert.DeserializeObject(Json);
        }
    }
}
