using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using Minonia.AES70.Discovery;
using Minonia.Transport;
using Minonia.Transport.UDP;
using MixerStandIn;
using Xunit;

namespace Minonia.Tests
{
    /// <summary>
    /// The project's test host: network namespace mxe5dev (device side 10.77.0.2) reached through
    /// the host-side veth mxe5h (10.77.0.1), made by tests/netns.sh.
    /// </summary>
    public static class TestHost
    {
        public const string Namespace = "mxe5dev", DeviceAddress = "10.77.0.2";

        /// <summary>
        /// Single throws when no adapter, or more than one, is named mxe5h. Tests therefore fail at
        /// once if the namespace and veth pair have not been set up.
        /// </summary>
        public static NetworkInterface Adapter => NetworkInterface.GetAllNetworkInterfaces().Single(n => n.Name == "mxe5h");

        public static Process Start(params string[] command)
        {
            // Standard output is redirected so callers can read the child's lines: AdvertisedMixer
            // reads "listening" and the UDP test reads "ready". Redirection needs UseShellExecute
            // to be false.
            var start = new ProcessStartInfo("ip") { RedirectStandardOutput = true, UseShellExecute = false };
            // Each word is added to ArgumentList on its own, so nothing needs quoting. The Python
            // script below, newlines included, reaches python3 as a single argument.
            foreach (var word in new[] { "netns", "exec", Namespace }.Concat(command)) start.ArgumentList.Add(word);
            return Process.Start(start);
        }
    }

    /// <summary>The stand-in mixer as a program in the test host, advertised by mDNS.</summary>
    public sealed class AdvertisedMixer : IDisposable
    {
        private readonly Process process;

        public AdvertisedMixer(string instance, int port, bool silent = false)
        {
            process = TestHost.Start(new[] { "dotnet", typeof(MixerDevice).Assembly.Location, TestHost.DeviceAddress, port.ToString(), "--mdns", instance }
                .Concat(silent ? new[] { "--silent" } : new string[0]).ToArray());
            Assert.Contains("listening", process.StandardOutput.ReadLine());
        }

        /// <summary>Stops it as Ctrl+C does: it says goodbye first.</summary>
        public void Stop()
        {
            // kill is waited on so that SIGTERM has been delivered before the wait starts. The
            // assert fails if the process has not left within 10 s.
            Process.Start("kill", new[] { "-TERM", process.Id.ToString() }).WaitForExit();
            Assert.True(process.WaitForExit(10000));
        }

        /// <summary>
        /// The signal is named without its dash: "STOP" becomes `kill -STOP &lt;pid&gt;`. STOP
        /// freezes the process without running any handler, and CONT lets it go on.
        /// </summary>
        public void Signal(string signal) => Process.Start("kill", new[] { "-" + signal, process.Id.ToString() }).WaitForExit();

        public void Dispose()
        {
            // Process.Kill ends it at once with no goodbye. The HasExited check skips a process
            // that Stop has already ended, so a test may call Stop and still dispose.
            if (!process.HasExited) process.Kill();
            process.WaitForExit();
        }
    }

    public class DiscoveryTests : IDisposable
    {
        private readonly Inbox<OmneoDevice> added = new Inbox<OmneoDevice>();
        private readonly Inbox<OmneoDevice> removed = new Inbox<OmneoDevice>();
        /// <summary>
        /// Each CacheChanged event is kept as an array of host names taken at that moment, so later
        /// checks see the cache as it was when the event was raised.
        /// </summary>
        private readonly Inbox<string[]> cache = new Inbox<string[]>();

        public DiscoveryTests()
        {
            DiscoveryManager.Initialize(TestHost.Adapter);
            DiscoveryManager.OmneoBrowser.DeviceAdded += HandleAdded;
            DiscoveryManager.OmneoBrowser.DeviceRemoved += HandleRemoved;
            DiscoveryManager.OmneoBrowser.CacheChanged += HandleCacheChanged;
        }

        private void HandleAdded(object sender, OmneoDeviceEventArgs e) => added.Add(e.Device);
        private void HandleRemoved(object sender, OmneoDeviceEventArgs e) => removed.Add(e.Device);
        private void HandleCacheChanged(object sender, System.Collections.Generic.List<OmneoDevice> e) => cache.Add(e.Select(d => d.HostName).ToArray());

        public void Dispose()
        {
            DiscoveryManager.StopDiscovery();
            DiscoveryManager.OmneoBrowser.DeviceAdded -= HandleAdded;
            DiscoveryManager.OmneoBrowser.DeviceRemoved -= HandleRemoved;
            DiscoveryManager.OmneoBrowser.CacheChanged -= HandleCacheChanged;
        }

        [Fact]
        public void DiscoversAndIdentifiesAnAdvertisedDevice()
        {
            using var mixer = new AdvertisedMixer("MXE5 Test A", 41001);
            DiscoveryManager.StartDiscovery();

            var device = added.Next(d => d.HostName == "MXE5 Test A", 10000);
            Assert.Equal(("MXE5 Stand-in", "MXE5", "SN-0001", "10.77.0.2", (ushort)41001),
                (device.DeviceName, device.Model, device.SerialNumber, device.IPAddress, device.Port));
            cache.Next(c => c.Contains("MXE5 Test A"));
            // The second argument of GetDevice picks the key: true looks up by host name and false
            // by device name. Both lookups give the same object.
            Assert.Same(device, DiscoveryManager.GetDevice("MXE5 Test A", true));
            Assert.Same(device, DiscoveryManager.GetDevice("MXE5 Stand-in", false));

            // Starting again while discovery is running keeps it running. Within 1.5 s it must
            // raise no further add, and the cache must keep exactly one entry.
            DiscoveryManager.StartDiscovery();
            Assert.True(DiscoveryManager.IsRunning);
            Assert.True(added.None(d => true, 1500));
            Assert.Single(DiscoveryManager.Cache);
        }

        [Fact]
        public void AGoodbyeRemovesTheDeviceAndStoppingEmptiesTheCache()
        {
            using var leaving = new AdvertisedMixer("MXE5 Test B", 41002);
            using var staying = new AdvertisedMixer("MXE5 Test C", 41003);
            DiscoveryManager.StartDiscovery();
            cache.Next(c => c.Contains("MXE5 Test B") && c.Contains("MXE5 Test C"), 10000);

            // The goodbye sent on SIGTERM must take B out of the cache while C stays. Once
            // removed, B is no longer found by host name.
            leaving.Stop();
            cache.Next(c => !c.Contains("MXE5 Test B") && c.Contains("MXE5 Test C"), 10000);
            Assert.Null(DiscoveryManager.GetDevice("MXE5 Test B", true));

            // Stopping discovery must empty the cache and clear IsRunning, not just end browsing.
            DiscoveryManager.StopDiscovery();
            Assert.Empty(DiscoveryManager.Cache);
            Assert.False(DiscoveryManager.IsRunning);
        }

        [Fact]
        public void ADeviceWhoseOcp1PortStopsAnsweringTimesOutAndIsRemoved()
        {
            using var mixer = new AdvertisedMixer("MXE5 Test D", 41004);
            DiscoveryManager.StartDiscovery();
            added.Next(d => d.HostName == "MXE5 Test D", 10000);

            // Frozen, the device accepts connections but answers nothing; the 30 s refresh
            // identifies it again and times out after 3 s.
            mixer.Signal("STOP");
            // The finally sends CONT even when the wait below fails, so the process is never left
            // frozen.
            try
            {
                // The 45 s wait covers the 30 s refresh plus the 3 s identify timeout, with room
                // to spare.
                Assert.Equal("MXE5 Test D", removed.Next(d => true, 45000).HostName);
                Assert.Null(DiscoveryManager.GetDevice("MXE5 Test D", true));
            }
            finally
            {
                mixer.Signal("CONT");
            }

            // The same instance name, advertised again, is found and identified again.
            mixer.Dispose();
            // The first process has been killed. The new port 41005 shows that the device was
            // identified afresh, because the reported Port changes.
            using var again = new AdvertisedMixer("MXE5 Test D", 41005);
            Assert.Equal(41005, added.Next(d => d.HostName == "MXE5 Test D", 10000).Port);
        }

        private class UdpObserver : IUdpTransportObserver
        {
            public readonly Inbox<string> Received = new Inbox<string>();
            public void DataSentCallback(object sender, UdpDataTransferEventArgs e) { }
            public void DataReceivedCallback(object sender, UdpDataTransferEventArgs e)
            {
                // Only BytesTransferred bytes are decoded, because the buffer may be longer than
                // the datagram. Each entry reads "<sender address> <text>".
                Received.Add(e.RemoteEP.Address + " " + Encoding.ASCII.GetString(e.Buffer, 0, e.BytesTransferred));
                // A handler that fails must not stop the transport from receiving.
                throw new InvalidOperationException("observer failed");
            }
            public void NetworkStateChangedCallback(object sender, NetworkStateChangedEventArgs e) { }
        }

        [Fact]
        public void AnIdentifierThatTimesOutDoesNotAlsoReportIdentified()
        {
            // A peer on 127.0.0.1 that accepts and never answers.
            var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Port 0 lets the system choose a free port, which is read back from LocalEndpoint.
            var device = new OmneoDevice { HostName = "silent", IPAddress = "127.0.0.1", Port = (ushort)((IPEndPoint)listener.LocalEndpoint).Port };
            var outcome = new Inbox<string>();
            using var identifier = new OmneoDeviceIdentifier(TransportTests.Loopback(), device, 500);
            identifier.TimedOut += (s, e) => outcome.Add("timed out");
            identifier.Identified += (s, e) => outcome.Add("identified");
            // The connection is accepted only after both handlers are attached. The listener is
            // then stopped, because no second connection is needed.
            using var peer = listener.AcceptTcpClient();
            listener.Stop();

            // The only outcome must be the timeout. No "identified" may follow within 1.5 s.
            Assert.Equal("timed out", outcome.Next());
            Assert.True(outcome.None(o => true, 1500));
        }

        [Fact]
        public void UdpTransportProviderTalksToTheTestHostAndReceivesAJoinedGroup()
        {
            // In the test host: echo one datagram back, and send it on to group 239.77.0.1 too.
            const string peer = "import socket\n"
                + "s = socket.socket(socket.AF_INET, socket.SOCK_DGRAM); s.bind(('10.77.0.2', 41010)); print('ready', flush=True)\n"
                + "data, sender = s.recvfrom(1500); s.sendto(b'echo ' + data, sender)\n"
                + "s.setsockopt(socket.IPPROTO_IP, socket.IP_MULTICAST_IF, socket.inet_aton('10.77.0.2'))\n"
                + "s.sendto(b'group ' + data, ('239.77.0.1', sender[1]))\n";
            using var python = TestHost.Start("python3", "-c", peer);
            // "ready" is printed after bind, so the ping is not sent before the peer's socket
            // exists.
            Assert.Equal("ready", python.StandardOutput.ReadLine());

            var observer = new UdpObserver();
            // The provider sends to remote port 41010 and receives on 41011. The peer replies to
            // the sender's port and sends the group copy to that same port (sender[1]), so both
            // datagrams reach this transport.
            using var transport = new UdpTransportProvider(TestHost.Adapter, 41010) { LocalPort = 41011 };
            transport.JoinMulticastGroup(IPAddress.Parse("239.77.0.1"));
            Assert.True(transport.Connect(observer));
            transport.SendDataAsync(TestHost.DeviceAddress, Encoding.ASCII.GetBytes("ping"));

            // Both datagrams arrive in order even though the observer throws on each one, so
            // receiving goes on after a failing handler.
            Assert.Equal("10.77.0.2 echo ping", observer.Received.Next());
            Assert.Equal("10.77.0.2 group ping", observer.Received.Next());
            // The script ends after its second send, so its exit shows both datagrams were sent.
            Assert.True(python.WaitForExit(5000));
        }
    }
}
