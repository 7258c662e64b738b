/*
 * Sends a TableStatus to the remote InsUpdtblStatus method as URL-encoded JSON in the
 * TableStatusAsJson form field, through the inherited Post, and returns the integer reply.
 */
using RalteRia.Data.Entity;
using EldeTro;
using Newtonsoft.Json;
using System.Net.Http;
using System.Text;
using System.Threading;

namespace TorteLin.External.Services.MidaLia
{
    public class MidaLiaTblStatus : MidaLia
    {
        public int Upsert(TableStatus Status, CancellationToken CancellationToken)
        {
            string TableStatusAsJson = JsonConvert.SerializeObject(Status);
            var resp = Post("InsUpdtblStatus",
                new StringContent(string.Format("TableStatusAsJson={0}", System.Net.WebUtility.UrlEncode(TableStatusAsJson)), Encoding.UTF8, "application/x-www-form-urlencoded"), CancellationToken);
            if (Ok)
            {
                var r = resp.Content.ReadAsStringAsync().Result;
                var obj = new EzSerializer<IntResponse>().Deserialize(r) as IntResponse;
                return obj.Value;
            }

            // Failure gives 0, so a successful reply of 0 looks the same as a failed call.
            return 0;
        }
    }
}
