using System.Net.Http;
using System.Net.Http.Headers;

namespace TorteLin.External.Services.Dts
{
    /// <summary>
    /// Queries a customer's coupon balance. Post serializes Request once, sends it as the
    /// "GetBalance" operation and parses the unwrapped reply into a DtsGetBalanceResult with the
    /// available items.
    /// </summary>
    public class HttpDtsGetBalance : DtsCoupon
    {
        private string _BodyAsJson;

        public DtsGetBalanceRequest Request { get; set; }

        public string BodyAsJson
        {
            get
            {
                // Cached after the first read: editing Request afterwards has no effect on what
                // Post sends.
                if (_BodyAsJson == null)
                {
                    _BodyAsJson = Newtonsoft.Json.JsonConvert.SerializeObject(this.Request);
                }

                return _BodyAsJson;
            }
        }

        public DtsGetBalanceResult Post()
        {
            var Response = Send("GetBalance", BodyAsJson);
            // The result has the same Customer, DtsConfirmationNumber and
            // ConfirmationOrganizationId fields that DtsUseBenefitsRequest carries.
            return Newtonsoft.Json.JsonConvert.DeserializeObject<DtsGetBalanceResult>(Response.Value);
        }

    }

}
