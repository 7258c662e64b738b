using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using Lorraro.Pos.Api.Iface;
using Lorraro.Pos.Client;
using Lorraro.Pos.Model.Access;
using Xunit;

namespace Enterprise.Tests
{
    public class P009_EzEndpoint
    {
        [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
        class Server : INorraDexServer
        {
            public string Calls = "";
            public EzAccessResponse Read(EzAccess Access) { Calls += "R"; return new EzAccessResponse(); }
            public EzAccessResponse Write(EzAccess Access) { Calls += "W"; return new EzAccessResponse(); }
        }

        /// <summary>Runs EzEndpoint in a domain whose config file names the endpoint, as its host's would.</summary>
        public class Client : MarshalByRefObject
        {
            public bool Run()
            {
                var ep = new EzEndpoint();
                ep.Start();
                bool ok = ep.Read(new EzAccess()) != null && ep.Write(new EzAccess()) != null;
                ep.Stop();
                return ok;
            }
        }

        [Fact]
        public void Read_and_write_reach_the_service()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            var uri = new Uri("http://127.0.0.1:" + port + "/NorraDex");
            var server = new Server();
            var host = new ServiceHost(server, uri);
            host.AddServiceEndpoint(typeof(INorraDexServer), new BasicHttpBinding(), "");
            host.Open();
            string config = Path.GetTempFileName();
            AppDomain dom = null;
            try
            {
                File.WriteAllText(config, "<configuration><system.serviceModel><client><endpoint address=\"" + uri +
                    "\" binding=\"basicHttpBinding\" contract=\"Lorraro.Pos.Api.Iface.INorraDexServer\" /></client></system.serviceModel></configuration>");
                dom = AppDomain.CreateDomain("EzEndpoint", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
                var client = (Client)dom.CreateInstanceAndUnwrap(typeof(Client).Assembly.FullName, typeof(Client).FullName);
                Assert.True(client.Run());
                Assert.Equal("RW", server.Calls);
            }
            finally
            {
                if (dom != null) AppDomain.Unload(dom);
                host.Close();
                File.Delete(config);
            }
        }
    }
}
