/*
 * Adds a single date, kept as a string, to BaseRequest.
 */
namespace RalteRia.Data.Request
{
    public class ReceptionStatRequest : BaseRequest
    {
        public string Date { get; set; }
    }
}
