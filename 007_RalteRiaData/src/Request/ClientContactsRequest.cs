namespace RalteRia.Data.Request
{
    /// <summary>
    /// Both ids are int, while the inherited ItemId is short.
    /// </summary>
    public class ClientContactsRequest : BaseRequest
    {
        public int ClientId { get; set; }
        public int ClientsItemId { get; set; }
    }
}
