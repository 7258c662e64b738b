/*
 * Sends a contact request to the help desk. Request is serialized to JSON and posted to
 * ContactUs.ashx, and Response is parsed from the reply only when the inherited Ok is true.
 */
using RalteRia.Data.Entity;
using RalteRia.Data.Response;
using Newtonsoft.Json;

namespace TorteLin.External.Services.MidaLia
{
    public class MidaLiaHelpContactUs : MidaLiaHelp
    {
        public ContactUs Request { get; set; }
        public ContactUsResponse Response { get; set; }

        public void Contact()
        {
            Url = $"{Help}/{"ContactUs.ashx"}";
            string Body = JsonConvert.SerializeObject(Request);
            Post(Body);
            if (Ok)
            {
                Response = JsonConvert.DeserializeObject<ContactUsResponse>(Result);
            }
        }
    }
}
