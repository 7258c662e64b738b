/*
 * Sends timing records to the reservation service through the inherited Post. Delete posts an
 * InsUpdTiming as JSON under TimingAsJson to the InsUpdActivity method and returns the integer
 * reply, or 0 on failure. Upsert posts an UpsertTiming to UpsertTimings and returns the
 * wsInsUpd_Response built from the reply.
 */
using RalteRia.Data.Entity;
using EldeTro;
using Newtonsoft.Json;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using RalteRia.Data.Response;

namespace TorteLin.External.Services.MidaLia
{
    public class MidaLiaTiming : MidaLia
    {
        public int Delete(InsUpdTiming Timing, CancellationToken CancellationToken)
        {
            string TimingAsJson = JsonConvert.SerializeObject(Timing);
            var resp = Post("InsUpdActivity",
                new StringContent(string.Format("TimingAsJson={0}", WebUtility.UrlEncode(TimingAsJson)), Encoding.UTF8, "application/x-www-form-urlencoded"), CancellationToken);
            if (Ok)
            {
                var r = resp.Content.ReadAsStringAsync().Result;
                var obj = new EzSerializer<IntResponse>().Deserialize(r) as IntResponse;
                return obj.Value;
            }

            // A reply of 0 and a failed call both come back as 0.
            return 0;
        }

        public wsInsUpd_Response Upsert(UpsertTiming Timing, CancellationToken CancellationToken)
        {
            string TimingAsJson = JsonConvert.SerializeObject(Timing);
            // The field is named UpsertTimingsAsJson, not the TimingAsJson name that Delete uses.
            var resp = Post("UpsertTimings",
                new StringContent(string.Format("UpsertTimingsAsJson={0}", WebUtility.UrlEncode(TimingAsJson)), Encoding.UTF8, "application/x-www-form-urlencoded"), CancellationToken);
            if (Ok)
            {
                var r = resp.Content.ReadAsStringAsync().Result;
                var obj = new EzSerializer<StringResponse>().Deserialize(r) as StringResponse;
                // Value is JSON text, so a second parse builds the wsInsUpd_Response carrying the
                // service's eResult and sErrMessage.
                return JsonConvert.DeserializeObject<wsInsUpd_Response>(obj.Value);
            }

            // When Ok is false an UnknownError result is built here, so callers always receive
            // an object.
            return new wsInsUpd_Response() {eResult = eUpdResError_t.UnknownError, sErrMessage = "Operation failed"};
        }
    }
}
