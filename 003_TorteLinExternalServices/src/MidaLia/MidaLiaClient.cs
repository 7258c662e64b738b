/*
 * Deletes a client by posting it as URL-encoded JSON in the ClientAsJson field to the remote
 * DelClient method, and reports true only when the count in the reply is above zero.
 */
using RalteRia.Data.Entity;
using EldeTro;
using Newtonsoft.Json;
using System.Net.Http;
using System.Text;
using System.Threading;

namespace TorteLin.External.Services.MidaLia
{
    public class MidaLiaClient : MidaLia
    {
        public bool Delete(DelClient Client, CancellationToken CancellationToken)
        {
            string ClientAsJson = JsonConvert.SerializeObject(Client);
            var resp = Post("DelClient",
                new StringContent(string.Format("ClientAsJson={0}", System.Net.WebUtility.UrlEncode(ClientAsJson)), Encoding.UTF8, "application/x-www-form-urlencoded"), CancellationToken);
            if (Ok)
            {
                var r = resp.Content.ReadAsStringAsync().Result;
                var obj = new EzSerializer<StringResponse>().Deserialize(r) as StringResponse;
                // Value is JSON text such as 1, so it is parsed a second time as an int.
                return JsonConvert.DeserializeObject<int>(obj.Value) > 0;
            }

            return false;
        }
    }
}
