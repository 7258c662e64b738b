/*
 * Holds a JWT string, a short item id and a character string, with no base class.
 */
namespace RalteRia.Data.Request
{
    public class CompleteClientRequest
    {
        public string Jwt { get; set; }
        public short ItemId { get; set; }
        public string Chars { get; set; }
    }
}
