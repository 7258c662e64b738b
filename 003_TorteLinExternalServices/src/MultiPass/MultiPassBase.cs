/*
 * Abstract base for MultiPass requests. Subclasses supply the full XML request text through Body.
 * Post sends it as text/xml to the configured service address, blocks until the response arrives,
 * records whether the status was 200 OK, and returns the response text either way.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace TorteLin.External.Services.MultiPass
{
    public abstract class MultiPassBase
    {
        /// <summary>
        /// Read once per instance from the "MultiPass.Url" app setting; the built-in address is
        /// used only when the key is missing.
        /// </summary>
        protected readonly String _Url = System.Configuration.ConfigurationManager.AppSettings["MultiPass.Url"] ?? "https://wsSec1.mltp.co.il/GenericTransactionsService.asmx";

        public int OrganizationID { get; set; }
        public String OrganizationUserName { get; set; }
        public String OrganizationPassword { get; set; }
        public int PosId { get; set; }
        public String CardCode { get; set; }
        public int PinNumber { get; set; }

        protected Boolean _Ok;

        /// <summary>
        /// Each call builds a new request and HttpClient and reads Body again, so Body may reflect
        /// property changes made between calls.
        /// </summary>
        public String Post()
        {
            using (var Request = new HttpRequestMessage(HttpMethod.Post, _Url))
            {
                var Text = this.Body;
                Request.Content = new StringContent(Text, Encoding.UTF8, "text/xml");
                using (var client = new HttpClient())
                {
                    var Task = client.SendAsync(Request);
                    // Blocking on Result ties up the calling thread. Connection failures come out
                    // as an AggregateException rather than setting Ok to false.
                    var Result = Task.Result;
                    var ResponseStr = Result.Content.ReadAsStringAsync().Result;
                    // Any status other than 200, including other 2xx codes, leaves Ok false. The
                    // body text is still returned so callers can inspect errors.
                    _Ok = Result.StatusCode == System.Net.HttpStatusCode.OK;
                    return ResponseStr;
                }
            }
        }

        public Boolean Ok
        {
            get { return _Ok; }
        }

        protected abstract String Body { get; }
    }
}
