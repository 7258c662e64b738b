/*
 * DataContract wrapper whose only serialized member is the string Value.
 */
using System.Runtime.Serialization;

namespace RalteRia.Data.Request
{
    [DataContract]
    public class RalriDexRequest
    {
        [DataMember]
        public string Value { get; set; }
    }
}
