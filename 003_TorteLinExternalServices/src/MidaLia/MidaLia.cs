/*
 * Base client for a form-encoded web service. Its URL comes from the "MidaLia.Url" app setting or
 * a built-in default. Both Post overloads send to base URL + "/" + operation and record in Ok
 * whether the reply was 200. They return the response for the caller to read. GetDisclaimerPdfFile
 * uses that flag to store either the file bytes or the error text. Subclasses such as
 * MidaLiaAdvertiser add their own operations on top of Post.
 */
using System;
using System.Net.Http.Headers;
using System.Net.Http;
using System.Text;
using System.Threading;

namespace TorteLin.External.Services.MidaLia
{
    public class MidaLia
    {
        private static readonly string _BaseUrl = System.Configuration.ConfigurationManager.AppSettings["MidaLia.Url"] ?? "https://api.vendor.example/Service.asmx";

        private byte[] _Bytes;
        private string _ErrorAsString;
        private bool _Ok;

        public bool LocalHost { get; set; }
        public Int16 ItemId { get; set; }
        public string Token { get; set; }
        public Int16 ResItemId { get; set; }
        public int OrderId { get; set; }
        public string FileName { get; set; }

        /// <summary>
        /// SendAsync buffers the whole body by default, so the returned response can still be read
        /// after the client is disposed.
        /// </summary>
        protected HttpResponseMessage Post(string Operation, StringContent Content)
        {
            using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, _BaseUrl + "/" + Operation))
            {
                request.Content = Content;

                using (HttpClient httpClient = new HttpClient())
                {
                    var response = httpClient.SendAsync(request).Result;
                    // Ok is overwritten by every Post, so it always reflects the most recent call
                    // on this instance.
                    _Ok = response.StatusCode == System.Net.HttpStatusCode.OK;

                    return response;
                }
            }
        }

        /// <summary>
        /// Same as the overload above, except that the token can cancel the pending send.
        /// Cancelling throws out of .Result.
        /// </summary>
        protected HttpResponseMessage Post(string Operation, StringContent Content, CancellationToken CancellationToken)
        {
            using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, _BaseUrl + "/" + Operation))
            {
                request.Content = Content;

                using (HttpClient httpClient = new HttpClient())
                {
                    var response = httpClient.SendAsync(request, CancellationToken).Result;
                    _Ok = response.StatusCode == System.Net.HttpStatusCode.OK;

                    return response;
                }
            }
        }

        public void GetDisclaimerPdfFile()
        {
            // Bools are sent as "True" or "False". Token and FileName are URL-escaped, with null
            // sent as empty. Example: ItemId 5 and Token "a b" give "iItemId=5&sToken=a%20b" in
            // the body.
            var response = Post("GetDisclaimerFile", new StringContent(
                string.Format("bLocalHost={0}&iItemId={1}&sToken={2}&iResItemId={3}&OrderId={4}&FileName={5}",
                LocalHost, ItemId, Uri.EscapeDataString(Token ?? ""), ResItemId, OrderId, Uri.EscapeDataString(FileName ?? "")),
                Encoding.UTF8, "application/x-www-form-urlencoded"));

            // Only one of ErrorAsString and Bytes is written. The other keeps its value from any
            // earlier call.
            if (!Ok)
            {
                _ErrorAsString = response.Content.ReadAsStringAsync().Result;
            }
            else
            {
                _Bytes = response.Content.ReadAsByteArrayAsync().Result;
            }
        }

        public byte[] Bytes
        {
            get
            {
                return _Bytes;
            }
        }

        public string ErrorAsString
        {
            get
            {
                return _ErrorAsString;
            }
        }

        public bool Ok
        {
            get
            {
                return _Ok;
            }
        }
    }
}
