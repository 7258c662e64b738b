/*
 * Posts a cache update as JSON to the cache service's /Update endpoint and returns the boolean it
 * replies with, blocking the calling thread until the reply arrives.
 */
using RalteRia.Data.Cache;
using System.Net.Http.Formatting;
using System.Net.Http;

namespace TorteLin.External.Services.Cache
{
    public class EzCacheService
    {

        public bool UpdateCache(EzCacheUpd Upd)
        {
            using (var Http = new HttpClient())
            {
                // Without the "EzCache.Url" setting this uses a local address; "/Update" is
                // appended, so a configured URL should have no trailing slash.
                var TheResult = Http.PostAsJsonAsync((System.Configuration.ConfigurationManager.AppSettings["EzCache.Url"] ?? "http://localhost:8005") + "/Update", Upd);
                var Result = TheResult.Result;
                var Response = Result.Content.ReadAsStringAsync().Result;

                return Newtonsoft.Json.JsonConvert.DeserializeObject<bool>(Response);
            }

        }
    }
}
