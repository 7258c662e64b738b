using System.ServiceModel;
using Lorraro.Pos.Model.Access;

namespace Lorraro.Pos.Api.Iface
{
    /// <summary>
    /// The POS access service that EzEndpoint calls: one read and one write of an access record.
    /// </summary>
    [ServiceContract]
    public interface INorraDexServer
    {
        [OperationContract]
        EzAccessResponse Read(EzAccess Access);

        [OperationContract]
        EzAccessResponse Write(EzAccess Access);
    }
}
