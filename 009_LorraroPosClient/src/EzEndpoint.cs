using System.ServiceModel;
using System.ServiceModel.Channels;
using Lorraro.Pos.Api.Iface;
using Lorraro.Pos.Model.Access;

namespace Lorraro.Pos.Client
{
    /// <summary>
    /// Proxy over the INorraDexServer contract; each call goes through the WCF channel that
    /// ClientBase opens on first use.
    /// </summary>
    public class EzEndpoint : ClientBase<INorraDexServer>
    {
        /// <summary>
        /// Intentionally empty; the channel opens lazily, so no setup is needed.
        /// </summary>
        public  void Start()
        {
            
        }

        public void Stop()
        {
            
        }

        public EzAccessResponse Read(EzAccess Access)
        {
            return Channel.Read(Access);
        }
        public EzAccessResponse Write(EzAccess Access)
        {
            return Channel.Write(Access);
        }
    }
}
