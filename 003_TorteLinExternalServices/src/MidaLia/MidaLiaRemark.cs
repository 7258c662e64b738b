/*
 * Sends a table remark to the remote InsUpdRemark method as URL-encoded JSON in the RemarkAsJson
 * form field. It returns the integer reply, or 0 when the inherited Ok is false.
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
    public class MidaLiaRemark : MidaLia
    {
        public int Upsert(TableRemark Remark, CancellationToken CancellationToken)
        {
            string RemarkAsJson = JsonConvert.SerializeObject(Remark);
            var resp = Post("InsUpdRemark",
                new StringContent(string.Format("RemarkAsJson={0}", WebUtility.UrlEncode(RemarkAsJson)), Encoding.UTF8, "application/x-www-form-urlencoded"), CancellationToken);
            if (Ok)
            {
                var r = resp.Content.ReadAsStringAsync().Result;
                var obj = new EzSerializer<IntResponse>().Deserialize(r) as IntResponse;
                // Value comes from IntResponse, whose XmlText attribute maps the text of the reply
                // element.
                return obj.Value;
            }

            return 0;
        }

        /// <summary>
        /// Sends the same request as above, but Post gets no cancellation token, so the caller
        /// cannot stop it.
        /// </summary>
        public int Upsert(TableRemark Remark)
        {
            string RemarkAsJson = JsonConvert.SerializeObject(Remark);
            var resp = Post("InsUpdRemark",
                new StringContent(string.Format("RemarkAsJson={0}", WebUtility.UrlEncode(RemarkAsJson)), Encoding.UTF8, "application/x-www-form-urlencoded"));
            if (Ok)
            {
                var r = resp.Content.ReadAsStringAsync().Result;
                var obj = new EzSerializer<IntResponse>().Deserialize(r) as IntResponse;
                return obj.Value;
            }

            return 0;
        }
    }
}
