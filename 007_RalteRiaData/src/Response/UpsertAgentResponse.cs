/*
 * Upsert agent result: the agent id and an integer yesNo value.
 */
namespace RalteRia.Data.Response
{
    public class UpsertAgentResponse: BaseResponse
    {
        public short AgentId { get; set; }
        public int yesNo { get; set; }
    }
}
