/*
 * Asks for the agents of one client item, given by ClientsItemId.
 */
namespace RalteRia.Data.Request
{
    public class AgentsRequest : BaseRequest
    {
        public int ClientsItemId { get; set; }
    }
}
