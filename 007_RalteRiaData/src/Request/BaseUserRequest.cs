namespace RalteRia.Data.Request
{
    /// <summary>
    /// Customer-side counterpart of BaseRequest. It does not derive from BaseRequest.
    /// </summary>
    public class BaseUserRequest
    {
        /// <summary>
        /// Hotel Itemid
        /// </summary>
        public short ItemId { get; set; }

        /// <summary>
        /// Customer Token
        /// </summary>
        public string Token { get; set; }

    }
}
