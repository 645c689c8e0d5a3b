using System;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace brarenia.Tests
{
    /// <summary>
    /// Runs the stand-in server (stubs/StandInServer) on a free loopback port, one for the tests of
    /// the collection "StandIn": the connector keeps its server root in static fields.
    /// </summary>
    public class StandInFixture : IDisposable
    {
        public StandInServer.Server Server { get; }
        public int Port { get; }
        public string Url => "http://127.0.0.1:" + Port;

        public StandInFixture()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Server = new StandInServer.Server(AppDomain.CurrentDomain.BaseDirectory);
            Server.Start(Port);
        }

        public void Dispose()
        {
            Server.Stop();
        }
    }

    [CollectionDefinition("StandIn")]
    public class StandInCollection : ICollectionFixture<StandInFixture>
    {
    }
}
