using Newtonsoft.Json;
using System.Collections.Generic;

namespace RalteRia.Data.Request
{
    /// <summary>
    /// Not a BaseRequest, so it carries no Jwt. Json.NET skips IpAddress in both directions, so a
    /// client cannot supply it, and it stays null until code assigns it.
    /// </summary>
    public class BroadcastRequest
    {
        /// <summary>
        /// Hotel branch Id
        /// </summary>
        public short ItemId { get; set; }
        /// <summary>
        /// The Entity type like Table or Order etc
        /// </summary>
        public string Entity { get; set; }
        /// <summary>
        /// The type of entity, insert,update, delete etc
        /// </summary>
        public string Type { get; set; }
        /// <summary>
        /// Guid
        /// </summary>
        public string Guid { get; set; }
        /// <summary>
        /// The Entity Primary Key
        /// </summary>
        public string EntityId { get; set; }
        /// <summary>
        /// Strings have to format of comma dividor
        /// </summary>
        public List<string> Values { get; set; }

        /// <summary>
        /// For internal use only
        /// </summary>
        [JsonIgnore]
        public string IpAddress { get; set; }
    }
}
