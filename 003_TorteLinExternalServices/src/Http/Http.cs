/*
 * Runs one blocking GET against Uri and stores the status check and the body text on the instance.
 */
using System.Net.Http;
using System.Threading;

namespace TorteLin.External.Services.Http
{
    public class Http
    {
        public string Uri { get; set; }
        public string Result { get; set; }
        public bool OK { get; set; }
        public CancellationToken CancellationToken { get; set; }

        public void Get()
        {
            using (HttpClient httpClient = new HttpClient())
            {
                var response = httpClient.GetAsync(Uri, CancellationToken).Result;

                // OK is true only for 200. Result is filled for any status, so callers must check
                // OK before using Result.
                OK = response.StatusCode == System.Net.HttpStatusCode.OK;
                Result = response.Content.ReadAsStringAsync().Result; // This will block is any network issue
            }
        }
    }
}
