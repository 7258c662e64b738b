/*
 * Inserts or updates an advertiser through the MidaLia base. The Advertiser is serialized to JSON
 * and URL-escaped into the AdvertiserJson form field, and the reply's Value is returned.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using RalteRia.Data.Entity;
using Newtonsoft.Json;

namespace TorteLin.External.Services.MidaLia
{
    public class MidaLiaAdvertiser : MidaLia
    {
        public short Upsert(Advertiser Advertiser, CancellationToken CancellationToken)
        {
            var json = JsonConvert.SerializeObject(Advertiser);
            var response = Post("InsUpdAdvertiser", new StringContent(
                string.Format("AdvertiserJson={0}", Uri.EscapeDataString(json)),
                Encoding.UTF8, "application/x-www-form-urlencoded"), CancellationToken);

            // The reply is read only on 200. Any other status returns 0 without reading the body.
            if (Ok)
            {
                var Response = response.Content.ReadAsStringAsync().Result;
                var Item = new EldeTro.EzSerializer<ShortResponse>().Deserialize(Response) as ShortResponse;
                return Item.Value;
            }

            return 0;
        }
    }
}
