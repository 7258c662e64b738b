/*
 * Fetches a Z-Credit terminal's settings over SOAP. Get posts a GetTerminalSettings envelope
 * carrying the terminal number and password, stores the raw response text, and returns whether the
 * status was 200 OK. TerminlaName and Ok are read afterwards: the first of them to be read cuts
 * the GetTerminalSettingsResponse element out of the stored text and deserializes it once, so Get
 * must run before either one.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Serialization;
using EldeTro;

namespace TorteLin.External.Services.Zcredit
{
    public class TerminalSettings
	{
        private readonly string _Url = System.Configuration.ConfigurationManager.AppSettings["Zcredit.Url"] ?? "https://pci.zcredit.co.il/zcreditws.asmx";
        /// <summary>
        /// Static template built once and shared by all instances. It holds {0} for the terminal
        /// number and {1} for the password.
        /// </summary>
        private static string _BodyAsText;

        public string TerminalId { get; set; }
        public string Password { get; set; }

        public String ResponseAsString { get; set; }

        private GetTerminalSettingsResponse _Settings;
        
		public bool Get()
		{
            using (var Request = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Post, _Url))
            {
                // The values are inserted as they are, without XML escaping, so they must not
                // contain markup characters such as < or &.
                var Text = String.Format(BodyAsText, TerminalId, Password);
                Request.Content = new System.Net.Http.StringContent(Text, Encoding.UTF8, "text/xml"); 
                Request.Headers.Add("SOAPAction", "http://z-credit.com/GetTerminalSettings");
                using (var client = new System.Net.Http.HttpClient())
                {
                    // Sets TLS 1.2 for the whole process, which also affects every later
                    // connection made through ServicePointManager.
                    System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                    var Task = client.SendAsync(Request);
                    var Result = Task.Result;
                    // The body is stored even on failure, but parsing it later needs the response
                    // element to be present.
                    ResponseAsString = Result.Content.ReadAsStringAsync().Result;
                    return Result.StatusCode == System.Net.HttpStatusCode.OK;
                }
            }
        }

        static string BodyAsText
        {
            get
            {
                if (_BodyAsText == null)
                    _BodyAsText = @"<?xml version=""1.0"" encoding=""utf-8""?><soap:Envelope xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:soap=""http://schemas.xmlsoap.org/soap/envelope/""><soap:Body><GetTerminalSettings xmlns=""http://z-credit.com/""><TerminalNumber>{0}</TerminalNumber><Password>{1}</Password></GetTerminalSettings></soap:Body></soap:Envelope>";
                return _BodyAsText;
            }
        }

        public String TerminlaName
        {
            get { return Settings.TerminalName; }
        }

        public bool Ok
        {
            get { return Settings.GetTerminalSettingsResult; }
        }

        
        GetTerminalSettingsResponse Settings
        {
            get
            {
                // Parsed once per instance. If Get was never called, ResponseAsString is null and
                // this throws. If the element is missing, start is -1 and Substring throws.
                if (_Settings == null)
                {
                    var start = ResponseAsString.IndexOf("<GetTerminalSettingsResponse");
                    // The closing tag is 30 characters long. With the opening tag at 200 and the
                    // closing tag at 400, end is 430 and the cut is 230 characters long.
                    var end = ResponseAsString.IndexOf("</GetTerminalSettingsResponse>") + "</GetTerminalSettingsResponse>".Length;
                    // Replaces the stored text with the extracted element, so the full envelope is
                    // no longer available afterwards.
                    ResponseAsString = ResponseAsString.Substring(start, end - start);
                    var XmlSerializer = new EzSerializer<GetTerminalSettingsResponse>();
                    _Settings = XmlSerializer.Deserialize(ResponseAsString) as GetTerminalSettingsResponse;
                }
                return _Settings;
            }
        }
    }

    /// <summary>
    /// The namespace matches the xmlns on the service's response element, so the serializer
    /// recognizes the root and its child fields.
    /// </summary>
    [XmlRoot(Namespace = "http://z-credit.com/")]
    public class GetTerminalSettingsResponse
    {
        public bool GetTerminalSettingsResult { get; set; }
        public String TerminalName { get; set; }
        public String TerminalVersion { get; set; }
    }
}
