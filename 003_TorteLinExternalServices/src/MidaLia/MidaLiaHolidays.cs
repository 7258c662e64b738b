/*
 * Sends a Holiday to the remote InsUpdHoliday method as URL-encoded JSON in the HolidayJson form
 * field, through the inherited Post, and returns the integer reply, or 0 when Ok is false.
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
    public class MidaLiaHolidays : MidaLia
    {
        public int Upsert(Holiday Holiday, CancellationToken CancellationToken)
        {
            string HolidayJson = JsonConvert.SerializeObject(Holiday);
            var resp = Post("InsUpdHoliday",
                new StringContent(string.Format("HolidayJson={0}", WebUtility.UrlEncode(HolidayJson)), Encoding.UTF8, "application/x-www-form-urlencoded"), CancellationToken);
            if (Ok)
            {
                var r = resp.Content.ReadAsStringAsync().Result;
                // The reply text is read into IntResponse, whose XmlText attribute puts the
                // element's text in Value.
                var obj = new EzSerializer<IntResponse>().Deserialize(r) as IntResponse;
                return obj.Value;
            }

            return 0;
        }
    }
}
