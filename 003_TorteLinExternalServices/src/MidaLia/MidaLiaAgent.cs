/*
 * Sends an Agent to the remote InsUpdAgent method as URL-encoded JSON in the AgentAsJson form
 * field, through the inherited Post, and returns the integer the service replies with.
 */
using RalteRia.Data.Entity;
using EldeTro;
using Newtonsoft.Json;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;

namespace TorteLin.External.Services.MidaLia
{
    public class MidaLiaAgent : MidaLia
    {
        public int Upsert(Agent Agent, CancellationToken CancellationToken)
        {
            string AgentAsJson = JsonConvert.SerializeObject(Agent);
            var resp = Post("InsUpdAgent",
                new StringContent(string.Format("AgentAsJson={0}", WebUtility.UrlEncode(AgentAsJson)), Encoding.UTF8, "application/x-www-form-urlencoded"), CancellationToken);
            if (Ok)
            {
                var r = resp.Content.ReadAsStringAsync().Result;
                var obj = new EzSerializer<IntResponse>().Deserialize(r) as IntResponse;
                return obj.Value;
            }

            // Failure returns 0, so a reply of 0 looks the same as a failed call.
            return 0;
        }
    }
}
