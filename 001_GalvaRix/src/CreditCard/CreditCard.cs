/*
 * Posts JSON requests to a card payment gateway and deserializes its JSON replies. Commit,
 * validate and session calls first store their request in the shared Request property; a private
 * SendTo method then builds the endpoint and calls Send, which posts that stored object.
 * Token-data and report calls post their argument directly. Each call opens its own HttpClient and
 * blocks until the reply arrives.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Text;
using System.Threading;
using EzApi.Iface;
using RalteRia.Data.Types;
using Newtonsoft.Json;

namespace GalvaRix.CreditCard
{
    public class CreditCard : IEzCredit
    {
        // The gateway's base address; a setting may point it elsewhere (a test, a stand-in).
        private static readonly string _PciUrl = System.Configuration.ConfigurationManager.AppSettings["Zcredit.PciUrl"] ?? "https://pci.zcredit.co.il";
        /// <summary>
        /// Holds the request for the next Send. Each commit, validate or session call overwrites
        /// it, so calls on one instance must not overlap.
        /// </summary>
        private object _Request;
        private object Request { get { return _Request; } set { _Request = value; } }

        /// <summary>
        /// Maps language codes 0, 1 and 2 to He, En and Ru; any other value gives null.
        /// </summary>
        public string ToLang(Int16 Lang)
        {
            switch (Lang)
            {
                case 0:
                    return "He";
                case 1:
                    return "En";
                case 2:
                    return "Ru";
            }
            return null;
        }

        /// <summary>
        /// Maps currency codes 0, 1 and 2 to ILS, USD and EUR in the same way; any other value
        /// gives null.
        /// </summary>
        public string ToCurrency(Int16 Currency)
        {
            switch (Currency)
            {
                case 0:
                    return "ILS";
                case 1:
                    return "USD";
                case 2:
                    return "EUR";
            }
            return null;
        }

        /// <summary>
        /// Modifies the caller's request in place, turning it into an authorization of sum 1 under
        /// the Authorize J type, and commits it. The overload below does the same with a timeout.
        /// </summary>
        public ZCreditCommitFullTransactionResponse ValidateCard(ZCreditCommitFullTransactionRequest Req)
        {
            Req.J = ((Int16)eJType.Authorize).ToString();
            Req.TransactionSum = 1.ToString();
            Request = Req;
            return SendToCommit();
        }

        public ZCreditCommitFullTransactionResponse ValidateCard(ZCreditCommitFullTransactionRequest Req, TimeSpan Timeout)
        {
            Req.J = ((Int16)eJType.Authorize).ToString();
            Req.TransactionSum = 1.ToString();
            Request = Req;
            return SendToCommit(Timeout);
        }

        private ZCreditCommitFullTransactionResponse SendToCommit()
        {
            var sJson = Send(_PciUrl + "/ZCreditWS/api/Transaction/CommitFullTransaction");

            return JsonConvert.DeserializeObject<ZCreditCommitFullTransactionResponse>(sJson);
        }

        private ZCreditCommitFullTransactionResponse SendToCommit(TimeSpan Timeout)
        {
            var sJson = Send(_PciUrl + "/ZCreditWS/api/Transaction/CommitFullTransaction", Timeout);
            return JsonConvert.DeserializeObject<ZCreditCommitFullTransactionResponse>(sJson);
        }

        /// <summary>
        /// Without a timeout, HttpClient's own default applies. The body is returned whatever the
        /// HTTP status, and a failed or timed-out request surfaces from .Result as an
        /// AggregateException.
        /// </summary>
        private string Send(string Url)
        {
            using (var client = new HttpClient())
            {
                // Sets the process-wide protocol to TLS 1.2 before each post, which affects every
                // connection opened afterwards.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                var response = client.PostAsJsonAsync(Url, Request).Result;
                return response.Content.ReadAsStringAsync().Result;
            }
        }

        private string Send(string Url, TimeSpan Timeout)
        {
            using (var client = new HttpClient())
            {
                client.Timeout = Timeout;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                var response = client.PostAsJsonAsync(Url, Request).Result;
                return response.Content.ReadAsStringAsync().Result;
            }
        }

        public ZCreditCommitFullTransactionResponse CommitFullTransaction(ZCreditCommitFullTransactionRequest Req)
        {
            Request = Req;
            return SendToCommit();
        }

        public ZCreditCreateSessionResponse GetPaymentSessionUrl(ZCreditCreateSessionRequest Req)
        {
            Request = Req;
            return SendToCreateSession();
        }

        private ZCreditCreateSessionResponse SendToCreateSession()
        {
            var res = Send(_PciUrl + "/webcheckout/api/WebCheckout/CreateSession");
            return JsonConvert.DeserializeObject<ZCreditCreateSessionResponse>(res);
        }

        /// <summary>
        /// UrlParams is appended to the query string as given, so it must already be URL-encoded.
        /// The POST has no body, and the raw reply text is returned without parsing.
        /// </summary>
        public string RequestPaymentToken(string UrlParams)
        {
            var Url = string.Format("{0}/WebControl/RequestToken.aspx?{1}", _PciUrl, UrlParams);
            using (var client = new HttpClient())
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                var response = client.PostAsync(Url, null).Result;
                return response.Content.ReadAsStringAsync().Result;
            }
        }

        public async void GetPaymentSessionUrl1(ZCreditCreateSessionRequest Req)
        {
            Request = Req;
            using (var client = new HttpClient())
            {
                string Url = _PciUrl + "/webcheckout/api/WebCheckout/CreateSession";
                using (var request = new HttpRequestMessage(HttpMethod.Post, Url))
                {
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    var json = JsonConvert.SerializeObject(Req);
                    using (var stringContent = new StringContent(json, Encoding.UTF8, "application/json"))
                    {
                        request.Content = stringContent;

                        using (HttpResponseMessage response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead))
                        {
                            var sRes = response.Content.ReadAsStringAsync().Result;
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The parameter named Request hides the property, so this method posts its argument and
        /// leaves the stored request untouched.
        /// </summary>
        public ZCreditTokenDataResponse RequestTokenData(ZCreditTokenDataRequest Request, TimeSpan Timeout)
        {
            using (var client = new HttpClient())
            {
                client.Timeout = Timeout;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                var response = client.PostAsJsonAsync(_PciUrl + "/ZCreditWS/api/Token/GetTokenData", Request).Result;
                var sJson = response.Content.ReadAsStringAsync().Result;

                return JsonConvert.DeserializeObject<ZCreditTokenDataResponse>(sJson);
            }
        }

        /// <summary>
        /// Posts the report request directly, as RequestTokenData does, with the caller's timeout.
        /// </summary>
        public ZCreditTransactionsResponse RequestTransactions(ZCreditTransactionsRequest Request, TimeSpan Timeout)
        {
            using (var client = new HttpClient())
            {
                client.Timeout = Timeout;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                var response = client.PostAsJsonAsync(_PciUrl + "/ZCreditWS/api/Reports/GetTransactionsReport", Request).Result;
                var sJson = response.Content.ReadAsStringAsync().Result;

                return JsonConvert.DeserializeObject<ZCreditTransactionsResponse>(sJson);
            }
        }

        /// <summary>
        /// Commits the request unchanged, unlike ValidateCard, which rewrites its type and sum.
        /// </summary>
        public ZCreditCommitFullTransactionResponse CommitFullTransaction(ZCreditCommitFullTransactionRequest Req, TimeSpan Timeout)
        {
            Request = Req;
            return SendToCommit(Timeout);
        }

        public class CustomDelegatingHandler : DelegatingHandler
        {
            protected override async System.Threading.Tasks.Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                if (request.Content != null)
                {
                    var bytes = await request.Content.ReadAsByteArrayAsync();
                    var body = Encoding.UTF8.GetString(bytes);
                }

                return await base.SendAsync(request, cancellationToken);
            }
        }
    }
}
