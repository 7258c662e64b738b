/*
 * Timing click result carrying a string Value and a Session string.
 */
namespace RalteRia.Data.Response
{
    public class TimingsClickResponse: BaseResponse
    {
        public string Value { get; set; }
        public string Session { get; set; }
    }
}
