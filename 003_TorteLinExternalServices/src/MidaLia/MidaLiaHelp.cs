/*
 * Base for help-desk calls: a subclass sets Url, then Post sends a JSON body, sets Ok only on HTTP
 * 200 and stores the reply text in Result for parsing.
 */
using System.Text;

namespace TorteLin.External.Services.MidaLia
{
    public class MidaLiaHelp
    {
        /// <summary>
        /// The base address comes from the MidaLia.HelpUrl app setting, or from a built-in default
        /// when the setting is absent.
        /// </summary>
        protected string Help = System.Configuration.ConfigurationManager.AppSettings["MidaLia.HelpUrl"] ?? "https://helpdesk.example";
        protected string Url { get; set; }
        public bool Ok { get; set; }
        protected string Result { get; set; }

        public void Post(string Body)
        {
            Ok = false;
            using (var Http = new System.Net.Http.HttpClient())
            {
                var resp = Http.PostAsync(Url, new System.Net.Http.StringContent(Body, Encoding.UTF8, "application/json")).Result;
                Ok = resp.StatusCode == System.Net.HttpStatusCode.OK;
                if (Ok)
                {
                    Result = resp.Content.ReadAsStringAsync().Result;
                }
            }
        }
    }
}
