// The loopback TCP listener of the SMTP and door-lock encoder stand-ins (see Program.cs): it takes
// every connection and hands it to the stand-in's Session on the thread pool.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace OutsideServices
{
    public abstract class CTcpStandIn : IDisposable
    {
        private readonly TcpListener _Listener;

        protected CTcpStandIn(int iPort)
        {
            _Listener = new TcpListener(IPAddress.Loopback, iPort);
        }

        public int Port { get { return ((IPEndPoint)_Listener.LocalEndpoint).Port; } }

        public void Start()
        {
            _Listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient Client;
                    try { Client = _Listener.AcceptTcpClient(); } catch { return; }
                    ThreadPool.QueueUserWorkItem(_ => Session(Client));
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _Listener.Stop();
        }

        protected abstract void Session(TcpClient Client);
    }
}
