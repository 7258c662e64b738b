/*
 * Reply shape that Icmega.Send deserializes. Every field is a string, so numeric codes such as
 * statusCode arrive as text and callers must parse them.
 */
namespace TorteLin.External.Services.Icmega
{
    public class IcmegaResponse
    {
        /// <summary>
        /// the result code 0 = fail
        /// </summary>
        public string statusCode { get; set; }
        public string message { get; set; }
        public string errCode { get; set; }

        public string q { get; set; }
        public string id { get; set; }
        public string title { get; set; }
        public string data { get; set; }
        public string ticket_type { get; set; }
    }
}
