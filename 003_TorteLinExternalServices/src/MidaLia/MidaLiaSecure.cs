/*
 * Sends one-off HTTP requests, each with a fresh HttpClient. The overload taking content POSTs it,
 * records the status in Ok and returns the reply text. The overload taking only a URI, though
 * named Post, sends a GET and keeps the response for HtmlAsUtf8.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;

namespace TorteLin.External.Services.MidaLia
{
    public class MidaLiaSecure
    {
        private bool _Ok;
        private HttpResponseMessage _Result;

        public string Post(string Uri, StringContent Content)
        {
            using (var request = new HttpRequestMessage(HttpMethod.Post, Uri))
            {
                // Disposing the request also disposes this Content, so a StringContent passed in
                // cannot be sent again.
                request.Content = Content;
                using (var Http = new System.Net.Http.HttpClient())
                {
                    var resp = Http.SendAsync(request).Result;
                    _Ok = resp.StatusCode == HttpStatusCode.OK;
                    return resp.Content.ReadAsStringAsync().Result;
                }
            }
        }

        public void Post(string Uri)
        {
            using (var request = new HttpRequestMessage(HttpMethod.Get, Uri))
            {
                request.Content = null;
                using (var Http = new System.Net.Http.HttpClient())
                {
                    _Result = Http.SendAsync(request).Result;
                    _Ok = _Result.StatusCode == HttpStatusCode.OK;
                    return;
                }
            }
        }

        public bool Ok => _Ok;

        public string HtmlAsUtf8
        {
            get
            {
                // Reads the response kept by the URI-only Post and decodes it as UTF-8 whatever
                // charset it declares. Before that call, _Result is null.
                var buf = _Result.Content.ReadAsByteArrayAsync().Result;
                return Encoding.UTF8.GetString(buf, 0, buf.Length);
            }
        }
    }
}
