/*
 * Cancels an earlier coupon operation. Post serializes Request to JSON, sends it as the "Cancel"
 * operation through DtsCoupon.Send and parses the unwrapped Value as a DtsCancelResult.
 */
using System.Net.Http;

namespace TorteLin.External.Services.Dts
{
    public class HttpDtsCancel : DtsCoupon
    {
        private string _BodyAsJson;

        public DtsCancelRequest Request { get; set; }

        public string BodyAsJson
        {
            get
            {
                // Serialized once and cached, so changes made to Request after the first read or
                // Post are not sent.
                if (_BodyAsJson == null)
                {
                    _BodyAsJson = Newtonsoft.Json.JsonConvert.SerializeObject(this.Request);
                }

                return _BodyAsJson;
            }
        }

        public DtsCancelResult Post()
        {
            var Response = Send("Cancel", BodyAsJson);
            return Newtonsoft.Json.JsonConvert.DeserializeObject<DtsCancelResult>(Response.Value);
        }

    }

}
