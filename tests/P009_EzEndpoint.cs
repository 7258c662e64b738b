/*
 * Checks that EzEndpoint's Read and Write reach an INorraDexServer service. The test picks a free
 * loopback port and writes a temporary configuration file whose client endpoint names that
 * address. It then creates an AppDomain that uses the file. Inside it, Domain.Run hosts Server at
 * the address, starts the endpoint, makes one Read and one Write, and returns what the service
 * recorded. The result "RW" means the read arrived and then the write.
 */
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
        /// <summary>
        /// Single mode is required for ServiceHost to accept an existing object, and it makes Calls
        /// accumulate across requests.
        /// </summary>
        [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
        class Server : INorraDexServer
        {
            /// <summary>
            /// Each call appends one letter, so the string records both the count and the order of
            /// calls.
            /// </summary>
            public string Calls = "";
            public EzAccessResponse Read(EzAccess Access) { Calls += "R"; return new EzAccessResponse(); }
            public EzAccessResponse Write(EzAccess Access) { Calls += "W"; return new EzAccessResponse(); }
        }

        /// <summary>
        /// Runs a loopback service and EzEndpoint in a domain whose config file names the endpoint,
        /// as its host's would. Mono's WCF leaves a completed TransactionScope on the dispatch
        /// threads, so it all stays in that domain.
        /// </summary>
        public class Domain : MarshalByRefObject
        {
            public string Run(string uri)
            {
                var server = new Server();
                var host = new ServiceHost(server, new Uri(uri));
                // BasicHttpBinding at the base address matches the binding that the configuration
                // file names.
                host.AddServiceEndpoint(typeof(INorraDexServer), new BasicHttpBinding(), "");
                host.Open();
                try
                {
                    var ep = new EzEndpoint();
                    // EzEndpoint gets no address and reads it from this domain's configuration.
                    ep.Start();
                    // A null reply returns "no response", so the assertion shows it.
                    if (ep.Read(new EzAccess()) == null || ep.Write(new EzAccess()) == null)
                        return "no response";
                    ep.Stop();
                    return server.Calls;
                }
                finally
                {
                    // The host is closed in finally, even if the endpoint throws.
                    host.Close();
                }
            }
        }

        [Fact]
        public void Read_and_write_reach_the_service()
        {
            // Port 0 lets the system pick a free port. The listener is stopped so the service host
            // can bind to it.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            string uri = "http://127.0.0.1:" + port + "/NorraDex";
            string config = Path.GetTempFileName();
            AppDomain dom = null;
            try
            {
                // The contract is the interface's full name, and the address is the one the
                // service listens on.
                File.WriteAllText(config, "<configuration><system.serviceModel><client><endpoint address=\"" + uri +
                    "\" binding=\"basicHttpBinding\" contract=\"Lorraro.Pos.Api.Iface.INorraDexServer\" /></client></system.serviceModel></configuration>");
                // The new domain uses the written file as its configuration.
                dom = AppDomain.CreateDomain("EzEndpoint", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
                var d = (Domain)dom.CreateInstanceAndUnwrap(typeof(Domain).Assembly.FullName, typeof(Domain).FullName);
                Assert.Equal("RW", d.Run(uri));
            }
            finally
            {
                // dom stays null if the domain was never created, so there is nothing to unload.
                if (dom != null) AppDomain.Unload(dom);
                File.Delete(config);
            }
        }
    }
}
