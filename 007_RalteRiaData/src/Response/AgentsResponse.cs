/*
 * Response that lists agents, alongside the base success flag and message.
 */
using System.Collections.Generic;
using RalteRia.Data.Entity;

namespace RalteRia.Data.Response
{
    public class AgentsResponse : BaseResponse
    {
        public List<Agent> Agents { get; set; }
    }
}
