// Stand-in for the MXE5 mixer (a device, not rebuilt): a small OCP.1 server with real state,
// written for this project's tests and example. It holds the device manager, the subscription
// manager, the root block and one worker object per role path that the MXE5 module registers.
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;

namespace MixerStandIn
{
    /// <summary>One property: its getter and setter method indexes, current value and limits.</summary>
    public sealed class Property
    {
        public ushort Level, Index, Getter, Setter;
        public byte[] Value, Min, Max;
    }

    /// <summary>One OCA object of the stand-in.</summary>
    public sealed class DeviceObject
    {
        public uint ONo;
        public string ClassId;
        public string Role = "";
        public readonly List<Property> Properties = new List<Property>();

        public DeviceObject Add(ushort level, ushort index, ushort getter, ushort setter, byte[] value, byte[] min = null, byte[] max = null)
        {
            Properties.Add(new Property { Level = level, Index = index, Getter = getter, Setter = setter, Value = value, Min = min, Max = max });
            return this;
        }
    }

    public sealed class MixerDevice : IDisposable
    {
        private const byte CommandNR = 0, Command = 1, Notification = 2, Response = 3, KeepAlive = 4;
        private const byte OK = 0, BadONo = 5, ParameterError = 6, NotImplemented = 8;
        private const uint DeviceManagerONo = 1, SubscriptionManagerONo = 4, RootBlockONo = 100;

        private readonly TcpListener listener;
        private readonly ConcurrentDictionary<uint, DeviceObject> objects = new ConcurrentDictionary<uint, DeviceObject>();
        private readonly ConcurrentDictionary<Connection, byte> connections = new ConcurrentDictionary<Connection, byte>();
        private readonly object stateLock = new object();
        private uint nextONo = 10000;

        /// <summary>Interval, in seconds, that this device states in its keep-alives.</summary>
        public ushort KeepAliveSeconds { get; }
        /// <summary>While true, the device reads but answers nothing, like a hung device.</summary>
        public bool Silent { get; set; }
        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        public MixerDevice(IPAddress address, int port, string deviceName = "MXE5 Stand-in",
            string serialNumber = "SN-0001", ushort keepAliveSeconds = 1)
        {
            KeepAliveSeconds = keepAliveSeconds;
            listener = new TcpListener(address, port);
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);

            Register(new DeviceObject { ONo = DeviceManagerONo, ClassId = "1.3.1", Role = "DeviceManager" }
                .Add(3, 1, 2, 0, new byte[] { 0, 0x00, 0x1B, 0x66, 0x4D, 0x58, 0x45, 0x35 })
                .Add(3, 2, 3, 0, new WireWriter().String(serialNumber).ToArray())
                .Add(3, 3, 6, 0, new WireWriter().String("Stand-in").String("MXE5").String("1.0").ToArray())
                .Add(3, 4, 4, 5, new WireWriter().String(deviceName).ToArray()));
            Register(new DeviceObject { ONo = SubscriptionManagerONo, ClassId = "1.3.4", Role = "SubscriptionManager" }
                .Add(3, 2, 7, 0, new WireWriter().U16(0).ToArray()));
            Register(new DeviceObject { ONo = RootBlockONo, ClassId = "1.1.3", Role = "Root" });
            foreach (var (role, classId) in Roles()) AddWorker(role, classId);
        }

        /// <summary>Every role path that the MXE5 module can register, with the class it wraps.</summary>
        public static IEnumerable<(string Role, string ClassId)> Roles()
        {
            const string gain = "1.1.1.5", mute = "1.1.1.2", pan = "1.1.1.6", boolean = "1.1.1.1.1", sensor = "1.1.2.1.1";
            for (int i = 0; i < 12; i++)
            {
                yield return ($"fixed/gain_input/{i}", gain);
                yield return ($"fixed/phantom_power_input/{i}", boolean);
            }
            foreach (int i in Enumerable.Range(0, 12).Concat(Enumerable.Range(16, 24)))
            {
                yield return ($"dsp/overlay/input_pilot_detection/channel/{i}/bypass", boolean);
                yield return ($"dsp/overlay/input_pilot_detection/channel/{i}/threshold_indication", sensor);
            }
            foreach (var block in new[] { "input_level", "output_level" })
                for (int i = 0; i < 24; i++)
                {
                    yield return ($"dsp/overlay/{block}/channel/{i}/level", gain);
                    yield return ($"dsp/overlay/{block}/channel/{i}/mute", mute);
                    yield return ($"dsp/overlay/{block}/channel/{i}/polarity", boolean);
                }
            for (int i = 0; i < 100; i++)
            {
                yield return ($"virtual/analog/{i}", "1.1.1.1.10");
                yield return ($"virtual/logic/{i}", boolean);
            }
            for (int z = 0; z < 24; z++)
            {
                string zone = $"dsp/overlay/zone_mixer/zone/{z}";
                yield return ($"{zone}/level", gain);
                yield return ($"{zone}/mute", mute);
                for (int b = 0; b < 8; b++)
                    foreach (var side in new[] { "mono_or_left", "right" })
                    {
                        yield return ($"{zone}/bus/{b}/{side}/level", gain);
                        yield return ($"{zone}/bus/{b}/{side}/mute", mute);
                    }
                for (int i = 0; i < 26; i++)
                {
                    yield return ($"{zone}/input/{i}/level", gain);
                    yield return ($"{zone}/input/{i}/mute", mute);
                    yield return ($"{zone}/input/{i}/pan_balance", pan);
                }
            }
        }

        private void AddWorker(string role, string classId)
        {
            var o = new DeviceObject { ONo = nextONo++, ClassId = classId, Role = role };
            byte[] F(float v) => new WireWriter().F32(v).ToArray();
            switch (classId)
            {
                case "1.1.1.5": o.Add(4, 1, 1, 2, F(0), F(role.StartsWith("fixed/") ? 0 : -80), F(role.StartsWith("fixed/") ? 60 : 12)); break; // OcaGain, dB
                case "1.1.1.6": o.Add(4, 1, 1, 2, F(0), F(-1), F(1)); break;        // OcaPanBalance
                case "1.1.1.2": o.Add(4, 1, 1, 2, new byte[] { 2 }); break;         // OcaMute, Unmuted
                case "1.1.1.1.1": o.Add(5, 1, 1, 2, new byte[] { 0 }); break;       // OcaBooleanActuator
                case "1.1.2.1.1": o.Add(5, 1, 1, 0, new byte[] { 0 }).Add(3, 1, 1, 0, new byte[] { 1 }); break; // OcaBooleanSensor, reading state Valid
                case "1.1.1.1.10": o.Add(5, 1, 1, 2, F(0), F(-32768), F(32767)); break; // OcaFloat32Actuator
            }
            Register(o);
        }

        private void Register(DeviceObject o) => objects[o.ONo] = o;

        public DeviceObject Find(string role) => objects.Values.FirstOrDefault(o => o.Role == role);

        /// <summary>Current value bytes of an object's first property.</summary>
        public byte[] Value(string role) { lock (stateLock) return Find(role).Properties[0].Value; }

        /// <summary>Changes a sensor's reading, then notifies subscribers as a Set does.</summary>
        public void SetReading(string role, bool reading)
        {
            var o = Find(role);
            lock (stateLock) o.Properties[0].Value = new[] { reading ? (byte)1 : (byte)0 };
            NotifyChanged(o, o.Properties[0]);
        }

        public void Start()
        {
            listener.Start();
            _ = AcceptLoop();
        }

        private async Task AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try { client = await listener.AcceptTcpClientAsync(); }
                catch (Exception) { return; }
                var connection = new Connection(this, client);
                connections[connection] = 0;
                _ = connection.Run();
            }
        }

        public void Dispose()
        {
            listener.Stop();
            foreach (var c in connections.Keys) c.Close();
        }

        /// <summary>Handles one command; returns the status and the response parameters.</summary>
        private (byte Status, byte Count, byte[] Parameters) Execute(Connection from, uint ono, ushort level, ushort index, WireReader p)
        {
            if (!objects.TryGetValue(ono, out var o)) return (BadONo, 0, Array.Empty<byte>());

            if (level == 1 && index == 1) return (OK, 1, new WireWriter().ClassId(o.ClassId, 2).ToArray());
            if (level == 1 && index == 5) return (OK, 1, new WireWriter().String(o.Role).ToArray());
            if (ono == SubscriptionManagerONo && level == 3 && (index == 1 || index == 2))
                return (Subscribe(from, p, index == 1), 0, Array.Empty<byte>());
            if (ono == RootBlockONo && level == 3 && index == 18) return FindByRole(p);

            foreach (var prop in o.Properties)
            {
                if (prop.Level != level) continue;
                if (prop.Getter == index)
                    lock (stateLock)
                    {
                        var w = new WireWriter().Bytes(prop.Value);
                        if (prop.Min == null) return (OK, 1, w.ToArray());
                        return (OK, 3, w.Bytes(prop.Min).Bytes(prop.Max).ToArray());
                    }
                if (prop.Setter == index && prop.Setter != 0)
                {
                    if (p.Remaining != prop.Value.Length) return (ParameterError, 0, Array.Empty<byte>());
                    lock (stateLock) prop.Value = p.Rest();
                    NotifyChanged(o, prop);
                    return (OK, 0, Array.Empty<byte>());
                }
            }
            return (NotImplemented, 0, Array.Empty<byte>());
        }

        /// <summary>AddSubscription (3.1) / RemoveSubscription (3.2): event, method[, context, mode, address].</summary>
        private byte Subscribe(Connection from, WireReader p, bool add)
        {
            var s = new Subscription { EmitterONo = p.U32(), EventLevel = p.U16(), EventIndex = p.U16(), TargetONo = p.U32(), MethodLevel = p.U16(), MethodIndex = p.U16() };
            lock (from.Subscriptions)
            {
                from.Subscriptions.RemoveAll(x => x.SameAs(s));
                if (!add) return OK;
                // Only the subscriber context is read after the method ID. The delivery mode and
                // destination information that AES70's AddSubscription carries are left unread,
                // and notifications always go back over the connection that subscribed.
                s.Context = p.Bytes(p.U16());
                from.Subscriptions.Add(s);
            }
            return OK;
        }

        /// <summary>FindObjectsByRoleRecursive (3.18): name, comparison type, class ID, result flags.</summary>
        private (byte, byte, byte[]) FindByRole(WireReader p)
        {
            string name = p.String();
            byte comparison = p.U8();
            int fieldCount = p.U16();
            string classId = string.Join(".", Enumerable.Range(0, fieldCount).Select(_ => p.U16()));
            // Only exact name comparison (type 0) is supported. AES70's other string comparison
            // types, such as substring or case-insensitive matches, get NotImplemented here.
            if (comparison != 0) return (NotImplemented, 0, Array.Empty<byte>());

            var found = objects.Values.Where(o => o.Role == name && (fieldCount == 0 || o.ClassId == classId) && o.ONo != RootBlockONo).ToList();
            var w = new WireWriter().U16((ushort)found.Count);
            foreach (var o in found)
                w.U32(o.ONo).ClassId(o.ClassId, 2).U16(1).U32(RootBlockONo).String(o.Role).String("");
            return (OK, 1, w.ToArray());
        }

        /// <summary>Sends every subscriber of the object a property-changed notification.</summary>
        private void NotifyChanged(DeviceObject o, Property prop)
        {
            byte[] value;
            lock (stateLock) value = prop.Value;
            foreach (var c in connections.Keys)
            {
                List<Subscription> targets;
                lock (c.Subscriptions) targets = c.Subscriptions.Where(s => s.EmitterONo == o.ONo && s.EventLevel == 1 && s.EventIndex == 1).ToList();
                foreach (var s in targets)
                {
                    var parameters = new WireWriter().U8(2).Blob(s.Context)
                        .U32(o.ONo).U16(1).U16(1)                 // event: emitter, PropertyChanged (1.1)
                        .U16(prop.Level).U16(prop.Index).Bytes(value).U8(1)  // property, value, CurrentChanged
                        .ToArray();
                    var body = new WireWriter().U32((uint)(12 + parameters.Length)).U32(s.TargetONo).U16(s.MethodLevel).U16(s.MethodIndex).Bytes(parameters).ToArray();
                    c.Send(WireWriter.Message(Notification, body));
                }
            }
        }

        private sealed class Subscription
        {
            public uint EmitterONo, TargetONo;
            public ushort EventLevel, EventIndex, MethodLevel, MethodIndex;
            public byte[] Context = Array.Empty<byte>();

            public bool SameAs(Subscription o) => EmitterONo == o.EmitterONo && EventLevel == o.EventLevel && EventIndex == o.EventIndex
                && TargetONo == o.TargetONo && MethodLevel == o.MethodLevel && MethodIndex == o.MethodIndex;
        }

        /// <summary>One controller's connection: frames messages, answers them and sends keep-alives.</summary>
        private sealed class Connection
        {
            private readonly MixerDevice device;
            private readonly TcpClient client;
            private readonly NetworkStream stream;
            private readonly object writeLock = new object();
            private Timer keepAlive;
            public readonly List<Subscription> Subscriptions = new List<Subscription>();

            public Connection(MixerDevice device, TcpClient client)
            {
                this.device = device;
                this.client = client;
                client.NoDelay = true;
                stream = client.GetStream();
            }

            public async Task Run()
            {
                var buffer = new List<byte>();
                var chunk = new byte[65536];
                try
                {
                    while (true)
                    {
                        int n = await stream.ReadAsync(chunk);
                        if (n == 0) break;
                        buffer.AddRange(chunk.AsSpan(0, n).ToArray());
                        while (buffer.Count >= 10)
                        {
                            if (buffer[0] != 0x3B) { buffer.Clear(); break; }
                            int size = (int)new WireReader(buffer.GetRange(3, 4).ToArray()).U32();
                            if (buffer.Count < size + 1) break;
                            var message = buffer.GetRange(0, size + 1).ToArray();
                            buffer.RemoveRange(0, size + 1);
                            if (!device.Silent) Handle(message);
                        }
                    }
                }
                catch (Exception) { }
                Close();
            }

            private void Handle(byte[] message)
            {
                byte type = message[7];
                var r = new WireReader(message, 8);
                int count = r.U16();
                if (type == KeepAlive)
                {
                    if (keepAlive == null)
                    {
                        var interval = TimeSpan.FromSeconds(device.KeepAliveSeconds);
                        keepAlive = new Timer(_ => { if (!device.Silent) SendKeepAlive(); }, null, interval, interval);
                    }
                    SendKeepAlive();
                    return;
                }
                if (type != Command && type != CommandNR) return;
                for (int i = 0; i < count; i++)
                {
                    int start = r.Position;
                    uint size = r.U32(), handle = r.U32(), ono = r.U32();
                    ushort level = r.U16(), index = r.U16();
                    var parameters = new WireReader(r.Bytes((int)size - 16), 1);
                    r.Position = start + (int)size;
                    var (status, pcount, pbytes) = device.Execute(this, ono, level, index, parameters);
                    if (type == CommandNR) continue;
                    var body = new WireWriter().U32((uint)(10 + pbytes.Length)).U32(handle).U8(status).U8(pcount).Bytes(pbytes).ToArray();
                    Send(WireWriter.Message(Response, body));
                }
            }

            private void SendKeepAlive() => Send(WireWriter.Message(KeepAlive, new WireWriter().U16(device.KeepAliveSeconds).ToArray()));

            public void Send(byte[] message)
            {
                try { lock (writeLock) stream.Write(message); }
                catch (Exception) { Close(); }
            }

            public void Close()
            {
                keepAlive?.Dispose();
                device.connections.TryRemove(this, out _);
                client.Close();
            }
        }
    }
}
