using System.Runtime.Serialization;

namespace Lorraro.Pos.Model.Access
{
    /// <summary>
    /// Request of INorraDexServer.Read and Write.
    /// </summary>
    [DataContract]
    public class EzAccess
    {
    }

    /// <summary>
    /// Answer of INorraDexServer.Read and Write.
    /// </summary>
    [DataContract]
    public class EzAccessResponse
    {
    }
}
