/*
 * Calls the coupon club order endpoint for one voucher code, authenticated by a token, and keeps
 * the raw reply text in ResponseAsString. Send always returns true, so the outcome has to be read
 * from that text.
 */
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Formatting;

namespace TorteLin.External.Services.Cnn
{
    public class Cnn

    {
        private static readonly string _Url = System.Configuration.ConfigurationManager.AppSettings["Cnn.Url"] ?? "https://cpnclub.co.il/api/v1";

        public string Path { get; set; }
        public string Code { get; set; }
        public string Token { get; set; }
        public string ResponseAsString { get; set; }

        //        1) GET https://cpnclub.co.il/api/v1/order/[code]?token=[token]

        //        - [code] - is The voucher code(the code fromm the file as well.)
        //        - [token] - is the authentication token(recieved seperately.)

        //        Code 415
        //            {"message":"Unsupported media type","request":"/api/v1/order/[code]?token=[token]"}

        public bool Send()
        {
            // Code and Token go into the path and query without escaping, so they must already be
            // URL-safe; for example, Code "0031253" gives ".../order/0031253?token=...".
            var Url = $"{_Url}/order/{Code}?token={Token}";
            using (var Req = new HttpRequestMessage(HttpMethod.Post, Url))
            {
                using (var Clt = new HttpClient())
                {
                    // Adds TLS 1.2 to the protocols already allowed, keeping the earlier flags;
                    // the setting is process-wide and applies to every later connection.
                    ServicePointManager.SecurityProtocol =
                    ServicePointManager.SecurityProtocol |
                    SecurityProtocolType.Tls12;

                    var Res = Clt.SendAsync(Req).Result;
                    ResponseAsString = Res.Content.ReadAsStringAsync().Result;
                }

                // Returns true whatever status code came back, including a 415 reply.
                return true;
            }

        }

    }
}
