/*
 * Upsert client result with an error code and client id; Messages is left out of the JSON when
 * null.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace RalteRia.Data.Response
{
    public class UpsertClientResponse: BaseResponse
    {
        public short Error { get; set; }
        public int ClientId { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<string> Messages { get; set; }
    }
}
