using System.Net.Http;

namespace TorteLin.External.Services.Dts
{
    /// <summary>
    /// Redeems benefits by serializing Request to JSON once, posting it as the "UseBenefits"
    /// operation and parsing the unwrapped reply into a UseBenefitsResult listing the items used.
    /// </summary>
    public class HttpDtsUseBenefits : DtsCoupon
    {
        private string _BodyAsJson;

        public DtsUseBenefitsRequest Request { get; set; }

        public string BodyAsJson
        {
            get
            {
                // Built once per instance, so a new instance is needed to send a changed request.
                if (_BodyAsJson == null)
                {
                    _BodyAsJson = Newtonsoft.Json.JsonConvert.SerializeObject(this.Request);
                }

                return _BodyAsJson;
            }
        }

        public UseBenefitsResult Post()
        {
            var Response = Send("UseBenefits", BodyAsJson);
            return Newtonsoft.Json.JsonConvert.DeserializeObject<UseBenefitsResult>(Response.Value);
        }

    }

}
