namespace RalteRia.Data.Request
{
    /// <summary>
    /// Common base for admin requests. Every subclass carries Jwt and ItemId.
    /// </summary>
    public class BaseRequest
    {
        /// <summary>
        /// Jwt token of admin user
        /// </summary>
        public string Jwt { get; set; }

        /// <summary>
        /// Hotel Itemid
        /// </summary>
        public short ItemId { get; set; }
    }
}
