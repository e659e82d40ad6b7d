using System;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using KNmPaturBD;
using KNmPaturWCF;
using Xunit;

// Mono's configuration system is not thread-safe while ServiceHosts and channels load it, so the
// test classes run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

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
        /// Creates a KNmPatur and calls Set_Appserver. Mono's net.tcp listener can lose a client that
        /// connects while it is still ending the previous session, and that client then waits for
        /// ever, so each connection waits a moment first.
        /// </summary>
        public KNmPatur Open()
        {
            Thread.Sleep(300);
            KNmPatur patur = new KNmPatur();
            patur.Set_Appserver("127.0.0.1", Port.ToString());
            return patur;
        }

        /// <summary>
        /// Connects as the COM client does: Set_Appserver, then ProgramLogin.
        /// </summary>
        public KNmPatur Connect()
        {
            KNmPatur patur = Open();
            object dataOut;
            string error;
            Assert.Equal(0, patur.ProgramLogin(new object[] { User, Password }, out dataOut, out error));
            return patur;
        }
    }
}
