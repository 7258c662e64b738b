/*
 * Base class for the coupon service calls. Each derived request supplies an operation name and a
 * JSON body. Send posts that body as one form field named Request to the service URL plus the
 * operation name. The service wraps its JSON in an XML string element, so Send returns that
 * wrapper, and the caller deserializes its Value. The raw reply text also stays on the instance.
 */
using EldeTro;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace TorteLin.External.Services.Dts
{
    public class DtsCoupon
    {
        /// <summary>
        /// Static, so one URL is shared by every instance and subclass; it is read from "Dts.Url"
        /// once, when the type is first used.
        /// </summary>
        protected static string _ServiceUrl = System.Configuration.ConfigurationManager.AppSettings["Dts.Url"] ?? "https://dtsposservicesv2.dts.co.il/DtsPosServices.asmx";

        private string _ResponseAsString;

        private event EventHandler OnEzSentEvent;

        /// <summary>
        /// The operation becomes the last path segment; for example, "GetBalance" gives
        /// ".../DtsPosServices.asmx/GetBalance".
        /// </summary>
        protected ResponseAsString Send(string Request, string BodyAsJson)
        {
            using (var Req = new HttpRequestMessage(HttpMethod.Post, $"{_ServiceUrl}/{Request}"))
            {
                // Escaping keeps JSON characters such as &, = and quotes intact inside the form
                // value, so {"a":1} is sent as Request=%7B%22a%22%3A1%7D; a null body sends an
                // empty Request.
                Req.Content = new StringContent($"Request={Uri.EscapeDataString(BodyAsJson ?? string.Empty)}", Encoding.UTF8, "application/x-www-form-urlencoded");

                using (var Clt = new HttpClient())
                {
                    var Res = Clt.SendAsync(Req).Result;
                    // Stored before parsing, so the raw reply stays readable even if deserializing
                    // fails.
                    this.ResponseAsString = Res.Content.ReadAsStringAsync().Result;
                    // ResponseAsString here names the wrapper type, not this class's string
                    // property; the type maps an element named string in the tempuri namespace,
                    // and its text becomes Value.
                    return new EzSerializer<ResponseAsString>().Deserialize(this.ResponseAsString) as ResponseAsString;
                }
            }
        }

        public string ResponseAsString
        {
            get
            {
                return _ResponseAsString;
            }
            set
            {
                _ResponseAsString = value;
            }
        }

        public string ServiceUrl
        {
            get
            {
                return _ServiceUrl;
            }
        }

        public class CustomDelegatingHandler : DelegatingHandler
        {
            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                if (request.Content != null)
                {
                    var Bytes = await request.Content.ReadAsByteArrayAsync();
                    Encoding.UTF8.GetString(Bytes);
                }

                return await base.SendAsync(request, cancellationToken);
            }
        }

    }

    public class Customer
    {
        public string OrganizationId { get; set; }
        public string OrganizationName { get; set; }
        public string MemberId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }


    }

    /// <summary>
    /// Quantity and Expiry arrive as strings, so callers convert them; Selected is not filled by
    /// the service.
    /// </summary>
    public class Item
    {
        public string OrganizationId { get; set; }
        public string BusinessName { get; set; }
        public string FullBarCode { get; set; }
        public string PosBarcode { get; set; }
        public string Quantity { get; set; }
        public string Name { get; set; }
        public string MemberId { get; set; }
        public List<Split> SplitVarCode { get; set; }
        public string RealizationsHistoryItems { get; set; }
        public bool Selected { get; set; }
        public string Expiry { get; set; }
        public string BenefitId { get; set; }

    }

    public class Split
    {
        public string ChunkLine { get; set; }
    }

}
