/*
 * Tests the TCP server, the TCP transport, the transport provider and the UDP client on loopback.
 * Observers turn each callback into a string such as "state:Connected" or "data:ping" in an inbox,
 * and each test looks for the expected string on one side after acting on the other. Servers bind
 * port 0 and read the chosen port back from their socket. FreePort supplies a port with nothing
 * listening on it, for refused connections.
 */
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using Minonia.Transport;
using Minonia.Transport.TCP;
using Xunit;

namespace Minonia.Tests
{
    public class TransportTests
    {
        private class ServerObserver : ITcpServerObserver
        {
            public readonly Inbox<string> Events = new Inbox<string>();
            /// <summary>
            /// Holds the session of the most recent connect, which the tests use to send to or
            /// close the client that just connected.
            /// </summary>
            public int SessionId;
            /// <summary>
            /// Optional hook run inside the connect callback, so a test can act on a session before
            /// that callback returns.
            /// </summary>
            public System.Action<int> OnConnected;
            public void ClientConnectedCallback(object sender, TcpServerClientEventArgs e) { SessionId = e.SessionId; Events.Add("connected"); OnConnected?.Invoke(e.SessionId); }
            public void ClientDisconnectedCallback(object sender, TcpServerClientEventArgs e) => Events.Add("disconnected");
            public void DataSentCallback(object sender, TcpPayloadEventArgs e) { }
            public void DataReceivedCallback(object sender, TcpPayloadEventArgs e) => Events.Add("data:" + Encoding.ASCII.GetString(e.Payload));
        }

        private class ClientObserver : ITcpTransportObserver
        {
            public readonly Inbox<string> Events = new Inbox<string>();
            public void ConnectionStateChangedCallback(object sender, ConnectionStateChangedEventArgs e) => Events.Add("state:" + e.State);
            public void DataSentCallback(object sender, TcpDataTransferEventArgs e) { }
            public void DataReceivedCallback(object sender, TcpDataTransferEventArgs e) => Events.Add("data:" + Encoding.ASCII.GetString(e.Buffer));
            public void NetworkStateChangedCallback(object sender, NetworkStateChangedEventArgs e) { }
        }

        /// <summary>
        /// Binds a listener to port 0, reads the port the system assigned, and stops the listener,
        /// leaving nothing listening on that port.
        /// </summary>
        internal static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>A server on a port the system picks, so no other socket can take it first.</summary>
        private static TcpServer StartServer(ITcpServerObserver observer, out int port)
        {
            var server = new TcpServer(new IPEndPoint(IPAddress.Loopback, 0));
            server.RegisterObserver(observer);
            server.Start();
            port = ((IPEndPoint)server.ServerSocket.LocalEndPoint).Port;
            return server;
        }

        /// <summary>
        /// Returns the first loopback interface the system lists; First throws if there is none.
        /// </summary>
        internal static NetworkInterface Loopback()
            => NetworkInterface.GetAllNetworkInterfaces().First(n => n.NetworkInterfaceType == NetworkInterfaceType.Loopback);

        [Fact]
        public void TcpTransportAndServerExchangeDataAndReportDisconnectOnBothSides()
        {
            var serverObserver = new ServerObserver();
            using var server = StartServer(serverObserver, out int port);

            var clientObserver = new ClientObserver();
            using var client = new TcpTransport(IPAddress.Loopback);
            client.RegisterObserver(clientObserver);
            client.Connect(new IPEndPoint(IPAddress.Loopback, port));

            clientObserver.Events.Next(e => e == "state:Connected");
            serverObserver.Events.Next(e => e == "connected");

            client.SendAsync(Encoding.ASCII.GetBytes("ping"));
            serverObserver.Events.Next(e => e == "data:ping");
            server.SendAsync(serverObserver.SessionId, Encoding.ASCII.GetBytes("pong"));
            clientObserver.Events.Next(e => e == "data:pong");

            // A burst of numbered tokens reaches the server's observer in the order sent.
            var tokens = Enumerable.Range(0, 3000).Select(n => $"S{n:D7} ").ToList();
            // Each token is "S", seven digits and a space: nine ASCII characters.
            foreach (var token in tokens) client.SendAsync(Encoding.ASCII.GetBytes(token));
            // Data events may split or join tokens, so text is gathered until 3000 × 9 = 27000
            // characters have arrived, and then the joined text is compared.
            var received = new StringBuilder();
            while (received.Length < tokens.Count * 9) received.Append(serverObserver.Events.Next(e => e.StartsWith("data:")).Substring(5));
            Assert.Equal(string.Concat(tokens), received.ToString());

            // A second send made while a large one is still going out arrives after it.
            server.SendAsync(serverObserver.SessionId, new byte[16 << 20]);
            server.SendAsync(serverObserver.SessionId, Encoding.ASCII.GetBytes("tail"));
            // 16 << 20 is 16,777,216 zero bytes, plus the 4 of "tail", for 16,777,220 in all.
            // Chunk lengths are summed until that total, and the final chunk must end with "tail".
            // Each zero byte decodes to one ASCII character, so string length matches byte count.
            int total = 0;
            string last = "";
            while (total < (16 << 20) + 4) total += (last = clientObserver.Events.Next(e => e.StartsWith("data:")).Substring(5)).Length;
            Assert.EndsWith("tail", last);

            // A disconnect made by the client is reported on both sides: Disconnected on the
            // client, disconnected on the server.
            client.Disconnect();
            clientObserver.Events.Next(e => e == "state:Disconnected");
            serverObserver.Events.Next(e => e == "disconnected");
        }

        [Fact]
        public void ASessionClosedAtOnceOrWhileItsReceiveIsPendingDoesNotHurtTheNextOne()
        {
            var serverObserver = new ServerObserver();
            // The server reports a session closed from inside its own connect callback as
            // disconnected.
            using var server = new TcpServer(new IPEndPoint(IPAddress.Loopback, 0), 1);
            server.RegisterObserver(serverObserver);
            server.Start();
            int port = ((IPEndPoint)server.ServerSocket.LocalEndPoint).Port;
            // A session refused as soon as it is reported, before its first receive is posted.
            serverObserver.OnConnected = id => server.DisconnectClient(id);
            using (var refused = new TcpClient())
            {
                refused.Connect(IPAddress.Loopback, port);
                serverObserver.Events.Next(e => e == "disconnected");
            }
            // The hook is cleared so later sessions stay open until the loop closes them.
            serverObserver.OnConnected = null;
            // The closed session's receive may still be pending when the next client is accepted.
            for (int i = 0; i < 30; i++)
            {
                // Thirty rounds repeat close-then-accept, giving a pending receive on the closed
                // session repeated chances to overlap the next session.
                using var first = new TcpClient();
                first.Connect(IPAddress.Loopback, port);
                serverObserver.Events.Next(e => e == "connected");
                server.DisconnectClient(serverObserver.SessionId);
                using var second = new TcpClient();
                second.Connect(IPAddress.Loopback, port);
                // SessionId now refers to the second client, which must still receive its data
                // before it is closed.
                serverObserver.Events.Next(e => e == "connected");
                second.GetStream().Write(Encoding.ASCII.GetBytes("n" + i));
                serverObserver.Events.Next(e => e == "data:n" + i);
                server.DisconnectClient(serverObserver.SessionId);
            }
        }

        [Fact]
        public void UdpClientReportsASendThatFailsOnce()
        {
            using var client = new Minonia.Transport.UDP.UdpClient(new IPEndPoint(IPAddress.Loopback, 0), FreePort());
            // Each DataSent result is kept. 70000 bytes is above 65507, the most an IPv4 UDP
            // datagram can carry (65535 less 20 IP and 8 UDP header bytes), and exactly one
            // SocketSendError is expected.
            var results = new System.Collections.Generic.List<TransportResult>();
            client.DataSent += (s, e) => results.Add(e.Result);
            // Larger than a UDP datagram can be, so the socket refuses it.
            client.SendTo(new IPEndPoint(IPAddress.Loopback, FreePort()), new byte[70000]);
            Assert.Equal(new[] { TransportResult.SocketSendError }, results);
        }

        /// <summary>
        /// A second server on the port the first one holds must stay inactive after Start. The
        /// transport, built with that same endpoint, reports HostNotReachable when it connects
        /// there.
        /// </summary>
        [Fact]
        public void APortInUseLeavesTheServerInactiveAndTheClientNotReachable()
        {
            using var server = StartServer(new ServerObserver(), out int port);
            using var second = new TcpServer(new IPEndPoint(IPAddress.Loopback, port));
            second.Start();
            Assert.False(second.Active);

            var observer = new ClientObserver();
            using var client = new TcpTransport(new IPEndPoint(IPAddress.Loopback, port));
            client.RegisterObserver(observer);
            client.Connect(new IPEndPoint(IPAddress.Loopback, port));
            observer.Events.Next(e => e == "state:HostNotReachable");
        }

        /// <summary>
        /// A session closed by the server reaches the client as HostShutdown, unlike the
        /// Disconnected of its own Disconnect call, and leaves the client not connected.
        /// </summary>
        [Fact]
        public void ServerClosingASessionIsReportedToTheClientAsHostShutdown()
        {
            var serverObserver = new ServerObserver();
            using var server = StartServer(serverObserver, out int port);
            var clientObserver = new ClientObserver();
            using var client = new TcpTransport();
            client.RegisterObserver(clientObserver);
            client.Connect(new IPEndPoint(IPAddress.Loopback, port));
            serverObserver.Events.Next(e => e == "connected");

            server.DisconnectClient(serverObserver.SessionId);

            clientObserver.Events.Next(e => e == "state:HostShutdown");
            Assert.False(client.IsConnected);
        }

        /// <summary>
        /// The provider is built on the loopback interface and given the observer at Connect; it
        /// reports Connected, passes data both ways, and reports Disconnected after its own
        /// Disconnect.
        /// </summary>
        [Fact]
        public void TcpTransportProviderConnectsAndPassesDataAndStateToItsObserver()
        {
            var serverObserver = new ServerObserver();
            using var server = StartServer(serverObserver, out int port);

            var observer = new ClientObserver();
            using var provider = new TcpTransportProvider(Loopback());
            provider.Connect(new IPEndPoint(IPAddress.Loopback, port), observer);
            observer.Events.Next(e => e == "state:Connected");
            Assert.True(provider.IsConnected);

            provider.SendDataAsync(Encoding.ASCII.GetBytes("hello"));
            serverObserver.Events.Next(e => e == "data:hello");
            server.SendAsync(serverObserver.SessionId, Encoding.ASCII.GetBytes("world"));
            observer.Events.Next(e => e == "data:world");

            provider.Disconnect();
            observer.Events.Next(e => e == "state:Disconnected");
            Assert.False(provider.IsConnected);
        }

        /// <summary>
        /// Nothing listens on a FreePort port, so the connection is refused; it is reported as
        /// HostNotReachable, and the provider is left disconnected.
        /// </summary>
        [Fact]
        public void TcpTransportProviderReportsARefusedConnectionAsNotReachable()
        {
            var observer = new ClientObserver();
            using var provider = new TcpTransportProvider(Loopback());
            provider.Connect(new IPEndPoint(IPAddress.Loopback, FreePort()), observer);
            observer.Events.Next(e => e == "state:HostNotReachable");
            Assert.False(provider.IsConnected);
        }
    }
}
