using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Minonia.AES70.OcaCore.ControlClasses;
using Minonia.AES70.OcaCore.ControlDatatypes;
using Minonia.AES70.Ocp1;
using Minonia.Transport.TCP;
using MixerStandIn;
using Xunit;

namespace Minonia.Tests
{
    /// <summary>A stand-in mixer on 127.0.0.1 and gateways connected to it.</summary>
    public sealed class Mixer : IDisposable
    {
        public readonly MixerDevice Device;
        private readonly List<Ocp1Gateway> gateways = new List<Ocp1Gateway>();

        public Mixer()
        {
            // Port 0 gets a port chosen by the system, read back through Device.Port, so tests
            // that run side by side do not collide.
            Device = new MixerDevice(IPAddress.Loopback, 0);
            Device.Start();
        }

        public Ocp1Gateway Connect(Inbox<OcpConnectionState> states = null)
        {
            var gateway = new Ocp1Gateway(TransportTests.Loopback(), "127.0.0.1", Device.Port);
            gateways.Add(gateway);
            var connected = new Inbox<OcpConnectionState>();
            // The handler is attached before Connect, so Connecting is not missed. Every state
            // goes both to the local inbox this method waits on and to the caller's inbox, if one
            // was given.
            gateway.ConnectionStateChanged += (s, e) => { connected.Add(e.State); states?.Add(e.State); };
            gateway.Connect();
            connected.Next(s => s == OcpConnectionState.Connected);
            return gateway;
        }

        public void Dispose()
        {
            // Gateways are disconnected before the device goes away, so none sees the device close
            // first.
            foreach (var g in gateways) { g.Disconnect(); g.Dispose(); }
            Device.Dispose();
        }
    }

    public class GatewayTests
    {
        [Fact]
        public void GatewayReportsConnectingConnectedAndDisconnected()
        {
            using var mixer = new Mixer();
            var states = new Inbox<OcpConnectionState>();
            var gateway = mixer.Connect(states);
            // Connect has already waited for Connected, but states recorded every event from the
            // start, so Connecting comes first.
            Assert.Equal(OcpConnectionState.Connecting, states.Next());
            Assert.Equal(OcpConnectionState.Connected, states.Next());
            Assert.True(gateway.IsConnected);

            gateway.Disconnect();
            Assert.Equal(OcpConnectionState.Disconnected, states.Next());
            Assert.False(gateway.IsConnected);
        }

        [Fact]
        public void GatewayReportsARefusedPortAsNotReachable()
        {
            // Nothing listens on this port, so the connection is refused, which the gateway
            // reports as HostNotReachable.
            using var gateway = new Ocp1Gateway(TransportTests.Loopback(), "127.0.0.1", TransportTests.FreePort());
            var states = new Inbox<OcpConnectionState>();
            gateway.ConnectionStateChanged += (s, e) => states.Add(e.State);
            gateway.Connect();
            states.Next(s => s == OcpConnectionState.HostNotReachable);
            Assert.False(gateway.IsConnected);
        }

        [Fact]
        public async Task GatewayReportsAPeerThatStopsAnsweringAsLostHeartbeat()
        {
            using var mixer = new Mixer();
            var states = new Inbox<OcpConnectionState>();
            var gateway = mixer.Connect(states);
            // One round trip, so the stand-in's keep-alive answer has arrived before it goes quiet.
            await new OcaDeviceManager(gateway).GetDeviceName();
            // From here on the device answers nothing, keep-alives included.
            mixer.Device.Silent = true;
            // The stand-in states a 1 s keep-alive, so the gateway gives up after 3 s of silence.
            states.Next(s => s == OcpConnectionState.LostHeartbeat, 10000);
            Assert.False(gateway.IsConnected);
        }

        [Fact]
        public async Task ProxiesCallMethodsAndGetAndSetProperties()
        {
            using var mixer = new Mixer();
            var gateway = mixer.Connect();

            var deviceManager = new OcaDeviceManager(gateway);
            var name = await deviceManager.GetDeviceName();
            Assert.Equal((OcaStatus.OK, "MXE5 Stand-in"), (name.Status, name.Value));
            Assert.Equal("SN-0001", (await deviceManager.GetSerialNumber()).Value);
            Assert.Equal("MXE5", (await deviceManager.GetModelDescription()).Value.Name);

            // Find looks an object up by role and gives the ONo that the proxy sends to.
            var gain = new OcaGain(gateway, mixer.Device.Find("dsp/overlay/output_level/channel/3/level").ONo);
            Assert.Equal((OcaStatus.OK, -20f), await gain.SetGain(-20));
            Assert.Equal((OcaStatus.OK, -20f), await gain.GetGain());
            Assert.Equal((-80f, 12f), (gain.MinGain, gain.MaxGain));

            // No object 9 exists on the device, so the status comes back as BadONo in the response
            // field.
            var missing = new OcaGain(gateway, 9);
            Assert.Equal(OcaStatus.BadONo, (await missing.GetGain()).response);
        }

        [Fact]
        public async Task ASubscribedProxyFollowsASetFromAnotherController()
        {
            using var mixer = new Mixer();
            uint ono = mixer.Device.Find("dsp/overlay/input_level/channel/0/mute").ONo;
            var first = mixer.Connect();
            var watched = new OcaMute(first, ono);
            var changes = new Inbox<OcaMuteState>();
            // The subscription is made through the first gateway. The set comes through a second
            // gateway, so the change can only reach the first as a notification.
            Assert.Equal(OcaStatus.OK, await watched.AddPropertyChangedSubscription(new OcaSubscriptionManager(first)));
            // The handler reads watched.State, so the proxy must already hold the new state when
            // StateChanged is raised.
            watched.StateChanged += (s, e) => changes.Add(watched.State);

            var other = new OcaMute(mixer.Connect(), ono);
            Assert.Equal(OcaStatus.OK, (await other.SetState(OcaMuteState.Muted)).response);

            // The wait looks for Muted, because other changes could be reported first.
            Assert.Equal(OcaMuteState.Muted, changes.Next(s => s == OcaMuteState.Muted));
        }

        [Fact]
        public void GatewayRaisesEachNotificationOfOneMessage()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            using var gateway = new Ocp1Gateway(TransportTests.Loopback(), "127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
            var received = new Inbox<(uint, byte)>();
            // The first event parameter byte tells the two notifications apart.
            gateway.NotificationReceived += (s, e) => received.Add((e.Notification.TargetONo.Value, e.Notification.Parameters.EventData.EventParameters[0]));
            gateway.Connect();
            using var peer = listener.AcceptTcpClient();
            listener.Stop();

            var body = new List<byte>();
            foreach (var (ono, value) in new[] { (10001u, (byte)7), (10002u, (byte)9) })
            {
                var ntf = new Ocp1Notification(new OcaUInt32(), new OcaONo(ono), new OcaMethodID(3, 1),
                    new Ocp1NtfParams(new OcaUInt8(2), new OcaBlob(), new Ocp1EventData(new OcaEvent(new OcaONo(ono), new OcaEventID(1, 1)), new[] { value })));
                // Each notification was built with a size of 0, so its size field is set to its
                // encoded size before encoding.
                ntf.NotificationSize.Value = (uint)ntf.EncodedSize;
                body.AddRange(ntf.Encode());
            }
            // One header covers both items: MessageSize is the header size plus the body, and
            // MessageCount is 2.
            var header = new Ocp1Header { ProtocolVersion = 1, MessageSize = Ocp1Header.OCP1_HEADER_SIZE + body.Count, MessageType = OcpMessageType.Notification, MessageCount = 2 };
            peer.GetStream().Write(header.Encode().Concat(body).ToArray());

            Assert.Equal((10001u, (byte)7), received.Next());
            Assert.Equal((10002u, (byte)9), received.Next());
        }

        /// <summary>A gateway connected to a raw peer on 127.0.0.1 that answers only what the test writes.</summary>
        private static (Ocp1Gateway, TcpClient) ConnectToRawPeer()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var gateway = new Ocp1Gateway(TransportTests.Loopback(), "127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
            var states = new Inbox<OcpConnectionState>();
            gateway.ConnectionStateChanged += (s, e) => states.Add(e.State);
            gateway.Connect();
            // Connect returns before the connection is accepted here. The listener is stopped
            // after one accept, and the method waits for Connected. The caller owns and disposes
            // both the gateway and the peer.
            var peer = listener.AcceptTcpClient();
            listener.Stop();
            states.Next(s => s == OcpConnectionState.Connected);
            return (gateway, peer);
        }

        private static byte[] Message(OcpMessageType type, params OcaDatatypesBase[] items)
        {
            var body = items.SelectMany(i => i.Encode()).ToList();
            // MessageCount is the number of items. Each item must already hold its own size field.
            var header = new Ocp1Header { ProtocolVersion = 1, MessageSize = Ocp1Header.OCP1_HEADER_SIZE + body.Count, MessageType = type, MessageCount = (ushort)items.Length };
            return header.Encode().Concat(body).ToArray();
        }

        [Fact]
        public async Task GatewayMatchesEachResponseOfOneMessage()
        {
            var (gateway, peer) = ConnectToRawPeer();
            using (gateway)
            using (peer)
            {
                var first = gateway.SendCommandAsync(new OcaONo(1), new OcaMethodID(3, 4), new Ocp1OutboundParameters(0));
                // Both commands are sent before any answer arrives. Their handles are 1 and 2.
                var second = gateway.SendCommandAsync(new OcaONo(1), new OcaMethodID(3, 4), new Ocp1OutboundParameters(0));
                // Handles count from 1 on a new connection; both answers come in one message.
                var responses = new[] { 1u, 2u }.Select(h => new Ocp1Response(new OcaUInt32(), new OcaUInt32(h), OcaStatus.OK, new Ocp1Parameters(new OcaUInt8(1), new byte[] { (byte)h })))
                    .Select(r => { r.ResponseSize.Value = (uint)r.EncodedSize; return r; }).ToArray();
                peer.GetStream().Write(Message(OcpMessageType.Response, responses));

                Assert.True(Task.WaitAll(new Task[] { first, second }, 3000));
                // The response with handle 2 carries byte 2, and it completes the second command.
                Assert.Equal((byte)2, (await second).Parameters.Parameters[0]);
            }
        }

        [Fact]
        public async Task GatewayEndsACommandOnNoConnectionOnAnswerTimeoutAndOnDisconnect()
        {
            using var unconnected = new Ocp1Gateway(TransportTests.Loopback(), "127.0.0.1", TransportTests.FreePort());
            // A gateway that never connected refuses to send and throws InvalidOperationException.
            await Assert.ThrowsAsync<InvalidOperationException>(() => unconnected.SendCommandAsync(new OcaONo(1), new OcaMethodID(3, 4), new Ocp1OutboundParameters(0)));

            var (gateway, peer) = ConnectToRawPeer();
            using (gateway)
            using (peer)
            {
                // The peer never answers: the 5 s answer timeout gives the command up.
                var unanswered = gateway.SendCommandAsync(new OcaONo(1), new OcaMethodID(3, 4), new Ocp1OutboundParameters(0));
                // The 8 s bound sits above the 5 s answer timeout.
                Assert.True(Task.WhenAny(unanswered, Task.Delay(8000)).Result == unanswered);
                // The timeout cancels the command but leaves the connection up.
                Assert.True(unanswered.IsCanceled && gateway.IsConnected);

                var pending = gateway.SendCommandAsync(new OcaONo(1), new OcaMethodID(3, 4), new Ocp1OutboundParameters(0));
                // Disconnect must cancel the command that is still pending, within 2 s.
                gateway.Disconnect();
                Assert.True(Task.WhenAny(pending, Task.Delay(2000)).Result == pending);
                Assert.True(pending.IsCanceled);
            }
        }

        [Fact]
        public void Ocp1ServerClientJoinsAMessageSplitAcrossReadsAndRaisesItsNotifications()
        {
            var client = new Ocp1Client(null, new IPEndPoint(IPAddress.Loopback, 5000), 1);
            var received = new Inbox<string>();
            client.CommandReceived += (s, e) => received.Add("command " + e.Command.TargetONo.Value);
            client.NotificationReceived += (s, e) => received.Add("notification " + e.Notification.TargetONo.Value);

            var command = new Ocp1Command(new OcaUInt32(), new OcaUInt32(1), new OcaONo(10001), new OcaMethodID(4, 2), new Ocp1Parameters(new OcaUInt8(0), new byte[0]));
            command.CommandSize.Value = (uint)command.EncodedSize;
            var notification = new Ocp1Notification(new OcaUInt32(), new OcaONo(10002), new OcaMethodID(3, 1),
                new Ocp1NtfParams(new OcaUInt8(2), new OcaBlob(), new Ocp1EventData(new OcaEvent(new OcaONo(10002), new OcaEventID(1, 1)), new byte[] { 1 })));
            notification.NotificationSize.Value = (uint)notification.EncodedSize;
            var stream = Message(OcpMessageType.Command, command).Concat(Message(OcpMessageType.Notification, notification)).ToArray();
            // The split falls 5 bytes into the second message, inside its 10-byte header. The
            // first read holds the whole command message plus part of the notification's header.
            int split = Message(OcpMessageType.Command, command).Length + 5;

            // Each read is handed in separately. The client must keep the partial header until the
            // rest arrives.
            client.ProcessIncomingMessage(new TcpPayloadEventArgs(null, stream.Take(split).ToArray(), 1));
            client.ProcessIncomingMessage(new TcpPayloadEventArgs(null, stream.Skip(split).ToArray(), 1));

            // The command is raised first, then the notification completed by the second read.
            Assert.Equal("command 10001", received.Next());
            Assert.Equal("notification 10002", received.Next());
        }

        [Fact]
        public async Task RootBlockFindsAnObjectByRole()
        {
            using var mixer = new Mixer();
            // ONo 100 is the block that the search starts from.
            var block = new OcaBlock(mixer.Connect(), 100);
            const string role = "dsp/overlay/zone_mixer/zone/2/input/5/pan_balance";

            // Exact role match, with an empty class ID and default flags. The match still carries
            // the ONo, role and class identification.
            var result = await block.FindObjectsByRoleRecursive(new OcaString(role), OcaStringComparisonType.Exact,
                new OcaClassID(), new OcaObjectSearchResultFlags());

            Assert.Equal(OcaStatus.OK, result.Status);
            var match = Assert.Single(result.Match);
            Assert.Equal(mixer.Device.Find(role).ONo, match.ONo.Value);
            Assert.Equal(role, match.Role.Value);
            // The pan_balance object reports class ID 1.1.1.6.
            Assert.Equal("1.1.1.6", string.Join(".", match.ClassIdentification.ClassID.Fields.Select(f => f.Value)));
        }

        [Fact]
        public void Ocp1ServerAnswersAKeepAlive()
        {
            using var server = new Ocp1Server();
            server.StartServer();
            try
            {
                using var client = new TcpClient();
                // The server started with no arguments is reached on port 1234.
                client.Connect(IPAddress.Loopback, 1234);
                var stream = client.GetStream();
                stream.ReadTimeout = 5000;
                var keepAlive = new Ocp1KeepAlive(5, false).Encode();
                stream.Write(keepAlive);

                var answer = new byte[keepAlive.Length];
                int read = 0;
                while (read < answer.Length) read += stream.Read(answer, read, answer.Length - read);
                // The answer must equal the sent keep-alive byte for byte.
                Assert.Equal(keepAlive, answer);
            }
            finally
            {
                // The finally stops the server even when an assert fails, which frees port 1234
                // for other tests.
                server.StopServer();
            }
        }
    }
}
