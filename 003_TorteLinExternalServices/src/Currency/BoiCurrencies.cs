/*
 * Fetches current exchange rates from the configured rates endpoint and deserializes the JSON into
 * BoiRates, a list of Rate entries with a currency key, a rate and a last-update text.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace TorteLin.External.Services.Currency
{
    public class BoiCurrencies
    {
        public BoiRates Get()
        {
            // Process-wide: adds TLS 1.2 to the protocols already allowed and affects every later
            // connection.
            ServicePointManager.SecurityProtocol = ServicePointManager.SecurityProtocol
               | SecurityProtocolType.Tls12
               ;
            ServicePointManager.Expect100Continue = true;

            using (var Clt = new HttpClient())
            {
                // A reply slower than 180 seconds cancels the request, and reading Result then
                // throws an AggregateException.
                Clt.Timeout = System.TimeSpan.FromSeconds(180);
                var Task = Clt.GetAsync(System.Configuration.ConfigurationManager.AppSettings["Boi.Url"] ?? "https://boi.org.il/PublicApi/GetExchangeRates");
                var Response = Task.Result;

                var BodyAsString = Response.Content.ReadAsStringAsync().Result;
                // Property names match the JSON keys; if exchangeRates is missing from the reply,
                // the list stays null.
                var List = Newtonsoft.Json.JsonConvert.DeserializeObject<BoiRates>(BodyAsString);

                return List;

            }
        }

    }

    public class BoiRates
    {
        public List<Rate> exchangeRates { get; set; }
    }

    public class Rate
    {
        public string key { get; set; }
        /// <summary>
        /// Decimal keeps rates such as 3.712 exact, with none of the binary rounding that double
        /// would add.
        /// </summary>
        public decimal currentExchangeRate { get; set; }
        public string lastUpdate { get; set; }
    }

}
