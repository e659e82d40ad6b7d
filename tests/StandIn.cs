using System;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using KNmPaturBD;
using KNmPaturWCF;
using Xunit;

namespace KNmPaturBD.Tests
{
    /// <summary>
    /// Hosts the stand-in application server on a free loopback port.
    /// </summary>
    public sealed class StandIn : IDisposable
    {
        public const string User = "admin", Password = "secreto";
        public readonly int Port;
        private ServiceHost host;

        public StandIn()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Start();
        }

        public void Start()
        {
            host = KNmPaturWCFService.Start(Port, User, Password);
        }

        public void Stop()
        {
            host.Abort();
        }

        public void Dispose()
        {
            Stop();
        }

        /// <summary>
        /// Connects as the COM client does: Set_Appserver, then ProgramLogin.
        /// </summary>
        public KNmPatur Connect()
        {
            KNmPatur patur = new KNmPatur();
            patur.Set_Appserver("127.0.0.1", Port.ToString());
            object dataOut;
            string error;
            Assert.Equal(0, patur.ProgramLogin(new object[] { User, Password }, out dataOut, out error));
            return patur;
        }
    }
}
